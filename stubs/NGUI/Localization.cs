// Stand-in for NGUI's Localization: looks keys up in the dictionary file that ships with the game (Resources/Localization.txt, one "key = value" a line).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Localization
{
	public static string language = "English";

	private static Dictionary<string, string> s_Dictionary;

	private static Dictionary<string, string> dictionary
	{
		get
		{
			if (s_Dictionary == null)
			{
				s_Dictionary = new Dictionary<string, string>();
				TextAsset asset = Resources.Load("Localization") as TextAsset;
				if (asset != null)
				{
					foreach (string line in asset.text.Split('\n'))
					{
						int n = line.IndexOf('=');
						if (n > 0)
						{
							s_Dictionary[line.Substring(0, n).Trim()] = line.Substring(n + 1).Trim();
						}
					}
				}
			}
			return s_Dictionary;
		}
	}

	public static bool Exists(string key)
	{
		return key != null && dictionary.ContainsKey(key);
	}

	public static string Get(string key)
	{
		string value;
		return key != null && dictionary.TryGetValue(key, out value) ? value : key;
	}

	public static void MergeDynamicDictionary<T>(Dictionary<string, T> strings)
	{
		foreach (KeyValuePair<string, T> kvp in strings)
		{
			FieldInfo field = kvp.Value.GetType().GetField("StringText");
			dictionary[kvp.Key] = field != null ? (string)field.GetValue(kvp.Value) : kvp.Value.ToString();
		}
	}
}
