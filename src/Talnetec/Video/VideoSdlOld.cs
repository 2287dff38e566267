/*
 * Implements the Video base class with SDL and OpenGL. The constructor starts the SDL video
 * subsystem and the finalizer shuts SDL down. Init and Resize open a double-buffered OpenGL
 * window, fullscreen when FullScreen is set, and hide the cursor. Display runs once per frame: it
 * checks GL errors, updates timing, optionally draws the FPS graph, handles every queued SDL
 * event, then swaps buffers.
 */
using System;
using Tao.OpenGl;
using Tao.Sdl;

namespace Talnetec.Video
{
	public class VideoSdl : Video
	{
		public VideoSdl()
		{
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
		}

		/// <summary>
		/// Runs when the garbage collector finalizes the object, so the time SDL_Quit is called is
		/// not predictable.
		/// </summary>
		~VideoSdl()
		{
            Sdl.SDL_Quit();
            Console.WriteLine("video destructor called");
		}

        public override void Init()
        {
            Console.WriteLine("video init called");

            int flags = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;

            if (FullScreen != false)
            {
                flags |= Sdl.SDL_FULLSCREEN;
            }

            Sdl.SDL_SetVideoMode(Width, Height, 0, flags);
            Sdl.SDL_ShowCursor(0);
        }     

        protected override void setTitle(string title)
        {
            Sdl.SDL_WM_SetCaption(title, null);    
        }

        public override void Resize(int width, int height)
        {
            int flags = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;

            if (FullScreen != false)
            {
                flags |= Sdl.SDL_FULLSCREEN;
            }

            // GL attributes must be set before SDL_SetVideoMode to take effect, and Init does not
            // set this one.
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_ALPHA_SIZE, 8);
            Sdl.SDL_SetVideoMode(width, height, 0, flags);
			Sdl.SDL_ShowCursor(0);

            // The base class receives the new size only after the window has been recreated.
            base.Resize(width, height);
        }

		public override void Display()
		{
            Video.CheckOpenGlErrors();

			base.updateTimes();

            if (showFpsGraph != false)
                base.drawGraph();

            Mouse.MouseButtons mouseReturn = 0;
			Sdl.SDL_Event eventSource;

			// Empties the whole event queue each frame, so input is handled only as often as
			// Display is called.
			while ( Sdl.SDL_PollEvent ( out eventSource ) != 0 )
			{
				switch ( eventSource.type )
				{
					case Sdl.SDL_QUIT:
						Console.WriteLine( "user wants to escape" );
						Quit = true;
						break;

					case Sdl.SDL_VIDEORESIZE:
						Console.WriteLine( "user wants to resize" );
						Resize( eventSource.resize.w, eventSource.resize.h );
					break;

					case Sdl.SDL_KEYDOWN:
						// Escape sets Quit, but the key is still passed on to KeyBoard below.
						if ( eventSource.key.keysym.sym == Sdl.SDLK_ESCAPE )
							Quit = true;

                        KeyBoard.KeyPressed((char)eventSource.key.keysym.sym);
						break;

					case Sdl.SDL_MOUSEMOTION:
						Mouse.MouseMovementEvent(  this, new Talnetec.Video.Mouse.MouseMovementEventArgs(
                                eventSource.motion.x,
                                Height - eventSource.motion.y,
                                eventSource.motion.xrel,
                                eventSource.motion.yrel)
						                        );
					break;

					case Sdl.SDL_MOUSEBUTTONDOWN:
					 
					// The mask is reset for each event, and buttons other than these three, such
					// as the wheel, give an empty mask.
					mouseReturn = (Mouse.MouseButtons) 0x00;


						// SDL numbers its buttons (left 1, middle 2, right 3); they are not bits.
						if ( eventSource.button.button == Sdl.SDL_BUTTON_LEFT )
						  mouseReturn  |= (Mouse.MouseButtons)(0x01);
						if ( eventSource.button.button == Sdl.SDL_BUTTON_MIDDLE )
						  mouseReturn  |= (Mouse.MouseButtons)(0x02);
						if ( eventSource.button.button == Sdl.SDL_BUTTON_RIGHT )
						  mouseReturn |= (Mouse.MouseButtons)(0x04);

						Talnetec.Video.Mouse.MouseButtonDownEvent( this, 
							new Talnetec.Video.Mouse.MouseButtonEventArgs( mouseReturn ) );

						break;

					case Sdl.SDL_MOUSEBUTTONUP:
					 
						mouseReturn = (Mouse.MouseButtons)0x00;


						if ( eventSource.button.button == Sdl.SDL_BUTTON_LEFT )
						  mouseReturn  |= (Mouse.MouseButtons)(0x01);
						if ( eventSource.button.button == Sdl.SDL_BUTTON_MIDDLE )
						  mouseReturn |= (Mouse.MouseButtons)(0x02);
						if ( eventSource.button.button == Sdl.SDL_BUTTON_RIGHT )
						  mouseReturn |= (Mouse.MouseButtons)(0x04);

						Talnetec.Video.Mouse.MouseButtonUpEvent( this,
							 new Talnetec.Video.Mouse.MouseButtonEventArgs( mouseReturn ) );

						break;

					default:
					break;
				}
			}

            // Pushes pending GL commands, then shows the frame drawn since the last swap.
            Gl.glFlush();
            Sdl.SDL_GL_SwapBuffers();        
		}

	}

}
