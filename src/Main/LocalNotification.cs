/*
 * Schedules the configured local notifications on the device when the app is paused or quits. On
 * resume it credits the rewards of those that have already fired and cancels everything still
 * pending. Post runs each Notification's own Post, which filters it and works out its time, then
 * either schedules it at once through RenrobexPlugin or collects it for one stacked notification;
 * the results are saved under "PostedLocalNotifications". CreditAndClearAll reads that record
 * back, credits, cancels and clears m_bPosted so the next pause posts again. Both do nothing until
 * LocalLoad has run after the game config loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Prime31;

/// <summary>
/// Utility class for handling scheduled local notifications.
/// On pause or quit the configured notifications are scheduled on the device; when the app resumes
/// the notifications that fired in the meantime are credited with their rewards and all pending ones are cleared.
/// </summary>
public class zLocalNotification : MonoBehaviour
{
    /// <summary>
    /// Icon names passed to RenrobexPlugin for the keep-alive notification data and for every
    /// scheduled or stacked notification.
    /// </summary>
    public string m_SmallIcon;
    public string m_LargeIcon;

    /// <summary>
    /// Set in the inspector. List order matters, because each Notification.Post can block or
    /// exclude the entries posted after it in the same pass.
    /// </summary>
    public List<Notification> m_Notifications;

    /// <summary>
    /// A single id shared by the whole stacked notification, so CreditAndClearAll can cancel every
    /// stacked item with one call.
    /// </summary>
    private static int ANDROID_STACKED_NOTIFICATION_ID = 1234;
    /// <summary>
    /// Set by LocalLoad; until then Post and CreditAndClearAll return at once.
    /// </summary>
    private bool bLocalLoaded = false;
    private ZEventBank m_EventBank;
    /// <summary>
    /// True between a Post and the next CreditAndClearAll. It stops a quit that follows a pause
    /// from posting again, and it makes a repeated Post clear the earlier schedule first.
    /// </summary>
    private bool m_bPosted = false;
    private char[] m_comma = new char[] { ',' };
    /// <summary>
    /// Tag-to-override map rebuilt before each Post and read by Localize. It stays empty for any
    /// language other than English.
    /// </summary>
    private static Dictionary<string, string> m_HackNotificationTextOverrides = new Dictionary<string, string>();

    private static void DebugLog(string s)
    {
    }

    public static zLocalNotification instance { get; private set; }
    /// <summary>
    /// Reset on enable and on every resume; SessionStart notifications are timed from it.
    /// </summary>
    public DateTime sessionStart { get; private set; }

    /// <summary>
    /// Keep-alive data and the notification listener are set up here. LocalLoad is deferred until
    /// GameConfig has loaded, so crediting cannot run before the config exists.
    /// </summary>
    private void Start()
    {
        RenrobexPlugin.SetKeepAliveNotificationData(Localization.Get("#UI_GameTitle"), Localization.Get("#UI_GameTitlePlay"), m_SmallIcon, m_LargeIcon);

        GameConfig.ExecuteAfterLoad(LocalLoad);

        // Listen to all forms of notifications
        EtceteraAndroidManager.notificationReceivedEvent += OnAndroidNotificationReceievedEvent;
        EtceteraAndroid.checkForNotifications();

        // Covers a cold launch from a notification; a resume from the background is handled in
        // OnApplicationPauseEvent.
        CheckLaunchedFromLocalNotification();
    }

    private void OnEnable()
    {
        sessionStart = DateTime.Now;
        // The nested Notification.Post reads the icons and sessionStart through this static, so
        // the component must be enabled before any post.
        instance = this;

        m_EventBank = new ZEventBank
        (
              ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent)
            , ZEventBank.Listener<ApplicationQuitEvent>(OnApplicationQuitEvent)
        );
    }

    private void OnDisable()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
        }
    }

    private void OnApplicationQuitEvent(ApplicationQuitEvent e)
    {
        // Skips the post when a pause has already posted and nothing has been credited since.
        if (!m_bPosted)
        {
            HackBuildLocalizationOverrides();
            Post();
        }
    }

    private void OnApplicationPauseEvent(ApplicationPauseEvent e)
    {
        // Going to the background schedules notifications. Coming back restarts the session clock,
        // credits what fired while away, cancels the rest and then reports a launch from a
        // notification.
        if (e.pause)
        {
            HackBuildLocalizationOverrides();
            Post();
        }
        else
        {
            sessionStart = DateTime.Now;
            CreditAndClearAll();
            CheckLaunchedFromLocalNotification();
        }
    }

    private void CheckLaunchedFromLocalNotification()
    {
        string sData = RenrobexPlugin.getAndClearNotificationData();
        if (!String.IsNullOrEmpty(sData))
        {
            SendLaunchedFromAnalytics(sData);
        }
    }

    private void SendLaunchedFromAnalytics(string sData)
    {
        // Logs only that the app was launched from a notification; the payload is not included in
        // the event.
        Analytics.LogEventUP("Engagement", "LocalNotifications", null, "LaunchedFrom", null);
    }

    private void OnAndroidNotificationReceievedEvent(string data)
    {
        DebugLog("Android Notification Received: " + data);
    }

    // This handles one off hacks like A/B tests for the localized messages.
    // In principal we want to build a whole protocal for this to support AB testing but untill we are
    // confident that we want to do some extensive A/B tests on local messages this should be fine.
    private static void HackBuildLocalizationOverrides()
    {
        // Cleared first, so a language switch or a removed config entry leaves no overrides from
        // an earlier post.
        m_HackNotificationTextOverrides.Clear();

        string languageCode = zApplication.instance.languageCode;
        if (languageCode != "en") // only english has AB tests so far
        {
            return;
        }

        GameConfig cfg = GameConfig.Get;
        if (cfg != null && cfg.paramValueSets != null)
        {
            string abTestKey = "LocalNotificationTextOverridesABTest";
            string abTestValue = null;
            // A missing config key leaves the map empty, so Localize falls back to normal
            // localization.
            if (cfg.paramValueSets.TryGetValue(abTestKey, out abTestValue))
            {
                // The format of this string is:
                // #Notification_Tag1:#Override_Tag1,#Notification_Tag2:#Override_Tag2
                string[] pairs = abTestValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (pairs != null)
                {
                    foreach (string pairString in pairs)
                    {
                        // Example: "#A:#B,#C:#D" yields #A→#B and #C→#D. An entry such as "#E" or
                        // "#E:#F:#G" does not split into exactly two parts and is skipped.
                        string[] parts = pairString.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts != null && parts.Length == 2)
                        {
                            m_HackNotificationTextOverrides.Add(parts[0], parts[1]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Localize the notification text, preferring any A/B test override for the tag.
    /// </summary>
    public static string Localize(string sTag)
    {
        string sMessage = null;

        // On a hit the stored override string is returned as it is; only a miss goes through
        // Localization.Get.
        m_HackNotificationTextOverrides.TryGetValue(sTag, out sMessage);

        if (sMessage == null)
        {
            sMessage = Localization.Get(sTag);
        }

        return sMessage;
    }

    private void Post()
    {
        // Needs LocalLoad done, the Config loaded and a valid GameConfig. Otherwise nothing is
        // scheduled and m_bPosted stays unchanged.
        if (!bLocalLoaded || !Config.isLoaded || !GameConfig.isValid)
        {
            return;
        }

        if (m_bPosted)
        {
            // A second post with no resume in between first credits and cancels the previous
            // schedule, so notifications are not scheduled twice.
            CreditAndClearAll();
        }

        GameConfig cfg = GameConfig.Get;
        cfg.BuildAll();
        // Blocked ids are the comma-separated config list plus the one-time notifications already
        // used. Notification.Post also adds each posted notification's excluded ids to this set.
        HashSet<string> blocked = new HashSet<string>(Config.getValue<string>("NotificationsBlocked", String.Empty).Split(m_comma, StringSplitOptions.RemoveEmptyEntries));
        blocked.UnionWith(LocalSaveData.getString("LocalNotificationsUsed", String.Empty).Split(m_comma, StringSplitOptions.RemoveEmptyEntries));

        // These lists are populated by the call to Post on the Notification object
        List<string> saveData = new List<string>();
        List<ExclusionTime> exclusionTimes = new List<ExclusionTime>();
        List<StackedNotificationItem> stackedNotificationItems = new List<StackedNotificationItem>();

        m_Notifications.ForEach((n) =>
            {
                n.Post(blocked, saveData, exclusionTimes, stackedNotificationItems);
            });

        if (stackedNotificationItems.Count > 0)
        {
            // Sorted by delay, so index 0 is the first to fire and carries its own title.
            stackedNotificationItems.Sort((n1, n2) => { return (int)(n1.SecondsFromNow - n2.SecondsFromNow); });

            // Convert list of items into individual arrays to match the interface of RenrobexPlugin
            long[] delayArray = new long[stackedNotificationItems.Count];
            string[] titleArray = new string[stackedNotificationItems.Count];
            string[] messageArray = new string[stackedNotificationItems.Count];
            string[] tickerArray = new string[stackedNotificationItems.Count];
            string[] notificationDataArray = new string[stackedNotificationItems.Count];

            for (int i = 0; i < stackedNotificationItems.Count; i++)
            {
                delayArray[i] = stackedNotificationItems[i].SecondsFromNow;

                // First notification shows unique title, all subsequent show "New Notifications".
                if (i == 0)
                {
                    titleArray[i] = stackedNotificationItems[i].Title;
                }
                else
                {
                    string title = Localization.Get("#New_Messages");
                    // Later items get the "#New_Messages" text formatted with their position
                    // counted from one; for example, the third item (i = 2) gets 3.
                    titleArray[i] = String.Format(title, i + 1);
                }

                messageArray[i] = stackedNotificationItems[i].Message;
                tickerArray[i] = stackedNotificationItems[i].Ticker;
                notificationDataArray[i] = stackedNotificationItems[i].NotificationData;
            }

            RenrobexPlugin.scheduleStackedNotifications(delayArray, titleArray, messageArray, tickerArray, notificationDataArray, 
                instance.m_SmallIcon, instance.m_LargeIcon, ANDROID_STACKED_NOTIFICATION_ID);
        }

        // Each entry is "id,utcTime" for stacked items or "id,utcTime,androidId" otherwise, joined
        // with '|'. CreditAndClearAll parses this format, so both must change together.
        LocalSaveData.setString("PostedLocalNotifications", string.Join("|", saveData.ToArray()));
        DebugLog("Local Notifications Save: " + LocalSaveData.getString("PostedLocalNotifications", String.Empty));

        m_bPosted = true;
    }

    private void LocalLoad()
    {
        string sNotificationKey = "LocalNotifications";
        // Any notification ids stored as JSON object values under this PlayerPrefs key are
        // cancelled and the key is deleted, so they are cancelled only once.
        string sNotificationIDs = WelmeRa.PlayerPrefs.GetString(sNotificationKey);
        if (!string.IsNullOrEmpty(sNotificationIDs))
        {
            Hashtable table = ZMiniJSON.Decode(sNotificationIDs, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
            if (table != null)
            {
                foreach (DictionaryEntry entry in table)
                {
                    EtceteraAndroid.cancelNotification(zUser.getInt(entry.Value));
                }
            }

            WelmeRa.PlayerPrefs.DeleteKey(sNotificationKey);
        }

        // Marked loaded before crediting, because CreditAndClearAll returns early while
        // bLocalLoaded is false.
        bLocalLoaded = true;
        CreditAndClearAll();
    }

    private void CreditAndClearAll()
    {
        // Unlike Post, this does not require a valid GameConfig.
        if (!bLocalLoaded || !Config.isLoaded)
        {
            return;
        }

        HashSet<string> notificationsToBlock = new HashSet<string>();

        // If the app was in the background then go look up missed notifications and reward properly
        string sEvents = LocalSaveData.getString("PostedLocalNotifications", string.Empty);
        // An empty record splits into one empty string. That has fewer than two fields and is
        // skipped, so nothing is credited.
        string[] events = sEvents.Split('|');
        foreach (string e in events)
        {
            DebugLog("Notification from prior session: " + e);
            string[] sFields = e.Split(m_comma);
            if (sFields.Length >= 2)
            {
                DateTime date;
                // The time was saved in the universal "u" format ending in Z. TryParse converts it
                // to local time, so subtracting it from DateTime.Now compares like with like.
                if (DateTime.TryParse(sFields[1], out date))
                {
                    TimeSpan diff = DateTime.Now - date;
                    float hours = (float)diff.TotalHours;
                    // A positive difference means the scheduled time has passed, so the
                    // notification counts as fired. One still in the future is only cancelled
                    // below.
                    if (hours > 0.0f)
                    {
                        Notification notificaton = m_Notifications.Find((n) => { return n.m_ID == sFields[0]; });
                        if (notificaton != null)
                        {
                            DebugLog("Notification Fired: " + notificaton.m_ID + ", hours ago: " + hours);
                            Analytics.LogEventUP("Engagement", "LocalNotifications", notificaton.m_ID, "Fired", new SOList() { { "hours_ago", hours } });

                            bool rewardsSent = false;
                            // The first override set whose qualifications pass replaces the
                            // default rewards; m_Rewards are credited only when none qualifies.
                            foreach (QualifiedRewardSet reward in notificaton.m_OverrideRewards)
                            {
                                if (GameConfig.Get.qualifies(reward.m_Qualifications))
                                {
                                    zCrazyKitchenCredits.AddCredit(reward.m_Rewards, "LocalNotification_" + notificaton.m_ID);
                                    rewardsSent = true;
                                    break;
                                }
                            }

                            if (!rewardsSent)
                            {
                                zCrazyKitchenCredits.AddCredit(notificaton.m_Rewards, "LocalNotification_" + notificaton.m_ID);
                            }
                            // One-time notifications are recorded in "LocalNotificationsUsed".
                            // Post adds these to the blocked set, so they are not scheduled again.
                            if (notificaton.m_OneTimeOnly)
                            {
                                notificationsToBlock.Add(notificaton.m_ID);
                            }
                        }
                    }
                }

                int nAndroidID;
                // Only non-stacked entries carry a third field. They are cancelled in both plugins
                // whether or not they fired.
                if (sFields.Length > 2 && int.TryParse(sFields[2], out nAndroidID))
                {
                    EtceteraAndroid.cancelNotification(nAndroidID);
                    RenrobexPlugin.cancelNotification(nAndroidID);
                }
            }
        }

        // The stacked group is cancelled every time, since its entries carry no individual id.
        RenrobexPlugin.cancelNotification(ANDROID_STACKED_NOTIFICATION_ID);

        LocalSaveData.deleteKey("PostedLocalNotifications");

        if (notificationsToBlock.Count > 0)
        {
            // Merged with the ids already stored, so notifications used earlier stay blocked.
            notificationsToBlock.UnionWith(LocalSaveData.getString("LocalNotificationsUsed", String.Empty).Split(m_comma, StringSplitOptions.RemoveEmptyEntries));
            LocalSaveData.setString("LocalNotificationsUsed", string.Join(",", notificationsToBlock.ToArray<string>()));
            DebugLog("LocalNotificationsUsed updated: " + LocalSaveData.getString("LocalNotificationsUsed", string.Empty));
        }

        // Lets the next pause or quit post a fresh schedule.
        m_bPosted = false;
    }

    /// <summary>
    /// Consecutive pairs in the exclusion list form windows: the even index is the start and the
    /// following odd index is the end.
    /// </summary>
    public class ExclusionTime
    {
        public ExclusionTime(string id, DateTime time) { ID = id; Time = time; }
        public string ID { get; private set; }
        public DateTime Time { get; private set; }
    }

    public class StackedNotificationItem
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Ticker { get; set; }
        public string NotificationData { get; set; }
        /// <summary>
        /// Delay used both for the plugin call and for sorting the stack.
        /// </summary>
        public long SecondsFromNow { get; set; }
    }

    /// <summary>
    /// Rewards credited instead of the notification's default when GameConfig.qualifies accepts
    /// m_Qualifications.
    /// </summary>
    [Serializable]
    public class QualifiedRewardSet
    {
        public List<string> m_Qualifications;
        public LoginRewards.RewardSet m_Rewards;
    }

    [Serializable]
    public class Notification
    {
        public enum eEvent
        {
            SessionStart,   // relative to the start of the session
            SessionEnd,     // relative to the moment the app is left
            NextQuest,      // when the next quest becomes available
            NextDailyReward,// when the next daily reward becomes available
            LivesRefilled,  // when the player's lives are full again
            LastIAP,        // relative to the date of the last IAP
        }

        public string m_ID;
        public string m_Msg;
        public string m_TitleAndroid;      // android only
        public string m_TickerAndroid;     // android only
        public string m_ActionIOS;         // ios only
        public eEvent m_Event;
        /// <summary>
        /// Days added to the event's base time; negative values count as zero.
        /// </summary>
        public float m_AddDays;
        /// <summary>
        /// Minimum lead time in hours from now; values below 0.01 (36 seconds) are raised to it.
        /// </summary>
        public float m_MinHoursLater;
        public bool m_OneTimeOnly;
        /// <summary>
        /// Width in hours of the window around this notification's time; later notifications in the
        /// list that fall inside it are dropped.
        /// </summary>
        public float m_ExclusiveHours;
        /// <summary>
        /// Ids added to the blocked set once this notification is posted, so later entries in the
        /// list with these ids are skipped.
        /// </summary>
        public List<string> m_ExcludedIDs;
        public List<string> m_Qualifications;
        public LoginRewards.RewardSet m_Rewards;
        public List<QualifiedRewardSet> m_OverrideRewards;

        public void Post(HashSet<string> blocked, List<string> saveData, List<ExclusionTime> exclusionTimes, List<StackedNotificationItem> stackedNotificationItems)
        {
            // Checks run in order: blocked, not qualified, unusable rewards. Any failure skips
            // this notification without touching the shared lists.
            if (blocked.Contains(m_ID))
            {
                DebugLog(String.Format("Notification '{0}' not posted.  Reason: Blocked", m_ID));
                return;
            }

            if (!GameConfig.Get.qualifies(m_Qualifications))
            {
                DebugLog(String.Format("Notification '{0}' not posted.  Reason: Does not qualify", m_ID));
                return;
            }

            if (m_Rewards.unusable)
            {
                DebugLog(String.Format("Notification '{0}' not posted.  Reason: Rewards unusable", m_ID));
                return;
            }

            // MinValue stays only in the default case; AddDays and the soonest clamp below then
            // push it to the minimum lead time.
            DateTime when = DateTime.MinValue;

            switch (m_Event)
            {
                case eEvent.SessionStart:
                    when = instance.sessionStart;
                    break;

                case eEvent.SessionEnd:
                    when = DateTime.Now;
                    break;

                case eEvent.NextQuest:
                    {
                        // Each of these event types can be switched off through a local save flag
                        // that defaults to on.
                        if (!LocalSaveData.getBool("EnableLocalNotifications_NextQuest", true))
                        {
                            return;
                        }

                        // only send the notification once the player has reached a level with quests
                        bool sendNotification = false;
                        Game game = Game.Get;
                        if (game != null && game.progressTracking != null)
                        {
                            ProgressTracking.Level level = game.progressTracking.maxLevel;
                            if ((level != null) && level.levelInfo.hasQuests && level.mainPassed)
                            {
                                sendNotification = true;
                            }
                        }
                        if (!sendNotification)
                        {
                            return;
                        }

                        // schedule the notification
                        when = zFriendFlixUser.getQuestNextTime(zCurrentUser.instance);

                        if (when == DateTime.MinValue)
                        {
                            // players have no quests left, don't send any notifications
                            return;
                        }

                        if (when < DateTime.Now)
                        {
                            // since this is supposed to be in the future, then if the next time is in the past, assume the player hasn't played recently and will play shortly - skip notification
                            return;
                        }
                    }
                    break;

                case eEvent.NextDailyReward:
                    {
                        bool sendNotification = LocalSaveData.getBool("EnableLocalNotifications_NextDailyReward", true);
                        if (!sendNotification)
                        {
                            return;
                        }

                        // don't send the notification if it's not unlocked
                        LoginRewards login = LoginRewards.instance;
                        if (login == null || !login.dailyRewardsSurfaced)
                        {
                            return;
                        }

                        // schedule the notification
                        when = DateTime.Now + login.dailyRewardsTimeLeft;
                    }
                    break;

                case eEvent.LivesRefilled:
                    {
                        bool sendNotification = LocalSaveData.getBool("EnableLocalNotifications_LivesRefilled", true);
                        if (!sendNotification)
                        {
                            return;
                        }

                        // don't send the notification if the player still has lives
                        Game game = Game.Get;
                        if (game == null)
                        {
                            return;
                        }

                        ProgressTracking tracking = game.progressTracking;
                        if (tracking == null)
                        {
                            return;
                        }

                        ProgressTracking.Life life = tracking.life;
                        if ((life == null) || (life.lives > 0))
                        {
                            return;
                        }

                        // Reached only when lives are at zero. The UTC gap until full is added to
                        // local now, so the result is local time like the other cases.
                        when = DateTime.Now + (life.DateTimeFullUTC - DateTime.UtcNow);
                    }
                    break;

                case eEvent.LastIAP:
                    // Based on the saved date of the last purchase; no saved date means no
                    // notification.
                    when = LocalSaveData.getDate("IAPLastDate", DateTime.MinValue);
                    if (when == DateTime.MinValue)
                    {
                        return;
                    }
                    break;

                default:
                    break;
            }

            // Example: a SessionEnd notification with m_AddDays 1 and m_MinHoursLater 2 is
            // scheduled one day from now. With m_AddDays 0 it is raised to two hours from now.
            when = when.AddDays(Mathf.Max(0.0f, m_AddDays));

            DateTime soonest = DateTime.Now.AddHours(Mathf.Max(0.01f, m_MinHoursLater));
            if (when < soonest)
            {
                when = soonest;
            }

            // Each notification posted earlier with m_ExclusiveHours adds a start/end pair, and a
            // time strictly inside any window drops this one. Example: m_ExclusiveHours 10 at
            // 20:00 gives a window from 15:06 to 00:54 the next day.
            for (int i = 0; i < exclusionTimes.Count - 1; i += 2)
            {
                ExclusionTime start = exclusionTimes[i];
                ExclusionTime end = exclusionTimes[i + 1];
                if (when > start.Time && when < end.Time)
                {
                    DebugLog(string.Format("Excluded notification '{0}' due to collision with '{1}'", m_ID, start.ID));
                    return;
                }
            }

            DebugLog("Posted notification: " + m_ID + " at: " + when);
            // Added only after the exclusion check passes, so a dropped notification blocks
            // nothing.
            blocked.UnionWith(m_ExcludedIDs);

            if (m_ExclusiveHours > 0.0f)
            {
                exclusionTimes.Add(new ExclusionTime(m_ID, when.AddHours(-0.49f * m_ExclusiveHours)));
                exclusionTimes.Add(new ExclusionTime(m_ID, when.AddHours(0.49f * m_ExclusiveHours)));
            }

            // Saved in UTC with a Z suffix, which CreditAndClearAll parses back into local time.
            string saveable = when.ToUniversalTime().ToString("u");
            string sMsg = zLocalNotification.Localize(m_Msg);

            // Truncated to whole seconds; the clamp above keeps it at about 36 or more.
            long seconds = (long)((when - DateTime.Now).TotalSeconds);

            // The config flag chooses between one stacked notification, scheduled later by
            // zLocalNotification.Post, and a separate notification scheduled now.
            if (Config.getValue("StackAndroidLocalNotifications", false))
            {
                StackedNotificationItem item = new StackedNotificationItem();
                item.Title = Localize(m_TitleAndroid);
                item.Message = sMsg;
                item.Ticker = Localize(m_TickerAndroid);
                item.NotificationData = m_ID;
                item.SecondsFromNow = seconds;
                stackedNotificationItems.Add(item);

                // If we are stacking notifications, we don't need the notification ID since the stacked notification is cancelled as a whole.
                saveData.Add(m_ID + "," + saveable);
            }
            else
            {
                // The plugin returns an Android id, which is saved so CreditAndClearAll can cancel
                // this notification on its own.
                int nAndroidID = RenrobexPlugin.scheduleNotification(seconds, zLocalNotification.Localize(m_TitleAndroid), sMsg,
                                                        Localize(m_TickerAndroid), String.Empty, instance.m_SmallIcon, instance.m_LargeIcon, -1);
                saveData.Add(m_ID + "," + saveable + "," + nAndroidID);
            }
        }
    }
}
