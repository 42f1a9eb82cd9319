/*
 * Serializable pairing of a prefab with a marker GameObject, editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class UIPrefabMarker 
{
	public GameObject m_Prefab;
    public GameObject m_Marker;
}
