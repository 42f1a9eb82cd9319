/*
 * Gathers several parts of the puzzle board's behaviour. It holds a serializable table of UI
 * prefab paths and a small queue of input positions. Two tutorial coroutines run a powerup step:
 * one locks the board down to a single piece until a hammer smash happens, and the other places a
 * pregame powerup under a modal dialog. Line-segment collision walks candidate cell edges,
 * intersects each one with the segment and samples the board spot between consecutive crossings. A
 * helper slides a board spot's transforms to the next conveyor cell, and a simulation coroutine
 * plays random chains and answers round-over screens by itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelbetoTools;

public partial class Puzzle : MonoBehaviour
{
    /// <summary>
    /// Serializable so Unity can edit it in the inspector. Most entries are strings:
    /// m_PieceFTUEArrowPrefab is used below as a Resources.LoadAsync path. The last two fields hold
    /// direct GameObject references instead.
    /// </summary>
    [Serializable]
    public class ui
    {
        public string m_AskFriends;
        public string m_Objective;
        public string m_OutOfMoves_Control;
        public string m_OutOfMoves_Test1;
        public string m_OutOfMoves_Test2;
        public string m_OutOfMoves_Test3;
        public string m_OutOfMovesPurchaseConfirmation;
        public string m_QuickFailBombPurchaseConfirmation;
        public string m_QuickFailBombDefusePurchasePrefab;
        public string m_RoundOver;
        public string m_RetryPregame;
        public string m_Fail;
        public string m_QuestOver;
        public string m_QuestsCompleted;
        public string m_ScorePopup;
        public string m_ScorePopupLQ;
        public string m_PuzzleLine;
        public string m_GameHUD;
        public string m_PauseScreen;
        public string m_QuitConfirm;
        public string m_InGameSettingsPrefab;
        public string m_OutOfLives;
        public string m_OutOfLives_TestA;
        public string m_LastCallLabel;
        public string m_EndOfLevelBanner;
        public string m_PowerupConfirm;
        public string m_PowerupBasketOffer;
        public string m_StarterPackOffer;
        public string m_ShuffleText;
        public string m_NextQuestNotificationReminderPrefab;
        public string m_PieceFTUEArrowPrefab;
        public string m_CrossPromotionsPopup;
        public GameObject m_NoMoreLives;
        public GameObject m_QuestFailPopup;
    }

    /// <summary>
    /// First-in, first-out store of 2D input positions that also remembers the most recently
    /// dequeued one. A NaN value in Last means there is no previous position.
    /// </summary>
    class InputQueue
    {
        Queue<Vector2> m_InputQueue;

        public InputQueue()
        {
            m_InputQueue = new Queue<Vector2>();
            // Clear sets Last to NaN, so a new queue never reports the default (0,0) as a real
            // last position.
            Clear();
        }

        public Vector2 Last
        {
            get;
            private set;
        }

        public int Count
        {
            get { return m_InputQueue.Count; }
        }

        public void Clear()
        {
            m_InputQueue.Clear();
            // Both components are set to NaN, so IsLastValid only needs to test x.
            Last = new Vector2(float.NaN, float.NaN);
        }

        public Vector2 Dequeue()
        {
            // Queue<T>.Dequeue throws on an empty queue, so callers must check Count first. Last
            // changes only when an item was actually removed.
            Last = m_InputQueue.Dequeue();
            return Last;
        }

        public void Enqueue(Vector2 vNew)
        {
            m_InputQueue.Enqueue(vNew);
        }

        public bool IsLastValid()
        {
            return !float.IsNaN(Last.x);
        }
    }

    /// <summary>
    /// Pairs EnableInput and HoldInput with the same ftueHold guid, so input is open only while
    /// this step runs. The piece at ftue.m_BoardCoords becomes the only selectable one, and the
    /// step ends on a hammer-smash event or when progressEvent.quitFail is set.
    /// </summary>
    IEnumerator crFTUEUsePowerup(PuzzleFTUESteps ftue, System.Guid ftueHold)
    {
        EnableInput(ftueHold);

        // The board spot at these coordinates is dereferenced directly, so the step expects a spot
        // to exist there.
        m_pFTUEUsePowerupRequiredPiece = GetBoardSpot(new CRPair(ftue.m_BoardCoords)).puzzlePiece;

        GameObject goGlow = null;

        // In each in-view piece loop, the required piece is unlocked, hinted and given a glow and
        // a finger arrow. Every other piece is darkened and made unselectable.
        foreach (PuzzlePiece pp in inViewPieces)
        {
            if (m_pFTUEUsePowerupRequiredPiece == pp)
            {
                // enable the piece and make sure it's lit
                pp.DisableSelection(false);
                pp.Hint(true);

                // make the piece glow and pulse somehow
                goGlow = BuildFTUEGlow(pp);

                // show the touch finger
                ZDestroy.Destroy(m_PieceFTUEArrowInstance);
                ResourceRequest res = Resources.LoadAsync(m_UI.m_PieceFTUEArrowPrefab);
                yield return res;

                m_PieceFTUEArrowInstance = UIPrefabber.Build(res.asset as GameObject);

                // Maps the piece onto the UI layer: main camera from world to screen, then UI
                // camera from screen to world. Z is zeroed so the arrow lies on the UI plane.
                Camera pUICamera = NGUITools.FindCameraForLayer(m_PieceFTUEArrowInstance.layer);
                Vector3 vScreenPos = Camera.main.WorldToScreenPoint(pp.transform.position);
                Vector3 vUIWorldPos = pUICamera.ScreenToWorldPoint(vScreenPos);
                vUIWorldPos.z = 0f;
                m_PieceFTUEArrowInstance.transform.position = vUIWorldPos;                
            }
            else
            {
                // darken and lock the rest
                pp.Darken(true);
                pp.DisableSelection(true);
            }
        }

        darkLock = true;

        if (m_pFTUEUsePowerupRequiredPiece != null)
        {
            if (m_pSelectPresentation != null)
            {
                m_pSelectPresentation.SetupForFTUEPiece(m_pFTUEUsePowerupRequiredPiece);
            }
        }

        bool bPuzzlePieceSelected = false;
        // The lambda captures the local flag and sets it only for PowerupHammerSmash. The listener
        // lives in m_EventBank until it is removed after the wait loop.
        var ls = ZEventBank.Listener<PuzzlePresentationEvent>((PuzzlePresentationEvent ppe) =>
        {
            if (ppe.type == PuzzlePresentationEvent.types.PowerupHammerSmash)
            {
                bPuzzlePieceSelected = true;
            }
        });

        m_EventBank.Add(ls);

        // Polls once per frame. Quit-fail exits at once. A seen smash exits only after
        // m_bFinishingMove clears, so the board is restored only after the finishing move.
        for (;;)
        {
            yield return null;

            if (progressEvent.quitFail)
            {
                break;
            }

            if (m_bFinishingMove == true)
            {
            }
            else
            {
                if (bPuzzlePieceSelected)
                {
                    break;
                }
            }
        }

        // Teardown runs in this order: stop listening, re-enable the powerup button, restore every
        // piece, clear the hint, return the glow to its pool, destroy the arrow, and finally hold
        // input again.
        m_EventBank.Remove(ls);

        ZEventSystem.Raise(new PowerupButtonEnableEvent(true));
        
        foreach (PuzzlePiece pp in inViewPieces)
        {
            pp.DisableSelection(false);
            pp.Darken(false);
        }

        darkLock = false;
        m_pFTUEUsePowerupRequiredPiece.Hint(false);
        m_pFTUEUsePowerupRequiredPiece = null;

        goGlow.GetComponent<ZPoolObject>().Release();

        ZDestroy.Destroy(m_PieceFTUEArrowInstance);

        HoldInput(ftueHold);
    }

    /// <summary>
    /// Does nothing and finishes without yielding unless the inventory has an entry for
    /// ftue.m_Powerup and that entry is enabled. Otherwise it runs the whole pregame presentation.
    /// </summary>
    IEnumerator crFTUEPlacePowerup(PuzzleFTUESteps ftue)
    {
        // if powerup is available in the inventory, do this thing - otherwise, go straight to the next thing

        // Put the powerup interface under a modal (the same thing the suggest co-op / blocker popup thing that asking friends
        // uses to make the rest of the game not click-able

        PowerupInventoryEvent.Inventory inv = Game.Get.powerupInventory.getInv(ftue.m_Powerup);
        if (inv != null)
        {
            if (inv.enabled == true)
            {
                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupPregameStart));

                // The modal blocks the rest of the game until it is removed after the setup. The
                // pregame start and finish events bracket the same span.
                UIGlobal.instance.setModalDialog(Environment.get.gameObject);

                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupIndividualPregameStart));

                BoardSpot bsPowerup = GetBoardSpot(new CRPair(ftue.m_BoardCoords));
                UsePowerup(inv);
                // The powerup is used and then force-disabled, so it cannot be triggered again
                // while this step runs.
                inv.ForceDisabled();

                Transform tTargetTransform = GetGiveAwayPowerupTargetIfValid(inv);

                // When the powerup names no give-away target, the presentation flies to the piece
                // on the FTUE board spot.
                if (tTargetTransform == null)
                {
                    tTargetTransform = bsPowerup.puzzlePiece.transform;
                }

                var pup = new PowerupPresentation(inv, true, Environment.get.m_CenterAnchor, tTargetTransform);

                while (pup.wait == true)
                {
                    yield return null;
                }

                // Null check here in case one of the powerups manages to destroy itself
                if (pup.uiGameObject != null)
                {
                    PowerupSetup pPowerupSetup = pup.uiGameObject.GetComponent<PowerupSetup>();

                    if (pPowerupSetup != null)
                    {
                        pPowerupSetup.DoSetup(inv, bsPowerup, tTargetTransform, this);

                        // The null test is repeated each frame because a destroyed Unity object
                        // compares equal to null. The wait ends if the setup object is destroyed
                        // or reports that setup is done.
                        while (pPowerupSetup != null && pPowerupSetup.m_bWaitingForSetupDone == true)
                        {
                            yield return null;
                        }

                        if (pPowerupSetup != null)
                        {
                            // Only an object still active in the hierarchy is destroyed here.
                            if (pPowerupSetup.gameObject.activeInHierarchy == true)
                            {
                                ZDestroy.Destroy(pPowerupSetup.gameObject);
                            }
                        }
                    }
                }

                UIGlobal.instance.removeModalDialog(Environment.get.gameObject);

                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupPregameFinish));
            }
        }
    }

    /// <summary>
    /// A small set of powerup types have a say in where GiveAways should fly
    /// </summary>
    Transform GetGiveAwayPowerupTargetIfValid(PowerupInventoryEvent.Inventory pInv)
    {
        // Returns null unless the inventory entry is a give-away with a powerup. A level that
        // discards give-aways always sends it to the centre anchor. Otherwise the gift type picks
        // a target: for example, PowerupExtraMoves goes to the moves target on the HUD. Gift types
        // not listed stay null, and crFTUEPlacePowerup then falls back to a board piece.
        Transform tResult = null;

        if (pInv != null)
        {
            Powerup pPowerup = pInv.getPowerup;

            if (pPowerup != null)
            {
                if (pInv.IsGiveAway() == true)
                {
                    if (pPowerup.ShouldDiscardGiveAwayForCurrentLevel() == true)
                    {
                        tResult = Environment.get.m_CenterAnchor;
                    }
                    else
                    {
                        switch (pPowerup.m_GiftType)
                        {
                            case zFriendFlixUser.GiftTypes.PowerupExtraMoves:
                                tResult = UIGameHUD.get.m_MovesAddTarget.transform;
                                break;

                            case zFriendFlixUser.GiftTypes.PowerupScoreBonus:
                                tResult = UIGameHUD.get.m_ScoreBonusTarget.transform;
                                break;

                            case zFriendFlixUser.GiftTypes.PowerupFireOffSteamPots:
                                // Takes the first in-view TNT piece. FirstOrDefault yields null
                                // when there is none.
                                tResult = inViewPieces.Where(pp => pp.specialPieceLogicType == PuzzlePieceMod.eTypes.TNT).Select(pp => pp.transform).FirstOrDefault();
                                break;

                            case zFriendFlixUser.GiftTypes.PowerupCompleteFirstCustomerOrder:
                                tResult = UIGameHUD.get.m_ObjectiveTarget.transform;
                                break;

                            case zFriendFlixUser.GiftTypes.PowerupSinglePieceHammer:
                            case zFriendFlixUser.GiftTypes.PowerupSinglePieceMixer:
                            case zFriendFlixUser.GiftTypes.PowerupPieceSwap:
                                tResult = Environment.get.m_CenterAnchor;
                                break;

                            case zFriendFlixUser.GiftTypes.PowerupStarBonus:
                            case zFriendFlixUser.GiftTypes.PowerupDoubleDoggyBags:
                            case zFriendFlixUser.GiftTypes.PowerupHeartRefill:
                                tResult = UIGameHUD.get.m_QueuedBonusRewardsArea.transform;
                                break;
                        }
                    }
                }
            }
        }

        return tResult;
    }

    /// <summary>
    /// Returns the board spots the segment passes through, sampled between edge crossings, plus the
    /// spot under vLineB. For example, crossings at t = 0.2, 0.6 and 0.9 give midpoints 0.4 and
    /// 0.75, which are sampled. The spot under vLineA is not added on its own.
    /// </summary>
    List<PuzzleBoardCollision> CollideLineSegment( Vector2 vLineA, Vector2 vLineB)
    {
        List<PuzzleBoardCollision> Results = new List<PuzzleBoardCollision>();

        // Start with the edges
        HashSet<BoardCell.Edge> Edges = new HashSet<BoardCell.Edge>(PotentialEdges(vLineA, vLineB));
        // Edge endpoints are shifted by half of m_PieceSpacing from the positions CalcPos returns
        // for the edge's coordinates.
        Vector2 vOffset = new Vector2(0.5f, 0.5f);
        vOffset.Scale(m_PieceSpacing);

        // Sized for the worst case. Only the first nIndex slots are filled, so the sort and the
        // loop are limited to that range.
        float[] CollihilationPoints = new float[Edges.Count];
        int nIndex = 0;
        foreach (BoardCell.Edge be in Edges)
        {
            Vector2 vEdgeA = (Vector2)CalcPos(be.A) + vOffset;
            Vector2 vEdgeB = (Vector2)CalcPos(be.B) + vOffset;
            // Initialised because ref arguments need definite assignment. Parallel edges leave
            // both values unchanged and are skipped.
            float t0 = float.MaxValue, t1 = float.MaxValue;
            if (GetLineSegmentIntersection(vEdgeA, vEdgeB, vLineA, vLineB, ref t0, ref t1))
            {
                CollihilationPoints[nIndex++] = t1;
            }
        }

        // With fewer than two crossings there is no interval between them, so only the end spot is
        // added.
        if (nIndex > 1)
        {
            Array.Sort(CollihilationPoints, 0, nIndex);
            Vector2 vDiff = vLineB - vLineA;
            for (int i = 0; i < nIndex - 1; ++i)
            {
                // The midpoint of two consecutive crossings lies inside one cell, which avoids
                // asking for the spot exactly on an edge.
                float t = 0.5f * (CollihilationPoints[i] + CollihilationPoints[i + 1]);

                Vector2 vLocalMid = vLineA + t * vDiff;

                BoardSpot bs = GetBoardSpot(LocalPosToCR(vLocalMid));
                if (bs != null)
                {
                    Results.Add(new PuzzleBoardCollision(bs, vLocalMid));
                }
            }
        }

        BoardSpot bsEnd = GetBoardSpot(LocalPosToCR(vLineB));
        if (bsEnd != null)
        {
            Results.Add(new PuzzleBoardCollision(bsEnd, vLineB));
        }

        return Results;
    }

    /// <summary>
    /// Lazily yields the edges of cells along the segment. Vertical segments walk rows in one
    /// column, steep ones (|slope| &gt; 1) walk rows, and shallow ones walk columns. Each walk goes
    /// from A's index to B's index inclusive. When both ends share that index, nDir is 0 and
    /// nothing is yielded.
    /// </summary>
    IEnumerable<BoardCell.Edge> PotentialEdges(Vector2 vLineA, Vector2 vLineB)
    {
        CRPair crA = LocalPosToCR(vLineA);
        CRPair crB = LocalPosToCR(vLineB);

        Vector2 vDiff = vLineB - vLineA;
        // A vertical segment has no finite slope, so it is handled first and returns before the
        // division below.
        if (vDiff.x == 0f)
        {
            int nDir = Mathf.Clamp(crB.row - crA.row, -1, 1);
            if (nDir != 0)
            {
                int nRow = crA.row;
                do
                {
                    BoardSpot bs = GetBoardSpot(new CRPair(crA.col, nRow));
                    if (bs != null)
                    {
                        // The cell, which handles the horizontal edges
                        if (bs.boardCell != null)
                        {
                            foreach (BoardCell.Edge be in bs.boardCell.edges)
                            {
                                yield return be;
                            }
                        }
                    }

                    if (nRow == crB.row)
                    {
                        break;
                    }

                    nRow += nDir;
                } while (true);
            }
            yield break;
        }

        float fM = vDiff.y / vDiff.x;

        // fTb is the parameter at which the line crosses x = 0, and fB is the y-intercept, giving
        // y = fM·x + fB. Example: A(1,1) and B(3,5) give diff (2,4), fM = 2, fTb = −0.5 and fB =
        // −1, so y = 2x − 1.
        float fTb = -vLineA.x / vDiff.x;
        float fB = vLineA.y + fTb * vDiff.y;

        if (Mathf.Abs(fM) > 1f)
        {
            int nDir = Mathf.Clamp(crB.row - crA.row, -1, 1);
            if (nDir != 0)
            {
                int nRow = crA.row;
                do
                {
                    // Find point on cell bottom edge
                    BoardSpot bsTemp = GetBoardSpot(new CRPair(0, nRow));
                    if (bsTemp != null)
                    {
                        if (bsTemp.boardCell != null)
                        {
                            // Search the all edges that are intersected
                            float fY = bsTemp.boardCell.localPosition.y;
                            float fX = (fY - fB) / fM;
                            BoardSpot bs = GetBoardSpot(new Vector2(fX, fY));
                            if (bs != null && bs.boardCell != null)
                            {
                                foreach (BoardCell.Edge be in bs.boardCell.edges)
                                {
                                    yield return be;
                                }
                            }
                        }
                    }

                    if (nRow == crB.row)
                    {
                        break;
                    }

                    nRow += nDir;
                } while (true);
            }
        }
        else
        {
            int nDir = Mathf.Clamp(crB.col - crA.col, -1, 1);
            if (nDir != 0)
            {
                int nCol = crA.col;
                do
                {
                    // Find point on cell left edge
                    BoardSpot bsTemp = GetBoardSpot(new CRPair(nCol, 0));
                    if (bsTemp != null)
                    {
                        if (bsTemp.boardCell != null)
                        {
                            float fX = bsTemp.boardCell.localPosition.x;
                            float fY = fM * fX + fB;
                            BoardSpot bs = GetBoardSpot(new Vector2(fX, fY));
                            if (bs != null && bs.boardCell != null)
                            {
                                foreach (BoardCell.Edge be in bs.boardCell.edges)
                                {
                                    yield return be;
                                }
                            }
                        }
                    }

                    if (nCol == crB.col)
                    {
                        break;
                    }

                    nCol += nDir;
                } while (true);
            }
        }
    }
    
    // Determine if two lines intersect and return the intersections parametric positions t0 for the first line, 
    // and t1 for the second line
    bool GetLineSegmentIntersection(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, ref float t0, ref float t1)
    {
        // Solves a0 + t0·A = b0 + t1·B using dot products. The denominator |A|²|B|² − (A·B)² is
        // zero for parallel or zero-length segments. Example: a from (0,0) to (2,0) and b from
        // (1,−1) to (1,1) give denominator 16, t0 = 0.5 and t1 = 0.5, meeting at (1,0).
        Vector2 A = a1 - a0;
        Vector2 B = b1 - b0;
        Vector2 C = b0 - a0;

        float fAA = Vector2.Dot(A, A);
        float fBB = Vector2.Dot(B, B);
        float ABAB = Vector2.Dot(A, B);

        float denominator = fAA * fBB - ABAB * ABAB;
        if (denominator == 0)
        {
            return false;
        }

        float fAC = Vector2.Dot(A, C);
        float fBC = Vector2.Dot(B, C);

        t0 = (fBB * fAC - ABAB * fBC) / denominator;
        t1 = (ABAB * fAC - fAA * fBC) / denominator;
        // The bounds are inclusive, so touching an endpoint counts as an intersection.
        return t0 >= 0f && t0 <= 1f && t1 >= 0f && t1 <= 1f;
    }

    /// <summary>
    /// Moves every transform of one board spot toward the next transport cell. Move is driven with
    /// a ratio from 0 to 1, and Finish commits the spot to its new coordinates.
    /// </summary>
    class ConveyorHelper
    {
        List<Transform> m_Trans;
        List<Vector2> m_Locals;
        List<Vector3> m_Scales;
        CRPair crTarget;

        BoardSpot bs;
        BoardSpot bsTarget;

        public ConveyorHelper(Transport.data d)
        {
            bs = d.boardCell.boardSpot;
            bsTarget = d.next.boardCell.boardSpot;
            crTarget = bsTarget.coordinates;

            m_Trans = bs.GetAllTransforms();

            CRPair crOut, crIn;
            CRPair crChange = crTarget - bs.coordinates;
            // A diagonal path uses four points: the source spot, an exit point offset by crOut, an
            // entry point offset back by crIn, and the target. The scales pass from 1 to −1 and
            // back to 1 across the two legs.
            if (crChange.pathDist > 1)  // Diagonal
            {
                crOut = d.crOut;
                crIn = d.next.crIn;
                m_Locals = new List<Vector2>()
                {
                    bs.localPosition,
                    Puzzle.get.CalcPos(bs.coordinates + crOut),
                    Puzzle.get.CalcPos(crTarget - crIn),
                    bsTarget.localPosition,
                };
                m_Scales = new List<Vector3>()
                {
                    Vector3.one,
                    -Vector3.one,
                    -Vector3.one,
                    Vector3.one,
                };
            }
            else
            {
                m_Locals = new List<Vector2>()
                {
                    bs.localPosition,
                    bsTarget.localPosition,
                };
            }
        }

        void SetAll(Vector2 vLocal)
        {
            foreach (var t in m_Trans)
            {
                t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
            }
        }

        void SetAll(Vector2 vLocal, Vector3 vScale)
        {
            foreach (var t in m_Trans)
            {
                t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
                t.localScale = vScale;
            }
        }

        public void Move(float fRatio)
        {
            if (m_Locals.Count == 2)
            {
                Vector2 v = Vector2.Lerp(m_Locals[0], m_Locals[1], fRatio);
                SetAll(v);
            }
            else
            {
                // RoundToInt picks the leg: ratios below 0.5 use points 0–1, and above 0.5 use
                // points 2–3. RoundToInt(0.5) is 0. The lerp still uses the raw ratio. For
                // example, 0.25 is a quarter along the first leg with scale 0.5, and 0.75 is three
                // quarters along the second leg with scale 0.5.
                int i = Mathf.RoundToInt(fRatio) << 1;
                Vector2 v = Vector2.Lerp(m_Locals[i], m_Locals[i + 1], fRatio);
                Vector3 scale = Vector3.Lerp(m_Scales[i], m_Scales[i + 1], fRatio);
                SetAll(v, scale);
            }
        }

        public void Finish()
        {
            // After the spot is moved to the target coordinates, its transforms are set to
            // bs.localPosition with unit scale. This clears any flip left by the diagonal path.
            Puzzle.get.SetBoardSpot(bs, crTarget);
            SetAll(bs.localPosition, Vector3.one);
        }
    }

    /// <summary>
    /// Debug autoplay. It speeds up time, then each frame either answers a round-over screen or
    /// plays a random chain. WaitForSeconds uses scaled time, so every wait here is shortened by
    /// m_SimulateTimeScale.
    /// </summary>
    IEnumerator crSimulate()
    {
        Time.timeScale = TestSetup.get.m_SimulateTimeScale;
        bSimStarted = true;
        yield return new WaitForSeconds(1f);
        StartCoroutine(crRandomQuit());
        while (true)
        {
            yield return null;

            if (bSim == true)
            {
                // Held input together with a round-over UI is taken to mean a result screen is up.
                if (m_HoldInput.isHeld == true)
                {
                    if (m_UIRoundOver != null)
                    {
                        yield return new WaitForSeconds(3f);
                        // A met goal advances to the next level. An out-of-moves screen quits and
                        // retries or plays on, with even odds. A bomb-defuse screen always accepts
                        // the purchase.
                        if (progressEvent.goalAchieved == true)
                        {
                            ProcessMessage("next");
                        }
                        else if (m_UIRoundOver != null)
                        {
                            if (m_UIRoundOver.GetComponent<UIOutOfMoves>() != null)
                            {
                                if (UnityEngine.Random.value < 0.5f)
                                {
                                    ProcessMessage("OutOfMovesQuit");
                                    yield return new WaitForSeconds(1f);
                                    ProcessMessage("retry");
                                    yield return new WaitForSeconds(5f);
                                }
                                else
                                {
                                    ProcessMessage("OutOfMovesPlayOn");
                                }
                            }
                            if (m_UIRoundOver.GetComponent<UIQuickFailBombDefusePurchase>() != null)
                            {
                                ProcessMessage("QuickFailBombExtendPurchaseAccepted");
                                yield return new WaitForSeconds(1f);
                            }
                        }
                        else
                        {
                            // Skips the final pause when the round-over UI disappeared during the
                            // three-second wait.
                            continue;
                        }
                        yield return new WaitForSeconds(1f);
                    }
                }
                else
                {
                    HintReset();
                    SetHint();
                    // A null chain from a random block is treated as nothing left to play, and the
                    // quest is reported as a success.
                    List<PuzzlePiece> chain = contiguousBlocks.MakeChain(AIUtils.RandomElement(contiguousBlocks.blocks));
                    if (chain == null)
                    {
                        OnDebugQuestSuccess(0);
                    }
                    else
                    {
                        foreach (var pp in chain)
                        {
                            if (selectedList.isSelectable(pp) && selectedList.pieces.Contains(pp))
                            {
                            }
                            selectedList.Add(pp);
                        }
                        // Pieces are added in chain order, and a loop is then tried from the first
                        // piece before the move is finished.
                        selectedList.TryLoop(selectedList.first);

                        PuzzlePiece target = null;
                        foreach (var pp in chain)
                        {
                            target = pp;
                        }

                        yield return new WaitForSeconds(0.3f);
                        yield return StartCoroutine(FinishMove());
                    }
                }
            }
        }
    }
}
