using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The map's jobs through the start (boot → title → map) and the map's own buttons.
public class MapJobsTests
{
	// a new player's boot to the title; the scenes as play/ registers them
	static void Boot()
	{
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Path.Combine(Path.GetTempPath(), "mapjobs-" + System.Guid.NewGuid()));
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	static void ToMap()
	{
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	static MapNode Node(string sName)
	{
		return Object.FindObjectsOfType<MapNode>().First(n => n.name == sName);
	}

	[Fact]
	public void NodesShowProgressAndAnUnlockedNodeStartsItsPuzzle()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		Game.Get.progressTracking.life.SetMaxed();
		Game.Get.progressTracking.SetLevelResult(0, 500, 2, true);
		ToMap();

		Assert.Equal(2, Node("1").m_Stars.Count(s => s.activeSelf));
		Assert.False(Node("2").m_Lock.activeSelf);
		Assert.True(Node("3").m_Lock.activeSelf);
		Assert.False(Node("3").m_ButtonZ.gameObject.activeInHierarchy);

		Node("2").m_ButtonZ.simulateClick();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "puzzle", 600), "state: " + Scenes.GameState());
		Assert.Equal(1, Game.Get.selectedLevelIndex);
		ParseServer.Stop();
	}

	[Fact]
	public void NoLivesOpensThePopupAndTooFewCoinsOpenTheCoinStore()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		Game.Get.progressTracking.life.SetCount(0);
		ToMap();

		Scenes.Click("mapnode");
		EngineLoop.RunFrames(60);
		Assert.Equal("map", Scenes.GameState());
		Assert.NotNull(Object.FindObjectOfType<UINoMoreLivesPopup>());

		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(120);
		Assert.NotNull(Object.FindObjectOfType<UICoinStore>());
		Assert.Equal(0, Game.Get.progressTracking.life.lives);
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		ParseServer.Stop();
	}
}
