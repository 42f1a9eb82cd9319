/*
 * Spawns the prefab under this object at random intervals between the minimum and maximum times,
 * optionally once immediately; each OnEnable starts another endless spawn loop.
 */
using System;
using System.Collections;
using UnityEngine;

public class DelayedSpawner : MonoBehaviour
{	
	public GameObject prefab;
	public bool m_SpawnFirstImmediately = false;
	public float MinSpawnTime = 1.0F;
	public float MaxSpawnTime = 5.0F;
	
	void OnEnable () {
		StartCoroutine (crSpawnLoop ());
	}
	
	IEnumerator crSpawnLoop ()
	{
		
		if (m_SpawnFirstImmediately) {
			Prefabber.Build (prefab, gameObject.transform, true);
		}
	
		while (true) {			
			float waitTime = UnityEngine.Random.Range (MinSpawnTime, MaxSpawnTime);
			yield return new WaitForSeconds (waitTime);
			Prefabber.Build (prefab, gameObject.transform, true);
		}
	}
}
