/*
 * Base for platform video drivers, which GetVideo loads from a driver assembly and instantiates by
 * reflection. The constructor fills the shared OpenGL error table, subscribes to KeyBoard.KeyDown
 * so the 'p' key toggles the fps graph flag, and registers an empty resize handler. Resize raises
 * the resize event and resets matrices and viewport; subclasses override the virtual hooks for
 * title, fullscreen and drawing. Frame timing flows from updateTimes, called once per frame, into
 * lastFps and the times ring buffer that drawGraph plots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Tao.OpenGl;

namespace Talnetec.Video
{
    public class Video
    {
        /// <summary>
        /// Ring buffer size for fps samples; it also sets drawGraph's horizontal step, 10 / 1000 =
        /// 0.01 per sample.
        /// </summary>
        private static readonly int sampleCount = 1000;
        public bool Quit;
        public readonly float fps;

        public int Counter = 10;
        
        protected bool showFpsGraph = false;
        #region events
        public delegate void ResizeEventHandler(object sender, int width, int height);

        private ResizeEventHandler resizeEvent;
        public event ResizeEventHandler ResizeEvent
        {
            add
            {
                resizeEvent += value;
            }
            remove
            {
                resizeEvent -= value;
            }
        }

        public void ResizeEventWrapper(object sender,
            int width, int height)
        {
            resizeEvent(sender, width, height);
        }
        #endregion
        /// <summary>
        /// Static and recreated by every Video constructor, so it is null until the first Video
        /// exists and each new instance replaces the table.
        /// </summary>
        public static Dictionary<int, String> GlErrors;
        public int Width;
        public int Height;


        protected string title;
        /// <summary>
        /// Setting stores the value first, then calls setTitle, which does nothing here and lets a
        /// subclass push the title to its window.
        /// </summary>
        public string Title
        {
            set
            {
                this.title = value;
                setTitle(value);
            }
            get
            {
                return this.title;
            }
        }

        protected virtual void setTitle(string title)
        {
        }




        private float[] times = new float[sampleCount];
        private float lastFps = -1f;

        private bool fullScreen;
        public bool FullScreen
        {
            set
            {
                fullScreen = value;
                setFullscreen();
            }
            get
            {
                return fullScreen;
            }
        }

        private bool motionBlur = false;
        public bool MotionBlur
        {
            set
            {
                motionBlur = value;
            }
            get
            {
                return motionBlur;
            }
        }


        public float Fps
        {
            get
            {
                return lastFps;
            }
        }


        public Video()
        {
            //// http://www.opentk.com/doc/chapter/2/opengl/errors
            GlErrors = new Dictionary<int, String>();
            GlErrors.Add(0x0500, "GL_INVALID_ENUM");
            GlErrors.Add(0x0501, "GL_INVALID_VALUE");
            GlErrors.Add(0x0502, "GL_INVALID_OPERATION");
            GlErrors.Add(0x0503, "GL_STACK_OVERFLOW");
            GlErrors.Add(0x0504, "GL_STACK_UNDERFLOW");
            GlErrors.Add(0x0505, "GL_OUT_OF_MEMORY");


            KeyBoard.KeyDown +=
                new KeyBoard.KeyEventHandler(KeyDownEventHandler);
            // The empty handler keeps resizeEvent non-null, so Resize and ResizeEventWrapper can
            // invoke it before anyone else subscribes.
            resizeEvent += new ResizeEventHandler(dummy);
        }

        protected void dummy(object sender, int x, int y)
        {
        }



        #region abstract video desigm
        /// <summary>
        /// Picks a driver assembly by OS platform, loads it from a relative path, and scans every
        /// type for subclasses of Video, indirect ones included. The one found is created through
        /// its parameterless constructor; a second match throws, and no match returns null.
        /// </summary>
        public static Video GetVideo()
        {

            PlatformID pid = Environment.OSVersion.Platform;
            Assembly assembly = null;
            switch (pid)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32Windows:
                case PlatformID.Win32S:
                    assembly = Assembly.LoadFrom("video/win32.dll");
                    break;
                case PlatformID.Unix:
                    assembly = Assembly.LoadFrom("video/glut.dll");
                    break;
                default:
                    throw new Exception("no suitable video driver found for : " + pid);
            }
            Type[] types = assembly.GetTypes();
            Video res = null;
            foreach (Type t in types)
            {
                if (t.IsSubclassOf(typeof (Video)))
                {
                    if (res != null)
                    {
                        throw new Exception("multiple video classes in driver not allowed");
                    }
                    res = (Video) Activator.CreateInstance(t);
                }
            }
            return res;
        }
        /// <summary>
        /// Resizes to the current Width and Height, which are 0 unless set before Init is called.
        /// </summary>
        public virtual void Init()
        {
            Resize(Width, Height);
        }

        #endregion


        public DateTime lastDrawn = DateTime.Now;


        #region events

        public void KeyDownEventHandler(object sender, Talnetec.Video.KeyBoard.KeyEventArgs kea)
        {
            if (kea.Key == 'p')
            {
                showFpsGraph = !showFpsGraph;
            }
        }




        #endregion
        /// <summary>
        /// Reads one error from glGetError per call; a code missing from GlErrors is reported by
        /// number only. GlErrors is filled in the constructor, so a Video must exist before an
        /// error is reported.
        /// </summary>
        public static void CheckOpenGlErrors()
        {
            int errcode = Gl.glGetError();
            if (errcode != 0)
            {
                string msg = "---------------------";
                msg += "OPENGL STATE ERROR";
                if (GlErrors.ContainsKey(errcode))
                {
                    msg += "human readable error\t: " + GlErrors[errcode];
                }
                msg += "error code \t: " + errcode;
                msg += "---------------------";
                throw new Exception(msg);
            }

        }
        #region callbacks
        /// <summary>
        /// implement this if you want to clear/use the buffer in a special way
        /// </summary>
        public virtual void Display()
        {
        }

      

        /// <summary>
        /// you can override this method, but you probably shouldn't be doing that
        /// please dont override you can just hook into an event by adding you method
        /// to the ResizeEvent
        /// </summary>
        public virtual void Resize(int width, int height)
        {
            Console.WriteLine("user want something to " + width + "x" + height);
            // Handlers run before Width and Height change, so they see the old size on this object
            // and the new one in the arguments.
            resizeEvent(this, width, height);
            this.Height = height;
            this.Width = width;
            // Both matrices are reset to identity, so a projection set earlier is lost and must be
            // rebuilt after each resize.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();



            Gl.glViewport(0, 0, Width, Height);
        }
        #endregion


        protected virtual void setFullscreen()
        {
            if (FullScreen)
            {
                Console.WriteLine("toggle fullscreen not supported");
                return;
            }
            Console.WriteLine("toggle fullscreen not supported");
        }



        /// <summary>
        /// human readable state of the video
        /// </summary>
        public override string ToString()
        {
            return "width\t: " + Width + "\nheight\t: " + Height + "\nfullscreen\t: "
                   + FullScreen + "\nMotionBlur\t: " + MotionBlur + "\ntitle\t: " + Title + "\n";
        }


        private float updateTime = 0;
        private Stopwatch lastTime = Stopwatch.StartNew();
        private int timeUpdateNr = 0;
        /// <summary>
        /// Call once per frame. Frame time is in milliseconds, for example 16.7 ms gives 60 fps.
        /// Roughly every 25 ms one sample is stored in the ring buffer, wrapping at sampleCount.
        /// </summary>
        protected void updateTimes()
        {
            // Elapsed ticks over Stopwatch.Frequency gives seconds, times 1000 gives ms; with a
            // frequency of 10,000,000 and 167,000 ticks that is 16.7 ms, and lastFps becomes about
            // 59.9.
            float frameTime =
                ((float) lastTime.ElapsedTicks)/Stopwatch.Frequency*1000;
            updateTime += frameTime;
            if (frameTime != 0)
            {
                lastFps = 1000f/frameTime;
            }
            // At 16.7 ms frames the total passes 25 ms every second frame (33.4 ms). The modulo
            // wraps the index, so sample 1000 overwrites slot 0.
            if (updateTime > 25)
            {
                times[timeUpdateNr%sampleCount] = lastFps;
                timeUpdateNr++;
                updateTime = 0;
            }
            // Restarting the stopwatch here makes the next call measure only the time since this
            // frame.
            lastTime.Reset();
            lastTime.Start();
        }

        protected void toggleFullscreen()
        {
            FullScreen = !FullScreen;
        }
        public void drawGraph()
        {
            // Saves attributes and both matrices so the graph's perspective and translation leave
            // the caller's state as it was; the pops at the end must mirror these pushes.
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluPerspective(60, (double)Width / Height, 1, 1000);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glTranslatef(-5, -5, -10);


            const double maxfps = 200;
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // aa
            //grid

            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < 21; i++)
            {
                // Grid height is 100 * i / 200 = i / 2, so 21 lines run from 0 to 10 in steps of
                // 0.5; i = 0, 10 and 20 are drawn brighter, marking 0, 100 and 200 fps.
                double d = 100 * (i / maxfps);
                if (i % 10 == 0)
                {
                    Gl.glColor3d(0.5, 0.5, 0.5);
                }
                else
                {
                    Gl.glColor3d(0.2, 0.2, 0.2);
                }

                Gl.glVertex3d(0, d, 0);
                Gl.glVertex3d(10, d, 0);
            }
            Gl.glEnd();



            // graphnen
            double x = 0;
            double dx = 10d / sampleCount;

            Gl.glBegin(Gl.GL_LINE_STRIP);
            Gl.glColor3d(0.3, 0.3, 1);
            // Samples are plotted in array order, not oldest to newest, so the newest sits at
            // index (timeUpdateNr - 1) % 1000 and unwritten slots are 0. Height is 10 * fps / 200,
            // so 60 fps plots at 3.
            foreach (float fps in times)
            {

                double d = fps;
                double y = 10 * (d / maxfps);
                Gl.glVertex3d(x, y, 0);
                x += dx;
            }
            Gl.glEnd();


            // nomernal
            Gl.glColor3d(1, 1, 1);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glPopAttrib();

        }

    }
}
