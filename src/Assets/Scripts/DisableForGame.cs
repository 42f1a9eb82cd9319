using System.Collections.Generic;

using UnityEngine;

//game requirement to disable things when no Game instance available
[ExecuteInEditMode]
public class DisableForGame : MonoBehaviour
{
	public List<GameObject> m_DisableList;
	
	// Use this for initialization
	void Start ()
	{
		// Nothing is disabled unless a Game instance exists. Null entries in the list are skipped.
		if (Game.Get == null) {
			return;
		}
		
		foreach (GameObject obj in m_DisableList) {
			if (obj == null) {
				continue;
			}
			
			obj.SetActive (false);
		}
	}
}
