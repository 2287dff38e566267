using System;
using Tao.FreeGlut;
using Tao.OpenGl;

namespace Talnetec.Video
{
    /// <summary>
    /// GLut backend video. Works for windows and linux; not for mac os since we cannot check the event loop, that is
    /// handled directly from glut.
    /// </summary>
    public class VideoGlut : Video
    {
        public VideoGlut()
            : base()
        {

        }

        public override void Init()
        {
            /* select type of display mode: 
				Double buffer 
				RGBA color
				Depth buffered for automatic clipping */
            Glut.glutInitDisplayMode(Glut.GLUT_DOUBLE | Glut.GLUT_RGBA | Glut.GLUT_DEPTH);
            // The display mode only applies to windows created afterwards, so it is set before
            // glutCreateWindow.
            Glut.glutInit();

            Glut.glutInitWindowSize(Width, Height);
            // Callbacks attach to the current window, so they are registered after it is created.
            Glut.glutCreateWindow("untitled");

            // setup the events function
            Glut.glutReshapeFunc(resize);
            Glut.glutKeyboardFunc(SampleKeyboard);
            // FreeGLUT requires a display callback per window; drawing happens in Display instead.
            Glut.glutDisplayFunc(DisplayDummy);
            base.Init();
        }

        void SampleKeyboard(byte cChar, int nMouseX, int nMouseY)
        {
            // Only character keys arrive here; GLUT reports arrow and function keys through a
            // separate callback.
            // GLUT's modifier bits (shift 1, ctrl 2, alt 4) are KeyModifiers' bits.
            KeyBoard.KeyPressed((char)cChar, cChar, (KeyBoard.KeyModifiers)Glut.glutGetModifiers());
            Console.WriteLine("SampleKeyboard(): " + cChar + "," + nMouseX + "," + nMouseY);
        }

        void DisplayDummy()
        {
        }

        protected override void setTitle(string title)
        {
        }

        /// <summary>
        /// This calls base.Resize; glut requires the callbacks to return void, so I've made this a wrapper 
        /// to the base resize.
        /// </summary>
        void resize(int width, int height)
        {
            this.Resize(width, height);
        }

        public override void Resize(int width, int height)
        {
            Console.WriteLine("user want something to " + width + "x" + height);
            base.Resize(width, height);
        }

        public override void Display()
        {
            Video.CheckOpenGlErrors();
            
            updateTimes();

            // draw fps graphs
            if (showFpsGraph)
            {
                drawGraph();
            }

            // force opengl to finish
            Gl.glFlush();
            // Handles pending window events once and returns, so the caller keeps control of the
            // loop; the key and resize callbacks run here.
            Glut.glutMainLoopEvent();
            Glut.glutSwapBuffers();
        }
    }
}
