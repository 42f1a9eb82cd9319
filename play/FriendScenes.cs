using System;
using System.Collections.Generic;
using UnityEngine;

// The friends, sharing and cutscene scenes and prefabs as the game's scene files hold them: the game's
// components and the children their code looks up or binds. No art.
public static class FriendScenes
{
	public static void Register()
	{
		foreach (string sState in new[] { "chapterintro", "chaptermidlevel", "chapteroutro" })
		{
			EngineLoop.RegisterScene(sState, Cutscene);
		}
		EngineLoop.RegisterResource("Cutscenes/ChapterScene", () => Scenes.Obj("ChapterScene", "CutsceneEffects"));
		EngineLoop.RegisterResource("Cutscenes/ContinueUI", ContinueUI);
	}

	// a chapter cutscene: one scene, then the continue popup; the stage goes back to the map
	static void Cutscene()
	{
		GameObject oCutscene = Scenes.Obj("ChapterCutscene", "ChapterCutscene", "StageSet m_NextState=map");
		ChapterCutscene.Cutscene.Scene oScene = new ChapterCutscene.Cutscene.Scene { m_ScenePrefab = Resources.Load("Cutscenes/ChapterScene") as GameObject };
		Scenes.Set(oCutscene, "ChapterCutscene", "m_Cutscene.m_Scenes", new List<ChapterCutscene.Cutscene.Scene> { oScene });
		Scenes.Set(oCutscene, "ChapterCutscene", "m_ContinueUI", Resources.Load("Cutscenes/ContinueUI") as GameObject);
	}

	// the story stop popup: title, chapter stars, its next button
	static GameObject ContinueUI()
	{
		GameObject oUI = Scenes.Obj("ContinueUI", "UIStoryStopShare");
		Transform t = oUI.transform;
		Scenes.Set(oUI, "UIStoryStopShare", "m_TitleLabel", Scenes.Obj(t, "Title", "UILabel").GetComponent<UILabel>());
		Scenes.Set(oUI, "UIStoryStopShare", "m_StarLabel", Scenes.Obj(t, "Stars", "UILabel").GetComponent<UILabel>());
		GameObject oStar2 = Scenes.Obj(t, "Star2");
		GameObject oStar3 = Scenes.Obj(t, "Star3");
		oStar2.SetActive(false);
		oStar3.SetActive(false);
		Scenes.Set(oUI, "UIStoryStopShare", "m_Star2", oStar2);
		Scenes.Set(oUI, "UIStoryStopShare", "m_Star3", oStar3);
		Scenes.Set(oUI, "UIStoryStopShare", "MidStopDisable", new List<GameObject> { Scenes.Obj(t, "ChapterStars") });
		Scenes.Obj(t, "Next", "UIButtonZ m_ClickCommand=next");
		return oUI;
	}
}
