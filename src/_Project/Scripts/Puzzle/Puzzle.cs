using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using P31RestKit.MiniJSON;
using P31RestKit;
using NativeToolbox;

[System.AttributeUsage(System.AttributeTargets.Method)]
public class BoardSpotEventAttribute : System.Attribute 
{
		BoardSpot m_BoardSpot;

		public BoardSpotEventAttribute(BoardSpot bs)
		{
				m_BoardSpot = bs;
		}
}

public partial class Puzzle : MonoBehaviour
{
		public enum EExtendGameModifierOperator
		{
				None,
				Multiply,
				Add
		};

		#region Inspector
		const int nPieceSwapPowerupNumPieces = 2;

		public GameObject m_DebugSquare;
		public float m_PuzzleMargin = 0.05f;

		public Transform m_PieceDarkenContainer;
		public GameObject m_PieceDarken;
		public GameObject m_PieceReplaceFX;
		public GameObject m_PieceReplaceDoggyFX;
		public int m_FailedInputToFTUE = 3;			// after this many failures to move in a row, do special FTUE.
		public List<PuzzleFTUESteps> m_FailedInputFTUE;
		//The falling speed of the piece, it can be used but not needed if movePrefab
		public float m_FingerSpeed = 2.0f;
		//How long before a hint is displayed, in seconds
		public float m_HintTime = 3f;
		public float m_HintTimeFTUE = 1f;

		public AnimationClip m_HintAnimClip = null;
		public GameObject m_HintPrefab = null;
		public Transform m_HintTransform = null;
		public AnimationClip m_PieceLoopAnimClip = null;
		public AnimationClip m_CollectibleEffectAnimClip = null;
		public AnimationClip m_NormalDieAnim = null;
		public AnimationClip m_DragTargetCollectAnimClip = null;
		public AnimationClip m_PieceBounceAnimClip = null;
		public AnimationClip m_PieceBombTargetFloatAnimClip = null;

		public Puzzle.ui m_UI;			// resource path to the puzzle UI
		GameObject m_UIRoundOver;		// instance to the roundOver presentation
		GameObject m_UIQuitConfirm;		// instance to the roundOver confirmation screen.
		GameObject m_UIInGameSettings;	// instance to the in game settings screen.

		GameObject m_UINoMoreLives;
		GameObject m_UIPowerupBasket;
		GameObject m_UIStarterPackOffer;
		GameObject m_UINextQuestNotificationReminder;

		GameObject m_CrossPromoPopupInstance;

		GameObject m_PieceFTUEArrowInstance = null; // FTUE arrow to point at the defuse bomb powerup

		ZObjectPool m_PieceHintPool = null;
		InputQueue m_InputQueue = new InputQueue();		// When input is queued this class processes it.
		HoldSystem m_HoldInput = new HoldSystem();      // The basic holding system
		Guid m_GameHold;								// The puzzle level uses this to disallow input while playing.
		Guid m_ModalHold = new Guid();   //used to inactivate the puzzle when a modal dialog like kongregate failure is up
		public DynamicFTUE m_DynamicFTUE { get; private set; }
		bool m_bStartInputWait = false;				// bypasses hold if paused as the game loads.
		List<string> m_sBackButtonFunction = new List<string>();

		Camera m_cam;								// Cache the main puzzle camera.
		int m_nOnBoardSpotCount=0;									// Number off active BoardSpots
		int m_nCurrentBoardSpotFires=0;									//Number of current flames
		UIScorePop.Pool m_UIScorePopPool;		// Pool for score pop objects.
		GameObject m_UIPuzzleLine;				// line that divides puzzle from buffer area and background.

		PuzzlePiece m_pFTUEUsePowerupRequiredPiece = null;

		#endregion

