/*
 * Raises a static KeyDown event for key presses and maps integer key values to characters. Input
 * code calls the three-argument KeyPressed, which wraps the character, value and modifier flags in
 * a KeyEventArgs and passes it to every subscribed handler with a null sender.
 */
using System;

namespace Talnetec.Video
{
	public class Keyboard
	{
		#region Nested type: KeyEventArgs

		public class KeyEventArgs
		{
			public char Key;
			public KeyModifiers Modifiers;
			public int KeyValue;

			public KeyEventArgs(char Key)
			{
				throw new System.Exception("Implement new keyboard functionality for current video class");
			}

			public KeyEventArgs(char key, int val, KeyModifiers modifiers)
			{
				Key = key;
				this.KeyValue = val;
				Modifiers = modifiers;
			}
		}

		#endregion

		#region delegates

		public delegate void KeyEventHandler(object sender, KeyEventArgs e);

		#endregion

		#region enum

		[Flags]
		public enum KeyModifiers
		{
			Shift = 1,
			Control = 2,
			Alt = 4,
		}

		#endregion

		#region events

		private static KeyEventHandler _keyEvent;

		public static event KeyEventHandler KeyDown
		{
			add
			{
				// Adding and removing handlers both lock on the Keyboard type, so concurrent
				// subscriptions cannot overwrite each other.
				lock (typeof (Keyboard))
				{
					_keyEvent += value;
				}
			}
			remove
			{
				lock (typeof (Keyboard))
				{
					_keyEvent -= value;
				}
			}
		}

		#endregion

		private Keyboard()
		{
		}

		public static void KeyPressed(char k)
		{
			if (_keyEvent != null)
				_keyEvent.Invoke(null, new KeyEventArgs(k));
		}

		public static void KeyPressed(char k, int val, KeyModifiers mod)
		{
			if (_keyEvent != null)
				_keyEvent.Invoke(null, new KeyEventArgs(k, val, mod));
		}

		/// <summary>
		/// For example, 65 gives 'A', and any value above 255, such as 300, gives character 255.
		/// </summary>
		public static char ToChar(int key)
		{
			int d;
			if (key <= 255)
				d = (ushort) key;
			else
				d = 255;
			return (char) d;
		}
	}
}
