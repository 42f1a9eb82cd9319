/*
 * Builds the quest progress panel once, in Start. It reads how many quests the current level
 * requires and how many the user has completed from stored user data, and treats all quests as
 * done once the next level set is unlocked. It builds one recipe per quest and attaches icons to
 * the active ones. On a success result it shows either a countdown to the next quest or the
 * success label, then picks a title. Two frames later it refreshes every child
 * RenderQueueOverride.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class UIPrePostQuest : UIPrePostFailCommon 
{
    public GameObject timerRoot;
    public UITimer timerToNextQuest;
	public List< Transform > m_RecipeSlots;
    public GameObject m_Recipe;
    public List<GameObject> m_RecipeIcons;

    public GameObject m_SuccessLabel;
    public GameObject m_UnlockNowOption;

	public UILabelRenderTexture		m_TitleRT;

	void Start()
	{
		if( Game.Get.gameState == Game.eStates.puzzle )
		{
			// Only in the puzzle game state do the panel render queues get a starting value of
			// 6000.
			UIGlobal.setUIPanelStartingRenderQueues(gameObject, 6000);
		}

        ProgressTracking.Level currLvl = Game.Get.progressTracking.GetLevel();
        int nQuestCount = currLvl.questsRequired;

        int nQuestsCompleted = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);

        // An unlocked next level set (index + 1) overrides the stored count and marks every quest
        // completed.
        if (zFriendFlixUser.isLevelSetUnlocked(currLvl.levelInfo.levelSetIndex + 1) )
        {
            nQuestsCompleted = nQuestCount;
        }

        // m_RecipeSlots and m_RecipeIcons are indexed by quest, so each needs at least nQuestCount
        // entries.
        for (int i = 0; i < nQuestCount; ++i )
        {
            GameObject go = Prefabber.Build(m_Recipe, m_RecipeSlots[i]);
            // Example with 3 quests and 1 completed: slot 0 is active and completed, and just
            // completed on success; slot 1 is active only; slot 2 is neither.
            bool questCompleted = (nQuestsCompleted > i);
            bool questActive = (nQuestsCompleted >= i);
            bool questJustCompleted = (mode == eMode.success && (nQuestsCompleted - 1) == i);
            UIRecipe recipe = go.GetComponent<UIRecipe>();
            recipe.Setup(questActive, questCompleted, questJustCompleted);

            GameObject recipeIcon = m_RecipeIcons[i];

            if ( recipeIcon != null && questActive )
            {                
                LevelSetPrefabBuilder bld = recipeIcon.GetComponent<LevelSetPrefabBuilder>();

                GameObject icon = bld.BuildObjectFromPrefab();

				// Ties the icon's render queue to the recipe background widget so both sort
				// together.
				if( icon != null && recipe.m_Background != null )
				{
					RenderQueueOverride rqo = recipeIcon.GetComponent< RenderQueueOverride >();

					rqo.m_RelativeToWidget = recipe.m_Background.GetComponent< UIWidget >();
					rqo.ForceUpdate();
				}
            }
        }

		if( mode == eMode.success )
		{
			if( nQuestsCompleted < nQuestCount )
			{
				DateTime nextQuestTime = zFriendFlixUser.getQuestNextTime(zCurrentUser.instance);

				// The countdown is set only while the next quest time lies in the future, but the
				// timer root is shown either way.
				if (DateTime.Now.CompareTo(nextQuestTime) < 0)
				{
					timerToNextQuest.SetCountDownTo(nextQuestTime);
				}

				UIGlobal.setActiveSafe( timerRoot, true );
			}
			else
			{
				UIGlobal.setActiveSafe( m_SuccessLabel, true );
				UIGlobal.setActiveSafe( m_UnlockNowOption, false );
			}
		}

		// The completed title is used only on a success that finishes every quest.
		SetTitle( mode == eMode.success && ( nQuestsCompleted >= nQuestCount ) );

		StartCoroutine( UpdateRenderQueuesHack() );
	}

	IEnumerator UpdateRenderQueuesHack()
	{
		// The UIPrePostQuest::Start's change to content require two UpdateRenderQueues() before things
		// (ensures pregame panels are clipped correctly). 
		yield return null;
		yield return null;

		// Only active children are collected, because the includeInactive overload is not used.
		RenderQueueOverride[] rqo = GetComponentsInChildren< RenderQueueOverride >();

		for( int i=0; i < rqo.Length; i++ )
		{
			rqo[ i ].ForceUpdate();
		}
	}

	void SetTitle( bool bCompleted )
	{
		string sTitle = null;

		if( bCompleted )
		{
			sTitle = Localization.Get( "#Local_Notification_Lapsed_Gated_Title" );
		}
		else
		{
			// activeQuest values 0 to 2 map to numbered challenge keys; any other value leaves
			// sTitle null.
			switch( Game.Get.selected.activeQuest )
			{
			case 0:	sTitle = Localization.Get( "#Challenge_1" );	break;
			case 1:	sTitle = Localization.Get( "#Challenge_2" );	break;
			case 2:	sTitle = Localization.Get( "#Challenge_3" );	break;
			}
		}

		// Revert to generic if we don't have quest number (ie not in 15x5 or diamond set)
		if( sTitle == null )
		{
			sTitle = Localization.Get( "#Challenge" );			 
		}

		m_TitleRT.RequestTextChange( sTitle );
	}
}
