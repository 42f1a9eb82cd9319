using System.Collections.Generic;

public delegate void DebugMenuDelegate<T>(T value);

// The debug menu's entries by key; each is a DebugMenuItem, whose value lives in PlayerPrefs.
public static class DebugMenu
{
	static Dictionary<string, DebugMenuItem> ms_Items = new Dictionary<string, DebugMenuItem>();
	static int ms_nLastRadioButtonID = 0;

	public static void AddAction(string sKey, DebugMenuDelegate<int> callback, string sExtra = null)
	{
		Add(new DebugMenuItem(sKey), DebugMenuItem.Type.Action, callback, sExtra);
	}

	public static void AddBool(string sKey, bool bDefault, DebugMenuDelegate<bool> callback = null, bool bKeepExistingValue = false, string sExtra = null)
	{
		Add(new DebugMenuItem(sKey, bDefault, bKeepExistingValue), DebugMenuItem.Type.Bool, callback, sExtra);
	}

	public static void AddInt(string sKey, int nDefault, int nMin, int nMax, DebugMenuDelegate<int> callback = null, bool bKeepExistingValue = false, string sExtra = null)
	{
		DebugMenuItem item = new DebugMenuItem(sKey, nDefault, bKeepExistingValue);
		item.UpdateIntMinMaxValues(nMin, nMax);
		Add(item, DebugMenuItem.Type.Int, callback, sExtra);
	}

	public static void AddString(string sKey, string sValue)
	{
		Add(new DebugMenuItem(sKey, sValue, false), DebugMenuItem.Type.String, null, null);
	}

	// one group of bools sharing a RadioButtonID; callback gets (key, selected)
	public static void AddRadioButtons(IEnumerable<string> sKeys, string sSelectedKey, System.Action<string, bool> callback)
	{
		int nID = ++ms_nLastRadioButtonID;
		foreach (string sKey in sKeys)
		{
			string sItemKey = sKey;
			DebugMenuItem item = new DebugMenuItem(sKey, sKey == sSelectedKey, false);
			item.RadioButtonID = nID;
			Add(item, DebugMenuItem.Type.Bool, new DebugMenuDelegate<bool>(b => callback(sItemKey, b)), null);
		}
	}

	public static bool GetBool(string sKey, bool bDefault = false)
	{
		DebugMenuItem item = Find(sKey);
		return item != null ? item.GetBool() : bDefault;
	}

	public static int GetInt(string sKey, int nDefault)
	{
		DebugMenuItem item = Find(sKey);
		return item != null ? item.GetInt() : nDefault;
	}

	public static void SetBool(string sKey, bool bValue)
	{
		DebugMenuItem item = Find(sKey);
		if (item != null)
		{
			item.UpdateBoolValue(bValue);
		}
	}

	public static void SetInt(string sKey, int nValue)
	{
		DebugMenuItem item = Find(sKey);
		if (item != null)
		{
			item.SetIntValue(nValue);
		}
	}

	public static void RemoveStartsWith(string sPrefix)
	{
		lock (ms_Items)
		{
			foreach (string sKey in new List<string>(ms_Items.Keys))
			{
				if (sKey.StartsWith(sPrefix, System.StringComparison.Ordinal))
				{
					ms_Items.Remove(sKey);
				}
			}
		}
	}

	static void Add(DebugMenuItem item, DebugMenuItem.Type eType, System.Delegate callback, string sExtra)
	{
		item.ValueType = eType;
		item.UpdateCallback = callback;
		item.Extra = sExtra;
		lock (ms_Items)
		{
			ms_Items[item.Key] = item;
		}
	}

	// the lock guards the table only: items read PlayerPrefs, which its save thread locks while asking us
	static DebugMenuItem Find(string sKey)
	{
		DebugMenuItem item;
		lock (ms_Items)
		{
			ms_Items.TryGetValue(sKey, out item);
		}
		return item;
	}
}
