/*
 * Picks the prefab for the end-of-level animation and records its name for the cutscene. A
 * serialized asset holding PostGameAnim entries is loaded once from Resources and cached in a
 * static field. GetRandomPrefab keeps the entries that match the star count and level, then picks
 * one at random. A test-setup prefab name and then debug-menu toggles can each override that pick.
 * The chosen name is passed to the game's cutscene info. The debug toggles use the same path keys
 * that AddDebugMenuEntries registers. CutsceneAnimInfo keeps per-friend actor data by ID.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[System.Serializable]
public class PostGameAnim
{
	/// <summary>
	/// Loaded from Resources under the WinLoseAnims folder when this entry is chosen.
	/// </summary>
	public string prefabName;
    public int starCount;
    /// <summary>
    /// minLevel and maxLevel are both inclusive bounds on the current level.
    /// </summary>
    public int minLevel;
    public int maxLevel;
}

public class CutsceneAnimInfo
{
    public string m_sPrefabName;
    public List<object/* This is Friend? or string*/> m_pFriendActorHeadInfoList;

    /// <summary>
    /// 这是特殊动画的朋友信息。包括头和姿势。
    /// (这并不包括朋友分数Win或朋友分数Loss完成时的分数是否高于玩家)
    /// </summary>
    private Dictionary<string/*sID*/, ActorInfo> m_pFriendActorInfoDictionary = null;

    /// <summary>
    /// Creates the dictionary on first use. A repeated sID overwrites the earlier info.
    /// </summary>
    public void AddActorInfo(string sID, ActorInfo pInfo)
    {
        if (m_pFriendActorInfoDictionary == null)
        {
            m_pFriendActorInfoDictionary = new Dictionary<string, ActorInfo>();
        }

        m_pFriendActorInfoDictionary[sID] = pInfo;
    }

    /// <summary>
    /// Returns null when nothing was added, or when this sID was never added.
    /// </summary>
    public ActorInfo GetActorInfo(string sID)
    {
        ActorInfo pReturn = null;
        if (m_pFriendActorInfoDictionary != null)
        {
            m_pFriendActorInfoDictionary.TryGetValue(sID, out pReturn);
        }
        return pReturn;
    }


    public class ActorInfo
    {
        public object/*Friend? or string*/ m_pHeadUserOrPrefab;
        public GameObject m_pBodyPrefab;
        public string m_sHeadAccessory;
    }
}

public class PostGameAnims : ScriptableObject
{
	const string baseResourcePath = "WinLoseAnims/";
	const string debugMenuPath = "Puzzle/PostGameAnims/";
	
	public List<PostGameAnim> m_PostGameAnims;
	private static PostGameAnims animData = null;
	public static GameObject GetRandomPrefab (int nStars, int curLevel)
	{
		LoadAnimData();
		
		// Filters a copy, so the cached asset's list is left unchanged. Entries are kept when the
		// star count matches exactly and the level lies within the range. For example, at 2 stars
		// and level 10, an entry with starCount 2, minLevel 5 and maxLevel 12 stays.
		List<PostGameAnim> list = new List<PostGameAnim>(animData.m_PostGameAnims);
		
		// Loops over an array snapshot so that Remove does not change the collection being
		// enumerated.
		foreach (PostGameAnim anim in list.ToArray())
        {
            if (anim.starCount != nStars || curLevel < anim.minLevel || curLevel > anim.maxLevel)
            {
                list.Remove(anim);
            }
        }
		
		GameObject prefab = null;
		PostGameAnim ronAnim = AIUtils.RandomElement(list);
        string sPrefabName = null;
        if(ronAnim != null)
		{
            sPrefabName = ronAnim.prefabName;
            prefab = Resources.Load(baseResourcePath + ronAnim.prefabName) as GameObject;
		}
		
		// A non-empty test-setup name replaces the random pick, even when no entry matched.
		if (!string.IsNullOrEmpty(TestSetup.get.m_PostGameAnimPrefab))
		{
			sPrefabName = TestSetup.get.m_PostGameAnimPrefab;
			prefab = Resources.Load(baseResourcePath + TestSetup.get.m_PostGameAnimPrefab) as GameObject;
		}
		
		// Runs last, so it beats both the random pick and the test name. Only the first entry in
		// list order whose toggle is on is used.
		if (DebugMenu.GetBool(debugMenuPath + "Override", false))
		{
			foreach (PostGameAnim anim in animData.m_PostGameAnims)
	        {
				if (DebugMenu.GetBool(debugMenuPath + anim.prefabName, false))
				{
                    sPrefabName = anim.prefabName;
					prefab = Resources.Load(baseResourcePath + anim.prefabName) as GameObject;
					break;
				}
			}
		}

        // Called even when sPrefabName is still null.
        Game.Get.ResetCurrentCutsceneAnimInfo(sPrefabName);
		
		return prefab;
	}
	
	/// <summary>
	/// Loads the asset only on the first call, and every later call reuses the static reference.
	/// </summary>
	static void LoadAnimData()
	{
		if (animData == null)
		{
			animData = Resources.Load(baseResourcePath + "PostGameAnims") as PostGameAnims;
		}
	}
	
	/// <summary>
	/// Registers the toggle keys that GetRandomPrefab reads, one per entry plus the Override
	/// switch.
	/// </summary>
	public static void AddDebugMenuEntries()
	{
		LoadAnimData();
		
		DebugMenu.AddBool(debugMenuPath + "Override", false);
		DebugMenu.AddAction(debugMenuPath + "CaptureScreenshots", CaptureScreenshots);
		
        foreach (PostGameAnim anim in animData.m_PostGameAnims)
        {
			DebugMenu.AddBool(debugMenuPath + anim.prefabName , false);
        }
	}

	/// <summary>
	/// Names come back in the asset's list order.
	/// </summary>
	public static string[] GetPrefabNames()
	{
		LoadAnimData();
		
		string[] rcList = new string[animData.m_PostGameAnims.Count];
		for (int i = 0; i < animData.m_PostGameAnims.Count; ++i)
		{
			rcList[i] = animData.m_PostGameAnims[i].prefabName;
		}
		
		return rcList;
	}
	
	/// <summary>
	/// The int argument is ignored. It exists only so the method fits the callback passed to
	/// DebugMenu.AddAction.
	/// </summary>
	private static void CaptureScreenshots(int nDummy)
	{
		TestPostGameAnims.CaptureScreenshots();
	}
}
