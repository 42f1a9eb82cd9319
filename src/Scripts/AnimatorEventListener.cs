/*
 * Relays non-empty animation event names from this object to the event system.
 */
using System;
using UnityEngine;

public class AnimatorEventListener : MonoBehaviour
{
	public void RaiseAnimatorEvent (string sEvent)
	{
		if (!String.IsNullOrEmpty (sEvent)) {
			ZEventSystem.Raise (new AnimatorEvent (sEvent, gameObject));
		}
	}
}
