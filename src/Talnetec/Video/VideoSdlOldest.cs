using System;

using Tao.Sdl;

namespace Talnetec.Video
{
	/// <summary>
	/// SDL-backed Video that owns the OpenGL window and turns SDL events into engine input.
	/// </summary>
	public class VideoSdl : Video
	{

		/// <summary>
		/// Sets up video subsystem.
		/// </summary>
		public VideoSdl ()
		{
			Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~VideoSdl ()
		{
			Sdl.SDL_Quit();
			System.Console.WriteLine ("video destructor called");
		}

		/// <summary>
		/// Initialize the video system.
		/// </summary>
		public override void Init ()
		{
			System.Console.WriteLine ("video init called");

			int value = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;
			if (FullScreen)
				value |= Sdl.SDL_FULLSCREEN;

			Sdl.SDL_SetVideoMode (Width, Height, 0, value);

			// Hide the mouse cursor.
			Sdl.SDL_ShowCursor (Sdl.SDL_DISABLE);
		}

		/// <summary>
		/// Sets the window title.
		/// </summary>
		/// <param name="title">Title.</param>
		protected override void setTitle (string title)
		{
			Sdl.SDL_WM_SetCaption (title, null);
		}

		/// <summary>
		/// Resize the window.
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public override void Resize(int width, int height)
		{
			int value = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;
			if (FullScreen)
				value |= Sdl.SDL_FULLSCREEN;

			// GL attributes only take effect when the video mode is next set, so this must come
			// before SDL_SetVideoMode.
			Sdl.SDL_GL_SetAttribute( Sdl.SDL_GL_ALPHA_SIZE, 8 );

			// A bit depth of 0 asks SDL to use the current display depth. Setting the mode again
			// can recreate the window, so the cursor is hidden again afterwards.
			Sdl.SDL_SetVideoMode (width, height, 0, value);
			// Hide the mouse cursor.
			Sdl.SDL_ShowCursor (Sdl.SDL_DISABLE);

			// The base class is told the new size only after the SDL mode has changed.
			base.Resize (width, height);


		}

		/// <summary>
		/// The SDL implementation of Display.
		/// </summary>
		public override void Display()
		{
			Video.CheckOpenGlErrors();
			updateTimes();

			if (showFpsGraph)
				drawGraph ();

			Mouse.MouseButtons buttonsDown;

			// Handle any events that have taken place
			Sdl.SDL_Event eventStruct;
			// Drains every queued event each frame, so input is handled once per displayed frame.
			while (Sdl.SDL_PollEvent(out eventStruct) != 0)
			{
				switch (eventStruct.type)
				{
				// Window exit event.
				case Sdl.SDL_QUIT:
					Console.WriteLine ("user wants to escape");
					Quit = true;
					break;

				// Window resize event.
				case Sdl.SDL_VIDEORESIZE:
					Console.WriteLine ("user wants to resize");
					Resize (eventStruct.resize.w, eventStruct.resize.h);
					break;

				// Keydowns.
				case Sdl.SDL_KEYDOWN:
					// Escape sets Quit but still falls through to the keyboard handler like any
					// other key.
					if (eventStruct.key.keysym.sym == Sdl.SDLK_ESCAPE){
						Quit = true;
					}
					
					// The cast keeps only the low 16 bits of the key symbol.
					Keyboard.KeyPressed ((char)eventStruct.key.keysym.sym);
					break;

				// Keyups.
				case Sdl.SDL_KEYUP:
					break;

				// Mouse moved.
				case Sdl.SDL_MOUSEMOTION:
					// SDL reports y from the top edge while OpenGL counts from the bottom, so y is
					// flipped against Height; xrel and yrel pass through unflipped.
					Mouse.MouseMovementEvent(this, new Mouse.MouseMovementEventArgs(
						(float)eventStruct.motion.x, 
						(float)(Height - eventStruct.motion.y),
						(float)eventStruct.motion.xrel,
						(float)eventStruct.motion.yrel));
					break;

				// Mouse button down.
				case Sdl.SDL_MOUSEBUTTONDOWN:
					buttonsDown = 0;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_LEFT)
						buttonsDown |= Mouse.MouseButtons.Left;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_MIDDLE)
						buttonsDown |= Mouse.MouseButtons.Middle;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_RIGHT)
						buttonsDown |= Mouse.MouseButtons.Right;
					Mouse.MouseButtonDownEvent(this, new Mouse.MouseButtonEventArgs(buttonsDown));
					break;

				// Mouse button up.
				case Sdl.SDL_MOUSEBUTTONUP:
					buttonsDown = 0;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_LEFT)
						buttonsDown |= Mouse.MouseButtons.Left;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_MIDDLE)
						buttonsDown |= Mouse.MouseButtons.Middle;
					if (eventStruct.button.button == Sdl.SDL_BUTTON_RIGHT)
						buttonsDown |= Mouse.MouseButtons.Right;
					Mouse.MouseButtonUpEvent(this, new Mouse.MouseButtonEventArgs(buttonsDown));
					break;
			
				}
			}

			Tao.OpenGl.Gl.glFlush ();
			Sdl.SDL_GL_SwapBuffers();
		}
	}
}
