/*
 * Acts as the app-wide singleton MonoBehaviour that starts the game once GameConfig has loaded.
 * Awake registers the instance and a thread error handler, then LocalLoad runs version migrations,
 * picks a language and fonts, counts launches, sets device capability flags and adds debug menu
 * items. Static properties expose the cached device ID, the parsed version number and per-frame
 * timing that Update refreshes. Lifecycle callbacks raise pause and quit events around PlayerPrefs
 * flushes, while save errors and game corruption are turned into dialogs from Update, and the
 * build type is decided when an IAPHasStoreInfoEvent arrives.
 */
using MiniJSON;

using P31.ThreadSafe;

using Prime31;

using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

public class zApplication : MonoBehaviour
{
  /// <summary>
  /// Theme constants for Android alert dialogs; LocalLoad passes THEME_HOLO_LIGHT to
  /// EtceteraAndroid.setAlertDialogTheme.
  /// </summary>
  public const int THEME_HOLO_DARK = 0x00000002;
  public const int THEME_HOLO_LIGHT = 0x00000003;

	/// <summary>
	/// Used by LocalLoad when no entry in m_LanguageAssociations lists the current system language.
	/// </summary>
	private static readonly string DEFAULT_LANGUAGE_CODE = "en";

	/// <summary>
	/// Assigned in Awake; static callers such as the debug menu actions and BuildTypeEvent read
	/// through it, so they need Awake to have run first.
	/// </summary>
	public static zApplication instance { get; set; }

  /// <summary>
  /// Null means not yet computed; deviceID fills it on first read and returns the cached value
  /// afterwards.
  /// </summary>
  private static string ms_sCachedDeviceID = null;

  public static bool IsQuitting { get; private set; }

  public static float AppTime { get; private set; }

  public static float FrameTime { get; private set; }

  public static float FrameRate { get; private set; }

  public static bool IsHalfResScreen { get; set; }

  public static bool ms_bPlayerPrefsBootFlow = false;

  /// <summary>
  /// The Android ID is preferred; an empty result or one fixed value falls back to an ID that
  /// WelmeRa.PlayerPrefs generates or reloads, so callers always get a non-empty string from one of
  /// the two sources.
  /// </summary>
  public static string deviceID
  {
    get
    {
      if (ms_sCachedDeviceID == null)
      {
        ms_sCachedDeviceID = RenrobexPlugin.GetAndroidID();
        if (string.IsNullOrEmpty(ms_sCachedDeviceID) || ms_sCachedDeviceID == "9774d56d682e549c")
        {
          ms_sCachedDeviceID = WelmeRa.PlayerPrefs.GetOrGenerateUniqueUserID();
        }
      }

      return ms_sCachedDeviceID;
    }
  }

  /// <summary>
  /// Starts true in Awake and then mirrors the last OnApplicationFocus argument.
  /// </summary>
  public bool m_bFocusStatus { get; private set; }

  /// <summary>
  /// Holds whatever code was last passed to setupLanguage, even one that is not a key of languages.
  /// </summary>
  public string languageCode { get; private set; }

	public string m_AppStoreLink = string.Empty;

  public string m_iTunesAppStoreId = string.Empty;

	public UIFont m_FontDefault;

  public UIFont m_FontItalic;

  public UIFont m_FontLuckiestGuy;

	/// <summary>
	/// Serializable so the list can be filled in the Inspector; each entry maps one language code
	/// to every SystemLanguage value that should select it.
	/// </summary>
	[Serializable]
	public class LanguageAssociations
	{
		public string m_Code;

		public SystemLanguage[] m_Languages;
	}

  /// <summary>
  /// Set by ShowSaveGameError and consumed by ShowErrorDialogs on the next Update; the disk-full
  /// flag only chooses which dialog text is shown.
  /// </summary>
  private static bool ms_bSaveGameError = false;
  private static bool ms_bSaveGameDiskFull = false;

  private static bool ms_bDiskFull = false;

	public List<LanguageAssociations> m_LanguageAssociations;

  /// <summary>
  /// Zero doubles as the not-yet-parsed marker, so a version string that parses to exactly 0 is
  /// parsed again on every read.
  /// </summary>
  private static double m_fVersion = 0.0;
  public static double versionNumber
  {
    get
    {
      // An unparsable version string yields 9999.9, which OnIAPHasStoreInfoEvent treats as a test
      // build because it is above 100.
      if (m_fVersion == 0)
      {
        string sVersion = zApplication.getVersion();
        m_fVersion = zApplication.ConvertVersionNumber(sVersion, 9999.9);
      }

      return m_fVersion;
    }
    private set { m_fVersion = value; }
  }

