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

		// a locked node's button can't be clicked
		Assert.False(UICamera.Click(Node("3").m_ButtonZ.gameObject));
		EngineLoop.RunFrames(30);
		Assert.Equal("map", Scenes.GameState());

		Node("2").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "puzzle", 600), "state: " + Scenes.GameState());
		Assert.Equal(1, Game.Get.selectedLevelIndex);
		ParseServer.Stop();
	}

	[Fact]
	public void LivesCountDownRefillAndNoLivesOpenThePopupAndTooFewCoinsTheCoinStore()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		ProgressTracking.Life oLife = Game.Get.progressTracking.life;
		int nMax = oLife.lives;
		oLife.SetCount(0);
		ToMap();

		Scenes.Click("mapnode");
		EngineLoop.RunFrames(60);
		Assert.Equal("map", Scenes.GameState());
		Assert.NotNull(Object.FindObjectOfType<UINoMoreLivesPopup>());

		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(120);
		Assert.NotNull(Object.FindObjectOfType<UICoinStore>());
		Assert.Equal(0, oLife.lives);
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));

		// with full lives a level is played and given up (the quit's own round end): a life goes
		oLife.SetMaxed();
		Node("1").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.movesEvent != null, 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Puzzle.get.progressEvent.quit();
		Puzzle.get.movesEvent.FinalizeRound();
		Assert.Equal(nMax - 1, oLife.lives);

		// the time of a life passes: it comes back
		LocalSaveData.setDate("LivesRefreshDate", System.DateTime.UtcNow.AddMinutes(-1), "o");
		Assert.Equal(nMax, oLife.lives);
		ParseServer.Stop();
	}

	// no lives left: the map's level node opens the no-lives popup
	static void ToNoLivesPopup()
	{
		Boot();
		Game.Get.progressTracking.life.SetCount(0);
		ToMap();
		Scenes.Click("mapnode");
		EngineLoop.RunFrames(60);
	}

	[Fact]
	public void AGoldenHeartBoughtWithCoinsGivesUnlimitedLivesAndTooFewCoinsOpenTheCoinStore()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToNoLivesPopup();
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("confirmBuyGoldenHeart_1");
		EngineLoop.RunFrames(120);
		Assert.NotNull(Object.FindObjectOfType<UICoinStore>());
		Assert.False(zFriendFlixUser.isGoldenHeartActive(zCurrentUser.instance));

		zFriendFlixUser.EarnCoinsFromGrind("test", 1, zCurrentUser.instance, 100 - nCoins);
		Scenes.Click("confirmBuyGoldenHeart_1");
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.isGoldenHeartActive(zCurrentUser.instance), 600), "no golden heart");
		Assert.Equal(0, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.True(zFriendFlixUser.getGoldenHeartTimeRemaining(zCurrentUser.instance) > System.TimeSpan.FromHours(23));
		Assert.False(Game.Get.progressTracking.life.outOfLives);

		// no lives, but the golden heart plays a level
		Node("1").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "puzzle", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// with no lives the popup's photoLife leaves the map (its popups with it) for the photo booth, open for a new friend;
	// the friend's photo gives a life
	[Fact]
	public void APhotoOfANewFriendFromTheNoLivesPopupGivesALife()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToNoLivesPopup();
		Scenes.Click("photoLife");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "photobooth" && Object.FindObjectOfType<PhotoBooth>() != null, 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Assert.Equal(1, UIGlobal.instance.getActivePopupCount()); // the booth alone
		Assert.Equal(PhotoBooth.eStates.Start, Object.FindObjectOfType<PhotoBooth>().PhotoBoothState);

		foreach (string sCommand in new[] { "take_or_choose_takephoto", "take_or_choose_takephoto", "snap", "finishcrop" })
		{
			Scenes.Click(sCommand);
			EngineLoop.RunFrames(90);
		}
		Assert.True(zFriendFlixUser.isHeadTextureReadyForUse(zFriendFlixUser.getLocalFriendBySlot(0)));
		Assert.Equal(1, Game.Get.progressTracking.life.lives);
		ParseServer.Stop();
	}

	[Fact]
	public void ChapterNavigationListsTheChaptersStarsAndJumpsToAChapter()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		Game.Get.progressTracking.SetLevelResult(0, 500, 2, true);
		ToMap();

		Scenes.Click("mapnavigation");
		EngineLoop.RunFrames(60);
		UIMapNavigationChapterItem[] aItems = Object.FindObjectsOfType<UIMapNavigationChapterItem>().Where(i => i.gameObject.activeInHierarchy).ToArray();
		Assert.Equal(4, aItems.Length);
		UIMapNavigationChapterItem oSecond = aItems.First(i => i.ChapterIndex == 1);
		Assert.Equal("2/9", aItems.First(i => i.ChapterIndex == 0).m_StarCountLabel.text);
		Assert.Equal("0/9", oSecond.m_StarCountLabel.text);

		oSecond.transform.Find("chapter").gameObject.SendMessage("OnClick");
		EngineLoop.RunFrames(60);
		Assert.Equal(1, Game.Get.selected.levelSetIndex);
		Assert.Contains(Object.FindObjectsOfType<MapNode>(), n => n.name == "4" && n.gameObject.activeInHierarchy);
		ParseServer.Stop();
	}

	[Fact]
	public void ATreasureChestGivesItsRewardOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		ToMap();
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("clicktreasurechest");
		Assert.True(EngineLoop.RunUntil(() => MapRewards.hasCollectedMapReward(0), 600), "reward not collected");
		EngineLoop.RunFrames(200);
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal("+50", Object.FindObjectOfType<UITreasurePopup>().m_PrizeLabel.text);
		Scenes.Click("treasurepopupok");
		EngineLoop.RunFrames(60);

		Scenes.Click("clicktreasurechest");
		EngineLoop.RunFrames(300);
		Assert.Null(Object.FindObjectOfType<UITreasurePopup>());
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(new[] { 0 }, zCurrentUser.instance.getListInt("CollectedMapRewards", UserDataStore.LocalAndServer));
		ParseServer.Stop();
	}

	[Fact]
	public void ADailyLoginRewardIsCollectedOnceAndAMissedDayRestartsTheCycle()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		ToMap();
		Assert.True(EngineLoop.RunUntil(() => NetworkTime.now != null, 600), "no network time");
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("loginrewards");
		EngineLoop.RunFrames(60);
		Assert.True(LoginRewards.instance.dailyRewardAvailable);
		Scenes.Click("cancelloginrewards");
		EngineLoop.RunFrames(300);
		Assert.Null(Object.FindObjectOfType<UILoginRewards>());
		Assert.Equal(nCoins + 10, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(1, zCurrentUser.instance.getInt("ConsecutiveLoginDays", -1, UserDataStore.LocalAndServer));

		// the same day again: nothing more to collect
		Scenes.Click("loginrewards");
		EngineLoop.RunFrames(60);
		Assert.False(LoginRewards.instance.dailyRewardAvailable);
		Scenes.Click("cancelloginrewards");
		EngineLoop.RunFrames(300);
		Assert.Equal(nCoins + 10, zFriendFlixUser.coins(zCurrentUser.instance));

		// two days later: the cycle starts again at day 1
		zCurrentUser.instance.setString("LastConsecutiveDayLoginRewardDate", NetworkTime.DateTimeToString(NetworkTime.now.Value.AddDays(-2)), UserDataStore.LocalAndServer);
		Scenes.Click("loginrewards");
		EngineLoop.RunFrames(60);
		Assert.Equal(0, zCurrentUser.instance.getInt("ConsecutiveLoginDays", -1, UserDataStore.LocalAndServer));
		Scenes.Click("cancelloginrewards");
		EngineLoop.RunFrames(300);
		Assert.Equal(nCoins + 20, zFriendFlixUser.coins(zCurrentUser.instance));
		ParseServer.Stop();
	}

	[Fact]
	public void AScratchRevealsTheNodesAndTheTiersRewardIsCollectedOnceADay()
	{
		if (FreshStart.Elsewhere(this)) return;
		Boot();
		// the first two levels passed (this build's scratchers come from the second level on)
		Game.Get.progressTracking.SetLevelResult(0, 500, 2, true);
		Game.Get.progressTracking.SetLevelResult(1, 500, 2, true);
		ToMap();
		Assert.True(EngineLoop.RunUntil(() => NetworkTime.now != null, 600), "no network time");
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		// the player's scratchers tutorial: its first tip, then the next step opens the daily scratcher
		Assert.True(EngineLoop.RunUntil(() => Tip() == "#FTUE_Intro_ScratcherRewards", 300), "tip: " + Tip());
		Assert.False(Object.FindObjectOfType<UIMapHUD>().m_ActiveScratcherButton.activeInHierarchy);
		TapTip();
		Assert.Equal("#FTUE_Ticket_ScratcherRewards", Tip());
		TapTip();
		Assert.Null(Tip());
		UIScratcherNode[] aNodes = Object.FindObjectsOfType<UIScratcherNode>();
		Assert.Equal(9, aNodes.Length);
		int nReward = aNodes[0].m_pRewardItem.m_PackQuantity;
		// three nodes scratched back and forth (the finger three frames at each end, as the start's drag with each point three times): the same reward three times
		foreach (UIScratcherNode oNode in aNodes.Take(3))
		{
			Vector3 v = UICamera.currentCamera.WorldToScreenPoint(oNode.transform.position);
			Drag(Enumerable.Range(0, 24).Select(i => new Vector2(v.x + (i / 3 % 2 == 0 ? -20f : 20f), v.y)).ToArray());
		}
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.coins(zCurrentUser.instance) != nCoins, 600), "no reward");
		Assert.True(aNodes.Count(n => n.IsRevealed()) >= 3);
		Assert.All(aNodes, n => Assert.True(n.m_Revealed.activeSelf));
		Assert.Equal(nCoins + nReward, zFriendFlixUser.coins(zCurrentUser.instance));

		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == "ConfirmScratcherReward" && b.gameObject.activeInHierarchy), 600), "no collect button");
		Scenes.Click("ConfirmScratcherReward");
		EngineLoop.RunFrames(10);
		// the tutorial's last tip shows the map's scratcher button, which goes once it is dismissed: today's is collected
		Assert.Equal("#FTUE_Outro_ScratcherRewards", Tip());
		Assert.True(Object.FindObjectOfType<UIMapHUD>().m_ActiveScratcherButton.activeInHierarchy);
		TapTip();
		Assert.True(zCurrentUser.instance.getBool("HasSeenScratchersFTUE", false, UserDataStore.LocalAndServer));
		Assert.False(ScratcherRewards.instance.IsDailyScratcherAvailable());
		Assert.False(Object.FindObjectOfType<UIMapHUD>().m_ActiveScratcherButton.activeInHierarchy);
		Assert.Equal(nCoins + nReward, zFriendFlixUser.coins(zCurrentUser.instance));

		// a day later, back on the map: the HUD's button opens the day's scratcher
		zCurrentUser.instance.setString("LastConsecutiveDailyScratcherRewardDate", NetworkTime.DateTimeToString(NetworkTime.now.Value.AddDays(-1)), UserDataStore.LocalAndServer);
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIMapHUD>() != null && Object.FindObjectOfType<UIMapHUD>().m_ActiveScratcherButton.activeInHierarchy, 600), "no scratcher button");
		Scenes.Click("dailyscratcher");
		EngineLoop.RunFrames(60);
		Assert.Null(Tip());
		Assert.Equal(9, Object.FindObjectsOfType<UIScratcherNode>().Length);
		ParseServer.Stop();
	}

	// the tutorial dialog's text, if one is up
	static string Tip()
	{
		UITutorialDialog oDialog = Object.FindObjectOfType<UITutorialDialog>();
		return oDialog != null && oDialog.m_InstructionLabel != null ? oDialog.m_InstructionLabel.text : null;
	}

	// a tap on the tutorial dialog's background, as the start's tap
	static void TapTip()
	{
		GameObject.Find("TutorialBackground").SendMessage("OnClick");
		EngineLoop.RunFrames(60);
	}

	static void Drag(params Vector2[] aPoints)
	{
		foreach (Vector2 v in aPoints)
		{
			Input.SimulateTouch(v);
			EngineLoop.RunFrames(1);
		}
		Input.SimulateRelease();
		EngineLoop.RunFrames(2);
	}
}
