/*
 * Drives one-shot scene changes from named animator events. Every configured entry whose event
 * name matches spawns its effect, toggles objects, starts friend animations and steps through its
 * counted lists. Subclasses can react first through the virtual hook.
 */
using System;
using UnityEngine;

public class CutsceneEffects : MonoBehaviour
{
	
	[System.Serializable]
	public class animationEffects
	{
		public String m_AnimationEvent;
		public GameObject m_Effect;
		public Transform m_Transform;
		public GameObject[] m_EnableOn;
		public GameObject[] m_EnableOff;
		public GameObject[] m_EnableOnCount;
		public GameObject[] m_EnableOffCount;
		public FriendBuilder[] m_FriendTriggerStartAnim;
		
		/// <summary>
		/// Position of the next object in the counted lists; it is kept per entry and is not reset
		/// here.
		/// </summary>
		[HideInInspector]
		public int m_EventOnCount;
		[HideInInspector]
		public int m_EventOffCount;
	}
	
	public animationEffects[] m_CutsceneEffects;
	
	protected virtual void OnAnimatorEventInternal (AnimatorEvent e)
	{
	}
	
	void OnEnable ()
	{
		ZEventSystem.AddListener<AnimatorEvent> (OnAnimatorEvent);
	}

	void OnDisable ()
	{
		ZEventSystem.RemoveListener<AnimatorEvent> (OnAnimatorEvent);
	}

	void OnAnimatorEvent (AnimatorEvent e)
	{
		OnAnimatorEventInternal (e);
		
		foreach (var anim in m_CutsceneEffects) {
			if (e.animatorEvent == anim.m_AnimationEvent) {
				if (anim.m_Effect != null && anim.m_Transform != null) {
					
					Prefabber.Build (anim.m_Effect, anim.m_Transform, false);
				}
				
				foreach (GameObject obj in anim.m_EnableOn) {
					UIGlobal.setActiveSafe (obj, true);
				}
				
				foreach (GameObject obj in anim.m_EnableOff) {
					UIGlobal.setActiveSafe (obj, false);
				}
				
				foreach (FriendBuilder builder in anim.m_FriendTriggerStartAnim) {
					if( builder != null )
					{					 
						builder.PlayStartAnim();
					}
				}
				
				// Each matching event turns on one more counted object; for example, three objects
				// are turned on by the first three matches, and later matches change nothing.
				if (anim.m_EnableOnCount.Length > anim.m_EventOnCount) {
					UIGlobal.setActiveSafe (anim.m_EnableOnCount [anim.m_EventOnCount], true);
					anim.m_EventOnCount++;
				}
				
				if (anim.m_EnableOffCount.Length > anim.m_EventOffCount) {
					UIGlobal.setActiveSafe (anim.m_EnableOffCount [anim.m_EventOffCount], false);
					anim.m_EventOffCount++;
				}
				
			}
		}
	}
}
