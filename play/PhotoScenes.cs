using System;
using System.Collections.Generic;
using UnityEngine;

// The photo booth state's scene (the local friends screen: the chef's and the friends' slots) and its prefabs: the
// photo booth popup with its head, icon and buttons, the friend and chef avatars; the map HUD's local friends button.
// Only the objects and serialized fields the code looks up. No art.
public static class PhotoScenes
{
	public const int FRIEND_SLOTS = 5;

	public static void Register()
	{
		EngineLoop.AddToScene("init", Init);
		EngineLoop.AddToScene("map", () => Scenes.Obj(GameObject.Find("Map").transform, "LocalFriendsExit", "StageSet m_ButtonZExit=showlocalfriendslist m_NextState=photobooth"));
		EngineLoop.RegisterScene("photobooth", LocalFriends);
		EngineLoop.RegisterResource("PhotoBooth", Booth);
		EngineLoop.RegisterResource("BoothHead", () => Head(Scenes.Obj("BoothHead")).gameObject);
		EngineLoop.RegisterResource("FacebookIcon", Icon);
		EngineLoop.RegisterResource("LocalFriendAvatar", () => Avatar(Scenes.Obj("LocalFriendAvatar", "FriendBuilder m_FriendType=Local", "Animator", "AnimatorUtils")));
		EngineLoop.RegisterResource("BaseHead", () => Head("BaseHead", true));
		EngineLoop.RegisterResource("CharHeads/Head", () => Head("Head", false));
		EngineLoop.RegisterResource("CharBodies/Body", Body);
		EngineLoop.RegisterResource("ControllerMappings", () => new ControllerMappings { m_ControllerMappings = new List<ControllerMapping>(), m_DefaultController = new RuntimeAnimatorController() });
		EngineLoop.RegisterResource("ChefAvatar", () => Avatar(Scenes.Obj("ChefAvatar", "Animator", "AnimatorUtils", "ChefBuilder")));
		EngineLoop.RegisterResource("Share/LocalFriendsScene", LocalFriendsScene);
		EngineLoop.AddToResource("UIMapHUD", oMapHud =>
		{
			GameObject oButton = Button(oMapHud, "showlocalfriendslist", "UILocalFriendButton");
			oButton.GetComponent<UILocalFriendButton>().badgeRoot = Scenes.Obj(oButton.transform, "Badge");
			oButton.GetComponent<UILocalFriendButton>().m_BadgeLabel = Scenes.Label(oButton.transform, "BadgeCount");
		});
	}

	static GameObject Button(GameObject oParent, string sCommand, params string[] aMore)
	{
		List<string> aComponents = new List<string> { "UIButtonZ m_ClickCommand=" + sCommand };
		aComponents.AddRange(aMore);
		return Scenes.Obj(oParent.transform, sCommand, aComponents.ToArray());
	}

