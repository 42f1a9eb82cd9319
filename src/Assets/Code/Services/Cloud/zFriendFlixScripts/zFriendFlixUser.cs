using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The game's side of the current user: makes the zCurrentUser and the local users, runs the user's
// save and sync operations and holds the game's rules on the user's data (coins, lives, outfits,
// golden hearts, gifts and app requests). Lives on the boot scene; its coroutines serve the user classes.
public class zFriendFlixUser : MonoBehaviour
{
    public const string CURRENT_USER_ID = "CurrentUser";
    private const string UNREAD_APP_REQUESTS_KEY = "UnreadAppRequests";
    private const string GIFTED_HEARTS_KEY = "GiftedHeartsForChallenge";
    private const string UNLOCK_GIFTS_KEY = "UnlockedLevelSetGifts";
    private const string OWNED_OUTFITS_KEY = "OwnedOutfits";
    private const string OUTFIT_VALUES_KEY = "OwnedOutfitPurchasedValues";
    private const string EQUIPPED_OUTFIT_KEY = "EquippedOutfit";

    public enum GiftTypes
    {
        invalid,
        life,
        Coins,
        unlocklevelset,
        PowerupSpatula,
        PowerupWhisk,
        PowerupSpoon,
        PowerupFriend,
        PowerupMixer,
        PowerupDoubleSpatula,
        PowerupExtraMoves,
        PowerupBomb,
        PowerupRocket,
        PowerupRainbow,
        PowerupThunder,
        PowerupPieceSwap,
        PowerupSinglePieceHammer,
        PowerupSinglePieceMixer,
        PowerupPlusOneSteamPot,
        PowerupFireOffSteamPots,
        PowerupCompleteFirstCustomerOrder,
        PowerupDoubleDoggyBags,
        PowerupHeartRefill,
        PowerupScoreBonus,
        PowerupStarBonus,
        PowerupBundle,
        RandomPreGamePowerup,
        RandomInGamePowerup,
        GoldenHeart,
        SilverHeart,
        DiamondHeart,
        IAPCoinBonus24hours,
        NoAds,
        ViralGatePass,
        Stars1,
        Stars2,
        Stars3,
        Progress,
        ProgressAnd1Star,
        ProgressAnd2Stars,
        ProgressAnd3Stars,
        ScratcherCommon,
        ScratcherRare,
        ScratcherEpic,
        LoginRewardKey,
        ClearLastCollectedDailyCoinBonusDate,
    }

    public enum GoldenHeartProperty
    {
        UnlimitedLives,
        AtLeastOneDayLong,
        BypassViralGates,
    }

    public enum GoldenHeartPresentType
    {
        Silver,
        Gold,
        Diamond,
    }

    public class CAsyncOperationResult
    {
        public bool Success { get; set; }
    }

    public delegate void syncCallback(bool bSuccess);

    public static zFriendFlixUser instance { get; private set; }

    // user keys kept as lists of ints
    public List<string> m_ListIntKeys = new List<string> { "HighScorePerLevel", "StarCountPerLevel", OWNED_OUTFITS_KEY, "CollectedMapRewards", "GiveAwayPowerupQueue" };

    private bool m_bSyncing;
    private List<syncCallback> m_SyncCallbacks = new List<syncCallback>();
    private List<AppRequest> m_UnreadAppRequests;
    private bool m_bLifeForPhotoAccepted;
    private ZEventBank m_EventBank;

    void Awake()
    {
        instance = this;
        new zUserManager(new zCurrentUser(CURRENT_USER_ID));

        foreach (string sKey in m_ListIntKeys)
        {
            zUser.registerListIntKey(sKey);
        }
        zUser.setDataKeyListIntCheck(m_ListIntKeys.Contains);
        CParseWrapper.SetUpdateUserDataFromParseCallback(UpdateUserDataFromParse);
        CParseWrapper.SetMergeToParseUserDataOnLoginCallback(MergeToParseUserDataOnLogin);

        WelmeRa.PlayerPrefs.ExecuteAfterLoad(OnPlayerPrefsLoaded);
    }

