using System;
using System.Collections.Generic;
using UnityEngine;

// The map as the game's map scene and prefabs hold it: the Map's serialized fields, each chapter's map wall
// with its node points, the level node, the map HUD and the lives popup, with only the children the code
// looks up or binds. No art.
public static class MapScenes
{
	public const int NODES_PER_WALL = 3;

	public static void Register()
	{
		EngineLoop.AddToScene("init", Chapters);
		EngineLoop.AddToScene("init", Rewards);
		EngineLoop.AddToScene("map", Map);
		EngineLoop.RegisterResource("MapButton", Node);
		EngineLoop.RegisterResource("UIMapHUD", Hud);
		EngineLoop.RegisterResource("UINoMoreLivesPopup", LivesPopup);
		EngineLoop.RegisterResource("MapTreasureChest", Chest);
		EngineLoop.RegisterResource("UITreasurePopup", TreasurePopup);
		EngineLoop.RegisterResource("UILoginRewards", LoginPopup);
		EngineLoop.RegisterResource("UIDailyReward", DailyReward);
		EngineLoop.RegisterResource("UIMapNavigationPopup", NavigationPopup);
		EngineLoop.RegisterResource("UIMapNavigationChapterItem", ChapterItem);
		EngineLoop.RegisterResource("UIScratcherPopup", ScratcherPopup);
		EngineLoop.RegisterResource("UIScratcherNode", ScratcherNode);
		EngineLoop.RegisterResource("ScratcherRewards/ScratcherRewardsRes", ScratcherRes);
		EngineLoop.RegisterResource("GiftDisplay/GiftDisplayRes", () => Scenes.Asset("GiftDisplayRes"));
		EngineLoop.RegisterResource("TutorialDialog", Tutorial);
		EngineLoop.RegisterResource("AnimateToTarget", AnimateToTarget);
		for (int i = 1; i <= 4; i++)
		{
			int nChapter = i;
			EngineLoop.RegisterResource("Maps/Chapter" + i, () => Wall(nChapter));
		}
	}

	// this build's own game config (the game's comes from its server): the 7 days of login rewards and their chest,
	// a map reward at level 1, scratchers once two levels are passed; the managers of rewards and network time under Game
	static void Rewards()
	{
		Transform tGame = GameObject.Find("Game").transform;
		GameConfig oConfig = tGame.GetComponentInChildren<GameConfig>();
		var oValues = new List<string[]> { new[] { "Game DailyReturnBonusMinLevel", "0" }, new[] { "DailyReward Chest 1", "1,PowerupSpatula" },
			new[] { "Game ScratchersMinLevel", "2" }, new[] { "MapRewardGifts 1", "50,Coins" } };
		for (int i = 1; i <= 7; i++)
		{
			oValues.Add(new[] { "DailyReward Day " + i, (i * 10) + ",Coins" });
		}
		foreach (string[] aValue in oValues)
		{
			oConfig.m_FirstBootConfigs.Add(new GameConfig.FBConfigs { m_Parameter = aValue[0], m_Value = aValue[1], m_Qualification = "" });
		}
		Scenes.Obj(tGame, "NetworkTime", "NetworkTime");
		Scenes.Obj(tGame, "MapRewards", "MapRewards");
		Scenes.Obj(tGame, "LoginRewards", "LoginRewards");
		GameObject oScratchers = Scenes.Obj(tGame, "ScratcherRewards", "ScratcherRewards");
		Scenes.Set(oScratchers, "ScratcherRewards", "m_JSON_TierRewards", "{\"Epic\":[{\"Gift\":\"Coins\",\"PackQuantity\":300,\"GiftParameter\":0}],"
			+ "\"Rare\":[{\"Gift\":\"Coins\",\"PackQuantity\":100,\"GiftParameter\":0}],\"Common\":[{\"Gift\":\"Coins\",\"PackQuantity\":20,\"GiftParameter\":0}]}");
	}

