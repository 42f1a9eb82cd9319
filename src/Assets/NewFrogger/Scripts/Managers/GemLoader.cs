using UnityEngine;

/*
 * Hook up a material to the loader, and each time the prefab is placed, it grabs the appropriate one.
 * Assets are cached on first request, we need a strategy to clear them if the player needs memory.
 * NOTE: The current implementation will fail if the GameObject is disabled at startup time. Check this in Start() if this ever changes.
 */

[ExecuteInEditMode]
public class GemLoader : MonoBehaviour
{
    /// <summary>
    /// When set, this material is used instead of the renderer's shared material.
    /// </summary>
    public Material m_Material;
    public string m_DefaultTextureAsset;    // Set in the inspector
    public string m_AssetName;      // Set by the Factory
    
    private Material m_MatUsed;

    /// <summary>
    /// Registers only when both asset names are set. OnDestroy uses the same check, so every Load
    /// has a matching Unload.
    /// </summary>
    void Awake()
    {
        if (m_DefaultTextureAsset != null && m_AssetName != null)
        {
            m_MatUsed = m_Material != null ? m_Material : gameObject.GetComponent<Renderer>().sharedMaterial;
            // The texture is not loaded here. LoadTexture is passed to the material manager, which
            // calls it.
            ManagedMaterial.Load(m_MatUsed, LoadTexture);
        }
    }

    /// <summary>
    /// Tries the asset chosen by SpecialConfig first. If that asset does not load, it uses the
    /// inspector default.
    /// </summary>
    private Texture LoadTexture()
    {
        string sName = SpecialConfig.GetGemAsset(m_AssetName, m_DefaultTextureAsset);
        Texture tex = ManagedTexture.Load(sName);

        if (tex == null)
            tex = ManagedTexture.Load(m_DefaultTextureAsset);
        return tex;
    }

    void OnDestroy()
    {
        if (m_DefaultTextureAsset != null && m_AssetName != null)
        {
            ManagedMaterial.Unload(m_MatUsed, ManagedTexture.Free);
        }
    }

}
