using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The map as the game's map scene and prefabs hold it: the Map's serialized fields, each chapter's map wall
// with its node points, the level node, the map HUD and the lives popup, with only the children the code
// looks up or binds. No art.
public static class MapScenes
{
	public const int NODES_PER_WALL = 6;

	public static void Register()
	{
		Add("init", Chapters);
		Add("map", Map);
		EngineLoop.RegisterResource("MapButton", Node);
		EngineLoop.RegisterResource("UIMapHUD", Hud);
		EngineLoop.RegisterResource("UINoMoreLivesPopup", () => Scenes.Obj("UINoMoreLivesPopup", "UINoMoreLivesPopup"));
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
	}

	// a chapter's wall: the node points in a column on screen, and the chef
	static GameObject Wall()
	{
		GameObject oWall = Scenes.Obj("MapWall", "MapWall");
		GameObject oPoints = Scenes.Obj(oWall.transform, "MapPoints");
		for (int i = 0; i < NODES_PER_WALL; i++)
		{
			Scenes.Obj(oPoints.transform, "Point" + i).transform.localPosition = new Vector3(0f, i - 2.5f, 10f);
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
