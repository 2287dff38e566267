/*
 * Draws its text into a GDI+ bitmap and uploads that bitmap as an OpenGL texture that
 * TextureWidget then draws. Setting Text redraws the bitmap at once. OnResize first reallocates
 * the bitmap and texture at a power-of-two size between 32 and 1024, then redraws the text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Log;
using Tao.OpenGl;

namespace Talnetec.Glue.Widgets
{
	public class TextLabel : TextureWidget
	{
		public enum Align
		{
			Center,
			Left,
			Right
		}

		protected string text;
		public Align Alignment;

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				updateTexture();
			}
		}

		protected Font font; // instead of a style

		// current resolution of the text texture
		private int textSizeX = 32;
		private int textSizeY = 32;

		private void initLabel()
		{
			// The default text is "Empty " followed by the widget's Name.
			initLabel("Empty " + Name);
		}

		private void initLabel(string txt)
		{
			setFont();
			// Size is set before Text because the Text setter calls updateTexture, which draws
			// into gfx and bm, and only reInitTexture creates those.
			Size = Style.LabelSize;
			StretchToFit = false;

			Text = txt;
		}

		public TextLabel()
		{
			initLabel();
		}

		public TextLabel(Widget parent)
		: base(parent)
		{
			initLabel();
		}

		private void setFont()
		{
			font = new Font(Style.FontFamily, Style.FontSize);
		}

		private Bitmap bm;
		protected Graphics gfx;

		private void reInitTexture()
		{
			// Each side is rounded up to a power of two, so 128x20 becomes 128x32 and 100x20
			// becomes 128x32; the result is then clamped to 32..1024.
			Vec2 newTextureSize = new Vec2((int)Math.Pow(2, Math.Ceiling(Math.Log(Size.X, 2))), (int)Math.Pow(2, Math.Ceiling(Math.Log(Size.Y, 2))));

			if(newTextureSize.X < 32) newTextureSize.X = 32;
			if(newTextureSize.Y < 32) newTextureSize.Y = 32;
			if(newTextureSize.X > 1024) newTextureSize.X = 1024; // max resolution is 1024x1024
			if(newTextureSize.Y > 1024) newTextureSize.Y = 1024;

			// create a new texture bitmap
			if(bm == null || textSizeX != (int)newTextureSize.X || textSizeY != (int)newTextureSize.Y)
			{
				if(TextureMap != null) TextureMap.Destroy();

				textSizeX = (int)newTextureSize.X;
				textSizeY = (int)newTextureSize.Y;
				if(gfx != null) gfx.Dispose();
				if(bm != null) bm.Dispose();
				bm  = new Bitmap(textSizeX, textSizeY);
				gfx = Graphics.FromImage(bm);
				TextureMap = TextureManager.NewUntitled(textSizeX, textSizeY, false);
			}
		}

		private void updateTexture()
		{
			// The text is laid out in the widget's own size at the top-left of the bitmap, and the
			// rest of the bitmap stays transparent.
			RectangleF layoutRectangle = new RectangleF(0, 0, Size.X, Size.Y);

			gfx.Clear(Color.FromArgb(0));
			// TextColor holds r, g, b and a in X, Y, Z and W, and FromArgb takes alpha first. Each
			// component must lie in 0..1, or FromArgb throws.
			Brush b = new SolidBrush(Color.FromArgb((int)(Style.TextColor.W * 255), (int)(Style.TextColor.X * 255), (int)(Style.TextColor.Y * 255), (int)(Style.TextColor.Z * 255)));
			StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
			format.LineAlignment = StringAlignment.Center;
			switch(Alignment)
			{
				case Align.Left:   format.Alignment = StringAlignment.Near; break;
				case Align.Right:  format.Alignment = StringAlignment.Far; break;
				case Align.Center: format.Alignment = StringAlignment.Center; break;
			}

			gfx.DrawString(text, font, b, layoutRectangle, format);

			// opengl
			Rectangle tempRect = new Rectangle(0, 0, textSizeX, textSizeY);

			// 32bpp ARGB is stored in memory as B, G, R, A bytes, which matches the GL_BGRA
			// upload. The whole bitmap is uploaded again on every text change.
			System.Drawing.Imaging.BitmapData bmData = bm.LockBits(tempRect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			TextureMap.Bind();
			Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, textSizeX, textSizeY, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, bmData.Scan0);
			bm.UnlockBits(bmData);
		}

		public override void OnResize()
		{
			reInitTexture();
			updateTexture();
		}
	}
}
