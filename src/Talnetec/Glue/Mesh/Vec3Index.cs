using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One corner of a face: the index of its vertex in the mesh, and per texture channel the
	/// index of its texture coordinate.
	/// </summary>
	[Serializable]
	public class Vec3Index
	{
		public int Vec3;
		public List<int> UV = new List<int>();

		public override string ToString()
		{
			return "[" + Vec3 + "]";
		}
	}
}
