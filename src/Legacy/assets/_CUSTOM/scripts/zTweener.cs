/*
 * Listens for tween events while enabled and runs each valid, unfinished one in a coroutine that
 * calls its Update every frame until it reports done.
 */
using UnityEngine;
using System.Collections;

public class zTweener : MonoBehaviour 
{
	private ZEventBank m_EventBank;
	
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<ZTweenerEvent>(OnZTweenerEvent)
		);
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}
	
	void OnZTweenerEvent(ZTweenerEvent e)
	{
		if (e.invalid || e.done) return;
		
		StartCoroutine(crTween(e));
	}
	
	IEnumerator crTween(ZTweenerEvent e)
	{
		while (!e.done)
		{
			e.Update();
			yield return null;
		}
	}
}
