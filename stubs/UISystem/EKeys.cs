// Stand-in for the engine's key codes and key event (namespace Engine.UISystem): the keys the game
// names, and a key press to deliver to a control.
namespace Engine.UISystem
{
	public enum EKeys
	{
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Num0, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,
		NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
		Tab, Space, Enter, Back, CapsLock,
		Insert, Delete, Home, End, PageUp, PageDown,
		Up, Down, Left, Right,
		LAlt, RAlt, LShift, RShift, LControl, RControl, Menu, LMenu, RMenu, LWin, RWin,
		Multiply, Divide, Add, Subtract, NumDel,
		OemMinus, OemPlus, OemPipe, LeftBracket, RightBracket, Semicolon, Quotes, Comma, Period, Slash,
	}

	public class KeyEvent
	{
		EKeys key;

		public KeyEvent( EKeys key )
		{
			this.key = key;
		}

		public EKeys Key
		{
			get { return key; }
		}
	}
}
