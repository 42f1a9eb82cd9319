using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The scenes and prefabs the game loads by name, as the Unity player reads them from the game's scene
// files: objects carrying the game's components (found by class name, as a scene file names them) and
// the serialized fields that the game's code looks up. No art and no behaviour of its own.
public static class Scenes
{
	// classes a scene names that the build doesn't hold yet
	public static readonly SortedSet<string> Missing = new SortedSet<string>();

	// the Unity player's start: the servers' settings, then the first scene
	public static void Start()
	{
		EngineLoop.Reset();
		Missing.Clear();
		System.Environment.SetEnvironmentVariable("PARSE_SERVER_URL", ParseServer.Start());
		System.Environment.SetEnvironmentVariable("NTP_SERVER", NtpServer.Start());
		Register();
		Application.LoadLevel("init");
	}

	public static void Register()
	{
		EngineLoop.RegisterScene("init", Init);
		EngineLoop.RegisterScene("boot", () => Obj("Boot", "Boot"));
		EngineLoop.RegisterScene("relaunch", () => Obj("Relaunch", "Relaunch", "StageSet"));
		EngineLoop.RegisterScene("login", () => Obj("Login", "Login"));
		EngineLoop.RegisterScene("title", Title);
		EngineLoop.RegisterScene("map", () => Obj("Map", "Map", "StageSet"));
		EngineLoop.RegisterResource("PuzzleAggregateData", () => new TextAsset(""));
		EngineLoop.RegisterResource("UIGlobal", UI);
		EngineLoop.RegisterResource("ScreenWipe", () => Obj("ScreenWipe", "UIScreenWipe", "GlobalRootParenter"));
		SettingsScenes.Register();
		MapScenes.Register();
		CoinScenes.Register();
		PuzzleScenes.Register();
		TitleScenes.Register();
		PhotoScenes.Register();
		PowerupScenes.Register();
		FriendScenes.Register();
		MetaScenes.Register();
		QuestScenes.Register();
		SettingsScenes.RegisterPuzzleParts();
	}

