using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;


// Random stuff that I just want to live somewhere
public class ZFacebookWrapper : MonoBehaviour
{
	// CheckValidity related
	private bool m_bCheckValidityDone;					// Done flag

    private IResult m_oCheckValidityResult;

	// CreateObject related
	private bool m_bCreateObjectDone;					// Done flag
	private string m_sCreateObjectError;				// Error message
	private string m_sObjectID;							// Resulting object ID

	// GetStoryObject related
	private bool m_bGetStoryObjectDone;					// Done flag
	private string m_sStoryObjectError;					// Error message
	private string m_sStoryObject;						// Resulting object

	// PostStory related
	private bool m_bPostStoryDone;						// Done flag
	private string m_sPostStoryError;					// Error message

    
    // FB connection variable
    private static ZFacebook ms_oZFacebook = new ZFacebook();
    /// <summary>
    /// Set in Awake; CheckValidity and PostCookStory dereference it, so a wrapper must be awake
    /// first.
    /// </summary>
    private static ZFacebookWrapper ms_oInstance = null;


    public static ZFacebook GetZFacebook() { return ms_oZFacebook; }

    public static void Login(bool bInitialLogin, ZFacebook.LoginDelegate pfnCallback)
    {
        ms_oZFacebook.AddReadPermission("email");
        // iOS 에서 퍼미션 설정에 따라 Login 실패하는 버그 있음
        if (bInitialLogin)
        {
            ms_oZFacebook.AddReadPermission("user_friends");
            ms_oZFacebook.AddPublishPermission("publish_actions");
        }

        // Runs on zFriendFlixUser.instance, so login does not depend on ms_oInstance.
        zFriendFlixUser.instance.StartCoroutine(ms_oZFacebook.LoginCR(pfnCallback, zFriendFlixUser.instance));
    }

    // 최초 로그인 후, 단말에서 FB Settings 으로 이동해서 로그아웃 했는지 체크한다
    public static void CheckValidity(ZFacebook.LoginDelegate pfnCallback)
    {
        ms_oInstance.StartCoroutine(ms_oInstance.CheckValidityCR(pfnCallback));
    }


    // FB 로그인 상태를 체크해서, 실패라면 로그아웃한다 (이렇게 해서 강제로 로그아웃 시킴)
	IEnumerator CheckValidityCR(ZFacebook.LoginDelegate pfnCallback)
	{
		// Initialization
		m_bCheckValidityDone = false;

        string sQuery = "/me?fields=id";
		// Only the id is requested; an error here is taken as an invalid session.
		FB.API (sQuery, HttpMethod.GET, CheckValidityCallback);

		// Wait for completion
		while (!m_bCheckValidityDone) { yield return null; }

        // Have Error?
        if( m_oCheckValidityResult != null && m_oCheckValidityResult.Error != null )
        {
            // Logout
            if( FB.IsLoggedIn == true )
            {
                FB.LogOut();
                // Waits until logout takes effect so the callback sees the logged-out state.
                while( FB.IsLoggedIn == true )
                {
                    yield return null;
                }
            }
        }

        // Receives the raw result whether or not logout happened.
        if (pfnCallback != null) pfnCallback(m_oCheckValidityResult);
	}

	void CheckValidityCallback(IResult oResult) 
	{
		// Instance fields are shared, so only one check should run at a time.
		m_bCheckValidityDone = true;
        m_oCheckValidityResult = oResult;
	}

    // Static instance 등록
    void Awake()
    {
        ms_oInstance = this;
    }

	void OnApplicationPause(bool bPaused)
	{
		// Forwards app pause and resume to the shared ZFacebook.
		ms_oZFacebook.Paused(bPaused);
	}


	// PostStoryDFC(DialogForCreateObject) 때와 달리, 네이티브 UI로는 PostStory가 존재하지 않는다!
	// 여기선 DialogForFeed 대신 그래프 API로 PostStory를 수행한다
	public static void PostCookStory(string sChapter, ZFacebook.Operation.CallbackDelegate pfnCallback = null)
	{
		// Guarantees the final oOperation.Callback call has a target.
		if (pfnCallback == null) pfnCallback = ZFacebook.DummyCallback;

		ZFacebook.Operation oOperation = new ZFacebook.Operation();
		oOperation.Callback = pfnCallback;
		ms_oInstance.StartCoroutine(ms_oInstance.PostToFacebookCR(sChapter, oOperation));

		return;
	}

