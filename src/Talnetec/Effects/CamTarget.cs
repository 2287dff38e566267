/*
 * Named scene node holding the point a Camera aims at.
 */
using Tao.OpenGl;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;

namespace Talnetec.Effects {
	public class CamTarget:SceneNode {
		public Vec3 Position;
		public override string ToString () {
			return Name + " " + Position;
		}
	}
}
