/*
 * These tests check the win32 video driver's input handlers without a window. The driver type is
 * loaded by reflection from video/win32.dll and created uninitialized. Its private onkeydown and
 * onmousewheel methods are then invoked with WinForms event args. Each test hooks the static
 * KeyBoard or Mouse event, records the last args raised and unhooks in finally, so later tests do
 * not see its handler.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Talnetec.Video;
using Xunit;

namespace Talnetec.Tests
{
	public class Win32Tests
	{
		/// <summary>
		/// The Windows driver, as Video.GetVideo loads it, made without its constructor (which
		/// asks Windows for the display mode); its key handler needs no window.
		/// </summary>
		[Fact]
		public void KeysReachKeyBoardWithTheirCharacterAndModifiers()
		{
			Engine.Run(() => { });
			Type type = Assembly.LoadFrom("video/win32.dll").GetType("Talnetec.Video.VideoWin32");
			// GetUninitializedObject skips every constructor and field initializer, so initKeys is
			// invoked by hand before onkeydown is used.
			object driver = FormatterServices.GetUninitializedObject(type);
			type.GetMethod("initKeys", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(driver, null);
			MethodInfo onkeydown = type.GetMethod("onkeydown", BindingFlags.NonPublic | BindingFlags.Instance);

			KeyBoard.KeyEventArgs seen = null;
			KeyBoard.KeyEventHandler handler = (sender, e) => seen = e;
			KeyBoard.KeyDown += handler;
			try
			{
				// D1 with Shift gives the shifted character '!', and Shift is reported as the only
				// modifier.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.D1 | Keys.Shift) });
				Assert.Equal('!', seen.Key);
				Assert.Equal(KeyBoard.KeyModifiers.Shift, seen.Modifiers);

				// With Control and Alt the unshifted '2' is kept, and both modifiers are combined
				// as flags.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.D2 | Keys.Control | Keys.Alt) });
				Assert.Equal('2', seen.Key);
				Assert.Equal(KeyBoard.KeyModifiers.Control | KeyBoard.KeyModifiers.Alt, seen.Modifiers);

				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.A) });
				Assert.Equal('a', seen.Key);
				Assert.Equal((KeyBoard.KeyModifiers)0, seen.Modifiers);

				// Oemtilde gives a backtick alone and a tilde with Shift.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.Oemtilde) });
				Assert.Equal('`', seen.Key);
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.Oemtilde | Keys.Shift) });
				Assert.Equal('~', seen.Key);

				// Special keys are moved past the characters; a bare modifier is not passed on.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.F1) });
				// The key value is 0x400 plus the Keys value: F1 (112) becomes 1136.
				Assert.Equal(0x400 + (int)Keys.F1, seen.KeyValue);
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.RWin) });
				Assert.Equal(0x400 + (int)Keys.RWin, seen.KeyValue);
				seen = null;
				// ShiftKey is the Shift key itself; seen is reset to null beforehand, so null here
				// means no event was raised.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.ShiftKey | Keys.Shift) });
				Assert.Null(seen);
			}
			finally
			{
				KeyBoard.KeyDown -= handler;
			}
		}

		[Fact]
		public void WheelAwayFromTheUserScrollsUp()
		{
			Engine.Run(() => { });
			Type type = Assembly.LoadFrom("video/win32.dll").GetType("Talnetec.Video.VideoWin32");
			object driver = FormatterServices.GetUninitializedObject(type);
			MethodInfo onmousewheel = type.GetMethod("onmousewheel", BindingFlags.NonPublic | BindingFlags.Instance);
			// A value of 0 means no event has been seen yet.
			Mouse.MouseButtons seen = 0;
			Mouse.MouseButtonDownEventHandler handler = (sender, e) => seen = e.Button;
			Mouse.MouseButtonDown += handler;
			try
			{
				// A delta of +120, one notch away from the user, raises WheelUp; -120 raises
				// WheelDown.
				onmousewheel.Invoke(driver, new object[] { null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120) });
				Assert.Equal(Mouse.MouseButtons.WheelUp, seen);
				onmousewheel.Invoke(driver, new object[] { null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120) });
				Assert.Equal(Mouse.MouseButtons.WheelDown, seen);
			}
			finally
			{
				Mouse.MouseButtonDown -= handler;
			}
		}
	}
}
