using System;
using System.Collections.Generic;
using UnityEngine;

// The title and login scenes as the game's scene files hold them, and the prefabs their code shows: the title's
// log-in button and its Stage's play button prefabber, the login scene's incentive popup, the Facebook "logging in"
// dialog with its cancel button.
// Only the objects and serialized fields the code looks up. No art.
public static class TitleScenes
{
	public static void Register()
	{
		EngineLoop.AddToScene("init", () => Scenes.Obj(GameObject.Find("Game").transform, "ZFacebookWrapper", "ZFacebookWrapper"));
		EngineLoop.AddToScene("title", Title);
		EngineLoop.AddToScene("login", Login);
		EngineLoop.RegisterResource("UIFacebookIncentivizedPopup", IncentivizedPopup);
		EngineLoop.RegisterResource("pfPlayButton", PlayPrefabber);
		EngineLoop.RegisterResource("FacebookLoggingInDialog", () => Button(Scenes.Obj("FacebookLoggingInDialog"), "cancel_facebook_login", "#Cancel").transform.parent.gameObject);
		EngineLoop.AddToResource("UIGlobal", oGlobal =>
		{
			Scenes.Set(oGlobal, "UIGlobal", "m_UI.facebookDialogPrefab", Resources.Load("FacebookLoggingInDialog"));
			Scenes.Set(oGlobal, "UIGlobal", "m_UI.ftuePrefab", PhotoScenes.Tutorial());
		});
	}

	static GameObject Button(GameObject oParent, string sCommand, string sText, params string[] aMore)
	{
		List<string> aComponents = new List<string> { "UIButtonZ m_ClickCommand=" + sCommand, "UILabel text=" + sText };
		aComponents.AddRange(aMore);
		return Scenes.Obj(oParent.transform, sCommand, aComponents.ToArray());
	}

	// the left button logs in (its label says so once the automatic login failed); the right one plays on
	static void Title()
	{
		GameObject oTitle = UnityEngine.Object.FindObjectOfType<UITitleScreen>().gameObject;
		Button(oTitle, "facebooklogin", "#Play", "UIButtonZ m_ButtonLocation=Title", "UIPlayConnectedButton");
		GameObject.Find("PlayButton").AddComponent<UIPlayLocalButton>();
		oTitle.AddComponent<Stage>().m_PlayButton = (GameObject)Resources.Load("pfPlayButton");
	}

	// the Stage's play button: a prefabber of a button whose message reaches it
	static GameObject PlayPrefabber()
	{
		GameObject oPrefabber = Scenes.Obj("pfPlayButton");
		oPrefabber.AddComponent<UIPrefabber>().m_Prefab = Button(Scenes.Obj("PlayWidget"), "pfPlayButton", "#UI_Play", "UIButtonMessage").transform.parent.gameObject;
		return oPrefabber;
	}

	static void Login()
	{
		GameObject oLogin = GameObject.Find("Login");
		Scenes.Set(oLogin, "Login", "m_IncentivizedLoginRewardPrefab", Resources.Load("UIFacebookIncentivizedPopup"));
		Scenes.Set(oLogin, "Login", "m_IncentivizedLoginRewardPrefabAlternate", Resources.Load("UIFacebookIncentivizedPopup"));
	}

	// before the login it offers the login; after it, the reward
	static GameObject IncentivizedPopup()
	{
		GameObject oPopup = Scenes.Obj("UIFacebookIncentivizedPopup", "UIFacebookIncentivizedPopup");
		Scenes.Set(oPopup, "UIFacebookIncentivizedPopup", "m_PreLoginList", new List<GameObject> { Button(oPopup, "facebooklogin", "#Facebook_Login") });
		Scenes.Set(oPopup, "UIFacebookIncentivizedPopup", "m_PostLoginList", new List<GameObject> { Button(oPopup, "collectincentivizedloginreward", "#Collect") });
		return oPopup;
	}
}
