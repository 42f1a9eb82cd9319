/*
 * Plays one randomly chosen variant of a chapter cutscene, shows a share or continue screen when
 * the animation freezes, and hands control back to the game once the cutscene ends. Start builds
 * the scene. An animator FreezeFrame event, or a 15-second fallback in mid-level and outro states,
 * builds the UI and stops time. A UI button then raises EndCutsceneEvent, which this same
 * component hears; it cleans up and advances the game. The chosen variant index is kept in a
 * static field so it survives into the next instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndCutsceneEvent : ZGameEvent
{
}

public class EnterCutsceneEvent : ZGameEvent
{
}

public class CutsceneFreeze : ZGameEvent
{
}

public class ChapterCutscene : MonoBehaviour
{
	private List<GameObject> m_ShareInstances = new List<GameObject> ();
	private int m_nCurrentCutsceneIndex = -1;

	/// <summary>
	/// Static, so it outlives this instance: a cutscene entered right after login replays it, and
	/// the title label is read from it.
	/// </summary>
	private static int lastCutsceneIndex=0;

	public static int GetLastCutsceneIndex ()
	{
		return lastCutsceneIndex;
	}
	[System.Serializable]
	public class Cutscene
	{
		[System.Serializable]
		public class Scene
		{
			public GameObject m_ScenePrefab;
			public GameObject m_SharePrefab;
		}
		
		public List<Scene> m_Scenes;
		
		public GameObject[] m_ScenePrefabs;
		public String[] m_CutsceneStrings;
	}
	
	public Cutscene m_Cutscene;
	public GameObject m_ContinueUI;
	
	public DisplayFTUEEvent.eParams m_FTUEType;

	private GameObject m_SceneInstance;
	private GameObject m_UIInstance;
	
	private ShareScreenshotHelper m_ScreenShotHelper;
	
	private bool m_EndOnFtueDone = true;
	private bool m_Destroyed = false;
	private float m_CurrentTimeScale = 1.0f;
	
	// Use this for initialization
	void Start ()
	{
		m_EndOnFtueDone = !Game.Get.selected.isLastLevelOfChapter;
		
		// Random.Range with ints excludes the upper bound, so 4 scenes give an index of 0 to 3.
		m_nCurrentCutsceneIndex = UnityEngine.Random.Range (0, m_Cutscene.m_Scenes.Count);
		
		if (Game.Get.prevState == Game.eStates.login && lastCutsceneIndex < m_Cutscene.m_Scenes.Count)
		   m_nCurrentCutsceneIndex = lastCutsceneIndex;

		// A forced test version beyond the scene list wraps to the first scene; for example,
		// version 3 with 2 scenes plays scene 0.
		if (TestSetup.get.m_ForceCutsceneVersion) {
			m_nCurrentCutsceneIndex = TestSetup.get.m_CutsceneVersion;
			if (m_nCurrentCutsceneIndex >= m_Cutscene.m_Scenes.Count)
				m_nCurrentCutsceneIndex = 0;
		}
		
		m_SceneInstance = Prefabber.Build (m_Cutscene.m_Scenes[m_nCurrentCutsceneIndex].m_ScenePrefab, null, false);
		lastCutsceneIndex = m_nCurrentCutsceneIndex;

		Game.Get.ResetCurrentCutsceneAnimInfo ("ChapterCutscene");
		ZEventSystem.Raise (new EnterCutsceneEvent ());
		
		if (TestSetup.get.m_Simulate) {
			StartCoroutine (crSim ());
		}
		StartCoroutine (crFreezeFrameTimeOut ());
		
		
	}

	void OnEnable ()
	{
		ZEventSystem.AddListener<UIMessageEvent> (OnUIMessageEvent);
		ZEventSystem.AddListener<EndCutsceneEvent> (OnEndCutsceneEvent);
		ZEventSystem.AddListener<AnimatorEvent> (OnAnimatorEvent);
	}

	void OnDisable ()
	{
		ZEventSystem.RemoveListener<UIMessageEvent> (OnUIMessageEvent);
		ZEventSystem.RemoveListener<EndCutsceneEvent> (OnEndCutsceneEvent);
		ZEventSystem.RemoveListener<AnimatorEvent> (OnAnimatorEvent);
	}
	
	void OnDestroy ()
	{
		if (!zApplication.IsQuitting) {
			cleanup ();
		}
	}

	IEnumerator crSim ()
	{
		yield return new WaitForSeconds (2);
		destroyAndContinue ();
	}

	/// <summary>
	/// Destroys all built instances and undoes the zero time scale set by FreezeFrame.
	/// </summary>
	void cleanup ()
	{
		destroyInstances ();

		//HACK!
		Time.timeScale = 1.0f;
	}

	void destroyAndContinue ()
	{
		// Guards against a second end request, such as the simulation timer and an
		// EndCutsceneEvent both arriving, so Game.Next runs only once.
		if (m_Destroyed)
			return;
		
		m_Destroyed = true;
		
		cleanup ();

		ZEventSystem.Raise (new DismissFTUE ());
		
		Game.Get.Next ();
	}

	void FTUEDoneCallback ()
	{
		if (m_EndOnFtueDone && !m_Destroyed) {
			buildUI ();
		}
	}

	void OnEndCutsceneEvent (EndCutsceneEvent e)
	{
		destroyAndContinue ();
	}
	
	/// <summary>
	/// The share path is used only if the scene's share prefab, the common share prefab, its
	/// ShareScreenshotHelper and that helper's camera all exist; otherwise any partial share
	/// objects are destroyed and the plain continue UI is built.
	/// </summary>
	void buildUI ()
	{
		GameObject cutsceneShareS = null;
		GameObject cutsceneShareP = null;
		
		ShareScreenshotHelper helper = null;

		if (m_nCurrentCutsceneIndex >= 0 && m_Cutscene.m_Scenes [m_nCurrentCutsceneIndex].m_SharePrefab != null) {	
			cutsceneShareS = Prefabber.Build(m_Cutscene.m_Scenes[m_nCurrentCutsceneIndex].m_SharePrefab, transform, true);
		}
		
		if (cutsceneShareS != null) {
			cutsceneShareP = Prefabber.Build(Resources.Load<GameObject>(IntermittentShareManager.instance.m_CommonScenePrefab), transform, true);
		}
		
		if (cutsceneShareS != null && cutsceneShareP != null) {
			helper = cutsceneShareP.GetComponent<ShareScreenshotHelper>();
		}
		
		if (cutsceneShareS != null && cutsceneShareP != null && helper != null && helper.m_Camera != null) {
			int mask = LayerMask.NameToLayer ("ShareOnly");
			// Turns the layer index into a single-bit culling mask, so layer 8 gives 256 and the
			// helper camera renders only the share objects moved onto that layer.
			helper.m_Camera.cullingMask = 1 << mask;
			
			AIUtils.SetLayerRecursive (cutsceneShareS, mask);
			AIUtils.SetLayerRecursive (cutsceneShareP, mask);
			
			m_ShareInstances.Add (cutsceneShareS);
			m_ShareInstances.Add (cutsceneShareP);
			
			m_ScreenShotHelper = helper;
		} else {
			ZDestroy.Destroy (cutsceneShareS);
			ZDestroy.Destroy (cutsceneShareP);
		}
		
		if (m_ShareInstances.Count > 0 && m_ScreenShotHelper != null) {
			m_UIInstance = UIPrefabber.Build (Resources.Load<GameObject>(IntermittentShareManager.instance.m_CommonUIPrefab));
			
			UIShare uis= m_UIInstance.GetComponent<UIShare>();
			
			if( uis != null )
			{
				uis.SetupWithHelper( m_ScreenShotHelper );
			}
		}
		else
		{
			m_UIInstance = UIPrefabber.Build (m_ContinueUI);
			
			UIStoryStopShare uis = m_UIInstance.GetComponentInChildren<UIStoryStopShare> ();
			if (uis != null) {
				if (Game.Get.selected.isMidLevelOfChapter) {
					uis.DisableObjectsForMidStop ();
				} else {
					int chapter = Game.Get.progressTracking.GetLevel ().levelInfo.levelIndex;
					
					int numStars = Game.Get.GetChapterStarCount (chapter);
					
					// Shows earned stars out of a fixed 60, for example "42/60".
					uis.m_StarLabel.text = numStars + "/60";
					
					int rating = Game.Get.GetChapterStarRating (chapter);
					
					// Ratings are cumulative: 3 turns on both extra stars, 2 only the second, and
					// 1 or less neither.
					if (rating >= 2) {
						uis.m_Star2.SetActive (true);
					}
					if (rating >= 3) {
						uis.m_Star3.SetActive (true);
					}
					
					// The title follows the static variant index set in Start.
					if (m_Cutscene.m_CutsceneStrings.Length > 0 && lastCutsceneIndex < m_Cutscene.m_CutsceneStrings.Length)
						uis.m_TitleLabel.text = m_Cutscene.m_CutsceneStrings [lastCutsceneIndex];
				}
			}
		}
	}

	void OnAnimatorEvent (AnimatorEvent e)
	{
		switch (e.animatorEvent) {
		case "FreezeFrame":
			buildUI ();
			
			ZEventSystem.Raise (new CutsceneFreeze ());
			
			// Stops scaled time until cleanup sets it back to 1.
			m_CurrentTimeScale = 0.00f;
			Time.timeScale = m_CurrentTimeScale;
			break;
		}
	}

	void OnUIMessageEvent (UIMessageEvent e)
	{
		ProcessMessage (e.buttonZ.m_ClickCommand);
	}

	/// <summary>
	/// The back button needs a StageSet on this object; without one it does nothing.
	/// </summary>
	void ProcessMessage (string m)
	{
		switch (m) {
		case "next":
		case "NoThanks":
			Next ();
			break;
		
		case "backbutton":
			StageSet stageSet = gameObject.GetComponent<StageSet> ();
			if (stageSet != null) {
				ZEventSystem.Raise (new GameRequestStateEvent (stageSet.m_NextState, Game.eStates.map));
			}			
			break;

		}
	}
	
	void destroyInstances ()
	{
		ZDestroy.Destroy (m_SceneInstance);
		ZDestroy.Destroy (m_UIInstance);
		
		m_SceneInstance = null;
		m_UIInstance = null;

		foreach (var instance in m_ShareInstances) {
			ZDestroy.Destroy (instance);
		}
		
		m_ShareInstances.Clear ();		
	}
	
	/// <summary>
	/// Destroys the UI right away; the raised EndCutsceneEvent is then heard by this component and
	/// leads to destroyAndContinue.
	/// </summary>
	void Next ()
	{
		zAudioController.Play ("PositiveText");
		destroyInstances ();
		
		ZEventSystem.Raise (new EndCutsceneEvent ());
	}

	void onBannerDone ()
	{
		destroyInstances ();
		
		ZEventSystem.Raise (new EndCutsceneEvent ());
	}

	IEnumerator crFreezeFrameTimeOut ()
	{
		// Fallback for when the animation never raises FreezeFrame: after 15 seconds without a UI
		// it raises the event itself.
		if (Game.Get.gameState == Game.eStates.chaptermidlevel || Game.Get.gameState == Game.eStates.chapteroutro)
		{
			yield return new WaitForSeconds(15);
			if (m_UIInstance == null)
			{
				ZEventSystem.Raise (new AnimatorEvent ("FreezeFrame", gameObject));
			}
		}
	}
}
