/*
 * Displays one friend row in the invite list. It shows a type icon, the friend's name and a
 * Facebook picture loaded through zFacebookImageCache, and reports toggle changes through
 * ToggleChangedEvent. SetupInviteItem binds the row to a user and queues the picture load. The two
 * texture callbacks apply or clear the picture only while the row still shows that user, because a
 * row can be bound to someone else before a load finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Multiplayer;

public class UIInviteFriendItem : MonoBehaviour
{
	public GameObject m_GateIcon;
	public GameObject m_HeartIcon;
	public UIToggle m_Toggle;
    public UILabel m_NameLabel;
	
	public GameObject m_LoadingRoot;
    public UITexture m_FacebookIcon;
    private zUser m_User;
    /// <summary>
    /// Raised from OnToggle with this row, so the owner can copy IsSelected into its own data.
    /// </summary>
    public System.Action<UIInviteFriendItem> ToggleChangedEvent;

    public zUser friend
    {
        get { return m_User; }
    }

    public bool IsSelected
    {
        get
        {
            return m_Toggle.value;
        }
    }

	// Use this for initialization
    public void SetupInviteItem( zUser user, UIInviteFriends.MessageType eType)
    {
		if(eType == UIInviteFriends.MessageType.RequestLife)
		{
			UIGlobal.setActiveSafe(m_HeartIcon, true);
			
		}else if(eType == UIInviteFriends.MessageType.RequestViralGateKey)
		{
			UIGlobal.setActiveSafe(m_GateIcon, true);
		}
		
        //Setup only if new item for this widget:
        if (m_User == null || user.localID != m_User.localID)
        {
            //If we have an existing user reference, unload the texture:
            if (m_User != null)
            {
                // Drops the request made for the previous user before this row switches to the new
                // one.
                zFacebookImageCache.instance.CancelLoadRequest(m_User, zUser.data.FacebookIcon.ToString(), TextureLoadedCallback);
            }
            // Reached only when the user changed by localID, so binding a row to its current user
            // again keeps the picture already loaded.
            m_User = user;
            
            //Set the name:
			string sFullName = user.getString(zUser.data.FullName, string.Empty, UserDataStore.LocalAndServer);
			//Testing for first name, looks like FullName info is not available now
			if( string.IsNullOrEmpty(sFullName) )
			{
				sFullName = user.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
			}
			
			UIGlobal.setLabelTextSafe(m_NameLabel, sFullName);
            
            //Clear out the facebook icon:
            m_FacebookIcon.mainTexture = null;
            // Shows the loading root until TextureLoadedCallback arrives. The load queued next
            // passes 50 as its last argument only on devices that are both low-memory and low-res,
            // and 100 otherwise.
            EnableFacebookIcon(false);
            
            //Queue up load of the facebook icon:
            zFacebookImageCache.instance.getFacebookIcon(m_User, TextureLoadedCallback, TextureUnloadedCallback, zUser.data.FacebookIcon.ToString(), false, ((zApplication.isLowMemoryDevice && zApplication.isLowResDevice) ? 50 : 100));
        }
    }
	
	private void TextureLoadedCallback(zUser user, string sIconType)
    {
        // this == null uses Unity's overloaded comparison, so a callback reaching a destroyed row
        // returns early.
        if (this == null || gameObject == null)
        {
            return;
        }
        // Compares localID, so a load finishing for a user this row no longer shows is ignored.
        if (m_User != null && user.localID == m_User.localID)
        {
            Texture2D tex = user.getTexture2D(sIconType);
            if (m_FacebookIcon != null)
            {
                m_FacebookIcon.mainTexture = tex;
            }
            EnableFacebookIcon(true);
        }
    }

    private void TextureUnloadedCallback(zUser user)
    {
        if (this == null || gameObject == null)
        {
            return;
        }
        if (m_User != null && user.localID == m_User.localID)
        {
            m_FacebookIcon.mainTexture = null;
            EnableFacebookIcon(false);
        }
    }
	
	/// <summary>
	/// Shows either the picture or the loading root, never both.
	/// </summary>
	void EnableFacebookIcon(bool bEnable)
	{
        NGUITools.SetActive(m_FacebookIcon.gameObject, bEnable);
        NGUITools.SetActive(m_LoadingRoot, !bEnable);	
	}

    public void OnToggle()
    {
        if (ToggleChangedEvent != null)
        {
            ToggleChangedEvent(this);
        }
    }
}
