using System.Linq;
using System.Net.Http;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The friends jobs as the start joins them: friends, requests and gifts, high scores, sharing and cutscenes.
public class FriendJobsTests
{
	// the test's own login (Ann, 10001) through the title's login button, with friends who play (10002 on: the server
	// keeps their game data, with their scores per level), then the map
	static void LogInWithFriendsToMap(int nFriends, params string[] aScores)
	{
		FromTheStart.ToTitle();
		// a player who has played the first level and skipped the photo: the login brings him back, not to the puzzle or the photo booth
		Game.Get.progressTracking.SetLevelResult(0, 500, 2, true);
		zCurrentUser.instance.setBool("DidSkipPhoto", true, UserDataStore.Local);
		string sFriends = "";
		using (HttpClient oHttp = new HttpClient())
		{
			for (int i = 0; i < nFriends; i++)
			{
				string sId = (10002 + i).ToString();
				string sData = "{\"FacebookId\":\"" + sId + "\",\"FirstName\":\"F" + i + "\"" + (i < aScores.Length ? ",\"HighScorePerLevel\":" + aScores[i] : "") + "}";
				Assert.True(oHttp.PostAsync(ParseServer.Url + "classes/UserData", new StringContent(sData)).Result.IsSuccessStatusCode);
				sFriends += (i > 0 ? "," : "") + "{\"id\":\"" + sId + "\",\"first_name\":\"F" + i + "\",\"name\":\"F" + i + " Ray\"}";
			}
		}
		FB.TestLogIn("10001", "token-10001", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10001\",\"first_name\":\"Ann\",\"last_name\":\"Lee\",\"token_for_business\":\"biz-10001\"}";
		FB.GraphAnswers["/me/friends"] = "{\"data\":[" + sFriends + "]}";
		FB.GraphAnswers["/me/invitable_friends"] = "{\"data\":[{\"id\":\"inv-10003\",\"name\":\"Cy Dee\",\"first_name\":\"Cy\",\"picture\":{\"data\":{\"url\":\"\"}}}]}";
		FB.GraphAnswers["/me/permissions"] = "{\"data\":[{\"permission\":\"user_friends\",\"status\":\"granted\"}]}";
		Scenes.Click("facebooklogin");
		Assert.True(EngineLoop.RunUntil(() => CParseWrapper.IsLoggedIn && (Scenes.GameState() == "title" || Scenes.GameState() == "map"), 1200), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
		if (Scenes.GameState() == "title")
		{
			Scenes.Click("play");
		}
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
	}

	// what the end of a puzzle round leaves for the game when the level is passed for the first time (the progress
	// recorded, its event raised), before the puzzle moves on to Game.CalcPostPuzzleState()'s state
	static void PassForTheFirstTime(int nLevel)
	{
		LevelInfo oLevel = Game.Get.progressTracking.GetMakeLevel(nLevel).levelInfo;
		Game.Get.SetSelected(oLevel);
		bool bUnplayed = Game.Get.progressTracking.SetLevelResult(nLevel, 1000, 3, true);
		ZEventSystem.Raise(new ProgressRoundOverCalculated(oLevel, true, bUnplayed));
	}

	static bool Active(string sCommand)
	{
		return Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == sCommand && b.gameObject.activeInHierarchy);
	}

	// logged in, the map's sync loads the friends who play and shows each at the level he has reached
	[Fact]
	public void FriendsWithTheAppAreLoadedAndShownOnTheMap()
	{
		if (FreshStart.Elsewhere(this)) return;
		LogInWithFriendsToMap(6, "[900,700]");
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixFriendDataManager.instance.HasSyncedAtLeastOnce, 1200));
		EngineLoop.RunFrames(60);
		Assert.Equal(6, zFriendFlixFriendDataManager.instance.getFriendsWithAppCount());
		UIFacebookFriend oNode = Object.FindObjectsOfType<MapNode>().First(n => n.name == "3").GetComponent<UIFacebookFriend>();
		Assert.Equal("10002", oNode.friend.getString(zUser.data.FacebookId, string.Empty));
		Assert.NotNull(oNode.icon);
		Assert.Null(Object.FindObjectsOfType<MapNode>().First(n => n.name == "2").GetComponent<UIFacebookFriend>().friend);

