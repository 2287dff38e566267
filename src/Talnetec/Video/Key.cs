/*
 * Names keyboard keys as integer codes held in public static fields, with no methods. The values
 * come from three sources: character literals for uppercase letters and punctuation, Windows Forms
 * Keys for lowercase letters, and the WindowsInput VirtualKeyCode enum for digits, keypad,
 * navigation, editing and function keys. Every field is set once when the type initializes, but
 * none is readonly or const, so an assignment anywhere changes the code every later reader sees.
 * Because the sources are different code spaces, a value alone does not always tell which field it
 * came from.
 */
using System;
using WindowsInput;
using System.Windows.Forms;

namespace Talnetec.Video
{
    /// <summary>
    /// All members are static and no constructor is declared, so the implicit public one creates
    /// instances that carry nothing.
    /// </summary>
    public sealed class Key
    {
        /// <summary>
        /// Uppercase letters take their character codes, so A is 65 and Z is 90.
        /// </summary>
        public static int A= (int)'A';
        public static int B = (int)'B';
        public static int C = (int)'C';
        public static int D = (int)'D';
        public static int E = (int)'E';
        public static int F = (int)'F';
        public static int G = (int)'G';
        public static int H = (int)'H';
        public static int I = (int)'I';
        public static int J = (int)'J';
        public static int K = (int)'K';
        public static int L = (int)'L';
        public static int M = (int)'M';
        public static int N = (int)'N';
        public static int O = (int)'O';
        public static int P = (int)'P';
        public static int Q = (int)'Q';
        public static int R = (int)'R';
        public static int S = (int)'S';
        public static int T = (int)'T';
        public static int U = (int)'U';
        public static int V = (int)'V';
        public static int W = (int)'W';
        public static int X = (int)'X';
        public static int Y = (int)'Y';
        public static int Z = (int)'Z';


        /// <summary>
        /// Lowercase names take Windows Forms Keys values, which for letters equal the uppercase
        /// character codes, so a holds 65 like A, not the 97 of the character 'a'.
        /// </summary>
        public static int a = (int)Keys.A;
        public static int b = (int)Keys.B;
        public static int c = (int)Keys.C;
        public static int d = (int)Keys.D;
        public static int e = (int)Keys.E;
        public static int f = (int)Keys.F;
        public static int g = (int)Keys.G;
        public static int h = (int)Keys.H;
        public static int i = (int)Keys.I;
        public static int j = (int)Keys.J;
        public static int k = (int)Keys.K;
        public static int l = (int)Keys.L;
        public static int m = (int)Keys.M;
        public static int n = (int)Keys.N;
        public static int o = (int)Keys.O;
        public static int p = (int)Keys.P;
        public static int q = (int)Keys.Q;
        public static int r = (int)Keys.R;
        public static int s = (int)Keys.S;
        public static int t = (int)Keys.T;
        public static int u = (int)Keys.U;
        public static int v = (int)Keys.V;
        public static int w = (int)Keys.W;
        public static int x = (int)Keys.X;
        public static int y = (int)Keys.Y;
        public static int z = (int)Keys.Z;

        // simpel download
        // http://inputsimulator.codeplex.com/

        public static int One = (int)VirtualKeyCode.VK_1;
        /// <summary>
        /// The digit fields hold virtual-key codes equal to the characters '0' to '9', so Two is 50
        /// and Zero is 48.
        /// </summary>
        public static int Two = (int)VirtualKeyCode.VK_2;
        public static int Three = (int)VirtualKeyCode.VK_3;
        public static int Four = (int)VirtualKeyCode.VK_4;
        public static int Five = (int)VirtualKeyCode.VK_5;
        public static int Six = (int)VirtualKeyCode.VK_6;
        public static int Seven = (int)VirtualKeyCode.VK_7;
        public static int Eight = (int)VirtualKeyCode.VK_8;
        public static int Nine = (int)VirtualKeyCode.VK_9;
        public static int Zero = (int)VirtualKeyCode.VK_0;

        /// <summary>
        /// These are the numeric keypad operator keys, not the main-row characters further down, so
        /// Add (107) and Plus (43) differ.
        /// </summary>
        public static int Add = (int)VirtualKeyCode.ADD;
        public static int Clear = (int)VirtualKeyCode.CLEAR;
        public static int Decimal = (int)VirtualKeyCode.DECIMAL;
        public static int Divide = (int)VirtualKeyCode.DIVIDE;
        /// <summary>
        /// Enter and Return further down both hold RETURN, so they are equal and either name
        /// matches the same key.
        /// </summary>
        public static int Enter = (int)VirtualKeyCode.RETURN;
        public static int Multiply = (int)VirtualKeyCode.MULTIPLY;
        public static int NumLock = (int)VirtualKeyCode.NUMLOCK;
        public static int Subtract = (int)VirtualKeyCode.SUBTRACT;

