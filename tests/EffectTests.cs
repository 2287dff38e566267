using System;
using System.Drawing;
using System.IO;
using Talnetec.Glue;
using Talnetec.Video;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// Each effect loaded from a script, as the program loads it, drawn at one time of the music
	/// (the effect runs from 0 to 8 s), and read back from the 256x256 window.
	/// </summary>
	public class EffectTests
	{
		/// <summary>
		/// textures: name=colour,colour... (vertical stripes); parameters: name=value pairs, a
		/// texture parameter's value starting with @.
		/// </summary>
		private static void draw(string type, string textures, string parameters, double seconds = 1)
		{
			string script = "<script><textures>";
			foreach(string texture in textures.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = texture.Split('=');
				Color[] colours = Array.ConvertAll(parts[1].Split(','), Color.FromName);
				script += "<texture name='" + parts[0] + "'><filename>" + Engine.Image(parts[0], colours) + "</filename></texture>";
			}
			script += "</textures><effects><effect type='" + type + "' name='" + type + "' start='0' stop='8'>";
			foreach(string parameter in parameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = parameter.Split('=');
				string kind = parts[1].StartsWith("@") ? "texture" : "function";
				script += "<parameter name='" + parts[0] + "' type='" + kind + "' value='" + parts[1].TrimStart('@') + "'/>";
			}
			script += "</effect></effects></script>";
			Engine.Draw(script, seconds);
		}

		[Fact]
		public void Layer()
		{
			Engine.Run(() => {
				draw("Layer", "layer=Red", "texture=@layer width=0.5 height=t*4 alpha=1");
				Engine.IsColour(Color.Red, 128, 128);
				Engine.IsColour(Color.Black, 8, 128);
				// t is 1/8 at 1 s, so the quad is half as high as the window.
				Engine.IsColour(Color.Red, 128, 70);
				Engine.IsColour(Color.Black, 128, 60);
			});
		}

		[Fact]
		public void Pixelater()
		{
			// So coarse that the whole screen takes the colour of the texture's centre.
			Engine.Run(() => {
				draw("Pixelater", "pixelate=Red,Lime,Lime,Blue", "texture=@pixelate size=0.004");
				Engine.IsColour(Color.Lime, 8, 128);
				Engine.IsColour(Color.Lime, 248, 128);
			});
		}

		[Fact]
		public void Slideshow()
		{
			Engine.Run(() => {
				string script = "texture1=@slide1 texture2=@slide2 index=t";
				// At 1 s the index is 0.25 of the way: the next image is blended over at 0.25.
				draw("Slideshow", "slide1=Red slide2=Blue", script, 1);
				Engine.IsColour(Color.FromArgb(191, 0, 64), 128, 128);
				Core.EffectManager.Effects[0].SetParam("transition", "plain");
				Engine.DrawFrame(1);
				Engine.IsColour(Color.Red, 128, 128);
				Engine.DrawFrame(5);
				Engine.IsColour(Color.Blue, 128, 128);
			});
		}

		[Fact]
		public void RotoZoom()
		{
			Engine.Run(() => {
				draw("RotoZoom", "roto=Red,Lime", "texture=@roto angle=3.14159 zoom=1");
				Engine.IsColour(Color.Lime, 16, 128);
				Engine.IsColour(Color.Red, 240, 128);
			});
		}

		[Fact]
		public void Twirl()
		{
			// Half a turn at 0.4 from the centre, less further in.
			Engine.Run(() => {
				draw("Twirl", "twirl=Red,Lime", "texture=@twirl angle=1.2566");
				Engine.IsColour(Color.Red, 230, 128);
			});
		}

		[Fact]
		public void GridPixelshaded()
		{
			Engine.Run(() => {
				draw("GridPixelshaded", "grid=Red,Lime,Lime,Blue", "texture=@grid amplitude=0 zoom=0.5");
				Engine.IsColour(Color.Lime, 16, 128);
				Engine.IsColour(Color.Lime, 240, 128);
			});
		}

		[Fact]
		public void UvDistort()
		{
			Engine.Run(() => {
				draw("UvDistort", "uv=Red,Lime uvshift=Maroon", "texture=@uv redgreen=@uvshift");
				Engine.IsColour(Color.Lime, 16, 128);
			});
		}

		[Fact]
		public void WaterPixelshaded()
		{
			Engine.Run(() => {
				draw("WaterPixelshaded", "water=Red,Lime waterdir=Maroon", "texture=@water direction=@waterdir");
				Engine.IsColour(Color.Lime, 16, 128);
			});
		}

		[Fact]
		public void Distort()
		{
			// A black distortion map shifts by half the distort radius: (0.5, 0.5).
			Engine.Run(() => {
				draw("Distort", "distort=Red,Lime distortmap=Black", "textureMap=@distort distortMap=@distortmap distort=1");
				byte[] p = Engine.Pixel(16, 128);
				Assert.True(p[1] > 150 && p[0] < 50, "green expected at 16,128: " + p[0] + "," + p[1]);
			});
		}

		[Fact]
		public void BlurPixelshaded()
		{
			Engine.Run(() => {
				draw("BlurPixelshaded", "blurps=Red,Lime", "texture=@blurps radius=0.02");
				byte[] p = Engine.Pixel(126, 128);
				Assert.True(p[0] > 40 && p[1] > 40, "red and green mixed at the edge: " + p[0] + "," + p[1]);
				Engine.IsColour(Color.Red, 64, 128);
			});
		}

		[Fact]
		public void BlurMap()
		{
			Engine.Run(() => {
				draw("BlurMap", "blurmap=Red,Lime blurmapmap=White", "texture=@blurmap blurmap=@blurmapmap radius=0.05 alpha=1");
				byte[] p = Engine.Pixel(128, 128);
				Assert.True(p[0] > 40 && p[1] > 40, "red and green mixed at the edge: " + p[0] + "," + p[1]);
				Engine.IsColour(Color.Red, 64, 128);

				// Half the alpha draws the blur at half strength, also when blending was left on
				// before the frame (as the widget overlay leaves it).
				Core.EffectManager.Effects[0].SetParam("alpha", new Parser("0.5"));
				Gl.glEnable(Gl.GL_BLEND);
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
				Engine.DrawFrame(1);
				Gl.glDisable(Gl.GL_BLEND);
				Engine.IsColour(Color.FromArgb(128, 0, 0), 64, 128);
			});
		}

		[Fact]
		public void Blur()
		{
			// Blur smears the texture itself to the right (half way at lengthX 128; lengthY 256
			// keeps the row above out of it).
			Engine.Run(() => {
				draw("Blur", "blur=Red,Lime", "texture=@blur lengthX=128 lengthY=256");
				Manager<Texture>.Get("blur").Bind();
				byte[] image = new byte[64 * 64 * 4];
				Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, image);
				int edge = (10 * 64 + 32) * 4;
				Assert.InRange(image[edge], 100, 155);
				Assert.InRange(image[edge + 1], 100, 155);
				Assert.Equal(255, image[(10 * 64 + 16) * 4]);

				// A texture larger than 512x512 is blurred whole.
				using(Bitmap large = new Bitmap(1024, 1024))
				{
					using(Graphics g = Graphics.FromImage(large))
					{
						g.Clear(Color.Red);
						g.FillRectangle(Brushes.Lime, 512, 0, 512, 1024);
					}
					large.Save("data/large.png");
				}
				Engine.Draw("<script><textures><texture name='large'><filename>large.png</filename></texture></textures><effects>" +
					"<effect type='Blur' name='Blur' start='0' stop='8'><parameter name='texture' type='texture' value='large'/>" +
					"<parameter name='lengthX' type='function' value='128'/><parameter name='lengthY' type='function' value='256'/></effect></effects></script>", 1);
				Manager<Texture>.Get("large").Bind();
				image = new byte[1024 * 1024 * 4];
				Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, image);
				edge = (1000 * 1024 + 512) * 4;
				Assert.InRange(image[edge], 100, 155);
			});
		}

		[Fact]
		public void Fft()
		{
			Engine.Run(() => {
				draw("Fft", "", "");
				Assert.Equal(0, Engine.BrightPixels());
				KeyBoard.KeyPressed('f', 'f', 0);
				Engine.DrawFrame(1);
				Assert.True(Engine.BrightPixels() > 100, "the spectrum's frame is drawn");
				KeyBoard.KeyPressed('f', 'f', 0);
			});
		}

		[Fact]
		public void ShowTexture()
		{
			Engine.Run(() => {
				draw("ShowTexture", "show=Blue", "");
				Engine.IsColour(Color.Black, 128, 192);
				for(int i = 0; i < 500 && (TextureManager.SelectedTexture == null || TextureManager.SelectedTexture.Name != "show"); i++)
					KeyBoard.KeyPressed('u', 'u', 0);
				KeyBoard.KeyPressed('y', 'y', 0);
				KeyBoard.KeyPressed('u', 'u', 0);
				KeyBoard.KeyPressed('t', 't', 0);
				Engine.DrawFrame(1);
				Assert.Equal("show", TextureManager.SelectedTexture.Name);
				// The colour above, the alpha below.
				Engine.IsColour(Color.Blue, 128, 192);
				Engine.IsColour(Color.White, 128, 64);
				KeyBoard.KeyPressed('t', 't', 0);
			});
		}

		private static string ipy(string file)
		{
			return "<effect type='Ipy' name='" + file + "' start='0' stop='8'><parameter name='rootDirectory' type='System.String' value=''/>" +
				"<parameter name='filename' type='System.String' value='" + file + "'/></effect>";
		}

		[Fact]
		public void IpyRunsItsScriptEachFrame()
		{
			Engine.Run(() => {
				File.WriteAllText("data/ipytest.py", "glMatrixMode(GL_PROJECTION)\nglLoadIdentity()\nglMatrixMode(GL_MODELVIEW)\nglLoadIdentity()\n" +
					"glColor3f(Ipy.timer * 8, 0, 1)\nglBegin(GL_QUADS)\n" +
					"glVertex2f(-1, -1)\nglVertex2f(1, -1)\nglVertex2f(1, 1)\nglVertex2f(-1, 1)\nglEnd()\n");
				Engine.Draw("<script><effects>" + ipy("ipytest.py") + "</effects></script>", 0.5);
				// The timer is 1/16 at 0.5 s.
				Engine.IsColour(Color.FromArgb(128, 0, 255), 128, 128);
			});
		}

		[Fact]
		public void IpyStopsOnAnError()
		{
			// The broken script stops its effect, and the layer after it still draws.
			Engine.Run(() => {
				File.WriteAllText("data/ipybroken.py", "glColor3f(1, 0, 0\n");
				Engine.Draw("<script><textures><texture name='ipylayer'><filename>" + Engine.Image("ipylayer", Color.Lime) + "</filename></texture></textures><effects>" +
					ipy("ipybroken.py") +
					"<effect type='Layer' name='after' start='0' stop='8'><parameter name='texture' type='texture' value='ipylayer'/><parameter name='alpha' type='function' value='1'/></effect>" +
					"</effects></script>", 1);
				Engine.IsColour(Color.Lime, 128, 128);
				Assert.True(Core.EffectManager.Effects[0].GetType().GetField("stopped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Core.EffectManager.Effects[0]) is true);
			});
		}

		[Fact]
		public void EffectTemplate1()
		{
			Engine.Run(() => {
				draw("EffectTemplate1", "", "");
				Engine.IsColour(Color.Black, 128, 128);
			});
		}
	}
}