		// the friends' settings (the player's own photo on the map): five friends a page, and a second page
		Scenes.Click("facebooksettings");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "friends_stats_screen" && Object.FindObjectsOfType<UIFriendSetting>().Length == 5, 600), "state: " + Scenes.GameState());
		Assert.Equal("/2", Object.FindObjectOfType<UIFacebookFriendSettings>().m_PageMaxLabel.text);
		Scenes.Click("nextpage");
		EngineLoop.RunFrames(5);
		Assert.Single(Object.FindObjectsOfType<UIFriendSetting>());
		Scenes.Click("prevpage");
		EngineLoop.RunFrames(5);
		Assert.Equal(5, Object.FindObjectsOfType<UIFriendSetting>().Length);

		// a tap on a friend's box hides his photo: his id joins the list the head sync leaves out
		UIFriendSetting oSetting = Object.FindObjectsOfType<UIFriendSetting>().First();
		string sHidden = oSetting.friend.getString(zUser.data.FacebookId, string.Empty);
		Assert.True(oSetting.checkBox.value);
		oSetting.checkBox.SendMessage("OnClick");
		Assert.Equal(new[] { sHidden }, zCurrentUser.instance.getListString("ExcludeFriendPhotosList"));
		Scenes.Click("backbutton");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// the chapter's mid-level cutscene (where a first pass of its mid level goes) plays its scene, freezes
	// on its last frame with the story stop popup, and its next button moves on through Game.Get.Next()
	[Fact]
	public void MidLevelCutscenePlaysAndNextGoesBackToTheMap()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap();
		PassForTheFirstTime(1);
		Assert.Equal(Game.eStates.chaptermidlevel, Game.Get.CalcPostPuzzleState());
		ZEventSystem.Raise(new GameRequestStateEvent(Game.Get.CalcPostPuzzleState(), Game.eStates.map));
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

	// the chapter's outro (its last level passed) shares the chapter's story: each way to share goes out through
	// the game's share services, and no thanks moves on through Game.Get.Next()
	[Fact]
	public void OutroSharesItsStoryAndNoThanksMovesOn()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap();
		PassForTheFirstTime(2);
		Assert.Equal(Game.eStates.chapteroutro, Game.Get.CalcPostPuzzleState());
		ZEventSystem.Raise(new GameRequestStateEvent(Game.Get.CalcPostPuzzleState(), Game.eStates.map));
		Assert.True(EngineLoop.RunUntil(() => Active("tweetscreenshot"), 1500), "state: " + Scenes.GameState());

		Scenes.Click("tweetscreenshot");
		EngineLoop.RunFrames(60);
		Assert.Contains(TwitterSNS.Calls, c => c.StartsWith("PostImage"));
		Scenes.Click("emailscreenshot");
		EngineLoop.RunFrames(60);
		Assert.Contains(Prime31.EtceteraAndroid.Calls, c => c.StartsWith("showEmailComposer(, #Chapter_Stop_Email_Subject") && c.EndsWith(".png)"));

		// the test's own login, with the right to publish: the story's picture goes to the player's photos
		FB.TestLogIn("10001", "token-10001", "public_profile", "publish_actions");
		FB.GraphAnswers["/me/permissions"] = "{\"data\":[{\"permission\":\"publish_actions\",\"status\":\"granted\"}]}";
		FB.GraphAnswers["/me/photos"] = "{\"id\":\"photo-1\"}";
		Scenes.Click("screenshottofacebook");
		EngineLoop.RunFrames(120);
		Assert.Contains("API(POST, me/photos)", FB.Calls);
		Assert.Equal(1, zCurrentUser.instance.getInt("FacebookShareCount", 0, UserDataStore.Local));
		FB.LogOut();

		Scenes.Click("NoThanks");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// the map's invite button: logged out it asks for a login (cancelled: back to the map); with the test's own
	// login the request dialog goes out and the friends the player picked are counted as invited
	[Fact]
	public void InviteFriendsAsksForALoginThenSendsTheRequest()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap();
		zCurrentUser.instance.setBool("DidSkipPhoto", true, UserDataStore.Local); // else a login sends a player without a photo to the photo booth
		Scenes.Click("invitefriends");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "login", 600), "state: " + Scenes.GameState());
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Assert.DoesNotContain(FB.Calls, c => c.StartsWith("AppRequest"));

		FB.TestLogIn("10001", "token-10001", "public_profile", "user_friends");
		FB.AppRequestAnswer = "{\"request\":\"r1\",\"to\":[\"10002\",\"10003\"]}";
		Scenes.Click("invitefriends");
		EngineLoop.RunFrames(30);
		Assert.Contains("AppRequest(#UI_GameTitlePlay, #UI_GameTitle)", FB.Calls);
		Assert.Equal(2, zCurrentUser.instance.getInt("InvitedFriendsCount", 0));
		Assert.Equal("#Invites_Sent", Object.FindObjectOfType<UIBannerNotification>().m_Msg.text);
		Assert.Equal("map", Scenes.GameState());
		ParseServer.Stop();
	}

	// the player's messages (the mail button on the map): a friend's gift of coins and another's request for a life;
	// collect all credits the gift once (through its acceptGift) and removes it, send all answers the request
	[Fact]
	public void MessagesCollectTheGiftOnceAndSendAllAnswersTheRequest()
	{
		if (FreshStart.Elsewhere(this)) return;
		FacebookSettings.AppId = "app-1";
		string sApp = "\"application\":{\"id\":\"app-1\"},\"created_time\":\"2026-12-10T10:00:00\"";
		FB.GraphAnswers["/me/apprequests"] = "{\"data\":[" +
			"{\"id\":\"r1\",\"message\":\"coins\",\"from\":{\"id\":\"10002\",\"name\":\"F0 Ray\"}," + sApp + ",\"data\":\"{\\\"Coins\\\":50,\\\"isrequest\\\":false}\"}," +
			"{\"id\":\"r2\",\"message\":\"a life?\",\"from\":{\"id\":\"10003\",\"name\":\"F1 Ray\"}," + sApp + ",\"data\":\"{\\\"life\\\":1,\\\"isrequest\\\":true}\"}]}";
		LogInWithFriendsToMap(2);
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.getNumUnreadApprequests() == 2, 1200));
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("apprequests");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<UIFriendGift>().Length == 2 && Active("collectall"), 600));
		Scenes.Click("collectall");
		EngineLoop.RunFrames(30);
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(1, zFriendFlixUser.getNumUnreadApprequests());
		Assert.False(Active("collectall"));

		FB.AppRequestAnswer = "{\"request\":\"r9\",\"to\":[\"10003\"]}";
		Scenes.Click("sendall");
		EngineLoop.RunFrames(60);
		Assert.Contains("AppRequest(#Facebook_SendGiftMessage_life, #UI_GameTitle)", FB.Calls);
		Assert.Equal(0, zFriendFlixUser.getNumUnreadApprequests());
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIReceiveAppRequests>() == null, 300)); // nothing left: the messages close
		ParseServer.Stop();
	}

	// a friend's gift of coins taken with its own button (fulfillrequest): credited once, removed, and with nothing
	// left the messages close
	[Fact]
	public void AGiftsOwnButtonCollectsItOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		FacebookSettings.AppId = "app-1";
		FB.GraphAnswers["/me/apprequests"] = "{\"data\":[{\"id\":\"r1\",\"message\":\"coins\",\"from\":{\"id\":\"10002\",\"name\":\"F0 Ray\"}," +
			"\"application\":{\"id\":\"app-1\"},\"created_time\":\"2026-12-10T10:00:00\",\"data\":\"{\\\"Coins\\\":50,\\\"isrequest\\\":false}\"}]}";
		LogInWithFriendsToMap(1);
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.getNumUnreadApprequests() == 1, 1200));
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("apprequests");
		Assert.True(EngineLoop.RunUntil(() => Active("fulfillrequest"), 600));
		Scenes.Click("fulfillrequest");
		EngineLoop.RunFrames(30);
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(0, zFriendFlixUser.getNumUnreadApprequests());
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIReceiveAppRequests>() == null, 300));
		Assert.Equal(nCoins + 50, zFriendFlixUser.coins(zCurrentUser.instance));
		ParseServer.Stop();
	}

	// the map's high scores for the level at hand: the friends' and the player's scores, best first (the player
	// first among no scores); a friend who doesn't play yet gets an invite
	[Fact]
	public void HighScoresAreSortedAndAFriendWithoutOneIsInvited()
	{
		if (FreshStart.Elsewhere(this)) return;
		LogInWithFriendsToMap(2, "[900,700]", "[500,950]");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<UIHighScoreFriend>().Length == 4, 1200));
		EngineLoop.RunFrames(10);
		UIHighScoreFriend[] aScores = Object.FindObjectOfType<UIHighScore>().m_HighScoreRoot.GetComponentsInChildren<UIHighScoreFriend>();
		string[] aIds = aScores.Select(f => f.friend.getString(zUser.data.FacebookId, string.Empty)).ToArray();
		Assert.Equal(new[] { "10003", "10002", "10001", "inv-10003" }, aIds);
		Assert.Equal(new[] { "1", "2", "3", "4" }, aScores.Select(f => f.rankLabel.text));
		Assert.Equal(new[] { "950", "700" }, aScores.Take(2).Select(f => f.scoreLabel.text));

		// the friend who doesn't play yet (Cy): his invite sends him the request
		UIHighScoreFriend oCy = aScores.First(f => f.friend.getString(zUser.data.FacebookId, string.Empty) == "inv-10003");
		Assert.True(oCy.inviteRoot.activeSelf);
		FB.AppRequestAnswer = "{\"request\":\"r5\",\"to\":[\"inv-10003\"]}";
		oCy.GetComponentInChildren<UIButtonZ>().simulateClick();
		EngineLoop.RunFrames(30);
		Assert.Contains("AppRequest(#UI_GameTitlePlay, #UI_GameTitle)", FB.Calls);
		Assert.Equal(1, zCurrentUser.instance.getInt("InvitedFriendsCount", 0));
		ParseServer.Stop();
	}

	static string[] InviteList()
	{
		return Object.FindObjectsOfType<UIInviteFriendItem>().Where(i => i.gameObject.activeInHierarchy).Select(i => i.m_NameLabel.text).OrderBy(n => n).ToArray();
	}

	// out of lives on the map, the lives popup's ask-friends (logged in) opens the friends to ask: a search narrows
	// the list, a search that matches no one finds nothing, and send all asks the friends in the list
	[Fact]
	public void AskFriendsForLivesSearchesAndSendsAll()
	{
		if (FreshStart.Elsewhere(this)) return;
		LogInWithFriendsToMap(2);
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixFriendDataManager.instance.HasSyncedAtLeastOnce, 1200));
		Game.Get.progressTracking.life.SetCount(0);
		Scenes.Click("mapnode");
		EngineLoop.RunFrames(60);
		Scenes.Click("ask friend");
		Assert.True(EngineLoop.RunUntil(() => InviteList().Length == 3, 600));
		Assert.Equal(new[] { "Cy Dee", "F0 Ray", "F1 Ray" }, InviteList());

		Object.FindObjectOfType<UIInput>().Submit("f1");
		EngineLoop.RunFrames(30);
		Assert.Equal(new[] { "F1 Ray" }, InviteList());
		Object.FindObjectOfType<UIInput>().Submit("zz");
		EngineLoop.RunFrames(30);
		Assert.Empty(InviteList());
		Object.FindObjectOfType<UIInput>().Submit("");
		EngineLoop.RunFrames(30);
		Assert.Equal(3, InviteList().Length);

		FB.AppRequestAnswer = "{\"request\":\"r7\",\"to\":[\"inv-10003\",\"10002\",\"10003\"]}";
		Scenes.Click("sendall_invites");
		EngineLoop.RunFrames(30);
		Assert.Contains("AppRequest(#Facebook_RequestGiftMessage_life, #UI_GameTitle)", FB.Calls);
		Assert.Equal(3, zCurrentUser.instance.getInt("InvitedFriendsCount", 0));
		ParseServer.Stop();
	}
}
