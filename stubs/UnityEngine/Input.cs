// Engine stand-in (not Unity): Input, fed by the host through EngineHost (SetMousePosition, SetMouseButton,
// PressKey, TypeText, SetAxis). What the host sets takes effect with the next frame; Down/Up edges are worked
// out frame by frame as in Unity. A pressed key is held for one frame (Down and held), Up the frame after.
// No touches, no device orientation (Unknown), as on a desktop player.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static Vector3 nextMouse;
		internal static readonly bool[] nextButtons = new bool[7];
		internal static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
		internal static string nextText = "";
		internal static Dictionary<string, float> nextAxes = new Dictionary<string, float>();

		static Vector3 mouse;
		static readonly bool[] buttons = new bool[7], lastButtons = new bool[7];
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static string text = "";
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		internal static void NextFrame()
		{
			buttons.CopyTo(lastButtons, 0);
			nextButtons.CopyTo(buttons, 0);
			mouse = nextMouse;
			keysUp = keysDown;
			keysDown = nextKeys;
			nextKeys = new HashSet<KeyCode>();
			text = nextText;
			nextText = "";
			axes = nextAxes;
			nextAxes = new Dictionary<string, float>();
		}

		internal static void Clear()
		{
			nextMouse = mouse = Vector3.zero;
			for (int i = 0; i < buttons.Length; i++) nextButtons[i] = buttons[i] = lastButtons[i] = false;
			nextKeys = new HashSet<KeyCode>();
			keysDown = new HashSet<KeyCode>();
			keysUp = new HashSet<KeyCode>();
			nextText = text = "";
			nextAxes = new Dictionary<string, float>();
			axes = new Dictionary<string, float>();
		}

		public static Vector3 mousePosition { get { return mouse; } }

		static bool Valid(int b) { return b >= 0 && b < buttons.Length; }
		public static bool GetMouseButton(int button) { return Valid(button) && buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return Valid(button) && buttons[button] && !lastButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return Valid(button) && !buttons[button] && lastButtons[button]; }

		static int MouseButton(KeyCode key) { return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6 ? key - KeyCode.Mouse0 : -1; }

		public static bool GetKey(KeyCode key)
		{
			int b = MouseButton(key);
			return b >= 0 ? GetMouseButton(b) : keysDown.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int b = MouseButton(key);
			// For keys that are not mouse buttons, Down only checks whether the key is in this
			// frame's set. So a key the host presses on two frames in a row reports Down on both
			// frames, while Unity reports Down only on the frame the key goes down.
			return b >= 0 ? GetMouseButtonDown(b) : keysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			int b = MouseButton(key);
			return b >= 0 ? GetMouseButtonUp(b) : keysUp.Contains(key) && !keysDown.Contains(key);
		}

		public static string inputString { get { return text; } }

		public static bool anyKeyDown
		{
			get
			{
				if (keysDown.Count > 0) return true;
				for (int i = 0; i < buttons.Length; i++) if (GetMouseButtonDown(i)) return true;
				return false;
			}
		}

		public static float GetAxis(string axisName)
		{
			float v;
			// An axis name the host did not set for this frame gives 0 here. Unity throws an
			// ArgumentException for an axis that is not set up in the input manager.
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// The wheel: the "Mouse ScrollWheel" axis the host set for this frame.
		public static Vector2 mouseScrollDelta { get { return new Vector2(0f, GetAxis("Mouse ScrollWheel")); } }

		public static int touchCount { get { return 0; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
		Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
		KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
	}
}
