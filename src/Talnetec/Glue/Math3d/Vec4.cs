/*
 * Holds four floats with componentwise arithmetic and turns a unit quaternion into an OpenGL
 * axis-angle rotation; glMul normalizes the fields in place first, so calling it changes the
 * stored values.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Math3d
{
	public class Vec4
	{
		public float X, Y, Z, W;

		public Vec4()
		{
		}

		public Vec4(float x)
		{
			X = Y = Z = W = x;
		}

		public Vec4(float x, float y, float z, float w)
		{
			X = x; Y = y; Z = z; W = w;
		}

		public Vec4(Vec3 v3, float w)
		{
			X = v3.X; Y = v3.Y; Z = v3.Z; W = w;
		}


		/// <summary>
		/// Scales in place and returns this same object; a zero vector is left unchanged.
		/// </summary>
		public Vec4 Normalize()
		{
			float n = (float)Math.Sqrt(X*X + Y*Y + Z*Z + W*W);
			if (n != 0) {
				X /= n;
				Y /= n;
				Z /= n;
				W /= n;
			}

			return this;
		}

		public void glMul()
		{
			Normalize();
			float am, ax, ay, az;
			double aa;
			am = X*X + Y*Y + Z*Z;
			// A zero vector part means there is no axis, so nothing is applied.
			if (am == 0)
				return;
			
			ax = (float)(X/am);
			ay = (float)(Y/am);
			az = (float)(Z/am);
			// Twice acos(W), in degrees: W = 0.7071 gives 2·π/4 = π/2, so 90.
			aa = Math.Acos(W)*2 * 360 / (2 * Math.PI);
			Gl.glRotated(aa, ax, ay, az);
		}


		public float[] Array() {
			float[] ret = new float[4];
			ret[0] = X;
			ret[1] = Y;
			ret[2] = Z;
			ret[3] = W;
			return ret;
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Z + ", " + W + ")";
		}


		// arithmetic
		static public Vec4 operator*(Vec4 v1, Vec4 v2)
		{
			return new Vec4(v1.X*v2.X, v1.Y*v2.Y, v1.Z*v2.Z, v1.W*v2.W);
		}

		static public Vec4 operator+(Vec4 v1, Vec4 v2)
		{
			return new Vec4(v1.X+v2.X, v1.Y+v2.Y, v1.Z+v2.Z, v1.W+v2.W);
		}

		static public Vec4 operator*(Vec4 v1, float f)
		{
			return new Vec4(v1.X*f, v1.Y*f, v1.Z*f, v1.W*f);
		}
	}
}
