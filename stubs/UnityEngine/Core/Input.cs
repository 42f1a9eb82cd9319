// Stand-in for the Unity engine: Input (one finger, seen as a touch and as mouse button 0; keys), fed by the start's simulated input.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		static bool s_bTouch;
		static TouchPhase s_ePhase;
		static Vector2 s_vPos, s_vLast;
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

		public static void SimulateTouch(Vector2 position)
		{
			if (!s_bTouch || s_ePhase == TouchPhase.Ended) { s_bTouch = true; s_ePhase = TouchPhase.Began; s_vLast = position; }
			else if (s_ePhase != TouchPhase.Began) s_ePhase = position == s_vPos ? TouchPhase.Stationary : TouchPhase.Moved;
			s_vPos = position;
		}
		public static void SimulateRelease() { if (s_bTouch) s_ePhase = TouchPhase.Ended; }
		public static void SimulateKey(KeyCode k) { s_Keys.Add(k); }
		internal static void NextFrame()
		{
			if (s_ePhase == TouchPhase.Ended) s_bTouch = false;
			s_ePhase = TouchPhase.Stationary;
			s_vLast = s_vPos;
			s_Keys.Clear();
		}
		internal static void Clear() { s_bTouch = false; s_vPos = s_vLast = Vector2.zero; s_Keys.Clear(); }

		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return s_bTouch ? 1 : 0; } }
		public static Touch[] touches { get { return s_bTouch ? new[] { GetTouch(0) } : new Touch[0]; } }
		public static Touch GetTouch(int i) { return new Touch { position = s_vPos, deltaPosition = s_vPos - s_vLast, phase = s_ePhase, tapCount = 1 }; }
		public static Vector3 mousePosition { get { return new Vector3(s_vPos.x, s_vPos.y, 0f); } }
		public static bool GetMouseButton(int n) { return n == 0 && s_bTouch && s_ePhase != TouchPhase.Ended; }
		public static bool GetMouseButtonDown(int n) { return n == 0 && s_bTouch && s_ePhase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int n) { return n == 0 && s_bTouch && s_ePhase == TouchPhase.Ended; }
		public static bool GetKeyDown(KeyCode k) { return s_Keys.Contains(k); }
		public static bool GetKey(KeyCode k) { return s_Keys.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return false; }
	}
}
