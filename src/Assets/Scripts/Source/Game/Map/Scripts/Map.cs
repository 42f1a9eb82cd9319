using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

// The map state's controller: builds the map HUD, hands out level nodes from their pools as the
// map walls come on screen, and shows the map's popups.
public class Map : MonoBehaviour
{
	[Serializable]
	public class ui
	{
		public GameObject m_MapButton;
		public GameObject m_MapButtonViral;
		public string m_MapHUD;
		public string m_ChapterEndStarCount;
		public string m_TreasureChestLeft;
		public string m_TreasureChestRight;
		public string m_DailyScratcherPopup;
		public string m_OutOfLives;
		public string m_TreasurePopup;
		public string m_LoginRewards;
		public string m_MapNavigation;
		public string m_OutfitReward;
		public string m_CreditConfirmation;
		public string m_AppUpdate;
		public string m_AppRequests;
		public string m_AskFriends;
		public string m_SurveyPopup;
		public string m_Pregame;
		public string m_QuestPopup;
		public string m_CrossPromotionsPopup;
	}

	// how a level node shows the level's objective
	[Serializable]
	public class NodeObjectiveInfo
	{
		public PuzzleLevel.CollectibleRequirement.CTypes m_CollectibleType;
		public GameObject m_Prefab;
		public Color m_ButtonColor = Color.white;
	}

	public static Map Get { get; private set; }

	// set by the puzzle when the player quits it out of lives
	public static bool bShowOutOfLivesOnLaunch;
	public static bool localFriendsCameFromFTUE;
	public static int m_NumMapNodeFacebookiconsBuilt;

	public ui m_UI = new ui();
	public List<NodeObjectiveInfo> m_NodeObjectiveInfos = new List<NodeObjectiveInfo>();
	public Transform m_NodeHolder;

	public UIMapHUD m_pMapHUDComponent { get; private set; }

	MapNodePool m_NodePool;
	GameObject m_DynamicMessagePopup;
	GameObject m_SurveyPopup;
	GameObject m_OutfitReward;
	GameObject m_MapWall;
	GameObject m_Pregame;
	ZEventBank m_EventBank;

