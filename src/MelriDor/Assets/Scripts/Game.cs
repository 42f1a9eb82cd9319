using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The game's state machine: each state is a scene of the same name, loaded behind the screen wipe
// when a GameRequestStateEvent asks for it. It also holds the game-wide data (levels, progress, pools).
public class Game : MonoBehaviour
{
	public enum eStates
	{
		none,
		boot,
		relaunch,
		login,
		title,
		map,
		puzzle,
		photobooth,
		chefshop,
		ftue,
		intro,
		newfriendintro,
		chapterintro,
		chaptermidlevel,
		chapteroutro,
		levelend_share,
		levelend_score_share,
		friends_stats_screen,
		facebook_canvas_init,
	}

	public enum eQuality
	{
		low,
		normal,
	}

	private const string UI_RESOURCE = "UIGlobal";

	public static Game Get { get; private set; }

	// seconds since the current state began
	public static double stateTime { get { return Time.time - ms_fStateStartTime; } }

	public PuzzleLevelGame m_PuzzleLevelGame;
	public Powerups m_PowewrupsDB;
	public GameObject m_PFBaseHead;
	public List<string> m_HeadAssets;
	public List<BodyAsset> m_BodyAssets;
	public Transform m_ParticleTransform;
	public Camera m_MainCam;

	public eStates gameState { get; private set; }
	public eStates prevState { get; private set; }

	public PuzzleLevelGame puzzleLevelGame { get; private set; }
	public ProgressTracking progressTracking { get; private set; }
	public PowerupInventoryEvent powerupInventory { get; private set; }
	public CommonLevelSetRes levelSetPrefabs { get; private set; }
	public CutsceneAnimInfo m_pCurrentCutsceneAnimInfo { get; private set; }
	public Transform tBodiesAndHeads { get; private set; }
	public bool ReloadRequested { get; set; }

	public LevelInfo selected { get; private set; }
	public int selectedLevelIndex { get { return selected != null ? selected.levelIndex : 0; } }
	public bool selectedLevelIsCurrent { get { return selected != null && selected.isCurrentLevel; } }
	public string selectedLevelAndName { get { return selected.level + " " + selected.GetCurrentPuzzleName(); } }

	public string currentLocation { get { return gameState.ToString(); } }

	public eQuality qualityLevel { get { return zApplication.isLowMemoryDevice ? eQuality.low : eQuality.normal; } }

	public HeadPool headPool
	{
		get
		{
			if (m_HeadPool == null)
			{
				m_HeadPool = new HeadPool();
			}
			return m_HeadPool;
		}
	}

	public BodyPool bodyPool
	{
		get
		{
			if (m_BodyPool == null)
			{
				m_BodyPool = new BodyPool();
				m_BodyPool.Build(selectedLevelIndex);
			}
			return m_BodyPool;
		}
	}

	public PuzzleAssistance puzzleAssistance
	{
		get
		{
			if (m_PuzzleAssistance == null)
			{
				m_PuzzleAssistance = new PuzzleAssistance();
			}
			return m_PuzzleAssistance;
		}
	}

	private static float ms_fStateStartTime;
	private static GameObject ms_UIInstance;

	private HeadPool m_HeadPool;
	private BodyPool m_BodyPool;
	private PuzzleAssistance m_PuzzleAssistance;
	private ZEventBank m_EventBank;
	private bool m_bChangingState;
	private GameRequestStateEvent m_PendingRequest;
	private ProgressRoundOverCalculated m_LastRound;
	private bool m_bWillDoFacebookLogin;
	private Vector3 m_vMainCamPosition;
	private Quaternion m_qMainCamRotation;

