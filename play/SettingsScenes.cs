using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

// The settings pane, the audio controller, the notification, support, message and cross-promotion services and
// their popups as the game's scenes hold them: the components and children that the code looks up, blank clips
// under the audio ids the code plays; and the player's speakers and the device's screen.
public static class SettingsScenes
{
	// the audio ids that the game's code plays (blank clips: the art isn't here)
	static readonly string[] SFX = ("3StarJump AffirmationPopup Blocker01 Blocker02 BoardOnFood CameraShutter ChainBoosterExplode ChainBoosterSpawn " +
		"ConveyorMove CustomerEnter CustomerServed DoggyBagSpawn DropperCollect FailStinger FriendIceBreak FriendIceHit GameIntroCook GameIntroPresent " +
		"GeneralCollide GeneralHop GeneralRun GeneralWhoosh Ice01Break InboxNotification IntroBoardOnFoot IntroBoardSlide IntroCollide KeypadUnlock " +
		"KitchenAmbience LevelUnlock LockedPieceComplete LoopComplete MidTacoFill MidTacoSpawn PanFireStart PointsTally PositiveText PowerupHammer01 " +
		"PowerupHammer02 PowerupHammer03 PowerupIntro01 PowerupMixer PowerupUnlock PowerupWhiskConvert PowerupSpatula PowerupWhisk PowerupSpoon " +
		"PuzzlePieceCollect PuzzlePieceDrop PuzzlePieceSelect QuickFailExplode RemainingMovesBanner ScratcherNodePopout1 ScratcherNodePopout2 " +
		"ScratcherNodePopout3 ScratcherNodeReveal ScratcherRewardPresented ScratcherScratch SelectConfirm SelectPlay SoapySudsEnd SoapySudsStart " +
		"Stampede SteamPot SteelBlockerHit SubSelect SuccessStinger ToGoBoxDetonate ToGoBoxStart UIStar1 UIStar2 UIStar3").Split(' ');
	static readonly string[] MUSIC = { "MapMusic", "PuzzleMusic" };

