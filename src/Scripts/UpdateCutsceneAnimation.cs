/*
 * Plays a list of animation requests for one named friend in order, waiting each entry's time
 * after its request; every OnCutsceneUpdate call starts a new run of the list.
 */
using System;
using System.Collections;
using UnityEngine;

public class UpdateCutsceneAnimation : MonoBehaviour
{
	[System.Serializable]
	public class AnimationSequence
	{
		public Actor.eParams m_NewAnim;
		public float m_WaitTime;
	}

	public string m_Friend;
	public AnimationSequence[] m_AnimationEvents;
	
	public void OnCutsceneUpdate ()
	{
		StartCoroutine (AnimationEventsCR ());
	}
	
	IEnumerator AnimationEventsCR ()
	{
		foreach (var anim in m_AnimationEvents) {
			ZEventSystem.Raise (new FriendRequestAnimEvent (anim.m_NewAnim, m_Friend));
			
			yield return new WaitForSeconds (anim.m_WaitTime);
		}
	}
}
