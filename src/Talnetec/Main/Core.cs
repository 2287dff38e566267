/*
 * Holds the process-wide Video, EffectManager and Music as static fields. Init configures video
 * from Configuration, creates the music player and the effect manager, and loads every DLL in
 * "effects". PostInit then initialises the video, so Init must run first.
 */
namespace Talnetec.Main
{
using System;
using Talnetec.Glue;
using Talnetec.Glue.Logging;
using Talnetec.Video;

public sealed class Core
{
	// No constructor as this class supplies only static methods.
	private Core() {}
	
	public static Talnetec.Video.Video Video;
	public static EffectManager EffectManager;
	public static Music Music;
	
	private static void printToConsole(object sender, WroteEventArgs e)
	{
	}
		
	
	public static void Init()
	{		
		Video = Video.GetVideo();
		Video.Width = Configuration.Width;
		Video.Height = Configuration.Height;
		Video.FullScreen = Configuration.FullScreen;
		Video.ResizeEvent += new Video.ResizeEventHandler(Configuration.ResizeEventHandler);
		Music = new Music();		
		EffectManager = new Talnetec.Main.EffectManager();
		EffectManager.LoadAllModules("effects");
		// The subscribed handler has an empty body, so console write events are received and
		// dropped.
		Talnetec.Glue.Logging.Console.GeneralWroteEvent += new Talnetec.Glue.Logging.Console.WroteEventHandler(printToConsole);
	}
	
	public static void PostInit()
	{		
		Video.Init();
	}
}
}