    void OnEnable()
    {
        m_EventBank = new ZEventBank(ZEventBank.Listener<PhotoboothDoneEvent>(OnPhotoboothDoneEvent), ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent));
    }

    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    void OnPlayerPrefsLoaded()
    {
        zCurrentUser user = zCurrentUser.instance;
        bool bNewUser = !user.hasKey(zUser.data.CoinsEarned.ToString(), UserDataStore.Local);

        zUserManager.instance.loadUsers();
        user.SetupCoinBuckets();
        if (bNewUser)
        {
            user.EarnCoins(Config.getValue<int>(Config.Keys.StartingCoinCount, 0), CalcCoinBucketKey("Grind", 0.0f));
        }
        user.InitOnStart();
    }

    void Update()
    {
        zCurrentUser.instance.updateOperationsQueue();
        CParseWrapper.Update();
    }

    #region Sync
    // sends the user's data to the server, refreshes the friends' data and brings back the app requests sent to the user
    public void startSync(syncCallback oCallback, bool bForce = false)
    {
        if (!zCurrentUser.instance.isLoggedIn())
        {
            if (oCallback != null)
            {
                oCallback(false);
            }
            return;
        }

        if (oCallback != null)
        {
            m_SyncCallbacks.Add(oCallback);
        }

        if (!m_bSyncing)
        {
            m_bSyncing = true;
            ZEventSystem.Raise(new SyncStartEvent());
            zCurrentUser.IgnoreTimeBetweenSaves = bForce;
            zCurrentUser.instance.save(UserDataStore.LocalAndServer);
            zFriendFlixFriendDataManager.instance.startSync(bFriends => zCurrentUser.instance.retrieveFacebookAppRequests(OnAppRequestsRetrieved));
        }
    }

    // a sync brings the server's copy (fromParse) and the local data together: counts and per-level lists
    // keep the higher value, any other value the local one where there is one; both stores get the result
    void UpdateUserDataFromParse(zUser fromParse, zUser localUser, bool bFirstSync)
    {
        HashSet<string> keys = new HashSet<string>(fromParse.GetKeys(UserDataStore.Server));
        keys.UnionWith(localUser.GetKeys(UserDataStore.Local));
        foreach (string sKey in keys)
        {
            if (m_ListIntKeys.Contains(sKey))
            {
                List<int> merged = localUser.getListInt(sKey, UserDataStore.Local) ?? new List<int>();
                List<int> server = fromParse.getListInt(sKey, UserDataStore.Server) ?? new List<int>();
                bool bTakeServer = merged.Count == 0 || sKey.EndsWith("PerLevel");
                for (int i = 0; bTakeServer && i < server.Count; i++)
                {
                    if (i < merged.Count) merged[i] = Math.Max(merged[i], server[i]); else merged.Add(server[i]);
                }
                localUser.setListInt(sKey, merged, UserDataStore.LocalAndServer);
                continue;
            }
            object oLocal = localUser.getObject(sKey, null, UserDataStore.Local);
            object oServer = fromParse.getObject(sKey, null, UserDataStore.Server);
            object oValue = oLocal ?? oServer;
            if ((oLocal is int || oLocal is float) && (oServer is double || oServer is long || oServer is int || oServer is float))
            {
                oValue = Convert.ChangeType(Math.Max(Convert.ToDouble(oLocal), Convert.ToDouble(oServer)), oLocal.GetType());
            }
            localUser.setObject(sKey, oValue, UserDataStore.LocalAndServer);
        }
    }

    // after a login has brought the offline data and the server's copy together, the result goes to the server
    void MergeToParseUserDataOnLogin(bool bFirstLogin, zUser offlineUser, ParseUserData parseUserData)
    {
        zCurrentUser.instance.save(UserDataStore.LocalAndServer);
    }

    public bool isSyncing()
    {
        return m_bSyncing;
    }

    void OnAppRequestsRetrieved(List<Dictionary<string, object>> responses, bool bResult)
    {
        if (responses != null)
        {
            List<AppRequest> requests = unreadAppRequests;
            foreach (Dictionary<string, object> response in responses)
            {
                AppRequest request = new AppRequest();
                request.fromJSON(ZMiniJSON.Encode(new Hashtable(response), false));
                requests.Add(request);
            }
            saveUnreadAppRequests();
        }

        m_bSyncing = false;
        ZEventSystem.Raise(new SyncResultEvent(bResult));

        List<syncCallback> callbacks = new List<syncCallback>(m_SyncCallbacks);
        m_SyncCallbacks.Clear();
        foreach (syncCallback oCallback in callbacks)
        {
            oCallback(bResult);
        }
    }
    #endregion

    #region Coins
    public static int coins(zCurrentUser user)
    {
        return user.CalcCoinsAvailable();
    }

    // spends nCost coins on nQuantity of sID; returns the real money (cents) that the coins stood for
    public static int SpendCoins(string sID, int nQuantity, zCurrentUser user, int nCost)
    {
        int nCents = user.SpendCoins(nCost);
        Analytics.CoinTransaction(nQuantity, sID, -nCost, nCents);
        user.save(UserDataStore.LocalAndServer);
        return nCents;
    }

    // coins won by playing (not bought)
    public static void EarnCoinsFromGrind(string sSource, int nQuantity, zCurrentUser user, int nCoins, bool bSaveToServer = false, int nTotalPurchaseCents = 0)
    {
        user.EarnCoins(nCoins, CalcCoinBucketKey("Grind", 0.0f));
        Analytics.CoinTransaction(nQuantity, sSource, nCoins, nTotalPurchaseCents);
        user.save(bSaveToServer ? UserDataStore.LocalAndServer : UserDataStore.Local);
    }

    // a coin bucket is named after where its coins came from and what each coin cost (the last part)
    public static string CalcCoinBucketKey(string sSource, float fCentsPerCoin)
    {
        return string.Format("{0},{1}", sSource, fCentsPerCoin.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static float CalcIAPProductCentsPerQuantity(IAPManager.zIAPProduct oProduct)
    {
        return oProduct.quantityTotal > 0 ? (float)oProduct.priceCents / oProduct.quantityTotal : 0.0f;
    }

    // records a real-money purchase on the user
    public static void DoIAPPurchase(IAPManager.zIAPProduct oProduct, int nTotalPurchaseCents, float fDiscount = 0f)
    {
        zCurrentUser user = zCurrentUser.instance;
        user.addInt(zUser.data.IAPCount, 1);
        user.addInt(zUser.data.IAPCents, nTotalPurchaseCents);
        user.totalSpent += nTotalPurchaseCents / 100.0f;

        HashSet<string> purchased = GetPurchasedIAPProducts();
        purchased.Add(oProduct.m_Identifier);
        LocalSaveData.setString("IAPPurchaseHistory", string.Join(",", purchased.ToArray()));
        LocalSaveData.setDate("IAPLastDate", DateTime.Now, "o");
        user.save(UserDataStore.LocalAndServer);
    }

    public static HashSet<string> GetPurchasedIAPProducts()
    {
        string sHistory = LocalSaveData.getString("IAPPurchaseHistory", string.Empty);
        return new HashSet<string>(sHistory.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
    }

    public static bool isSpender(zUser user)
    {
        return user.getInt(zUser.data.IAPCount, 0) > 0;
    }

    // the extra coins (percent) the coin store gives while an IAPCoinBonus24hours gift lasts
    public static int CoinStoreBonusPercentage
    {
        get
        {
            bool bActive = LocalSaveData.getDate("CoinStoreBonusExpireDate", "o", DateTime.MinValue) > DateTime.Now;
            return bActive ? LocalSaveData.getInt("CoinStoreBonusPercentage", 0) : 0;
        }
    }

    public static int GetDailyCoinBonus(zUser user)
    {
        int nBonus = 0;
        foreach (int nOutfit in GetOwnedOutfits(user))
        {
            ChefShopManager.ChefOutfit oOutfit = ChefShopManager.Get.GetOutfit(nOutfit);
            if (oOutfit != null)
            {
                nBonus += oOutfit.DailyBonus;
            }
        }
        return nBonus;
    }

    public static int GetNumCachedCoinsForAppUpdate()
    {
        return LocalSaveData.getInt("AppUpdateRewardAmountCached", 0);
    }

    // the config's latest version: on an older one its update's coins are promised (cached) and the update popup is due
    // every AppUpdateFrequencyHours; once this is the latest version, the promised coins are queued as a credit, once
    public static bool CheckForAppUpdate()
    {
        if (zApplication.versionNumber >= zApplication.ConvertVersionNumber(Config.GetString(Config.Keys.AppUpdateLatestGooglePlayVersion, "0"), 0))
        {
            if (GetNumCachedCoinsForAppUpdate() > 0)
            {
                zCrazyKitchenCredits.instance.AddCredit(new zCrazyKitchenCredits.Credit(GiftTypes.Coins.ToString(), GetNumCachedCoinsForAppUpdate(), "#Incentivized_Update_Desc", "AppUpdate"));
                LocalSaveData.setInt(LocalSaveData.Keys.AppUpdateRewardAmountCached, 0);
            }
            return false;
        }
        LocalSaveData.setInt(LocalSaveData.Keys.AppUpdateRewardAmountCached, Config.getValue<int>(Config.Keys.AppUpdateRewardAmount, 0));
        if (LocalSaveData.getDate(LocalSaveData.Keys.AppUpdateLastSeenPopup, "o", DateTime.MinValue).AddHours(Config.getValue<int>(Config.Keys.AppUpdateFrequencyHours, 24)) > DateTime.Now)
        {
            return false;
        }
        LocalSaveData.setDate(LocalSaveData.Keys.AppUpdateLastSeenPopup, DateTime.Now, "o");
        return true;
    }

    public static int GetNumCoinsForEnablingLocalNotifications()
    {
        return Config.getValue<int>(Config.Keys.IncentivizedEnableLocalNotificationsReward, 0);
    }

    public string AppUpdateRequiredVersion
    {
        get { return Config.GetString(Config.Keys.AppUpdateRequiredGooglePlayVersion, "0"); }
    }
    #endregion

    #region Chef outfits
    public static List<int> GetOwnedOutfits(zUser user)
    {
        return user.getListInt(OWNED_OUTFITS_KEY, UserDataStore.LocalAndServer) ?? new List<int>();
    }

    public static bool OwnsChefOutfit(zUser user, int nOutfit)
    {
        ChefShopManager.ChefOutfit oOutfit = ChefShopManager.Get != null ? ChefShopManager.Get.GetOutfit(nOutfit) : null;
        return GetOwnedOutfits(user).Contains(nOutfit) || (oOutfit != null && oOutfit.m_AlwaysOwned);
    }

    // the outfit is kept with the daily coin bonus it was bought with
    public static bool AddChefOutfit(zUser user, int nOutfit, int nDailyBonus)
    {
        List<int> owned = GetOwnedOutfits(user);
        if (owned.Contains(nOutfit))
        {
            return false;
        }

        owned.Add(nOutfit);
        user.setListInt(OWNED_OUTFITS_KEY, owned, UserDataStore.LocalAndServer);

        Hashtable values = (Hashtable)ZMiniJSON.Decode(user.getString(OUTFIT_VALUES_KEY, string.Empty)) ?? new Hashtable();
        values[nOutfit.ToString()] = nDailyBonus.ToString();
        user.setString(OUTFIT_VALUES_KEY, ZMiniJSON.Encode(values, false), UserDataStore.LocalAndServer);
        return true;
    }

    public static bool EquipChefOutfit(zUser user, int nOutfit, int nVariation)
    {
        if (nOutfit != ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER && !OwnsChefOutfit(user, nOutfit))
        {
            return false;
        }

        user.setInt(EQUIPPED_OUTFIT_KEY, (nVariation << 16) | (nOutfit & 0xffff), UserDataStore.LocalAndServer);
        ZEventSystem.Raise(new ResetChefShopOutfitParticlesEvent());
        return true;
    }

    public static bool GetEquippedOutfit(zUser user, out int nOutfit, out int nVariation)
    {
        int nEquipped = user.getInt(EQUIPPED_OUTFIT_KEY, -1, UserDataStore.LocalAndServer);
        nOutfit = nEquipped < 0 ? ChefShopManager.DEFAULT_OUTFIT_IDENTIFIER : nEquipped & 0xffff;
        nVariation = nEquipped < 0 ? 0 : nEquipped >> 16;
        return nEquipped >= 0;
    }

    public static int GetLastLevelChefShopPopupShown(zUser user)
    {
        return user.getInt("LastLevelChefShopPopupShown", -1, UserDataStore.LocalAndServer);
    }
    #endregion

    #region Lives
    public static int BaseLives
    {
        get { return Config.getValue<int>(Config.Keys.BaseLives, 5); }
    }

    // each owned outfit adds its hearts
    public static int MaxLives
    {
        get
        {
            int nLives = BaseLives;
            if (ChefShopManager.Get != null)
            {
                foreach (int nOutfit in GetOwnedOutfits(zCurrentUser.instance))
                {
                    ChefShopManager.ChefOutfit oOutfit = ChefShopManager.Get.GetOutfit(nOutfit);
                    if (oOutfit != null)
                    {
                        nLives += oOutfit.MaxHearts;
                    }
                }
            }
            return nLives;
        }
    }

    // a life for adding a photo of a friend, while a local friend slot is free
    public static bool LifeForPhotoAvailable()
    {
        return zCurrentUser.instance.getLocalFriendCount() < Config.getValue<int>(Config.Keys.MaxLocalFriends, 5);
    }

    public void LifeForPhotoAccept()
    {
        m_bLifeForPhotoAccepted = true;
    }

    public void LifeForPhotoReset()
    {
        m_bLifeForPhotoAccepted = false;
    }

    // an app older than the version that the config requires asks to be updated
    void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
    {
        if (zApplication.versionNumber < zApplication.ConvertVersionNumber(AppUpdateRequiredVersion, 0))
        {
            ZEventSystem.Raise(new ShowUpdateRequiredEvent());
        }
    }

    void OnPhotoboothDoneEvent(PhotoboothDoneEvent e)
    {
        if (m_bLifeForPhotoAccepted && e.m_eResult == PhotoboothDoneEvent.Result.Changed)
        {
            m_bLifeForPhotoAccepted = false;
            Game.Get.progressTracking.life.GiftedLife(1);
        }
    }
    #endregion

    #region Golden hearts
    public static bool isGoldenHeartActive(zUser user)
    {
        return getGoldenHeartTimeRemaining(user) > TimeSpan.Zero;
    }

    public static TimeSpan getGoldenHeartTimeRemaining(zUser user)
    {
        string sStart = user.getString("SyncedGoldenHeartStartDate", string.Empty, UserDataStore.LocalAndServer);
        if (string.IsNullOrEmpty(sStart))
        {
            return TimeSpan.Zero;
        }

        DateTime oEnd = NetworkTime.ParseDateTime(sStart, DateTime.MinValue).AddHours(user.getInt("SyncedGoldenHeartDurationHours", 0, UserDataStore.LocalAndServer));
        TimeSpan oRemaining = oEnd - NetworkTime.nowFallback;
        return oRemaining > TimeSpan.Zero ? oRemaining : TimeSpan.Zero;
    }

    // starts golden hearts for nHours, or adds the hours to the ones running
    public static void activateGoldenHeartHours(zUser user, int nHours, int nPropertyMask)
    {
        if (isGoldenHeartActive(user))
        {
            user.addInt("SyncedGoldenHeartDurationHours", nHours, 0, UserDataStore.LocalAndServer);
            nPropertyMask |= user.getInt("GoldenHeartPropertyMask", 0, UserDataStore.LocalAndServer);
        }
        else
        {
            user.setString("SyncedGoldenHeartStartDate", NetworkTime.DateTimeToString(NetworkTime.nowFallback), UserDataStore.LocalAndServer);
            user.setInt("SyncedGoldenHeartDurationHours", nHours, UserDataStore.LocalAndServer);
        }
        user.setInt("GoldenHeartPropertyMask", nPropertyMask, UserDataStore.LocalAndServer);
        ZEventSystem.Raise(new LivesUpdatedEvent());
    }

    public static void SetGoldenHeartPropertyMask(zUser user, List<GoldenHeartProperty> properties)
    {
        int nMask = 0;
        foreach (GoldenHeartProperty eProperty in properties)
        {
            nMask |= 1 << (int)eProperty;
        }
        user.setInt("GoldenHeartPropertyMask", nMask, UserDataStore.LocalAndServer);
    }

    public static GoldenHeartPresentType CalcGoldenHeartPresentType(zUser user)
    {
        int nMask = user.getInt("GoldenHeartPropertyMask", 0, UserDataStore.LocalAndServer);
        if ((nMask & (1 << (int)GoldenHeartProperty.BypassViralGates)) != 0)
        {
            return GoldenHeartPresentType.Diamond;
        }
        if ((nMask & (1 << (int)GoldenHeartProperty.AtLeastOneDayLong)) != 0)
        {
            return GoldenHeartPresentType.Gold;
        }
        return GoldenHeartPresentType.Silver;
    }

    // silver: unlimited lives; gold: also at least a day long; diamond: also through the viral gates
    public static int CalcGoldenHeartPropertyMaskForPresentType(GoldenHeartPresentType eType)
    {
        int nMask = 1 << (int)GoldenHeartProperty.UnlimitedLives;
        if (eType != GoldenHeartPresentType.Silver)
        {
            nMask |= 1 << (int)GoldenHeartProperty.AtLeastOneDayLong;
        }
        if (eType == GoldenHeartPresentType.Diamond)
        {
            nMask |= 1 << (int)GoldenHeartProperty.BypassViralGates;
        }
        return nMask;
    }
    #endregion

    #region Levels
    public static int lastCompletedLevelIndex
    {
        get { return zCurrentUser.instance.getInt("LastCompletedLevelIndex", -1, UserDataStore.LocalAndServer); }
    }

    public static int lastCompletedLevel
    {
        get { return lastCompletedLevelIndex + 1; }
    }

    // whether the player may play the level of that index
    public static bool hasProgressedToLevel(int nLevelIndex)
    {
        return lastCompletedLevelIndex + 1 >= nLevelIndex;
    }

    public static bool isLevelSetUnlocked(int nLevelSet)
    {
        return zCurrentUser.instance.getInt("UnlockedLevelSet", 0, UserDataStore.LocalAndServer) >= nLevelSet;
    }

    public static int getNextLevelSet()
    {
        return zCurrentUser.instance.getInt("UnlockedLevelSet", 0, UserDataStore.LocalAndServer) + 1;
    }

    // when the next challenge of the chapter's gate may be played (MinValue: none left)
    public static DateTime getQuestNextTime(zUser user)
    {
        if (Game.Get.progressTracking.maxLevel.questsRequired <= user.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer))
        {
            return DateTime.MinValue;
        }

        DateTime oLast = user.getDate("LastQuestCompletedDate", getDateFormat(), DateTime.MinValue, UserDataStore.LocalAndServer);
        return oLast == DateTime.MinValue ? DateTime.Now : oLast.ToLocalTime().AddHours(Config.getValue<float>(Config.Keys.QuestWaitHours, 24f));
    }

    public static string getDateFormat()
    {
        return FBUtil.GetDateFormat();
    }

    // whether the Config's hours (sHoursConfigKey) have passed since the date kept under sDateKey
    public static bool hasTimeLapsed(bool bLocalSaveData, string sDateKey, string sDateFormat, string sHoursConfigKey, DateTime oDefaultDate = default(DateTime), string sDebugMenuKey = null, int nMinHours = 1, int nDefaultHours = 24)
    {
        if (!string.IsNullOrEmpty(sDebugMenuKey) && DebugMenu.GetBool(sDebugMenuKey, false))
        {
            return true;
        }

        DateTime oDate = bLocalSaveData ? LocalSaveData.getDate(sDateKey, sDateFormat, oDefaultDate) : zCurrentUser.instance.getDate(sDateKey, sDateFormat, oDefaultDate);
        int nHours = Mathf.Max(nMinHours, Config.getValue<int>(sHoursConfigKey, nDefaultHours));
        return oDate == DateTime.MinValue || DateTime.Now >= oDate.AddHours(nHours);
    }

    public static bool IsTakeLevelScreenshotsMode
    {
        get { return DebugMenu.GetBool("Puzzle/TakeLevelScreenshots", false); }
    }
    #endregion

    #region Gifts
    public GiftTypes getGiftType(string sGiftType)
    {
        foreach (GiftTypes eType in Enum.GetValues(typeof(GiftTypes)))
        {
            if (string.Equals(eType.ToString(), sGiftType, StringComparison.OrdinalIgnoreCase))
            {
                return eType;
            }
        }
        return GiftTypes.invalid;
    }

    public static string getKeyForGiftType(GiftTypes eGiftType)
    {
        return eGiftType.ToString();
    }

    public static string getGiftString(GiftTypes eGiftType, int nQuantity)
    {
        return string.Format("{0} x{1}", Localization.Get("#Gift_" + eGiftType), nQuantity);
    }

    // the powerup a gift gives; the random kinds pick one of their kind
    public static Powerup getPowerup(GiftTypes eGiftType)
    {
        List<Powerup> powerups = Game.Get.m_PowewrupsDB.m_Powerups;
        if (eGiftType == GiftTypes.RandomPreGamePowerup || eGiftType == GiftTypes.RandomInGamePowerup)
        {
            bool bPreGame = eGiftType == GiftTypes.RandomPreGamePowerup;
            List<Powerup> candidates = powerups.FindAll(p => p.m_PreGame == bPreGame && !p.m_IsTest && !p.m_IsGiveAway);
            return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : null;
        }
        return powerups.Find(p => p.m_GiftType == eGiftType);
    }

    // powerup gifts need the powerup to be unlocked
    public static bool isGiftAllowed(GiftTypes eGiftType)
    {
        if (getPowerup(eGiftType) == null)
        {
            return true;
        }
        PowerupInventoryEvent.Inventory inv = Game.Get.powerupInventory.getInv(eGiftType);
        return inv != null && inv.unlocked;
    }

    public static void acceptGift(GiftTypes eGiftType, int nQuantity, bool bAutoExpand, string sSource, int nGiftParameter = 0)
    {
        zCurrentUser user = zCurrentUser.instance;
        ProgressTracking progress = Game.Get.progressTracking;

        switch (eGiftType)
        {
            case GiftTypes.Coins:
                EarnCoinsFromGrind(sSource ?? "Gift", 1, user, nQuantity, true);
                break;
            case GiftTypes.life:
                progress.life.GiftedLife(nQuantity);
                break;
            case GiftTypes.SilverHeart:
            case GiftTypes.GoldenHeart:
            case GiftTypes.DiamondHeart:
                GoldenHeartPresentType ePresent = eGiftType == GiftTypes.SilverHeart ? GoldenHeartPresentType.Silver : (eGiftType == GiftTypes.GoldenHeart ? GoldenHeartPresentType.Gold : GoldenHeartPresentType.Diamond);
                activateGoldenHeartHours(user, nQuantity, CalcGoldenHeartPropertyMaskForPresentType(ePresent));
                break;
            case GiftTypes.IAPCoinBonus24hours:
                LocalSaveData.setInt("CoinStoreBonusPercentage", nQuantity);
                LocalSaveData.setDate("CoinStoreBonusExpireDate", DateTime.Now.AddHours(24), "o");
                break;
            case GiftTypes.ClearLastCollectedDailyCoinBonusDate:
                user.remove("LastCollectDailyCoinBonusDate");
                break;
            case GiftTypes.ViralGatePass:
                progress.UnlockLevelSet(getNextLevelSet());
                break;
            case GiftTypes.Stars1:
            case GiftTypes.Stars2:
            case GiftTypes.Stars3:
                progress.SetLevelResult(progress.maxLevel.index, 0, eGiftType - GiftTypes.Stars1 + 1, false);
                break;
            case GiftTypes.Progress:
            case GiftTypes.ProgressAnd1Star:
            case GiftTypes.ProgressAnd2Stars:
            case GiftTypes.ProgressAnd3Stars:
                progress.SetLevelResult(progress.maxLevel.index, 0, eGiftType - GiftTypes.Progress, true);
                break;
            case GiftTypes.ScratcherCommon:
                ScratcherRewards.instance.AddScratcherCredit(ScratcherRewards.eTier.Common);
                break;
            case GiftTypes.ScratcherRare:
                ScratcherRewards.instance.AddScratcherCredit(ScratcherRewards.eTier.Rare);
                break;
            case GiftTypes.ScratcherEpic:
                ScratcherRewards.instance.AddScratcherCredit(ScratcherRewards.eTier.Epic);
                break;
            case GiftTypes.PowerupBundle:
                foreach (PowerupInventoryEvent.Inventory inv in Game.Get.powerupInventory.getInvList(true))
                {
                    inv.gifted(nQuantity);
                }
                break;
            default:
                Powerup powerup = getPowerup(eGiftType);
                PowerupInventoryEvent.Inventory powerupInv = powerup == null ? null : Game.Get.powerupInventory.getInv(powerup.m_GiftType);
                if (powerupInv != null && powerupInv.IsGiveAway())
                {
                    Game.Get.powerupInventory.GiftGiveAwayPowerup(powerup.m_GiftType, nQuantity, nGiftParameter);
                }
                else if (powerupInv != null)
                {
                    powerupInv.gifted(nQuantity);
                }
                break;
        }

        user.save(UserDataStore.LocalAndServer);
    }

    public static IEnumerator tryAcceptGiftAsync(CAsyncOperationResult oResult, GiftTypes eGiftType, int nQuantity, bool bAutoExpand, string sSource, int nGiftParameter)
    {
        acceptGift(eGiftType, nQuantity, bAutoExpand, sSource, nGiftParameter);
        oResult.Success = true;
        yield break;
    }

    // a friend sent a key to the chapter gate: the gifters are kept by chapter
    public static bool acceptUnlockLevelSetGift(AppRequest request)
    {
        if (request.m_From == null)
        {
            return false;
        }

        zCurrentUser user = zCurrentUser.instance;
        Dictionary<string, object> gifts = user.getDictionary(UNLOCK_GIFTS_KEY, UserDataStore.LocalAndServer) ?? new Dictionary<string, object>();
        gifts[request.m_From.getString(zUser.data.FacebookId)] = request.m_Quantity;
        user.setDictionary(UNLOCK_GIFTS_KEY, gifts, UserDataStore.LocalAndServer);

        if (request.m_Quantity == getNextLevelSet() && getUnlockLevelSetGifters(request.m_Quantity).Count >= Game.Get.progressTracking.maxLevel.questsRequired)
        {
            Game.Get.progressTracking.UnlockLevelSet(request.m_Quantity);
        }
        return true;
    }

    public static List<string> getUnlockLevelSetGifters(int nLevelSet)
    {
        Dictionary<string, object> gifts = zCurrentUser.instance.getDictionary(UNLOCK_GIFTS_KEY, UserDataStore.LocalAndServer);
        List<string> gifters = new List<string>();
        if (gifts != null)
        {
            foreach (KeyValuePair<string, object> gift in gifts)
            {
                if (zUser.getInt(gift.Value) == nLevelSet)
                {
                    gifters.Add(gift.Key);
                }
            }
        }
        return gifters;
    }

    public static bool hasGiftedHeartForChallenge(zUser friend)
    {
        return hasGiftedHeartForChallenge(friend.getString(zUser.data.FacebookId, string.Empty, UserDataStore.LocalAndServer));
    }

    // a heart was sent to the friend less than SendLivesFrequencyHours ago
    public static bool hasGiftedHeartForChallenge(string sFacebookID)
    {
        Dictionary<string, object> sent = zCurrentUser.instance.getDictionary(GIFTED_HEARTS_KEY, UserDataStore.Local);
        if (sent == null || !sent.ContainsKey(sFacebookID))
        {
            return false;
        }
        DateTime oSent = NetworkTime.ParseDateTime((string)sent[sFacebookID], DateTime.MinValue);
        return DateTime.UtcNow < oSent.AddHours(Config.getValue<int>(Config.Keys.SendLivesFrequencyHours, 24));
    }

    public static void setGiftedHeartForChallenge(zUser friend)
    {
        zCurrentUser user = zCurrentUser.instance;
        Dictionary<string, object> sent = user.getDictionary(GIFTED_HEARTS_KEY, UserDataStore.Local) ?? new Dictionary<string, object>();
        sent[friend.getString(zUser.data.FacebookId, string.Empty, UserDataStore.LocalAndServer)] = NetworkTime.DateTimeToString(DateTime.UtcNow);
        user.setDictionary(GIFTED_HEARTS_KEY, sent, UserDataStore.Local);
    }
    #endregion

    #region App requests
    private static List<AppRequest> unreadAppRequests
    {
        get
        {
            if (instance.m_UnreadAppRequests == null)
            {
                instance.m_UnreadAppRequests = new List<AppRequest>();
                foreach (string sJSON in zCurrentUser.instance.getListString(UNREAD_APP_REQUESTS_KEY) ?? new List<string>())
                {
                    AppRequest request = new AppRequest();
                    request.fromJSON(sJSON);
                    instance.m_UnreadAppRequests.Add(request);
                }
            }
            return instance.m_UnreadAppRequests;
        }
    }

    private static void saveUnreadAppRequests()
    {
        zCurrentUser.instance.setListString(UNREAD_APP_REQUESTS_KEY, unreadAppRequests.Select(r => r.toJSON()).ToList());
    }

    public static List<AppRequest> getUnreadAppRequests(int nStart, int nCount)
    {
        return unreadAppRequests.Skip(nStart).Take(nCount).ToList();
    }

    public static int getNumUnreadApprequests()
    {
        return unreadAppRequests.Count;
    }

    public static void clearUnreadAppRequests()
    {
        unreadAppRequests.Clear();
        saveUnreadAppRequests();
    }

    public static void removeAppRequests(List<AppRequest> requests)
    {
        unreadAppRequests.RemoveAll(requests.Contains);
        saveUnreadAppRequests();
    }

    public static bool sendAppRequestForGift(List<zUser> users, GiftTypes eGiftType, int nQuantity, zCurrentUser.facebookSendAppRequestCallback callback, List<string> facebookIDs = null, List<string> excludeFacebookIDs = null)
    {
        return sendGiftRequest(users, facebookIDs, excludeFacebookIDs, eGiftType, nQuantity, true, callback);
    }

    public static bool sendGift(List<string> facebookIDs, GiftTypes eGiftType, int nQuantity, zCurrentUser.facebookSendAppRequestCallback callback)
    {
        return sendGiftRequest(null, facebookIDs, null, eGiftType, nQuantity, false, callback);
    }

    public static bool sendInvite(List<zUser> users, zCurrentUser.facebookSendAppRequestCallback callback, string sSource)
    {
        Analytics.Click("Invite", sSource);
        return zCurrentUser.instance.sendFacebookAppRequestsToUser(users, Localization.Get("#UI_GameTitle"), Localization.Get("#Facebook_InviteMessage"), null, callback);
    }

    private static bool sendGiftRequest(List<zUser> users, List<string> facebookIDs, List<string> excludeFacebookIDs, GiftTypes eGiftType, int nQuantity, bool bIsRequest, zCurrentUser.facebookSendAppRequestCallback callback)
    {
        if (users != null)
        {
            facebookIDs = users.Select(u => u.getString(zUser.data.FacebookId, string.Empty)).ToList();
        }

        Dictionary<string, object> data = new Dictionary<string, object>();
        data[getKeyForGiftType(eGiftType)] = nQuantity;
        data["isrequest"] = bIsRequest;

        string sMessage = Localization.Get((bIsRequest ? "#Facebook_RequestGiftMessage_" : "#Facebook_SendGiftMessage_") + eGiftType);
        return zCurrentUser.instance.sendFacebookAppRequests(Localization.Get("#UI_GameTitle"), sMessage, data, facebookIDs, callback, excludeFacebookIDs);
    }
    #endregion

    #region Users
    // the facebook friend's user name ('F' marks a facebook user's id)
    public static string getUniqueFacebookUserName(string sFacebookID)
    {
        return "F" + sFacebookID;
    }

    public static zUser getLocalFriendBySlot(int nSlot)
    {
        return zCurrentUser.instance.getLocalFriends().Find(u => u.getInt("LocalFriendSlotIndex", -1, UserDataStore.LocalAndServer) == nSlot);
    }

    public static zUser addNewLocalUser(int nSlot)
    {
        zUser user = zUserManager.instance.addLocalUser();
        user.setInt("LocalFriendSlotIndex", nSlot, UserDataStore.LocalAndServer);
        return user;
    }

    // the user has head coordinates (a photo was taken or chosen), here or on the server
    public static bool hasHeadData(zUser user)
    {
        return user.getString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer).Length > 0 || user.hasIconOnCloud("HeadTexture");
    }

    // the photo is on this device and can be shown
    public static bool isHeadTextureReadyForUse(zUser user)
    {
        return user != null && (user.getTexture2D("HeadTexture") != null || user.isIconLocallyStored("HeadTexture"));
    }

    public static int getMaxHeadTextureSize()
    {
        return Config.getValue<int>(Config.Keys.MaxHeadTextureDimension, 256);
    }
    #endregion
}
