/*
 * Hosts an OpenGL control in a Windows Forms window, switches the desktop resolution for
 * fullscreen through user32 EnumDisplaySettings and ChangeDisplaySettings, and turns form keyboard
 * and mouse events into the engine's Keyboard, Mouse and Key values. The constructor records the
 * desktop resolution, and setFullscreen later either applies Width x Height or restores that
 * recorded size. Init builds the form, wires the handlers, fills the Key table and creates the GL
 * context before showing the window. Display is called each frame: it pumps the message queue,
 * which is where the handlers actually run, and sets Quit once the form has been closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Tao.Platform.Windows;

namespace Talnetec.Video {
	
	
	/// <summary>
	/// Reports every command key through CmdKey instead of letting Windows Forms handle it, so keys
	/// such as Tab, arrows and function keys reach the engine instead of moving focus.
	/// </summary>
	class MyGlControl: SimpleOpenGlControl
	{
		
		/* cmdkey event */
		public delegate void KeyDelegate(object sender, KeyEventArgs args);
		/// <summary>
		/// Backing delegate for CmdKey; Init subscribes onkeydown to it.
		/// </summary>
		private KeyDelegate EventRaiser;
		public event KeyDelegate CmdKey {
			add { this.EventRaiser += value; }
			remove { this.EventRaiser -= value; }
		}
		
		/// <summary>
		/// keyData carries the key code plus modifier flags, and KeyEventArgs splits them into
		/// KeyCode, KeyValue, Shift, Control and Alt; returning true marks the key as handled so no
		/// further form processing happens.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			EventRaiser(this, new KeyEventArgs(keyData));
			return true;
		}
	}
	
	public class VideoWin32: Video {
		
		/// <summary>
		/// ENUM_CURRENT_SETTINGS asks EnumDisplaySettings for the active mode, and CDS_FULLSCREEN
		/// makes a ChangeDisplaySettings mode change temporary.
		/// </summary>
		public const int ENUM_CURRENT_SETTINGS = -1;
		public const int CDS_UPDATEREGISTRY = 1;
		public const int CDS_TEST = 2;
		public const int CDS_FULLSCREEN = 4;

		public const int DISP_CHANGE_SUCCESSFUL = 0;
		public const int DISP_CHANGE_RESTART = 1;
		public const int DISP_CHANGE_FAILED = -1;

		/// <summary>
		/// Sequential ANSI layout so the struct matches the native record that both user32 calls
		/// read and fill; the two name strings marshal as fixed 32-byte buffers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		    public struct DEVMODE
		{
				public const int CCHDEVICENAME = 32;
				public const int CCHFORMNAME = 32;

	            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=CCHDEVICENAME)]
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
	            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=CCHFORMNAME)]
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
		public static extern int EnumDisplaySettings (string deviceName, int modeNum, ref DEVMODE devMode);
		
		[DllImport("user32.dll")]
		public static extern int ChangeDisplaySettings (ref DEVMODE devMode, int flags);


		/// <summary>
		/// devmode is reused for every mode change; oldWidth/oldHeight keep the resolution seen at
		/// construction, and lastx/lasty hold the previous mouse position for movement deltas.
		/// </summary>
		Form form;
		MyGlControl glc;
		int oldWidth, oldHeight;
		DEVMODE devmode;
		int lastx = 0;
		int lasty = 0;

		public VideoWin32()
		{
			form = new Form();
			glc = new MyGlControl();
			
			/* backup, because fullscreen will change it */
			devmode = new DEVMODE();
			// Give the fixed-size name fields a full 32-character value before the struct is
			// marshaled.
			devmode.dmDeviceName = new string(new char[32]);
			devmode.dmFormName = new string(new char[32]);
			// dmSize tells the API how large the passed struct is; it must be set before the first
			// EnumDisplaySettings call.
			devmode.dmSize = (short) Marshal.SizeOf(devmode);
			// A null device name means the current display; the returned mode becomes the template
			// for later changes and the size to restore.
			EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
			oldWidth = devmode.dmPelsWidth;
			oldHeight = devmode.dmPelsHeight;
	
		}

		/// <summary>
		/// Runs at finalization and forces windowed mode so that setFullscreen puts the recorded
		/// desktop resolution back.
		/// </summary>
		~VideoWin32()
		{
			System.Console.WriteLine("videowin32 destructor called. Restoring to " + oldWidth + "x" + oldHeight);
			FullScreen = false;
			Cursor.Show();
			setFullscreen();
		}

		/// <summary>
		/// Fullscreen reuses the last enumerated devmode with only width and height replaced.
		/// Windowed mode re-reads the active mode and calls ChangeDisplaySettings only when it
		/// differs from oldWidth x oldHeight, so switching to windowed while already at the desktop
		/// size causes no mode change.
		/// </summary>
		protected override void setFullscreen()
		{
			int ret;
			if(FullScreen) {
				Cursor.Hide();
				form.Location = new Point(0,0);
				form.FormBorderStyle = FormBorderStyle.None;
				devmode.dmPelsWidth = Width;
				devmode.dmPelsHeight = Height;
				ret = ChangeDisplaySettings(ref devmode, CDS_FULLSCREEN);
			} else {
				Cursor.Show();
				form.FormBorderStyle = FormBorderStyle.Sizable;
				form.TopMost = false;
				EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
				if(devmode.dmPelsWidth != oldWidth || devmode.dmPelsHeight != oldHeight) {
					devmode.dmPelsWidth = oldWidth;
					devmode.dmPelsHeight = oldHeight;
					ret = ChangeDisplaySettings(ref devmode, 0);
				}
			}
		}


		/// <summary>
		/// Builds an engine key code k from the WinForms key: printable keys become their character
		/// code, non-character keys become the WinForms key value plus 1024, and pure modifier keys
		/// are dropped.
		/// </summary>
		void onkeydown(object obj, KeyEventArgs args)
		{
			int k = args.KeyValue;
			bool valid = true;
			// Modifier flags are collected separately and passed alongside the key code.
			Keyboard.KeyModifiers mod = (Keyboard.KeyModifiers) 0;
			if(args.Shift) mod |= Keyboard.KeyModifiers.Shift;
			if(args.Control) mod |= Keyboard.KeyModifiers.Control;
			if(args.Alt) mod |= Keyboard.KeyModifiers.Alt;
			// Letter keys report uppercase values 65..90; without Shift, 32 is added to give
			// lowercase, so Q (81) becomes 113, 'q'. With Shift the value stays uppercase.
			if(!args.Shift) {
				if(args.KeyValue >= 65 && args.KeyValue <= 90) k += 32;
			}
			// Digit and punctuation keys are replaced by the character Shift selects on them,
			// taken from the values initKeys stored in Key, so Shift+D2 gives '@' and D2 alone
			// gives '2'.
			switch(args.KeyCode) {
				case Keys.Oemplus:
					if(args.Shift) k = Key.Plus;
					else k = Key.Equals;
					break;
				case Keys.OemMinus:
					if(args.Shift) k = Key.UnderScore;
					else k = Key.Hyphen;
					break;
				case Keys.D0:
					if(args.Shift) k = Key.RoundBracketClose;
					else k = Key.Zero;
					break;
				case Keys.D1:
					if(args.Shift) k = Key.Exclamation;
					else k = Key.One;
					break;
				case Keys.D2:
					if(args.Shift) k = Key.At;
					else k = Key.Two;
					break;
				case Keys.D3:
					if(args.Shift) k = Key.Hash;
					else k = Key.Three;
					break;
				case Keys.D4:
					if(args.Shift) k = Key.Dollar;
					else k = Key.Four;
					break;
				case Keys.D5:
					if(args.Shift) k = Key.Percent;
					else k = Key.Five;
					break;
				case Keys.D6:
					if(args.Shift) k = Key.Carret;
					else k = Key.Six;
					break;
				case Keys.D7:
					if(args.Shift) k = Key.Ampersand;
					else k = Key.Seven;
					break;
				case Keys.D8:
					if(args.Shift) k = Key.Asterix;
					else k = Key.Eight;
					break;
				case Keys.D9:
					if(args.Shift) k = Key.RoundBracketOpen;
					else k = Key.Nine;
					break;
				case Keys.OemOpenBrackets:
					if(args.Shift) k = Key.CurlyBracketOpen;
					else k = Key.SquareBracketOpen;
					break;
				case Keys.OemCloseBrackets:
					if(args.Shift) k = Key.CurlyBracketClose;
					else k = Key.SquareBracketClose;
					break;
				case Keys.OemPipe:
					if(args.Shift) k = Key.Pipe;
					else k = Key.BackSlash;
					break;
				case Keys.OemQuotes:
					if(args.Shift) k = Key.DoubleQuote;
					else k = Key.Quote;
					break;
				case Keys.OemSemicolon:
					if(args.Shift) k = Key.Colon;
					else k = Key.SemiColon;
					break;
				case Keys.OemQuestion:
					if(args.Shift) k = Key.Question;
					else k = Key.ForwardSlash;
					break;
				case Keys.OemPeriod:
					if(args.Shift) k = Key.GreaterThan;
					else k = Key.Period;
					break;
				case Keys.Oemcomma:
					if(args.Shift) k = Key.LessThan;
					else k = Key.Comma;
					break;
				case Keys.Oemtilde:
					// Without Shift this key is reported as Apostrophe, whose value in initKeys is
					// '`', and with Shift as Tilde.
					if(args.Shift) k = Key.Tilde;
					else k = Key.Apostrophe;
					break;

				
				// Keys without a character are offset by 1024 to keep them apart from character
				// codes; the result lines up with initKeys, e.g. F1 (112) becomes 1136 and Left
				// (37) becomes 1061.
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
					k += 1024;
					break;
					
				// Control, Shift and Alt alone produce no key event; they only appear through mod
				// on other keys.
				case Keys.ControlKey:
				case Keys.ShiftKey:
				case Keys.Menu:
				case Keys.None:
					valid = false;
					break;
			}

		
			// Escape both requests quitting and is still delivered as key 1051.
			if(args.KeyCode == Keys.Escape) Quit = true;
			if(valid) {
				Keyboard.KeyPressed((char) k, k, mod);
			}
		}
		
		/// <summary>
		/// Forwards the GL control's new client size, not the form's outer size, to Resize.
		/// </summary>
		void onresize(object obj, EventArgs args)
		{
			Resize(glc.Width, glc.Height);
		}

		/// <summary>
		/// Only left, middle and right buttons are mapped; any other button leaves Button at its
		/// default value.
		/// </summary>
		void onmouseup(object obj, MouseEventArgs args)
		{
			Mouse.MouseButtonEventArgs m = new Mouse.MouseButtonEventArgs();
			m.Up = true;
			if(args.Button == MouseButtons.Left) m.Button = Mouse.MouseButtons.Left;
			if(args.Button == MouseButtons.Middle) m.Button = Mouse.MouseButtons.Middle;
			if(args.Button == MouseButtons.Right) m.Button = Mouse.MouseButtons.Right;
			Mouse.MouseButtonUpEvent(this, m);
		}
		void onmousewheel(object obj, MouseEventArgs args)
		{
			Mouse.MouseButtonEventArgs m = new Mouse.MouseButtonEventArgs();
			m.Up = false;
			// A positive Delta, meaning the wheel moved away from the user, is reported as
			// ScrollUp. Only a down event is raised for the wheel, never an up event.
			if(args.Delta > 0) m.Button = Mouse.MouseButtons.ScrollUp;
			if(args.Delta < 0) m.Button = Mouse.MouseButtons.ScrollDown;
			Mouse.MouseButtonDownEvent(this, m);
		}
		void onmousedown(object obj, MouseEventArgs args)
		{
			Mouse.MouseButtonEventArgs m = new Mouse.MouseButtonEventArgs();
			m.Up = false;
			if(args.Button == MouseButtons.Left) m.Button = Mouse.MouseButtons.Left;
			if(args.Button == MouseButtons.Middle) m.Button = Mouse.MouseButtons.Middle;
			if(args.Button == MouseButtons.Right) m.Button = Mouse.MouseButtons.Right;
			Mouse.MouseButtonDownEvent(this, m);
		}
		void onmousemove(object obj, MouseEventArgs args)
		{
			// Y is flipped so the origin is bottom-left: with Height 600, a click at form Y 0
			// reports 600. The deltas are previous minus current, so moving from x 100 to 105
			// gives -5; lastx and lasty start at 0, so the first move is measured from the corner.
			Mouse.MouseMovementEventArgs m = new Mouse.MouseMovementEventArgs(args.X, Height - args.Y, lastx - args.X, lasty - args.Y);
			Mouse.MouseMovementEvent(this, m);
			// Stored after raising the event so the next move computes its delta against this
			// position.
			lastx = args.X;
			lasty = args.Y;
		}

		/// <summary>
		/// Layout is suspended while the GL control is docked and the client size set, so layout
		/// runs once at ResumeLayout.
		/// </summary>
		public override void Init()
		{
			System.Console.WriteLine("videowin32 init called");
			form.SuspendLayout();
	
	
			glc.Location = new Point(0, 0);
			glc.Dock = DockStyle.Fill;
			glc.Visible = true;
			form.Controls.Add(glc);
			
			form.AutoScaleBaseSize = new Size(5, 13);
			form.ClientSize = new Size(Width, Height);
			form.Name = "Talnetec";
			form.Text = Title;
	

			form.ResumeLayout(false);
			// Handlers are attached here but only fire from Application.DoEvents in Display.
			glc.CmdKey += new MyGlControl.KeyDelegate(onkeydown);
			form.Resize += new EventHandler(onresize);
			glc.MouseUp += new MouseEventHandler(onmouseup);
			glc.MouseDown += new MouseEventHandler(onmousedown);
			glc.MouseMove += new MouseEventHandler(onmousemove);
			glc.MouseWheel += new MouseEventHandler(onmousewheel);
			initKeys();
						
			// The GL context has to exist before base.Init and before the form is shown.
			glc.InitializeContexts();
			base.Init();

			form.Show();
			// Applied after Show so the form is visible when the border is removed and the display
			// mode changes.
			setFullscreen();
		}
		protected override void setTitle(string title)
		{
			form.Text = title;
		}
		/// <summary>
		/// Invalidating with children repaints the GL control, and DoEvents then dispatches paint,
		/// input and resize messages on this thread. Once the window is closed form.Created turns
		/// false and Quit is set.
		/// </summary>
		public override void Display()
		{
			CheckOpenGlErrors();
			updateTimes();
			if(showFpsGraph) drawGraph();
			form.Invalidate(true);
			Application.DoEvents();
			if(!form.Created) Quit = true;
		}
		
		/// <summary>
		/// Fills the shared Key table with this backend's codes: letters, digits and punctuation as
		/// their character values, other keys as WinForms key value plus 1024, matching the codes
		/// onkeydown produces.
		/// </summary>
		private void initKeys() {
			Key.A = (int) 'A';
			Key.B = (int) 'B';
			Key.C = (int) 'C';
			Key.D = (int) 'D';
			Key.E = (int) 'E';
			Key.F = (int) 'F';
			Key.G = (int) 'G';
			Key.H = (int) 'H';
			Key.I = (int) 'I';
			Key.J = (int) 'J';
			Key.K = (int) 'K';
			Key.L = (int) 'L';
			Key.M = (int) 'M';
			Key.N = (int) 'N';
			Key.O = (int) 'O';
			Key.P = (int) 'P';
			Key.Q = (int) 'Q';
			Key.R = (int) 'R';
			Key.S = (int) 'S';
			Key.T = (int) 'T';
			Key.U = (int) 'U';
			Key.V = (int) 'V';
			Key.W = (int) 'W';
			Key.X = (int) 'X';
			Key.Y = (int) 'Y';
			Key.Z = (int) 'Z';
			Key.a = (int) 'a';
			Key.b = (int) 'b';
			Key.c = (int) 'c';
			Key.d = (int) 'd';
			Key.e = (int) 'e';
			Key.f = (int) 'f';
			Key.g = (int) 'g';
			Key.h = (int) 'h';
			Key.i = (int) 'i';
			Key.j = (int) 'j';
			Key.k = (int) 'k';
			Key.l = (int) 'l';
			Key.m = (int) 'm';
			Key.n = (int) 'n';
			Key.o = (int) 'o';
			Key.p = (int) 'p';
			Key.q = (int) 'q';
			Key.r = (int) 'r';
			Key.s = (int) 's';
			Key.t = (int) 't';
			Key.u = (int) 'u';
			Key.v = (int) 'v';
			Key.w = (int) 'w';
			Key.x = (int) 'x';
			Key.y = (int) 'y';
			Key.z = (int) 'z';
			Key.One = (int) '1';
			Key.Two = (int) '2';
			Key.Three = (int) '3';
			Key.Four = (int) '4';
			Key.Five = (int) '5';
			Key.Six = (int) '6';
			Key.Seven = (int) '7';
			Key.Eight = (int) '8';
			Key.Nine = (int) '9';
			Key.Zero = (int) '0';
			// Numeric examples: Add is WinForms Add (107) plus 1024 = 1131, and Enter and Return
			// share 1037, Return (13) plus 1024.
			Key.Add = 1131;
			Key.Clear = 1036;
			Key.Decimal = 1134;
			Key.Divide = 1135;
			Key.Enter = 1037;
			Key.Multiply = 1130;
			Key.NumLock = 1168;
			Key.Subtract = 1133;
			Key.NumPad0 = 1120;
			Key.NumPad1 = 1121;
			Key.NumPad2 = 1122;
			Key.NumPad3 = 1123;
			Key.NumPad4 = 1124;
			Key.NumPad5 = 1125;
			Key.NumPad6 = 1126;
			Key.NumPad7 = 1127;
			Key.NumPad8 = 1128;
			Key.NumPad9 = 1129;
			Key.ArrowDown = 1064;
			Key.ArrowLeft = 1061;
			Key.ArrowRight = 1063;
			Key.ArrowUp = 1062;
			Key.BackSpace = 1032;
			Key.CapsLock = 1044;
			Key.Delete = 1070;
			Key.End = 1059;
			Key.Escape = 1051;
			Key.Home = 1060;
			Key.Insert = 1069;
			Key.PageDown = 1058;
			Key.PageUp = 1057;
			Key.Pause = 1043;
			Key.PrintScreen = -1;
			Key.Return = 1037;
			Key.ScrollLock = 1169;
			Key.Tab = 1033;
			// Punctuation values are plain characters, used by onkeydown for the Shift and
			// non-Shift results of each key.
			Key.Ampersand = '&';
			Key.Apostrophe = '`';
			Key.Asterix = '*';
			Key.At = '@';
			Key.BackSlash = '\\';
			Key.Carret = '^';
			Key.Colon = ':';
			Key.Comma = ',';
			Key.CurlyBracketClose = '}';
			Key.CurlyBracketOpen = '{';
			Key.Dollar = '$';
			Key.DoubleQuote = '"';
			Key.Equals = '=';
			Key.Plus = '+';
			Key.UnderScore = '_';
			Key.Exclamation = '!';
			Key.ForwardSlash = '/';
			Key.GreaterThan = '>';
			Key.Hash = '#';
			Key.Hyphen = '-';
			Key.LessThan = '<';
			Key.Percent = '%';
			Key.Period = '.';
			Key.Pipe = '|';
			Key.Question = '?';
			Key.Quote = '\'';
			Key.RoundBracketClose = ')';
			Key.RoundBracketOpen = '(';
			Key.SemiColon = ';';
			Key.SquareBracketClose = ']';
			Key.SquareBracketOpen = '[';
			Key.Tilde = '~';
			Key.F1 = 1136;
			Key.F2 = 1137;
			Key.F3 = 1138;
			Key.F4 = 1139;
			Key.F5 = 1140;
			Key.F6 = 1141;
			Key.F7 = 1142;
			Key.F8 = 1143;
			Key.F9 = 1144;
			Key.F10 = 1145;
			Key.F11 = 1146;
			Key.F12 = 1147;
			// 1115 is WinForms LWin (91) plus 1024, the code onkeydown produces for that key.
			Key.LeftTheeDoek = 1115;
		}
	}
}
