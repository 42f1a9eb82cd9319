/*
 * Adjusts how often, and with which piece, the puzzle spawns pieces that help a struggling player;
 * it also declares a set of puzzle event types. Tuning comes from a PuzzleAssistanceData, read
 * either from downloaded compressed XML or from a bundled resource. SetPuzzle picks the style and
 * a fail ratio. Evaluate turns curves and scales into a gap target. AssistPiece is then called for
 * each spawned piece to decide whether to assist and which matching type to return. Debug-menu
 * radio buttons, kept in a static registry, can override the style and the qualification.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class PuzzlePresentationEvent : ZGameEvent {
	
	public enum types {
		IntroStart,					// 0
		IntroBoardSetup,			// 1
		IntroObjectiveComplete,		// 2
		IntroFTUEComplete,			// 3
		IntroObjectivePresentationStart, // 4
		IntroComplete,				// 5
		PowerupPregameStart,		// 6
		PowerupPregameFinish,		// 7
		FTUEDialogOn, 				// 8
		FTUEDialogOff, 				// 9
		PowerupFTUESelect, 			// 10
		PowerupActivationStart, 	// 11
		PowerupActivationFinish,	// 12
		BoardEntryStart,			// 13
		BoardEntryFinish,			// 14
		BoardEntryPositionSet,		// 15
		RoundOverRemainingMoves,	// 16
		RoundOverLastCall,			// 17
		RoundOverGoalAchieved,		// 18
		RoundOverGoalFailed,		// 19
		PowerupIndividualPregameStart,	// 20

		PowerupHammerStart,			// 21
		PowerupHammerCancelSelect,	// 22
		PowerupHammerSmash,			// 23
		PowerupSpatulaStart,		// 24
		PowerupSpoonStart,			// 25
		PowerupTossToBoard,			// 26
		PowerupWhiskStart,			// 27
		PowerupMixerStart,			// 28
		PowerupMixerCancelSelect,	// 29
		DoggySpawnComplete,			// 30
		DoggySpawnSpawn,			// 31
		LevelUnlock,				// 32
		ChainBoosterCreated,		// 33
		ReactionTextCreated,		// 34
		PieceAnimateToHUD,			// 35
		PowerupPieceSwap,			// 36
		CustomerFrenzy,				// 37
	}
	
	public PuzzlePresentationEvent( PuzzlePresentationEvent.types e ) 
	{
		type = e;
	}
	
	public types type
	{
		get; private set;
	}
}

/// <summary>
/// Counts outstanding work: isDone is true only when every Start has been matched by a Finish.
/// cbBuild is set by Start or RequestBuild and is never cleared within this class.
/// </summary>
public class PuzzlePreEnableNextMoveCheckEvent : ZGameEvent 
{
	int m_nActive = 0;

	public PuzzlePreEnableNextMoveCheckEvent()
	{
	}

	public void Start() { cbBuild = true; ++m_nActive; }
	public void Finish() { --m_nActive; }

	public bool isDone { get { return 0 == m_nActive; } }
	public bool cbBuild { get; private set; }
	public void RequestBuild() { cbBuild = true; }
}

public class RemainingMovesBannerEvent : ZGameEvent
{
	public RemainingMovesBannerEvent() {}
}

public class ConveyorBeltEvent : ZGameEvent
{
	public ConveyorBeltEvent( bool bMoving) { moving = bMoving; }
	public bool moving { get; private set; }	
}

public class PieceBombStartEvent : ZGameEvent
{
	public PieceBombStartEvent() {}
}
public class PieceBombDetonateEvent : ZGameEvent
{
	public PieceBombDetonateEvent() {}
}

/// <summary>
/// Asset wrapper that LoadData loads by the name PuzzleAssistanceRes when no downloaded XML data is
/// present.
/// </summary>
public class PuzzleAssistanceRes : ScriptableObject
{
	public PuzzleAssistanceData m_Data;
}

[System.Serializable]
public class PuzzleAssistanceData
{
	[System.Serializable]
	public class Style : object
	{
		public string m_Style = "All Zero";
		public float m_BiasScale = 0f;

		public float m_Bias = 0f;
		public float m_ScaleMovesRatio = 0f;
		public float m_ScaleProjectedCompletion = 0f;
		public float m_ScaleLongCycle = 0f;
		public float m_ScaleEnduranceLimit = 0f;
		public float m_XScaleEnduranceLimit = 1f;
		public bool m_IgnoreQualifications = true;
	}

	[System.Serializable]
	public class Qualification : object
	{
		public string m_Qualification = "default";
		public float m_ScaleMovesRatio = 1f;
		public float m_ScaleProjectedCompletion = 1f;
		public float m_ScaleLongCycle = 1f;
		public float m_ScaleEnduranceLimit = 1f;
		public float m_XScaleEnduranceLimit = 1f;

		public float m_Bias = 0f;
	}

	public AnimationCurve m_MovesRatio;
	public AnimationCurve m_ProjectedCompletion;
	public AnimationCurve m_LongCycle;
	public AnimationCurve m_EnduranceLimit;
	public List<Style> m_Styles;
	public List<Qualification> m_Qualifications;

	/// <summary>
	/// Holds the file key the data was read from, so UpdateConfig can drop the data when that file
	/// is removed.
	/// </summary>
	[XmlIgnore]
	public string key { get; set; }
}

public class PuzzleAssistance
{
	delegate void ValueChanged();

	/// <summary>
	/// Ties a group of debug-menu radio buttons under one menu prefix to one selected value. Every
	/// button key maps to its owner in the static dictionary, so the shared DMenuSelect handler can
	/// find it.
	/// </summary>
	class Override
	{
		public static Dictionary<string, Override> m_pOverrides = new Dictionary<string, Override>();
		public string value { get; private set; }
		ValueChanged m_rVC;
		string m_rMenu;

		public Override(string sMenu, IEnumerable<string> sKeys, ValueChanged vc = null)
		{
			m_rMenu = sMenu;
			m_rVC = vc;

			foreach (var sKey in sKeys)
			{
				var sFullKey = m_rMenu + sKey;
				// Dictionary.Add throws if a full key is already registered. The previous instance
				// for this prefix must therefore be removed with Kill before a new one is built,
				// and names within a group must differ.
				m_pOverrides.Add(sFullKey, this);
			}

			DebugMenu.AddRadioButtons(sKeys.Select(k => m_rMenu + k), null, DMenuSelect);
		}

		static void DMenuSelect(string sKey, bool bValue)
		{
			var o = m_pOverrides[sKey];
			var sValue = sKey.Substring(o.m_rMenu.Length);
			// Turning a button on selects its name. Turning one off clears the value only if it is
			// the current selection, so an off event for any other button leaves the selection
			// unchanged.
			if (bValue)
			{
				o.value = sValue;
				o.change();
			}
			else if (o.value == sValue)
			{
				o.value = null;
				o.change();
			}
		}

		void change()
		{
			if (m_rVC != null) m_rVC();
		}

		public static void Kill(Override instance)
		{
			// Keys are copied to a list first because entries are removed during the loop.
			foreach (var sKey in m_pOverrides.Keys.ToList())
			{
				if (m_pOverrides[sKey] == instance) m_pOverrides.Remove(sKey);
			}
			if (instance != null) DebugMenu.RemoveStartsWith(instance.m_rMenu);
		}
	}

	Puzzle m_rPuzzle = null;
	PuzzleAssistanceData m_rData = null;
	PuzzleAssistanceData.Style m_rStyle = null;
	Override m_rQualificationOverride = null;
	Override m_rStyleOverride = null;

	float m_fFCRatio = 0f;
	List<bool> assistanceHistory = new List<bool>();
	int m_nPiecesTotal = 0;
	int m_nPiecesTotalAssisted = 0;
	float m_fGap = 0f;
	float m_fGapTarget = 0f;
	Dictionary<GameObject, int> pieceTypeBoost = new Dictionary<GameObject, int>();
	AssetHandler.FileTracker m_FileTracker;
	PuzzleAssistanceData m_XMLdata;

	public PuzzleAssistance()
	{
		DebugMenu.AddInt("Assistance/Add Fails", TestSetup.get.m_AssistanceFailCountBoost, 0, 100);
		LoadData();
	}

	void LoadData()
	{
		// Downloaded XML data takes precedence over the bundled resource. If neither yields data,
		// the old data and overrides stay in place.
		if (m_XMLdata != null) m_rData = m_XMLdata;
		else
		{
			var res = AIUtils.LoadRes<PuzzleAssistanceRes>("PuzzleAssistanceRes");
			if (res == null || res.m_Data == null) return;
			m_rData = res.m_Data;
		}

		if (m_rData == null) return;

		Override.Kill(m_rQualificationOverride);
		// Only the style override has a callback; Evaluate reads the qualification override when
		// it needs it.
		m_rQualificationOverride = new Override("Assistance/Qual:", m_rData.m_Qualifications.Select(q => q.m_Qualification));

		Override.Kill(m_rStyleOverride);
		m_rStyleOverride = new Override("Assistance/Style:", m_rData.m_Styles.Select(s => s.m_Style), SetStyle);
	}

	/// <summary>
	/// Must run before Evaluate, which reads m_rStyle and the puzzle set here.
	/// </summary>
	public void SetPuzzle(Puzzle puzzle)
	{
		m_rPuzzle = puzzle;
		UpdateConfig();
		SetStyle();
	}

	void SetStyle()
	{
		if (m_rPuzzle == null) return;

		var pll = m_rPuzzle.puzzleLevelData.puzzleLevel;
		var sStyle = pll.m_AssistanceStyle;

		// A debug-menu style selection replaces the level's own style name.
		sStyle = (m_rStyleOverride != null ? m_rStyleOverride.value : null) ?? sStyle;

		m_rStyle = (m_rData != null ? m_rData.m_Styles.FirstOrDefault(s => s.m_Style == sStyle) : null) ?? new PuzzleAssistanceData.Style();

		// The level's fail count is floored at 1. On the current level, with 2 saved fails, no
		// debug additions and a fail count of 4, the ratio is 0.5. On any other level it is
		// random, from 0 to 1.25 for that same count.
		var fFails = Mathf.Max(1f, pll.m_AssistanceFailCount);
		if (Game.Get.selectedLevelIsCurrent)
		{
			var nAdd = DebugMenu.GetInt("Assistance/Add Fails", 0);
			var nFails = LocalSaveData.getInt("FailedCurrentLevelCount");
			m_fFCRatio = (nFails + nAdd) / fFails;
		}
		else
		{
			m_fFCRatio = Random.Range(0f, 1f + (1f / fFails));
		}
	}

	/// <summary>
	/// Fraction of counted pieces that were assisted. The Max avoids dividing by zero before any
	/// piece is counted.
	/// </summary>
	public float assistancePercent { get { return (float)m_nPiecesTotalAssisted / Mathf.Max(1, m_nPiecesTotal); } }
	float puzzleCompleteRatio { get { return m_rPuzzle.puzzleLevelData.percentComplete; } }
	/// <summary>
	/// Timed levels measure progress by the timer; all others measure it by moves used.
	/// </summary>
	float movesRatio { get { return m_rPuzzle.puzzleLevelData.isTimed ? m_rPuzzle.timerEvent.percentComplete : m_rPuzzle.movesEvent.percentComplete; } }
	float fLongCycleTime { get { return LocalSaveData.getFloat("AssistanceLCT"); } set { LocalSaveData.setFloat("AssistanceLCT", value); } }

	public PuzzlePieceSet.WeightedPiece AssistPiece( CRPair crTarget, PieceSetData psd )
	{
		// The long cycle time is stored in LocalSaveData. It grows by 0.0001 per piece and drops
		// by 100 once it passes 100.
		var fLCT = fLongCycleTime + 0.0001f;
		if (fLCT > 100f) fLCT -= 100f;
		fLongCycleTime = fLCT;

		m_nPiecesTotal++;
		if (m_rData == null) return null;

		// fBoost swings between -1 and 1 as the count rises. It jitters both the gap target and
		// the block-size cap below. Masking with 0xFF keeps the sine argument below 77.
		var fBoost = Mathf.Sin(0.3f * (m_nPiecesTotal & 0xFF));
		var fGapTarget = m_fGapTarget + fBoost;
		m_fGap += 1f;
		// The gap grows by 1 per piece, and assistance fires once it reaches the jittered target.
		// The target is then subtracted rather than the gap being reset, so the remainder carries
		// over. Ignoring jitter, a target of 4.4 assists pieces 5, 9, 14 and so on.
		bool bGap = (m_fGap >= fGapTarget);
		assistanceHistory.Add(bGap);
		if (!bGap) return null;

		// On assisted pieces, boosts are refreshed only when the total count is a multiple of 8.
		// Evaluate also refreshes them every time it runs.
		if ((m_nPiecesTotal & 7) == 0) CalcPieceTypeBoosts();

		m_fGap -= fGapTarget;
		m_nPiecesTotalAssisted++;

		// The cap runs from 3 to 43. A block larger than the cap is scored as 1, as if that type
		// had a single piece there.
		var nMatchMax = 3 + Mathf.RoundToInt((1f + fBoost) * 20f);
		PuzzlePieceSet.WeightedPiece wp = null;
		int n, nMax = 0;
		// Picks the matching type with the highest block count at the target plus its boost. A
		// boost of 100 or 110 outweighs any capped count. Ties keep the earlier type, and if every
		// score is 0 the result is null.
		foreach (var v in psd.matchingTypes)
		{
			var b = m_rPuzzle.contiguousBlocks.Find(v.puzzlePiece, crTarget);
			var nCount = b.Count;
			if (nCount > nMatchMax) nCount = 1;
			n = pieceTypeBoost.TryGetValue(v.puzzlePiecePrefab, out n) ? n : 0;
			nCount += n;
			if (nCount > nMax)
			{
				nMax = nCount;
				wp = v;
			}
		}
		return wp;
	}

	/// <summary>
	/// Only customer-order levels get boosts; for other collectible types the table stays empty.
	/// Later SetBoost calls overwrite earlier values, so a prefab in both lists of one collectible
	/// ends with 100.
	/// </summary>
	void CalcPieceTypeBoosts()
	{
		pieceTypeBoost.Clear();

		var pld = m_rPuzzle.puzzleLevelData;
		const int nBoostActive = 110;
		const int nBoostNext = 100;

		if (pld.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder)
		{
			foreach (var c in pld.collectibleManager.collectibles)
			{
				if (c.completed) continue;
				SetBoost(c.activeSubs, nBoostActive);
				SetBoost(c.nextSubs, nBoostNext);
			}
		}
	}

	void SetBoost(List<Collectible.sub> subs, int nBoost)
	{
		if (subs == null) return;
		foreach (var sub in subs)
		{
			if (sub == null || sub.subComplete) continue;
			var lpg = sub.subRequirement.prefabList;
			var nCount = m_rPuzzle.contiguousBlocks.CountAtLength(3, new HashSet<GameObject>(lpg));
			// A sub's prefabs are boosted when three times the number of counted length-3 blocks
			// is below what is left. With 9 left and 2 blocks, 6 < 9 triggers a boost. A sub with
			// 1 left is boosted only when no block is counted.
			if (3 * nCount < Mathf.Max(3, sub.left))
			{
				foreach (var g in lpg) pieceTypeBoost[g] = nBoost;
			}
		}
	}

	public void Off()
	{
		// Raises the gap target so far that assistance stops until the next Evaluate recomputes
		// it.
		m_fGapTarget = 9999f;
	}

	public float spendEnduranceRatio
	{
		get
		{
			var pll = m_rPuzzle.puzzleLevelData.puzzleLevel;
			// Converts stored cents to dollars and divides by the level's assistance dollars,
			// floored at 0.01. For example, 250 cents against 5 dollars gives 0.5.
			return 0.01f * LocalSaveData.getInt("CurrentLevelCents") / Mathf.Max(0.01f, pll.m_AssistanceDollars);
		}
	}

	/// <summary>
	/// Needs SetPuzzle and loaded data first, because it reads m_rStyle, m_rData and the
	/// qualification override without null checks. It sums the bias and four curve terms, each
	/// scaled by style and qualification.
	/// </summary>
	public void Evaluate(float fGapScale = 2.2f)
	{
		assistanceHistory.Clear();
		CalcPieceTypeBoosts();

		// get completeness
		var fPuzzleC = puzzleCompleteRatio;
		var qualification = (m_rStyle.m_IgnoreQualifications) ? null : m_rData.m_Qualifications.FirstOrDefault(q => GameConfig.Get.qualifies(q.m_Qualification));
		if (qualification == null) qualification = new PuzzleAssistanceData.Qualification();

		// A debug-menu qualification wins over the one GameConfig reports, even when the style
		// ignores qualifications.
		if (m_rQualificationOverride.value != null)
		{
			qualification = m_rData.m_Qualifications.FirstOrDefault(q => q.m_Qualification == m_rQualificationOverride.value) ?? new PuzzleAssistanceData.Qualification();
		}
		var pll = m_rPuzzle.puzzleLevelData.puzzleLevel;

		var fBias = m_rStyle.m_Bias + qualification.m_Bias;
		fBias += pll.m_AssistanceBias;
		fBias += Config.getValue<float>("AssistanceBias"); // default = 0f
		// The bias scale multiplies the whole bias sum, so a scale of 0 discards every bias
		// source.
		fBias *= m_rStyle.m_BiasScale;

		float fLimitRatio = Mathf.Max(m_fFCRatio, spendEnduranceRatio) * m_rStyle.m_XScaleEnduranceLimit * qualification.m_XScaleEnduranceLimit;
		// fail score based on previous fails den combatting frustration / difficulty
		var fScaleRatioEndurance = m_rData.m_EnduranceLimit.Evaluate(fLimitRatio);
		fScaleRatioEndurance *= m_rStyle.m_ScaleEnduranceLimit * qualification.m_ScaleEnduranceLimit;

		var fMR = movesRatio;
		var fMovesRatio = m_rData.m_MovesRatio.Evaluate(fMR);
		fMovesRatio *= m_rStyle.m_ScaleMovesRatio * qualification.m_ScaleMovesRatio;

		// Completion is divided by time or moves used. The 0.01 floor avoids dividing by zero at
		// the start of a level.
		var fProjRatio = fPuzzleC / Mathf.Max(fMR, 0.01f);
		var fScaleRatioProjectedCompletion = m_rData.m_ProjectedCompletion.Evaluate(fProjRatio);
		fScaleRatioProjectedCompletion *= m_rStyle.m_ScaleProjectedCompletion * qualification.m_ScaleProjectedCompletion;
	
		var fLCT = fLongCycleTime;

		var fLongCycleRatio = m_rData.m_LongCycle.Evaluate(fLCT);
		fLongCycleRatio *= m_rStyle.m_ScaleLongCycle * qualification.m_ScaleLongCycle;

		var fTotalRatios = Mathf.Max(0f, fBias + fScaleRatioEndurance + fMovesRatio + fScaleRatioProjectedCompletion + fLongCycleRatio);
		// A higher total gives a shorter gap. At the default scale of 2.2, a total of 0.5 gives
		// 4.4, a total of 1 or more gives 2.2, and 0 gives 2200.
		m_fGapTarget = fGapScale / Mathf.Clamp(fTotalRatios, .001f, 1f);
		// Keeps the carried gap one below the new target, so a large leftover gap cannot trigger
		// assistance on several pieces in a row.
		m_fGap = Mathf.Min(m_fGap, m_fGapTarget - 1f);
	}

	void UpdateConfig()
	{
		var rPrevData = m_XMLdata;
		m_FileTracker = m_FileTracker ?? new AssetHandler.FileTracker("XMLAssistanceRes");

		// remove any config that's no longer relevant
		var lsDelete = m_FileTracker.Removes();
		// Drops the XML data if its source file was removed; LoadData then falls back to the
		// resource.
		if (m_XMLdata != null && lsDelete.Contains(m_XMLdata.key)) m_XMLdata = null;

		// Only the last key in sorted order is read.
		var sKey = m_FileTracker.Adds().OrderBy(a => a).LastOrDefault();

		// The body runs at most once; break exits from each failure step.
		while (!string.IsNullOrEmpty(sKey))
		{
			// On a failure, deletes the file and reports it with the last '|'-separated part of
			// its key.
			System.Action<string> logEx = ex =>
			{
				AssetHandler.DeleteFile(sKey);
				Analytics.SysOps("ExceptionDetected", null, "XMLAssistanceRes", new SOList
				{
					{ "ex", ex },
					{ "file", sKey.Split('|').Last(0) },
				});
			};
			var rawFile = AssetHandler.GetFile(sKey);
			if (rawFile == null) { logEx("null raw file"); break; }

			var rawDecompressed = ZCompression.Decompress(rawFile, rawFile.Length);
			if (rawDecompressed == null) { logEx("null decompressed file"); break; }

			var xmls = new XmlSerializer(typeof(PuzzleAssistanceData));
			using (var ms = new MemoryStream(rawDecompressed))
			{
				try
				{
					using (var xr = XmlReader.Create(ms))
					{
						// If Deserialize throws, m_XMLdata keeps its earlier value. If the cast
						// yields null, setting key throws, the exception is caught, and m_XMLdata
						// is left null.
						m_XMLdata = xmls.Deserialize(xr) as PuzzleAssistanceData;
					}
					m_XMLdata.key = sKey;
				}
				catch (System.Exception ex) { logEx(StringUtils.Truncate(ex.ToString(), 64)); }
			}

			break;
		}

		// Reloads the data and rebuilds the debug overrides only when the XML object changed.
		if (m_XMLdata != rPrevData) LoadData();
	}
}
