/*
 * Decides which reward chests on the level map a player can see, unlock and collect. Per-level
 * rewards and per-chapter end rewards are indexed from inspector lists in Awake, and game config
 * updates can add entries or replace their gift and requirement lists.
 * CalcMapRewardInfoForLevelIndex merges a level's reward with its chapter's end reward, and
 * SatisfiesRequirements tests star and invite counts. Collected levels are kept in the user's
 * "CollectedMapRewards" int list. The popup builders and FindFirstReadyMapReward read that same
 * state, so the dictionaries must be built in Awake before any lookup or config event.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MapRewards : MonoBehaviour
{
	/// <summary>
	/// Inspector-set chapter rewards, copied into m_ChapterDict in Awake and keyed by m_Chapter, a
	/// one-based chapter number that lookups form as levelSetIndex + 1.
	/// </summary>
	public List<EndChapterReward> m_SpecificEndChapterRewardList;
	/// <summary>
	/// Fallback end-of-chapter reward for chapters with no specific entry; config keys naming
	/// "Default" overwrite its lists in place.
	/// </summary>
	public MapRewardInfo m_DefaultEndChapterReward;
	/// <summary>
	/// Per-level rewards. m_Level is one more than the zero-based level index the rest of the class
	/// uses, so the reward at level index 4 has m_Level 5. Config may append to this list, and
	/// FindFirstReadyMapReward scans it in order.
	/// </summary>
	public List<LevelMapReward> m_LevelMapRewardList;
	
	private Dictionary<int, LevelMapReward> m_LevelDict;
	private Dictionary<int, EndChapterReward> m_ChapterDict;
	private ZEventBank m_EventBank;

	/// <summary>
	/// Set in Awake, so the last MapRewards to wake becomes the instance.
	/// </summary>
	public static MapRewards instance {get; private set;}
	
	void Awake()
	{
		instance = this;
		m_LevelDict = new Dictionary<int, LevelMapReward>();
	 	foreach (LevelMapReward reward in m_LevelMapRewardList)
		{
			// Indexer assignment, so a later entry with the same m_Level replaces an earlier one
			// instead of throwing.
			m_LevelDict[reward.m_Level] = reward;
		}

		m_ChapterDict = new Dictionary<int, EndChapterReward>();
	 	foreach (EndChapterReward chapterReward in m_SpecificEndChapterRewardList) {
			m_ChapterDict[chapterReward.m_Chapter] = chapterReward;
		}
		
	}
    
    
    void OnEnable()
    {
        // The listener exists only while enabled; OnDisable removes it, so config updates raised
        // while disabled are not applied.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent)
        );
    }

    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

	public LevelMapReward FindLevelMapReward(int nLevel)
	{
		LevelMapReward levelMapReward;
		m_LevelDict.TryGetValue(nLevel, out levelMapReward);
		return levelMapReward;
	}

	public EndChapterReward FindEndChapterReward(int nChapter)
	{
		EndChapterReward Reward = null;
		m_ChapterDict.TryGetValue(nChapter, out Reward);
		return Reward;
	}

	public MapRewardInfo CalcMapRewardInfoForLevelIndex (int nLevelIndex, bool bCheckLevelProgress)
	{
		MapRewardInfo pRewardList = new MapRewardInfo();

		// Level rewards are stored one-based, so index 4 looks up m_Level 5.
		LevelMapReward pNextLevelMapReward = FindLevelMapReward(nLevelIndex + 1);
		int nLevelProgress = zFriendFlixUser.lastCompletedLevelIndex;
		// Progress gate: with nLevelIndex 5, a reward that needs level completion comes back empty
		// while lastCompletedLevelIndex is below 4. The chapter reward is skipped too, since the
		// method returns before reaching it.
		if(bCheckLevelProgress && pNextLevelMapReward != null && nLevelProgress < nLevelIndex - 1 && pNextLevelMapReward.m_RequiresLevelComplete)
			return pRewardList;
			
		if(pNextLevelMapReward != null) {
			foreach(MapRewardGift pMapReward in pNextLevelMapReward.m_RewardInfo.m_Rewards) {
				pRewardList.m_Rewards.Add(pMapReward);
			}
			
			foreach(MapRewardRequirement pMapReq in pNextLevelMapReward.m_RewardInfo.m_AdditionalRequirements) {
				pRewardList.m_AdditionalRequirements.Add(pMapReq);
			}
		}

		// Only the last level of a chapter also carries the chapter's end reward.
		LevelInfo pLevelInfo = new LevelInfo(nLevelIndex);
		if(pLevelInfo != null && pLevelInfo.levelIndex == pLevelInfo.lastLevelIndexInSet) {
			MapRewardInfo pMapReward = m_DefaultEndChapterReward;
			// Chapters are keyed one-based, so level set 0 looks up chapter 1; a specific entry
			// wins over the default.
			EndChapterReward pSpecificChapterReward = FindEndChapterReward(pLevelInfo.levelSetIndex + 1);
			if(pSpecificChapterReward != null)
				pMapReward =  pSpecificChapterReward.m_RewardInfo;
				
			if(pMapReward != null) {
				foreach(MapRewardGift pRewardGift in pMapReward.m_Rewards) {
					pRewardList.m_Rewards.Add(pRewardGift);
				}
							
				// With no configured requirements the chapter reward needs full stars, three per
				// puzzle: a 12-puzzle set gives a 36-star requirement.
				if(pMapReward.m_AdditionalRequirements.Count > 0) {
					foreach(MapRewardRequirement pRewardReq in pMapReward.m_AdditionalRequirements) {
						pRewardList.m_AdditionalRequirements.Add(pRewardReq);
					}
				} else {
					int nStarCount = PuzzleLevelGame.instance.puzzleLevelSets[pLevelInfo.levelSetIndex + 1 - 1].m_PuzzleCount * 3;
					pRewardList.m_AdditionalRequirements.Add(new MapRewardRequirement(MapRewardRequirement.RequirementType.StarCount, nStarCount));
				}
			}
		}
		
		return pRewardList;
	}

	/// <summary>
	/// Unlocked means the debug override is on, or the progress-gated reward info has at least one
	/// gift and every requirement passes. Empty reward info is never unlocked.
	/// </summary>
	public bool isMapRewardUnLocked(int nLevelIndex)
	{
		if (DebugMenu.GetBool("Map/Unlock Map Rewards"))
			return true;

		MapRewardInfo pRewardInfo = CalcMapRewardInfoForLevelIndex(nLevelIndex, true);
		if(pRewardInfo.m_Rewards.Count <= 0)
			return false;
			
		return SatisfiesRequirements(pRewardInfo.m_AdditionalRequirements, nLevelIndex);
	}
	
	/// <summary>
	/// Contains no yield that waits, so StartCoroutine runs it to completion at once. Progress is
	/// not checked here (false is passed), only the collected list.
	/// </summary>
	IEnumerator tryCollectMapReward(int nLevelIndex)
	{
		if (hasCollectedMapReward(nLevelIndex)) {
			yield break;
		}
				
		MapRewardInfo pAllRewards = CalcMapRewardInfoForLevelIndex(nLevelIndex, false);
		if(pAllRewards.m_Rewards.Count <= 0)
			yield break;
		
		// Each gift is granted with a source tag built from the one-based level. The zero-based
		// index is then recorded in the collected list and saved locally and to the server, and a
		// collect event is raised with the one-based level.
		foreach(MapRewardGift gift in pAllRewards.m_Rewards)
		{
			bool bSuccess = true;
			string sSource = "MapReward" + (nLevelIndex + 1).ToString();
			zFriendFlixUser.acceptGift(gift.m_Gift, gift.m_Quantity, true, sSource);
			
			if(bSuccess) {
				List<int> collectedRewards = zCurrentUser.instance.getListInt("CollectedMapRewards", UserDataStore.LocalAndServer);
				if (collectedRewards == null)
					collectedRewards = new List<int>();
				collectedRewards.Add(nLevelIndex);
				zCurrentUser.instance.setListInt("CollectedMapRewards", collectedRewards, UserDataStore.LocalAndServer);
				zCurrentUser.instance.save(UserDataStore.LocalAndServer);		
				
				ZEventSystem.Raise(new MapRewardCollectEvent(nLevelIndex + 1));
			}
		}
	}
	
	public void collectMapReward(int nLevelIndex){
		StartCoroutine(tryCollectMapReward(nLevelIndex));
	}
	
	/// <summary>
	/// Static and reads user data directly, so it needs no instance. It returns true only if the
	/// zero-based index is in the stored list.
	/// </summary>
	public static bool hasCollectedMapReward(int nLevelIndex){
		List<int> collectedRewards = zCurrentUser.instance.getListInt("CollectedMapRewards", UserDataStore.LocalAndServer);
		if (collectedRewards == null) {
			return false;
		}
		
		return collectedRewards.Contains(nLevelIndex);
	}

    /// <summary>
    /// Config keys are "&lt;kind&gt; &lt;number&gt;" separated by a space, e.g. "MapRewardGifts
    /// 12"; the chapter kinds also accept "Default" as the second part. Keys with fewer than two
    /// parts or an unknown kind are ignored. Values replace the target list outright rather than
    /// adding to it.
    /// </summary>
    void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
    {
        GameConfig config = GameConfig.Get;
        if (config == null || config.paramValueSets == null)
            return;
            
        foreach(KeyValuePair<string, string> kv in config.paramValueSets) {
			string [] arrParams = kv.Key.Split(new char[]{' '});
			if(arrParams.Length < 2)
				continue;
			
			switch(arrParams[0]) {
				case("MapRewardGifts"):
					int nLevel1 = -1;				
					if(int.TryParse(arrParams[1], out nLevel1)) {
						LevelMapReward pLevelMapReward = FindLevelMapReward(nLevel1);
						// A level absent from the inspector list is created here with level
						// completion required by default. It is registered both in the dictionary
						// and in the list that FindFirstReadyMapReward scans.
						if(pLevelMapReward == null) {
							pLevelMapReward = new LevelMapReward();
							pLevelMapReward.m_Level = nLevel1;
							pLevelMapReward.m_RequiresLevelComplete = true;
							pLevelMapReward.m_RewardInfo = new MapRewardInfo();
							m_LevelDict[nLevel1] = pLevelMapReward;
							m_LevelMapRewardList.Add(pLevelMapReward);
						}
						
						List<MapRewardGift> pMapGifts = RetrieveGiftsFromConfigValue(kv.Value);
						pLevelMapReward.m_RewardInfo.m_Rewards = pMapGifts;
					}
				break;

				case("MapRewardAdditionalRequirements"):
					int nLevel2 = -1;				
					if(int.TryParse(arrParams[1], out nLevel2)) {
						LevelMapReward pLevelMapReward = FindLevelMapReward(nLevel2);
						if(pLevelMapReward == null) {
							pLevelMapReward = new LevelMapReward();
							pLevelMapReward.m_Level = nLevel2;
							pLevelMapReward.m_RequiresLevelComplete = true;
							pLevelMapReward.m_RewardInfo = new MapRewardInfo();
							m_LevelDict[nLevel2] = pLevelMapReward;
							m_LevelMapRewardList.Add(pLevelMapReward);
						}
						
						List<MapRewardRequirement> pMapReqs = RetrieveRequirementsFromConfigValue(kv.Value);
						pLevelMapReward.m_RewardInfo.m_AdditionalRequirements = pMapReqs;
					}
				break;

				case("MapChapterRewardGifts"):
					int nChapter1 = -1;
					if(arrParams[1] == "Default") {
						List<MapRewardGift> pMapGifts = RetrieveGiftsFromConfigValue(kv.Value);
						m_DefaultEndChapterReward.m_Rewards = pMapGifts;
					} else if(int.TryParse(arrParams[1], out nChapter1)) {
						EndChapterReward pChapterReward = FindEndChapterReward(nChapter1);
						// New chapter entries go only into the dictionary, which is what every
						// chapter lookup in this class reads.
						if(pChapterReward == null) {
							pChapterReward = new EndChapterReward();
							pChapterReward.m_Chapter = nChapter1;
							pChapterReward.m_RewardInfo = new MapRewardInfo();
							m_ChapterDict[nChapter1] = pChapterReward;
						}
						
						List<MapRewardGift> pMapGifts = RetrieveGiftsFromConfigValue(kv.Value);
						pChapterReward.m_RewardInfo.m_Rewards = pMapGifts;
					}					
				break;

				case("MapChapterRewardReqs"):
					int nChapter2 = -1;				
					if(arrParams[1] == "Default") {
						List<MapRewardRequirement> pMapReqs = RetrieveRequirementsFromConfigValue(kv.Value);
						m_DefaultEndChapterReward.m_AdditionalRequirements = pMapReqs;
					} else if(int.TryParse(arrParams[1], out nChapter2)) {
						EndChapterReward pChapterReward = FindEndChapterReward(nChapter2);
						if(pChapterReward == null) {
							pChapterReward = new EndChapterReward();
							pChapterReward.m_Chapter = nChapter2;
							pChapterReward.m_RewardInfo = new MapRewardInfo();
							m_ChapterDict[nChapter2] = pChapterReward;
						}
						
						List<MapRewardRequirement> pMapReqs = RetrieveRequirementsFromConfigValue(kv.Value);
						pChapterReward.m_RewardInfo.m_AdditionalRequirements = pMapReqs;
					}						
				break;
			}
		}
	}

	/// <summary>
	/// Parses a comma-separated list where a number sets the quantity of the next gift name. For
	/// "3,A,B", with A and B valid gift names, A gets quantity 3 and B quantity 1. The quantity
	/// resets to 1 after each gift and on unrecognised tokens, and a trailing number with no gift
	/// after it is dropped.
	/// </summary>
	private List<MapRewardGift> RetrieveGiftsFromConfigValue(string sValue)
	{
		List<MapRewardGift> pRewardList = new List<MapRewardGift>();
		int nGiftQuantity = 1;
		
		string [] arrGiftSplitter = sValue.Split(new char[]{','});
		int nCnt = arrGiftSplitter.Length;
		for(int i = 0; i < nCnt; ++i)
		{
			string sGift = arrGiftSplitter[i].Trim();
            zFriendFlixUser.GiftTypes giftType = zFriendFlixUser.instance.getGiftType(sGift);
			if(giftType != zFriendFlixUser.GiftTypes.invalid) {
				pRewardList.Add(new MapRewardGift(giftType, nGiftQuantity));
				nGiftQuantity = 1;
			} else if(int.TryParse(sGift, out nGiftQuantity)) {
			} else {
				nGiftQuantity = 1;
			}
		}
		
		return pRewardList;
	}
	
	/// <summary>
	/// Same scheme as the gift parser: a number sets the parameter of the next token that parses as
	/// a requirement type, and the parameter resets to 1 after each requirement. So "30" followed
	/// by a requirement token gives that requirement the parameter 30.
	/// </summary>
	private List<MapRewardRequirement> RetrieveRequirementsFromConfigValue(string sValue)
	{
		List<MapRewardRequirement> pRewardList = new List<MapRewardRequirement>();
		int nParam = 1;
		
		string [] arrReqSplitter = sValue.Split(new char[]{','});
		int nCnt = arrReqSplitter.Length;
		for(int i = 0; i < nCnt; ++i)
		{
			MapRewardRequirement.RequirementType reqType = AIUtils.ParseEnum<MapRewardRequirement.RequirementType>(arrReqSplitter[i], MapRewardRequirement.RequirementType.invalid);
			if(reqType != MapRewardRequirement.RequirementType.invalid) {
				pRewardList.Add(new MapRewardRequirement(reqType, nParam));
				nParam = 1;
			} else if(int.TryParse(arrReqSplitter[i], out nParam)) {
			} else {
				nParam = 1;
			}			
		}
		
		return pRewardList;
	}
	
	/// <summary>
	/// Every requirement must pass, and the first failure returns false. An empty list, or a type
	/// with no case here, passes. StarCount compares the chapter star count for the level, and
	/// InviteFriends compares the stored invited-friend count, which defaults to 0.
	/// </summary>
	private bool SatisfiesRequirements(List<MapRewardRequirement> oRequirements, int nLevelIndex)
	{
		for(int i = 0; i < oRequirements.Count; ++i)
		{
			switch(oRequirements[i].m_Requirement)
			{
				case(MapRewardRequirement.RequirementType.StarCount):
					int nStarCount = Game.Get.GetChapterStarCount(nLevelIndex);
					if(nStarCount < oRequirements[i].m_Parameter)
						return false;
                break;
                
                case(MapRewardRequirement.RequirementType.InviteFriends):
                    int nInvitedFriendCount = zCurrentUser.instance.getInt("InvitedFriendsCount", 0, UserDataStore.LocalAndServer);
					if(nInvitedFriendCount < oRequirements[i].m_Parameter)
						return false;
				break;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Builds the popup from the ungated reward info and passes the zero-based index into the
	/// event. The number shown is the sum of all gift quantities, so 100 coins plus 1 whisk shows
	/// "101".
	/// </summary>
	public CreateTreasurePopupEvent CreateTreasurePopupEvent(int nLevelIndex)
	{
		MapRewardInfo pRewardInfo = instance.CalcMapRewardInfoForLevelIndex(nLevelIndex, false);
		
		List<zFriendFlixUser.GiftTypes> rewardGifts = new List<zFriendFlixUser.GiftTypes>();
		int nTotalRewardAmount = 0;
		foreach(MapRewardGift pMapReward in pRewardInfo.m_Rewards) {
			rewardGifts.Add(pMapReward.m_Gift);
			nTotalRewardAmount += pMapReward.m_Quantity;
		}

		string sTitle = null;
		string sDescription1 = null;
		string sDescription2 = null;
		GetMapRewardTitleAndDescriptions(pRewardInfo, nLevelIndex, out sTitle, out sDescription1, out sDescription2);

		string sNumber = nTotalRewardAmount.ToString();
		return new CreateTreasurePopupEvent(
				UIMapReward.eStates.jiggle,
				nLevelIndex,
				sTitle,
				sDescription1,
				sDescription2,
				sNumber,
				rewardGifts
				);
	}
	
	/// <summary>
	/// Describes only the first gift, so the list must hold at least one reward or the index
	/// throws. Gift types with no case return null, which makes the caller fall back to level or
	/// star text.
	/// </summary>
	public string GetItemRewardDescription(MapRewardInfo pRewardInfo) {
		switch (pRewardInfo.m_Rewards[0].m_Gift) {
			case zFriendFlixUser.GiftTypes.PowerupSpatula:
				return Localization.Get("#Powerup_Spatula_Title");
			
			case zFriendFlixUser.GiftTypes.PowerupWhisk:
				return Localization.Get("#Powerup_Whisk_Title");
			
			case zFriendFlixUser.GiftTypes.PowerupSpoon:
				return Localization.Get("#Powerup_Spoon_Title");
			
			case zFriendFlixUser.GiftTypes.PowerupFriend:
				return Localization.Get("#Powerup_Friend_Title");

			case zFriendFlixUser.GiftTypes.PowerupMixer:
				return Localization.Get("#Powerup_Mixer_Title");
			
			case zFriendFlixUser.GiftTypes.PowerupDoubleSpatula:
				return Localization.Get("#Powerup_Double_Spatula");
			
			case zFriendFlixUser.GiftTypes.Coins:
				return UIGlobal.Localize("#Dynamic_Coins",pRewardInfo.m_Rewards[0].m_Quantity.ToString());
		}
		
		return null;
	}
	
	/// <summary>
	/// Produces a title, a main description and a second line that stays empty until the reward is
	/// unlocked. The choice depends on unlock state, on whether the first requirement is a star
	/// count and on whether a chapter name was found.
	/// </summary>
	public void GetMapRewardTitleAndDescriptions(MapRewardInfo pRewardInfo, int nLevelIndex, out string sTitle, out string sDescription1, out string sDescription2)
	{
		// Holds unlock state from isMapRewardUnLocked, not whether the reward was already
		// collected.
		bool bCollected = isMapRewardUnLocked(nLevelIndex);
			
		bool bCustomDescription = false;
		int nStarCount = -1;
		// Star text is used only when the first requirement is StarCount; its parameter becomes
		// the star figure in the text.
		if(pRewardInfo.m_AdditionalRequirements.Count > 0) {
			MapRewardRequirement.RequirementType reqType = pRewardInfo.m_AdditionalRequirements[0].m_Requirement;
			nStarCount = pRewardInfo.m_AdditionalRequirements[0].m_Parameter;
			
			switch(reqType) {
				case(MapRewardRequirement.RequirementType.StarCount):
					bCustomDescription = true;
				break;
			}
		}

		string sChapterName = null; 
		LevelInfo pMapRewardLevelInfo = new LevelInfo(nLevelIndex);
		if(pMapRewardLevelInfo != null)
			sChapterName = Localization.Get(pMapRewardLevelInfo.puzzleLevelSet.m_ChapterName);
		
		if (bCollected) {
			sTitle = UIGlobal.Localize("#MapReward_PostCollect_Title");
		} else if (bCustomDescription && !String.IsNullOrEmpty(sChapterName)) {
			sTitle = UIGlobal.Localize("#MapReward_PreCollect_Title", sChapterName);
		} else {
			sTitle = UIGlobal.Localize("#treasureinfotitle");
		}
						
		if(bCollected) {
			string sReward = GetItemRewardDescription(pRewardInfo);
			if(!String.IsNullOrEmpty(sReward)) {
				sDescription1 = UIGlobal.Localize("#MapReward_PostCollect_Desc", sReward);
			} else {
				sDescription1 = UIGlobal.Localize("#Map_Rewards_Completed_Level", nLevelIndex.ToString());
				if(bCustomDescription && !String.IsNullOrEmpty(sChapterName)) {
					sDescription1 = UIGlobal.Localize("#Map_Rewards_Star_Count_Earned", nStarCount.ToString(), sChapterName);
				}
			}
		} else {
			sDescription1 = UIGlobal.Localize("#Map_Rewards_Complete_Level", nLevelIndex.ToString());
			if(bCustomDescription && !String.IsNullOrEmpty(sChapterName)) {
				sDescription1 = UIGlobal.Localize("#MapReward_PreCollect_Desc", nStarCount.ToString(), sChapterName);
			}
		}

		if(bCollected) {
			if(bCustomDescription && !String.IsNullOrEmpty(sChapterName)) {
				sDescription2 = string.Format(Localization.Get("#Map_Rewards_Star_Count"), nStarCount, sChapterName);
			} else {
				sDescription2 = string.Format(Localization.Get("#Map_Rewards_Completed_Level"), nLevelIndex);
			}
		} else {
			sDescription2 = string.Empty;
		}
	}	
	
    public CreateTreasurePopupEvent CreateTreasurePopupEventForFirstReady() {
		MapRewardInfo pRewardInfo = null;
		int nLevelIndex = 0;
		
    	if(FindFirstReadyMapReward(out pRewardInfo, out nLevelIndex)) {
		
			List<zFriendFlixUser.GiftTypes> rewardGifts = new List<zFriendFlixUser.GiftTypes>();
			int nTotalRewardAmount = 0;
			for(int i = 0; i < pRewardInfo.m_Rewards.Count; ++i) {
				MapRewardGift pMapReward = pRewardInfo.m_Rewards[i];
				rewardGifts.Add(pMapReward.m_Gift);
				nTotalRewardAmount += pMapReward.m_Quantity;
			}

			string sTitle = null;
			string sDescription1 = null;
			string sDescription2 = null;
			// FindFirstReadyMapReward returns a one-based level, so it is turned back into a
			// zero-based index for the text, while the event keeps the one-based value.
			GetMapRewardTitleAndDescriptions(pRewardInfo, nLevelIndex - 1, out sTitle, out sDescription1, out sDescription2);

			string sNumber = nTotalRewardAmount.ToString();
			return new CreateTreasurePopupEvent(
					UIMapReward.eStates.jiggle,
					nLevelIndex,
					sTitle,
					sDescription1,
					sDescription2,
					sNumber,
                    rewardGifts
					);
		}

    	return null;
	}

	/// <summary>
	/// Finds the first uncollected reward whose conditions are met and returns its merged info with
	/// the one-based level. The first pass checks level rewards in list order, and the second
	/// checks chapter-end rewards that may have no level entry. It returns false, with null and -1,
	/// when none qualify.
	/// </summary>
	public bool FindFirstReadyMapReward(out MapRewardInfo pOutMapRewardInfo, out int nOutLevelIndex) {
		pOutMapRewardInfo = null;
		nOutLevelIndex = -1;
		
		List<int> collectedRewards = zCurrentUser.instance.getListInt("CollectedMapRewards", UserDataStore.LocalAndServer);
		
		int nLastCompletedLevel = zFriendFlixUser.lastCompletedLevelIndex;
		for(int i = 0; i < m_LevelMapRewardList.Count; ++i) {
			LevelMapReward pLevelMapReward = m_LevelMapRewardList[i];
			
			// Converts the one-based m_Level to the zero-based index used by the collected list
			// and the requirement checks.
			int nLevelIndex = pLevelMapReward.m_Level - 1;
			if(collectedRewards != null && collectedRewards.Contains(nLevelIndex))
				continue;
			
			//If we're not completed a previous level and this level reward uses that as a criteria, abort...
			if(pLevelMapReward.m_RequiresLevelComplete == true && nLastCompletedLevel < nLevelIndex - 1)
				continue;
				
			//We delay evaluation of Additional Level Requirements until we know the rest have been met (easier to do it this way)
			if(SatisfiesRequirements(pLevelMapReward.m_RewardInfo.m_AdditionalRequirements, nLevelIndex)) {
				// Non-null only when this level ends a chapter. In that case both the level's and
				// the chapter's requirements must pass, and their rewards are combined; if the
				// chapter's fail, the scan moves on.
				MapRewardInfo pMapReward = FindEndChapterRewardOrDefault(nLevelIndex);
				if(pMapReward != null) {
				
					LevelInfo pMapRewardLevelInfo = new LevelInfo(nLevelIndex);
					List<MapRewardRequirement> pRequirements = 
						GetRequirementsForEndOfChapterReward(pMapReward, pMapRewardLevelInfo.levelSetIndex);
					
					if(SatisfiesRequirements(pRequirements, nLevelIndex)) {
						nOutLevelIndex = nLevelIndex + 1;
						
						//Merge the two together for presentation
						pOutMapRewardInfo = new MapRewardInfo();
						pOutMapRewardInfo.m_Rewards.AddRange(pLevelMapReward.m_RewardInfo.m_Rewards);
						pOutMapRewardInfo.m_Rewards.AddRange(pMapReward.m_Rewards);
						
						pOutMapRewardInfo.m_AdditionalRequirements.AddRange(pLevelMapReward.m_RewardInfo.m_AdditionalRequirements); 
						pOutMapRewardInfo.m_AdditionalRequirements.AddRange(pRequirements); 
						
						return true;
					}
				}else{
					nOutLevelIndex = nLevelIndex + 1;
					
					//No special case end of chapter reward...
					pOutMapRewardInfo = new MapRewardInfo();
					pOutMapRewardInfo.m_Rewards.AddRange(pLevelMapReward.m_RewardInfo.m_Rewards);
					pOutMapRewardInfo.m_AdditionalRequirements.AddRange(pLevelMapReward.m_RewardInfo.m_AdditionalRequirements); 
					
					return true;
				}
			}
		}
		
		//Okay now do it the other way around - look for chapter rewards that may not have any corresponding LevelMapRewards
		for(int i = 0; i < Game.Get.puzzleLevelGame.puzzleLevelSets.Count; ++i) {
			int nLevelIndex = Game.Get.puzzleLevelGame.GetLastLevelOfSet(i);
			if(collectedRewards != null && collectedRewards.Contains(nLevelIndex))
				continue;
				
			MapRewardInfo pMapReward = FindEndChapterRewardOrDefault(nLevelIndex);
			if(pMapReward != null) {
					
				List<MapRewardRequirement> pRequirements = GetRequirementsForEndOfChapterReward(pMapReward, i);				
				if(SatisfiesRequirements(pRequirements, nLevelIndex)) {
					nOutLevelIndex = nLevelIndex + 1; 
					//End of Chapter Reward
					pOutMapRewardInfo = new MapRewardInfo();
					pOutMapRewardInfo.m_Rewards.AddRange(pMapReward.m_Rewards); 
					pOutMapRewardInfo.m_AdditionalRequirements.AddRange(pRequirements);
					return true;
				}	
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the chapter's own requirement list when it has entries. Otherwise it returns a new
	/// single StarCount requirement of three stars per puzzle in that level set, matching
	/// CalcMapRewardInfoForLevelIndex.
	/// </summary>
	private List<MapRewardRequirement> GetRequirementsForEndOfChapterReward(MapRewardInfo pChapterRewardInfo, int nLevelSetIndex) {
		List<MapRewardRequirement> pRequirements = pChapterRewardInfo.m_AdditionalRequirements;
		if(pChapterRewardInfo.m_AdditionalRequirements.Count <= 0) {		
			int nStarCount = PuzzleLevelGame.instance.puzzleLevelSets[nLevelSetIndex + 1 - 1].m_PuzzleCount * 3;
			pRequirements = new List<MapRewardRequirement>();
			pRequirements.Add(new MapRewardRequirement(MapRewardRequirement.RequirementType.StarCount, nStarCount));
		}
		return pRequirements;
	}

	/// <summary>
	/// Returns null unless the level is the last of its set. Otherwise it returns the specific
	/// chapter entry (keyed levelSetIndex + 1), or the default reward when there is none.
	/// </summary>
	private MapRewardInfo FindEndChapterRewardOrDefault(int nLevelIndex)
	{
		MapRewardInfo pMapReward = null;
		
		LevelInfo pLevelInfo = new LevelInfo(nLevelIndex);
		if(pLevelInfo != null && pLevelInfo.levelIndex == pLevelInfo.lastLevelIndexInSet) {
			pMapReward = m_DefaultEndChapterReward;					
			EndChapterReward pSpecificChapterReward = FindEndChapterReward(pLevelInfo.levelSetIndex + 1);
			if(pSpecificChapterReward != null)
				pMapReward =  pSpecificChapterReward.m_RewardInfo;
		}
		
		return pMapReward;
	}
}
