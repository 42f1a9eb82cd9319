using UnityEngine;

/// <summary>
/// The game's crash-report settings (set by HockeyAppGame). The crash reporter runs on the device;
/// here nothing is reported, so no log callbacks arrive and no crash count marks the game corrupt.
/// </summary>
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

	public static bool IsEnabled { get; private set; }
	public static bool IsGameCorrupt { get; private set; }

	public static void Setup()
	{
		IsGameCorrupt = false;
	}

	public static void Enable()
	{
		IsEnabled = true;
	}

	public static void Disable()
	{
		IsEnabled = false;
	}

	public static void Pause(bool bPause)
	{
	}

	public static void Quit()
	{
		IsEnabled = false;
	}
}
