/*
 * Shows the selected texture on screen when toggled from the keyboard. The key handler flips a
 * flag and steps the texture manager's selection, and each Draw call reads both. The texture is
 * drawn twice: its colours in an upper quad, and its alpha channel as grey in a lower quad through
 * a shader.
 */
using Tao.OpenGl;
using Talnetec.Glue;
using Talnetec.Video;
namespace Talnetec.Effects {
	public class ShowTexture : Effect {
		[Parameter] public float timer;
		private bool show;
		private Shader shader;
		private string vert = @"
			void main () {
				gl_Position = ftransform();
				gl_TexCoord[0] = gl_TextureMatrix[0] * gl_MultiTexCoord0;
			}
		";
		/// <summary>
		/// The sampled alpha goes into all four output channels, so opaque texels show white and
		/// transparent ones black.
		/// </summary>
		private string frag = @"
			uniform sampler2D tex;

			void main () {
				gl_FragColor = vec4(texture2D(tex, gl_TexCoord[0].xy).a);
			}
		";
		public ShowTexture () {
			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler (keyHandler);
			shader = ShaderManager.LoadShaderByString ("ShowTextureAlpha",vert,frag);
		}
		void keyHandler (object sender, KeyBoard.KeyEventArgs kea) {
			if (kea.Key == 't') {
				show = !show;
			}
			if (kea.Key == 'y') {
				TextureManager.SelectPrev ();
			}
			if (kea.Key == 'u') {
				TextureManager.SelectNext ();
			}
		}
		public override object Draw() {
			// The push and identity keep the quads out of the caller's modelview, and the pop at
			// the end runs even when nothing is drawn.
			Gl.glPushMatrix ();
			Gl.glLoadIdentity ();
			if (show && TextureManager.SelectedTexture != null) {
				TextureManager.SelectedTexture.Bind ();
				Gl.glScalef (0.5f,0.5f,0.5f);
				// Translation happens in scaled space, so each vertex maps to 0.5*(x, y+1). The
				// quad's y from -1 to 1 lands at 0 to 1, and x lands at -0.5 to 0.5.
				Gl.glTranslatef (0,1,0);

				Gl.glEnable (Gl.GL_TEXTURE_2D);
				Gl.glBegin (Gl.GL_QUADS);
				Gl.glTexCoord2d (0.0,0.0); Gl.glVertex2d (-1.0,1.0);
				Gl.glTexCoord2d (1.0,0.0); Gl.glVertex2d ( 1.0,1.0);
				Gl.glTexCoord2d (1.0,1.0); Gl.glVertex2d ( 1.0,-1.0);
				Gl.glTexCoord2d (0.0,1.0); Gl.glVertex2d (-1.0,-1.0);
				Gl.glEnd ();
				// The shader is bound only after the first quad, so only the second quad shows
				// alpha. The sampler is set to texture unit 0.
				shader.Bind ();
				shader.SetUniform ("tex",0);
				// Moving down 2 scaled units places the second quad at y from -1 to 0, directly
				// below the first.
				Gl.glTranslatef (0,-2,0);
				Gl.glBegin (Gl.GL_QUADS);
				Gl.glTexCoord2d (0.0,0.0); Gl.glVertex2d (-1.0,1.0);
				Gl.glTexCoord2d (1.0,0.0); Gl.glVertex2d ( 1.0,1.0);
				Gl.glTexCoord2d (1.0,1.0); Gl.glVertex2d ( 1.0,-1.0);
				Gl.glTexCoord2d (0.0,1.0); Gl.glVertex2d (-1.0,-1.0);
				Gl.glEnd ();
				Shader.UnBind ();
			}

			Gl.glPopMatrix ();
			return 0;
		}
	}
}
