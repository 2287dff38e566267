/*
 * A serializable pair of float U and V texture coordinates.
 */
using System;

namespace Talnetec.Glue.Mesh
{
	[Serializable]
	public class TextureCoordinate
	{
		public float U, V;
	}
}
