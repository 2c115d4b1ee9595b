// Stand-in for UnityEngine (Unity engine): Input, Touch, TouchPhase, KeyCode; fed by the example or a test before each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static bool mouseHeld, mouseUp;
		static Touch[] current = new Touch[0];

		public static Vector3 mousePosition;

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static int touchCount { get { return current.Length; } }

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		// The key reads as pressed during the next frame only.
		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		// Left button state and pointer position (screen pixels, origin bottom-left as in Unity); releasing gives one frame of GetMouseButtonUp.
		public static void SetMouse(bool down, Vector2 position)
		{
			if (mouseHeld && !down) mouseUp = true;
			mouseHeld = down;
			mousePosition = position;
		}

		// The fingers on the screen, kept until set again.
		public static void SetTouches(params Touch[] fingers) { current = fingers ?? new Touch[0]; }

		internal static void EndFrame()
		{
			keysDown.Clear();
			mouseUp = false;
		}

		internal static void Clear()
		{
			EndFrame();
			mouseHeld = false;
			mousePosition = new Vector3(0f, 0f, 0f);
			current = new Touch[0];
		}
	}
}
