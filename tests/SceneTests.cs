using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// The two 3D scene effects, each loading a scene file written here in its format: a quad
	/// with one material, seen by one camera, drawn in the 256x256 window.
	/// </summary>
	public class SceneTests
	{
		private static void isRed(bool red, int x, int y)
		{
			byte[] p = Engine.Pixel(x, y);
			Assert.True(red == (p[0] > 150 && p[1] < 80), (red ? "red" : "not red") + " expected at " + x + "," + y + ": " + p[0] + "," + p[1] + "," + p[2]);
		}

		private static string effect(string type, string file, string root = "", string parameters = "")
		{
			return "<script><effects><effect type='" + type + "' name='" + file + "' start='0' stop='8'>" +
				"<parameter name='filename' type='System.String' value='" + file + "'/>" + parameters +
				"<parameter name='rootDirectory' type='System.String' value='" + root + "'/></effect></effects></script>";
		}

		/// <summary>
		/// A 2x2 quad upright in front of the camera (the package's z is up), which moves 2 to the
		/// right over its first second.
		/// </summary>
		private static string xmlScene(string slot, string image = "scenered", string scale = "")
		{
			string identity = "<Matrix><Row row='1' x='1' y='0' z='0'/><Row row='2' x='0' y='1' z='0'/><Row row='3' x='0' y='0' z='1'/><Row row='4' x='0' y='0' z='0'/></Matrix>";
			return ("<Scene version='12'><Materials><Shader name='red' type='0'><texturemap slot='" + slot + "' file='" + image + ".png'/></Shader></Materials>" +
				"<Geometry><Object3d>" + identity +
				"<Position x='0' y='0' z='0' anim='1'><Anim><Position_XYZ><Key time='0f' x='0' y='0' z='0'/><Key time='25f' x='2' y='0' z='0'/></Position_XYZ></Anim></Position>" + scale +
				"<Vertices><Vec3 x='-1' y='0' z='-1'/><Vec3 x='1' y='0' z='-1'/><Vec3 x='1' y='0' z='1'/><Vec3 x='-1' y='0' z='1'/></Vertices>" +
				"<TexVertices channel='0'><TexVec3 u='0' v='0'/><TexVec3 u='1' v='0'/><TexVec3 u='1' v='1'/><TexVec3 u='0' v='1'/></TexVertices>" +
				"<Faces><Face material='red'><VertIndices><v id='1'/><v id='2'/><v id='3'/><v id='4'/></VertIndices>" +
				"<TexVertIndices channel='0'><v id='1'/><v id='2'/><v id='3'/><v id='4'/></TexVertIndices></Face></Faces>" +
				"</Object3d></Geometry>" +
				"<Cameras><TargetCamera name='Camera01' fov='45' nearClip='1' farClip='100'>" + identity +
				"<Position x='0' y='-10' z='0'><Anim><Position_XYZ><Key time='0f' x='0' y='-10' z='0'/></Position_XYZ></Anim></Position>" +
				"<Target name='Target01'/></TargetCamera></Cameras>" +
				"<Targets><Target name='Target01'><Position x='0' y='0' z='0'><Anim><Position_XYZ><Key time='0f' x='0' y='0' z='0'/></Position_XYZ></Anim></Position></Target></Targets>" +
				"</Scene>").Replace('\'', '"');
		}

		[Fact]
		public void SceneEffectDrawsAnXmlScene()
		{
			Engine.Run(() => {
				Engine.Image("scenered", Color.Red);
				File.WriteAllText("data/scene.xml", xmlScene("diffuse"));
				Engine.Draw(effect("SceneEffect", "data/scene.xml"), 0.01);
				isRed(true, 128, 128);
				isRed(true, 110, 128);
				isRed(false, 128, 20);
				// Half way through the effect the quad has moved 1 to the right.
				Engine.DrawFrame(4);
				isRed(false, 110, 128);
				isRed(true, 160, 128);
			});
		}

		[Fact]
		public void SceneEffectReadsGzipAndRefusesUnknownSlots()
		{
			Engine.Run(() => {
				Engine.Image("scenered", Color.Red);
				using(GZipStream gzip = new GZipStream(File.Create("data/packed.xml.gz"), CompressionMode.Compress))
				{
					byte[] xml = Encoding.UTF8.GetBytes(xmlScene("diffuse"));
					gzip.Write(xml, 0, xml.Length);
				}
				Engine.Draw(effect("SceneEffect", "data/packed.xml.gz"), 0.01);
				isRed(true, 128, 128);

				File.WriteAllText("data/badslot.xml", xmlScene("specular"));
				Error e = Assert.Throws<Error>(() => Engine.Draw(effect("SceneEffect", "data/badslot.xml"), 0));
				Assert.Contains("specular", e.Message);

				// A scale animation with a controller other than Bezier_Scale.
				File.WriteAllText("data/scaled.xml", xmlScene("diffuse", "scenered", "<Scale x=\"1\" y=\"1\" z=\"1\" anim=\"1\"><Anim><Linear_Scale><Key time=\"0f\" x=\"1\" y=\"1\" z=\"1\"/></Linear_Scale></Anim></Scale>"));
				Engine.Draw(effect("SceneEffect", "data/scaled.xml"), 0.01);
				isRed(true, 128, 128);
			});
		}

		[Fact]
		public void SceneEffectCachesEachRootApart()
		{
			// The same file name under two roots: each effect draws its own scene.
			Engine.Run(() => {
				// The scene under the root, its texture under the data folder's root.
				foreach(string root in new[] { "Red", "Lime" })
				{
					Directory.CreateDirectory(root);
					Directory.CreateDirectory("data/" + root);
					File.Copy("data/" + Engine.Image("scene" + root, Color.FromName(root)), "data/" + root + "/scene" + root + ".png", true);
					File.WriteAllText(root + "/scene.xml", xmlScene("diffuse", "scene" + root));
				}
				Engine.Draw(effect("SceneEffect", "scene.xml", "Red/"), 0.01);
				isRed(true, 128, 128);
				Engine.Draw(effect("SceneEffect", "scene.xml", "Lime/"), 0.01);
				Engine.IsColour(Color.Lime, 128, 128);
				Engine.Draw(effect("SceneEffect", "scene.xml", "Red/"), 0.01);
				isRed(true, 128, 128);
			});
		}

		/// <summary>
		/// The binary format, read in order: header, materials (one standard red one), geometry
		/// (a quad in the z = 0 plane that moves 3 along x over frames 0..100), a camera target
		/// and a camera 10 below it looking up y, no lights.
		/// </summary>
		private static void writeDorleria(string file, int header, bool turningTarget = false)
		{
			using(BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				Action<string> text = s => { w.Write(Encoding.UTF8.GetBytes(s)); w.Write((byte)0); };
				Action<float, float, float> vec = (x, y, z) => { w.Write(x); w.Write(y); w.Write(z); };
				Action none = () => { w.Write(0); w.Write(0); w.Write(0); };
				w.Write(header); text("test"); w.Write(1);
				// materials: standard, two-sided, red diffuse
				w.Write(1); w.Write(0); w.Write(1); text("red");
				w.Write(0); w.Write(1); w.Write(1); w.Write(0); w.Write(1f);
				vec(0, 0, 0); vec(1, 0, 0); vec(0, 0, 0); w.Write(0); w.Write(0); w.Write(0); text("None");
				// geometry
				w.Write(1); w.Write(0); text("quad"); text(""); text("red");
				vec(0, 0, 0); vec(0, 0, 0); w.Write(1f); vec(1, 1, 1);
				w.Write(4); vec(-1, 0, -1); vec(1, 0, -1); vec(1, 0, 1); vec(-1, 0, 1);
				w.Write(1); vec(0, -1, 0);
				w.Write(0);
				w.Write(2); w.Write(0);
				foreach(int[] tri in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } })
				{
					foreach(int v in tri) w.Write(v);
					w.Write(0); w.Write(0); w.Write(0); w.Write(0);
				}
				w.Write(2); w.Write(0f); w.Write(0f); w.Write(100f); w.Write(3f); w.Write(0); w.Write(0);
				none(); none();
				w.Write(0);
				// a target and a camera
				w.Write(1); w.Write(0); text("Target01"); text(""); vec(0, 0, 0); none();
				if(turningTarget) { w.Write(1); w.Write(0f); w.Write(0f); w.Write(0); w.Write(0); } else none();
				none();
				w.Write(1); w.Write(0); text("Camera01"); text(""); vec(0, -10, 0); text("Target01");
				none(); w.Write(0); none();
				// lights
				w.Write(0);
			}
		}

		[Fact]
		public void DorleriaDrawsABinaryScene()
		{
			Engine.Run(() => {
				writeDorleria("data/scene.dor", 1337);
				Engine.Draw(effect("Dorleria", "scene.dor"), 0.01);
				isRed(true, 128, 128);
				isRed(true, 110, 128);
				// Frame 50 of 100: the quad has moved 2.25 to the right.
				Engine.DrawFrame(4);
				isRed(false, 110, 128);
				isRed(true, 200, 128);

				writeDorleria("data/wrong.dor", 1338);
				Error e = Assert.Throws<Error>(() => Engine.Draw(effect("Dorleria", "wrong.dor"), 0));
				Assert.Contains("Not a valid dorleria file", e.Message);

				// A short file holds no scene, each time it is asked for.
				File.WriteAllBytes("data/short.dor", new byte[] { 57, 5 });
				for(int i = 0; i < 2; i++)
					Assert.Contains("no complete scene", Assert.Throws<Error>(() => Engine.Draw(effect("Dorleria", "short.dor"), 0)).Message);

				// A target that only turns, drawn with its normals shown.
				writeDorleria("data/turning.dor", 1337, true);
				Engine.Draw(effect("Dorleria", "turning.dor", "", "<parameter name='ShowNormals' type='System.Boolean' value='true'/>"), 0.01);
				isRed(true, 128, 128);
			});
		}
	}
}
