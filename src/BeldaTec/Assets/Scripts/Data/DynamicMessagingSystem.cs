/*
 * Builds a list of scheduled in-game messages from game-config parameters whose keys begin with
 * "DynamicMessage ", decoding each JSON value into a DynamicMessage with time windows, show
 * limits, notification settings, gifts, a prefab name and text replacements. The list is rebuilt
 * once the config first loads and again on each GameConfigUpdatedEvent received while the
 * component is enabled. Each rebuild calls ZAssetBundleSystem.SetFetch with false for the old
 * messages' bundles, then with true for each new message's bundle. GetFirstRelevantMessage checks
 * the messages in list order against their time windows and against per-user save data, and
 * returns the first that qualifies. Localized strings are chosen by the current language key, with
 * "English" as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static zCrazyKitchenCredits;

public class DynamicMessagingSystem : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake, so it refers to whichever component woke last.
	/// </summary>
	public static DynamicMessagingSystem instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Fallback key for TryExtractText, compared against the result of GetLanguageKey.
    /// </summary>
    private const string DEFAULT_LANGUAGE = "English";

    /// <summary>
    /// Created in OnEnable and cleared in OnDisable, so config updates trigger a rebuild only while
    /// the component is enabled.
    /// </summary>
    private ZEventBank              m_EventBank;
    /// <summary>
    /// Kept in the order the config enumerates its entries; GetFirstRelevantMessage returns the
    /// first match, so earlier entries take priority.
    /// </summary>
    private List<DynamicMessage>    m_oCurrentMessages  = new List<DynamicMessage>();

    private void Awake()
    {
        instance = this;

        // Defers the first BuildMessages until the game config is available.
        GameConfig.ExecuteAfterLoad(OnGameConfigLoaded);
    }

    private void OnEnable()
    {
        // A new bank is created on every enable to pair with the RemoveAll in OnDisable.
        m_EventBank = new ZEventBank(ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdateEvent));
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    private void OnGameConfigLoaded()
    {
        BuildMessages();
    }

    private void OnGameConfigUpdateEvent(GameConfigUpdatedEvent e)
    {        
        BuildMessages();
    }

    private void BuildMessages()
    {
        // The fetch requests for the previous messages' bundles are cleared before the list is
        // emptied; otherwise bundles of messages removed from the config would stay requested.
        if (m_oCurrentMessages != null)
        {
            for (int i = 0; i < m_oCurrentMessages.Count; ++i)
            {
                string sAssetBundleName = m_oCurrentMessages[i].AssetBundleName;
                if (!string.IsNullOrEmpty(sAssetBundleName))
                {
                    ZAssetBundleSystem.SetFetch(sAssetBundleName, false);
                }
            }
        }
        m_oCurrentMessages.Clear();

		GameConfig oGameConfig = GameConfig.Get;
		if(oGameConfig != null && oGameConfig.paramValueSets != null)
        {
	        foreach(KeyValuePair<string, string> kMessageConfig in oGameConfig.paramValueSets)
	        {
	            // The prefix includes the trailing space, so a key such as "DynamicMessage Spring"
	            // matches and "DynamicMessages" does not.
	            if (kMessageConfig.Key.StartsWith("DynamicMessage "))
	            {
					// ZMiniJSON.Decode casts decimals to floats.  We need doubles for precision.
		            Hashtable oMessageInfo = ZMiniJSON.Decode( kMessageConfig.Value, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble ) as Hashtable;
		            // A value whose decoded result isn't a Hashtable is skipped silently.
		            if (oMessageInfo != null)
		            {
		                TryAddMessage(oMessageInfo);
		            }
	            }
	        }
        }
    }

    /// <summary>
    /// Reads every field with a default and always appends a message, without validating it. A
    /// missing or unparsable date leaves DateTime.MinValue. ToUniversalTime treats a string without
    /// an offset as device local time and shifts it to UTC, so the stored dates are UTC.
    /// </summary>
    private void TryAddMessage(Hashtable oMessageInfo)
    {
        // ID
        string sUniqueID = oMessageInfo.ExtractValue("MessageID", string.Empty);

        // Show Date
        DateTime oStartDate;
        string sStartDate = oMessageInfo.ExtractValue("StartDate", string.Empty);
        if (!DateTime.TryParse(sStartDate, out oStartDate))
        {
        }
        oStartDate = oStartDate.ToUniversalTime();

		DateTime oEndDate;
        string sEndDate = oMessageInfo.ExtractValue("EndDate", string.Empty);
		if(!DateTime.TryParse(sEndDate, out oEndDate))
		{
		}
		oEndDate = oEndDate.ToUniversalTime();

        // Duration to show
        double fDurationToShowHours = oMessageInfo.ExtractValue("DurationToShowHours", 0.0);

        // Hard End Date
        DateTime oHardEndDate;
        string sHardEndDate = oMessageInfo.ExtractValue("HardEndDate", string.Empty);
        if (!DateTime.TryParse(sHardEndDate, out oHardEndDate))
        {
        }
        oHardEndDate = oHardEndDate.ToUniversalTime();

        // Use Local Time
        bool bUseLocalTime = oMessageInfo.ExtractValue<Hashtable, bool>("UseLocalTime", false);

        // Show frequency
        double fShowFrequencyHours = oMessageInfo.ExtractValue("ShowFrequencyHours", 0.0);

        // Total number
        int iTotalTimesToShow = oMessageInfo.ExtractValue("TotalNumberTimesShownMax", 0);

        // Notification vars
        bool bCreateLocalNotification = oMessageInfo.ExtractValue<Hashtable, bool>("CreateLocalNotification", false);
        // These values are stored in the message's LocalNotificationDelayHours and
        // LocalNotificationFrequencyHours fields.
        double fLocalNotificationDelay = oMessageInfo.ExtractValue<Hashtable, double>("LocalNotificationDelay", 0.0);
        double fLocalNotificationFrequency = oMessageInfo.ExtractValue<Hashtable, double>("LocalNotificationFrequency", 0.0);

        string sLocalNotificationMessage = string.Empty;
        // If the LocalNotificationMessage object is absent, the message stays null rather than
        // empty.
        if(!TryExtractText(oMessageInfo, "LocalNotificationMessage", out sLocalNotificationMessage))
        {
        }

        // Gifted Items
        ArrayList oGiftedItemsInfo = null;
        // The list gets one element per GiftedItems entry; TryGetGiftItemData returns null for a
        // rejected entry, so GiftedItems can contain null elements.
        List<Credit> oGiftedItems = new List<Credit>();
        {
            if (oMessageInfo.ContainsKey("GiftedItems"))
            {
                oGiftedItemsInfo = oMessageInfo["GiftedItems"] as ArrayList;
            }

            if (oGiftedItemsInfo != null)
            {
                // The foreach casts each array element to Hashtable, so a non-object element
                // throws InvalidCastException.
                foreach (Hashtable subdata in oGiftedItemsInfo)
                {
                    oGiftedItems.Add(TryGetGiftItemData(subdata));
                }
            }
        }

        // Prefab
        string sPrefabName = oMessageInfo.ExtractValue("PrefabName", string.Empty);

        ArrayList oPrefabStrings = null;
        // One replacement per PrefabStrings entry, in array order.
        List<PrefabStringReplacement> oPrefabStringReps = new List<PrefabStringReplacement>();
        {
            if (oMessageInfo.ContainsKey("PrefabStrings"))
            {
                oPrefabStrings = oMessageInfo["PrefabStrings"] as ArrayList;
            }

            if (oPrefabStrings != null)
            {
                foreach (Hashtable subdata in oPrefabStrings)
                {
                    oPrefabStringReps.Add( TryGetStringReplacementData(subdata) );
                }
            }
        }

        // Save it
        DynamicMessage oMessage = new DynamicMessage(sUniqueID, oStartDate, oEndDate, fDurationToShowHours, oHardEndDate, bUseLocalTime, fShowFrequencyHours, iTotalTimesToShow, 
            bCreateLocalNotification, fLocalNotificationDelay, fLocalNotificationFrequency, sLocalNotificationMessage, oGiftedItems, sPrefabName, oPrefabStringReps);
        m_oCurrentMessages.Add(oMessage);

        // Registered only after the message is added, so the next BuildMessages will find this
        // bundle and release it.
        string sAssetBundleName = oMessage.AssetBundleName;
        if (!string.IsNullOrEmpty(sAssetBundleName))
        {
            ZAssetBundleSystem.SetFetch(sAssetBundleName, true);
        }
    }

    /// <summary>
    /// Maps languageCode, or "en" when it is null, through zApplication.instance.languages; returns
    /// null when there is no mapping.
    /// </summary>
    private static string GetLanguageKey()
    {
		string sLanguageKey = null;
        zApplication.instance.languages.TryGetValue(zApplication.instance.languageCode ?? "en", out sLanguageKey);
		return sLanguageKey;
    }

    /// <summary>
    /// Expects sTextKey to hold an object keyed by language, such as {"English": "Hello"}. With
    /// language key "French", the first lookup fails, the key is not the default, and the English
    /// text is returned. Returns false only when the object is missing or neither entry exists.
    /// </summary>
    private static bool TryExtractText(Hashtable oHashtable, string sTextKey, out string sText)
    {
        sText = null;

        Hashtable oTextsHashtable;
        if (!oHashtable.TryExtractValue(sTextKey, out oTextsHashtable))
        {
            return false;
        }

        string sLanguageKey = GetLanguageKey();
        if (!oTextsHashtable.TryExtractValue(sLanguageKey, out sText))
        {
            // Skips a second lookup that would repeat the one that just failed.
            if (sLanguageKey == DEFAULT_LANGUAGE)
            {
                return false;
            }

            return oTextsHashtable.TryExtractValue(DEFAULT_LANGUAGE, out sText);
        }

        return true;
    }

    /// <summary>
    /// Passes the result of TryCreateGiftItem through unchanged, either a Credit or null.
    /// </summary>
    private Credit TryGetGiftItemData(Hashtable oDict)
    {
        Credit item = TryCreateGiftItem(oDict);
        if (item != null)
        {
            return item;
        }

        return null;
    }

    /// <summary>
    /// Rejects an entry with an empty gift ID, a quantity below 1, or no GiftMessage text in the
    /// current language or English. For example,
    /// {"gift":"coins","quantity":5,"GiftMessage":{"English":"Enjoy"}} gives Credit("coins", 5,
    /// "Enjoy", "Dynamic Message Gift").
    /// </summary>
    private Credit TryCreateGiftItem(Hashtable oDict)
    {
        string sItemID = oDict.ExtractValue("gift", string.Empty);
        int iQuantity = oDict.ExtractValue("quantity", 0);
        string sGiftMessgae = string.Empty;

        if (string.IsNullOrEmpty(sItemID))
        {
            return null;
        }

        if (iQuantity < 1)
        {
            return null; 
        }

        if (!TryExtractText(oDict, "GiftMessage", out sGiftMessgae))
        {
            return null;
        }

        var oGiftedItem = new Credit(sItemID, iQuantity, sGiftMessgae, "Dynamic Message Gift");

        return oGiftedItem;
    }

    /// <summary>
    /// Always returns a replacement, even when StringID is empty or NewString is missing.
    /// </summary>
    private PrefabStringReplacement TryGetStringReplacementData(Hashtable oDict)
    {
        string sStringID = oDict.ExtractValue("StringID", string.Empty);
        string sNewString = string.Empty;

        if(!TryExtractText(oDict, "NewString", out sNewString))
        {
        }

        return new PrefabStringReplacement(sStringID, sNewString);
    }

    /// <summary>
    /// The save data is a JSON array of per-message entries stored under "DynamicMessageSaveData"
    /// for both local and server storage. A message qualifies when the current time is inside its
    /// start/end window or before its hard end date. A message with a save entry is then checked
    /// against its show count and show frequency. A message with no entry is registered and
    /// returned immediately.
    /// </summary>
    public DynamicMessage GetFirstRelevantMessage()
    {
        if (m_oCurrentMessages.Count < 1)
        {
            return null;
        }

        ArrayList oSaveData = new ArrayList();
        string sSaveText = zCurrentUser.instance.getString("DynamicMessageSaveData", string.Empty, UserDataStore.LocalAndServer);
        if (!string.IsNullOrEmpty(sSaveText))
        {
            // ZMiniJSON.Decode casts decimals to floats.  We need doubles for precision.
            oSaveData = ZMiniJSON.Decode(sSaveText, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
        }

        foreach( var oMessage in m_oCurrentMessages )
        {
            var aIDs = new List<string>();

            // Each message starts from UTC now; a UseLocalTime message switches to
            // NetworkTime.localNow when that value is present.
            DateTime oNow = DateTime.UtcNow;

            // Are we ready to show it yet?
            {
                if (oMessage.UseLocalTime)
                {
                    if (NetworkTime.localNow != null)
                    {
                        oNow = (DateTime)NetworkTime.localNow;
                    }
                }

                // For UseLocalTime messages, the stored UTC dates are converted to local time so
                // they compare against local now.
                DateTime nStartDate = (oMessage.UseLocalTime) ? TimeZone.CurrentTimeZone.ToLocalTime(oMessage.StartDate) : oMessage.StartDate;
                DateTime nEndDate = (oMessage.UseLocalTime) ? TimeZone.CurrentTimeZone.ToLocalTime(oMessage.EndDate) : oMessage.EndDate;
                DateTime nHardEndDate = (oMessage.UseLocalTime) ? TimeZone.CurrentTimeZone.ToLocalTime(oMessage.HardEndDate) : oMessage.HardEndDate;
                // Both bounds are exclusive. Example: start 10:00, end 12:00, hard end 18:00, now
                // 14:00 gives bShowTime false and bStillRelevant true, so the message can show
                // only if its first sighting plus DurationToShowHours is after 14:00.
                bool bShowTime = (oNow > nStartDate && oNow < nEndDate);
                bool bStillRelevant = oNow < nHardEndDate;

                if (bShowTime || bStillRelevant)
                {
                    // Find message in save data
                    foreach (Hashtable oTable in oSaveData)
                    {
                        // Every save entry with a matching ID is examined, not only the first.
                        string sUniqueID = oTable.ExtractValue("MessageID", string.Empty);
                        if (sUniqueID == oMessage.UniqueID)
                        {
                            // We've seen this message before

                            string sFirstTimeSeen = oTable.ExtractValue("FirstTimeSeen", string.Empty);
                            DateTime oFirstTimeSeen;
                            // An empty FirstTimeSeen leaves DateTime.MinValue, so outside the
                            // start/end window the duration check fails.
                            if (!DateTime.TryParse(sFirstTimeSeen, out oFirstTimeSeen))
                            {
                            }
                            oFirstTimeSeen = (oMessage.UseLocalTime) ? TimeZone.CurrentTimeZone.ToLocalTime(oFirstTimeSeen) : oFirstTimeSeen;

                            if (bShowTime || (bStillRelevant && oNow < oFirstTimeSeen.AddHours(oMessage.DurationToShowHours)))
                            {
                                // We're still within hard time bounds or the scheduled time bounds

                                // Has it been shown too many times?
                                int iNumTimesSeen = oTable.ExtractValue("NumTimesSeen", 0);
                                // TotalNumberTimesShownMax defaults to 0, and with 0 a message
                                // that was seen before never repeats.
                                if (iNumTimesSeen < oMessage.TotalTimesToShow)
                                {
                                    // We still have more times to show this

                                    // Time to show it again?
                                    string sLastTimeSeen = oTable.ExtractValue("LastTimeSeen", string.Empty);
                                    DateTime oLastTimeSeen;
                                    if (!DateTime.TryParse(sLastTimeSeen, out oLastTimeSeen))
                                    {
                                    }
                                    oLastTimeSeen = (oMessage.UseLocalTime) ? TimeZone.CurrentTimeZone.ToLocalTime(oLastTimeSeen) : oLastTimeSeen;

                                    // Example: LastTimeSeen 09:00, ShowFrequencyHours 4, now
                                    // 13:30; 13:00 has passed, so the message is returned.
                                    if (oNow > oLastTimeSeen.AddHours(oMessage.ShowFrequencyHours))
                                    {
                                        return oMessage;
                                    }
                                }
                            }

                            // Marks the ID as already saved, so the block below does not add a
                            // duplicate entry even when this message isn't shown.
                            aIDs.Add(oMessage.UniqueID);
                        }
                    }

                    // Only the initial entry is written here; NumTimesSeen, FirstTimeSeen and
                    // LastTimeSeen are read by this method but never updated by it.
                    if( !aIDs.Contains( oMessage.UniqueID ) )
                    {
                        // We've never seen this message before and we're in the bounds
                        var oTable = new Hashtable
                        {
                            { "MessageID", oMessage.UniqueID },
                            { "NumTimesSeen", 0 },
                            { "FirstTimeSeen", string.Empty },
                            { "LastTimeSeen", string.Empty },
                            { "HasReceivedGifts", false }
                        };
                        oSaveData.Add(oTable);
                        // Save data is written only when encoding yields a non-empty string, and
                        // the message is returned either way.
                        sSaveText = ZMiniJSON.Encode(oSaveData, false);
                        if (!string.IsNullOrEmpty(sSaveText))
                        {
                            zCurrentUser.instance.setString("DynamicMessageSaveData", sSaveText, UserDataStore.LocalAndServer);
                        }

                        return oMessage;
                    }
                }
            }
        }

        return null;
    }

	/// <summary>
	/// Pairs an identifier for prefab text with its localized replacement, which may be null.
	/// </summary>
	public class PrefabStringReplacement
	{
		public string StringToChange;
		public string StringText;

		public PrefabStringReplacement( string sChangeText, string sStringText )
		{
			StringToChange = sChangeText;
			StringText = sStringText;
		}
	}

    /// <summary>
    /// Holds one parsed message; the dates are in UTC as produced by TryAddMessage.
    /// </summary>
    public class DynamicMessage
    {
        public string               UniqueID;
        public DateTime             StartDate;
        public DateTime             EndDate;
        public double               DurationToShowHours;
        public DateTime             HardEndDate;
        public bool                 UseLocalTime;
        public double               ShowFrequencyHours;
        public int                  TotalTimesToShow;
        public bool                 CreateLocalNotification;
        public double               LocalNotificationDelayHours;
        public double               LocalNotificationFrequencyHours;
        public string               LocalNotificationMessage;
        public List<Credit>         GiftedItems = new List<Credit>();
        public string               PrefabName;
		public List<PrefabStringReplacement> PrefabStrings = new List<PrefabStringReplacement>();

        public DynamicMessage
        (
            string sUniqueID,
            DateTime oStartDate,
            DateTime oEndDate,
            double fDurationToShowHours,
            DateTime oHardEndDate,
            bool bUseLocalTime,
            double fShowFrequencyHours,
            int iTotalTimesToShow,
            bool bCreateLocalNotification,
            double fLocalNotificationDelayHours,
            double fLocalNotificationFrequencyHours,
            string sLocalNotificationMessage,
            List<Credit> oGiftedItems,
            string sPrefabName,
			List<PrefabStringReplacement> oPrefabStrings
        )
        {
            UniqueID = sUniqueID;
            StartDate = oStartDate;
            EndDate = oEndDate;
            DurationToShowHours = fDurationToShowHours;
            HardEndDate = oHardEndDate;
            UseLocalTime = bUseLocalTime;
            ShowFrequencyHours = fShowFrequencyHours;
            TotalTimesToShow = iTotalTimesToShow;
            CreateLocalNotification = bCreateLocalNotification;
            LocalNotificationDelayHours = fLocalNotificationDelayHours;
            LocalNotificationFrequencyHours = fLocalNotificationFrequencyHours;
            LocalNotificationMessage = sLocalNotificationMessage;
            GiftedItems = oGiftedItems;
            PrefabName = sPrefabName;
            PrefabStrings = oPrefabStrings;
        }

        /// <summary>
        /// Example: "Promo/Banner" gives "Promo", and a name without '/' gives the whole name.
        /// Returns null when PrefabName is null or empty.
        /// </summary>
        public string AssetBundleName
        {
            get
            {
                if (!string.IsNullOrEmpty(PrefabName))
                {
                    string[] parts = PrefabName.Split(new char[] { '/' });
                    if (parts != null && parts.Length > 0)
                    {
                        return parts[0];
                    }
                }

                return null;
            }
        }
    }	
}
