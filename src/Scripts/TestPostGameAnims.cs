/*
 * Test driver that plays a puzzle once per post-game animation prefab with auto-win on, waits for
 * the animation's PhotoMomentCapture event, then simulates share and save clicks to capture
 * screenshots. CaptureScreenshots starts it by creating a host object. After the last prefab, the
 * object switches auto-win back off and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestPostGameAnims : MonoBehaviour
{
	// to simulate sharing with application.capturescreenshot
	UIButtonZ simSaveButton;
	UIButtonZ simShareButton;
	/// <summary>
	/// Set by the animator event listener and cleared at the start of each wait.
	/// </summary>
	bool m_PhotoMomentCaptureSignaled = false;
	
	void Start ()
	{
		simSaveButton = gameObject.AddComponent<UIButtonZ> ();
		simSaveButton.m_ClickCommand = "savetodevice";
		
		simShareButton = gameObject.AddComponent<UIButtonZ> ();
		simShareButton.m_ClickCommand = "sharephotomoment";
		
		StartCoroutine (crShareCaptureLoop ());
	}

	void OnEnable ()
	{
		ZEventSystem.AddListener<AnimatorEvent> (OnAnimatorEvent);
	}

	void OnDisable ()
	{
		ZEventSystem.RemoveListener<AnimatorEvent> (OnAnimatorEvent);
	}

	void OnAnimatorEvent (AnimatorEvent e)
	{
		switch (e.animatorEvent) {
		case "PhotoMomentCapture":
			m_PhotoMomentCaptureSignaled = true;
			break;
		}
	}
	
	IEnumerator crShareCaptureLoop ()
	{
		TestSetup.get.m_AutoWinLevel = true;
		
		foreach (string prefabName in PostGameAnims.GetPrefabNames())
		{
			
			TestSetup.get.m_PostGameAnimPrefab = prefabName;

			ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.map, Game.eStates.map));
			yield return new WaitForSeconds (2.0f);
			ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.puzzle, Game.eStates.map));
			
			// Proceeds after the capture event or after 20 real seconds, whichever comes first, so
			// a prefab that never signals does not stall the run.
			yield return StartCoroutine( crWaitForPhotoMomentCapture(20.0f) );
			yield return StartCoroutine( crWaitRealtimeSeconds (0.5f) );

			simShareButton.simulateClick ();
			yield return StartCoroutine( crWaitRealtimeSeconds (1.0f) );

			simSaveButton.simulateClick ();
			yield return StartCoroutine( crWaitRealtimeSeconds (1.0f) );

			ZEventSystem.Raise (new DismissFTUE ());
		}

		ZEventSystem.Raise (new GameRequestStateEvent (Game.eStates.map, Game.eStates.map));
		
		TestSetup.get.m_AutoWinLevel = false;
		
		Destroy (gameObject);
	}
	
	IEnumerator crWaitForPhotoMomentCapture(float fTimeOut)
	{
		// Cleared first so a signal left over from the previous prefab does not end this wait at
		// once.
		m_PhotoMomentCaptureSignaled = false;
		
		float fStartTime = Time.realtimeSinceStartup;
		
		while (m_PhotoMomentCaptureSignaled == false && Time.realtimeSinceStartup - fStartTime < fTimeOut)
		{
			yield return null;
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
	
	public static void CaptureScreenshots ()
	{
		GameObject obj = new GameObject ("TestPostGameAnims");
		obj.AddComponent<TestPostGameAnims> ();
	}

}
