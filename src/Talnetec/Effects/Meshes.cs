/*
 * Plain index records: for each triangle corner, TriFace holds indices into an Object3d's vertex,
 * normal and texture-channel arrays.
 */
using Tao.OpenGl;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;

namespace Talnetec.Effects {
	public class Int3 {
		public int X,Y,Z;
		public override string ToString () {
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
	public class TriFace {
		public int[] Vertex;
		public int[] Normal;
		public int MatID;
		public int[,] TexCoord;
	}
}
