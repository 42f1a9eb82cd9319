/*
 * Deactivates its own GameObject as soon as the component starts.
 */
using UnityEngine;

public class UIEditorObject : MonoBehaviour
{
	public bool m_ShowInWebplayer = false;

	// Use this for initialization
	void Start ()
	{
		bool bActive = true;

		NGUITools.SetActive(gameObject, !bActive);
	}
}
