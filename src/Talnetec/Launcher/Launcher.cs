/*
 * A small fixed-size settings dialog is prefilled from Configuration's width, height and
 * full-screen flag. Launcher.SetConfiguration shows it modally and copies the three values back
 * only when it closes with OK. Closing the window any other way leaves Configuration untouched.
 * The tests find the controls by type and rely on the order they are added in.
 */
using System;
using System.Windows.Forms;
using Talnetec.Glue;

namespace Talnetec.Launcher
{
	/// <summary>
	/// The demo's launcher: a dialog with the video settings, filled from Configuration; starting
	/// the demo writes the chosen values back into Configuration.
	/// </summary>
	public class Launcher : IConfigurationProvider
	{
		public void SetConfiguration()
		{
			using(LauncherForm form = new LauncherForm())
			{
				// Only the Start button closes the dialog with OK, because the form's constructor
				// gives it DialogResult.OK.
				if(form.ShowDialog() == DialogResult.OK)
				{
					Configuration.Width      = (int)form.WidthInput.Value;
					Configuration.Height     = (int)form.HeightInput.Value;
					Configuration.FullScreen = form.FullScreenBox.Checked;
				}
			}
		}
	}

	public class LauncherForm : Form
	{
		/// <summary>
		/// These are public so Launcher can read the chosen values after the dialog has closed.
		/// </summary>
		public NumericUpDown WidthInput  = new NumericUpDown();
		public NumericUpDown HeightInput = new NumericUpDown();
		public CheckBox FullScreenBox    = new CheckBox();
		public Button StartButton        = new Button();

		public LauncherForm()
		{
			Text = Configuration.Title;
			ClientSize = new System.Drawing.Size(220, 130);
			FormBorderStyle = FormBorderStyle.FixedDialog;

			Controls.Add(new Label { Text = "Width", Left = 10, Top = 12, Width = 60 });
			WidthInput.SetBounds(80, 10, 120, 20);
			// Maximum is raised from the default 100 before Value is set, because setting a Value
			// outside Minimum..Maximum throws; a width above 8192 in Configuration would throw
			// here.
			WidthInput.Maximum = 8192;
			WidthInput.Value = Configuration.Width;

			Controls.Add(new Label { Text = "Height", Left = 10, Top = 42, Width = 60 });
			HeightInput.SetBounds(80, 40, 120, 20);
			HeightInput.Maximum = 8192;
			HeightInput.Value = Configuration.Height;

			FullScreenBox.Text = "Full screen";
			FullScreenBox.SetBounds(80, 68, 120, 20);
			FullScreenBox.Checked = Configuration.FullScreen;

			StartButton.Text = "Start";
			StartButton.SetBounds(80, 96, 120, 26);
			// With DialogResult set, a click closes the modal dialog with OK; as AcceptButton,
			// pressing Enter does the same.
			StartButton.DialogResult = DialogResult.OK;
			AcceptButton = StartButton;

			// The order matters: LauncherTests takes the second NumericUpDown as the height box.
			Controls.AddRange(new Control[] { WidthInput, HeightInput, FullScreenBox, StartButton });
		}
	}
}
