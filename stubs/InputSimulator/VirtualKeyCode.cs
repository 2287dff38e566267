// Stand-in for InputSimulator's VirtualKeyCode (no registry serves that library): the Windows
// virtual-key codes that Talnetec.Video's Key table reads.
namespace WindowsInput
{
	public enum VirtualKeyCode
	{
		BACK = 0x08, TAB = 0x09, CLEAR = 0x0C, RETURN = 0x0D, PAUSE = 0x13, CAPITAL = 0x14,
		ESCAPE = 0x1B, PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24,
		LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28, SNAPSHOT = 0x2C, INSERT = 0x2D, DELETE = 0x2E,
		VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
		NUMPAD0 = 0x60, NUMPAD1, NUMPAD2, NUMPAD3, NUMPAD4, NUMPAD5, NUMPAD6, NUMPAD7, NUMPAD8, NUMPAD9,
		MULTIPLY = 0x6A, ADD = 0x6B, SUBTRACT = 0x6D, DECIMAL = 0x6E, DIVIDE = 0x6F,
		F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		NUMLOCK = 0x90, SCROLL = 0x91
	}
}
