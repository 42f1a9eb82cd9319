// Stand-in for the Unity engine: Application, Debug, Screen, SystemInfo, StackTraceUtility, UnityException.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string Dir(string s)
		{
			string sRoot = Environment.GetEnvironmentVariable("UNITY_DATA_ROOT") ?? Path.Combine(Path.GetTempPath(), "unity-standin");
			return Directory.CreateDirectory(Path.Combine(sRoot, s)).FullName;
		}
		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get; set; } =
			Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_REACHABILITY"), out NetworkReachability r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static readonly List<string> OpenedURLs = new List<string>();
		public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("Application.OpenURL " + url); }
		public static void Quit() { EngineLoop.QuitRequested = true; Debug.Log("Application.Quit"); }
		public static void CaptureScreenshot(string s) { File.WriteAllBytes(Path.Combine(persistentDataPath, s), new byte[0]); }

		public static void LoadLevel(string s)
		{
			Engine.s_sLoad = s;
			if (!Engine.s_bInFrame) Engine.LoadScene();
		}
	}

	public static class Debug
	{
		static void Write(string s, object o) { Console.WriteLine(s + o); }
		public static void Log(object o) { Write("", o); }
		public static void LogError(object o) { Write("Error: ", o); }
		public static void LogException(Exception e) { Write("Exception: ", e.ToString().Replace(Environment.NewLine, " | ")); }
		public static void LogAssertion(object o) { Write("Assertion: ", o); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c, float t) { }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 320f; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "StandIn Device"; } }
		public static string deviceName { get { return "StandIn"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string graphicsDeviceName { get { return "StandIn GPU"; } }
		public static string graphicsDeviceVendor { get { return "StandIn"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0"; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
		public static int processorCount { get { return 4; } }
		public static string processorType { get { return "ARMv7"; } }
		public static int systemMemorySize { get { return int.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_MEMORY"), out int n) ? n : 2048; } }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	public class UnityException : Exception { }
}
