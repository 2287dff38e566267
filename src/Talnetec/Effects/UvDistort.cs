/*
 * Draws a full-screen quad whose pixels come from one texture, sampled at coordinates shifted by a
 * second texture's red and green channels. Initialize must run before Draw so the shader exists.
 */
using Tao.OpenGl;

using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class UvDistort : Effect
	{
		[Parameter]
		public Texture texture;

		[Parameter]
		public Texture redgreen;

		[Parameter]
		public float timer;

		Shader shader;

		/// <summary>
		/// The red and green values are added to the coordinate as read, so a red of 0.5 shifts
		/// sampling half the texture's width.
		/// </summary>
		static string fragmentShaderProg = @"
			uniform sampler2D Texture0;
			uniform sampler2D Texture1;
			void main(void)	{
				vec2 tc = gl_TexCoord[0].xy;
				vec2 offs = texture2D(Texture1, tc).rg;
				tc += offs;
				gl_FragColor = texture2D(Texture0, tc);
			}
		";

		/// <summary>
		/// Vertex (-1,-1) yields texture coordinate (0,1) and vertex (1,1) yields (1,0), flipping
		/// y.
		/// </summary>
		static string vertexShaderProg = @"
			void main(void) {
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				vec4 tc;
				tc.zw = vec2(0,0);
				tc.xy = (vec2( gl_Position.x, - gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
				tc = gl_TextureMatrix[0] * tc;
				gl_TexCoord[0].xy = tc.xy;
			}
			";

		public override void Initialize()
		{
			shader = ShaderManager.LoadShaderByString("UvDistort", vertexShaderProg, fragmentShaderProg);
		}

		public override object Draw()
		{
			shader.Bind();

			shader.SetUniform("Texture0", 0);
			texture.Bind(0);

			shader.SetUniform("Texture1", 1);
			redgreen.Bind(1);

			Gl.glBegin(Gl.GL_QUADS);

			Gl.glVertex2d(-1, -1);
			Gl.glVertex2d(1, -1);
			Gl.glVertex2d(1, 1);
			Gl.glVertex2d(-1, 1);

			Gl.glEnd();

			Shader.UnBind();

			return 0;
		}
	}
}
