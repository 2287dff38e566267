using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// Axis-aligned rectangle between two corners, used by the widgets for hit tests and drawing.
	/// </summary>
	public class Rect
	{
		public Vec2 Min, Max;

		public Rect(Vec2 min, Vec2 max)
		{
			Min = min; Max = max;
		}

		public Rect(float x1, float y1, float x2, float y2) : this(new Vec2(x1, y1), new Vec2(x2, y2))
		{
		}

		public bool Hit(Vec2 p)
		{
			return p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y;
		}

		public void glDrawQuad()
		{
			draw(Gl.GL_QUADS);
		}

		public void glDrawLines()
		{
			draw(Gl.GL_LINE_LOOP);
		}

		private void draw(int mode)
		{
			Gl.glBegin(mode);
				Gl.glVertex2f(Min.X, Min.Y);
				Gl.glVertex2f(Max.X, Min.Y);
				Gl.glVertex2f(Max.X, Max.Y);
				Gl.glVertex2f(Min.X, Max.Y);
			Gl.glEnd();
		}
	}
}
