/*
 * Hosts OpenGL drawing in a Windows Forms window with a Tao SimpleOpenGlControl, turns its key and
 * mouse events into the engine's KeyBoard and Mouse calls, and changes the desktop resolution
 * through user32 for fullscreen. The constructor reads the current display mode into devmode and
 * keeps its width and height. setFullscreen applies Width and Height when FullScreen is set, and
 * otherwise restores the kept size; the finalizer forces that windowed path. Init builds the form,
 * attaches the handlers, creates the GL contexts, shows the form and then applies the fullscreen
 * state. Each Display call repaints and pumps the message queue, so the input handlers run inside
 * it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talnetec.Video {
    /// <summary>
    /// the gui for video and input using tao.platform.windows and Win32
    /// </summary>
    public class VideoWin32 : Video {
        /// <summary>
        /// Fields are marshalled in declaration order, so their order and types set the layout
        /// Windows reads; the two strings are fixed at 32 characters by CCHDEVICENAME and
        /// CCHFORMNAME.
        /// </summary>
        public struct DEVMODE { //some win32 stuff
            public const int CCHDEVICENAME = 32;
            public const int CCHFORMNAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public String dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            public Int32 dmFields;
            public Int16 dmOrientation;
            public Int16 dmPaperSize;
            public Int16 dmPaperLength;
            public Int16 dmPaperWidth;
            public Int16 dmScale;
            public Int16 dmCopies;
            public Int16 dmDefaultSource;
            public Int16 dmPrintQuality;
            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public String dmFormName;
            public Int16 dmLogPixels;
            public Int16 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmDisplayFrequency;
            public Int32 dmICMMethod;
            public Int32 dmICMIntent;
            public Int32 dmMediaType;
            public Int32 dmDitherType;
            public Int32 dmReserved1;
            public Int32 dmReserved2;
            public Int32 dmPanningWidth;
            public Int32 dmPanningHeight;
        }
        /// <summary>
        /// Makes EnumDisplaySettings return the mode in use now instead of an entry from the list
        /// of supported modes.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1; //Win32 stuff

        public const int CDS_UPDATEREGISTRY = 0x01;
        public const int CDS_TEST = 0x02;
        public const int CDS_FULLSCREEN = 0x04;

        public const int DISP_CHANGE_SUCCESSFUL = 0;
        public const int DISP_CHANGE_RESTART = 1;
        public const int DISP_CHANGE_FAILED = -1;

        [DllImport("user32.dll")]
        public static extern int EnumDisplaySettings(
        string deviceName,
        int modeNum,
        ref DEVMODE devMode);

        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(
        ref DEVMODE devMode, int flags);

        
        /// <summary>
        /// Previous mouse position in window coordinates, with y counted from the top; onmousemove
        /// uses it to work out the relative move.
        /// </summary>
        private int lastx = 0,lasty = 0;
        private System.Windows.Forms.Form form;
        private Tao.Platform.Windows.SimpleOpenGlControl glc;
        /// <summary>
        /// Desktop resolution when the object was built; the windowed branch of setFullscreen
        /// restores this size.
        /// </summary>
        private int oldWidth;
        private int oldHeight;
        private DEVMODE devmode;
        public VideoWin32(){
            form = new System.Windows.Forms.Form();

            glc = new Tao.Platform.Windows.SimpleOpenGlControl();

            //Win32 stuff
            devmode = new DEVMODE();
            // Both strings are filled to their 32 character size before the struct is measured and
            // marshalled.
            devmode.dmDeviceName = new string(new char[32]);
            devmode.dmFormName = new string(new char[32]);
            // dmSize must hold the marshalled size of the struct before EnumDisplaySettings is
            // called, since Windows reads it to know how much of the struct it was given.
            devmode.dmSize = (short)(Marshal.SizeOf(devmode));
            EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
            oldWidth = devmode.dmPelsWidth;
            oldHeight = devmode.dmPelsHeight;
        }
        /// <summary>
        /// Clears FullScreen and shows the cursor, so that setFullscreen takes the windowed branch
        /// and puts the desktop back to oldWidth x oldHeight.
        /// </summary>
        ~VideoWin32(){
            Console.WriteLine("videowin32 destructor called. Restoring to " + oldWidth + "x" + oldHeight);
            FullScreen = false;
            Cursor.Show();
            setFullscreen();
        }
        protected override void setFullscreen(){
            if(FullScreen){
                Cursor.Hide();
                form.Location = new System.Drawing.Point(0, 0);
                form.TopMost = true;
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                //Win32 stuff
                devmode.dmPelsWidth  = Width;
                devmode.dmPelsHeight = Height;
                ChangeDisplaySettings(ref devmode, CDS_FULLSCREEN);
            }
            else {
                Cursor.Show();
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                form.TopMost = false;
                //win32 stuff
                //this makes sure that the mode was not somehow changed without us knowing it
                EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devmode);
                if(devmode.dmPelsWidth != oldWidth || devmode.dmPelsHeight != oldHeight){ //windowmode
                    devmode.dmPelsWidth  = oldWidth;
                    devmode.dmPelsHeight = oldHeight;
                    ChangeDisplaySettings(ref devmode, 0);
                }
            }
        }
		#region Event handling
        private void onkeydown(object obj, KeyEventArgs args){
            int keyval = args.KeyValue;
            // KeyValue 65 to 90 are A to Z; without Shift, adding 32 gives lowercase, so 'A' 65
            // becomes 97 'a'. Other keys pass through unchanged.
            if(!args.Shift && args.KeyValue >= 65 && args.KeyValue <= 90){ //convert to lowercase
                keyval += 32;
            }
            if(args.KeyCode == Keys.Escape){
                Quit = true;
            }
            if(args.KeyCode ==Keys.F1){
                toggleFullscreen();
            }
            KeyBoard.KeyPressed((char)keyval); //the keyboard actually uses our modified keycodes. slightly inefficient, since it converts to ASCII in KeyPressed
        }
        private void onresize(object obj, EventArgs args){
            // The control is docked to fill the form, so its size follows the form's client area.
            Resize(glc.Width, glc.Height);
        }

        private void onmouseup(object obj, MouseEventArgs args){
            Mouse.MouseButtonEventArgs buttonargs = new Mouse.MouseButtonEventArgs();
            buttonargs.Up = true;
            // Button is compared for equality, so only one branch can match; any other button
            // sends the event with Button left at its default.
            if(args.Button == System.Windows.Forms.MouseButtons.Left){
                buttonargs.Button = Mouse.MouseButtons.Left;
            }
            if(args.Button == System.Windows.Forms.MouseButtons.Middle){
                buttonargs.Button = Mouse.MouseButtons.Middle;
            }
            if(args.Button == System.Windows.Forms.MouseButtons.Right){
                buttonargs.Button = Mouse.MouseButtons.Right;
            }
            Mouse.MouseButtonUpEvent(this, buttonargs);
        }
        
        /// <summary>
        /// The wheel is reported as a button press only: a negative Delta gives WheelDown and a
        /// positive one WheelUp, and a Delta of 0 leaves Button at its default.
        /// </summary>
        private void onmousewheel(object obj, MouseEventArgs args){
            Mouse.MouseButtonEventArgs buttonargs = new Mouse.MouseButtonEventArgs();
            buttonargs.Up = false;
            if(args.Delta < 0){
                buttonargs.Button = Mouse.MouseButtons.WheelDown;
            }
            if(args.Delta > 0){
                buttonargs.Button = Mouse.MouseButtons.WheelUp;
            }
            Mouse.MouseButtonDownEvent(this, buttonargs);
        }
        
        private void onmousedown(object obj, MouseEventArgs args){
            Mouse.MouseButtonEventArgs buttonargs = new Mouse.MouseButtonEventArgs();
            buttonargs.Up = false;
            if(args.Button == System.Windows.Forms.MouseButtons.Left){
                buttonargs.Button = Mouse.MouseButtons.Left;
            }
            if(args.Button == System.Windows.Forms.MouseButtons.Middle){
                buttonargs.Button = Mouse.MouseButtons.Middle;
            }
            if(args.Button == System.Windows.Forms.MouseButtons.Right){
                buttonargs.Button = Mouse.MouseButtons.Right;
            }
            Mouse.MouseButtonDownEvent(this, buttonargs);	
        }
        
        private void onmousemove(object obj, MouseEventArgs args){
            // y is flipped to Height - y for OpenGL's bottom-left origin. The relative move is
            // last minus current, so moving from x 100 to 110 gives -10. lastx and lasty start at
            // 0, so the first move is measured from 0,0.
            Mouse.MouseMovementEventArgs moveargs = new Mouse.MouseMovementEventArgs(args.X, Height - args.Y, lastx - args.X, lasty - args.Y);
            Mouse.MouseMovementEvent(this, moveargs);
            lastx = args.X;
            lasty = args.Y;
        }
		#endregion
        
        public override void Init(){
            Console.WriteLine("videowin32 init called");
            // Layout is suspended while the control is added and the form is sized, and it is
            // resumed once at the end.
            form.SuspendLayout();

            glc.Location = new System.Drawing.Point(0, 0);
            glc.Dock = System.Windows.Forms.DockStyle.Fill;
            glc.Visible = true;
            form.Controls.Add(glc);
            
            form.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            // ClientSize sets the area inside the borders to Width x Height.
            form.ClientSize = new System.Drawing.Size(Width, Height);
            form.Name = "Talnetec";
            form.Text = Title;

            form.ResumeLayout(false);

            // Input handlers go on the GL control and the resize handler goes on the form.
            glc.KeyDown += new KeyEventHandler(onkeydown);
            glc.MouseUp   += new MouseEventHandler(onmouseup);
            glc.MouseDown += new MouseEventHandler(onmousedown);
            glc.MouseMove += new MouseEventHandler(onmousemove);
            glc.MouseWheel += new MouseEventHandler(onmousewheel);
            form.Resize += new EventHandler(onresize);
            // The GL contexts are created before base.Init runs and before the form is shown.
            glc.InitializeContexts();
            base.Init();
            form.Show();
            // Runs after Show, so the form already exists when its border and position change and
            // the display mode is switched.
            setFullscreen();
        }
        protected override void setTitle(string title){
            form.Text = title;
        }

        public override void Display(){ //much smoother this way
            CheckOpenGlErrors();
            updateTimes();
            if(showFpsGraph){
                drawGraph();
            }
            // Invalidate(true) repaints the form and its child control; DoEvents then handles
            // pending messages, which is where the key, mouse and resize handlers are called.
            form.Invalidate(true);
            Application.DoEvents();
            // Created turns false once the form's window is destroyed, for example when the user
            // closes it, and Quit then ends the program.
            if(!form.Created){ //a bit confusing, but created and Created are totally different><
                Quit = true;
            }
        }
    }
}
