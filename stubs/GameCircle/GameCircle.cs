// Stand-in for Amazon GameCircle: the service is never ready and no player is signed in.
using System;
using UnityEngine.SocialPlatforms;

public static class AGSClient
{
	public static bool IsServiceReady() { return false; }
}

public class GameCircleSocial : ISocialPlatform, ILocalUser
{
	static readonly GameCircleSocial ms_Instance = new GameCircleSocial();

	public static GameCircleSocial Instance { get { return ms_Instance; } }

	public ILocalUser localUser { get { return this; } }
	public bool authenticated { get { return false; } }
	public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
	public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
	public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
	public void ShowAchievementsUI() { }
	public void ShowLeaderboardUI() { }
}
