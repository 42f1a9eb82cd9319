// Stands in for the game's Android plug-in (com.renrobexplugin.RenrobexPlugin) on the device: it records each
// call, hands out an id for each scheduled notification, and shows nothing (no notification fires here).
// Run-time permissions: nothing is granted at first; the system prompt is declined the first time it is shown
// for a permission and allowed the next time (the player changed their mind).
// The app's manifest meta-data is what the build wrote into it (MetaData); a key it doesn't hold answers null.
using System.Collections.Generic;
using UnityEngine;

public class RenrobexAndroidPlugin : AndroidJavaObject
{
	static readonly RenrobexAndroidPlugin ms_oPlugin = new RenrobexAndroidPlugin();
	static readonly HashSet<string> ms_oAsked = new HashSet<string>();
	static readonly HashSet<string> ms_oGranted = new HashSet<string>();
	static int ms_nLastID;

	/// <summary>The calls the game made to the plug-in, in order, with their arguments.</summary>
	public static readonly List<string> Calls = new List<string>();

	/// <summary>The permission prompts shown, in order ("permission: answer").</summary>
	public static readonly List<string> Prompts = new List<string>();

	/// <summary>The app's manifest meta-data (name: value), as the build wrote it.</summary>
	public static readonly Dictionary<string, string> MetaData = new Dictionary<string, string>();

	/// <summary>Puts the plug-in on the device, with no permission granted.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.RenrobexPlugin"] = ms_oPlugin;
		ms_nLastID = 0;
		Calls.Clear();
		ms_oAsked.Clear();
		ms_oGranted.Clear();
		Prompts.Clear();
		MetaData.Clear();
	}

	public override void Call(string method, params object[] args)
	{
		Call<object>(method, args);
	}

	public override T Call<T>(string method, params object[] args)
	{
		Calls.Add(method + "(" + string.Join(", ", args) + ")");
		if (method == "scheduleNotification" && typeof(T) == typeof(int))
		{
			int nID = (int)args[7] >= 0 ? (int)args[7] : ++ms_nLastID;
			return (T)(object)nID;
		}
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
		if (method == "getAndroidAppMetaData")
		{
			string sValue;
			return (T)(object)(MetaData.TryGetValue((string)args[0], out sValue) ? sValue : null);
		}
		return method == "checkPermission" ? (T)(object)ms_oGranted.Contains((string)args[0]) : default(T);
	}
}
