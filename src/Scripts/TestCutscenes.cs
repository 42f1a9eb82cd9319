/*
 * Debug tooling for viewing cutscenes. Menu entries launch a chosen chapter's intro, mid or outro
 * cutscene at a chosen version. A spawned player object walks through the cutscenes chapter by
 * chapter, simulating a save click on each so screenshots are captured. LaunchCutscene selects a
 * level in the chosen chapter and forces the cutscene version through TestSetup before requesting
 * the game state.
 */
using System;
using System.Collections;

using UnityEngine;

public class TestCutscenes : MonoBehaviour
{
	// to simulate sharing with application.capturescreenshot
	UIButtonZ simSaveButton;
	
	// add debug menu entries
	public static void AddDebugMenuEntries ()
	{
		
		// launch individual cutscenes
		DebugMenu.AddInt ("Cutscene/Chapter", 1, 1, Game.Get.puzzleLevelGame.puzzleLevelSets.Count);
		DebugMenu.AddInt ("Cutscene/Version", 1, 1, 4);
		DebugMenu.AddAction ("Cutscene/Launch Intro Cutscene", LaunchIntro);
		DebugMenu.AddAction ("Cutscene/Launch Mid Cutscene", LaunchMid);
		DebugMenu.AddAction ("Cutscene/Launch Outro Cutscene", LaunchOutro);
		
		// cycle through cutscene chapter and versions and create screen captures
		DebugMenu.AddBool ("Cutscene/Cycle Cutscenes/Play All Cutscenes", false, PlayAllCutscenes, false);
		DebugMenu.AddBool ("Cutscene/Cycle Cutscenes/Loop", false);
		
		//level end share
		DebugMenu.AddAction ("Cutscene/Level End Share", LaunchLevelEndShare);
	}

	static void LaunchLevelEndShare (int dummy)
	{
		ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.levelend_share, Game.eStates.map));
	}
	
	/// <summary>
	/// Maps the state to a level slot within a 20-level chapter, with 1-based menu values made
	/// zero-based; for example, menu chapter 2 with an outro gives level 1 * 20 + 19 = 39.
	/// </summary>
	static void LaunchCutscene (Game.eStates cutsceneGameState)
	{
		int cutsceneIndex = 0;
		switch (cutsceneGameState) {
		case Game.eStates.chapterintro:
			cutsceneIndex = 1;
			break;
		case Game.eStates.chaptermidlevel:
			cutsceneIndex = 10;
			break;
		case Game.eStates.chapteroutro:
			cutsceneIndex = 20;
			break;
		}
		
		int chapter = DebugMenu.GetInt ("Cutscene/Chapter", 0) - 1;
		int levelIndex = (chapter * 20) + (cutsceneIndex - 1);
		
		Game.Get.SetSelected (Game.Get.progressTracking.GetMakeLevel (levelIndex).levelInfo);
		
		TestSetup.get.m_ForceCutsceneVersion = true;
		TestSetup.get.m_CutsceneVersion = DebugMenu.GetInt ("Cutscene/Version", 0) - 1;
		
		ZEventSystem.Raise (new GameRequestStateEvent (cutsceneGameState, Game.eStates.map));
	}
	
	static void LaunchIntro (int n)
	{
		LaunchCutscene (Game.eStates.chapterintro);
	}
	
	static void LaunchMid (int n)
	{
		LaunchCutscene (Game.eStates.chaptermidlevel);
	}
	
	static void LaunchOutro (int n)
	{
		LaunchCutscene (Game.eStates.chapteroutro);
	}
	
	/// <summary>
	/// Removes any running player first, so turning the option on again restarts the loop from the
	/// beginning, and turning it off stops it.
	/// </summary>
	static void PlayAllCutscenes (bool bPlay)
	{
		GameObject obj = GameObject.Find("CutscenePlayer");
		GameObject.Destroy(obj);
		
		if( bPlay == true )
		{
			obj = new GameObject("CutscenePlayer");
			
			obj.AddComponent<TestCutscenes> ();
		}
		
	}
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine (crCutsceneLoop ());
		
		// A button component on this object carrying the save command, clicked from code to
		// trigger a capture.
		simSaveButton = gameObject.AddComponent<UIButtonZ> ();
		simSaveButton.m_ClickCommand = "savetodevice";
	}
	// rough script to get screen captures of all cutscenes in all possible slots
	IEnumerator crCutsceneLoop ()
	{
		do {
			// back to map first...
			ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.map, Game.eStates.map));
			yield return StartCoroutine (crWaitRealtimeSeconds (4));
			
			// first friend intro, why not
			ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.intro, Game.eStates.map));
			yield return StartCoroutine (crWaitRealtimeSeconds (8));
			
			// first friend intro, why not
			ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.newfriendintro, Game.eStates.map));
			yield return StartCoroutine (crWaitRealtimeSeconds (8));
			
			DebugMenu.SetInt ("Cutscene/Chapter", 1);
			
			// Chapters 1 to 3 use hand-set version counts; ChapterCutscene wraps a version beyond
			// its scene list to the first scene.
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chaptermidlevel, 3));
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chapteroutro, 4));
			
			DebugMenu.SetInt ("Cutscene/Chapter", 2);
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chaptermidlevel, 2));
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chapteroutro, 4));
			
			
			DebugMenu.SetInt ("Cutscene/Chapter", 3);
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chaptermidlevel, 1));
			yield return StartCoroutine (crCaptureVersions (Game.eStates.chapteroutro, 2));
			
			
			// nChapter is zero-based, so this starts at menu chapter 4; each later chapter gets
			// one mid and one outro version.
			for (int nChapter = 3; nChapter < Game.Get.puzzleLevelGame.puzzleLevelSets.Count; nChapter++) {
				DebugMenu.SetInt ("Cutscene/Chapter", nChapter + 1);
				
				yield return StartCoroutine (crCaptureVersions (Game.eStates.chaptermidlevel, 1));
				yield return StartCoroutine (crCaptureVersions (Game.eStates.chapteroutro, 1));
			}
			
			
		} while (DebugMenu.GetBool ("Cutscene/Cycle Cutscenes/Loop", false));
		
		// Reached only once the Loop option is off at the end of a pass.
		Destroy (gameObject);
	}
	
	IEnumerator crCaptureVersions (Game.eStates gameState, int versionCount)
	{
		for (int version = 0; version < versionCount; version++) {
			DebugMenu.SetInt ("Cutscene/Version", version + 1);
			
			LaunchCutscene (gameState);
			
			// These waits use real time, so they keep counting after a frozen cutscene sets the
			// time scale to 0: 15 seconds to reach the final screen, then 4 for the capture.
			yield return StartCoroutine (crWaitRealtimeSeconds (15));
			simSaveButton.simulateClick ();
			yield return StartCoroutine (crWaitRealtimeSeconds (4));
			
			ZEventSystem.Raise (new DismissFTUE ());
		}
	}

	IEnumerator crWaitRealtimeSeconds (float waitTime)
	{
		float startTime = Time.realtimeSinceStartup;
		float endTime = startTime + waitTime;
		while (Time.realtimeSinceStartup < endTime) {
			yield return null;
		}
	}
}
