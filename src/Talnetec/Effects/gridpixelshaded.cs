/*
 * Draws a full-screen quad that shows a texture whose sample coordinates wobble over time, using a
 * GLSL shader pair built from the two strings below. Initialize compiles the shaders once and
 * stores them in the shader field, so it must run before Draw. Draw evaluates the four Parser
 * expressions with the current timer, sets the blend mode named by type, passes the results as
 * uniforms and renders the quad on texture unit 0.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class GridPixelshaded: Effect
	{
		private Shader shader;
		
		[Parameter]
		public float timer;
	
		[Parameter]
    	public Texture texture;
		[Parameter]
		public Parser veel = new Parser("0.4");
		[Parameter]
		public Parser amplitude = new Parser("13.05");
		[Parameter]
		public Parser speed = new Parser("4.0");
		[Parameter]
		public Parser zoom = new Parser("0.518");
		
		/// <summary>
		/// Draw maps this to a glBlendFunc pair, and any value outside these three makes Draw
		/// throw.
		/// </summary>
		[Parameter(Strings=new string[]{"blend","add","mul"})]   // add mul blend
   		public string type = "blend";
	
		public GridPixelshaded ()
		{
        	Console.WriteLine("GridPixelshaded constructor called");
		}
		
		~GridPixelshaded()
		{
			Console.WriteLine("deinit called");
		}
		
		/// <summary>
		/// Each pixel scales its coordinate by zoom around the centre 0.5 and then adds sine and
		/// cosine offsets. For example, zoom 0.5 maps t.x 0 to 0.25 before the offset.
		/// </summary>
		string fragmentShaderString = 	
			"uniform sampler2D texture;\r\n" +
			"uniform float time;\r\n" + 
			"uniform float veel;\r\n" +
			"uniform float amplitude;\r\n" +
			"uniform float speed;\r\n" +
			"uniform float zoom;\r\n" +
			"\r\n" + 
			"varying vec2 t;\r\n" +
			"\r\n" + 
			"void main(void)\r\n" + 
			"{\r\n" +
			"   vec2 tc;\r\n" + 
			"   tc.x = (.5 + zoom * (t.x-.5)) + sin(cos(t.y*veel)+time*speed)*amplitude;\r\n" +
			"   tc.y = (.5 + zoom * (t.y-.5)) + cos(sin(t.x*veel)+time*speed)*amplitude;\r\n" +
			"   gl_FragColor = texture2D( texture, tc );\r\n" + 
			"}";
	
		/// <summary>
		/// sign snaps each vertex to ±1, and t maps that range to 0..1, so t comes from the
		/// position and not from glTexCoord.
		/// </summary>
		string vertexShaderString = 
			"varying vec2  t;\r\n" +
			"\r\n" + 
			"\t\t\tvoid main(void)\r\n" +
			"\t\t\t{\r\n" +
			"\t\t\t   gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );\r\n" +
			"\t\t\t   gl_Position = sign( gl_Position );\r\n" +
			"\t\t\t\t\r\n" +
			"\t\t\t   t = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );\r\n" +
			"\t\t\t}";

		public override void Initialize ()
		{
			shader = ShaderManager.LoadShaderByString("GridPixelshaded", vertexShaderString, fragmentShaderString);
		}
		
		public override object Draw ()
		{
			// Each expression gets timer as variable 0 before Calculate reads it below.
			veel.SetVar(0, timer);
			amplitude.SetVar(0, timer);
			speed.SetVar(0, timer);
			zoom.SetVar(0, timer);
		
			Gl.glEnable(Gl.GL_BLEND);
			
			switch (type)
			{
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
					throw new Error("you can not do " + type);
			}
	
			shader.Bind();
			shader.SetUniform("time",timer);
			shader.SetUniform("veel", veel.Calculate());
			shader.SetUniform("amplitude",amplitude.Calculate());
			shader.SetUniform("speed",speed.Calculate());
			shader.SetUniform("zoom",zoom.Calculate());

			Gl.glPushMatrix();
				Gl.glLoadIdentity();
				Gl.glEnable(Gl.GL_TEXTURE_2D);
				// The sampler uniform is 0 to match texture unit 0, which is activated on the next
				// line.
				shader.SetUniform("texture",0);
				Gl.glActiveTextureARB(Gl.GL_TEXTURE0);
				texture.Bind();
				
				Gl.glEnable(Gl.GL_TEXTURE_2D);
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
				Gl.glLoadIdentity();
				Gl.glBegin(Gl.GL_QUADS);
					Gl.glTexCoord2d(0.0,1.0);Gl.glVertex2d(-1.0,-1.0);
	            	Gl.glTexCoord2d(1.0,1.0);Gl.glVertex2d(1.0,-1.0);
	            	Gl.glTexCoord2d(1.0,0.0);Gl.glVertex2d(1.0,1.0);
	            	Gl.glTexCoord2d(0.0,0.0);Gl.glVertex2d(-1.0,1.0);
				Gl.glEnd();
			Gl.glPopMatrix();
			
			// Unbinding after the quad stops the shader from applying to drawing done afterwards.
			Shader.UnBind();
		
			return 0;
		}
	}
}
