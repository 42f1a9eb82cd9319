using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

#if UNITY_ANDROID && IS_ANDROID_ANALYTICS
using P31.AndroidAnalytics;
#endif

public class zUpsightWrapper : MonoBehaviour
{
    [System.Serializable]
    public class zUpsightData
    {
        public zApplication.BuildType m_Build;
        public string googleAPIKey;
        public string googleAppToken;
        public string googleAppSecret;
        public string googleGCMProjectNumber;
        public string iosAPIKey;
        public string iosAppToken;
        public string iosAppSecret;
        public string amazonAPIKey;
        public string otherPlatformAPIKey;
    }
    
    public bool m_TestMode;
    public List<zUpsightData> m_UpsightDataSets;
    
    string sAPIKey;
    string sUpsightCustomerID;
    
    List<AnalyticsEvent> m_QueuedEvents = new List<AnalyticsEvent>();
    protected string m_sLevel = null;
    private string m_sJsonBase = null;
    
    ZEventBank m_EventBank;
    
    protected Dictionary<string, object> m_UpsightDimensions = new Dictionary<string, object>();
    
    bool m_bInitialized = false;
    bool m_bOfflineOnly = false;
    bool m_bQueueEvents = false;
    
    HashSet<string> m_firstTimeEvents;
    
    List<string> subtypes = new List<string>{"st1", "st2", "st3"};
    
