using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// Issue 16's jobs as the start joins them: friends, requests and gifts, high scores, sharing and cutscenes.
public class FriendJobsTests
{
	static void ToMap()
	{
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	static bool Active(string sCommand)
	{
		return Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == sCommand && b.gameObject.activeInHierarchy);
	}

	// the chapter's mid-level cutscene (as a first pass of its mid level asks for it) plays its scene, freezes
	// on its last frame with the story stop popup, and its next button moves on through Game.Get.Next()
	[Fact]
	public void MidLevelCutscenePlaysAndNextGoesBackToTheMap()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		Game.Get.SetSelected(Game.Get.progressTracking.GetMakeLevel(1).levelInfo);
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.chaptermidlevel, Game.eStates.map));
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "chaptermidlevel", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(5);
		Assert.NotNull(GameObject.Find("ChapterScene(Clone)"));

		Assert.True(EngineLoop.RunUntil(() => Active("next"), 1500));
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Object.FindObjectOfType<UIStoryStopShare>().MidStopDisable[0].activeSelf);
		Scenes.Click("next");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(GameObject.Find("ChapterScene(Clone)"));
		ParseServer.Stop();
	}
}