		#region state
		ZEventBank m_EventBank;
		string m_sStarterPackProductIdentifier = string.Empty;
		PowerupInventoryEvent.Inventory m_SelectedPowerup;
		PowerupPresentation m_pSelectPresentation;
		bool m_PowerupInProgress;
		bool m_RetractPowerupInProgress;
		bool m_bResume;
		bool m_bPaused;
		GameObject m_PauseMenuDialog;
		int m_nBoardSpotHits;
		bool m_bSideFillDir;
		double m_dInputStartTime;
		double m_dHintTime;
		List<PuzzlePiece> hintChain;
		List<GameObject> m_HintGameObjects = new List<GameObject>();
		bool m_bFinishingMove;
		int m_nFailedInputCount;
		bool m_bSpreadFireMoveDelay;
		Dictionary<Transform, PuzzlePiece> m_HiddenDoggyBags;
		Queue<PuzzlePieceMod> m_PostMoveQueue = new Queue<PuzzlePieceMod>();
		int m_nActivePieceBombTargets;
		GameObject m_UIFTUE;
		GameObject finger;
		static float ms_fOutOfMovesChoiceWaitTime = 1f;
		#endregion

		#region PUZZLE_DIAGNOSTICS

		/// <summary>
		/// With PUZZLE_DIAGNOSTICS undefined, calls to these methods and the evaluation of their
		/// arguments are removed at compile time.
		/// </summary>
		[System.Diagnostics.Conditional("PUZZLE_DIAGNOSTICS")]
		public static void Log(string msg)
		{
		}

		[System.Diagnostics.Conditional("PUZZLE_DIAGNOSTICS")]
		public static void Log(string msg, UnityEngine.Object obj)
		{
		}

		// used to show what pieces are involved in board calculations
		[System.Diagnostics.Conditional("PUZZLE_DIAGNOSTICS")]
		public static void GridHilite(CRPair cr, Color c, float fDuration)
		{
				Puzzle.get.CalcPos(cr);
		}

		#endregion

	#region contextual puzzleinstance
		/// <summary>Returns the current instance of the puzzle.</summary>
		public static Puzzle get { get; private set; }
	#endregion

		// Link up to all of our other systems
		public SelectionListEvent selectedList { get; private set; }           // The current selection of pieces
		public HashSet<BoardCell> fillPoints { get; private set; }			//hashset used in the InsertIntoBoard function

		public PuzzleMovesEvent movesEvent { get; private set; }
		public PuzzleProgressEvent progressEvent { get; private set; }
		public PuzzleTimerEvent timerEvent { get; private set; }
		public PuzzleMoveCompleteEvent moveCompleteEvent { get; private set; }
		public bool freeChaining { get; private set; }  // place holder until we add booster power up toggle
		public BoardSpot bsLastTouched { get; private set; }
		public bool darkLock { get; private set; }

		// Puzzle World Space
		public Vector3 vOffset { get; private set; }
		public Vector3 vPieceSpacingInv { get; private set; }

		public List<BoardSpot> board { get; private set; }				//The 2D array of board spots
		public List<BoardCell> boardCells { get; private set; }			// board spots with information like locked or fire status.

		#region PuzzlePieces                                                // all pieces in the puzzle.
		// But the sets that are ticked frequently need cleaning on init()
		public HashSet<PuzzlePiece> allPieces { get; private set; }
		public HashSet<PuzzlePiece> inViewPieces { get; private set; }

		//The pieces that are currently moving
		public HashSet<PuzzlePiece> movingPieces { get; private set; }        // all moving pieces
		public HashSet<PuzzlePiece> movingPiecesBS { get; private set; }   // all pieces moving to a boardspot.
		public bool anyMoving { get { return movingPieces.Count > 0; } }
		public bool anyMovingBS { get { return movingPiecesBS.Count > 0; } }

		//The pieces that are currently draggable
		public HashSet<PuzzlePiece> draggables { get; private set; }
		public HashSet<PuzzlePiece> dragTargets { get; private set; }
		//The pieces that have matching potential, those that can join a selectiosn
		public HashSet<PuzzlePiece> matchingTypes { get; private set; }
		//The pieces that have multiMatching potential, matchingTypes and matching Jindai
		public HashSet<PuzzlePiece> multiMatchTypes { get; private set; }
		//To avoid multiple set iteration when we need to do one shot stuff to all pieces
		public List<HashSet<PuzzlePiece>> ppHashSets { get; private set; }

		public int cols { get { return puzzleLevelData.columns; } }
		public int rows { get { return puzzleLevelData.rows; } }
		public int maxDim { get { return Mathf.Max(cols, rows); } }
    /// <summary>
    /// Highest valid column and row index; for 7 columns and 9 rows it is (6, 8).
    /// </summary>
    public CRPair crMax { get { return new CRPair(cols - 1, rows - 1); } }

