using UnityEngine;

// The picture tutorial: shows the presentation prefab that the FTUE event names.
public class PictographicFTUESlideShow : MonoBehaviour
{
	public void SetPresentationPrefab(string sPrefabFilePath)
	{
		Prefabber.Build(Resources.Load(sPrefabFilePath) as GameObject, transform, true);
	}
}
