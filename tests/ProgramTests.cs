using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Talnetec.Glue;
using Talnetec.Main;
using Talnetec.Video;
using Xunit;

namespace Talnetec.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// A copy of the run folder whose demo is the one-second tone.
		/// </summary>
		private static string layOutRunFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "talnetec-run-" + Guid.NewGuid());
			foreach(string file in Directory.GetFiles(Engine.RunDir, "*", SearchOption.AllDirectories))
			{
				string relative = file.Substring(Engine.RunDir.Length + 1);
				if(relative.StartsWith("tests") || relative.StartsWith("launchers")) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative)));
				File.Copy(file, Path.Combine(dir, relative));
			}
			Directory.CreateDirectory(Path.Combine(dir, "launchers"));
			File.Copy(Path.Combine(Engine.DataDir, "tone.ogg"), Path.Combine(dir, "data", "demo.ogg"), true);
			// No launcher dialog: the launchers folder is empty.
			string config = Path.Combine(dir, "configuration.xml");
			File.WriteAllText(config, File.ReadAllText(config).Replace("launchers/Launcher.dll", ""));
			return dir;
		}

		private static int start(string dir, string arguments, out string output)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "Talnetec.exe " + arguments);
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using(Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000), "the program did not end");
				output += error.Result;
				return process.ExitCode;
			}
		}

		[Fact]
		public void PlaysTheDemoToTheEnd()
		{
			string dir = layOutRunFolder();
			Stopwatch clock = Stopwatch.StartNew();
			string output;
			Assert.Equal(0, start(dir, "", out output));
			Assert.True(clock.Elapsed.TotalSeconds >= 1, "ended before the music did");
			// Printed once the script is loaded and the music has started.
			Assert.Contains("line written:", output);
			// The number of lines logged while loading is written back for the next loading bar.
			Assert.DoesNotContain("count=\"100\"", File.ReadAllText(Path.Combine(dir, "configuration.xml")));
			Assert.DoesNotContain("Couldn't load DirectSound", output);

			// Without the DirectSound output the music goes to the null output.
			File.Delete(Path.Combine(dir, "music", "output", "directsound.dll"));
			Assert.Equal(0, start(dir, "", out output));
			Assert.Contains("Couldn't load DirectSound device", output);
		}

		[Fact]
		public void Options()
		{
			string dir = layOutRunFolder();
			string output;
			// A library in launchers/ without a configuration provider sets nothing.
			File.Copy(Path.Combine(dir, "effects", "Layer.dll"), Path.Combine(dir, "launchers", "Layer.dll"));
			Assert.NotEqual(0, start(dir, "--bogus", out output));
			Assert.Contains("unknown command line option :--bogus", output);

			// -d names the folder of the script, the music, the synchronizer and the images.
			Directory.Move(Path.Combine(dir, "data"), Path.Combine(dir, "other"));
			Directory.CreateDirectory(Path.Combine(dir, "data"));
			Assert.NotEqual(0, start(dir, "-f false", out output));
			Assert.Equal(0, start(dir, "-f false -d other/", out output));
		}

		[Fact]
		public void SeekKeysMoveTheMusic()
		{
			MethodInfo seek = typeof(KickStart).GetMethod("seek", BindingFlags.NonPublic | BindingFlags.Static);
			KeyBoard.KeyEventHandler handler = (KeyBoard.KeyEventHandler)Delegate.CreateDelegate(typeof(KeyBoard.KeyEventHandler), seek);
			Engine.Run(() => { });
			KeyBoard.KeyDown += handler;
			try
			{
				foreach(char key in "zsssa") KeyBoard.KeyPressed(key, key, 0);
				Assert.Equal(2, Core.Music.Pos.TotalSeconds, 2);
				KeyBoard.KeyPressed('x', 'x', 0);
				Assert.True(Core.Music.FinishedPlaying);
				KeyBoard.KeyPressed('z', 'z', 0);
				Assert.Equal(0, Core.Music.Pos.TotalSeconds, 2);
				Assert.False(Core.Music.FinishedPlaying);
			}
			finally
			{
				KeyBoard.KeyDown -= handler;
			}
		}
	}
}
