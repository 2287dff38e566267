/*
 * Draws a full-screen quad through a shader that twirls a texture around a center point. Draw
 * feeds the timer into each expression parameter, evaluates it, and passes the result to the
 * shader as a uniform, which then bends the texture coordinates.
 */
using Talnetec.Glue;
using Tao.OpenGl;
namespace Talnetec.Effects
{
    public class Twirl : Effect
    {
        [Parameter]
        public Texture texture;
        [Parameter]
        public float timer;
        [Parameter]
        public Parser angle   = new Parser("6");
        [Parameter]
        public Parser centerx = new Parser("0.5");
        [Parameter]
        public Parser centery = new Parser("0.5");
        [Parameter]
        public Parser posx    = new Parser("0");
        [Parameter]
        public Parser posy    = new Parser("0");
        [Parameter]
        public Parser zoom    = new Parser("1.0");
        private Shader shader;
        /// <summary>
        /// Initialize must run before Draw, because Draw uses the shader built here from the two
        /// shader strings.
        /// </summary>
        public override void Initialize()
        {
            this.shader = ShaderManager.LoadShaderByString("Twirl", vertexShaderProg, fragmentShaderProg);
        }
        public override object Draw()
        {
            // Each Parser gets timer as its variable 0 before Calculate, so an expression can
            // animate over time; the default expressions are constants.
            posx.SetVar(0, timer);
            posy.SetVar(0, timer);
            centerx.SetVar(0, timer);
            centery.SetVar(0, timer);
            zoom.SetVar(0, timer);
            angle.SetVar(0, timer);
            shader.Bind();
            shader.SetUniform("angle", angle.Calculate());
            shader.SetUniform("centerx", centerx.Calculate());
            shader.SetUniform("centery", centery.Calculate());
            shader.SetUniform("posx", posx.Calculate());
            shader.SetUniform("posy", posy.Calculate());
            shader.SetUniform("zoom", zoom.Calculate());
            // The sampler reads texture unit 0, which matches texture.Bind(0) below.
            shader.SetUniform("Texture0", 0);
            this.texture.Bind(0);
            // The corners span clip space from -1 to 1, so the quad covers the whole viewport.
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2d(-1d, -1d);
            Gl.glVertex2d(1d, -1d);
            Gl.glVertex2d(1d, 1d);
            Gl.glVertex2d(-1d, 1d);
            Gl.glEnd();
            Shader.UnBind();
            return 0;
        }
        /// <summary>
        /// Each texel is rotated about center by angle divided by its distance from center, so the
        /// rotation is larger near the center. For example, with angle 6 at distance 0.5 it turns
        /// 12 radians. Zoom scales the rotated offset.
        /// </summary>
        static string fragmentShaderProg = @"
uniform sampler2D Texture0;
uniform float posx;
uniform float posy;
uniform float zoom;
uniform float angle;
uniform float centerx;
uniform float centery;

void main(void)
{
   vec2 pos = vec2(posx, posy);
   vec2 center = vec2(centerx, centery);
   float u = pos.x+gl_TexCoord[0].x;
   float v = pos.y+gl_TexCoord[0].y;
   
   float dist = 1.0/length(center-vec2(u,v));
   float s = sin(dist*angle)*zoom;
   float c = cos(dist*angle)*zoom;
   vec2 tc = vec2(center.x + (u - center.x) * c + (v - center.y) * s,
                  center.y + (v - center.y) * c - (u - center.x) * s);
   
   gl_FragColor = texture2D(Texture0, tc);
}
	";

        /// <summary>
        /// sign() snaps each corner to ±1. Texture coordinates map to 0..1 with y flipped, so
        /// (-1,-1) gives (0,1), before the texture matrix is applied.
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
    }
}
