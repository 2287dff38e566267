using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
	[Serializable]
	public class Vec3
	{
		public float X, Y, Z;

		public Vec3()
		{
		}

		public Vec3(float x, float y, float z)
		{
			X = x; Y = y; Z = z;
		}

		public Vec3(Vec3 v) : this(v.X, v.Y, v.Z)
		{
		}

		/// <summary>
		/// Scales in place to length 1 and returns this instance; a zero vector is left as it is.
		/// </summary>
		public Vec3 Normalize()
		{
			float n = (float)Math.Sqrt(LengthSQR);
			if (n != 0) {
				X /= n;
				Y /= n;
				Z /= n;
			}
			return this;
		}

		/// <summary>
		/// The squared length, X*X + Y*Y + Z*Z.
		/// </summary>
		public float LengthSQR
		{
			get { return X*X + Y*Y + Z*Z; }
		}

		public void glVertex()
		{
			Gl.glVertex3f(X, Y, Z);
		}

		/// <summary>
		/// The vertex at this point plus length times the given direction.
		/// </summary>
		public void glVertex(Vec3 direction, float length)
		{
			Gl.glVertex3f(X + direction.X * length, Y + direction.Y * length, Z + direction.Z * length);
		}

		public void glNormal()
		{
			Gl.glNormal3f(X, Y, Z);
		}

		public void glTranslate()
		{
			Gl.glTranslatef(X, Y, Z);
		}

		public void glScale()
		{
			Gl.glScalef(X, Y, Z);
		}

		/// <summary>
		/// This vector as the texture coordinate of texture unit channel.
		/// </summary>
		public void BindTextureChannel(int channel)
		{
			Gl.glMultiTexCoord3f(Gl.GL_TEXTURE0 + channel, X, Y, Z);
		}

		public static Vec3 Cross(Vec3 a, Vec3 b)
		{
			return new Vec3(a.Y*b.Z - a.Z*b.Y, a.Z*b.X - a.X*b.Z, a.X*b.Y - a.Y*b.X);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Z + ")";
		}

		static public Vec3 operator+(Vec3 v1, Vec3 v2)
		{
			return new Vec3(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
		}

		static public Vec3 operator-(Vec3 v1, Vec3 v2)
		{
			return new Vec3(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
		}

		static public Vec3 operator*(Vec3 v, double f)
		{
			return new Vec3((float)(v.X * f), (float)(v.Y * f), (float)(v.Z * f));
		}

		static public Vec3 operator*(double f, Vec3 v)
		{
			return v * f;
		}
	}
}
