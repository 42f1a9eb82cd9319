using UnityEngine;

/// <summary>
/// Guarantees the UIPrefabHelper that Setup and Clear fetch without a null check.
/// </summary>
[RequireComponent(typeof(UIPrefabHelper))]

public class UIFacebookFriend : MonoBehaviour
{
	public UILabel			nameLabel;
		
	private UISprite		facebookIcon;
	protected zUser 		m_User = null;

	#region Properties

	public UIFacebookIcon icon
	{
		get; private set;
	}

	public zUser friend
	{
		get { return m_User; }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	protected virtual void SetupInternal()
	{}

	/// <summary>
	/// Setup the specified friendUser from sForceiconType.
	/// </summary>
	/// <param name="friendUser">Friend user.</param>
	/// <param name="sForceiconType">S forceicon type.</param>
	public void Setup(zUser friendUser, string sForceiconType = "", Texture2D loadedTexture = null, bool bMirror = false, float fRotation = 0f)
	{
		// friendUser must not be null whenever nameLabel is set.
		m_User = friendUser;

		if(nameLabel != null)
		{
			nameLabel.text = friendUser.getString(zUser.data.FirstName);
		}

		// build icons
		UIPrefabHelper prefabHelper = gameObject.GetComponent<UIPrefabHelper>();
		// Builds first, so the icon searched for below exists.
		prefabHelper.Build();
		
		UIFacebookIcon[] fbIconContainers = gameObject.GetComponentsInChildren<UIFacebookIcon>(true); // true: include inactive components.
		// isolate icon
		if(fbIconContainers != null && (fbIconContainers.Length > 0))
		{
			// Only the first icon found is used. If none is found, icon keeps its previous value.
			icon = fbIconContainers[0];
			// update facebook photo
			if (icon != null)
			{
				// A preloaded texture takes priority over the user's own photo.
				if (loadedTexture != null)
				{
					icon.Setup(loadedTexture, bMirror, fRotation, sForceiconType);
				}
				else
				{
					// Update enabled static sprites and visuals
					icon.Setup(friendUser, sForceiconType);
				}
			}
		}

		// Runs last, so overrides see the stored user and the built icon.
		SetupInternal();
	}

	/// <summary>
	/// Sets the icon to show CK head and clear username.
	/// </summary>
	public void SetIconShowCKHead()
	{
		if (icon != null)
		{
			icon.SetShowCKHead();
		}
	}

	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear()
	{
		UIPrefabHelper prefabHelper = gameObject.GetComponent<UIPrefabHelper>();
		prefabHelper.Clear();
	}

	#endregion
}
