using UnityEngine;

/// <summary>
/// The bridge to the game's Android plug-in (com.renrobexplugin): local notifications, the keep-alive
/// service, the Android ID, manifest meta data, the cache folder and the audio listener.
/// </summary>
public static class RenrobexPlugin
{
	private static readonly string PLUGIN_CLASS_NAME = "com.renrobexplugin.RenrobexPlugin";

	private static void Call(string sMethod, params object[] aArgs)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS_NAME))
		{
			plugin.CallStatic(sMethod, aArgs);
		}
	}

	private static T Call<T>(string sMethod, params object[] aArgs)
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN_CLASS_NAME))
		{
			return plugin.CallStatic<T>(sMethod, aArgs);
		}
	}

	public static string GetAndroidID()
	{
		return Call<string>("getAndroidID");
	}

	public static string GetAndroidAppMetaData(string sKey)
	{
		return Call<string>("getAndroidAppMetaData", sKey);
	}

	public static int GetGooglePlayServicesAvailableStatus()
	{
		return Call<int>("getGooglePlayServicesAvailableStatus");
	}

	public static void ClearAllCacheFiles()
	{
		Call("clearAllCacheFiles");
	}

	public static void StartKeepAliveService()
	{
		Call("startKeepAliveService");
	}

	public static void StopKeepAliveService()
	{
		Call("stopKeepAliveService");
	}

	public static void SetKeepAliveNotificationData(string sTitle, string sMessage, string sSmallIcon, string sLargeIcon)
	{
		Call("setKeepAliveNotificationData", sTitle, sMessage, sSmallIcon, sLargeIcon);
	}

	public static void RunDummyMediaScannerIntent(string sFilePath)
	{
		Call("runDummyMediaScannerIntent", sFilePath);
	}

	public static void StartAudioListener()
	{
		Call("startAudioListener");
	}

	public static void StopAudioListener()
	{
		Call("stopAudioListener");
	}

	public static int scheduleNotification(long nSecondsFromNow, string sTitle, string sMessage, string sTicker, string sData, string sSmallIcon, string sLargeIcon, int nID)
	{
		return Call<int>("scheduleNotification", nSecondsFromNow, sTitle, sMessage, sTicker, sData, sSmallIcon, sLargeIcon, nID);
	}

	public static void scheduleStackedNotifications(long[] aSecondsFromNow, string[] aTitles, string[] aMessages, string[] aTickers, string[] aData, string sSmallIcon, string sLargeIcon, int nID)
	{
		Call("scheduleStackedNotifications", aSecondsFromNow, aTitles, aMessages, aTickers, aData, sSmallIcon, sLargeIcon, nID);
	}

	public static void cancelNotification(int nID)
	{
		Call("cancelNotification", nID);
	}

	public static string getAndClearNotificationData()
	{
		return Call<string>("getAndClearNotificationData");
	}
}
