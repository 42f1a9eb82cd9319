using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 18's jobs as the start joins them: what one run saves is there in the next run (a restart is a
// fresh load context on the same data folder), the user's data goes to the Parse stand-in and back.
public class SaveSyncTests
{
	const int SCORE = 23456;
	const int COINS_EARNED = 50;

	static void ToMap()
	{
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
	}

	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	static int StartingCoins()
	{
		return Config.getValue<int>(Config.Keys.StartingCoinCount, 0);
	}

	// the first run turns the music off, earns coins and passes level 1; the next run (with the newest save
	// file damaged) starts with all three
	[Fact]
	public void ProgressCoinsAndSettingsComeBackInTheNextRun()
	{
		if (FreshStart.Elsewhere(this) && FreshStart.Elsewhere(this, nameof(NextRunWithTheNewestFileDamaged))) return;
		ToMap();
		Click("settings_expand");
		Click("MusicControl");
		zFriendFlixUser.EarnCoinsFromGrind("ShareReward", 1, zCurrentUser.instance, COINS_EARNED);
		new ProgressTracking().SetLevelResult(0, SCORE, 2, true);
		EngineLoop.RunFrames(30);
		Assert.Equal(StartingCoins() + COINS_EARNED, zFriendFlixUser.coins(zCurrentUser.instance));
		// the background writer fills both files, one after the other
		WelmeRa.PlayerPrefs.immediateFlush();
		WelmeRa.PlayerPrefs.immediateFlush();
		ParseServer.Stop();
	}

	public void NextRunWithTheNewestFileDamaged()
	{
		string sNewest = new DirectoryInfo(Application.persistentDataPath).GetFiles("PlayerPrefs*.dat").OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
		byte[] aData = File.ReadAllBytes(sNewest);
		File.WriteAllBytes(sNewest, aData.Take(aData.Length / 2).ToArray());
		File.SetLastWriteTimeUtc(sNewest, System.DateTime.UtcNow.AddMinutes(1));

		Speaker.Heard.Clear();
		ToMap();
		Assert.False(LocalSaveData.getBool("EnableMusic", true));
		Assert.DoesNotContain("MapMusic", Speaker.Heard);
		Assert.Equal(StartingCoins() + COINS_EARNED, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(SCORE, new ProgressTracking().GetLevel(0).highScore);
		ParseServer.Stop();
	}
}