  static public string getVersion()
  {
    return TrackedBundleVersion.version;
  }

  /// <summary>
  /// Keys are the language codes used by setupLanguage and m_LanguageAssociations; values are the
  /// names assigned to Localization.language.
  /// </summary>
  public readonly Dictionary<string, string> languages = new Dictionary<string, string>()
  {
    {"en", "English"},
    {"fr", "French"},
    {"de", "German"},
    {"it", "Italian"},
    {"ja", "Japanese"},
    {"ko", "Korean"},
    {"es", "Spanish"},
    {"zh-Hans", "Simplified_Chinese"},
    {"zh-Hant", "Traditional_Chinese"},
    {"nl", "Dutch"},
    {"pt", "Portuguese"}
  };

  /// <summary>
  /// Frame counter and the realtime of the last frame that had a positive delta, both advanced only
  /// by UpdateFrameTime.
  /// </summary>
  private static int ms_nFrame = 0;
  private static float ms_fLastTime = 0f;

  //- MonoBehaviours -

  private ZEventBank m_EventBank;

  /// <summary>
  /// The bank holds the IAP store-info listener while the component is enabled; OnDisable removes
  /// it, so a disabled instance never updates buildType.
  /// </summary>
  private void OnEnable()
  {
    m_EventBank = new ZEventBank(
      ZEventBank.Listener<IAPHasStoreInfoEvent>(OnIAPHasStoreInfoEvent));
  }

  private void OnDisable()
  {
    m_EventBank.RemoveAll();
  }
 
	private void Awake()
	{
		instance = this;

    // Thread errors are recorded through HandleThreadError and only the first message is kept
    // until the next Update clears it.
    ErrorHandler.ThreadHandlers += HandleThreadError;

    m_bFocusStatus = true;
        
    // Setup is deferred until GameConfig has loaded, because DeviceSetup reads Config thresholds
    // during LocalLoad.
    GameConfig.ExecuteAfterLoad(LocalLoad);
	}
    
  private void LocalLoad()
  {
    DontDestroyOnLoad(this.gameObject);

    // PlayerPrefs is told about the launch before AppVersionCheck, which reads, copies and removes
    // PlayerPrefs keys.
    WelmeRa.PlayerPrefs.onAppLaunched();

    AppVersionCheck();

    string sLanguageCode = null;
    // Every association is checked without stopping early, so if several list the system language,
    // the last one in the list wins.
    foreach (LanguageAssociations la in m_LanguageAssociations)
    {
      if (Array.IndexOf(la.m_Languages, Application.systemLanguage) > -1)
      {
        sLanguageCode = la.m_Code;
      }
    }

    setupLanguage(sLanguageCode != null ? sLanguageCode : DEFAULT_LANGUAGE_CODE);

    // Increments the stored launch count that appLaunchedCount reads back.
    LocalSaveData.addInt("AppLaunchedCount", 1);

    ZEventSystem.Raise(new ApplicationLaunchedEvent());

    // DeviceSetup runs before AddDebugMenuItems so the low-memory toggle starts from the computed
    // value.
    DeviceSetup();

    // Setup GameMetaPlatform
    GameMetaPlatform.instance.Setup();

    // Setup Alert Dialog theme
    EtceteraAndroid.setAlertDialogTheme(THEME_HOLO_LIGHT);

    AddDebugMenuItems();
  }

