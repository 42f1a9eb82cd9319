using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// ////////////////////////////////////////////////////////////////////////////
/// 
/// AssetBundleFetcher
///
/// ////////////////////////////////////////////////////////////////////////////
public class AssetBundleFetcher : MonoBehaviour
{
	public  List<string>  m_Themes;
	public	string		  m_GemTexturePath;


	/// <summary>
	/// Static state shared by all fetcher instances.
	/// </summary>
	static string ms_sAssetBundles = null;
	static string[] ms_aAssetBundles = null;
	static ArrayList ms_oLoadingABs = null;
	static ArrayList ms_aAssetBundlesToUnload = new ArrayList();
	static ArrayList ms_aAssetBundlesToFetch = new ArrayList();
	static bool ms_bDone = false;

	
	public static bool IsDone()
	{
		// No list yet means UpdateLoads has never run, so loading is not done.
		if (ms_oLoadingABs == null)
		{
			return false;
		}
		
		// if the done flag is set, just return true.
		if(ms_bDone)
		{
			ms_oLoadingABs.Clear();
			return true;
		}
		
		// If the ZAssetBundleSystem becomes offline, we go ahead and finish immediately.  We'll catch the rest in LoadAsset
		if(!ZAssetBundleSystem.IsOnline && ZAssetBundleSystem.HasError)
		{
			ms_oLoadingABs.Clear();
			return true;
		}
		
		// Bundles are removed from the front as they finish, and the check stops at the first one
		// still loading. Done latches true until UpdateLoads resets it.
		while (ms_oLoadingABs.Count > 0)
		{
			string sAB = (string)ms_oLoadingABs[0];
			if (!ZAssetBundleSystem.IsLoaded(sAB))
			{
				return false;
			}
			ms_oLoadingABs.RemoveAt(0);
		}
		
		// Set the done flag
		ms_bDone = true;
		
		// We're only done when we've finished checking 0 AB's remaining to be loaded.
		return true;
	}

	public static Object LoadAsset(string sAsset, string sDefault = null)
	{// Adds marshalling for local/bundled and resource asset loading
		// Sets the default to a resource that is inpacked and presumably loaded as a fallback in case an AB already cached breaks our compatibility
		// Catches cases where apps are synched to the store but app versions are only locked down in post.
		Object assetLoaded = null;
		
		// A leading '@' selects a bundle named by the rest of the string. An empty sAsset throws
		// here.
		if(sAsset[0] == '@')
		{// Extract the asset bundle
			assetLoaded = ZAssetBundleSystem.Get(sAsset.Substring(1));
		}
		else
		{// Extract the asset from ResourcesQ
			assetLoaded = Resources.Load(sAsset);
		}
		// The default always comes from Resources, never from a bundle.
		if(assetLoaded == null && sDefault != null)
		{// Resort to default substitution
			assetLoaded = Resources.Load(sDefault);
		}
		
		return assetLoaded;
	}

	void OnEnable()
	{
		ZEventSystem.AddListener<GameConfigUpdatedEvent>(AfterConfigLoad);
		ZEventSystem.AddListener<ZAssetBundleManifestUpdateComplete>(AfterManifestUpdateComplete);
	}
	
	void OnDisable()
	{
		ZEventSystem.RemoveListener<GameConfigUpdatedEvent>(AfterConfigLoad);
		ZEventSystem.RemoveListener<ZAssetBundleManifestUpdateComplete>( AfterManifestUpdateComplete);
	}
	
	public void Update()
	{
		// An empty fetch list never counts as ready. Once every pending bundle is cached, the
		// loads are rebuilt and a game reload is requested.
		bool bReady = ms_aAssetBundlesToFetch.Count > 0;
		for (int i = 0; i < ms_aAssetBundlesToFetch.Count && bReady; i++)
		{
			string sAB = ms_aAssetBundlesToFetch[i] as string;
			bReady &= ZAssetBundleSystem.IsCached(sAB);
		}
		
		if (bReady)
		{
			ms_aAssetBundlesToFetch.Clear();
			UpdateLoads();
			Game.Get.ReloadRequested = true;
		}
	}
	
	public static void UnloadOldAssetBundles()
	{
		for (int i = 0; i < ms_aAssetBundlesToUnload.Count; i++)
		{
			string sAB = ms_aAssetBundlesToUnload[i] as string;
			ZAssetBundleSystem.SetLoad(sAB, false);
			ZAssetBundleSystem.SetFetch(sAB, false);
		}
		ms_aAssetBundlesToUnload.Clear();
	}

	private void UpdateLoads()
	{
		if (ms_oLoadingABs == null)
		{
			ms_oLoadingABs = new ArrayList();
		}
		
		ms_sAssetBundles = Config.GetString("AssetBundleFetcher", null);
		ms_bDone = false;
		
		// A non-empty test setup value overrides the config list.
		if (!string.IsNullOrEmpty(TestSetup.get.m_AssetBundleFetcher))
		{
			ms_sAssetBundles = TestSetup.get.m_AssetBundleFetcher;
		}
		
		// Every bundle from the last pass is queued for unload. CheckAssetBundles removes the ones
		// still listed, and UnloadOldAssetBundles releases the rest.
		if (ms_aAssetBundles != null)
		{
			for (int i = 0; i < ms_aAssetBundles.Length; i++)
			{
				string sAB = ms_aAssetBundles[i];
				ms_aAssetBundlesToUnload.Add(sAB);
			}
		}

		ms_oLoadingABs.Clear();
		if (ms_sAssetBundles == null)
		{
			ms_bDone = true;
			SpecialConfig.Setup(this);
		}
		else
		{
			// Polled until caching is ready, then it unregisters itself. Delegate equality
			// compares method and target, so a new delegate for the same static method matches.
			ZProcessor.Register( new ZProcessor.Delegate( CheckAssetBundles ) );
		}
	}
	
	static void CheckAssetBundles()
	{
		if (ZAssetBundleSystem.CachingIsReady)
		{
			// Comma separated with empty entries dropped, so "a,,b" gives two names.
			ms_aAssetBundles = ms_sAssetBundles.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < ms_aAssetBundles.Length; i++)
			{
				string sAB = ms_aAssetBundles[i];
				if (ZAssetBundleSystem.IsCached(sAB))
				{
					// Only bundles whose load request succeeds are tracked for IsDone.
					if (ZAssetBundleSystem.SetLoad(sAB, true))
					{
						ms_oLoadingABs.Add(sAB);
					}
				}
				else
				{
					ZAssetBundleSystem.SetFetch(sAB, true);
					ms_aAssetBundlesToFetch.Add(sAB);
				}
				ms_aAssetBundlesToUnload.Remove(sAB);
			}
			
			if(ms_oLoadingABs.Count == 0)
			{
				ms_bDone = true;
			}

			SpecialConfig.Setup(null);
			ZProcessor.Unregister( new ZProcessor.Delegate( CheckAssetBundles ) );
		}
	}
	

	private void AfterManifestUpdateComplete(ZAssetBundleManifestUpdateComplete e)
	{
		// Leftovers from the previous pass are released before the new list is computed.
		UnloadOldAssetBundles();
		UpdateLoads();
	}
	
	/// ////////////////////////////////////////////////////////////////////////////
	/// AfterConfigLoad - reload the asset bundle list when the game config updates
	private void AfterConfigLoad(GameConfigUpdatedEvent e)
	{
		UpdateLoads();
		SpecialConfig.Setup(this);
	}
}
