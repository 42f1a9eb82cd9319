/*
 * Poses the map character once, on Start, by freezing its default animation clip at a time taken
 * from the furthest level the player has reached.
 */
using UnityEngine;

public class MapLevelCharacterPosition : MonoBehaviour 
{
	void Start()
	{
		SamplePosition();
	}
	
	void SamplePosition()
	{
		int nAnimationFrame;
		
		// The clip time is the max level index plus one, so index 4 samples the clip at time 5.
		nAnimationFrame = Game.Get.progressTracking.maxLevel.levelInfo.levelIndex + 1;
		
		if(GetComponent<Animation>() != null)
		{
			AnimationState mAnimationState = GetComponent<Animation>()[GetComponent<Animation>().clip.name];
			mAnimationState.time			= nAnimationFrame;
			mAnimationState.speed			= 0.0f;
			
			// Playing at speed zero, sampling, then stopping applies that single pose and leaves
			// the clip still.
			GetComponent<Animation>().Play();
			GetComponent<Animation>().Sample();
			GetComponent<Animation>().Stop();
		}
	}

}
