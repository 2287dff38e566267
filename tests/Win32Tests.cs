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
			object driver = FormatterServices.GetUninitializedObject(type);
			type.GetMethod("initKeys", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(driver, null);
			MethodInfo onkeydown = type.GetMethod("onkeydown", BindingFlags.NonPublic | BindingFlags.Instance);

			KeyBoard.KeyEventArgs seen = null;
			KeyBoard.KeyEventHandler handler = (sender, e) => seen = e;
			KeyBoard.KeyDown += handler;
			try
			{
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.D1 | Keys.Shift) });
				Assert.Equal('!', seen.Key);
				Assert.Equal(KeyBoard.KeyModifiers.Shift, seen.Modifiers);

				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.D2 | Keys.Control | Keys.Alt) });
				Assert.Equal('2', seen.Key);
				Assert.Equal(KeyBoard.KeyModifiers.Control | KeyBoard.KeyModifiers.Alt, seen.Modifiers);

				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.A) });
				Assert.Equal('a', seen.Key);
				Assert.Equal((KeyBoard.KeyModifiers)0, seen.Modifiers);

				// Special keys are moved past the characters; a bare modifier is not passed on.
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.F1) });
				Assert.Equal(0x400 + (int)Keys.F1, seen.KeyValue);
				seen = null;
				onkeydown.Invoke(driver, new object[] { null, new KeyEventArgs(Keys.ShiftKey | Keys.Shift) });
				Assert.Null(seen);
			}
			finally
			{
				KeyBoard.KeyDown -= handler;
			}
		}
	}
}
