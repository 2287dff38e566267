/*
 * Plain state objects that are passed to widget input handlers. MouseButtonState holds one flag
 * for each of mouse buttons 1 to 5, and KeyState holds a key code, modifier flags and whether the
 * key is pressed.
 */
using Talnetec.Glue.Math3d;
using Video = Talnetec.Video.Video;

namespace Talnetec.Glue.Widgets
{
	public class MouseButtonState
	{
		public bool Button1Down;
		public bool Button2Down;
		public bool Button3Down;
		public bool Button4Down;
		public bool Button5Down;

		public override string ToString()
		{
			return "(" + Button1Down + ", " + Button2Down + ", " + Button3Down + ", " + Button4Down + ", " + Button5Down + ")";
		}
	}

	public class KeyState
	{
		public int KeyValue;
		public Talnetec.Video.KeyBoard.KeyModifiers Modifiers;
		public bool Pressed;

		public char Key
		{
			// The cast keeps only the low 16 bits of KeyValue.
			get { return (char)KeyValue; }
		}

		public bool Alt
		{
			// Each modifier property tests only its own bit in Modifiers, so Alt stays true while
			// Control is also held.
			get { return (Modifiers & Talnetec.Video.KeyBoard.KeyModifiers.Alt) == Talnetec.Video.KeyBoard.KeyModifiers.Alt; }
		}
		public bool Control
		{
			get { return (Modifiers & Talnetec.Video.KeyBoard.KeyModifiers.Control) == Talnetec.Video.KeyBoard.KeyModifiers.Control; }
		}
		public bool Shift
		{
			get { return (Modifiers & Talnetec.Video.KeyBoard.KeyModifiers.Shift) == Talnetec.Video.KeyBoard.KeyModifiers.Shift; }
		}
	}
}
