using System;
using System.Collections.Generic;
using UnityEngine;

// The friends, sharing and cutscene scenes and prefabs as the game's scene files hold them: the game's
// components and the children their code looks up or binds. No art.
public static class FriendScenes
{
	public static void Register()
	{
		EngineLoop.RegisterScene("chapterintro", () => Cutscene(null));
		EngineLoop.RegisterScene("chaptermidlevel", () => Cutscene(null));
		EngineLoop.RegisterScene("chapteroutro", () => Cutscene(Resources.Load("Cutscenes/ChapterShare") as GameObject));
		EngineLoop.RegisterResource("Cutscenes/ChapterScene", () => Scenes.Obj("ChapterScene", "CutsceneEffects"));
		EngineLoop.AddToResource("Cutscenes/ChapterScene", ChapterClip);
		EngineLoop.RegisterResource("Cutscenes/ChapterShare", () => Scenes.Obj("ChapterShare", "ShareFromCutsceneActor"));
		EngineLoop.RegisterResource("Cutscenes/ContinueUI", ContinueUI);
		EngineLoop.RegisterResource("Share/CommonScene", ShareScene);
		EngineLoop.RegisterResource("Share/UIShare", ShareUI);
		EngineLoop.RegisterResource("Share/ShareReward", () => Scenes.Obj("ShareReward", "UIButtonZ m_ClickCommand=collectsharereward"));
		EngineLoop.AddToResource("MapButton", o => Friend(o));
		EngineLoop.AddToResource("UIMapHUD", o => Hud(o));
		EngineLoop.AddToScene("map", () =>
		{
			Scenes.Obj(GameObject.Find("Map").transform, "FriendSettingsExit", "StageSet m_ButtonZExit=facebooksettings m_NextState=friends_stats_screen");
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_AppRequests", "UIReceiveAppRequests");
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_AskFriends", "UIInviteFriends");
		});
		EngineLoop.RegisterResource("UIReceiveAppRequests", AppRequests);
		EngineLoop.RegisterResource("FriendGift", FriendGift);
		EngineLoop.RegisterResource("HighScoreFriend", HighScoreFriend);
		EngineLoop.RegisterResource("UIInviteFriends", InviteFriends);
		EngineLoop.RegisterResource("InviteFriendItem", InviteFriendItem);
		EngineLoop.AddToResource("UINoMoreLivesPopup", oPopup =>
		{
			GameObject oAsk = Scenes.Obj(oPopup.transform, "AskFriendsForLife", "UIButtonZ");
			oAsk.GetComponent<UIButtonZ>().m_ClickCommand = "ask friends for life";
			oAsk.SetActive(false);
			Scenes.Set(oPopup, "UINoMoreLivesPopup", "m_AskFriendsForLifeButtonZ", oAsk.GetComponent<UIButtonZ>());
		});
		EngineLoop.RegisterScene("friends_stats_screen", () =>
		{
			GameObject oScreen = Scenes.Obj("FriendSettings", "FacebookFriendSettingsLauncher", "StageSet m_NextState=map");
			Scenes.Set(oScreen, "FacebookFriendSettingsLauncher", "m_UI", Resources.Load("UIFacebookFriendSettings") as GameObject);
		});
		EngineLoop.RegisterResource("UIFacebookFriendSettings", FriendSettings);
		EngineLoop.RegisterResource("FriendSetting", () =>
		{
			GameObject oSetting = Friend(Scenes.Obj("FriendSetting", "UIFriendSetting"));
			Scenes.Set(oSetting, "UIFriendSetting", "nameLabel", Scenes.Label(oSetting.transform, "Name"));
			UIToggle oShow = Scenes.Obj(oSetting.transform, "ShowPhoto", "UIToggle").GetComponent<UIToggle>();
			oShow.onChange.Add(new EventDelegate(oSetting.GetComponent<UIFriendSetting>().onCheckboxToggled));
			Scenes.Set(oSetting, "UIFriendSetting", "checkBox", oShow);
			return oSetting;
		});
		EngineLoop.AddToResource("UIGlobal", oUI =>
		{
			Scenes.Set(oUI, "UIGlobal", "m_UI.bannerNotificationPrefab", Resources.Load("BannerNotification") as GameObject);
		});
		EngineLoop.RegisterResource("BannerNotification", () =>
		{
			GameObject oBanner = Scenes.Obj("BannerNotification", "UIBannerNotification");
			Scenes.Set(oBanner, "UIBannerNotification", "m_Msg", Scenes.Label(oBanner.transform, "Msg"));
			return oBanner;
		});
		EngineLoop.AddToScene("init", Managers);
		EngineLoop.RegisterResource("Share/SocialSlidein", ShareUI);
		EngineLoop.AddToResource("UIPrePostGame", PostGameShare);
		EngineLoop.AddToResource<PostGameAnims>("WinLoseAnims/PostGameAnims", oAnims =>
		{
			for (int i = 1; i <= 3; i++)
			{
				oAnims.m_PostGameAnims.Add(new PostGameAnim { prefabName = "Win" + i, starCount = i, minLevel = 1, maxLevel = 999 });
			}
		});
		for (int i = 1; i <= 3; i++)
		{
			string sName = "Win" + i;
			EngineLoop.RegisterResource("WinLoseAnims/" + sName, () => Scenes.Obj(sName));
		}
		EngineLoop.RegisterResource("Share/ScoreScene", () =>
		{
			GameObject oScene = Scenes.Obj("ScoreScene", "PostGameScoreScene");
			Scenes.Set(oScene, "PostGameScoreScene", "m_ScoreLabel", Scenes.Label(oScene.transform, "Score"));
			return oScene;
		});
		EngineLoop.RegisterScene("levelend_score_share", () =>
		{
			GameObject oShare = Scenes.Obj("LevelEndScoreShare", "LevelEndShareCreator", "LevelEndScoreShare", "StageSet m_NextState=map");
			LevelEndShareCreator.ShareInfo oInfo = new LevelEndShareCreator.ShareInfo { m_ScenePrefab = "Share/ScoreScene", m_ShareText = new SocialShareText(), m_AssociatedPostGameAnims = new List<string> { "Win1", "Win2", "Win3" } };
			Scenes.Set(oShare, "LevelEndShareCreator", "m_ShareInfoList", new List<LevelEndShareCreator.ShareInfo> { oInfo });
		});
		EngineLoop.RegisterScene("levelend_share", () =>
		{
			GameObject oShare = Scenes.Obj("LevelEndShare", "StagedShareCreator", "LevelEndIntermittentShare", "StageSet m_NextState=map");
			StagedShareCreator.ShareInfo oInfo = new StagedShareCreator.ShareInfo { m_ScenePrefab = Resources.Load("Share/ScoreScene") as GameObject };
			Scenes.Set(oShare, "StagedShareCreator", "m_ShareInfoList", new List<StagedShareCreator.ShareInfo> { oInfo });
		});
	}

