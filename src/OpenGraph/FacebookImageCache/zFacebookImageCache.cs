/*
 * Delivers user profile images, either a head texture or a Facebook picture, to callers through
 * callbacks. getFacebookIcon first checks the texture already held on the zUser, then joins a
 * pending request for the same user, or builds a new entry. HandleRequest tries a synchronous
 * local load and otherwise queues an async loader coroutine; at most m_nMaxConcurrentDownloads of
 * these run at once, and each may chain one follow-up loader. Network fetches go through a second
 * queue that Update drains, where several callers can share one download through handles. Loaded
 * textures are stored on the zUser with setTexture2D before the callbacks run.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
	This class manages image requests from Facebook.

	It's important to call methods with the `sForceIconType` set to either an empty string, `HeadTexture`, or `FacebookIcon` when
	asking for images *specifically* identified by Facebook.

	For example, if a user went through a tutorial where he specified his headtexture, and later went to a Facebook invite screen,
	`HeadTexture` would still be returned for that user when calling methods like `getFacebookIcon`.  This is because the `HeadTexture`
	is the higher priority image, and will always be returned first unless:
		1) It is not available
		2) `sForceIconType` is passed with the string `FacebookIcon` as the value.

	The additional requirement then is to call methods like `getFacebookIcon` with `sForceIconType` set to `HeadTexture` or `FacebookIcon`
	respectively.  This would signal the method to force the image to the link that you're concerned with.
*/

public class zFacebookImageCache : MonoBehaviour
{
	private static string ICON_TYPE_HEAD_TEXTURE = "HeadTexture";
	/// <summary>
	/// Built from the enum member's name when the class is first used, so it always matches the key
	/// that zUser methods receive from zUser.data.FacebookIcon.
	/// </summary>
	private static string ICON_TYPE_FACEBOOK_ICON = zUser.data.FacebookIcon.ToString();
	
	/// <summary>
	/// Assigned in Awake, so the last component to awake wins and the value is null before any
	/// Awake has run.
	/// </summary>
	public static zFacebookImageCache instance { get; private set; }

	/// <summary>
	/// sIconType is the type actually loaded, or an empty string when nothing could be loaded,
	/// because FinishRequest turns a null type into empty.
	/// </summary>
	public delegate void TextureLoadedCallback( zUser user, string sIconType );
	public delegate void TextureUnloadCallback( zUser user );
	
	#region private class definitions
	
	/// <summary>
	/// One pending load for a user and force type; later callers asking for the same image add
	/// their callbacks here instead of starting another load.
	/// </summary>
	private class zFacebookIconRequestEntry
	{	
		public zUser mUser;
		public List<TextureLoadedCallback> mLoadedCallback;
		public List<TextureUnloadCallback> mUnloadCallback;
		
		// keepInMemory is default to false.  We don't want to keep all the pictures
		// in the memory and cause memory overflow.  We only keep defaultFacebookPicture
		// in memory for obvious reason.
		public bool mKeepInMemory = false;
		
		/// <summary>
		/// Always overwritten by getFacebookIcon's iconDimension, whose default is 96, and used as
		/// both width and height of the Facebook picture URL.
		/// </summary>
		public int mIconDimension = 128;
		
		/// <summary>
		/// Keeps the force type exactly as passed. HandleRequest normalises only a local copy, so
		/// EntryMatches and the loaders still see this raw value.
		/// </summary>
		public string mForceIconType;

		/// <summary>
		/// Non-null only while DownloadTexture is waiting, which is why every cancel path checks it
		/// for null first.
		/// </summary>
		public zFacebookImageCache.TextureDownloadRequestHandle mTextureDownloadHandle;
	}
	
	/// <summary>
	/// Filled by DownloadTexture's completion callback; Texture stays null on failure or cancel.
	/// </summary>
	private class DownloadTextureResult
	{
		public Texture2D Texture { get; set; }
		public string IconType { get; set; }
	}

	/// <summary>
	/// Loaders are coroutines, so they cannot return a value and write into the LoadTextureResult
	/// they are given instead.
	/// </summary>
	private delegate IEnumerator AsyncTextureLoadDelegate( zFacebookIconRequestEntry oEntry, LoadTextureResult oResult );

	private class AsyncLoadTextureRequest
	{
		public AsyncTextureLoadDelegate AsyncFunction { get; set; }
		public zFacebookIconRequestEntry Entry { get; set; }

		public AsyncLoadTextureRequest( AsyncTextureLoadDelegate oAsyncFunction, zFacebookIconRequestEntry oEntry )
		{
			this.AsyncFunction = oAsyncFunction;
			this.Entry = oEntry;
		}
	}

	/// <summary>
	/// Has three outcomes: Texture and IconType set means done; AsyncRequest set means more work is
	/// queued; everything null means nothing could be loaded, and the callbacks then get an empty
	/// type.
	/// </summary>
	private class LoadTextureResult
	{
		public Texture2D Texture { get; set; }
		public string IconType { get; set; }
		public AsyncLoadTextureRequest AsyncRequest { get; set; }
	}

	/// <summary>
	/// Given to each caller of RequestTextureDownload. Several handles can point at one shared
	/// download.
	/// </summary>
	public abstract class TextureDownloadRequestHandle
	{
		public delegate void CompletionCallback( bool bSuccess, Texture2D oTexture );

		public enum Priority
		{
			Low,
			High,
		}

		public abstract void CancelRequest();
		public abstract void SetPriority( Priority ePriority );

		public abstract bool IsFinished();
	}

