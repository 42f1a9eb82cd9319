using UnityEngine;

// Since Unity doesn't support loading materials from Resources directly so do a hack to load material via materials list

[ExecuteInEditMode]
public class ResourceMaterials : MonoBehaviour
{
	[System.Serializable]
	public class ResourceMaterial
	{
		public Renderer targetRenderer = null;
		public string materialName = "";
	};

	public ResourceMaterial[] m_ResourceMaterials;

	// Use this for initialization
	void Start ()
	{
		ApplyResourceMaterials();
	}
	
	void ApplyResourceMaterials()
	{
		// Go through each targetRenderer assignments and applies materials to them
		foreach (ResourceMaterial rm in m_ResourceMaterials)
		{
			if (!string.IsNullOrEmpty(rm.materialName) && rm.targetRenderer != null)
			{
				// Loads from Resources/Materials; a missing name yields null, which is still
				// assigned.
				Material m = Resources.Load<Material>("Materials/" + rm.materialName);
				// Assigning material gives this renderer its own instance.
				rm.targetRenderer.material = m;
			}
		}
	}

}
