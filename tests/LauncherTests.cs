/*
 * These tests drive the launcher dialog through KickStart.GetConfig. A handler on Application.Idle
 * runs once the modal dialog is up: it sets the height to 320, ticks full screen and clicks Start.
 * The test then checks that only those values changed in Configuration and restores them. A
 * missing launcher DLL must throw an Error that names its path.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Talnetec.Glue;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests
{
	public class LauncherTests
	{
		[Fact]
		public void DialogWritesTheChosenSizeBack()
		{
			Engine.Run(() => { });
			int width = Configuration.Width, height = Configuration.Height;
			EventHandler accept = null;
			accept = (sender, e) => {
				Form dialog = Application.OpenForms[0];
				// The handler is unhooked at once so it runs only on the first idle, while the
				// dialog is still open.
				Application.Idle -= accept;
				// Width, height, full screen and start, in that order.
				dialog.Controls.OfType<NumericUpDown>().ElementAt(1).Value = 320;
				dialog.Controls.OfType<CheckBox>().Single().Checked = true;
				dialog.Controls.OfType<Button>().Single().PerformClick();
			};
			Application.Idle += accept;
			try
			{
				KickStart.GetConfig("launchers/Launcher.dll");
				Assert.Equal(320, Configuration.Height);
				Assert.Equal(width, Configuration.Width);
				Assert.True(Configuration.FullScreen);
			}
			finally
			{
				Application.Idle -= accept;
				Configuration.Height = height;
				Configuration.FullScreen = false;
			}
		}

		[Fact]
		public void MissingLauncherStops()
		{
			Engine.Run(() => { });
			Error e = Assert.Throws<Error>(() => KickStart.GetConfig("launchers/Missing.dll"));
			Assert.Contains("dll not found : launchers/Missing.dll", e.Message);
		}
	}
}
