using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The settings jobs as the start joins them: boot to the map, then the map's settings pane and the sound.
public class SettingsJobsTests
{
	static void ToMap()
	{
		Scenes.Start();
		Speaker.Heard.Clear();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
	}

	// the live game data on the server before the game starts: these game config entries
	static void Serve(params System.Text.Json.Nodes.JsonObject[] aEntries)
	{
		var oGameData = new System.Text.Json.Nodes.JsonObject { ["GameConfig"] = new System.Text.Json.Nodes.JsonArray(aEntries).ToJsonString(), ["Qualifications"] = "[]", ["Credits"] = "[]" };
		using (var oClient = new System.Net.Http.HttpClient())
		{
			oClient.PostAsync(ParseServer.Start() + "classes/GameData", new System.Net.Http.StringContent(oGameData.ToJsonString())).Result.EnsureSuccessStatusCode();
		}
	}

	// as the start does: the click, then 30 frames
	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	[Fact]
	public void SettingsMusicToggleIsSavedAndShown()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		bool bMusic = LocalSaveData.getBool("EnableMusic", true);
		Click("settings_expand");
		Click("MusicControl");
		Assert.Equal(!bMusic, LocalSaveData.getBool("EnableMusic", true));
		Assert.Equal(bMusic ? "#SettingsChange_Music_Off" : "#SettingsChange_Music_On", Object.FindObjectOfType<UISettingsChangeDisplay>().m_TextLabel.text);
		Click("MusicControl");
		Click("ShowVersionAndUserId");
		Assert.Contains(Prime31.EtceteraAndroid.Calls, c => c.StartsWith("showAlert(Version, DeviceID: " + zApplication.deviceID) && c.Contains("Version: " + zApplication.getVersion()));
		Click("settings_collapse");
		Assert.False(GameObject.Find("SettingsPane").transform.Find("Music").gameObject.activeInHierarchy);
		ParseServer.Stop();
	}

	[Fact]
	public void SoundPlaysUnlessMuted()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		Assert.Equal(LocalSaveData.getBool("EnableMusic", true), Speaker.Heard.Contains("MapMusic"));
		Click("settings_expand");
		if (!LocalSaveData.getBool("EnableSfx", true))
		{
			Click("SFXControl");
		}
		Speaker.Heard.Clear();
		Click("settings_collapse");
		Assert.Contains("GeneralWhoosh", Speaker.Heard);

		Click("settings_expand");
		Click("SFXControl");
		Speaker.Heard.Clear();
		Click("settings_collapse");
		Assert.False(LocalSaveData.getBool("EnableSfx", true));
		Assert.DoesNotContain("GeneralWhoosh", Speaker.Heard);
		Click("settings_expand");
		Click("SFXControl");
		ParseServer.Stop();
	}

	// the game's notification is scheduled with the device when the game is paused, and its reward is credited on
	// resume once it has fired
	[Fact]
	public void NotificationScheduledOnPauseCreditedOnResume()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		EngineLoop.SendApplicationPause(true);
		EngineLoop.RunFrames(30);
		string sScheduled = RenrobexAndroidPlugin.Calls.Find(c => c.StartsWith("scheduleNotification(") && c.Contains("#Notification_ComeBack"));
		Assert.InRange(long.Parse(sScheduled.Substring(21).Split(',')[0]), 7190, 7200);
		string sPosted = LocalSaveData.getString("PostedLocalNotifications", string.Empty);
		Assert.StartsWith("ComeBack,", sPosted);

		// three hours pass while the game is away: the notification fired an hour ago
		string[] aFields = sPosted.Split(',');
		LocalSaveData.setString("PostedLocalNotifications", "ComeBack," + System.DateTime.UtcNow.AddHours(-1).ToString("u") + "," + aFields[2]);
		EngineLoop.SendApplicationPause(false);
		EngineLoop.RunFrames(30);
		Assert.Contains("Coins|25|", LocalSaveData.getString("CreditsEarned", string.Empty));
		Assert.Contains("cancelNotification(" + aFields[2] + ")", RenrobexAndroidPlugin.Calls);
		Assert.Equal("ComeBack", LocalSaveData.getString("LocalNotificationsUsed", string.Empty));

		// out of lives, the lives notification is posted; a one-time notification is not posted again
		zLocalNotification.instance.m_Notifications[0].m_ID = "LivesFull";
		zLocalNotification.instance.m_Notifications[0].m_Msg = "#Notification_LivesFull";
		zLocalNotification.instance.m_Notifications[0].m_Event = zLocalNotification.Notification.eEvent.LivesRefilled;
		Game.Get.progressTracking.life.SetCount(0);
		EngineLoop.SendApplicationPause(true);
		EngineLoop.RunFrames(30);
		Assert.Single(RenrobexAndroidPlugin.Calls.FindAll(c => c.StartsWith("scheduleNotification") && c.Contains("#Notification_ComeBack")));
		Assert.Single(RenrobexAndroidPlugin.Calls.FindAll(c => c.StartsWith("scheduleNotification") && c.Contains("#Notification_LivesFull")));
		EngineLoop.SendApplicationPause(false);
		EngineLoop.RunFrames(30);

		// turned off in the settings, it is not
		Click("settings_expand");
		GameObject.Find("SettingsPane").transform.Find("LivesRefilledNotifications").gameObject.SendMessage("OnClick");
		Assert.False(LocalSaveData.getBool("EnableLocalNotifications_LivesRefilled", true));
		EngineLoop.SendApplicationPause(true);
		EngineLoop.RunFrames(30);
		Assert.Single(RenrobexAndroidPlugin.Calls.FindAll(c => c.StartsWith("scheduleNotification") && c.Contains("#Notification_LivesFull")));
		ParseServer.Stop();
	}

	// the settings pane's support button opens the support desk, which is given the player's data
	[Fact]
	public void SupportOpensHelpshiftWithTheUsersData()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		Click("settings_expand");
		GameObject.Find("SettingsPane").transform.Find("Support").gameObject.SendMessage("OnClick");
		EngineLoop.RunFrames(30);
		Assert.Contains("showConversation()", Helpshift.HelpshiftSdk.Calls);
		string sMeta = Helpshift.HelpshiftSdk.Calls.Find(c => c.StartsWith("updateMetaData"));
		Assert.NotNull(sMeta);
		Assert.Contains("DeviceID=" + zApplication.deviceID, sMeta);
		Assert.Contains("Version=" + zApplication.getVersion(), sMeta);
		Assert.Contains("CoinBank=" + zFriendFlixUser.coins(zCurrentUser.instance), sMeta);
		ParseServer.Stop();
	}

	// a message that the server's game data schedules now shows on the map with its text; seen, its gift is
	// credited once and the seen-state is saved; the server's strings replace the game's
	[Fact]
	public void ServerMessageShownSeenAndGiftCreditedOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		string sMessage = "{\"MessageID\":\"Welcome\",\"StartDate\":\"2000-01-01\",\"EndDate\":\"2100-01-01\",\"HardEndDate\":\"2100-01-01\"," +
			"\"ShowFrequencyHours\":24,\"TotalNumberTimesShownMax\":3,\"PrefabName\":\"DynamicMessagePopup\"," +
			"\"PrefabStrings\":[{\"StringID\":\"Body\",\"NewString\":{\"English\":\"Welcome back, chef!\"}}]," +
			"\"GiftedItems\":[{\"gift\":\"Coins\",\"quantity\":50,\"GiftMessage\":{\"English\":\"A welcome gift\"}}]}";
		string sStrings = "{\"StringVersionID\":1,\"Strings\":[{\"StringID\":\"#SettingsChange_Music_Off\",\"NewString\":{\"English\":\"Quiet kitchen\"}}]}";
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "DynamicMessage Welcome", ["Value"] = sMessage },
			new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "DynamicString Settings", ["Value"] = sStrings });
		ToMap();

		GameObject oPopup = GameObject.Find("DynamicMessagePopup(Clone)");
		Assert.NotNull(oPopup);
		Assert.Equal("Welcome back, chef!", oPopup.transform.Find("Body").GetComponent<UILabel>().text);
		Assert.Contains("\"NumTimesSeen\":1", zCurrentUser.instance.getString("DynamicMessageSaveData", string.Empty, UserDataStore.LocalAndServer));
		Click("message_seen");
		EngineLoop.RunFrames(60);
		Assert.Null(GameObject.Find("DynamicMessagePopup(Clone)"));
		string sCredits = LocalSaveData.getString("CreditsEarned", string.Empty);
		Assert.Contains("Coins|50|A welcome gift", sCredits);
		Assert.Contains("\"HasReceivedGifts\":true", zCurrentUser.instance.getString("DynamicMessageSaveData", string.Empty, UserDataStore.LocalAndServer));

		// the server's strings replace the game's own
		Click("settings_expand");
		Click("MusicControl");
		Assert.Equal("Quiet kitchen", Object.FindObjectOfType<UISettingsChangeDisplay>().m_TextLabel.text);
		ParseServer.Stop();
	}

	// a message past its scheduled end but before its hard end, first seen two days ago with a day to show: though
	// its frequency and count would allow another showing, its duration is over and it does not show on the map
	[Fact]
	public void SeenMessagePastItsWindowAndDurationStaysHidden()
	{
		if (FreshStart.Elsewhere(this)) return;
		string sMessage = "{\"MessageID\":\"Welcome\",\"StartDate\":\"2000-01-01\",\"EndDate\":\"2001-01-01\",\"HardEndDate\":\"2100-01-01\"," +
			"\"DurationToShowHours\":24,\"ShowFrequencyHours\":24,\"TotalNumberTimesShownMax\":3,\"PrefabName\":\"DynamicMessagePopup\"}";
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "DynamicMessage Welcome", ["Value"] = sMessage });
		FromTheStart.ToTitle();
		// as the popup saves it when seen
		string sSeen = System.DateTime.UtcNow.AddHours(-48).ToString();
		var oSeen = new System.Collections.Hashtable { ["MessageID"] = "Welcome", ["NumTimesSeen"] = 1, ["FirstTimeSeen"] = sSeen, ["LastTimeSeen"] = sSeen, ["HasReceivedGifts"] = true };
		zCurrentUser.instance.setString("DynamicMessageSaveData", ZMiniJSON.Encode(new System.Collections.ArrayList { oSeen }, false), UserDataStore.LocalAndServer);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
		Assert.Null(GameObject.Find("DynamicMessagePopup(Clone)"));
		ParseServer.Stop();
	}

	// a device with little memory plays at low quality; the debug menu's item that the game adds for it changes that
	[Fact]
	public void QualityFollowsTheDeviceClass()
	{
		if (FreshStart.Elsewhere(this)) return;
		System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_MEMORY", "512");
		try
		{
			ToMap();
			Assert.True(zApplication.isLowMemoryDevice);
			Assert.Equal(Game.eQuality.low, Game.Get.qualityLevel);
			Assert.Equal(15, zCurrentUser.instance.MaxFacebookFriends);
			Assert.True(DebugMenu.GetBool("Device/LowMemorySetup"));
			DebugMenu.SetBool("Device/LowMemorySetup", false);
			Assert.Equal(Game.eQuality.normal, Game.Get.qualityLevel);
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_MEMORY", null);
			ParseServer.Stop();
		}
	}

	// the config requires a newer version than this app: the required-update popup shows and its button opens the store
	[Fact]
	public void OutdatedVersionShowsTheRequiredUpdatePopup()
	{
		if (FreshStart.Elsewhere(this)) return;
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "Game AppUpdateRequiredGooglePlayVersion", ["Value"] = "2.0.0" });
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UpdateRequiredPopup(Clone)") != null, 3000), "state: " + Scenes.GameState());
		GameObject.Find("UpdateRequiredPopup(Clone)").transform.Find("Download").gameObject.SendMessage("OnClick");
		EngineLoop.RunFrames(60);
		Assert.Contains("market://details?id=" + TrackedBundleVersion.identifier, Application.OpenedURLs);
		ParseServer.Stop();
	}

	// a cross-promotion of one app (incentivized with 20 coins) that the server's config holds for the event, its picture on the server
	static void Promote(string sEvent)
	{
		string sPicture;
		using (var oClient = new System.Net.Http.HttpClient())
		{
			string sAnswer = oClient.PostAsync(ParseServer.Start() + "files/promo.png", new System.Net.Http.ByteArrayContent(new Texture2D(4, 4).EncodeToPNG())).Result.Content.ReadAsStringAsync().Result;
			sPicture = (string)System.Text.Json.Nodes.JsonNode.Parse(sAnswer)["url"];
		}
		string sText = "{\"English\":\"Try it\"}";
		string sApp = "{\"DisplayName\":" + sText + ",\"ImageDownload\":" + sText.Replace("Try it", sPicture) + ",\"ImagePlay\":" + sText.Replace("Try it", sPicture) +
			",\"UseSpecifiedURLsOnly\":false,\"CanLaunchApp\":true,\"BundleID\":\"com.example.soup\",\"IncentivizedGiftType\":\"Coins\",\"IncentivizedGiftQuantity\":20}";
		string sPromo = "{\"Name\":\"Soup\",\"Events\":[{\"EventName\":\"" + sEvent + "\",\"MapIcon\":\"" + sPicture + "\",\"TitleText\":" + sText + ",\"Text\":" + sText +
			",\"PopupType\":\"Fullsize\",\"Creatives\":[" + sApp + "]}]}";
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "CrossPromotionAppsDynamic Soup", ["Value"] = sPromo });
	}

	// a cross-promotion that the server's config holds for the map shows the map's button with its picture once
	// the pictures are downloaded; the button opens the promotion's popup, its cancel closes it
	[Fact]
	public void CrossPromotionShownOnTheMap()
	{
		if (FreshStart.Elsewhere(this)) return;
		Promote("map_screen");
		ToMap();
		GameObject oButton = GameObject.Find("CrossPromotionsMapButton");
		Assert.True(oButton.activeSelf);
		Assert.NotNull(oButton.transform.Find("Picture").GetComponent<UITexture>().mainTexture);
		Click("CrossPromotionsMapButton");
		Assert.Equal("Try it", Object.FindObjectOfType<UICrossPromotionsPopup>().m_Title.text);
		Click("cancel cross promotion app popup");
		Assert.Null(Object.FindObjectOfType<UICrossPromotionsPopup>());
		ParseServer.Stop();
	}

	// the level node's own button on the map; the board filled and the screen wipe gone
	static Puzzle ToLevel(int nLevel)
	{
		FromTheStart.ToTitle();
		if (nLevel > 1)
		{
			Game.Get.progressTracking.SetLevelResult(nLevel - 2, 500, 1, true);
		}
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		System.Linq.Enumerable.First(Object.FindObjectsOfType<MapNode>(), n => n.name == nLevel.ToString()).m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		return Puzzle.get;
	}

	// the finger through a chain of three neighbours of one kind (or the pieces the tutorial leaves lit), and the frames until the move counts
	static void Move(Puzzle oPuzzle)
	{
		PuzzleTests.Move(oPuzzle, oPuzzle.inViewPieces.Any(pp => pp.boardSpot.darken.activeSelf) ? PuzzleTests.Lit(oPuzzle) : null);
	}

	// the config's rating level reached: the won round's screen shows the rating; the player's like turns its picture
	// and is posted when the screen closes
	[Fact]
	public void ARoundIsRatedOnItsEndScreen()
	{
		if (FreshStart.Elsewhere(this)) return;
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "Game RatingSystemMinimumLevel", ["Value"] = "1" });
		List<object> aRatings = new List<object>();
		Puzzle oPuzzle = ToLevel(1);
		ZEventSystem.AddListener<AnalyticsEvent>(e => { foreach (var o in e.soList) if (o.Key == "rating") aRatings.Add(o.Value); });
		while (oPuzzle.progressEvent.score < 100)
		{
			Move(oPuzzle);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIRatingSystem>() != null, 1200), "no rating on the round's screen");
		EngineLoop.RunFrames(300);
		Click("rating_dislike");
		Click("rating_like");
		UIRatingSystem oRating = Object.FindObjectOfType<UIRatingSystem>();
		Assert.Equal(oRating.m_rateLikeColor, oRating.m_likeTexture.color);
		Assert.Equal(oRating.m_rateDefaultColor, oRating.m_dislikeTexture.color);
		Click("next");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		Assert.Equal(new object[] { 1 }, aRatings);
		ParseServer.Stop();
	}

	// out of lives, the puzzle's cancel shows the config's cross-promotion with its gift; the app installed, the game's
	// next start credits the gift, and only once
	[Fact]
	public void OutOfLivesCrossPromotionsInstallIsCreditedOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		Promote("out_of_lives");
		Puzzle oPuzzle = ToLevel(2);
		Game.Get.progressTracking.life.SetCount(1);
		for (int i = 0; i < 3; i++)
		{
			Move(oPuzzle);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIOutOfMoves>() != null, 1200), "no out of moves popup");
		EngineLoop.RunFrames(30);
		Click("OutOfMovesQuit");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no fail popup");
		EngineLoop.RunFrames(60);
		Click("retry");
		Click("cancel lives");
		UICrossPromotionsPopup oPopup = Object.FindObjectOfType<UICrossPromotionsPopup>();
		Assert.NotNull(oPopup);
		Assert.Equal("Try it", oPopup.m_Title.text);
		Assert.True(oPopup.transform.Find("Fullsize/App/Gift").gameObject.activeSelf);
		Click("cancel cross promotion app popup");
		Assert.Null(Object.FindObjectOfType<UICrossPromotionsPopup>());

		GoogleIAB.Packages.Add("com.example.soup");
		for (int i = 0; i < 2; i++)
		{
			FromTheStart.ToTitle();
			Assert.Single(LocalSaveData.getString("CreditsEarned", string.Empty).Split(','), s => s.StartsWith("Coins|20|"));
		}
		ParseServer.Stop();
	}
	// the config's survey for the map's entry (built at launch from the config at hand: the next launch's) shows when the
	// map is entered; the player's answers are submitted and the survey is done
	[Fact]
	public void ASurveyFromTheConfigShowsOnTheMapAndRecordsTheAnswers()
	{
		if (FreshStart.Elsewhere(this)) return;
		string sSurvey = "{\"SurveyID\":\"Kitchen1\",\"UpSightEvent\":\"enter_map\",\"ShowPageNumbers\":true,\"SurveyQuestions\":[" +
			"{\"QuestionDescription\":\"Fun?\",\"QuestionType\":\"Boolean\",\"Labels\":[\"Yes\",\"No\"]}," +
			"{\"QuestionDescription\":\"How much?\",\"QuestionType\":\"Ranking\",\"Labels\":[\"1\",\"2\",\"3\"],\"LowValue\":\"Dull\",\"HighValue\":\"Great\"}]}";
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "InGameSurveys Kitchen1", ["Value"] = sSurvey });
		FromTheStart.ToTitle();
		List<string> aSubmitted = new List<string>();
		ToMap();
		ZEventSystem.AddListener<AnalyticsEvent>(e => { if (e.soList.Exists(o => o.Key == "n" && (string)o.Value == "submit")) aSubmitted.Add(string.Join(",", e.soList.Select(o => o.Key + "=" + o.Value))); });
		UISurveyPopup oPopup = Object.FindObjectOfType<UISurveyPopup>();
		Assert.NotNull(oPopup);
		Click("TakeSurvey");
		Assert.Equal("Fun?", oPopup.m_BooleanQuestionPage.m_QuestionLabel.text);
		Assert.Equal("1/2", oPopup.m_PageNumbersLabel.text);
		Click("Second");
		Click("Next");
		Assert.Equal("Dull", oPopup.m_RankingQuestionPage.m_LowValueLabel.text);
		Click("Rank3");
		Click("Next");
		Click("Submit");
		Assert.Null(Object.FindObjectOfType<UISurveyPopup>());
		Assert.Single(aSubmitted);
		Assert.Contains("survey_id=Kitchen1", aSubmitted[0]);
		Assert.Contains("a1=No,a2=3", aSubmitted[0]);
		Assert.Equal(new List<string> { "Kitchen1" }, zCurrentUser.instance.getListString("CompletedSurveys"));
		ParseServer.Stop();
	}

	// a share after the config's review level asks for a review: back on the map the rate-app popup shows, its rate
	// opens the store's review page; the next share within the wait asks for none
	[Fact]
	public void AShareAsksForAReviewOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		Serve(new System.Text.Json.Nodes.JsonObject { ["Parameter"] = "Game MinPromptForReviewLevel", ["Value"] = "1" });
		for (int i = 0; i < 2; i++)
		{
			Puzzle oPuzzle = ToLevel(1);
			while (oPuzzle.progressEvent.score < 100)
			{
				Move(oPuzzle);
			}
			Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Game/UIGlobal(Clone)") != null && Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == "sharescore" && b.gameObject.activeInHierarchy), 1200), "no round over popup");
			EngineLoop.RunFrames(300);
			Click("sharescore");
			for (int j = 0; j < 2; j++)
			{
				Click("savetodevice");
				EngineLoop.RunFrames(30);
			}
			Click("NoThanks");
			Click("next");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
			EngineLoop.RunFrames(60);
			Assert.Equal(i == 0, GameObject.Find("RateAppPopup(Clone)") != null);
			if (i == 0)
			{
				Click("RateAppPopup:cancel");
				Assert.Contains("openReviewPageInPlayStore(False)", Prime31.EtceteraAndroid.Calls);
				Assert.Null(GameObject.Find("RateAppPopup(Clone)"));
			}
		}
		ParseServer.Stop();
	}

	// a player at the third chapter's gate (its last level passed) with next quest notifications off: the gate node on
	// the map starts the chapter's first challenge; won, its popup's "cancel" shows the notification reminder, whose
	// accept turns the notifications on again, saved, and goes back to the map
	[Fact]
	public void TheGatesFirstChallengeWonRemindsOfNotificationsAndAcceptTurnsThemOn()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		Game.Get.progressTracking.SetLevelResult(8, 500, 1, true, true);
		zCurrentUser.instance.setBool("HasSeenScratchersFTUE", true, UserDataStore.LocalAndServer);
		LocalSaveData.setBool("EnableLocalNotifications_NextQuest", false);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Click("MapButtonViral:mapnode");
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		Assert.True(Game.Get.selected.isQuest && Game.Get.selected.activeQuest == 0, "not the first challenge");
		foreach (int nRow in new[] { 0, 3 })
		{
			PuzzleTests.Drag(new[] { 0, 1, 2 }.Select(n => Puzzle.get.GetPiece(new CRPair(n, nRow))).ToList());
			EngineLoop.RunFrames(300);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostQuest>() != null, 1200), "no challenge popup");
		EngineLoop.RunFrames(60);
		Assert.Equal(1, zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer));

		Click("cancel");
		Assert.NotNull(Object.FindObjectOfType<UINotificationReminder>());
		Click("accept_notifications_reminder");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		Assert.True(LocalSaveData.getBool("EnableLocalNotifications_NextQuest", false), "notifications still off");

		// before the next challenge's time the gate shows its popup with the timer, on the map
		Click("MapButtonViral:mapnode");
		Assert.True(Object.FindObjectOfType<UIPrePostQuest>().timerRoot.activeSelf, "no timer");
		Assert.Equal("map", Scenes.GameState());
		ParseServer.Stop();
	}
}
