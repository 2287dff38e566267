/*
 * A serializable two-component float vector; each operator builds a new Vec2 and leaves both
 * operands unchanged.
 */
using System;

namespace Talnetec.Glue.Math3d
{
	[Serializable]
	public class Vec2
	{
		public float X, Y;

		public Vec2()
		{
		}

		public Vec2(float x, float y)
		{
			X = x; Y = y;
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ")";
		}

		static public Vec2 operator+(Vec2 v1, Vec2 v2)
		{
			return new Vec2(v1.X + v2.X, v1.Y + v2.Y);
		}

		static public Vec2 operator-(Vec2 v1, Vec2 v2)
		{
			return new Vec2(v1.X - v2.X, v1.Y - v2.Y);
		}

		/// <summary>
		/// Only vector times float is defined, so writing f * v does not compile.
		/// </summary>
		static public Vec2 operator*(Vec2 v, float f)
		{
			return new Vec2(v.X * f, v.Y * f);
		}
	}
}