  /// <summary>
  /// Debug entries with a null action only display information such as the device ID, model, OS,
  /// pointer size and memory.
  /// </summary>
  private static void AddDebugMenuItems()
  {
    DebugMenu.AddAction("Localization/English", (int n) => { instance.setupLanguage("en"); }, null);
    DebugMenu.AddAction("Localization/French", (int n) => { instance.setupLanguage("fr"); }, null);
    DebugMenu.AddAction("Localization/German", (int n) => { instance.setupLanguage("de"); }, null);
    DebugMenu.AddAction("Localization/Italian", (int n) => { instance.setupLanguage("it"); }, null);
    DebugMenu.AddAction("Localization/Japanese", (int n) => { instance.setupLanguage("ja"); }, null);
    DebugMenu.AddAction("Localization/Korean", (int n) => { instance.setupLanguage("ko"); }, null);
    DebugMenu.AddAction("Localization/SimplifiedChinese", (int n) => { instance.setupLanguage("zh-Hans"); }, null);
    DebugMenu.AddAction("Localization/Spanish", (int n) => { instance.setupLanguage("es"); }, null);
    DebugMenu.AddAction("Localization/TraditionalChinese", (int n) => { instance.setupLanguage("zh-Hant"); }, null);
    DebugMenu.AddAction("Localization/Dutch", (int n) => { instance.setupLanguage("nl"); }, null);
    DebugMenu.AddAction("Localization/Portuguese", (int n) => { instance.setupLanguage("pt"); }, null);

    DebugMenu.AddBool("Device/LowMemorySetup", isLowMemoryDevice, (bool b) => { isLowMemoryDevice = b; }, false, null);
    DebugMenu.AddBool("Device/HalfResScreen", IsHalfResScreen, null, false, null);

    DebugMenu.AddAction("Device/ResetClearCacheFlag", ResetClearCacheFlag, null);

    // IntPtr.Size is 4 or 8 bytes, so the label reads 32-bit or 64-bit.
    int nPlatform = IntPtr.Size * 8;

    DebugMenu.AddAction("Device/Exception", ForceException, null);

    DebugMenu.AddAction("Device/" + deviceID, null, null);

    DebugMenu.AddAction("Device/" + SystemInfo.deviceName, null, null);
    DebugMenu.AddAction("Device/" + SystemInfo.deviceModel, null, null);
    DebugMenu.AddAction("Device/" + SystemInfo.deviceType, null, null);
    DebugMenu.AddAction("Device/" + SystemInfo.operatingSystem, null, null);

    DebugMenu.AddAction("Device/CPU: " + nPlatform + "-bit", null, null);
    DebugMenu.AddAction("Device/CPU Mem: " + SystemInfo.systemMemorySize + " MB", null, null);

    DebugMenu.AddAction("Device/Web cams", debugWebCamsInfo, null);
  }

  /// <summary>
  /// Codes not in languages are still stored and forwarded to ZHockeyApp, but Localization and the
  /// fonts are left unchanged.
  /// </summary>
  public void setupLanguage(string slanguageCode)
  {
    languageCode = slanguageCode;
    if (languages.ContainsKey(slanguageCode))
    {
      Localization.language = languages[slanguageCode];

      UpdateFonts(slanguageCode);
    }
    ZHockeyApp.LanguageCode = languageCode;
  }

  /// <summary>
  /// Latin-script languages clear all three font replacements, while Chinese, Korean and Japanese
  /// share one dynamic font loaded from Resources. Any other code also falls through with all three
  /// replacements null.
  /// </summary>
  private void UpdateFonts(string slanguageCode)
  {
    UIFont fontDefault = null;
    UIFont fontItalic = null;
    UIFont fontNewRodeTrial = null;

    switch (slanguageCode)
    {
      case "en" :
      case "fr" :
      case "de" :
      case "it" :
      case "es" :
      case "nl" :
      case "pt" :
        fontDefault = null;
        fontItalic = null;
        fontNewRodeTrial = null;
        break;
      case "zh-Hans":
      case "zh-Hant":
      case "ko":
      case "ja":
        fontDefault = LoadFont("Fonts/dynamic_font");
        fontItalic = fontDefault;
        fontNewRodeTrial = fontDefault;
        break;
      default :
        break;
    }

    // Setup Fonts at UI Root
    m_FontDefault.replacement = fontDefault;
    m_FontItalic.replacement = fontItalic;
    m_FontLuckiestGuy.replacement = fontNewRodeTrial;
  }

  /// <summary>
  /// Returns null when the resource is missing or has no UIFont component, which UpdateFonts then
  /// assigns as a null replacement.
  /// </summary>
  private UIFont LoadFont(string sPath)
  {
    UIFont font = null;
    GameObject fontGameObject = Resources.Load(sPath) as GameObject;
    if (fontGameObject != null)
    {
      font = fontGameObject.GetComponent<UIFont>();
    }

    return font;
  }
  
  public int appLaunchedCount
  {
    get
    {
      int count = LocalSaveData.getInt("AppLaunchedCount", 0);
      return count;
    }
  }

