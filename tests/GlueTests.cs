/*
 * These xUnit tests cover the Glue engine's expression parser, its keyframe channels and XML
 * synchronizer, the camera's manual mode, loading and write-back of configuration, the loggers,
 * and the music outputs, Ogg decoding and FFT bars. Several tests touch static state:
 * Configuration, Parser.EventChannels and FftBar, Music.Input and the Logger events. Those tests
 * restore that state or unhook their handlers, often in finally blocks, so that later tests are
 * not affected. Tests that use GL, plug-ins or the data directory call Engine.Run first. Temporary
 * files come from Path.GetTempFileName.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using csogg;
using Talnetec.Glue;
using Talnetec.Glue.Log;
using Xunit;

namespace Talnetec.Tests
{
	public class ParserTests
	{
		[Fact]
		public void OperatorsAndFunctions()
		{
			// For floats the third argument of Assert.Equal is the number of decimal places
			// compared; * binds tighter than +, so 1+2*3 is 7, not 9.
			Assert.Equal(7f, new Parser("1+2*3").Calculate(), 4);
			Assert.Equal(9f, new Parser("(1+2)*3").Calculate(), 4);
			Assert.Equal(1f, new Parser("7%3").Calculate(), 4);
			Assert.Equal(2.5f, new Parser("5/2").Calculate(), 4);
			// A result of 2 shows that division groups left to right, as (8/2)/2; grouping the
			// other way would give 8.
			Assert.Equal(2f, new Parser("8/2/2").Calculate(), 4);
			Assert.Equal(-1f, new Parser("2-3").Calculate(), 4);
			Assert.Equal(1f, new Parser("s(1.5707963)").Calculate(), 4);
			Assert.Equal(1f, new Parser("c(0)").Calculate(), 4);
		}

		[Fact]
		public void TimerVariable()
		{
			Parser p = new Parser("t*360");
			// Variable slot 0 is what the expression calls t: 0.3 * 360 = 108.
			p.SetVar(0, 0.3f);
			Assert.Equal(108f, p.Calculate(), 3);
		}

		[Fact]
		public void SynchronizerChannelsAndFftBars()
		{
			// These arrays are static and shared, so FftBar[3] here can also be overwritten by
			// FftBarsFollowATone. i(5) reads channel 5 and f(3) reads bar 3: 0.25 + 0.5 * 2 =
			// 1.25.
			Parser.EventChannels[5] = 0.25f;
			Parser.FftBar[3] = 0.5f;
			Parser p = new Parser("i(5)+f(3)*2");
			p.SetSample(Parser.EventChannels);
			p.SetFftBar(Parser.FftBar);
			Assert.Equal(1.25f, p.Calculate(), 4);
		}

		[Fact]
		public void ParseError()
		{
			// The unclosed parenthesis throws in the constructor, so parsing happens there and not
			// in Calculate.
			Error e = Assert.Throws<Error>(() => new Parser("s(1"));
			Assert.Contains(") expected", e.Message);
		}
	}

	public class ChannelTests
	{
		/// <summary>
		/// Each channel gets three keys: value 0 at time 0, 4 at time 2 and 0 at time 4, a
		/// triangle.
		/// </summary>
		private static Channel channel(Channel.InterpolationType type)
		{
			Channel c = new Channel();
			c.Type = type;
			c.SetKeyframe(new Channel.Keyframe(0, 0));
			c.SetKeyframe(new Channel.Keyframe(2, 4));
			c.SetKeyframe(new Channel.Keyframe(4, 0));
			return c;
		}

		[Fact]
		public void InterpolationTypes()
		{
			// Linear at time 1 is halfway between 0 and 4, giving 2; Block at 1.9 still holds the
			// time-0 value until the key at 2 is reached.
			Assert.Equal(2f, channel(Channel.InterpolationType.Linear).GetInterpolatedKeyframe(1), 4);
			Assert.Equal(0f, channel(Channel.InterpolationType.Block).GetInterpolatedKeyframe(1.9f), 4);
			Assert.Equal(2f, channel(Channel.InterpolationType.Sawtooth).GetInterpolatedKeyframe(3), 4);
			// Catmull-Rom passes through the keys and, with the first key repeated, gives 2.25 half way.
			Channel spline = channel(Channel.InterpolationType.CatmullRomSpline);
			Assert.Equal(4f, spline.GetInterpolatedKeyframe(2), 4);
			Assert.Equal(2.25f, spline.GetInterpolatedKeyframe(1), 4);
			// Normalized time 0.5 maps onto the key range 0 to 4, giving time 2, where the key
			// value is 4.
			Assert.Equal(4f, spline.GetInterpolatedKeyframeNormalized(0.5f), 4);
			Assert.Throws<Error>(() => channel(Channel.InterpolationType.Bezier).GetInterpolatedKeyframe(1));
		}

		[Fact]
		public void SynchronizerFromXml()
		{
			// The file has one channel, id 2, with keys at times 0 and 1. At time 0.25 that
			// channel samples 0.25, and channels absent from the file, such as 0, get no entry.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<Synchronizer><Channel id=\"2\" type=\"Sawtooth\">" +
				"<Key time=\"0\" label=\"a\"/><Key time=\"1\" label=\"b\"/></Channel></Synchronizer>");
			Synchronizer s = new Synchronizer();
			s.Load(file);
			s.SetTime(0.25f);
			Assert.Equal(0.25f, (float)s.Samples[2], 4);
			Assert.False(s.Samples.ContainsKey(0));
		}
	}

	public class CameraTests
	{
		/// <summary>
		/// This starts from an identity modelview matrix, runs the camera code and reads back the
		/// 16 floats it leaves, so that two camera calls can be compared matrix for matrix.
		/// </summary>
		private static float[] drawn(Action doCamera)
		{
			float[] matrix = new float[16];
			Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
			Tao.OpenGl.Gl.glLoadIdentity();
			doCamera();
			Tao.OpenGl.Gl.glGetFloatv(Tao.OpenGl.Gl.GL_MODELVIEW_MATRIX, matrix);
			return matrix;
		}

		[Fact]
		public void ManualCameraIgnoresTheTimeline()
		{
			Engine.Run(() => {
				Talnetec.Glue.Math3d.Camera camera = new Talnetec.Glue.Math3d.Camera();
				camera.Path.AddPosition(0, new Talnetec.Glue.Math3d.Vec3(0, 0, 0));
				camera.Path.AddLookat(0, new Talnetec.Glue.Math3d.Vec3(0, 0, -1));
				camera.Path.AddRoll(0, 0);
				// With manual set and the camera moved to z = 5, drawing without a time and
				// drawing at time 0.5 must give the same matrix, so the path keyed at time 0 is
				// not consulted.
				camera.manual = true;
				camera.Move(new Talnetec.Glue.Math3d.Vec3(0, 0, 5));
				Assert.Equal(drawn(() => camera.DoCamera()), drawn(() => camera.DoCamera(0.5f)));
			});
		}
	}

	public class ConfigurationTests
	{
		/// <summary>
		/// {0} is a slot inside &lt;video&gt; where a test can add an extra element; with the slot
		/// empty the string is a complete configuration.
		/// </summary>
		private const string config =
			"<configuration><video fullscreen=\"true\"><title>T</title><width>320</width><height>200</height>{0}</video>" +
			"<audio><volume>64</volume></audio><datadir default=\"d/\"/><launcher file=\"l.dll\"/>" +
			"<indicator><linesPrinted count=\"42\"/></indicator></configuration>";

		[Fact]
		public void LoadAndWriteBackLinesPrinted()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, string.Format(config, ""));
			Configuration.Load(file);
			Assert.Equal(320, Configuration.Width);
			Assert.Equal(200, Configuration.Height);
			Assert.True(Configuration.FullScreen);
			Assert.Equal(64, Configuration.Volume);
			Assert.Equal("d/", Configuration.DataDir);
			Assert.Equal("l.dll", Configuration.Launcher);
			Assert.Equal(42f, Configuration.Progresscount);

			// This writes 77 into the file's linesPrinted count; reloading shows the value reached
			// the file and was not only held in memory.
			Configuration.UpdateLinesPrinted(file, 77);
			Configuration.Load(file);
			Assert.Equal(77f, Configuration.Progresscount);

			// An unexpected <depth> element under <video> makes Load throw an Error that names the
			// element.
			File.WriteAllText(file, string.Format(config, "<depth>3</depth>"));
			Error e = Assert.Throws<Error>(() => Configuration.Load(file));
			Assert.Contains("depth", e.Message);
			// Back to the engine's settings.
			Engine.Run(() => {
				// Configuration is static and shared by every test, so the test reloads the
				// engine's file and resets the size to 256 before finishing.
				Configuration.Load("configuration.xml");
				Configuration.Width = Configuration.Height = 256;
			});
		}
	}

	public class LogTests
	{
		[Fact]
		public void LoggerEventCarriesCallerAndText()
		{
			string seen = null;
			// GeneralWroteEvent is static, so the handler is removed in finally to stop it from
			// capturing log lines written by other tests.
			Logger.WroteEventHandler handler = (sender, e) => seen = e.wrote;
			Logger.GeneralWroteEvent += handler;
			try
			{
				Logger.GetLogger("test").WriteLine("{0} frames", 12);
			}
			finally
			{
				Logger.GeneralWroteEvent -= handler;
			}
			// The event text holds the calling method's name and ends with the formatted message
			// after a colon: "{0} frames" with 12 gives ":12 frames".
			Assert.Contains("LoggerEventCarriesCallerAndText", seen);
			Assert.EndsWith(":12 frames", seen);
		}

		[Fact]
		public void FileAppendsLines()
		{
			string file = Path.GetTempFileName();
			CS.Log.File log = new CS.Log.File(file);
			// Even with LogTime off, each line keeps a prefix that ends in a tab before the text.
			log.LogTime = false;
			log.WriteLine("one");
			log.WriteLine("two");
			string[] lines = File.ReadAllLines(file);
			Assert.Equal(2, lines.Length);
			Assert.EndsWith("\ttwo", lines[1]);

			// Two threads logging at once lose no line.
			ThreadStart many = () => { for(int i = 0; i < 200; i++) log.WriteLine("line " + i); };
			// Each thread writes 200 lines to the same file: 2 earlier lines + 400 = 402 shows no
			// line was lost or merged.
			Thread other = new Thread(many);
			other.Start();
			many();
			other.Join();
			Assert.Equal(402, File.ReadAllLines(file).Length);
		}

		[Fact]
		public void SysLogSendsToReceiver()
		{
			// Binding loopback UDP port 514, the standard syslog port, makes the test the
			// receiver. The 5-second timeout makes Receive throw instead of hanging if nothing
			// arrives.
			using(UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 514)))
			{
				receiver.Client.ReceiveTimeout = 5000;
				CS.Log.SysLog log = new CS.Log.SysLog();
				log.SysLogReceiver = "127.0.0.1";
				log.WriteLine(CS.Log.Logger.SeverityType.Error, "disk full");
				IPEndPoint from = null;
				string message = Encoding.ASCII.GetString(receiver.Receive(ref from));
				// Local0 (16) * 8 + Error (3)
				Assert.StartsWith("<131>", message);
				Assert.EndsWith(": disk full", message);
			}
		}
	}

	public class MusicTests
	{
		/// <summary>
		/// This is resolved once, when the class is first used, so Engine.DataDir must already hold
		/// its final value by then.
		/// </summary>
		private static string tone = Path.Combine(Engine.DataDir, "tone.ogg");

		[Theory]
		[InlineData("music/output/null.dll")]
		[InlineData("music/output/directsound.dll")]
		public void OutputsPauseResumeAndDispose(string file)
		{
			Engine.Run(() => { });
			// This takes the first type in the plug-in that implements IMusicOutput; Array.Find
			// returns null if there is none, and CreateInstance then throws.
			Type type = Array.Find(System.Reflection.Assembly.LoadFrom(file).GetTypes(), t => typeof(IMusicOutput).IsAssignableFrom(t));
			// Disposing an output that never played.
			((IMusicOutput)Activator.CreateInstance(type)).Dispose();

			// Channels and PullAudio are set before Pause is cleared, so the callback is in place
			// before any pull can happen; Interlocked keeps the count exact while the test thread
			// reads it.
			IMusicOutput output = (IMusicOutput)Activator.CreateInstance(type);
			int pulls = 0;
			output.Channels = 2;
			output.PullAudio = buffer => Interlocked.Increment(ref pulls);
			output.Pause = false;
			Thread.Sleep(600);
			Assert.False(output.Pause);
			Assert.True(pulls > 0, "pulled while playing");
			output.Pause = true;
			Assert.True(output.Pause);
			// The test waits 400 ms after pausing so that pulls already under way can finish, and
			// then the next 600 ms must add none.
			Thread.Sleep(400);
			int paused = pulls;
			Thread.Sleep(600);
			Assert.Equal(paused, pulls);
			// A quick unpause, pause, unpause checks that repeated toggles still leave the output
			// playing.
			output.Pause = false;
			output.Pause = true;
			output.Pause = false;
			Thread.Sleep(600);
			Assert.True(pulls > paused, "pulls again once unpaused");
			output.Pause = true;
			output.Dispose();
		}

		[Fact]
		public void OggStreamDecodesSeeksAndEnds()
		{
			OggStream ogg = new OggStream();
			ogg.Load(tone);
			Assert.Equal(44100f, ogg.Frequency);
			// 4410 stereo frames of two shorts each, at 44100 Hz, is 0.1 s, which is where
			// Position lands after one Read.
			short[] block = new short[4410 * 2];
			ogg.Read(block);
			Assert.Equal(0.1f, ogg.Position, 2);
			Assert.Contains(block, s => s > 16000);
			Assert.InRange(ogg.Buffer[ogg.BufferPos], -1f, 1f);

			// From 0.9 s the first read of 0.1 s reaches the end of the one-second tone without
			// passing it. The second read runs out, sets EndOfStream and leaves the tail zero, so
			// the last short is 0.
			ogg.Position = 0.9f;
			Assert.Equal(0.9f, ogg.Position, 2);
			ogg.Read(block);
			Assert.False(ogg.EndOfStream);
			ogg.Read(block);
			Assert.True(ogg.EndOfStream);
			Assert.Equal(0, block[block.Length - 1]);

			// A negative position is clamped to 0, which also clears EndOfStream.
			ogg.Position = -3;
			Assert.Equal(0f, ogg.Position);
			Assert.False(ogg.EndOfStream);
			Assert.Throws<Error>(() => ogg.Load(tone + ".missing"));
		}

		[Fact]
		public void DirectSoundPullsTheMusicToItsEnd()
		{
			Engine.Run(() => { });
			// Music.Input is static; it is saved here and restored in finally so later tests keep
			// the engine's input.
			IMusicInput engineInput = Music.Input;
			Music music = new Music();
			try
			{
				// The private output field is read by reflection to check that Music chose the
				// DirectSound output.
				object output = typeof(Music).GetField("output", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(music);
				Assert.Equal("Talnetec.Glue.DirectSound", output.GetType().FullName);
				System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
				music.Play(tone);
				Thread.Sleep(500);
				// After 500 ms of play, Pos must lie between 0.3 and 0.9 s, which allows for
				// start-up and buffering.
				Assert.InRange(music.Pos.TotalSeconds, 0.3, 0.9);
				while(!music.FinishedPlaying && clock.Elapsed.TotalSeconds < 5) Thread.Sleep(50);
				Assert.True(music.FinishedPlaying);
				// A one-second tune takes about a second at the device's byte rate.
				Assert.InRange(clock.Elapsed.TotalSeconds, 0.8, 2.5);
			}
			finally
			{
				music.Stop();
				Music.Input = engineInput;
			}
		}

		[Fact]
		public void FftBarsFollowATone()
		{
			Engine.Run(() => { });
			IMusicInput engineInput = Music.Input;
			Music music = new Music();
			music.Play(tone);
			Thread.Sleep(600);
			// Thirty updates feed the FFT bars from the playing music before the music is stopped
			// and the bars are read.
			for(int i = 0; i < 30; i++) music.UpdateSamples();
			music.Stop();
			Music.Input = engineInput;
			// 440 Hz lies in bins 20 to 24 of the 2048-point FFT, bar 8; bar 25 gets leakage only.
			Assert.True((float)Parser.FftBar[8] > 1.0f, "bar 8 is " + Parser.FftBar[8]);
			Assert.True((float)Parser.FftBar[25] < 0.3f, "bar 25 is " + Parser.FftBar[25]);
		}
	}
}
