/*
 * Loads cross-promotion popups from remote game config, caches their images on disk, opens or
 * launches the promoted Android apps, and grants one-time rewards for installs. On each config
 * update, Build decodes every JSON value whose key starts with the dynamic prefix through
 * CCrossPromoInfo.Build, CCrossPromoEventInfo.Build and CApp.Build, which reject a whole entry on
 * any bad field. It stores the events by event name and queues their images in ImageCache, which
 * Update advances one step per frame. GetCrossPromotionForEvent returns an event only when its
 * level gate passes and every image is already on disk. Incentive records persist as JSON in
 * LocalSaveData and are checked for installs after config load.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrossPromotionApps : MonoBehaviour
{
	/// <summary>
	/// One promoted app built from a config hashtable; launching and installed checks go through
	/// the static instance, so it must be enabled first.
	/// </summary>
	public class CApp
	{
		public string DisplayName { get; private set; }
		public string DownloadImage { get; private set; }
		public string PlayImage { get; private set; }
		public string URL { get; private set; }
		public string BundleID { get; private set; }
		public string ITunesAppStoreID { get; private set; }
		public bool CanLaunchApp { get; private set; }
		public bool UseTrackingURLsOnly { get; private set; }
		public string AppIdentifier { get; private set; }
		public string IncentivizedGiftType { get; private set; }
		public int IncentivizedGiftQuantity { get; private set; }

		/// <summary>
		/// Both parts must be present: a gift type with quantity 0, or a quantity with no type,
		/// counts as not incentivized.
		/// </summary>
		public bool IsIncentivized()
		{
			return ( String.IsNullOrEmpty( IncentivizedGiftType ) == false && IncentivizedGiftQuantity > 0 );
		}

		public bool HasAppInstalled()
		{
			return instance.HasAppInstalled( BundleID );
		}

		/// <summary>
		/// Asks the Android PackageManager for the package's launch intent; null or a thrown
		/// exception both mean the app cannot be launched and give false. On success the new-task
		/// flag is added before startActivity, and any Java exception along the way also ends in
		/// false.
		/// </summary>
		private bool TryLaunchApp( string sEvent )
		{
			try
			{
				using ( AndroidJavaClass jcUnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
				{
					using ( AndroidJavaObject joActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
					{
						using ( AndroidJavaObject joPackageManager = joActivity.Call<AndroidJavaObject>( "getPackageManager" ) )
						{
							AndroidJavaObject joIntent = null;
	
							try
							{
								joIntent = joPackageManager.Call<AndroidJavaObject>( "getLaunchIntentForPackage", BundleID );
							}
							catch ( Exception )
							{
								// Caught an exception, probably because the app is not installed
							}
	
							// From http://developer.android.com/reference/android/content/Intent.html#FLAG_ACTIVITY_NEW_TASK
							int FLAG_ACTIVITY_NEW_TASK = 0x10000000;
	
							if ( joIntent != null )
							{
								joIntent.Call<AndroidJavaObject>( "addFlags", FLAG_ACTIVITY_NEW_TASK );
								joActivity.Call( "startActivity", joIntent );
								
								return true;
							}
						}
					}
				}
			}
			catch ( Exception )
			{
				// Caught a java exception
			}

			return false;
		}

		/// <summary>
		/// Prefers launching the installed app when the config allows it; a failed or disallowed
		/// launch falls back to opening the store or tracking URL.
		/// </summary>
		public void LaunchCrossPromotionApp( string sEvent )
		{
			if ( CanLaunchApp == false || TryLaunchApp( sEvent ) == false )
			{
				OpenAppURL( sEvent );
			}
		}

		/// <summary>
		/// When the placeholders leave the URL empty and tracking URLs are not required, the store
		/// details URI built from BundleID is used instead; with UseTrackingURLsOnly set and no
		/// URL, nothing opens.
		/// </summary>
		private void OpenAppURL( string sCampaign )
		{
			string sURL = URL;

			// Fill out the URL
			sURL = FillOutPlaceholders( sURL );

			if ( ( UseTrackingURLsOnly == false ) && ( String.IsNullOrEmpty( sURL ) ) )
			{
				sURL = GetNonTrackingAppStoreURL();
			}

			// Open the url
			if ( ( String.IsNullOrEmpty( sURL ) == false ) )
			{
				Application.OpenURL( sURL );
			}
		}

		private string FillOutPlaceholders( string sURL )
		{
			if ( String.IsNullOrEmpty( sURL ) )
			{
				return sURL;
			}

			if ( sURL.Contains( "{IDFA}" ) == false && sURL.Contains( "{GAID}" ) == false )
			{
				return sURL;
			}

			List<KeyValuePair<string, string>> aKeyValues = new List<KeyValuePair<string, string>>();

			string sBasePart = sURL;
			string sURLParams = sURL;

			int nQuestionMarkIndex = sURLParams.IndexOf( "?" );
			// A trailing "?" with nothing after it fails this test, so the whole URL is kept in
			// both parts.
			if ( nQuestionMarkIndex >= 0 && ( nQuestionMarkIndex + 1) < sURLParams.Length )
			{
				sBasePart = sURLParams.Substring( 0, nQuestionMarkIndex );
				sURLParams = sURLParams.Substring( nQuestionMarkIndex + 1 );
			}

			if ( String.IsNullOrEmpty( sURLParams ) )
			{
				return sBasePart;
			}

			string[] aKeyValStrings = sURLParams.Split( new char[] { '&' } );

			for ( int i = 0; i < aKeyValStrings.Length; ++i )
			{
				string[] aSplittedKeyVals = aKeyValStrings[ i ].Split( new char[] {'='} );
				aKeyValues.Add( new KeyValuePair<string, string>( aSplittedKeyVals[ 0 ], aSplittedKeyVals[ 1 ] ) );
			}

			List<KeyValuePair<string, string>> aNewKeyValues = new List<KeyValuePair<string, string>>();
			// Parameter order is kept; only placeholder values are replaced or removed, and every
			// other pair is copied as is.
			for ( int i = 0; i < aKeyValues.Count; ++i )
			{
				KeyValuePair<string, string> kv = aKeyValues[ i ];

				switch ( kv.Value )
				{
					case "{IDFA}":
						if ( zApplication.IDFA != null )
						{
							aNewKeyValues.Add( new KeyValuePair<string, string>( kv.Key, zApplication.IDFA ) );
						}
					break;

					case "{GAID}":
						ZGooglePlayAdvertisingIdClient.Info oInfo = ZGooglePlayAdvertisingIdClient.AdvertisingIdInfo;
						// The GAID is used only when the info is valid, Play services are
						// available and the user has not limited ad tracking.
						if ( oInfo != null && oInfo.IsValid && oInfo.IsGooglePlayServicesAvailable && oInfo.IsLimitAdTrackingEnabled == false )
						{
							aNewKeyValues.Add( new KeyValuePair<string, string>( kv.Key, oInfo.AdvertisingId ) );
						}
					break;

					default:
						aNewKeyValues.Add( kv );
					break;
				}
			}

			// The first surviving pair is joined with "?" and the rest with "&"; if all pairs were
			// dropped, only the base part is returned.
			for ( int i = 0; i < aNewKeyValues.Count; ++i )
			{
				if ( i == 0 )
				{
					sBasePart += "?";
				}
				else
				{
					sBasePart += "&";
				}

				KeyValuePair<string, string> oKVP = aNewKeyValues[ i ];
                sBasePart = sBasePart + oKVP.Key + "=" + oKVP.Value;
			}

			return sBasePart;
		}

		private string GetNonTrackingAppStoreURL()
		{
			string sURL = null;

			// Android
			sURL = "market://details?id=" + BundleID;
			return sURL;
		}

		/// <summary>
		/// Returns null when a required field is missing. The three localized texts are always
		/// required; the tracking URL is required only when UseSpecifiedURLsOnly is true (its
		/// default), and BundleID only when CanLaunchApp is true (default false). Incentive data is
		/// read only for launchable apps.
		/// </summary>
		public static CApp Build( System.Collections.Hashtable oHashtable )
		{
			string sDisplayName = null;
			string sDownloadImage = null;
			string sPlayImage = null;
			string sURL = null;
			string sBundleID = null;
			string sITunesAppStoreID = null;
			string sIncentivizedGiftType = null;
			int nIncentivizedGiftQuantity = 0;

			// Flags are read first because they decide which of the later fields are mandatory.
			bool bCanLaunchApp = oHashtable.ExtractValue< System.Collections.Hashtable, bool >( CAN_LAUNCH_APP_KEY, false );
			bool bUseTacklingURLsOnly = oHashtable.ExtractValue< System.Collections.Hashtable, bool >( USE_SPECIFIED_URLS_ONLY_KEY, true );
			
			// Urls and Ids
			if ( TryExtractText( oHashtable, DISPLAY_NAME_KEY, out sDisplayName ) == false )
			{
				return null;
			}

			if ( TryExtractText( oHashtable, IMAGE_DOWNLOAD_KEY, out sDownloadImage ) == false )
			{
				return null;
			}

			if ( TryExtractText( oHashtable, IMAGE_PLAY_KEY, out sPlayImage ) == false )
			{
				return null;
			}

			if ( !oHashtable.TryExtractValue< System.Collections.Hashtable, string >( TRACKING_URL_PLATFORM_KEY, out sURL ) && bUseTacklingURLsOnly )
			{
				return null;
			}

			if ( !oHashtable.TryExtractValue< System.Collections.Hashtable, string >( BUNDLE_ID_KEY, out sBundleID ) && bCanLaunchApp == true )
			{
				return null;
			}

			if ( bCanLaunchApp == true )
			{
				// If we can't extract one of the following, then we don't have Incentivized App Info, so just set it null
				if ( oHashtable.TryExtractValue< System.Collections.Hashtable, string >( INCENTIVIZED_GIFT_TYPE_KEY, out sIncentivizedGiftType ) == false
					|| oHashtable.TryExtractValue< System.Collections.Hashtable, int >( INCENTIVIZED_GIFT_QUANTITY_KEY, out nIncentivizedGiftQuantity ) == false )
				{
					sIncentivizedGiftType = null;
					nIncentivizedGiftQuantity = 0;
				}
			}

			CApp oApp = new CApp();
			
			oApp.DisplayName						= sDisplayName;
			oApp.DownloadImage						= sDownloadImage;
			oApp.PlayImage							= sPlayImage;
			oApp.URL								= sURL;
			oApp.BundleID							= sBundleID;
			oApp.ITunesAppStoreID					= sITunesAppStoreID;
			oApp.CanLaunchApp						= bCanLaunchApp;
			oApp.UseTrackingURLsOnly				= bUseTacklingURLsOnly;
			oApp.IncentivizedGiftType				= sIncentivizedGiftType;
			oApp.IncentivizedGiftQuantity			= nIncentivizedGiftQuantity;
			
			// Must run after URL is set, since it inspects the stored URL.
			oApp.PrefillPlaceholders();

			return oApp;
		}

		/// <summary>
		/// Starts the advertising-ID polling loop early so the ID can be ready by the time the URL
		/// is opened.
		/// </summary>
		private void PrefillPlaceholders()
		{
			if ( URL != null && URL.Contains( "{GAID}" ) == true )
			{
				ZGooglePlayAdvertisingIdClient.EnableGetAdvertisingInfoLoop();
			}
		}
	}

	/// <summary>
	/// The layout names a popup's creative count, enforced by ValidateNumberOfCreatives; Invalid
	/// marks a failed parse.
	/// </summary>
	public enum EPopupType
	{
		Invalid = 0,
		Fullsize,
		Halves,
		Thirds,
		ThreeQuarters,
	}

	/// <summary>
	/// One popup for a single trigger event; built only through Build, so every instance has passed
	/// validation.
	/// </summary>
	public class CCrossPromoEventInfo
	{
		private CCrossPromoEventInfo()
		{
		}

		public string Name { get; private set; }
		public string EventName { get; private set; }
		public string MapImage { get; private set; }
		public EPopupType PopupType { get; private set; }
		public string PopupTitle { get; private set; }
		public string PopupDescription { get; private set; }
		public List<CApp> Apps { get; private set; }

		public void OnClick( string sEvent, CApp oApp )
		{
			PostAnalytics( sEvent, "click", oApp );
		}

		public void OnShown( string sEvent )
		{
			PostAnalytics( sEvent, "open" );
		}

		public void OnCancel( string sEvent )
		{
			PostAnalytics( sEvent, "close" );
		}

		/// <summary>
		/// Sends the promo name, app count, each app's bundle ID under keys app0, app1, and so on
		/// ("unknown" when null), plus specific_app for clicks, with the popup type as a label.
		/// </summary>
		private void PostAnalytics( string sEvent, string sAction, CApp oApp = null )
		{
			SOList dict = new SOList()
			{
				{ "name", this.Name },
				{ "number_of_apps", this.Apps.Count },
			};

			for ( int i = 0; i < this.Apps.Count; ++i )
			{
				dict.Add( "app" + i, this.Apps[ i ].BundleID == null ? "unknown" : this.Apps[ i ].BundleID );
			}

			if ( oApp != null )
			{
				dict.Add( "specific_app", oApp.BundleID == null ? "unknown" : oApp.BundleID );
			}

			Analytics.LogEventUP(
			"CrossPromo",
			sEvent,
			this.PopupType.ToString(),
			sAction,
			dict );
		}
		
		/// <summary>
		/// Any failure rejects the whole event: missing EventName, missing MapIcon when the event
		/// is the map screen, missing localized title or text, an invalid popup type, a creative
		/// that is not a hashtable or fails CApp.Build, or a creative count that does not fit the
		/// layout.
		/// </summary>
		public static CCrossPromoEventInfo Build( string sName, System.Collections.Hashtable oHashtable )
		{
			string sEvent = null;
			string sImageURL = null;
			EPopupType ePopupType = EPopupType.Invalid;
			string sTitle = null;
			string sText = null;
			List< CApp > aCreatives = null;

			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, string >( EVENT_NAME_KEY, out sEvent ) == false )
			{
				return null;
			}

			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, string >( MAP_ICON_KEY, out sImageURL ) == false && sEvent == MAP_EVENT_NAME )
			{
				return null;
			}

			if ( TryExtractText( oHashtable, TITLE_TEXT_KEY, out sTitle ) == false )
			{
				return null;
			}

			if ( TryExtractText( oHashtable, TEXT_KEY, out sText ) == false )
			{
				return null;
			}

			ePopupType = ExtractPopupType( oHashtable );
			if ( ePopupType == EPopupType.Invalid )
			{
				return null;
			}

			ArrayList aHashCreatives = null;
			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, ArrayList >( CREATIVES_KEY, out aHashCreatives ) == false )
			{
				return null;
			}

			aCreatives = new List<CApp>();

			for ( int i = 0; i < aHashCreatives.Count; ++i )
			{
				System.Collections.Hashtable oHashCreative = aHashCreatives[ i ] as Hashtable;
				if ( oHashCreative == null )
				{
					return null;
				}

				var oCreative = CApp.Build( oHashCreative );
				if ( oCreative == null )
				{
					return null;
				}

				aCreatives.Add( oCreative );
			}

			if ( ValidateNumberOfCreatives( aCreatives, ePopupType ) == false )
			{
				return null;
			}

			var oInfo = new CCrossPromoEventInfo();
			oInfo.Name				= sName;
			oInfo.EventName			= sEvent;
			oInfo.MapImage			= sImageURL;
			oInfo.PopupType			= ePopupType;
			oInfo.PopupTitle		= sTitle;
			oInfo.PopupDescription	= sText;
			oInfo.Apps				= aCreatives;

			return oInfo;
		}

		/// <summary>
		/// Required counts: Fullsize 1, Halves 2, Thirds 3, ThreeQuarters 2; Invalid or any other
		/// value fails.
		/// </summary>
		private static bool ValidateNumberOfCreatives( List<CApp> oApps, EPopupType ePopupType )
		{
			switch ( ePopupType )
			{
				case EPopupType.Fullsize:
					return ( oApps.Count == 1 );

				case EPopupType.Halves:
					return ( oApps.Count == 2 );

				case EPopupType.Thirds:
					return ( oApps.Count == 3 );

				case EPopupType.ThreeQuarters:
					return ( oApps.Count == 2 );
			}

			return false;
		}

		/// <summary>
		/// Enum.Parse is case-sensitive and also accepts numeric strings, so "2" parses to Halves;
		/// an unknown name throws and leaves Invalid.
		/// </summary>
		private static EPopupType ExtractPopupType( System.Collections.Hashtable oHashtable )
		{
			string sPopupType = null;
			EPopupType eType = EPopupType.Invalid;

			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, string >( POPUP_TYPE_KEY, out sPopupType ) == true )
			{
				try
				{
					eType = (EPopupType) Enum.Parse( typeof( EPopupType ), sPopupType );
				}
				catch {}
			}

			return eType;
		}
	}

	public class CCrossPromoInfo
	{
		public CCrossPromoInfo()
		{
		}

		public string Name { get; private set; }
		public List<CCrossPromoEventInfo> Events { get; private set; }

		/// <summary>
		/// Every event in the list must build; one bad event makes the whole promo null, and each
		/// event takes the promo's name for analytics.
		/// </summary>
		public static CCrossPromoInfo Build( System.Collections.Hashtable oHashtable )
		{
			string sName = null;
			List< CCrossPromoEventInfo > aEvents = null;

			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, string >( CROSS_PROMO_NAME_KEY, out sName ) == false )
			{
				return null;
			}

			ArrayList aHashEvents = null;
			if ( oHashtable.TryExtractValue< System.Collections.Hashtable, ArrayList >( EVENTS_KEY, out aHashEvents ) == false )
			{
				return null;
			}

			aEvents = new List<CCrossPromoEventInfo>();
			
			for ( int i = 0; i < aHashEvents.Count; ++i )
			{
				System.Collections.Hashtable oHashEvent = aHashEvents[ i ] as Hashtable;
				if ( oHashEvent == null )
				{
					return null;
				}

				var oEvent = CCrossPromoEventInfo.Build( sName, oHashEvent );
				if ( oEvent == null )
				{
					return null;
				}

				aEvents.Add( oEvent );
			}

			var oInfo = new CCrossPromoInfo();
			oInfo.Name				= sName;
			oInfo.Events			= aEvents;

			return oInfo;
		}
	}

	/// <summary>
	/// Pairs a loaded event with the placement name that requested it during a preload.
	/// </summary>
	public class CQueuedCrossPromotion
	{
		public CQueuedCrossPromotion( CCrossPromoEventInfo oInfo, string sEvent )
		{
			CrossPromoInfo	= oInfo;
			Event			= sEvent;
		}

		public CCrossPromoEventInfo CrossPromoInfo { get; private set; }
		public string Event { get; private set; }
	}

	public static CrossPromotionApps instance { get; private set; }

	/// <summary>
	/// Holds at most one pending promo; a newer preload replaces it until
	/// ClearQueuedCrossPromotions is called.
	/// </summary>
	public CQueuedCrossPromotion QueuedCrossPromotion { get; private set; }
	public void ClearQueuedCrossPromotions()
	{
		this.QueuedCrossPromotion = null;
	}

	private ZEventBank m_EventBank;
	/// <summary>
	/// Persisted incentive records, searched linearly by bundle ID.
	/// </summary>
	private List< IncentivizedCrossPromotionAppInfo > m_IncentivizedAppInfo = new List<IncentivizedCrossPromotionAppInfo>();
	/// <summary>
	/// Loaded events keyed by event name; when several configs name the same event, the first one
	/// added is kept.
	/// </summary>
	private Dictionary< string, CCrossPromoEventInfo > m_CrossPromotions = new Dictionary<string, CCrossPromoEventInfo>();
	private ImageCache m_ImageCache = new ImageCache();

	public const string MAP_EVENT_NAME = "map_screen";
	public const string OUT_OF_LIVES_EVENT_NAME = "out_of_lives";
	public const string OUT_OF_CONTENT_EVENT_NAME = "end_of_content";

	/// <summary>
	/// Name of the per-platform tracking URL field in each creative.
	/// </summary>
	private const string TRACKING_URL_PLATFORM_KEY	= "URL_Google";

	// Cross Promo keys
	private const string CROSS_PROMO_NAME_KEY		= "Name";
	private const string EVENTS_KEY					= "Events";

	// Event keys
	private const string EVENT_NAME_KEY				= "EventName";
	private const string MAP_ICON_KEY				= "MapIcon";
	private const string TITLE_TEXT_KEY				= "TitleText";
	private const string TEXT_KEY					= "Text";
	private const string POPUP_TYPE_KEY				= "PopupType";
	private const string CREATIVES_KEY				= "Creatives";

	// App keys
	private const string DISPLAY_NAME_KEY			= "DisplayName";
	private const string IMAGE_DOWNLOAD_KEY			= "ImageDownload";
	private const string IMAGE_PLAY_KEY				= "ImagePlay";
	private const string BUNDLE_ID_KEY				= "BundleID";
	private const string ITUNES_STORE_ID_KEY		= "iTunesAppStoreID";
	private const string CAN_LAUNCH_APP_KEY			= "CanLaunchApp";
	private const string USE_SPECIFIED_URLS_ONLY_KEY= "UseSpecifiedURLsOnly";
	private const string INCENTIVIZED_GIFT_TYPE_KEY		= "IncentivizedGiftType";
	private const string INCENTIVIZED_GIFT_QUANTITY_KEY	= "IncentivizedGiftQuantity";

	private const string DEFAULT_LANGUAGE			= "English";

	/// <summary>
	/// Maps the current language code to the language name used as a key in localized text tables;
	/// null when the code is unknown.
	/// </summary>
	private static string GetLanguageKey()
	{
		string sLangKey = null;
		zApplication.instance.languages.TryGetValue( zApplication.instance.languageCode, out sLangKey );
		return sLangKey;
	}

	/// <summary>
	/// Reads a nested table of texts keyed by language name, tries the current language and then
	/// falls back to English. Returns false when the key is missing or is not a table, or when
	/// neither language has a string.
	/// </summary>
	private static bool TryExtractText( System.Collections.Hashtable oHashtable, string sTextKey, out string sText )
	{
		sText = null;

		Hashtable readTextsHash = null;
		if ( oHashtable.TryExtractValue< System.Collections.Hashtable, System.Collections.Hashtable > ( sTextKey, out readTextsHash ) == false )
		{
			return false;
		}

		string sLangKey = GetLanguageKey();

		// Try to read the current language
		if ( readTextsHash.TryExtractValue< System.Collections.Hashtable, string > ( sLangKey, out sText ) == false )
		{
			// Exit if we can't fall back to english
			if ( sLangKey == DEFAULT_LANGUAGE )
			{
				return false;
			}

			// Fall back to english
			return readTextsHash.TryExtractValue< System.Collections.Hashtable, string > ( DEFAULT_LANGUAGE, out sText );
		}
		return true;
	}

	[System.Diagnostics.Conditional( "DEBUG" )]
	private static void OnError( string sError )
	{
	}

	/// <summary>
	/// Map and out-of-lives events are first gated by a configured minimum level (default 0); other
	/// events skip the gate. A loaded event is then returned only once all its images are cached.
	/// </summary>
	public CCrossPromoEventInfo GetCrossPromotionForEvent( string sEvent )
	{
		switch ( sEvent )
		{
			case MAP_EVENT_NAME:
				int nMapMinLevel = Config.getValue<int>( "CrossPromotionAppFirstLevelShown_Map", 0 );
				// check if we are beyond the required level
				if ( !zFriendFlixUser.hasProgressedToLevel( nMapMinLevel ) )
				{
					return null;
				}
				break;
			case OUT_OF_LIVES_EVENT_NAME:
				int nOutOfLivesMinLevel = Config.getValue<int>( "CrossPromotionAppFirstLevelShown_OutOfLives", 0 );
				// check if we are beyond the required level
				if ( !zFriendFlixUser.hasProgressedToLevel( nOutOfLivesMinLevel ) )
				{
					return null;
				}
				break;
			default:
				break;
		}

		CCrossPromoEventInfo oInfo = null;
		if ( m_CrossPromotions.TryGetValue( sEvent, out oInfo ) == true )
		{
			if ( IsReadyToShowCrossPromotion( oInfo, sEvent ) == true )
			{
				return oInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// The map icon is needed only for the map event; every app needs both its play and download
	/// images on disk.
	/// </summary>
	private bool IsReadyToShowCrossPromotion( CCrossPromoEventInfo oInfo, string sEvent )
	{
		if ( sEvent == MAP_EVENT_NAME && m_ImageCache.IsOnDisk( oInfo.MapImage ) == false )
		{
			return false;
		}

		for ( int i = 0; i < oInfo.Apps.Count; ++i )
		{
			if ( m_ImageCache.IsOnDisk( oInfo.Apps[ i ].PlayImage ) == false || m_ImageCache.IsOnDisk( oInfo.Apps[ i ].DownloadImage ) == false )
			{
				return false;
			}
		}

		return true;
	}
	
	public Texture GetAppTexture( string sURL )
	{
		return m_ImageCache.Load( sURL );
	}

	/// <summary>
	/// Advances the image download queue once per frame.
	/// </summary>
	private void Update()
	{
		m_ImageCache.Process();
	}

	/// <summary>
	/// Only preload actions queue a promo, and only for placements that match a loaded event name.
	/// </summary>
	private void OnContentPlacementEvent( ContentPlacementEvent e )
	{
		if ( e.action == ContentPlacementEvent.eActions.preload )
		{
			CCrossPromoEventInfo oInfo = null;
			if ( m_CrossPromotions.TryGetValue( e.placement, out oInfo ) == true )
			{
				this.QueuedCrossPromotion = new CQueuedCrossPromotion( oInfo, e.placement );
			}
		}
	}

	/// <summary>
	/// Needs the language code for localized text, so it does nothing until that is set. It clears
	/// events and the in-use image list, rebuilds them from every config entry with the prefix
	/// (note the trailing space), and then marks downloads whose images are no longer in use.
	/// </summary>
	private void Build()
	{
		if ( zApplication.instance.languageCode == null )
			return;

		m_CrossPromotions.Clear();
		m_ImageCache.ClearInUse();

		GameConfig oConfig = GameConfig.Get;
		if ( oConfig != null && oConfig.paramValueSets != null )
		{
			foreach ( KeyValuePair< string, string> kvp in oConfig.paramValueSets )
			{
				const string DYNAMIC_CROSS_PROMOTION_APPS_KEY = "CrossPromotionAppsDynamic ";
				if ( kvp.Key.StartsWith( DYNAMIC_CROSS_PROMOTION_APPS_KEY ) )
				{
					Hashtable oHashtable = ZMiniJSON.Decode( kvp.Value, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble ) as Hashtable;
					if ( oHashtable != null )
					{
						var oInfo = CCrossPromoInfo.Build( oHashtable );
						if ( oInfo != null )
						{
							for ( int i = 0; i < oInfo.Events.Count; ++i )
							{
								CCrossPromoEventInfo oEvent = oInfo.Events[ i ] as CCrossPromoEventInfo;
								if ( !m_CrossPromotions.ContainsKey( oEvent.EventName ) )
								{
									m_CrossPromotions.Add( oEvent.EventName, oEvent );

									// The map icon is requested once per app, but Download ignores
									// URLs already queued or on disk, so repeats do nothing.
									for ( int z = 0; z < oEvent.Apps.Count; ++z )
									{
										m_ImageCache.Download( oEvent.MapImage );
										m_ImageCache.SetImageInUse( oEvent.MapImage );

										m_ImageCache.Download( oEvent.Apps[ z ].PlayImage );
										m_ImageCache.SetImageInUse( oEvent.Apps[ z ].PlayImage );

										m_ImageCache.Download( oEvent.Apps[ z ].DownloadImage );
										m_ImageCache.SetImageInUse( oEvent.Apps[ z ].DownloadImage );
									}
								}
							}
						}
					}
				}
			}
		}

		m_ImageCache.CancelDownloadsNotInUse();
	}

	/// <summary>
	/// Rewards are checked only after config load, since crediting them relies on localization and
	/// the credit system.
	/// </summary>
	private void Start()
	{
		GameConfig.ExecuteAfterLoad( LoadIncentivizedAppInfos );
	}

	/// <summary>
	/// Sets the static instance that CApp uses for installed checks and subscribes to config
	/// updates and placement events.
	/// </summary>
	private void OnEnable()
	{
		instance = this;

		m_EventBank = new ZEventBank( 
		                             ZEventBank.Listener< GameConfigUpdatedEvent >( OnGameConfigUpdatedEvent )
		                             , ZEventBank.Listener< ContentPlacementEvent >( OnContentPlacementEvent )
		                             );
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	public bool HasGivenIncentiveForAppInstall( CApp oApp )
	{
		IncentivizedCrossPromotionAppInfo oInfo = FindIncentivizedAppInfo( oApp.BundleID );
		return ( oInfo != null && oInfo.HasGivenIncentive == true );
	}

	/// <summary>
	/// Creates a record on first show, copying the gift details from the app; saves only when the
	/// shown flag first changes to true.
	/// </summary>
	public void OnShownIncentiveForApp( CApp oApp )
	{
		IncentivizedCrossPromotionAppInfo oInfo = FindIncentivizedAppInfo( oApp.BundleID );
		if ( oInfo == null )
		{
			oInfo = new IncentivizedCrossPromotionAppInfo( oApp.BundleID, oApp.IncentivizedGiftType, oApp.IncentivizedGiftQuantity, oApp.DisplayName );
			m_IncentivizedAppInfo.Add( oInfo );
		}

		if ( oInfo.HasShownIncentive == false )
		{
			oInfo.HasShownIncentive = true;
			SaveIncentivizedAppInfos();
		}
	}

	/// <summary>
	/// Same launch-intent test as TryLaunchApp: a non-null intent means installed, and null or an
	/// exception means not installed.
	/// </summary>
	private bool HasAppInstalled( string sBundleID )
	{
		using ( AndroidJavaClass jcUnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
		{
			using ( AndroidJavaObject joActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
			{
				using ( AndroidJavaObject joPackageManager = joActivity.Call<AndroidJavaObject>( "getPackageManager" ) )
				{
					try
					{
						AndroidJavaObject joIntent = joPackageManager.Call<AndroidJavaObject>( "getLaunchIntentForPackage", sBundleID );
						if ( joIntent != null )
						{
							return true;
						}
					}
					catch ( Exception )
					{
						// Caught an exception, probably because the app is not installed
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Per-app incentive state stored as a hashtable whose keys match those read by the hashtable
	/// constructor.
	/// </summary>
	private class IncentivizedCrossPromotionAppInfo
	{
		private static readonly String BUNDLE_ID_KEY		= "BundleID";
		private static readonly String HAS_SHOWN_KEY		= "Shown";
		private static readonly String HAS_GIVEN_KEY		= "Given";
		private static readonly String GIFT_TYPE_KEY		= "GiftType";
		private static readonly String GIFT_QUANTITY_KEY	= "GiftQuantity";
		private static readonly String DISPLAY_NAME_KEY		= "DisplayName";

		public IncentivizedCrossPromotionAppInfo( string sBundleID, string sGiftType, int nGiftQuantity, string sDisplayName )
		{
			BundleID = sBundleID;
			HasShownIncentive = false;
			HasGivenIncentive = false;
			GiftType = sGiftType;
			GiftQuantity = nGiftQuantity;
			DisplayName = sDisplayName;
		}

		/// <summary>
		/// Reads back what Serialize wrote; the quantity goes through ExtractValue with a default
		/// of 0, while the other fields are cast directly.
		/// </summary>
		public IncentivizedCrossPromotionAppInfo( Hashtable oHash )
		{
			BundleID = (string) oHash[ BUNDLE_ID_KEY ];
			HasShownIncentive = (bool) oHash[ HAS_SHOWN_KEY ];
			HasGivenIncentive = (bool) oHash[ HAS_GIVEN_KEY ];
			GiftType = (string) oHash[ GIFT_TYPE_KEY ];
			GiftQuantity = oHash.ExtractValue< Hashtable, int >( GIFT_QUANTITY_KEY, 0 );
			DisplayName = (string)oHash[ DISPLAY_NAME_KEY ];
		}

		public string BundleID { get; private set; }
		public bool HasShownIncentive { get; set; }
		public bool HasGivenIncentive { get; set; }
		public string GiftType { get; set; }
		public int GiftQuantity { get; set; }
		public string DisplayName { get; set; }

		public Hashtable Serialize()
		{
			return new Hashtable()
			{
				{ BUNDLE_ID_KEY, this.BundleID },
				{ HAS_SHOWN_KEY, this.HasShownIncentive },
				{ HAS_GIVEN_KEY, this.HasGivenIncentive },
				{ GIFT_TYPE_KEY, this.GiftType},
				{ GIFT_QUANTITY_KEY, this.GiftQuantity},
				{ DISPLAY_NAME_KEY, this.DisplayName },
			};
		}
	}

	/// <summary>
	/// Writes all records as one JSON array under the V2 key and saves at once; nothing is written
	/// if encoding returns null.
	/// </summary>
	private void SaveIncentivizedAppInfos()
	{
		ArrayList aList = new ArrayList();
		foreach ( IncentivizedCrossPromotionAppInfo oInfo in m_IncentivizedAppInfo )
		{
			aList.Add( oInfo.Serialize() );
		}

		string sData = ZMiniJSON.Encode( aList );
		if ( sData != null )
		{
			LocalSaveData.setString( "CrossPromotionAppIncentivationInfo_V2", sData );
			LocalSaveData.save();
		}
	}

	/// <summary>
	/// Removes the older save key, then loads V2 records and grants the gift for each app whose
	/// incentive was shown, not yet given, and now installed. Each credited record is marked given
	/// so it pays only once, and the list is saved a single time after the loop.
	/// </summary>
	private void LoadIncentivizedAppInfos()
	{
		if ( LocalSaveData.hasKey( "CrossPromotionAppIncentivationInfo" ) )
		{
			LocalSaveData.deleteKey( "CrossPromotionAppIncentivationInfo" );
		}

		string sData = null;
		if ( LocalSaveData.hasKey( "CrossPromotionAppIncentivationInfo_V2" ) )
		{
			sData = LocalSaveData.getString( "CrossPromotionAppIncentivationInfo_V2" );
		}

		if ( String.IsNullOrEmpty( sData ) == false )
		{
			ArrayList aData = ZMiniJSON.Decode( sData ) as ArrayList;
			if ( aData != null )
			{
				foreach ( Hashtable oHash in aData )
				{
					m_IncentivizedAppInfo.Add( new IncentivizedCrossPromotionAppInfo( oHash ) );
				}
			}
		}

		bool bShouldSave = false;
		foreach ( IncentivizedCrossPromotionAppInfo oInfo in m_IncentivizedAppInfo )
		{
			if ( oInfo.HasShownIncentive == true && oInfo.HasGivenIncentive == false && HasAppInstalled( oInfo.BundleID ) == true )
			{
				string sReason = UIGlobal.Localize( "#CrossPromotionApp_Reward_Desc", oInfo.DisplayName );
				zCrazyKitchenCredits.Credit rewardCredit = new zCrazyKitchenCredits.Credit( oInfo.GiftType, oInfo.GiftQuantity, sReason, "none" );
				zCrazyKitchenCredits.instance.AddCredit( rewardCredit );
				oInfo.HasGivenIncentive = true;
				bShouldSave = true;
			}
		}

		if ( bShouldSave == true )
		{
			SaveIncentivizedAppInfos();
		}
	}

	/// <summary>
	/// Rebuilds all promos whenever the game config changes.
	/// </summary>
	private void OnGameConfigUpdatedEvent( GameConfigUpdatedEvent oEvent )
	{
		Build();
	}
	
	/// <summary>
	/// Returns the first record whose bundle ID matches, or null.
	/// </summary>
	private IncentivizedCrossPromotionAppInfo FindIncentivizedAppInfo( string sBundleID )
	{
		foreach ( var oInfo in m_IncentivizedAppInfo )
		{
			if ( oInfo.BundleID == sBundleID )
			{
				return oInfo;
			}
		}

		return null;
	}

	/// <summary>
	/// Disk cache for promo images under the persistent data path, with a download queue that
	/// retries failures and trims the folder by last access time.
	/// </summary>
	private class ImageCache
	{
		private const string DIR = "CKCrossPromo";
		/// <summary>
		/// 10 * 1024 * 1024 = 10,485,760 bytes.
		/// </summary>
		private const long MAX_CACHE_SIZE = 10 * 1024 * 1024;

		private class ImageDownloadEntry
		{
			public string URL { get; set; }
			public WWW Downloader { get; set; }
			public bool IsDownloading { get; set; }
			public float NextAttemptDelay { get; set; }
			public bool IsCanceled { get; set; }
		}

		private List< string > m_InUseImages = new List<string>();
		private List< ImageDownloadEntry > m_Downloads = new List<ImageDownloadEntry>();

		public string GetDirectory()
		{
			return Path.Combine( Application.persistentDataPath, DIR );
		}

		/// <summary>
		/// Walks the queue backwards so that RemoveAt does not skip entries. An idle entry counts
		/// down its delay; a new entry starts at 0, so it begins on the next frame with a positive
		/// deltaTime. A finished download is saved to disk and dropped, and a failed one waits 15
		/// seconds before retrying.
		/// </summary>
		public void Process()
		{
			for ( int i = m_Downloads.Count - 1; i >= 0; --i )
			{
				var oDownload = m_Downloads[ i ];
				if ( oDownload.Downloader == null || oDownload.IsDownloading == false )
				{
					oDownload.NextAttemptDelay -= Time.deltaTime;
					if ( oDownload.NextAttemptDelay < 0 )
					{
						oDownload.IsDownloading = true;
						oDownload.Downloader = new WWW( oDownload.URL );
					}
				}
				else if ( oDownload.IsDownloading == true && oDownload.Downloader.isDone == true )
				{
					oDownload.IsDownloading = false;

					if ( String.IsNullOrEmpty( oDownload.Downloader.error ) )
					{
						// move old stuff if cache is getting to large
						MakeRoomInCacheIfNecessary();

						// save texture
						PhotoUtils.saveTexture( oDownload.Downloader.texture, GetFullPath( oDownload.URL ), false );

						m_Downloads.RemoveAt( i );
					}
					else
					{
						oDownload.Downloader = null;
						oDownload.NextAttemptDelay = 15.0f;
					}
				}
			}
		}

		public void ClearInUse()
		{
			m_InUseImages.Clear();
		}

		/// <summary>
		/// Stores the full file path rather than the URL, which is the form
		/// MakeRoomInCacheIfNecessary compares against; duplicates are ignored.
		/// </summary>
		public void SetImageInUse( string sURL )
		{
			if ( String.IsNullOrEmpty ( sURL ) == true )
			{
				return;
			}

			string sPath = GetFullPath( sURL );
			if ( m_InUseImages.Contains( sPath ) == false )
			{
				m_InUseImages.Add( sPath );
			}
		}

		/// <summary>
		/// Skips empty URLs, images already on disk and URLs already queued, so repeated calls
		/// queue at most one entry per URL.
		/// </summary>
		public void Download( string sURL )
		{
			if ( String.IsNullOrEmpty ( sURL ) == true )
				return;

			if ( IsOnDisk( sURL ) == true )
				return;

			for ( int i = 0; i < m_Downloads.Count; ++i )
			{
				if ( m_Downloads[ i ].URL == sURL )
				{
					// There already is a download in process
					return;
				}
			}

			m_Downloads.Add( new ImageDownloadEntry() { URL = sURL } );
		}

		public void CancelDownload( string sURL )
		{
			for ( int i = 0; i < m_Downloads.Count; ++i )
			{
				if ( m_Downloads[ i ].URL == sURL )
				{
					m_Downloads[ i ].IsCanceled = true;
				}
			}
		}

		public void CancelDownloadsNotInUse()
		{
			for ( int i = 0; i < m_Downloads.Count; ++i )
			{
				if ( m_InUseImages.Contains( m_Downloads[ i ].URL ) == false )
				{
					m_Downloads[ i ].IsCanceled = true;
				}
			}
		}

		public bool IsOnDisk( string sURL )
		{
			string sFullPath = GetFullPath( sURL );
			return PhotoUtils.IsImageLocallyStored( sFullPath );
		}

		public Texture Load( string sURL )
		{
			return PhotoUtils.loadTexture( GetFullPath( sURL ) );
		}

		private string GetFileName( string sURL )
		{
			return sURL.Replace( "://", "_" ).Replace( "/", "_" );
		}

		private string GetFullPath( string sURL )
		{
			return Path.Combine( GetDirectory(), GetFileName( sURL ) );
		}

		/// <summary>
		/// Runs before each save. When the folder holds at least 10 MiB, files are sorted from
		/// least recently accessed and deleted until the total is no more than the limit, skipping
		/// paths marked in use.
		/// </summary>
		private void MakeRoomInCacheIfNecessary()
		{
			if ( Directory.Exists( GetDirectory() ) == false )
			{
				return;
			}

			string[] aFilePathes = Directory.GetFiles( GetDirectory() );
			if ( aFilePathes == null || aFilePathes.Length < 1 )
			{
				return;
			}
			
			FileInfo[] aFiles = new FileInfo[ aFilePathes.Length ];
			for ( int i = 0; i < aFilePathes.Length; ++i )
			{
				aFiles[ i ] = new FileInfo( aFilePathes[ i ] );
			}

			long nCacheSize = 0;
			for ( int i = 0; i < aFiles.Length; ++i )
			{
				nCacheSize += aFiles[ i ].Length;
			}

			if ( nCacheSize >= MAX_CACHE_SIZE )
			{
				Array.Sort( aFiles, CompareFiles );

				for ( int i = 0; i < aFiles.Length && nCacheSize > MAX_CACHE_SIZE; ++i )
				{
					if ( m_InUseImages.Contains( aFiles[ i ].FullName ) == false )
					{
						nCacheSize -= aFiles[ i ].Length;
						File.Delete( aFiles[ i ].FullName );
					}
				}
			}
		}

		/// <summary>
		/// Orders files by ascending LastAccessTime, so the oldest-accessed files are deleted
		/// first.
		/// </summary>
		private int CompareFiles( FileInfo f1, FileInfo f2 )
		{
			if ( f1.LastAccessTime < f2.LastAccessTime )
			{
				return -1;
			}
			else if ( f1.LastAccessTime > f2.LastAccessTime )
			{
				return 1;
			}
			return 0;
		}
	}
}
