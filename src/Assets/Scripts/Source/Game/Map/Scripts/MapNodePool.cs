/*
 * Keeps one MapNode pool per prefab, creating each pool on its first request. It hands out nodes
 * re-parented under the given transform, with their local transform reset.
 */
using System.Collections.Generic;

using UnityEngine;

public class MapNodePool
{
	Transform m_NodeHolder;
	public Dictionary<GameObject, MapNode.Pool> pools;

	public MapNodePool(Transform nodeHolder)
	{
		m_NodeHolder = nodeHolder;
		pools = new Dictionary<GameObject, MapNode.Pool>();
	}

	public void BuildPoolForPrefab(GameObject prefab)
	{
		// Later calls for the same prefab reuse the existing pool.
		if(pools.ContainsKey(prefab) == false)
		{
			MapNode.Pool pool = new MapNode.Pool(prefab, m_NodeHolder);
			pools.Add(prefab, pool);
		}
	}

	public MapNode GetNode(GameObject prefab, Transform tParent)
	{
		BuildPoolForPrefab(prefab);
		MapNode node = (MapNode)pools[prefab].Get();
		node.transform.parent = tParent;
		AIUtils.ResetLocal(node.transform);
		return node;
	}
}
