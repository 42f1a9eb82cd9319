using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The shared caches of loaded textures, materials and atlases (usage-counted by their loaders).
public class ZStaticLists
{
	public static readonly ZStaticLists instance = new ZStaticLists();

	public List<GameObject> atlases = new List<GameObject>();

	public Hashtable ms_oTextureCache = new Hashtable();
	public Hashtable ms_oTextureToName = new Hashtable();
	public List<Texture2D> ms_oTextureLoaderTextures = new List<Texture2D>();

	public Hashtable ms_oManagedTextures = new Hashtable();
	public Hashtable ms_oManagedTextureToName = new Hashtable();
	public List<Texture> ms_oManagedTexturesList = new List<Texture>();

	public Hashtable ms_oManagedMaterials = new Hashtable();
	public List<Material> ms_oManagedMaterialsList = new List<Material>();
}
