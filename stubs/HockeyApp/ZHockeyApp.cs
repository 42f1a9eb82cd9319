// Stand-in for the HockeyApp crash reporter (its Unity binding, ZHockeyApp): keeps the settings HockeyAppGame
// sets, reports nothing, so no log callbacks arrive and no crash count marks the game corrupt.
using UnityEngine;

public static class ZHockeyApp
{
	public delegate void LogCallback(string sCondition, string sStackTrace, LogType eType);

	public static event LogCallback LogCallbacks;

	public static string AppID { get; set; }
	public static string Package { get; set; }
	public static string LanguageCode { get; set; }
	public static bool ExceptionLogging { get; set; }
	public static bool AutoUpload { get; set; }
	public static bool UpdateManager { get; set; }
	public static int MaxCrashCount { get; set; }

	public static bool IsGameCorrupt { get; private set; }

	public static void Setup()
	{
	}

	public static void Enable()
	{
	}

	public static void Disable()
	{
	}

	public static void Pause(bool bPause)
	{
	}

	public static void Quit()
	{
	}
}
