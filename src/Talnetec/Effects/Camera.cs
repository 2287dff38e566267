/*
 * Camera node that sets a fixed perspective projection, then aims the modelview at its CamTarget,
 * using animated positions for both ends when present. gluLookAt calls SetProjection itself, and
 * both do nothing without a Target.
 */
using Talnetec.Glue;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;


namespace Talnetec.Effects
{
    public class Camera : SceneNode
    {
        public Vec3 Position;
        public CamTarget Target;

        public void SetProjection()
        {
            if (Target == null)
                return;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Vertical field of view of about 34.5 degrees, 4:3 aspect, near plane 0.2 and far
            // plane 7000.
            Glu.gluPerspective(34.51599884033203, 1.3333333333333333, 0.2f, 7000);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }
		/// <summary>
		/// The last LooakatCameraAnimation child, evaluated at the owner's current frame, overrides
		/// the copy of Position.
		/// </summary>
		public Vec3 GetPositionNow () {
			Vec3 newpos = new Vec3(Position);
			foreach (SceneNode n in Children)
				if (n is LooakatCameraAnimation) {
					LooakatCameraAnimation l = n as LooakatCameraAnimation;
					newpos = l.Position.getValue(Owner.CurrentFrame, Position);
				}
			return newpos;
		}
        /// <summary>
        /// Z is up. The target takes the position of its last PRSAnimation child that has a
        /// Position track.
        /// </summary>
        public void gluLookAt()
        {
            if (Target == null)
                return;

            SetProjection();

			Vec3 newtartgetpos = new Vec3(Target.Position);
			// Unlike GetPositionNow, this loop skips children that have no Position track.
			foreach (SceneNode n in Target.Children) {
				if (n is PRSAnimation && (n as PRSAnimation).Position != null) {
					PRSAnimation l = n as PRSAnimation;
					newtartgetpos = l.Position.getValue(Owner.CurrentFrame, Target.Position);
				}
			}
			Vec3 newpos = GetPositionNow();
			Glu.gluLookAt(newpos.X,newpos.Y,newpos.Z, newtartgetpos.X,newtartgetpos.Y,newtartgetpos.Z, 0d,0d,1d);
        }
		public override string ToString () {
			return Name +" "+ Position + " " + Target;
		}
    }
}
