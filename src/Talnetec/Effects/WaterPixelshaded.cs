/*
 * Draws a full-screen quad through a GLSL shader that distorts one texture by another. For each
 * pixel, the fragment shader samples the direction map at Steps evenly spaced points on a circle
 * of the current radius. It keeps the longest sample and shifts the texture lookup by its xy.
 * Initialize must run before Draw, which sets blending from type and evaluates Radius after
 * handing it timer.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class WaterPixelshaded : Effect
    {
        Shader shader;
        [Parameter]
        public float timer;

        [Parameter]
        public Texture texture, direction;

        /// <summary>
        /// Only a strictly longer sample replaces maxDir, so ties keep the earliest angle; with
        /// steps at zero or below the loop never runs and the texture is drawn unshifted.
        /// </summary>
        string fragmentShaderString = @"
uniform sampler2D textureMap;
uniform sampler2D directionMap;

varying vec2 texCoord;

uniform float radius;
uniform float steps;

void main(void)
{
      vec3 dir = vec3(0.0);
      vec3 c1;
      vec3 maxDir = vec3(0.0);
      float twoPi = 6.28318531;

      for (float x = 0.0; x < steps; x++) {
          c1 = texture2D( directionMap, 
             texCoord.xy + radius * vec2(cos(x*twoPi/steps),sin(x*twoPi/steps))).xyz;
         if (length(c1) > length(maxDir)) {
            maxDir = c1;
         }
          
      }
    gl_FragColor = texture2D( textureMap, texCoord + maxDir.xy);
}
";
        /// <summary>
        /// sign snaps each vertex to ±1 and texCoord maps that to 0..1, so corner (-1,-1) samples
        /// (0,0) and (1,1) samples (1,1).
        /// </summary>
        string vertexShaderString =  @"varying vec2  texCoord;

			void main(void)
			{
			   gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
			   gl_Position = sign( gl_Position );
				
			   texCoord = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
			}";


        [Parameter]
        public Parser Radius = new Parser("0.4");

        [Parameter]
        public float Steps = 16f;

        [Parameter(Strings = new[] { "blend", "add", "mul" })]
        public string type = "blend";

        public override void Initialize()
        {
            shader = ShaderManager.LoadShaderByString("WaterPixelshaded", vertexShaderString, fragmentShaderString);
        }


        public override object Draw()
        {

            // Must precede Radius.Calculate below so the radius follows the current timer.
            Radius.SetVar(0, timer);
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
                    // Any other type value stops drawing before the shader is bound.
                    throw new Error("you can't do :" + type);
            }
            shader.Bind();
            shader.SetUniform("radius", Radius.Calculate());
            shader.SetUniform("steps", Steps);

            // Unit numbers must match the sampler uniforms: textureMap reads unit 0, directionMap
            // unit 1.
            texture.Bind(0);
            shader.SetUniform("textureMap", 0);
            direction.Bind(1);
            shader.SetUniform("directionMap", 1);

            Gl.glPushMatrix();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
            texture.Bind();


            Gl.glBegin(Gl.GL_QUADS);

            Gl.glVertex2d(-1.0, -1.0);
            Gl.glVertex2d(1.0, -1.0);
            Gl.glVertex2d(1.0, 1.0);
            Gl.glVertex2d(-1.0, 1.0);

            Gl.glEnd();
            Gl.glPopMatrix();
           
            Shader.UnBind();
            return 0;
        }
    }
}
