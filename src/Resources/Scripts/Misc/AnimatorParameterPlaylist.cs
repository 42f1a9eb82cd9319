/*
 * Sets animator parameters on a schedule. Once an Animator turns up on this object or its
 * children, each signal with a parameter name gets its own coroutine. That coroutine waits
 * signalTime seconds and then sets a bool, int or float parameter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Use this scrip on an object that contains an animation to set specific animator 
/// parameters over time.  This is effectively an animation sequence playlist.
/// </summary>
public class AnimatorParameterPlaylist : MonoBehaviour 
{
	
	public	UnityEngine.Animator					m_Animator;
	public	List<ParameterSignalData>				m_ParameterSignals;
	
	[System.Serializable]
	public class ParameterSignalData
	{
		public string parameterName = null;
		public AnimatorParameterType parameterType = AnimatorParameterType.tBool;
		public float value = 0.0f;
		public float signalTime = 0.0f;
	}
	
	public enum AnimatorParameterType
	{
		tBool,
		tInt,
		tFloat
	}

	private void Start()
	{
		StartCoroutine(crFindAnimator());
	}
	private IEnumerator crFindAnimator()
	{
		// Polls one frame at a time, so if no Animator ever appears, no signal is ever started.
		while(m_Animator == null)
		{
			yield return 0;
			// find an animator to work on
			m_Animator = GetComponentInChildren<Animator>();
		}
		foreach(ParameterSignalData ps in m_ParameterSignals)
		{
			if( !string.IsNullOrEmpty(ps.parameterName) )
			{
				StartCoroutine(crDelayedParameter(ps));
			}
		}
	}
	
	private IEnumerator crDelayedParameter(ParameterSignalData signalData)
	{
		if(signalData == null)
			yield break;
		
		// A zero or negative signalTime skips the wait, so that signal applies in the same frame.
		if(signalData.signalTime > 0.0f || m_Animator == null)
		{
			yield return new WaitForSeconds(signalData.signalTime);
		}
		
		if(m_Animator != null && !string.IsNullOrEmpty(signalData.parameterName) )
		{
			switch(signalData.parameterType)
			{
			case AnimatorParameterType.tBool:
				// Any nonzero value means true; for example, 0.5 sets the bool to true.
				m_Animator.SetBool(signalData.parameterName, signalData.value == 0.0f ? false : true);
				yield break;
			case AnimatorParameterType.tInt:
				// The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
				m_Animator.SetInteger(signalData.parameterName, (int)signalData.value);
				yield break;
			case AnimatorParameterType.tFloat:
				m_Animator.SetFloat(signalData.parameterName, signalData.value);
				yield break;
			}
		}
		yield break;
	}
}
