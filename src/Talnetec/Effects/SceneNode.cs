/*
 * Scene graph nodes share a Scene3d Owner, and most operations recurse through Children, so a call
 * on the root reaches the whole tree. Object3d compiles its faces into one display list, and
 * Render applies its animated transform, draws through its Material, adds optional overlays, then
 * renders children in the same matrix. Sort orders siblings by squared distance to the selected
 * camera.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Effects {
	public class SceneNode : IRenderable,IComparable {
		public string Name;
		public SceneNode Parent;
		public List<SceneNode> Children;
		public Scene3d Owner;
		public SceneNode () {
			Children = new List<SceneNode>();
		}
		public void Walk (int depth) {
			for (int i=0; i<depth; ++i) {
				Console.Write(".");
			}
			Console.WriteLine(this);
			foreach (SceneNode node in Children) {
				node.Walk(depth+1);
			}
		}
		/// <summary>
		/// Depth-first, pre-order search that returns the first node whose Name equals name, or
		/// null when none matches.
		/// </summary>
		public SceneNode findNodeByName (string name) {
			if (Name == name)
				return this;
			foreach (SceneNode c in Children) {
				SceneNode ret = c.findNodeByName(name);
				if (ret != null)
					return ret;
			}
			return null;
		}
		/// <summary>
		/// -1 means no display list; FreeGL resets it, so a second call does nothing for this node.
		/// </summary>
		protected int displayList = -1;
		public virtual void FreeGL () {
            if (displayList != -1)
            {
                Gl.glDeleteLists(displayList,1);
                displayList = -1;
            }
			foreach (SceneNode c in Children)
				c.FreeGL();
		}
		public virtual void CompileDisplayList () {
			foreach (SceneNode c in Children)
				c.CompileDisplayList();
		}
		public virtual void ExecuteDisplayList () {
			foreach (SceneNode c in Children)
				c.ExecuteDisplayList();
		}
		public virtual void Render () {
			foreach (SceneNode c in Children)
				c.Render();
		}
		public List<Light> GetAllLights () {
			List<Light> lights = new List<Light>();
			if (this is Light) {
				lights.Add(this as Light);
			}
			foreach (SceneNode c in Children)
				lights.AddRange(c.GetAllLights());
			return lights;
		}
		/// <summary>
		/// Sorts each child list nearest first through CompareTo; List.Sort is not stable, so nodes
		/// at equal distance can swap.
		/// </summary>
		public virtual void Sort () {
			Children.Sort();
			foreach (SceneNode c in Children)
				c.Sort();
		}
		public override string ToString () {
			return GetType() + " " + Name;
		}
		public virtual float DistanceToCamera () {
			return 0f;
		}
		/// <summary>
		/// Orders by DistanceToCamera in ascending order; base nodes report 0 and so compare equal.
		/// Anything that is not a SceneNode, null included, throws.
		/// </summary>
		public virtual int CompareTo (object obj) {
			if (obj is SceneNode) {
				SceneNode other = obj as SceneNode;
				float thisDistance = DistanceToCamera();
				float otherDistance = other.DistanceToCamera();
				if (thisDistance == otherDistance)
					return 0;
				if (thisDistance < otherDistance)
					return -1;
				return 1;
			}
			throw new Error("object is not a SceneNode");
		}
	}
	/// <summary>
	/// Mesh node: Faces index into Vertices, Normals and TexChannels, and Render calls Material
	/// without a null check.
	/// </summary>
	public class Object3d : SceneNode {
		public MaterialBase Material;
		public Vec3 Position;
		public Vec4 Rotation;
		public Vec3 Scale;
		public Vec3[] Vertices;
		public Vec3[] Normals;
		public List<Vec3>[] TexChannels;
		public TriFace[] Faces;
		public override string ToString () {
			string s = "";
			s += Name +" ";
			s += Position + " ";
			s += Rotation + " ";
			s += Scale + " ";
			if (Parent != null)
				s += Parent.Name + " ";
			if (Material != null)
				s += Material.Name + " ";
			s += "vertices: " + Vertices.Length + " ";
			s += "normals: " + Normals.Length + " ";
			s += "Faces: " + Faces.Length + " ";
			s += "tex channels: " + TexChannels.Length + " ";
			foreach (List<Vec3> l in TexChannels)
				s += "uvw array: " + l.Count + " ";
			return s;
		}
		public override void  CompileDisplayList ()
		{
            
            displayList = Tao.OpenGl.Gl.glGenLists(1);
			Gl.glNewList(displayList, Gl.GL_COMPILE);
				Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (TriFace f in Faces)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Normal and texture coordinates are set before glVertex because OpenGL
                        // stores the current attributes with each vertex.
                        Normals[f.Normal[j]].glNormal();
                        for (int c = 0; c < TexChannels.Length; c++)
                        {
                            TexChannels[c][f.TexCoord[c, j]].BindTextureChannel(c);
                        }
                        Vertices[f.Vertex[j]].glVertex();
                    }
                }
				Gl.glEnd();
			Gl.glEndList();
			// The geometry is kept after compiling: ToString and the normals overlay read it.
			foreach (SceneNode c in Children)
				c.CompileDisplayList();
		}
		public override void  ExecuteDisplayList ()
		{
			Gl.glCallList(displayList);
		}
		/// <summary>
		/// Squared distance is enough for ordering without a square root: a camera at (0,0,10) and
		/// an object at (0,0,4) give 36.
		/// </summary>
		public override float DistanceToCamera ()
		{
			Vec3 campos = Owner.SelectedCamera.GetPositionNow();
			Vec3 objpos = GetPositionNow();
			return (campos - objpos).LengthSQR;
		}
		/// <summary>
		/// Only the last PRSAnimation child is considered; if it has no Position track, the static
		/// Position is returned even when an earlier child has one.
		/// </summary>
		public Vec3 GetPositionNow () {
			PRSAnimation prs = null;
			foreach (SceneNode n in Children)
				if (n is PRSAnimation)
					prs = n as PRSAnimation;
			if (prs != null && prs.Position != null)
				return prs.Position.getValue(Owner.CurrentFrame, Position);
			return Position;
		}
		public override void  Render ()
		{
			DistanceToCamera();
			// Translate, rotate, then scale: vertices are scaled first, rotated next and moved to
			// pos last.
			Gl.glPushMatrix();
			Vec3 pos = GetPositionNow();
			pos.glTranslate();
			PRSAnimation prs = null;
			foreach (SceneNode n in Children)
				if (n is PRSAnimation)
					prs = n as PRSAnimation;
			if (prs != null) 
				prs.glLoadRot(Owner.CurrentFrame);
			else
                Rotation.glMul();
            Scale.glScale();
			Material.Render(this);
			// Draws each vertex normal as a line 5 units long with additive blending, from Faces,
			// Vertices and Normals.
			if (Owner.ShowNormals)
			{
				Gl.glEnable(Gl.GL_BLEND);
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
				// Alpha 0.8 with additive blending adds 0.24 to each color channel for every line.
				Gl.glColor4f(0.3f,0.3f,0.3f,0.8f);
				Gl.glBegin(Gl.GL_LINES);
                foreach (TriFace f in Faces)
                {
                    Vertices[f.Vertex[0]].glVertex();
                    Vertices[f.Vertex[0]].glVertex(Normals[f.Normal[0]],5);


                    Vertices[f.Vertex[1]].glVertex();
                    Vertices[f.Vertex[1]].glVertex(Normals[f.Normal[1]],5);

                    Vertices[f.Vertex[2]].glVertex();
                    Vertices[f.Vertex[2]].glVertex(Normals[f.Normal[2]],5);
                }
                Gl.glEnd();
				Gl.glColor4f(1,1,1,1);
				Gl.glDisable(Gl.GL_BLEND);
			}
			// Children render inside this node's matrix, so they inherit its transform.
			foreach (SceneNode c in Children)
				c.Render();
			if (Owner.ShowAxis) {
				// The depth test is off so the 10-unit red X, green Y and blue Z axes draw over
				// the mesh; it is re-enabled afterwards regardless of its earlier state.
				Gl.glDisable(Gl.GL_DEPTH_TEST);
				Gl.glBegin(Gl.GL_LINES);
					Gl.glColor3f(.7f, 0, 0);
					Gl.glVertex3f(0,0,0);
					Gl.glVertex3f(10,0,0);
					Gl.glColor3f(0, .7f, 0);
					Gl.glVertex3f(0,0,0);
					Gl.glVertex3f(0,10,0);
					Gl.glColor3f(0, 0, .7f);
					Gl.glVertex3f(0,0,0);
					Gl.glVertex3f(0,0,10);
				Gl.glEnd();
				Gl.glColor3f(1,1,1);
				Gl.glEnable(Gl.GL_DEPTH_TEST);
			}
			Gl.glPopMatrix();
		}
	}
}