	void Awake()
	{
		Get = this;
		m_NumMapNodeFacebookiconsBuilt = 0;
		m_NodePool = new MapNodePool(m_NodeHolder != null ? m_NodeHolder : transform);
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<UIMapNavigationPopup.MapNavigationGoToChapterEvent>(OnMapNavigationGoToChapterEvent),
			ZEventBank.Listener<CreateTreasurePopupEvent>(OnCreateTreasurePopupEvent),
			ZEventBank.Listener<ClosePopupEvent>(e => UIGlobal.instance.popPopup()),
			ZEventBank.Listener<ContentPlacementEvent>(ShowSurveyPopup),
			ZEventBank.Listener<UICrossPromotionsMapButton.ClickedEvent>(OnCrossPromotionsMapButtonClicked),
			ZEventBank.Listener<UILoginRewardsPopupExitEvent>(e => UIGlobal.instance.popPopup()),
			ZEventBank.Listener<GameStateEvent>(e => Invoke("ShowScratcherFTUEStep", 0f)),
			ZEventBank.Listener<ModalDialogEvent>(e => Invoke("ShowScratcherFTUEStep", 0f)),
			ZEventBank.Listener<UIScratcherRewardsPopupExitEvent>(e => { UIGlobal.instance.popPopup(); Invoke("ShowScratcherFTUEStep", 0f); }));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Start()
	{
		if (Game.Get.selected == null)
		{
			Game.Get.SetSelected(Game.Get.progressTracking.maxLevel.levelInfo);
		}
		ShowChapter(Game.Get.selected.levelSetIndex);

		GameObject pHUD = UIPrefabber.Build(Resources.Load(m_UI.m_MapHUD) as GameObject);
		if (pHUD != null)
		{
			m_pMapHUDComponent = pHUD.GetComponent<UIMapHUD>();
		}

		ZEventSystem.Raise(new EnterMapEvent());
		zFriendFlixUser.instance.startSync(null);
		bool bAppUpdate = zFriendFlixUser.CheckForAppUpdate();

		if (bShowOutOfLivesOnLaunch)
		{
			bShowOutOfLivesOnLaunch = false;
			ShowPopup(m_UI.m_OutOfLives);
		}
		else if (ChefShopManager.Get != null && ChefShopManager.Get.CheckForDailyBonus())
		{
			m_OutfitReward = ShowPopup(m_UI.m_OutfitReward);
		}
		else if (zCrazyKitchenCredits.GetNextGiftCredit() != null)
		{
			// a credit queued for the player: its confirmation grants it
			GameObject pCredit = ShowPopup(m_UI.m_CreditConfirmation);
			if (pCredit != null)
			{
				pCredit.GetComponent<UICreditConfirmation>().setup(zCrazyKitchenCredits.GetNextGiftCredit());
			}
		}
		else if (DynamicSaleSystem.instance != null && DynamicSaleSystem.instance.GetCurrentAvailableSale() != null
			&& LocalSaveData.getString("DynamicSaleLastSeenPopupSaleID", string.Empty) != DynamicSaleSystem.instance.GetCurrentAvailableSale().SaleID)
		{
			// the current sale's popup, once a sale
			DynamicSaleSystem.Sale oSale = DynamicSaleSystem.instance.GetCurrentAvailableSale();
			GameObject pSale = ShowPopup(oSale.PrefabName);
			if (pSale != null)
			{
				pSale.GetComponent<UIDynamicSalePopup>().Setup(oSale, "map");
			}
		}
		else if (zSocial.instance != null && zSocial.instance.reviewQueued)
		{
			// the review that a share asked for: the rate-app popup
			GameObject pReview = UIPrefabber.Build(zSocial.instance.promptForReview());
			if (pReview != null)
			{
				UIGlobal.instance.pushPopup(pReview, true);
			}
		}
		else if (bAppUpdate)
		{
			ShowPopup(m_UI.m_AppUpdate);
		}
		else
		{
			ShowDynamicMessagePopup();
		}
	}

	// the survey that its placement made active, with its questions
	void ShowSurveyPopup(ContentPlacementEvent e)
	{
		if (InGameSurveySystem.ActiveSurvey != null && InGameSurveySystem.ActiveSurvey.UpsightEvent == e.placement && m_SurveyPopup == null)
		{
			m_SurveyPopup = ShowPopup(m_UI.m_SurveyPopup);
			if (m_SurveyPopup != null)
			{
				m_SurveyPopup.GetComponent<UISurveyPopup>().Setup(InGameSurveySystem.ActiveSurvey);
			}
		}
	}

	// the map's cross-promotion button: the popup of the map's promotion
	void OnCrossPromotionsMapButtonClicked(UICrossPromotionsMapButton.ClickedEvent e)
	{
		CrossPromotionApps.CCrossPromoEventInfo oPromo = CrossPromotionApps.instance.GetCrossPromotionForEvent("map_screen");
		GameObject pPopup = oPromo != null ? ShowPopup(m_UI.m_CrossPromotionsPopup) : null;
		if (pPopup != null)
		{
			pPopup.GetComponent<UICrossPromotionsPopup>().Setup(oPromo, "map_screen");
		}
	}

	void OnDestroy()
	{
		if (Get == this)
		{
			Get = null;
		}

		// the map's top bar and popups go with it when the state changes (at the app's quit UIGlobal may have gone first)
		if (m_pMapHUDComponent != null)
		{
			Destroy(m_pMapHUDComponent.gameObject);
		}
		if (UIGlobal.instance != null)
		{
			UIGlobal.instance.destroyModalsAndPopups(false);
		}
	}

