using UnityEngine;

// Plays the chef face's animation for a state (the clip is named after the state).
public class AnimateChefFace : MonoBehaviour
{
	public enum eStates
	{
		Idle,
		Talk,
	}

	public void PlayAnim(eStates eState)
	{
		Animation pAnim = GetComponent<Animation>();
		if (pAnim != null)
		{
			pAnim.Play(eState.ToString());
		}
	}
}
