using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The map as the game's map scene and prefabs hold it: the Map's serialized fields, each chapter's map wall
// with its node points, the level node, the map HUD and the lives popup, with only the children the code
// looks up or binds. No art.
public static class MapScenes
{
	public const int NODES_PER_WALL = 3;

	public static void Register()
	{
		Add("init", Chapters);
		Add("map", Map);
		EngineLoop.RegisterResource("MapButton", Node);
		EngineLoop.RegisterResource("UIMapHUD", Hud);
		EngineLoop.RegisterResource("UINoMoreLivesPopup", LivesPopup);
		for (int i = 1; i <= 2; i++)
		{
			EngineLoop.RegisterResource("Maps/Chapter" + i, Wall);
		}
	}

	// a scene builder registered before, followed by ours
	static void Add(string sScene, Action oMore)
	{
		var oScenes = (Dictionary<string, Action>)typeof(EngineLoop).Assembly.GetType("UnityEngine.Engine").GetField("s_Scenes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Action oFirst = oScenes[sScene];
		EngineLoop.RegisterScene(sScene, () => { oFirst(); oMore(); });
	}

	// the chapters of the Game's PuzzleLevelGame asset, when no level data put them there: two of three puzzles
	static void Chapters()
	{
		Game oGame = GameObject.Find("Game").GetComponent<Game>();
		if (oGame.m_PuzzleLevelGame == null || oGame.m_PuzzleLevelGame.m_Chapters.Count > 0)
		{
			return;
		}
		for (int i = 1; i <= 2; i++)
		{
			PuzzleLevelSet oChapter = new PuzzleLevelSet { m_ChapterName = "Chapter" + i, m_PuzzleCount = 3, m_Quests = false, m_MapResource = "Maps/Chapter" + i };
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
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "m_CurLives", Scenes.Obj(t, "CurLives", "UILabel").GetComponent<UILabel>());
		Scenes.Set(oPopup, "UINoMoreLivesPopup", "m_LivesFullTimerLabel", Scenes.Obj(t, "LivesFullTimer", "UILabel").GetComponent<UILabel>());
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

	// a chapter's wall: the node points in a column on screen, and the chef
	static GameObject Wall()
	{
		GameObject oWall = Scenes.Obj("MapWall", "MapWall");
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
		Scenes.Set(oNode, "MapNode", "m_LevelNumber", Scenes.Obj(t, "LevelNumber", "UILabel").GetComponent<UILabel>());
		Scenes.Set(oNode, "MapNode", "m_ButtonZ", Scenes.Obj(t, "Button", "UIButtonZ m_ClickCommand=mapnode", "BoxCollider").GetComponent("UIButtonZ"));
		Scenes.Set(oNode, "MapNode", "childRoot", Scenes.Obj(t, "ChildRoot"));
		return oNode;
	}

	// the map HUD: the scratcher and login reward buttons it switches
	static GameObject Hud()
	{
		GameObject oHud = Scenes.Obj("UIMapHUD", "UIMapHUD");
		Transform t = oHud.transform;
		Scenes.Set(oHud, "UIMapHUD", "m_ScratcherGiftBoxPanel", Scenes.Obj(t, "ScratcherGiftBox", "UIPanel").GetComponent("UIPanel"));
		Scenes.Set(oHud, "UIMapHUD", "m_ParentScratchersButton", Scenes.Obj(t, "Scratchers"));
		Scenes.Set(oHud, "UIMapHUD", "m_ActiveScratcherButton", Scenes.Obj(t, "ScratcherButton"));
		Scenes.Set(oHud, "UIMapHUD", "m_LoginRewardsButton", Scenes.Obj(t, "LoginRewardsButton"));
		return oHud;
	}
}
