using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The achievements and leaderboards: the Play Games plug-in on the device, this build's own leaderboard ids on the
// init scene's GameMetaPlatform (the game's are in a scene file that isn't here; the achievement ids are PhotoScenes'),
// and the settings pane's trophy button that signs in to Play Games.
public static class MetaScenes
{
	public static void Register()
	{
		PlayGamesClientManager.Install();
		Add("init", () =>
		{
			GameMetaPlatform oMeta = GameObject.Find("Game").GetComponentInChildren<GameMetaPlatform>();
			foreach (GameMetaPlatform.Leaderboard eLeaderboard in Enum.GetValues(typeof(GameMetaPlatform.Leaderboard)))
			{
				GameMetaPlatform.LeaderboardInfo oInfo = new GameMetaPlatform.LeaderboardInfo { m_GooglePlayID = eLeaderboard.ToString() };
				oMeta.m_LeaderboardList.Add(new GameMetaPlatform.LeaderboardListEntry { m_Leaderboard = eLeaderboard, m_Info = oInfo });
			}
		});
		Add("map", () =>
		{
			UISettingsPane oPane = UnityEngine.Object.FindObjectOfType<UISettingsPane>();
			GameObject oTrophy = Scenes.Obj(oPane.transform, "Trophy", "UIButtonZ m_ClickCommand=trophy");
			oTrophy.SetActive(false);
			oPane.m_ActiveOnlyWhenExpandedList.Add(oTrophy);
		});
	}

	// a scene builder registered before, followed by ours
	static void Add(string sScene, Action oMore)
	{
		var oScenes = (Dictionary<string, Action>)typeof(EngineLoop).Assembly.GetType("UnityEngine.Engine").GetField("s_Scenes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Action oFirst = oScenes[sScene];
		EngineLoop.RegisterScene(sScene, () => { oFirst(); oMore(); });
	}
}
