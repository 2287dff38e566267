/*
 * Blurs a texture on the GPU, optionally keeping only its bright parts first and then adding the
 * blur back over the original. Initialize must run before Draw. It creates two 512x512 offscreen
 * buffers once, shared by every instance, and compiles the three shaders. Draw blurs three times,
 * bouncing between the two buffers with a shrinking sample spread. It then draws the result at
 * full screen size.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class BlurPixelshaded : Effect
	{
		/// <summary>
		/// Static fields, so all instances share these buffers, and each Draw overwrites what
		/// another instance left in them.
		/// </summary>
		static Texture renderBuffer = null;
		static Texture renderBuffer2 = null;

		// parameters
		[Parameter] public Parser radius;
		[Parameter] public Texture texture;
		[Parameter] public float timer;

		[Parameter] public int highlightOn;

		/// <summary>
		/// The highlight shader computes max(0, (c - sub) * mul) per channel. For example, c = 0.5
		/// with the defaults gives (0.5 - 0.2) * 4.1 = 1.23, and any c at or below 0.2 gives 0.
		/// </summary>
		[Parameter] public Parser mulR = new Parser ("4.1");
		[Parameter] public Parser mulG = new Parser ("4.1");
		[Parameter] public Parser mulB = new Parser ("4.1");
		[Parameter] public Parser mulA = new Parser ("4.1");

		[Parameter] public Parser subR = new Parser ("0.2");
		[Parameter] public Parser subG = new Parser ("0.2");
		[Parameter] public Parser subB = new Parser ("0.2");
		[Parameter] public Parser subA = new Parser ("0.2");

		Shader shader;
		Shader hlShader;
		Shader addShader;


		/// <summary>
		/// Averages 16 samples at fixed offsets scaled by bf*scale in texture units. With bf = 0.01
		/// and scale 8, samples land up to about 0.08 from the pixel.
		/// </summary>
		static string fragmentShader = @"
			uniform sampler2D T0;
			uniform float bf;
			uniform float scale;
			void main(void) {
				vec2 kernel[16];
				kernel[0] = vec2( -0.627955, -0.192227 );
				kernel[1] = vec2( -0.102321, -0.052551 );
				kernel[2] = vec2( 0.031971, -0.833506 );
				kernel[3] = vec2( 0.964006, 0.939178 );
				kernel[4] = vec2( -0.532050, 0.780129 );
				kernel[5] = vec2( 0.752531, -0.377451 );
				kernel[6] = vec2( 0.694767, 0.337059 );
				kernel[7] = vec2( 0.244456, 0.581036 );
				kernel[8] = vec2( 0.615339, -0.863584 );
				kernel[9] = vec2( -0.950707, -0.674839 );
				kernel[10] = vec2( -0.935346, 0.447946 );
				kernel[11] = vec2( -0.444211, -0.732845 );
				kernel[12] = vec2( 0.401385, -0.044408 );
				kernel[13] = vec2( -0.997905, 0.940210 );
				kernel[14] = vec2( -0.042914, 0.994714 );
				kernel[15] = vec2( -0.462629, 0.301998 );
				vec2 uv = gl_TexCoord[0].xy;
				vec4 color = vec4(0);

				for (int i = 0; i < 16; i++) {
				  color += texture2D(T0, uv+(kernel[i]*vec2(bf*scale)));
				}

				color /= vec4(16);

				gl_FragColor = color;
			} ";


		/// <summary>
		/// sign() snaps the quad's corners to ±1, and (pos + 1) / 2 maps them to texture
		/// coordinates 0..1, so the current matrices have no effect.
		/// </summary>
		static string vertexShader = @"
			void main(void) {
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				vec2 tc;
				tc = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
				gl_TexCoord[0].xy = tc.xy;
			}";

		static string highlightsFrag = @"
			uniform sampler2D Texture0;
			uniform vec4 color;
			uniform vec4 mul;

			void main(void)
			{
				vec4 c = texture2D(Texture0, gl_TexCoord[0].xy);
				gl_FragColor = max(vec4(0), (c-color)*mul);
			}";

		static string simpleFrag = @"
			uniform sampler2D Texture0;
			void main(void)
			{
				gl_FragColor = texture2D(Texture0, gl_TexCoord[0].xy);
			}";



		public override void Initialize()
		{
			if (renderBuffer == null) {
				renderBuffer = TextureManager.NewUntitled(512, 512, true);
			}

			if (renderBuffer2 == null) {
				renderBuffer2 = TextureManager.NewUntitled(512, 512, true);
			}

			shader = ShaderManager.LoadShaderByString("BlurPixelshaded", vertexShader, fragmentShader);
			hlShader = ShaderManager.LoadShaderByString("BlurPixelshaded_hl", vertexShader, highlightsFrag);
			addShader = ShaderManager.LoadShaderByString("BlurPixelshaded_add", vertexShader, simpleFrag);
		
			// Edge clamping makes offset samples past a border repeat the edge texel instead of
			// wrapping to the opposite side.
			renderBuffer.ClampS = Texture.Clamp.Edge;
			renderBuffer.ClampT = Texture.Clamp.Edge;

			renderBuffer2.ClampS = Texture.Clamp.Edge;
			renderBuffer2.ClampT = Texture.Clamp.Edge;
		}


		private void DrawQuad()
		{
			Gl.glBegin( Gl.GL_QUADS );
				Gl.glVertex2d(-1, -1);
				Gl.glVertex2d( 1, -1);
				Gl.glVertex2d( 1, 1);
				Gl.glVertex2d(-1, 1);
			Gl.glEnd();
		}


		public override object Draw()
		{
			Gl.glViewport(0, 0, renderBuffer.Width, renderBuffer.Height);
			// The offscreen passes and the opaque original are drawn without blending.
			Gl.glDisable(Gl.GL_BLEND);
			// The timer goes into the radius expression as variable 0 before it is evaluated.
			radius.SetVar(0, timer);
			radius.Calculate();

			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			// highlights extraction
			Texture input;

			// The highlights go into renderBuffer2. The second blur pass overwrites that buffer
			// only after the first pass has read them.
			if (highlightOn != 0) {
				// output = 0  input = texture
				texture.Bind(0);

				hlShader.Bind();
				float[] mul = { mulR.Calculate(), mulG.Calculate(), mulB.Calculate(), mulA.Calculate() };
				float[] sub = { subR.Calculate(), subG.Calculate(), subB.Calculate(), subA.Calculate() };
				hlShader.SetUniform("mul", mul);
				hlShader.SetUniform("color", sub);
				hlShader.SetUniform("Texture0", 0);
				renderBuffer2.BindFBO();
					DrawQuad();
				Texture.UnBindFBO();

				input = renderBuffer2;

			} else {
				input = texture;
			}
			///////////////////

			shader.Bind();
			shader.SetUniform("bf", radius.Calculate());
			shader.SetUniform("T0", 0);

			// The first pass spreads samples widest (8x), then 4x and 1x. Each narrower pass
			// smooths the gaps left by the sparse 16 samples of the pass before.
			shader.SetUniform("scale", 8f);
			// --- rd buffer 1 << input
			renderBuffer.BindFBO();
				input.Bind(0);
				DrawQuad();
			Texture.UnBindFBO();

			shader.SetUniform("scale", 4f);
			// --- rd buffer 2 << input = rd buffer 1
			renderBuffer2.BindFBO();
				// Each pass reads the buffer the previous pass wrote. The final blur ends up in
				// renderBuffer.
				input = renderBuffer;
				input.Bind(0);
				DrawQuad();
			Texture.UnBindFBO();

			renderBuffer.BindFBO();
				shader.SetUniform("scale", 1f);
				// --- rd buffer 1 << input = rd buffer 2
				input = renderBuffer2;
				input.Bind(0);
				DrawQuad();
			Texture.UnBindFBO();

			// BLUR DONE

			Gl.glViewport(0, 0, Configuration.Width, Configuration.Height);

			// With highlights on, the original is drawn opaque first. Then the blur is added twice
			// with ONE,ONE blending, so it counts double.
			if (highlightOn != 0) {
				addShader.Bind();
				addShader.SetUniform("Texture0", 0);
				texture.Bind(0);
				DrawQuad();
				Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
				Gl.glEnable(Gl.GL_BLEND);
				
				renderBuffer.Bind(0);
				DrawQuad();
				
				// second 
				DrawQuad();
			} else {
				// Without highlights, only the blurred image is shown, replacing the original.
				addShader.Bind();
				addShader.SetUniform("Texture0", 0);
				renderBuffer.Bind(0);
				DrawQuad ();
			}
			
			Gl.glPopMatrix();
			Shader.UnBind();
			return 0;
		}
	}
}
