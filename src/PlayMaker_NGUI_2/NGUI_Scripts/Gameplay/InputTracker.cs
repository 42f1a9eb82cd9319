using System.Collections.Generic;
using UnityEngine;

// Follows the fingers on the screen and raises InputStartEvent (first finger down), InputMoveEvent (a finger
// moved past the threshold) and InputStopEvent (last finger up). Positions are in screen pixels.
public class InputTracker : MonoBehaviour
{
	public class PosTime
	{
		public Vector2 m_vPos;
		public float m_fTime;

		public PosTime(Vector2 vPos, float fTime)
		{
			m_vPos = vPos;
			m_fTime = fTime;
		}
	}

	public class TouchTracker
	{
		public int touchID;
		List<PosTime> m_History = new List<PosTime>();

		public TouchTracker(int nTouchID)
		{
			touchID = nTouchID;
		}

		public PosTime last { get { return m_History[m_History.Count - 1]; } }

		public void Add(PosTime pt)
		{
			m_History.Add(pt);
			while (m_History.Count > 1 && pt.m_fTime - m_History[0].m_fTime > HISTORY_SECONDS)
			{
				m_History.RemoveAt(0);
			}
		}

		// where the finger was fPastTime seconds ago (its oldest known place if further back)
		public Vector2 GetPos(float fPastTime)
		{
			float fTime = Time.realtimeSinceStartup - fPastTime;
			for (int i = m_History.Count - 1; i > 0; --i)
			{
				if (m_History[i].m_fTime <= fTime)
				{
					return m_History[i].m_vPos;
				}
			}
			return m_History[0].m_vPos;
		}
	}

	const float HISTORY_SECONDS = 1.0f;
	const float DEFAULT_MOVEMENT_THRESHOLD = 0.02f;	// inches

	public bool m_IgnoreMultitouch = false;
	public LinkedList<TouchTracker> trackingOrder = new LinkedList<TouchTracker>();

	float m_fMovementThreshold = DEFAULT_MOVEMENT_THRESHOLD;
	TouchTracker m_LastTracker;

	static InputTracker ms_Instance;

	public static InputTracker Get
	{
		get
		{
			if (ms_Instance == null)
			{
				GameObject go = new GameObject("InputTracker");
				DontDestroyOnLoad(go);
				ms_Instance = go.AddComponent<InputTracker>();
			}
			return ms_Instance;
		}
	}

	void Awake()
	{
		ms_Instance = this;
	}

	public void SetMovementThreshold(float fInches)
	{
		m_fMovementThreshold = fInches;
	}

	public void ResetMovementThreshold()
	{
		m_fMovementThreshold = DEFAULT_MOVEMENT_THRESHOLD;
	}

	public Vector2 ScreenToInches(Vector2 vScreen)
	{
		return vScreen / Screen.dpi;
	}

	// the first finger's place fPastTime seconds ago (the last finger's, once all are up)
	public Vector2 GetPos(float fPastTime)
	{
		TouchTracker tracker = trackingOrder.Count > 0 ? trackingOrder.First.Value : m_LastTracker;
		return tracker != null ? tracker.GetPos(fPastTime) : Vector2.zero;
	}

	void Update()
	{
		bool bWasTouching = trackingOrder.Count > 0;
		int nTouches = m_IgnoreMultitouch ? Mathf.Min(Input.touchCount, 1) : Input.touchCount;
		HashSet<TouchTracker> seen = new HashSet<TouchTracker>();

		for (int i = 0; i < nTouches; ++i)
		{
			Touch touch = Input.GetTouch(i);
			PosTime pt = new PosTime(touch.position, Time.realtimeSinceStartup);
			TouchTracker tracker = Find(touch.fingerId);

			if (tracker == null)
			{
				tracker = new TouchTracker(touch.fingerId);
				tracker.Add(pt);
				trackingOrder.AddLast(tracker);
				if (trackingOrder.Count == 1)
				{
					ZEventSystem.Raise(new InputStartEvent());
				}
				ZEventSystem.Raise(new InputMoveEvent(pt));
			}
			else if (ScreenToInches(pt.m_vPos - tracker.last.m_vPos).magnitude > m_fMovementThreshold)
			{
				tracker.Add(pt);
				ZEventSystem.Raise(new InputMoveEvent(pt));
			}

			if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				seen.Add(tracker);
			}
		}

		foreach (TouchTracker tracker in new List<TouchTracker>(trackingOrder))
		{
			if (!seen.Contains(tracker))
			{
				trackingOrder.Remove(tracker);
				m_LastTracker = tracker;
			}
		}

		if ((bWasTouching || nTouches > 0) && trackingOrder.Count == 0)
		{
			ZEventSystem.Raise(new InputStopEvent());
		}
	}

	TouchTracker Find(int nTouchID)
	{
		foreach (TouchTracker tracker in trackingOrder)
		{
			if (tracker.touchID == nTouchID)
			{
				return tracker;
			}
		}
		return null;
	}
}
