using System.Collections.Generic;
using UnityEngine;

// Shows the one object of its list whose type matches, hides the others.
public class ToggleForType : MonoBehaviour
{
	[System.Serializable]
	public class ObjectInfo
	{
		public string m_Type;
		public GameObject m_Object;
	}

	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();

	// the object shown, or null when no entry has that type
	public GameObject SetSpecifiedType(string sType)
	{
		GameObject oShown = null;
		foreach (ObjectInfo oInfo in m_MutualExclusionObjectInfoList)
		{
			bool bMatch = oInfo.m_Type == sType;
			if (oInfo.m_Object != null)
			{
				oInfo.m_Object.SetActive(bMatch);
			}
			if (bMatch)
			{
				oShown = oInfo.m_Object;
			}
		}
		return oShown;
	}
}
