/*
 * In Awake, finds child UITextures whose texture name contains "pieces_food" and swaps in the
 * default texture from a level-set prefab chosen by the last character of that name. The prefabs
 * it spawns for this are kept in pieceObjects and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicFTUEPieceSet : MonoBehaviour {

	// Use this for initialization
	private void Awake ()
	{
		List<UITexture> textures = GetComponentsInChildren<UITexture>().ToList().Where(texture => texture.mainTexture.name.IndexOf("pieces_food") != -1).ToList();

		for (int i = 0; i < textures.Count; i++)
		{		
			UITexture textureInstance = textures[i];
			string textureName = textureInstance.mainTexture.name;
			Texture texture;

			// Textures are cached by name, so repeated names reuse one load. A name whose prefab
			// has no GemLoader is never cached, so it is tried again for the next texture with
			// that name.
			if (!themeTextureDictionary.TryGetValue(textureName, out texture))
			{
				// The final character must be a digit. For example, a name ending in "3" selects
				// prefab type 3. Any other character leaves the texture unchanged.
				string themeStr = textureName.Substring(textureName.Length - 1, 1);
				int themeInt = 0;

				if (int.TryParse(themeStr, out themeInt))
				{
					//Get the GameObject
					CommonLevelSetRes.ePrefabTypes prefabType = (CommonLevelSetRes.ePrefabTypes)themeInt;
					CommonLevelSetRes commonLevelSetRes = Game.Get.levelSetPrefabs;
					GameObject prefab = commonLevelSetRes.getPrefab(prefabType);
					GameObject piece = Instantiate(prefab);
				
					if (piece != null)
					{
						pieceObjects.Add(piece);
						GemLoader gemLoader = piece.GetComponentInChildren<GemLoader>();

						if (gemLoader != null)
						{
							texture = Resources.Load(gemLoader.m_DefaultTextureAsset) as Texture;
							themeTextureDictionary[textureName] = texture;
						}
					}
				}
			}


			// Texture stays null when the lookup or the load fails, and then the original texture
			// is kept.
			if (texture != null)
			{
				textureInstance.mainTexture = texture;
			}
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < pieceObjects.Count; i++)
		{
			GameObject.Destroy(pieceObjects[i]);
		}

		pieceObjects.Clear();
	}

	/// <summary>
	/// Owns the instantiated prefabs so OnDestroy can remove them with this component.
	/// </summary>
	private List<GameObject> pieceObjects = new List<GameObject>();
	private Dictionary<string, Texture> themeTextureDictionary = new Dictionary<string, Texture>();
}
