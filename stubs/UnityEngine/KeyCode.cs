// Stand-in for the engine's KeyCode enum: the keys the scripts ask for and those a player presses.
// Printable keys carry their character code; the others follow on from 256.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 256, DownArrow, RightArrow, LeftArrow,
		Insert, Home, End, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0, Mouse1, Mouse2
	}
}
