using System;
using UnityEngine;

// The achievements and leaderboards: the Play Games plug-in on the device, this build's own leaderboard ids on the
// init scene's GameMetaPlatform (the game's are in a scene file that isn't here; the achievement ids are PhotoScenes'),
// and the settings pane's trophy button that signs in to Play Games. Telemetry: the Nanigans client (its server a loopback
// stand-in) and the advertising id client that it asks, with this build's own Nanigans and Facebook app ids.
public static class MetaScenes
{
	public static void Register()
	{
		PlayGamesClientManager.Install();
		AdvertisingIdClient.Install();
		System.Environment.SetEnvironmentVariable("NANIGANS_URL", NanigansServer.Start() + "mobile.php");
		// the Facebook SDK's settings asset (not here) names the app; a test may name its own first
		Facebook.Unity.FacebookSettings.AppId = Facebook.Unity.FacebookSettings.AppId ?? "standin-facebook-app";
		RenrobexAndroidPlugin.MetaData["com.facebook.sdk.ApplicationId"] = "fb" + Facebook.Unity.FacebookSettings.AppId; // the build's manifest
		EngineLoop.AddToScene("init", () =>
		{
			Transform tGame = GameObject.Find("Game").transform;
			Scenes.Obj(tGame, "ZGooglePlayAdvertisingIdClient", "ZGooglePlayAdvertisingIdClient");
			Scenes.Obj(tGame, "zNanigansWebClient", "zNanigansWebClient m_ApplicationID=standin-app");
			GameMetaPlatform oMeta = tGame.GetComponentInChildren<GameMetaPlatform>();
			foreach (GameMetaPlatform.Leaderboard eLeaderboard in Enum.GetValues(typeof(GameMetaPlatform.Leaderboard)))
			{
				GameMetaPlatform.LeaderboardInfo oInfo = new GameMetaPlatform.LeaderboardInfo { m_GooglePlayID = eLeaderboard.ToString() };
				oMeta.m_LeaderboardList.Add(new GameMetaPlatform.LeaderboardListEntry { m_Leaderboard = eLeaderboard, m_Info = oInfo });
			}
		});
		EngineLoop.AddToScene("map", () =>
		{
			UISettingsPane oPane = UnityEngine.Object.FindObjectOfType<UISettingsPane>();
			GameObject oTrophy = Scenes.Obj(oPane.transform, "Trophy", "UIButtonZ m_ClickCommand=trophy");
			oTrophy.SetActive(false);
			oPane.m_ActiveOnlyWhenExpandedList.Add(oTrophy);
		});
	}
}
