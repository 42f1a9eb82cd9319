using UnityEngine;

// Sits on an object made by a ZObjectPool; Release gives it back (or destroys it if it has no pool).
public class ZPoolObject : MonoBehaviour
{
	public ZObjectPool m_Pool;

	public void Release()
	{
		if (m_Pool != null)
		{
			m_Pool.Release(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
