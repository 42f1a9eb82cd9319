/*
 * Drives one level node on the map: its star display, lock state, level number label, objective
 * icon, viral-gate quest locks and a friend's avatar for a friend who got this far. Set is the
 * main entry point; it stores the level index and calls Lock, which builds the objective icon
 * through SetNodeIcon once the node is unlocked. While enabled, the node listens for unlock,
 * progress, quest, sync and logout events and refreshes itself from the shared progress tracking.
 * Every node adds to and subtracts from the static Map.m_NumMapNodeFacebookiconsBuilt counter,
 * which caps how many friend avatars get built.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(UIFacebookFriend))]
public class MapNode : ZPooledGameObject
{
	/// <summary>
	/// The build step parks each new node at x = -100 under the pool's parent, and copies the
	/// prefab's local scale when a prefab is given.
	/// </summary>
	public class Pool : ZPool
	{
		public Pool(GameObject prefab, Transform tParent, int PrebuildOverride = 0)
        : base(prefab, tParent, PrebuildOverride)
		{
		}

		protected override void build(ZPooledGameObject zp)
		{
			zp.transform.position = new Vector3(-100, 0, 0);
			zp.transform.parent = m_tParent;
			if(m_prefab != null)
			{
				zp.transform.localScale = m_prefab.transform.localScale;
			}
		}
	}

	public int levelIndex {get; private set;}
	/// <summary>
	/// A node with no star objects counts as a viral gate, so this is decided by the prefab and not
	/// by level data.
	/// </summary>
	public bool isViralGate { get { return m_Stars.Count == 0; } }

	public List<GameObject> m_Stars;
	public GameObject m_Lock;
	public UILabel m_LevelNumber;
	public UIButtonZ m_ButtonZ;
	public GameObject childRoot;
	public GameObject m_UnlockEffect;
	public GameObject m_IconParent;
	public GameObject m_Objective2;
	public UISprite m_ButtonBaseUnlocked;
	public Animator m_UnlockAnimator;
	public Animation m_UnlockAnimation;

	public GameObject m_UnlockObscurer;

	[Serializable]
	public class ViralGateLock
	{
		public GameObject m_GameObject;
		public GameObject m_LockIcon;
		public GameObject m_CheckIcon;
	}

	public List<ViralGateLock> m_ViralGateLocks;

	/// <summary>
	/// True while this node holds one slot in Map.m_NumMapNodeFacebookiconsBuilt, so that slot is
	/// released exactly once when the avatar is cleared.
	/// </summary>
	bool m_ShowingFriendProgress = false;

	ZEventBank m_EventBank;

	public enum eState
	{
		locked,
		unlocked,
		fx
	}


	void OnEnable()
	{
		// The bank is rebuilt on each enable and its listeners are removed on disable, so a
		// disabled node stops reacting to these events.
		m_EventBank = new ZEventBank
			(
				ZEventBank.Listener<UnlockLevelsEvent>(OnUnlockLevelsEvent),
				ZEventBank.Listener<ProgressUpdatedEvent>(OnProgressUpdatedEvent),
				ZEventBank.Listener<LogoutEvent>(OnLogoutEvent),
				ZEventBank.Listener<SyncResultEvent>(OnSyncResultEvent),
				ZEventBank.Listener<QuestCompletedEvent>(OnQuestCompletedEvent)
			);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Refreshes with the stored index without rebuilding friend progress; the progress handler
	/// below does the same.
	/// </summary>
	void OnUnlockLevelsEvent(UnlockLevelsEvent e)
	{
		Set(levelIndex, false);
	}

	void OnLogoutEvent(LogoutEvent e)
	{
		setupFriendProgress();
	}

	void OnProgressUpdatedEvent(ProgressUpdatedEvent e)
	{
		Set(levelIndex, false);
	}

	void OnSyncResultEvent(SyncResultEvent e)
	{
		setupFriendProgress();
	}

	void OnQuestCompletedEvent(QuestCompletedEvent e)
	{
		UpdateViralGateLocks();
	}

	/// <summary>
	/// Clears and rebuilds the friend avatar. A normal node shows the friend stopped at the
	/// previous level (levelIndex - 1). A viral gate uses the friend at this level, but drops them
	/// if they have already unlocked a later level set. Level 0 never shows an avatar.
	/// </summary>
	void setupFriendProgress()
	{
		UIFacebookFriend fb = gameObject.GetComponent<UIFacebookFriend>();
		if(fb != null)
		{
			// Gives back this node's slot in the shared counter before clearing, which keeps the
			// counter balanced across rebuilds.
			if(m_ShowingFriendProgress)
			{
				Map.m_NumMapNodeFacebookiconsBuilt--;
				m_ShowingFriendProgress = false;
			}
			fb.Clear();
			if(levelIndex > 0)
			{
				bool multipleUsers = false;
				zUser friend = null;
				zFriendFlixFriendDataManager.FriendProgress frndProg = null;
				if(isViralGate)
				{
					LevelInfo levelInfo = new LevelInfo(levelIndex, false);
					frndProg = zFriendFlixFriendDataManager.instance.getFriendProgress(levelIndex);
					if(frndProg != null && frndProg.UnlockedLevelSet > levelInfo.levelSetIndex)
					{
						frndProg = null;
					}
				}
				else
				{
					frndProg = zFriendFlixFriendDataManager.instance.getFriendProgress(levelIndex-1);
				}
				if(frndProg != null)
				{
					multipleUsers = frndProg.MultipleUsers;
					friend = frndProg.User;
				}
				// On the last level (index levelCount - 1) or beyond, a friend who finished all
				// content also qualifies. If a friend is already chosen, the avatar is drawn as a
				// stack.
				if(levelIndex >= Game.Get.puzzleLevelGame.levelCount-1)
				{
					bool master = false;
					zUser masterUser = zFriendFlixFriendDataManager.instance.findFriendFinishedContent(ref master);
					if(friend == null)
					{
						friend = masterUser;
						multipleUsers = master;
					}
					else if(masterUser != null)
					{
						multipleUsers = true;
					}
				}
				if(friend != null)
				{
					bool bFriendReachedNode = true;
					LevelInfo pastLevelInfo = new LevelInfo(levelIndex-1, false);
					// If the previous level ends a chapter that has quests, the friend only counts
					// as reaching this node after unlocking the next level set. For example, a
					// previous levelSetIndex of 2 needs an UnlockedLevelSet of 3 or more. A friend
					// found only by the finished-content search has no frndProg and passes this
					// check.
					if(pastLevelInfo.isLastLevelOfChapter && pastLevelInfo.hasQuests)
					{
						bFriendReachedNode = frndProg == null || frndProg.UnlockedLevelSet >= pastLevelInfo.levelSetIndex+1;
					}
					// A node builds an avatar only while the shared counter is 100 or less, so up
					// to 101 avatars can exist at once.
					if(bFriendReachedNode && Map.m_NumMapNodeFacebookiconsBuilt <= 100)
					{
						fb.Setup(friend, zUser.data.FacebookIcon.ToString());
						if(fb.icon != null)
						{
							fb.icon.m_DestroyOnLoadTimeout = true;
							fb.icon.adjustForMap();
							fb.icon.showBoarderStack(multipleUsers);
						}
						m_ShowingFriendProgress = true;
						Map.m_NumMapNodeFacebookiconsBuilt++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Binds the node to level nLevel. A level with no progress data is locked, and level 0 is also
	/// locked while the saved LastMovedToMapStop is -1. Friend progress is rebuilt only when asked.
	/// </summary>
	public void Set(int nLevel, bool bBuildFriendProgress)
	{
		levelIndex = nLevel;

		ProgressTracking.Level levelInfo = Game.Get.progressTracking.GetLevel(nLevel);
		int nLastMovedToMapStop = LocalSaveData.getInt("LastMovedToMapStop", 0);

		bool bLocked = levelInfo == null || (nLevel == 0 && nLastMovedToMapStop == -1);
		m_ButtonZ.m_IntData = nLevel;

		if(!isViralGate)
		{
			// The GameObject name becomes the one-based level number, so index 9 gives "10", and
			// the label shows the same text.
			name = (nLevel + 1).ToString();
			m_LevelNumber.text = name;

			int nNumStars = bLocked ? 0 : levelInfo.stars;

			foreach (GameObject s in m_Stars)
			{
				// The pre-decrement lights the first nNumStars stars in list order. With 2 stars,
				// the first two objects test 1 >= 0 and 0 >= 0, and the rest are hidden.
				s.SetActive(--nNumStars >= 0);
			}
		}

		if(bBuildFriendProgress)
		{
			setupFriendProgress();
		}

		Lock(bLocked, false);

		if(isViralGate)
		{
			UpdateViralGateLocks();
		}
	}

	/// <summary>
	/// When the player's furthest level is this gate, has quests and has its main part passed, the
	/// locks show quest progress. Otherwise each lock is shown with a check if the gate lies behind
	/// the furthest level, and with a lock icon if not.
	/// </summary>
	void UpdateViralGateLocks()
	{
		if(isViralGate && Game.Get is Game && Game.Get.progressTracking != null)
		{
			bool bMainComplete = false;
			ProgressTracking.Level levelInfo = Game.Get.progressTracking.maxLevel;
			if(levelInfo != null && levelInfo.levelInfo.hasQuests && levelInfo.mainPassed)
			{
				if(levelInfo.levelInfo.levelIndex == levelIndex)
				{
					bMainComplete = true;
				}
			}
			if(!bMainComplete)
			{
				foreach (ViralGateLock vgLock in m_ViralGateLocks)
				{
					bool bIsCompleted = levelInfo != null && levelIndex < levelInfo.levelInfo.levelIndex;
					UIGlobal.setActiveSafe(vgLock.m_GameObject, true);
					UIGlobal.setActiveSafe(vgLock.m_CheckIcon, bIsCompleted);
					UIGlobal.setActiveSafe(vgLock.m_LockIcon, !bIsCompleted);
				}
			}
			else
			{
				int idx = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
				// Checks fill from the last lock backward. With 3 locks and NumQuestsCompleted at
				// 2, locks 2 and 1 get checks and lock 0 keeps its lock icon.
				for(int i=m_ViralGateLocks.Count-1; i>=0; --i)
				{
					bool bIsCompleted = idx > 0;
					UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_CheckIcon, bIsCompleted);
					UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_LockIcon, !bIsCompleted);
					--idx;
				}
			}
		}
	}

	/// <summary>
	/// Spawns the unlock effect under childRoot and plays the jump sound 1.7 seconds later through
	/// a coroutine.
	/// </summary>
	public void UnlockFX()
	{
		Prefabber.Build(m_UnlockEffect, childRoot.transform);
		StartCoroutine(crDelayedUnlockAudio());
	}

	IEnumerator crDelayedUnlockAudio()
	{
		yield return new WaitForSeconds(1.7f);
		zAudioController.Play("3StarJump", 1.0f);
	}


	/// <summary>
	/// An unlocked viral gate still stays locked until its main part is passed, and its button
	/// collider turns off once the player is beyond it. The button and the lock object always show
	/// opposite states.
	/// </summary>
	public void Lock(bool bLocked, bool bDoAnimatedUnlock)
	{
		if(isViralGate && !bLocked)
		{
			ProgressTracking pt = Game.Get.progressTracking;
			ProgressTracking.Level levelInfo = pt.GetLevel(levelIndex);
			if(levelInfo != null)
			{
				bLocked = !levelInfo.mainPassed;
			}
			bool bAlreadyCompleted = pt.maxLevel.levelInfo.levelIndex > levelIndex;
			if(m_ButtonZ != null)
			{
				m_ButtonZ.GetComponent<Collider>().enabled = !bAlreadyCompleted;
			}
		}
		if(m_ButtonZ != null && m_ButtonZ.gameObject != null)
		{
			m_ButtonZ.gameObject.SetActive(!bLocked);
		}

		if(m_Lock != null)
		{
			m_Lock.SetActive( bLocked );
		}

		if(!bLocked)
		{
			SetNodeIcon();

			if(bDoAnimatedUnlock)
			{
				if(m_UnlockAnimator != null)
				{
					m_UnlockAnimator.SetTrigger("Unlock");
				}
				if(m_UnlockAnimation != null)
				{
					// The clip is marked legacy and registered under the name "unlock" so that the
					// legacy Animation component can play it by that name.
					m_UnlockAnimation.clip.legacy = true;
					m_UnlockAnimation.AddClip(m_UnlockAnimation.clip, "unlock");
					m_UnlockAnimation.Play("unlock");
				}

				// The obscurer is shown during an animated unlock and hidden on a plain unlock. A
				// locked node leaves it as it is.
				if(m_UnlockObscurer != null)
				{ 
					m_UnlockObscurer.SetActive(true);
				}
			}
			else if(m_UnlockObscurer != null)
			{	
				m_UnlockObscurer.SetActive(false);
			}
		}
	}


	/// <summary>
	/// Locked and unlocked both go through Lock, and the unlocked case animates. The fx state only
	/// spawns the effect and does not change the lock.
	/// </summary>
	public void SetState(eState state)
	{
		switch (state)
		{
			case eState.locked:
				Lock(true, false);
				break;
			case eState.unlocked:
				Lock(false, true);
				break;
			case eState.fx:
				UnlockFX();
				break;
		}
	}
	
	/// <summary>
	/// The objective icon instance currently under m_IconParent. It is destroyed before a
	/// replacement is built.
	/// </summary>
	GameObject m_NodeIcon = null;
	private void SetNodeIcon()
	{
		// Determine the appropriate prefab
		if(Game.Get.progressTracking == null)
		{
			return;
		}

		ProgressTracking.Level level = Game.Get.progressTracking.GetLevel(levelIndex);
		if(level == null)
		{
			return;
		}

		LevelInfo lvlInfo = level.levelInfo;
		Map.NodeObjectiveInfo goalInfo = null;
		if(Map.Get != null)
		{
			// The level's collectible type picks the icon prefab and the button colour. If the map
			// has no entry for it, the old icon and colour stay.
			goalInfo = Map.Get.GetNodeObjectiveInfoForCollectible(lvlInfo.collectibleType);
		}

		if(goalInfo != null)
		{
			// Clear the existing icon
			if(m_NodeIcon != null)
			{
				ZDestroy.Destroy(m_NodeIcon);
				m_NodeIcon = null;
			}

			// Set the parent node icon
			if(m_IconParent != null)
			{
				m_NodeIcon = Prefabber.Build(goalInfo.m_Prefab, m_IconParent.transform);
			}

			// Set the button node color
			if(m_ButtonBaseUnlocked != null)
			{
				m_ButtonBaseUnlocked.color = goalInfo.m_ButtonColor;
			}
		}

		if(m_Objective2 != null)
		{
			// The second objective marker shows only on timed levels. It is set even when no goal
			// info was found.
			m_Objective2.SetActive(lvlInfo.timedLevel);
		}
	}
}