	// the round's post game popup: its share buttons (the share popup over the round, the score's own share stage),
	// the screenshot plane and what hides while sharing
	static void PostGameShare(GameObject oPopup)
	{
		UIPrePostGame oUI = oPopup.GetComponent<UIPrePostGame>();
		Transform t = oUI.m_Success.transform;
		oUI.m_ShareButton = Scenes.Obj(t, "sharescore", "UIButtonZ m_ClickCommand=sharescore");
		oUI.m_DisableForShareObjects.Add(oUI.m_ShareButton);
		oUI.m_DisableForShareObjects.Add(Scenes.Obj(t, "sharescore_new", "UIButtonZ m_ClickCommand=sharescore_new"));
		oUI.m_ScreenShotPlane = Scenes.Obj(oPopup.transform, "ScreenShotPlane");
		oUI.m_ScreenShotPlane.SetActive(false);
	}

	// the common share scene: the camera that takes the picture and the picture's corners
	static GameObject ShareScene()
	{
		GameObject oScene = Scenes.Obj("ShareScene", "ShareScreenshotHelper");
		Transform t = oScene.transform;
		Scenes.Set(oScene, "ShareScreenshotHelper", "m_Camera", Scenes.Obj(t, "ShareCamera", "Camera").GetComponent<Camera>());
		// the picture's corners, apart in front of the camera
		Scenes.Set(oScene, "ShareScreenshotHelper", "m_TopLeftCorner", Scenes.Obj(t, "TopLeft").transform);
		Scenes.Set(oScene, "ShareScreenshotHelper", "m_BottomRightCorner", Scenes.Obj(t, "BottomRight").transform);
		t.Find("TopLeft").localPosition = new Vector3(-4, 3, 10);
		t.Find("BottomRight").localPosition = new Vector3(4, -3, 10);
		return oScene;
	}

