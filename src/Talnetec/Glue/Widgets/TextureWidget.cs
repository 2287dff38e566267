/*
 * A widget that draws one texture as a quad after its base rendering, using alpha blending. The
 * quad either fills the widget area or is drawn at Position using the texture's own pixel size.
 * When there is no texture, a solid pink placeholder fills the widget area.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Glue.Widgets
{
	public class TextureWidget : Widget
	{
		public Texture TextureMap;
		public bool StretchToFit;	// True if texture should be stretched to fit widget (then textureSize=Size), else orginal size
		public Vec4 TextureColor = new Vec4(1.0f, 1.0f, 1.0f, 1.0f);

		public TextureWidget()
		{
		}

		public TextureWidget(Widget parent)
		: base(parent)
		{
		}

		public override void Render()
		{
			if(!Visible) return;

			base.Render();

			Gl.glPushMatrix();
				// The parent's screen offset is applied so that Position and ParentArea are read
				// relative to the parent.
				if(parent != null) Gl.glTranslatef(parent.ScreenPosition.X, parent.ScreenPosition.Y, 0.0f);

				// blend
				Gl.glEnable(Gl.GL_BLEND);
				// Blends as source times alpha plus destination times one minus alpha, so
				// transparent pixels of the text bitmap let the background show.
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

				Gl.glEnable (Gl.GL_TEXTURE_2D);

				if(TextureMap != null)
				{
					Gl.glColor4fv(TextureColor.Array());
					TextureMap.Bind();
				}
				else
				{
					Gl.glDisable(Gl.GL_TEXTURE_2D);
					Gl.glColor4f(1.0f, 0.5f, 1.0f, 1.0f);
				}

				// Without a texture the placeholder fills the widget's area.
				if(StretchToFit || TextureMap == null)
				{
					ParentArea.glDrawQuad();
				}
				else
				{
					// The quad takes the texture's full size, not the widget's, so a 128x20
					// TextLabel draws a 128x32 quad.
					Gl.glTranslatef(Position.X, Position.Y, 0.0f);
					Gl.glBegin(Gl.GL_QUADS);
						Gl.glTexCoord2f(0,0); Gl.glVertex2f(0,                0);
						Gl.glTexCoord2f(1,0); Gl.glVertex2f(TextureMap.Width, 0);
						Gl.glTexCoord2f(1,1); Gl.glVertex2f(TextureMap.Width, TextureMap.Height);
						Gl.glTexCoord2f(0,1); Gl.glVertex2f(0,                TextureMap.Height);
					Gl.glEnd();
				}

				// Texturing is switched off again here, but blending stays enabled for later
				// drawing.
				Gl.glDisable(Gl.GL_TEXTURE_2D);

			Gl.glPopMatrix();
		}
	}
}
