/*
 * Routes key presses to subscribers of the static KeyDown event: KeyPressed wraps a character, key
 * value and modifiers in KeyEventArgs and raises KeyDown with a null sender, and Video subscribes
 * to it in its constructor.
 */
using System;
namespace Talnetec.Video
{
    /// <summary>
    /// Summary description for KeyBoard.
    /// </summary>
    public sealed class KeyBoard
    {
        /// <summary>
        /// The private constructor prevents instances; every member is reached through the type.
        /// </summary>
        private KeyBoard()
        {
        }

        public class KeyEventArgs
        {
            public char Key;
            public KeyModifiers Modifiers;
            public int KeyValue;

            public KeyEventArgs(char Key)
            {
                throw new Exception(
                    "Implement new keyboard functionality for current video class");
            }

            public KeyEventArgs(char key, int val, KeyModifiers modifiers)
            {
                Key = key;
                KeyValue = val;
                Modifiers = modifiers;
            }
        }



        /// <summary>
        /// Flags values combine bitwise, so Shift with Control is 3 and all three together are 7.
        /// </summary>
        [Flags]
        public enum KeyModifiers
        {
            Shift = 1,
            Control = 2,
            Alt = 4
        }
        public static void KeyPressed(char k)
        {
            KeyDown(null, new KeyEventArgs(k));
        }

        public static void KeyPressed(char k, int val, KeyModifiers mod)
        {
            KeyDown(null, new KeyEventArgs(k, val, mod));
        }

        #region  input channels
        /// <summary>
        /// Event that is raised when a key is pressed, this will fire repeatedly to
        /// simulate a keyboard binding.
        /// </summary>
        public delegate void KeyEventHandler(object sender, KeyEventArgs e);

        public static event KeyEventHandler KeyDown;

        /// <summary>
        /// Codes above 255 become (char)255, so ToChar(300) returns (char)255 while ToChar(65)
        /// returns 'A'.
        /// </summary>
        public static char ToChar(int key)
        {
            if (key > 255)
            {
                return (char)255; // illegal key
            }
            else
            {
                return (char)key;
            }
        }

        #endregion
    }
}
