/*
 * Puts a bundled texture on a material's main texture. It waits for a manifest with no reload in
 * progress and requests the bundle load. Once the bundle is loaded, it applies the asset only if
 * it is a Texture2D, then drops the load and fetch requests.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Fetches a tetxure using the AssetBundles and attaches it to a material
/// </summary>
public class AssetBundleTexture : MonoBehaviour {
	
	public Material	m_Material;
	[ZAssetBundle(typeof(Texture2D))]
	public string	m_AssetBundleName;
	public bool		m_UseOnLowMemoryDevices;
	
	void Awake()
	{
		// On low-memory devices this is skipped unless opted in, and the material keeps its
		// current texture.
		if(zApplication.isLowMemoryDevice && !m_UseOnLowMemoryDevices)
			return;
		
		if(m_Material != null && m_AssetBundleName != null)
		{
			StartCoroutine(Run());
		}
	}
	
	IEnumerator Run()
	{
		while (!ZAssetBundleSystem.HasManifest || ZAssetBundleSystem.Reloading)
		{
			yield return 0;
		}
		
		ZAssetBundleSystem.SetLoad(m_AssetBundleName, true);
		while (!ZAssetBundleSystem.IsLoaded(m_AssetBundleName))
		{
			yield return 0;
		}

		Object oAsset = ZAssetBundleSystem.Get(m_AssetBundleName);
		if (oAsset != null && oAsset is Texture2D)
		{
			m_Material.mainTexture = (Texture2D)oAsset;
		}
		ZAssetBundleSystem.SetLoad(m_AssetBundleName, false);
		ZAssetBundleSystem.SetFetch(m_AssetBundleName, false);
	}
}
