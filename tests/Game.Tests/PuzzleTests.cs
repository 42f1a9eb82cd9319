using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A small board played through the real Puzzle: the game fills it, a finger drags across a chain,
// and the score goes up and a move is used.
public class PuzzleTests
{
	[Fact]
	public void ChainScoresAndUsesAMove()
	{
		if (FreshStart.Elsewhere(this)) return;
		EngineLoop.Reset();
		Scenes.Register();
		Scenes.Obj("TestSetup", "TestSetup m_SkipPresentations=true");
		Scenes.Obj("GlobalRoot", "GlobalRoot");
		Scenes.Obj("GameConfig", "GameConfig");
		GameObject oGame = Scenes.Obj("Game", "Game");
		GameObject oCamera = Scenes.Obj(oGame.transform, "Main Camera", "Camera");
		oCamera.tag = "MainCamera";
		oCamera.GetComponent<Camera>().orthographic = true;
		Scenes.Set(oGame, "Game", "m_MainCam", oCamera.GetComponent<Camera>());
		Scenes.Set(oGame, "Game", "m_PuzzleLevelGame", Scenes.Asset("PuzzleLevelGame"));
		Scenes.Set(oGame, "Game", "m_PowewrupsDB", Scenes.Asset("Powerups"));
		Scenes.Obj("InputTracker", "InputTracker");
		Scenes.Obj("CoinPurchaseProducts", "CoinPurchaseProducts");
		PuzzleLevelSet oChapter = new PuzzleLevelSet { m_PuzzleCount = 1, m_Quests = false };
		oChapter.m_ResourceFolders = new List<PuzzleLevelSet.ResourceFolder> { new PuzzleLevelSet.ResourceFolder { m_Folder = "Chapter1", m_Qualification = "" } };
		Game.Get.m_PuzzleLevelGame.m_Chapters.Add(oChapter);
		// the player and the game data that boot makes once the config is in
		new zCurrentUser("local");
		typeof(Game).GetMethod("BuildGameData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Game.Get, null);
		Game.LoadUI();
		EngineLoop.RunFrames(5);
		Game.Get.SetSelected(new LevelInfo(0));
		PuzzleScenes.Puzzle();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count == 16 && !Puzzle.get.anyMoving, 3000), "board not filled");
		EngineLoop.RunFrames(30);

		Puzzle oPuzzle = Puzzle.get;
		int nMovesLeft = oPuzzle.movesEvent.movesLeft;
		int nScore = oPuzzle.progressEvent.score;
		List<PuzzlePiece> chain = Chain(oPuzzle);
		Assert.True(chain.Count >= 3, "no chain on the board");

		// two of a kind, then a piece of another kind: nothing changes
		HashSet<PuzzlePiece> block = oPuzzle.contiguousBlocks.blocks.First(b => b.Contains(chain[0]));
		PuzzlePiece ppOther = oPuzzle.inViewPieces.First(pp => pp.coordinates.IsAdjacent(chain[1].coordinates) && !block.Contains(pp));
		Drag(new List<PuzzlePiece> { chain[0], chain[1], ppOther });
		EngineLoop.RunFrames(200);
		Assert.Equal(nMovesLeft, oPuzzle.movesEvent.movesLeft);
		Assert.Equal(nScore, oPuzzle.progressEvent.score);
		Assert.All(oPuzzle.inViewPieces, pp => Assert.False(pp.IsDying));

		Drag(chain);
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft != nMovesLeft, 600), "no move used");
		EngineLoop.RunFrames(200);

		Assert.Equal(nMovesLeft - 1, oPuzzle.movesEvent.movesLeft);
		Assert.True(oPuzzle.progressEvent.score > nScore, "score " + oPuzzle.progressEvent.score);
		Assert.Equal(16, oPuzzle.inViewPieces.Count);
		Assert.All(chain, pp => Assert.True(pp == null || pp.IsDying, "a chain piece is still on the board"));
	}

	// three pieces of one kind in a row of neighbours, as the board's own blocks find them
	static List<PuzzlePiece> Chain(Puzzle oPuzzle)
	{
		foreach (HashSet<PuzzlePiece> block in oPuzzle.contiguousBlocks.blocks.Where(b => b.Count >= 3))
		{
			List<PuzzlePiece> chain = new List<PuzzlePiece> { block.First() };
			while (chain.Count < 3)
			{
				PuzzlePiece ppNext = block.FirstOrDefault(pp => !chain.Contains(pp) && pp.coordinates.IsAdjacent(chain.Last().coordinates));
				if (ppNext == null)
				{
					break;
				}
				chain.Add(ppNext);
			}
			if (chain.Count == 3)
			{
				return chain;
			}
		}
		return new List<PuzzlePiece>();
	}

	// the finger through the pieces' screen points, as the camera projects them
	static void Drag(List<PuzzlePiece> pieces)
	{
		foreach (PuzzlePiece pp in pieces)
		{
			Input.SimulateTouch(Camera.main.WorldToScreenPoint(pp.transform.position));
			EngineLoop.RunFrames(2);
		}
		Input.SimulateRelease();
	}
}
