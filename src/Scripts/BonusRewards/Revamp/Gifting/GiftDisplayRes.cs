/*
 * Resource asset that maps a display context and a gift type to the name of a display prefab,
 * which is then loaded from the GiftDisplay Resources folder.
 */
using System.Collections.Generic;
using UnityEngine;
using static zFriendFlixUser;

public class GiftDisplayRes : ScriptableObject
{
    public enum Context
    {
        NormalConfirm,
        HiddenReveal,
        ViralGatePurchase
    }
    
    [System.Serializable]
    public class GiftInfo
    {
        public GiftTypes m_GiftType;
        public string m_DisplayPrefabName;
    }
    
    [System.Serializable]
    public class ContextGroup
    {
        public Context m_Context;
        public List<GiftInfo> m_InfoList;
    }
    
    public List<ContextGroup> m_GroupList;
    
    public static GiftDisplayRes LoadResource()
    {
        GiftDisplayRes pRes = (GiftDisplayRes)Resources.Load("GiftDisplay/GiftDisplayRes");
        return pRes;
    }
    
    /// <summary>
    /// Returns the first entry that matches both values. Several groups may share a context, and
    /// later groups are still searched when an earlier one lacks the gift type. Returns null when
    /// nothing matches.
    /// </summary>
    public GiftInfo GetGiftInfo(Context eContext, GiftTypes eGiftType)
    {
        foreach (ContextGroup pContextGroup in m_GroupList)
        {
            if (pContextGroup.m_Context == eContext)
            {
                foreach (GiftInfo pInfo in pContextGroup.m_InfoList)
                {
                    if (pInfo.m_GiftType == eGiftType)
                    {
                        return pInfo;
                    }
                }
            }
        }

        return null;
    }

    public GameObject GetDisplayPrefab(Context eContext, GiftTypes eGiftType)
    {
        GiftInfo pInfo = GetGiftInfo(eContext, eGiftType);
        if (pInfo != null)
        {
            // The result is null when no prefab exists under that name.
            GameObject pPrefab = (GameObject)Resources.Load("GiftDisplay/" + pInfo.m_DisplayPrefabName);
            return pPrefab;
        }
        
        return null;
    }
}
