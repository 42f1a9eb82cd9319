/*
 * Activates a list of GameObjects when this object receives the chosen input message (click, press
 * or release). The activation happens at once or after m_Delay seconds through a coroutine, and
 * messages are ignored while the component is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIEnableOnTrigger : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease
	}

	public Trigger					m_Trigger;
	public float					m_Delay = 0f;
	public List<GameObject>			m_GameObjects;

	void OnClick()
	{
		if (enabled && (m_Trigger == Trigger.OnClick))
		{
			OnTrigger();
		}
	}

	void OnPress()
	{
		if (enabled && (m_Trigger == Trigger.OnPress))
		{
			OnTrigger();
		}
	}

	void OnRelease()
	{
		if (enabled && (m_Trigger == Trigger.OnRelease))
		{
			OnTrigger();
		}
	}

	private void OnTrigger()
	{
		// A zero or negative delay activates the objects within the same call.
		if (m_Delay <= 0f)
		{
			EnableGameObjects();
		}
		else
		{
			StartCoroutine(EnableGameObjectsDelayed());
		}
	}

	private IEnumerator EnableGameObjectsDelayed()
	{
		yield return new WaitForSeconds(m_Delay);

		EnableGameObjects();
	}
	
	private void EnableGameObjects()
	{
		foreach (GameObject oObject in m_GameObjects)
		{
			UIGlobal.setActiveSafe(oObject, true);
		}
	}
}
