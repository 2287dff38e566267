/*
 * Builds the engine's shared objects and stores them in static fields. Init copies the size and
 * fullscreen flag from Configuration into the Video instance, creates the root widget and the
 * Application, sends resize events back to Configuration, starts Music and EffectManager, loads
 * effect modules from the effects folder and attaches an empty log listener. PostInit then calls
 * Video.Init, so Init must come first.
 */
using Talnetec.Video;
using Talnetec.Glue.Log;
using Talnetec.Glue.Widgets;

namespace Talnetec.Glue
{
	/// <summary>
	/// Contains the initialization elements of Glue and melds them together.
	/// </summary>
	public sealed class Core
	{
		public static Talnetec.Video.Video Video;
		public static EffectManager EffectManager;
		public static Music Music;
		public static Widgets.Application Application;
		public static Widgets.Widget RootWidget;

		/// <summary>
		/// The constructor is private because every member is static.
		/// </summary>
		private Core()
		{
		}

		private static void printToConsole(object sender, WroteEventArgs e) { }

		public static void Init()
		{
			// init engine constructors
			Video = Talnetec.Video.Video.GetVideo();
			Video.Width      = Configuration.Width;
			Video.Height     = Configuration.Height;
			Video.FullScreen = Configuration.FullScreen;

			RootWidget  = new Widget();
			Application = new Widgets.Application(RootWidget, Video);

			Video.ResizeEvent += new Talnetec.Video.Video.ResizeEventHandler(Configuration.ResizeEventHandler);
			Music              = new Music();
			EffectManager      = new EffectManager();
			EffectManager.LoadAllModules("effects");

			Logger.GeneralWroteEvent += printToConsole;
		}

		public static void PostInit()
		{
			// post constructor init
			Video.Init();
		}
	}
}
