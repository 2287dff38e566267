/*
 * Runs a demo: it loads settings and launcher libraries, starts the core, parses command-line
 * options, loads the script while drawing a progress bar, then plays music and draws effects until
 * the window quits or the music ends. During loading, each logger write calls
 * DrawProgressIndicator and Escape exits the process. After music starts, those handlers are
 * swapped for seek and widget-toggle keys. The number of log writes seen during loading is saved
 * to configuration.xml, where Configuration.Progresscount reads it for scaling the bar on later
 * runs.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Globalization;
using Talnetec.Glue;
using Talnetec.Glue.Log;
using Talnetec.Video;

using OpenGl=Tao.OpenGl.Gl;

namespace Talnetec.Main {
	public sealed class KickStart {
		public static Texture Background;
		public static Texture Spinner;
		/// <summary>
		/// Redraws are throttled against this time, so rapid log writes don't each cost a full
		/// frame.
		/// </summary>
		public static DateTime lastProgressDraw=DateTime.Now;

		public static bool loadingFinished = false;
		/// <summary>
		/// Counts every logger write, drawn or not, so the bar tracks total writes rather than
		/// redraws.
		/// </summary>
		public static float Progress = 0;
		public static void DrawProgressIndicator(object sender, WroteEventArgs e) {
			// At most one redraw per 0.06 seconds, but Progress still increments on every call.
			if (DateTime.Now - lastProgressDraw > TimeSpan.FromSeconds (0.06)) {
				lastProgressDraw = DateTime.Now;
				Shader.UnBind ();
				// A mask of -1 saves all attribute groups, so the blend and texture state changed
				// below is undone by the pop.
				OpenGl.glPushAttrib (-1);
				OpenGl.glPushMatrix ();
				// Maps the unit square to the viewport, so the Configuration indicator bounds are
				// fractions of the screen.
				OpenGl.glOrtho (0, 1, 0, 1, 0, 1);

				Background.Bind ();
				OpenGl.glEnable (OpenGl.GL_TEXTURE_2D);
				OpenGl.glBegin (OpenGl.GL_QUADS);
				OpenGl.glTexCoord2d (0, 1); OpenGl.glVertex2f (0, 0);
				OpenGl.glTexCoord2d (1, 1); OpenGl.glVertex2f (1, 0);
				OpenGl.glTexCoord2d (1, 0); OpenGl.glVertex2f (1, 1);
				OpenGl.glTexCoord2d (0, 0); OpenGl.glVertex2f (0, 1);
				OpenGl.glEnd ();

				Spinner.Bind ();
				OpenGl.glDisable (OpenGl.GL_TEXTURE_2D);
				OpenGl.glEnable (OpenGl.GL_BLEND);
				OpenGl.glBlendFunc (OpenGl.GL_SRC_ALPHA, OpenGl.GL_ONE_MINUS_SRC_ALPHA);
				OpenGl.glBegin (OpenGl.GL_QUADS);
				// Right edge grows linearly from IndicatorLeft to IndicatorRight: with left 0.1,
				// right 0.9, Progress 50 and Progresscount 100, x2 = 0.1 + 0.8 × 0.5 = 0.5.
				float x2=
						Configuration.IndicatorLeft+
						(Configuration.IndicatorRight-Configuration.IndicatorLeft)*
						(Progress/Configuration.Progresscount);
				OpenGl.glColor4fv (Configuration.IndicatorColor);
				OpenGl.glTexCoord2d (0, 0); OpenGl.glVertex2f (Configuration.IndicatorLeft, Configuration.IndicatorTop);
				OpenGl.glTexCoord2d (1, 0); OpenGl.glVertex2f (x2, Configuration.IndicatorTop);
				OpenGl.glTexCoord2d (1, 1); OpenGl.glVertex2f (x2, Configuration.IndicatorBottom);
				OpenGl.glTexCoord2d (0, 1); OpenGl.glVertex2f (Configuration.IndicatorLeft, Configuration.IndicatorBottom);
				OpenGl.glEnd ();

				OpenGl.glPopMatrix ();
				Core.Video.Display ();
				OpenGl.glPopAttrib ();
			}
			Progress++;
		}
		private static void die(object sender, KeyBoard.KeyEventArgs e) {
			switch (e.Key) {
			// Escape ends the process at once with exit code 666.
			case (char)27:
				System.Environment.Exit (666);
				break;
			}
		}
		private static void seek(object sender, KeyBoard.KeyEventArgs e) {
			switch (e.Key) {
			case 'a': Core.Music.Seek (-1.0f); break;
			case 's': Core.Music.Seek (1.0f); break;
			case 'z': Core.Music.Seek (-10.0f); break;
			case 'x': Core.Music.Seek (10.0f); break;
			}
		}
		private static void toggleWidget(object sender, KeyBoard.KeyEventArgs e) {
			switch (e.Key) {
			case 'w': Core.RootWidget.Visible=!Core.RootWidget.Visible;
				break;
			}
		}
		public static void GetConfig(string filename)	{
			string dir="launchers"+Path.DirectorySeparatorChar;
			string[] filenames=Directory.GetFiles(dir,"*.dll");
			// A non-empty name loads only that library; an empty name loads every .dll in the
			// launchers directory.
			if (filename!="") {
				filenames=new string[]{
					filename
				};
			}
			foreach (string name in filenames) {
				Console.WriteLine("attempting to load:"+name);
				Assembly assembly = null;
				try {
					assembly = Assembly.LoadFrom(name);
				} catch (Exception) {
					throw new Glue.Error("dll not found : "+name);
				}
				Type[] types = assembly.GetTypes();
				IConfigurationProvider provider=null;
				// If several types in one library implement the interface, the last one found is
				// the one used.
				foreach (Type type in types) {
					if (type.GetInterface("Talnetec.Glue.IConfigurationProvider") != null) {
						provider=(IConfigurationProvider)Activator.CreateInstance (type);
					}
				}
				// A library without a configuration provider sets nothing.
				if (provider != null) provider.SetConfiguration();
			}
		}

		[STAThread]
		public static void Main(string[] arguments) {
			Thread.CurrentThread.CurrentCulture=CultureInfo.InvariantCulture;

			Configuration.Load("configuration.xml");

			// Launcher providers run after the file load, so their settings override
			// configuration.xml.
			GetConfig(Configuration.Launcher);
			Core.Init();

			// Each option consumes the following argument as its value.
			for (int i = 0; i < arguments.Length; i++) {
				switch (arguments[i]) {
				case "-f":
				case "--fullscreen":
					// Only the exact text "true" enables fullscreen; any other value disables it.
					Core.Video.FullScreen = (arguments[i+1] == "true");
					i++;
					break;

				case "-d":
				case "--data":
					Configuration.DataDir = arguments[i+1];
					TextureManager.DirectoryPrefix = Configuration.DataDir;
					i++;
					break;

				default:
					throw new Error("unknown command line option :" + arguments[i]);
				}
			}

			// Options are parsed before PostInit and before any texture loads, so a data directory
			// from the command line applies to them.
			Core.PostInit();

			Background = TextureManager.LoadTexture("loadingScreen", Configuration.LoadingImage);
			Spinner = TextureManager.LoadTexture("loadingScreen", "data/loadingSpinner.png");

			// Script loading logs as it goes, and each write advances and may redraw the bar.
			Logger.GeneralWroteEvent += new Logger.WroteEventHandler(DrawProgressIndicator);

			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(die);

			Script script = new Script();
			script.effectManager = Core.EffectManager;
			script.LoadXml(Configuration.DataDir + "/script.xml");

			Core.Music.Play(Configuration.DataDir + "/demo.ogg");

			// Loading is over here, so the bar and the Escape exit are unhooked.
			Logger.GeneralWroteEvent -= new Logger.WroteEventHandler(DrawProgressIndicator);
			KeyBoard.KeyDown -= new KeyBoard.KeyEventHandler(die);

			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(seek);
			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(toggleWidget);


			// Stores the number of log lines seen, as the next run's Progresscount for
			// bar scaling.
			Configuration.UpdateLinesPrinted ("configuration.xml", (int)Progress);
			Console.WriteLine ("line written: "+Progress);


			// Each frame refills audio samples, draws effects at the current music position,
			// processes application events and presents the result.
			while (!Core.Video.Quit && !Core.Music.FinishedPlaying) {
				Core.Music.UpdateSamples();
				Core.EffectManager.Draw (Core.Music.Pos);
				Core.Application.RunIteration ();
				Core.Video.Display();
			}

			Core.Music.Stop();
			TextureManager.DestroyAllTextures ();
			KeyBoard.KeyDown -= new KeyBoard.KeyEventHandler(seek);
		}
	}
}
