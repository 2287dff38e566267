/*
 * Runs a GLUT window as the video backend. Init sets a double-buffered depth display, creates the
 * window and registers reshape, keyboard and display callbacks before the base setup. The caller
 * then calls Display repeatedly: it checks GL errors, updates timing, optionally draws the FPS
 * graph, swaps buffers and processes one round of GLUT events.
 */
using System;
using Tao.FreeGlut;
using Tao.OpenGl;

using System.Threading;

namespace Talnetec.Video
{
	public class VideoGlut : Video
	{
		private Thread glutMainLoop = null;
		public VideoGlut ()
		{

		}
		~VideoGlut() {
		}
		
		public override void Init ()
		{
			Glut.glutInitDisplayMode (Glut.GLUT_DOUBLE | Glut.GLUT_DEPTH);
			Glut.glutInit ();
			Glut.glutCreateWindow ("untitled");

			Glut.glutReshapeFunc (new Glut.ReshapeCallback (this.resize));
			Glut.glutKeyboardFunc (new Glut.KeyboardCallback(this.SampleKeyboard));
			// The display callback does nothing, because drawing happens in Display.
			Glut.glutDisplayFunc (new Glut.DisplayCallback (DisplayDummy));
			
			base.Init ();

		}
		
		private void SampleKeyboard(byte cChar, int nMouseX, int nMouseY) {
			// The key byte is cast to a char for the shared keyboard handler.
			Talnetec.Keyboard.KeyPressed ((char)cChar);
			Console.WriteLine ("SampleKeyboard(): " + cChar + "," + nMouseX + "," + nMouseY);
		}
		
		protected override void setTitle (string title)
		{
		}
		private void resize (int width, int height)
		{		
			Resize (width, height);
		}
		public override void Resize (int width, int height)
		{
			Console.WriteLine ("user want something to " + width + "x" + height);
			Glut.glutReshapeWindow (width, height);
			base.Resize (width, height);
		}
		
		private void DisplayDummy() {
		}
		
		public override void Display ()
		{
			Video.CheckOpenGlErrors ();

			updateTimes ();
						
			if (showFpsGraph)
				drawGraph ();
			
			Gl.glFlush ();
			Glut.glutSwapBuffers ();
			
			// Processes pending events once, so the reshape and keyboard callbacks run here.
			Glut.glutMainLoopEvent ();
		}

	}
}
