using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;
using T = Talnetec.Glue.Math3d.Keyframer.ChannelType;

namespace Talnetec.Glue.Mesh
{
	/// <summary>
	/// One object of a scene: its vertices (in the 3D package's axes, which LocalAxis turns into
	/// OpenGL's), texture coordinates per channel, faces and animation, drawn from a display list.
	/// </summary>
	[Serializable]
	public class Mesh
	{
		/// <summary>
		/// The scene's materials, which the faces use.
		/// </summary>
		public Dictionary<string, Material> Materials;
		public Matrix LocalAxis = new Matrix();
		public Keyframer Animation = new Keyframer();
		public List<Vec3> Vertices = new List<Vec3>();
		public List<List<TextureCoordinate>> Textures = new List<List<TextureCoordinate>>();
		public List<Face> Faces = new List<Face>();
		private int displayList;

		public Mesh(Dictionary<string, Material> materials)
		{
			Materials = materials;
		}

		/// <summary>
		/// Compiles the faces, each with its material's diffuse texture (channel 0's coordinates),
		/// or untextured white without one.
		/// </summary>
		public void MakeDisplayList()
		{
			displayList = Gl.glGenLists(1);
			Gl.glNewList(displayList, Gl.GL_COMPILE);
			Gl.glColor3f(1, 1, 1);
			foreach(Face face in Faces)
			{
				if(face.Material.Diffuse != null)
				{
					face.Material.Diffuse.Bind();
					Gl.glEnable(Gl.GL_TEXTURE_2D);
				}
				else
				{
					Gl.glDisable(Gl.GL_TEXTURE_2D);
				}
				Gl.glBegin(Gl.GL_POLYGON);
				foreach(Vec3Index corner in face.data)
				{
					if(corner.UV.Count > 0)
					{
						TextureCoordinate uv = Textures[0][corner.UV[0]];
						Gl.glTexCoord2f(uv.U, uv.V);
					}
					Vertices[corner.Vec3].glVertex();
				}
				Gl.glEnd();
			}
			Gl.glEndList();
		}

		/// <summary>
		/// Draws the mesh with its animation at offset 0..1 of its keys.
		/// </summary>
		public void Draw(float time)
		{
			Gl.glPushMatrix();
			Gl.glMultMatrixf(LocalAxis.ColumnMajor());
			if(Animation.Has(T.Pos_x)) Animation.Get(time, T.Pos_x, T.Pos_y, T.Pos_z).glTranslate();
			if(Animation.Has(T.Rot_w))
			{
				Vec3 axis = Animation.Get(time, T.Rot_x, T.Rot_y, T.Rot_z);
				new Quaternion { X = axis.X, Y = axis.Y, Z = axis.Z, W = Animation[T.Rot_w].GetInterpolatedKeyframeNormalized(time) }.glMul();
			}
			if(Animation.Has(T.Scale_x)) Animation.Get(time, T.Scale_x, T.Scale_y, T.Scale_z).glScale();
			Gl.glCallList(displayList);
			Gl.glPopMatrix();
		}

		/// <summary>
		/// Lets go of the geometry; the display list still draws it.
		/// </summary>
		public void DestroyInternalData()
		{
			Vertices = null;
			Textures = null;
			Faces = null;
		}
	}
}