    protected virtual void OnEnable()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<AnalyticsEvent>(OnAnalyticsEvent),
            ZEventBank.Listener<ContentPlacementEvent>(OnContentPlacementEvent),
            ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent)
        );
    }
    
    protected virtual void OnDisable()
    {
        m_EventBank.RemoveAll();
    }
    
    void OnApplicationPauseEvent(ApplicationPauseEvent e)
    {
        if (m_bInitialized && !m_bOfflineOnly)
        {
            if (e.pause)
            {
                m_bQueueEvents = true;
                KontagentBinding.stopSession();
            }
            else
            {
                ZEventSystem.Raise(new ContentPlacementEvent("app_resume", ContentPlacementEvent.eActions.content));
                Upsight.requestAppOpen();
                KontagentBinding.startSession(sAPIKey, m_TestMode, sUpsightCustomerID);
                m_bQueueEvents = false;
                SendQueued();
            }
        }
    }
    
    void OnAnalyticsEvent(AnalyticsEvent e)
    {
        switch (e.action)
        {
        case AnalyticsEvent.eActions.init:
            Init(e);
            break;
        case AnalyticsEvent.eActions.sendQueued:
            SendQueued();
            break;
        case AnalyticsEvent.eActions.postEvent:
            if (!m_bInitialized || m_bQueueEvents) m_QueuedEvents.Add(e);
            else SendEvent(e);
            break;
        case AnalyticsEvent.eActions.setCustomerID:
            string sOldID = sUpsightCustomerID;
            BuildUpsightCustomerID();
            if (m_bInitialized && !m_bOfflineOnly && sOldID != sUpsightCustomerID)
            {
                KontagentBinding.stopSession();
                KontagentBinding.startSession(sAPIKey, m_TestMode, sUpsightCustomerID);
            }
            break;
        }
    }
    
    void Init(AnalyticsEvent ae)
    {
        zUpsightData dataSet = m_UpsightDataSets.FirstOrDefault(d => d.m_Build == zApplication.instance.buildType);
        m_bOfflineOnly = (dataSet == null);
        
        // Setup test mode override
        if (zApplication.instance.buildType == zApplication.BuildType.live) m_TestMode = false;
        else
        {
            DebugMenu.AddBool("Upsight/Override Test Mode", false);
            DebugMenu.AddBool("Upsight/Test Mode", false);
            if (DebugMenu.GetBool("Upsight/Override Test Mode", false)) m_TestMode = DebugMenu.GetBool("Upsight/Test Mode", false);
        }
        
        m_firstTimeEvents = new HashSet<string>(LocalSaveData.getString("FirstTimeEventsUP", string.Empty).Split(','));
        
        BuildUpsightCustomerID();
        if (!m_bOfflineOnly)
        {
            Upsight.init(dataSet.googleAppToken, dataSet.googleAppSecret, dataSet.googleGCMProjectNumber);
            sAPIKey = dataSet.googleAPIKey;
            KontagentBinding.startSession(sAPIKey, m_TestMode, sUpsightCustomerID);
            KontagentBinding.sendDeviceInformation(null);

            UpsightManager.unlockedRewardEvent += UnlockedReward;
            Upsight.requestAppOpen();
            Upsight.registerForPushNotifications();
        }
        m_bInitialized = true;
    }
    
    void UnlockedReward(UpsightReward reward)
    {
        zCrazyKitchenCredits.instance.AddCredit(new zCrazyKitchenCredits.Credit(reward.name, reward.quantity, "#Credit_Upsight", "UpsightReward"));
    }

    void BuildUpsightCustomerID()
    {
        // Build a decimal ID from the first 15 hexadecimal digits of the hashed customer ID
        string sTrimmedID = StringUtils.Md5Sum(Analytics.customerID);

        string sEditedID = sTrimmedID.Substring(0,15);

        ulong DecimalConversion = System.Convert.ToUInt64(sEditedID, 16);
        string sConvertedID = DecimalConversion.ToString();

        sUpsightCustomerID = sConvertedID;
    }

    string FixString(object obj)
    {
        string s = string.Empty + obj;
        if (string.IsNullOrEmpty(s)) return null;
        int iLength = Mathf.Min(31, s.Length);
        StringBuilder sb = new StringBuilder(iLength);
        for (int i = 0; i < iLength; i++)
        {
            char c = s[i];
            sb.Append(c);
            if ((c >= 'a') && (c <= 'z')) continue;
            if ((c >= 'A') && (c <= 'Z')) continue;
            if ((c >= '0') && (c <= '9')) continue;
            switch (c)
            {
            case '-':
            case '_':
                continue;
            }
            sb[i] = '_';
        }
        string sTrimmedID = sb.ToString();
        return sTrimmedID;
    }
    
    void SendQueued()
    {
        if (!m_bInitialized) return;
        foreach (var o in m_QueuedEvents)
        {
            SendEvent(o);
        }
        m_QueuedEvents.Clear();
    }
    
    void SendEvent(AnalyticsEvent e)
    {
        if (null == e.soList) return;
        
        string eventName = "null";
        Dictionary<string, string> tracking = new Dictionary<string, string>();
        
        var jsonString = new StringBuilder("{");
        foreach (var item in e.soList)
        {
            switch(item.Key)
            {
                case "n":
                    eventName = FixString(item.Value) ?? "null";
                    break;
                case "st1":
                case "st2":
                case "st3":
                    tracking[item.Key] = FixString(item.Value) ?? string.Empty;
                    break;
                case "v":
                    tracking[item.Key] = string.Empty + item.Value;
                    break;
                default:
                    BuildJSON(jsonString, item);
                    break;
            }
        }
        List<string> categoriesSubtypes = new List<string>();
		foreach(var st in subtypes)
		{
			string val;	
			tracking.TryGetValue(st, out val);
			categoriesSubtypes.Add(string.Empty + val);
		}
		categoriesSubtypes.Add(eventName); //name as subtype4
        if(categoriesSubtypes[1] == "FirstTime" || categoriesSubtypes[2] == "FirstTime")//category|subtype1|subtype2|EVENTname|attr1|attr2|attr3|v
        {
            string eventKey = string.Join(":", categoriesSubtypes.ToArray());
            if(!FirstTimeEventValid(eventKey))
                return;
        }
        tracking["l"] = m_sLevel; //attr3 set to level
        jsonString.Append(m_sJsonBase).Append('}');
        tracking["data"] = jsonString.ToString(); //attr2 = all event data attributes
        
        if (!m_bOfflineOnly)
        {
            KontagentBinding.customEvent(eventName, tracking);
            //track both revenue tracking (uses v (value) field) and in-app purchases
			string vCents;
			int iVal;
			if(categoriesSubtypes[0] == "IAP" && categoriesSubtypes[3].Contains("Completed") && tracking.TryGetValue("v", out vCents) && int.TryParse(vCents, out iVal))
			{
				tracking.Remove("v");
				KontagentBinding.revenueTracking(iVal, tracking);
				var productId = e.soList.firstMatchingValue("product_id") as string ?? "Invalid";
				var orderId = e.soList.firstMatchingValue("order_id") as string ?? "Invalid";
				var resolution = UpsightAndroidPurchaseResolution.UA_ANDROID_PURCHASE_UNKNOWN;
				switch(categoriesSubtypes[3])
				{
				case "Completed":
				case "CompletedAsync":
					resolution = UpsightAndroidPurchaseResolution.UA_ANDROID_PURCHASE_COMPLETED; break;
				case "Failed":
					resolution = UpsightAndroidPurchaseResolution.UA_ANDROID_PURCHASE_ERROR; break;
				case "Canceled":
					resolution = UpsightAndroidPurchaseResolution.UA_ANDROID_PURCHASE_CANCELED; break;
				}
				if(resolution != UpsightAndroidPurchaseResolution.UA_ANDROID_PURCHASE_UNKNOWN)
					Upsight.trackInAppPurchase(productId, 1, resolution, iVal / 100.0, orderId, IAPManager.instance.appStoreID);
			}
        }
    }
    
    public void SetBaseJSON(SOList soList)
    {
        StringBuilder jsonString = new StringBuilder();
        foreach (var item in soList)
        {
            BuildJSON(jsonString, item);
        }
        if (jsonString.Length > 0) jsonString.Length--;
        m_sJsonBase = jsonString.ToString();
    }

    void BuildJSON(StringBuilder sb, KeyValuePair<string, object> kv)
    {
        if (kv.Key == null || kv.Value == null) return;
        
        string fixedKey = FixKey(kv.Key);
        sb.Append('"').Append(fixedKey).Append("\":");
        
        System.Collections.IEnumerable collection = kv.Value as System.Collections.IEnumerable;
        if (null != collection && !(kv.Value is string))
        {
            // Convert array/list to a quoted comma separated list
            sb.Append('\"');
            int iCount = 0;
            foreach (var o in collection)
            {
                AddTypeNQ(sb, o);
                ++iCount;
            }
            if (iCount > 0) --sb.Length; // trim last comma
            sb.Append("\",");
        }
        else
        {
            AddType(sb, kv.Value);
        }
    }
    
    string FixKey(string sKey)
    {
        int iLength = Mathf.Min(31, sKey.Length);
        StringBuilder sb = new StringBuilder(iLength);
        for (int i = 0; i < iLength; i++)
        {
            char c = char.ToLower(sKey[i]);
            sb.Append(c);
            if ((c >= 'a') && (c <= 'z')) continue;
            if (sb.Length == 1) sb.Length = 0; // leading char can only letters
            else
            {
                if ((c >= '0') && (c <= '9')) continue;
                sb[sb.Length - 1] = '_';
            }
        }
        return sb.ToString();
        
    }
    
    void AddType(StringBuilder sb, object o)
    {
        if (o.GetType() == typeof(string))
            StringUtils.JSONCleanAppend(sb.Append('"'), o.ToString()).Append("\",");
        else AddTypeNQ(sb, o);
    }
    
    void AddTypeNQ(StringBuilder sb, object o)
    {
        if (o.GetType() == typeof(bool))
            sb.Append( ((bool)o) ? "1," : "0,");
        else if (o.GetType() == typeof(float))
            sb.Append( ((float)o).ToString("F")).Append(',');
        else StringUtils.JSONCleanAppend(sb, o.ToString()).Append(',');
    }

    bool FirstTimeEventValid(string sEvent)
    {
        if (null == m_firstTimeEvents || m_firstTimeEvents.Contains(sEvent))
            return false;
        m_firstTimeEvents.Add(sEvent);
        string sOldEvents = LocalSaveData.getString("FirstTimeEventsUP", string.Empty);
        if (string.IsNullOrEmpty(sOldEvents)) sOldEvents = sEvent;
        else sOldEvents += ","+sEvent;
        LocalSaveData.setString("FirstTimeEventsUP", sOldEvents);
        return true;
    }

    void OnContentPlacementEvent(ContentPlacementEvent e)
    {
        if (m_bOfflineOnly || !m_bInitialized) return;
        switch (e.action)
        {
        case ContentPlacementEvent.eActions.content:
            Upsight.sendContentRequest(e.placement, false, true, m_UpsightDimensions);
            break;
        case ContentPlacementEvent.eActions.preload:
            Upsight.preloadContentRequest(e.placement, m_UpsightDimensions);
            break;
        }
    }
}
