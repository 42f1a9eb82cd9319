/*
 * Reports install, daily visit, level-up, tutorial and purchase events to an attribution endpoint
 * as GET requests with query strings. Public event calls turn a dictionary into a URL and queue
 * it. SendEventsCR, started by Init, sends the install event once and a daily visit event when a
 * day has passed. It then sends queued URLs one at a time, retrying each until it succeeds. Init
 * runs only after the config has loaded with the client enabled and a live build type has been
 * announced, in either order. The queue is written to local save data on pause or quit and read
 * back on resume.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;

/// <summary>
/// Web client that reports installs, daily visits, level ups, tutorial completion and purchases
/// to the Nanigans attribution service.
/// </summary>
public class zNanigansWebClient : MonoBehaviour
{
    /// <summary>
    /// Sent as app_id in the common prefix of every request.
    /// </summary>
    public string m_ApplicationID;

    // All event recording and publishing happens on the main thread unless we specify otherwise, so event bank can live on main thread also
    private ZEventBank m_EventBank;
    /// <summary>
    /// Customer ID as reported by analytics.
    /// </summary>
    private string m_sCustomerID;

    #region constants
    /// <summary>
    /// Events offered while the queue already holds this many are dropped by AddEvent.
    /// </summary>
    const int MAX_QUEUED_EVENTS = 50;
    /// <summary>
    /// When the environment variable is set, it replaces the default endpoint.
    /// </summary>
    static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("NANIGANS_URL") ?? "http://127.0.0.1/mobile.php";
    /// <summary>
    /// Local save flag that limits the install event to one successful send for this save data.
    /// </summary>
    const string APP_LAUNCHED_EVENT_SENT_KEY = "zNanigans_AppLaunchedEventSentKey";
    const string LAST_DAU_EVENT_SENT_KEY = "zNanigans_LastDAUEventSentSaveKey";
    const string ADVERTISING_ID_KEY = "nan_advert";
    const int ADVERTISING_ID_REFRESH_SECONDS = 600; // 10 minutes
    #endregion
    #region mutable state
    /// <summary>
    /// URLs waiting to be sent, oldest first. Each is built when queued, so it keeps whatever
    /// advertising id was known at that time.
    /// </summary>
    List<string> m_PendingEvents = new List<string>();
    bool m_bLocalLoaded;
    bool m_bHasBuildType;
    zApplication.BuildType m_eBuildType;
    /// <summary>
    /// Loaded from save data by LoadEvents; the next visit event is sent a day after this network
    /// time.
    /// </summary>
    DateTime m_LastDAUEventSent = DateTime.MinValue;
    string m_AdvertisingID;
    string m_sCommonUrlPrefix;
    /// <summary>
    /// Starts true and is set again on each pause, so the advertising id is fetched at startup and
    /// after every resume.
    /// </summary>
    bool m_bShouldObtainAdvertisingID = true;
    DateTime m_ObtainedAdvertisingIDTime = DateTime.MinValue;
    #endregion


    #region singletons
    public static zNanigansWebClient instance { get; private set; }
    #endregion
    #region properties
    /// <summary>
    /// Gates every public call and pause handling. It is cleared if no advertising id can be
    /// obtained, which also ends the sending loop.
    /// </summary>
    private bool Initialized { get; set; }
    #endregion
    #region public functions
    /// <summary>
    /// Events raised before Init, or after the advertising id failed, are ignored. user_id is added
    /// only once analytics has supplied a customer id.
    /// </summary>
    public void LevelUp()
    {
        if (Initialized)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>{
                { "type", "user" },
                { "name", "levelup" }
            };

            if (m_sCustomerID != null)
            {
                dict.Add("user_id", m_sCustomerID);
            }

            AddEvent(dict);
        }
    }
    public void Tutorial()
    {
        if (Initialized)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>{
                { "type", "user" },
                { "name", "tutorial" }
            };

            if (m_sCustomerID != null)
            {
                dict.Add("user_id", m_sCustomerID);
            }

            AddEvent(dict);
        }
    }
    public void Purchase(string sSku, int nQuantity, float fValue, string sUniqueID, string sCurrency)
    {
        if (Initialized)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>{
                { "type", "purchase" },
                { "name", "main" },
                { "sku", sSku },
                { "qty", nQuantity },
                { "value", fValue },
                { "currency", sCurrency }
            };

            if (m_sCustomerID != null)
            {
                dict.Add("user_id", m_sCustomerID);
            }

            // The unique purchase id is included only when non-empty.
            if (!string.IsNullOrEmpty(sUniqueID))
            {
                dict.Add("unique", sUniqueID);
            }

            AddEvent(dict);
        }
    }
    #endregion
    #region unity event handlers
    void Awake()
    {
        instance = this;

        m_EventBank = new ZEventBank
        (
              ZEventBank.Listener<zApplication.BuildTypeEvent>(OnBuildTypeEvent)
            , ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent)
            , ZEventBank.Listener<ApplicationQuitEvent>(OnApplicationQuitEvent)
            
            , ZEventBank.Listener<AnalyticsEvent>(OnAnalyticsEvent)
        );

        // The config may load before or after the build type event; LocalLoad and OnBuildTypeEvent
        // each call Init once the other has happened.
        GameConfig.ExecuteAfterLoad(LocalLoad);
    }

    void OnDestroy()
    {
        m_EventBank.RemoveAll();
        m_EventBank = null;
    }

    private void OnBuildTypeEvent(zApplication.BuildTypeEvent e)
    {
        m_bHasBuildType = true;
        m_eBuildType = e.buildType;

        if (m_bLocalLoaded && IsEnabledForBuildType(e.buildType))
        {
            Init();
        }
    }

    private void OnApplicationPauseEvent(ApplicationPauseEvent e)
    {
        if (Initialized)
        {
            if (e.pause)
            {
                // On pause the queue moves to save data, and the advertising id is fetched again
                // after resuming.
                SaveEvents();
                m_bShouldObtainAdvertisingID = true;
            }
            else
            {
                // LoadEvents appends the saved URLs to whatever is still queued.
                LoadEvents();
            }
        }
    }

    private void OnApplicationQuitEvent(ApplicationQuitEvent e)
    {
        if (Initialized)
        {
            SaveEvents();
        }
    }

    private void OnAnalyticsEvent(AnalyticsEvent e)
    {
        if (e.action == AnalyticsEvent.eActions.setCustomerID)
        {
            // Only the setCustomerID action matters; events queued after it carry the new id.
            m_sCustomerID = Analytics.customerID;
        }
    }
    #endregion
    #region initialization
    void LocalLoad()
    {
        // When the client is disabled in config, m_bLocalLoaded stays false and Init never runs.
        if (Config.getValue<bool>("EnableNanigansClient", true))
        {
            m_bLocalLoaded = true;

            if (m_bHasBuildType && IsEnabledForBuildType(m_eBuildType))
            {
                Init();
            }
        }
    }

    private bool IsEnabledForBuildType(zApplication.BuildType eType)
    {
    return eType == zApplication.BuildType.live;
    }

    void Init()
    {
        Initialized = true;
        LoadEvents();
        StartCoroutine(SendEventsCR());
    }
    #endregion
    #region URL construction
    private string CreateAppLaunchURL()
    {
        Dictionary<string, object> dict = new Dictionary<string, object> {
            { "type", "install" },
            { "name", "main" }
        };

        return CreateURL(dict);
    }

    private string CreateDauURL()
    {
        Dictionary<string, object> dict = new Dictionary<string, object> {
            { "type", "visit" },
            { "name", "dau" },
            { "user_id", m_sCustomerID }
        };

        return CreateURL(dict);
    }

    private string GetCommonUrlPrefix()
    {
        if (m_sCommonUrlPrefix == null)
        {
            // Built once and cached; later changes to FB.AppId or m_ApplicationID do not reach it.
            m_sCommonUrlPrefix = BASE_URL + "?fb_app_id=" + FB.AppId + "&app_id=" + m_ApplicationID;
        }

        return m_sCommonUrlPrefix;
    }

    private string CreateURL(Dictionary<string, object> oDict)
    {
        StringBuilder sb = new StringBuilder(GetCommonUrlPrefix());
        if (!string.IsNullOrEmpty(m_AdvertisingID))
        {
            // The advertising id is added only when one is known.
            sb.Append("&"); sb.Append(ADVERTISING_ID_KEY); sb.Append("="); sb.Append(m_AdvertisingID);
        }
        foreach (KeyValuePair<string, object> pair in oDict)
        {
            sb.Append("&");
            sb.Append(pair.Key);
            sb.Append("=");
            // Values are URL-escaped from their ToString form; keys are appended as given.
            sb.Append(WWW.EscapeURL(pair.Value.ToString()));
        }
        return sb.ToString();
    }
    #endregion
    #region web requests
    private IEnumerator SendEventsCR()
    {
        while (true)
        {
            // Each pass runs once per frame and does nothing while offline or before the Facebook
            // app id is available.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
                continue;
            }

            if (FB.AppId == null)
            {
                yield return null;
                continue;
            }

            // Example: an id obtained at 12:00 is fetched again on the first pass after 12:10.
            if(m_ObtainedAdvertisingIDTime.AddSeconds(ADVERTISING_ID_REFRESH_SECONDS) < System.DateTime.Now)
            {
                m_bShouldObtainAdvertisingID = true;
            }

            if(m_bShouldObtainAdvertisingID || string.IsNullOrEmpty(m_AdvertisingID))
            {
                m_bShouldObtainAdvertisingID = false;
                yield return StartCoroutine(ObtainAdvertisingID());
                // With no advertising id (limited ad tracking or no Play services), the client is
                // disabled and this loop stops; queued events stay unsent.
                if(string.IsNullOrEmpty(m_AdvertisingID))
                {
                    Initialized = false;
                    yield break;
                }

                m_ObtainedAdvertisingIDTime = System.DateTime.Now;
            }

            if (!LocalSaveData.getBool(APP_LAUNCHED_EVENT_SENT_KEY, false))
            {
                string sAppLaunchedURL = CreateAppLaunchURL();
                yield return StartCoroutine(TrySendEvent(sAppLaunchedURL));
                // The flag is set after TrySendEvent returns, and it returns only once a request
                // has succeeded.
                LocalSaveData.setBool(APP_LAUNCHED_EVENT_SENT_KEY, true);
                LocalSaveData.save();
            }

            if (m_sCustomerID != null)
            {
                if (NetworkTime.now.HasValue)
                {
                    // Example: if the last visit was sent at 09:00 network time, the next goes out
                    // on the first pass after 09:00 the following day. The stored time is taken
                    // after the send when available.
                    if (NetworkTime.now.Value > m_LastDAUEventSent.AddDays(1.0))
                    {
                        DateTime oSentTime = NetworkTime.now.Value;
                        string sDauURL = CreateDauURL();
                        yield return StartCoroutine(TrySendEvent(sDauURL));
                        if (NetworkTime.now.HasValue)
                        {
                            oSentTime = NetworkTime.now.Value;
                        }
                        m_LastDAUEventSent = oSentTime;
                        LocalSaveData.setString(LAST_DAU_EVENT_SENT_KEY, NetworkTime.DateTimeToString(m_LastDAUEventSent));
                        LocalSaveData.save();
                    }
                }
            }

            string sURL = null;
            lock (this)
            {
                // Only the oldest URL is sent per pass. It stays in the queue during the send, so
                // a pause can still save it.
                if (m_PendingEvents.Count > 0)
                {
                    sURL = m_PendingEvents[0];
                }
            }

            if (sURL != null)
            {
                yield return StartCoroutine(TrySendEvent(sURL));
                lock (this)
                {
                    if (m_PendingEvents.Count > 0)
                    {
                        // Removed only after a successful send; Remove drops the first string
                        // equal to the one sent.
                        m_PendingEvents.Remove(sURL);
                    }
                }
            }

            yield return null;
        }
    }

    private IEnumerator TrySendEvent(string sURL)
    {
        int nAttemptCount = 0;
        int nRetryWait = 0;

        while (true)
        {
            ++nAttemptCount;
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
            }

            WWW oWWW = new WWW(sURL);
            yield return oWWW;

            if (string.IsNullOrEmpty(oWWW.error))
            {
                break;
            }

            // Waits grow to 10, 20 and 30 seconds, then stay at 30 between failed attempts; there
            // is no attempt limit.
            nRetryWait += 10;
            if (nRetryWait > 30)
            {
                nRetryWait = 30;
            }
            yield return new WaitForSeconds(nRetryWait);
        }
    }
    #endregion
    #region event queueing
    private bool AddEvent(Dictionary<string, object> oDict)
    {
        lock (this)
        {
            // When the queue is full, the URL is not built and the method returns false.
            if (m_PendingEvents.Count < MAX_QUEUED_EVENTS)
            {
                string sURL = CreateURL(oDict);
                m_PendingEvents.Add(sURL);
                return true;
            }

            return false;
        }
    }

    private string GetEventNameKey(int i)
    {
        // Zero-padded to four digits; for example, index 7 gives "zNanigansWebClientEvent0007".
        return "zNanigansWebClientEvent" + i.ToString("D4");
    }

    private void LoadEvents()
    {
        lock (this)
        {
            try
            {
                // The visit time is restored here too, so a resume also reloads when the last
                // visit event went out.
                m_LastDAUEventSent = NetworkTime.ParseDateTime(LocalSaveData.getString(LAST_DAU_EVENT_SENT_KEY, string.Empty), DateTime.MinValue, false);
                int i = 0;
                // Reads consecutive keys from index 0 until one is missing or empty, deleting each
                // so the same events are not loaded twice.
                while (true)
                {
                    string sEventKey = GetEventNameKey(i);
                    string sURL = null;
                    if (LocalSaveData.hasKey(sEventKey))
                    {
                        sURL = LocalSaveData.getString(sEventKey, string.Empty);
                    }

                    if (string.IsNullOrEmpty(sURL))
                    {
                        break;
                    }

                    LocalSaveData.deleteKey(sEventKey);
                    m_PendingEvents.Add(sURL);
                    ++i;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    private void SaveEvents()
    {
        lock (this)
        {
            // Written to keys from index 0, the same sequence LoadEvents reads back. The list is
            // then cleared, so queued sending resumes only after LoadEvents.
            for (int i = 0; i < m_PendingEvents.Count; ++i)
            {
                string sEventKey = GetEventNameKey(i);
                string sEventData = m_PendingEvents[i];
                LocalSaveData.setString(sEventKey, sEventData);
            }
            if(m_PendingEvents.Count > 0)
            {
                LocalSaveData.save();
            }
            m_PendingEvents.Clear();
        }
    }
    #endregion
    #region advertising id
    private IEnumerator ObtainAdvertisingID()
    {
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
                continue;
            }

            bool bFinished = false;
            ZGooglePlayAdvertisingIdClient.Info oInfo = null;
            // The callback sets bFinished, and the loop below waits frame by frame for it.
            ZGooglePlayAdvertisingIdClient.GetAdvertisingId((info) =>
            {
                oInfo = info;
                bFinished = true;
            });
            while (!bFinished)
            {
                yield return null;
            }

            // An invalid result is retried after 30 seconds. A valid one ends the coroutine,
            // leaving the id null when ad tracking is limited or Play services are missing.
            if (oInfo.IsValid)
            {
                if (oInfo.IsGooglePlayServicesAvailable)
                {
                    if (oInfo.IsLimitAdTrackingEnabled)
                    {
                        m_AdvertisingID = null;
                    }
                    else
                    {
                        m_AdvertisingID = oInfo.AdvertisingId;
                    }
                }
                else
                {
                    m_AdvertisingID = null;
                }
                yield break;
            }

            yield return new WaitForSeconds(30);
        }
    }
    #endregion
    #region debug
    [System.Diagnostics.Conditional("ZNANIGANS_WEB_CLIENT_DEBUG_ON")]
    static private void DebugLog(string sLog)
    {
    }
    #endregion
}