	/// <summary>
	/// Registers itself on the shared request when constructed and detaches on cancel or finish, so
	/// a detached handle never touches the shared request again.
	/// </summary>
	protected class TextureDownloadRequestHandleImpl : TextureDownloadRequestHandle
	{
		public TextureDownloadRequestHandleImpl( TextureDownloadRequestInternal oInternal, CompletionCallback oCallback )
		{
			m_Callback = oCallback;
			m_Internal = oInternal;
			m_Internal.Requests.Add( this );
			m_IsFinished = false;
		}

		/// <summary>
		/// Fires no callback. When the last handle is removed, the shared request reports
		/// IsCancelled and PerformDownload stops on its next frame. IsFinished turns true here,
		/// which also ends DownloadTexture's wait loop.
		/// </summary>
		public override void CancelRequest()
		{
			if ( m_Internal != null )
			{
				m_Internal.CancelRequest( this );
			}

			m_Internal = null;
			m_IsFinished = true;
		}

		/// <summary>
		/// Changes the shared request, so it affects every handle on it, and it can never lower the
		/// priority.
		/// </summary>
		public override void SetPriority( Priority ePriority )
		{
			// Only increases priority
			if ( m_Internal != null && ePriority > m_Internal.DownloadPriority )
			{
				m_Internal.DownloadPriority = ePriority;
			}
		}

		public override bool IsFinished()
		{
			return m_IsFinished;
		}

		/// <summary>
		/// Sets the flag before calling back, so the callback already sees IsFinished as true.
		/// </summary>
		public void Finish( bool bSuccess, Texture2D oTexture )
		{
			m_IsFinished = true;

			if ( m_Callback != null )
			{
				m_Callback( bSuccess, oTexture );
			}
			m_Internal = null;
		}

		TextureDownloadRequestHandle.CompletionCallback m_Callback;
		TextureDownloadRequestInternal m_Internal;

		bool m_IsFinished;
	}

	/// <summary>
	/// One download for a URL and local filename pair, shared by every handle listed in Requests.
	/// </summary>
	protected class TextureDownloadRequestInternal
	{
		public TextureDownloadRequestInternal( string sURL, string sLocalFilename, TextureDownloadRequestHandle.Priority ePriority = TextureDownloadRequestHandle.Priority.Low )
		{
			URL = sURL;
			if (sURL != null)
			{
				URL = sURL.Replace("http:", "https:");
			}
			LocalFilename = sLocalFilename;
			DownloadPriority = ePriority;
			Requests = new List<TextureDownloadRequestHandleImpl>();
			m_IsFinished = false;
		}

		public List<TextureDownloadRequestHandleImpl> Requests { get; set; }
		public string URL { get; private set; }
		public string LocalFilename { get; private set; }
		public TextureDownloadRequestHandle.Priority DownloadPriority { get; set; }
		bool m_IsFinished;

		/// <summary>
		/// Also true after Finish, because Finish clears Requests.
		/// </summary>
		public bool IsCancelled()
		{
			return Requests.Count < 1;
		}

		public bool IsFinished()
		{
			return m_IsFinished;
		}

		public void CancelRequest( TextureDownloadRequestHandleImpl oHandle )
		{
			Requests.Remove( oHandle );
		}

		/// <summary>
		/// Each handle still attached gets the same result, then the list is emptied so no handle
		/// can be called twice.
		/// </summary>
		public void Finish( bool bSuccess, Texture2D oTexture )
		{
			m_IsFinished = true;

			foreach( TextureDownloadRequestHandleImpl oHandle in Requests )
			{
				oHandle.Finish( bSuccess, oTexture );
			}

			Requests.Clear();
		}

		/// <summary>
		/// Waits for the download, limited by a 15-second budget that is reduced by each frame's
		/// deltaTime, and abandons it on timeout or cancel. It checks the image, tries to save it
		/// to LocalFilename, and always ends by calling Finish.
		/// </summary>
		public IEnumerator PerformDownload()
		{
			bool bSuccess = false;
			Texture2D oTexture = null;

			WWW oWWW = new WWW( URL );
			
			// Wait for URL to download
			float fTimeRemaining = 15.0f;
			while( !oWWW.isDone )
			{
				fTimeRemaining -= Time.deltaTime;

				if ( fTimeRemaining <= 0.0f || IsCancelled() )
				{
					// An abandoned WWW is passed to ZWWWDisposer instead of being used further.
					ZWWWDisposer.Register( oWWW );
					break;
				}
				yield return null;
			}

			// For example, finishing with 2.3 seconds left, not cancelled and with an empty error
			// counts as success. A timeout leaves fTimeRemaining at 0 or below, which makes it a
			// failure even if the data arrived later.
			bSuccess = IsCancelled() == false && fTimeRemaining > 0.0f && string.IsNullOrEmpty( oWWW.error );
			if ( bSuccess )
			{
				try
				{
					oTexture = oWWW.texture;
					if ( oTexture.width == 8 && oTexture.height == 8 )
					{
						// Not a valid image
						bSuccess = false;
						oTexture = null;
					}
					else
					{
						try
						{
							// A failed save is ignored; the texture is still delivered to the
							// handles.
							PhotoUtils.saveTexture( oTexture, LocalFilename, false );
						}
						catch( Exception )
						{
						}
					}
				}
				catch( Exception )
				{
				}
			}

			// Runs on every path, including failure and cancel, so waiting handles always
			// complete; if cancelled, Requests is empty and nobody is called.
			Finish( bSuccess, oTexture );
		}
	}
	
	#endregion

	// stores the default facebook image.
	private Texture2D m_DefaultFacebookIcon;

