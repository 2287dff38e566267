/*
 * These tests load XML scripts through Engine.Draw or Script and read pixels back with
 * Engine.IsColour. They cover render targets, texture clamping, shaders loaded from files, include
 * and module elements, effect errors and typed parameters. The helpers build script fragments from
 * a texture made of coloured stripes and from a Layer effect with alpha fixed at 1.
 */
using System;
using System.Drawing;
using System.IO;
using Talnetec.Glue;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests
{
	public class ScriptTests
	{
		/// <summary>
		/// This builds a &lt;textures&gt; block for one texture whose file Engine.Image makes from
		/// the stripe colours; attributes are pasted into the tag as they are, for example clamp
		/// settings.
		/// </summary>
		private static string texture(string name, string attributes, params Color[] stripes)
		{
			return "<textures><texture name='" + name + "' " + attributes + "><filename>" + Engine.Image(name, stripes) + "</filename></texture></textures>";
		}

		private static string layer(string name, string parameters, string inner = "")
		{
			// The Layer is active from 0 to 8, so a draw at time 1 shows it; inner goes before the
			// parameters, for elements such as rendertarget.
			return "<effect type='Layer' name='" + name + "' start='0' stop='8'>" + inner + "<parameter name='alpha' type='function' value='1'/>" + parameters + "</effect>";
		}

		[Fact]
		public void RenderTargetFeedsAScreenEffect()
		{
			// The first layer draws into the target texture, the second draws that texture.
			Engine.Run(() => {
				// The script is drawn at time 1. The half-width red layer fills only the middle of
				// the target, so the screen centre is red and a point near the left edge stays
				// black.
				Engine.Draw("<script>" + texture("targetsource", "", Color.Red) +
					"<textures><texture name='target' width='256' height='256' target='true'/></textures><effects>" +
					layer("intotarget", "<parameter name='texture' type='texture' value='targetsource'/><parameter name='width' type='function' value='0.5'/>", "<rendertarget texture='target'/>") +
					layer("fromtarget", "<parameter name='texture' type='texture' value='target'/>") +
					"</effects></script>", 1);
				Engine.IsColour(Color.Red, 128, 128);
				Engine.IsColour(Color.Black, 16, 128);
			});
		}

		[Fact]
		public void ClampAndRepeat()
		{
			// Twice the texture across the quad: repeat shows it again, edge clamps to green.
			Engine.Run(() => {
				// uScale 2 maps the texture twice across the quad; {0} receives the texture name.
				string parameters = "<parameter name='uScale' type='function' value='2'/><parameter name='texture' type='texture' value='{0}'/>";
				Engine.Draw("<script>" + texture("repeated", "clamp='repeat'", Color.Red, Color.Lime) + "<effects>" + layer("repeat", string.Format(parameters, "repeated")) + "</effects></script>", 1);
				// At x = 144, just past the centre, repeat shows the first stripe of the second
				// copy, red, while edge clamping stretches the last stripe, lime.
				Engine.IsColour(Color.Red, 144, 128);
				Engine.Draw("<script>" + texture("clamped", "clamp='edge'", Color.Red, Color.Lime) + "<effects>" + layer("edge", string.Format(parameters, "clamped")) + "</effects></script>", 1);
				Engine.IsColour(Color.Lime, 144, 128);
				// A clamp of mirror is rejected while the script loads, and the message names the
				// value.
				Error e = Assert.Throws<Error>(() => Engine.Draw("<script>" + texture("mirrored", "clamp='mirror'", Color.Red) + "</script>", 1));
				Assert.Contains("mirror", e.Message);
			});
		}

		[Fact]
		public void ShadersFromFiles()
		{
			Engine.Run(() => {
				File.WriteAllText("data/solid.vert", "void main() { gl_Position = ftransform(); } // position");
				// A directive ends at its line; comments in the lists are passed over.
				File.WriteAllText("data/solid.frag", "#define BLUE vec4(0.0, 0.0, 1.0, 1.0)\nvoid main() { gl_FragColor = BLUE; }");
				Engine.Draw("<script><shaders><!-- from files --><shader name='solid' vertex='data/solid.vert' fragment='data/solid.frag'/></shaders><textures><!-- none --></textures></script>", 1);
				// Identity projection and modelview make the quad from -1 to 1 cover the whole
				// viewport, so the centre pixel shows the shader's colour.
				Gl.glMatrixMode(Gl.GL_PROJECTION);
				Gl.glLoadIdentity();
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
				Gl.glLoadIdentity();
				Manager<Shader>.Get("solid").Bind();
				Gl.glBegin(Gl.GL_QUADS);
				Gl.glVertex2d(-1, -1); Gl.glVertex2d(1, -1); Gl.glVertex2d(1, 1); Gl.glVertex2d(-1, 1);
				Gl.glEnd();
				Shader.UnBind();
				Engine.IsColour(Color.Blue, 128, 128);
				// Asking by string for a name that is already registered returns the existing
				// shader and does not compile the empty sources.
				Assert.Same(Manager<Shader>.Get("solid"), ShaderManager.LoadShaderByString("solid", "", ""));

				File.WriteAllText("data/broken.frag", "void main() { gl_FragColor = nothing; }");
				// A fragment shader that uses an undefined name fails to compile, and the Error
				// message is exactly this text.
				Error e = Assert.Throws<Error>(() => Engine.Draw("<script><shaders><shader name='broken' vertex='data/solid.vert' fragment='data/broken.frag'/></shaders></script>", 1));
				Assert.Equal("fragment shader compile error", e.Message);
			});
		}

		[Fact]
		public void IncludeAndModule()
		{
			// A fresh script has an empty effect manager: the module element registers Layer.
			Engine.Run(() => {
				File.WriteAllText("data/included.xml", "<script>" + texture("included", "", Color.Lime) + "</script>");
				string file = Path.GetTempFileName();
				// The module element loads Layer.dll before the effects that use it. The include
				// element pulls in the texture from data/included.xml, whose filename is given
				// without the data prefix.
				File.WriteAllText(file, "<script><module><filename>effects/Layer.dll</filename></module>" +
					"<include><!-- textures --><filename>included.xml</filename></include><effects>" +
					layer("modular", "<parameter name='texture' type='texture' value='included'/>") + "</effects></script>");
				Script script = new Script();
				script.LoadXml(file);
				Assert.Equal("modular", script.effectManager.Effects[0].Name);
				// The screen is cleared first, so a lime centre can only come from this draw at 1
				// second.
				Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
				script.effectManager.Draw(TimeSpan.FromSeconds(1));
				Engine.IsColour(Color.Lime, 128, 128);

				File.WriteAllText(file, "<script><include><file>included.xml</file></include></script>");
				Assert.Throws<Error>(() => new Script().LoadXml(file));
				File.WriteAllText(file, "<script><module><file>effects/Layer.dll</file></module></script>");
				Assert.Throws<Error>(() => new Script().LoadXml(file));
			});
		}

		/// <summary>
		/// Each case puts one bad item into a Layer and expects an Error containing the text: a
		/// type name the loader does not accept, a parameter the effect lacks, an unknown texture
		/// and an unknown element.
		/// </summary>
		[Theory]
		[InlineData("<parameter name='width' type='System.Double' value='1'/>", "unknown parameter type")]
		[InlineData("<parameter name='depth' type='function' value='1'/>", "does not have the parameter: \"depth\"")]
		[InlineData("<parameter name='texture' type='texture' value='nowhere'/>", "nowhere")]
		[InlineData("<blend/>", "(loadEffect) unknown element (outer) : blend")]
		public void EffectErrors(string inner, string message)
		{
			Engine.Run(() => {
				Error e = Assert.Throws<Error>(() => Engine.Draw("<script><effects>" + layer("bad", inner) + "</effects></script>", 1));
				Assert.Contains(message, e.Message);
			});
		}

		[Fact]
		public void ParameterTypes()
		{
			// Layer's type is a string, WaterPixelshaded's Steps a float, BlurPixelshaded's highlightOn an int.
			Engine.Run(() => {
				// The two effects running from 9 to 10 do not draw at time 1; they are loaded only
				// so that their parameters can be read back.
				Engine.Draw("<script>" + texture("typed", "", Color.Red) + "<effects>" +
					layer("typed", "<parameter name='type' type='System.String' value='add'/><parameter name='texture' type='texture' value='typed'/>") +
					"<effect type='WaterPixelshaded' name='water' start='9' stop='10'><parameter name='Steps' type='System.float' value='4'/></effect>" +
					"<effect type='BlurPixelshaded' name='highlight' start='9' stop='10'><parameter name='highlightOn' type='System.Int32' value='1'/></effect>" +
					"</effects></script>", 1);
				// Core.EffectManager keeps the effects in script order, and each parameter comes
				// back converted to its declared type.
				Assert.Equal("add", Core.EffectManager.Effects[0].GetParameter<string>("type"));
				Assert.Equal(4f, Core.EffectManager.Effects[1].GetParameter<float>("Steps"));
				Assert.Equal(1, Core.EffectManager.Effects[2].GetParameter<int>("highlightOn"));
				// A float value that cannot be parsed comes out as FormatException, not as Error.
				Assert.Throws<FormatException>(() => Engine.Draw("<script><effects><effect type='WaterPixelshaded' name='water' start='9' stop='10'><parameter name='Steps' type='System.float' value='many'/></effect></effects></script>", 1));
				// An element the script loader does not know throws Error, even when it is empty.
				Error e = Assert.Throws<Error>(() => Engine.Draw("<script><music/></script>", 1));
				Assert.StartsWith("unknown element : music", e.Message);
			});
		}
	}
}