	// the chapters of the Game's PuzzleLevelGame asset, when no level data put them there: four of three puzzles, the third with its quests
	static void Chapters()
	{
		Game oGame = GameObject.Find("Game").GetComponent<Game>();
		if (oGame.m_PuzzleLevelGame == null || oGame.m_PuzzleLevelGame.m_Chapters.Count > 0)
		{
			return;
		}
		for (int i = 1; i <= 4; i++)
		{
			PuzzleLevelSet oChapter = new PuzzleLevelSet { m_ChapterName = "Chapter" + i, m_PuzzleCount = 3, m_Quests = i == 3, m_MapResource = "Maps/Chapter" + i };
			oChapter.m_ResourceFolders = new List<PuzzleLevelSet.ResourceFolder> { new PuzzleLevelSet.ResourceFolder { m_Folder = "Chapter" + i, m_Qualification = "" } };
			oGame.m_PuzzleLevelGame.m_Chapters.Add(oChapter);
		}
	}

	// the map scene's Map: its prefabs by name
	static void Map()
	{
		GameObject oMap = GameObject.Find("Map");
		Scenes.Set(oMap, "Map", "m_UI.m_MapButton", Resources.Load("MapButton") as GameObject);
		Scenes.Set(oMap, "Map", "m_UI.m_MapHUD", "UIMapHUD");
		Scenes.Set(oMap, "Map", "m_UI.m_OutOfLives", "UINoMoreLivesPopup");
		Scenes.Set(oMap, "Map", "m_UI.m_TreasureChestLeft", "MapTreasureChest");
		Scenes.Set(oMap, "Map", "m_UI.m_TreasurePopup", "UITreasurePopup");
		Scenes.Set(oMap, "Map", "m_UI.m_LoginRewards", "UILoginRewards");
		Scenes.Set(oMap, "Map", "m_UI.m_MapNavigation", "UIMapNavigationPopup");
		Scenes.Set(oMap, "Map", "m_UI.m_DailyScratcherPopup", "UIScratcherPopup");
		Scenes.Set(oMap, "Map", "m_UI.m_Pregame", "UIPrePostGame");
		Scenes.Set(oMap, "Map", "m_UI.m_QuestPopup", "UIPrePostQuest");

		// the tutorial dialog that the scratchers' tutorial shows (its steps and its last one): a tap dismisses it;
		// the animation that carries a scratcher's reward to its place
		UIGlobal oGlobal = UIGlobal.instance;
		if (oGlobal != null && oGlobal.m_UI.scratchersFTUEPrefab == null)
		{
			oGlobal.m_UI.ftuePrefab = oGlobal.m_UI.scratchersFTUEPrefab = Resources.Load("TutorialDialog") as GameObject;
			oGlobal.m_UI.m_AnimateToTarget = Resources.Load("AnimateToTarget") as GameObject;
		}

		// this build's own lives products (the game's are in a scene file that isn't here); Awake reads them
		CoinPurchaseProducts oProducts = CoinPurchaseProducts.instance;
		if (oProducts != null && oProducts.getProduct("refilllives") == null)
		{
			oProducts.m_Products.Add(CoinScenes.CoinProduct("refilllives", 90, 5));
			oProducts.m_Products.Add(CoinScenes.CoinProduct("goldenheart_1", 100, 24));
			oProducts.SendMessage("Awake");
		}
	}

