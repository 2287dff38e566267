using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Talnetec.Glue;
using Tao.OpenGl;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Talnetec.Tests
{
	/// <summary>
	/// Starts the engine once as KickStart does (configuration, Core.Init, the GLUT window) in the
	/// run folder, and runs all GL work on the one thread that owns the window.
	/// </summary>
	public static class Engine
	{
		public static readonly string RunDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
		public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
		private static BlockingCollection<Action> work;

		static Engine()
		{
			Environment.CurrentDirectory = RunDir;
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			// The thread reads a local: touching a static field of Engine would wait for this
			// static constructor.
			BlockingCollection<Action> queue = work = new BlockingCollection<Action>();
			Thread thread = new Thread(() => {
				Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
				foreach(Action action in queue.GetConsumingEnumerable()) action();
			});
			thread.IsBackground = true;
			thread.Start();
			Run(() => {
				Configuration.Load("configuration.xml");
				Configuration.Width = Configuration.Height = 256;
				Core.Init();
				Core.PostInit();
				// The music plays, held still, so that tests set the time the effects see.
				Core.Music.Play(Configuration.DataDir + "demo.ogg");
				Music.Input.Paused = true;
			});
		}

		/// <summary>
		/// Runs the action on the GL thread and hands back its exception, if any.
		/// </summary>
		public static void Run(Action action)
		{
			Exception error = null;
			using(ManualResetEventSlim done = new ManualResetEventSlim())
			{
				work.Add(() => {
					try { action(); } catch(Exception e) { error = e; }
					done.Set();
				});
				done.Wait();
			}
			if(error != null) throw new Exception(error.Message, error);
		}

		/// <summary>
		/// Loads a script, as the program does, into a fresh effect list and draws it at time t.
		/// </summary>
		public static Script Draw(string scriptXml, double seconds)
		{
			string file = Path.Combine(Path.GetTempPath(), "talnetec-script-" + Guid.NewGuid() + ".xml");
			File.WriteAllText(file, scriptXml);
			Script script = new Script();
			script.effectManager = Core.EffectManager;
			Core.EffectManager.Effects.Clear();
			script.LoadXml(file);
			DrawFrame(seconds);
			return script;
		}

		public static void DrawFrame(double seconds)
		{
			Music.Input.Position = (float)seconds;
			Core.EffectManager.Draw(TimeSpan.FromSeconds(seconds));
			Gl.glFinish();
		}

		/// <summary>
		/// Writes a 64x64 image into the data folder, in vertical stripes of the given colours.
		/// </summary>
		public static string Image(string name, params System.Drawing.Color[] stripes)
		{
			using(System.Drawing.Bitmap image = new System.Drawing.Bitmap(64, 64))
			{
				for(int x = 0; x < 64; x++)
					for(int y = 0; y < 64; y++)
						image.SetPixel(x, y, stripes[x * stripes.Length / 64]);
				image.Save(Path.Combine(RunDir, "data", name + ".png"));
			}
			return name + ".png";
		}

		/// <summary>
		/// The number of window pixels whose red, green and blue are all above 100.
		/// </summary>
		public static int BrightPixels()
		{
			byte[] rgba = new byte[256 * 256 * 4];
			Gl.glReadPixels(0, 0, 256, 256, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, rgba);
			int count = 0;
			for(int i = 0; i < rgba.Length; i += 4)
				if(rgba[i] > 100 && rgba[i + 1] > 100 && rgba[i + 2] > 100) count++;
			return count;
		}

		/// <summary>
		/// Asserts that window pixel (x, y) is the colour, within 40 in each channel.
		/// </summary>
		public static void IsColour(System.Drawing.Color colour, int x, int y)
		{
			byte[] p = Pixel(x, y);
			string seen = "(" + p[0] + "," + p[1] + "," + p[2] + ") at " + x + "," + y;
			Xunit.Assert.True(Math.Abs(p[0] - colour.R) < 40 && Math.Abs(p[1] - colour.G) < 40 && Math.Abs(p[2] - colour.B) < 40, colour.Name + " expected, " + seen);
		}

		/// <summary>
		/// The colour at window pixel (x, y), counted from the bottom left, as bytes RGBA.
		/// </summary>
		public static byte[] Pixel(int x, int y)
		{
			byte[] rgba = new byte[4];
			Gl.glReadPixels(x, y, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, rgba);
			return rgba;
		}
	}
}
