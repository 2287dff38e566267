/*
 * Blurs a texture by a per-pixel amount read from a second map texture. Draw runs a 16-sample
 * shader into two shared 512x512 offscreen buffers, each pass reading the previous result, then
 * runs it once more while drawing the second buffer to the screen with the chosen blend mode and
 * alpha. Initialize must run before Draw so that the shader and buffers exist.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects{
	public class BlurMap: Effect{
		
		[Parameter(Strings=new string[]{"blend","add","mul"})]public string 		type = "blend";
		[Parameter]public Parser		alpha = new Parser("0.9");
		[Parameter]public Parser		radius;
		[Parameter]public Texture		texture;
		[Parameter]public Texture		blurmap;
		[Parameter]public float 		timer;
		
		private Shader		shader;
		
		static Texture		renderBuffer = null;
		static Texture		renderBuffer2 = null;
				
		/// <summary>
		/// Each of the 16 fixed offsets is scaled by the map texel's xy and by factor, so where the
		/// map is (0,0) no blur happens; e.g. factor 0.01 and map (1,1) shift sample 3 by about
		/// (0.0096, 0.0094). Output alpha comes from the vertex colour set in Draw.
		/// </summary>
		private static string fragmentShader = @"
uniform sampler2D Texture0;
uniform sampler2D Texture1;
uniform float factor;

void main(void)
{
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
      color += texture2D(Texture0, uv+(kernel[i]*texture2D(Texture1, uv).xy*vec2(factor)));
   }
   
   color /= vec4(16);
   
   gl_FragColor = vec4(color.rgb, gl_Color.a);
}";
		
		/// <summary>
		/// sign() snaps vertices to ±1 and texture coordinates are remapped to 0..1 with y flipped,
		/// so the quad fills the target whatever the matrices hold.
		/// </summary>
		private static string vertexShader = @"
			void main(void) {
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				vec2 tc;
				tc = (vec2( gl_Position.x, -gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
				gl_TexCoord[0].xy = tc.xy;
				gl_FrontColor = gl_Color;
			}";
		
		public override void Initialize(){

			if(renderBuffer == null){
				renderBuffer = TextureManager.NewUntitled(512, 512, true);
			}
			
			if(renderBuffer2 == null){
				renderBuffer2 = TextureManager.NewUntitled(512, 512, true);
			}
			
			shader = ShaderManager.LoadShaderByString("BlurMap", vertexShader, fragmentShader);
		}
		
		void DrawQuad(){
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glVertex2d(-1, 1);
			Gl.glVertex2d(1, 1);
			Gl.glVertex2d(1, -1);
			Gl.glVertex2d(-1, -1);
			Gl.glEnd();
		}
		
		public override object Draw(){
			
			// The viewport must match the 512x512 offscreen buffers while both passes run; the
			// screen size is restored before the final draw.
			Gl.glViewport(0,0,renderBuffer.Width,renderBuffer.Height);
			// The offscreen passes replace what is in the buffers; blending is for the final draw.
			Gl.glDisable(Gl.GL_BLEND);

			// Variable 0 of the radius expression receives the timer, so the blur strength can
			// change over time.
			radius.SetVar(0, timer);
			radius.Calculate();
			
			// The blend function chosen here only takes effect at the final screen draw, when
			// blending is enabled again; an unknown type throws before any matrix push or shader
			// bind.
			switch(this.type){
			case "add":
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
				break;
			case "mul":
				Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_COLOR);
				break;
			case "blend":
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
				break;
			default:
				throw new Error("you can not do : "+this.type);
			}
			
			if(this.alpha != null){
				Gl.glColor4d(1,1,1,alpha.Calculate());
			}else{
				// With no alpha expression the final draw uses 0.9.
				Gl.glColor4d(1,1,1,0.9d);
			}
			
			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			shader.Bind();

			shader.SetUniform("factor", radius.Calculate());
			shader.SetUniform("Texture0", 0);
			texture.Bind(0);
			shader.SetUniform("Texture1", 1);
			blurmap.Bind(1);
			
			
			// Pass one blurs the source into renderBuffer; pass two below blurs that result again
			// into renderBuffer2 with the same map and factor.
			renderBuffer.BindFBO();
			texture.Bind(0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			DrawQuad();
			Texture.UnBindFBO();
			
			renderBuffer2.BindFBO();
			renderBuffer.Bind(0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			DrawQuad();
			Texture.UnBindFBO();

			
			Gl.glViewport(0, 0, Configuration.Width, Configuration.Height);
			Gl.glEnable(Gl.GL_BLEND);
			
			// The shader is still bound, so this screen draw is a third blur pass.
			renderBuffer2.Bind(0);
			DrawQuad();
			
			Gl.glPopMatrix();
			Shader.UnBind();
			return 0;
		}
	}
}
