/*
 * Keyframe tracks for scene nodes. FloatAnimation samples time/value keys with a Catmull-Rom
 * spline. Float3Animation groups one optional track per axis and uses a caller's default for any
 * missing axis. PRSAnimation and LooakatCameraAnimation are scene nodes that hold such tracks. The
 * loader builds and attaches them, and glTranslate and glRotateXYZ pass sampled values straight
 * into OpenGL matrix calls.
 */
using System.Collections.Generic;
using Talnetec.Glue;
using Talnetec.Glue.Log;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class Keyframe
    {
        public Keyframe(float time, float value)
        {
            Time = time;
            Value = value;
        }
        public float Time;
        public float Value;
    }
    
    public class FloatAnimation : object
    {
        public List<Keyframe> Keys = new List<Keyframe>();
        
        /// <summary>
        /// Needs at least one key, since every path indexes Keys; the loader never builds an empty
        /// track.
        /// </summary>
        public float getValue(float time)
        {
            if (Keys.Count == 1)
            {
                return Keys[0].Value;
            }

            if (time < 0) // behind time 0
            {
                return Keys[0].Value;
            }
            
            // The scan keeps the segment whose start is below time and whose end is above it. An
            // exact hit on any key but the last returns at once. Keys at 0, 10 and 20 with time 15
            // give key 1.
            int key = -1;
            for (int i = 0; i < Keys.Count - 1; ++i)
            {
                if (Keys[i].Time == time)
                {
                    return Keys[i].Value;
                }

                if (Keys[i].Time < time)
                {
                    if (Keys[i + 1].Time > time)
                    {
                        key = i;
                    }
                }
            }
            // No segment was found: time is before the first key, or at or past the last one, so
            // that end's value is held.
            if (key == -1)
            {
                if (time < Keys[0].Time)
                {
                    return Keys[0].Value;
                } 
                else
                {
                    return Keys[Keys.Count - 1].Value;
                }
            }

            //Use catmull-rom spline, needs 4 keys                           
            int i0 = key - 1 >= 0 ? key - 1 : 1;
            // Missing neighbours are substituted. On the first segment p0 uses key 1, and on the
            // last segment (key = Count - 2) p3 uses key Count - 2, the same key as p1.
            int i1 = key;
            int i2 = key + 1;
            int i3 = key + 2 < Keys.Count ? key + 2 : Keys.Count - 2;

            float p0 = Keys[i0].Value;
            float p1 = Keys[i1].Value;
            float p2 = Keys[i2].Value;
            float p3 = Keys[i3].Value;
            // Equal ends return at once, so a flat hold does not bulge toward the neighbouring
            // keys.
            if (p1 == p2)
            {
                return p1;
            }

            float t0 = Keys[i1].Time;
            float t1 = Keys[i2].Time;
            // Keys at 10 and 20 with time 12.5 give t = 0.25; the polynomial yields p1 at t = 0
            // and p2 at t = 1.
            float t = (time - t0) / (t1 - t0);

            //spline
            return 0.5f *
                    ((2.0f * p1) +
                    (-p0 + p2) * t +
                    (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t * t +
                    (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t * t * t);
        }

        public override string ToString()
        {
            return "Keys: " + Keys.Count;
        }
    }

    public class Float3Animation
    {
        public FloatAnimation X;
        public FloatAnimation Y;
        public FloatAnimation Z;

        public void glTranslate(float time, Vec3 defPos)
        {
            float x = X == null ? defPos.X : X.getValue(time);
            float y = Y == null ? defPos.Y : Y.getValue(time);
            float z = Z == null ? defPos.Z : Z.getValue(time);
           
            Gl.glTranslatef(x, y, z);
        }

        public void glRotateXYZ(float time, Vec3 defRot)
        {
            float rotx = X == null ? defRot.X : X.getValue(time);
            float roty = Y == null ? defRot.Y : Y.getValue(time);
            float rotz = Z == null ? defRot.Z : Z.getValue(time);

            // Angles are in degrees. Since each call multiplies onto the current matrix, vertices
            // turn about Z first, then Y, then X.
            Gl.glRotatef(rotx, 1.0f, 0.0f, 0.0f);
            Gl.glRotatef(roty, 0.0f, 1.0f, 0.0f);
            Gl.glRotatef(rotz, 0.0f, 0.0f, 1.0f);
        }
        
        public Vec3 getValue(float time, Vec3 defVal)
        {
            float x = X == null ? defVal.X : X.getValue(time);
            float y = Y == null ? defVal.Y : Y.getValue(time);
            float z = Z == null ? defVal.Z : Z.getValue(time);
            return new Vec3(x,y,z);
        }

        public override string ToString()
        {
            return "x[" + X + "] y[" + Y + "] z[" + Z + "]";
        }
    }
    
    public class PRSAnimation : SceneNode
    {
        public Float3Animation Position;
        public Float3Animation Rotation;
        public Float3Animation Scale;

        /// <summary>
        /// Without a position track the default is used as is.
        /// </summary>
        public void glLoadPos(float time, Vec3 defPos)
        {
            if (Position != null)
            {
                Position.glTranslate(time, defPos);   
            }
            else
            {
                Gl.glTranslatef(defPos.X, defPos.Y, defPos.Z);
            }
        }
        
        public void glLoadRot(float time)
        {
            if (Rotation != null)
            {
                Rotation.glRotateXYZ(time, new Vec3(0, 0, 0));
            }
        }

        public override string ToString()
        {
            return Name + " p[" + Position + "] r[" + Rotation + "] s[" + Scale + "]";
        }
    }

    public class LooakatCameraAnimation : SceneNode
    {
        public Float3Animation Position;
        public FloatAnimation Roll;
        public Float3Animation Scale;

        public override string ToString()
        {
            return Name + " p[" + Position + "] r[" + Roll + "] s[" + Scale + "]";
        }
    }
}
