/*
 * Pixelates a texture by drawing a full-screen quad through a shader that snaps each texture
 * coordinate to a coarse grid. Each Draw feeds timer into the size expression, uses the result as
 * the block factor, binds shader and texture, draws, then unbinds. Initialize must run first,
 * since it creates the shader that Draw binds.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Pixelater : Effect
    {
        Shader shader;
        [Parameter] public Parser size = new Parser("0.4");
        [Parameter] public float timer;
        [Parameter] public Texture texture;

		/// <summary>
		/// Coordinates snap toward 0.5 in steps of 1/(blockyNess*255); with 0.4 a step is 1/102 of
		/// the texture, so larger values give smaller blocks.
		/// </summary>
		string fragmentShaderString =
            @"uniform sampler2D Texture0;
		uniform float blockyNess;
		varying vec2 texCoord;
		void main(void) {
			float u = texCoord.x;
			float v = texCoord.y;
			u = float(float(int((u - 0.5) * blockyNess * 255.0)) / blockyNess) / 255.0 + 0.5;
			v = float(float(int((v - 0.5) * blockyNess * 255.0)) / blockyNess) / 255.0 + 0.5;
			gl_FragColor = texture2D( Texture0, vec2(u,v) );
		}";

		/// <summary>
		/// texCoord comes from the sign of the vertex position, mapping corners -1..1 to 0..1.
		/// </summary>
		string vertexShaderString =
            @"varying vec2  texCoord;
		void main(void) {
			gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
			gl_Position = sign( gl_Position );
			texCoord = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
		}";

		public override void Initialize()
        {
            shader = ShaderManager.LoadShaderByString("Pixelater", vertexShaderString, fragmentShaderString);
            
        }

        public override object Draw()
        {
            // The timer must be set before Calculate so the expression uses this frame's value.
            size.SetVar(0, timer);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            shader.Bind();
            shader.SetUniform("blockyNess", size.Calculate());
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// The sampler reads texture unit 0.
			shader.SetUniform("Texture0", 0);
			texture.Bind();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2d(0.0, 1.0); Gl.glVertex2d(-1.0, -1.0);
			Gl.glTexCoord2d(1.0, 1.0); Gl.glVertex2d(+1.0, -1.0);
			Gl.glTexCoord2d(1.0, 0.0); Gl.glVertex2d(+1.0, +1.0);
			Gl.glTexCoord2d(0.0, 0.0); Gl.glVertex2d(-1.0, +1.0);
			Gl.glEnd();
			Gl.glPopMatrix();
            Shader.UnBind();
            return 0;
        }
    }
}
