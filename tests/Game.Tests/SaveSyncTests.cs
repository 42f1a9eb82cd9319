using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The save jobs as the start joins them: what one run saves is there in the next run (a restart is a
// fresh load context on the same data folder), the user's data goes to the Parse stand-in and back.
public class SaveSyncTests
{
	const int SCORE = 23456;
	const int COINS_EARNED = 50;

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
		FromTheStart.ToMap(30);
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
		FromTheStart.ToMap(30);
		Assert.False(LocalSaveData.getBool("EnableMusic", true));
		Assert.DoesNotContain("MapMusic", Speaker.Heard);
		Assert.Equal(StartingCoins() + COINS_EARNED, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(SCORE, new ProgressTracking().GetLevel(0).highScore);
		ParseServer.Stop();
	}

	// the test's own Facebook login, which zCurrentUser turns into the Parse login
	static void LogIn()
	{
		FromTheStart.ToTitle();
		FB.TestLogIn("10002", "token-10002", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10002\",\"first_name\":\"Bo\",\"last_name\":\"Kim\"}";
		Click("facebooklogin");
		Assert.True(EngineLoop.RunUntil(() => CParseWrapper.IsLoggedIn, 1200), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	static bool Saved(Action pfnChange)
	{
		List<CParseOperationEvent> oEvents = new List<CParseOperationEvent>();
		ZEventSystem.AddListener<CParseOperationEvent>(e => oEvents.Add(e));
		zCurrentUser.SetIgnoresTimeBetweenSaves();
		pfnChange();
		Assert.True(EngineLoop.RunUntil(() => oEvents.Any(e => e.Operation == CParseWrapper.EOperation.SaveData), 1200), "no save");
		return oEvents.First(e => e.Operation == CParseWrapper.EOperation.SaveData).Result;
	}

	// a level result goes to the server; with the server down the save fails and the next one, with the
	// server back, brings it; a fresh install logged in to the same account gets both levels back
	[Fact]
	public void ProgressSyncsToTheServerAndBackIntoAFreshInstall()
	{
		if (FreshStart.Elsewhere(this) && FreshStart.Elsewhere(this, nameof(FreshInstallOfTheSameAccount))) return;
		System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT") + "-parse.json");
		LogIn();

		Assert.True(Saved(() => new ProgressTracking().SetLevelResult(0, SCORE, 3, true)));
		Assert.Equal(SCORE, (int)ParseServer.GetObjects("UserData").Single()["HighScorePerLevel"][0]);

		ParseServer.Stop();
		Assert.False(Saved(() => new ProgressTracking().SetLevelResult(1, SCORE + 1, 2, true)));
		ParseServer.Start();
		Assert.True(Saved(() => zCurrentUser.instance.save()));
		Assert.Equal(SCORE + 1, (int)ParseServer.GetObjects("UserData").Single()["HighScorePerLevel"][1]);
		ParseServer.Stop();
	}

	public void FreshInstallOfTheSameAccount()
	{
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT") + "-reinstalled");
		try
		{
			LogIn();
			Assert.Equal(SCORE, Game.Get.progressTracking.GetLevel(0).highScore);
			Assert.Equal(SCORE + 1, Game.Get.progressTracking.GetLevel(1).highScore);
			Assert.Equal(2, Game.Get.progressTracking.GetLevel(1).stars);
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", null);
			ParseServer.Stop();
		}
	}

	static string[] Labels(string sName)
	{
		return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.name == sName).Select(l => l.text).OrderBy(t => t).ToArray();
	}

	static string BucketFile { get { return System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT") + "-bucket.txt"; } }

	// the server's GameData gives the small coin product 120 coins instead of 100; the A/B buckets that
	// GameConfig drew on the first run are the same in the next
	[Fact]
	public void ServerConfigChangesAProductAndTheBucketsStayAcrossARestart()
	{
		if (FreshStart.Elsewhere(this) && FreshStart.Elsewhere(this, nameof(NextRunKeepsTheBuckets))) return;
		string sOverrides = JsonSerializer.Serialize(new[] { new { productID = "coins.small", quantity = 120 } });
		string sGameConfig = JsonSerializer.Serialize(new[] { new { Parameter = "IAP ProductOverrides", Value = sOverrides } });
		string sServerData = System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT") + "-parse.json";
		File.WriteAllText(sServerData, JsonSerializer.Serialize(new { classes = new { GameData = new[] { new { objectId = "gamedata1", updatedAt = "2026-12-01T00:00:00.000Z", Credits = "[]", Qualifications = "[]", GameConfig = sGameConfig } } } }));
		System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", sServerData);
		try
		{
			FromTheStart.ToMap(30);
			Assert.True(EngineLoop.RunUntil(() => zGameData.hasData, 600), "no GameData");
			EngineLoop.RunFrames(30);
			Click("showcoinstore_map");
			Assert.Equal(new[] { "120", "550" }, Labels("Quantity"));
			File.WriteAllText(BucketFile, GameConfig.Get.serverStr);
			Assert.Matches("A10_[0-9]", GameConfig.Get.serverStr);
			WelmeRa.PlayerPrefs.immediateFlush();
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", null);
			ParseServer.Stop();
		}
	}

	public void NextRunKeepsTheBuckets()
	{
		UnityEngine.Random.InitState(1); // a draw now would differ from the first run's
		FromTheStart.ToMap(30);
		Assert.Equal(File.ReadAllText(BucketFile), GameConfig.Get.serverStr);
		ParseServer.Stop();
	}

	static string Root { get { return System.Environment.GetEnvironmentVariable("UNITY_DATA_ROOT"); } }

	// boots with the bundle server at sServer and GameData naming the "theme" bundle, runs pfnRun, and
	// leaves the settings as they were
	static void WithBundleServer(string sServer, Action pfnRun)
	{
		string sServerData = Root + "-parse.json";
		string sGameConfig = JsonSerializer.Serialize(new[] { new { Parameter = "Game AssetBundleFetcher", Value = "theme" } });
		File.WriteAllText(sServerData, JsonSerializer.Serialize(new { classes = new { GameData = new[] { new { objectId = "gamedata1", updatedAt = "2026-12-01T00:00:00.000Z", Credits = "[]", Qualifications = "[]", GameConfig = sGameConfig } } } }));
		System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", sServerData);
		System.Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", sServer);
		try
		{
			pfnRun();
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("PARSE_SERVER_DATA", null);
			System.Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", null);
			ParseServer.Stop();
		}
	}

	static string BundleServer { get { return new Uri(Root + "-bundles").AbsoluteUri; } }

	// the first run fetches the manifest and the bundle from the (file://) server, caches them and relaunches
	// into the map; the next run, with the server gone, boots only once the cached bundle is loaded;
	// a fresh install without the server keeps the built-in content
	[Fact]
	public void BundlesAreFetchedCachedAndWaitedForAtBoot()
	{
		if (FreshStart.Elsewhere(this) && FreshStart.Elsewhere(this, nameof(NextRunBootsWithTheCachedBundle)) && FreshStart.Elsewhere(this, nameof(FreshInstallWithoutTheServerKeepsTheBuiltInContent))) return;
		string sBundles = Directory.CreateDirectory(Path.Combine(Root + "-bundles", "android")).FullName;
		File.WriteAllText(Path.Combine(sBundles, "manifest_" + TrackedBundleVersion.version + ".txt"), "theme,0000ABCD\n");
		File.WriteAllText(Path.Combine(sBundles, "theme_0000ABCD.ab"), "bundle");
		WithBundleServer(BundleServer, () =>
		{
			Scenes.Start();
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
			Assert.True(EngineLoop.RunUntil(() => ZAssetBundleSystem.IsCached("theme"), 600), "not cached");
			EngineLoop.RunFrames(60);
			Scenes.Click("play");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "relaunch", 300), "state: " + Scenes.GameState());
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
			Assert.True(ZAssetBundleSystem.IsLoaded("theme"));
		});
	}

	public void NextRunBootsWithTheCachedBundle()
	{
		Directory.Delete(Root + "-bundles", true); // the server is gone from here on
		WithBundleServer(BundleServer, () =>
		{
			Scenes.Start();
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
			Assert.True(ZAssetBundleSystem.HasManifest);
			Assert.True(ZAssetBundleSystem.IsLoaded("theme"));
			// loaded at boot, so no relaunch on the way to the map
			EngineLoop.RunFrames(60);
			Scenes.Click("play");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() != "title", 300), "state: " + Scenes.GameState());
			Assert.Equal("map", Scenes.GameState());
		});
	}

	public void FreshInstallWithoutTheServerKeepsTheBuiltInContent()
	{
		string sServer = BundleServer;
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Root + "-fresh");
		WithBundleServer(sServer, () =>
		{
			FromTheStart.ToMap(30);
			Assert.False(ZAssetBundleSystem.IsCached("theme"));
			Assert.Equal("Default", AssetBundleFetcher.LoadAsset("@theme/Background", "Default").name);
		});
	}

	// the boot, once NetworkTime has the (stand-in) server's time, starts the analytics: the launch and each
	// state change become the Kontagent events and Upsight content requests that zUpsightWrapper builds
	[Fact]
	public void GameEventsBecomeAnalyticsCalls()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap(30);
		Assert.NotNull(GameConfig.Get.firstBootDate);
		Assert.Contains("init(standin-token, standin-secret, )", Upsight.Calls);
		Assert.Contains("customEvent(FirstBoot)", KontagentBinding.Calls);
		Assert.Contains("customEvent(AppLaunched)", KontagentBinding.Calls);
		Assert.Contains("sendContentRequest(exit_title_to_map, False, True)", Upsight.Calls);
		Assert.Contains("sendContentRequest(enter_map, False, True)", Upsight.Calls);
		ParseServer.Stop();
	}
}
