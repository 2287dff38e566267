/*
 * Holds one public static integer per keyboard key, grouped as letters, digits, numeric keypad
 * keys, navigation and editing keys, punctuation and function keys. Nothing in this class assigns
 * them, so each reads 0 until other code stores a key code in it, and any fields still unassigned
 * compare equal to each other. The class is sealed, so no subclass can add keys to it.
 */
using Tao.OpenGl;

namespace Talnetec.Video
{
	/// <summary>
	/// All members are static, so every Key instance sees the same values and creating one gives no
	/// state of its own; callers read the fields from the type, as in Key.A.
	/// </summary>
	public sealed class Key {

		// Alphabet
		public static int A;
		public static int B;
		public static int C;
		public static int D;
		public static int E;
		public static int F;
		public static int G;
		public static int H;
		public static int I;
		public static int J;
		public static int K;
		public static int L;
		public static int M;
		public static int N;
		public static int O;
		public static int P;
		public static int Q;
		public static int R;
		public static int S;
		public static int T;
		public static int U;
		public static int V;
		public static int W;
		public static int X;
		public static int Y;
		public static int Z;

		// alsoo alphabet, possibly just timesaverz
		public static int a;
		/// <summary>
		/// The lowercase fields are storage separate from the uppercase ones above, so setting A
		/// leaves a unchanged; code that wants both cases to match a key must fill both.
		/// </summary>
		public static int b;
		public static int c;
		public static int d;
		public static int e;
		public static int f;
		public static int g;
		public static int h;
		public static int i;
		public static int j;
		public static int k;
		public static int l;
		public static int m;
		public static int n;
		public static int o;
		public static int p;
		public static int q;
		public static int r;
		public static int s;
		public static int t;
		public static int u;
		public static int v;
		public static int w;
		public static int x;
		public static int y;
		public static int z;

		// Numericals
		public static int One;
		public static int Two;
		public static int Three;
		public static int Four;
		public static int Five;
		public static int Six;
		public static int Seven;
		public static int Eight;
		public static int Nine;
		public static int Zero;

		// Numpad
		public static int Add;
		public static int Clear;
		public static int Decimal;
		public static int Divide;
		public static int Enter;
		public static int Multiply;
		public static int NumLock;
		public static int Subtract;
		/// <summary>
		/// The NumPad digit fields are distinct from One through Zero, so keypad digits and top-row
		/// digits can carry different codes.
		/// </summary>
		public static int NumPad0;
		public static int NumPad1;
		public static int NumPad2;
		public static int NumPad3;
		public static int NumPad4;
		public static int NumPad5;
		public static int NumPad6;
		public static int NumPad7;
		public static int NumPad8;
		public static int NumPad9;

		// Various Functions
		public static int ArrowDown;
		public static int ArrowLeft;
		public static int ArrowRight;
		public static int ArrowUp;
		/// <summary>
		/// Return here and Enter in the numpad group are separate fields, as are Delete and
		/// BackSpace, so each can be bound to its own code.
		/// </summary>
		public static int BackSpace;
		public static int CapsLock;
		public static int Delete;
		public static int End;
		public static int Escape;
		public static int Home;
		public static int Insert;
		public static int PageDown;
		public static int PageUp;
		public static int Pause;
		public static int PrintScreen;
		public static int Return;
		public static int ScrollLock;
		public static int Tab;

		// Special Characters
		public static int Ampersand;
		public static int Apostrophe;
		public static int Asterix;
		public static int At;
		public static int BackSlash;
		public static int Carret;
		public static int Colon;
		public static int Comma;
		public static int CurlyBracketClose;
		public static int CurlyBracketOpen;
		public static int Dollar;
		public static int DoubleQuote;
		public static int Equals;
		public static int Plus;
		public static int UnderScore;
		public static int Exclamation;
		public static int ForwardSlash;
		public static int GreaterThan;
		public static int Hash;
		public static int Hyphen;
		public static int LessThan;
		public static int Percent;
		public static int Period;
		public static int Pipe;
		public static int Question;
		public static int Quote;
		public static int RoundBracketClose;
		public static int RoundBracketOpen;
		public static int SemiColon;
		public static int SquareBracketClose;
		public static int SquareBracketOpen;
		public static int Tilde;

		// Function keys
		public static int F1;
		public static int F2;
		public static int F3;
		public static int F4;
		public static int F5;
		public static int F6;
		public static int F7;
		public static int F8;
		public static int F9;
		public static int F10;
		public static int F11;
		public static int F12;
		public static int LeftTheeDoek;

		/// <summary>
		/// The empty public constructor stores nothing; it only makes new Key() possible.
		/// </summary>
		public Key(){}
	}
}