		#endregion
    public bool roundSuspended { get; private set; }        // set when user touches goals or starts the game to TEMPORARILY suspend recovery clock.

		public PuzzleLevelData puzzleLevelData { get; private set; }                // holds process data for the level

		//used for viewport initialization and regulation
		public PuzzleView puzzleView { get; private set; }

		#region MonoBehaviour
		// Public Tuning

    public Vector3 m_PieceSpacing { get { return m_vHalf; } }   // tile spacing for little jewels (don't change MUCH jewels are not pixel perfect)
		/// <summary>
		/// Shared by all puzzles; Vector3 is a value type, so m_PieceSpacing hands callers a copy.
		/// </summary>
		static Vector3 m_vHalf = Vector3.one * 0.5f;

		// Public set after Awake (calculated)
		public Vector3 vPuzzleWorld { get; private set; }    // the position in world space, up close to front big blocks are actually a mathematical construct.
		public float fPuzzleScale { get; private set; }      // scale after viewport calc

		public Transform tPuzzleView { get; private set; }  // For fly out
		public Transform tPuzzleViewParent { get; private set; }  // For fly out

		public GOTracker goTracker { get; private set; }            // all things we put in the scene are binned at the end, fullcircle!
		public ContiguousBlocks contiguousBlocks { get; private set; }      // mechanism for connecting powerup grids

		public PuzzleAssistance puzzleAssistance { get; private set; }       // provides rules based advice when we're behind the curve.

		public int destructionRound { get; private set; }		// board destruction has an infinite adjacency chain tracker.

		// Board Fire stuff
		public bool m_bIsJelloBombDestructable { get; private set; } // fire has a timer but it doesn't stop just because we lost the round       
		public float m_fWorstBoardFirePct { get; private set; } // worst BoardFirePct     
		public int lockHits { get; private set; }				// debug display when we think we've cleared the board, check to make sure


		#endregion // MonoBehaviour

		#region FTUE
		public bool isRetry { get; private set; }
		public bool isPostRound { get; private set; }			// used to lockout retries because when we finish a round we can pay to retry and that gets confusing.
		public List<PowerupInventoryEvent.Inventory> m_PowerupsToTriggerOnStart { get; private set; }
		public List<PuzzlePiece> m_PiecesToTriggerOnStart { get; private set; }
		private HashSet<PuzzlePieceMod.eTypes> m_hsDoggyBagRemoves = new HashSet<PuzzlePieceMod.eTypes>
		{
			PuzzlePieceMod.eTypes.plus3,
			PuzzlePieceMod.eTypes.plus5,
			PuzzlePieceMod.eTypes.Jello
		};
		#endregion

		#region fireblock

		#endregion

		#region Updated events
		#endregion

		#region chain unpacking
		List<Transport> m_ConveyorBelts;                // Puzzle Board Mechanic
		List<Transport> m_FillSegments;                 // Puzzle Board Mechanic 
		bool m_bQuickFailBombShouldRequestDefusePurchase;
		public bool m_bQuickFailBombDetonated { get; private set; }                                // set when destroyed
		#endregion

		#region hints
		public bool m_DynamicHintDelayOn { get; private set; }									// master toggle for dynamic hint delay.
		bool bPauseRetry = false;
		bool m_DisablePauseMenu = false;

		float m_DynamicHintDelayMinTime = 1f;													// minimum time between insertion start and hint start.
		float m_DynamicHintDelayMaxTime = 15f;													// maximum time between insertion start and hint start.
		float m_DynamicHintDelayMaxPercent = 0.5f;												// maximum time between insertion start and hint start as a percent of board area.
		#endregion

		#region out of moves special cases
		bool m_bUseExtendGameCostModifiers = false;
		EExtendGameModifierOperator m_eExtendGameModifierOperator = EExtendGameModifierOperator.None;
		float m_fExtendGameModifierAmount = 0f;
		int? m_nExtendGameCostOverride = null;
		public System.Nullable<zFriendFlixUser.GiftTypes> m_QueuedBonusReward = null;				// when we buy more moves by watching a video we may get a reward simultaneously, hold on to it til we get back.
		#endregion

		public int? OutOfMovesCostOverride { get { return m_nExtendGameCostOverride; } }
		#region simulation
		bool bSim = false;
		bool bSimStarted = false;
		#endregion

