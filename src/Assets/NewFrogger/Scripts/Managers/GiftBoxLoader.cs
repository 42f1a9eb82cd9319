/*
 * Swaps a gift box material's texture for one named in SpecialConfig, keeping the suffix after the
 * material name's last underscore. Start loads the texture through ManagedMaterial with
 * LoadTexture, and OnDestroy unloads it only if Start recorded a state.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GiftBoxLoader : MonoBehaviour
{
	public Material m_Material;
	
	string m_sState;
	
	void Start()
	{
		if (m_Material != null)
		{
			// The state must be set before Load, because LoadTexture appends it to both asset
			// names.
			m_sState = GetStateFromMaterialName();
			ManagedMaterial.Load(m_Material, LoadTexture);
		}
	}

	void OnDestroy()
	{
		if (m_Material != null && m_sState != null)
		{
			ManagedMaterial.Unload(m_Material, ManagedTexture.Free);
			m_sState = null;
		}
	}

	Texture LoadTexture()
	{
		string sDefaultName = "Props/gift_box";
        string sAssetName = SpecialConfig.GiftBox;
        if (string.IsNullOrEmpty(sAssetName))
            sAssetName = sDefaultName;
		Texture tex = ManagedTexture.Load(sAssetName + m_sState);

		if (tex == null)
			tex = ManagedTexture.Load(sDefaultName + m_sState);
		return tex;
	}
	
	string GetStateFromMaterialName()
	{
		string sName = m_Material.name;
		int iLastIndexOf = sName.LastIndexOf('_');
		// The underscore is kept, so a material named "gift_box_open" gives "_open" and the
		// default texture becomes "Props/gift_box_open".
		return sName.Substring(iLastIndexOf); 
	}
}
