/*
 * Skeleton effect: its constructor, Initialize and Deinitialize do nothing, and Draw just pushes
 * then pops the OpenGL matrix and returns null.
 */
using Talnetec.Glue;
using Tao.OpenGl; 

namespace Talnetec.Effects
{
    public class EffectTemplate1 : Effect
    {
        [Parameter]
        public float timer;

        public EffectTemplate1()
        {       

        }

        public void Initialize()
        {

        }

        public void Deinitialize()
        {

        }

        public override object Draw()
        {
            
            // The matched push and pop leave the matrix stack as it was.
            Gl.glPushMatrix();         
            Gl.glPopMatrix();
            return null;
        }
    }
}