	/// <summary>
	/// Load requests waiting for a slot; FindRequestEntry searches this list and
	/// m_CurrentProcessingRequests to merge duplicate requests.
	/// </summary>
	private List< AsyncLoadTextureRequest > m_QueuedRequests = new List< AsyncLoadTextureRequest >();
	/// <summary>
	/// Requests whose HandleAsyncRequest coroutine is running; its length counts against
	/// m_nMaxConcurrentDownloads.
	/// </summary>
	private List< AsyncLoadTextureRequest > m_CurrentProcessingRequests = new List< AsyncLoadTextureRequest >();

	/// <summary>
	/// Network downloads waiting in first-in, first-out order, started by Update, separate from the
	/// load-request lists above.
	/// </summary>
	private Queue< TextureDownloadRequestInternal > m_TextureDownloadRequests = new Queue<TextureDownloadRequestInternal>();
	private List< TextureDownloadRequestInternal > m_CurrentDownloadingRequests = new List< TextureDownloadRequestInternal >();

	/// <summary>
	/// The same cap limits both running loaders and running downloads. Update sets it to 1 on
	/// low-memory devices, and nothing shown raises it again.
	/// </summary>
	private int m_nMaxConcurrentDownloads = 10;
	
	/// <summary>
	/// Sets instance, then moves PNG files left directly in persistentDataPath into the per-user
	/// cache folders, choosing the folder by filename prefix.
	/// </summary>
	void Awake ()
	{
		instance = this;
		
		// When we started to clean up multiple user support, image cache folder was not in place, so migrate them
		string sExternalDataPath = Application.persistentDataPath;
		if ( Directory.Exists( sExternalDataPath ) )
		{
			string[] aPNGs = Directory.GetFiles( sExternalDataPath );
			if ( aPNGs != null && aPNGs.Length > 0 )
			{
				string sDstDir = zUser.getLocalIconCacheFolder();
				// Files starting with "zUser_F" go to the icon cache folder; "zUser_L" and
				// "zUser_z" go to the icon file folder. The same array is reused because no file
				// matches two prefixes.
				MovePNGs( aPNGs, "zUser_F", sDstDir );
				
				sDstDir = zUser.getLocalIconFileFolder();
				MovePNGs( aPNGs, "zUser_L", sDstDir );
				MovePNGs( aPNGs, "zUser_z", sDstDir );	// as of Sept 2014, the data folder name is changed to use zsid, therefore the prefix is "zUser_z"
			}
		}
	}

	/// <summary>
	/// Moves nothing when CreatePath returns a non-null value. Matching is case-sensitive, on both
	/// the prefix and the ".png" ending.
	/// </summary>
	private static void MovePNGs( string[] aFiles, string sPrefix, string sDstDir )
	{
		if ( ZFileUtils.CreatePath( sDstDir ) != null )
			return;

		foreach( string sSrcFilePath in aFiles )
		{
			string sFilename = Path.GetFileName( sSrcFilePath );
			if ( sFilename.StartsWith( sPrefix ) && sFilename.EndsWith( ".png" ) )
			{
				string sDstFilePath = Path.Combine( sDstDir, sFilename );
				ZFileUtils.RenameFile( sSrcFilePath, sDstFilePath );
			}
		}
	}
	
	/// <summary>
	/// Queued requests are dropped without any callback. Running requests are not removed; their
	/// downloads are cancelled, so their loaders go on to their local or fallback steps and still
	/// call FinishRequest.
	/// </summary>
	public void unloadAll()
	{
		m_QueuedRequests.Clear();
		for( int nIndex = 0; nIndex < m_CurrentProcessingRequests.Count; nIndex++ )
		{
			AsyncLoadTextureRequest oRequest = m_CurrentProcessingRequests[ nIndex ];
			if ( oRequest.Entry.mTextureDownloadHandle != null )
			{
				oRequest.Entry.mTextureDownloadHandle.CancelRequest();
			}
		}
	}

	/// <summary>
	/// With an empty force type, the HeadTexture already held in memory is checked, so a user with
	/// only a Facebook icon in memory still goes through the request path. On that fast path only
	/// loadedCallback runs and unloadCallback is not stored. When joining a pending request, this
	/// caller's bKeepInMemory and iconDimension are ignored.
	/// </summary>
	public void getFacebookIcon( zUser oUser, TextureLoadedCallback loadedCallback, TextureUnloadCallback unloadCallback,
		string sForceIconType = "", bool bKeepInMemory = false, int iconDimension = 96 )
	{
		string sIconType = string.IsNullOrEmpty( sForceIconType ) ? ICON_TYPE_HEAD_TEXTURE : sForceIconType;
		Texture2D texture = oUser.getTexture2D( sIconType );
		if (texture != null)
		{
			if ( loadedCallback != null )
			{
				loadedCallback( oUser, sIconType );
			}
			return;
		}

		// An empty force type matches any pending entry for this user, whatever type that entry
		// was forced to.
		AsyncLoadTextureRequest oExistingRequest = FindRequestEntry( oUser, sForceIconType );
		if ( oExistingRequest != null )
		{
			if ( loadedCallback != null )
			{
				oExistingRequest.Entry.mLoadedCallback.Add( loadedCallback );
			}
			if ( unloadCallback != null )
			{	
				oExistingRequest.Entry.mUnloadCallback.Add( unloadCallback );
			}
		}
		else
		{
			zFacebookIconRequestEntry oEntry = new zFacebookIconRequestEntry();
			oEntry.mUser = oUser;
			oEntry.mKeepInMemory = bKeepInMemory;
			oEntry.mIconDimension = iconDimension;
			oEntry.mForceIconType = sForceIconType;

			oEntry.mLoadedCallback = new List< TextureLoadedCallback >();
			if ( loadedCallback != null )
			{
				oEntry.mLoadedCallback.Add( loadedCallback );
			}
			
			oEntry.mUnloadCallback = new List< TextureUnloadCallback >();
			if ( unloadCallback != null )
			{
				oEntry.mUnloadCallback.Add( unloadCallback );
			}

			// If a local load succeeds, the callbacks fire before getFacebookIcon returns.
			HandleRequest( oEntry );
		}
	}

