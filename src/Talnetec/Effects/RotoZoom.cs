/*
 * Draws a full-screen quad through a GLSL shader that samples a texture at coordinates shifted by
 * an offset, then rotated and scaled about a center point. Each parameter is an expression parser.
 * Draw passes the current timer into each one as variable 0, evaluates it and uploads the result
 * as a uniform, so the effect can animate over time. Initialize must run before Draw, because Draw
 * binds the shader that Initialize compiles.
 */
using Tao.OpenGl;

namespace Talnetec.Effects
{
	/** Rotation and/or zoom effect. */
	public class RotoZoom : Glue.Effect
	{
		/// <summary>
		/// Rotation and zoom are applied together about (centerx, centery), so a zoom above 1
		/// samples a wider area. With angle 0, zoom 2 and a center of 0.5, u=1 maps to
		/// 0.5+0.5*2=1.5.
		/// </summary>
		private static string fragmentShaderProg =
			@"
			uniform sampler2D Texture0;
			uniform float posx;
			uniform float posy;
			uniform float zoom;
			uniform float angle;
			uniform float centerx;
			uniform float centery;
			void main(void) {
				float u = posx+gl_TexCoord[0].x;
				float v = posy+gl_TexCoord[0].y;
				float s = sin(angle)*zoom;
				float c = cos(angle)*zoom;
				vec2 tc = vec2(centerx + (u - centerx) * c + (v - centery) * s, centery + (v - centery) * c - (u - centerx) * s);
				gl_FragColor = texture2D(Texture0, tc);
			}
		";

		/// <summary>
		/// The sign call snaps each corner to ±1. Texture coordinates then map x from -1..1 to 0..1
		/// with y flipped, so vertex (-1,-1) gets (0,1).
		/// </summary>
		private static string vertexShaderProg =
			@"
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
		
		Glue.Shader shader;
		
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser angle = new Talnetec.Glue.Parser ("6");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser centerx = new Talnetec.Glue.Parser ("0.5");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser centery = new Talnetec.Glue.Parser ("0.5");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser posx = new Talnetec.Glue.Parser ("0");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser posy = new Talnetec.Glue.Parser ("0");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Parser zoom = new Talnetec.Glue.Parser ("2.6");
		[Talnetec.Glue.Parameter]
		public Talnetec.Glue.Texture texture;

		[Talnetec.Glue.Parameter]
		public float timer;
		
		public override void Initialize()
		{

			shader = Talnetec.Glue.ShaderManager.LoadShaderByString ("RotoZoom", vertexShaderProg, fragmentShaderProg);
		}
		
		public override object Draw ()
		{

			// The timer must be set before Calculate so that expressions using variable 0 see the
			// current time.
			posx.SetVar(0, timer);
			posy.SetVar(0, timer);
			centerx.SetVar(0, timer);
			centery.SetVar(0, timer);
			zoom.SetVar(0, timer);
			angle.SetVar(0, timer);
			
			shader.Bind ();
			shader.SetUniform ("angle", angle.Calculate());
			shader.SetUniform("centerx", centerx.Calculate());
			shader.SetUniform("centery", centery.Calculate());
			shader.SetUniform("posx", posx.Calculate());
			shader.SetUniform("posy", posy.Calculate());
			shader.SetUniform("zoom", zoom.Calculate());
			// The sampler reads unit 0, which matches texture.Bind(0) below.
			shader.SetUniform ("Texture0", 0);

			texture.Bind (0);

			Gl.glBegin(Gl.GL_QUADS);
				Gl.glVertex2d(-1, -1);
				Gl.glVertex2d(1, -1);
				Gl.glVertex2d(1, 1);
				Gl.glVertex2d(-1, 1);
			Gl.glEnd();
			Glue.Shader.UnBind ();			
			return 0;
		}
	}
}