	// the first scene: the managers live under Game, which stays from scene to scene
	static void Init()
	{
		Obj("TestSetup", "TestSetup");
		// the server address and the keys are this build's own: the game's are in a scene file that isn't here
		GameObject oStartup = Obj("Startup", "Startup m_ServerUrl=" + ParseServer.Url + "renrobex/");
		foreach (string sKey in new[] { "m_ServerEncryptionKey", "m_SaveGameEncryptionKey" })
		{
			Set(oStartup, "Startup", sKey, Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
		}
		foreach (string sIV in new[] { "m_ServerEncryptionIV", "m_SaveGameEncryptionIV" })
		{
			Set(oStartup, "Startup", sIV, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
		}
		Obj("GlobalRoot", "GlobalRoot");
		Obj("SplashScreen", "SplashScreen", "GlobalRootParenter");

		GameObject oGame = Obj("Game", "Game");
		Transform tGame = oGame.transform;
		GameObject oCamera = Obj(tGame, "Main Camera", "Camera");
		oCamera.tag = "MainCamera";
		Set(oGame, "Game", "m_MainCam", oCamera.GetComponent<Camera>());
		Set(oGame, "Game", "m_PuzzleLevelGame", Asset("PuzzleLevelGame"));
		Set(oGame, "Game", "m_PowewrupsDB", Asset("Powerups"));

		GameObject oApp = Obj(tGame, "zApplication", "zApplication");
		foreach (string sFont in new[] { "m_FontDefault", "m_FontItalic", "m_FontLuckiestGuy" })
		{
			Set(oApp, "zApplication", sFont, Obj(oApp.transform, sFont, "UIFont").GetComponent("UIFont"));
		}
		Obj(tGame, "zFriendFlixUser", "zFriendFlixUser");
		Obj(tGame, "zFriendFlixFriendDataManager", "zFriendFlixFriendDataManager");
		Obj(tGame, "GameMetaPlatform", "GameMetaPlatform");
		Obj(tGame, "GameConfig", "GameConfig");
		Obj(tGame, "IAPManager", "IAPManager");
		Obj(tGame, "ZProcessor", "ZProcessor");
		Obj(tGame, "AssetBundleFetcher", "AssetBundleFetcher");
		// the bundle server's root is a setting (the scene's own root names the maker's server)
		GameObject oBundles = Obj(tGame, "ZAssetBundleSystem", "ZAssetBundleSystem m_ServerRoot=" + System.Environment.GetEnvironmentVariable("ASSET_BUNDLE_URL"));
		Set(oBundles, "ZAssetBundleSystem", "m_ManifestKey", Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
		Set(oBundles, "ZAssetBundleSystem", "m_ManifestIV", Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
		Obj(tGame, "NetworkTime", "NetworkTime");
		// the analytics keys are this build's own (the game's are in its scene file)
		Set(Obj(tGame, "CKUpsightWrapper", "CKUpsightWrapper"), "CKUpsightWrapper", "m_UpsightDataSets", Enum.GetValues(typeof(zApplication.BuildType)).Cast<zApplication.BuildType>()
			.Select(e => new zUpsightWrapper.zUpsightData { m_Build = e, googleAPIKey = "standin-key", googleAppToken = "standin-token", googleAppSecret = "standin-secret" }).ToList());

		Obj("InitialFlow", "InitialFlow");
	}

	static void Title()
	{
		Obj("Title", "UITitleScreen", "MainMenu", "StageSet m_ButtonZExit=play m_NextState=map");
		Obj("PlayButton", "UIButtonZ m_ClickCommand=play", "UILabel text=#UI_Play");
	}

	// the global UI that Game.LoadUI puts up: dialogs, screen wipe, the UI camera
	static GameObject UI()
	{
		GameObject oUI = Obj("UIGlobal", "UIGlobal m_UI.m_DefaultScreenWipe=ScreenWipe");
		GameObject oCamera = Obj(oUI.transform, "Camera", "Camera", "UICamera");
		GameObject oPanel = Obj(oCamera.transform, "Panel", "UIPanel");
		Set(oUI, "UIGlobal", "m_PrimaryUICamera", oCamera.GetComponent("UICamera"));
		Set(oUI, "UIGlobal", "m_PrimaryUIPanel", oPanel.GetComponent("UIPanel"));
		return oUI;
	}

	#region The player: what the start and the tests ask of the running game

	public static string GameState()
	{
		Type oGame = Find("Game");
		object oGet = oGame == null ? null : oGame.GetProperty("Get").GetValue(null);
		return oGet == null || !(UnityEngine.Object)oGet ? "none" : oGame.GetProperty("gameState").GetValue(oGet).ToString();
	}

	// the first active UIButtonZ with that click command ("name:command": the one under an object of that name;
	// "#n" after it: the n-th); one whose collider is off takes no touch
	public static void Click(string sCommand)
	{
		int n = sCommand.LastIndexOf(" #"), nIndex = n > 0 ? int.Parse(sCommand.Substring(n + 2)) - 1 : 0;
		sCommand = n > 0 ? sCommand.Substring(0, n) : sCommand;
		Type oButton = Find("UIButtonZ");
		Component oFound = oButton == null ? null : UnityEngine.Object.FindObjectsOfType(oButton).Cast<Component>()
			.Where(c => c.gameObject.activeInHierarchy && c.GetComponent<Collider>()?.enabled != false && Is(c.transform, (string)oButton.GetField("m_ClickCommand").GetValue(c), sCommand)).Skip(nIndex).FirstOrDefault();
		// else an active NGUI button of that name, as the UI camera clicks it
		GameObject oNgui = oFound != null ? null : UnityEngine.Object.FindObjectsOfType<UIButton>().Select(b => b.gameObject).Where(g => g.activeInHierarchy && g.name == sCommand).Skip(nIndex).FirstOrDefault();
		if (oNgui != null)
		{
			oNgui.SendMessage("OnClick");
			return;
		}
		if (oFound == null)
		{
			Console.WriteLine("no active button: " + sCommand);
			return;
		}
		// as NGUI's UICamera delivers a tap: OnClick to every component of the button
		oFound.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	static bool Is(Transform t, string sClick, string sCommand)
	{
		for (Transform tUp = t; tUp != null && sClick != sCommand; tUp = tUp.parent)
		{
			if (tUp.name.Replace("(Clone)", "") + ":" + sClick == sCommand)
			{
				return true;
			}
		}
		return sClick == sCommand;
	}

	#endregion

	#region Reading a scene

	// a label of that name under the object
	public static UILabel Label(Transform tParent, string sName)
	{
		return Obj(tParent, sName, "UILabel").GetComponent<UILabel>();
	}

	public static GameObject Obj(string sName, params string[] aComponents)
	{
		return Obj(null, sName, aComponents);
	}

	// an object with components given as "Class field=value sub.field=value ..."
	public static GameObject Obj(Transform tParent, string sName, params string[] aComponents)
	{
		GameObject oObject = new GameObject(sName);
		if (tParent != null)
		{
			oObject.transform.parent = tParent;
		}
		foreach (string sSpec in aComponents)
		{
			string[] aParts = sSpec.Split(' ');
			Type oType = Find(aParts[0]);
			if (oType == null)
			{
				continue;
			}
			Component oComponent = oObject.GetComponent(oType) ?? oObject.AddComponent(oType);
			Defaults(oComponent, 0);
			foreach (string sField in aParts.Skip(1))
			{
				int n = sField.IndexOf('=');
				Set(oComponent, sField.Substring(0, n), sField.Substring(n + 1));
			}
		}
		return oObject;
	}

	public static ScriptableObject Asset(string sClass)
	{
		Type oType = Find(sClass);
		if (oType == null)
		{
			return null;
		}
		ScriptableObject oAsset = ScriptableObject.CreateInstance(oType);
		Defaults(oAsset, 0);
		return oAsset;
	}

	public static Type Find(string sClass)
	{
		Type oType = Type.GetType(sClass + ", Assembly-CSharp") ?? Type.GetType(sClass + ", NGUI") ?? Type.GetType("UnityEngine." + sClass + ", UnityEngine");
		if (oType == null)
		{
			Missing.Add(sClass);
		}
		return oType;
	}

	public static void Set(GameObject oObject, string sClass, string sPath, object oValue)
	{
		Type oType = Find(sClass);
		if (oType != null && oObject.GetComponent(oType) != null)
		{
			Set(oObject.GetComponent(oType), sPath, oValue);
		}
	}

	// a serialized field by its path; text is read as the field's type
	public static void Set(object oTarget, string sPath, object oValue)
	{
		string[] aPath = sPath.Split('.');
		for (int i = 0; i < aPath.Length; i++)
		{
			FieldInfo oField = FieldOf(oTarget.GetType(), aPath[i]);
			if (i < aPath.Length - 1)
			{
				oTarget = oField.GetValue(oTarget);
				continue;
			}
			Type oType = oField.FieldType;
			if (oValue is string sValue && oType != typeof(string))
			{
				oValue = oType.IsEnum ? Enum.Parse(oType, sValue) : Convert.ChangeType(sValue, oType, System.Globalization.CultureInfo.InvariantCulture);
			}
			oField.SetValue(oTarget, oValue);
		}
	}

	static FieldInfo FieldOf(Type oType, string sName)
	{
		for (; oType != null; oType = oType.BaseType)
		{
			FieldInfo oField = oType.GetField(sName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (oField != null)
			{
				return oField;
			}
		}
		throw new MissingFieldException(sName);
	}

	// what Unity's reading of a scene leaves in a serialized field that the file doesn't set:
	// empty strings, lists and arrays, and a new object of each serializable class
	static void Defaults(object oTarget, int nDepth)
	{
		for (Type oType = oTarget.GetType(); oType != null && oType.Assembly.GetName().Name == "Assembly-CSharp"; oType = oType.BaseType)
		{
			foreach (FieldInfo oField in oType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (oField.IsInitOnly || oField.IsNotSerialized || !(oField.IsPublic || oField.IsDefined(typeof(SerializeField))) || oField.GetValue(oTarget) != null)
				{
					continue;
				}
				Type oFieldType = oField.FieldType;
				if (oFieldType == typeof(string))
				{
					oField.SetValue(oTarget, string.Empty);
				}
				else if (oFieldType.IsArray)
				{
					oField.SetValue(oTarget, Array.CreateInstance(oFieldType.GetElementType(), 0));
				}
				else if (oFieldType.IsGenericType && oFieldType.GetGenericTypeDefinition() == typeof(List<>))
				{
					oField.SetValue(oTarget, Activator.CreateInstance(oFieldType));
				}
				else if (nDepth < 4 && oFieldType.IsClass && oFieldType.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(oFieldType) && oFieldType.GetConstructor(Type.EmptyTypes) != null)
				{
					object oValue = Activator.CreateInstance(oFieldType);
					Defaults(oValue, nDepth + 1);
					oField.SetValue(oTarget, oValue);
				}
			}
		}
	}

	#endregion
}