  /// <summary>
  /// Keeps every digit and only the first decimal point, then parses the result. For example
  /// "1.2.3" becomes "1.23" and returns 1.23, while "beta" leaves an empty string that fails
  /// TryParse and returns dDefault.
  /// </summary>
  public static double ConvertVersionNumber(string sVersion, double dDefault)
  {
    // Keep the digits and only the first decimal point
    bool decimalPointFound = false;
    Char c;

    // Iterate thru this string
    StringBuilder extractedNumbersBuilder = new StringBuilder();
    foreach (char item in sVersion)
    {
      c = item;
      if ((!decimalPointFound) && (c == '.'))
      {
        decimalPointFound = true;
        extractedNumbersBuilder.Append(c);
      }
      else if (Char.IsDigit(c))
      {
        extractedNumbersBuilder.Append(c);
      }
    }

    double convertedNumber;
    if (double.TryParse(extractedNumbersBuilder.ToString(), out convertedNumber)) return convertedNumber;

    return dDefault;
  }

  /// <summary>
  /// Marks quitting and raises the quit event before the flush, so anything listeners store in
  /// PlayerPrefs during the event is flushed too.
  /// </summary>
  void OnApplicationQuit()
  {
    IsQuitting = true;
    ZEventSystem.Raise(new ApplicationQuitEvent());

    WelmeRa.PlayerPrefs.immediateFlush();

    WelmeRa.PlayerPrefs.onAppQuit();

    // Attempt a parse log out!
    zCurrentUser.instance.LogOutFromParse();
  }

  void OnApplicationFocus(bool bFocusStatus)
  {
    m_bFocusStatus = bFocusStatus;
  }

  /// <summary>
  /// Listeners hear about the pause first, and PlayerPrefs is flushed only when pausing, not on
  /// resume, before being told the new pause state.
  /// </summary>
  void OnApplicationPause(bool bPause)
  {
    ZEventSystem.Raise(new ApplicationPauseEvent(bPause));

    if (bPause)
    {
      WelmeRa.PlayerPrefs.immediateFlush();
    }

    WelmeRa.PlayerPrefs.onAppPaused(bPause);
  }

  public static bool isLowMemoryDevice { get; private set; }
  public static bool isLowResDevice { get; private set; }
  public static bool shouldDownRezPhotos { get; private set; }

  /// <summary>
  /// Flags are combined with OR, so a value already set to true, for example by the low-memory
  /// debug toggle, is never turned off here. Both flags compare total system memory in MB against
  /// Config values that default to 900 and 250.
  /// </summary>
  private void DeviceSetup()
  {
    int sysMemMB = SystemInfo.systemMemorySize;

    int lowMemoryThreshold = Config.getValue<int>("AndroidLowMemory", 900);
    isLowMemoryDevice |= sysMemMB < lowMemoryThreshold;

    int lowResThreshold = Config.getValue<int>("AndroidLowResolution", 250);
    isLowResDevice |= sysMemMB < lowResThreshold;
  }

