/*
 * Holds a perspective camera that is either steered directly or driven by keyframed channels, and
 * loads its view into OpenGL. The move and rotate methods change Position and the three basis
 * vectors, which DoCamera() turns into gluPerspective and gluLookAt calls. DoCamera(keyFrame)
 * first applies the fog settings, then either takes that manual path or reads position, look-at
 * point and roll from Path at the given keyframe. PushMatrix and PopMatrix bracket these calls so
 * the projection and modelview matrices they change can be restored.
 */
using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d
{
    [Serializable]
    public class Camera
    {
		/// <summary>
		/// When true, DoCamera(keyFrame) ignores Path and uses Position, Direction and UpVector
		/// instead.
		/// </summary>
		public bool manual;
		/// <summary>
		/// Direction is an offset from Position to the look-at point and is not kept at unit
		/// length: it starts as (0, 0, -4) and becomes length 1 after any RotateX or RotateY.
		/// </summary>
		public Vec3 
			Position,
			Direction,
			RightVector,
			UpVector;
		public Keyframer Path;
		public string Name;
		public Vec3 Rotation;
		private Vec3 shake;
		public float Fov,
					 ClipNear,
					 ClipFar,
					 AspectRatio;

		public bool FogEnabled;
		public float FogNear, FogFar;
		/// <summary>
		/// Zero selects linear fog between FogNear and FogFar; any other value selects GL_EXP.
		/// </summary>
		public int FogExponential;
		public float[] FogColor = new float[4];

		public Camera ()
		{
			init();
		}

		public Camera (string name)
		{
			init();
			this.Name = name;
		}

		private void init() {
			Position = new Vec3(0.0f, 0.0f, 0.0f);
			Path = new Keyframer();
			Rotation = new Vec3(0.0f, 0.0f, 0.0f);
			RightVector = new Vec3 ( 1, 0, 0 );
			UpVector = new Vec3 ( 0, 1, 0 );
			Direction = new Vec3 ( 0, 0, -4 );
			Fov = 10;
			ClipNear = 2;
			ClipFar = 1500;
			AspectRatio = 4.0f/3.0f;
			manual = false;
		}


		// to allow simple orbiting camera, and similar, we also have
		// direct control over the camera
		public void Move(Vec3 direction) {
			Position += direction;
		}

		/// <summary>
		/// Angles are in half-turns because they are multiplied by PI, so 0.5 turns RightVector a
		/// quarter turn toward UpVector. Rotation only records the last angle, while the vectors
		/// turn from their current state, so repeating a call keeps rotating.
		/// </summary>
		public void RotateZ(float angle) {
			Rotation.Z = angle;
			RightVector = (RightVector * Math.Cos(Rotation.Z * Math.PI) + UpVector * Math.Sin(Rotation.Z * Math.PI)).Normalize();
			// Rebuilds UpVector so it stays perpendicular to Direction and the new RightVector.
			UpVector = -1.0f * Vec3.Cross(Direction, RightVector);
		}

		public void RotateY(float angle) {
			Rotation.Y = angle;
			Direction = (Direction * Math.Cos(Rotation.Y * Math.PI) - RightVector * Math.Sin(Rotation.Y * Math.PI)).Normalize();
			RightVector = Vec3.Cross(Direction, UpVector);
		}

		public void RotateX(float angle) {
			Rotation.X = angle;
			Direction = (Direction * Math.Cos(Rotation.X * Math.PI) + UpVector * Math.Sin(Rotation.X * Math.PI)).Normalize();
			UpVector = -1.0f * Vec3.Cross(Direction, RightVector);
		}


		public void MoveForward( float Distance )
		{
			// Steps against Direction and scales with its length: with the default (0, 0, -4), a
			// Distance of 1 adds 4 to Z.
			Position = Position - ( Direction * Distance );
		}

		public void StrafeRight( float Distance )
		{
			Position = Position + ( RightVector * Distance );
		}

		public void MoveUpward( float Distance )
		{
			Position = Position + ( UpVector * Distance );	
		}
		
		public void Shake(float amount) {
			shake = new Vec3(0.0f, 1.0f, 0.0f) * amount;
		}

		public void DoCamera()
		{
			Vec3 ViewPoint = Position + Direction;
			
			Gl.glPointSize ( 20.0f );
			// Resets whichever matrix is current, so the perspective and look-at below are stacked
			// onto that one matrix.
			Gl.glLoadIdentity ();
			
			Glu.gluPerspective ( Fov, AspectRatio, ClipNear, ClipFar );
			Glu.gluLookAt (
				((double)Position.X), ((double)Position.Y), ((double)Position.Z),
				((double)ViewPoint.X), ((double)ViewPoint.Y), ((double)ViewPoint.Z),
				((double)UpVector.X) , ((double)UpVector.Y) , ((double)UpVector.Z) );
		}

		public void DoCamera(float keyFrame)
		{
			if (FogEnabled) {
				Gl.glEnable(Gl.GL_FOG);
				if (FogExponential==0) {
					Gl.glFogf(Gl.GL_FOG_MODE, Gl.GL_LINEAR);
				} else {

					Gl.glFogf(Gl.GL_FOG_MODE, Gl.GL_EXP);
				}
				Gl.glFogf(Gl.GL_FOG_START, FogNear);
				Gl.glFogf(Gl.GL_FOG_END, FogFar);
				Gl.glFogfv(Gl.GL_FOG_COLOR, FogColor);
			}
			

			// The timeline branch does not reset the current matrix first, so projection, roll and
			// look-at multiply onto whatever the caller left loaded.
			if ( manual )
			{
				DoCamera();
			} else {	/* use timeline */
				
				Vec3 Pos = new Vec3();
				Pos.X = Path[Keyframer.ChannelType.Pos_x].GetInterpolatedKeyframeNormalized(keyFrame);
				Pos.Y = Path[Keyframer.ChannelType.Pos_y].GetInterpolatedKeyframeNormalized(keyFrame);
				Pos.Z = Path[Keyframer.ChannelType.Pos_z].GetInterpolatedKeyframeNormalized(keyFrame);
														 
				Vec3 Look = new Vec3();
				Look.X = Path[Keyframer.ChannelType.Look_x].GetInterpolatedKeyframeNormalized(keyFrame);
				Look.Y = Path[Keyframer.ChannelType.Look_y].GetInterpolatedKeyframeNormalized(keyFrame);
				Look.Z = Path[Keyframer.ChannelType.Look_z].GetInterpolatedKeyframeNormalized(keyFrame);
				
				float Roll = Path[Keyframer.ChannelType.Roll].GetInterpolatedKeyframeNormalized(keyFrame);

				Glu.gluPerspective ( Fov, 
					AspectRatio, 
					ClipNear,
					ClipFar );
				
				// Roll is in degrees about the Z axis and is applied before gluLookAt, so it spins
				// the finished view.
				Gl.glRotated ( Roll, 0.0f, 0.0f, 1.0f );
				
				Glu.gluLookAt (
					(double)Pos.X, (double)Pos.Y, (double)Pos.Z,
					(double)Look.X, (double)Look.Y, (double)Look.Z,
					(double)UpVector.X, (double)UpVector.Y, (double)UpVector.Z );

			}
		}

		/// <summary>
		/// Must be paired with PopMatrix, which pops in reverse order and leaves GL_MODELVIEW as
		/// the current mode.
		/// </summary>
		public void PushMatrix()
		{
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
		}
		public void PopMatrix()
		{
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
		}
	
		public override string ToString() {
 			 string msg = "";
			 msg = msg + "path : " + Path;
			 return msg;
		}
    }



}
