/*
 * Runs the end-of-round flow for a puzzle: when moves or time run out it shows a starter pack
 * offer, an out-of-moves prompt (its prefab chosen by config flags) or the fail window. Coin
 * purchases go through BuySomethingCR into callbacks that extend the game or defuse the quick-fail
 * bomb, then resume the round. Open popups are pushed on UIGlobal and held in m_UIRoundOver,
 * m_UIPowerupBasket or m_UIStarterPackOffer, while m_sBackButtonFunction collects back-button
 * commands that are added when a popup opens and removed when it closes. Pausing sets
 * Time.timeScale to 0 and waits on m_bResume, and crPostSelect unpauses before it requests a new
 * game state. Removing a board spot triggers matching pieces on its neighbours and queues their
 * special logic mods in m_PostMoveQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Puzzler;
using IGP;
using Puzzler.Incite;
using Incite.Buttons;
using Incite.Common;
using Incite.Lml;
using Incite.Clips;
using Incite.Properties;
using Incite.Mechanics;
using Incite.Mechanics.Jobs;
using Incite.Regions;
using Incite.Transitions;
using P31.ShopKit;

public partial class Puzzle : MonoBehaviour
{
	/// <summary>
	/// Picks the out-of-lives prefab by the config flag OutOfLives_FlowTestA (default false, giving
	/// m_OutOfLives) and builds it from a synchronous Resources.Load.
	/// </summary>
	GameObject BuildOutOfLives()
	{
		if (Config.getValue("OutOfLives_FlowTestA", false))
			return UIPrefabber.Build(Resources.Load(m_UI.m_OutOfLives_TestA) as GameObject);
		else
			return UIPrefabber.Build(Resources.Load(m_UI.m_OutOfLives) as GameObject);
	}

	private void ShowOutOfLivesPopUp()
	{
		// The built popup is kept in m_UINoMoreLives, then pushed on UIGlobal and reported to
		// Analytics under "out_of_lives_puzzle".
		this.m_UINoMoreLives = this.BuildOutOfLives();
		UIGlobal.instance.pushPopup(this.m_UINoMoreLives, true);

		Analytics.TrackPopup(m_UINoMoreLives, "out_of_lives_puzzle");
	}

	/// <summary>
	/// Retry from the round-over popup. When the player is out of lives, the out-of-lives popup is
	/// stacked and the round-over popup stays open; otherwise the round-over popup is closed and
	/// the puzzle state is requested again.
	/// </summary>
	private void RetryPuzzle()
	{
		zAudioController.Play("SubSelect", 1f, 0f, 0f);

		if (Game.Get.progressTracking.life.outOfLives)
		{
			this.ShowOutOfLivesPopUp();
		}
		else
		{
			// showSuccessFailWindow reads isRetry to load the retry pregame prefab instead of the
			// normal round-over prefab.
			isRetry = true;

			UIGlobal.instance.popPopup(false, true);
			// The GameObject is destroyed after 0.1 seconds, but the field is cleared at once, so
			// code that runs before then already sees no round-over popup.
			ZDestroy.Destroy(m_UIRoundOver, 0.1f, true);
			m_UIRoundOver = null;

			// undo this effect
			LocalSaveData.addInt("InternstitialAdActionCounter", 1);

			// crPostSelect waits for any running pause to end before it raises the state request.
			StartCoroutine(crPostSelect(Game.eStates.puzzle));
		}
	}

	/// <summary>
	/// Handles the viral gate purchase by sending the "cancel" command to ProcessMessage with a
	/// null object and an empty string.
	/// </summary>
	private void OnUIViralGateUnlockPurchasedEvent(UIViralGateUnlockPurchasedEvent e)
	{
		this.ProcessMessage("cancel", null, string.Empty);
	}

	/// <summary>
	/// Quit choice on the out-of-moves prompt. m_UIRoundOver must be set here, because GetComponent
	/// is called on it directly. Whichever of the two prompt components it carries plays its quit
	/// state, and the method waits ms_fOutOfMovesChoiceWaitTime so that state stays visible before
	/// the popup is removed.
	/// </summary>
	private IEnumerator crOutOfMovesQuit()
	{
		// tell UIOutOfMoves to go into this state
		UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
		if (pOutOfMoves != null)
		{
			pOutOfMoves.DoQuitChoice();
		}

		// tell UIOutOfMovesConfirmationPopup to go into this state
		UIOutOfMovesConfirmationPopup pOutOfMovesConfirmation = m_UIRoundOver.GetComponent<UIOutOfMovesConfirmationPopup>();
		if (pOutOfMovesConfirmation != null)
		{
			pOutOfMovesConfirmation.DoQuitChoice();
		}

		yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

		UIGlobal.instance.popPopup(true, true);
		// With bImmediate false, the popup animates out if it has a UIPopupAnimator and is
		// destroyed 0.4 seconds later.
		DismissPopup(m_UIRoundOver, false);
		// With the default arguments, handleFailWindow raises the goal-failed event, finalizes
		// moves and may offer the powerup basket before the fail popup.
		StartCoroutine(handleFailWindow(0.5f));
	}

	/// <summary>
	/// Declined bomb defuse. It follows the same steps as crOutOfMovesQuit, but also raises the
	/// detonate event and sets m_bQuickFailBombDetonated, then waits 2 seconds so the detonation
	/// sound plays before the fail window starts.
	/// </summary>
	private IEnumerator crQuickFailBombExtendPurchaseDenied()
	{
		// tell UIQuickFailBombDefusePurchase to go into this state
		UIQuickFailBombDefusePurchase pDefusePurchase = m_UIRoundOver.GetComponent<UIQuickFailBombDefusePurchase>();
		if (pDefusePurchase != null)
		{
			pDefusePurchase.DoQuitChoice();
		}

		yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

		UIGlobal.instance.popPopup(true, true);
		DismissPopup(m_UIRoundOver, false);

		ZEventSystem.Raise(new QuickFailBomb.DetonateEvent());
		m_bQuickFailBombDetonated = true;

		// wait for sound to play before actually failing
		yield return new WaitForSeconds(2.0f);

		StartCoroutine(handleFailWindow(0.5f));
	}

	/// <summary>
	/// Waits for tryPurchaseProductCR to fill in oPurchaseResult, then hands the same object to the
	/// callback. A null nExtendGameCostOverride means no override; when it is null,
	/// crRemoveCoinStoreEvent falls back to the product's own Cost.
	/// </summary>
	IEnumerator BuySomethingCR(string sID, CParseWalletModifierSpend oWalletModifier, BuySomethingCallback oCallback, int? nExtendGameCostOverride = null)
	{
		CPurchaseResult oPurchaseResult = new CPurchaseResult();

		// When testing, it takes a lot of time to earn or spend coins for world playtesting
		// Zero the cost for all coin purchasable products
		if (TestSetup.get.m_Simulate)
		{
			// In simulation every purchase through here gets an override of 0, including purchases
			// that were passed no override.
			nExtendGameCostOverride = 0;
		}

		// yield return on the started coroutine blocks this one until the purchase finishes, so
		// the callback never sees an unfilled result.
		yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(sID, oPurchaseResult, oWalletModifier, nExtendGameCostOverride));

		oCallback(sID, oPurchaseResult);
	}

	/// <summary>
	/// Shared callback for both the extend purchase ("moretime"/"moremoves") and the defuse
	/// purchase ("defusebomb"). crExtendGamePurchase is always started, and it does nothing on
	/// failure.
	/// </summary>
	private void ExtendGamePurchaseCallback(string sID, CPurchaseResult oPurchaseResult)
	{
		bool bSuccess = (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success);

		if (bSuccess)
		{
			// Purchase cents are added to the progress event only on success.
			progressEvent.AddPurchaseCents(oPurchaseResult.m_nTotalPurchaseCents);
		}

		StartCoroutine(crExtendGamePurchase(sID, bSuccess));

		// DDNA - Reduce / Increase friction around getting more coins test.
		if (Config.getValue("OutOfMoves_ReducePurchaseFrictionTest", true))
		{
			// On a no-funds failure while the out-of-moves or defuse popup is open, and with the
			// test flag on (default true), it listens for the coin store closing so a confirmation
			// popup can be offered afterwards.
			if (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.FailedNoFunds)
			{
				if (m_UIRoundOver != null)
				{
					// Check for Out of Moves test
					UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
					// Check for Life Bomb test
					UIQuickFailBombDefusePurchase pDefusePurchase = m_UIRoundOver.GetComponent<UIQuickFailBombDefusePurchase>();
					// If either listeners are matching our test requirements, register RemoveCoinStoreEvent listener
					if (pOutOfMoves != null || pDefusePurchase != null)
					{
						ZEventSystem.AddListener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs once the coin store is closed. The needed amount is the override if one is set,
	/// otherwise the product Cost. For example, with an override of 35, a player with 40 coins gets
	/// a confirmation popup and a player with 30 gets nothing. The lookup uses getCoinProductID
	/// even when the open popup is the defuse popup.
	/// </summary>
	private IEnumerator crRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
	{
		CoinPurchaseProduct pProduct = CoinPurchaseProducts.instance.getProduct(getCoinProductID());
		if (pProduct != null)
		{
			int nCost = m_nExtendGameCostOverride.HasValue ? m_nExtendGameCostOverride.Value : pProduct.Cost;
			if (zFriendFlixUser.coins(zCurrentUser.instance) >= nCost)
			{
				GameObject pConfirmPrefab = null;
				if (m_UIRoundOver != null)
				{
					UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
					UIQuickFailBombDefusePurchase pBombDefusePurchase = m_UIRoundOver.GetComponent<UIQuickFailBombDefusePurchase>();
					if (pOutOfMoves != null)
					{
						// The confirmation prefab matches the open popup. The out-of-moves popup
						// is checked first, so it wins if the GameObject carries both components.
						ResourceRequest asyncLoad = Resources.LoadAsync(m_UI.m_OutOfMovesPurchaseConfirmation);
						yield return asyncLoad;
						pConfirmPrefab = asyncLoad.asset as GameObject;
					}
					else if (pBombDefusePurchase != null)
					{
						ResourceRequest asyncLoad = Resources.LoadAsync(m_UI.m_QuickFailBombPurchaseConfirmation);
						yield return asyncLoad;
						pConfirmPrefab = asyncLoad.asset as GameObject;
					}
				}

				if (pConfirmPrefab != null)
				{
					// The current popup is popped first, and m_UIRoundOver then points at the new
					// confirmation popup, so later play-on and quit handlers act on it.
					UIGlobal.instance.popPopup(true, true);
					m_UIRoundOver = UIPrefabber.Build(pConfirmPrefab);
					UIGlobal.instance.pushPopup(m_UIRoundOver, false);
				}
			}
		}
	}

	/// <summary>
	/// Removes the listener before starting the coroutine, so one registration handles at most one
	/// RequestRemoveCoinStoreEvent.
	/// </summary>
	private void OnRequestRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
	{
		ZEventSystem.RemoveListener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent);
		StartCoroutine(crRemoveCoinStoreEvent(e));
	}

	private void PowerupPurchaseCallback(string sID, CPurchaseResult oPurchaseResult)
	{
		bool bSuccess = (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success);
		// Passes only success and the cents spent on to powerupPurchaseCompleted.
		powerupPurchaseCompleted(bSuccess, oPurchaseResult.m_nTotalPurchaseCents);
	}

	/// <summary>
	/// Does nothing when there is no basket. Otherwise it pops the top popup from UIGlobal (if
	/// UIGlobal still exists) and destroys the basket.
	/// </summary>
	private void destroyPowerupBasketOffer()
	{
		if (m_UIPowerupBasket != null)
		{
			UIGlobal pUIGlobal = UIGlobal.instance;
			if (pUIGlobal != null)
				pUIGlobal.popPopup(true, true);

			ZDestroy.Destroy(m_UIPowerupBasket);
			m_UIPowerupBasket = null;
		}
	}
	private void dismissPowerupBasket(bool bReturnToMap)
	{
		// The return-to-map branch pops one popup here and another inside
		// destroyPowerupBasketOffer when the basket is still set.
		if (bReturnToMap)
		{
			UIGlobal.instance.popPopup(true, true);

			destroyPowerupBasketOffer();

			returnToMap();

		}
		else
		{
			UIGlobal.instance.popPopup(true, true);
			DismissPopup(m_UIPowerupBasket, false);
			m_UIPowerupBasket = null;

			// Passing false for events and basket keeps the fail window from raising the failed
			// event again or offering the basket a second time.
			StartCoroutine(handleFailWindow(0.2f, false, false));
		}
    }

	private void returnToMap()
	{
		// Clears cutscene animation info before Game works out which state follows the puzzle.
		Game.Get.ResetCurrentCutsceneAnimInfo(null);
		Game.eStates nextState = Game.Get.CalcPostPuzzleState();
		StartCoroutine(crPostSelect(nextState));
	}

	private void DismissPopup(GameObject popup, bool bImmediate = false)
    {
		// A null popup is ignored, so callers can pass fields that may already be cleared.
		if (popup == null) return;

        if (!bImmediate)
        {
            UIPopupAnimator animator = popup.GetComponent<UIPopupAnimator>();
            if (animator != null)
            {
                // The 0.4 second delayed destroy leaves the dismiss animation time to play before
                // the object is removed.
                animator.Dismiss(true, true);
                ZDestroy.Destroy(popup, 0.4f, true);
            }
            else
            {
                ZDestroy.Destroy(popup);
            }
        }
        else
        {
            ZDestroy.Destroy(popup);
        }
    }
	
	private void OnQuickFailBombAboutToDetonateEvent(QuickFailBomb.AboutToDetonateEvent e)
	{
		// Marks that a defuse purchase should be requested. The flag is cleared by extendGame on
		// move-limited puzzles and after a successful defuse.
		m_bQuickFailBombShouldRequestDefusePurchase = true;
	}

	/// <summary>
	/// On failure nothing happens and m_SelectedPowerup stays selected. On success the powerup is
	/// bought, the selection is cleared and the user is saved both locally and to the server.
	/// </summary>
	private void powerupPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents)
	{
		if (bSuccess)
		{
			m_SelectedPowerup.buy(false, nTotalPurchaseCents, null);
			m_SelectedPowerup = null;

			zCurrentUser.instance.save(UserDataStore.LocalAndServer);
		}
	}

	/// <summary>
	/// Sticky powerup. It builds a sticky mod above the last touched spot, queues it, and clears
	/// m_PowerupInProgress while FinishMove runs. It then destroys the temporary mod and sets
	/// m_PowerupInProgress back to true.
	/// </summary>
	IEnumerator crIGPSticky(PuzzlePieceMod ppm)
	{
		PuzzlePieceMod ppmGO = bsLastTouched.BuildSticky(ppm.gameObject, CRPair.eRelatives.top);
		TriggerPPM(ppmGO);
		m_PowerupInProgress = false;
		yield return StartCoroutine(FinishMove());

		if (ppmGO != null)
		{
			ZDestroy.Destroy(ppmGO.gameObject);
		}
		m_PowerupInProgress = true;
		yield break;
	}
    /// <summary>
    /// Asks each piece's board spot to save its mods; pieces with no board spot are skipped.
    /// </summary>
    private void SavePieceMods(IEnumerable<PuzzlePiece> pieces)
    {
        foreach (PuzzlePiece pp in pieces)
        {
            BoardSpot bs = pp.boardSpot;
            if (bs != null)
            {
                bs.SavePieceMods();
            }
        }
    }
    /// <summary>
    /// Swaps the pieces of two spots. Both spots must hold a piece, since the pieces are used
    /// without null checks.
    /// </summary>
    private IEnumerator crSwapTwoBoardSpots(BoardSpot bsA, BoardSpot bsB)
    {
        PuzzlePiece pPuzzlePieceA = bsA.puzzlePiece;
        PuzzlePiece pPuzzlePieceB = bsB.puzzlePiece;
        pPuzzlePieceA.SwapTo(bsB.coordinates);
        pPuzzlePieceA.FlyToCR(false);
        pPuzzlePieceB.SwapTo(bsA.coordinates);
        pPuzzlePieceB.FlyToCR(false);
        // Contiguous blocks are rebuilt right after the new coordinates are assigned, while the
        // pieces are still flying to them.
        contiguousBlocks.Build();
        CalculateDynamicHintDelayTime();
        // Waits one frame at a time until no piece is moving, then finishes the select
        // presentation, re-enables hints and calls timerEvent.PauseResume(1).
        do
        {
            yield return null;
        } while (anyMoving);
        m_pSelectPresentation.m_bForcedFinished = true;
        EnableHintStart(true);
        timerEvent.PauseResume(1);
    }
    private string getCoinProductID()
    {
        // Timed puzzles sell "moretime" and others "moremoves". The same ID is used to look up
        // cost and quantity and to track spending.
        return puzzleLevelData.isTimed ? "moretime" : "moremoves";
    }
    private void OutOfMovesPlayOn()
    {
        // m_nExtendGameCostOverride may have been set by dynamic pricing in showOutOfMoves or
        // changed by the modifiers in crExtendGamePurchase.
        StartCoroutine(BuySomethingCR(getCoinProductID(), null, ExtendGamePurchaseCallback, m_nExtendGameCostOverride));
    }
    private void extendGame()
    {
        // Removes the "OutOfMovesQuit" command pushed when the prompt opened and re-enables the
        // pause menu.
        AIUtils.PopLast(m_sBackButtonFunction);
        m_DisablePauseMenu = false;
        CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct(getCoinProductID());
        if (puzzleLevelData.isTimed)
        {
            // Adds the product's Quantity as time or moves. Only the moves branch clears the bomb
            // defuse request flag.
            timerEvent.BuyTime(oProduct.Quantity);
        }
        else
        {
            movesEvent.BuyMoves(oProduct.Quantity);
            m_bQuickFailBombShouldRequestDefusePurchase = false;
        }
        zAudioController.Play("3StarJump", 1f, 0f, 0f);
        ResumeRound();
    }
    /// <summary>
    /// Does nothing on failure. On success, an extend purchase plays the play-on state, waits,
    /// extends the game and then moves the next price by the configured modifier. A defuse purchase
    /// defuses the bomb and resumes the round.
    /// </summary>
    private IEnumerator crExtendGamePurchase(string sPurchaseID, bool bSuccess)
    {
        if (bSuccess)
        {
            if (m_UIRoundOver != null)
            {
                switch (sPurchaseID)
                {
                    case "moretime":
                    case "moremoves":
                        {
                            // tell UIOutOfMoves to go into this state
                            UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
                            if (pOutOfMoves != null)
                            {
                                pOutOfMoves.DoPlayOnChoice();
                            }

                            // tell UIOutOfMovesConfirmationPopup to go into this state
                            UIOutOfMovesConfirmationPopup pOutOfMovesConfirmation = m_UIRoundOver.GetComponent<UIOutOfMovesConfirmationPopup>();
                            if (pOutOfMovesConfirmation != null)
                            {
                                pOutOfMovesConfirmation.DoPlayOnChoice();
                            }

                            // give it some time
                            yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

                            extendGame();

                            if (m_bUseExtendGameCostModifiers)
                            {
                                switch (m_eExtendGameModifierOperator)
                                {
                                    case EExtendGameModifierOperator.Add:
                                        // Lifted nullable arithmetic leaves null + amount as null,
                                        // so the modifiers change nothing until an override has
                                        // been set.
                                        m_nExtendGameCostOverride = m_nExtendGameCostOverride + (int)m_fExtendGameModifierAmount;
                                        break;

                                    case EExtendGameModifierOperator.Multiply:
                                        // The float product is truncated by the cast: an override
                                        // of 25 times 1.5 gives 37.5, stored as 37.
                                        m_nExtendGameCostOverride = (int?)(m_nExtendGameCostOverride * m_fExtendGameModifierAmount);
                                        break;
                                }

                                // Clamps to the config range, 20 to 1024 by default. For example,
                                // 30 times 2 gives 60 and is kept, while 15 plus 3 gives 18 and is
                                // raised to 20.
                                if (m_nExtendGameCostOverride != null)
                                {
                                    int nMinPrice = Config.getValue("ExtendPuzzleGameCoinProgressivePricingMinPrice", 20);
                                    int nMaxPrice = Config.getValue("ExtendPuzzleGameCoinProgressivePricingMaxPrice", 1024);

                                    if (m_nExtendGameCostOverride < nMinPrice)
                                    {
                                        m_nExtendGameCostOverride = nMinPrice;
                                    }

                                    if (m_nExtendGameCostOverride > nMaxPrice)
                                    {
                                        m_nExtendGameCostOverride = nMaxPrice;
                                    }
                                }
                            }

                            break;
                        }

                    case "defusebomb":
                        {
                            // tell UIQuickFailDefuse to go into this state
                            UIQuickFailBombDefusePurchase pDefusePurchase = m_UIRoundOver.GetComponent<UIQuickFailBombDefusePurchase>();
                            if (pDefusePurchase != null)
                            {
                                pDefusePurchase.DoPlayOnChoice();
                            }

                            // give it some time
                            yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

                            // The bomb has been defused!  Stop moan and return to the game!
                            m_bQuickFailBombShouldRequestDefusePurchase = false;

                            // The defuse amount comes from the "defusebomb" product's Quantity,
                            // and it is raised only if that product exists.
                            CoinPurchaseProduct pDefuseProduct = CoinPurchaseProducts.instance.getProduct(sPurchaseID);
                            if (pDefuseProduct != null)
                            {
                                ZEventSystem.Raise(new QuickFailBomb.DefuseEvent(pDefuseProduct.Quantity));
                            }

                            AIUtils.PopLast(m_sBackButtonFunction);
                            m_DisablePauseMenu = false;

                            zAudioController.Play("3StarJump", 1f, 0f, 0f);

                            ResumeRound();

                            break;
                        }
                }
            }

            // Spending is recorded with the base Cost of the extend product from getCoinProductID,
            // whatever sPurchaseID was and whether or not a popup was open.
            CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct(getCoinProductID());
            progressEvent.SpendCoinValue(oProduct.Cost);
        }
    }
    private void QuickFailBombExtendPurchaseAccepted()
    {
        // No cost override is passed, so the product's own cost applies unless simulation forces
        // 0.
        StartCoroutine(BuySomethingCR("defusebomb", null, ExtendGamePurchaseCallback));
    }
    /// <summary>
    /// Pops the top popup, clears m_UIRoundOver, lifts the round suspension, restores input with
    /// m_GameHold and calls PauseResume with 1 for timed puzzles and 0 otherwise.
    /// </summary>
    private void ResumeRound()
    {
        UIGlobal.instance.popPopup(true, true);
        m_UIRoundOver = null;
        roundSuspended = false;
        EnableInput(m_GameHold);
        timerEvent.PauseResume(puzzleLevelData.isTimed ? 1 : 0);
    }
    /// <summary>
    /// Keeps sCommand in m_sBackButtonFunction for as long as go exists, checking once per frame. A
    /// destroyed Unity object compares equal to null, which ends the loop; List.Remove then takes
    /// out the first matching entry.
    /// </summary>
    private IEnumerator crBackButtonTracking(string sCommand, GameObject go)
    {
        m_sBackButtonFunction.Add(sCommand);

        while (go != null)
        {
            yield return null;
        }

        m_sBackButtonFunction.Remove(sCommand);
    }
    /// <summary>
    /// Returns true only when IAP can purchase, the goal has not been met and the extend product
    /// cannot be bought with local coins. The debug flag then forces the offer. Otherwise the level
    /// number must be at least StarterPackMinLevel (5), the chapter at most StarterPackMaxChapter
    /// (2), and at least StarterPackTimeHours (48) must have passed since the offer was last seen.
    /// </summary>
    private bool shouldShowStarterPackOffer()
    {
        if (!IAPManager.instance.isReadyToPurchase())
        {
            return false;
        }

        bool bShowStarterPack = false;

        bool bDebugForceStarterPackOffer = DebugMenu.GetBool("Puzzle/ShowStarterPackOffer", true);

        // Don't show the Starter Pack too early, it really is for those that are stuck and trying to get unstuck
        int nLevel = Game.Get.selectedLevelIndex + 1;
        int nLevelSetIndex = Game.Get.selected.levelSetIndex + 1;

        bool bStarterPackOfferMatched = bDebugForceStarterPackOffer;
        bool bCanBuyMoreCoinsForProduct = CoinPurchaseProducts.instance.canPurchaseProductLocal(getCoinProductID());
        bool bAlreadyGotGoal = progressEvent.goalAchieved;

        if (!bAlreadyGotGoal && !bCanBuyMoreCoinsForProduct)
        {
            if (bDebugForceStarterPackOffer)
            {
                bShowStarterPack = true;
            }
            else
            {
                // make bLevelSetMatch and bLevelMatch always true if our debug is forcing the pack offer
                bool bLevelSetMatch = bStarterPackOfferMatched;
                bool bLevelMatch = bStarterPackOfferMatched;

                // This branch is reached only when the debug flag is false, so
                // bStarterPackOfferMatched is false here and both checks depend on config alone.
                if (!bStarterPackOfferMatched)
                {
                    int nMinLevelSetIndex = Config.getValue("StarterPackMaxChapter", 2);
                    int nMinLevel = Config.getValue("StarterPackMinLevel", 5);

                    if (nLevel >= nMinLevel)
                    {
                        bLevelMatch = true;
                    }

                    if (nLevelSetIndex <= nMinLevelSetIndex)
                    {
                        bLevelSetMatch = true;
                    }
                }

                if (bLevelSetMatch && bLevelMatch)
                {
                    // With no saved date the value is DateTime.MinValue, so the first check always
                    // passes the hours test.
                    System.DateTime tCompareToDate = LocalSaveData.getDate("LastSeenStarterPackOfferDate", FBUtil.GetDateFormat(), System.DateTime.MinValue);

                    if (bStarterPackOfferMatched)
                    {
                        tCompareToDate = System.DateTime.MinValue;
                    }

                    // Only show the offer again once enough time has passed
                    if (System.DateTime.Now.Subtract(tCompareToDate).TotalHours >= Config.getValue("StarterPackTimeHours", 48))
                    {
                        bShowStarterPack = true;
                    }
                }
            }
        }

        return bShowStarterPack;
    }
    /// <summary>
    /// Called when moves or time run out. If failure cannot happen, or a collectible round already
    /// has its collectibles, no purchase is offered and the fail window opens after 2.2 seconds.
    /// Otherwise it shows either the starter pack offer or the out-of-moves prompt.
    /// </summary>
    private IEnumerator showOutOfMoves()
    {
        // do not show extend game prompt, check quest not completed because in process
        bool bCanBuyMore = !(progressEvent.noPossibleFail || (puzzleLevelData.isCollectibleRound && progressEvent.collectiblesAchieved));

        if (bCanBuyMore)
        {
            if (shouldShowStarterPackOffer())
            {
                // Update the time saved to prevent the offer from showing for a few more days
                LocalSaveData.setDate("LastSeenStarterPackOfferDate", System.DateTime.Now, FBUtil.GetDateFormat());
                LocalSaveData.save();

                // DEBUG: One Time Only
                DebugMenu.SetBool("Puzzle/ShowStarterPackOffer", false);

                // "cancelstarterpack" is pushed on the back-button stack for the starter pack
                // popup.
                m_sBackButtonFunction.Add("cancelstarterpack");
                m_UIStarterPackOffer = UIPrefabber.Build(Resources.Load(m_UI.m_StarterPackOffer) as GameObject);
                UIGlobal.instance.pushPopup(m_UIStarterPackOffer, false);

                UIStarterPack oStarterPack = m_UIStarterPackOffer.GetComponent<UIStarterPack>();
                if (oStarterPack != null)
                {
                    CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct(getCoinProductID());
                    string sMessage = null;
                    if (puzzleLevelData.isTimed)
                    {
                        sMessage = Localization.Get("#StarterPack_ExtraTime");
                    }
                    else
                    {
                        sMessage = Localization.Get("#StarterPack_ExtraLives");
                    }
                    // The starter pack is set up with the Quantity of the current extend product
                    // and a timed or non-timed message.
                    oStarterPack.Setup(oProduct.Quantity, sMessage);
                }

                Analytics.Offer("ComboPackOffer", Analytics.eAMOfferAction.presented);
            }
            else
            {
                // Prefab priority is Test1, then Test2, then Test3, and the control prefab when no
                // test flag is set.
                bool bUsingOutOfMovesControlPrefab = false;
                GameObject pOutOfMovesPrefab = null;
                ResourceRequest pOutOfMovesLoadRequest = null;

                // Which version of the prompt is enabled?
                if (Config.getValue("OutOfMoves_UseTest1Prefab", false))
                {
                    pOutOfMovesLoadRequest = Resources.LoadAsync(m_UI.m_OutOfMoves_Test1);
                }
                else if (Config.getValue("OutOfMoves_UseTest2Prefab", false))
                {
                    pOutOfMovesLoadRequest = Resources.LoadAsync(m_UI.m_OutOfMoves_Test2);
                }
                else if (Config.getValue("OutOfMoves_UseTest3Prefab", false))
                {
                    pOutOfMovesLoadRequest = Resources.LoadAsync(m_UI.m_OutOfMoves_Test3);
                }

                // None found on KV Store, load default control version
                if (pOutOfMovesLoadRequest == null)
                {
                    bUsingOutOfMovesControlPrefab = true;
                    pOutOfMovesLoadRequest = Resources.LoadAsync(m_UI.m_OutOfMoves_Control);
                }

                yield return pOutOfMovesLoadRequest;

                pOutOfMovesPrefab = pOutOfMovesLoadRequest.asset as GameObject;

                // Dynamic pricing applies only to the test prefabs. For a player who has reached
                // level 23 and is not converted, or is a lapsed payer, holding fewer than 60
                // coins, the price is coins + 10 (45 coins gives 55). Every other case sets the
                // override to null, which also discards any progressive override left from earlier
                // purchases.
                if (!bUsingOutOfMovesControlPrefab && Config.getValue("ExtendPuzzleGameDynamicPricingEnabled", false))
                {
                    // calculate the new extend puzzle game cost
                    int? nCostOverride = null;

                    int nMinLevel = Config.getValue("ExtendPuzzleGameDynamicPricingMinLevel", 23);
                    int nCurrentCoins = zFriendFlixUser.coins(zCurrentUser.instance);

                    if (zFriendFlixUser.hasProgressedToLevel(nMinLevel))
                    {
                        // Casual player
                        if (!GameConfig.Get.IsConverted || GameConfig.Get.IsLapsedPayer)
						{
                            if (nCurrentCoins < 60)
							{
                                nCostOverride = nCurrentCoins + 10;
							}
						}
                    }


                    m_nExtendGameCostOverride = nCostOverride;
                }


                // The prompt is placed at the HUD anchor: from main-camera world to screen space,
                // then into UI-camera world space, with z set to 0.
                m_UIRoundOver = UIPrefabber.Build(pOutOfMovesPrefab);
                Camera pMainCamera = Camera.main;
                Camera pUICamera = NGUITools.FindCameraForLayer(m_UIRoundOver.layer);
                Vector3 vDisplayPos = pMainCamera.WorldToScreenPoint(UIGameHUD.@get.m_AnchorOutOfMovesDisplay.position);
                vDisplayPos = pUICamera.ScreenToWorldPoint(vDisplayPos);
                vDisplayPos.z = 0.0f;
                m_UIRoundOver.transform.position = vDisplayPos;

                // The pause menu stays disabled and "OutOfMovesQuit" stays on the back-button
                // stack until extendGame, the defuse branch or the quit path handles the prompt.
                m_DisablePauseMenu = true;
                m_sBackButtonFunction.Add("OutOfMovesQuit");
                UIGlobal.instance.pushPopup(m_UIRoundOver, false);
            }
        }
        else
        {
            StartCoroutine(handleFailWindow(2.2f, true, true));
        }
    }
    /// <summary>
    /// Shows the basket when the goal is not met, every powerup is available, the level has failed
    /// at least PowerupBasketFailCount times (default 4), and hasTimeLapsed reports that enough
    /// time has passed. The debug flag skips all of these checks, and the flag is cleared once the
    /// basket is shown.
    /// </summary>
    private bool showPowerupBasketOffer()
    {
        bool bWasAbleToShowPowerupBasketOffer = false;

        bool bDebugForcePowerupBasketOffer = DebugMenu.GetBool("Puzzle/ShowPowerupBasketOffer", true);

        if (!progressEvent.goalAchieved || bDebugForcePowerupBasketOffer)
        {
            if (bDebugForcePowerupBasketOffer || (Game.Get.powerupInventory.isAllAvailable && LocalSaveData.getInt("FailedCurrentLevelCount", 0) >= Config.getValue("PowerupBasketFailCount", 4)))
            {
                if (bDebugForcePowerupBasketOffer || zFriendFlixUser.hasTimeLapsed(true, "LastSeenPowerupBasketOfferDate", FBUtil.GetDateFormat(), "PowerupBasketHoursBetween", System.DateTime.MinValue, string.Empty, 1, 24))
                {
                    // DEBUG ONLY
                    DebugMenu.SetBool("Puzzle/ShowPowerupBasketOffer", false);

                    bWasAbleToShowPowerupBasketOffer = true;

                    // Update the time saved to prevent the offer from showing for a few more days
                    LocalSaveData.setDate("LastSeenPowerupBasketOfferDate", System.DateTime.Now, FBUtil.GetDateFormat());
                    LocalSaveData.save();

                    //Show offer
                    m_UIPowerupBasket = UIPrefabber.Build(Resources.Load(m_UI.m_PowerupBasketOffer) as GameObject);
                    UIGlobal.instance.pushPopup(m_UIPowerupBasket, true);
                    // The "cancelbuycoinproduct" back command lasts only as long as the basket
                    // GameObject exists.
                    StartCoroutine(crBackButtonTracking("cancelbuycoinproduct", m_UIPowerupBasket));

                    Analytics.Offer("PowerupBasketOffer", Analytics.eAMOfferAction.presented);
                }
            }
        }

        return bWasAbleToShowPowerupBasketOffer;
    }
    private IEnumerator showSuccessFailWindow()
    {
        // Nothing is shown after a quit, and a shown basket offer takes the place of the
        // round-over popup.
        if (!progressEvent.quitFail)
        {
            // No pre-empting multiple pop-ups
            if (!showPowerupBasketOffer())
            {

                if (Game.Get.selected.isQuest)
                {
                    ProgressTracking.Level seqLevel = Game.Get.progressTracking.GetLevel();
                    int nQuests = seqLevel.questsRequired;
                    int nCompletedQuests = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
                    // check if we've completed the level set in a previous session or the current session
                    if (zFriendFlixUser.isLevelSetUnlocked(seqLevel.levelInfo.levelSetIndex + 1))
                    {
                        nCompletedQuests = nQuests;
                    }
                    bool bQuestsCompleted = nCompletedQuests + 1 == nQuests; // +1 because we want to show the modal popup if they succeed this round
                    ResourceRequest pResourceRequest = Resources.LoadAsync(bQuestsCompleted ? m_UI.m_QuestsCompleted : m_UI.m_QuestOver);
                    yield return pResourceRequest;
                    m_UIRoundOver = UIPrefabber.Build(pResourceRequest.asset as GameObject);
                }
                else
                {
                    ResourceRequest pResourceRequest = Resources.LoadAsync(isRetry ? m_UI.m_RetryPregame : m_UI.m_RoundOver);
                    yield return pResourceRequest;

                    m_UIRoundOver = UIPrefabber.Build(pResourceRequest.asset as GameObject);
                }

                StartCoroutine(crBackButtonTracking("cancel", m_UIRoundOver));
                UIGlobal.instance.pushPopup(m_UIRoundOver, true);
            }
        }
    }
    /// <summary>
    /// fDelay lets other effects play before the popup. bRaiseEvents raises the goal-failed event
    /// and finalizes moves, and bTryShowBasket lets the basket offer replace the fail popup.
    /// </summary>
    private IEnumerator handleFailWindow(float fDelay, bool bRaiseEvents = true, bool bTryShowBasket = true)
    {
        if (bRaiseEvents)
        {
            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverGoalFailed));
            movesEvent.FinalizeRound();
        }

        // Delay the Buy Box show to let other effects play.
        yield return new WaitForSeconds(fDelay);

        if (!bTryShowBasket || !showPowerupBasketOffer())
        {
            if (Game.Get.selected.isQuest)
            {
                ResourceRequest pResourceRequest = Resources.LoadAsync(m_UI.m_QuestOver);
                yield return pResourceRequest;
                m_UIRoundOver = UIPrefabber.Build(pResourceRequest.asset as GameObject);
            }
            else
            {
                ResourceRequest pResourceRequest = Resources.LoadAsync(m_UI.m_Fail);
                yield return pResourceRequest;
                m_UIRoundOver = UIPrefabber.Build(pResourceRequest.asset as GameObject);
            }

            StartCoroutine(crBackButtonTracking("cancel", m_UIRoundOver));
            UIGlobal.instance.pushPopup(m_UIRoundOver, false);
        }
    }
    /// <summary>
    /// Sets m_bPaused, pauses goTracker and shows the pause dialog as a modal. It stops time and
    /// waits until UnPauseGame sets m_bResume, then restores time and removes the dialog. yield
    /// return null still resumes each frame while timeScale is 0, which WaitForSeconds would not.
    /// </summary>
    private IEnumerator PauseGame()
    {
        m_bPaused = true;
        goTracker.Pause(true, false);

        ResourceRequest asyncLoad = Resources.LoadAsync(this.m_UI.m_PauseScreen);
        yield return asyncLoad;

        this.m_PauseMenuDialog = UIGlobal.instance.showModalDialog(asyncLoad.asset as GameObject);

		Analytics.TrackPopup(m_PauseMenuDialog, "pause");

		Time.timeScale = 0.0f; // Time.timeScale must be 0.0 to wait for RealTime environment in PresentRealtime()
        UIPopupAnimator popupAnimator = m_PauseMenuDialog.AddComponent<UIPopupAnimator>();
        popupAnimator.PresentRealtime();

        this.m_sBackButtonFunction.Add("pause resume");
        // m_bResume is reset after the dialog opens, so a resume request made during the async
        // load is overwritten.
        this.m_bResume = false;

        while (!this.m_bResume)
        {
            yield return null;
        }

        // On resume goTracker is unpaused with the quit-fail flag, and the "pause resume" back
        // command pushed above is popped.
        goTracker.Pause(false, progressEvent.quitFail);
        Time.timeScale = 1.0f;
        UIGlobal.instance.removeModalDialog(this.m_PauseMenuDialog, false);

        DismissPopup(m_PauseMenuDialog, false);

        this.m_PauseMenuDialog = null;
        this.m_bPaused = false;
        AIUtils.PopLast(this.m_sBackButtonFunction);
    }
    /// <summary>
    /// Asks PauseGame to finish and waits until it clears m_bPaused. When the game is not paused it
    /// returns without waiting, and m_bResume stays true.
    /// </summary>
    private IEnumerator UnPauseGame()
    {
        m_bResume = true;

        while (m_bPaused)
        {
            yield return null;
        }
    }
    private IEnumerator crPostSelect(Game.eStates state)
    {
        yield return StartCoroutine(UnPauseGame());

        ZEventSystem.Raise(new GameRequestStateEvent(state, Game.eStates.map));
    }
    /// <summary>
    /// Reacts to a spot being removed. Neighbours above and below are always checked, left and
    /// right only when the spot is not blocked. Pieces on the spot are then triggered by their
    /// chain-hit or direct-hit flag according to bIsChain.
    /// </summary>
    private void PreRemoveTrigger(BoardSpot bs, bool bIsChain)
    {
        AboveBelowTrigger(bs.coordinates + CRPair.up);
        AboveBelowTrigger(bs.coordinates + CRPair.down);

        if (!bs.blocked)
        {
            LeftRightTrigger(bs.coordinates + CRPair.left);
            LeftRightTrigger(bs.coordinates + CRPair.right);
        }

        // The loop runs over a ToList copy, so changes to the spot's pieces during TriggerPiece do
        // not disturb it.
        foreach (PuzzlePiece pp in bs.piecesOnBoardspot.ToList())
        {
            if ((bIsChain && pp.IsChainHitPostTrigger) || (!bIsChain && pp.IsDirectHitPostTrigger))
            {
                TriggerPiece(pp);
            }
        }
    }
    private void AboveBelowTrigger(CRPair cr)
    {
        // Coordinates off the board give a null spot and are ignored.
        BoardSpot bs = GetBoardSpot(cr);
        if (bs == null)
        {
            return;
        }

        foreach (PuzzlePiece pp in bs.piecesOnBoardspot)
        {
            if (pp.IsAboveBelowPostTrigger)
            {
                TriggerPiece(pp);
            }
        }
    }
    private void LeftRightTrigger(CRPair cr)
    {
        // As in AboveBelowTrigger, a missing spot is ignored, but only pieces flagged
        // IsLeftRightPostTrigger react.
        BoardSpot bs = GetBoardSpot(cr);
        if (bs == null)
        {
            return;
        }

        foreach (PuzzlePiece pp in bs.piecesOnBoardspot)
        {
            if (pp.IsLeftRightPostTrigger)
            {
                TriggerPiece(pp);
            }
        }
    }
    public void TriggerPiece(PuzzlePiece pp)
    {
        // Pieces on a blocked spot are skipped; pieces with no board spot still trigger.
        if (pp.boardSpot != null && pp.boardSpot.blocked)
        {
            return;
        }
        pp.Triggered();

        TriggerPPM(pp.specialPieceLogicMod);
    }
    /// <summary>
    /// Enqueues a mod only if it has special logic and is not already triggered. Setting its
    /// triggered flag right away keeps it from being queued twice in the same pass.
    /// </summary>
    public void TriggerPPM(PuzzlePieceMod ppm)
    {
        if (ppm != null && !ppm.triggered && ppm.specialPieceLogic != null)
        {
            m_PostMoveQueue.Enqueue(ppm);
            ppm.SetTriggered();
        }
    }
}
