using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// A loaded scene: materials and cameras by name, and meshes, drawn through the selected
	/// camera.
	/// </summary>
	[Serializable]
	public class Scene
	{
		public Dictionary<string, Material> Materials = new Dictionary<string, Material>();
		public List<Mesh> Meshes = new List<Mesh>();
		public Dictionary<string, Camera> Cameras = new Dictionary<string, Camera>();
		private Camera camera;

		public void SelectCamera(string name)
		{
			if(!Cameras.ContainsKey(name)) throw new Error("no camera " + name + " in the scene");
			camera = Cameras[name];
		}

		/// <summary>
		/// Draws the scene at offset 0..1 of its animation, seen through the selected camera.
		/// </summary>
		public void Draw(float time)
		{
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			camera.DoCamera(time);
			foreach(Mesh mesh in Meshes)
			{
				mesh.Draw(time);
			}
		}

		public void DestroyInternalDataKeepDisplayList()
		{
			foreach(Mesh mesh in Meshes)
			{
				mesh.DestroyInternalData();
			}
		}
	}
}
