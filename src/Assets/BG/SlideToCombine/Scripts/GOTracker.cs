/*
 * Tracks game objects to destroy in bulk, to hide during pauses and to destroy on quit. Add always
 * registers an object into the destroy set. Destroy empties the destroy and pause sets but leaves
 * the quit set, which Pause destroys only when quitting.
 */
using System.Collections.Generic;
using UnityEngine;

public class GOTracker
{
	HashSet<GameObject> destroyList = new HashSet<GameObject>();
	HashSet<GameObject> pauseList = new HashSet<GameObject>();
	HashSet<GameObject> quitKill = new HashSet<GameObject>();

	public GOTracker()
	{
	}

	public void Add(GameObject go, bool bPauseDeactivate = false, bool bQuitKill = false)
	{
		destroyList.Add(go);
		if (bPauseDeactivate)
		{
			pauseList.Add(go);
		}
		if (bQuitKill)
		{
			quitKill.Add(go);
		}
		// Destroyed Unity objects compare equal to null, so passes prune them first.
		destroyList.RemoveWhere(g => g == null);
		pauseList.RemoveWhere(g => g == null);
	}

	public void Destroy()
	{
		destroyList.RemoveWhere(g => g == null);
		foreach (GameObject g in destroyList)
		{
			ZDestroy.Destroy(g, 0f, true);
		}
		destroyList.Clear();
		pauseList.Clear();
	}

	public void Pause(bool bPause, bool bQuitting)
	{
		if (bQuitting)
		{
			quitKill.RemoveWhere(g => g == null);
			foreach (GameObject g in quitKill)
			{
				ZDestroy.Destroy(g, 0f, true);
			}
			quitKill.Clear();
		}
		pauseList.RemoveWhere(g => g == null);
		foreach (GameObject g in pauseList)
		{
			g.SetActive(!bPause);
		}
	}
}
