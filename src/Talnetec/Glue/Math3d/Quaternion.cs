using System;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// A rotation as a quaternion; a new one is no rotation.
	/// </summary>
	[Serializable]
	public class Quaternion
	{
		public float X, Y, Z, W = 1;

		/// <summary>
		/// Applies the rotation to the current GL matrix.
		/// </summary>
		public void glMul()
		{
			new Vec4(X, Y, Z, W).glMul();
		}
	}
}