	// an avatar of the local friends screen: its edit button, its animator's controller with the booth's outro and intro
	// (the triggers the list sets), whose ends send the events the list waits for
	static GameObject Avatar(GameObject oAvatar)
	{
		Button(oAvatar, "EditUser");
		oAvatar.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { Clip("TriggerLocalFriendOutro", "BoothExitComplete"), Clip("TriggerLocalFriendIntro", "BoothEntranceComplete") } };
		return oAvatar;
	}

	static AnimationClip Clip(string sName, string sEndEvent)
	{
		AnimationClip oClip = new AnimationClip { name = sName, length = 0.5f };
		oClip.AddEvent(new AnimationEvent { functionName = "RaiseAnimatorEvent", stringParameter = sEndEvent, time = oClip.length });
		return oClip;
	}

	static GameObject Child(GameObject oParent, string sName, params string[] aButtons)
	{
		GameObject oChild = Scenes.Obj(oParent.transform, sName);
		foreach (string sCommand in aButtons)
		{
			Button(oChild, sCommand);
		}
		return oChild;
	}

	// the photo utilities and the play games client under Game; the score share stage's local friends share (set up once the
	// friend scenes are registered); this build's own achievement ids (the game's are in a scene file that isn't here)
	static void Init()
	{
		Transform tGame = GameObject.Find("Game").transform;
		Game oGame = tGame.GetComponent<Game>();
		oGame.m_PFBaseHead = (GameObject)Resources.Load("BaseHead");
		oGame.m_HeadAssets = new List<string> { "Head" };
		oGame.m_BodyAssets = new List<BodyAsset> { new BodyAsset { m_AssetName = "Body" } };
		Scenes.Obj(tGame, "PhotoUtils", "PhotoUtils");
		Scenes.Obj(tGame, "ZGooglePlayGamesClient", "ZGooglePlayGamesClient");
		EngineLoop.AddToScene("levelend_score_share", () => UnityEngine.Object.FindObjectOfType<LevelEndShareCreator>().m_ShareInfoList.Add(new LevelEndShareCreator.ShareInfo
		{
			m_ScenePrefab = "Share/LocalFriendsScene", m_ShareText = new SocialShareText(), m_AssociatedPostGameAnims = new List<string> { "LocalFriends" }
		}));
		foreach (GameMetaPlatform.Achievement eAchievement in Enum.GetValues(typeof(GameMetaPlatform.Achievement)))
		{
			GameMetaPlatform.AchievementInfo oInfo = new GameMetaPlatform.AchievementInfo { m_GooglePlayID = eAchievement.ToString(), m_ProgressMaxValue = 100 };
			tGame.GetComponentInChildren<GameMetaPlatform>().m_AchievementList.Add(new GameMetaPlatform.AchievementListEntry { m_Achievement = eAchievement, m_Info = oInfo });
		}
	}

	// the local friends screen: the chef's slot, the friends' slots, the count, its buttons
	static void LocalFriends()
	{
		Scenes.Obj("Stage", "StageSet");
		GameObject oList = Scenes.Obj("LocalFriends", "UILocalFriendsList");
		UILocalFriendsList oFriends = oList.GetComponent<UILocalFriendsList>();
		oFriends.m_PhotoPrefab = (GameObject)Resources.Load("PhotoBooth");
		oFriends.m_LocalFriendAvatarPrefab = (GameObject)Resources.Load("LocalFriendAvatar");
		oFriends.m_MyAvatarPrefab = (GameObject)Resources.Load("ChefAvatar");
		oFriends.m_MyAvatar = Child(oList, "MyAvatar");
		for (int i = 0; i < FRIEND_SLOTS; i++)
		{
			oFriends.m_Friends.Add(Child(oList, "Friend" + i));
		}
		oFriends.m_FriendCount = Scenes.Label(oList.transform, "FriendCount");
		oFriends.m_FriendReward = Child(oList, "FriendReward");
		Child(oList, "Buttons", "backbutton", "localfriendlistshare", "showHelp");
	}

	// the local friends' share stage (the score share's, for the LocalFriends cutscene): the chef and a friend, their heads
	// and bodies those of the cutscene's actors
	static GameObject LocalFriendsScene()
	{
		GameObject oScene = Scenes.Obj("LocalFriendsScene");
		foreach (string sActor in new[] { "chef", "friend1" })
		{
			GameObject oActor = Scenes.Obj(oScene.transform, sActor, "ShareFromCutsceneActor m_CutsceneActorID=" + sActor);
			Scenes.Set(oActor, "ShareFromCutsceneActor", "m_HeadAnchor", Scenes.Obj(oActor.transform, "HeadAnchor").transform);
		}
		return oScene;
	}

	// the global UI's tutorial dialog (the help tips): its text, the chef that says it
	public static GameObject Tutorial()
	{
		GameObject oDialog = Scenes.Obj("FTUE", "UITutorialDialog", "TweenScale");
		UITutorialDialog oTutorial = oDialog.GetComponent<UITutorialDialog>();
		oTutorial.m_InstructionLabel = Scenes.Label(oDialog.transform, "Instruction");
		oTutorial.m_defaultZenneRixBuilder = Scenes.Obj(oDialog.transform, "ZenneRix");
		return oDialog;
	}

	// the photo booth popup
	static GameObject Booth()
	{
		GameObject oBooth = Scenes.Obj("PhotoBooth", "PhotoBooth m_RequireConfirm=False");
		PhotoBooth oPhotoBooth = oBooth.GetComponent<PhotoBooth>();
		GameObject oFriend = Scenes.Obj(oBooth.transform, "Friend", "UIPrefabHelper", "UIFacebookFriend");
		Marker(oFriend, "FacebookIcon");
		oPhotoBooth.friendUI = oFriend.GetComponent<UIFacebookFriend>();
		oPhotoBooth.m_UnCroppedHead = Head(Scenes.Obj(oBooth.transform, "UnCroppedHead"));
		oPhotoBooth.m_OutlinePrefabHelper = Marker(Scenes.Obj(oBooth.transform, "Outline", "UIPrefabHelper"), null);
		oPhotoBooth.m_RotateZoomSliders = Scenes.Obj(oBooth.transform, "RotateZoomSliders");
		Scenes.Obj(oPhotoBooth.m_RotateZoomSliders.transform, "zoom_slider_bg", "UISlider");
		Scenes.Obj(oPhotoBooth.m_RotateZoomSliders.transform, "rotate_slider_bg", "UISlider");
		oPhotoBooth.m_ChefHat = Scenes.Obj(oBooth.transform, "ChefHat", "TweenScale").GetComponent<TweenScale>();
		oPhotoBooth.m_RenderQueueOverride = Scenes.Obj(oBooth.transform, "RenderQueue", "RenderQueueOverride").GetComponent<RenderQueueOverride>();
		oPhotoBooth.m_BoothEntranceAnim = Scenes.Obj(oBooth.transform, "Entrance", "Animation").GetComponent<Animation>();
		oPhotoBooth.m_BoothEntranceAnim.clip = new AnimationClip { name = "BoothEntrance", length = 0.5f };
		oPhotoBooth.TitleLabel = Scenes.Label(oBooth.transform, "Title");
		oPhotoBooth.m_TakeOrChoose = Child(oBooth, "TakeOrChoose", "take_or_choose_takephoto", "take_or_choose_chooseexisting");
		oPhotoBooth.m_TakePictureUI = Child(oBooth, "TakePicture", "snap", "cancelpicture");
		oPhotoBooth.m_ConfirmPictureUI = Child(oBooth, "ConfirmPicture", "finishcrop", "retake");
		oPhotoBooth.m_ChefOptionsButtonsParent = Child(oBooth, "ChefOptions", "defaultchef_chosen");
		oPhotoBooth.m_ButtonGetCooking = Button(oBooth, "confirm");
		oPhotoBooth.deleteButton = Button(oBooth, "delete");
		Button(oBooth, "goBackTitle");
		foreach (string sPart in new[] { "m_AvatarUI", "m_OverlayRoot", "m_BGDarkener", "m_DefaultHead", "m_SavePictureUI" })
		{
			Scenes.Set(oPhotoBooth, sPart, Scenes.Obj(oBooth.transform, sPart.Substring(2)));
		}
		return oBooth;
	}

	// the friend's icon (the booth's and the friends' lists'): its texture, the stack border, and a marker where the 3D head is built
	static GameObject Icon()
	{
		GameObject oIcon = Scenes.Obj("FacebookIcon", "UIPrefabHelper", "UIFacebookIcon");
		UIFacebookIcon oFacebookIcon = oIcon.GetComponent<UIFacebookIcon>();
		oFacebookIcon.iconTexture = Scenes.Obj(oIcon.transform, "IconTexture", "UITexture").GetComponent<UITexture>();
		oFacebookIcon.loadingIconRoot = Scenes.Obj(oIcon.transform, "Loading");
		oFacebookIcon.m_BoarderStack = Scenes.Obj(oIcon.transform, "BoarderStack");
		Marker(oIcon, "BoothHead");
		return oIcon;
	}

	// a prefab helper with one marker child, building the prefab of that name there
	static UIPrefabHelper Marker(GameObject oObject, string sPrefab)
	{
		UIPrefabHelper oHelper = oObject.GetComponent<UIPrefabHelper>();
		oHelper.prefabMarkers.Add(new UIPrefabMarker { m_Marker = Scenes.Obj(oObject.transform, "Marker"), m_Prefab = sPrefab == null ? null : (GameObject)Resources.Load(sPrefab) });
		return oHelper;
	}

	// the body pool's body: its animator, its root joint and neck (where the head goes)
	static GameObject Body()
	{
		GameObject oBody = Scenes.Obj("Body", "Animator");
		oBody.AddComponent<MecanimEventEmitter>();
		Scenes.Obj(Scenes.Obj(oBody.transform, "root_joint").transform, "neck_joint");
		oBody.AddComponent<BodyBase>();
		oBody.AddComponent<Actor>().m_Attachments = new List<Body.Attachment>();
		return oBody;
	}

	// the body and head pools' prefabs: a head with its accessories' anchor (a user's head shows the user's photo)
	static GameObject Head(string sName, bool bUser)
	{
		GameObject oHead = Scenes.Obj(sName, "HeadBase");
		oHead.GetComponent<HeadBase>().m_TAccessories = Scenes.Obj(oHead.transform, "Accessories").transform;
		if (bUser)
		{
			UserHead oUserHead = Scenes.Obj(oHead.transform, "UserHead", "UserHead").GetComponent<UserHead>();
			oUserHead.m_HeadBase = oHead.GetComponent<HeadBase>();
			oUserHead.m_Head = Head(Scenes.Obj(oUserHead.transform, "Head"));
		}
		return oHead;
	}

	// a head: its face (a mesh the photo is mapped on) and its mouth
	static Head Head(GameObject oHead)
	{
		Head oComponent = oHead.AddComponent<Head>();
		oComponent.m_FaceParts = new List<GameObject> { Scenes.Obj(oHead.transform, "Face", "MeshFilter", "MeshRenderer") };
		oComponent.m_Mouth = Scenes.Obj(oHead.transform, "Mouth");
		oComponent.uiMaterial = new Material((Shader)null);
		return oComponent;
	}
}
