/*
 * Runs the player's use of an in-game powerup and, separately, turns the moves or seconds left at
 * the end of a level into spawned reward pieces. crInGamePowerup is a coroutine that locks out
 * other powerups and input, pauses the timer, and may show a confirm dialog and wait for it to
 * clear m_SelectedPowerup. It then darkens pieces the powerup cannot target and loops on board
 * taps (bsLastTouched) or a retract request (m_RetractPowerupInProgress), which other code sets.
 * Once a tap is accepted, it plays the hammer presentation, runs the effect for that powerup ID
 * and restores all shared flags. crMovesLeftReward picks a reward tier and spends the remainder
 * one reward at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
    /// <summary>
    /// Signature for a purchase callback that receives an ID string and a purchase result.
    /// </summary>
    delegate void BuySomethingCallback(string sID, CPurchaseResult oPurchaseResult);

    #region PUZZLE STEPS
    /// <summary>
    /// Any guard condition ends the coroutine before any state is touched, so a rejected request
    /// leaves input, timer and buttons as they were.
    /// </summary>
    private IEnumerator crInGamePowerup(PowerupInventoryEvent.Inventory inv)
    {
        if (m_PowerupInProgress || (m_SelectedPowerup != null) || roundSuspended || !selectedList.empty || m_HoldInput.isHeld || (activeFTUE && !ActiveFTUEStepCanPowerupSelect(inv.getID)))
            yield break;

        // Set before the first yield, so a second request in the same frame is rejected by the
        // guard above.
        m_PowerupInProgress = true;

        // Cleared so a retract request left over from an earlier activation cannot end the tile
        // selection loop at once.
        m_RetractPowerupInProgress = false;
        
        // No path after this point exits early, so the button re-enable at the end of this
        // coroutine always pairs with this disable.
        ZEventSystem.Raise(new PowerupButtonEnableEvent(false));

        // The guid names this activation's hold: it is released before tile selection so taps
        // reach the board, taken again once a target is accepted, and released at the end.
        Guid idInputGuid = this.HoldInput();

        // Pause game play when the powerups get activated. This will ensure the actions of Timed Mixer or any other powerup will not cause the level to fail.
        timerEvent.Pause();

        // The confirm dialog is shown for a powerup that must be bought or is still locked.
        if (inv.canBuy || !inv.unlocked)
        {

            // Pushed here and popped after the dialog closes, keeping the back-button stack
            // balanced.
            m_sBackButtonFunction.Add("cancelbuypowerup");

            ResourceRequest powerupConfirmRes = Resources.LoadAsync(m_UI.m_PowerupConfirm);
            yield return powerupConfirmRes;

            GameObject powerupConfirmDialog = UIPrefabber.Build(powerupConfirmRes.asset as GameObject);
            UIPowerup powerupConfirm = powerupConfirmDialog.GetComponent<UIPowerup>();
            powerupConfirm.setup(inv);
            // m_SelectedPowerup doubles as the wait signal: the loop below blocks until other code
            // clears it, and while it is set the guard rejects new requests.
            m_SelectedPowerup = inv;

            while (m_SelectedPowerup != null)
                yield return null;

            // With a popup animator the dialog gets 0.4 s to play its dismiss before being
            // destroyed; without one it is destroyed at once.
            UIPopupAnimator dismissablePowerupConfirm = powerupConfirmDialog.GetComponent<UIPopupAnimator>();
            if (dismissablePowerupConfirm != null)
            {
                dismissablePowerupConfirm.Dismiss(false, true);
                ZDestroy.Destroy(powerupConfirmDialog, 0.4f);
            }
            else
            {
                ZDestroy.Destroy(powerupConfirmDialog, 0f);
            }

            AIUtils.PopLast(m_sBackButtonFunction);
        }

        // inv is checked again after the dialog, so if it is still neither usable nor a give-away,
        // only the final cleanup runs.
        bool bGiveAway = inv.IsGiveAway();
        if (bGiveAway || inv.canUse)
        {
            bool bCancelOnly = false;
            // bCancelOnly records that a cancel handler was pushed, so the same handler is popped
            // after the powerup finishes.
            bool bFTUEHintStep = activeFTUE && (activeFTUEStep.m_Step == PuzzleFTUESteps.eSteps.hintFTUE);

            // hint FTUE step makes the user explicitly cancel using powerups
            if (bFTUEHintStep || (!activeFTUE && !bGiveAway))
            {
                m_sBackButtonFunction.Add("powerup cancel");
                bCancelOnly = true;
            }

            // Waits for the board to settle so the powerup never starts during a move.
            while (anyMoving || m_bFinishingMove)
                yield return null;

            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupActivationStart));
            
            // HACK: play the sfx a little early
            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerStart));

            // Stored in a field so other code can reach the current presentation; the field is set
            // back to null at the end.
            m_pSelectPresentation = new PowerupPresentation(inv, false, Environment.get.m_CenterAnchor,null,null);

            // In FTUE steps other than the hint step, and for give-aways, the cancel button is
            // hidden, so the player must pick a tile.
            if ((activeFTUE && !bFTUEHintStep) || bGiveAway)
            {
                m_pSelectPresentation.CancelButtonEnable(false, false);
            }

            if (inv.getID == "#Powerup_SinglePieceHammer_Title")
            {
                // Darkens exactly the pieces that the hammer tap check below rejects: locked,
                // draggable or drag-target pieces.
                List<PuzzlePiece> darkenPieces = new List<PuzzlePiece>(inViewPieces.Where<PuzzlePiece>( pp => (pp != null) && (pp.IsLocked || pp.IsAnyDraggable || pp.IsAnyDragTarget)));
                foreach (PuzzlePiece pp in darkenPieces)
                    pp.Darken(true);
                darkLock = true;
            }

            // Pieces from the level's no-shuffle pairs are excluded from mixer and swap targets.
            // Entries are null-checked before they are darkened.
            HashSet<PuzzlePiece> immobilePieces = new HashSet<PuzzlePiece>(puzzleLevelData.noShuffleCRPairs.Select(GetPiece));

            
            // all potential mixing pieces should darken as well
            if (inv.getID == "#Powerup_Mixer_Title" ||
                inv.getID == "#Powerup_SinglePieceMixer_Title" ||
                inv.getID == "#Powerup_PieceSwap_Title")
            {
                if(inv.getID == "#Powerup_PieceSwap_Title")
                {
                    // Piece swap also excludes pieces on non-moveable spots, draggable pieces and
                    // pieces with to-go-box hits remaining.
                    IEnumerable<PuzzlePiece> immobile = from app in inViewPieces
                                                        where (!app.boardSpot.moveable || app.IsAnyDraggable || app.HasToGoBoxRemainingHits())
                                                        select app;
                    HashSet<PuzzlePiece> immobileSet = new HashSet<PuzzlePiece>(immobile);
                    if(immobilePieces != null)
                    {
                        immobilePieces.UnionWith(immobileSet);
                    }
                    else
                    {
                        immobilePieces = immobileSet;
                    }
                }
                if(immobilePieces != null)
                {
                    foreach (var piece in immobilePieces)
                    {
                        if (piece != null)
                        {
                            piece.Darken(true);
                        }
                    }
                }
                // darkLock stays set until the cleanup after the powerup, where every in-view
                // piece is undarkened.
                darkLock = true;
            }

            // Input must be released here, or board taps would never set bsLastTouched and the
            // loop below would wait forever.
            m_HoldInput.RemoveHold(idInputGuid);
            HintReset();

            // do not allow to start Action till the powerup is in progress.
            EnableHintStart(false);

            // Collects distinct spots for piece swap; the other powerups ignore it.
            List<BoardSpot> swapList = new List<BoardSpot>();
            // Reset so a tap made before selection began is not taken as the target.
            bsLastTouched = null;
            bool bRetracted = false;
            // Each pass waits for a tap or a retract. Invalid taps clear bsLastTouched and wait
            // again. An accepted tap breaks out with bsLastTouched on the target, and a retract
            // breaks out with it null.
            while (true)
            {
                // selected a tile?
                while ((bsLastTouched == null) && !m_RetractPowerupInProgress)
                    yield return null;

                // cancel button
                if (bsLastTouched == null)
                {
                    // A null tap here can only come from a retract, so this path cancels without
                    // consuming the powerup.
                    m_pSelectPresentation.CancelButtonEnable(false, true);
                    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerCancelSelect));
                    yield return new WaitForSeconds(1f);
                    bRetracted = true;
                    break;
                }

                // A piece flagged disableSelection cannot be targeted.
                bool problemToken = (bsLastTouched.puzzlePiece != null) && bsLastTouched.puzzlePiece.disableSelection;

                // does FTUE restrict which tile you must select if it exists?
                if (m_pFTUEUsePowerupRequiredPiece != null)
                {
                    // The FTUE rule replaces the flag check: only the required piece is accepted,
                    // even if it has disableSelection, and a tap on an empty spot is rejected.
                    problemToken = (bsLastTouched.puzzlePiece != m_pFTUEUsePowerupRequiredPiece);
                }

                // did we select a matching type?
                if (!bsLastTouched.offBoard && !problemToken)
                {
                    var piece = bsLastTouched.puzzlePiece;
                    // Taps that pass the per-ID checks fall out of the switch to the accept block;
                    // the rest continue the loop.
                    switch(inv.getID)
                    {
                        // These powerups accept any on-board tap, including an empty spot.
                        case "#Powerup_Double_Spatula":
                        case "#Powerup_Friend_Title":
                        case "#Powerup_SmallMallet_Title":
                            break;

                        case "#Powerup_SinglePieceHammer_Title":
                            // Same test as the darkening above, plus a rejection for empty spots.
                            if((piece == null) || piece.IsLocked || piece.IsAnyDraggable || piece.IsAnyDragTarget)
                            {
                                bsLastTouched = null;
                                continue;
                            }
                            break;

                        case "#Powerup_Mixer_Title":
                        case "#Powerup_SinglePieceMixer_Title":
                        case "#Powerup_PieceSwap_Title":
                            // Mixers and swap need a matching-type piece that is not in an ice
                            // block and not in the immobile set.
                            if ((piece != null) && piece.IsMatchingType && (!bsLastTouched.isInIceBlock) && !immobilePieces.Contains(piece))
                            {
                                if (inv.getID == "#Powerup_PieceSwap_Title")
                                {
                                    // Example: tapping spot A twice leaves one entry and keeps
                                    // waiting; tapping A then B gives two entries and accepts,
                                    // with B as bsLastTouched.
                                    if (!swapList.Contains(bsLastTouched))
                                    {
                                        swapList.Add(bsLastTouched);
                                    }
                                    if (swapList.Count < 2)
                                    {
                                        bsLastTouched = null;
                                        continue;
                                    }
                                }
                                break;
                            }
                                
                            else
                            {
                                selectedList.Clear();
                                bsLastTouched = null;
                                continue;
                            }

                        // Any ID not listed is never accepted, so only a retract can end the loop.
                        default:
                            selectedList.Clear();
                            bsLastTouched = null;
                            continue;
                    }
                    m_pSelectPresentation.CancelButtonEnable(false, true);
                    // Takes the same hold again so taps during the animation and effect are
                    // ignored.
                    this.HoldInput(idInputGuid);
                    selectedList.Clear();
                    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerCancelSelect));
                    break; // continue here
                }
                // Reached for off-board or disableSelection taps, which are dropped before waiting
                // again.
                selectedList.Clear();
                bsLastTouched = null;
            }

            if (bRetracted)
            {
                m_pSelectPresentation.Kill();
            }
            else
            {
                // flip sprite for opposite side of screen
                if (bsLastTouched.localPosition.x > 0.0f)
                {
                    Vector3 scale = m_pSelectPresentation.uiGameObject.transform.localScale;
                    m_pSelectPresentation.uiGameObject.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                }

                // Aims the animation at the world position of the chosen spot.
                m_pSelectPresentation.animCon.SetTarget("PuzzlePiece", gameObject.layer, transform.TransformPoint(bsLastTouched.localPosition));
                
                m_pSelectPresentation.Play();
                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerSmash));
                ZEventSystem.Raise(new FriendRequestAnimEvent(Actor.eParams.HammerHit));

                // wait for hammer to register
                yield return StartCoroutine(m_pSelectPresentation.crWaitForHammerHit());

                // Applies the effect for the ID. Any ID not listed here gets only the animation.
                switch (inv.getID)
                {
                    case "#Powerup_Double_Spatula":
                        yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_DoubleSpatulaMod));
                        break;
                    case "#Powerup_Friend_Title":
                        yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_FriendHammerMod));
                        break;
                    case "#Powerup_Mixer_Title":
                        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupMixerStart));
                        yield return StartCoroutine(Shuffle(PuzzleLevel.ChainBuilder.eTypes.mixerPowerup));
                        break;

                    case "#Powerup_SinglePieceMixer_Title":
                        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupMixerStart));
                        yield return StartCoroutine(Shuffle(PuzzleLevel.ChainBuilder.eTypes.singlePieceMixerPowerup));
                        break;

                    case "#Powerup_PieceSwap_Title":
                        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupPieceSwap));
                        // Two entries are expected after selection; anything else only yields one
                        // frame.
                        if (swapList.Count == 2)
                        {
                            BoardSpot first = AIUtils.First(swapList, 0);
                            BoardSpot last = AIUtils.Last(swapList, 0);
                            yield return StartCoroutine(crSwapTwoBoardSpots(first, last));
                        }
                        else
                        {
                            yield return null;
                        }
                        break;

                    case "#Powerup_SmallMallet_Title":
                        yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_SmallMalletMod));
                        break;

                    case "#Powerup_SinglePieceHammer_Title":
                        yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_SinglePieceHammerMod));
                        break;

                }
                swapList.Clear();
                // Give-away powerups are applied without being consumed.
                if (!inv.IsGiveAway())
                {
                    // do the destruction
                    UsePowerup(inv);
                }

                // reset large failure counts for powerups
                m_nFailedInputCount = 0;
                // hide UI
                while (!m_pSelectPresentation.finished)
                    yield return null;
            }

            // Raised on both the retract and the used paths.
            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupActivationFinish));
            
            // wait until all effects have finished
            puzzleView.Process();
            // The view is processed and must stop scrolling, and pieces stop moving, before hints
            // and darkening are reset.
            while (puzzleView.isScrolling)
                yield return null;

            while (anyMoving)
                yield return null;

            HintReset();

            // resume enable on Actiopn
            EnableHintStart(true);

            darkLock = false;
            foreach(PuzzlePiece pp in inViewPieces)
            {
                pp.Darken(false);
            }

            // Pops the cancel handler pushed when bCancelOnly was set.
            if (bCancelOnly)
            {
                AIUtils.PopLast(m_sBackButtonFunction);
            }
        }

        // Resumes the timer paused at the start and releases this activation's hold, whatever path
        // was taken above.
        timerEvent.PauseResume();
        m_HoldInput.RemoveHold(idInputGuid);
        m_PowerupInProgress = false;
        m_pSelectPresentation = null;

        ZEventSystem.Raise(new PowerupButtonEnableEvent(true));
    }
    
    #endregion

    /// <summary>
    /// Chooses the tier with the highest requirement still met by the remainder: with tiers at 5
    /// and 10 moves and 7 moves left, the 5-move tier wins. If no tier qualifies, nothing happens.
    /// </summary>
    IEnumerator crMovesLeftReward()
    {
        // pick the best reward that the time or moves left qualify for
        PuzzleLevelGameRes.MovesLeftReward rewardToGive = null;
        foreach (PuzzleLevelGameRes.MovesLeftReward reward in puzzleLevelData.puzzleLevelGameRes.m_MovesLeftRewards)
        {
            if (puzzleLevelData.isTimed)
            {
                if ((reward.m_SecondsLeftRequirement <= timerEvent.timeLeft) && ((rewardToGive == null) || (rewardToGive.m_SecondsLeftRequirement < reward.m_SecondsLeftRequirement)))
                    rewardToGive = reward;
            }
            else if ((reward.m_MovesLeftRequirement <= movesEvent.movesLeft) && ((rewardToGive == null) || (rewardToGive.m_MovesLeftRequirement < reward.m_MovesLeftRequirement)))
            {
                rewardToGive = reward;
            }
        }

        if (rewardToGive == null)
            yield break;

        // Copied with ToList before iterating, so each matching piece's DestroyMods call runs over
        // a fixed snapshot.
        foreach (PuzzlePiece ppDestroyed in matchingTypes.ToList())
        {
            ppDestroyed.DestroyMods(m_hsDoggyBagRemoves);
        }

        List<PuzzlePiece> notTargets = new List<PuzzlePiece>();
        bool exploding = false;

        // a queued double bonus doubles what is left
        if (m_QueuedBonusReward.HasValue && (m_QueuedBonusReward.Value == zFriendFlixUser.GiftTypes.PowerupDoubleDoggyBags))
        {
            if (Powerup.QueuedBonusRewardFizzledForCurrentState(m_QueuedBonusReward.Value))
            {
                UIGameHUD.get.FizzleQueuedBonusItem();
            }
            else if (puzzleLevelData.isTimed)
            {
                timerEvent.AdjustTimeLimit(timerEvent.timeLeft);
            }
            else
            {
                movesEvent.AddMoves(movesEvent.movesLeft, false);
            }
            m_QueuedBonusReward = null;
        }

        // Spends the remainder until it reaches zero, spawning one reward piece per step.
        while ((puzzleLevelData.isTimed ? timerEvent.timeLeft : movesEvent.movesLeft) > 0)
        {
            // Refills the candidate list once it runs out. Pieces already turned into rewards are
            // first blown up, then movable pieces without SPL are shuffled into a random order; if
            // there are none, it waits 0.2 s and retries.
            while (notTargets.Count <= 0)
            {
                if (exploding)
                {
                    yield return this.StartCoroutine(crBlowUpPieces());
                    exploding = false;
                }

                notTargets.AddRange(inViewPieces.Where(ivp => (!ivp.HasSPL && ivp.IsMovable)));

                if (notTargets.Count > 0)
                {
                    AIUtils.Shuffle(notTargets);
                }
                else
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }

            // Marks that a reward has been placed, so the next refill detonates pending rewards
            // first.
            exploding = true;

            PuzzlePiece blowMeUp = AIUtils.PopLast(notTargets);
            if (puzzleLevelData.isTimed)
            {
                // Deducts at most what is left, so the remainder ends at zero: 7 moves at 3 per
                // reward go to 4, 1, 0 and give three rewards.
                timerEvent.AdjustTimeLimit(-Mathf.Min(timerEvent.timeLeft, rewardToGive.m_SecondsPerReward));
            }
            else
            {
                movesEvent.AddMoves(-Mathf.Min(movesEvent.movesLeft, rewardToGive.m_MovesPerReward));
            }

            // The popped piece's spot gets the reward prefab, which starts moving, and the next
            // spawn waits the tier's spawn time.
            var ppTarget = ReplacePiece(blowMeUp.boardSpot, rewardToGive.m_Prefab, m_PieceReplaceDoggyFX);
            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.DoggySpawnSpawn));
            this.StartMovesLeftRewardMove(ppTarget, rewardToGive.m_MoveTime);
            yield return new WaitForSeconds(rewardToGive.m_SpawnTime);
        }

        // After the remainder is spent, time adds are disabled, completion is announced and the
        // coroutine holds for one second.
        timerEvent.DisableAdds();
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.DoggySpawnComplete));
        yield return new WaitForSeconds(1f);
    }
}
