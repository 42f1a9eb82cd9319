using System;
using UnityEngine;

/// <summary>
/// Android run-time permissions, asked through the game's plug-in. The plug-in answers the request
/// before the callback runs; a permission counts as granted only when the plug-in says so.
/// </summary>
public static class ZAndroidPermissionsManager
{
	private static readonly string PLUGIN_CLASS_NAME = "com.renrobexplugin.RenrobexPlugin";

	public static bool CheckAndroidPermission(string sPermission)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS_NAME))
		{
			return plugin.CallStatic<bool>("checkPermission", sPermission);
		}
	}

	public static void RequestAndroidPermission(string sPermission, Action pfnDone)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS_NAME))
		{
			plugin.CallStatic("requestPermission", sPermission);
		}

		if (pfnDone != null)
		{
			pfnDone();
		}
	}

	public static void CheckOrRequestPermission(string sPermission, Action<bool> pfnResult)
	{
		if (!CheckAndroidPermission(sPermission))
		{
			RequestAndroidPermission(sPermission, null);
		}

		if (pfnResult != null)
		{
			pfnResult(CheckAndroidPermission(sPermission));
		}
	}
}