  /// <summary>
  /// Check if this version is newer than the last version run.
  /// We use this to determine when any global future compatibility issues should be addressed.
  /// </summary>
  private void AppVersionCheck()
  {
    // Get the currently stored version. This might not be found if this is the first time the app has run.
    string oldVersion = LocalSaveData.getString(k_appVersion, k_appVersionDefaultValue);
    string newVersion = getVersion();
    bool hasCorrectedListIntProblem = LocalSaveData.getBool(k_hasCorrectedListIntProblem, false);

    // Version-change work runs only when the stored version differs from the bundle version, which
    // includes a first run that finds the default value.
    if (string.Compare(newVersion, oldVersion) != 0)
    {
      SOList versionChangeList = new SOList();
      versionChangeList.Add("old", oldVersion);
      versionChangeList.Add("new", newVersion);
      Analytics.SysOps("App", null, "VersionChange", versionChangeList);

      switch (oldVersion)
      {
        case k_appVersionDefaultValue:
          {
            break;
          }
      }

      // Add the install ID AFTER all VersionChanges
      if (oldVersion != k_appVersionDefaultValue && !LocalSaveData.hasKey(k_installId))
      {
        LocalSaveData.setString(k_installId, deviceID);
      }

      if (oldVersion == k_appVersionDefaultValue)
      {
        LocalSaveData.setDate(k_latestInstallDate, DateTime.UtcNow, "o");
      }

      // The key list is copied with ToList before any removals, so the PlayerPrefs key collection
      // is not changed while the query is still being enumerated.
      var pqKeys = WelmeRa.PlayerPrefs.GetKeys().Where(k => k.StartsWith("MPNT") || k.StartsWith("QEvents")).ToList();
      foreach (var key in pqKeys)
      {
        WelmeRa.PlayerPrefs.Remove(key);
      }

      LocalSaveData.CleanDeprecatedKeys();
    }

    // One-time copy, guarded by a saved flag: each key named in m_ListIntKeys that exists
    // unprefixed in PlayerPrefs has its string copied to the per-user key built with the
    // "zCurrentUser/" prefix.
    if (!hasCorrectedListIntProblem)
    {
      LocalSaveData.setBool(k_hasCorrectedListIntProblem, true);

      string[] intList = zFriendFlixUser.instance.m_ListIntKeys.ToArray();

      string prefix = "zCurrentUser/";
      foreach (string key in intList)
      {
        string prefKey = zUser.getUserDataKey(prefix, key);
        if (WelmeRa.PlayerPrefs.HasKey(key))
        {
          string str = WelmeRa.PlayerPrefs.GetString(key);
          WelmeRa.PlayerPrefs.SetString(prefKey, str);
        }
      }
    }

    // One-time migration of golden hearts to synced keys. A local start date is converted to UTC
    // and stored under the synced key, and the server copy is blanked.
    if (!LocalSaveData.getBool("HasGoldenHeartsBeenConvertedToSync", false))
    {
      if (!string.IsNullOrEmpty(zCurrentUser.instance.getString("GoldenHeartStartDate", string.Empty, UserDataStore.LocalAndServer)))
      {
        DateTime goldenHeartStartDate = zCurrentUser.instance.getDate("GoldenHeartStartDate", FBUtil.GetDateFormat(), DateTime.Now, UserDataStore.Local);
        DateTime goldenHeartStartDateUTC = goldenHeartStartDate.ToUniversalTime();
        zCurrentUser.instance.setString("SyncedGoldenHeartStartDate", NetworkTime.DateTimeToString(goldenHeartStartDateUTC), UserDataStore.Local);
        zCurrentUser.instance.remove("GoldenHeartStartDate", UserDataStore.Local);

        if (zCurrentUser.instance.hasKey("GoldenHeartStartDate", UserDataStore.Server))
        {
          zCurrentUser.instance.setString("GoldenHeartStartDate", string.Empty, UserDataStore.Server);
        }
      }

      if (zCurrentUser.instance.hasKey("GoldenHeartDuration", UserDataStore.LocalAndServer))
      {
        // Durations were stored in days and now become hours, so 2 days becomes 48 hours.
        // Durations over one day also gain the BypassViralGates property.
        int goldenHeartDurationInDays = zCurrentUser.instance.getInt("GoldenHeartDuration", 0, UserDataStore.LocalAndServer);

        List<zFriendFlixUser.GoldenHeartProperty> halfDayProperty = new List<zFriendFlixUser.GoldenHeartProperty>();
        halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.UnlimitedLives);
        halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.AtLeastOneDayLong);
        if (goldenHeartDurationInDays > 1)
        {
          halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.BypassViralGates);
        }
        zFriendFlixUser.SetGoldenHeartPropertyMask(zCurrentUser.instance, halfDayProperty);

        // Durations were stored in days, they are now stored in hours
        goldenHeartDurationInDays *= 24;
        zCurrentUser.instance.setInt("SyncedGoldenHeartDurationHours", goldenHeartDurationInDays, UserDataStore.LocalAndServer);
        zCurrentUser.instance.remove("GoldenHeartDuration", UserDataStore.Local);

        if (zCurrentUser.instance.hasKey("GoldenHeartDuration", UserDataStore.Server))
        {
          zCurrentUser.instance.setString("GoldenHeartDuration", string.Empty, UserDataStore.Server);
        }

