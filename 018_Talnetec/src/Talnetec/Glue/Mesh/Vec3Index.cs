using System;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One corner of a face: the index of its vertex in the mesh.
	/// </summary>
	[Serializable]
	public class Vec3Index
	{
		public int Vec3;

		public override string ToString()
		{
			return "[" + Vec3 + "]";
		}
	}
}
