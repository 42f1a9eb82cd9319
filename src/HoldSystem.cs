using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// A system to manipulate a timed arbitrary block flag.
/// </summary>
public class HoldSystem
{
	public bool m_bDebugOutput = false;

	public Func<float> m_Time = () => Time.time;
	public void UseGameTime()
	{
		m_Time = () => Time.time;
		// Stored values are end times on the old clock, so they mean nothing after a switch.
		m_Holds.Clear();
	}
	public void UseRealTime()
	{
		m_Time = () => Time.realtimeSinceStartup;
		m_Holds.Clear();
	}

	/// <summary>
	/// The id for a new hold.
	/// </summary>
	public static Guid NewID { get { return Guid.NewGuid(); } }

	/// <summary>
	/// Determines whether this instance is held.
	/// </summary>
	/// <returns><c>true</c> if this instance is held; otherwise, <c>false</c>.</returns>
	public bool isHeld { get { return duration > 0; } }
	public bool IsHeld(Guid nID) { return Duration(nID) > 0; }
	/// <summary>
	/// Gets the duration left on the longest timer.
	/// </summary>
	/// <value>The duration.</value>
	public float duration
	{
		get
		{
			float fDuration = 0;
			if (m_Holds.Count > 0)
			{
				float fMaxDuration = 0.0f;
				foreach (KeyValuePair<Guid, float> kvp in m_Holds)
				{
					fMaxDuration = Mathf.Max(fMaxDuration, kvp.Value);
				}
				// Only the latest end time counts; ends at 12 and 15 with time 10 give 5.
				fDuration = fMaxDuration - m_Time();
				// Once the latest hold has expired, all have, so every hold is dropped.
				if (fDuration <= 0)
				{
					fDuration = 0;
					m_Holds.Clear();
				}
			}
			return fDuration;
		}
	}

	/// <summary>
	/// Gets the block duration for a particular id.
	/// </summary>
	/// <returns>The duration.</returns>
	/// <param name="id">The identifier.</param>
	public float Duration(Guid nID)
	{
		float fDuration;
		if (m_Holds.TryGetValue(nID, out fDuration))
		{
			// An expired hold reads as 0 and is removed on that read.
			float fRemainingDuration = Mathf.Max(0, fDuration - m_Time());
			if (fRemainingDuration == 0)
				RemoveHold(nID);
			return fRemainingDuration;
		}
		else
			return 0;
	}

	/// <summary>
	/// Adds a hold.
	/// </summary>
	/// <returns>id of new hold</returns>
	/// <param name="fDuration">The duration.</param>
	public Guid Hold(float fDuration = float.MaxValue)
	{
		Guid nID = NewID;
		Hold(nID, fDuration);
		return nID;
	}

	/// <summary>
	/// Replaces the hold for a particular id.
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <param name="fDuration">The new duration for the id or 0 to remove the hold.</param>
	public void Hold(Guid nID, float fDuration = float.MaxValue)
	{
		// Zero or less removes the hold rather than storing an end already past.
		if (fDuration <= 0)
			RemoveHold(nID);
		else
			m_Holds[nID] = m_Time() + fDuration;
	}

	/// <summary>
	/// Removes the hold.
	/// </summary>
	/// <param name="id">The identifier.</param>
	public bool RemoveHold(Guid nID)
	{
		if (m_Holds.Remove(nID))
			return true;
		return false;
	}

	/// <summary>
	/// Values are absolute end times on m_Time, not durations.
	/// </summary>
	Dictionary<Guid, float> m_Holds = new Dictionary<Guid, float>(3);

	[Conditional("DEBUG")]
	public void DebugHeld(Guid nID, float fDuration)
	{
		if (m_bDebugOutput)
		{
			if (fDuration < 0)
			{
			}
			else if (fDuration > 0)
			{
			}
			else
			{
				foreach (KeyValuePair<Guid, float> kvp in m_Holds)
				{
					float fHolding = kvp.Value - m_Time();
					if (fHolding > 0)
					{
					}
				}
			}
		}
	}
}
