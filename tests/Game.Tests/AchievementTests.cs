using System.Linq;
using UnityEngine;
using Xunit;

// The achievements job as the start joins it: level wins report to GameMetaPlatform, which sends to Google Play Games
// through the game's plug-in only while signed in (the settings pane's trophy button signs in); and the telemetry job.
public class AchievementTests
{
	// level 1: its tutorial's move, then chains until the goal
	static void WinRound(Puzzle oPuzzle)
	{
		PuzzleTests.Drag(PuzzleTests.Lit(oPuzzle));
		EngineLoop.RunFrames(300);
		while (oPuzzle.progressEvent.score < 100)
		{
			PuzzleTests.Move(oPuzzle);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no round over popup");
		EngineLoop.RunFrames(300);
	}

	static string Sent(string sWhat)
	{
		return string.Join(" ", PlayGamesClientManager.Calls.Where(s => s.StartsWith(sWhat)));
	}

	[Fact]
	public void SignedOutAWinsScoreIsKeptLocallyAndSignedInItIsSent()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = PuzzleTests.ToPuzzle(1);
		WinRound(oPuzzle);
		// signed out: the round end's report is tried and dropped; the pieces stay in the local save
		int nPieces = oPuzzle.movesEvent.piecesScored;
		Assert.Contains("isConnected()", PlayGamesClientManager.Calls);
		Assert.Equal("", Sent("submitLeaderboardScore") + Sent("unlockAchievement"));
		Assert.True(nPieces > 0);
		Assert.Equal(nPieces, LocalSaveData.getLong("LeaderboardReportValue_TotalPieces", 0));

		// the test's own account; the trophy button signs in, and the stars are sent (the dropped pieces are not)
		Scenes.Click("next");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		PlayGamesClientManager.TestSignIn();
		Scenes.Click("settings_expand");
		Scenes.Click("trophy");
		EngineLoop.RunFrames(30);
		Assert.Equal("submitLeaderboardScore(TotalStars, " + Game.Get.progressTracking.GetLevel(0).stars + ")", Sent("submitLeaderboardScore"));

		// signed in, the next win's pieces go out with the kept ones
		Object.FindObjectsOfType<MapNode>().First(n => n.name == "1").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get != oPuzzle && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		WinRound(Puzzle.get);
		Assert.Contains("submitLeaderboardScore(TotalPieces, " + (nPieces + Puzzle.get.movesEvent.piecesScored) + ")", PlayGamesClientManager.Calls);
		ParseServer.Stop();
	}

	// telemetry: the boot's Nanigans client, once the device gives its advertising id, reports the
	// install and the day's visit of the analytics customer to the attribution server (a loopback stand-in)
	[Fact]
	public void TheBootReportsTheInstallAndTheDaysVisitToNanigans()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		string sCommon = "/mobile.php?fb_app_id=standin-facebook-app&app_id=standin-app&nan_advert=" + AdvertisingIdClient.ADVERTISING_ID;
		Assert.True(EngineLoop.RunUntil(() => NanigansServer.Events.Count == 2, 600), string.Join(" ", NanigansServer.Events));
		Assert.Equal(new[] { sCommon + "&type=install&name=main", sCommon + "&type=visit&name=dau&user_id=" + Analytics.customerID }, NanigansServer.Events);
		ParseServer.Stop();
	}
}
