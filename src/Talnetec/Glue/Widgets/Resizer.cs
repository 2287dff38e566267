/*
 * A drag handle that draws a shaded triangle and resizes its parent while button 1 is held after a
 * press on it. The parent takes the new size only while both sides stay above MinSize.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Talnetec.Video;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Glue.Widgets
{
	public class Resizer : Widget
	{
		private bool dragging;
		private Vec2 dragPos;

		public Vec2 MinSize;	// should be at least two times the size

		public Resizer()
		{
			Size = new Vec2(20, 20);
		}

		public Resizer(Widget parent)
		: base(parent)
		{
			Size = new Vec2(20, 20);
		}

		public override void OnResize()
		{
			// With the 20x20 default size, the parent can shrink only while staying above 40x40.
			MinSize = Size * 2;
		}

		public override void Render()
		{
			if(!Visible) return;

			base.Render();

			Gl.glPushMatrix();
				Gl.glTranslatef(ScreenPosition.X, ScreenPosition.Y, 0.0f);

				// Only the first vertex takes this colour, and the other two are dark, so the
				// shading runs out from the corner.
				if(dragging) Gl.glColor4fv(Style.BorderColorLight.Array());
				else         Gl.glColor4fv(FadeOutColor().Array());

				Gl.glBegin(Gl.GL_TRIANGLES);
					Gl.glVertex2f(Size.X, Size.Y);
					Gl.glColor4fv(Style.BorderColorDark.Array());
					Gl.glVertex2f(Size.X, 0);
					Gl.glVertex2f(0,      Size.Y);
				Gl.glEnd();

			Gl.glPopMatrix();
		}

		public override void OnMouseButtonDown(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseButtonDown(pos, state);

			if(state.Button1Down && LocalArea.Hit(pos))
			{
				dragPos = pos;
				dragging = true;
			}
		}

		public override void OnMouseButtonUp(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseButtonUp(pos, state);

			if(!state.Button1Down && dragging)
			{
				dragging = false;

				FadeOutStart();
			}
		}

		public override void OnMouseMove(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseMove(pos, state); // propagate to children

			if(dragging && parent != null)
			{
				// The new size is the handle's far corner plus the movement since the press,
				// because dragPos is not updated while dragging. For example, a handle at (80,80)
				// of size 20, pressed at (5,5) and moved to (15,10), gives a size of (110,105).
				Vec2 newSize = Size + Position + pos - dragPos;

				if(newSize.X > MinSize.X && newSize.Y > MinSize.Y)
				{
					parent.Size = newSize;
				}
			}
		}
	}
}