	/// <summary>
	/// Removes one callback, matched by delegate equality. A running entry keeps running even with
	/// no callbacks left, but a queued entry is dropped once it has none.
	/// </summary>
	public void CancelLoadRequest( zUser oUser, string sForceIconType, TextureLoadedCallback oCallback )
	{
		if ( oUser != null )
		{
			AsyncLoadTextureRequest oExistingRequest = FindRequestEntryInList( m_CurrentProcessingRequests, oUser, sForceIconType );
			if ( oExistingRequest != null )
			{
				oExistingRequest.Entry.mLoadedCallback.Remove( oCallback );
			}
			else
			{
				oExistingRequest = FindRequestEntryInList( m_QueuedRequests, oUser, sForceIconType );
				if ( oExistingRequest != null )
				{
					oExistingRequest.Entry.mLoadedCallback.Remove( oCallback );
					if ( oExistingRequest.Entry.mLoadedCallback.Count < 1 )
					{
						m_QueuedRequests.Remove( oExistingRequest );
					}
				}
			}
		}
	}

	/// <summary>
	/// Acts only on running entries that are downloading at that moment. The loader then continues
	/// with its fallbacks, so callbacks can still fire.
	/// </summary>
	public void CancelDownload( zUser oUser, string sForceIconType )
	{
		if ( oUser != null )
		{
			AsyncLoadTextureRequest oExistingRequest = FindRequestEntryInList( m_CurrentProcessingRequests, oUser, sForceIconType );
			if ( oExistingRequest != null  )
			{
				if ( oExistingRequest.Entry.mTextureDownloadHandle != null )
				{
					oExistingRequest.Entry.mTextureDownloadHandle.CancelRequest();
				}
			}
		}
	}

	private AsyncLoadTextureRequest FindRequestEntry( zUser oUser, string sForceIconType )
	{
		AsyncLoadTextureRequest oEntry = FindRequestEntryInList( m_CurrentProcessingRequests, oUser, sForceIconType );
		if ( oEntry != null )
			return oEntry;

		return FindRequestEntryInList( m_QueuedRequests, oUser, sForceIconType );
	}

	private AsyncLoadTextureRequest FindRequestEntryInList( List< AsyncLoadTextureRequest > oList, zUser oUser, string sForceIconType )
	{
		for( int nCurrentIndex = 0; nCurrentIndex < oList.Count; nCurrentIndex++ )
		{
			AsyncLoadTextureRequest oCurrentRequest = oList[ nCurrentIndex ];
			if ( EntryMatches( oCurrentRequest.Entry, oUser, sForceIconType ) )
			{
				return oCurrentRequest;
			}
		}

		return null;
	}

	/// <summary>
	/// Matching is by localID. The check is one-sided: asking for "HeadTexture" does not match a
	/// pending entry that has an empty force type, but asking with an empty type matches either.
	/// </summary>
	private bool EntryMatches( zFacebookIconRequestEntry oEntry, zUser oUser, string sForceIconType )
	{
		if ( oEntry.mUser.localID == oUser.localID )
		{
			if ( String.IsNullOrEmpty( sForceIconType ) )
			{
				return true;
			}
			return oEntry.mForceIconType == sForceIconType;
		}

		return false;
	}

	/// <summary>
	/// Any force type other than the two known ones is treated as empty. HeadTexture goes to
	/// LoadHeadTexture; empty or FacebookIcon goes to LoadFacebookIcon.
	/// </summary>
	private void HandleRequest( zFacebookIconRequestEntry oEntry )
	{
		string sForceIconType = oEntry.mForceIconType;
		if ( !string.IsNullOrEmpty( sForceIconType ) && 
				sForceIconType != ICON_TYPE_HEAD_TEXTURE &&
				sForceIconType != ICON_TYPE_FACEBOOK_ICON )
		{
			sForceIconType = string.Empty;
		}

		LoadTextureResult result = null;
		if ( sForceIconType == ICON_TYPE_HEAD_TEXTURE )
		{
			result = LoadHeadTexture( oEntry );
		}
		else
		{
			result = LoadFacebookIcon( oEntry );
		}

		if ( result.AsyncRequest != null )
		{
			// Queue Async request
			QueueAsyncRequest( result.AsyncRequest );
		}
		else
		{
			FinishRequest( oEntry, result.Texture, result.IconType );
		}
	}

	private void QueueAsyncRequest( AsyncLoadTextureRequest oRequest )
	{
		m_QueuedRequests.Add( oRequest );
		ProcessRequestQueue();
	}

	/// <summary>
	/// For example, with a cap of 10, 7 running and 5 queued, min(5, 3) gives 3 started. If the cap
	/// drops below the running count, the bound is negative and nothing starts.
	/// </summary>
	private void ProcessRequestQueue()
	{
		int nMaxIterations = Math.Min( m_QueuedRequests.Count, m_nMaxConcurrentDownloads - m_CurrentProcessingRequests.Count );
		for( int nIndex = 0; nIndex < nMaxIterations; nIndex++ )
		{
			// Takes the oldest queued request first, so requests start in the order they were
			// queued.
			AsyncLoadTextureRequest oRequest = AIUtils.PopFirst( m_QueuedRequests );
			m_CurrentProcessingRequests.Add( oRequest );

			StartCoroutine( HandleAsyncRequest( oRequest ) );
		}
	}

