/*
 * Moves and scales this object's transform so that one window of the puzzle grid is shown, driven
 * by a list of view entries from the level data and by game events. PuzzleView walks that list in
 * order and turns each entry into a PuzzleViewStage. Each stage decides when its trigger holds and
 * which grid block to show, and PuzzleView runs the resulting transitions as coroutines, tweening
 * position and scale while holding puzzle input. Presentation, collectible and view events set the
 * flags and counters that stages read, and each completed transition updates crbActive, bumps
 * viewCount and advances to the next entry. Grid positions are kept as double centers, the sum of
 * a block's min and max corners, so that halves stay integral.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class PuzzleView : MonoBehaviour
{
	/// <summary>
	/// One slot per trigger type, indexed by the enum value. A persistent stage replaces any
	/// earlier persistent stage with the same trigger and keeps being processed alongside the
	/// current stage.
	/// </summary>
	private PuzzleViewStage[]			m_PersistantStages;
	private PuzzleViewStage				m_CurrentStage;
	/// <summary>
	/// Holds the transition started most recently, plus the entries pushed while an override is
	/// active, so that OverridePop can return to the stage under the override.
	/// </summary>
	private Stack<PuzzleViewStage>		m_vsStack = new Stack<PuzzleViewStage>();
	/// <summary>
	/// Stages whose entry waits for the previous scroll are held here while a transition runs, and
	/// each completed transition starts the next one.
	/// </summary>
	private Queue<PuzzleViewStage>		m_vsQueue = new Queue<PuzzleViewStage>();
	
	/// <summary>
	/// Non-zero while a stage's scroll is running. isScrolling reads it, and entries that wait for
	/// the previous scroll are held back by it.
	/// </summary>
	private int							m_nActiveTransitionCount;
	private int							m_nOverrides;
	/// <summary>
	/// Incremented by every crTransition. A running crScroll compares it with the value it captured
	/// and stops early, without completing its stage, once a newer transition has started.
	/// </summary>
	private int							m_nTransitionID;
	
	public object 						m_StageData;

	#region Properties
	public CRBlock			crbActive{ get; private set; }

	public CRPair			crDoubleCenter{ get; private set; }
	public bool				isScrollable{ get{ return isScrollableX || isScrollableY; } }
	public bool				isScrollableX{ get; private set; }
	public bool				isScrollableY{ get; private set; }
	public bool				isScrolling{ get{ return m_nActiveTransitionCount > 0; } }
	public bool				isFullView{ get; private set; }
	public bool				isOverride{ get{ return m_nOverrides > 0; } }
	public CRPair			crViewSize{ get; private set; }
	public CRPair			crPuzzleSize{ get; private set; }
	public Puzzle			puzzle{ get; private set; }
	public PuzzleLevel		puzzleLevel{ get; private set; }
	public int				viewCount{ get; private set; }
	public Vector2			vWorldTopRight{ get; private set; }
	public Vector2			vWorldBottomLeft{ get; private set; }
	/// <summary>
	/// The persistent stages plus the current stage, with null slots dropped and duplicates
	/// removed, since the current stage may also sit in a persistent slot.
	/// </summary>
	private IEnumerable<PuzzleViewStage> activeStages{ get{ return m_PersistantStages.Add(m_CurrentStage).Where(pvd => pvd != null).Distinct(); } }
	#endregion //Properties
	#region Monobehaviours
	void Awake()
	{
		// The array is sized by the count of trigger values, so (int)m_Trigger always indexes a
		// slot.
		int nVD = AIUtils.GetEnumValues<PuzzleViewData.eTriggerType>().Length;
		m_PersistantStages = new PuzzleViewStage[nVD];
	}
	#endregion //Monobehaviours

	#region Events
	private ZEventBank m_EventBank;
    void OnEnable()
    {
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzlePresentationEvent>( OnPuzzlePresentationEvent ),
			ZEventBank.Listener<CollectibleUpdateEvent>( OnCollectibleUpdateEvent ),
			ZEventBank.Listener<PuzzleViewEvent>( OnPuzzleViewEvent ));
    }
    void OnDisable()
    {
		m_EventBank.RemoveAll();
    }

	#region Collectible Objectives
	private string m_sCollectibleScroll;
	private int m_nCollected;
	private int m_nNewCollected;
	
	private void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		switch( e.action )
		{
		case CollectibleUpdateEvent.eAction.activeSubsCompleted:
			// Takes the last non-empty scroll location among the active sub-requirements. When
			// none has one, the field becomes an empty string rather than null, so CustomerOrder
			// still consumes it but LocationParse rejects it.
			m_sCollectibleScroll = e.collectible.activeSubs.Select( asub => asub.subRequirement.m_ScrollView ).Where( s => !string.IsNullOrEmpty(s) ).LastOrDefault();
			if(m_sCollectibleScroll == null) m_sCollectibleScroll = string.Empty;
			break;
		case CollectibleUpdateEvent.eAction.progress:
			int nCollected_curr = e.collectible.collected;
			// Adds only the growth since the last progress event to the pending count. For
			// example, collected going from 3 to 5 adds 2 to m_nNewCollected.
			int nCollected_diff = nCollected_curr - m_nCollected;
			m_nNewCollected += nCollected_diff;
			m_nCollected = nCollected_curr;
			break;
		default: break;
		}
	}

	/// <summary>
	/// Consumption is all-or-nothing: with 2 pending and nCount 3, it returns false and leaves the
	/// 2 in place.
	/// </summary>
	public bool PopCollected(int nCount)
	{
		if(m_nNewCollected < nCount) return false;
		m_nNewCollected -= nCount;
		return true;
	}

	/// <summary>
	/// Returns the pending scroll location once and clears it to null, which CustomerOrder treats
	/// as nothing pending.
	/// </summary>
	public string PopCollectibleScroll()
	{
		string s = m_sCollectibleScroll; m_sCollectibleScroll = null; return s;
	}
	#endregion //Collectible Objectives
	
	public bool isPostEntry{ get; private set; }
	public bool isIntroComplete{ get; private set; }
    /// <summary>
    /// When the previous game state was not puzzle, stages are processed at board entry and again
    /// once the entry position is set. Otherwise that processing waits for IntroComplete, which
    /// runs Process before and after setting isPostEntry, so entries gated on each flag are checked
    /// in turn.
    /// </summary>
    void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
			case PuzzlePresentationEvent.types.IntroBoardSetup:
               	ZEventSystem.Raise(new StatusEvent(StatusEvent.eStatus.activeViewSet, this));
			    break;
            case PuzzlePresentationEvent.types.BoardEntryStart:
				// World bounds are computed first, then the first view entry is examined.
				InitPostSetup();
				AdvanceIndex();
				if(Game.Get.prevState != Game.eStates.puzzle) Process();
                break;
            case PuzzlePresentationEvent.types.BoardEntryPositionSet:
                if(Game.Get.prevState != Game.eStates.puzzle)
				{
					isPostEntry = true;
                	Process();
				}
                break;
            case PuzzlePresentationEvent.types.IntroComplete:
                if(Game.Get.prevState == Game.eStates.puzzle)
                {
                    Process();
                	isPostEntry = true;
                	Process();
                }
                isIntroComplete = true;
                Process();
                break;
        }
    }
	
	public float m_SpeedOverride	  = 3.0f;
	public float m_MinDurationClamp  = 1.0f;
    void OnPuzzleViewEvent(PuzzleViewEvent e)
    {
		switch(e.action)
		{
		case PuzzleViewEvent.actions.process:
			RequestProcess();
			break;
		case PuzzleViewEvent.actions.OverridePush_FullView:
			PushOverride( PuzzleViewData.fullView );
			break;
		case PuzzleViewEvent.actions.OverridePop:
			// Drops the override at the top of the stack and transitions back to the entry beneath
			// it at m_SpeedOverride. That stage is not processed again, so it returns to the block
			// it last computed, and crTransition pushes it again.
			if(m_nOverrides > 0)
			{
				m_nOverrides--;					// Original
				m_vsStack.Pop();				// Current Override
				if(m_vsStack.Count == 0) break;	// No previous scroll to return to
				PuzzleViewStage vs = m_vsStack.Pop();	// Previous scroll
				vs.SetSpeedOverride( m_SpeedOverride );
				StartCoroutine( crTransition( vs ));
			}
			break;
		}
    }
	
	void PushOverride(PuzzleViewData vd)
	{
		// Without scrolling the override is not counted, so the matching OverridePop finds
		// m_nOverrides at zero and does nothing.
		if(isScrollable == false) return; // No scroll necessary, don't overwrite stack
		m_nOverrides++;
		PuzzleViewStage vs = new PuzzleViewStage(this, vd);
		vs.Process();
		vs.SetSpeedOverride( m_SpeedOverride );
		StartCoroutine( crTransition( vs ));
	}
	
	private bool m_bRequestProcess;
	/// <summary>
	/// Defers Process to the next Update, so several requests in one frame run it only once.
	/// </summary>
	public void RequestProcess()
	{
		m_bRequestProcess = true;
	}
	void Update()
	{
		if(m_bRequestProcess) Process();
	}
	#endregion //Events

	#region Init
    public class StatusEvent : ZGameEvent
    {
        public enum eStatus
        {
            activeViewSet,
        }

        public StatusEvent(eStatus s, PuzzleView pv)
        {
            status = s;
			puzzleView = pv;
        }
        public eStatus status { get; private set; }
        public PuzzleView puzzleView { get; private set; }
    }
    
	public void Init(Puzzle p)
	{
		puzzle = p;
		puzzleLevel = puzzle.puzzleLevelData.puzzleLevel;

		// The view size is stored as the largest index (width minus one), to match crPuzzleSize
		// taken from crMax. For example, an 8-wide view gives col 7.
		crViewSize = new CRPair(puzzleLevel.m_ViewWidth-1, puzzleLevel.m_ViewHeight-1);
		m_vcds = puzzleLevel.m_ViewControl;
		crPuzzleSize = puzzle.crMax;
		// The whole puzzle counts as visible until the first transition completes.
		crbActive = new CRBlock(new CRPair[]{CRPair.zero,crPuzzleSize});

		// An axis scrolls only when the puzzle's largest index exceeds the view's. When neither
		// axis scrolls, Process and PushOverride do nothing.
		isScrollableX = crPuzzleSize.col > crViewSize.col;
		isScrollableY = crPuzzleSize.row > crViewSize.row;
	}

	private void InitPostSetup()
	{
		// This is the half-extent of the view in world units. For example, an 8-wide view (col 7)
		// at puzzle scale 1 gives 2, so the bounds lie 2 either side of vPuzzleWorld on that axis.
		Vector2 vViewOffset = ((crViewSize.asVector + Vector2.one) * 0.25f)  * puzzle.fPuzzleScale;
		vWorldTopRight  = (Vector2) puzzle.vPuzzleWorld + vViewOffset;
		vWorldBottomLeft = (Vector2) puzzle.vPuzzleWorld - vViewOffset;
	}
	#endregion //Init
	
	#region Sequencing
	ViewControlDataSet 		m_vcds;
	int						m_nVCDSIndex;
	/// <summary>
	/// Takes the next entry of the level's view list if it may start now. When it may not, the
	/// index stays put, so the same entry is examined the next time this runs: at board entry, or
	/// after the current stage's transition completes.
	/// </summary>
	private void AdvanceIndex()
	{
		if(m_vcds == null || m_vcds.m_Data == null) return;
		PuzzleViewData pvd = m_vcds.m_Data.TryGet(m_nVCDSIndex, null);
		if(pvd == null) return;// No more VCDS data
		
		if(pvd.m_WaitForPrev && isScrolling) return;
		
		switch(pvd.m_Trigger)
		{
		case PuzzleViewData.eTriggerType.post_entry:
			if(isPostEntry == false) return;
			break;
		case PuzzleViewData.eTriggerType.post_intro:
			if(isIntroComplete == false) return;
			break;
		}
		m_nVCDSIndex++;
		m_CurrentStage = new PuzzleViewStage(this, pvd);
		if(pvd.m_Persistent)
			m_PersistantStages[(int)pvd.m_Trigger] = m_CurrentStage;
		// Processing at once lets the new stage start its transition if its trigger already holds.
		Process();
	}
	#endregion //Sequencing
	
	#region Processing
	public void Process()
	{
		m_bRequestProcess = false;
		// While an override is shown, stages are not processed, so nothing scrolls away from the
		// forced view.
		if(isScrollable == false || isOverride) return;
		foreach(PuzzleViewStage pvd in activeStages)
		{
			if(pvd.Process())
				QueueTransition( pvd );
		}
	}
	
	private void QueueTransition(PuzzleViewStage vs)
	{
		if(vs.puzzleViewData.m_WaitForPrev && isScrolling)
			m_vsQueue.Enqueue( vs );
		else
			StartCoroutine( crTransition( vs ));
	}
	
	/// <summary>
	/// Runs one stage's transition and then settles its result. A stage whose target equals the
	/// current view completes at once, and input is held only while an actual scroll runs. A stage
	/// cancelled by a newer transition stays incomplete, so it neither updates crbActive nor
	/// advances the sequence.
	/// </summary>
	private IEnumerator crTransition(PuzzleViewStage vs)
	{
		m_nTransitionID++;

		// Outside an override only the latest stage is kept. During an override the stack grows,
		// so OverridePop can unwind it.
		if(isOverride == false) m_vsStack.Clear();
		m_vsStack.Push(vs);
		if(vs.isDifferent)
		{
			m_nActiveTransitionCount++;
			Guid disableInputSemaphore = puzzle.HoldInput();
			yield return StartCoroutine(vs.crTransition());
			puzzle.EnableInput(disableInputSemaphore);
			m_nActiveTransitionCount--;
		}
		else vs.Completed();
		if(vs.completed)
		{
			crbActive.Set(vs.crbView);
			ZEventSystem.Raise(new StatusEvent(StatusEvent.eStatus.activeViewSet, this));
			if(m_vsQueue.Count > 0)  StartCoroutine( crTransition( m_vsQueue.Dequeue()) );
			// Only the current sequence stage advances the list; persistent and override stages do
			// not.
			if(m_CurrentStage == vs) AdvanceIndex();
			// viewCount counts completed transitions, and stages use it so that an objective or
			// collectible trigger fires at most once per view.
			viewCount++;
		}
	}

	public IEnumerator crScroll(PuzzleViewStage vs)
	{
		int nID = m_nTransitionID;
		crDoubleCenter = vs.crDoubleCenter;
		// The target is the negated position that puzzle.CalcPos gives for the center, which is
		// half the double center.
		Vector3 vTarget = - puzzle.CalcPos((Vector3)(crDoubleCenter.asVector * .5f));
		
		// Scale changes only when the full-view flag flips. Entering full view shrinks by the
		// smaller view-to-puzzle ratio; for example, 7 over 13 on one axis gives about 0.54, while
		// a ratio of 1 or more means the puzzle already fits and nothing scales. Leaving full view
		// scales back to one.
		bool bScale = isFullView != vs.isFullView;
		isFullView = vs.isFullView;
		Vector3 vScaleTarget = Vector3.one;
		if(bScale && isFullView)
		{
			Vector2 vRatio = crViewSize.asVector.DividedBy(crPuzzleSize.asVector);
			float fScale = Mathf.Min(vRatio.x,vRatio.y);
			if(fScale >= 1.0f) bScale = false;
			else vScaleTarget = Vector3.Scale(vScaleTarget,new Vector3(fScale,fScale,1));
		}
		
		float fSpeed = vs.getSpeed;
		float fDelay = vs.puzzleViewData.m_PreDelay;
		if(fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
			// A newer transition started during the delay, so this scroll is dropped without
			// completing its stage.
			if(nID != m_nTransitionID)
			{
				yield break;
			}
		}
		
		if(fSpeed > 0.01f)
		{
			float fDistance = Vector3.Distance(vTarget,transform.localPosition);
			// The duration is distance over speed, but never under m_MinDurationClamp. For
			// example, distance 2 at speed 3 would be 0.67 seconds and becomes 1.
			float fTime = Mathf.Max(fDistance / fSpeed, m_MinDurationClamp);
			
			if(bScale) ZEventSystem.Raise( new ZTweenerEvent( this.gameObject, fTime, ZTweenerEvent.TransformLocalScale, transform.localScale, vScaleTarget ));
			
			ZTweenerEvent zt = new ZTweenerEvent( this.gameObject, fTime, ZTweenerEvent.TransformLocalPosition, 
                                                             transform.localPosition, vTarget );
			ZEventSystem.Raise( zt );
			// Only the position tween is awaited; the scale tween runs for the same duration.
			while( !zt.done )
			{
				yield return null;	// Return until the tweener is done.
				if(nID != m_nTransitionID)
				{
					yield break;
				}
			}
		}
		else
		{
			// Speeds at or below 0.01 snap position and scale with no tween.
			transform.localPosition = vTarget;
			transform.localScale = vScaleTarget;
		}
		vs.Completed();
	}
	
	public bool isInView(Vector2 vWorldXY)
	{
		// Uses the world bounds set by InitPostSetup, so the result is meaningful only after board
		// entry has started.
		return vWorldXY.InRange(vWorldBottomLeft, vWorldTopRight);
	}

	#endregion //Scroll Processing
}

[System.Serializable]
public class ViewControlDataSet
{
	/// <summary>
	/// Serialized view entries, which PuzzleView consumes in order through m_nVCDSIndex.
	/// </summary>
	public List<PuzzleViewData> 		m_Data;
}

[System.Serializable]
public class PuzzleViewData
{
	public enum eTriggerType
	{
		custom,
		post_entry,
		puzzle_objective,
		collectible_count,
		post_intro,
	}
	
	public eTriggerType   m_Trigger;
	/// <summary>
	/// When true, the stage is neither taken from the list nor started while another transition is
	/// running.
	/// </summary>
	public bool			  m_WaitForPrev = true;

	/// <summary>
	/// Comma-separated integers parsed by PuzzleViewStage.ParseOptions; their meaning depends on
	/// the trigger and the collectible type.
	/// </summary>
	public string m_Options;
	public string m_Location;
	
	public bool   m_Persistent;

	public float  m_Speed = 1.0f;
	public float  m_PreDelay;
	
	public PuzzleViewStage.eTransition		m_Transition;
	
	#region Shortcut
	/// <summary>
	/// Returns a new entry on each call. It targets the whole puzzle and never waits, as
	/// PushOverride needs.
	/// </summary>
	public static PuzzleViewData fullView
	{
		get
		{
			PuzzleViewData pvd = new PuzzleViewData();
			pvd.m_Location = "full";
			pvd.m_WaitForPrev = false;
			return pvd;
		}
	}
	#endregion SHortcut
}

/// <summary>
/// Runtime state for one view entry. It decides whether its trigger holds, computes the target
/// double center and block, and runs its transition through the owning PuzzleView.
/// </summary>
public class PuzzleViewStage
{
	private PuzzleView					m_pv;
	private Func<bool>					m_ObjectiveAction;
	/// <summary>
	/// NaN marks no override, and getSpeed then uses the entry's own m_Speed.
	/// </summary>
	private float						m_fSpeedOverride = float.NaN;
	
	#region Properties
	public  CRPair						crDoubleCenter{ get; private set; }
	public 	CRBlock						crbView{ get; private set; }
	public  bool						isFullView{ get; private set; }
	public  PuzzleViewData				puzzleViewData{ get; private set; }
	#endregion Properties

	#region Init
	public
	PuzzleViewStage(PuzzleView pv, PuzzleViewData pvd)
	{
		m_pv = pv;
		puzzleViewData = pvd;
		crbView = new CRBlock(new CRPair[0]);
		// The objective action is chosen once, from the level's collectible type.
		m_ObjectiveAction = BuildObjectiveAction();
		
		// Option Parsing
		ParseOptions(pvd.m_Options);
	}
	
	bool m_bDefaultOptions;
	CRPair m_crBuffer;
	/// <summary>
	/// Fields that are not numeric parse as 0, because TryParse leaves 0 on failure. The first
	/// value becomes the column part of m_crBuffer and the row part comes from lip.Clamp(1). Empty
	/// options leave m_crBuffer at its default and set m_bDefaultOptions, which Dropper reads.
	/// </summary>
	private void ParseOptions(string sOptions)
	{
		m_bDefaultOptions = string.IsNullOrEmpty( sOptions );
		if(m_bDefaultOptions == false)
		{
			List<int> lip = sOptions.Split(',').Select( s => { int n; int.TryParse(s, out n); return n; } ).ToList();
			m_crBuffer = new CRPair( lip[0], lip.Clamp(1) );
		}
	}
	#endregion Init
	
	#region Processing
	/// <summary>
	/// False when the view already shows this stage's center, full-view state and block.
	/// crTransition then completes the stage without scrolling.
	/// </summary>
	public bool isDifferent{ get{ return m_pv.crDoubleCenter != crDoubleCenter || m_pv.isFullView != isFullView || !m_pv.crbActive.Equals(crbView); } }
	public bool completed{ get; private set; }
	public void Completed()
	{
		completed = true;
	}

	public void SetSpeedOverride( float fSpeed )
	{
		m_fSpeedOverride = fSpeed;
	}
	public float getSpeed	{ get{ return float.IsNaN(m_fSpeedOverride) ? puzzleViewData.m_Speed : m_fSpeedOverride; } }

	int m_nStatusCount = -1;
	/// <summary>
	/// Returns true when the trigger holds and a target was computed. Objective stages take the
	/// center found by their objective action. Other stages resolve m_Location against the view's
	/// current center, and an empty or unparsable location means no transition.
	/// </summary>
	public bool Process()
	{
		switch(puzzleViewData.m_Trigger)
		{
		case PuzzleViewData.eTriggerType.collectible_count:
			if(CollectibleCount() == false) return false;
			break;
		case PuzzleViewData.eTriggerType.puzzle_objective:
			if(PuzzleObjective() == false) return false;
			crDoubleCenter = m_crObjective;
			SetView(crDoubleCenter, crbView);
			return true;
		case PuzzleViewData.eTriggerType.post_entry:
			if(m_pv.isPostEntry == false) return false;
			break;
		case PuzzleViewData.eTriggerType.post_intro:
			if(m_pv.isIntroComplete == false) return false;
			break;
		default: break;
		}
		
		if(LocationParse(puzzleViewData.m_Location, m_pv.crDoubleCenter))
		{
			crDoubleCenter = m_crLocation;
		}
		else
		{
			return false;
		}
		SetView(crDoubleCenter, crbView);
		return true;
	}
	
	/// <summary>
	/// Clamps a double center so the window stays inside the puzzle. For example, puzzle max 12 and
	/// view 6 give a range of 6 to 18, so 4 becomes 6 (window 0 to 6) and 20 becomes 18 (window 6
	/// to 12).
	/// </summary>
	public CRPair FitToEdges(CRPair cr_DblCenter)
	{
		// limit to where there actually is stuff
		if(isFullView == true) return cr_DblCenter;
		CRPair cr_PuzzleMin = m_pv.crViewSize.Min(m_pv.crPuzzleSize);				// save these quanities to not-need to re-calc
		CRPair cr_PuzzleMax = m_pv.crPuzzleSize.Max( (m_pv.crPuzzleSize + m_pv.crPuzzleSize) - m_pv.crViewSize); 
		return cr_DblCenter.Max(cr_PuzzleMin).Min(cr_PuzzleMax);
	}

	/// <summary>
	/// Turns a double center into a block by halving center minus and center plus the visible span,
	/// clamped to the puzzle. For example, double center 10 with span 6 gives 2 to 8. The full-view
	/// case always fills crbView itself.
	/// </summary>
	private void SetView(CRPair cr_DblCenter, CRBlock crb_View)
	{
		if(isFullView == true) { crbView.Set( new CRPair[]{ CRPair.zero, m_pv.crPuzzleSize } ); return; } // Full View short cut
		CRPair cr_UnitLength = m_pv.crPuzzleSize.Min(m_pv.crViewSize);							// How many units will be visible on each axis, clamped by puzzle size
		crb_View.Set( new CRPair[]{ CRPair.zero.Max(  (cr_DblCenter - cr_UnitLength) >> 1),			// box between two points
									m_pv.crPuzzleSize.Min( (cr_DblCenter + cr_UnitLength) >> 1) } );// clamp within puzzle bounds
	}

	private CRPair m_crLocation;
	private bool LocationParse(string sLocation, CRPair crDblCenterBase)
	{
		if(string.IsNullOrEmpty( sLocation )) return false;
		if(sLocation.StartsWith("rel"))
		{
			CRPair cr;
			if(CRPair.TryParse(sLocation.Substring(3), out cr)) // rel"3,2"
			{
				// Offsets are in cells, so they are doubled to match double-center units before
				// being added to the base.
				m_crLocation = crDblCenterBase + cr * 2;
				return true;
			}
			return false;
		}
		switch(sLocation.ToLower())
		{
		// 'full' uses the puzzle size as the double center of 0 to crPuzzleSize and marks the
		// stage as full view.
		case "full":
			m_crLocation = m_pv.crPuzzleSize;
			isFullView = true;
			break;
		// Corner keywords give the double center of a window flush with the puzzle edges. The low
		// edge uses the visible span. The high edge uses max(0, puzzle minus view) plus the puzzle
		// size, for example 6 plus 12 is 18 for puzzle 12 and view 6.
		case "topleft":
			m_crLocation = m_pv.crViewSize.Min(m_pv.crPuzzleSize);
			break;
		case "topright":
			m_crLocation.row = m_pv.crViewSize.Min(m_pv.crPuzzleSize).row;
			m_crLocation.col =(CRPair.zero.Max( m_pv.crPuzzleSize - m_pv.crViewSize ) + m_pv.crPuzzleSize).col;
			break;
		case "bottomright":
			m_crLocation = CRPair.zero.Max( m_pv.crPuzzleSize - m_pv.crViewSize ) + m_pv.crPuzzleSize;
			break;
		case "bottomleft":
			m_crLocation.row = (CRPair.zero.Max( m_pv.crPuzzleSize - m_pv.crViewSize ) + m_pv.crPuzzleSize).row;
			m_crLocation.col = m_pv.crViewSize.Min(m_pv.crPuzzleSize).col;
			break;
		default:
			// Any other text is read as a block, and its min plus max becomes the double center.
			CRBlock crb = new CRBlock(sLocation);
			if(crb.invalid) return false;
			m_crLocation = crb.min + crb.max;
			break;
		}
		
		return true;
	}

	CRBlock m_crbTemp = new CRBlock( new CRPair[0] );
	CRBlock m_crbBest = new CRBlock( new CRPair[0] );
	/// <summary>
	/// Tries shifting the active block up, down, left and right, and keeps the shift whose block
	/// gets the highest count from func; ties keep the earlier direction. On success, m_crObjective
	/// is the fitted double center of that block and m_crbTemp holds the block. Returns false when
	/// the active block already holds a counted item or no shift finds one.
	/// </summary>
	private bool CardinalShift(Func<CRBlock, int> func,  bool bColumnsOnly = false)
	{
		if(func(m_pv.crbActive) > 0) return false;	// Already on view
		// The shift distance is view size minus the buffer option plus one, at least 0, and
		// limited on each side by the room to the puzzle edge. For example, view col 7 and buffer
		// col 2 allow 6, but with the active block starting at col 3 the left shift is 3.
		int nExtendCols = Mathf.Max(0, m_pv.crViewSize.col - m_crBuffer.col +1);
		int nExtendRows = bColumnsOnly ? 0 : Mathf.Max(0, m_pv.crViewSize.row - m_crBuffer.row +1);
		var crExtend = new CRPair[]
		{
			CRPair.up   *  Mathf.Min(nExtendRows,   m_pv.crbActive.min.row),
			CRPair.down *  Mathf.Min(nExtendRows,   m_pv.crPuzzleSize.row - m_pv.crbActive.max.row),
			CRPair.left *  Mathf.Min(nExtendCols,   m_pv.crbActive.min.col),
			CRPair.right * Mathf.Min(nExtendCols,   m_pv.crPuzzleSize.col - m_pv.crbActive.max.col),
		};
		
		int nMax = 0;
		for(int i=0; i<crExtend.Length; i++)
		{
			// Skips directions with no room to move.
			if(crExtend[i].length2==0)continue;
			m_crbTemp.Set(m_pv.crbActive);
			m_crbTemp.Shift( crExtend[i]);
			int nCount = func(m_crbTemp);
			if(nCount > nMax)
			{
				nMax = nCount;
				m_crObjective = FitToEdges( m_crbTemp.min + m_crbTemp.max );
				m_crbBest.Set(m_crbTemp);
			}
		}
		
		if(nMax > 0) m_crbTemp.Set(m_crbBest);
		return nMax > 0;
	}
	
	CRPair m_crObjective; // Objective Coordinates
	private bool PuzzleObjective()
	{
		// viewCount changes only when a transition completes, so this trigger fires at most once
		// per view.
		if(m_nStatusCount == m_pv.viewCount) return false;	// This already happened
		if(anyObjectiveBlockers) return false;
		if(!m_ObjectiveAction()) return false;				// Determine what the objective Location is.

		m_nStatusCount = m_pv.viewCount;
		// Any location is resolved relative to the objective, so 'rel' offsets can move off it.
		// With no parsable location, the objective itself is used.
		if(LocationParse( puzzleViewData.m_Location, m_crObjective))
		{
			m_crObjective = m_crLocation;
		}
		return true;
	}

	private bool CollectibleCount()
	{
		if(m_nStatusCount == m_pv.viewCount) return false;	// This already happened
		if(anyObjectiveBlockers) return false;
		
		// At least one collectible is needed per trigger, and the first option value raises that.
		// For example, options '3' needs three new ones.
		int nPop = Mathf.Max(1, m_crBuffer.col);
		if(!m_pv.PopCollected(nPop)) return false;
		
		m_nStatusCount = m_pv.viewCount;
		return true;
	}

	public enum eTransition
	{
		basic,
		frenzy,
	}
	/// <summary>
	/// Both transition kinds scroll the same way; frenzy first raises a CustomerFrenzy presentation
	/// event.
	/// </summary>
	public IEnumerator crTransition()
	{
		switch(puzzleViewData.m_Transition)
		{
		case eTransition.basic:
			yield return m_pv.StartCoroutine( m_pv.crScroll(this) );
			break;
			
		case eTransition.frenzy:
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.CustomerFrenzy));
			yield return m_pv.StartCoroutine( m_pv.crScroll(this) );
			break;
		}
	}
	#endregion Processing
	
	#region Shortcuts
	/// <summary>
	/// Any drag target with IsDragTargetLock set holds back objective and collectible-count
	/// triggers.
	/// </summary>
	private bool 				anyObjectiveBlockers{get{ return m_pv.puzzle.dragTargets.Any( pp => pp.IsDragTargetLock );} }
	#endregion //Shortcuts
	
	#region Objective Management

	/// <summary>
	/// Collectible types without a case get an action that always returns false, so their
	/// puzzle_objective stages never fire.
	/// </summary>
	private Func<bool>			BuildObjectiveAction()
	{
		switch(m_pv.puzzle.puzzleLevelData.collectibleType)
		{
		case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:	return CustomerOrder;
		case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:			return Dropper;
		case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:			return Jelly;
		case PuzzleLevel.CollectibleRequirement.CTypes.Lock:			return Lock;
		case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:		return TipsAndJar;
		case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:	return SpongeAndPlates;
		}
		return new Func<bool>(()=>{return false;});
	}

	private bool Jelly()
	{
		// Jelly, Lock, TipsAndJar and SpongeAndPlates each count the board spots in a candidate
		// block, taken through its cre coordinates, that match the collectible. CardinalShift then
		// picks the direction with the most matches.
		return CardinalShift( crb => crb.cre.Select( crbcr => m_pv.puzzle.GetBoardSpot(crbcr) ).Count( bs => bs != null && bs.m_Jelly > 0 ));		
	}
	private bool Lock()
	{
		return CardinalShift( crb => crb.cre.Select( crbcr => m_pv.puzzle.GetBoardSpot(crbcr) ).Count( bs => bs != null && bs.m_Lock > 0 ));		
	}
	private bool TipsAndJar()
	{
		return CardinalShift( crb => crb.cre.Select( crbcr => m_pv.puzzle.GetBoardSpot(crbcr) ).Count( bs => bs != null && bs.puzzlePiece != null && bs.puzzlePiece.IsAnyDraggable ));		
	}
	private bool SpongeAndPlates()
	{
		return CardinalShift( crb => crb.cre.Select( crbcr => m_pv.puzzle.GetBoardSpot(crbcr) ).Count( bs => bs != null && bs.puzzlePiece != null && bs.puzzlePiece.IsAnyDragTarget ));		
	}
	/// <summary>
	/// Null means there is no new scroll location, and an empty one fails LocationParse. The
	/// location is taken relative to the current view center.
	/// </summary>
	private bool CustomerOrder()
	{
		string s = m_pv.PopCollectibleScroll();
		if(s==null) return false;
		if(LocationParse(s, m_pv.crDoubleCenter))
		{
			m_crObjective = m_crLocation;
			return true;
		}
		
		return false;
	}
	/// <summary>
	/// Looks for droppers in the active columns and bounds them. If there are none, a columns-only
	/// CardinalShift picks new columns and the search runs a second time. The rows are then placed
	/// by the dropper row option, which defaults to 4 when there are no options.
	/// </summary>
	private bool Dropper()
	{
		int nCMin  = m_pv.crbActive.min.col;
		int nCMax  = m_pv.crbActive.max.col;

		m_crbTemp.Reset(); 
		for(int i=0; i<2; i++)
		{
			// Sometimes we need to do this twice. Because you can't properly set the view a second time if the subsequent dropper is off the screen
			foreach(CRPair crpp in m_pv.puzzle.allPieces.Where( p => p.IsDropper ).Select( pp => pp.coordinates ).Where( crpp => crpp.col.InRange(nCMin,nCMax)))
				m_crbTemp.Extend( crpp );

			if(!m_crbTemp.invalid) break;	// Droppers found in range
			if(CardinalShift( crb => m_pv.puzzle.allPieces.Count( p => p.IsDropper && p.coordinates.col.InRange(crb.min.col, crb.max.col)),
							  true) == false) return false; // We are not actually scrolling.
		
			nCMin = m_crbTemp.min.col;
			nCMax = m_crbTemp.max.col;
			m_crbTemp.Reset();
		}
		
		int nDropperRow = m_bDefaultOptions ? 4 : m_crBuffer.row;
		int nRowMin,nRowMax;
		int nViewRows = Mathf.Min(m_pv.crPuzzleSize.row, m_pv.crViewSize.row);
		// A non-positive option starts the window that many rows from the droppers' min row,
		// clamped so the window fits. A positive option ends it that many rows past their max row.
		// For example, droppers at rows 2 to 3, option 4, 6 visible rows and 12 puzzle rows give
		// rows 1 to 7.
		if(nDropperRow <= 0)
		{
			nRowMin = Mathf.Clamp(m_crbTemp.min.row + nDropperRow,0,m_pv.crPuzzleSize.row - nViewRows);
			nRowMax = nRowMin + nViewRows;
		}
		else
		{
			nRowMax = Mathf.Clamp(m_crbTemp.max.row + nDropperRow, nViewRows, m_pv.crPuzzleSize.row);
			nRowMin = nRowMax - m_pv.crViewSize.row;
		}
		CRPair cr = FitToEdges( new CRPair(nCMin, nRowMin) + new CRPair(nCMax, nRowMax) );
		// An unchanged target returns false, so the same objective is not scrolled to twice.
		if(cr == m_crObjective) return false;
		m_crObjective = cr;
		return true;
	}
	#endregion //Objective Management
}
