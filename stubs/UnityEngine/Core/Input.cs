// Stand-in for the Unity engine: Input (one finger, seen as touch 0), fed by the start's simulated input.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static bool s_bTouch;
		static TouchPhase s_ePhase;
		static Vector2 s_vPos;

		public static void SimulateTouch(Vector2 position)
		{
			if (!s_bTouch || s_ePhase == TouchPhase.Ended) { s_bTouch = true; s_ePhase = TouchPhase.Began; }
			else if (s_ePhase != TouchPhase.Began) s_ePhase = position == s_vPos ? TouchPhase.Stationary : TouchPhase.Moved;
			s_vPos = position;
		}
		public static void SimulateRelease() { if (s_bTouch) s_ePhase = TouchPhase.Ended; }
		internal static void NextFrame()
		{
			if (s_ePhase == TouchPhase.Ended) s_bTouch = false;
			s_ePhase = TouchPhase.Stationary;
		}
		internal static void Clear() { s_bTouch = false; }

		public static int touchCount { get { return s_bTouch ? 1 : 0; } }
		public static Touch GetTouch(int i) { return new Touch { position = s_vPos, phase = s_ePhase }; }
		public static bool GetKeyDown(KeyCode k) { return false; }
	}
}
