using Tao.OpenGl;
using Talnetec.Glue;
namespace Talnetec.Effects {
	public class Distort : Effect {
		private Shader shader;
		[ Parameter ]
		public float timer;
		[ Parameter ]
		public Texture textureMap;
		[ Parameter ]
		public Texture distortMap;


		/// <summary>
		/// Each loop step samples Texture0 at texCoord shifted by distortRadius*(0.5 -
		/// Texture1.rg), with Texture1 read on a circle of blurRadius around texCoord. A channel of
		/// 0.5 gives no shift, and 1.0 with distortRadius 0.5 shifts by -0.25.
		/// </summary>
		private string fragmentShaderString = @"uniform sampler2D Texture0;
			uniform sampler2D Texture1;

			varying vec2 texCoord;
			uniform float blurRadius;
			uniform float distortRadius;
			uniform int blurPasses;


			void main(void)
			{
				vec4 c = vec4(0.0);
				for (float i = 0.0; i < 2.0*3.14; i += 2.0*3.14/float(blurPasses)) {
					c += texture2D( Texture0, 
							texCoord + 
							distortRadius*(0.5-vec2(texture2D( Texture1,   texCoord + 
										blurRadius*vec2(sin(i),cos(i))
										)))
							)   ;
				}
				gl_FragColor = c/float(blurPasses+1);
			}";

		/// <summary>
		/// sign() snaps every vertex to -1 or 1 so the quad fills the screen. texCoord is derived
		/// from that position (-1 maps to 0, 1 maps to 1), so the glTexCoord values are not read by
		/// this shader.
		/// </summary>
		private string vertexShaderString = @"varying vec2  texCoord;

			void main(void)
			{
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				texCoord = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );

			}";

		// Here's where the variables that point to shader parameters should go //
		[ Parameter ]
		public Parser passes = new Parser("7");
		[ Parameter ]
		public Parser radius = new Parser("0.5");
		[ Parameter ]
		public Parser distort = new Parser("0.5");
		
		public Distort() {

		}
		~Distort() {

		}

		public override void Initialize() {
			this.shader = new Shader("blender");
			this.shader.SetVertexByString(this.vertexShaderString);
			this.shader.SetFragmentByString(this.fragmentShaderString);
			this.shader.Build();
		}

		public override object Draw() {
			// Set vars for all the new parametrics based off of timer variable //
			passes.SetVar(0, this.timer);
			radius.SetVar(0, this.timer);
			distort.SetVar(0, this.timer);

			// Calculate new values //
			int iPasses = (int)passes.Calculate();
			float fRadius = radius.Calculate();
			float fDistort = distort.Calculate();
					  
			// All the shader stuff is here //
			//        Bind shader first       //
			shader.Bind();

			// Set uniforms //
			shader.SetUniform("blurPasses", iPasses);
			shader.SetUniform("blurRadius", fRadius);
			shader.SetUniform("distortRadius", fDistort);

			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			
			// The distortion map goes to texture1 //
			shader.SetUniform("Texture1", 1);
			this.distortMap.Bind(1);

			// Set texture to Gl texture0, and tell the shader //
			shader.SetUniform("Texture0", 0);
			Gl.glActiveTextureARB(Gl.GL_TEXTURE0);
			this.textureMap.Bind();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glTexCoord2d(0,1); Gl.glVertex2d(-1,-1); 
			Gl.glTexCoord2d(1,1); Gl.glVertex2d( 1,-1);
			Gl.glTexCoord2d(1,0); Gl.glVertex2d( 1, 1);
			Gl.glTexCoord2d(0,0); Gl.glVertex2d(-1, 1);
			Gl.glEnd();

			Gl.glPopMatrix();
			// Unbind the shader //
			Shader.UnBind();

			return 0;

		}
	}
}
