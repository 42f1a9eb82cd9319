/*
 * Runs the daily scratch-card reward loop as one scene component. It decides which tier the next
 * card pays out, builds and caches that card's node contents, grants the chosen reward, and tracks
 * the daily window, the streak count, a bonus credit and the tutorial steps. Tier odds, per-card
 * overrides, the epic gap and the day-start hour come from inspector JSON at Start and can be
 * replaced by game config updates. Progress is kept in zCurrentUser under fixed string keys and is
 * reloaded on Start, on server-to-local merges and on entering the map state.
 * DailyRewardUpdateEvent tells listeners when the reward date, credit or tutorial state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScratcherRewards : MonoBehaviour
{
	/// <summary>
	/// Tier values double as list indexes and loop counters. Lower values are rarer, so Epic is 0
	/// and Common, the last value, is 2. Probability lists are indexed by these values, and the
	/// fallback loop for a tier with no allowed rewards steps upward toward Common.
	/// </summary>
	public enum eTier
	{
		Epic = 0,
		Rare = 1,
		Common = 2
	};

	/// <summary>
	/// Enum.GetValues returns these in numeric order, and GenerateConfiguredTier uses that order as
	/// the priority in which sources are asked. The first source that yields a tier wins, so
	/// Probability, coming last, acts as the default.
	/// </summary>
	private enum eRewardTierGeneratorSource
	{
		FTUE = 0,
		LapsedUser = 1,
		NumberedScratcher = 2,
		Probability = 3
	};

	/// <summary>
	/// One step of a cumulative distribution: this tier's own probability and the running total of
	/// all tiers up to and including it. GenerateProbabilisticTier uses the running total to map a
	/// uniform random number to a tier.
	/// </summary>
	private struct WeightedTier
	{
		public eTier	m_tier;
		public float	m_probability;
		public float	m_cumulatliveProbability;

		public WeightedTier(eTier tier, float fProbability, float fCumulativeProbability)
		{
			m_tier = tier;
			m_probability = fProbability;
			m_cumulatliveProbability = fCumulativeProbability;
		}
	}

	/// <summary>
	/// Carries a reward date for listeners to refresh against; it is raised after changes to the
	/// date, credit, tutorial flags or infinite mode.
	/// </summary>
	public class DailyRewardUpdateEvent : ZGameEvent
	{
		public DateTime m_dailyRewardDate;

		public DailyRewardUpdateEvent(DateTime dailyRewardDate)
		{
			m_dailyRewardDate = dailyRewardDate;
		}
	}

	/// <summary>
	/// One grantable reward: gift type, pack quantity and gift parameter, all passed to acceptGift
	/// on collection, plus the tier it was drawn from.
	/// </summary>
	public class RewardItem
	{
		public zFriendFlixUser.GiftTypes	m_GiftType;
		public int              			m_PackQuantity;
		public int							m_GiftParameter;
		public eTier						m_Tier;

		public RewardItem(zFriendFlixUser.GiftTypes giftType, int nPackQuantity, int nGiftParameter, eTier tier)
		{
			m_PackQuantity = nPackQuantity;
			m_GiftType = giftType;
			m_GiftParameter = nGiftParameter;
			m_Tier = tier;
		}

		/// <summary>
		/// Evaluated on every read rather than stored, so an item's eligibility can differ between
		/// building a card and showing it.
		/// </summary>
		public bool isAllowed
		{
			get { return zFriendFlixUser.isGiftAllowed(m_GiftType); }
		}

		/// <summary>
		/// Compares gift type, quantity and parameter but not tier, so the same gift listed in two
		/// tiers counts as equivalent. CreateRewardListFromCurrentTier relies on this to keep decoy
		/// nodes from matching the winning reward.
		/// </summary>
		public bool isEquivalentTo(RewardItem pOtherRewardItem)
		{
			return	(m_GiftType == pOtherRewardItem.m_GiftType) &&
					(m_PackQuantity == pOtherRewardItem.m_PackQuantity) &&
					(m_GiftParameter == pOtherRewardItem.m_GiftParameter);
		}
	}

	public class RewardSet
	{
		public string m_sUniqueID;
		public string m_sPresentationID;
		public List<RewardItem> m_RewardItemList;

		public RewardSet(List<RewardItem> pRewardItemList, string sUniqueID, string sPresentationID)
		{
			m_RewardItemList = pRewardItemList;
			m_sUniqueID = sUniqueID;
			m_sPresentationID = sPresentationID;
		}

		public IEnumerable<RewardItem> allowedItems
		{
			get
			{
				return m_RewardItemList.Where(ri => ri.isAllowed);
			}
		}

		/// <summary>
		/// True only when the set has items and none of them is allowed; an empty set is not
		/// reported as unusable. allowedItems is a lazy query, so Any re-runs isAllowed on each
		/// read.
		/// </summary>
		public bool unusable
		{
			get
			{
				return m_RewardItemList.Count > 0 && !allowedItems.Any();
			}
		}
	}

	/// <summary>
	/// Signature for a tier source: returning null means the source does not apply and the next
	/// source is tried.
	/// </summary>
	private delegate eTier? GenerateTier();

	private static readonly bool        SHOW_ASSERT = false;
    private static readonly string		GIFT_KEY = "Gift";
    private static readonly string		PACK_QUANTITY_KEY = "PackQuantity";
    private static readonly string		GIFT_PARAMETER_KEY = "GiftParameter";
	private static readonly string		TIER_KEY = "Tier";
	private static readonly bool        IGNORE_CASE = true;

    /// <summary>
    /// Value stored in user data to mean that no tier is saved; persisted tier ints are compared
    /// against it on restore.
    /// </summary>
    private static readonly int			NULL_TIER = -1;
    private static readonly int			NO_INDEX_FOUND = -1;

	/// <summary>
	/// Single shared generator for every tier draw.
	/// </summary>
	private static readonly System.Random _rnd = new System.Random();

	public bool m_bCanShowNotificationsPopup;

	/// <summary>
	/// Tier sources keyed by priority. PopulateRewardTierGenerators fills it in Start, before any
	/// tier can be generated.
	/// </summary>
	private Dictionary<eRewardTierGeneratorSource, GenerateTier> m_RewardReplacementTierGenerators;
	/// <summary>
	/// Single pending bonus-card tier. When set, it overrides m_eNextDailyTier in GetNextTier and
	/// makes a card available outside the daily window. A new credit overwrites one that has not
	/// been spent.
	/// </summary>
	private eTier?									 m_eCreditedScratcherRewardTier = null;

    public static ScratcherRewards instance { get; private set; }

	public bool			bHasShownDailyPopup { get; private set; }
	public bool			bHasSeenFTUE { get; private set; }
	public bool			bHasSeenFTUEIntro { get; private set; }
	public bool			bHasSeenFTUETicket { get; private set; }
	public bool			bHasSeenFTUEOutro { get; private set; }
	/// <summary>
	/// When set, GetNextDailyRewardDate advances the reward day by one minute instead of one day.
	/// </summary>
	private bool		m_bOneMinuteDays = false;

	/// <summary>
	/// Number of the card to be scratched next, starting at 1 for a new user. It keys the
	/// per-number overrides and is incremented after each collection.
	/// </summary>
	public int			m_nScratcherNumber { get; private set; }
	public bool			m_bShowScratcherNumber { get; private set; }
	/// <summary>
	/// Tier rolled for the next daily card, persisted under ScratcherRewardsNextTier; a pending
	/// credit takes precedence over it.
	/// </summary>
	public eTier		m_eNextDailyTier { get; private set; }

	public bool			m_bAutoScratch { get; private set; }
	public bool			m_bForceFTUE { get; private set; }

	private	ZEventBank							        m_EventBank = null;
	/// <summary>
	/// Created in OnEnable but added to the event bank only while the tutorial outro dialog is up;
	/// OnModalDialogEvent removes it again.
	/// </summary>
	private ZEventBank.ListenerSet                      m_dismissOutroFTUEEventListener;

	/// <summary>
	/// Cumulative tier table used by the Probability source. Until config JSON is parsed into it,
	/// the list is empty and every draw comes out Common.
	/// </summary>
	private List<WeightedTier>					  		m_DefaultWeightedTierProbablities = new List<WeightedTier>();

	/// <summary>
	/// Overrides keyed by card number. Each value either fixes the exact reward, and so its tier,
	/// or swaps in a different tier distribution for that card.
	/// </summary>
	private Dictionary<int, ScratcherNumberReplacement> m_ScratcherNumberReplacements = new Dictionary<int, ScratcherNumberReplacement>();

	/// <summary>
	/// Debug infinite mode: bypasses the daily window, and collection does not advance the reward
	/// date.
	/// </summary>
	private bool										m_bIsInfinite = false;

	/// <summary>
	/// Debug override: when m_bForceTier is set, m_nForcedTier is cast straight to eTier and used
	/// in place of a generated tier.
	/// </summary>
	private int											m_nForcedTier = NULL_TIER;
	private bool										m_bForceTier = false;

	/// <summary>
	/// Allowed reward pools per tier. FALLBACK_REWARD_TIERS replaces them whenever parsing does not
	/// yield exactly one entry per tier.
	/// </summary>
	private Dictionary<eTier, List<RewardItem>>			m_TierRewards = new Dictionary<eTier, List<RewardItem>>();

	/// <summary>
	/// Cards collected since the last Epic: 0 right after an Epic, and -1 for a user with no saved
	/// value. GenerateConfiguredTier uses it both to block back-to-back Epics and to force one
	/// after m_MaxEpicGap misses.
	/// </summary>
	private int											m_nNumberOfScratchersSinceLastEpic = 0;

	/// <summary>
	/// Cached node layout for the card about to be scratched, persisted so that reopening the card
	/// shows the same nodes. It is set to null after collection, so the next card is built fresh.
	/// </summary>
	private List<RewardItem>							m_nextTierContents = null;

	/// <summary>
	/// Tier sources must exist before anything rolls a tier, so they are created first. The static
	/// date helpers used during restore read instance, which Awake has already set. Inspector JSON
	/// is parsed last, and OnGameConfigUpdatedEvent may later replace those values.
	/// </summary>
	void Start()
	{
		m_bCanShowNotificationsPopup = false;

		PopulateRewardTierGenerators();
		RestoreSynchronizedData();
		RestoreCreditedScratcher();
		ParseLocalConfigurations();
	}

	/// <summary>
	/// Static access point, used even by static date helpers that read m_DayStartHourOffset through
	/// it; it refers to whichever component awoke last.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// The listeners for config updates, server merges and game state changes last while the
	/// component is enabled. Debug menu entries are added only after player prefs finish loading.
	/// </summary>
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			this,
			ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent),
			ZEventBank.Listener<CParseMergeServerToLocalEvent>(OnCParseMergeServerToLocalEvent),
			ZEventBank.Listener<GameStateEvent>(OnGameStateEvent)
		);

		m_dismissOutroFTUEEventListener = ZEventBank.Listener<ModalDialogEvent>(OnModalDialogEvent);

		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void UpdateDaysLength(bool bOneMinuteDays)
	{
		m_bOneMinuteDays = bOneMinuteDays;

		if (m_bOneMinuteDays)
		{
			DateTime now = NetworkTime.localNow ?? GetFlooredLocalNetworkTime();
			now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

			DateTime tomorrow = now.AddMinutes(1);

			SetDailyRewardDate( tomorrow );
			DailyRewardsCheckReset();
		}
	}

	/// <summary>
	/// Debug toggle; the update event is raised only once game config is valid.
	/// </summary>
	static private void SetInfiniteScratchers(bool bIsInfinite)
	{
		instance.m_bIsInfinite = bIsInfinite;

		if (GameConfig.isValid)
		{
			ZEventSystem.Raise(new DailyRewardUpdateEvent(GetDailyRewardDate()));
		}
	}

	/// <summary>
	/// Debug action. It backdates the popup-shown marker by one day so that
	/// RestoreHasShownDailyPopup reports the popup as unshown, resets the reward date to the start
	/// of the current day cycle and clears the in-memory flag. The int argument only fits the debug
	/// menu action signature.
	/// </summary>
	private static void ResetHasShownDailyPopup(int nDummy)
	{
		DateTime now = GetFlooredLocalNetworkTime();

		// MAKE IT A DAY AGO
		DateTime yesterday = GetFlooredLocalNetworkTime() - ONE_DAY;

		string lastLoginDateString = NetworkTime.DateTimeToString(yesterday);
		zCurrentUser.instance.setString("LastConsecutiveDayLoginRewardDate", lastLoginDateString, UserDataStore.LocalAndServer);

		SetDailyRewardDate(now);

		instance.bHasShownDailyPopup = false;
		zCurrentUser.instance.save(UserDataStore.LocalAndServer);

		ZEventSystem.Raise(new DailyRewardUpdateEvent(yesterday));
	}

	/// <summary>
	/// Debug action: draws one million tiers from the default table and logs each tier's count and
	/// percentage, which shows whether the configured odds are honoured. Counts are indexed by the
	/// tier's int value.
	/// </summary>
	static void GenerateTestTiers(int nDummy)
	{
		eTier[] values = (eTier[])Enum.GetValues(typeof(eTier));

		List<int> counts = Enumerable.Repeat(0, values.Length).ToList();

		List< eTier > tiers = new List<eTier>();

		const int NUM_TIERS_TO_GENERATE = 1000000;

		for (int i = 0; i < NUM_TIERS_TO_GENERATE; ++i)
		{
			eTier tier = GenerateProbabilisticTier(ScratcherRewards.instance.m_DefaultWeightedTierProbablities);
			++counts[(int)tier];
			tiers.Add(tier);
		}

		foreach (eTier tier in values)
		{
			int nValue = counts[(int)tier];
			float fPercentage = nValue / (float)NUM_TIERS_TO_GENERATE * 100f;
			Debug.Log(tier + " -> count: " + nValue.ToString() + ", percentage: " + fPercentage.ToString());
		}

		tiers.Clear();
	}

	static private void ShowScratcherNumber(bool bShowScratcherNumber)
	{
		instance.m_bShowScratcherNumber = bShowScratcherNumber;
	}

	static private void DebugAlwaysShowFTUE(bool bForceFTUE)
	{
		instance.m_bForceFTUE = bForceFTUE;
	}

	static private void DebugAutoScratch(bool bAutoScratch)
	{
		instance.m_bAutoScratch = bAutoScratch;
	}

	static void DebugForcedTier(int nForcedTier)
	{
		instance.m_nForcedTier = nForcedTier;
	}

	static void DebugForceTier(bool bForceTier)
	{
		instance.m_bForceTier = bForceTier;
	}

	/// <summary>
	/// Registers debug menu entries. The Forced Tier range runs from the first to the last enum
	/// value, Epic (0) to Common (2).
	/// </summary>
	void LocalLoad()
	{
		DebugMenu.AddAction("ScratcherRewards/Reset Has Shown FTUE", ResetHasSeenFTUE);

		DebugMenu.AddBool("ScratcherRewards/Always Show FTUE", false, DebugAlwaysShowFTUE, false);

		DebugMenu.AddBool("ScratcherRewards/Auto-Scratch", false, DebugAutoScratch, false);

		DebugMenu.AddBool("ScratcherRewards/Infinite Scratchers", false, SetInfiniteScratchers, false);

		DebugMenu.AddAction("ScratcherRewards/Generate Test Tiers", GenerateTestTiers);

		DebugMenu.AddBool("ScratcherRewards/Show Scratcher Number", false, ShowScratcherNumber, false);

		eTier[] eTiers = (eTier[])Enum.GetValues(typeof(eTier));

		DebugMenu.AddInt("ScratcherRewards/Forced Tier", (int)eTiers.First(), (int)eTiers.First(), (int)eTiers.Last(), DebugForcedTier);
		DebugMenu.AddBool("ScratcherRewards/Force Tier", false, DebugForceTier, false);

		DebugMenu.AddAction("ScratcherRewards/Reset Has Shown Daily Popup", ResetHasShownDailyPopup);
	}

	/// <summary>
	/// Length of a reward day and of the popup-shown window.
	/// </summary>
	private static readonly TimeSpan ONE_DAY = TimeSpan.FromDays(1);

	float TryParseProbablity(string sTier)
	{
		try
		{
			return (float.Parse(sTier) / 100f);
		}
		catch (Exception)
		{
			return 0.0f;
		}
	}

	/// <summary>
	/// Fallback odds indexed by tier value: Epic 5%, Rare 20%, Common 75%.
	/// </summary>
	private static readonly List<float> DEFAULT_PROBABLITIES = new List<float>{ 0.05f, 0.20f, 0.75f };

	/// <summary>
	/// Builds the cumulative table by indexing the input with tier values, so the list needs one
	/// entry per tier in enum order. Inputs that do not sum to 1 are scaled first. Example: 10, 30,
	/// 60 sums to 100, giving a scale of 0.01 and cumulative values 0.10, 0.40, 1.00. A null input
	/// returns an empty list.
	/// </summary>
	List<WeightedTier> ConvertFloatsToWeightedProbabilities(List<float> pTierFloats)
	{
		List<WeightedTier> weightedTiers = new List<WeightedTier>();

		if (pTierFloats != null)
		{
			var sum = pTierFloats.Aggregate(0f, (acc, f) => acc + f);

			if (sum <= 0f)
			{
				pTierFloats = DEFAULT_PROBABLITIES;
			}

			// if the probabilities don't add up to 1, scale them to do so
			// (mainly for experimental purposes when using non-normalized probabilities greater than the max float, for example)
			if (sum != 1f)
			{
				float scale = 1f / sum;

				pTierFloats = pTierFloats.Select(f => f * scale).ToList();
			}

			float fCumlativeProbability = 0.0f;
			foreach (eTier tier in Enum.GetValues(typeof(eTier)))
			{
				float fProbability = pTierFloats[(int)tier];

				fCumlativeProbability += fProbability;

				WeightedTier weightedTier = new WeightedTier(tier, fProbability, fCumlativeProbability);

				weightedTiers.Add(weightedTier);
			}
		}

		return weightedTiers;
    }

	/// <summary>
	/// Maps a JSON object of tier names to weights onto a list in tier order. Names match
	/// case-insensitively, unknown names and unconvertible values are skipped, and tiers left out
	/// get 0. If every weight is 0, the default odds are used. Example: {"epic":1,"COMMON":3} gives
	/// 1, 0, 3, which becomes cumulative 0.25, 0.25, 1.00, so Rare is never drawn.
	/// </summary>
	List<WeightedTier> ConvertTierDictionaryToWeightedProbabilities(Dictionary< string, object > tierObjects)
	{
		var values = Enum.GetNames(typeof(eTier));

		var nNumTiers = values.Length;

		var tierValues = values.Select(x => 0.0f).ToList();

		foreach (KeyValuePair<string, object> kv in tierObjects)
		{
			try
			{
				float nTierValue = Convert.ToSingle(kv.Value);

				int nTier = Array.FindIndex(values, x => x.Equals(kv.Key, StringComparison.OrdinalIgnoreCase));

				if (nTier >= 0 && nTier < tierValues.Count)
				{
					tierValues[nTier] = nTierValue;
				}
			}
			catch (Exception) // ignore bogus values
			{
			}
		}

		// SANITY CHECK EMPTY DATA
		float sum = tierValues.Aggregate(0.0f, (acc, f) => acc + f);

		tierValues = (sum > 0.0f) ? tierValues : DEFAULT_PROBABLITIES;

		return ConvertFloatsToWeightedProbabilities(tierValues);
	}

	/// <summary>
	/// Replaces the default tier odds from a JSON object of tier weights decoded as ints. A null
	/// string leaves them unchanged. A decode failure is swallowed before the assignment, which
	/// keeps the previous table.
	/// </summary>
	void ParseJSONScratcherTierProbabilities(string json)
	{
		if (json == null)
		{
			return;
		}

		try
		{
			var jsonTierArray = ZMiniJSON.Decode(json, ZMiniJSON.EJSONNumberDecoding.eDecodeAsInt) as Hashtable;

			// AUTOBOXING --> IMPLICIT KeyValuePair CONVERSION
			var tierObjects = jsonTierArray.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);

			m_DefaultWeightedTierProbablities.Clear();

			m_DefaultWeightedTierProbablities = ConvertTierDictionaryToWeightedProbabilities(tierObjects);
		}
		catch (Exception)
		{
		}

		return;
	}

	/// <summary>
	/// Rebuilds the per-card overrides from a JSON object keyed by card number. An entry with Gift,
	/// PackQuantity and Tier becomes a fixed-reward override, or is dropped if it lacks
	/// GiftParameter; any other entry is read as tier weights. Because the map is cleared first,
	/// one exception leaves it empty. Unknown gift or tier names, or two keys parsing to the same
	/// number, throw this way.
	/// </summary>
	void ParseJSONScratcherNumberReplacements(string json)
	{
		if (json == null)
		{
			return;
		}

		try
		{
			var jsonRepArray = ZMiniJSON.Decode(json, ZMiniJSON.EJSONNumberDecoding.eDecodeAsInt) as Hashtable;

			// AUTOBOXING --> IMPLICIT KeyValuePair CONVERSION
			var repObjects = jsonRepArray.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);

			m_ScratcherNumberReplacements.Clear();

			int nNumTiers = Enum.GetNames(typeof(eTier)).Length;

			m_ScratcherNumberReplacements = repObjects.Select(repKV =>
			{
				int nScratcherNumber = -1;
				// TryParse writes 0 on failure, and the Key > 0 filter below then removes that
				// entry.
				int.TryParse(repKV.Key, out nScratcherNumber);

				ScratcherNumberReplacement scratcherNumberReplacement = null;

				var tierKV = (Hashtable)repKV.Value;

				var tierObjects = tierKV.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);

				if (tierObjects != null)
				{
					if (tierObjects.ContainsKey(GIFT_KEY) && tierObjects.ContainsKey(PACK_QUANTITY_KEY) && tierObjects.ContainsKey(TIER_KEY))
					{
						if (!tierObjects.ContainsKey(GIFT_PARAMETER_KEY))
						{
							return new KeyValuePair<int, ScratcherNumberReplacement>(nScratcherNumber, null);
						}

						string gift = tierObjects[GIFT_KEY] as string;
						zFriendFlixUser.GiftTypes eGift = (zFriendFlixUser.GiftTypes)Enum.Parse(typeof(zFriendFlixUser.GiftTypes), gift, IGNORE_CASE);
						
						int nPackQuantity = Convert.ToInt32(tierObjects[PACK_QUANTITY_KEY]);
						int nGiftParameter = Convert.ToInt32(tierObjects[GIFT_PARAMETER_KEY]);

						string tier = tierObjects[TIER_KEY] as string;
						eTier eTier = (eTier)Enum.Parse(typeof(eTier), tier, IGNORE_CASE);

						RewardItem rewardItem = new RewardItem(eGift, nPackQuantity, nGiftParameter, eTier);

						scratcherNumberReplacement = new ScratcherNumberReplacementRewardItem(rewardItem);
					}
					else
					{
						var weightedTierProbabilities = ConvertTierDictionaryToWeightedProbabilities(tierObjects);
						scratcherNumberReplacement = new ScratcherNumberReplacementTierProbabilities(weightedTierProbabilities);
					}
				}

				return new KeyValuePair<int, ScratcherNumberReplacement>(nScratcherNumber, scratcherNumberReplacement);
			}).Where(repKV => repKV.Key > 0 && repKV.Value != null && ((repKV.Value.m_WeightedTierProbabilities == null) || (repKV.Value.m_WeightedTierProbabilities.Count == nNumTiers))).ToDictionary(repKV => repKV.Key, repKV => repKV.Value);
		}
		catch (Exception)
		{
		}

		return;
	}

	/// <summary>
	/// Rebuilds the per-tier reward pools from a JSON object mapping tier names to arrays of reward
	/// objects. Every key must name a tier, ignoring case, or Enum.Parse throws. Reward objects
	/// lacking Gift, PackQuantity or GiftParameter are skipped. If the result does not cover all
	/// three tiers, or anything throws, the hard-coded fallback pools are used.
	/// </summary>
	void ParseJSONTierRewards(string json)
	{
		try
		{
			var jsonTierArray = ZMiniJSON.Decode(json, ZMiniJSON.EJSONNumberDecoding.eDecodeAsInt) as Hashtable;

			// AUTOBOXING --> IMPLICIT KeyValuePair CONVERSION
			var tierObjects = jsonTierArray.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);

			m_TierRewards.Clear();

			var eTierNames = Enum.GetNames(typeof(eTier));

			var nNumTiers = eTierNames.Length;

			m_TierRewards = tierObjects.Select(tierKV =>
			{
				string sTier = Array.Find(eTierNames, x => x.Equals(tierKV.Key, StringComparison.OrdinalIgnoreCase));
				eTier tier = (eTier)Enum.Parse(typeof(eTier), sTier, IGNORE_CASE);

				var rewardObjectArray = tierKV.Value as ArrayList;

				List<RewardItem> rewardItemArray = null;

				// BREAK OUT THE REWARDS
				var rewardObjectList = rewardObjectArray.Cast<Hashtable>().ToList();
				if (rewardObjectList != null)
				{
					rewardItemArray = rewardObjectList.Select(rewardObject =>
					{
						var rewardObjectKV = rewardObject as Hashtable;

						var j = rewardObjectKV.Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);

						RewardItem rewardItem = null;

						if (j != null)
						{
							if (j.ContainsKey(GIFT_KEY) && j.ContainsKey(PACK_QUANTITY_KEY) && j.ContainsKey(GIFT_PARAMETER_KEY))
							{
								string gift = j[GIFT_KEY] as string;
								zFriendFlixUser.GiftTypes eGift = (zFriendFlixUser.GiftTypes)Enum.Parse(typeof(zFriendFlixUser.GiftTypes), gift, IGNORE_CASE);

								int nPackQuantity = Convert.ToInt32(j[PACK_QUANTITY_KEY]);
								int nGiftParameter = Convert.ToInt32(j[GIFT_PARAMETER_KEY]);

								rewardItem = new RewardItem(eGift, nPackQuantity, nGiftParameter, tier);
							}
						}

						return rewardItem;
					}).Where(x => x != null).ToList();
				}

				return new KeyValuePair<eTier, List<RewardItem>>(tier, rewardItemArray);
			}).ToDictionary(tierKV => tierKV.Key, tierKV => tierKV.Value);

			// The fallback dictionary is assigned by reference, so m_TierRewards then shares it
			// with the static field.
			m_TierRewards = m_TierRewards.Count == nNumTiers ? m_TierRewards : FALLBACK_REWARD_TIERS;
		}
		catch (Exception)
		{
			m_TierRewards = FALLBACK_REWARD_TIERS;
		}
	}

    /// <summary>
    /// Applies server config by key prefix: tier odds, epic gap, per-number overrides and day-start
    /// hour. An epic gap or hour that cannot be parsed becomes 40 or 3, and keys that are absent
    /// leave the current values. Tier reward pools are not read here. The minimum level is read on
    /// every update, with 1000 as its default.
    /// </summary>
    void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
    {
        GameConfig	cfg = GameConfig.Get;

        if (!GameConfig.isValid)
        {
            return;
        }

        foreach (KeyValuePair<string, string> kv in cfg.paramValueSets)
        {
			if (kv.Key.StartsWith("ScratcherTierProbablities"))
			{
				ParseJSONScratcherTierProbabilities(kv.Value);
			}
			else
				if (kv.Key.StartsWith("ScratcherMaxEpicGap"))
				{
					try
					{
						m_MaxEpicGap = int.Parse(kv.Value);
					}
					catch (Exception)
					{
						m_MaxEpicGap = 40; // DEFAULT
					}
				}
			else
				if (kv.Key.StartsWith("ScratcherNumberReplacements"))
				{
					ParseJSONScratcherNumberReplacements(kv.Value);
				}
				else
					if (kv.Key.StartsWith("ScratcherDayStarHourOffset"))
					{
						try
						{
							m_DayStartHourOffset = int.Parse(kv.Value);
						}
						catch (Exception)
						{
							m_DayStartHourOffset = 3;  // DEFAULT
						}
					}
        }

		m_ScratchersMinLevel = Config.getValue("ScratchersMinLevel", 1000);
    }

    /// <summary>
    /// Reloads persisted progress after server data has been merged into local data.
    /// </summary>
    void OnCParseMergeServerToLocalEvent(CParseMergeServerToLocalEvent e)
    {
		RestoreSynchronizedData();
    }

    /// <summary>
    /// Returns the allowed rewards for a tier, or null when the tier has no pool.
    /// </summary>
    List<RewardItem> GenerateCandidateRewardsListForTier(eTier tier)
    {
		List<RewardItem> candidateRewards = null;
		List<RewardItem> tierRewards = null;

		m_TierRewards.TryGetValue(tier, out tierRewards);

		if (tierRewards != null)
		{
			candidateRewards = tierRewards.Where(r => r.isAllowed).ToList();
		}

		return candidateRewards;
    }

	/// <summary>
	/// Builds the card's node layout: nNumMatchRequirement copies of one winning reward, plus
	/// decoys in the remaining nodes, then shuffles and persists it. A cached layout with at least
	/// nNumNodes entries is returned unchanged, so repeated calls for the same card agree. The
	/// caller gets a copy, so changes to it do not touch the cache.
	/// </summary>
	public List<RewardItem> CreateRewardListFromCurrentTier(int nNumNodes, int nNumMatchRequirement)
	{
		if ((m_nextTierContents == null) || (m_nextTierContents.Count < nNumNodes))
		{
			m_nextTierContents = new List<RewardItem>();

			List<RewardItem> candidateRewards = null;

			eTier[] values = (eTier[])Enum.GetValues(typeof(eTier));

			eTier highestTier = values[values.Length - 1];
			eTier nextTier = GetNextTier();

			// Falls back from the next tier toward Common, the higher enum values, until a tier
			// has allowed rewards; if none has any, the layout stays empty.
			for (eTier tier = nextTier; tier <= highestTier; ++tier)
			{
				candidateRewards = GenerateCandidateRewardsListForTier(tier);

				if (candidateRewards != null && candidateRewards.Count > 0)
				{
					break;
				}
			}

			if (candidateRewards != null && candidateRewards.Count > 0)
			{
				candidateRewards.Shuffle();

				ScratcherNumberReplacement scratcherNumberReplacement;
				// A fixed-reward override for the current card number takes precedence over the
				// random pick, whichever tier supplied the candidates.
				m_ScratcherNumberReplacements.TryGetValue(m_nScratcherNumber, out scratcherNumberReplacement);
				RewardItem pReward = (scratcherNumberReplacement != null) ? scratcherNumberReplacement.m_RewardItem : null;

				if (pReward == null)
				{
					pReward = candidateRewards.PopLast();
				}

				for (int i = 0; i < nNumMatchRequirement; ++i)
				{
					m_nextTierContents.Add(pReward);
				}

				// Decoys exclude anything equivalent to the winner, so no decoy adds to the
				// winning match count.
				candidateRewards = candidateRewards.Where(rewardItem => !rewardItem.isEquivalentTo(pReward)).ToList();

				// Decoys cycle through the remaining candidates. After count × 3 slots, the
				// rewards of the next more common tier are appended.
				int nTierRandRound = candidateRewards.Count * 3;

				// Example: 9 nodes, 3 to match and 2 decoys left give nTierRandRound = 6. Slots 3
				// to 8 take w from 0 to 5 and fill candidates 0, 1, 0, 1, 0; at w = 5 the check 6
				// < 6 fails, so the next tier's rewards are appended before the last pick.
				for (int i = nNumMatchRequirement, w = 0; i < nNumNodes; ++i, ++w)
				{
					bool bMoreRewards = (w + 1) < nTierRandRound;

					if (!bMoreRewards && (nextTier < highestTier))
					{
						// The tier above is taken from nextTier, not from the tier the fallback
						// loop settled on.
						eTier nextHighestTier = (eTier)(nextTier + 1);
						List<RewardItem> nextTierRewards = GenerateCandidateRewardsListForTier(nextHighestTier).Where(rewardItem => !rewardItem.isEquivalentTo(pReward)).ToList();
						nextTierRewards.Shuffle();
						candidateRewards.AddRange(nextTierRewards);
						nTierRandRound = candidateRewards.Count * 3;
					}

					int index = (candidateRewards.Count > 0) ? (w % candidateRewards.Count) : NO_INDEX_FOUND;
					// When no decoy candidates remain, the slot repeats the winning reward.
					RewardItem destinationReward = (index != NO_INDEX_FOUND) ? candidateRewards[index] : pReward;

					m_nextTierContents.Add(destinationReward);
				}
			}

			m_nextTierContents.Shuffle();
			SaveNextTierContents();
		}

		return new List<RewardItem>(m_nextTierContents);
	}

    /// <summary>
    /// Grants a reward and advances all scratcher state; because it yields nothing, it runs to
    /// completion on its first step. The tier is read before any state changes, so analytics and
    /// the epic counter describe the card just scratched. A pending credit is spent without moving
    /// the reward date or rolling a new tier. Otherwise the date moves on by one day or minute,
    /// unless infinite mode is on, and the next tier is rolled.
    /// </summary>
    public IEnumerator crCollectReward(RewardItem reward, bool bIsDaily)
    {
        bool bSuccess = true;

        // The gift source tag embeds the current reward date.
        string sSource = "ScratcherDailyRewardDay" + GetDailyRewardDate().ToString();

        zFriendFlixUser.acceptGift(reward.m_GiftType, reward.m_PackQuantity, true, sSource, reward.m_GiftParameter);

        eTier thisTier = GetNextTier();

        SOList contextVariables = new SOList {
                { "ScratcherTier", thisTier.ToString() },
                { "ScratcherNumber", m_nScratcherNumber },
                { "ScratcherRewardType", reward.m_GiftType.ToString() },
                { "ScratcherRewardPackQuantity", reward.m_PackQuantity },
                { "ScratcherRewardParameter", reward.m_GiftParameter },
            };

        if (bSuccess)
        {
            int nDailyRewardsCollected = GetDailyRewardsCollected();
            nDailyRewardsCollected++;
            SetDailyRewardsCollected(nDailyRewardsCollected);

            if (m_eCreditedScratcherRewardTier != null)
            {
                ExpendScratcherCredit();
            }
            else
            {
				if (!m_bIsInfinite)
				{
					SetDailyRewardDate(GetNextDailyRewardDate());

				}

				// The roll happens before the card number is incremented below, so a numbered
				// override is looked up with the number of the card just scratched.
				GenerateAndSaveNextTier();
			}

			// The cached layout is cleared and saved as empty, so the next card is laid out from
			// the newly rolled tier.
			m_nextTierContents = null;
			SaveNextTierContents();

            // Pre-increment, so the stored value is the next card's number.
            zCurrentUser.instance.setInt("ScratcherRewardsLastScratcherNumber", ++m_nScratcherNumber, UserDataStore.LocalAndServer);

            // Example: after an Epic the counter becomes 0, which blocks an Epic on the next roll;
            // any other tier adds one.
            m_nNumberOfScratchersSinceLastEpic = (thisTier == eTier.Epic ? 0 : m_nNumberOfScratchersSinceLastEpic + 1);
            zCurrentUser.instance.setInt("NumberOfScratchersSinceLastEpic", m_nNumberOfScratchersSinceLastEpic, UserDataStore.LocalAndServer);

            zCurrentUser.instance.save(UserDataStore.LocalAndServer);

            Analytics.LogEventUP("Engagement", "ScratcherRewards", "Collect", "Reward", contextVariables);
        }
        else
        {
            Analytics.LogEventUP("Engagement", "ScratcherRewards", "Uncollected", "Reward", contextVariables);
        }

        yield break;
    }

    /// <summary>
    /// Returns -1 when never set; IsDailyRewardsSurfaced treats any value of 0 or more as an active
    /// streak.
    /// </summary>
    public int GetDailyRewardsCollected()
    {
        return zCurrentUser.instance.getInt("DailyScratcherRewardsCollected", -1, UserDataStore.LocalAndServer);
    }

    void SetDailyRewardsCollected(int nCollected)
    {
        zCurrentUser.instance.setInt("DailyScratcherRewardsCollected", nCollected, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);
    }

    public int m_DayStartHourOffset;

    /// <summary>
    /// Moves a time back to the most recent day-cycle start, which is m_DayStartHourOffset o'clock
    /// rather than midnight. Example with offset 3: 02:30 floors to 03:00 of the previous day, and
    /// 05:00 floors to 03:00 of the same day. Offsets outside 0 to 23 make the DateTime constructor
    /// throw.
    /// </summary>
    static DateTime FloorDateTimeByRewardDayCycle(DateTime dateTime)
    {
        DateTime floored = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, instance.m_DayStartHourOffset, 0, 0);
        return (floored > dateTime) ? floored.AddDays(-1) : floored;
    }

    static DateTime DateTimeToLocal(DateTime dateTime)
    {
		return TimeZone.CurrentTimeZone.ToLocalTime(dateTime);
	}

    /// <summary>
    /// Start of the window in which the current daily card can be scratched: the stored reward date
    /// in local time, but never earlier than the current cycle start. The current cycle start is
    /// also passed as ParseDateTime's default for a missing stored value.
    /// </summary>
    static DateTime GetDailyRewardDate()
    {
		DateTime reset = GetFlooredLocalNetworkTime();

		string dateTimeString = zCurrentUser.instance.getString("LastConsecutiveDailyScratcherRewardDate", null, UserDataStore.LocalAndServer);

		DateTime lastReward = NetworkTime.ParseDateTime(dateTimeString, reset, true);

		// CONVERT TO LOCAL TIME FOR LOGISTIC COMPARISONS AND RETURN
		lastReward = DateTimeToLocal(lastReward); ;

		// Once the stored date falls behind, the window starts at the current cycle start, so a
		// missed day does not keep an old window open.
		return  (reset > lastReward) ? reset : lastReward;
	}

	static DateTime GetFlooredLocalNetworkTime()
	{
		return FloorDateTimeByRewardDayCycle(NetworkTime.localNowFallbackPV);
	}

	/// <summary>
	/// End of the current window: the reward date plus one minute in one-minute mode, otherwise
	/// plus one day.
	/// </summary>
	DateTime GetNextDailyRewardDate()
	{
		DateTime rewardDate = GetDailyRewardDate();

		if (m_bOneMinuteDays)
		{
			rewardDate = rewardDate.AddMinutes(1);
		}
		else
		{
			rewardDate = rewardDate.AddDays(1);
		}

		return rewardDate;
    }

    /// <summary>
    /// Persists the reward date at once and notifies listeners with the new value.
    /// </summary>
    static void SetDailyRewardDate(DateTime pDateTime)
    {
        string sDateTime = NetworkTime.DateTimeToString(pDateTime);
        zCurrentUser.instance.setString("LastConsecutiveDailyScratcherRewardDate", sDateTime, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);

        ZEventSystem.Raise(new DailyRewardUpdateEvent(pDateTime));
    }

    /// <summary>
    /// Detects a broken streak. When network time is known and now is past the end of the window,
    /// it logs how long ago the window closed, but only if at least one card was collected. It then
    /// rewrites the stored date to the current window start and zeroes the collected count. Returns
    /// true only when this reset happens; without network time nothing changes.
    /// </summary>
    public bool DailyRewardsCheckReset()
    {
        if (NetworkTime.localNow != null)
        {
            DateTime now = (DateTime)NetworkTime.localNow;

            DateTime dailyRewardDate = GetNextDailyRewardDate();

            if (now > dailyRewardDate)
            {
                float fHoursSinceMissed = 0f;

                int nCollected = GetDailyRewardsCollected();

                if (nCollected > 0)
                {
                    var timespan = (now - dailyRewardDate);

                    var nHoursExceeded = timespan.TotalHours;

                    try
                    {
                        fHoursSinceMissed = Convert.ToSingle(nHoursExceeded);
                    }
                    catch (OverflowException)
                    {
                        fHoursSinceMissed = float.MaxValue;
                    }
                }

                Analytics.LogEventUP("Engagement", "DailyRewards", String.Empty, "Start", new SOList
                    {
                        { "prior_session_days", nCollected },
                        { "hours_exceeded", fHoursSinceMissed },
                    });

				// GetDailyRewardDate already clamps to the current cycle start, so this stores the
				// current window start rather than the stale date.
				SetDailyRewardDate(GetDailyRewardDate());

                SetDailyRewardsCollected(0);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Surfaced when config is valid, the level gate is passed, and either a count of 0 or more is
    /// stored or a reset now starts one from 0. Example: a new user has -1, so the call runs
    /// DailyRewardsCheckReset, which writes 0 and returns true only once the window has closed.
    /// </summary>
    public bool IsDailyRewardsSurfaced()
    {
        if (!GameConfig.isValid)
		{
			return false;
		}

		if (IsMinLevel())
        {
            if (GetDailyRewardsCollected() >= 0)
            {
                return true;
            }
            else
            {
                return DailyRewardsCheckReset();
            }
        }
        return false;
    }

    /// <summary>
    /// Time until the current window closes, or zero without network time. It can be negative once
    /// the window has passed and no reset has run.
    /// </summary>
    public TimeSpan GetDailyRewardsTimeLeft()
    {
        if (NetworkTime.localNow != null)
        {
            TimeSpan timeLeft = GetNextDailyRewardDate() - (DateTime)NetworkTime.localNow;
            return timeLeft;
        }

        return new TimeSpan(0);
    }

    public bool HasDailyRewardsExpired()
    {
        if (NetworkTime.localNow != null)
        {
            return (DateTime)NetworkTime.localNow >= GetNextDailyRewardDate();
        }

        return false;
    }

    /// <summary>
    /// Checks in order: level gate, infinite mode, pending credit, then the time window. Device
    /// time is used only when network time is missing and the caller allows it.
    /// HasDailyRewardsExpired still needs network time and returns false without it, so in that
    /// case only the start of the window is checked.
    /// </summary>
    public bool IsDailyScratcherAvailable(bool bCanUseLocalTime = false)
    {
        if (!IsMinLevel())
        {
            return false;
        }

		if (m_bIsInfinite)
		{
			return true;
		}

		if (m_eCreditedScratcherRewardTier != null)
        {
            return true;
        }

        DateTime? dateTime = NetworkTime.localNow;

        if (dateTime == null && bCanUseLocalTime)
        {
            dateTime = DateTime.Now;
        }

        if (dateTime != null)
        {
            DateTime pDailyRewardDate = GetDailyRewardDate();
            bool bHasDailyRewardsExpired = HasDailyRewardsExpired();
			return (dateTime >= pDailyRewardDate) && !bHasDailyRewardsExpired;
		}

        return false;
    }

    /// <summary>
    /// The popup counts as shown if the saved marker is less than a day old. DateTime.MinValue is
    /// passed as the default for a missing marker, which makes the difference far larger than a
    /// day.
    /// </summary>
    private void RestoreHasShownDailyPopup()
    {
		// DAILY REWARD POPUP HAS SHOWN TODAY?
		string sLastDateTime = zCurrentUser.instance.getString("LastConsecutiveDayLoginRewardDate", null, UserDataStore.LocalAndServer);
		DateTime lastDateTime = NetworkTime.ParseDateTime(sLastDateTime, DateTime.MinValue, true);
		bHasShownDailyPopup = (NetworkTime.localNowFallbackPV - lastDateTime < ONE_DAY);
    }

    /// <summary>
    /// Records the current cycle start, not the exact time, as the marker, and writes it at most
    /// once while the in-memory flag stays set.
    /// </summary>
    public void ConfirmAndSaveHasShownDailyPopup()
    {
        if (!bHasShownDailyPopup)
        {
			// DAILY REWARD POPUP HAS SHOWN? SAVE TODAY!!
			DateTime now = GetFlooredLocalNetworkTime();
			string sNowDateTime = NetworkTime.DateTimeToString(now);
			zCurrentUser.instance.setString("LastConsecutiveDayLoginRewardDate", sNowDateTime, UserDataStore.LocalAndServer);
			zCurrentUser.instance.save(UserDataStore.LocalAndServer);

			bHasShownDailyPopup = true;
		}
	}

    /// <summary>
    /// One persisted flag covers all steps, so after a restart a user who saw the ticket step
    /// counts as having seen every step. The intro flag on its own is never persisted.
    /// </summary>
    public void RestoreHasSeenFTUE()
    {
        bHasSeenFTUE = bHasSeenFTUEOutro = bHasSeenFTUETicket = bHasSeenFTUEIntro = zCurrentUser.instance.getBool("HasSeenScratchersFTUE", false, UserDataStore.LocalAndServer);
    }

    /// <summary>
    /// Debug action; the int argument only fits the debug menu signature.
    /// </summary>
    static public void ResetHasSeenFTUE(int dummyArg)
    {
        instance.bHasSeenFTUE = instance.bHasSeenFTUEOutro = instance.bHasSeenFTUETicket = instance.bHasSeenFTUEIntro = false;
        zCurrentUser.instance.setBool("HasSeenScratchersFTUE", instance.bHasSeenFTUE, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);

        ZEventSystem.Raise(new DailyRewardUpdateEvent( GetDailyRewardDate() ));
    }

    /// <summary>
    /// Needs a connected user. The force flag then bypasses both the seen flag and the level gate.
    /// </summary>
    public bool CanSeeFTUEStep(bool bHasSeenStep)
    {
        return zCurrentUser.instance != null && zCurrentUser.instance.isConnected && (m_bForceFTUE || (!bHasSeenStep && IsMinLevel()));
    }

    public bool CanShowFTUEIntro()
    {
        return CanSeeFTUEStep(bHasSeenFTUEIntro);
    }

    public bool CanShowFTUETicket()
    {
        return  CanSeeFTUEStep(bHasSeenFTUETicket);
    }

    public bool CanShowFTUEOutro()
    {
        return CanSeeFTUEStep(bHasSeenFTUEOutro);
    }

    /// <summary>
    /// Raises the tutorial display event with no close callback.
    /// </summary>
    void ShowFTUE(string sMessage, DisplayFTUEEvent.eParams eFTUEType)
    {
        UITutorialDialog.DialogDoneCallback pCloseCallback = null;
        ZEventSystem.Raise(new DisplayFTUEEvent(sMessage, true, pCloseCallback, eFTUEType, true));
    }

    public void ShowFTUEIntro()
    {
        ShowFTUE(Localization.Get("#FTUE_Intro_ScratcherRewards"), DisplayFTUEEvent.eParams.Default);
        bHasSeenFTUEIntro = true;
    }

    public void ShowFTUETicket()
    {
        ShowFTUE(Localization.Get("#FTUE_Ticket_ScratcherRewards"), DisplayFTUEEvent.eParams.Default);
        bHasSeenFTUETicket = true;
        zCurrentUser.instance.setBool("HasSeenScratchersFTUE", true, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);
    }

    /// <summary>
    /// Marks every step as seen and persists that before showing the outro, then listens for the
    /// next modal dialog event, which sets m_showSurvey.
    /// </summary>
    public void ShowFTUEOutro()
    {
        bHasSeenFTUE = bHasSeenFTUEOutro = bHasSeenFTUETicket = bHasSeenFTUEIntro = true;
        zCurrentUser.instance.setBool("HasSeenScratchersFTUE", bHasSeenFTUE, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);
       
        ZEventSystem.Raise(new DailyRewardUpdateEvent(GetDailyRewardDate()));

        ShowFTUE(Localization.Get("#FTUE_Outro_ScratcherRewards"), DisplayFTUEEvent.eParams.ScratcherEndFTUE);

        m_EventBank.Add(m_dismissOutroFTUEEventListener);
	}

    /// <summary>
    /// One-shot listener: it removes itself on the first modal dialog event after the outro and
    /// arms the survey placement for the next map entry.
    /// </summary>
    public void OnModalDialogEvent(ModalDialogEvent e)
    {
		m_EventBank.Remove(m_dismissOutroFTUEEventListener);

		m_showSurvey = true;
    }

	eTier? TryGenerateFTUETier()
	{
		eTier? generatedTier = null;

		if (UIGlobal.instance.isInFTUE())
		{
			generatedTier = null;
		}

		return generatedTier;
	}

	/// <summary>
	/// Lapsed payers always get Epic from this source. The no-back-to-back rule in
	/// GenerateConfiguredTier still turns every second one into Common.
	/// </summary>
	eTier? TryGenerateLapsedUserTier()
	{
		eTier? generatedTier = null;

		if (GameConfig.Get.IsLapsedPayer)
		{
			generatedTier = eTier.Epic;
		}

		return generatedTier;
	}

	/// <summary>
	/// Draws r in [0, 1) and returns the first tier whose cumulative probability is at least r.
	/// With the default odds the cumulative values are 0.05, 0.25 and 1.00, so r = 0.1 gives Rare
	/// and r = 0.3 gives Common. An empty table, or totals that round below r, yield Common.
	/// </summary>
	static private eTier GenerateProbabilisticTier(List<WeightedTier> weightedTierProbabilities)
	{
		eTier generatedTier = eTier.Common;

		float fRandom = (float)_rnd.NextDouble();

		for (int i = 0; i < weightedTierProbabilities.Count; ++i)
		{
			var weightedTier = weightedTierProbabilities[i];
			if (fRandom <= weightedTier.m_cumulatliveProbability)
			{
				generatedTier = weightedTier.m_tier;
				break;
			}
		}

		return generatedTier;
	}

	/// <summary>
	/// Override for one card number. Each subclass sets exactly one of the two properties and
	/// leaves the other null; the parse filter uses a null distribution to tell a fixed-reward
	/// override apart.
	/// </summary>
	class ScratcherNumberReplacement
	{
		public ScratcherNumberReplacement()
		{
		}

		public List<WeightedTier> m_WeightedTierProbabilities
		{
			get;
			protected set;
		}

		public RewardItem m_RewardItem
		{
			get;
			protected set;
		}
	}

	class ScratcherNumberReplacementTierProbabilities : ScratcherNumberReplacement
	{
		public ScratcherNumberReplacementTierProbabilities(List<WeightedTier> weightedTierProbabilities)
		{
			m_WeightedTierProbabilities = weightedTierProbabilities;
			m_RewardItem = null;
		}
	}

	class ScratcherNumberReplacementRewardItem : ScratcherNumberReplacement
	{
		public ScratcherNumberReplacementRewardItem(RewardItem rewardItem)
		{
			m_WeightedTierProbabilities = null;
			m_RewardItem = rewardItem;
		}
	}

	/// <summary>
	/// A distribution override rolls from its own table, while a fixed-reward override yields that
	/// reward's tier so the card is laid out from the matching pool. Returns null when the current
	/// card number has no override.
	/// </summary>
	eTier? TryGenerateNumberedScratcherTier()
	{
		eTier? generatedTier = null;

		ScratcherNumberReplacement scratcherNumberReplacement = null;
		m_ScratcherNumberReplacements.TryGetValue(m_nScratcherNumber, out scratcherNumberReplacement);

		if (scratcherNumberReplacement != null)
		{
			if (scratcherNumberReplacement.m_WeightedTierProbabilities != null)
			{
				generatedTier = GenerateProbabilisticTier(scratcherNumberReplacement.m_WeightedTierProbabilities);
			}
			else
				if (scratcherNumberReplacement.m_RewardItem != null)
				{
					generatedTier = scratcherNumberReplacement.m_RewardItem.m_Tier;
				}
		}

		return generatedTier;
	}

	/// <summary>
	/// Wraps the default draw in the source delegate's nullable signature; it never returns null.
	/// </summary>
	public eTier? GenerateDefaultProbabilisticTier()
	{
		return GenerateProbabilisticTier(m_DefaultWeightedTierProbablities);
	}
	
	private void PopulateRewardTierGenerators()
	{
		m_RewardReplacementTierGenerators = new Dictionary<eRewardTierGeneratorSource, GenerateTier>();
		m_RewardReplacementTierGenerators.Add(eRewardTierGeneratorSource.FTUE, TryGenerateFTUETier);
		m_RewardReplacementTierGenerators.Add(eRewardTierGeneratorSource.LapsedUser, TryGenerateLapsedUserTier);
		m_RewardReplacementTierGenerators.Add(eRewardTierGeneratorSource.NumberedScratcher, TryGenerateNumberedScratcherTier);
		m_RewardReplacementTierGenerators.Add(eRewardTierGeneratorSource.Probability, GenerateDefaultProbabilisticTier);
	}

    /// <summary>
    /// Asks the sources in enum order (FTUE, lapsed user, numbered card, default odds) and takes
    /// the first non-null tier, then applies pacing. An Epic right after an Epic becomes Common;
    /// otherwise a run of m_MaxEpicGap or more non-Epic cards forces Epic. Example with a gap of
    /// 40: after 40 non-Epic cards the counter is 40, and the result is Epic whatever the sources
    /// said. A new user's counter of -1 lets an Epic through.
    /// </summary>
    public eTier GenerateConfiguredTier()
    {
        eTier generatedTier = eTier.Common;

		eRewardTierGeneratorSource[] eRewardTierGeneratorSources = (eRewardTierGeneratorSource[])Enum.GetValues(typeof(eRewardTierGeneratorSource));

		foreach (eRewardTierGeneratorSource eRewardTierGeneratorSource in eRewardTierGeneratorSources)
		{
			GenerateTier generateTier = null;
			m_RewardReplacementTierGenerators.TryGetValue(eRewardTierGeneratorSource, out generateTier);

			if (generateTier != null)
			{
				eTier? eTier = generateTier();

				if (eTier != null)
				{
					generatedTier = (eTier)eTier;
					break;
				}
			}
		}

		if (generatedTier == eTier.Epic && m_nNumberOfScratchersSinceLastEpic == 0)
		{
			// NO TWO EPICS IN A ROW
			generatedTier = eTier.Common;
		}
		else
			if (m_nNumberOfScratchersSinceLastEpic >= m_MaxEpicGap)
			{
				// ENSURE AN EPIC EVENTUALLY
				generatedTier = eTier.Epic;
			}

        return generatedTier;
    }

    /// <summary>
    /// Rolls the tier, or takes the debug forced tier, and persists it so the same tier survives
    /// restarts and server merges.
    /// </summary>
    void GenerateAndSaveNextTier()
    {
		if (m_bForceTier)
		{
			m_eNextDailyTier = (eTier)m_nForcedTier;
		}
		else
		{
			m_eNextDailyTier = GenerateConfiguredTier();
		}

		zCurrentUser.instance.setInt("ScratcherRewardsNextTier", (int)m_eNextDailyTier, UserDataStore.LocalAndServer);

        zCurrentUser.instance.save(UserDataStore.LocalAndServer);
    }

    /// <summary>
    /// Leaves the current value when nothing is stored.
    /// </summary>
    void RestoreNextTier()
    {
        int nTier = zCurrentUser.instance.getInt("ScratcherRewardsNextTier", NULL_TIER, UserDataStore.LocalAndServer);
        if (nTier != NULL_TIER)
        {
            m_eNextDailyTier = (eTier)nTier;
        }
    }

    /// <summary>
    /// Generates a tier only when none was ever saved. The debug force flag overrides both paths
    /// without persisting anything.
    /// </summary>
    public void RestoreOrGenerateNextTier()
    {
		if (m_bForceTier)
		{
			m_eNextDailyTier = (eTier)m_nForcedTier;
		}
		else
		{
			int nTier = zCurrentUser.instance.getInt("ScratcherRewardsNextTier", NULL_TIER, UserDataStore.LocalAndServer);
			if (nTier == NULL_TIER)
			{
				GenerateAndSaveNextTier();
			}
			else
			{
				m_eNextDailyTier = (eTier)nTier;
			}
		}
	}

	/// <summary>
	/// Reloads all server-synced progress. RestoreNextTier must run before RestoreNextTierContents,
	/// because restored items take their tier from m_eNextDailyTier. Ends by notifying listeners of
	/// the reward date.
	/// </summary>
	void RestoreSynchronizedData()
	{
		RestoreHasShownDailyPopup();
        m_nScratcherNumber = zCurrentUser.instance.getInt("ScratcherRewardsLastScratcherNumber", 1, UserDataStore.LocalAndServer);
        RestoreNextTier();
        m_nNumberOfScratchersSinceLastEpic = zCurrentUser.instance.getInt("NumberOfScratchersSinceLastEpic", -1, UserDataStore.LocalAndServer);
		RestoreHasSeenFTUE();
		RestoreNextTierContents();

		ZEventSystem.Raise(new DailyRewardUpdateEvent(GetDailyRewardDate()));
	}

	/// <summary>
	/// Parses the inspector JSON fields; this is the only place the tier reward pools are set.
	/// </summary>
	void ParseLocalConfigurations()
	{
        ParseJSONScratcherTierProbabilities(m_JSON_ScratcherTierProbablities);
        ParseJSONScratcherNumberReplacements(m_JSON_ScratcherNumberReplacments);
		ParseJSONTierRewards(m_JSON_TierRewards);
	}

    /// <summary>
    /// Example: with a minimum of 10, an index of 9 gives 10 and passes, while 8 gives 9 and does
    /// not.
    /// </summary>
    public bool IsMinLevel()
    {
        int nLastCompletedLevelindex = zFriendFlixUser.lastCompletedLevelIndex;

        return ((nLastCompletedLevelindex + 1) >= m_ScratchersMinLevel);
    }

	void RestoreCreditedScratcher()
	{
		int nTier = zCurrentUser.instance.getInt("CreditedScratcherTier", NULL_TIER, UserDataStore.LocalAndServer);
		m_eCreditedScratcherRewardTier = (nTier != NULL_TIER) ? (eTier)nTier : (eTier?)null;
	}

	/// <summary>
	/// Stores one bonus-card tier; a credit added while another is pending replaces it.
	/// </summary>
	public void AddScratcherCredit(eTier tier)
	{
		m_eCreditedScratcherRewardTier = tier;

		zCurrentUser.instance.setInt("CreditedScratcherTier", (int)m_eCreditedScratcherRewardTier.Value, UserDataStore.LocalAndServer);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer);

		ZEventSystem.Raise(new DailyRewardUpdateEvent(GetDailyRewardDate()));
	}

	void ExpendScratcherCredit()
	{
		m_eCreditedScratcherRewardTier = null;

		zCurrentUser.instance.setInt("CreditedScratcherTier", NULL_TIER, UserDataStore.LocalAndServer);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer);

		ZEventSystem.Raise(new DailyRewardUpdateEvent(GetDailyRewardDate()));
	}

	/// <summary>
	/// A pending credit decides the next card's tier ahead of the rolled daily tier.
	/// </summary>
	public eTier GetNextTier()
	{
		return (m_eCreditedScratcherRewardTier != null) ? ((eTier)m_eCreditedScratcherRewardTier) : m_eNextDailyTier;
	}

	/// <summary>
	/// Writes only gift, quantity and parameter; the tier is not saved and is supplied again on
	/// restore.
	/// </summary>
	string ConvertRewardItemToJSONString(RewardItem pRewardItem)
	{
	    return 
		    "{ "+
			    "\"" + GIFT_KEY + "\" : \"" + pRewardItem.m_GiftType.ToString() + "\", "+
				"\"" + PACK_QUANTITY_KEY + "\" : " + pRewardItem.m_PackQuantity.ToString() + ", "+
				"\"" + GIFT_PARAMETER_KEY + "\" : " + pRewardItem.m_GiftParameter.ToString() +
			" }";
	}

	/// <summary>
	/// A null or empty layout is saved as an empty string, which RestoreNextTierContents reads back
	/// as null.
	/// </summary>
	public void SaveNextTierContents()
	{
		string sSaveJSONString = string.Empty;

		if (m_nextTierContents != null)
		{
			var nextTierJSON = m_nextTierContents.Select(ConvertRewardItemToJSONString).ToArray();

			sSaveJSONString = nextTierJSON.Length > 0 ? ("[" + String.Join(",", nextTierJSON) + "]") : (string.Empty);
		}

		zCurrentUser.instance.setString("ScratcherRewardsNextTierContents", sSaveJSONString, UserDataStore.LocalAndServer);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer);
	}

	/// <summary>
	/// Accepts only Hashtable objects that have all three keys. The tier comes from
	/// m_eNextDailyTier, not from the saved data.
	/// </summary>
	RewardItem parseJSONObjectToRewardItem(object rewardObject)
	{
		var jsonRewardObject = rewardObject as Hashtable;

		RewardItem rewardItem = null;

		if (jsonRewardObject != null)
		{
			if (jsonRewardObject.ContainsKey(GIFT_KEY) && jsonRewardObject.ContainsKey(PACK_QUANTITY_KEY) && jsonRewardObject.ContainsKey(GIFT_PARAMETER_KEY))
			{
				string gift = jsonRewardObject[GIFT_KEY] as string;
				zFriendFlixUser.GiftTypes eGift = (zFriendFlixUser.GiftTypes)Enum.Parse(typeof(zFriendFlixUser.GiftTypes), gift, IGNORE_CASE);

				int nPackQuantity = Convert.ToInt32(jsonRewardObject[PACK_QUANTITY_KEY]);
				int nGiftParameter = Convert.ToInt32(jsonRewardObject[GIFT_PARAMETER_KEY]);

				rewardItem = new RewardItem(eGift, nPackQuantity, nGiftParameter, m_eNextDailyTier);
			}
		}

		return rewardItem;
	}

	/// <summary>
	/// Numbers are decoded as doubles here, unlike the config JSON, and Convert.ToInt32 rounds them
	/// back. Entries that fail to parse are skipped, and an exception keeps whatever items were
	/// added so far. A short or empty result makes CreateRewardListFromCurrentTier rebuild the
	/// layout.
	/// </summary>
	public void RestoreNextTierContents()
	{
		string nextTierContentsJSONString = zCurrentUser.instance.getString("ScratcherRewardsNextTierContents", string.Empty, UserDataStore.LocalAndServer);

		m_nextTierContents = null;

		if (nextTierContentsJSONString != null && nextTierContentsJSONString != string.Empty)
		{
			try
			{
				var rewardArray = ZMiniJSON.Decode(nextTierContentsJSONString, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;

				m_nextTierContents = new List<RewardItem>();

				for (int i = 0; i < rewardArray.Count; ++i)
				{
					var rewardObject = rewardArray[i];

					RewardItem rewardItem = parseJSONObjectToRewardItem(rewardObject);

					if (rewardItem != null)
					{
						m_nextTierContents.Add(rewardItem);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Entering the map reloads synced progress and, once after the tutorial outro dialog, raises
	/// the survey content placement.
	/// </summary>
	void OnGameStateEvent(GameStateEvent e)
	{
		if (e.state == Game.eStates.map)
		{
            RestoreSynchronizedData();

            if (m_showSurvey)
            {
                m_showSurvey = false;

                ZEventSystem.Raise(new ContentPlacementEvent("completed_level_after_scratcher_ftue", ContentPlacementEvent.eActions.content));
            }
        }
	}

    /// <summary>
    /// Shows at most one step per call, in the order intro, ticket (which also opens the daily
    /// scratcher popup), then outro, and returns whether one was shown.
    /// </summary>
    public bool TryShowFTUEStep()
    {
        bool bShownStep = false;

        if (CanShowFTUEIntro())
        {
            ShowFTUEIntro();
            bShownStep = true;
        }
        else if (CanShowFTUETicket())
        {
            Map.Get.ShowDailyScratcherPopup();
            ShowFTUETicket();
            bShownStep = true;
        }
        else if (CanShowFTUEOutro())
        {
            ShowFTUEOutro();
            bShownStep = true;
        }

        return bShownStep;
    }

    /// <summary>
    /// Pools used when config does not give all three tiers: a pack of 3, 2 or 1 life gifts by
    /// tier, each with parameter 1. The dictionary and its items are shared by reference wherever
    /// m_TierRewards is set to it.
    /// </summary>
    static private readonly Dictionary<eTier, List<RewardItem>> FALLBACK_REWARD_TIERS = new Dictionary<eTier, List<RewardItem>>
    {
        { eTier.Epic, new List<RewardItem>{
            new RewardItem(zFriendFlixUser.GiftTypes.life, 3, 1, eTier.Epic)
        } },
        { eTier.Rare, new List<RewardItem>{
            new RewardItem(zFriendFlixUser.GiftTypes.life, 2, 1, eTier.Rare)
        } },
        { eTier.Common, new List<RewardItem>{
            new RewardItem(zFriendFlixUser.GiftTypes.life, 1, 1, eTier.Common)
        } }
    };

    bool m_showSurvey = false;
    public string   m_JSON_ScratcherTierProbablities;
    /// <summary>
    /// Epic pacing limit, set from config; 40 is used when the config value cannot be parsed.
    /// </summary>
    public int      m_MaxEpicGap;
    public string	m_JSON_ScratcherNumberReplacments;
    public string	m_JSON_TierRewards;
    /// <summary>
    /// Level threshold checked by IsMinLevel, overwritten from Config on every config update.
    /// </summary>
    public int 		m_ScratchersMinLevel;
}
