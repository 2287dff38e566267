/*
 * A serializable named material that pairs a diffuse texture with a lightmap.
 */
using System;

namespace Talnetec.Glue.Mesh
{
	[Serializable]
	public class Material
	{
		public string Name;
		public Texture Diffuse;
		public Texture Lightmap;

		public override string ToString()
		{
			return Name;
		}
	}
}
