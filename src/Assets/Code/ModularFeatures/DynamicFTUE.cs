/*
 * Drives data-configured tutorial pop-ups during a puzzle. Enable takes the level's own FTUE
 * specifications, or the global ones that pass IsCurrentLevelValidForFTUESpecification, and groups
 * them by EventType. It subscribes only the listener sets those types need, and only when the
 * "DynamicFTUEsEnabled" config value is true. Each handler then counts its trigger (pieces of a
 * set created, moves without objective progress, or failed rounds kept in LocalSaveData) and calls
 * ShowFTUE, which raises a DisplayFTUEEvent and logs analytics. Handlers add and remove listener
 * sets on the private bank as triggers arm and finish. Enable must run before any handler, because
 * it builds m_activeFtueSpecifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using static ProgressTracking;
using UnityEngine;

/// <summary>
///     Shows a FTUE sequence for first NUX. Refer to the Wiki page for information on configuring a DynamicFTUE.
/// </summary>
[Serializable]
public class DynamicFTUE
{
    /// <summary>
    /// Holds the listener sets that are currently subscribed; adding or removing a set here
    /// switches its handler on or off.
    /// </summary>
    private ZEventBank m_EventBank;
    /// <summary>
    /// Each listener set is built once in the constructor and reused, so the same instance that was
    /// added can later be removed from m_EventBank.
    /// </summary>
    private readonly ZEventBank.ListenerSet m_puzzleRoundStartEventListenerSet;
    private readonly ZEventBank.ListenerSet m_puzzleRoundOverEventListenerSet;
    private readonly ZEventBank.ListenerSet m_collectibleUpdateEventListenerSet;
    private readonly ZEventBank.ListenerSet m_puzzlePieceCreatedListenerSet;
    private readonly ZEventBank.ListenerSet m_puzzlePieceDestroyedListenerSet;
    private readonly ZEventBank.ListenerSet m_moveCompleteListenerSet;

    private PuzzleFTUESteps m_currentPuzzleFTUESteps;
    /// <summary>
    /// Counts created pieces for each piece set ID since that set's FTUE was last shown.
    /// </summary>
    private readonly Dictionary<string, int> m_pieceDropCounters = new Dictionary<string, int>();

    /// <summary>
    ///     Active FTUE specification events.
    /// </summary>
    private Dictionary<EventType, List<FTUESpecification>> m_activeFtueSpecifications;

    /// <summary>
    ///     Active piece drop FTUE.
    /// </summary>
    private readonly Dictionary<string, PieceDropFTUESet> m_queuedPieceFTUEs = new Dictionary<string, PieceDropFTUESet>();

    /// <summary>
    /// Set by Enable when a FirstNPiecesDropped specification is active. The piece-created listener
    /// is subscribed only after the intro FTUE completes.
    /// </summary>
    private bool m_addPieceDropListener;
    /// <summary>
    /// The ObjectiveNotMetForNMoves specification being tracked. If several exist, the last one in
    /// the list is kept.
    /// </summary>
    private FTUESpecification m_activeObjectiveFTUESpecification;
    /// <summary>
    /// Reset to -1 on objective progress, so the increment on the next move-complete brings it to 0
    /// instead of 1.
    /// </summary>
    private int m_movesSinceAdvancingObjective;

    public DynamicFTUE()
    {
        m_puzzleRoundStartEventListenerSet = ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent);
        m_puzzleRoundOverEventListenerSet = ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent);
        m_collectibleUpdateEventListenerSet = ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent);
        m_puzzlePieceCreatedListenerSet = ZEventBank.Listener<PuzzlePieceCreated>(OnPuzzlePieceCreated);
        m_puzzlePieceDestroyedListenerSet = ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyed);
        m_moveCompleteListenerSet = ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent);

        m_EventBank = new ZEventBank();
    }

    /// <summary>
    ///     Enable Dynamic FTUE.
    /// </summary>
    public void Enable()
    {
        // Clears the per-puzzle state so a new puzzle starts counting piece drops from zero.
        m_pieceDropCounters.Clear();
        m_addPieceDropListener = false;
        m_activeObjectiveFTUESpecification = null;

        EventType[] eventTypes = (EventType[]) Enum.GetValues(typeof(EventType));
        // Every EventType gets an empty list. Lookups therefore find a list until a handler
        // removes that key once its FTUE is used up.
        m_activeFtueSpecifications = eventTypes.ToDictionary(eventType => eventType, eventType => new List<FTUESpecification>());

        // Get distinct listeners based on received events in specifications
        HashSet<ZEventBank.ListenerSet> listeners = new HashSet<ZEventBank.ListenerSet>();

        var ftueSpecs = Puzzle.get.puzzleLevelData.puzzleLevel.m_DynamicFTUESpecifications;

        List<FTUESpecification> currentFTUESpecifications;
        // A level's own specifications are used as they are and skip the level filter. Only the
        // global list is filtered.
        if (ftueSpecs.Count > 0)
            currentFTUESpecifications = ftueSpecs;
        else
        {
            // With no global instance the list is empty, so no listeners are subscribed.
            var allSpecs = new List<FTUESpecification>(GlobalDynamicFTUESpecifications.instance ? GlobalDynamicFTUESpecifications.instance.m_GlobalDynamicFTUESpecifications : new List<FTUESpecification>());
            currentFTUESpecifications = allSpecs.Where(specification => IsCurrentLevelValidForFTUESpecification(specification)).ToList();
        }

        foreach (FTUESpecification specification in currentFTUESpecifications)
        {
            // Maps each event type to the listeners it needs; the HashSet keeps a listener shared
            // by several specifications only once.
            switch (specification.m_eventType)
            {
                case EventType.PuzzleRoundStartEvent:
                    listeners.Add(m_puzzleRoundStartEventListenerSet);
                    break;

                // Only round start is subscribed here. The piece-created listener is added in
                // OnPuzzlePresentationEvent after the intro, so pieces created earlier are not
                // counted.
                case EventType.FirstNPiecesDropped:
                    listeners.Add(m_puzzleRoundStartEventListenerSet);
                    m_addPieceDropListener = true;
                    break;

                // Move-complete counts the moves, and collectible updates reset the count when the
                // objective advances.
                case EventType.ObjectiveNotMetForNMoves:
                    listeners.Add(m_moveCompleteListenerSet);
                    listeners.Add(m_collectibleUpdateEventListenerSet);
                    m_activeObjectiveFTUESpecification = specification;
                    break;

                // Round over updates the saved fatigue counter, and round start compares it with
                // the threshold.
                case EventType.PuzzleResartedNTimes:
                    listeners.Add(m_puzzleRoundStartEventListenerSet);
                    listeners.Add(m_puzzleRoundOverEventListenerSet);
                    break;
            }

            List<FTUESpecification> eventSpecifications;
            m_activeFtueSpecifications.TryGetValue(specification.m_eventType, out eventSpecifications);
            if (eventSpecifications != null)
            {
                eventSpecifications.Add(specification);
            }
        }

        // Specifications are still grouped when this flag is false, but with nothing subscribed no
        // handler runs.
        bool dynamicFTUEsEnabled = Config.getValue("DynamicFTUEsEnabled", false);

        if (dynamicFTUEsEnabled)
        {
            m_EventBank.Add(listeners);
        }
    }

    /// <summary>
    ///     Disable Dynamic FTUE.
    /// </summary>
    public void Disable()
    {
        m_EventBank.RemoveAll();
    }

    /// <summary>
    ///     Run through the current specifictation checking to the filter defined to see if this FTUESpecification is applicable for the current level.
    /// </summary>
    /// <param name="ftueSpecification">Currently evaluated FTUE Speccification.</param>
    /// <returns>True, if the FTUE specification is valid for the current level; otherwise, False.</returns>
    private bool IsCurrentLevelValidForFTUESpecification(FTUESpecification ftueSpecification)
    {
        // Starts as true, and each failing check below clears it; later checks never set it back
        // to true.
        var validSpec = true;
        Level level = Game.Get.progressTracking.GetLevel();
        LevelInfo levelInfo = level.levelInfo;

        //check collectibleObjectives
        if (ftueSpecification.m_filter.m_collectibleObjectives.Count > 0 && !ftueSpecification.m_filter.m_collectibleObjectives.Contains(levelInfo.collectibleType))
        {
            // An empty include list places no restriction; otherwise the level's collectible type
            // must be listed.
            validSpec = false;
        }

        //check excludedCollectibleObjectives
        if (ftueSpecification.m_filter.m_excludedCollectibleObjectives.Count > 0 && ftueSpecification.m_filter.m_excludedCollectibleObjectives.Contains(levelInfo.collectibleType))
        {
            validSpec = false;
        }

        if (ftueSpecification.m_eventType == EventType.FirstNPiecesDropped)
        {
            // Piece-drop specifications need a non-empty set ID that matches one of this level's
            // piece sets. A null or empty ID always rejects the specification.
            if (ftueSpecification.m_PieceSetID != null && ftueSpecification.m_PieceSetID != string.Empty)
            {
                validSpec = validSpec && Puzzle.get.puzzleLevelData.puzzleLevel.m_Sets.Select(ppSet => ppSet.m_ID).Contains(ftueSpecification.m_PieceSetID);
            }
            else
            {
                validSpec = false;
            }
        }


        if (ftueSpecification.m_filter.m_timedLevelType != TimedLevelType.TimedAndUnTimed)
        {
            // A level with timeLimit 0 counts as untimed, so a TimedOnly filter rejects it and an
            // UntimedOnly filter accepts it.
            bool isTimedLevel = levelInfo.timeLimit > 0;

            if ((isTimedLevel && ftueSpecification.m_filter.m_timedLevelType == TimedLevelType.UntimedOnly) || (!isTimedLevel && ftueSpecification.m_filter.m_timedLevelType == TimedLevelType.TimedOnly))
            {
                validSpec = false;
            }
        }

        // Fatigue specifications apply only when the level is the player's current one.
        if (ftueSpecification.m_eventType == EventType.PuzzleResartedNTimes)
        {
            //Puzzle Fatigue type
            validSpec = levelInfo.isCurrentLevel && validSpec;
        }

        return validSpec;
    }

    private void ShowFTUE(FTUESpecification specification)
    {
        // The messages are localization keys, and the resolved text is what gets displayed.
        var messageLocKeys = specification.m_messages.Select(msg => Localization.Get(msg)).ToList();
        // No callback is passed, so nothing here waits for the dialog to close.
        UITutorialDialog.DialogDoneCallback doneCallback = null;
        ZEventSystem.Raise(
            new DisplayFTUEEvent(
                messageLocKeys,
                true,
                doneCallback,
                DisplayFTUEEvent.eParams.PictographicFTUE,
                true,
                false,
                specification.m_PresentationPrefabFilePath));
        Analytics.LogEventUP("DynamicFTUE", "Show", specification.m_Name, specification.m_eventType.ToString());
    }

    private void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        // Only IntroFTUEComplete is handled. The round-start listener is removed at the end, so
        // this runs once after each Enable.
        if (e.type == PuzzlePresentationEvent.types.IntroFTUEComplete)
        {
            List<FTUESpecification> specifications = null;
            m_activeFtueSpecifications.TryGetValue(EventType.PuzzleRoundStartEvent, out specifications);

            if (specifications != null)
            {
                // Only the first round-start specification is shown, even if several are
                // configured. The key is then removed so later lookups find nothing.
                if (specifications.Count > 0)
                {
                    ShowFTUE(specifications[0]);
                    specifications.Clear();
                }

                m_activeFtueSpecifications.Remove(EventType.PuzzleRoundStartEvent);
            }

            // Add piece drop listener if FTUE dropping first n pieces
            if (m_addPieceDropListener)
            {
                m_EventBank.Add(m_puzzlePieceCreatedListenerSet);
            }


            // Show fatigue if count reaches limit
            specifications = null;
            m_activeFtueSpecifications.TryGetValue(EventType.PuzzleResartedNTimes, out specifications);
            if (specifications != null && specifications.Count > 0)
            {
                int puzzleFatigue = LocalSaveData.getInt("DynamicFTUEFatigue", 0);
                FTUESpecification specification = specifications[0];
                // Example with m_eventParameter 3: a saved count of 3 shows the FTUE and resets
                // the count to 0, while a count of 2 shows nothing.
                if (puzzleFatigue >= specification.m_eventParameter)
                {
                    ShowFTUE(specification);
                    LocalSaveData.setInt("DynamicFTUEFatigue", 0);
                }
            }

            m_EventBank.Remove(m_puzzleRoundStartEventListenerSet);
        }
    }

    private void OnPuzzleRoundOverEvent(PuzzleRoundOverEvent e)
    {
        List<FTUESpecification> specificationList = null;
        m_activeFtueSpecifications.TryGetValue(EventType.PuzzleResartedNTimes, out specificationList);
        if (specificationList != null && specificationList.Count > 0)
        {
            int currentPuzzleFatigue = LocalSaveData.getInt("DynamicFTUEFatigue", 0);
            // Achieving the goal resets the count to 0, and each failed round adds 1. The value
            // lives in LocalSaveData, so it carries over to later rounds and later Enable calls.
            int newPuzzleFatigue = Puzzle.get.progressEvent.goalAchieved ? 0 : (currentPuzzleFatigue + 1);
            LocalSaveData.setInt("DynamicFTUEFatigue", newPuzzleFatigue);
        }
    }

    private void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
    {
        if (e.action == CollectibleUpdateEvent.eAction.progress)
        {
            // -1 rather than 0 so that the move that caused this progress ends with a count of 0
            // after its increment.
            m_movesSinceAdvancingObjective = -1;
        }
    }

    private void OnPuzzlePieceCreated(PuzzlePieceCreated e)
    {
        // Pieces without piece-set data are ignored, so they never count toward a drop FTUE.
        if (e.pp != null && e.pp.psd != null && e.pp.psd.pieceSetBase != null)
        {
            List<FTUESpecification> specifications = null;
            m_activeFtueSpecifications.TryGetValue(EventType.FirstNPiecesDropped, out specifications);

            string pieceSetID = e.pp.psd.pieceSetBase.m_ID;

            if (specifications != null && specifications.Count > 0)
            {
                foreach (FTUESpecification specification in specifications)
                {
                    if (specification.m_PieceSetID == pieceSetID)
                    {
                        int pieceCount = 0;
                        m_pieceDropCounters.TryGetValue(specification.m_PieceSetID, out pieceCount);
                        pieceCount++;

                        // Example with m_eventParameter 3: the first two matching pieces are only
                        // counted. The third and every later one are queued until the FTUE is
                        // shown and the counter is reset.
                        if (pieceCount >= specification.m_eventParameter)
                        {
                            PieceDropFTUESet ftueSet = null;
                            m_queuedPieceFTUEs.TryGetValue(pieceSetID, out ftueSet);

                            if (ftueSet == null)
                            {
                                // Holds one queued set per piece set ID, together with the
                                // specification that armed it.
                                ftueSet = new PieceDropFTUESet(specification, new HashSet<PuzzlePiece>());
                                m_queuedPieceFTUEs[pieceSetID] = ftueSet;
                            }

                            ftueSet.m_pieceSet.Add(e.pp);
                            // The destroyed listener drops pieces that disappear before the FTUE
                            // shows, and move-complete shows the FTUE only once a move has
                            // finished.
                            m_EventBank.Add(m_puzzlePieceDestroyedListenerSet);
                            m_EventBank.Add(m_moveCompleteListenerSet);
                        }

                        // The count is stored even below the threshold, so it keeps growing across
                        // calls.
                        m_pieceDropCounters[specification.m_PieceSetID] = pieceCount;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Remove piece from FTUE queue if destroyed before event was triggered.
    /// </summary>
    private void OnPuzzlePieceDestroyed(PuzzlePieceDestroyed e)
    {
        if (e.pp == null || e.pp.psd == null || e.pp.psd.pieceSetBase == null)
        {
            return;
        }

        PieceDropFTUESet ftueSet = null;
        m_queuedPieceFTUEs.TryGetValue(e.pp.psd.pieceSetBase.m_ID, out ftueSet);
        if (ftueSet != null)
        {
            // The set stays queued even when it becomes empty. Move-complete then re-queues it
            // instead of showing it.
            ftueSet.m_pieceSet.Remove(e.pp);
        }
    }

    /// <summary>
    ///     Only show queued FTUEs if moves aren't being made.
    /// </summary>
    private void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
    {
        // Each flag records whether one trigger still needs move-complete events; the listener is
        // removed only when neither does.
        bool removePieceDropListener = true;
        bool removeObjectiveListener = true;

        // Handle when pieces are dropped
        if (m_queuedPieceFTUEs.Count > 0)
        {
            removePieceDropListener = false;

            List<FTUESpecification> specifications = null;
            m_activeFtueSpecifications.TryGetValue(EventType.FirstNPiecesDropped, out specifications);

            if (specifications != null)
            {
                // Get the next ftue from the queue to show
                var ftueSetKVP = m_queuedPieceFTUEs.Take(1).ToArray()[0];
                var nextFTUESetKey = ftueSetKVP.Key;
                m_queuedPieceFTUEs.Remove(nextFTUESetKey);
                var nextFTUESet = ftueSetKVP.Value;
    

                FTUESpecification ftueSpecification = nextFTUESet.m_ftueSpecification;
                // Shown only if at least one armed piece still exists on the board.
                if (nextFTUESet.m_pieceSet.Count > 0)
                {
                    ShowFTUE(ftueSpecification);
                    // Resetting the counter means another m_eventParameter matching pieces must be
                    // created before this FTUE can show again.
                    m_pieceDropCounters[ftueSetKVP.Key] = 0;

                    if (!ftueSpecification.m_recurring)
                    {
                        // A non-recurring specification is removed once shown. When none are left,
                        // piece creation stops being tracked.
                        specifications.RemoveAll(spec => spec == ftueSpecification);
                        if (specifications.Count == 0)
                        {
                            m_activeFtueSpecifications.Remove(EventType.FirstNPiecesDropped);
                            m_EventBank.Remove(m_puzzlePieceCreatedListenerSet);
                            removePieceDropListener = true;
                        }
                    }
                }
                else
                {
                    // Re-queued with its empty set. The next matching piece joins it, because that
                    // set's counter is still at or above the threshold.
                    m_queuedPieceFTUEs[nextFTUESetKey] = nextFTUESet;
                }
            }

            if (m_queuedPieceFTUEs.Count == 0)
            {
                m_EventBank.Remove(m_puzzlePieceDestroyedListenerSet);
            }
        }

        if (m_activeObjectiveFTUESpecification != null)
        {
            removeObjectiveListener = false;

            // Example with m_eventParameter 5: five move-completes without objective progress show
            // the FTUE and reset the count to 0.
            m_movesSinceAdvancingObjective += 1;
            if (m_movesSinceAdvancingObjective >= m_activeObjectiveFTUESpecification.m_eventParameter)
            {
                m_movesSinceAdvancingObjective = 0;
                ShowFTUE(m_activeObjectiveFTUESpecification);

                // A non-recurring objective FTUE is dropped after it shows, and so is the
                // collectible listener that only served it.
                if (!m_activeObjectiveFTUESpecification.m_recurring)
                {
                    m_activeFtueSpecifications.Remove(EventType.ObjectiveNotMetForNMoves);
                    m_activeObjectiveFTUESpecification = null;
                    m_EventBank.Remove(m_collectibleUpdateEventListenerSet);
                    removeObjectiveListener = true;
                }
            }
        }

        if (removePieceDropListener && removeObjectiveListener)
        {
            m_EventBank.Remove(m_moveCompleteListenerSet);
        }
    }

    /// <summary>
    ///     Range of FTUE event trigger types.
    /// </summary>
    [Serializable]
    public enum EventType
    {
        PuzzleRoundStartEvent,
        FirstNPiecesDropped,
        ObjectiveNotMetForNMoves,
        PuzzleResartedNTimes
    }

    /// <summary>
    ///     Contains the filter properties for a FTUE.
    /// </summary>
    [Serializable]
    public class FTUEFilter
    {
        public List<PuzzleLevel.CollectibleRequirement.CTypes> m_collectibleObjectives;
        public List<PuzzleLevel.CollectibleRequirement.CTypes> m_excludedCollectibleObjectives;
        public TimedLevelType m_timedLevelType;
    }

    /// <summary>
    ///     Time level filter types
    /// </summary>
    [Serializable]
    public enum TimedLevelType
    {
        TimedAndUnTimed,
        TimedOnly,
        UntimedOnly
    }

    /// <summary>
    ///     Defines the properties for a single event.
    /// </summary>
    [Serializable]
    public class FTUESpecification
    {
        public string m_Name;
        public EventType m_eventType;
        /// <summary>
        /// Read as a piece count for FirstNPiecesDropped, a move count for
        /// ObjectiveNotMetForNMoves, and a failed-round count for PuzzleResartedNTimes.
        /// </summary>
        public int m_eventParameter; // Generic parameter for the FTUESpecification
        public string m_PieceSetID; // PieceSetID for Piece drop FTUES
        [UsedImplicitly] public List<string> m_messages;
        [UsedImplicitly] public FTUEFilter m_filter;
        [UsedImplicitly] public List<zFriendFlixUser.GiftTypes> m_Gifts;
        /// <summary>
        /// When false, the specification is removed after it is first shown; when true, its counter
        /// resets and it can trigger again.
        /// </summary>
        public bool m_recurring;
        public string m_PresentationPrefabFilePath;
    }

    /// <summary>
    ///     Event containing the specification defining a dynamic FTUE event.
    /// </summary>
    public class Event : ZGameEvent
    {
        public Event(FTUESpecification specification)
        {
            m_specification = specification;
        }

        public FTUESpecification m_specification { get; private set; }
    }

    /// <summary>
    ///     Piece drop FTUE event that is triggered after initial piece drop.
    /// </summary>
    private class PieceDropFTUESet
    {
        public PieceDropFTUESet(FTUESpecification ftueSpecification, HashSet<PuzzlePiece> pieceSet)
        {
            m_ftueSpecification = ftueSpecification;
            m_pieceSet = pieceSet;
        }

        public FTUESpecification m_ftueSpecification { get; private set; }

        /// <summary>
        /// Pieces that armed the FTUE and still exist; OnPuzzlePieceDestroyed removes pieces from
        /// this set.
        /// </summary>
        public HashSet<PuzzlePiece> m_pieceSet { get; private set; }
    }
}
