// Stands in for the game's Android plug-in (com.renrobexplugin.RenrobexPlugin) on the device: it records each
// call, hands out an id for each scheduled notification, and shows nothing (no notification fires here).
using System.Collections.Generic;
using UnityEngine;

public class RenrobexAndroidPlugin : AndroidJavaObject
{
	static readonly RenrobexAndroidPlugin ms_oPlugin = new RenrobexAndroidPlugin();
	static int ms_nLastID;

	/// <summary>The calls the game made to the plug-in, in order, with their arguments.</summary>
	public static readonly List<string> Calls = new List<string>();

	/// <summary>Puts the plug-in on the device.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.RenrobexPlugin"] = ms_oPlugin;
		ms_nLastID = 0;
		Calls.Clear();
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
		return default(T);
	}
}
