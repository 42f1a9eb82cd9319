/*
 * Runs the friend invite or request popup. It fetches Facebook friend data when needed, builds a
 * sorted, cached list of FriendItem entries, filters it by the search text and feeds it to a
 * scroll grid of UIInviteFriendItem rows. The filtered and game-friend lists hold the same
 * FriendItem objects, so a selection change made through one list shows in all of them. Setup
 * requests are coalesced through SetupCR, so only one rebuild runs at a time. As the grid updates,
 * visibility lists and a recently-hidden cache decide which friends' icon textures Update may
 * unload, and SendAllInvites sends to the selected friends, capped at 50.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Multiplayer;

public class UIInviteFriends : MonoBehaviour
{
	/// <summary>
	/// Chooses the title, the row icon, the gate filter in GetAllFriends and the request sent by
	/// SendAllInvites.
	/// </summary>
	public enum MessageType : int
	{
		RequestLife = 0,
		Invite,
		RequestViralGateKey
	}
	
    /// <summary>
    /// Selection is stored here rather than on grid rows, because OnUpdateItemEvent binds rows to
    /// different friends by index.
    /// </summary>
    private class FriendItem
    {
        public zUser User { get; set; }
        public bool IsSelected { get; set; }
    }
    
	/// <summary>
	/// Upper bound on recipients; larger selections are cut down at random in SendAllInvites.
	/// </summary>
	private const int MAX_INVITES_TO_SEND = 50;
	public GameObject friendGiftPrefab;
    public UILabel title;
    public UILabelRenderTexture m_UILabelRT;
	public UIDynamicScrollGrid grid;
	public UIToggle SelectAllToggle;
	public GameObject AllFriendsTab;
	public GameObject GameFriendsTab;
	public GameObject loadingIcon;
	public UIButtonZ cancelButton;
	public UIButtonZ sendAllButton;
	
	//Search:
	public UIInput m_SearchInput;
	public GameObject m_CancelSearchButton;

    //Texture optimization stuff:
    private class NonVisibleUserCache<T>
    {
        /// <summary>
        /// The most recently added item sits at the front and eviction takes from the back; the
        /// dictionary gives constant-time Contains and Remove.
        /// </summary>
        private LinkedList<T> m_CacheList = new LinkedList<T>();
        private Dictionary<T, LinkedListNode<T>> m_CacheEntryLookup = new Dictionary<T, LinkedListNode<T>>();
        private int m_nMaxItems = 50;

        public NonVisibleUserCache(int nMax)
        {
            m_nMaxItems = nMax;
        }

        /// <summary>
        /// Adding an item again moves it to the front. Eviction runs only when the count already
        /// exceeds the limit, so with a limit of 50 the cache can reach 51 entries before the
        /// oldest is dropped.
        /// </summary>
        public void Add(T oItem)
        {
            //First make sure that he item is not there:
            Remove(oItem);

            //Check for any needed removes:
            if (m_CacheEntryLookup.Count > m_nMaxItems)
            {
                LinkedListNode<T> tail = m_CacheList.Last;
                m_CacheList.RemoveLast();
                m_CacheEntryLookup.Remove(tail.Value);
            }

            //Add:
            LinkedListNode<T> addedNode = m_CacheList.AddFirst(oItem);
            m_CacheEntryLookup.Add(oItem, addedNode);
        }

        public void Remove(T oItem)
        {
            LinkedListNode<T> oNode = null;
            if (m_CacheEntryLookup.TryGetValue(oItem, out oNode))
            {
                m_CacheList.Remove(oNode);
                m_CacheEntryLookup.Remove(oItem);
            }
        }

        public bool Contains(T oItem)
        {
            return m_CacheEntryLookup.ContainsKey(oItem);
        }
    }
    /// <summary>
    /// Set when a new icon texture is recorded. Update reads and clears it, so the unload check
    /// runs only after a frame that recorded something.
    /// </summary>
    private bool m_bTextureWasLoaded = false;
    /// <summary>
    /// Users bound to grid rows during the current grid update; swapped with
    /// m_PreviousVisibleInvites at each update start.
    /// </summary>
    private List<zUser> m_CurrentVisibleInvites = new List<zUser>();
    private List<zUser> m_PreviousVisibleInvites = new List<zUser>();
    /// <summary>
    /// Users whose Facebook icon texture is loaded, filled by OnzUserIconUpdated and trimmed by
    /// Update.
    /// </summary>
    private HashSet<zUser> m_LoadedTextures = new HashSet<zUser>();
    /// <summary>
    /// Users that recently left view. Update keeps their icons, so scrolling back does not reload
    /// them.
    /// </summary>
    private NonVisibleUserCache<zUser> m_NonVisibleUserCache = new NonVisibleUserCache<zUser>(50);

	private MessageType messageType;
    /// <summary>
    /// m_bSetupInProcess marks a running SetupCR; m_bSetupPending asks it to call Setup again when
    /// it ends.
    /// </summary>
    private bool m_bSetupInProcess = false;
    private bool m_bSetupPending = false;

    private bool m_bAllFriends = true;

    /// <summary>
    /// Built once on first use and reused after that; m_CKFriends holds a subset of the same
    /// FriendItem objects.
    /// </summary>
    private List<FriendItem> m_AllFriends = null;
    private List<FriendItem> m_CKFriends = null;
    
    /// <summary>
    /// The filtered list the grid is showing; grid indices index into it.
    /// </summary>
    private List<FriendItem> m_CurrentFriendList = null;
	
    private bool m_bHasFriendData = false;

    public static bool UseCustomInviteScreen()
    {
        return Config.getValue<bool>("EnableInGameInviteSystem", true);
    }
    
    void OnEnable()
    {
        m_EventBank = new ZEventBank(
              ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
              ZEventBank.Listener<zUserIconUpdated>(OnzUserIconUpdated));
    }

    void OnDisable()
    {
        // Resetting the flags lets the next Setup start a fresh SetupCR instead of only marking
        // one pending.
        m_EventBank.RemoveAll();
        m_bSetupPending = false;
        m_bSetupInProcess = false;
        zCurrentUser.instance.CancelAppRequests();
    }

    void Update()
    {
        if (m_bTextureWasLoaded)
        {
            // Example: on a low-memory device with 101 recorded textures, each user who is neither
            // visible nor in the recently hidden cache has its icon unloaded.
            int nLoadedLimitBeforeUnload = (zApplication.isLowMemoryDevice) ? (100) : (200);
            if (m_LoadedTextures.Count > nLoadedLimitBeforeUnload)
            {
                //Figure out if we need to unload any textures:
                List<zUser> onUnloadList = new List<zUser>();
                foreach (zUser oUser in m_LoadedTextures)
                {
                    bool bIsInUnloadedCache = m_NonVisibleUserCache.Contains(oUser);
                    bool bIsVisible = m_CurrentVisibleInvites.Contains(oUser);
                    //i.e. if they are not in our recently unloaded cache and not in our 
                    //currently visible invite list, we want to unload them for now and remember them in
                    //our list in case they show up again, we don't want to hit the download cache again for 
                    //something we just evicted:
                    if (!bIsInUnloadedCache && !bIsVisible)
                    {
                        oUser.unloadIcon(zUser.data.FacebookIcon);
                        onUnloadList.Add(oUser);
                    }
                }

                //If any users were identified as unloaded, remove them from the loaded texture list:
                for (int i = 0; i < onUnloadList.Count; ++i)
                {
                    // Removal happens after the loop, because a HashSet cannot be changed while it
                    // is being enumerated.
                    m_LoadedTextures.Remove(onUnloadList[i]);
                }
                Resources.UnloadUnusedAssets();
            }
        }
        m_bTextureWasLoaded = false;
    }

    void OnzUserIconUpdated(zUserIconUpdated e)
    {
        zUser updatedUser = e.m_User;
        if (updatedUser != null)
        {
            Texture2D tex = updatedUser.getTexture2D(zUser.data.FacebookIcon.ToString());
            // Only users whose icon actually produced a texture are recorded, so the count in
            // Update reflects real loaded textures.
            if (tex != null)
            {
                //We need to track our textures here so we don't keep the default "blue ball" icons around:
                if (!m_LoadedTextures.Contains(updatedUser))
                {
                    m_LoadedTextures.Add(updatedUser);
                    m_bTextureWasLoaded = true;
                }
            }
        }
    }	
	
	// Use this for initialization
	void Start ()
	{
		EventDelegate.Add(SelectAllToggle.onChange, onSelectAllToggleChanged);
		grid.Init(friendGiftPrefab);
        grid.OnUpdateStart += OnInviteUpdateStart;
        grid.OnUpdateEnd += OnInviteUpdateEnd;
		grid.OnUpdateItemEvent += OnUpdateItemEvent;
        
		//Find and hook up toggle stuff:
        UIInviteFriendItem[] oInviteFriendItems = grid.GetComponentsInChildren<UIInviteFriendItem>(true);
        if (oInviteFriendItems != null)
        {
            for (int i = 0; i < oInviteFriendItems.Length; ++i)
            {
                // Subscribes each row found under the grid after Init, inactive ones included, to
                // OnItemToggled.
                oInviteFriendItems[i].ToggleChangedEvent += OnItemToggled;
            }
        }
		
		if(m_SearchInput != null)
		{
			m_SearchInput.defaultText = Localization.Get("#FB_Search");
		}
	}

    void OnDestroy()
    {
        // Unloads the Facebook icon of every friend in the full list, then asks Unity to free
        // assets that are no longer referenced.
        List<FriendItem> oAllFriends = GetAllFriends();
        for (int i = 0; i < oAllFriends.Count; ++i)
        {
            oAllFriends[i].User.unloadIcon(zUser.data.FacebookIcon);
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Swaps the two lists instead of allocating. The last update's visible users become
    /// m_PreviousVisibleInvites, and the emptied list is refilled by OnUpdateItemEvent for this
    /// update.
    /// </summary>
    void OnInviteUpdateStart()
    {
        List<zUser> tTempUserList = m_PreviousVisibleInvites;
        m_PreviousVisibleInvites = m_CurrentVisibleInvites;
        m_CurrentVisibleInvites = tTempUserList;
        m_CurrentVisibleInvites.Clear();
    }

    /// <summary>
    /// Users who are visible again leave the hidden cache, and users visible last update but not
    /// now enter it. Example: rows showing A, B, C move to B, C, D, so A is added to the cache and
    /// D is removed from it if it was there.
    /// </summary>
    void OnInviteUpdateEnd()
    {
        for (int i = 0; i < m_CurrentVisibleInvites.Count; ++i)
        {
            zUser user = m_CurrentVisibleInvites[i];
            m_NonVisibleUserCache.Remove(user);
        }

        for (int i = 0; i < m_PreviousVisibleInvites.Count; ++i)
        {
            zUser user = m_PreviousVisibleInvites[i];
            if (!m_CurrentVisibleInvites.Contains(user))
            {
                m_NonVisibleUserCache.Add(user);
            }
        }
    }
    
	void OnUpdateItemEvent(GameObject o, int nIndex)
	{
		UIInviteFriendItem item = o.GetComponent<UIInviteFriendItem>();
        if (item != null && nIndex >= 0 && nIndex < m_CurrentFriendList.Count)
		{
            zUser oUser = m_CurrentFriendList[nIndex].User;
            m_CurrentVisibleInvites.Add(oUser);
            item.SetupInviteItem(oUser, messageType);
            UIToggle oThisToggle = item.m_Toggle;
            // instantTween is forced on so a reused row snaps to the friend's stored selection
            // without playing the toggle animation; the old setting is restored afterwards.
            bool bTween = oThisToggle.instantTween;
            oThisToggle.instantTween = true;
            oThisToggle.value = m_CurrentFriendList[nIndex].IsSelected;
            oThisToggle.instantTween = bTween;
		}
	}

    /// <summary>
    /// Matches by reference in the full list. The filtered and game-friend lists share these
    /// FriendItem objects, so the change reaches whichever list is on screen.
    /// </summary>
    void OnItemToggled(UIInviteFriendItem oItem)
    {
        List<FriendItem> oAllFriends = GetAllFriends();
        for (int i = 0; i < oAllFriends.Count; ++i )
        {
            if (oAllFriends[i].User == oItem.friend)
            {
                oAllFriends[i].IsSelected = oItem.IsSelected;
                break;
            }
        }
    }

	public void Setup(MessageType eMessageType)
	{
		messageType = eMessageType;
		switch(messageType)
		{
		case MessageType.Invite:
			SetTitle("#Invite_Your_Friends");
			break;
		case MessageType.RequestLife:
			SetTitle("#Ask_For_Lives");
			break;
		case MessageType.RequestViralGateKey:
			SetTitle("#Ask_For_Keys");
			break;
		}
		
		// Opens on the all-friends list.
		Setup(true);
	}

    private List<FriendItem> GetAllFriends()
    {
        // The list is built only once, so the gate filter below uses the messageType in effect at
        // the first call, and later Setup calls with another type reuse that list.
        if (m_AllFriends == null)
        {
            //We need to create the item list:
            m_AllFriends = new List<FriendItem>();
            
            //Add all invitable friends to our list of all friends:
            List<zFriendFlixFriendDataManager.InvitableFriendInfo> listIF = zFriendFlixFriendDataManager.instance.getInvitableFriends();
            foreach (zFriendFlixFriendDataManager.InvitableFriendInfo iInfo in listIF)
            {
                // bug fix - when we have an invitable friends with an empty name, the invite scroll collapses
				// also, names with one character won't we visible when the smallest user model is used
				if (iInfo.Name.Length > 1)
				{
					FriendItem oFriendItem = new FriendItem();
					oFriendItem.User = zFriendFlixFriendDataManager.CreateUserFromInvitableFriend(iInfo);
					// Every friend starts selected, both invitable friends and friends with the
					// app.
					oFriendItem.IsSelected = true;
					m_AllFriends.Add(oFriendItem);
				}
            }
            
            //Add all facebook friends with the app to our list of all friends:
            Dictionary<string, object> viralGifts = null;
            // For gate key requests, friends whose FacebookID is already a key in
            // UnlockedLevelSetGifts are left out.
            if (messageType == MessageType.RequestViralGateKey)
            {
                //Grab the current set of friends and inviter
                viralGifts = zCurrentUser.instance.getDictionary("UnlockedLevelSetGifts", UserDataStore.LocalAndServer);
            }

            zFriendFlixFriendDataManager.FriendInfo[] listF = zFriendFlixFriendDataManager.instance.getFriendsWithApp();
            foreach (zFriendFlixFriendDataManager.FriendInfo iInfo in listF)
            {
                bool bAddFriend = true;
                //Filter for gates.
                if (messageType == MessageType.RequestViralGateKey)
                {
                    if (viralGifts != null)
                    {
                        if (viralGifts.ContainsKey(iInfo.FacebookID))
                        {
                            bAddFriend = false;
                        }
                    }
                }
                if (bAddFriend)
                {
                    FriendItem oFriendItem = new FriendItem();
                    oFriendItem.User = zFriendFlixFriendDataManager.CreateUserFromFriend(iInfo);
                    oFriendItem.IsSelected = true;
                    m_AllFriends.Add(oFriendItem);
                }
            }
            SortFriendsList(m_AllFriends);
        }
        return m_AllFriends;
    }

    private List<FriendItem> GetCKFriends()
    {
        if (m_CKFriends == null)
        {
            // Takes items from the full list rather than copies, so selection stays shared.
            m_CKFriends = new List<FriendItem>();
            //Get the list of all friends and then iterate through it testing for the has app flag:
            List<FriendItem> oAllFriends = GetAllFriends();
            for (int i = 0; i < oAllFriends.Count; ++i)
            {
                FriendItem oFriendItem = oAllFriends[i];
                if (oFriendItem.User.getBool(zUser.data.HasAppInstalled, false, UserDataStore.LocalAndServer))
                {
                    m_CKFriends.Add(oFriendItem);
                }
            }
            SortFriendsList(m_CKFriends);
        }
        return m_CKFriends;
    }

    private List<FriendItem> FilterFriendsList(List<FriendItem> oList)
    {
        // Returns a new list on each call, holding the same FriendItem objects in the source
        // order.
        List<FriendItem> oFilteredList = new List<FriendItem>();
        
        string sSearchInput = m_SearchInput.value;
        sSearchInput = RemoveDiacritics(sSearchInput);
        foreach (FriendItem oItem in oList)
        {
            if (UserPassesFilter(sSearchInput, oItem.User))
            {
                oFilteredList.Add(oItem);
            }
        }
        return oFilteredList;
    }
    
    //Helper that is used for matching names like Mäx with max:
    private static string RemoveDiacritics(string text)
    {
        // FormD splits a character like ä into a plus a combining mark. The marks are dropped and
        // the rest is recomposed with FormC, so Mäx becomes Max.
        string sNormalized = text.Normalize(System.Text.NormalizationForm.FormD);
        System.Text.StringBuilder rebuilder = new System.Text.StringBuilder();
        for (int i = 0; i < sNormalized.Length; ++i)
        {
            char c = sNormalized[i];
            System.Globalization.UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
            if (uc != System.Globalization.UnicodeCategory.NonSpacingMark)
            {
                rebuilder.Append(c);
            }
        }
        return rebuilder.ToString().Normalize(System.Text.NormalizationForm.FormC);
    }

    private bool UserPassesFilter(string sSearchString, zUser oUser)
    {
        //User name fields will default to string.Empty in most cases:
        if (!string.IsNullOrEmpty(sSearchString))
        {
            string sFirstName = oUser.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
            string sFullName = oUser.getString(zUser.data.FullName, string.Empty, UserDataStore.LocalAndServer);

            //User may or may not have full name stuff set....
            string sSearch = (string.IsNullOrEmpty(sFullName)) ? (sFirstName) : (sFullName);
            // Both sides are stripped of diacritics, so searching max finds Mäx.
            sSearch = RemoveDiacritics(sSearch);
            return StringContainsCaseInsensitive(sSearch, sSearchString);
        }
        // An empty search string matches every user.
        return true;
    }
    
    private bool StringContainsCaseInsensitive(string sSource, string sCheckString)
    {
        // IndexOf with CurrentCultureIgnoreCase, so max matches Max.
        return (sSource.IndexOf(sCheckString, System.StringComparison.CurrentCultureIgnoreCase) >= 0);
    }
    
    private void SortFriendsList(List<FriendItem> oFriendsList)
    {
        oFriendsList.Sort(delegate(FriendItem x, FriendItem y)
        {
            //Just sort on the first name:
            string sXName = x.User.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
            string sYName = y.User.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
            // Culture-sensitive CompareTo on first names; friends without a first name compare as
            // empty and sort first.
            return sXName.CompareTo(sYName);
        }
        );
    }
    
	public void Setup(bool bAllFriends)
	{
        // The tab choice is stored before the check, so a pending rerun uses the latest choice.
        // Calls made while SetupCR runs collapse into a single rerun.
        m_bAllFriends = bAllFriends;
        
        if (!m_bSetupInProcess)
        {
            m_bSetupInProcess = true;
            m_bSetupPending = false;
            StartCoroutine(SetupCR());
        }
        else
        {
            m_bSetupPending = true;
        }
	}

    private IEnumerator GrabFriendDataIfNecessary()
    {
        // Does nothing when friend data is already present. Otherwise it checks the user_friends
        // permission, asks for it when the check completed without it, and syncs friend data only
        // once permission is held.
        if (!zFriendFlixFriendDataManager.instance.hasFacebookFriends())
        {
            bool bDoFullSync = false;
            bool bOperationDone = false;
            bool bOperationSuccess = false;
            bool bOperationHasPermission = false;
            
            zCurrentUser.instance.checkPermission("user_friends",
            delegate(bool bHasPermission, bool bCompleted)
            {
                // Permission counts only when the request completed; bOperationDone lets the loop
                // below wait for the callback.
                bOperationHasPermission = bHasPermission && bCompleted;
                bOperationSuccess = bCompleted;
                bOperationDone = true;
            });

            while (!bOperationDone)
            {
                yield return null;
            }

            if (bOperationSuccess && bOperationHasPermission)
            {
                //If first check succeeds, we can alliw full sync to go forward
                bDoFullSync = true;
            }
            else if (bOperationSuccess && !bOperationHasPermission)
            {
                //If first check says we don't have permission. Try to get permission:
                bOperationDone = false;
                bOperationSuccess = false;
                bOperationHasPermission = false;

                // Waits until the popup animator stops animating before requesting permission.
                UIPopupAnimator oAnimator = GetComponent<UIPopupAnimator>();
                if (oAnimator != null)
                {
                    while (oAnimator.IsAnimating())
                    {
                        yield return null;
                    }
                }

                zCurrentUser.instance.requestReadPermission("user_friends",
                delegate(bool bHasPermission, bool bCompleted)
                {
                    bOperationHasPermission = bHasPermission && bCompleted;
                    bOperationSuccess = bCompleted;
                    bOperationDone = true;
                });

                while (!bOperationDone)
                {
                    yield return null;
                }
                //if we have permission, do the full sync:
                if (bOperationSuccess && bOperationHasPermission)
                {
                    bDoFullSync = true;
                }
                else if (bOperationSuccess && !bOperationHasPermission)
                {
                    //Clicking a dialog f close is considered succeeded but we don't have permission:
                    if (cancelButton != null)
                    {
                        // Raises a UIMessageEvent carrying cancelButton.
                        ZEventSystem.Raise(new UIMessageEvent(cancelButton, null));
                    }
                }
            }

            if (bDoFullSync)
            {
                bOperationDone = false;
                // Waits for the sync callback whether or not it succeeded; SetupCR then reads
                // whatever friend data exists.
                zFriendFlixFriendDataManager.instance.startSync(delegate(bool bSuccess)
                {
                    bOperationDone = true;
                });

                while (!bOperationDone)
                {
                    yield return null;
                }
            }
        }
    }

    public void OnSearchInputChanged()
    {
        if (m_SearchInput != null)
        {
            // Rebuilds with the current tab; SetupCR reads the new search text.
            Setup(m_bAllFriends);
        }
    }
    
    private bool ListsAreEqual(List<FriendItem> a, List<FriendItem> b)
    {
        if (a == null || b == null)
        {
            // Two nulls count as equal, and one null as different.
            return a == b;
        }
        if (a.Count != b.Count)
        {
            return false;
        }
        for (int i = 0; i < a.Count; ++i)
        {
            // Compares FriendItem references, not contents. This works because every list is built
            // from the cached FriendItem objects.
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }

    private IEnumerator SetupCR()
    {
        // Friend data is fetched only on the first run, and the flag is set even if that fetch got
        // no data.
        if (!m_bHasFriendData)
        {   
            UIGlobal.setActiveSafe(loadingIcon, true);
            yield return StartCoroutine(GrabFriendDataIfNecessary());
            UIGlobal.setActiveSafe(loadingIcon, false);
        }
        m_bHasFriendData = true;

        UIGlobal.setActiveSafe(sendAllButton, true);

        List<FriendItem> oFriendsList = null;
        if (m_bAllFriends)
        {
            oFriendsList = FilterFriendsList(GetAllFriends());
        }
        else
        {
            oFriendsList = FilterFriendsList(GetCKFriends());
        }

        // When the filtered result holds the same items in the same order, the grid is not
        // rebuilt.
        if (ListsAreEqual(oFriendsList, m_CurrentFriendList))
        {
            m_bSetupInProcess = false;
            yield break;
        }
        m_CurrentFriendList = oFriendsList;
        
        //Note, we really need to check FB access token here because it might expire rather than the Unity SDK actually trying to make a facebook call:
        bool bLoggedIn = Facebook.Unity.FB.IsLoggedIn; 
        // The grid and select-all state are updated only while logged in to Facebook;
        // m_CurrentFriendList is replaced either way.
        if (bLoggedIn)
        {
            SelectAllToggle.value = true;

            //Handle search filter visual stuff:
            if (m_SearchInput != null)
            {
                bool bSearchEnabled = !string.IsNullOrEmpty(m_SearchInput.value);
                UIGlobal.setActiveSafe(m_CancelSearchButton, bSearchEnabled);
            }
            
            //Set up the content for the grid:
			grid.SetNumChildren(m_CurrentFriendList.Count);
		}
		
        //Wait a frame for list to eval:
        yield return null;
        
        // Cleared after a frame, so a Setup arriving in that frame still marks a rerun rather than
        // starting a second coroutine.
        m_bSetupInProcess = false;
        if (m_bSetupPending)
        {
            Setup(m_bAllFriends);
        }
	}
	
	private void SetTitle(string sTitle)
	{
		if(title != null && m_UILabelRT != null)
		{
			title.text = sTitle;
			if(m_UILabelRT != null)
			{
				m_UILabelRT.RequestTextChange(sTitle);
			}
		}
	}

    private ZEventBank m_EventBank;

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        // Dispatches on the clicked button's m_ClickCommand; commands not listed are ignored.
        switch (e.buttonZ.m_ClickCommand)
        {
            case "sendall_invites":
                SendAllInvites();
                break;
            case "Game_Friends":
                AllFriendsTab.SetActive(false);
                GameFriendsTab.SetActive(true);
                Setup(false); //true for all friends, false for those who have app
                break;
            case "All_Friends":
                AllFriendsTab.SetActive(true);
                GameFriendsTab.SetActive(false);
                Setup(true); //true for all friends, false for those who have app
                break;
            case "cancel facebook invite search":
                if (m_SearchInput != null)
                {
                    m_SearchInput.value = string.Empty;
                }
                break;
        }
    }
    
    private void SendAllInvites()
	{
        // Cancels outstanding app requests before building the recipient list.
        zCurrentUser.instance.CancelAppRequests();

        List<zUser> oUserList = new List<zUser>();
        // Only selected friends in the filtered list now shown are sent to, not selected friends
        // hidden by the search.
        for (int i = 0; i < m_CurrentFriendList.Count; ++i)
        {
            if (m_CurrentFriendList[i].IsSelected)
            {
                oUserList.Add(m_CurrentFriendList[i].User);
            }
        }
        //Limit to first 50 friends.
        if (oUserList.Count > MAX_INVITES_TO_SEND)
        {
			// Example: with 80 selected, the list is shuffled in place and the first 50 are kept,
			// so the recipients are a random 50; the shuffle touches only this local list.
			List<zUser> oShuffedUserList = oUserList;
			AIUtils.Shuffle(oShuffedUserList);
			oUserList = new List<zUser>();
			for(int i = 0; i < MAX_INVITES_TO_SEND; ++i)
			{
				oUserList.Add(oShuffedUserList[i]);
			}
        }
        switch(messageType)
		{
		case MessageType.Invite:
            zFriendFlixUser.sendInvite(oUserList, sendAppRequestInviteCallback, "InviteFriends");
			break;
		case MessageType.RequestLife:
            zFriendFlixUser.sendAppRequestForGift(oUserList, zFriendFlixUser.GiftTypes.life, 1, sendAppRequestLifeCallback, null, null);
			break;
            
		case MessageType.RequestViralGateKey:
            // Passes getNextLevelSet() where life requests pass 1.
            zFriendFlixUser.sendAppRequestForGift(oUserList, zFriendFlixUser.GiftTypes.unlocklevelset, zFriendFlixUser.getNextLevelSet(), sendAppRequestViralGateKeyCallback, null, null);
			break;
		}
	}

	private void sendAppRequestLifeCallback(bool bSucceeded, int nInvited, string sResponse)
    {
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
        // The achievement depends on bSucceeded, while the invite callback depends on nInvited.
        if (bSucceeded)
        {
            GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.RequestLife);
        }
	}
	
	private void sendAppRequestViralGateKeyCallback(bool bSucceeded, int nInvited, string sResponse)
	{
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
	}

	private void sendAppRequestInviteCallback(bool bSucceeded, int nInvited, string sResponse)
	{
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
        if (nInvited > 0)
        {
            Analytics.LogFriendInvite("InviteFriends", nInvited);
            GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.InviteFriend);
        }
	}
	
	private void sendAppRequestCallback(bool bSucceeded, int nInvited, string sResponse)
	{
        // A send with recipients shows the sent banner, and a failure with none raises
        // ShowConnectionRequiredEvent. A success with zero recipients does nothing.
        if (nInvited > 0)
        {
            zSocial.instance.displayFacebookRequestSentBanner(nInvited, 0.6f);
        }
        else if (!bSucceeded)
        {
            ZEventSystem.Raise(new ShowConnectionRequiredEvent());
        }
    }
	
	private void onSelectAllToggleChanged()
	{
        // Ignored until SetupCR has finished its friend data step. It applies to every friend in
        // the full list, not just the filtered view, and sets every row toggle under the grid,
        // inactive ones included.
        if (m_bHasFriendData)
        {
            List<FriendItem> oAllFriends = GetAllFriends();
            for (int i = 0; i < oAllFriends.Count; ++i)
            {
                oAllFriends[i].IsSelected = SelectAllToggle.value;
            }

            UIInviteFriendItem[] oInviteFriendItems = grid.GetComponentsInChildren<UIInviteFriendItem>(true);
            if (oInviteFriendItems != null)
            {
                for(int i = 0; i < oInviteFriendItems.Length; ++i)
                {
                    oInviteFriendItems[i].m_Toggle.value = SelectAllToggle.value;
                }
            }
        }
	}
}