	public static void Register()
	{
		RenrobexAndroidPlugin.Install();
		EngineLoop.AddToScene("boot", () => { Audio(); Services(); });
		EngineLoop.AddToScene("map", () => { Pane(null); CrossPromotionsButton(); Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_SurveyPopup", "SurveyPopup");
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_CrossPromotionsPopup", "UICrossPromotionsPopup"); });
		EngineLoop.RegisterResource("SurveyPopup", SurveyPopup);
		EngineLoop.RegisterResource("RateAppPopup", RateAppPopup);
		EngineLoop.RegisterResource("SettingsChangeDisplay", () =>
		{
			GameObject oDisplay = Scenes.Obj("SettingsChangeDisplay", "UISettingsChangeDisplay");
			GameObject oText = Scenes.Obj(oDisplay.transform, "Text", "UILabel");
			Scenes.Set(oDisplay, "UISettingsChangeDisplay", "m_TextLabel", oText.GetComponent("UILabel"));
			return oDisplay;
		});
		EngineLoop.RegisterResource("DynamicMessagePopup", DynamicMessagePopup);
		EngineLoop.RegisterResource("UpdateRequiredPopup", UpdateRequiredPopup);
		EngineLoop.AddToResource("UIGlobal", oGlobal =>
		{
			Scenes.Set(oGlobal, "UIGlobal", "m_UI.m_UpdateRequiredPrefab", Resources.Load("UpdateRequiredPopup"));
		});
	}

	// after the puzzle's scene and prefabs: the round's rating, and the popups of the out-of-lives flow
	public static void RegisterPuzzleParts()
	{
		EngineLoop.AddToScene("init", () =>
		{
			Scenes.Set(GameObject.Find("zSocial"), "zSocial", "m_RateAppPopupPrefab", "RateAppPopup");
			Scenes.Obj(GameObject.Find("Game").transform, "InGameSurveySystem", "InGameSurveySystem");
		});
		EngineLoop.AddToResource("UIPrePostGame", Rating);
		EngineLoop.RegisterResource("UICrossPromotionsPopup", CrossPromotionsPopup);
		EngineLoop.AddToScene("puzzle", () =>
		{
			GameObject oPuzzle = GameObject.Find("Puzzle");
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_OutOfLives", "UINoMoreLivesPopup");
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_CrossPromotionsPopup", "UICrossPromotionsPopup");
		});
	}

	// the rating on the round's success part: like and dislike, each a button with its picture, and the colours they turn
	static void Rating(GameObject oPopup)
	{
		GameObject oRating = Scenes.Obj(oPopup.GetComponent<UIPrePostGame>().m_Success.transform, "Rating", "UIRatingSystem");
		UIRatingSystem oUI = oRating.GetComponent<UIRatingSystem>();
		oUI.m_likeTexture = Scenes.Obj(oRating.transform, "Like", "UIButtonZ m_ClickCommand=rating_like", "UITexture").GetComponent<UITexture>();
		oUI.m_dislikeTexture = Scenes.Obj(oRating.transform, "Dislike", "UIButtonZ m_ClickCommand=rating_dislike", "UITexture").GetComponent<UITexture>();
		oUI.m_rateDefaultColor = Color.white;
		oUI.m_rateLikeColor = Color.green;
		oUI.m_rateDislikeColor = Color.red;
	}

	// the cross-promotion popup: title, text, the full-size layout with its one app's picture (a button) and gift, and cancel
	static GameObject CrossPromotionsPopup()
	{
		GameObject oPopup = Scenes.Obj("UICrossPromotionsPopup", "UICrossPromotionsPopup");
		UICrossPromotionsPopup oUI = oPopup.GetComponent<UICrossPromotionsPopup>();
		Transform t = oPopup.transform;
		oUI.m_Title = Scenes.Label(t, "Title");
		oUI.m_BottomText = Scenes.Label(t, "Text");
		GameObject oGroup = Scenes.Obj(t, "Fullsize");
		GameObject oApp = Scenes.Obj(oGroup.transform, "App", "UITexture", "UIButtonMessage functionName=OnFirstSelected");
		Scenes.Set(oApp, "UIButtonMessage", "target", oPopup);
		UICrossPromotionsPopup.Layout.AdPlacement oPlacement = new UICrossPromotionsPopup.Layout.AdPlacement { m_Texture = oApp.GetComponent<UITexture>(), m_Gift = Scenes.Obj(oApp.transform, "Gift") };
		oUI.m_Layouts = new[] { new UICrossPromotionsPopup.Layout { m_PopupType = CrossPromotionApps.EPopupType.Fullsize, m_Group = oGroup, m_Placements = new[] { oPlacement } } };
		oUI.m_LaunchedAppButtonZ = Scenes.Obj(t, "Launched", "UIButtonZ").GetComponent<UIButtonZ>();
		oUI.m_LaunchedAppButtonZ.m_ClickCommand = "cancel cross promotion app popup";
		oUI.m_LaunchedAppButtonZ.gameObject.SetActive(false);
		Scenes.Obj(t, "Cancel", "UIButtonZ").GetComponent<UIButtonZ>().m_ClickCommand = "cancel cross promotion app popup";
		return oPopup;
	}

	// the audio controller and the game's audio script under Game (which stays from scene to scene), the mixer and its two groups
	static void Audio()
	{
		Transform tGame = GameObject.Find("Game").transform;
		GameObject oAudio = Scenes.Obj(tGame, "zAudioController", "zAudioController");
		oAudio.SetActive(false);
		Type oController = Scenes.Find("zAudioController");
		Type oGroup = oController.GetNestedType("AudioGroup");
		System.Collections.IList oCategories = (System.Collections.IList)oController.GetField("m_audioCategories").GetValue(oAudio.GetComponent(oController));
		foreach (string sGroup in new[] { "SFX", "Music" })
		{
			object oCategory = Activator.CreateInstance(oController.GetNestedType("zAudioCategory"), Enum.Parse(oGroup, sGroup));
			System.Collections.IList oItems = (System.Collections.IList)oCategory.GetType().GetField("m_audioItemTemplates").GetValue(oCategory);
			foreach (string sID in sGroup == "SFX" ? SFX : MUSIC)
			{
				object oItem = Activator.CreateInstance(oController.GetNestedType("zAudioItemTemplate"), sID);
				Scenes.Set(oItem, "m_audioGroup", Enum.Parse(oGroup, sGroup));
				Scenes.Set(oItem, "m_loop", sGroup == "Music");
				AudioClip oClip = new AudioClip { name = sID, length = 1f };
				((System.Collections.IList)oItem.GetType().GetField("m_audioSubItemTemplates").GetValue(oItem)).Add(Activator.CreateInstance(oController.GetNestedType("zAudioSubItemTemplate"), new object[] { oClip }));
				oItems.Add(oItem);
			}
			oCategories.Add(oCategory);
		}
		Scenes.Set(oAudio, "zAudioController", "m_MasterMixer", new AudioMixer { name = "Master" });
		Scenes.Set(oAudio, "zAudioController", "m_SFXMixerGroup", new AudioMixerGroup { name = "SFX" });
		Scenes.Set(oAudio, "zAudioController", "m_MusicMixerGroup", new AudioMixerGroup { name = "Music" });
		oAudio.SetActive(true);
		Scenes.Obj(tGame, "GameAudioScript", "GameAudioScript");
		GameObject oSpeaker = new GameObject("Speaker");
		oSpeaker.AddComponent<Speaker>();
		UnityEngine.Object.DontDestroyOnLoad(oSpeaker);
	}

	// the notifications, the support desk, the credits, the server's messages, strings and cross-promotions under
	// Game; the device's screen
	static void Services()
	{
		Transform tGame = GameObject.Find("Game").transform;
		// the game's notifications: once, two hours after a session ends, 25 coins to come back for
		Scenes.Obj(tGame, "zLocalNotification", "zLocalNotification").GetComponent<zLocalNotification>().m_Notifications = new List<zLocalNotification.Notification>
		{
			new zLocalNotification.Notification
			{
				m_ID = "ComeBack", m_Msg = "#Notification_ComeBack", m_TitleAndroid = "#UI_GameTitle", m_TickerAndroid = "#UI_GameTitle",
				m_Event = zLocalNotification.Notification.eEvent.SessionEnd, m_MinHoursLater = 2f, m_OneTimeOnly = true,
				m_ExcludedIDs = new List<string>(), m_Qualifications = new List<string>(), m_OverrideRewards = new List<zLocalNotification.QualifiedRewardSet>(),
				m_Rewards = new LoginRewards.RewardSet(new List<LoginRewards.RewardItem> { new LoginRewards.RewardItem(25, zFriendFlixUser.GiftTypes.Coins) }),
			},
		};
		Scenes.Obj(tGame, "HelpshiftGame", "HelpshiftGame");
		Scenes.Obj(tGame, "zCrazyKitchenCredits", "zCrazyKitchenCredits");
		Scenes.Obj(tGame, "DynamicMessagingSystem", "DynamicMessagingSystem");
		Scenes.Obj(tGame, "DynamicStringSystem", "DynamicStringSystem");
		Scenes.Obj(tGame, "CrossPromotionApps", "CrossPromotionApps");
		
		GameObject oScreen = new GameObject("DeviceScreen");
		oScreen.AddComponent<DeviceScreen>();
		UnityEngine.Object.DontDestroyOnLoad(oScreen);
	}

	// a server message's popup: its text (the "Body" that the message's strings replace) and the seen button
	static GameObject DynamicMessagePopup()
	{
		GameObject oPopup = Scenes.Obj("DynamicMessagePopup", "UIDynamicMessagePopup");
		GameObject oBody = Scenes.Obj(oPopup.transform, "Body", "UILabel");
		Scenes.Obj(oPopup.transform, "Seen", "UIButtonZ m_ClickCommand=message_seen");
		object oLabel = Activator.CreateInstance(Scenes.Find("UIDynamicMessagePopup").GetNestedType("DynamicLabel"));
		Scenes.Set(oLabel, "m_Key", "Body");
		Scenes.Set(oLabel, "m_Label", oBody.GetComponent("UILabel"));
		((System.Collections.IList)Scenes.Find("UIDynamicMessagePopup").GetField("m_DynamicLabels").GetValue(oPopup.GetComponent("UIDynamicMessagePopup"))).Add(oLabel);
		return oPopup;
	}

	// the rate-app popup: rate opens the store's review page (the zSocial's openReviewPage) and closes, like later
	static GameObject RateAppPopup()
	{
		GameObject oPopup = Scenes.Obj("RateAppPopup");
		GameObject oRate = Scenes.Obj(oPopup.transform, "Rate", "UIButtonMessage functionName=openReviewPage", "UIButtonZ m_ClickCommand=cancel");
		Scenes.Set(oRate, "UIButtonMessage", "target", GameObject.Find("zSocial"));
		Scenes.Obj(oPopup.transform, "Later", "UIButtonZ m_ClickCommand=cancel");
		return oPopup;
	}

	// the survey popup: its prompt, the pages of the three kinds of question (each option a button with its label and
	// check mark), the submit page, page numbers and previous/next; the buttons call the popup's own methods
	static GameObject SurveyPopup()
	{
		GameObject oPopup = Scenes.Obj("SurveyPopup", "UISurveyPopup");
		UISurveyPopup oUI = oPopup.GetComponent<UISurveyPopup>();
		Transform t = oPopup.transform;
		Func<Transform, string, string, GameObject> Call = (tParent, sName, sFunction) =>
		{
			GameObject oButton = Scenes.Obj(tParent, sName, "UIButton", "UIButtonMessage functionName=" + sFunction);
			Scenes.Set(oButton, "UIButtonMessage", "target", oPopup);
			return oButton;
		};
		Func<Transform, string, UISurveyPopup.MultipleChoiceOption> Option = (tParent, sName) =>
		{
			GameObject oOption = Scenes.Obj(tParent, sName, "UIButton", "UILabel");
			return new UISurveyPopup.MultipleChoiceOption { m_GameObject = oOption, m_Label = oOption.GetComponent<UILabel>(), m_Button = oOption.GetComponent<UIButton>(), m_CheckMark = Scenes.Obj(oOption.transform, "Check") };
		};
		oUI.m_PageNumbersLabel = Scenes.Label(t, "PageNumbers");
		oUI.m_PromptForSurveyGroup = Scenes.Obj(t, "Prompt");
		Call(oUI.m_PromptForSurveyGroup.transform, "TakeSurvey", "OnTakeSurvey");
		Call(oUI.m_PromptForSurveyGroup.transform, "NotNow", "OnFinishSurvey");
		oUI.m_MultipleChoiceQuestionGroup = Scenes.Obj(t, "MultipleChoice");
		oUI.m_MultipleChoiceQuestionPage.m_QuestionLabel = Scenes.Label(oUI.m_MultipleChoiceQuestionGroup.transform, "Question");
		oUI.m_BooleanQuestionGroup = Scenes.Obj(t, "Boolean");
		oUI.m_BooleanQuestionPage.m_QuestionLabel = Scenes.Label(oUI.m_BooleanQuestionGroup.transform, "Question");
		oUI.m_RankingQuestionGroup = Scenes.Obj(t, "Ranking");
		oUI.m_RankingQuestionPage.m_QuestionLabel = Scenes.Label(oUI.m_RankingQuestionGroup.transform, "Question");
		oUI.m_RankingQuestionPage.m_LowValueLabel = Scenes.Label(oUI.m_RankingQuestionGroup.transform, "Low");
		oUI.m_RankingQuestionPage.m_HighValueLabel = Scenes.Label(oUI.m_RankingQuestionGroup.transform, "High");
		for (int i = 1; i <= 5; i++)
		{
			oUI.m_MultipleChoiceQuestionPage.m_Options.Add(Option(oUI.m_MultipleChoiceQuestionGroup.transform, "Choice" + i));
			oUI.m_RankingQuestionPage.m_Options.Add(Option(oUI.m_RankingQuestionGroup.transform, "Rank" + i));
		}
		foreach (string sName in new[] { "First", "Second" })
		{
			GameObject oOption = Scenes.Obj(oUI.m_BooleanQuestionGroup.transform, sName, "UIButton", "UILabel");
			Scenes.Set(oUI.m_BooleanQuestionPage, "m_" + sName + "Option", new UISurveyPopup.BooleanQuestionData.Option { m_Label = oOption.GetComponent<UILabel>(), m_Button = oOption.GetComponent<UIButton>() });
		}
		oUI.m_SubmitResultsGroup = Scenes.Obj(t, "SubmitResults");
		Call(oUI.m_SubmitResultsGroup.transform, "Submit", "OnFinishSurvey");
		oUI.m_PreviousQuestionButton = Call(t, "Previous", "OnPreviousQuestion").GetComponent<UIButton>();
		oUI.m_NextQuestionButton = Call(t, "Next", "OnNextQuestion").GetComponent<UIButton>();
		return oPopup;
	}

	// the required-update popup: its download button calls the popup's OnDownloadPressed
	static GameObject UpdateRequiredPopup()
	{
		GameObject oPopup = Scenes.Obj("UpdateRequiredPopup", "UIAppUpdateRequiredPopup");
		GameObject oDownload = Scenes.Obj(oPopup.transform, "Download", "UIButtonMessage functionName=OnDownloadPressed");
		Scenes.Set(oDownload, "UIButtonMessage", "target", oPopup);
		return oPopup;
	}

	// the map's cross-promotion button with its picture (set before the button wakes); a click calls its OnClicked
	static void CrossPromotionsButton()
	{
		GameObject oButton = new GameObject("CrossPromotionsMapButton");
		oButton.SetActive(false);
		oButton.AddComponent<UIButton>();
		oButton.AddComponent<UIButtonMessage>().functionName = "OnClicked";
		GameObject oPicture = Scenes.Obj(oButton.transform, "Picture", "UITexture");
		oButton.AddComponent(Scenes.Find("UICrossPromotionsMapButton"));
		Scenes.Set(oButton, "UICrossPromotionsMapButton", "m_Texture", oPicture.GetComponent("UITexture"));
		oButton.SetActive(true);
	}

	// the settings pane: expand/collapse, music and sound toggles with their images, version, log-out, support,
	// the notification settings
	static void Pane(Transform tParent)
	{
		GameObject oPane = Scenes.Obj(tParent, "SettingsPane", "UISettingsPane");
		Transform t = oPane.transform;
		GameObject oExpand = Scenes.Obj(t, "Expand", "UIButtonZ m_ClickCommand=settings_expand");
		GameObject oCollapse = Scenes.Obj(t, "Collapse", "UIButtonZ m_ClickCommand=settings_collapse");
		oCollapse.SetActive(false);
		GameObject oMusic = Scenes.Obj(t, "Music", "UIButtonZ m_ClickCommand=MusicControl", "UISprite");
		GameObject oSfx = Scenes.Obj(t, "Sfx", "UIButtonZ m_ClickCommand=SFXControl", "UISprite");
		GameObject oVersion = Scenes.Obj(t, "Version", "UIButtonZ m_ClickCommand=ShowVersionAndUserId");
		GameObject oLogout = Scenes.Obj(t, "Logout", "UIButtonZ m_ClickCommand=logout");
		GameObject oSupport = Scenes.Obj(t, "Support", "UIHelpshiftButton m_Action=ShowConversation");
		Scenes.Set(oPane, "UISettingsPane", "m_ExpandButton", oExpand);
		Scenes.Set(oPane, "UISettingsPane", "m_CollapseButton", oCollapse);
		Scenes.Set(oPane, "UISettingsPane", "m_MusicImage", oMusic.GetComponent("UISprite"));
		Scenes.Set(oPane, "UISettingsPane", "m_SfxImage", oSfx.GetComponent("UISprite"));
		Scenes.Set(oPane, "UISettingsPane", "m_SettingsChangedPrefab", Resources.Load("SettingsChangeDisplay"));
		List<GameObject> oExpanded = new List<GameObject> { oMusic, oSfx, oVersion, oLogout, oSupport };
		foreach (string sType in new[] { "LivesRefilled", "NextQuest", "NextDailyReward" })
		{
			GameObject oSetting = Scenes.Obj(t, sType + "Notifications", "UIToggle", "UINotificationSetting m_NotificationType=" + sType);
			Scenes.Set(oSetting, "UINotificationSetting", "m_CheckBox", oSetting.GetComponent("UIToggle"));
			oExpanded.Add(oSetting);
		}
		Scenes.Set(oPane, "UISettingsPane", "m_ActiveOnlyWhenExpandedList", oExpanded);
		oExpanded.ForEach(o => o.SetActive(false));
	}
}

// The player's speakers: each sound that the audio stand-in starts is heard, unless the mixer's exposed
// volume for its group (the mixer asset ties SFX to "SfxVolume", Music to "MusicVolume") is at the floor.
public class Speaker : MonoBehaviour
{
	public static readonly List<string> Heard = new List<string>();
	readonly HashSet<AudioSource> m_Playing = new HashSet<AudioSource>();

	void LateUpdate()
	{
		foreach (AudioSource oSource in FindObjectsOfType<AudioSource>())
		{
			if (!oSource.isPlaying)
			{
				m_Playing.Remove(oSource);
			}
			else if (m_Playing.Add(oSource) && Audible(oSource))
			{
				Heard.Add(oSource.clip.name);
				Console.WriteLine("sound: " + oSource.clip.name);
			}
		}
	}

	static bool Audible(AudioSource oSource)
	{
		Type oController = Scenes.Find("zAudioController");
		AudioMixer oMixer = (AudioMixer)oController.GetField("m_MasterMixer").GetValue(oController.GetField("instance").GetValue(null));
		float fDb;
		string sParameter = oSource.outputAudioMixerGroup != null && oSource.outputAudioMixerGroup.name == "Music" ? "MusicVolume" : "SfxVolume";
		return oSource.volume > 0f && (!oMixer.GetFloat(sParameter, out fDb) || fDb > -80f);
	}
}

// The device's screen: what the native plug-ins show (dialogs, web views, notifications, the support desk),
// one line for each call that the game made to them.
public class DeviceScreen : MonoBehaviour
{
	static readonly Dictionary<List<string>, int> m_Shown = new Dictionary<List<string>, int>();

	void LateUpdate()
	{
		Show("device", Prime31.EtceteraAndroid.Calls);
		Show("plugin", RenrobexAndroidPlugin.Calls);
		Show("helpshift", Helpshift.HelpshiftSdk.Calls);
		Show("facebook", Facebook.Unity.FB.Calls);
	}

	void Show(string sWho, List<string> oCalls)
	{
		int n;
		m_Shown.TryGetValue(oCalls, out n);
		for (; n < oCalls.Count; n++)
		{
			Console.WriteLine(sWho + ": " + oCalls[n]);
		}
		m_Shown[oCalls] = n;
	}
}
