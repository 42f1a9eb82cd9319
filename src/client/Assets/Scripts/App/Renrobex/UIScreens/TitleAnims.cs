using System.Collections.Generic;
using UnityEngine;

// The ambient animations of the title screen: the prefabs under Resources/TitleAnims.
public static class TitleAnims
{
	public class AnimInfo
	{
		public string m_PrefabName;
		public float m_FinishTime;
	}

	// one entry per prefab, in random order; a prefab's finish time is its animation's length
	public static List<AnimInfo> GetRandomizedAnimInfoList()
	{
		List<AnimInfo> list = new List<AnimInfo>();
		foreach (GameObject pPrefab in Resources.LoadAll<GameObject>("TitleAnims"))
		{
			Animation pAnim = pPrefab.GetComponentInChildren<Animation>();
			AnimInfo pInfo = new AnimInfo();
			pInfo.m_PrefabName = pPrefab.name;
			pInfo.m_FinishTime = (pAnim != null && pAnim.clip != null) ? pAnim.clip.length : 0f;
			list.Add(pInfo);
		}
		AIUtils.Shuffle(list);
		return list;
	}
}
