/*
 * Rebuilds the UI and asset state, then moves the game to a chosen next state. Execute stores that
 * state and requests the relaunch state. When this component wakes, Run waits for any UI wipe,
 * unloads UI and assets, waits for bundle reloading and fetching, reloads UI and clears the reload
 * flag.
 */
using UnityEngine;
using System.Collections;

public class Relaunch : MonoBehaviour
{
	public static void Execute( Game.eStates eNextState )
	{
		ms_eNextState = eNextState;
		ZEventSystem.Raise( new GameRequestStateEvent( Game.eStates.relaunch, Game.eStates.map ) );
	}

	// Use this for initialization
	void Awake ()
	{
		StartCoroutine( Run() );
	}

	IEnumerator Run()
	{
		if ( UIGlobal.instance != null )
		{
			while (UIGlobal.instance.inWipe)
				yield return null;
		}
		Game.UnloadUI();
		
		yield return new WaitForSeconds( 0.25f );
		
		if ( ZAssetBundleSystem.Reloading )
		{
			ZAssetBundleSystem.UnloadAll();		
		}
		AsyncOperation oAsync = Resources.UnloadUnusedAssets();
		yield return oAsync;
				
		yield return new WaitForSeconds( 0.25f );
		
		while ( ZAssetBundleSystem.Reloading )
			yield return null;

		SpecialConfig.Reset();
		AssetBundleFetcher.UnloadOldAssetBundles();
		
		while (!AssetBundleFetcher.IsDone())
			yield return null;
		
		Game.LoadUI();
		Game.Get.ReloadRequested = false;
		
		// If no target was stored, the test setup's startup stage is used, and if that is also
		// none, Boot's stored next state.
		if ( ms_eNextState == Game.eStates.none )
		{
			Game.eStates eState = TestSetup.get.m_StartupStageIndex;
			if ( eState == Game.eStates.none )
				eState = Boot.ms_eNextState;
			
			ZEventSystem.Raise( new GameRequestStateEvent( eState, Game.eStates.map ) );
		}
		else
		{
			ZEventSystem.Raise( new GameRequestStateEvent( ms_eNextState, Game.eStates.map ) );
		}

	}
	
	void OnDisable()
	{
		Game.RemoveSplash();
	}
	
	static Game.eStates ms_eNextState = Game.eStates.none;

}
