using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UILocalFriendsList : MonoBehaviour 
{
	public bool m_bIsSharing{ get; private set; }

	// Prefabs
	public List<GameObject> m_Friends = new List<GameObject>();
	public GameObject m_PhotoPrefab;	

	public GameObject m_LocalFriendAvatarPrefab;
	public GameObject m_MyAvatarPrefab;
	public GameObject m_MyAvatar;
	
	public UILabel m_FriendCount;
	public GameObject m_FriendReward;

	public List<GameObject> m_DisableForShare;
	public List<GameObject> m_ExitAnimPrefabs;	// Prefab `animations` to play on friend deletion

	public GameObject m_PhotoOpportunityButton;
	public GameObject m_HelpPopupPrefab;

	private bool m_bPhotoOpportunityAvailable = false;
	
	// This needs to be saved off for FriendFlix Photo booth due to events
	private zUser mEditinguser = null;
	
	// Hold the active staging slots to be cleaned up
	private List<StagingSlot> m_BackgroundStagingSlotList = new List<StagingSlot>();
	private GameObject m_CurrentEditAvatar = null;

	// Popup booth
	private GameObject m_CurPopupInstance = null;

	const int STAGING_SLOT_MAX = 2;
	private StagingSlot[] m_PendingSwapSlots = new StagingSlot[STAGING_SLOT_MAX];	// Quick shadowing copies to prevent weird bugs
	private StagingSlot m_PrimaryStagingSlot = null;

	private int m_PendingSwapAnimReferenceCount = 0;
	private int m_DeletingUserSlot = -1;			// Slot index of user to delete.  Bulletproof against processing multi delete operations very quick
	private int m_FriendCheerIndex = -1;
	private int m_FriendEnterIndex = -1;
	private PhotoBooth.UserType m_PhotoBoothUserType = PhotoBooth.UserType.none;
	private ZEventBank m_EventBank = null;
	private bool m_bEditedChef = false;
	private bool m_bIsShowingHelp = false;

	// Map of child integer slots
	static Dictionary<string, int> kStrToKnownFriend;

	static Dictionary<string, int> kStrToDefaultFriend;

	void OnEnable()
	{
		// Listeners exist only while enabled; OnDisable removes them all.
		m_EventBank = new ZEventBank (
			ZEventBank.Listener<BuildLocalFriendEvent>(OnBuildLocalFriendEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
			ZEventBank.Listener<PhotoboothDoneEvent>(ProcessPhotoboothDoneEvent),
            ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent)
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();

		// A delete still waiting for its exit animation is completed here, so disabling the screen
		// never leaves it half done.
		FinishDeletingFriends();
	}

	void OnDestroy()
	{
		// Friends whose head texture is not ready are deleted on the way out, so a slot left
		// without a photo does not persist.
		for(int i = 0; i < m_Friends.Count; i++)
		{
			zUser friend = zFriendFlixUser.getLocalFriendBySlot(i);

			// Cleanup LocalFriends if they don't have textures yet.  
			// Eventually notifications when they get updated would be better
			if(!zFriendFlixUser.isHeadTextureReadyForUse(friend)) {
				deleteFriend(friend);
			}
		}

		// Cleanup potential popups if user decides to not hit back button instead of just click
		UIGlobal.instance.destroyModalsAndPopups(false);
	}

	/// <summary>
	/// Rebuilds the avatar for friend slot i, either in its own m_Friends entry or, with
	/// bInPrimaryStagingSlot, in m_MyAvatar with button data -1. m_BackgroundStagingSlotList must
	/// already hold at least i + 1 entries.
	/// </summary>
	GameObject buildFriend(int i, bool bInPrimaryStagingSlot = false)
	{
		// Cleanup a local friend here if they were deleted (may want to move this)
		zUser local_user = zFriendFlixUser.getLocalFriendBySlot(i);
		// A stored friend without a usable head texture is removed before the slot is rebuilt, so
		// the slot shows as empty.
		if(!zFriendFlixUser.isHeadTextureReadyForUse(local_user)) 
		{
			deleteFriend(local_user);
		}

        GameObject avatarSlot = null;
		int buttonData = i;

		if(bInPrimaryStagingSlot)
		{
			avatarSlot = m_MyAvatar;
			buttonData = -1;
		}
		else
		{
			avatarSlot = m_Friends[i];
		}

		ZDestroy.RemovePooled(avatarSlot);
		UIGlobal.DestroyChildren(avatarSlot);

        GameObject go = NGUITools.AddChild(avatarSlot, m_LocalFriendAvatarPrefab);
		
		FriendBuilder local = go.GetComponentInChildren<FriendBuilder>();
		if(local != null)
		{
			local.m_Counter = i;
			local.m_ForceLocalFriendIndex = i;
			local.m_FriendID = i.ToString();

			UIButtonZ[] buttons = avatarSlot.GetComponentsInChildren<UIButtonZ>();
			foreach(UIButtonZ buttonZ in buttons)
			{
				buttonZ.m_IntData = buttonData;
				buttonZ.m_Owner = gameObject;
			}

			// m_FriendCheerIndex and m_FriendEnterIndex are one-shot: each resets to -1 once its
			// avatar is built.
			if(i == m_FriendCheerIndex)
			{
				local.m_State = Actor.eParams.PhotoBoothIn;

				local.m_BoolAnimatorParams = new List<FriendBuilder.ActorAnimatorParam>();
				local.m_BoolAnimatorParams.Add(new FriendBuilder.ActorAnimatorParam(Actor.eParams.LocalPhotoCheer, 1));

				m_FriendCheerIndex = -1;
			}

			if(i == m_FriendEnterIndex)
			{
				local.m_State = Actor.eParams.PhotoBoothIn;
				
				m_FriendEnterIndex = -1;
			}
		}

		// A StagingSlot is created only where setupFriends left null. A rebuild after a delete
		// keeps the existing slot and its recorded transform.
		if(m_BackgroundStagingSlotList[i] == null)
		{
			m_BackgroundStagingSlotList[i] = new StagingSlot(m_Friends[i], go, buttonData);
		}

		UpdateRenderQueueForAvatar(go);

		return go;
	}

	void UpdateRenderQueueForAvatar(GameObject pAvatar)
	{
		RenderQueueOverride rq = pAvatar.transform.parent.gameObject.GetComponent<RenderQueueOverride>();
		if(rq != null)
		{
			rq.ForceUpdate();
		}
	}

	/// <summary>
	/// Achievement progress is set to the current count, not incremented.
	/// </summary>
	void UpdateFriendCount()
	{
		int count = zCurrentUser.instance.getLocalFriendCount();
		
		UIGlobal.setLabelTextSafe(m_FriendCount, count.ToString());
		
		CheckPhotoOpportunityEnable();

		GameMetaPlatform.instance.SetAchievementProgress(GameMetaPlatform.Achievement.AllLocalFriendPhotos, count);
	}

	void setupFriends()
	{		
		// The primary and background slots are all nulled, so every StagingSlot is recreated from
		// the freshly built avatars.
		m_PrimaryStagingSlot = null;

		int numBackgroundStagingSlots = m_BackgroundStagingSlotList.Count;
		for(int i = 0; i < numBackgroundStagingSlots; i++)
		{
			m_BackgroundStagingSlotList[i] = null;
		}

		// Display reward if necessary
		UpdateFriendCount();

		UIGlobal.setActiveSafe(m_FriendReward, false);

		ZDestroy.RemovePooled(m_MyAvatar);
		UIGlobal.DestroyChildren(m_MyAvatar);

        GameObject go = NGUITools.AddChild(m_MyAvatar, m_MyAvatarPrefab);
		UpdateRenderQueueForAvatar(go);
		
		if(m_PrimaryStagingSlot == null) 
		{
			int intData = -1;
			m_PrimaryStagingSlot = new StagingSlot(m_MyAvatar, go, intData);
			m_PrimaryStagingSlot.RepositionToOriginalTransform();
			
			UIButtonZ[] buttons = go.GetComponentsInChildren<UIButtonZ>();
			foreach(UIButtonZ buttonZ in buttons)
			{
				buttonZ.m_IntData = intData;
				buttonZ.m_Owner = gameObject;
			}
		}

		// Populate all friends
		if(m_Friends.Count > m_BackgroundStagingSlotList.Count)
		{
			// Pads the slot list to one entry per m_Friends item, since buildFriend indexes it by
			// slot.
			int additionalNeeded = m_Friends.Count - m_BackgroundStagingSlotList.Count;
			for(int i = 0; i < additionalNeeded; i++)
			{
				m_BackgroundStagingSlotList.Add(null);
			}
		}

		for(int i = 0; i < m_Friends.Count; i++)
		{
			buildFriend(i);
		}
	}

	void setupChef()
	{
		ChefBuilder chefFB = this.GetComponentInChildren<ChefBuilder>();
		if(chefFB == null)
			return;
		
		// The enter animation plays once after the chef was edited, then the chef returns to idle.
		if(m_bEditedChef)
		{
			m_bEditedChef = false;
			chefFB.m_State = Chef.eParams.PhotoEnter;
		}
		else
		{
			chefFB.m_State = Chef.eParams.PhotoIdle;
		}
	}

	IEnumerator setupFriendButtonCR(FriendBuilder fb)
	{
		UserHead uh = null;
		while (uh == null)
		{
			uh = fb.gameObject.GetComponentInChildren<UserHead>();
			if(uh != null)
			{
				UIGlobal.setActiveSafe(uh.m_DeleteUserButton, true);
			}
			yield return null;
		}
	}	

	/// <summary>
	/// Deferred one frame so it acts after the current frame's building and swapping are done.
	/// </summary>
	IEnumerator crDelayedTurnOffPrimaryClickMeObjects()
	{
		yield return null;
		EnableClickMeObjectsForAvatar(m_PrimaryStagingSlot.m_pAvatar, false);
	}


	void OnAnimatorEvent(AnimatorEvent e)
	{
		switch( e.animatorEvent ) {
		case "BoothExitComplete":
			// A pending delete takes over the exit event. The slot is deleted, a replacement
			// friend is built straight into m_MyAvatar, and that avatar becomes the primary slot's
			// avatar and is opened for editing.
			if(m_DeletingUserSlot >= 0)
			{
				GameObject newDefaultFriendAvatar = OnReadyToDeleteUser(true);
				m_PrimaryStagingSlot.m_pAvatar = newDefaultFriendAvatar;
				StartEditStagingSlot(m_PrimaryStagingSlot);

				StartCoroutine(crDelayedTurnOffPrimaryClickMeObjects());
			}
			else
			{
				// Both avatars in m_PendingSwapSlots play an outro. Each BoothExitComplete from a
				// slot still in Outro lowers the count, and the swap waits for the second one.
				// Events from any other animator are ignored.
				bool canDoSwapIntro = false;
				foreach(StagingSlot ss in m_PendingSwapSlots)
				{
					if(ss == null)
						continue;
						
					Animator animator = ss.m_pAvatar.GetComponentInChildren<Animator>();
					if(animator != null && animator.gameObject == e.gameObject)
					{
						if(ss.m_eState == StagingSlot.State.Outro)
						{
							m_PendingSwapAnimReferenceCount--;
							if(m_PendingSwapAnimReferenceCount <= 0)
							{
								canDoSwapIntro = true;
								break;
							}
						}
					}
				}
				if(canDoSwapIntro)
				{
					// Slot 0 is the tapped background slot and slot 1 the primary one. After this
					// the tapped avatar sits in the primary slot and the old primary avatar moves
					// to the background slot.
					StagingSlotSwapAvatars(m_PendingSwapSlots[0], m_PendingSwapSlots[1]);
					
					// We are swapping the GameObject in the staging slot
					// Determine which GameObject takes on prev staged GameObject's ClickMeObjects
					EnableClickMeObjectsForAvatar(m_PendingSwapSlots[0].m_pAvatar, true);
					EnableClickMeObjectsForAvatar(m_PendingSwapSlots[1].m_pAvatar, false);				

					// Reset to 2 for the intro phase; BoothEntranceComplete counts it back down
					// before editing starts.
					m_PendingSwapAnimReferenceCount = 2;
					foreach(StagingSlot ss in m_PendingSwapSlots)
					{
						StagingSlotDoIntro(ss);
					}
				}
			}
			break;
		case "BoothEntranceComplete":
			// Entrance events are ignored while a delete is pending.
			if(m_DeletingUserSlot >= 0)
			{} 
			else
			{
				bool canDoStartEdit = false;
				foreach(StagingSlot ss in m_PendingSwapSlots)
				{
					if(ss == null)
						continue;

					Animator animator = ss.m_pAvatar.GetComponentInChildren<Animator>();
					if(animator != null && animator.gameObject == e.gameObject)
					{
						if(ss.m_eState == StagingSlot.State.Intro)
						{
							m_PendingSwapAnimReferenceCount--;
							ss.m_eState = StagingSlot.State.Idle;

							if(m_PendingSwapAnimReferenceCount <= 0)
							{
								canDoStartEdit = true;
								break;
							}
						}
					}
				}
				// Editing starts only after both intros end. Clearing the pending slots also lets
				// EditUser and showHelp through again.
				if(canDoStartEdit)
				{
					ClearPendingSwapSlots();
					
					// Technically if we get here it's definitely a new friend creation
					if(m_PhotoBoothUserType == PhotoBooth.UserType.newfriend && mEditinguser != null)
					{
						// A friend still typed newfriend here was never confirmed with a Changed
						// result, so it is removed once another avatar takes the primary slot.
						deleteFriend(mEditinguser);
						mEditinguser = null;
					}

					StartEditStagingSlot(m_PrimaryStagingSlot);
				}
			}
			break;
		}
	}


	// Main processing event
	void OnUIMessageEvent(UIMessageEvent e)
	{
		int intData = e.buttonZ.m_IntData;

		switch( e.buttonZ.m_ClickCommand ) {
		case "cancel":			
		case "backbutton":
			if(!m_bIsSharing)
			{
				if(UIGlobal.instance.isInFTUE()) {
					ZEventSystem.Raise( new DismissFTUE() );
				}
				else if(m_bIsShowingHelp)
				{
					m_bIsShowingHelp = false;
					UIGlobal.instance.popPopup();
				}
				else
				{
					if(m_CurPopupInstance != null)
					{
						// While the booth is past its Start state, back does nothing here and the
						// screen stays open.
						PhotoBooth booth = m_CurPopupInstance.GetComponent<PhotoBooth>();
						if(booth != null)
						{
							// Use PhotoBooth.State.None to mean that the character here is default and not in edit mode
							if(booth.PhotoBoothState != PhotoBooth.eStates.Start)
							{
								// Everything else must be in edit mode
								break;
							}

							booth.ClearBackButtonFunctions();
						}

						destroyPopup(false);
					}

					zFriendFlixUser.instance.LifeForPhotoReset();
					ZEventSystem.Raise( new ShareMessageEvent( "LocalFriendList", ShareMessageEvent.MsgType.cancel, null, null, null, null ) );

					// The flag is consumed, so the next visit returns to the map unless it is set
					// again.
					bool needToGoBackToFTUE = Map.localFriendsCameFromFTUE;
					Map.localFriendsCameFromFTUE = false;
					zHelpshift.LeaveBreadcrumb("LeaveLocalFriends");
					ZEventSystem.Raise(new GameRequestStateEvent(needToGoBackToFTUE ? Game.eStates.ftue : Game.eStates.map, Game.eStates.map));

					ZDestroy.Destroy(gameObject, 0f, true);
				}
			}
			break;

		case "EditUser":
			if(m_bIsShowingHelp)
				break;

			// Ignored while the swap count is still running down or a delete is waiting for its
			// exit animation. Either would otherwise have m_PendingSwapSlots overwritten
			// mid-sequence.
			if(m_PendingSwapAnimReferenceCount > 0)
				break;

			if(m_DeletingUserSlot >= 0)
				break;
			
			// Primary-slot buttons carry -1 and fail this range check, so only background avatars
			// start a swap.
			if(intData >= 0 && intData < m_BackgroundStagingSlotList.Count)
			{
				zAudioController.Play("SelectConfirm");

				StagingSlot nextEditSlot = m_BackgroundStagingSlotList[intData];
				destroyPopup(false);

				m_PendingSwapSlots[0] = nextEditSlot;
				m_PendingSwapSlots[1] = m_PrimaryStagingSlot;

				m_PendingSwapAnimReferenceCount = 2;		// The number of animators we expect to complete so we can swap
				foreach(StagingSlot ss in m_PendingSwapSlots)
				{
					StagingSlotDoOutro(ss);
				}
			}
			break;

		// Photobooth not in edit mode (default character displayed, button to click for sharing
		case "localfriendlistshare":
			if (!m_bIsShowingHelp)
			{
				DoShare();
			}

			break;

		case "photo_picker_finished":
		break;

		case "showHelp":
			if(m_PendingSwapAnimReferenceCount > 0)
				break;
			ShowHelp();
			break;

		case "cancelHelpPopup":
			CancelHelp();
			break;

		default:
			break;
		}
	}

	void DoShare()
	{
		Game.Get.ResetCurrentCutsceneAnimInfo("LocalFriends");

		List<StagingSlot> kAllStagingSlots = new List<StagingSlot>();
		kAllStagingSlots.Add(m_PrimaryStagingSlot);
		foreach(StagingSlot ss in m_BackgroundStagingSlotList)
		{
			kAllStagingSlots.Add(ss);
		}
		AIUtils.Shuffle(kAllStagingSlots);

		// Actor names follow the shuffled order and advance only when an actor info is added.
		// Three friends with info give friend1 to friend3 with no gaps; the chef is always "chef".
		int nactor_idx = 1;
		foreach(StagingSlot ss in kAllStagingSlots)
		{
			if(ss.m_pAvatar != null)
			{
				ChefBuilder chefBuilder = ss.m_pAvatar.GetComponentInChildren<ChefBuilder>();
				if(chefBuilder != null)
				{
					CutsceneAnimInfo.ActorInfo li = chefBuilder.CalcCutsceneAnimActorInfo();
					if(li != null)
					{
						Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo("chef", li);
					}
				}
				else
				{
					FriendBuilder friendBuilder = ss.m_pAvatar.GetComponentInChildren<FriendBuilder>();
					if(friendBuilder != null)
					{
						CutsceneAnimInfo.ActorInfo fi = friendBuilder.CalcCutsceneAnimActorInfo();
						if(fi != null)
						{
							Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo("friend" + nactor_idx, fi);
							nactor_idx++;
						}
					}
				}
			}
		}

		ZEventSystem.Raise(new LocalFriendsDoShareEvent());
	}

	void ShowHelp()
	{
		ZEventSystem.Raise(new DisplayFTUEEvent(Localization.Get("#Help_Tip_Desc"), true, null, DisplayFTUEEvent.eParams.Default));
	}

	void CancelHelp()
	{
		m_bIsShowingHelp = false;
		UIGlobal.instance.popPopup();
	}

	void EnableClickMeObjectsForAvatar(GameObject oAvatar, bool bEnable)
	{
		LocalFriendBlankHead blankHeadScript = oAvatar.GetComponentInChildren<LocalFriendBlankHead>();
		if(blankHeadScript != null)
		{
			blankHeadScript.EnableClickMeObjects(bEnable);
		}

		UpdateRenderQueueForAvatar(oAvatar);
	}

	

	void StartEditStagingSlot(StagingSlot pStagingSlot)
	{
		if(pStagingSlot == null)
			return;

		m_CurrentEditAvatar = pStagingSlot.m_pAvatar;

		// Select FriendBuilder FB with data, start edit of Avatar
		FriendBuilder friendBuilder = m_CurrentEditAvatar.GetComponentInChildren<FriendBuilder>();
		if(friendBuilder != null)
		{
			// It's a friend, so start the editing friend process
			// See if the friend exists already in zUser, if so rebuild and edit the existing user
			int localFriendIndex = friendBuilder.m_ForceLocalFriendIndex;
			zUser localFriend = zFriendFlixUser.getLocalFriendBySlot(localFriendIndex);

			// An empty slot gets a new local user, stored with its slot index and added as a
			// friend. It is marked to cheer when its avatar is next built.
			bool bIsNewUser = localFriend == null;
			if(bIsNewUser)
			{
				localFriend = zFriendFlixUser.addNewLocalUser(localFriendIndex);
				localFriend.setInt("LocalFriendSlotIndex", localFriendIndex, UserDataStore.LocalAndServer);
				zCurrentUser.instance.addFriend(localFriend);
				
				if(LocalSaveData.getBool("IsFTUE", true)) {
					Dictionary<string, object> analyticsArgs = new Dictionary<string, object>();
					analyticsArgs.Add("FacebookId", zCurrentUser.instance.getString( zUser.data.FacebookId, string.Empty, UserDataStore.LocalAndServer ));
				}

				LocalSaveData.setInt("LastLocalFriendAddedSlotIndex", localFriendIndex);
				m_FriendCheerIndex = localFriendIndex;
			}

			startEditUser(localFriend, bIsNewUser ? PhotoBooth.UserType.newfriend : PhotoBooth.UserType.editfriend);
		}
		else
		{
			// Else assume the chef, start the edit, etc
			startEditPlayerUser();
		}
	}

	void StagingSlotDoOutro(StagingSlot pSlot)
	{
		pSlot.m_eState = StagingSlot.State.Outro;

		// Trigger Animator
        Animator pAnimator = pSlot.m_pAvatar.GetComponentInChildren<Animator>();
		pAnimator.SetTrigger("TriggerLocalFriendOutro");
	}

	void StagingSlotDoIntro(StagingSlot pSlot)
	{
		pSlot.m_eState = StagingSlot.State.Intro;	

		StartCoroutine(crStagingSlotIntroHideSequence(pSlot));
	}

	/// <summary>
	/// Deactivating and reactivating the GameObject also resets its Animator, so the intro trigger
	/// starts from a fresh state after the 0.1 s hide.
	/// </summary>
	IEnumerator crStagingSlotIntroHideSequence(StagingSlot pSlot)
	{
		pSlot.m_pAvatar.SetActive(false);

		yield return new WaitForSeconds(0.1f);

		pSlot.m_pAvatar.SetActive(true);

		Animator pAnimator = pSlot.m_pAvatar.GetComponentInChildren<Animator>();
		pAnimator.SetTrigger("TriggerLocalFriendIntro");
	}



	/// <summary>
	/// Parents are read before m_pAvatar is exchanged; reading them afterwards would send each
	/// avatar back to its own parent.
	/// </summary>
	void StagingSlotSwapAvatars(StagingSlot pSlot1, StagingSlot pSlot2)
	{
		if(pSlot1 == null || pSlot2 == null)
			return;

		// Update our records
		GameObject tempAvatar = pSlot1.m_pAvatar;
		Transform pSlot1Parent = pSlot1.m_pAvatar.transform.parent;
		Transform pSlot2Parent = pSlot2.m_pAvatar.transform.parent;

		pSlot1.m_pAvatar = pSlot2.m_pAvatar;
		pSlot2.m_pAvatar = tempAvatar;

		pSlot1.m_pAvatar.transform.parent = pSlot1Parent;
		pSlot2.m_pAvatar.transform.parent = pSlot2Parent;

		// Re-button tag staging slot original data
		pSlot1.RepositionToOriginalTransform();
		pSlot2.RepositionToOriginalTransform();

		// Buttons are retagged with the slot's data, so a tap on the avatar now in the primary
		// slot carries -1 and EditUser ignores it.
		UIButtonZ[] buttons = pSlot1.m_pAvatar.GetComponentsInChildren<UIButtonZ>();
		foreach(UIButtonZ buttonZ in buttons)
		{
			buttonZ.m_IntData = pSlot1.m_nOriginalButtonData;
		}
		UIButtonZ[] buttons2 = pSlot2.m_pAvatar.GetComponentsInChildren<UIButtonZ>();
		foreach(UIButtonZ buttonZ in buttons2)
		{
			buttonZ.m_IntData = pSlot2.m_nOriginalButtonData;
		}
		
		UpdateRenderQueueForAvatar(pSlot1.m_pAvatar);
		UpdateRenderQueueForAvatar(pSlot2.m_pAvatar);
	}

	void ToggleDeleteUserButton(int slotIndex)
	{
		UserHead uh = m_Friends[slotIndex].GetComponentInChildren<UserHead>();
		if(uh != null)
		{
			bool nextActiveValue = !NGUITools.GetActive(uh.m_DeleteUserButton);
			UIGlobal.setActiveSafe(uh.m_DeleteUserButton, nextActiveValue);

			Actor actor = m_Friends[slotIndex].GetComponentInChildren<Actor>();
			if(actor != null)
			{
				actor.ParamSet(Actor.eParams.PrepareExit, nextActiveValue);
			}
		}
	}

	void SetDeleteUserButtonEnabled(int slotIndex, bool bEnabled)
	{
		GameObject oAvatar = m_Friends[slotIndex];
		if(oAvatar != null)
		{
			UserHead uh = oAvatar.GetComponentInChildren<UserHead>();
			if(uh != null)
			{
				bool nextActiveValue = bEnabled;
				UIGlobal.setActiveSafe(uh.m_DeleteUserButton, nextActiveValue);
				
				Actor actor = oAvatar.GetComponentInChildren<Actor>();
				if(actor != null)
				{
					actor.ParamSet(Actor.eParams.PrepareExit, nextActiveValue);
				}
			}
		}
	}

	void SetShareObjectsEnabled(bool bEnable)
	{
		// Ugly gameobject disable routine.  We can't disable the parent game object, because we're currently running from it.
		// We can't disable local_friend_screen_interface, because it's the parent of this UILocalFriendsList which is the script we are currently in
		foreach(GameObject go in m_DisableForShare)
		{
			go.SetActive(bEnable);
		}
	}

	IEnumerator deleteUserCR(GameObject pAvatar)
	{
		// When no exit animation is chosen, the user is deleted right away and nothing is rebuilt
		// into the primary slot.
		GameObject pfExitAnim = AIUtils.RandomElement(m_ExitAnimPrefabs);
		if(pfExitAnim != null)
		{
			GameObject go = Prefabber.Build(pfExitAnim, transform);
			UIBoothExitAnim script = go.GetComponentInChildren<UIBoothExitAnim>();
            script.m_Actor = pAvatar.GetComponentInChildren<Actor>();
		}
		else
		{
			// Cancel out of local friends as no anims
			OnReadyToDeleteUser(false);
		}

		yield return null;
	}


	// Param: nSlot - The local friend index to delete
	// Returns the avatar built back in its place, if any
	GameObject deleteUser(int nSlot, bool bBuildNewFriendInPrimaryStagingSlot = false)
	{
		GameObject newAvatar = null;

		zUser user = zFriendFlixUser.getLocalFriendBySlot(nSlot);
        if(user != null)
		{
			deleteFriend(user);

            // Consumed by buildFriend, so the rebuilt avatar starts in PhotoBoothIn.
            m_FriendEnterIndex = nSlot;		// Build friend with a IntroAnim for entering booth
            newAvatar = buildFriend(nSlot, bBuildNewFriendInPrimaryStagingSlot);
		}

		UpdateFriendCount();

		ZEventSystem.Raise(new LocalFriendsListUpdatedEvent());

		zUserManager.instance.saveUsers();

		Resources.UnloadUnusedAssets();

		return newAvatar;
	}

	// returns newestUser
	GameObject OnReadyToDeleteUser(bool bBuildNewFriendInPrimaryStagingSlot = false)
	{
		GameObject newAvatar = null;
		if(m_DeletingUserSlot >= 0)
		{
			newAvatar = deleteUser(m_DeletingUserSlot, bBuildNewFriendInPrimaryStagingSlot);
			m_DeletingUserSlot = -1;
		}
		return newAvatar;
	}
	
	void Start()
	{
		// Enable the toggle whenever showing
		UIToggleObject toggleObject = gameObject.GetComponentInChildren<UIToggleObject>();
		// The toggle root is active only while the avatars are built below and is hidden again
		// afterwards.
		if(toggleObject != null)
			UIGlobal.setActiveSafe(toggleObject.m_Root, true);

        setupFriends();
		
		// Show photo button first time
		bool hasSeenLocalFriendFTUE = LocalSaveData.getBool ( "HasSeenLocalPhotoFriendListFTUE", false);
		// On the first visit the primary slot is swapped with the first slot that has no friend or
		// no usable head, so editing opens on an empty slot. If every slot is filled, nothing is
		// swapped.
		if(!hasSeenLocalFriendFTUE)
		{
			LocalSaveData.setBool ( "HasSeenLocalPhotoFriendListFTUE", true );

			// Find next un-editted GameObject
			StagingSlot primaryPopulatableStagingSlot = null;
			for(int nStagingSlot = 0; nStagingSlot < m_BackgroundStagingSlotList.Count; nStagingSlot++)
			{
				zUser friend = zFriendFlixUser.getLocalFriendBySlot(nStagingSlot);
				if(friend == null || !zFriendFlixUser.isHeadTextureReadyForUse(friend))
				{
					primaryPopulatableStagingSlot = m_BackgroundStagingSlotList[nStagingSlot];
					break;
				}
			}

			if(primaryPopulatableStagingSlot != null)
			{
				// Swap to show this first
				StagingSlotSwapAvatars(m_PrimaryStagingSlot, primaryPopulatableStagingSlot);
			}
		}

		if (toggleObject != null)
			UIGlobal.setActiveSafe(toggleObject.m_Root, false);

		zHelpshift.LeaveBreadcrumb("EnterLocalFriends");

		Analytics.Click("OpenLocalFriends");

		StartCoroutine(crDelayedTurnOffPrimaryClickMeObjects());

		// Cleared so no Outro or Intro state is left before the first tap.
		StartEditStagingSlot(m_PrimaryStagingSlot);
		ClearPendingSwapSlots();

        if(!hasSeenLocalFriendFTUE) {
			StartCoroutine(ShowInitialHelp());
		}
	}

	IEnumerator ShowInitialHelp()
	{	
		// Input stays off for the 0.25 s wait, so nothing can be tapped before help shows.
		UIGlobal.instance.EnableInput(false);

		yield return new WaitForSeconds(0.25f);		// Hack

		UIGlobal.instance.EnableInput(true);
		// The object may be destroyed during the wait; Unity's overloaded null check catches that.
		if(this != null && gameObject != null)
		{
            ShowHelp();
        }
	}

	void ClearPendingSwapSlots()
	{
		for(int i = 0; i < STAGING_SLOT_MAX; i++)
		{
			// Stop any active animations, reset state
			if(m_PendingSwapSlots[i] != null)
				m_PendingSwapSlots[i].m_eState = StagingSlot.State.Idle;

			m_PendingSwapSlots[i] = null;
		}
	}
	
	// Check if we should display the button to display photobooth
	void CheckPhotoOpportunityEnable()
	{
		m_bPhotoOpportunityAvailable = LocalSaveData.getBool("ShowLocalFriendsListShareButton", false);
		
		// Once two local friends exist, the flag is saved. The share button then stays on even if
		// the count later drops below two.
		if(!m_bPhotoOpportunityAvailable && zCurrentUser.instance.getLocalFriendCount() >= 2)
		{
			LocalSaveData.setBool("ShowLocalFriendsListShareButton", true);
			m_bPhotoOpportunityAvailable = true;
		}
		
		if(m_PhotoOpportunityButton != null)
		{
			m_PhotoOpportunityButton.SetActive(m_bPhotoOpportunityAvailable);
		}
	}

	void OnBuildLocalFriendEvent(BuildLocalFriendEvent e)
	{
		setupFriends();
	}

	void OnApplicationPauseEvent(ApplicationPauseEvent e)
	{
	}

	/// <summary>
	/// A new friend is already in the lists before the booth closes. Any result other than Changed
	/// removes it again and cancels its pending cheer.
	/// </summary>
	public void ProcessPhotoboothDoneEvent(PhotoboothDoneEvent e)
	{
		// Fix for if the user created a new friend, cancelled with no changes, and pressed back
		if(m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
		{
			// Our mEditinguser has been added to lists if the user changed the offset preview panel or cycled through default heads
			if(e.m_eResult != PhotoboothDoneEvent.Result.Changed)
			{
				// Could not create friend - delete it
				zCurrentUser.instance.removeFriend(mEditinguser);
				zUserManager.instance.removeLocalUser(mEditinguser.localID);
				m_FriendCheerIndex = -1;
			}
			else
			{
				ZEventSystem.Raise(new LocalFriendsListUpdatedEvent());

				// Update the UI display count.  When deleting and changing head, cannot occur in Photobooth Delete Friend because it's owning object class is still being used without error checking
				UpdateFriendCount();
			}
		}

		string eventAnalytics = "Unknown friend";
		if(mEditinguser != null)
		{
			eventAnalytics = mEditinguser.localID;
		}

		// Leave in log breadcrumb about which photobooth we were in
		if(m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
		{
			if(e.m_eResult == PhotoboothDoneEvent.Result.Changed)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth new friend: " + eventAnalytics);
			}
		}
		else if(m_PhotoBoothUserType == PhotoBooth.UserType.editfriend)
		{
			if(e.m_eResult == PhotoboothDoneEvent.Result.Changed)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth edit friend: " + eventAnalytics);
			}
			else if(e.m_eResult == PhotoboothDoneEvent.Result.DeleteRequested)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth delete friend: " + eventAnalytics);
			}
		}

		switch( e.m_eResult ) {
		// After a change the booth is reopened in edit mode, so a new friend is treated as
		// existing from here on.
		case PhotoboothDoneEvent.Result.Changed:
			UpdateCurrentEditHead();
			zUserManager.instance.saveUsers();
			startEditUser(mEditinguser, PhotoBooth.UserType.editfriend);
			break;
		case PhotoboothDoneEvent.Result.DeleteRequested:
			if(!m_bIsShowingHelp)
			{
				// If the user deletes themselves, delete head + filename
				if(mEditinguser == zCurrentUser.instance)
				{
					// If local or FB arrow coordinates are set, kill it 'cause head isn't there anymore
					// And erase head texture, and kill cached texture for localUser so user will have default head
					mEditinguser.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
					// Deleting the player only clears the head. Coordinates, the cached icon and
					// the local file are wiped, the empty head is uploaded and saved, and the
					// booth reopens on the player.
					mEditinguser.setString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer);
					mEditinguser.setBool("HeadTexutreIsCameraPhoto", false, UserDataStore.LocalAndServer);
					// Will probably get whacked at next load from FB/server, but might as well
					mEditinguser.unloadIcon("HeadTexture");

					// Delete the image file locally and notify listeners of the icon change
					string filename = mEditinguser.getLocalIconFilename("HeadTexture");
					ZFileUtils.DeleteFile(filename);
					ZEventSystem.Raise(new zUserIconUpdated(mEditinguser,"HeadTexture"));

					zCurrentUser.instance.uploadHeadTexture();
					zCurrentUser.instance.save(UserDataStore.LocalAndServer);
					UpdateCurrentEditHead();
					zUserManager.instance.saveUsers();

					// Must run before startEditPlayerUser, which destroys m_CurPopupInstance.
					PhotoBooth booth = m_CurPopupInstance.GetComponent<PhotoBooth>();
					booth.ClearBackup();

					startEditPlayerUser();
				}
				else
				{
					// Not user : local friend
					if(m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
					{
						// A friend that was new in this booth session is not deleted; the booth is
						// just reopened for it in edit mode.
						startEditUser(mEditinguser, PhotoBooth.UserType.editfriend);
					}
					else
					{
						destroyPopup(false);

                        // Process delete
                        FriendBuilder local = m_CurrentEditAvatar.GetComponentInChildren<FriendBuilder>();
						// Deletion is deferred: m_DeletingUserSlot records the friend index, and
						// the delete itself runs on BoothExitComplete, at once in deleteUserCR
						// when there is no exit animation, or in OnDisable.
						m_DeletingUserSlot = local.m_ForceLocalFriendIndex;
						
						// Play this first 
						Actor actor = m_CurrentEditAvatar.GetComponentInChildren<Actor>();
						if(actor != null)
						{
							actor.ParamSet(Actor.eParams.PrepareExit, true);
						}

						// For nicer animations, play out the exiting sequence - and then at OnAnimatoEvent notification we will process deleteUser
						StartCoroutine(deleteUserCR(m_CurrentEditAvatar));
					}
				}
			}
			break;
		}
	}

	public void  RebuildAllUsers()
	{
			ClearPendingSwapSlots();

			Game.Get.headPool.Build();
    	    setupFriends();          // Rebuild to reinitialize head when returning from Photobooth/new local friend/delete (for now)
	}

	// For updating the head pic on the default friend/Chef
	public void UpdateCurrentEditHead()
	{
		if(m_CurrentEditAvatar == null || mEditinguser == null)
			return;

		ChefBuilder chef = m_CurrentEditAvatar.GetComponentInChildren<ChefBuilder>();
		if(chef != null)
		{
			// UiHead
			HeadBase head = Game.Get.headPool.GetHeadUser();
			if(head != null) 
			{
				UserHead userHead = head.GetComponent<UserHead>();
				userHead.setup(mEditinguser);
				chef.chef.AttachHead(head, true);
				
				GameObject kHatPrefab = null;
				ChefShopManager.ChefOutfit.Variation kEquippedOutfitVariation = ChefShopManager.Get.GetEquippedOutfitVariation(zCurrentUser.instance);
				if(kEquippedOutfitVariation != null)
				{
					kHatPrefab = (GameObject)Resources.Load(kEquippedOutfitVariation.m_HatPrefabName);
				}
                chef.chef.ShowChefHat(true, kHatPrefab);
			}
		}
        else
        {
            FriendBuilder friend = m_CurrentEditAvatar.GetComponentInChildren<FriendBuilder>();
            if (friend != null)
            {
                friend.RebuildHead(mEditinguser);
            }
        }
	}

	void startEditPlayerUser()
	{
		// Marks the chef as edited so setupChef plays PhotoEnter once.
		m_bEditedChef = true;
		startEditUser(zCurrentUser.instance, PhotoBooth.UserType.editfriend);
	}
	void startEditUser(zUser user, PhotoBooth.UserType UserType)
	{	
		destroyPopup(false);

		m_PhotoBoothUserType = UserType;
		mEditinguser = user;
		
		// Start editing a friend
		string name = mEditinguser.getString( zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer );
				
		GameObject go = showPopup(m_PhotoPrefab);
		if(go != null)
		{
			PhotoBooth photoBooth = go.GetComponentInChildren<PhotoBooth>();

			if(photoBooth != null)
			{
				// The booth's own button replaces m_PhotoOpportunityButton on each open, so the
				// share flag is applied to the button actually shown.
				m_PhotoOpportunityButton = photoBooth.m_FriendPhotoOpportunityButton;
				if(m_PhotoOpportunityButton != null)
				{
					m_PhotoOpportunityButton.SetActive(m_bPhotoOpportunityAvailable);
				}

				photoBooth.setupUser(user, UserType);
			}
		}
	}

	void deleteFriend(zUser user)
	{
		if(user != null)
		{
			zCurrentUser.instance.removeFriend(user);
			zUserManager.instance.removeLocalUser(user.localID);
			zUserManager.instance.saveUsers();

			user.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
			user.setString("HeadTextureCoordinates", string.Empty, UserDataStore.LocalAndServer);
		}
	}

	// Popups need to be sequenced if there is already one present, so push/pop is maintained. 
	GameObject showPopup(GameObject prefab, bool bForceDelay = false)
	{
		// SNS prevent duplicates
		if(m_CurPopupInstance == null)
		{
			// Only one popup exists at a time. A second call returns null without showing
			// anything, so callers destroy the current one first, as startEditUser does.
			m_CurPopupInstance = UIGlobal.instance.showModalDialog(prefab);
			UIGlobal.instance.pushPopup(m_CurPopupInstance, bForceDelay);
			return m_CurPopupInstance;
		}

		return null;
	}

	void destroyPopup(bool bPlayAnim = true)
	{
		if(m_CurPopupInstance != null)
		{
			UIGlobal instance = UIGlobal.instance;
			if(instance != null)
			{
				instance.removeModalDialog(m_CurPopupInstance, false);
				instance.popPopup(bPlayAnim);
			}

			// With no closing animation the instance is destroyed at once; otherwise it is left to
			// popPopup.
			if(!bPlayAnim)
				ZDestroy.Destroy(m_CurPopupInstance, 0f, true);

			m_CurPopupInstance = null;
		}
	}

	/// <summary>
	/// While sharing, the back button is ignored, and the m_DisableForShare objects and the booth
	/// popup are hidden; false restores them.
	/// </summary>
	public void EnableForShare(bool bIsSharing)
	{
		m_bIsSharing = bIsSharing;
		SetShareObjectsEnabled(!bIsSharing);

		UIGlobal.setActiveSafe(m_CurPopupInstance, !bIsSharing);	// Don't display the photobooth popup
	}

	void FinishDeletingFriends()
	{
		OnReadyToDeleteUser(false);

		for(int i = 0; i < m_Friends.Count; i++)
		{
			SetDeleteUserButtonEnabled(i, false);
		}
	}

	class StagingSlot
	{
		public enum State
		{
			Idle,
			Outro,
			Intro
		}
		public State m_eState = State.Idle;
		public GameObject m_pStaging = null;		// Useful backreference mapping of containing staging slot?
		public GameObject m_pAvatar = null;

		public Vector3 m_vOriginalAvatarLocalPos;
		public Quaternion m_qOriginalAvatarLocalRot;
		public Vector3 m_vOriginalAvatarLocalScale;

		/// <summary>
		/// Button data belongs to the slot, not the avatar: -1 for the primary slot, the friend
		/// index for a background slot.
		/// </summary>
		public int m_nOriginalButtonData;

		/// <summary>
		/// Records the avatar's local transform at construction, so later swaps put any avatar
		/// where this slot's first avatar stood.
		/// </summary>
		public StagingSlot(GameObject pStaging, GameObject pAvatar, int nButtonData)
		{
			m_eState = State.Idle;
			m_pStaging = pStaging;
			m_pAvatar = pAvatar;

			m_vOriginalAvatarLocalPos = pAvatar.transform.localPosition;
			m_qOriginalAvatarLocalRot = pAvatar.transform.localRotation;
			m_vOriginalAvatarLocalScale = pAvatar.transform.localScale;

			m_nOriginalButtonData = nButtonData;
		}

		/// <summary>
		/// Chef avatars are mirrored on x relative to the recorded scale. A recorded (1, 1, 1)
		/// becomes (-1, 1, 1) for a chef and stays (1, 1, 1) for a friend, in whichever slot the
		/// chef is swapped into.
		/// </summary>
		public void RepositionToOriginalTransform()
		{
			Vector3 scale = m_vOriginalAvatarLocalScale;
			ChefBuilder cb = m_pAvatar.GetComponentInChildren<ChefBuilder>();
			if(cb != null)
			{
				scale.x = -scale.x;
			}

			m_pAvatar.transform.localPosition = m_vOriginalAvatarLocalPos;
			m_pAvatar.transform.localRotation = m_qOriginalAvatarLocalRot;
			m_pAvatar.transform.localScale = scale;
		}
	}
};
