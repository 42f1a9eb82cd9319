using System.Collections.Generic;
using UnityEngine;

public static class SceneUtilities
{
	// every T under the scene's active root objects
	public static List<T> GetAllObjectsInScene<T>(bool bIncludeInactive = true) where T : Component
	{
		List<T> list = new List<T>();
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			if (t.parent == null)
			{
				list.AddRange(t.GetComponentsInChildren<T>(bIncludeInactive));
			}
		}
		return list;
	}
}