	// Post current score
	IEnumerator PostToFacebookCR(string sChapter, ZFacebook.Operation oOperation)
	{
		// Check permission and get if necessary
		ZFacebook oFB = ZFacebookWrapper.GetZFacebook();
		oOperation.PermissionName = "publish_actions";
		yield return StartCoroutine(oFB.CheckPermissionCR(oOperation));
		if (oOperation.Error == null && !oOperation.HasPermission)
		{
			yield return StartCoroutine(oFB.RequestPublishPermissionCR(oOperation));
			// Re-checks so HasPermission reflects what the user actually granted.
			yield return StartCoroutine(oFB.CheckPermissionCR(oOperation));
		}

		// Check again
		if (oOperation.HasPermission)
		{
			// Description
			string sDesc = Localization.Get("#Facebook_Story_Description_01");

			// just hard code here
			Hashtable oImage = new Hashtable();
			oImage.Add("url", "https://cdn.example/CookStory/story_share_icon_01.png");

			// JSON
			// Need to add "title" on user custom object, otherwise duplicated error occur
			string sJson = ZMiniJSON.Encode(new Hashtable { {"title", sChapter}, {"image", oImage}, {"description", sDesc} }, false);

			// Dictionary
			Dictionary<string, string> oParams = new Dictionary<string, string>();
			oParams.Add("object", sJson);
		
			// Call API
			m_bCreateObjectDone = false;
			// Three chained calls: create the object, read it back, then post the story; each runs
			// only if the previous succeeded.
			FB.API (
				"/me/objects/ztest_ck:chapter",
				HttpMethod.POST,
				CreateObjectCallback,
				oParams
				);

			// Wait for completion
			while (!m_bCreateObjectDone) { yield return null; }

			// Had error
			if (m_sCreateObjectError != null)
			{
				oOperation.Error = m_sCreateObjectError;
			}
			else
			{ 
				string sFields = "id,image,description,title";
				
				m_bGetStoryObjectDone = false;
				FB.API (
					"/" + m_sObjectID + "?fields=" + sFields,
					HttpMethod.GET,
					GetStoryObjectCallback
					);

				// Wait for completion
				while (!m_bGetStoryObjectDone) { yield return null; }

				// Had error
				if (m_sStoryObjectError != null)
				{
					oOperation.Error = m_sStoryObjectError;
				}
				else
				{
					// Reuses the dictionary; clearing drops the object parameter from the first
					// call.
					oParams.Clear();
					// The fetched object's raw JSON is sent as the chapter.
					oParams.Add("chapter", m_sStoryObject);
					oParams.Add("fb:explicitly_shared", "true");

					m_bPostStoryDone = false;
					FB.API (
						"/me/ztest_ck:cook",
						HttpMethod.POST,
						PostStoryCallback,
						oParams
						);

					// Wait for completion
					while (!m_bPostStoryDone) { yield return null; }

					// Had error
					if (m_sPostStoryError != null)
					{
						oOperation.Error = m_sPostStoryError;
					}
				}
			}
		}
		else
		{
			// Also replaces any error left by the permission checks.
			oOperation.Error = "No permission!";
		}

		// Analytics
		Analytics.LogEventUP ("Social", "Facebook", "PostStory", oOperation.Error ?? "Success", null);

		// Invoke callback
		oOperation.Callback(oOperation);
	}


	/////////////////////////////
	// CreateObject

	void CreateObjectCallback(IResult oResult)
	{
		// Update variables
		m_bCreateObjectDone = true;
		// Null error is success; a success without a string id is turned into an error below.
		m_sCreateObjectError = oResult.Error;

		// Successfully created object
		if (oResult.Error == null)
		{
			// Cleared first so a previous post's id cannot be reused.
			m_sObjectID = null;

			// Had object?
			Dictionary<string, object> oObject = oResult.ResultDictionary as Dictionary<string, object>;
			if (oObject != null && oObject.ContainsKey("id"))
			{
				m_sObjectID = oObject["id"] as string;
			}

			// Couldn't parse
			if (null == m_sObjectID)
			{
				m_sCreateObjectError = "Unable to parse response";
			}
		}
	}


	/////////////////////////////
	// GetStoryObject

	void GetStoryObjectCallback(IResult oResult)
	{
		// Update variables
		m_bGetStoryObjectDone = true;
		m_sStoryObjectError = oResult.Error;
		// Kept even on error, but read only when the error is null.
		m_sStoryObject = oResult.RawResult;
	}


	/////////////////////////////
	// PostStory

	void PostStoryCallback(IResult oResult)
	{
		// Update variables
		m_bPostStoryDone = true;
		m_sPostStoryError = oResult.Error;
	}
}