        /// <summary>
        /// Keypad digits have their own codes, apart from the row digits above: NumPad0 is 96 while
        /// Zero is 48.
        /// </summary>
        public static int NumPad0 = (int)VirtualKeyCode.NUMPAD0;
        public static int NumPad1 = (int)VirtualKeyCode.NUMPAD1;
        public static int NumPad2 = (int)VirtualKeyCode.NUMPAD2;
        public static int NumPad3 = (int)VirtualKeyCode.NUMPAD3;
        public static int NumPad4 = (int)VirtualKeyCode.NUMPAD4;
        public static int NumPad5 = (int)VirtualKeyCode.NUMPAD5;
        public static int NumPad6 = (int)VirtualKeyCode.NUMPAD6;
        public static int NumPad7 = (int)VirtualKeyCode.NUMPAD7;
        public static int NumPad8 = (int)VirtualKeyCode.NUMPAD8;
        public static int NumPad9 = (int)VirtualKeyCode.NUMPAD9;

        public static int ArrowDown = (int)VirtualKeyCode.DOWN;
        public static int ArrowLeft = (int)VirtualKeyCode.LEFT;
        public static int ArrowRight = (int)VirtualKeyCode.RIGHT;
        public static int ArrowUp = (int)VirtualKeyCode.UP;

        public static int BackSpace = (int)VirtualKeyCode.BACK;
        public static int CapsLock = (int)VirtualKeyCode.CAPITAL;
        public static int Delete = (int)VirtualKeyCode.DELETE;
        public static int End = (int)VirtualKeyCode.END;
        public static int Escape = (int)VirtualKeyCode.ESCAPE;
        public static int Home = (int)VirtualKeyCode.HOME;
        public static int Insert = (int)VirtualKeyCode.INSERT;
        public static int PageDown = (int)VirtualKeyCode.NEXT;
        public static int PageUp = (int)VirtualKeyCode.PRIOR;
        public static int Pause = (int)VirtualKeyCode.PAUSE;
        public static int PrintScreen = (int)VirtualKeyCode.SNAPSHOT;
        public static int Return = (int)VirtualKeyCode.RETURN;
        public static int ScrollLock = (int)VirtualKeyCode.SCROLL;
        public static int Tab = (int)VirtualKeyCode.TAB;
        

        /// <summary>
        /// From here the fields hold character codes, not virtual-key codes, so some share values
        /// with fields above: Period is 46, the same as Delete, and Hyphen is 45, the same as
        /// Insert.
        /// </summary>
        public static int Ampersand = (int)'&'; // '\u0026'
        public static int Apostrophe = '\u0027';
        public static int Asterix = (int)'*';
        public static int At = (int)'@';
        /// <summary>
        /// The escape gives 92, the backslash code, assigned to int through implicit char
        /// conversion without a cast.
        /// </summary>
        public static int BackSlash = '\u005C';
        public static int Carret = '^';
        public static int Colon = (int)':';
        public static int Comma = (int)',';
        public static int CurlyBracketClose = (int)'}';
        public static int CurlyBracketOpen = (int)'{';
        public static int Dollar = (int)'$';
        public static int DoubleQuote = (int)'"';
        /// <summary>
        /// A field named Equals hides the inherited Equals members on Key, so Key.Equals reads 61
        /// rather than calling a comparison.
        /// </summary>
        public static int Equals = (int)'=';
        public static int Plus = (int)'+';
        /// <summary>
        /// UnderScore holds the code of '_', apart from Hyphen's '-'.
        /// </summary>
        public static int UnderScore = (int)'_';
        public static int Exclamation = (int)'!';
        public static int ForwardSlash = (int)'/';
        public static int GreaterThan = (int)'>';
        public static int Hash = (int)'#';
        public static int Hyphen = '\u002D';
        
        public static int LessThan = (int)'<';
        public static int Percent = (int)'%';
        public static int Period = '\u002E';
        public static int Pipe = (int)'|';
        public static int Question = (int)'?';
        public static int Quote = (int)'\'';
        public static int RoundBracketClose = (int)')';
        public static int RoundBracketOpen = (int)'(';
        public static int SemiColon = (int)';';
        public static int SquareBracketClose = (int)']';
        public static int SquareBracketOpen = (int)'[';
        public static int Tilde = (int)'~';

        // Function keys
        public static int F1 = (int)VirtualKeyCode.F1;
        /// <summary>
        /// Function keys run consecutively as virtual-key codes, F1 at 112 through F12 at 123.
        /// </summary>
        public static int F2 = (int)VirtualKeyCode.F2;
        public static int F3 = (int)VirtualKeyCode.F3;
        public static int F4 = (int)VirtualKeyCode.F4;
        public static int F5 = (int)VirtualKeyCode.F5;
        public static int F6 = (int)VirtualKeyCode.F6;
        public static int F7 = (int)VirtualKeyCode.F7;
        public static int F8 = (int)VirtualKeyCode.F8;
        public static int F9 = (int)VirtualKeyCode.F9;
        public static int F10 = (int)VirtualKeyCode.F10;
        public static int F11 = (int)VirtualKeyCode.F11;
        public static int F12 = (int)VirtualKeyCode.F12;

        // Other keys
        public static int LeftTheeDoek = '\u0003';
    }
}