	// the chapter's map wall, its nodes from the chapter's first node on
	void ShowChapter(int nLevelSet)
	{
		if (m_MapWall != null)
		{
			Destroy(m_MapWall);
		}
		PuzzleLevelGame pPuzzleLevelGame = Game.Get.puzzleLevelGame;
		m_MapWall = Prefabber.Build(Resources.Load(pPuzzleLevelGame.getLevelSet(nLevelSet).m_MapResource) as GameObject, transform);
		MapWall pWall = m_MapWall != null ? m_MapWall.GetComponent<MapWall>() : null;
		if (pWall != null)
		{
			pWall.SetNodes(new LevelInfo(pPuzzleLevelGame.getFirstLevelIndexForLevelSet(nLevelSet)).nodeIndex);
		}
	}

	// a level node's button: its pregame popup (whose play starts the puzzle), or the out of lives popup
	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ.m_ClickCommand == "mapnode")
		{
			if (Game.Get.progressTracking.life.outOfLives)
			{
				ShowPopup(m_UI.m_OutOfLives);
				return;
			}
			LevelInfo oLevelInfo = Game.Get.progressTracking.GetLevel(e.buttonZ.m_IntData).levelInfo;
			MapNode pNode = e.buttonZ.GetComponentInParent<MapNode>();
			bool bGate = pNode != null && pNode.isViralGate;
			if (bGate)
			{
				// the chapter's gate node: its next challenge
				oLevelInfo = new LevelInfo(pNode.levelIndex);
				oLevelInfo.DoQuest();
			}
			Game.Get.SetSelected(oLevelInfo);
			DateTime oNextQuest = bGate ? zFriendFlixUser.getQuestNextTime(zCurrentUser.instance) : DateTime.MinValue;
			if (!bGate)
			{
				m_Pregame = ShowPopup(m_UI.m_Pregame);
			}
			else if (DateTime.Now < oNextQuest)
			{
				// before the next challenge's time: the quest popup with its timer
				UIPrePostQuest pQuest = ShowPopup(m_UI.m_QuestPopup).GetComponent<UIPrePostQuest>();
				pQuest.timerToNextQuest.SetCountDownTo(oNextQuest);
				UIGlobal.setActiveSafe(pQuest.timerRoot, true);
			}
			else
			{
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.puzzle, Game.eStates.map));
			}
		}
		else if (e.buttonZ.m_ClickCommand == "play" && m_Pregame != null)
		{
			UIGlobal.instance.popPopup();
			ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.puzzle, Game.eStates.map));
		}
		else if (e.buttonZ.m_ClickCommand == "backbutton" && m_Pregame != null && UIGlobal.instance.topPopup() == m_Pregame)
		{
			UIGlobal.instance.popPopup();
		}
		else if (e.buttonZ.m_ClickCommand == "apprequests")
		{
			GameObject pPopup = UIPrefabber.Build(Resources.Load(m_UI.m_AppRequests) as GameObject);
			if (pPopup != null)
			{
				UIGlobal.instance.pushPopup(pPopup);
				pPopup.GetComponentInChildren<UIReceiveAppRequests>(true).Setup(UIReceiveAppRequests.State.SendOrCollectGifts);
			}
		}
		else if (e.buttonZ.m_ClickCommand == "ask friends for life")
		{
			UIGlobal.instance.popPopup();
			GameObject pPopup = UIPrefabber.Build(Resources.Load(m_UI.m_AskFriends) as GameObject);
			if (pPopup != null)
			{
				UIGlobal.instance.pushPopup(pPopup);
				pPopup.GetComponentInChildren<UIInviteFriends>(true).Setup(UIInviteFriends.MessageType.RequestLife);
			}
		}
		else if (e.buttonZ.m_ClickCommand == "cancel lives" || e.buttonZ.m_ClickCommand == "cancel_sale" || e.buttonZ.m_ClickCommand == "cancel" || e.buttonZ.m_ClickCommand == "cancel cross promotion app popup")
		{
			UIGlobal.instance.popPopup();
		}
		else if (e.buttonZ.m_ClickCommand == "loginrewards")
		{
			ShowPopup(m_UI.m_LoginRewards);
		}
		else if (e.buttonZ.m_ClickCommand == "mapnavigation")
		{
			ShowPopup(m_UI.m_MapNavigation);
		}
		else if (e.buttonZ.m_ClickCommand == "dailyscratcher")
		{
			ShowDailyScratcherPopup();
		}
		else if (e.buttonZ.m_ClickCommand == "collect_outfit_reward" && m_OutfitReward != null)
		{
			StartCoroutine(crCollectOutfitReward());
		}
	}

	// a map reward chest's popup: it gives the reward when the chest is open
	void OnCreateTreasurePopupEvent(CreateTreasurePopupEvent e)
	{
		GameObject pPopup = UIPrefabber.Build(Resources.Load(m_UI.m_TreasurePopup) as GameObject);
		if (pPopup != null)
		{
			UIGlobal.instance.pushPopup(pPopup);
			pPopup.GetComponent<UITreasurePopup>().setup(e);
		}
	}

	// the owned outfits' daily coin bonus: presented, paid and dated (once a day)
	IEnumerator crCollectOutfitReward()
	{
		int nCoins = zFriendFlixUser.GetDailyCoinBonus(zCurrentUser.instance);
		yield return StartCoroutine(m_OutfitReward.GetComponent<UIOutfitReward>().crPresentCoins(nCoins));
		zCurrentUser.instance.setDate("LastCollectDailyCoinBonusDate", DateTime.Now, FBUtil.GetDateFormat());
		zFriendFlixUser.EarnCoinsFromGrind("OutfitDailyBonus", 1, zCurrentUser.instance, nCoins, true);
		UIGlobal.instance.popPopup();
		m_OutfitReward = null;
	}

	void OnMapNavigationGoToChapterEvent(UIMapNavigationPopup.MapNavigationGoToChapterEvent e)
	{
		Game.Get.SetSelected(new LevelInfo(Game.Get.puzzleLevelGame.getFirstLevelIndexForLevelSet(e.ChapterIndex)));
		ShowChapter(e.ChapterIndex);
	}

	public bool IsTransformOnScreen(Transform t)
	{
		Vector3 vViewport = Camera.main.WorldToViewportPoint(t.position);
		return vViewport.x >= -0.25f && vViewport.x <= 1.25f && vViewport.y >= -0.25f && vViewport.y <= 1.25f;
	}

	public MapNode GetMapNodeFromPool(GameObject prefab, Transform tParent)
	{
		return m_NodePool.GetNode(prefab, tParent);
	}

	public NodeObjectiveInfo GetNodeObjectiveInfoForCollectible(PuzzleLevel.CollectibleRequirement.CTypes eType)
	{
		return m_NodeObjectiveInfos.Find(info => info.m_CollectibleType == eType);
	}

	public void ShowDailyScratcherPopup()
	{
		ShowPopup(m_UI.m_DailyScratcherPopup);
	}

	// the scratchers' tutorial takes its next step on the map while no popup or dialog is up
	void ShowScratcherFTUEStep()
	{
		if (ScratcherRewards.instance != null && UIGlobal.instance.topPopup() == null && !UIGlobal.instance.isInFTUE())
		{
			ScratcherRewards.instance.TryShowFTUEStep();
		}
	}

	// the first message the server has for the player, if any
	void ShowDynamicMessagePopup()
	{
		DynamicMessagingSystem.DynamicMessage oMessage = DynamicMessagingSystem.instance != null ? DynamicMessagingSystem.instance.GetFirstRelevantMessage() : null;
		if (oMessage != null)
		{
			m_DynamicMessagePopup = ShowPopup(oMessage.PrefabName);
			if (m_DynamicMessagePopup != null)
			{
				m_DynamicMessagePopup.GetComponent<UIDynamicMessagePopup>().SetupData(oMessage);
			}
		}
	}

	public void HideDynamicMessagePopup()
	{
		if (m_DynamicMessagePopup != null)
		{
			UIPopupAnimator.DismissAndDestroy(m_DynamicMessagePopup);
			m_DynamicMessagePopup = null;
		}
	}

	GameObject ShowPopup(string sPrefab)
	{
		GameObject pPopup = UIPrefabber.Build(Resources.Load(sPrefab) as GameObject);
		if (pPopup != null)
		{
			UIGlobal.instance.pushPopup(pPopup, true);
		}
		return pPopup;
	}
}
