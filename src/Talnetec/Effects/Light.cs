/*
 * Light node whose doGL loads color, attenuation and an optionally animated position into OpenGL
 * light LightNr, so LightNr 2 drives GL_LIGHT2; Render draws nothing.
 */
using System;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Effects {
	public class Light : SceneNode {
		public Vec3 Position;
		public Vec4 Rotation;
		public int LightNr;
		public LightType Type;
		public Vec4 Color;
		public float Multiplier;
		public float NearAttenStart;
		public float NearAttenEnd;
		public float FarAttenStart;
		public float FarAttenEnd;
		public LightAttenuationType AttenType;
		public float AttenRadius;
		public override string ToString () {
			string s = "";
			s += Name +" ";
			s += Position + " ";
			s += Rotation + " ";
			if (Parent != null)
				s += Parent.Name + " ";
			s += "Color: " + Color + " ";
			s += "Type: " + Type + " ";
			return s;
		}
		public override void Render () {
		}
		public void doGL (float time) {
			Vec4 Amb = new Vec4(1f,1f,1f,1f);
			int light = Gl.GL_LIGHT0 + LightNr;
			Gl.glLightfv(light, Gl.GL_AMBIENT,			(Color * Multiplier).Array());
			Gl.glLightfv(light, Gl.GL_DIFFUSE,			(Color * Multiplier).Array());
			Gl.glLightfv(light, Gl.GL_SPECULAR,			(Amb * Multiplier).Array());
			// With quadratic attenuation at 0, a vertex 100 units away gets 1/(1+0.01*100), half
			// the light.
			Gl.glLightf(light, Gl.GL_CONSTANT_ATTENUATION, 1.0f);
            Gl.glLightf(light, Gl.GL_LINEAR_ATTENUATION, 0.01f);
			Vec3 newpos = new Vec3(Position);
			// The last PRSAnimation child with a Position track wins, evaluated at time rather
			// than the owner's frame.
			foreach (SceneNode n in Children)
				if (n is PRSAnimation) {
					PRSAnimation l = n as PRSAnimation;
					if (l.Position != null)
						newpos = l.Position.getValue(time, Position);
				}
			// w = 1 makes a positional light, which OpenGL transforms by the modelview matrix
			// current at this call.
			Vec4 lightposition = new Vec4(newpos.X, newpos.Y, newpos.Z, 1);
			Gl.glLightfv(light, Gl.GL_POSITION,			lightposition.Array());
		}
	}
}