	// the share popup: a button for each way to share, and no thanks
	static GameObject ShareUI()
	{
		GameObject oUI = Scenes.Obj("UIShare", "UIShare");
		foreach (string sCommand in new[] { "screenshottofacebook", "tweetscreenshot", "emailscreenshot", "savetodevice", "NoThanks" })
		{
			Scenes.Obj(oUI.transform, sCommand, "UIButtonZ m_ClickCommand=" + sCommand);
		}
		return oUI;
	}

	// the map HUD's invite button, and the player's own photo that opens the friends' settings
	static GameObject Hud(GameObject oHud)
	{
		Scenes.Obj(oHud.transform, "InviteFriends", "UIButtonZ m_ClickCommand=invitefriends m_ButtonLocation=MapHUD");
		Scenes.Obj(oHud.transform, "AppRequests", "UIButtonZ m_ClickCommand=apprequests", "UIAppRequestsButton");
		HighScores(oHud.transform);
		Friend(Scenes.Obj(oHud.transform, "FacebookSettings", "UIButtonZ m_ClickCommand=facebooksettings", "UIFacebookFriend", "UIFacebookSettings"));
		return oHud;
	}

	// the friends' settings: a page of friends (each with its show-photo box), the page buttons and numbers
	static GameObject FriendSettings()
	{
		GameObject oUI = Scenes.Obj("UIFacebookFriendSettings", "UIFacebookFriendSettings");
		Transform t = oUI.transform;
		GameObject oHasFriends = Scenes.Obj(t, "HasFriends");
		Scenes.Set(oUI, "UIFacebookFriendSettings", "friendsGrid", Scenes.Obj(oHasFriends.transform, "Grid", "UIGrid").GetComponent("UIGrid"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_PrevButton", Scenes.Obj(oHasFriends.transform, "Prev", "UIButtonZ m_ClickCommand=prevpage"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_NextButton", Scenes.Obj(oHasFriends.transform, "Next", "UIButtonZ m_ClickCommand=nextpage"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_PageCurrentLabel", Scenes.Label(oHasFriends.transform, "Page"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_PageMaxLabel", Scenes.Label(oHasFriends.transform, "Pages"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_HasFriends", oHasFriends);
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_NoFriends", Scenes.Obj(t, "NoFriends"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_LoadingIcon", Scenes.Obj(t, "Loading"));
		Scenes.Set(oUI, "UIFacebookFriendSettings", "m_FriendSettingPrefab", Resources.Load("FriendSetting") as GameObject);
		Scenes.Obj(t, "Back", "UIButtonZ m_ClickCommand=backbutton");
		return oUI;
	}

	// the level's high scores among friends: their list, its title, the no-scores sign, the ask-permission sign
	static void HighScores(Transform tParent)
	{
		GameObject oScores = Scenes.Obj(tParent, "HighScores", "UILoggedInObjects", "UIHighScore");
		Transform t = oScores.transform;
		Scenes.Set(oScores, "UIHighScore", "m_HighScoreRoot", Scenes.Obj(t, "Scores", "UIGrid").GetComponent("UIGrid"));
		Scenes.Set(oScores, "UIHighScore", "highScoreFriendPrefab", Resources.Load("HighScoreFriend") as GameObject);
		Scenes.Set(oScores, "UIHighScore", "highScoreTitle", Scenes.Obj(t, "Title"));
		Scenes.Set(oScores, "UIHighScore", "noHighScores", Scenes.Obj(t, "NoScores"));
		Scenes.Set(oScores, "UIHighScore", "m_RequestPermissionsRoot", Scenes.Obj(t, "RequestPermissions", "UIButtonZ m_ClickCommand=requestfriendspermissions"));
	}

	// a friend's (or the player's) high score: rank, score, and the invite for a friend without a score
	static GameObject HighScoreFriend()
	{
		GameObject oFriend = Friend(Scenes.Obj("HighScoreFriend", "UIHighScoreFriend"));
		Transform t = oFriend.transform;
		Scenes.Set(oFriend, "UIHighScoreFriend", "rankLabel", Scenes.Label(t, "Rank"));
		Scenes.Set(oFriend, "UIHighScoreFriend", "scoreLabel", Scenes.Label(t, "Score"));
		GameObject oInvite = Scenes.Obj(t, "Invite");
		Scenes.Set(oFriend, "UIHighScoreFriend", "inviteRoot", oInvite);
		Scenes.Obj(oInvite.transform, "Button", "UIButtonZ m_ClickCommand=invitehighscorefriend").GetComponent<UIButtonZ>().m_Owner = oFriend;
		return oFriend;
	}

	// the friends to ask or invite: title, search (its submit filters the list), select all, the scrolling list of
	// friends in a clipped panel, send all, cancel
	static GameObject InviteFriends()
	{
		GameObject oUI = Scenes.Obj("UIInviteFriends", "UIInviteFriends");
		Transform t = oUI.transform;
		UIInviteFriends oInvite = oUI.GetComponent<UIInviteFriends>();
		Scenes.Set(oUI, "UIInviteFriends", "friendGiftPrefab", Resources.Load("InviteFriendItem") as GameObject);
		Scenes.Set(oUI, "UIInviteFriends", "title", Scenes.Label(t, "Title"));
		Scenes.Set(oUI, "UIInviteFriends", "SelectAllToggle", Scenes.Obj(t, "SelectAll", "UIToggle").GetComponent<UIToggle>());
		foreach (string sPart in new[] { "AllFriendsTab", "GameFriendsTab", "loadingIcon" })
		{
			Scenes.Set(oUI, "UIInviteFriends", sPart, Scenes.Obj(t, sPart));
		}
		Scenes.Set(oUI, "UIInviteFriends", "cancelButton", Scenes.Obj(t, "Cancel", "UIButtonZ m_ClickCommand=cancel").GetComponent<UIButtonZ>());
		Scenes.Set(oUI, "UIInviteFriends", "sendAllButton", Scenes.Obj(t, "SendAll", "UIButtonZ m_ClickCommand=sendall_invites").GetComponent<UIButtonZ>());
		UIInput oSearch = Scenes.Obj(t, "Search", "UIInput").GetComponent<UIInput>();
		oSearch.onSubmit.Add(new EventDelegate(oInvite.OnSearchInputChanged));
		Scenes.Set(oUI, "UIInviteFriends", "m_SearchInput", oSearch);
		GameObject oCancelSearch = Scenes.Obj(t, "CancelSearch", "UIButtonZ");
		oCancelSearch.GetComponent<UIButtonZ>().m_ClickCommand = "cancel facebook invite search";
		Scenes.Set(oUI, "UIInviteFriends", "m_CancelSearchButton", oCancelSearch);
		GameObject oPanel = Scenes.Obj(t, "List", "UIPanel");
		oPanel.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 400f, 500f);
		Scenes.Set(oUI, "UIInviteFriends", "grid", Scenes.Obj(oPanel.transform, "Grid", "UIDynamicScrollGrid m_ItemHeight=100 m_ItemWidth=400 m_Columns=1").GetComponent("UIDynamicScrollGrid"));
		return oUI;
	}

	// a friend in the invite list: name, photo (or the loading sign), the kind of ask, the box that picks him
	static GameObject InviteFriendItem()
	{
		GameObject oItem = Scenes.Obj("InviteFriendItem", "UIInviteFriendItem");
		Transform t = oItem.transform;
		Scenes.Set(oItem, "UIInviteFriendItem", "m_NameLabel", Scenes.Label(t, "Name"));
		Scenes.Set(oItem, "UIInviteFriendItem", "m_FacebookIcon", Scenes.Obj(t, "Photo", "UITexture").GetComponent("UITexture"));
		foreach (string sPart in new[] { "m_LoadingRoot", "m_GateIcon", "m_HeartIcon" })
		{
			Scenes.Set(oItem, "UIInviteFriendItem", sPart, Scenes.Obj(t, sPart));
		}
		UIToggle oToggle = Scenes.Obj(t, "Pick", "UIToggle").GetComponent<UIToggle>();
		oToggle.onChange.Add(new EventDelegate(oItem.GetComponent<UIInviteFriendItem>().OnToggle));
		Scenes.Set(oItem, "UIInviteFriendItem", "m_Toggle", oToggle);
		return oItem;
	}

	// the player's messages: the list of gifts and requests, its groups and labels, collect all, send all, close
	static GameObject AppRequests()
	{
		GameObject oUI = Scenes.Obj("UIReceiveAppRequests", "UIReceiveAppRequests");
		Transform t = oUI.transform;
		Scenes.Set(oUI, "UIReceiveAppRequests", "friendGiftPrefab", Resources.Load("FriendGift") as GameObject);
		Scenes.Set(oUI, "UIReceiveAppRequests", "grid", Scenes.Obj(t, "Grid", "UIGrid").GetComponent("UIGrid"));
		Scenes.Set(oUI, "UIReceiveAppRequests", "m_Title", Scenes.Label(t, "Title"));
		Scenes.Set(oUI, "UIReceiveAppRequests", "centerLabel", Scenes.Obj(t, "CenterLabel", "UILabel"));
		foreach (string sGroup in new[] { "noMessagesGroup", "noMessagesFriendsGroup", "newGiftsGroup", "newRequestsGroup", "newGiftsAndRequestsGroup", "loginGroup", "friendsStatsButton", "loadingIcon", "m_InviteButton" })
		{
			Scenes.Set(oUI, "UIReceiveAppRequests", sGroup, Scenes.Obj(t, sGroup));
		}
		foreach (string sGroup in new[] { "newGiftsGroup", "newGiftsAndRequestsGroup" })
		{
			Scenes.Obj(oUI.transform.Find(sGroup), "CollectAll", "UIButtonZ m_ClickCommand=collectall");
		}
		foreach (string sGroup in new[] { "newRequestsGroup", "newGiftsAndRequestsGroup" })
		{
			Scenes.Obj(oUI.transform.Find(sGroup), "SendAll", "UIButtonZ m_ClickCommand=sendall");
		}
		Scenes.Set(oUI, "UIReceiveAppRequests", "cancel", Scenes.Obj(t, "Cancel", "UIButtonZ m_ClickCommand=cancel").GetComponent("UIButtonZ"));
		return oUI;
	}

	// a gift or request from a friend: his photo, the texts, the gift's kind, its button and whether it's done
	static GameObject FriendGift()
	{
		GameObject oGift = Friend(Scenes.Obj("FriendGift", "UIFriendGift"));
		Transform t = oGift.transform;
		foreach (string sLabel in new[] { "titleLabel", "descriptionLabel" })
		{
			Scenes.Set(oGift, "UIFriendGift", sLabel, Scenes.Label(t, sLabel));
		}
		foreach (string sGroup in new[] { "giftHearts", "giftGate", "fulfilledGroup", "inventoryFullGroup", "inventoryNotFullGroup" })
		{
			Scenes.Set(oGift, "UIFriendGift", sGroup, Scenes.Obj(t, sGroup));
		}
		GameObject oUnfulfilled = Scenes.Obj(t, "unfulfilledGroup");
		Scenes.Set(oGift, "UIFriendGift", "unfulfilledGroup", oUnfulfilled);
		GameObject oButton = Scenes.Obj(oUnfulfilled.transform, "Button", "UIButtonZ m_ClickCommand=fulfillrequest");
		Scenes.Set(oGift, "UIFriendGift", "buttonLabel", Scenes.Label(oButton.transform, "Label"));
		return oGift;
	}

	// a friend's place (a level node, a friend in a list): the marker its friend's icon is built on
	static GameObject Friend(GameObject oFriend)
	{
		UIPrefabHelper oHelper = oFriend.GetComponent<UIPrefabHelper>();
		if (oHelper == null)
		{
			oHelper = oFriend.AddComponent<UIPrefabHelper>();
		}
		oHelper.prefabMarkers.Add(new UIPrefabMarker { m_Prefab = Resources.Load("FacebookIcon") as GameObject, m_Marker = Scenes.Obj(oFriend.transform, "FriendIcon") });
		return oFriend;
	}

	// the managers under Game: friends' pictures, sharing, photos
	static void Managers()
	{
		Transform tGame = GameObject.Find("Game").transform;
		Scenes.Obj(tGame, "zFacebookImageCache", "zFacebookImageCache");
		Scenes.Obj(tGame, "IntermittentShareManager", "IntermittentShareManager m_CommonScenePrefab=Share/CommonScene m_CommonUIPrefab=Share/UIShare");
		Scenes.Obj(tGame, "zSocial", "zSocial m_ShareRewardPrefab=Share/ShareReward m_SocialSlideinPrefab=Share/SocialSlidein");
	}

	// a chapter cutscene: one scene (with its share scene, if any), then the continue popup; the stage goes back to the map
	static void Cutscene(GameObject oShare)
	{
		GameObject oCutscene = Scenes.Obj("ChapterCutscene", "ChapterCutscene", "StageSet m_NextState=map");
		ChapterCutscene.Cutscene.Scene oScene = new ChapterCutscene.Cutscene.Scene { m_ScenePrefab = Resources.Load("Cutscenes/ChapterScene") as GameObject, m_SharePrefab = oShare };
		Scenes.Set(oCutscene, "ChapterCutscene", "m_Cutscene.m_Scenes", new List<ChapterCutscene.Cutscene.Scene> { oScene });
		Scenes.Set(oCutscene, "ChapterCutscene", "m_ContinueUI", Resources.Load("Cutscenes/ContinueUI") as GameObject);
	}

	// the chapter scene's clip, played as the scene starts: it ends on its last frame, whose event freezes the cutscene
	static void ChapterClip(GameObject oScene)
	{
		AnimationClip oClip = new AnimationClip { name = "Cutscene", length = 5f, legacy = true };
		oClip.AddEvent(new AnimationEvent { functionName = "RaiseAnimatorEvent", stringParameter = "FreezeFrame", time = 5f });
		oScene.AddComponent<Animation>().clip = oClip;
		oScene.AddComponent<AnimatorEventListener>();
		oScene.AddComponent<AnimationHelper>().m_Sequence = new List<AnimationHelper.AnimData> { new AnimationHelper.AnimData { m_Animation = "Cutscene", m_Speed = 1f } };
	}

	// the story stop popup: title, chapter stars, its next button
	static GameObject ContinueUI()
	{
		GameObject oUI = Scenes.Obj("ContinueUI", "UIStoryStopShare");
		Transform t = oUI.transform;
		Scenes.Set(oUI, "UIStoryStopShare", "m_TitleLabel", Scenes.Label(t, "Title"));
		Scenes.Set(oUI, "UIStoryStopShare", "m_StarLabel", Scenes.Label(t, "Stars"));
		GameObject oStar2 = Scenes.Obj(t, "Star2");
		GameObject oStar3 = Scenes.Obj(t, "Star3");
		oStar2.SetActive(false);
		oStar3.SetActive(false);
		Scenes.Set(oUI, "UIStoryStopShare", "m_Star2", oStar2);
		Scenes.Set(oUI, "UIStoryStopShare", "m_Star3", oStar3);
		Scenes.Set(oUI, "UIStoryStopShare", "MidStopDisable", new List<GameObject> { Scenes.Obj(t, "ChapterStars") });
		Scenes.Obj(t, "Next", "UIButtonZ m_ClickCommand=next");
		return oUI;
	}
}
