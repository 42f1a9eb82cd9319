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
		Level();
		EngineLoop.RegisterResource("WinLoseAnims/PostGameAnims", () => Scenes.Asset("PostGameAnims"));
		EngineLoop.RegisterResource("PuzzleAggregateData", () => new TextAsset(new byte[0]));
		EngineLoop.RegisterResource("PuzzleAssistanceRes", () =>
		{
			PuzzleAssistanceRes oRes = (PuzzleAssistanceRes)Scenes.Asset("PuzzleAssistanceRes");
			oRes.m_Data.m_MovesRatio = new AnimationCurve();
			oRes.m_Data.m_ProjectedCompletion = new AnimationCurve();
			oRes.m_Data.m_LongCycle = new AnimationCurve();
			oRes.m_Data.m_EnduranceLimit = new AnimationCurve();
			return oRes;
		});
		// the player and the game data that boot makes once the config is in
		new zCurrentUser("local");
		typeof(Game).GetMethod("BuildGameData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Game.Get, null);
		Game.LoadUI();
		UIGlobal.instance.m_PrimaryUICamera.GetComponent<Camera>().orthographic = true;
		EngineLoop.RunFrames(5);
		Game.Get.SetSelected(new LevelInfo(0));
		PuzzleScene();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count == 16 && !Puzzle.get.anyMoving, 3000), "board not filled");
		EngineLoop.RunFrames(30);

		Puzzle oPuzzle = Puzzle.get;
		int nMovesLeft = oPuzzle.movesEvent.movesLeft;
		int nScore = oPuzzle.progressEvent.score;
		List<PuzzlePiece> chain = Chain(oPuzzle);
		Assert.True(chain.Count >= 3, "no chain on the board");

		Camera oCam = Camera.main;
		foreach (PuzzlePiece pp in chain)
		{
			Input.SimulateTouch(oCam.WorldToScreenPoint(pp.transform.position));
			EngineLoop.RunFrames(2);
		}
		Input.SimulateRelease();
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

	// one chapter of one 4x4 puzzle of three kinds of piece
	static void Level()
	{
		EngineLoop.RegisterResource("PuzzleSets/Test/CommonLevelSetRes", () =>
		{
			CommonLevelSetRes oCommon = (CommonLevelSetRes)Scenes.Asset("CommonLevelSetRes");
			oCommon.m_Prefabs = new GameObject[(int)CommonLevelSetRes.ePrefabTypes.JelloBomb + 1];
			foreach (CommonLevelSetRes.ePrefabTypes e in new[] { CommonLevelSetRes.ePrefabTypes.P1, CommonLevelSetRes.ePrefabTypes.P2, CommonLevelSetRes.ePrefabTypes.P3 })
			{
				oCommon.m_Prefabs[(int)e] = Scenes.Obj(e.ToString(), "PuzzlePiece m_Score=10");
			}
			return oCommon;
		});

		PuzzlePieceSet oSet = new PuzzlePieceSet { m_ID = "A", m_BoardMods = new PuzzlePieceSet.BoardMods { m_Mods = new List<CommonLevelSetRes.ePrefabTypes>() }, m_PieceAddOns = new PuzzlePieceSet.WeightedPieceMod[0] };
		oSet.m_Pieces = new[] { CommonLevelSetRes.ePrefabTypes.P1, CommonLevelSetRes.ePrefabTypes.P2, CommonLevelSetRes.ePrefabTypes.P3 }
			.Select(e => new PuzzlePieceSet.WeightedPiece { m_PieceType = e }).ToArray();
		PuzzleLevelGameRes oGameRes = (PuzzleLevelGameRes)Scenes.Asset("PuzzleLevelGameRes");
		oGameRes.m_Sets = new[] { oSet };
		oGameRes.m_Blockers = new GameObject[3];
		oGameRes.m_LongChainBonus.m_MinChain = 10;
		EngineLoop.RegisterResource("PuzzleLevelGameRes", () => oGameRes);
		EngineLoop.RegisterResource("PuzzleSets/Test/PuzzleSetRes", () =>
		{
			PuzzleLevelSetRes oSetRes = (PuzzleLevelSetRes)Scenes.Asset("PuzzleLevelSetRes");
			oSetRes.m_Restaurant = Scenes.Obj("Restaurant");
			return oSetRes;
		});

		PuzzleLevel oLevel = (PuzzleLevel)Scenes.Asset("PuzzleLevel");
		oLevel.m_Map = new[] { "A A A A", "A A A A", "A A A A", "A A A A" };
		oLevel.m_Moves = 10;
		oLevel.m_StarScores = new List<int> { 100, 200, 300 };
		oLevel.m_Fills = new List<FillerData> { new FillerData { m_Coordinates = new string[0], m_Fill = new string[0], m_FillLoop = new[] { "A" } } };
		EngineLoop.RegisterResource("PuzzleSets/Test/Puzzles/Puzzle_01", () => oLevel);

		PuzzleLevelSet oChapter = new PuzzleLevelSet { m_PuzzleCount = 1, m_Quests = false };
		oChapter.m_ResourceFolders = new List<PuzzleLevelSet.ResourceFolder> { new PuzzleLevelSet.ResourceFolder { m_Folder = "Test", m_Qualification = "" } };
		Game.Get.m_PuzzleLevelGame.m_Chapters.Add(oChapter);
	}

	// a score pop: its label, tweens and particle pop
	static Object ScorePop()
	{
		GameObject oPop = Scenes.Obj("ScorePop", "TweenPosition", "TweenScale");
		UIScorePop oUI = oPop.AddComponent<UIScorePop>();
		oUI.m_ScoreLabel = Scenes.Obj(oPop.transform, "Label", "UILabel").GetComponent<UILabel>();
		oUI.m_TweenPos = oPop.GetComponent<TweenPosition>();
		oUI.m_TweenScale = oPop.GetComponent<TweenScale>();
		oUI.m_ParticlePop = Scenes.Obj("Pop", "ParticlePop").GetComponent<ParticlePop>();
		UIScorePop.level oLevel = (UIScorePop.level)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(UIScorePop.level));
		oLevel.m_Scale = 1f;
		oUI.m_Levels = new List<UIScorePop.level> { oLevel };
		oUI.m_ScoreStep = 100;
		oUI.m_Curve = new AnimationCurve();
		return oPop;
	}

	// the HUD: the labels and anchors the puzzle's HUD code reads
	static Object Hud()
	{
		GameObject oHud = Scenes.Obj("GameHUD");
		UIGameHUD oUI = oHud.AddComponent<UIGameHUD>();
		oUI.m_Score = Scenes.Obj(oHud.transform, "Score", "UILabel").GetComponent<UILabel>();
		oUI.m_Moves = Scenes.Obj(oHud.transform, "Moves", "UILabel").GetComponent<UILabel>();
		oUI.m_MovesDesc = Scenes.Obj(oHud.transform, "MovesDesc", "UILabel").GetComponent<UILabel>();
		oUI.m_StarMeter = Scenes.Obj(oHud.transform, "StarMeter", "UISlider").GetComponent<UISlider>();
		GameObject oGoal = Scenes.Obj(oHud.transform, "Goal");
		Scenes.Obj(oGoal.transform, "GoalLabel", "UILabel");
		oUI.m_Goals = new[] { oGoal };
		oUI.m_StarMarkers = new[] { Scenes.Obj(oHud.transform, "Star1"), Scenes.Obj(oHud.transform, "Star2"), Scenes.Obj(oHud.transform, "Star3") };
		oUI.m_QuestMarker = Scenes.Obj(oHud.transform, "QuestMarker");
		oUI.m_MovesBoughtFX = Scenes.Obj(oHud.transform, "MovesBoughtFX");
		foreach (string s in new[] { "m_LowerLeft", "m_LowerCenter", "m_LowerRight", "m_TopHUDBottomLeft", "m_AnchorPuzzleTop", "m_AnchorOutOfMovesDisplay", "m_MovesTimerTarget", "m_ObjectiveTarget" })
		{
			Scenes.Set(oUI, s, Scenes.Obj(oHud.transform, s).transform);
		}
		return oHud;
	}

	// the puzzle scene: the board under its view parent, its score pops, hint glow and HUD
	static void PuzzleScene()
	{
		EngineLoop.RegisterResource("ScorePop", ScorePop);
		EngineLoop.RegisterResource("GameHUD", Hud);
		GameObject oEnvironment = Scenes.Obj("Environment");
		oEnvironment.SetActive(false);
		Mesh oMesh = Scenes.Obj(oEnvironment.transform, "View", "MeshFilter").GetComponent<MeshFilter>().mesh;
		oMesh.vertices = new[] { new Vector3(-4, -6, 0), new Vector3(4, 6, 0) };
		Scenes.Obj(oEnvironment.transform, "Center");
		Scenes.Obj(oEnvironment.transform, "Customer");
		Scenes.Obj(oEnvironment.transform, "Dimmer");
		oEnvironment.AddComponent<Environment>();
		Scenes.Set(oEnvironment, "Environment", "m_ViewMesh", oEnvironment.transform.Find("View").GetComponent<MeshFilter>());
		Scenes.Set(oEnvironment, "Environment", "m_CenterAnchor", oEnvironment.transform.Find("Center"));
		Scenes.Set(oEnvironment, "Environment", "m_CustomerAnchor", oEnvironment.transform.Find("Customer"));
		Scenes.Set(oEnvironment, "Environment", "m_Dimmer", oEnvironment.transform.Find("Dimmer").gameObject);
		oEnvironment.SetActive(true);
		GameObject oParent = Scenes.Obj("PuzzleViewParent");
		GameObject oView = Scenes.Obj(oParent.transform, "PuzzleView");
		oView.SetActive(false);
		GameObject oHint = Scenes.Obj(oView.transform, "Hint", "ZPoolObject");
		oHint.SetActive(false);
		GameObject oPuzzle = Scenes.Obj(oView.transform, "Puzzle", "PuzzleView", "Puzzle m_UI.m_ScorePopup=ScorePop m_UI.m_ScorePopupLQ=ScorePop m_UI.m_GameHUD=GameHUD");
		Scenes.Set(oPuzzle, "Puzzle", "m_HintPrefab", oHint);
		Scenes.Set(oPuzzle, "Puzzle", "m_HintTransform", oView.transform);
		Scenes.Set(oPuzzle, "Puzzle", "m_PieceDarken", Scenes.Obj(oView.transform, "Darken"));
		Scenes.Set(oPuzzle, "Puzzle", "m_PieceDarkenContainer", oView.transform);
		oView.SetActive(true);
	}
}
