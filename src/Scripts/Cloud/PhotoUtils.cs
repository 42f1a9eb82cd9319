using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class PhotoUtils : MonoBehaviour
{
	/// <summary>
	/// Callback when screenshot data has been taken.
	/// </summary>
	public delegate void TakeScreenshotDataCallback ( byte[] pngData );

	/// <summary>
	/// Callback when we finish taking a screenshot, so we can show anything we want after the screenshot.
	/// </summary>
	public delegate void TakeScreenshotFinishedCallback ();

	/// <summary>
	/// Callback when a photo is chosen from the photo library.
	/// </summary>
	public delegate void PhotoChooserResult ( Texture2D photo, bool bCanceled, string sError );

	public delegate void PhotoSavedToAlbumCallback ( bool bSuccess, string sMsg );

	private PhotoChooserResult m_PhotoChooserResultCallback;
	private PhotoSavedToAlbumCallback m_SavePhotoToAlbumCallback;
	private string m_SavePhotoFilename;
	private bool m_PhotoChooserActive;
	
	private TakeScreenshotFinishedCallback m_pTakeScreenshotFinishedCallback;
	private TakeScreenshotDataCallback m_pTakeScreenshotDataCallback;
	private byte[] m_Screenshot;

	/// <summary>
	/// Get a shared instance of the photo utils.
	/// </summary>
	public static PhotoUtils Get { get; private set; }

	private void OnEnable ()
	{
		Get = this;
		
		// Listen for events
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent += OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent += OnAlbumChooserSucceeded;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent += OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent += OnAlbumChooserSucceeded;
	}
	
	private void OnDisable ()
	{
		Get = null;

		// Remove event handlers
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent -= OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent -= OnAlbumChooserSucceeded;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent -= OnAlbumChooserCancelled;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent -= OnAlbumChooserSucceeded;
	}
	
	private void Update ()
	{
		checkScreenshotReady();
	}

	/// <summary>
	/// Take picture using the device camera.
	/// </summary>
	public void takePicture ( PhotoChooserResult callback )
	{
			m_PhotoChooserResultCallback = callback;
			#if UNITY_ANDROID && !UNITY_EDITOR
			Prime31.EtceteraAndroid.promptToTakePhoto( "temp_photo_selected.png" );
			#endif
	}
	
	/// <summary>
	/// Open the photo and album picker.
	/// </summary>
	public void startSelector ( PhotoChooserResult callback, bool bAllowTakePicture = false )
	{
		if ( m_PhotoChooserActive )
		{
			return;
		}
		m_PhotoChooserActive = true;
		
		m_PhotoChooserResultCallback = callback;
		
		RenrobexPlugin.StartKeepAliveService();
		
		ZAndroidPermissionsManager.CheckOrRequestPermission( "android.permission.READ_EXTERNAL_STORAGE", delegate(bool bSuccess)
		{
			if ( bSuccess )
			{
				#if UNITY_ANDROID && !UNITY_EDITOR
				Prime31.EtceteraAndroid.promptForPictureFromAlbum( "temp_photo_selected.png" );
				#endif
			}
			else
			{
				OnAlbumChooserCancelled();
			}
		});
	}
	
	public void CancelPhotoChooser()
	{
		OnAlbumChooserCancelled();
	}
	
	public bool IsPhotoChooserActive()
	{
		return m_PhotoChooserActive;
	}

	/// <summary>
	/// Handle when the photo or album request has been cancelled.
	/// </summary>
	private void OnAlbumChooserCancelled ()
	{
		RenrobexPlugin.StopKeepAliveService();
		
		if ( m_PhotoChooserResultCallback != null )
		{
			m_PhotoChooserResultCallback( null, true, null );
			m_PhotoChooserResultCallback = null;
		}
		
		m_PhotoChooserActive = false;
	}

	/// <summary>
	/// Handle when a photo and album request has failed.
	/// </summary>
	private void OnAlbumChooserError( string sError )
	{
		RenrobexPlugin.StopKeepAliveService();
		
		if ( m_PhotoChooserResultCallback != null )
		{
			m_PhotoChooserResultCallback( null, true, sError );
			m_PhotoChooserResultCallback = null;
		}
		
		m_PhotoChooserActive = false;
	}

	/// <summary>
	/// Load the chosen photo and pass it to the callback.
	/// </summary>
	private IEnumerator reloadPhoto ( string sResult )
	{
		if ( m_PhotoChooserResultCallback != null )
		{
			Texture2D photo = null;
			if ( sResult.Length > 0 )
			{
				ZEventSystem.Raise( new ShowBusyDialogEvent( true, true, true ) );
				yield return new WaitForSeconds( 0.1f );
				photo = loadTexture( sResult );
				ZEventSystem.Raise( new ShowBusyDialogEvent( false, true, true ) );
			}
			if ( m_PhotoChooserResultCallback != null )
			{
				m_PhotoChooserResultCallback( photo, false, null );
				m_PhotoChooserResultCallback = null;
			}
		}
		
		m_PhotoChooserActive = false;
	}

	/// <summary>
	/// Handle when the photo and album request has succeeded.
	/// Scale the chosen photo down and reload it.
	/// </summary>
	private void OnAlbumChooserSucceeded ( string sResult )
	{
		if ( !File.Exists( sResult ) )
		{
			OnAlbumChooserError( "NotExists" );
			return;
		}
		
		RenrobexPlugin.StopKeepAliveService();
		
		int nSizeLimit = zFriendFlixUser.getMaxHeadTextureSize();
		try
		{
			// Open the image dimensions
			Vector2 size = Prime31.EtceteraAndroid.getImageSizeAtPath( sResult );
			
			// Determine a scale that keeps the image within the size limit
			float scale = Mathf.Min( 1.0f, (float)nSizeLimit / Mathf.Max( size.x, size.y ) );
			// Scale the image in place
			Prime31.EtceteraAndroid.scaleImageAtPath( sResult, scale );
		}
		catch ( System.Exception )
		{
			sResult = string.Empty;
		}
		finally
		{
			// Reload the photo now the actual file has been fully written
			StartCoroutine( reloadPhoto( sResult ) );
		}
	}

	/// <summary>
	/// Resize the texture based on max screen dimensions.
	/// </summary>
	public static void resizeTexture ( int nTextureWidth, int nHeight, int nMaxDimension, out int nFinalTextureWidth, out int nFinalTextureHeight )
	{
		if ( (float)nTextureWidth > nMaxDimension || (float)nHeight > nMaxDimension )
		{
			float fAspectRatio = (float)nTextureWidth / (float)nHeight;
			if ( fAspectRatio > 1.0f )
			{
				nFinalTextureWidth = nMaxDimension;
				nFinalTextureHeight = (int)( nFinalTextureWidth / fAspectRatio );
			}
			else
			{
				nFinalTextureHeight = nMaxDimension;
				nFinalTextureWidth = (int)( nFinalTextureHeight * fAspectRatio );
			}
		}
		else
		{
			nFinalTextureWidth = nTextureWidth;
			nFinalTextureHeight = nHeight;
		}
	}

	/// <summary>
	/// Try to load a texture from a file.
	/// </summary>
	public static Texture2D loadTexture ( string sFilename )
	{
		byte[] pData;
		ZFileUtils.ReadFileBytes( sFilename, out pData );
		if ( pData != null )
		{
			Texture2D oTmpTexture = new Texture2D( 1, 1 );
			oTmpTexture.LoadImage( pData );
			
			Texture2D oResultTexture = new Texture2D( oTmpTexture.width, oTmpTexture.height );
			Color[] pTmpColors = oTmpTexture.GetPixels();
			oResultTexture.SetPixels( pTmpColors );
			oResultTexture.Apply();
			
			return oResultTexture;
		}
		return null;
	} // end of loadTexture()

	/// <summary>
	/// Save a texture to the device.
	/// </summary>
	public static void saveTextureWithTime ( Texture2D texture, string sFilename, System.DateTime oFileTime, bool bAlwaysShowError = false )
	{
		byte[] textureData = null;
		try
		{
			textureData = texture.EncodeToPNG();
		}
		catch ( UnityException )
		{
		}
		if ( textureData != null )
		{
			string sDirectoryPath = Path.GetDirectoryName( sFilename );
			if ( ZFileUtils.CreatePath( sDirectoryPath ) == null )
			{
				ZFileUtils.SaveFile( sFilename, textureData );
			}
		}
	}

	public static void saveTexture ( Texture2D texture, string sFilename, bool bAlwaysShowError = false )
	{
		byte[] textureData = null;
		try
		{
			textureData = texture.EncodeToPNG();
		}
		catch ( UnityException )
		{
		}
		if ( textureData != null )
		{
			saveTexture( textureData, sFilename, bAlwaysShowError );
		}
	}
	
	/// <summary>
	/// Save a texture to a path.
	/// </summary>
	public static void saveTexture ( byte[] textureData, string sFilename, bool bAlwaysShowError = false )
	{
		string sDirectoryPath = Path.GetDirectoryName( sFilename );
		if ( ZFileUtils.CreatePath( sDirectoryPath ) == null )
		{
			ZFileUtils.SaveFile( sFilename, textureData );
		}
	}

	public static bool IsImageLocallyStored ( string sFilename )
	{
		return File.Exists( sFilename );
	}

	public static bool GetImageLastWriteTime ( System.String sFilename, out System.DateTime oTime )
	{
		oTime = System.DateTime.MinValue;
		if ( ZFileUtils.GetLastWriteTime( sFilename, out oTime ) == null )
		{
			return true;
		}
		return false;
	}

	//
	// Screenshot feature
	//

	// checks if a screenshot has finished taking and calls your callback
	private void checkScreenshotReady ()
	{
		if ( m_Screenshot != null )
		{
			if ( m_pTakeScreenshotFinishedCallback != null )
			{
				m_pTakeScreenshotFinishedCallback();
			}
			if ( m_pTakeScreenshotDataCallback != null )
			{
				m_pTakeScreenshotDataCallback( m_Screenshot );
			}
			
			m_pTakeScreenshotDataCallback = null;
			m_Screenshot = null;
		}
	}

	/// <summary>
	/// Takes a screenshot and returns the pngData to your passed callback
	/// </summary>
	public void takeScreenshot( TakeScreenshotFinishedCallback pFinishedCallback, TakeScreenshotDataCallback pDataCallback, CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		m_pTakeScreenshotFinishedCallback = pFinishedCallback;
		m_pTakeScreenshotDataCallback = pDataCallback;
		
		StartCoroutine( takeScreenshotCR( pCustomScreenShotInfo ) );
	}
	
	public class CustomScreenShotInfo
	{
		public float m_fDesiredAspectRatio;
		public Camera m_Camera;
		public Vector3 m_WorldSpaceTopLeft;
		public Vector3 m_WorldSpaceBottomRight;
		public bool m_WorldSpaceDefined;
		public float m_fScaleOrthoSize = 1.0f;
	}

	/// <summary>
	/// Takes a screenshot and returns the pngData to your passed callback
	/// </summary>
	private IEnumerator takeScreenshotCR( CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		float fBackupTimeScale = Time.timeScale;
		Time.timeScale = 0.0f;

		Resources.UnloadUnusedAssets();
		yield return new WaitForEndOfFrame();

		int nTargetTextureWidth = 900;
		bool bScaleUpIfUnderTarget = true;
		if ( nTargetTextureWidth < 100 )
		{
			nTargetTextureWidth = 400;
		}

		Texture2D pNewTexture = null;

		// Get a screenshot from screen buffer.
		int nOutTextureWidth = 0; // this will be set throughout the if/else
		int nOutTextureHeight = 0;
		if ( pCustomScreenShotInfo != null && pCustomScreenShotInfo.m_Camera != null )
		{
			int nRenderTextureWidth = 0;
			int nRenderTextureHeight = 0;

			Camera pNormalCam = pCustomScreenShotInfo.m_Camera;
			float oldAspectRatio = pNormalCam.aspect;
			float fSavedOrthoSize = pNormalCam.orthographicSize;

			// Temporarily zoom in (scale out ortho size) so we can capture higher frequency content.
			pNormalCam.orthographicSize = fSavedOrthoSize * pCustomScreenShotInfo.m_fScaleOrthoSize;

			bool bCustomRectDefined = pCustomScreenShotInfo.m_WorldSpaceDefined;
			Rect pAdjustedCustomRect = CalcCustomScreenshotRect( pCustomScreenShotInfo );

			if ( bCustomRectDefined )
			{
				nRenderTextureWidth = pNormalCam.pixelWidth;
				nRenderTextureHeight = pNormalCam.pixelHeight;

				nOutTextureWidth = (int)pAdjustedCustomRect.width;
				nOutTextureHeight = (int)pAdjustedCustomRect.height;
			}
			else
			{
				// If camera's aspect ratio does not match screen aspect ratio, force camera's aspect ratio
				// to match screen resolution (up to a limit determined by desired aspect passed to constructor)
				float fAspectRatio = pCustomScreenShotInfo.m_fDesiredAspectRatio;
				if ( Screen.width > Screen.height )
				{
					nOutTextureHeight = Screen.height;
					nOutTextureWidth = Mathf.Min( (int)( nOutTextureHeight * fAspectRatio ), Screen.width );
				}
				else
				{
					nOutTextureWidth = Screen.width;
					nOutTextureHeight = Mathf.Min( (int)( nOutTextureWidth / fAspectRatio ), Screen.height );
				}

				// If we're capping the resolution, then we need to override the aspect ratio to work
				fAspectRatio = ( (float)nOutTextureWidth / (float)nOutTextureHeight );
				pNormalCam.aspect = fAspectRatio;

				nRenderTextureWidth = nOutTextureWidth;
				nRenderTextureHeight = nOutTextureHeight;
			}

			// Scale out (up?) result if not matching desired target dimensions.
			if ( nOutTextureWidth > nTargetTextureWidth ||
				 nOutTextureWidth < nTargetTextureWidth && bScaleUpIfUnderTarget )
			{
				float fMatchTargetDimensionsScale = (float)nTargetTextureWidth / (float)nOutTextureWidth;
				nOutTextureWidth = nTargetTextureWidth;

				if ( !Mathf.Approximately( fMatchTargetDimensionsScale, 1.0f ) )
				{
					nOutTextureHeight = Mathf.RoundToInt( (float)nOutTextureHeight * fMatchTargetDimensionsScale );

					nRenderTextureWidth = Mathf.RoundToInt( (float)nRenderTextureWidth * fMatchTargetDimensionsScale );
					nRenderTextureHeight = Mathf.RoundToInt( (float)nRenderTextureHeight * fMatchTargetDimensionsScale );

					if ( bCustomRectDefined )
					{
						pAdjustedCustomRect.xMin *= fMatchTargetDimensionsScale;
						pAdjustedCustomRect.xMax *= fMatchTargetDimensionsScale;
						pAdjustedCustomRect.yMin *= fMatchTargetDimensionsScale;
						pAdjustedCustomRect.yMax *= fMatchTargetDimensionsScale;
					}
				}
			}

			int nDepthBufferBits = 24;

			RenderTexture pNewRenderTexture = RenderTexture.GetTemporary( nRenderTextureWidth, nRenderTextureHeight, nDepthBufferBits );
			RenderTexture pCachedRenderTexture = RenderTexture.active;

			pNormalCam.targetTexture = pNewRenderTexture;
			pNormalCam.Render();
			pNormalCam.targetTexture = null;
			pNormalCam.aspect = oldAspectRatio;

			RenderTexture.active = pNewRenderTexture;

			pNewTexture = new Texture2D( nOutTextureWidth, nOutTextureHeight, TextureFormat.RGB24, false);

			if ( bCustomRectDefined )
			{
				bool bInvertY = true;
				bInvertY = false;

				if ( bInvertY )
				{
					Rect pBullshitAdjustedRect = new Rect();
					pBullshitAdjustedRect.xMin = pAdjustedCustomRect.xMin;
					pBullshitAdjustedRect.xMax = pAdjustedCustomRect.xMax;
					pBullshitAdjustedRect.yMin = nRenderTextureHeight - ( pAdjustedCustomRect.yMin + pAdjustedCustomRect.height );
					pBullshitAdjustedRect.yMax = pBullshitAdjustedRect.yMin + pAdjustedCustomRect.height;
					pNewTexture.ReadPixels( pBullshitAdjustedRect, 0, 0 );
				}
				else
				{
					pNewTexture.ReadPixels( pAdjustedCustomRect, 0, 0 );
				}
			}
			else
			{
				pNewTexture.ReadPixels( new Rect( 0, 0, nOutTextureWidth, nOutTextureHeight ), 0, 0 );
			}
			pNewTexture.Apply();

			RenderTexture.active = pCachedRenderTexture;
			RenderTexture.ReleaseTemporary( pNewRenderTexture );

			pNormalCam.orthographicSize = fSavedOrthoSize;
		}
		else
		{
			int nLeft = 0;
			int nBottom = 0;
			nOutTextureWidth = Screen.width;
			nOutTextureHeight = Screen.height;

			pNewTexture = new Texture2D( nOutTextureWidth, nOutTextureHeight, TextureFormat.RGB24, false );
			pNewTexture.ReadPixels( new Rect( nLeft, nBottom, nOutTextureWidth, nOutTextureHeight ), 0, 0 );
			pNewTexture.Apply();
		}

		byte[] bytes = null;
		if ( pNewTexture != null )
		{
			if ( nOutTextureWidth > nTargetTextureWidth )
			{
				float fTextureRatio = (float)nOutTextureHeight / (float)nOutTextureWidth;
				int nNewWidth = nTargetTextureWidth;
				int nNewHeight = (int)(nNewWidth * fTextureRatio);

				// Resample the cached portion to our target texture width.
				Color[] pTargetColors = new Color[ nNewWidth * nNewHeight ];
				int nCount = 0;
				float fV = 0;
				float fDV = 1.0f / (float)nNewHeight;
				for ( int nY = 0; nY < nNewHeight; ++nY )
				{
					float fU = 0;
					float fDU = 1.0f / (float)nNewWidth;
					for ( int nX = 0; nX < nNewWidth; ++nX )
					{
						pTargetColors[ nCount++ ] = pNewTexture.GetPixelBilinear( fU, fV );
						fU += fDU;
					}
					fV += fDV;
				}

				pNewTexture.Resize( nNewWidth, nNewHeight );
				pNewTexture.SetPixels( pTargetColors );
				pNewTexture.Apply();

				nOutTextureWidth = nNewWidth;

				nOutTextureHeight = nNewHeight;
			}

			yield return null;

			bytes = pNewTexture.EncodeToPNG();

			Object.Destroy( pNewTexture );
			pNewTexture = null;
		}
		
		Time.timeScale = fBackupTimeScale;
		
		m_Screenshot = bytes;
	}

	private Rect CalcCustomScreenshotRect( CustomScreenShotInfo pCustomScreenShotInfo )
	{
		Rect pResult = new Rect();
		
		if ( pCustomScreenShotInfo == null || pCustomScreenShotInfo.m_Camera == null || !pCustomScreenShotInfo.m_WorldSpaceDefined )
		{
			// Bad input
			return pResult;
		}

		Camera pWorldCam = pCustomScreenShotInfo.m_Camera;
		Vector3 pTopLeftScreenPoint = pWorldCam.WorldToScreenPoint( pCustomScreenShotInfo.m_WorldSpaceTopLeft );
		Vector3 pBottomRightScreenPoint = pWorldCam.WorldToScreenPoint( pCustomScreenShotInfo.m_WorldSpaceBottomRight );

		// Hey we're in screen space!
		float fWidth = Mathf.Abs( pTopLeftScreenPoint.x - pBottomRightScreenPoint.x );
		float fHeight = Mathf.Abs( pTopLeftScreenPoint.y - pBottomRightScreenPoint.y );
		
		pResult.xMin = pTopLeftScreenPoint.x;
		pResult.xMax = pTopLeftScreenPoint.x + fWidth;
		pResult.yMin = pBottomRightScreenPoint.y;
		pResult.yMax = pBottomRightScreenPoint.y + fHeight;

		return pResult;
	}

	private void takeScreenshotForSavingCallback ( byte[] screenshotData )
	{
		// NOTE: We've been passed in PNG data!
		// Save PNG out
		string sDirectoryPath = null;
		string sFilePath = null;
		if ( Application.platform == RuntimePlatform.Android )
		{
			sDirectoryPath = "/sdcard/pictures/crazykitchen";
			if ( ZFileUtils.CreatePath( sDirectoryPath ) == null )
			{
				sFilePath = Path.Combine( sDirectoryPath, m_SavePhotoFilename );
				if ( ZFileUtils.SaveFile( sFilePath, screenshotData ) != null )
				{
					sDirectoryPath = null;
				}
			}
			else
			{
				sDirectoryPath = null;
			}
		}

		if ( sDirectoryPath == null )
		{
			sDirectoryPath = Application.persistentDataPath;
			if ( ZFileUtils.CreatePath( sDirectoryPath ) == null )
			{
				sFilePath = Path.Combine( sDirectoryPath, m_SavePhotoFilename );
				ZFileUtils.SaveFile( sFilePath, screenshotData );
			}
		}

		bool bResult = false;
		if ( sFilePath != null )
		{
			bResult = File.Exists( sFilePath );
		}
		if ( !bResult )
		{
			saveImageToAlbumDoneCallback( false );
		}
		else
		{
			#if UNITY_ANDROID && !UNITY_EDITOR
			bool bSaved = Prime31.EtceteraAndroid.saveImageToGallery( sFilePath, "Crazy Kitchen" );
			if ( !bSaved )
			{
				RenrobexPlugin.RunDummyMediaScannerIntent( sFilePath );
				bSaved = true;
			}
			saveImageToAlbumDoneCallback( bSaved );
			#endif
		}
	}

	public void saveScreenshotToGallery( string sFilename, TakeScreenshotFinishedCallback pScreenshotFinishedCallback, PhotoSavedToAlbumCallback pSavedCallback, CustomScreenShotInfo pCustomScreenShotInfo = null )
	{
		m_SavePhotoToAlbumCallback = pSavedCallback;
		m_SavePhotoFilename = sFilename;
		zApplication.DeclareAsUsed( m_SavePhotoFilename );

		takeScreenshot( pScreenshotFinishedCallback, takeScreenshotForSavingCallback, pCustomScreenShotInfo );
	}

	private void saveImageToAlbumDoneCallback( bool bSuccess, string sMsg = "" )
	{
		if ( m_SavePhotoToAlbumCallback != null )
		{
			m_SavePhotoToAlbumCallback( bSuccess, sMsg );
			m_SavePhotoToAlbumCallback = null;
			m_SavePhotoFilename = string.Empty;
		}
	}

	private void OnSaveImageToPhotoAlbumFailed( string sError )
	{
		saveImageToAlbumDoneCallback( false, sError );
	}

	private void OnSaveImageToPhotoAlbumSucceeded()
	{
		saveImageToAlbumDoneCallback( true );
	}
}
