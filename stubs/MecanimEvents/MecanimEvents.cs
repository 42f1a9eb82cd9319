// Stand-in for the Mecanim Event System asset: the emitter component keeps its controller; no animation events are sent.
using UnityEngine;

public class MecanimEventEmitter : MonoBehaviour
{
	public RuntimeAnimatorController animatorController;
}

public static class MecanimEventManager
{
	public static void ClearLastStateInfo(Animator animator) { }
}
