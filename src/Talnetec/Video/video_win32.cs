/*
 * Runs the engine's video layer on Windows: it hosts an OpenGL control in a WinForms form, changes
 * the display resolution through user32 for full screen, and turns WinForms key and mouse events
 * into KeyBoard and Mouse events. The constructor records the desktop resolution, and
 * setFullscreen and the finalizer use it to restore the display. Init must run before Display.
 * Init builds the form, wires the handlers, fills the Key codes, creates the GL contexts, shows
 * the form and applies full screen. Display then pumps window messages each frame, so input
 * handlers fire inside it. Printable keys keep their character code and other keys get their Keys
 * value plus 0x400, so onkeydown and initKeys must agree.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Talnetec;
using Talnetec.Video;
using System.Drawing;

namespace Talnetec.Video {
	/// <summary>
	/// OpenGL control that routes key presses to the CmdKey event instead of the normal key events.
	/// </summary>
	class MyGlControl : SimpleOpenGlControl
	{
		public delegate void KeyDelegate(object sender,KeyEventArgs args);
		public event KeyDelegate CmdKey;
		/// <summary>
		/// Returning true tells WinForms the key was handled, so it gets no further key processing
		/// and reaches the engine only through CmdKey.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			CmdKey(this,new KeyEventArgs(keyData));
			return true;
		}
	}

public class VideoWin32 : Video {


	/// <summary>
	/// Mirrors the Win32 DEVMODE layout field by field; the order and types must stay as they are
	/// because the struct is passed by ref to user32 and dmSize is taken from Marshal.SizeOf. Both
	/// strings marshal as inline 32-character buffers.
	/// </summary>
	public struct DEVMODE
	{
		public const int CCHDEVICENAME = 32;
		public const int CCHFORMNAME = 32;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
		public string dmDeviceName;
		public short dmSpecVersion;
		public short dmDriverVersion;
		public short dmSize;
		public short dmDriverExtra;
		public int dmFields;
		public short dmOrientation;
		public short dmPaperSize;
		public short dmPaperLength;
		public short dmPaperWidth;
		public short dmScale;
		public short dmCopies;
		public short dmDefaultSource;
		public short dmPrintQuality;
		public short dmColor;
		public short dmDuplex;
		public short dmYResolution;
		public short dmTTOption;
		public short dmCollate;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
		public string dmFormName;
		public short dmLogPixels;
		public short dmBitsPerPel;
		public int dmPelsWidth;
		public int dmPelsHeight;
		public int dmDisplayFlags;
		public int dmDisplayFrequency;
		public int dmICMMethod;
		public int dmICMIntent;
		public int dmMediaType;
		public int dmDitherType;
		public int dmReserved1;
		public int dmReserved2;
		public int dmPanningWidth;
		public int dmPanningHeight;
	}

	[DllImport("user32.dll")]
	public static extern int EnumDisplaySettings(string deviceName, 
           int modeNum, ref DEVMODE devMode);
	[DllImport("user32.dll")]
	public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);
	/// <summary>
	/// ENUM_CURRENT_SETTINGS asks for the mode now in use. This class passes only CDS_FULLSCREEN,
	/// which makes the change temporary, and 0, which changes the mode dynamically.
	/// </summary>
	public const int ENUM_CURRENT_SETTINGS = -1;
	public const int CDS_UPDATEREGISTRY = 0x00000001;
	public const int CDS_TEST = 0x00000002;
	public const int CDS_FULLSCREEN = 0x00000004;
	public const int DISP_CHANGE_SUCCESSFUL = 0;
	public const int DISP_CHANGE_RESTART = 1;
	public const int DISP_CHANGE_FAILED = -1;

	/// <summary>
	/// Previous mouse position in control pixels, used for movement deltas; both start at 0, so the
	/// first move is measured from the origin.
	/// </summary>
	private int lastx,lasty;
	private Form form;
	private MyGlControl glControl;
	/// <summary>
	/// Desktop resolution at construction, the target restored when leaving full screen.
	/// </summary>
	private int oldWidth,oldHeight;
	/// <summary>
	/// Reused across calls: setFullscreen changes only the width and height, and every other field
	/// keeps what the last EnumDisplaySettings returned.
	/// </summary>
	private DEVMODE devmode;


	public VideoWin32() : base() {
		form = new Form();
		glControl = new MyGlControl();
		devmode = new DEVMODE();
		devmode.dmDeviceName = new String(new char[32]);
		devmode.dmFormName = new String(new char[32]);
		// dmSize must be filled before EnumDisplaySettings so Windows knows how large a struct it
		// was given.
		devmode.dmSize = (short)Marshal.SizeOf(devmode);
		EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
		oldWidth = devmode.dmPelsWidth;
		oldHeight = devmode.dmPelsHeight;

	}
	/// <summary>
	/// Restores windowed mode and the original resolution when the object is collected, by clearing
	/// FullScreen and then calling setFullscreen.
	/// </summary>
	~VideoWin32() {
		Console.WriteLine("videowin32 destructor called. Restoring to "+oldWidth+"x"+oldHeight);
		this.FullScreen = false;
		Cursor.Show();
		setFullscreen();
	}

	/// <summary>
	/// Applies the FullScreen flag: it either switches to the window's Width x Height or restores
	/// the desktop mode.
	/// </summary>
	protected override void setFullscreen() {
		if(FullScreen) {
			Cursor.Hide();
			form.Location = new System.Drawing.Point(0,0);
			form.FormBorderStyle = FormBorderStyle.None;
			// The requested mode keeps the current bit depth and frequency from devmode and swaps
			// in only the window size.
			devmode.dmPelsWidth = this.Width;
			devmode.dmPelsHeight = this.Height;
			ChangeDisplaySettings(ref devmode,CDS_FULLSCREEN);
		} else {
			Cursor.Show();
			form.FormBorderStyle = FormBorderStyle.Sizable;
			form.TopMost = false;
			// Re-reads the live mode so the display is changed only when needed. For example, with
			// a 1920x1080 desktop and an 800x600 game, 800x600 differs from the saved size and the
			// desktop is reset; if nothing changed, no call is made.
			EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
			if(devmode.dmPelsWidth!=oldWidth || devmode.dmPelsHeight!=oldHeight) {
				devmode.dmPelsWidth = oldWidth;
				devmode.dmPelsHeight = oldHeight;
				ChangeDisplaySettings(ref devmode,0);
			}
		}
	}

	/// <summary>
	/// Converts a WinForms key-down into an engine key code and modifiers, then reports it through
	/// KeyBoard.KeyPressed.
	/// </summary>
	private void onkeydown(object obj,KeyEventArgs args) {
		int keyval = args.KeyValue;
		bool handle = true;
		KeyBoard.KeyModifiers mods = (KeyBoard.KeyModifiers)0;
		if(args.Shift) mods |= KeyBoard.KeyModifiers.Shift;
		if(args.Control) mods |= KeyBoard.KeyModifiers.Control;
		if(args.Alt) mods |= KeyBoard.KeyModifiers.Alt;
		// WinForms reports letters as uppercase codes 65 to 90, so without Shift 32 is added: 'A'
		// 65 becomes 97, which is Key.a. Caps Lock is not consulted.
		if(!args.Shift) {
			// make the uppercase letters lowercase
			if(args.KeyValue>=65 && args.KeyValue<=90) {
				keyval+=32;
			}
		}
		// Number and punctuation keys are mapped by their shifted and unshifted symbols, for
		// example D2 gives Key.At with Shift and Key.Two without.
		switch(args.KeyCode) {
			case Keys.Oemplus:
				keyval = args.Shift ? Key.Plus : Key.Equals;
				break;
			case Keys.OemMinus:
				keyval = args.Shift ? Key.UnderScore : Key.Hyphen;
				break;
			case Keys.D0:
				keyval = args.Shift ? Key.RoundBracketClose : Key.Zero;
				break;
			case Keys.D1:
				keyval = args.Shift ? Key.Exclamation : Key.One;
				break;
			case Keys.D2:
				keyval = args.Shift ? Key.At : Key.Two;
				break;
			case Keys.D3:
				keyval = args.Shift ? Key.Hash : Key.Three;
				break;
			case Keys.D4:
				keyval = args.Shift ? Key.Dollar : Key.Four;
				break;
			case Keys.D5:
				keyval = args.Shift ? Key.Percent : Key.Five;
				break;
			case Keys.D6:
				keyval = args.Shift ? Key.Carret : Key.Six;
				break;
			case Keys.D7:
				keyval = args.Shift ? Key.Ampersand : Key.Seven;
				break;
			case Keys.D8:
				keyval = args.Shift ? Key.Asterix : Key.Eight;
				break;
			case Keys.D9:
				keyval = args.Shift ? Key.RoundBracketOpen : Key.Nine;
				break;
			case Keys.OemOpenBrackets:
				keyval = args.Shift ? Key.CurlyBracketOpen : Key.SquareBracketOpen;
				break;
			case Keys.OemCloseBrackets:
				keyval = args.Shift ? Key.CurlyBracketClose : Key.SquareBracketClose;
				break;
			case Keys.OemPipe:
				keyval = args.Shift ? Key.Pipe : Key.BackSlash;
				break;
			case Keys.OemQuotes:
				keyval = args.Shift ? Key.DoubleQuote : Key.Quote;
				break;
			case Keys.OemSemicolon:
				keyval = args.Shift ? Key.Colon : Key.SemiColon;
				break;
			case Keys.OemQuestion:
				keyval = args.Shift ? Key.Question : Key.ForwardSlash;
				break;
			case Keys.OemPeriod:
				keyval = args.Shift ? Key.GreaterThan : Key.Period;
				break;
			case Keys.Oemcomma:
				keyval = args.Shift ? Key.LessThan : Key.Comma;
				break;
			case Keys.Oemtilde:
				keyval = args.Shift ? Key.Tilde : Key.Apostrophe;
				break;
			case Keys.Back:
			case Keys.Tab:
			case Keys.Clear:
			case Keys.Return:
			case Keys.Pause:
			case Keys.Capital:
			case Keys.Escape:
			case Keys.Prior:
			case Keys.Next:
			case Keys.End:
			case Keys.Home:
			case Keys.Left:
			case Keys.Up:
			case Keys.Right:
			case Keys.Down:
			case Keys.Insert:
			case Keys.Delete:
			case Keys.LWin:
			case Keys.RWin:
			case Keys.NumPad0:
			case Keys.NumPad1:
			case Keys.NumPad2:
			case Keys.NumPad3:
			case Keys.NumPad4:
			case Keys.NumPad5:
			case Keys.NumPad6:
			case Keys.NumPad7:
			case Keys.NumPad8:
			case Keys.NumPad9:
			case Keys.Multiply:
			case Keys.Add:
			case Keys.Subtract:
			case Keys.Decimal:
			case Keys.Divide:
			case Keys.F1:
			case Keys.F2:
			case Keys.F3:
			case Keys.F4:
			case Keys.F5:
			case Keys.F6:
			case Keys.F7:
			case Keys.F8:
			case Keys.F9:
			case Keys.F10:
			case Keys.F11:
			case Keys.F12:
			case Keys.NumLock:
			case Keys.Scroll:
				// Shifting by 0x400 keeps these codes apart from character codes. For example,
				// Keys.Left is 37, the same as '%', but it becomes 0x425, which equals
				// Key.ArrowLeft.
				keyval+=0x400;
				break;
			// Modifier keys pressed alone are not reported; they only appear in mods on other
			// keys.
			case Keys.ControlKey:
			case Keys.ShiftKey:
			case Keys.Menu:
			case Keys.None:
				handle = false;
				break;
		}
		// Escape also requests quit, and because handle stays true, Key.Escape is still reported.
		if(args.KeyCode == Keys.Escape) {
			Quit = true;
		}
		if(handle) {
			// For codes shifted by 0x400 the char argument is not a printable character; the int
			// argument carries the engine code.
			KeyBoard.KeyPressed((char)keyval,keyval,mods);
		}
	}

	/// <summary>
	/// The GL control is docked to fill the form, so its size is the drawable client area.
	/// </summary>
	private void onresize(object obj,EventArgs args) {
		this.Resize((int)glControl.Width,(int)glControl.Height);
	}

	/// <summary>
	/// Buttons other than left, middle and right leave Button at its default, but the up event is
	/// still sent.
	/// </summary>
	private void onmouseup(object obj,MouseEventArgs args) {
		Mouse.MouseButtonEventArgs buttonArgs = new Mouse.MouseButtonEventArgs();
		buttonArgs.Up = true;
		if(args.Button == MouseButtons.Left) {
			buttonArgs.Button = Mouse.MouseButtons.Left;
		}
		if(args.Button == MouseButtons.Middle) {
			buttonArgs.Button = Mouse.MouseButtons.Middle;
		}
		if(args.Button == MouseButtons.Right) {
			buttonArgs.Button = Mouse.MouseButtons.Right;
		}
		Mouse.MouseButtonUpEvent(this,buttonArgs);
	}

	/// <summary>
	/// Translates wheel movement into a button-down event carrying a wheel direction.
	/// </summary>
	private void onmousewheel(object obj,MouseEventArgs args) {
		Mouse.MouseButtonEventArgs buttonArgs = new Mouse.MouseButtonEventArgs();
		buttonArgs.Up = false;
		// A positive Delta (wheel away from the user) is sent as WheelUp, and a negative one as
		// WheelDown. A Delta of 0 leaves Button at its default value. Only a down event is sent
		// for the wheel.
		if(args.Delta > 0) {
			buttonArgs.Button = Mouse.MouseButtons.WheelUp;
		}
		if(args.Delta < 0) {
			buttonArgs.Button = Mouse.MouseButtons.WheelDown;
		}
		Mouse.MouseButtonDownEvent(this,buttonArgs);
	}

	private void onmousedown(object obj,MouseEventArgs args) {
		Mouse.MouseButtonEventArgs buttonArgs = new Mouse.MouseButtonEventArgs();
		buttonArgs.Up = false;
		if(args.Button == MouseButtons.Left) {
			buttonArgs.Button = Mouse.MouseButtons.Left;
		}
		if(args.Button == MouseButtons.Middle) {
			buttonArgs.Button = Mouse.MouseButtons.Middle;
		}
		if(args.Button == MouseButtons.Right) {
			buttonArgs.Button = Mouse.MouseButtons.Right;
		}
		Mouse.MouseButtonDownEvent(this,buttonArgs);
	}

	private void onmousemove(object obj,MouseEventArgs args) {
		// Y is flipped to Height minus Y so the origin is bottom-left. The deltas are previous
		// minus current, in unflipped pixels: moving from x 100 to 110 gives -10, and moving from
		// y 100 to 90 (upward) gives +10.
		Mouse.MouseMovementEventArgs moveargs = new Mouse.MouseMovementEventArgs((float)args.X,(float)(this.Height-args.Y),(float)(lastx-args.X),(float)(lasty-args.Y));
		Mouse.MouseMovementEvent(this,moveargs);
		lastx = args.X;
		lasty = args.Y;
	}


	/// <summary>
	/// Steps are ordered so that every handler is wired and the Key codes are filled before the
	/// form is shown and can deliver input. The GL contexts exist before base.Init, and the display
	/// mode is applied only after the form is visible.
	/// </summary>
	public override void Init() {
				Console.WriteLine("videowin32 init called");
				form.SuspendLayout();
				glControl.Location = new System.Drawing.Point(0, 0);
				glControl.Dock = System.Windows.Forms.DockStyle.Fill;
				glControl.Visible=true;
				form.Controls.Add(this.glControl);
				form.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				// The client area, not the outer window, is sized to the requested Width x Height.
				form.ClientSize = new System.Drawing.Size(this.Width, this.Height);
				form.Name = "Talnetec";
				form.Text = this.Title;
				form.ResumeLayout(false);

				glControl.CmdKey += new MyGlControl.KeyDelegate(this.onkeydown);
				glControl.MouseUp += new MouseEventHandler(this.onmouseup);
				glControl.MouseDown += new MouseEventHandler(this.onmousedown);
				glControl.MouseMove += new MouseEventHandler(this.onmousemove);
				glControl.MouseWheel += new MouseEventHandler(this.onmousewheel);
				form.Resize += new EventHandler(this.onresize);
				initKeys();
				glControl.InitializeContexts();
				base.Init();
				form.Show();
		setFullscreen();
	}

	protected override void setTitle(string title) {
		form.Text = title;
	}

	/// <summary>
	/// Called once per frame. It checks GL errors, updates timing, optionally draws the FPS graph,
	/// requests a repaint and processes pending messages.
	/// </summary>
	public override void Display() {
				CheckOpenGlErrors();		
				// update time variables
				updateTimes();
				// draw graph if neccessary
				if(showFpsGraph) {
					drawGraph();
				}
				form.Invalidate(true);
				// Mouse, key and resize handlers run here, inside Display, on the calling thread.
				Application.DoEvents();
				// After the user closes the window the form is no longer Created, and the engine
				// is told to quit.
				if(!form.Created) {
					Quit = true;
				}
	}

	/// <summary>
	/// Fills the engine's Key table with the codes onkeydown produces, so each entry here must
	/// match that method's mapping.
	/// </summary>
	private void initKeys() {
				Key.A = (int)'A';
				Key.B = (int)'B';
				Key.C = (int)'C';
				Key.D = (int)'D';
				Key.E = (int)'E';
				Key.F = (int)'F';
				Key.G = (int)'G';
				Key.H = (int)'H';
				Key.I = (int)'I';
				Key.J = (int)'J';
				Key.K = (int)'K';
				Key.L = (int)'L';
				Key.M = (int)'M';
				Key.N = (int)'N';
				Key.O = (int)'O';
				Key.P = (int)'P';
				Key.Q = (int)'Q';
				Key.R = (int)'R';
				Key.S = (int)'S';
				Key.T = (int)'T';
				Key.U = (int)'U';
				Key.V = (int)'V';
				Key.W = (int)'W';
				Key.X = (int)'X';
				Key.Y = (int)'Y';
				Key.Z = (int)'Z';
				Key.a = (int)'a';
				Key.b = (int)'b';
				Key.c = (int)'c';
				Key.d = (int)'d';
				Key.e = (int)'e';
				Key.f = (int)'f';
				Key.g = (int)'g';
				Key.h = (int)'h';
				Key.i = (int)'i';
				Key.j = (int)'j';
				Key.k = (int)'k';
				Key.l = (int)'l';
				Key.m = (int)'m';
				Key.n = (int)'n';
				Key.o = (int)'o';
				Key.p = (int)'p';
				Key.q = (int)'q';
				Key.r = (int)'r';
				Key.s = (int)'s';
				Key.t = (int)'t';
				Key.u = (int)'u';
				Key.v = (int)'v';
				Key.w = (int)'w';
				Key.x = (int)'x';
				Key.y = (int)'y';
				Key.z = (int)'z';
				Key.One = (int)'1';
				Key.Two = (int)'2';
				Key.Three = (int)'3';
				Key.Four = (int)'4';
				Key.Five = (int)'5';
				Key.Six = (int)'6';
				Key.Seven = (int)'7';
				Key.Eight = (int)'8';
				Key.Nine = (int)'9';
				Key.Zero = (int)'0';
				Key.Add = (int)Keys.Add+0x400;
				Key.Clear = (int)Keys.Clear+0x400;
				Key.Decimal = (int)Keys.Decimal+0x400;
				Key.Divide = (int)Keys.Divide+0x400;
				// Keys.Enter and Keys.Return share a value, so Key.Enter and Key.Return are equal.
				Key.Enter = (int)Keys.Enter+0x400;
				Key.Multiply = (int)Keys.Multiply+0x400;
				Key.NumLock = (int)Keys.NumLock+0x400;
				Key.Subtract = (int)Keys.Subtract+0x400;
				Key.NumPad0 = 0x400+(int)Keys.NumPad0;
				Key.NumPad1 = 0x400+(int)Keys.NumPad1;
				Key.NumPad2 = 0x400+(int)Keys.NumPad2;
				Key.NumPad3 = 0x400+(int)Keys.NumPad3;
				Key.NumPad4 = 0x400+(int)Keys.NumPad4;
				Key.NumPad5 = 0x400+(int)Keys.NumPad5;
				Key.NumPad6 = 0x400+(int)Keys.NumPad6;
				Key.NumPad7 = 0x400+(int)Keys.NumPad7;
				Key.NumPad8 = 0x400+(int)Keys.NumPad8;
				Key.NumPad9 = 0x400+(int)Keys.NumPad9;
				Key.ArrowDown = 0x400+(int)Keys.Down;
				Key.ArrowLeft = 0x400+(int)Keys.Left;
				Key.ArrowRight = 0x400+(int)Keys.Right;
				Key.ArrowUp = 0x400+(int)Keys.Up;
				Key.BackSpace = 0x400+(int)Keys.Back;
				Key.CapsLock = 0x400+(int)Keys.Capital;
				Key.Delete = 0x400+(int)Keys.Delete;
				Key.End = 0x400+(int)Keys.End;
				Key.Escape = 0x400+(int)Keys.Escape;
				Key.Home = 0x400+(int)Keys.Home;
				Key.Insert = 0x400+(int)Keys.Insert;
				Key.PageDown = 0x400+(int)Keys.Next;
				Key.PageUp = 0x400+(int)Keys.Prior;
				Key.Pause = 0x400+(int)Keys.Pause;
				// onkeydown never produces a negative code, so no key event ever equals
				// Key.PrintScreen.
				Key.PrintScreen = -1;
				Key.Return = 0x400+(int)Keys.Return;
				Key.ScrollLock = 0x400+(int)Keys.Scroll;
				Key.Tab = 0x400+(int)Keys.Tab;
				// Punctuation keys use plain character codes, the same values onkeydown's switch
				// assigns for the shifted and unshifted symbols.
				Key.Ampersand = 38;
				Key.Apostrophe = 96;
				Key.Asterix = 42;
				Key.At = 64;
				Key.BackSlash = 92;
				Key.Carret = 94;
				Key.Colon = 58;
				Key.Comma = 44;
				Key.CurlyBracketClose = (int)'}';
				Key.CurlyBracketOpen = (int)'{';
				Key.Dollar = (int)'$';
				Key.DoubleQuote = (int)'"';
				Key.Equals = (int)'=';
				Key.Plus = (int)'+';
				Key.UnderScore = (int)'_';
				Key.Exclamation = (int)'!';
				Key.ForwardSlash = (int)'/';
				Key.GreaterThan = (int)'>';
				Key.Hash = (int)'#';
				Key.Hyphen = (int)'-';
				Key.LessThan = (int)'<';
				Key.Percent = (int)'%';
				Key.Period = (int)'.';
				Key.Pipe = (int)'|';
				Key.Question = (int)'?';
				Key.Quote = (int)'\'';
				Key.RoundBracketClose = (int)')';
				Key.RoundBracketOpen = (int)'(';
				Key.SemiColon = (int)';';
				Key.SquareBracketClose = (int)']';
				Key.SquareBracketOpen = (int)'[';
				Key.Tilde = (int)'~';
				// Function keys are shifted by 0x400 as well. For example, Keys.F1 is 112, so
				// Key.F1 is 1136.
				Key.F1 = 0x400+(int)Keys.F1;
				Key.F2 = 0x400+(int)Keys.F2;
				Key.F3 = 0x400+(int)Keys.F3;
				Key.F4 = 0x400+(int)Keys.F4;
				Key.F5 = 0x400+(int)Keys.F5;
				Key.F6 = 0x400+(int)Keys.F6;
				Key.F7 = 0x400+(int)Keys.F7;
				Key.F8 = 0x400+(int)Keys.F8;
				Key.F9 = 0x400+(int)Keys.F9;
				Key.F10 = 0x400+(int)Keys.F10;
				Key.F11 = 0x400+(int)Keys.F11;
				Key.F12 = 0x400+(int)Keys.F12;
				Key.LeftTheeDoek = 0x400+(int)Keys.LWin;
}

}

}