	/// <summary>
	/// Runs the loader and at most one follow-up loader it requests; an AsyncRequest set by the
	/// follow-up is ignored. Afterwards it removes the original request from the running list and
	/// refills free slots.
	/// </summary>
	private IEnumerator HandleAsyncRequest( AsyncLoadTextureRequest oRequest )
	{
		LoadTextureResult oResult = new LoadTextureResult();
		AsyncLoadTextureRequest oOriginalRequest = oRequest;

		// Perform async load
		yield return StartCoroutine( oRequest.AsyncFunction( oRequest.Entry, oResult ) );

		// If we have another async function to run, run it now
		if ( oResult.AsyncRequest != null )
		{
			oRequest = oResult.AsyncRequest;
			oResult = new LoadTextureResult();
			yield return StartCoroutine( oRequest.AsyncFunction( oRequest.Entry, oResult ) );
		}

		// Uses the follow-up's entry, which is the same entry object on every path the loaders
		// shown here create.
		FinishRequest( oRequest.Entry, oResult.Texture, oResult.IconType );

		// We're done, cleanup
		m_CurrentProcessingRequests.Remove( oOriginalRequest );
		ProcessRequestQueue();
	}

	/// <summary>
	/// Count is read on every pass, so callbacks added while these run are also called.
	/// </summary>
	private void FinishRequest( zFacebookIconRequestEntry oEntry, Texture2D oTexture, string sIconType )
	{
		if ( sIconType == null )
		{
			sIconType = string.Empty;
		}

		for ( int i = 0; i < oEntry.mLoadedCallback.Count; i++ )
		{
			oEntry.mLoadedCallback[ i ]( oEntry.mUser, sIconType );
		}
	}

	#region User Head Texture loading

	/// <summary>
	/// A local file is used only when it exists and ShouldAttemptLocalHeadTextureLoad judges it
	/// current; otherwise the async loader is queued.
	/// </summary>
	private LoadTextureResult LoadHeadTexture( zFacebookIconRequestEntry oEntry )
	{
		LoadTextureResult oResult = new LoadTextureResult();

		// Try to load the texture locally
		if ( oEntry.mUser.isIconLocallyStored( ICON_TYPE_HEAD_TEXTURE ) && ShouldAttemptLocalHeadTextureLoad( oEntry.mUser ) )
		{
			Texture2D oTexture = oEntry.mUser.loadIcon( ICON_TYPE_HEAD_TEXTURE );
			if ( oTexture != null )
			{
				oResult.Texture = oTexture;
				oResult.IconType = ICON_TYPE_HEAD_TEXTURE;
				return oResult;
			}
		}

		// Can't load Locally.  Queue up an async read
		AsyncLoadTextureRequest oRequest = new AsyncLoadTextureRequest( LoadHeadTextureAsync, oEntry );
		oResult.AsyncRequest = oRequest;
		return oResult;
	}

	/// <summary>
	/// Tries three sources in order: the cloud copy, then the local file whatever its age, then the
	/// Facebook icon path. That last path's async request becomes HandleAsyncRequest's follow-up.
	/// </summary>
	private IEnumerator LoadHeadTextureAsync( zFacebookIconRequestEntry oEntry, LoadTextureResult oResult )
	{
		// Try to download texture from cloud
		if ( oEntry.mUser.hasIconOnCloud( ICON_TYPE_HEAD_TEXTURE ) )
		{
			string sIconURLKey = zUser.getIconURLKey( ICON_TYPE_HEAD_TEXTURE );
			string sURL = oEntry.mUser.getString( sIconURLKey, string.Empty, UserDataStore.LocalAndServer );

			// Save to the zUser folder rather than the FacebookIcon file name, to avoid temporary cache corruption
			string sFilename = zUser.getLocalIconFilename( oEntry.mUser.localID, ICON_TYPE_HEAD_TEXTURE );
			
			DownloadTextureResult oLoadedTextureInfo = new DownloadTextureResult();
			yield return StartCoroutine( DownloadTexture( sURL, sFilename, ICON_TYPE_HEAD_TEXTURE, oEntry, oLoadedTextureInfo ) );
			if ( oLoadedTextureInfo.Texture != null )
			{
				oEntry.mUser.setTexture2D( ICON_TYPE_HEAD_TEXTURE, oLoadedTextureInfo.Texture, UserDataStore.LocalAndServer );
				// For the current user, it copies the server crop coordinates to the local key and
				// sets IsUsingCroppedServerImage, which ShouldAttemptLocalHeadTextureLoad reads.
				if (oEntry.mUser == zCurrentUser.instance)
				{
					string sNewCoordinates = oEntry.mUser.getString( "HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer );
					oEntry.mUser.setString( "LocalHeadTextureCoordindates", sNewCoordinates, UserDataStore.Local );
					LocalSaveData.setBool( "IsUsingCroppedServerImage", true );
				}
				oResult.Texture = oLoadedTextureInfo.Texture;
				oResult.IconType = ICON_TYPE_HEAD_TEXTURE;
				yield break;
			}
		}

		if ( oEntry.mUser.isIconLocallyStored(ICON_TYPE_HEAD_TEXTURE) )
		{
			Texture2D oTexture = oEntry.mUser.loadIcon( ICON_TYPE_HEAD_TEXTURE );
			if ( oTexture != null )
			{
				oResult.Texture = oTexture;
				oResult.IconType = ICON_TYPE_HEAD_TEXTURE;
				yield break;
			}
		}
			
		// Can't load Locally.  Convert to a load Face Icon request
		LoadTextureResult oLoadIconResult = LoadFacebookIcon( oEntry );
		oResult.Texture = oLoadIconResult.Texture;
		oResult.IconType = oLoadIconResult.IconType;
		oResult.AsyncRequest = oLoadIconResult.AsyncRequest;
	}

	#endregion

	#region Facebook Icon loading

	/// <summary>
	/// An invalid request returns an empty result. A user flagged to use the default icon reuses
	/// the cached default once it exists. Otherwise, users without the app load from a stored URL
	/// and other users load by Facebook ID.
	/// </summary>
	private LoadTextureResult LoadFacebookIcon( zFacebookIconRequestEntry oEntry )
	{
		LoadTextureResult oResult = new LoadTextureResult();

		if ( IsValidFacebookIconRequest( oEntry ) == false )
		{
			return oResult;
		}

		if ( oEntry.mUser.getBool( zUser.data.IsUsingDefaultFacebookIcon, false, UserDataStore.LocalAndServer ) &&
			m_DefaultFacebookIcon != null )
		{
			// Load the default
			oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, m_DefaultFacebookIcon, UserDataStore.LocalAndServer );
			oResult.Texture = m_DefaultFacebookIcon;
			oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
		}
		else
		{
			if ( oEntry.mForceIconType != ICON_TYPE_HEAD_TEXTURE && oEntry.mUser.getBool( zUser.data.HasAppInstalled, false, UserDataStore.LocalAndServer ) == false )
			{
				// Web URL.  Probably an invitable friend
				return LoadInvitableFriendFacebookIcon( oEntry );
			}
			else
			{
				// Use facebook ID to download icon
				return LoadInstalledFacebookIcon( oEntry );
			}
		}

		return oResult;
	}

