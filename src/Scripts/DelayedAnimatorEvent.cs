/*
 * Raises one named animator event from this object a set time after it starts; nothing is raised
 * if the time is not positive or the name is empty.
 */
using System;
using System.Collections;
using UnityEngine;

public class DelayedAnimatorEvent : MonoBehaviour
{
	public float m_WaitTime;
	public string m_AnimatorEvent;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine (crWaitThenRaiseAnimatorEvent ());
	}
	
	IEnumerator crWaitThenRaiseAnimatorEvent ()
	{
		if (m_WaitTime > 0 && !String.IsNullOrEmpty (m_AnimatorEvent)) {
			yield return new WaitForSeconds (m_WaitTime);
			ZEventSystem.Raise (new AnimatorEvent (m_AnimatorEvent, gameObject));
		}
	}
}