	// the out of lives popup: the lives count and timer labels, its buttons
	static GameObject LivesPopup()
	{
		GameObject oPopup = Scenes.Obj("UINoMoreLivesPopup", "UINoMoreLivesPopup");
		Transform t = oPopup.transform;
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "m_CurLives", Scenes.Label(t, "CurLives"));
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "m_LivesFullTimerLabel", Scenes.Label(t, "LivesFullTimer"));
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "livesTimer", Scenes.Obj(t, "LivesTimer"));
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "cancelButton", Button(t, "cancel lives"));
		foreach (string sCommand in new[] { "buy lives", "confirmBuyGoldenHeart_1", "ask friend", "photoLife" })
		{
			Button(t, sCommand);
		}
		return oPopup;
	}

	// a button whose click command may hold spaces
	static UIButtonZ Button(Transform tParent, string sCommand)
	{
		UIButtonZ oButton = Scenes.Obj(tParent, sCommand, "UIButtonZ").GetComponent<UIButtonZ>();
		oButton.m_ClickCommand = sCommand;
		return oButton;
	}

	// a chapter's wall: the node points in a column on screen, the chef, and a treasure chest at the chapter's first level
	static GameObject Wall(int nChapter)
	{
		GameObject oWall = Scenes.Obj("MapWall", "MapWall");
		Scenes.Obj(oWall.transform, "TreasureChest", "UIMapRewardBuilder m_Left=true m_Level=" + ((nChapter - 1) * NODES_PER_WALL + 1));
		GameObject oPoints = Scenes.Obj(oWall.transform, "MapPoints");
		for (int i = 0; i < NODES_PER_WALL; i++)
		{
			Scenes.Obj(oPoints.transform, "Point" + i).transform.localPosition = new Vector3(0f, i - 1f, 10f);
		}
		Scenes.Set(oWall, "MapWall", "m_MapPoints", oPoints.transform);
		Scenes.Set(oWall, "MapWall", "m_MainChef", Scenes.Obj(oWall.transform, "MainChef"));
		return oWall;
	}

	// a level node: its stars, lock, number and button
	static GameObject Node()
	{
		GameObject oNode = Scenes.Obj("MapButton", "UIFacebookFriend", "MapNode");
		Transform t = oNode.transform;
		List<GameObject> oStars = new List<GameObject>();
		for (int i = 1; i <= 3; i++)
		{
			oStars.Add(Scenes.Obj(t, "Star" + i));
		}
		Scenes.Set(oNode, "MapNode", "m_Stars", oStars);
		Scenes.Set(oNode, "MapNode", "m_Lock", Scenes.Obj(t, "Lock"));
		Scenes.Set(oNode, "MapNode", "m_LevelNumber", Scenes.Label(t, "LevelNumber"));
		Scenes.Set(oNode, "MapNode", "m_ButtonZ", Scenes.Obj(t, "Button", "UIButtonZ m_ClickCommand=mapnode", "BoxCollider").GetComponent("UIButtonZ"));
		Scenes.Set(oNode, "MapNode", "childRoot", Scenes.Obj(t, "ChildRoot"));
		return oNode;
	}

	// the map HUD: the scratcher and login reward buttons it switches, the chapter navigation button, the coins and lives shown
	static GameObject Hud()
	{
		GameObject oHud = Scenes.Obj("UIMapHUD", "UIMapHUD");
		Transform t = oHud.transform;
		Scenes.Set(oHud, "UIMapHUD", "m_ScratcherGiftBoxPanel", Scenes.Obj(t, "ScratcherGiftBox", "UIPanel").GetComponent("UIPanel"));
		GameObject oScratchers = Scenes.Obj(t, "Scratchers");
		Scenes.Set(oHud, "UIMapHUD", "m_ParentScratchersButton", oScratchers);
		Scenes.Set(oHud, "UIMapHUD", "m_ActiveScratcherButton", Button(oScratchers.transform, "dailyscratcher").gameObject);
		Scenes.Set(oHud, "UIMapHUD", "m_LoginRewardsButton", Button(t, "loginrewards").gameObject);
		foreach (string sShown in new[] { "CoinBalance", "LivesCountUpdated" })
		{
			GameObject oLabel = Scenes.Obj(t, sShown, "UILabel", "UIConnector m_UpdateRate=2 m_ProcessType=" + sShown);
			Scenes.Set(oLabel, "UIConnector", "m_Component", oLabel.GetComponent<UILabel>());
		}
		GameObject oNavigation = Scenes.Obj(t, "MapNavigation", "UIMapNavigationButton");
		Scenes.Set(oNavigation, "UIMapNavigationButton", "m_EnableGameObject", Button(oNavigation.transform, "mapnavigation").gameObject);
		return oHud;
	}

	// a map reward chest: locked and open looks, and the buttons that carry its level
	static GameObject Chest()
	{
		GameObject oChest = Scenes.Obj("MapTreasureChest", "UIMapReward");
		Transform t = oChest.transform;
		Scenes.Set(oChest, "UIMapReward", "m_Buttons", new List<UIButtonZ> { Button(t, "clicktreasurechest"), Button(t, "collectmaprewards") });
		Scenes.Set(oChest, "UIMapReward", "m_Locked", Scenes.Obj(t, "Locked"));
		Scenes.Set(oChest, "UIMapReward", "m_Unlocked", Scenes.Obj(t, "Unlocked"));
		Scenes.Set(oChest, "UIMapReward", "AnimParent", Scenes.Obj(t, "Anim", "Animation"));
		Scenes.Set(oChest, "UIMapReward", "m_JiggleFx", Scenes.Obj(t, "JiggleFx", "ParticleSystem").GetComponent<ParticleSystem>());
		return oChest;
	}

	// the treasure popup: its texts and the ok button
	static GameObject TreasurePopup()
	{
		GameObject oPopup = Scenes.Obj("UITreasurePopup", "UITreasurePopup");
		Transform t = oPopup.transform;
		foreach (string sLabel in new[] { "m_TitleLabel", "m_DescriptionLabel", "m_DescriptionLabel2", "m_PrizeLabel" })
		{
			Scenes.Set(oPopup, "UITreasurePopup", sLabel, Scenes.Label(t, sLabel.Substring(2)));
		}
		Scenes.Set(oPopup, "UITreasurePopup", "m_Locked", Scenes.Obj(t, "Locked"));
		Scenes.Set(oPopup, "UITreasurePopup", "m_Unlocked", Scenes.Obj(t, "Unlocked"));
		Scenes.Set(oPopup, "UITreasurePopup", "m_AnimatedDisplayRoot", Scenes.Obj(t, "Display"));
		Button(t, "treasurepopupok");
		return oPopup;
	}

	// the login rewards popup: the seven day places in a grid, the collect and cancel buttons
	static GameObject LoginPopup()
	{
		GameObject oPopup = Scenes.Obj("UILoginRewards", "UILoginRewards");
		Transform t = oPopup.transform;
		GameObject oGrid = Scenes.Obj(t, "DailyRewards", "UIGrid");
		List<UIDailyReward> oDays = new List<UIDailyReward>();
		for (int i = 0; i < 7; i++)
		{
			GameObject oDay = Scenes.Obj(oGrid.transform, "Day" + i, "UIDailyReward");
			oDay.transform.localPosition = new Vector3(i * 100f, 0f, 0f);
			oDays.Add(oDay.GetComponent<UIDailyReward>());
		}
		Scenes.Set(oPopup, "UILoginRewards", "m_DailyRewardsUI", oDays);
		Scenes.Set(oPopup, "UILoginRewards", "m_DailyRewards", oGrid.GetComponent<UIGrid>());
		Scenes.Set(oPopup, "UILoginRewards", "dailyRewardPrefab", Resources.Load("UIDailyReward") as GameObject);
		Scenes.Set(oPopup, "UILoginRewards", "m_OkButtonObj", Button(t, "cancelloginrewards").gameObject);
		Scenes.Set(oPopup, "UILoginRewards", "m_OkButton", Scenes.Label(t, "OkLabel"));
		Scenes.Set(oPopup, "UILoginRewards", "m_CancelButton", Button(t, "cancelloginrewards").gameObject);
		Scenes.Set(oPopup, "UILoginRewards", "m_NotConnectedLabel", Scenes.Obj(t, "NotConnected"));
		Scenes.Set(oPopup, "UILoginRewards", "m_TimeoutObj", Scenes.Obj(t, "Timeout"));
		return oPopup;
	}

	// a day of the login rewards: its day and quantity labels, coin, highlight and check
	static GameObject DailyReward()
	{
		GameObject oDay = Scenes.Obj("DailyReward", "UIDailyReward");
		Transform t = oDay.transform;
		Scenes.Set(oDay, "UIDailyReward", "m_DayLabel", Scenes.Label(t, "Day"));
		Scenes.Set(oDay, "UIDailyReward", "m_Quantity", Scenes.Label(t, "Quantity"));
		foreach (string sPart in new[] { "m_Coin", "m_Highlight", "m_Check" })
		{
			Scenes.Set(oDay, "UIDailyReward", sPart, Scenes.Obj(t, sPart.Substring(2)));
		}
		return oDay;
	}

	// the chapter navigation popup: a scrolling grid of chapter items
	static GameObject NavigationPopup()
	{
		GameObject oPopup = Scenes.Obj("UIMapNavigationPopup", "UIMapNavigationPopup");
		GameObject oGrid = Scenes.Obj(oPopup.transform, "Grid", "UIPanel", "UIGrid", "UIScrollView");
		Scenes.Set(oPopup, "UIMapNavigationPopup", "m_MapPrefab", Resources.Load("UIMapNavigationChapterItem") as GameObject);
		Scenes.Set(oPopup, "UIMapNavigationPopup", "m_Grid", oGrid.GetComponent<UIGrid>());
		Scenes.Set(oPopup, "UIMapNavigationPopup", "m_ScrollView", oGrid.GetComponent<UIScrollView>());
		return oPopup;
	}

	// a chapter item: its name, number, first level and star count, and the button that jumps to it
	static GameObject ChapterItem()
	{
		GameObject oItem = Scenes.Obj("ChapterItem", "UIMapNavigationChapterItem");
		Transform t = oItem.transform;
		foreach (string sLabel in new[] { "m_ChapterNameLabel", "m_StarCountLabel", "m_ChapterNumberLabel", "m_FirstLevelNumberLabel" })
		{
			Scenes.Set(oItem, "UIMapNavigationChapterItem", sLabel, Scenes.Label(t, sLabel.Substring(2)));
		}
		UIMapNavigationChapterItem oScript = oItem.GetComponent<UIMapNavigationChapterItem>();
		Scenes.Obj(t, "chapter", "UIButton", "BoxCollider").GetComponent<UIButton>().onClick.Add(new EventDelegate(oScript.OnClicked));
		return oItem;
	}

	// the daily scratcher popup: nine node markers, the tier groups, the collect group and its button
	static GameObject ScratcherPopup()
	{
		GameObject oPopup = Scenes.Obj("UIScratcherPopup", "UIScratcherPopup");
		Transform t = oPopup.transform;
		Scenes.Set(oPopup, "UIScratcherPopup", "m_NodePrefab", Resources.Load("UIScratcherNode") as GameObject);
		List<Transform> oMarkers = new List<Transform>();
		for (int i = 0; i < 9; i++)
		{
			GameObject oMarker = Scenes.Obj(t, "Marker" + i);
			oMarker.transform.localPosition = new Vector3((i % 3 - 1) * 0.3f, (1 - i / 3) * 0.3f, 1f);
			oMarkers.Add(oMarker.transform);
		}
		Scenes.Set(oPopup, "UIScratcherPopup", "m_NodeMarkerList", oMarkers);
		foreach (string sPart in new[] { "m_CommonGroup", "m_RareGroup", "m_EpicGroup", "m_ConnectionGroup", "m_fxTwinkle", "m_ArrowAndWifi", "m_ConnectionFailedSprite", "m_ConnectionExitButton" })
		{
			Scenes.Set(oPopup, "UIScratcherPopup", sPart, Scenes.Obj(t, sPart.Substring(2)));
		}
		GameObject oCollect = Scenes.Obj(t, "CollectGroup");
		oCollect.SetActive(false);
		Scenes.Set(oPopup, "UIScratcherPopup", "m_CollectGroup", oCollect);
		GameObject oButton = Button(t, "ConfirmScratcherReward").gameObject;
		oButton.SetActive(false);
		Scenes.Set(oPopup, "UIScratcherPopup", "m_CollectButton", oButton);
		Scenes.Set(oPopup, "UIScratcherPopup", "m_RewardAnimationTarget", Scenes.Obj(oCollect.transform, "Target").transform);
		Scenes.Set(oPopup, "UIScratcherPopup", "m_AmbientScratchFX", Scenes.Obj("ScratchFX", "ParticleSystem"));
		foreach (string sLabel in new[] { "m_HintLabel", "m_ConnectionLabel", "m_ScratcherNumber" })
		{
			Scenes.Set(oPopup, "UIScratcherPopup", sLabel, Scenes.Label(t, sLabel.Substring(2)));
		}
		return oPopup;
	}

	// a scratcher node: its cover and face, three scratch states, the colliders a finger scratches through
	static GameObject ScratcherNode()
	{
		GameObject oNode = Scenes.Obj("UIScratcherNode", "UIScratcherNode");
		Transform t = oNode.transform;
		foreach (string sPart in new[] { "m_NotRevealed", "m_Revealed" })
		{
			Scenes.Set(oNode, "UIScratcherNode", sPart, Scenes.Obj(t, sPart.Substring(2)));
		}
		Scenes.Set(oNode, "UIScratcherNode", "m_ScratcherStates", new List<GameObject> { Scenes.Obj(t, "State0"), Scenes.Obj(t, "State1"), Scenes.Obj(t, "State2") });
		foreach (string sCollider in new[] { "m_EnterCollider", "m_ExitCollider" })
		{
			GameObject oCollider = Scenes.Obj(t, sCollider.Substring(2), "BoxCollider");
			oCollider.layer = LayerMask.NameToLayer(UIScratcherNode.ms_fCollisionLayerName);
			oCollider.GetComponent<BoxCollider>().size = new Vector3(0.25f, 0.25f, 1f);
			Scenes.Set(oNode, "UIScratcherNode", sCollider, oCollider.GetComponent<BoxCollider>());
		}
		Scenes.Set(oNode, "UIScratcherNode", "m_BadgeWidget", Scenes.Obj(t, "Badge", "UIWidget").GetComponent<UIWidget>());
		Scenes.Set(oNode, "UIScratcherNode", "m_GiftPanel", Scenes.Obj(t, "GiftPanel", "UIPanel").GetComponent<UIPanel>());
		Scenes.Set(oNode, "UIScratcherNode", "m_RewardSpawnMarker", Scenes.Obj(t, "RewardSpawn").transform);
		Scenes.Set(oNode, "UIScratcherNode", "m_TempCounter", Scenes.Label(t, "Scratches"));
		return oNode;
	}

	// the tutorial dialog: the chef's text in its bubble, the tweens that take the chef away, the background a tap dismisses it on
	static GameObject Tutorial()
	{
		GameObject oDialog = PhotoScenes.Tutorial();
		oDialog.AddComponent<TweenPosition>();
		UITutorialDialog oTutorial = oDialog.GetComponent<UITutorialDialog>();
		oTutorial.m_Bubble = Scenes.Obj(oDialog.transform, "Bubble");
		oTutorial.m_Background = Scenes.Obj(oDialog.transform, "TutorialBackground", "BoxCollider", "UIButtonMessage functionName=OnDialogTapped");
		oTutorial.m_Background.GetComponent<UIButtonMessage>().target = oDialog;
		return oDialog;
	}

	// the animation that carries a prop from point a to point b
	static GameObject AnimateToTarget()
	{
		GameObject oAnim = Scenes.Obj("AnimateToTarget", "Animation", "AnimationConnector");
		Scenes.Set(oAnim, "AnimationConnector", "m_Path", new List<Transform> { Scenes.Obj(oAnim.transform, "a").transform, Scenes.Obj(oAnim.transform, "b").transform });
		return oAnim;
	}

	// what a scratcher's coin reward looks like on a node
	static ScriptableObject ScratcherRes()
	{
		ScratcherRewardsRes oRes = (ScratcherRewardsRes)Scenes.Asset("ScratcherRewardsRes");
		oRes.m_PresentationInfoList.Add(new ScratcherRewardsRes.PresentationInfo { m_GiftType = zFriendFlixUser.GiftTypes.Coins, m_NodeDisplayPrefab = Scenes.Obj("CoinReward"), m_Description = "#Coins" });
		return oRes;
	}
}
