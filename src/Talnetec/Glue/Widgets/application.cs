/*
 * Connects keyboard, mouse and window-resize events to a root Widget and draws the widget tree
 * each frame in a screen-sized orthographic projection. Input handlers update the stored mouse
 * position, button state and key state, then pass them to the root, which forwards them down its
 * children. RunIteration collects visible widgets in tree order and renders them between matched
 * pushes and pops of both matrices.
 */
using System.Collections.Generic;

using Talnetec.Video;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Widgets
{
	public class Application
	{
		private Widget rootWidget;
		private Video.Video video;
		private Vec2 mousePos = new Vec2();
		private MouseButtonState mouseButtonState = new MouseButtonState();
		private KeyState keyState = new KeyState();
		public bool KeepRootMaximized=true;

		public Application( Widget root, Video.Video video )
		{
			this.video = video;
			rootWidget = root;
			// The root starts at the video size; Walk then prints the widget tree to the console.
			root.Size = new Vec2( video.Width, video.Height);

			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler( handleKeyDown );
			Mouse.MouseMovement += new Mouse.MouseMovementEventHandler( handleMouseMove );
			Mouse.MouseButtonDown += new Mouse.MouseButtonDownEventHandler( handleMouseButton );
			Mouse.MouseButtonUp += new Mouse.MouseButtonUpEventHandler( handleMouseButton );
			video.ResizeEvent += new Video.Video.ResizeEventHandler( handleVideoResize );
			root.Walk();
		}

		private void handleMouseMove( object sender, Mouse.MouseMovementEventArgs mma ) {
			mousePos.X = mma.X;
			// Flips Y against the video height: with Height 600, a raw Y of 100 becomes 500.
			mousePos.Y = video.Height - mma.Y;
			rootWidget.OnMouseMove( mousePos, mouseButtonState );
		}

		private void handleMouseButton( object sender, Mouse.MouseButtonEventArgs mba ) {
			switch ( mba.Button ) {
				case Mouse.MouseButtons.Left: mouseButtonState.Button1Down = !mba.Up; break;
				case Mouse.MouseButtons.Right: mouseButtonState.Button2Down = !mba.Up; break;
				case Mouse.MouseButtons.Middle: mouseButtonState.Button3Down = !mba.Up; break;
				// Button values not listed here change no state but are still dispatched below.
				case Mouse.MouseButtons.WheelUp: mouseButtonState.Button4Down = !mba.Up; break;
				case Mouse.MouseButtons.WheelDown: mouseButtonState.Button5Down = !mba.Up; break;
			}
			if ( mba.Up ) {
				rootWidget.OnMouseButtonUp( mousePos, mouseButtonState );
			} else {
				rootWidget.OnMouseButtonDown( mousePos, mouseButtonState );
			}
			mouseButtonState.Button4Down = mouseButtonState.Button5Down = false;	// clear out wheel states
		}

		private void handleKeyDown( object sender, KeyBoard.KeyEventArgs kea ) {
			keyState.Pressed = true;
			keyState.KeyValue = kea.KeyValue;
			keyState.Modifiers = kea.Modifiers;
			rootWidget.OnKey( keyState );
		}
		private void handleKeyUp( object sender, KeyBoard.KeyEventArgs kea ) {
			keyState.Pressed = false;
			keyState.KeyValue = kea.KeyValue;
			rootWidget.OnKey( keyState );
		}

		private void handleVideoResize( object sender, int width, int height ) {
			// When false, resizes leave the root at its current size.
			if ( KeepRootMaximized ) {
				rootWidget.Size = new Vec2(width, height);
			}
		}

		/// <summary>
		/// Reused every frame and cleared before each collection, so only this frame's visible
		/// widgets are drawn, in the parent-before-child order Collect produces.
		/// </summary>
		private List<Widget> list = new List<Widget>();
		public void RunIteration() {
			Gl.glMatrixMode ( Gl.GL_PROJECTION );
			Gl.glPushMatrix ();
			Gl.glLoadIdentity();
			// Left 0, right Width+1, bottom Height, top -1: one unit per pixel with y growing
			// downward.
			Gl.glOrtho ( 0, video.Width + 1, video.Height, -1, -1, 1 );
			Gl.glMatrixMode ( Gl.GL_MODELVIEW );
			Gl.glPushMatrix ();
			Gl.glLoadIdentity();

			// collect visible widgets
			list.Clear();
			rootWidget.Collect( list );
			
			// render them
			foreach ( Widget group in list) {
				group.Render();
			}

			// Pops in reverse order of the pushes above and leaves GL_MODELVIEW current.
			Gl.glMatrixMode ( Gl.GL_PROJECTION );
			Gl.glPopMatrix ();
			Gl.glMatrixMode ( Gl.GL_MODELVIEW );
			Gl.glPopMatrix ();
		}
	}
}
