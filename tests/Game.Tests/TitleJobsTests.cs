using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// Issue 11's jobs as the start joins them: boot to the title, then the title's own buttons and the login scene.
public class TitleJobsTests
{
	static void ToTitle()
	{
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	// as the start does: the click, then 30 frames
	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	// logged out (the stand-in's default) the login is cancelled and the title comes back; then the test's
	// own login goes through Parse to LoginComplete (CParseWrapper keeps its login for the process: one test)
	[Fact]
	public void LoginCancelledThenOwnLoginReachesLoginComplete()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToTitle();
		Click("facebooklogin");
		Assert.Equal("login", Scenes.GameState());
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 600), "state: " + Scenes.GameState());
		Assert.Contains(FB.Calls, c => c.StartsWith("LogInWithReadPermissions"));
		Assert.False(CParseWrapper.IsLoggedIn);
		EngineLoop.RunFrames(60);

		FB.TestLogIn("10001", "token-10001", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10001\",\"first_name\":\"Ann\",\"last_name\":\"Lee\"}";
		try
		{
			Click("facebooklogin");
			Assert.True(EngineLoop.RunUntil(() => CParseWrapper.IsLoggedIn, 1200), "state: " + Scenes.GameState());
			EngineLoop.RunFrames(30);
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
	}

	static PhotoBooth Booth()
	{
		return Object.FindObjectOfType<PhotoBooth>();
	}

	// a new player's own login from the title leads to the photo booth (the local friends screen, first a friend's
	// photo); the camera permission is declined first (the error path), then the web-cam's blank frame is snapped,
	// retaken, snapped and cropped: the friend gets the head texture and coordinates and PhotoboothDoneEvent is raised
	[Fact]
	public void PhotoBoothFromTitleSnapsAndSavesTheHead()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToTitle();
		FB.TestLogIn("10002", "token-10002", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10002\",\"first_name\":\"Bo\",\"last_name\":\"Kim\"}";
		List<PhotoboothDoneEvent.Result> aDone = new List<PhotoboothDoneEvent.Result>();
		ZEventSystem.AddListener<PhotoboothDoneEvent>(e => aDone.Add(e.m_eResult));
		try
		{
			Click("facebooklogin");
			Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "photobooth" && Booth() != null, 1800), "state: " + Scenes.GameState());
			EngineLoop.RunFrames(60);
			Click("take_or_choose_takephoto");
			Assert.Equal(new[] { "android.permission.CAMERA: declined" }, AndroidPermissions.Prompts);
			Assert.Equal(PhotoBooth.eStates.Start, Booth().PhotoBoothState);
			EngineLoop.RunFrames(90);
			Click("take_or_choose_takephoto");
			Assert.Equal(PhotoBooth.eStates.livefeed, Booth().PhotoBoothState);
			Click("snap");
			Assert.Equal(PhotoBooth.eStates.crop, Booth().PhotoBoothState);
			Click("retake");
			Assert.Equal(PhotoBooth.eStates.livefeed, Booth().PhotoBoothState);
			EngineLoop.RunFrames(60);
			Click("snap");
			Click("finishcrop");
			EngineLoop.RunFrames(60);
			Assert.Equal(new[] { PhotoboothDoneEvent.Result.Changed }, aDone);
			zUser oFriend = zFriendFlixUser.getLocalFriendBySlot(0);
			Assert.Equal(640, oFriend.getTexture2D("HeadTexture").width);
			Assert.NotEmpty(oFriend.getString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer));
		}
		finally
		{
			FB.LogOut();
			FB.GraphAnswers.Clear();
			ParseServer.Stop();
		}
	}
}
