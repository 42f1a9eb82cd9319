/*
 * Overrides the main camera's far and near clip planes while this component is enabled and puts
 * the saved values back when it is disabled; a field left at 0 leaves that plane untouched.
 */
using UnityEngine;

public class CameraPropertyOverride : MonoBehaviour
{
	public float m_FarClipPlane = 0;
	public float m_NearClipPlane = 0;

	float oldFarClipPlane;
	float oldNearClipPlane;

	void OnEnable()
	{
		Camera cam = Camera.main;
		if (cam != null)
		{
			if (m_FarClipPlane != 0)
			{
				oldFarClipPlane = cam.farClipPlane;
				cam.farClipPlane = m_FarClipPlane;
			}
			if (m_NearClipPlane != 0)
			{
				oldNearClipPlane = cam.nearClipPlane;
				cam.nearClipPlane = m_NearClipPlane;
			}
		}
	}

	void OnDisable()
	{
		Camera cam = Camera.main;
		if (cam != null)
		{
			if (oldFarClipPlane != 0)
			{
				cam.farClipPlane = oldFarClipPlane;
			}
			if (oldNearClipPlane != 0)
			{
				cam.nearClipPlane = oldNearClipPlane;
			}
		}
	}
}