		#region Contextual
		public string fullName
		{
				get { return puzzleLevelData.puzzleLevel.xmlBundleName + ", " + Game.Get.selectedLevelAndName; }
		}
		#endregion

		public bool HackDisableBackButton { get; set; }

		void OnApplicationPauseEvent(ApplicationPauseEvent e)
		{
				// Resuming from background drops a half-built selection unless a move is being
				// finished. selectedList is null until crStartPlay creates it.
				if (!e.pause && !m_bFinishingMove && selectedList != null)
				{
						selectedList.Clear();
				}
		}

		#region KongregateAutoplay
		private static void OnDebugQuestSuccess(int dummy)
		{
		    // These are static debug-menu actions, so they can fire outside a puzzle; both return
		    // early unless the game is in the puzzle state.
		    if (Game.Get.gameState != Game.eStates.puzzle) return;

		    if (Puzzle.get != null)
		    {
		        int listIndex = DebugMenu.GetInt("Puzzle/Force Success Star Count", 3);
		        // Random.Range with ints excludes the upper bound, so an out-of-range value
		        // becomes 1, 2 or 3. The debug entry allows 0, which picks a random count.
		        if (listIndex < 1 || listIndex > 3) listIndex = UnityEngine.Random.Range(1, 4);

		        Puzzle.get.progressEvent.AdjustScoreToHitStarLevel(listIndex);
		        Puzzle.get.progressEvent.forceSuccess = true;

		        // The shared end path then chooses the success window or out of moves from
		        // goalAchieved.
		        OnDebugQuestEnd(dummy);
		    }
		}
		private static void OnDebugQuestEnd(int dummy)
		{
			if (Game.Get.gameState != Game.eStates.puzzle) return;

			if(Puzzle.get != null )
			{
				if( Puzzle.get.progressEvent.goalAchieved )
				{
					// Holds input with no practical time limit while the end-of-round UI runs.
					Puzzle.get.m_HoldInput.Hold(float.MaxValue);
					Puzzle.get.StartCoroutine(Puzzle.get.showSuccessFailWindow());
					Puzzle.get.movesEvent.FinalizeRound();
				}
				else
				{
					Puzzle.get.m_HoldInput.Hold(Puzzle.get.m_GameHold,float.MaxValue);
					Puzzle.get.StartCoroutine(Puzzle.get.showOutOfMoves());
				}
			}
		}
		#endregion

		void Awake ()
		{
				goTracker = new GOTracker();
				contiguousBlocks = new ContiguousBlocks(this);
				m_InputQueue = new InputQueue();
				m_HoldInput = new HoldSystem();
				m_GameHold = HoldInput();
				m_sBackButtonFunction = new List<string>();
				
				puzzleLevelData = new PuzzleLevelData();
				progressEvent = new PuzzleProgressEvent();
				puzzleAssistance = Game.Get.puzzleAssistance;
				puzzleAssistance.SetPuzzle(this);
				allPieces = new HashSet<PuzzlePiece>();
				inViewPieces = new HashSet<PuzzlePiece>();
				movingPieces = new HashSet<PuzzlePiece>();
				movingPiecesBS = new HashSet<PuzzlePiece>();
				draggables = new HashSet<PuzzlePiece>();
				dragTargets = new HashSet<PuzzlePiece>();
				matchingTypes = new HashSet<PuzzlePiece>();
				multiMatchTypes = new HashSet<PuzzlePiece>();
				// The list holds the same set instances created above, so it must come after them;
				// clearing through the list clears those fields.
				ppHashSets = new List<HashSet<PuzzlePiece>>(
						new HashSet<PuzzlePiece>[] { matchingTypes, multiMatchTypes, draggables, dragTargets }.PArray()
						);
				
				m_DynamicFTUE = new DynamicFTUE();

				// Requires this object to sit two levels below a parent; otherwise tPuzzleView is
				// null and the next line throws.
				tPuzzleView = transform.parent;
				tPuzzleViewParent = tPuzzleView.parent;

				Transform tScorePops = new GameObject("ScorePops").transform;
				tScorePops.parent = transform;
				GameObject scorePopupPrefab = Resources.Load(m_UI.m_ScorePopup) as GameObject;
				GameObject scorePopupLowQuarityPrefab = Resources.Load(m_UI.m_ScorePopupLQ) as GameObject;
				// Both the full and low-quality score pop prefabs must load from Resources; a
				// missing one leaves a null prefab and GetComponent throws.
				m_UIScorePopPool = new UIScorePop.Pool(
						Game.Get.QualitySelector<UIScorePop>(scorePopupPrefab.GetComponent<UIScorePop>(), scorePopupLowQuarityPrefab.GetComponent<UIScorePop>()), tScorePops, m_PieceSpacing
						);

				m_PieceHintPool = new ZObjectPool("hint_prefabs", m_HintPrefab.GetComponent<ZPoolObject>(), m_HintTransform, 5, 0);
				m_UIPuzzleLine = Prefabber.Build(Resources.Load(m_UI.m_PuzzleLine) as GameObject, transform, true);
				vPieceSpacingInv = m_PieceSpacing.Inverse();
				// Grid center in column/row units; needs puzzleLevelData to exist already. For 7
				// columns and 9 rows it is (3, 4, 0).
				vOffset = new Vector3((cols - 1) * 0.5f, (rows - 1) * 0.5f, 0f);

				RenrobexPlugin.StartAudioListener();         // This function must be called prior to any sound playing to prevent "false stop" wherein audio doesn't play even though it thinks it does.
				StartCoroutine(crCheckForAudioChange());
		}

