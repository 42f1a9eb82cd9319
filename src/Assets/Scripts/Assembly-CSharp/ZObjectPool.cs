using System.Collections.Generic;
using UnityEngine;

// A pool of copies of one ZPoolObject prefab, kept inactive under a parent until acquired.
public class ZObjectPool
{
	string m_sName;
	ZPoolObject m_Prefab;
	Transform m_tParent;
	List<ZPoolObject> m_Available = new List<ZPoolObject>();

	public ZObjectPool(string sName, ZPoolObject prefab, Transform tParent, int nPrebuild, int nMaxCount)
	{
		m_sName = sName;
		m_Prefab = prefab;
		m_tParent = tParent;
		for (int i = 0; i < nPrebuild; ++i)
		{
			Release(Make());
		}
	}

	// an active copy, placed at the parent's origin
	public ZPoolObject Acquire(Transform tParent)
	{
		ZPoolObject pObj = null;
		while (pObj == null && m_Available.Count > 0)
		{
			pObj = AIUtils.PopLast(m_Available);
		}
		if (pObj == null)
		{
			pObj = Make();
		}

		pObj.transform.parent = tParent;
		pObj.transform.localPosition = Vector3.zero;
		pObj.transform.localRotation = Quaternion.identity;
		pObj.gameObject.SetActive(true);
		return pObj;
	}

	public void Release(ZPoolObject pObj)
	{
		pObj.gameObject.SetActive(false);
		pObj.transform.parent = m_tParent;
		m_Available.Add(pObj);
	}

	ZPoolObject Make()
	{
		ZPoolObject pObj = Object.Instantiate(m_Prefab);
		pObj.name = m_sName;
		pObj.m_Pool = this;
		return pObj;
	}
}
