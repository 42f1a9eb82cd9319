/*
 * Moves this object under the GlobalRoot singleton's transform on Awake.
 */
using UnityEngine;

public class GlobalRootParenter : MonoBehaviour
{
    void Awake()
    {
		transform.parent = Singleton<GlobalRoot>.Instance.transform;
    }
}
