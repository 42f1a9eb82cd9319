using System.Collections;
using UnityEngine;

// Added by ZDestroy.Destroy with a delay: waits, then destroys (or returns to its pool) the object it sits on.
public class TimedDestroy : MonoBehaviour
{
	public IEnumerator crDestroyRealTime(float fDelay)
	{
		float fEndTime = Time.realtimeSinceStartup + fDelay;
		while (Time.realtimeSinceStartup < fEndTime)
		{
			yield return null;
		}
		Finish();
	}

	public IEnumerator crDestroyGameTime(float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		Finish();
	}

	void Finish()
	{
		Destroy(this);
		ZDestroy.Destroy(gameObject);
	}
}
