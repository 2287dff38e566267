using System;

namespace Talnetec.Glue.Mesh
{
	[Serializable]
	public class Material
	{
		public string Name;

		public override string ToString()
		{
			return Name;
		}
	}
}
