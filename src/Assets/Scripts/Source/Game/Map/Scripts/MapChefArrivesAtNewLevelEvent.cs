/*
 * Game event that carries the level index the map chef has just arrived at.
 */
using UnityEngine;

public class MapChefArrivesAtNewLevelEvent : ZGameEvent
{
	public MapChefArrivesAtNewLevelEvent(int nNewLevel)
	{
		level = nNewLevel;
	}

	public int level { get; private set; }
}
