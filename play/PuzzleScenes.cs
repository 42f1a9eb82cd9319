using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The puzzle scene as the game's scene file holds it (the environment, the board's view parent, the Puzzle with
// its prefabs: score pop, HUD, hint glow), the level data of the map's chapters in its plainest form (a 4x4
// board of three kinds of piece) and the init scene's input tracker. Only the objects and fields the code reads.
public static class PuzzleScenes
{
	public static void Register()
	{
		EngineLoop.AddToScene("init", Init);
		EngineLoop.RegisterScene("puzzle", Puzzle);
		EngineLoop.RegisterResource("ScorePop", ScorePop);
		EngineLoop.RegisterResource("GameHUD", Hud);
		EngineLoop.RegisterResource("UIObjectiveBanner", Banner);
		EngineLoop.RegisterResource("WinLoseAnims/PostGameAnims", () => Scenes.Asset("PostGameAnims"));
		EngineLoop.RegisterResource("PuzzleAssistanceRes", Assistance);
		EngineLoop.RegisterResource("PuzzleLevelGameRes", GameRes);
		EngineLoop.RegisterResource("LastCall", () => Scenes.Obj("LastCall", "AnimationHelper m_DestroyOnComplete=true"));
		EngineLoop.RegisterResource("EndOfLevelBanner", () => Scenes.Obj("EndOfLevelBanner", "AnimationHelper m_DestroyOnComplete=true"));
		EngineLoop.RegisterResource("UIPrePostGame", RoundOver);
		EngineLoop.RegisterResource("UIOutOfMoves", OutOfMoves);
		EngineLoop.RegisterResource("UIPauseScreen", () => Popup("UIPauseScreen", "UIPanel", "pause resume", "pause retry", "pause quit"));
		EngineLoop.RegisterResource("UIQuitConfirm", QuitConfirm);
		EngineLoop.RegisterResource("PuzzleLine", Line);
		EngineLoop.RegisterResource("UIQuickFailBombDefusePurchase", () => Popup("UIQuickFailBombDefusePurchase", "UIQuickFailBombDefusePurchase", "QuickFailBombExtendPurchaseAccepted", "QuickFailBombExtendPurchaseDenied"));
		EngineLoop.AddToResource("UIGlobal", oGlobal => oGlobal.GetComponentInChildren<Camera>().orthographic = true);
		for (int i = 1; i <= 3; i++)
		{
			Level("Chapter" + i);
		}
		ScrollLevel();
	}

	// the init scene's input tracker and tweener; its main camera looks at the board flat on
	static void Init()
	{
		GameObject oGame = GameObject.Find("Game");
		Scenes.Obj(oGame.transform, "InputTracker", "InputTracker");
		Scenes.Obj(oGame.transform, "zTweener", "zTweener");
		oGame.transform.Find("Main Camera").GetComponent<Camera>().orthographic = true;
	}

