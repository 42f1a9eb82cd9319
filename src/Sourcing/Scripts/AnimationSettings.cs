using UnityEngine;
using System.Collections;

/// ////////////////////////////////////////////////////////////////////////////
/// 
/// AnimationSettings
///
/// This script will start an animation with designer provided different options.
///
/// ###########################################################################
/// About: Real time and Delaying of animations.
///
/// Animations can be play the "Manual" or "Real Time" way.  
/// Manual indicates that the animation should be played based on game logic ticks.
/// Real time indicates that the animation should be played irrespective of how fast things are paused in game.
/// In addition, animations can delay by a given time using m_StartDelay
///
/// ############################################################################
/// About: Animation Speed and Time Offset
/// 
/// If m_bPlayRealTime is unchecked, each animation will be interpolated by m_Speed.
/// Likewise, the animation startup will be shifted by m_NormalizedTimeOffset.
/// 
/// 
/// ///////////////////////////////////////////////////////////////////////////
[RequireComponent (typeof (Animation))]
public class AnimationSettings : MonoBehaviour
{
	public	bool			m_bPlayRealTime = false;
	public	float			m_StartDelay = 0.0f;
	public  float			m_Speed = 1.0f;
	public	float			m_NormalizedTimeOffset = 0.0f;
	
	void Start ()
	{
		// Without an Animation component or a clip, nothing plays.
		if( GetComponent<Animation>() == null ||
		   GetComponent<Animation>().clip == null )
		{
			return;
		}
		StartCoroutine(crStartAnimation());
	}
	
	// ----------------------------------------------------------------------------
	private System.Collections.IEnumerator crStartAnimation()
	{
		// delay animation if requested
		if(m_StartDelay > 0.0f)
		{
			// The delay always uses real time, even when m_bPlayRealTime is off, so a paused or
			// slowed time scale does not stretch it.
			yield return StartCoroutine(crWaitForSecondsRealTime(m_StartDelay));
		}
		
		if(m_bPlayRealTime)
		{
			// This path ignores m_Speed and m_NormalizedTimeOffset. It loops only if the clip's
			// wrap mode is Loop.
			ActiveAnimation.Play(
				GetComponent<Animation>(),
				GetComponent<Animation>().clip.name,		// animation name to play
				AnimationOrTween.Direction.Forward,
				AnimationOrTween.EnableCondition.DoNothing,
				AnimationOrTween.DisableCondition.DoNotDisable,
				GetComponent<Animation>().clip.wrapMode == WrapMode.Loop);
		}
		else
		{
			AnimationState animState = GetComponent<Animation>()[GetComponent<Animation>().clip.name];
			animState.speed = m_Speed;
			// 0.5 starts the clip halfway through.
			animState.normalizedTime = m_NormalizedTimeOffset;
			// start animation
			GetComponent<Animation>().Play();
		}
	}
	
	// ----------------------------------------------------------------------------
	private System.Collections.IEnumerator crWaitForSecondsRealTime(float delay)
	{
		// realtimeSinceStartup ignores Time.timeScale, so this wait still ends while the game is
		// paused at scale 0.
		float fEndTime = Time.realtimeSinceStartup + delay;
		while(fEndTime > Time.realtimeSinceStartup)
		{
			yield return 0;
		}
	}
}