        // Since we explicitly requested these properties on update, setup as if that is already occurred
        LocalSaveData.setBool("HasGoldenHeartsAllowedMultipleAbilities", true);
      }

      LocalSaveData.setBool("HasGoldenHeartsBeenConvertedToSync", true);
    }

    // Runs only when the earlier block did not already set this flag, so a duration migrated there
    // is not converted from days to hours a second time.
    if (!LocalSaveData.getBool("HasGoldenHeartsAllowedMultipleAbilities", false))
    {
      if (zCurrentUser.instance.hasKey("SyncedGoldenHeartDuration", UserDataStore.LocalAndServer))
      {
        int goldenHeartDurationInDays = zCurrentUser.instance.getInt("SyncedGoldenHeartDuration", 0, UserDataStore.LocalAndServer);

        List<zFriendFlixUser.GoldenHeartProperty> halfDayProperty = new List<zFriendFlixUser.GoldenHeartProperty>();
        halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.UnlimitedLives);
        halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.AtLeastOneDayLong);
        if (goldenHeartDurationInDays > 1)
        {
          halfDayProperty.Add(zFriendFlixUser.GoldenHeartProperty.BypassViralGates);
        }
        zFriendFlixUser.SetGoldenHeartPropertyMask(zCurrentUser.instance, halfDayProperty);

        // Durations were stored in days, they are now stored in hours
        goldenHeartDurationInDays *= 24;
        zCurrentUser.instance.setInt("SyncedGoldenHeartDurationHours", goldenHeartDurationInDays, UserDataStore.LocalAndServer);
        zCurrentUser.instance.remove("SyncedGoldenHeartDuration", UserDataStore.Local);
      }

      LocalSaveData.setBool("HasGoldenHeartsAllowedMultipleAbilities", true);
    }

    // Splits the single notifications switch into three switches that inherit its value, without
    // overwriting any that already exist. It then deletes the old local key so this runs only
    // once.
    if (zCurrentUser.instance.hasKey("EnableLocalNotifications", UserDataStore.Local))
    {
      bool wasEnableLocalNotifications = zCurrentUser.instance.getBool("EnableLocalNotifications", true, UserDataStore.LocalAndServer);

      string[] newKeys = new string[]{"EnableLocalNotifications_LivesRefilled", "EnableLocalNotifications_NextDailyReward", "EnableLocalNotifications_NextQuest"};
      foreach (string newKey in newKeys)
      {
        if (!zCurrentUser.instance.hasKey(newKey, UserDataStore.LocalAndServer))
        {
          zCurrentUser.instance.setBool(newKey, wasEnableLocalNotifications, UserDataStore.LocalAndServer);
        }
      }

      zCurrentUser.instance.remove("EnableLocalNotifications", UserDataStore.Local);
    }

    // The new version is written last and then saved, so the version-change block above runs on
    // every launch until one launch completes this method.
    LocalSaveData.setString(k_appVersion, newVersion);

    LocalSaveData.save();
  }

  public enum BuildType
  {
    invalid = 0,
    dev,
    test,
    live,
    liveNoIAP,
    unittest_device,
  }

  public BuildType buildType { get; private set; }

  /// <summary>
  /// For example, a parsed version of 1.23 gives live or liveNoIAP depending on whether the store
  /// exists, while anything above 100, including the 9999.9 fallback, gives test. liveNoIAP also
  /// turns off ZHockeyApp exception logging.
  /// </summary>
  private void OnIAPHasStoreInfoEvent(IAPHasStoreInfoEvent e)
  {
    if (versionNumber > 100)
    {
      buildType = BuildType.test;
    }
    else
    {
      buildType = IAPManager.instance.appStoreExists
        ? BuildType.live
        : BuildType.liveNoIAP;
    }

    if (buildType == BuildType.liveNoIAP)
      ZHockeyApp.ExceptionLogging = false;

    // For Analytics!
    ZEventSystem.Raise(new BuildTypeEvent());
  }

  public class BuildTypeEvent : ZGameEvent
  {
    /// <summary>
    /// Reads the singleton's current buildType at access time rather than storing the value when
    /// the event is created.
    /// </summary>
    public BuildType buildType { get { return zApplication.instance.buildType; } }
  }

  private static string m_sThreadError = null;
  private static void HandleThreadError(string message)
  {
    // Only the first message since the last Update is kept, together with the stack trace of the
    // thread that reported it. Later messages are dropped until Update resets the field.
    m_sThreadError = m_sThreadError == null
      ? message + System.Environment.NewLine + System.Environment.StackTrace
      : m_sThreadError;
  }

  //- Update Loop -

	void Update()
	{
    // Since we are going to add stuff, let us reset the flag.
    UIDrawCall.UpdatedDrawCalls = false;

    AppTime = Time.realtimeSinceStartup;

    UpdateFrameTime();

    ShowErrorDialogs();

    if (m_sThreadError != null)
    {
      m_sThreadError = null;
    }
  }

  private static void UpdateFrameTime()
  {
    ms_nFrame++;

    float fTime = Time.realtimeSinceStartup;

    // A non-positive delta leaves FrameTime, FrameRate and the last time unchanged, so FrameRate
    // never divides by zero. For example, a 0.02 s delta gives a FrameRate of 50.
    float fFrameTime = fTime - ms_fLastTime;
    
    if (fFrameTime > 0)
    {
      FrameTime = fFrameTime;
      FrameRate = 1f / fFrameTime;
      
      ms_fLastTime = fTime;
    }
  }

  private void ShowErrorDialogs()
  {
    // Nothing is raised while another system dialog is showing. Corruption takes priority and is
    // never cleared here, so its dialog is raised again whenever no dialog is showing.
    if (UIGlobal.IsSystemDialogShowing == false)
    {
      if (ZHockeyApp.IsGameCorrupt)
      {
        ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Game_Corrupt_Title"), Localization.Get("#Game_Corrupt_Desc"), string.Empty));
      }
      else if (ms_bSaveGameError)
      {
        // The save-error flag is cleared before the dialog is raised, so one ShowSaveGameError
        // call produces a single dialog.
        ms_bSaveGameError = false;
        if (ms_bSaveGameDiskFull)
        {
          ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Save_Game_Problem_Desc"), Localization.Get("#UI_DISKFULL_MSG"), string.Empty));
        }
        else
        {
          ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Save_Game_Problem_Title"), Localization.Get("#Save_Game_Problem_Desc"), string.Empty));
        }
      }
    }
  }

  public static void DeclareAsUsed<T>(T value)
  {
    // Called to eliminate Unity warnings for unused variables
  }

  /// <summary>
  /// Builds one "name -&gt; front" or "name -&gt; back" line per camera, shows them in an OK dialog
  /// and closes the debug menu.
  /// </summary>
  private static void debugWebCamsInfo(int n)
  {
    string sTitle = "Web cams: " + ZWebCam.NumDevices;

    string sMsg = string.Empty;

    for (int n2 = 0; n2 < ZWebCam.NumDevices; n2++)
    {
      WebCamDevice wcd = ZWebCam.GetDevice(n2);

      sMsg += wcd.name + " -> " + ((wcd.isFrontFacing == true) ? "front\n" : "back\n");
    }

    ZEventSystem.Raise(new DisplayOkSystemDialog(sTitle, sMsg, string.Empty));

    UIGlobal.instance.CloseDebugMenu();
  }

  public static string IDFA
  {
    get
    {
      return null;
    }
  }

  private const string k_appVersion = "AppVersion";
  private const string k_appVersionDefaultValue = "no data";
  private const string k_hasCorrectedListIntProblem = "HasCorrectedListIntProblem";
  private const string k_installId = "InstallID";
  private const string k_latestInstallDate = "LatestInstallDate";

  /// <summary>
  /// Only records the error. The dialog is raised from Update by ShowErrorDialogs once no other
  /// system dialog is showing.
  /// </summary>
  public static void ShowSaveGameError()
  {
    ms_bSaveGameError = true;
    ms_bSaveGameDiskFull = WelmeRa.PlayerPrefs.DiskFull;
  }

  /// <summary>
  /// The store URL is built from the bundle identifier and opened through Application.OpenURL.
  /// </summary>
  public static void LaunchStore()
  {
    string url = null;
    url = "market://details?id=" + TrackedBundleVersion.identifier;
    if (!string.IsNullOrEmpty(url))
    {
      Application.OpenURL(url);
    }
  }

  #region DebugMenu Functions

  /// <summary>
  /// Writes and saves only when the flag is currently set, so pressing it while the flag is clear
  /// touches no storage.
  /// </summary>
  private static void ResetClearCacheFlag(int n)
  {
    bool hasClearedCache = LocalSaveData.getBool("HasClearedCache", false);
    if (hasClearedCache)
    {
      LocalSaveData.setBool("HasClearedCache", false);
      LocalSaveData.save();
    }
  }

  private static void ForceException(int n)
  {
    throw new System.Exception("Forced Exception!");
  }

  #endregion
}