		void OnDestroy () {
				RenrobexPlugin.StopAudioListener();          // Keeps track of what has happened with audio so we can detect if somehting may have changed behind th escenes.
				// Clears the static pool so it holds no references past this puzzle.
				ChainBooster.ChainObjectPool = null;
		}

		void PreCompileMethods() {
			// Predetec Methods
			AIUtils.PreCompileMethods(new Type[] { 
				typeof(Puzzle), typeof(PuzzlePiece), typeof(PuzzlePiece.MoveStep), typeof(PuzzlePieceMod), typeof(PuzzlePieceMod.DestList),
				typeof(BoardSpot), typeof(BoardCell), typeof(FillTrace), typeof(FillTrace.Step),typeof(CRBlock), typeof(BoardSpotEvent),
				typeof(UIGlobal), typeof(UIScorePop), typeof(AnimatorUtils), typeof(Collectible), typeof(CollectibleManager), typeof(Actor), typeof(ActorManager), typeof(GameAudioScript), typeof(InputTracker), typeof(ZPool),
				typeof(ZPooledGameObject), typeof(CRPair), typeof(SelectionListEvent), typeof(PuzzlePieceDestroyed), typeof(PuzzleTimerEvent), typeof(PuzzleMovesEvent)
			});
		}

		IEnumerator crCheckForAudioChange()
		{
				yield break;
		}