	void Awake()
	{
		Get = this;
		DontDestroyOnLoad(gameObject);

		tBodiesAndHeads = new GameObject("BodiesAndHeads").transform;
		tBodiesAndHeads.parent = transform;

		if (m_MainCam != null)
		{
			m_vMainCamPosition = m_MainCam.transform.localPosition;
			m_qMainCamRotation = m_MainCam.transform.localRotation;
		}
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<GameRequestStateEvent>(OnGameRequestStateEvent),
			ZEventBank.Listener<ProgressRoundOverCalculated>(OnProgressRoundOverCalculated),
			ZEventBank.Listener<PhotoboothDoneEvent>(OnPhotoboothDoneEvent),
			ZEventBank.Listener<LocalFriendsDoShareEvent>(OnLocalFriendsDoShareEvent),
			ZEventBank.Listener<CParseMergeServerToLocalEvent>(OnCParseMergeServerToLocalEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Start()
	{
		GameConfig.ExecuteAfterLoad(BuildGameData);
	}

	// the levels and the player's progress, once the config says which chapters are in
	void BuildGameData()
	{
		m_PuzzleLevelGame.Build();
		puzzleLevelGame = m_PuzzleLevelGame;
		progressTracking = new ProgressTracking();
		powerupInventory = new PowerupInventoryEvent();
	}

	#region States

	void OnGameRequestStateEvent(GameRequestStateEvent e)
	{
		if (m_bChangingState)
		{
			m_PendingRequest = e;
			return;
		}

		eStates eNext = e.requestState != eStates.none ? e.requestState : e.fallback;
		if (ReloadRequested && eNext == eStates.map)
		{
			Relaunch.Execute(eNext);
			return;
		}

		StartCoroutine(crChangeState(eNext));
	}

	IEnumerator crChangeState(eStates eNext)
	{
		m_bChangingState = true;
		ZEventSystem.Raise(new GameStateBeginTransition(gameState, eNext));

		// the UI may be loaded in this same frame (Boot)
		yield return null;

		if (UIGlobal.instance != null)
		{
			yield return StartCoroutine(UIGlobal.instance.StartWipeWait());
		}

		ZEventSystem.Raise(new GameStateEndingEvent(gameState));

		GameLoadingScreenEvent oLoading = new GameLoadingScreenEvent();
		ZEventSystem.Raise(oLoading);
		while (oLoading.processing)
		{
			yield return null;
		}

		prevState = gameState;
		gameState = eNext;
		ms_fStateStartTime = Time.time;
		Application.LoadLevel(gameState.ToString());
		yield return null;

		ZEventSystem.Raise(new GameStateEvent(gameState));
		m_bChangingState = false;

		if (m_PendingRequest != null)
		{
			GameRequestStateEvent oPending = m_PendingRequest;
			m_PendingRequest = null;
			OnGameRequestStateEvent(oPending);
		}
	}

	// moves on from the current stage as its StageSet says
	public void Next()
	{
		StageSet oStageSet = FindObjectOfType<StageSet>();
		eStates eNext = oStageSet != null ? oStageSet.m_NextState : CalcPostPuzzleState();
		ZEventSystem.Raise(new GameRequestStateEvent(eNext, eStates.map));
	}

	// where the game goes when a puzzle round is over
	public eStates CalcPostPuzzleState()
	{
		if (m_LastRound != null && m_LastRound.m_Passed && m_LastRound.m_LevelWasUnplayed && selected != null)
		{
			if (selected.isLastLevelOfChapter)
			{
				return eStates.chapteroutro;
			}
			if (selected.isMidLevelOfChapter)
			{
				return eStates.chaptermidlevel;
			}
		}

		if (IntermittentShareManager.instance != null && IntermittentShareManager.instance.m_ShareType != IntermittentShareManager.ShareType.None)
		{
			return eStates.levelend_share;
		}

		return eStates.map;
	}

	void OnProgressRoundOverCalculated(ProgressRoundOverCalculated e)
	{
		m_LastRound = e;
	}

	void OnPhotoboothDoneEvent(PhotoboothDoneEvent e)
	{
		if (e.m_eResult == PhotoboothDoneEvent.Result.ReturnToTitle)
		{
			ZEventSystem.Raise(new GameRequestStateEvent(eStates.title, eStates.map));
		}
	}

	// the local friends' cutscene (its anim info set by the list) plays and offers its share
	void OnLocalFriendsDoShareEvent(LocalFriendsDoShareEvent e)
	{
		ZEventSystem.Raise(new GameRequestStateEvent(eStates.levelend_score_share, eStates.map));
	}

	// the server's user data came in: the progress is read again from it
	void OnCParseMergeServerToLocalEvent(CParseMergeServerToLocalEvent e)
	{
		if (progressTracking != null)
		{
			progressTracking = new ProgressTracking();
		}
	}

	#endregion

	#region UI

	public static void LoadUI()
	{
		if (ms_UIInstance == null)
		{
			ms_UIInstance = (GameObject)Instantiate(Resources.Load(UI_RESOURCE));
			ms_UIInstance.transform.parent = Get.transform;
		}
	}

	public static void UnloadUI()
	{
		if (ms_UIInstance != null)
		{
			Destroy(ms_UIInstance);
			ms_UIInstance = null;
		}
	}

	public static void RemoveSplash()
	{
		SplashScreen oSplash = FindObjectOfType<SplashScreen>();
		if (oSplash != null)
		{
			Destroy(oSplash.gameObject);
		}
	}

	public void ResetMainCam()
	{
		if (m_MainCam != null)
		{
			m_MainCam.transform.localPosition = m_vMainCamPosition;
			m_MainCam.transform.localRotation = m_qMainCamRotation;
		}
	}

	public T QualitySelector<T>(T tNormal, T tLow)
	{
		return qualityLevel == eQuality.low ? tLow : tNormal;
	}

	public void RaiseDelayed<T>(T e) where T : ZGameEvent
	{
		StartCoroutine(crRaiseDelayed(e));
	}

	IEnumerator crRaiseDelayed<T>(T e) where T : ZGameEvent
	{
		yield return null;
		ZEventSystem.Raise(e);
	}

	#endregion

	#region Levels

	public void SetSelected(LevelInfo pLevel)
	{
		selected = pLevel;

		CommonLevelSetRes pRes = pLevel.loadCommonLevelSetRes;
		if (pRes != levelSetPrefabs)
		{
			levelSetPrefabs = pRes;
			if (pRes != null)
			{
				pRes.Build();
			}
			ZEventSystem.Raise(new LoadedLevelSetChanged());
		}

		if (m_BodyPool != null)
		{
			m_BodyPool.Build(pLevel.levelIndex);
		}
	}

	public void SetWillDoFacebookLogin(bool bWillDoFacebookLogin)
	{
		m_bWillDoFacebookLogin = bWillDoFacebookLogin;
	}

	public void ResetCurrentCutsceneAnimInfo(string sPrefabName)
	{
		m_pCurrentCutsceneAnimInfo = sPrefabName == null ? null : new CutsceneAnimInfo { m_sPrefabName = sPrefabName };
	}

	// stars won in the chapter of the given level
	public int GetChapterStarCount(int nLevelIndex)
	{
		LevelInfo pInfo = new LevelInfo(nLevelIndex);
		int nStars = 0;
		for (int i = pInfo.firstLevelIndexInSet; i <= pInfo.lastLevelIndexInSet; ++i)
		{
			ProgressTracking.Level pLevel = progressTracking.GetLevel(i);
			if (pLevel != null)
			{
				nStars += pLevel.stars;
			}
		}
		return nStars;
	}

	public int GetChapterMaxStarCount(int nLevelIndex)
	{
		LevelInfo pInfo = new LevelInfo(nLevelIndex);
		return (pInfo.lastLevelIndexInSet - pInfo.firstLevelIndexInSet + 1) * 3;
	}

	// 0 to 3: a star for each third of the chapter's stars
	public int GetChapterStarRating(int nLevelIndex)
	{
		int nMax = GetChapterMaxStarCount(nLevelIndex);
		return nMax > 0 ? GetChapterStarCount(nLevelIndex) * 3 / nMax : 0;
	}

	#endregion
}
