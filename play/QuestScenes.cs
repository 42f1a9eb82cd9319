using System.Collections.Generic;
using UnityEngine;

// A chapter's quests as the game's prefabs hold them: the map's gate node (a map button without stars) on the
// third chapter's wall after its three levels, the puzzle's quest round-over popup (its recipe slots, timer and
// title) and the next quest notification reminder. The fourth chapter (plain levels) is what the gate opens: the
// game keeps no gate after the last chapter. Only the objects and fields the code reads.
public static class QuestScenes
{
	public static void Register()
	{
		PuzzleScenes.Level("Chapter4");
		EngineLoop.RegisterResource("MapButtonViral", Node);
		EngineLoop.RegisterResource("UIPrePostQuest", QuestPopup);
		EngineLoop.RegisterResource("UINextQuestNotificationReminder", () => PuzzleScenes.Popup("UINextQuestNotificationReminder", "UINotificationReminder m_ReminderType=NextQuest", "accept_notifications_reminder", "cancel_notifications_reminder"));
		EngineLoop.AddToScene("map", () => Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_MapButtonViral", Resources.Load("MapButtonViral") as GameObject));
		EngineLoop.AddToResource("Maps/Chapter3", oWall => Scenes.Obj(oWall.transform.Find("MapPoints"), "Point" + MapScenes.NODES_PER_WALL).transform.localPosition = new Vector3(0.5f, 1f, 10f));
		EngineLoop.AddToScene("puzzle", () =>
		{
			GameObject oPuzzle = GameObject.Find("Puzzle");
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_QuestOver", "UIPrePostQuest");
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_QuestsCompleted", "UIPrePostQuest");
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_NextQuestNotificationReminderPrefab", "UINextQuestNotificationReminder");
		});
	}

	// the gate node: its lock and button
	static GameObject Node()
	{
		GameObject oNode = Scenes.Obj("MapButtonViral", "UIFacebookFriend", "MapNode");
		Transform t = oNode.transform;
		Scenes.Set(oNode, "MapNode", "m_Stars", new List<GameObject>());
		Scenes.Set(oNode, "MapNode", "m_ViralGateLocks", new List<MapNode.ViralGateLock>());
		Scenes.Set(oNode, "MapNode", "m_Lock", Scenes.Obj(t, "Lock"));
		Scenes.Set(oNode, "MapNode", "m_ButtonZ", Scenes.Obj(t, "Button", "UIButtonZ m_ClickCommand=mapnode", "BoxCollider").GetComponent("UIButtonZ"));
		return oNode;
	}

	// the quest round-over popup: its success and fail parts, three recipe slots, the next quest's timer, the title
	static GameObject QuestPopup()
	{
		GameObject oPopup = PuzzleScenes.Popup("UIPrePostQuest", "UIPrePostQuest", "cancel");
		UIPrePostQuest oUI = oPopup.GetComponent<UIPrePostQuest>();
		Transform t = oPopup.transform;
		oUI.m_PreGame = Scenes.Obj(t, "PreGame");
		oUI.m_Success = Scenes.Obj(t, "Success");
		oUI.m_Fail = Scenes.Obj(t, "Fail");
		oUI.m_SnapAnytimeButton = Scenes.Obj(t, "SnapAnytime");
		oUI.m_Recipe = Scenes.Obj("Recipe", "UIRecipe");
		Transform tRecipe = oUI.m_Recipe.transform;
		Scenes.Set(oUI.m_Recipe, "UIRecipe", "m_Lock", Scenes.Obj(tRecipe, "Lock"));
		Scenes.Set(oUI.m_Recipe, "UIRecipe", "m_Completed", Scenes.Obj(tRecipe, "Completed"));
		oUI.m_RecipeSlots = new List<Transform> { Scenes.Obj(t, "Slot1").transform, Scenes.Obj(t, "Slot2").transform, Scenes.Obj(t, "Slot3").transform };
		oUI.m_RecipeIcons = new List<GameObject> { null, null, null };
		oUI.timerRoot = Scenes.Obj(t, "Timer");
		oUI.timerToNextQuest = Scenes.Obj(oUI.timerRoot.transform, "Countdown", "UITimer").GetComponent<UITimer>();
		oUI.timerToNextQuest.hours = Scenes.Label(oUI.timerToNextQuest.transform, "Hours");
		oUI.timerRoot.SetActive(false);
		oUI.m_SuccessLabel = Scenes.Obj(t, "SuccessLabel");
		oUI.m_SuccessLabel.SetActive(false);
		GameObject oTitle = Scenes.Obj(t, "Title", "MeshRenderer", "UILabelRenderTexture");
		oUI.m_TitleRT = oTitle.GetComponent<UILabelRenderTexture>();
		oUI.m_TitleRT.m_Label = Scenes.Label(oTitle.transform, "TitleLabel");
		return oPopup;
	}
}
