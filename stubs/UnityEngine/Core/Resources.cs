// Stand-in for the Unity engine: Resources, answered from the registry that the start fills (blank placeholders otherwise).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type t)
		{
			Object o = Asset(path);
			if (o == null && !Engine.s_Resources.ContainsKey(path)) o = Blank(path, t);
			if (o is GameObject g && typeof(Component).IsAssignableFrom(t)) return g.GetComponent(t);
			return t.IsInstanceOfType(o) ? o : null;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			return Engine.s_Resources.Keys.Where(k => k.StartsWith(path.TrimEnd('/') + "/")).Select(k => Load(k, typeof(T))).OfType<T>().ToArray();
		}
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
		public static void UnloadAsset(Object o) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static Object Asset(string path)
		{
			if (Engine.s_Assets.TryGetValue(path, out Object o) && o) return o;
			if (Engine.s_Resources.TryGetValue(path, out Func<Object> f))
			{
				Engine.s_nBuildingAsset++;
				try { o = f(); }
				finally { Engine.s_nBuildingAsset--; }
			}
			else
			{
				string sFile = new[] { ".txt", ".json", ".xml", ".bytes" }.Select(e => Path.Combine(Root() ?? "", path + e)).FirstOrDefault(File.Exists);
				o = sFile != null ? new TextAsset(File.ReadAllBytes(sFile)) { name = Path.GetFileName(path) } : null;
			}
			return Engine.s_Assets[path] = o;
		}
		static Object Blank(string path, Type t)
		{
			string k = path + "#" + t.Name;
			if (Engine.s_Assets.TryGetValue(k, out Object o) && o) return o;
			if (t == typeof(Object) || t == typeof(GameObject))
			{
				Engine.s_nBuildingAsset++;
				o = new GameObject(Path.GetFileName(path));
				Engine.s_nBuildingAsset--;
			}
			else if (t.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D(2, 2) { name = Path.GetFileName(path) };
			return Engine.s_Assets[k] = o;
		}
		static string Root()
		{
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src", "Resources");
			return null;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
