using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The title's jobs as the start joins them: boot to the title, then the title's own buttons and the login scene.
public class TitleJobsTests
{
	// as the start does: the click, then 30 frames
	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	// the boot initialises Facebook (the manifest names the build's app); logged out (the stand-in's default) the login
	// is cancelled, the failure dialog shows and the title comes back; the test's own login is
	// cancelled from the logging-in dialog; then, as an incentivized login (the flag the offer sets), it goes through
	// Parse to LoginComplete and the user merge, and the incentive popup's reward is collected; the next start's
	// own login fails and the title's buttons show it (UIPlayConnectedButton, UIPlayLocalButton)
	[Fact]
	public void LoginCancelledThenOwnLoginReachesLoginComplete()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		Assert.Equal(new[] { "Init()", "ActivateApp()" }, FB.Calls);
		Click("facebooklogin");
		Assert.Equal("login", Scenes.GameState());
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 600), "state: " + Scenes.GameState());
		Assert.Contains(FB.Calls, c => c.StartsWith("LogInWithReadPermissions"));
		Assert.Equal("#Login_Failed", UnityEngine.Object.FindObjectOfType<UISystemDialog>().m_Description.text);
		Assert.False(CParseWrapper.IsLoggedIn);
		EngineLoop.RunFrames(60);

		FB.TestLogIn("10001", "token-10001", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10001\",\"first_name\":\"Ann\",\"last_name\":\"Lee\"}";
		try
		{
			Scenes.Click("facebooklogin");
			Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == "cancel_facebook_login" && b.gameObject.activeInHierarchy), 600));
			Click("cancel_facebook_login");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 600), "state: " + Scenes.GameState());
			EngineLoop.RunFrames(60);
			Assert.False(CParseWrapper.IsLoggedIn);

			int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);
			Login.m_IsIncentivizedLogin = true;
			Click("facebooklogin");
			Assert.True(EngineLoop.RunUntil(() => CParseWrapper.IsLoggedIn, 1200), "state: " + Scenes.GameState());
			EngineLoop.RunFrames(30);
			Click("collectincentivizedloginreward");
			EngineLoop.RunFrames(120);
			Assert.Equal(nCoins + 30, zFriendFlixUser.coins(zCurrentUser.instance));
			Assert.Equal("10001", zCurrentUser.instance.getString(zUser.data.FacebookId, string.Empty, UserDataStore.LocalAndServer));
			Assert.Equal("Ann", zCurrentUser.instance.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer));
			Assert.True(LocalSaveData.getBool("HasLoggedInAtLeastOnce", false));
		}
		finally
		{
			FB.LogOut();
			FB.GraphAnswers.Clear();
			ParseServer.Stop();
		}

		// the next start logs in by itself and fails (logged out): the connected button says log in, the local one play
		FromTheStart.ToTitle();
		Assert.Equal("#Facebook_Login", GameObject.Find("Title/facebooklogin").GetComponent<UILabel>().text);
		Assert.Equal("#Play", GameObject.Find("PlayButton").GetComponent<UILabel>().text);
		ParseServer.Stop();
	}

	// a build whose manifest names another Facebook app is taken for tampered: Facebook is never initialised
	[Fact]
	public void AnotherAppIdInTheManifestSkipsTheFacebookInit()
	{
		if (FreshStart.Elsewhere(this)) return;
		Scenes.Start();
		RenrobexAndroidPlugin.MetaData["com.facebook.sdk.ApplicationId"] = "fb1234567890";
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		Assert.True(ZFacebook.Hacked);
		Assert.Empty(FB.Calls);
		ParseServer.Stop();
	}

	static PhotoBooth Booth()
	{
		return UnityEngine.Object.FindObjectOfType<PhotoBooth>();
	}

	// a new player's own login from the title leads to the photo booth (the local friends screen, first a friend's
	// photo), where a friend's photo is snapped (SnapAFriend): the friend gets the head texture and coordinates and
	// PhotoboothDoneEvent is raised;
	// the booth's delete removes the friend again and the back button leaves the local friends screen for the map
	[Fact]
	public void PhotoBoothFromTitleSnapsAndSavesTheHead()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		FB.TestLogIn("10002", "token-10002", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10002\",\"first_name\":\"Bo\",\"last_name\":\"Kim\"}";
		List<PhotoboothDoneEvent.Result> aDone = new List<PhotoboothDoneEvent.Result>();
		ZEventSystem.AddListener<PhotoboothDoneEvent>(e => aDone.Add(e.m_eResult));
		try
		{
			Click("facebooklogin");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "photobooth" && Booth() != null, 1800), "state: " + Scenes.GameState());
			SnapAFriend();
			Assert.Equal(new[] { "android.permission.CAMERA: declined", "android.permission.CAMERA: allowed" }, RenrobexAndroidPlugin.Prompts);
			Assert.Equal(new[] { PhotoboothDoneEvent.Result.Changed }, aDone);
			zUser oFriend = zFriendFlixUser.getLocalFriendBySlot(0);
			Assert.Equal(640, oFriend.getTexture2D("HeadTexture").width);
			Assert.NotEmpty(oFriend.getString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer));

			Click("delete");
			Assert.Equal(PhotoboothDoneEvent.Result.DeleteRequested, aDone.Last());
			Assert.Null(zFriendFlixUser.getLocalFriendBySlot(0));
			Click("backbutton");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		}
		finally
		{
			FB.LogOut();
			FB.GraphAnswers.Clear();
			ParseServer.Stop();
		}
	}

	// from the start to the map's local friends list, its booth open
	static void ToBooth()
	{
		FromTheStart.ToTitle();
		Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Click("showlocalfriendslist");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "photobooth" && Booth() != null, 600), "state: " + Scenes.GameState());
	}

	// the open booth's photo of a new friend: the camera permission is declined first (the error path), then allowed;
	// the web-cam's blank frame is snapped, retaken, snapped and cropped
	internal static void SnapAFriend()
	{
		EngineLoop.RunFrames(60);
		Click("take_or_choose_takephoto");
		EngineLoop.RunFrames(90);
		Click("take_or_choose_takephoto");
		Click("snap");
		Click("retake");
		EngineLoop.RunFrames(60);
		Click("snap");
		Click("finishcrop");
		EngineLoop.RunFrames(60);
	}

	// the booth's goBackTitle (PhotoboothDoneEvent ReturnToTitle) takes the game back to the title
	[Fact]
	public void GoBackTitleFromTheBoothReturnsToTheTitle()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToBooth();
		EngineLoop.RunFrames(60);
		Click("goBackTitle");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// the map's local friends button opens the local friends screen; its first visit adds a friend through the photo
	// booth; EditUser swaps the chef back into the edited slot (the avatars' outro and intro events) and opens the booth
	// there, in its default state, where back leaves for the map; the share collects the chef's and the friends' built
	// heads and bodies for the LocalFriends cutscene, whose share stage opens; on the next start the friend is loaded again
	[Fact]
	public void LocalFriendAddedThroughTheBoothIsLoadedOnTheNextStart()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToBooth();
		SnapAFriend();
		Assert.Equal("1", GameObject.Find("LocalFriends/FriendCount").GetComponent<UILabel>().text);
		Assert.NotNull(GameObject.Find("LocalFriends/MyAvatar").GetComponentInChildren<FriendBuilder>());
		Scenes.Click("EditUser");
		Assert.Null(Booth());
		Assert.True(EngineLoop.RunUntil(() => Booth() != null, 300));
		Assert.Null(GameObject.Find("LocalFriends/MyAvatar").GetComponentInChildren<FriendBuilder>());
		EngineLoop.RunFrames(30);
		Assert.Equal(PhotoBooth.eStates.Start, Booth().PhotoBoothState);
		Click("backbutton");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Click("showlocalfriendslist");
		Click("localfriendlistshare");
		Assert.Equal("LocalFriends", Game.Get.m_pCurrentCutsceneAnimInfo.m_sPrefabName);
		Assert.NotNull(Game.Get.m_pCurrentCutsceneAnimInfo.GetActorInfo("chef").m_pBodyPrefab);
		Assert.NotNull(Game.Get.m_pCurrentCutsceneAnimInfo.GetActorInfo("friend" + PhotoScenes.FRIEND_SLOTS).m_pBodyPrefab);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("LevelEndScoreShare/LocalFriendsScene(Clone)") != null, 600), "state: " + Scenes.GameState());
		ParseServer.Stop();

		FromTheStart.ToTitle();
		zUser oFriend = zFriendFlixUser.getLocalFriendBySlot(0);
		Assert.NotNull(oFriend);
		Assert.True(zFriendFlixUser.isHeadTextureReadyForUse(oFriend));

		// a player who collected the local friends' reward before: the list still counts the friend
		zCurrentUser.instance.setBool("HasCollectedLocalFriendsReward", true, UserDataStore.LocalAndServer);
		Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Click("showlocalfriendslist");
		Assert.Equal("1", GameObject.Find("LocalFriends/FriendCount").GetComponent<UILabel>().text);
		ParseServer.Stop();
	}

	// a booth whose prefab asks for confirmation (m_RequireConfirm, the field's own default; no path of the game opens
	// one, so the test sets it on the local friends' booth): the crop no longer finishes the booth, `confirm` keeps the
	// head texture and its coordinates on the friend, the booth goes to save and raises PhotoboothSaveConfirmedEvent
	[Fact]
	public void ConfirmOnABoothThatRequiresItSavesTheHead()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToBooth();
		Booth().m_RequireConfirm = true;
		List<object> aEvents = new List<object>();
		ZEventSystem.AddListener<PhotoboothDoneEvent>(e => aEvents.Add(e));
		ZEventSystem.AddListener<PhotoboothSaveConfirmedEvent>(e => aEvents.Add(e));
		SnapAFriend();
		Assert.Empty(aEvents);
		Assert.Equal(PhotoBooth.eStates.Start, Booth().PhotoBoothState);
		Click("confirm");
		Assert.Equal(PhotoBooth.eStates.save, Booth().PhotoBoothState);
		Assert.IsType<PhotoboothSaveConfirmedEvent>(Assert.Single(aEvents));
		zUser oFriend = zFriendFlixUser.getLocalFriendBySlot(0);
		Assert.Equal(640, oFriend.getTexture2D("HeadTexture").width);
		Assert.NotEmpty(oFriend.getString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer));
		ParseServer.Stop();
	}
}
