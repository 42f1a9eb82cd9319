/*
 * Scene singleton named "GlobalRoot" that registers itself during Awake.
 */
using UnityEngine;

public class GlobalRoot : Singleton<GlobalRoot>
{
	protected override void Awake()
	{
		InitializeSingleton();
	}
	public override string GetName() { return "GlobalRoot"; }
}
