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
}