	/// <summary>
	/// An empty URL gives an empty result. Otherwise it reads the temp cache file named after the
	/// URL and queues a download only when that file gives no texture.
	/// </summary>
	private LoadTextureResult LoadInvitableFriendFacebookIcon( zFacebookIconRequestEntry oEntry )
	{
		LoadTextureResult oResult = new LoadTextureResult();

		string sIconURLKey = zUser.getIconURLKey( ICON_TYPE_FACEBOOK_ICON );
		string sURL = oEntry.mUser.getString( sIconURLKey, string.Empty, UserDataStore.LocalAndServer );
		if (!String.IsNullOrEmpty(sURL))
		{
			// First try to load the file
			string sCachedImageFileName = GetTempImageFileName( sURL );
			Texture2D oTexture = LoadFromTempImageCache( sCachedImageFileName );
			if ( oTexture != null )
			{
				oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, oTexture, UserDataStore.LocalAndServer );
				oResult.Texture = oTexture;
				oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
			}
			else
			{
				oResult.AsyncRequest = new AsyncLoadTextureRequest( LoadInvitableFriendFacebookIconAsync, oEntry );
			}
		}

		return oResult;
	}

	/// <summary>
	/// Downloads with no local filename, then writes the image to the temp cache itself. The first
	/// image downloaded for a default-icon user becomes the shared m_DefaultFacebookIcon.
	/// </summary>
	private IEnumerator LoadInvitableFriendFacebookIconAsync( zFacebookIconRequestEntry oEntry, LoadTextureResult oResult )
	{
		string sIconURLKey = zUser.getIconURLKey( ICON_TYPE_FACEBOOK_ICON );
		string sURL = oEntry.mUser.getString( sIconURLKey, string.Empty, UserDataStore.LocalAndServer );

		// Download the texture (store in app cache)
		DownloadTextureResult oLoadedTextureInfo = new DownloadTextureResult();
		yield return StartCoroutine( DownloadTexture( sURL, null, ICON_TYPE_FACEBOOK_ICON, oEntry, oLoadedTextureInfo ) );
		if ( oLoadedTextureInfo.Texture != null )
		{
			if ( oEntry.mUser.getBool( zUser.data.IsUsingDefaultFacebookIcon, false, UserDataStore.LocalAndServer ) && m_DefaultFacebookIcon == null )
			{
				m_DefaultFacebookIcon = oLoadedTextureInfo.Texture;
			}

			string sCachedImageFileName = GetTempImageFileName( sURL );
			WriteToTempImageCache( oLoadedTextureInfo.Texture, sCachedImageFileName );

			oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, oLoadedTextureInfo.Texture, UserDataStore.LocalAndServer );

			oResult.Texture = oLoadedTextureInfo.Texture;
			oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
		}
	}

	/// <summary>
	/// The local file is used only when it exists and is under a week old; otherwise the ID-based
	/// download is queued.
	/// </summary>
	private LoadTextureResult LoadInstalledFacebookIcon( zFacebookIconRequestEntry oEntry )
	{
		LoadTextureResult oResult = new LoadTextureResult();

		// Try to load locally first
		if ( oEntry.mUser.isIconLocallyStored(zUser.data.FacebookIcon) && ShouldAttemptLocalFacebookIconLoad( oEntry.mUser ) )
		{
			Texture2D oTexture = oEntry.mUser.loadIcon(zUser.data.FacebookIcon);
			if ( oTexture != null )
			{
				oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, oTexture, UserDataStore.LocalAndServer );
				oResult.Texture = oTexture;
				oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
			}
		}

		if ( oResult.Texture == null )
		{
			// Unable to load locally, begin an async request
			oResult.AsyncRequest = new AsyncLoadTextureRequest( LoadInstalledFacebookIconAsync, oEntry );
		}

		return oResult;
	}

	/// <summary>
	/// Builds a square picture URL of mIconDimension from the Facebook ID, and PerformDownload
	/// saves the result to the user's FacebookIcon file. With no ID, or if the download fails, it
	/// falls back to the local file whatever its age; if that also fails, the result stays empty.
	/// </summary>
	private IEnumerator LoadInstalledFacebookIconAsync( zFacebookIconRequestEntry oEntry, LoadTextureResult oResult )
	{
		string sFacebookID = oEntry.mUser.getString( zUser.data.FacebookId, string.Empty, UserDataStore.LocalAndServer );
		if ( !string.IsNullOrEmpty( sFacebookID ) )
		{
			string sURL = FBUtil.GetPictureURL( sFacebookID, oEntry.mIconDimension, oEntry.mIconDimension, null, true );
			string sFilename = zUser.getLocalIconFilename(oEntry.mUser.localID, ICON_TYPE_FACEBOOK_ICON);
			DownloadTextureResult oLoadedTextureInfo = new DownloadTextureResult();
			yield return StartCoroutine( DownloadTexture( sURL, sFilename, ICON_TYPE_FACEBOOK_ICON, oEntry, oLoadedTextureInfo ) );
			if ( oLoadedTextureInfo.Texture != null )
			{
				if ( oEntry.mUser.getBool( zUser.data.IsUsingDefaultFacebookIcon, false, UserDataStore.LocalAndServer ) && m_DefaultFacebookIcon == null )
				{
					m_DefaultFacebookIcon = oLoadedTextureInfo.Texture;
				}
				oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, oLoadedTextureInfo.Texture, UserDataStore.LocalAndServer );
				oResult.Texture = oLoadedTextureInfo.Texture;
				oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
				yield break;
			}
		}

		if ( oEntry.mUser.isIconLocallyStored(zUser.data.FacebookIcon) )
		{
			// Try to reload Locally
			Texture2D oTexture = oEntry.mUser.loadIcon(zUser.data.FacebookIcon);
			if ( oTexture != null )
			{
				oEntry.mUser.setTexture2D( ICON_TYPE_FACEBOOK_ICON, oTexture, UserDataStore.LocalAndServer );
				oResult.Texture = oTexture;
				oResult.IconType = ICON_TYPE_FACEBOOK_ICON;
				yield break;
			}
		}
	}

	/// <summary>
	/// Users with the app are always valid. Users without it are valid only if they are not forced
	/// to HeadTexture and have an icon URL.
	/// </summary>
	private bool IsValidFacebookIconRequest( zFacebookIconRequestEntry oEntry )
	{
		if ( oEntry.mUser.getBool( zUser.data.HasAppInstalled, false, UserDataStore.LocalAndServer ) == false )
		{
			// Users without the app have no head texture
			if ( oEntry.mForceIconType == ICON_TYPE_HEAD_TEXTURE )
			{
				return false;
			}

			// Invitable friends need an icon URL
			string sIconURLKey = zUser.getIconURLKey( ICON_TYPE_FACEBOOK_ICON );
			string sURL = oEntry.mUser.getString( sIconURLKey, string.Empty, UserDataStore.LocalAndServer );
			if ( string.IsNullOrEmpty( sURL ) )
			{
				return false;
			}
		}

		return true;
	}
	#endregion

	/// <summary>
	/// Puts the handle on the entry so the cancel methods can reach it. It waits until the callback
	/// has run or the handle is finished, which also covers cancel, and then clears the handle.
	/// </summary>
	private IEnumerator DownloadTexture( string sURL, string sFilename, string sIconType, zFacebookIconRequestEntry oEntry, DownloadTextureResult oLoadedTextureInfo )
	{
		bool bDownloadFinished = false;

		oEntry.mTextureDownloadHandle = RequestTextureDownload( sURL, sFilename, delegate( bool bSuccess, Texture2D oTexture ) {
			if ( bSuccess && oTexture != null )
			{
				oLoadedTextureInfo.Texture = oTexture;
				oLoadedTextureInfo.IconType = sIconType;
			}

			bDownloadFinished = true;
		});

		while( bDownloadFinished == false && oEntry.mTextureDownloadHandle.IsFinished() == false )
		{
			yield return null;
		}

		oEntry.mTextureDownloadHandle = null;
	}

	#region Helpers

	private static string GetTempImageCacheDirectory()
	{
		return Path.Combine( Application.temporaryCachePath, "image_temp" );
	}

	private static string GetTempImageFileName( string sFacebookIconURL )
	{
		string sCachedImageFileName = null;
		try
		{
			int nLastSlashIndex = sFacebookIconURL.LastIndexOf( "/" );
			if ( nLastSlashIndex >= 0 && (nLastSlashIndex + 1) < sFacebookIconURL.Length )
			{
				string sFilename = null;
				int nParamIndex = sFacebookIconURL.IndexOf( "?", nLastSlashIndex + 1 );
				if ( nParamIndex >= nLastSlashIndex + 1 )
				{
					// Contains trailing parameters
					sFilename = sFacebookIconURL.Substring( nLastSlashIndex + 1, nParamIndex - nLastSlashIndex - 1 );
				}
				else
				{
					sFilename = sFacebookIconURL.Substring( nLastSlashIndex + 1 );
				}

				sCachedImageFileName = Path.Combine( GetTempImageCacheDirectory(), sFilename );
			}
		}
		catch( Exception )
		{

		}

		return sCachedImageFileName;
	}

	private static Texture2D LoadFromTempImageCache( string sFileName )
	{
		return PhotoUtils.loadTexture( sFileName );
	}

	public static void WriteToTempImageCache( Texture2D oTexture, string sFileName )
	{
		PhotoUtils.saveTexture( oTexture, sFileName, false );
	}

	/// <summary>
	/// Clears the read-only flag first, because File.Delete refuses read-only files. Any exception,
	/// such as a missing folder, stops the loop silently and leaves the remaining files in place.
	/// </summary>
	public static void ClearTempImageCache()
	{
		try
		{
			string[] aFiles = Directory.GetFiles( GetTempImageCacheDirectory() );
			foreach( string sCurrentFile in aFiles )
			{
				File.SetAttributes( sCurrentFile, File.GetAttributes(sCurrentFile) & ~FileAttributes.ReadOnly );
				File.Delete( sCurrentFile );
			}
		}
		catch( Exception )
		{
		}
	}

	#endregion

	/// <summary>
	/// When HeadTextureUpdated is stored, the local file counts as current only if it was written
	/// at or after that time. For example, an update at 10:00 with a file written at 10:05 gives
	/// true, and a file written at 09:00 gives false. Without the key the result is true. For the
	/// current user, a false IsUsingCroppedServerImage forces true.
	/// </summary>
	private bool ShouldAttemptLocalHeadTextureLoad( zUser oUser )
	{
		bool bNewIconExists = true;	// new icon exists locally, regardless of updated time
		
		string sIconFilename = oUser.getLocalIconFilename( ICON_TYPE_HEAD_TEXTURE );
		if ( oUser.hasKey( "HeadTextureUpdated", UserDataStore.LocalAndServer ) )
		{
			DateTime oServerCreationTime;
			ZFileUtils.GetLastWriteTime( sIconFilename, out oServerCreationTime );
			DateTime oServerUpdateTime = oUser.getDate( "HeadTextureUpdated", FBUtil.GetDateFormat(), DateTime.MinValue, UserDataStore.LocalAndServer );
			
			bNewIconExists = (oServerUpdateTime <= oServerCreationTime); // if newer image exists locally (already), we can just load that local icon
		}
		
		// if we are loading zCurrentUser's image, also check IsUsingCroppedServerImage
		if ( oUser == zCurrentUser.instance )
		{
			if (LocalSaveData.getBool("IsUsingCroppedServerImage", false) == false)
			{
				bNewIconExists = true;
			}
		}
		
		return bNewIconExists;
	}

	/// <summary>
	/// True when the file exists and its write time is neither in the future nor 7 or more days
	/// old; for example, 3 days gives true and 7.0 days gives false. If the write time cannot be
	/// read, the file is still tried.
	/// </summary>
	private bool ShouldAttemptLocalFacebookIconLoad( zUser user )
	{
		bool bAttemptLocalIcon = false;

		string sIconFilename = user.getLocalIconFilename(zUser.data.FacebookIcon.ToString());
		if (PhotoUtils.IsImageLocallyStored(sIconFilename))
		{
			bAttemptLocalIcon = true;

			DateTime iconWriteTime;
			if (PhotoUtils.GetImageLastWriteTime(sIconFilename, out iconWriteTime))
			{
				// Skip icons written in the future or older than a week
				if ((iconWriteTime > DateTime.Now) ||
					((DateTime.Now - iconWriteTime).TotalDays >= 7))
				{
					bAttemptLocalIcon = false;
				}
			}
		}

		return bAttemptLocalIcon;
	}

	#region Texture Download Requests

	/// <summary>
	/// Reuses only downloads that are still queued, not ones already running, so a repeat request
	/// for a running download starts a second one. A match needs an equal URL, after the https
	/// rewrite, and an equal local filename.
	/// </summary>
	public TextureDownloadRequestHandle RequestTextureDownload( string sURL, string sLocalFilename, TextureDownloadRequestHandle.CompletionCallback oCallback = null )
	{
		foreach( TextureDownloadRequestInternal oInternal in m_TextureDownloadRequests )
		{
			if ( oInternal.URL == sURL && oInternal.LocalFilename == sLocalFilename )
			{
				return new TextureDownloadRequestHandleImpl( oInternal, oCallback );
			}
		}

		TextureDownloadRequestInternal oRequestInternal
			= new TextureDownloadRequestInternal( sURL, sLocalFilename, TextureDownloadRequestHandle.Priority.Low );
		TextureDownloadRequestHandleImpl oRequestHandle = new TextureDownloadRequestHandleImpl( oRequestInternal, oCallback );

		m_TextureDownloadRequests.Enqueue( oRequestInternal );
		return oRequestHandle;
	}

	/// <summary>
	/// Runs every frame: removes finished downloads, walking backwards so RemoveAt does not skip
	/// any, then starts queued downloads in FIFO order until the cap is reached.
	/// </summary>
	void Update()
	{
		if (zApplication.isLowMemoryDevice)
		{
			m_nMaxConcurrentDownloads = 1;
		}

		for ( int nIndex = m_CurrentDownloadingRequests.Count - 1; nIndex >= 0; nIndex-- )
		{
			if ( m_CurrentDownloadingRequests[ nIndex ].IsFinished() )
			{
				m_CurrentDownloadingRequests.RemoveAt( nIndex );
			}
		}

		while( m_CurrentDownloadingRequests.Count < m_nMaxConcurrentDownloads && m_TextureDownloadRequests.Count > 0 )
		{
			TextureDownloadRequestInternal oRequestInternal = m_TextureDownloadRequests.Dequeue();
			StartCoroutine( oRequestInternal.PerformDownload() );
			m_CurrentDownloadingRequests.Add( oRequestInternal );
		}
	}

	/// <summary>
	/// Calls to this are left out unless FACEBOOK_IMAGE_CACHE_EXTRA_OUTPUT is defined, and the body
	/// is empty either way.
	/// </summary>
	[Conditional( "FACEBOOK_IMAGE_CACHE_EXTRA_OUTPUT" )]
	private static void DebugLog( string sText )
	{
	}

	#endregion
}
