// Stand-in for NGUI's tweens (UITweener, TweenAlpha/Position/Rotation/Scale), ActiveAnimation and AnimationOrTween: run over frames, apply, then call onFinished.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
		IgnoreDisabledState,
	}

	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float m_fFactor;
	private float m_fDirection = 1f;

	public float tweenFactor
	{
		get { return m_fFactor; }
		set
		{
			m_fFactor = Mathf.Clamp01(value);
			OnUpdate(m_fFactor);
		}
	}

	protected abstract void OnUpdate(float factor);

	private void Update()
	{
		m_fFactor += duration > 0f ? m_fDirection * Time.deltaTime / duration : m_fDirection;
		bool bDone = m_fFactor >= 1f || m_fFactor <= 0f;
		tweenFactor = m_fFactor;
		if (bDone)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	public void Play(bool forward)
	{
		m_fDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void ResetToBeginning()
	{
		tweenFactor = m_fDirection < 0f ? 1f : 0f;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor)
	{
		float a = Mathf.Lerp(from, to, factor);
		UIWidget w = GetComponent<UIWidget>();
		UIPanel p = GetComponent<UIPanel>();
		if (w != null)
		{
			w.alpha = a;
		}
		else if (p != null)
		{
			p.alpha = a;
		}
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 scale
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor)
	{
		scale = Vector3.Lerp(from, to, factor);
	}
}

public class ActiveAnimation : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private Animation m_Animation;
	private AnimationOrTween.DisableCondition m_DisableCondition;
	private AnimationOrTween.Direction m_Direction;

	public static ActiveAnimation Play(Animation anim, string clipName, AnimationOrTween.Direction playDirection, AnimationOrTween.EnableCondition enableBeforePlay, AnimationOrTween.DisableCondition disableCondition, bool bLoop)
	{
		if (anim == null)
		{
			return null;
		}
		if (enableBeforePlay == AnimationOrTween.EnableCondition.EnableThenPlay)
		{
			anim.gameObject.SetActive(true);
		}
		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
		if (aa == null)
		{
			aa = anim.gameObject.AddComponent<ActiveAnimation>();
		}
		aa.m_Animation = anim;
		aa.m_Direction = playDirection;
		aa.m_DisableCondition = bLoop ? AnimationOrTween.DisableCondition.DoNotDisable : disableCondition;
		aa.enabled = true;
		anim.Play(clipName);
		return aa;
	}

	private void Update()
	{
		if (m_Animation == null || m_Animation.isPlaying)
		{
			return;
		}
		enabled = false;
		EventDelegate.Execute(onFinished);
		if ((int)m_DisableCondition != 0 && (int)m_DisableCondition == (int)m_Direction)
		{
			gameObject.SetActive(false);
		}
	}
}