	void Start ()
	{
	    board = new List<BoardSpot>();

	    m_cam = UnityEngine.Camera.main;
	    puzzleView = GetComponent<PuzzleView>();
	    puzzleView.Init(this);

			// No need to let the designer know
			InputTracker.Get.m_IgnoreMultitouch = true;

			// Each setting falls back to its current field value when the key is absent.
			m_DynamicHintDelayOn = Config.getValue<bool>("DynamicHintDelayOn", false);
			m_DynamicHintDelayMinTime = Config.getValue<float>("DynamicHintDelayMinTime", m_DynamicHintDelayMinTime);
			m_DynamicHintDelayMaxTime = Config.getValue<float>("DynamicHintDelayMaxTime", m_DynamicHintDelayMaxTime);
            // Config stores a whole percent and the current fraction is passed back as a percent
            // default, so a missing key returns 50, which gives 0.5 again, and a value of 20 gives
            // 0.2.
            m_DynamicHintDelayMaxPercent = Config.getValue<float>("DynamicHintDelayMaxPercent", m_DynamicHintDelayMaxPercent * 100f) / 100f; // Config value is an integer, i.e. 20% = 20

		    // Send presentation event to start presentation
		    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroStart));
		    Prefabber.Build(puzzleLevelData.puzzleLevelSetRes.m_Restaurant.gameObject, tPuzzleViewParent, true);
		    Prefabber.Build(Resources.Load(m_UI.m_GameHUD) as GameObject, tPuzzleViewParent, true);

		    ZEventSystem.Raise(progressEvent);
		    m_PowerupsToTriggerOnStart = new List<PowerupInventoryEvent.Inventory>();
		    m_PiecesToTriggerOnStart = new List<PuzzlePiece>();

		    StartCoroutine(crStartPlay());

		    // Install debug commands so we can mess around with the puzzle on the fly in game.
		    DebugMenu.AddBool("Free Chaining", false,
		        delegate(bool b)
		        {
		            if (Puzzle.get != null)
		            {
		                Puzzle.get.freeChaining = b;
		            }
		        }, true, null);

		    DebugMenu.AddAction("Puzzle/Shuffle Test",
		        delegate(int a)
		        {
		            if (Puzzle.get != null)
		            {
		                Puzzle.get.StartCoroutine(Puzzle.get.crCheckShuffle(true));
		            }
		        });

			#region kongregate
			DebugMenu.AddAction("Puzzle/QuestSuccess", OnDebugQuestSuccess);
			DebugMenu.AddAction("Puzzle/QuestEnd", OnDebugQuestEnd);
			DebugMenu.AddInt("Puzzle/Force Success Star Count", 3, 0, 3, null, false, null);
			#endregion
			DebugMenu.AddBool("Puzzle/ShowPowerupBasketOffer", false, null, false, null);
			DebugMenu.AddBool("Puzzle/ShowStarterPackOffer", false, null, false, null);
			PostGameAnims.AddDebugMenuEntries();

		    // Either the debug toggle or the test setup can enable free chaining; this line never
		    // turns it off.
		    freeChaining |= TestSetup.get.m_FreeChaining;
				SetupExtendGameAmountModifiers();
		}

		void SetupExtendGameAmountModifiers()
		{
				string coinProductID = getCoinProductID();
				CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(coinProductID);

				// With no coin product found, no modifiers apply and OutOfMovesCostOverride stays
				// null.
				if (product != null) 
				{
					string configValue = Config.getValue<string>("ExtendPuzzleGameCoinPurchaseModifiers", string.Empty);
					// Expected form is "operator,amount", e.g. "mult,1.5" or "add,10". Empty text,
					// or any other number of comma-separated entries, leaves the cost unmodified.
					string[] configVals = configValue.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
					if (configVals != null && configVals.Length == 2)
					{
						float fModifierAmount = 0f;
						// float.TryParse without a culture uses the device's current culture; an
						// amount that fails to parse leaves every modifier field at its default.
						if (float.TryParse(configVals[1], out fModifierAmount)) 
						{
							switch (configVals[0].ToLower()) 
							{
								case "mult":
								case "multiply":
									// Multiply needs a positive amount; zero or negative is
									// ignored. Add takes any parsed amount, including zero or
									// negative.
									if (fModifierAmount > 0f) 
									{
										m_eExtendGameModifierOperator = EExtendGameModifierOperator.Multiply;
										m_fExtendGameModifierAmount = fModifierAmount;
										m_bUseExtendGameCostModifiers = true;
										// The override starts at the product's own cost; the
										// operator and amount are kept separately from it.
										m_nExtendGameCostOverride = product.Cost;
									}
									break;
								case "add":
									m_eExtendGameModifierOperator = EExtendGameModifierOperator.Add;
									m_fExtendGameModifierAmount = fModifierAmount;
									m_bUseExtendGameCostModifiers = true;
									m_nExtendGameCostOverride = product.Cost;
									break;
								default:
									// Using default params
									break;
							}
						}
					}
				}
		}

		IEnumerator crStartPlay()
		{
				// Created here, before SetupBoard; anything reading selectedList, movesEvent or
				// timerEvent earlier sees null.
				selectedList = new SelectionListEvent();
				movesEvent = new PuzzleMovesEvent(puzzleLevelData.puzzleLevel);
				timerEvent = new PuzzleTimerEvent(puzzleLevelData.puzzleLevel);

		    SetupBoard();
				//board setup done
				PreCompileMethods();
		    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroBoardSetup));
		    // Leave this here for future maintenance purposes.
		    StartCoroutine(PieceSelector());


				m_sBackButtonFunction.Add("pause");
				//Puzzle Pregame presentation

				yield return StartCoroutine(crBoardEntryPres());

				// Screenshot mode: waits for the wipe, fills the board, then lets three frames
				// pass so the filled board is on screen before capture.
				if (zFriendFlixUser.IsTakeLevelScreenshotsMode)
				{
						while (UIGlobal.instance.inWipe)
						{
								yield return null;
						}

						yield return StartCoroutine(crFillBoard());
						yield return null;
						yield return null;
						yield return null;

						string sDir = Application.persistentDataPath + "/screenshots/";
						if (!Directory.Exists(sDir))
						{
								Directory.CreateDirectory(sDir);
						}

						// Files are named by level index, e.g. level 4 writes "4.png" and then
						// selects level 5; after the last level the app quits.
						string sPath = sDir + Game.Get.selected.levelIndex + ".png";

						Application.CaptureScreenshot(sPath);

						int nNextLevelIndex = Game.Get.selected.levelIndex + 1;
						if (nNextLevelIndex < Game.Get.puzzleLevelGame.levelCount)
						{
								ProgressTracking.Level levelNext = Game.Get.progressTracking.GetLevel(nNextLevelIndex);

								Game.Get.SetSelected(levelNext.levelInfo);

								ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.puzzle, Game.eStates.map));
						}
						else
						{
								Application.Quit();
						}
				}
				else
				{
						yield return StartCoroutine(crPregameUI());

						// Announce beginning
						ZEventSystem.Raise(new PuzzleRoundStartEvent(puzzleLevelData.puzzleLevel));

						yield return StartCoroutine(FillAndWait());

						// FirstOrDefault gives null when no piece is in matchingTypes.
						selectedList.SetLastMatchPrefab(matchingTypes.FirstOrDefault());

						while (puzzleView.isScrolling)
						{
								yield return null;
						}
						// Powerup Prefab Check
						yield return StartCoroutine(crNewInGamePowerupPres());
						yield return StartCoroutine(FinishMove());
						yield return StartCoroutine(crCheckShuffle(false));

						//Objective Prefab
						HoldInput(m_GameHold);
						ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroObjectivePresentationStart));
						yield return StartCoroutine(crObjectivePres(0f));
						ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroObjectiveComplete));

						while (puzzleView.isScrolling)
						{
								yield return null;
						}
						EnableInput(m_GameHold);
						yield return StartCoroutine(crFTUE(puzzleLevelData.puzzleLevel.m_FTUESteps));

						//FTUE
						HoldInput(m_GameHold);
						ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroFTUEComplete));
						ZEventSystem.Raise(new UIConnectorUpdateEvent());

						// Powerup use pres
						yield return StartCoroutine(crPowerupPresentation());

						StartCoroutine(crTimer());
						CheckSimStart(TestSetup.get.m_Simulate);
						CalculateDynamicHintDelayTime();
						EnableHintStart(true);
						StartCoroutine(crCheckDebugAutoComplete());
						EnableInput(m_GameHold);

						// Start pieces are triggered together and resolved by one FinishMove
						// before start powerups launch; the powerups then run concurrently and are
						// not awaited.
						if (m_PiecesToTriggerOnStart.Count > 0)
						{
								for (int i = 0; i < m_PiecesToTriggerOnStart.Count; ++i)
								{
										PuzzlePiece piece = m_PiecesToTriggerOnStart[i];
										TriggerPiece(piece);
								}
								m_PiecesToTriggerOnStart.Clear();
								yield return StartCoroutine(FinishMove());
						}

						EnableInput(m_GameHold);
						for (int i = 0; i < m_PowerupsToTriggerOnStart.Count; ++i)
						{
								StartCoroutine(crInGamePowerup(m_PowerupsToTriggerOnStart[i]));
						}
						m_PowerupsToTriggerOnStart.Clear();
				}

		    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroComplete));
		}

		IEnumerator crPregameUI()
		{
				// Only a replay from the puzzle state shows this popup; isRetry stays true until
				// the popup is destroyed.
				if (Game.Get.prevState != Game.eStates.puzzle)
						yield break;

				isRetry = true;
				ResourceRequest res = Resources.LoadAsync(Game.Get.selected.isQuest ? m_UI.m_QuestsCompleted : m_UI.m_RetryPregame);
				yield return res;

				GameObject ui = UIPrefabber.Build(res.asset as GameObject);
				goTracker.Add(ui);
				StartCoroutine(crBackButtonTracking("cancel", ui));
				UIGlobal.instance.pushPopup(ui, false);

				// In simulation, "play" is sent after one second without user input.
				if (TestSetup.get.m_Simulate)
				{
						yield return new WaitForSeconds(1f);

						ProcessMessage("play", null, string.Empty);
				}

				while (ui != null)
				{
						yield return null;
				}

				isRetry = false;
		}

		IEnumerator crCheckDebugAutoComplete()
		{
				// Gives the round six seconds to settle before a test auto win or fail.
				yield return new WaitForSeconds(6f);

				if (TestSetup.get.m_AutoWinLevel)
				{
				    OnDebugQuestSuccess(0);				}
				else if (TestSetup.get.m_AutoFailLevel)
				{
					OnDebugQuestEnd(0);
				}
		}

		IEnumerator crObjectivePres(float fDelay)
		{
				if (TestSetup.get.m_SkipPresentations || TestSetup.get.m_DemoMode) yield break;

				yield return new WaitForSeconds(fDelay);
				ResourceRequest res = Resources.LoadAsync(m_UI.m_Objective);

				yield return res;

				// load the prefab and show it, then wait until we're destroyed or unparented.
				GameObject uiObjective = UIPrefabber.Build(res.asset as GameObject);
				goTracker.Add(uiObjective);

				while (uiObjective != null)
				{
						yield return null;
				}

		}

		IEnumerator crNewInGamePowerupPres()
		{
			UIPowerupUnlockEvent NewPUPresEvent = new UIPowerupUnlockEvent();

			ZEventSystem.Raise(NewPUPresEvent);

			// Waits for a listener to set done; if none does, the intro stalls here.
			while (!NewPUPresEvent.done)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Usage is always counted on movesEvent. Give-away uses spend nothing; paid uses record
		/// coin value and purchase cents only while no FTUE is active.
		/// </summary>
		void UsePowerup(PowerupInventoryEvent.Inventory inv)
		{
				movesEvent.AddPowerupUse(inv);

				if (inv.IsGiveAway())
				{
						inv.ExpendGiveAwayPowerup();
				}
				else
				{
						int nValueSpent = inv.expend();

						if (!activeFTUE)
						{
								progressEvent.SpendCoinValue(inv.coinValuePerUse);

								progressEvent.AddPurchaseCents(nValueSpent);
						}
				}
		}

		void CalcViewSetup()
		{
				UIGameHUD hud = UIGameHUD.get;
				hud.AnchorAdjust();

				float fPuzzleTopPct = hud.viewPortPuzzleTop.y;

				//This is a computation of the wordlSpaceDimensions of the screenspace, 1 represents 50% of the world space 
				Vector2 vScreenDimensions = new Vector2(m_cam.aspect, fPuzzleTopPct) * (m_cam.orthographicSize * 2f / (1f + m_PuzzleMargin));

				//and this is the space that the puzzle currently requires to render itself
				PuzzleLevel puzzleLvl = puzzleLevelData.puzzleLevel;
				Vector2 vPuzzleDimensions = Vector2.Scale(m_PieceSpacing, new Vector2(puzzleLvl.m_ViewWidth, puzzleLvl.m_ViewHeight));

				//taking the most restrictive dimension we set our puzzle scale
				Vector2 vSpaceRatio = vScreenDimensions.DividedBy(vPuzzleDimensions);
				// Taking the smaller ratio keeps the whole view inside both limits. A 9x11 view at
				// 0.5 spacing needs (4.5, 5.5); against (5.36, 7.62) the ratios are about (1.19,
				// 1.39), so width decides and the scale is about 1.19.
				fPuzzleScale = Mathf.Min(vSpaceRatio.x, vSpaceRatio.y);


				//The positioning is confusing, the ortho size we set in our prefab is 0, but this impacts the transform z position for the puzzle and the camera.
				//That is, if we're only 3 units away from the camera they all scale up, so this calculation generates the position where 
				//the trasnform of the root object for the puzzle is.

				// fPuzzleTopPct may not include the entire top of the screen, so adjust accordingly.
				Vector3 vPPos = m_cam.transform.position;
				vPPos.z = -1f;

				// Moves down by half the strip above the puzzle top, centering the puzzle in what
				// remains. With top 0.8 and size 5 the view is 10 high, the strip is 2, and y
				// drops by 1.
				vPPos.y -= (1f - fPuzzleTopPct) * m_cam.orthographicSize;


				vPuzzleWorld = vPPos;

				SetPuzzlePosition();
		}
}
