using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The sharing jobs at the end of a level, as the start joins them.
public class ShareJobsTests
{
	static bool Active(string sCommand)
	{
		return Object.FindObjectsOfType<UIButtonZ>().Any(b => b.m_ClickCommand == sCommand && b.gameObject.activeInHierarchy);
	}

	// the finger through pieces' screen points, as the camera projects them
	static void Drag(List<PuzzlePiece> aPieces)
	{
		PuzzleTests.Drag(aPieces);
		EngineLoop.RunFrames(300);
	}

	// three neighbours in a row from a set of pieces, from the first the finger may start on
	static List<PuzzlePiece> Row(IEnumerable<PuzzlePiece> aPieces)
	{
		List<PuzzlePiece> aRow = new List<PuzzlePiece> { aPieces.First(pp => !pp.disableSelection) };
		while (aRow.Count < 3 && aPieces.Any(pp => !aRow.Contains(pp) && pp.coordinates.IsAdjacent(aRow.Last().coordinates)))
		{
			aRow.Add(aPieces.First(pp => !aRow.Contains(pp) && pp.coordinates.IsAdjacent(aRow.Last().coordinates)));
		}
		return aRow;
	}

	// the first level from the map's node: the tutorial's lit chain, then chains of the board's blocks until the round is won
	static void WinTheFirstLevel()
	{
		FromTheStart.ToMap();
		Object.FindObjectsOfType<MapNode>().First(n => n.name == "1").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		Drag(Row(Puzzle.get.inViewPieces.Where(pp => !pp.boardSpot.darken.activeSelf).ToList()));
		while (Puzzle.get.progressEvent.score < 100)
		{
			Drag(Row(Puzzle.get.contiguousBlocks.blocks.First(b => b.Count >= 3)));
		}
		Assert.True(EngineLoop.RunUntil(() => Active("sharescore"), 1200), "no round over popup");
		EngineLoop.RunFrames(300);
	}

	// the won round's popup: share score opens the share popup over the round (the storage permission is declined at
	// the first prompt, allowed at the next: the picture goes to the device's gallery); no thanks gives the round back.
	// The score's own share stage shows the level's high score beside the won round's animation, and no thanks moves on.
	[Fact]
	public void AWonRoundSharesItsScoreAndSavesThePictureToTheDevice()
	{
		if (FreshStart.Elsewhere(this)) return;
		WinTheFirstLevel();
		Scenes.Click("sharescore");
		EngineLoop.RunFrames(30);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Active("sharescore"));
		Scenes.Click("savetodevice");
		EngineLoop.RunFrames(60);
		Assert.DoesNotContain(Prime31.EtceteraAndroid.Calls, c => c.StartsWith("saveImageToGallery"));
		Scenes.Click("savetodevice");
		EngineLoop.RunFrames(60);
		Assert.Contains(Prime31.EtceteraAndroid.Calls, c => c.StartsWith("saveImageToGallery(/sdcard/pictures/crazykitchen/"));
		Scenes.Click("NoThanks");
		EngineLoop.RunFrames(30);
		Assert.True(Active("sharescore"));
		Assert.Equal(1f, Time.timeScale);

		Scenes.Click("sharescore_new");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "levelend_score_share", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
		Assert.Equal(Game.Get.progressTracking.GetLevel(0).highScore.ToString(), Object.FindObjectOfType<PostGameScoreScene>().m_ScoreLabel.text);
		Assert.StartsWith("Win", Game.Get.m_pCurrentCutsceneAnimInfo.m_sPrefabName);
		Scenes.Click("NoThanks");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// the server's config forces a share after the first level: its first pass goes to the intermittent share stage,
	// which shows once, and no thanks moves on to the map
	[Fact]
	public void TheConfigsForcedLevelSharesOnceAfterItsFirstPass()
	{
		if (FreshStart.Elsewhere(this)) return;
		System.Collections.ArrayList aConfig = new System.Collections.ArrayList { new System.Collections.Hashtable { { "Parameter", "IntermittentShareForcedLevel 1" }, { "Value", "1" } } };
		System.Collections.Hashtable oGameData = new System.Collections.Hashtable { { "GameConfig", ZMiniJSON.Encode(aConfig) }, { "Qualifications", "[]" }, { "Credits", "[]" } };
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			oHttp.PostAsync(ParseServer.Start() + "classes/GameData", new System.Net.Http.StringContent(ZMiniJSON.Encode(oGameData))).Result.EnsureSuccessStatusCode();
		}
		FromTheStart.ToMap();
		LevelInfo oLevel = Game.Get.progressTracking.GetMakeLevel(0).levelInfo;
		Game.Get.SetSelected(oLevel);
		ZEventSystem.Raise(new ProgressRoundOverCalculated(oLevel, true, Game.Get.progressTracking.SetLevelResult(0, 1000, 3, true)));
		Assert.Equal(Game.eStates.levelend_share, Game.Get.CalcPostPuzzleState());
		ZEventSystem.Raise(new GameRequestStateEvent(Game.Get.CalcPostPuzzleState(), Game.eStates.map));
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "levelend_share" && Active("savetodevice"), 600), "state: " + Scenes.GameState());
		Assert.NotNull(Object.FindObjectOfType<PostGameScoreScene>());
		Assert.Equal(Game.eStates.map, Game.Get.CalcPostPuzzleState());
		Scenes.Click("NoThanks");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}
}
