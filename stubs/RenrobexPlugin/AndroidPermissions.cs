// Stands in for the run-time permissions that the game's Android plug-in (com.renrobexplugin.RenrobexPlugin) checks and
// asks for: nothing is granted at first; the system prompt is declined the first time it is shown for a permission
// and allowed the next time (the player changed their mind). Other calls of the plug-in answer their defaults.
using System.Collections.Generic;
using UnityEngine;

public class AndroidPermissions : AndroidJavaObject
{
	static readonly AndroidPermissions ms_oPlugin = new AndroidPermissions();
	static readonly HashSet<string> ms_oAsked = new HashSet<string>();
	static readonly HashSet<string> ms_oGranted = new HashSet<string>();

	/// <summary>The prompts shown, in order ("permission: answer").</summary>
	public static readonly List<string> Prompts = new List<string>();

	/// <summary>Puts the plug-in on the device, with no permission granted.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.RenrobexPlugin"] = ms_oPlugin;
		ms_oAsked.Clear();
		ms_oGranted.Clear();
		Prompts.Clear();
	}

	public override void Call(string method, params object[] args)
	{
		if (method == "requestPermission" && !ms_oGranted.Contains((string)args[0]))
		{
			bool bAllow = !ms_oAsked.Add((string)args[0]);
			if (bAllow)
			{
				ms_oGranted.Add((string)args[0]);
			}
			Prompts.Add(args[0] + ": " + (bAllow ? "allowed" : "declined"));
			Debug.Log("permission prompt " + Prompts[Prompts.Count - 1]);
		}
	}

	public override T Call<T>(string method, params object[] args)
	{
		return method == "checkPermission" ? (T)(object)ms_oGranted.Contains((string)args[0]) : default(T);
	}
}