	// a chapter's level data: its piece prefabs, its restaurant and tutorial dialog, and three 4x4 puzzles: ten
	// moves to score 100, the first with a tutorial step and score x3 add-ons; the second gives three moves to score 200 (chains of three
	// score 60, longer ones more); the third gives ten moves to score 1000 on a board with a chain booster, a piece bomb, a grease
	// bomb and a jello bomb; the second chapter's three (levels 4 to 6) hold an ice block and a conveyor belt, a key and its lock,
	// and a to-go box; the third chapter's first two (levels 7 and 8) hold jelly with a goal of six jellies, and two quick fail bombs
	public static void Level(string sFolder)
	{
		string sPath = "PuzzleSets/" + sFolder + "/";
		EngineLoop.RegisterResource(sPath + "CommonLevelSetRes", () =>
		{
			CommonLevelSetRes oCommon = (CommonLevelSetRes)Scenes.Asset("CommonLevelSetRes");
			oCommon.m_Prefabs = new GameObject[(int)CommonLevelSetRes.ePrefabTypes.JelloBomb + 1];
			foreach (CommonLevelSetRes.ePrefabTypes e in new[] { CommonLevelSetRes.ePrefabTypes.P1, CommonLevelSetRes.ePrefabTypes.P2, CommonLevelSetRes.ePrefabTypes.P3 })
			{
				oCommon.m_Prefabs[(int)e] = Scenes.Obj(e.ToString(), "PuzzlePiece m_Score=10");
			}
			oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.IceBlock1] = IceBlock();
			oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.Key] = Scenes.Obj("Key", "PuzzlePiece m_Score=10 m_MatchingType=custom");
			Scenes.Obj(oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.Key].transform, "KeyMod", "PuzzlePieceMod m_Type=Key");
			oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.ModPieceBomb] = PieceBomb("ModPieceBomb").gameObject;
			oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.QuickFailBomb] = QuickFailBomb();
			return oCommon;
		});
		EngineLoop.RegisterResource(sPath + "PuzzleSetRes", () =>
		{
			PuzzleLevelSetRes oSetRes = (PuzzleLevelSetRes)Scenes.Asset("PuzzleLevelSetRes");
			oSetRes.m_Restaurant = Scenes.Obj("Restaurant");
			oSetRes.m_FTUEInstructions = Tutorial();
			oSetRes.m_FTUEFinger = Scenes.Obj("FTUEFinger");
			return oSetRes;
		});
		for (int i = 1; i <= 3; i++)
		{
			int nLevel = i;
			EngineLoop.RegisterResource(sPath + "Puzzles/Puzzle_" + i.ToString("00"), () =>
			{
				PuzzleLevel oLevel = (PuzzleLevel)Scenes.Asset("PuzzleLevel");
				oLevel.m_Map = nLevel == 1 ? new[] { "A A A A", "A A A A", "A B A A", "A A A A" } : nLevel == 3 ? new[] { "A A A J", "D C D A", "A A A A", "P E E G" } : new[] { "A A A A", "A A A A", "A A A A", "A A A A" };
				oLevel.m_Moves = nLevel == 2 ? 3 : 10;
				oLevel.m_StarScores = nLevel == 2 ? new List<int> { 200, 400, 600 } : nLevel == 3 ? new List<int> { 1000, 2000, 3000 } : new List<int> { 100, 200, 300 };
				if (nLevel == 1 && sFolder == "Chapter2")
				{
					// the fourth level: an ice block over the two left spots of the top row, broken by one hit, three of a kind below it
					oLevel.m_Map = new[] { "A A A A", "D D D A", "A A A A", "A A A A" };
					// and a conveyor belt along the bottom row, left to right and round
					oLevel.m_Transports = new List<Transport> { new Transport { m_Type = Transport.eTypes.ConveyorBelt, m_Coordinates = new List<string> { "a3", "b3", "c3", "d3" } } };
					oLevel.m_IceBlocks = new List<PuzzleLevel.IceBlockData> { new PuzzleLevel.IceBlockData { m_TopLeft = "a0", m_BottomRight = "b0", m_HitsRequired = 1, m_IceBlock = PuzzleLevel.IceBlockData.eIceBlockTypes.IceBlock1 } };
				}
				else if (nLevel == 2 && sFolder == "Chapter2")
				{
					// the fifth level: a key (set "K") in the top left corner, two pieces from its lock (set "L")
					oLevel.m_Map = new[] { "K A L A", "A A A A", "A A A A", "A A A A" };
				}
				else if (nLevel == 3 && sFolder == "Chapter2")
				{
					// the sixth level: a to-go box (set "T") at the end of three of its kind, three hits to go
					oLevel.m_Map = new[] { "E E T A", "A A A A", "A A A A", "A A A A" };
				}
				else if (nLevel == 1 && sFolder == "Chapter3")
				{
					// the seventh level: jelly (set "Y") under three of a kind in the top and the bottom rows; its goal: the six jellies
					oLevel.m_Map = new[] { "Y Y Y A", "A A A A", "A A A A", "Y Y Y A" };
					oLevel.m_StarScores = new List<int> { 100, 200, 300 };
					PuzzleLevel.CollectibleRequirement.SubRequirement oJellies = new PuzzleLevel.CollectibleRequirement.SubRequirement { m_PieceSetID = "Y", m_Count = 6 };
					oLevel.m_Collectibles = new List<PuzzleLevel.CollectibleRequirement> { new PuzzleLevel.CollectibleRequirement { m_Type = PuzzleLevel.CollectibleRequirement.CTypes.Jelly, m_Requirements = new List<PuzzleLevel.CollectibleRequirement.SubRequirement> { oJellies } } };
				}
				else if (nLevel == 2 && sFolder == "Chapter3")
				{
					// the eighth level: two quick fail bombs (set "Q") in opposite corners, three moves each to go, in ten moves
					oLevel.m_Map = new[] { "Q A A A", "A A A A", "A A A A", "A A A Q" };
					oLevel.m_Moves = 10;
					oLevel.m_StarScores = new List<int> { 1000, 2000, 3000 };
				}
				else if (nLevel == 1)
				{
					oLevel.m_PieceAddOns = new List<PuzzleLevel.WeightedPieceModLimited> { new PuzzleLevel.WeightedPieceModLimited { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.ScoreX3, m_Percentage = 20, m_MaxOnBoard = 2 } };
					oLevel.m_FTUESteps = new List<PuzzleFTUESteps>
					{
						new PuzzleFTUESteps { m_Step = PuzzleFTUESteps.eSteps.infoOn, m_Text = "#FTUE_Match3" },
						new PuzzleFTUESteps { m_Step = PuzzleFTUESteps.eSteps.hintFTUE },
						new PuzzleFTUESteps { m_Step = PuzzleFTUESteps.eSteps.infoOff },
					};
				}
				oLevel.m_Fills = new List<FillerData> { new FillerData { m_Coordinates = new string[0], m_Fill = new string[0], m_FillLoop = new[] { "A" } } };
				return oLevel;
			});
		}
	}

	// an ice block: the block and the friend in it, its hit animation, the hits left label and its corner anchor
	static GameObject IceBlock()
	{
		GameObject oIce = Scenes.Obj("IceBlock1", "IceBlock");
		IceBlock oUI = oIce.GetComponent<IceBlock>();
		oUI.m_Block = Scenes.Obj(oIce.transform, "Block").transform;
		oUI.m_Character = Scenes.Obj(oIce.transform, "Character").transform;
		oUI.m_AnimationParent = Scenes.Obj(oIce.transform, "Anim", "Animation");
		oUI.m_HitsLabel = Scenes.Label(oIce.transform, "Hits");
		oUI.m_AnchorBottomLeft = Scenes.Obj(oIce.transform, "BottomLeft").transform;
		return oIce;
	}

	// the tutorial dialog: its instruction label and the chef beside it
	static GameObject Tutorial()
	{
		GameObject oDialog = Scenes.Obj("FTUEInstructions", "UITutorialDialog");
		UITutorialDialog oUI = oDialog.GetComponent<UITutorialDialog>();
		oUI.m_InstructionLabel = Scenes.Label(oDialog.transform, "Instruction");
		oUI.m_defaultZenneRixBuilder = Scenes.Obj(oDialog.transform, "Chef");
		oUI.m_defaultZenneRixBuilder.SetActive(false);
		return oDialog;
	}

	// the piece set "A" of the level maps: three kinds of piece, no mods
	static UnityEngine.Object GameRes()
	{
		PuzzlePieceSet oSet = new PuzzlePieceSet { m_ID = "A", m_BoardMods = new PuzzlePieceSet.BoardMods { m_Mods = new List<CommonLevelSetRes.ePrefabTypes>() }, m_PieceAddOns = new PuzzlePieceSet.WeightedPieceMod[0] };
		oSet.m_Pieces = new[] { CommonLevelSetRes.ePrefabTypes.P1, CommonLevelSetRes.ePrefabTypes.P2, CommonLevelSetRes.ePrefabTypes.P3 }
			.Select(e => new PuzzlePieceSet.WeightedPiece { m_PieceType = e }).ToArray();
		PuzzleLevelGameRes oGameRes = (PuzzleLevelGameRes)Scenes.Asset("PuzzleLevelGameRes");
		PuzzlePieceSet oBlocked = new PuzzlePieceSet { m_ID = "B", m_Inherit = "A", m_BoardMods = new PuzzlePieceSet.BoardMods { m_Block = 1, m_Mods = new List<CommonLevelSetRes.ePrefabTypes>() }, m_PieceAddOns = new PuzzlePieceSet.WeightedPieceMod[0] };
		oBlocked.m_Pieces = oSet.m_Pieces;
		// the third level's chain booster (set "C") between two pieces of its kind (set "D"), its line up and down
		PuzzlePieceSet oBooster = new PuzzlePieceSet { m_ID = "C", m_BoardMods = oSet.m_BoardMods, m_Pieces = new[] { new PuzzlePieceSet.WeightedPiece { m_PieceType = CommonLevelSetRes.ePrefabTypes.P1 } } };
		oBooster.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.ChainBooster1, m_Parameter = "U", m_Percentage = 100 } };
		PuzzlePieceSet oKind = new PuzzlePieceSet { m_ID = "D", m_BoardMods = oSet.m_BoardMods, m_Pieces = oBooster.m_Pieces, m_PieceAddOns = oSet.m_PieceAddOns };
		// and its grease bomb (set "G") in the far corner, two moves to go
		PuzzlePieceSet oGrease = new PuzzlePieceSet { m_ID = "G", m_BoardMods = oSet.m_BoardMods, m_Pieces = oSet.m_Pieces };
		oGrease.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.GreaseBomb, m_Parameter = "2", m_Percentage = 100 } };
		// and its piece bomb (set "P") beside two of its kind (set "E")
		PuzzlePieceSet oBombKind = new PuzzlePieceSet { m_ID = "E", m_BoardMods = oSet.m_BoardMods, m_Pieces = new[] { new PuzzlePieceSet.WeightedPiece { m_PieceType = CommonLevelSetRes.ePrefabTypes.P2 } }, m_PieceAddOns = oSet.m_PieceAddOns };
		PuzzlePieceSet oBomb = new PuzzlePieceSet { m_ID = "P", m_BoardMods = oSet.m_BoardMods, m_Pieces = oBombKind.m_Pieces };
		oBomb.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.PieceBomb, m_Percentage = 100 } };
		// and its jello bomb (set "J") in the other corner, two moves to go
		PuzzlePieceSet oJelloSet = new PuzzlePieceSet { m_ID = "J", m_BoardMods = oSet.m_BoardMods, m_Pieces = oBooster.m_Pieces };
		oJelloSet.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.JelloBomb, m_Parameter = "2", m_Percentage = 100 } };
		// the fifth level's key of lock group "a" (set "K") and a piece locked in that group (set "L")
		PuzzlePieceSet oKey = new PuzzlePieceSet { m_ID = "K", m_BoardMods = oSet.m_BoardMods, m_Pieces = new[] { new PuzzlePieceSet.WeightedPiece { m_PieceType = CommonLevelSetRes.ePrefabTypes.Key } } };
		oKey.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.KeyForLockGroup, m_Parameter = "a", m_Percentage = 100 } };
		PuzzlePieceSet oLock = new PuzzlePieceSet { m_ID = "L", m_BoardMods = oSet.m_BoardMods, m_Pieces = oBombKind.m_Pieces };
		oLock.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.LockAddOn, m_Parameter = "a", m_Percentage = 100 } };
		// the sixth level's to-go box: three hits to go
		PuzzlePieceSet oToGo = new PuzzlePieceSet { m_ID = "T", m_BoardMods = oSet.m_BoardMods, m_Pieces = oBombKind.m_Pieces };
		oToGo.m_PieceAddOns = new[] { new PuzzlePieceSet.WeightedPieceMod { m_ModType = PuzzlePieceSet.WeightedPieceMod.eMod.ToGoBox, m_Parameter = "3", m_Percentage = 100 } };
		oGameRes.m_Sets = new[] { oSet, oBlocked, oBooster, oKind, oGrease, oBombKind, oBomb, oJelloSet, oKey, oLock, oToGo };
		// the seventh level's jelly spots under pieces of one kind, and the eighth's quick fail bomb, three moves to go
		PuzzlePieceSet oQuickFail = new PuzzlePieceSet { m_ID = "Q", m_BoardMods = oSet.m_BoardMods, m_PieceAddOns = oSet.m_PieceAddOns };
		oQuickFail.m_Pieces = new[] { new PuzzlePieceSet.WeightedPiece { m_PieceType = CommonLevelSetRes.ePrefabTypes.QuickFailBomb, m_Params = "QF=3" } };
		PuzzlePieceSet oJelly = new PuzzlePieceSet { m_ID = "Y", m_BoardMods = new PuzzlePieceSet.BoardMods { m_Jelly = 1, m_Mods = new List<CommonLevelSetRes.ePrefabTypes>() }, m_Pieces = oBooster.m_Pieces, m_PieceAddOns = oSet.m_PieceAddOns };
		oGameRes.m_Sets = oGameRes.m_Sets.Concat(new[] { oQuickFail, oJelly }).ToArray();
		oGameRes.m_Jellies = new[] { Scenes.Obj("Jelly", "PuzzleBoardMod") };
		oGameRes.m_Blockers = new[] { Scenes.Obj("Block", "PuzzleBoardMod"), Scenes.Obj("SteelBlock", "PuzzleBoardMod m_DieMode=SteelHitFX") };
		foreach (GameObject oBlocker in oGameRes.m_Blockers.Concat(oGameRes.m_Jellies))
		{
			oBlocker.GetComponent<PuzzleBoardMod>().m_DestroyFX = Scenes.Obj(oBlocker.name + "FX", "ParticlePop");
		}
		oGameRes.m_LongChainBonus.m_MinChain = 10;
		oGameRes.m_ConveyorBelts = new[] { "Straight", "Left", "UTurn", "Right" }.Select(ConveyorBelt).ToArray();
		oGameRes.m_Portals = new[] { Scenes.Obj("PortalIn"), Scenes.Obj("PortalOut") };
		oGameRes.m_PieceAddOns = new PuzzlePieceMod[(int)PuzzlePieceSet.WeightedPieceMod.eMod.JelloBomb + 1];
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.ScoreX3] = Scenes.Obj("ScoreX3", "PuzzlePieceMod m_Type=times3").GetComponent<PuzzlePieceMod>();
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.ChainBooster1] = ChainBooster();
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.KeyForLockGroup] = Scenes.Obj("KeyForLockGroup", "PuzzlePieceMod m_Type=LockGroup", "LockGroup").GetComponent<PuzzlePieceMod>();
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.LockAddOn] = Scenes.Obj("LockAddOn", "PuzzlePieceMod m_Type=LockAddOn", "LockGroup").GetComponent<PuzzlePieceMod>();
		GameObject oGreaseBomb = Scenes.Obj("GreaseBomb", "PuzzlePieceMod m_Type=GreaseBomb", "GreaseBomb");
		Scenes.Set(oGreaseBomb, "GreaseBomb", "m_NumberLabel", Scenes.Label(oGreaseBomb.transform, "Number"));
		Scenes.Set(oGreaseBomb, "GreaseBomb", "m_IntenseFXChild", Scenes.Obj(oGreaseBomb.transform, "IntenseFX"));
		Scenes.Set(oGreaseBomb, "GreaseBomb", "m_StartFXChild", Scenes.Obj(oGreaseBomb.transform, "StartFX"));
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.GreaseBomb] = oGreaseBomb.GetComponent<PuzzlePieceMod>();
		oGameRes.m_Special = new[] { Scenes.Obj("Fire", "PuzzleBoardMod"), Scenes.Obj("PendingJello", "PuzzleBoardMod") };
		GameObject oJelloBomb = Scenes.Obj("JelloBomb", "PuzzlePieceMod m_Type=JelloBomb", "JelloBomb");
		Scenes.Set(oJelloBomb, "JelloBomb", "m_CountdownLabel", Scenes.Label(oJelloBomb.transform, "Countdown"));
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.JelloBomb] = oJelloBomb.GetComponent<PuzzlePieceMod>();
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.Jello] = Scenes.Obj("Jello", "PuzzlePieceMod m_Type=Jello", "Jello").GetComponent<PuzzlePieceMod>();
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.PieceBomb] = PieceBomb("PieceBomb");
		BoilingPot(oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.PieceBomb].transform);
		GameObject oToGoBox = Scenes.Obj("ToGoBox", "PuzzlePieceMod m_Type=ToGoBox", "ToGoBox");
		Scenes.Set(oToGoBox, "ToGoBox", "m_HitCountLabel", Scenes.Label(oToGoBox.transform, "Hits"));
		Scenes.Set(oToGoBox, "ToGoBox", "m_DisplayPuzzlePieceMarker", Scenes.Obj(oToGoBox.transform, "Marker").transform);
		oGameRes.m_PieceAddOns[(int)PuzzlePieceSet.WeightedPieceMod.eMod.ToGoBox] = oToGoBox.GetComponent<PuzzlePieceMod>();
		oGameRes.m_GlobalLogic.m_SpecialPieceLogic.Add(new GlobalLogic.SpecialPieceLogic { m_ID = "PieceBomb", m_Types = new List<PuzzlePieceMod.eTypes> { PuzzlePieceMod.eTypes.PieceBomb }, m_PieceScore = 100, m_TriggerOnChainHit = eTriggerType.post });
		oGameRes.m_GlobalLogic.m_SpecialPieceLogic.Add(new GlobalLogic.SpecialPieceLogic { m_ID = "ChainBooster", m_Types = new List<PuzzlePieceMod.eTypes> { PuzzlePieceMod.eTypes.ChainBoost1Line }, m_PieceScore = 100, m_TriggerOnChainHit = eTriggerType.post, m_TriggerOnDirectHit = eTriggerType.post });
		return oGameRes;
	}

	// a quick fail bomb: a piece that matches any other, its countdown label, warning flash, bomb and detonation effect
	static GameObject QuickFailBomb()
	{
		GameObject oBomb = Scenes.Obj("QuickFailBomb", "PuzzlePiece m_Score=10 m_MatchingType=multimatching", "QuickFailBomb");
		QuickFailBomb oUI = oBomb.GetComponent<QuickFailBomb>();
		oUI.m_CountdownLabel = Scenes.Label(oBomb.transform, "Countdown");
		oUI.m_WarningFlashFX = Scenes.Obj(oBomb.transform, "WarningFX");
		oUI.m_QuickFailPiece = Scenes.Obj(oBomb.transform, "Bomb");
		oUI.m_DetonateFXPrefab = Scenes.Obj("DetonateFX");
		return oBomb;
	}

	// a piece bomb: its mod, its selected animation and the zap it sends to each piece of its kind
	static PuzzlePieceMod PieceBomb(string sName)
	{
		GameObject oPieceBomb = Scenes.Obj(sName, "PuzzlePieceMod m_Type=PieceBomb", "PieceBomb");
		Scenes.Set(oPieceBomb, "PieceBomb", "m_SelectedAnim", Scenes.Obj(oPieceBomb.transform, "Selected", "Animation").GetComponent<Animation>());
		Scenes.Set(oPieceBomb, "PieceBomb", "m_ZapFXPrefab", Scenes.Obj("Zap"));
		return oPieceBomb.GetComponent<PuzzlePieceMod>();
	}

	// the piece bomb's boiling pot: its idle and selected animations and effects
	static void BoilingPot(Transform tParent)
	{
		GameObject oPot = Scenes.Obj(tParent, "BoilingPot", "Animation", "BoilingPot m_Idle=Idle m_SelectedAnim=Boil");
		foreach (string sClip in new[] { "Idle", "Boil" })
		{
			oPot.GetComponent<Animation>().AddClip(new AnimationClip { name = sClip, length = 1f, wrapMode = WrapMode.Loop }, sClip);
		}
		Scenes.Set(oPot, "BoilingPot", "fxIdle", Scenes.Obj(oPot.transform, "IdleFX"));
		Scenes.Set(oPot, "BoilingPot", "fxActive", Scenes.Obj(oPot.transform, "ActiveFX"));
	}

	// a conveyor belt's piece: its scrolling surface and its running animation
	static GameObject ConveyorBelt(string sName)
	{
		GameObject oBelt = Scenes.Obj("ConveyorBelt" + sName, "ConveyorBelt");
		ConveyorBelt oUI = oBelt.GetComponent<ConveyorBelt>();
		oUI.scrollingElement = Scenes.Obj(oBelt.transform, "Surface", "MeshRenderer", "scrolling_uvs").GetComponent<scrolling_uvs>();
		oUI.scrollingElement.enabled = false;
		oUI.m_ScrollingUVs = new[] { oUI.scrollingElement };
		Animation oAnim = Scenes.Obj(oBelt.transform, "Rollers", "Animation").GetComponent<Animation>();
		oAnim.clip = new AnimationClip { name = "Roll", length = 1f, wrapMode = WrapMode.Loop };
		oUI.m_Animations = new[] { oAnim };
		return oBelt;
	}

	// a chain booster: its mod, its selected animation, the line preview and the pooled line it shoots when set off
	static PuzzlePieceMod ChainBooster()
	{
		GameObject oBooster = Scenes.Obj("ChainBooster1", "PuzzlePieceMod m_Type=ChainBoost1Line", "ChainBooster");
		ChainBooster oUI = oBooster.GetComponent<ChainBooster>();
		oUI.m_SelectedAnim = Scenes.Obj(oBooster.transform, "Selected", "Animation").GetComponent<Animation>();
		oUI.m_EnableBeforeDestruction = new GameObject[0];
		oUI.m_Directions = new List<int> { 0, 180 };
		oUI.m_PreviewFX = Scenes.Obj("ChainPreview");
		oUI.m_ActivateFX = Scenes.Obj("ChainActivate", "ZPoolObject", "Animation", "ChainBoosterActivateFX");
		ChainBoosterActivateFX oFX = oUI.m_ActivateFX.GetComponent<ChainBoosterActivateFX>();
		oFX.m_SilverwareChild = Scenes.Obj(oUI.m_ActivateFX.transform, "Silverware").transform;
		oFX.m_BlurChild = Scenes.Obj(oUI.m_ActivateFX.transform, "Blur").transform;
		return oBooster.GetComponent<PuzzlePieceMod>();
	}

	static UnityEngine.Object Assistance()
	{
		PuzzleAssistanceRes oRes = (PuzzleAssistanceRes)Scenes.Asset("PuzzleAssistanceRes");
		oRes.m_Data.m_MovesRatio = new AnimationCurve();
		oRes.m_Data.m_ProjectedCompletion = new AnimationCurve();
		oRes.m_Data.m_LongCycle = new AnimationCurve();
		oRes.m_Data.m_EnduranceLimit = new AnimationCurve();
		return oRes;
	}

	// a score pop: its label, tweens and particle pop
	static UnityEngine.Object ScorePop()
	{
		GameObject oPop = Scenes.Obj("ScorePop", "TweenPosition", "TweenScale");
		UIScorePop oUI = oPop.AddComponent<UIScorePop>();
		oUI.m_ScoreLabel = Scenes.Label(oPop.transform, "Label");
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

	// the objective banner: the goal's number beside its icon; it slides in and out and is gone
	static UnityEngine.Object Banner()
	{
		GameObject oBanner = Scenes.Obj("UIObjectiveBanner", "UIObjectiveBanner");
		UIObjectiveBanner oUI = oBanner.GetComponent<UIObjectiveBanner>();
		oUI.m_Quantity = Scenes.Label(oBanner.transform, "Quantity");
		oUI.m_IconAnchor = Scenes.Obj(oBanner.transform, "IconAnchor").transform;
		oUI.m_PrefabScore = Scenes.Obj(oBanner.transform, "ScoreIcon");
		Scenes.Obj(oBanner.transform, "SlideIn", "TweenPosition duration=0.5");
		TweenPosition oOut = Scenes.Obj(oBanner.transform, "SlideOut", "TweenPosition duration=3").GetComponent<TweenPosition>();
		EventDelegate.Set(oOut.onFinished, oUI.KillSelf);
		return oBanner;
	}

	// the HUD: the labels and anchors the puzzle's HUD code reads
	static UnityEngine.Object Hud()
	{
		GameObject oHud = Scenes.Obj("GameHUD");
		UIGameHUD oUI = oHud.AddComponent<UIGameHUD>();
		oUI.m_Score = Scenes.Label(oHud.transform, "Score");
		oUI.m_Moves = Scenes.Label(oHud.transform, "Moves");
		oUI.m_MovesDesc = Scenes.Label(oHud.transform, "MovesDesc");
		oUI.m_StarMeter = Scenes.Obj(oHud.transform, "StarMeter", "UISlider").GetComponent<UISlider>();
		GameObject oGoal = Scenes.Obj(oHud.transform, "Goal");
		Scenes.Obj(oGoal.transform, "GoalLabel", "UILabel");
		// and the goals of a level of collectibles: a place for each, the count shown beside its icon
		GameObject oCollectibles = Scenes.Obj(oHud.transform, "Collectibles");
		Scenes.Obj(oCollectibles.transform, "Place1");
		oCollectibles.SetActive(false);
		oUI.m_Goals = new[] { oGoal, oCollectibles };
		UICollectible oCollectible = Scenes.Obj("UICollectible", "UICollectible").GetComponent<UICollectible>();
		oCollectible.m_Label = Scenes.Label(oCollectible.transform, "Collected");
		oCollectible.m_Icon = Scenes.Obj(oCollectible.transform, "Icon").transform;
		oUI.m_CollectiblePrefab = oCollectible;
		oUI.m_StarMarkers = new[] { Marker(oHud.transform, "Star1"), Marker(oHud.transform, "Star2"), Marker(oHud.transform, "Star3") };
		oUI.m_QuestMarker = Marker(oHud.transform, "QuestMarker");
		oUI.m_MovesBoughtFX = Scenes.Obj(oHud.transform, "MovesBoughtFX");
		Scenes.Obj(oHud.transform, "Pause", "UIButtonZ m_ClickCommand=pause");
		foreach (string s in new[] { "m_LowerLeft", "m_LowerCenter", "m_LowerRight", "m_TopHUDBottomLeft", "m_AnchorPuzzleTop", "m_AnchorOutOfMovesDisplay", "m_MovesTimerTarget", "m_ObjectiveTarget" })
		{
			Scenes.Set(oUI, s, Scenes.Obj(oHud.transform, s).transform);
		}
		return oHud;
	}

	// the selection's line: its segment, diagonal and spot prefabs, the selection effect and animation
	static UnityEngine.Object Line()
	{
		GameObject oLine = Scenes.Obj("PuzzleLine", "PuzzleLine");
		PuzzleLine oUI = oLine.GetComponent<PuzzleLine>();
		oUI.m_Line = Scenes.Obj("Line", "PuzzleLinePooled");
		oUI.m_Diagonal = Scenes.Obj("Diagonal", "PuzzleLinePooled");
		oUI.m_Spot = Scenes.Obj("Spot", "ZPooledGameObject");
		oUI.m_SelectedFX = Scenes.Obj("SelectedFX", "ParticlePop");
		oUI.m_LoopReadyFX = Scenes.Obj("LoopReadyFX");
		oUI.m_SelectAnim = new AnimationClip { name = "Select", length = 0.3f };
		return oLine;
	}

	// a popup with its buttons
	internal static GameObject Popup(string sName, string sClass, params string[] aCommands)
	{
		GameObject oPopup = Scenes.Obj(sName, sClass);
		foreach (string sCommand in aCommands)
		{
			Scenes.Obj(oPopup.transform, sCommand, "UIButtonZ").GetComponent<UIButtonZ>().m_ClickCommand = sCommand;
		}
		return oPopup;
	}

	// the round's pre/post game popup: its pregame, success and fail (with the lives left) parts, the score and the three stars
	static UnityEngine.Object RoundOver()
	{
		GameObject oPopup = Popup("UIPrePostGame", "UIPrePostGame", "play", "next", "retry");
		UIPrePostGame oUI = oPopup.GetComponent<UIPrePostGame>();
		Transform t = oPopup.transform;
		oUI.m_PreGame = Scenes.Obj(t, "PreGame");
		Scenes.Obj(oUI.m_PreGame.transform, "cancel", "UIButtonZ m_ClickCommand=cancel");
		oUI.m_PlayButtonCollider = t.Find("play").gameObject.AddComponent<BoxCollider>();
		oUI.m_Success = Scenes.Obj(t, "Success");
		oUI.m_Fail = Scenes.Obj(t, "Fail");
		Scenes.Obj(oUI.m_Fail.transform, "Lives", "UILabel", "UIConnector m_ProcessType=LivesCountUpdated m_UpdateRate=0.5");
		oUI.m_scoreLabel = Scenes.Label(t, "Score");
		oUI.m_Stars = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			oUI.m_Stars[i] = Scenes.Obj(t, "Star" + (i + 1)).transform;
			Scenes.Obj(oUI.m_Stars[i], "Off");
		}
		oUI.m_StarPrefab = Scenes.Obj("StarOn");
		oUI.m_SnapAnytimeButton = Scenes.Obj(t, "SnapAnytime");
		oUI.m_Powerups = new Transform[0];
		return oPopup;
	}

	// out of moves: its title, the buy moves button with cost and quantity, and the quit button
	static UnityEngine.Object OutOfMoves()
	{
		GameObject oPopup = Popup("UIOutOfMoves", "UIOutOfMoves", "OutOfMovesPlayOn", "OutOfMovesQuit");
		UIOutOfMoves oUI = oPopup.GetComponent<UIOutOfMoves>();
		Transform t = oPopup.transform;
		oUI.m_Title = Scenes.Label(t, "Title");
		oUI.m_CollectibleLocators = new Transform[0];
		oUI.m_BuyMovesButtonGroup = new UIOutOfMoves.ButtonGroup { m_GameObject = Scenes.Obj(t, "BuyMoves") };
		oUI.m_BuyMovesButtonGroup.m_BuyButtonNormal = new UIOutOfMoves.ButtonGroup.ButtonData { m_GameObject = oUI.m_BuyMovesButtonGroup.m_GameObject };
		oUI.m_BuyMovesButtonGroup.m_BuyButtonNormal.m_CostLabel = Scenes.Label(oUI.m_BuyMovesButtonGroup.m_GameObject.transform, "Cost");
		oUI.m_BuyMovesButtonGroup.m_BuyButtonNormal.m_QuantityLabel = Scenes.Label(oUI.m_BuyMovesButtonGroup.m_GameObject.transform, "Quantity");
		return oPopup;
	}

	static UnityEngine.Object QuitConfirm()
	{
		GameObject oPopup = Popup("UIQuitConfirm", "UIQuitConfirmScreen", "quit confirm", "quit cancel");
		oPopup.GetComponent<UIQuitConfirmScreen>().m_TitleLabel = Scenes.Label(oPopup.transform, "Title");
		return oPopup;
	}

	// a star marker on the score meter: its effect shows when the score reaches it
	static GameObject Marker(Transform tHud, string sName)
	{
		GameObject oMarker = Scenes.Obj(tHud, sName, "UIMeterMarker");
		GameObject oVX = Scenes.Obj(oMarker.transform, "ActivateVX");
		oVX.SetActive(false);
		oMarker.GetComponent<UIMeterMarker>().m_ActivateVX = oVX;
		return oMarker;
	}

	// the puzzle scene: its stage (that lifts the screen wipe), the environment, the board under its view parent with its hint glow, the Puzzle
	public static void Puzzle()
	{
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
		Scenes.Obj("Stage", "StageSet m_NextState=map");
		GameObject oParent = Scenes.Obj("PuzzleViewParent");
		GameObject oView = Scenes.Obj(oParent.transform, "PuzzleView");
		oView.SetActive(false);
		GameObject oHint = Scenes.Obj(oView.transform, "Hint", "ZPoolObject");
		oHint.SetActive(false);
		GameObject oPuzzle = Scenes.Obj(oView.transform, "Puzzle", "PuzzleView", "Puzzle m_UI.m_ScorePopup=ScorePop m_UI.m_ScorePopupLQ=ScorePop m_UI.m_GameHUD=GameHUD m_UI.m_Objective=UIObjectiveBanner"
			+ " m_UI.m_LastCallLabel=LastCall m_UI.m_EndOfLevelBanner=EndOfLevelBanner m_UI.m_RoundOver=UIPrePostGame m_UI.m_RetryPregame=UIPrePostGame m_UI.m_Fail=UIPrePostGame"
			+ " m_UI.m_OutOfMoves_Control=UIOutOfMoves m_UI.m_PauseScreen=UIPauseScreen m_UI.m_QuitConfirm=UIQuitConfirm m_UI.m_PuzzleLine=PuzzleLine");
		Scenes.Set(oPuzzle, "Puzzle", "m_HintPrefab", oHint);
		Scenes.Set(oPuzzle, "Puzzle", "m_HintTransform", oView.transform);
		Scenes.Set(oPuzzle, "Puzzle", "m_PieceDarken", Scenes.Obj(oView.transform, "Darken"));
		Scenes.Set(oPuzzle, "Puzzle", "m_PieceDarkenContainer", oView.transform);
		Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_QuickFailBombDefusePurchasePrefab", "UIQuickFailBombDefusePurchase");
		Scenes.Set(oPuzzle, "Puzzle", "m_PieceBombTargetFloatAnimClip", new AnimationClip { name = "PieceBombFloat", length = 0.5f });
		oView.SetActive(true);
	}

	// the third chapter's third level (level 9): a board of eight rows under a view of four, that starts on its
	// lower half; jelly (set "Z") under three of a kind in its bottom row and in the top corner, the four the goal;
	// when no jelly is left in view the view scrolls to the half that has some. Fifteen moves. The game's remaining-moves
	// bonus (every level's): a win with moves left puts a doggy bag on a piece, which goes off at the round's end
	static void ScrollLevel()
	{
		EngineLoop.AddToResource<PuzzleLevel>("PuzzleSets/Chapter3/Puzzles/Puzzle_03", oLevel =>
		{
			oLevel.m_Map = new[] { "Z A A A", "A A A A", "A A A A", "A A A A", "A A A A", "A A A A", "A A A A", "Z Z Z A" };
			oLevel.m_ViewWidth = 4;
			oLevel.m_ViewHeight = 4;
			oLevel.m_ViewControl = new ViewControlDataSet { m_Data = new List<PuzzleViewData>
			{
				new PuzzleViewData { m_Trigger = PuzzleViewData.eTriggerType.custom, m_Location = "bottomleft", m_Speed = 0f },
				new PuzzleViewData { m_Trigger = PuzzleViewData.eTriggerType.puzzle_objective, m_Persistent = true },
			} };
			oLevel.m_Moves = 15;
			oLevel.m_StarScores = new List<int> { 100, 500, 1000 };
			PuzzleLevel.CollectibleRequirement.SubRequirement oJellies = new PuzzleLevel.CollectibleRequirement.SubRequirement { m_PieceSetID = "Z", m_Count = 4 };
			oLevel.m_Collectibles = new List<PuzzleLevel.CollectibleRequirement> { new PuzzleLevel.CollectibleRequirement { m_Type = PuzzleLevel.CollectibleRequirement.CTypes.Jelly, m_Requirements = new List<PuzzleLevel.CollectibleRequirement.SubRequirement> { oJellies } } };
		});
		EngineLoop.AddToResource<PuzzleLevelGameRes>("PuzzleLevelGameRes", oGameRes =>
		{
			PuzzlePieceSet oJelly = new PuzzlePieceSet { m_ID = "Z", m_BoardMods = new PuzzlePieceSet.BoardMods { m_Jelly = 1, m_Mods = new List<CommonLevelSetRes.ePrefabTypes>() }, m_PieceAddOns = new PuzzlePieceSet.WeightedPieceMod[0] };
			oJelly.m_Pieces = new[] { new PuzzlePieceSet.WeightedPiece { m_PieceType = CommonLevelSetRes.ePrefabTypes.P1 } };
			oGameRes.m_Sets = oGameRes.m_Sets.Concat(new[] { oJelly }).ToArray();
			// the doggy bag: a mod that a move left puts on a piece, which goes off at the round's end and takes its neighbours
			oGameRes.m_PieceAddOns = oGameRes.m_PieceAddOns.Concat(new[] { Scenes.Obj("DoggyBag", "PuzzlePieceMod m_Type=DoggyBag").GetComponent<PuzzlePieceMod>() }).ToArray();
			oGameRes.m_GlobalLogic.m_RemainingMovesBonus.m_DoggyBag = new GlobalLogic.SpecialPieceLogic.RemainingMovesBonus { m_Type = PuzzlePieceMod.eTypes.DoggyBag, m_Chance = 1 };
			oGameRes.m_GlobalLogic.m_SpecialPieceLogic.Add(new GlobalLogic.SpecialPieceLogic { m_ID = "DoggyBag", m_Types = new List<PuzzlePieceMod.eTypes> { PuzzlePieceMod.eTypes.DoggyBag }, m_PieceScore = 100, m_TriggerOnEndOfRound = true });
		});
	}
}
