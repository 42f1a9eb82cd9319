/*
 * Defines powerup configuration entries and a ScriptableObject that lists them. Each entry answers
 * questions against the running game. It gives the unlock count, with a config flag that can cap
 * it, and the unlock level found in the progress-tracking level list. It also says whether a
 * giveaway suits the current level and whether a queued bonus reward fizzles given the puzzle's
 * goal, moves, timer or stars. The entry's gift type keys each giveaway check and the inventory
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Powerup
{
    public string m_DisplayName;
    public string m_Icon;
    public GameObject m_ButtonPrefab;
    public string m_Description;
    public string m_UnlockDesc;
    public string m_MtxID;
    public string m_CoinProductID;
    public GameObject m_Prefab;
    public GameObject m_PresPregame;
    public GameObject m_PresActivation;
    public GameObject m_PresActivationScreen;
    public string m_PresSelectFTUEText;
    public int m_UnlockCount;
    public bool m_PreGame;
    public zFriendFlixUser.GiftTypes m_GiftType;
    public bool m_Purchaseable;
    public bool m_IsTest;
    public bool m_IsGiveAway;

    public int GetUnlockCount()
    {
        // Pre-game powerups give only 1 when the config flag is set. Otherwise the serialized
        // count is used.
        if (m_PreGame && Config.getValue<bool>("PreGamePowerupFTUEAwardOnlyOne",false))
            return 1;

        return m_UnlockCount;
    }

    public int findUnlockLevel
    {
        get
        {
            // Uses the first level whose FTUE powerup ID equals this display name, and returns it
            // 1-based. For example, levelIndex 4 gives 5. If no level matches, int.MaxValue is
            // returned, so any level comparison treats it as not yet reached.
            ProgressTracking.Level level = Game.Get.progressTracking.levelList.FirstOrDefault(l => l.levelInfo.ftuePowerupID == m_DisplayName);
            if (level == null)
                return int.MaxValue;
            return level.levelInfo.levelIndex + 1;
        }
    }

    //should we allow the give a way to be given on this level?  Does the level have whats required for the give away to work?
    public bool ShouldDiscardGiveAwayForCurrentLevel()
    {
        // Entries that are not giveaways always count as discarded. A giveaway whose gift type has
        // no case below stays false, so it is kept.
        bool rtn = !m_IsGiveAway;

        if ( m_IsGiveAway )
        {
            ProgressTracking.Level level = Game.Get.progressTracking.GetLevel();

            switch( m_GiftType )
            {
                // Extra moves is dropped on timed levels, steam pots when the board has no TNT
                // piece, and the customer-order gift when the level's collectible is not a
                // customer order.
                case zFriendFlixUser.GiftTypes.PowerupExtraMoves     : rtn = level.levelInfo.timedLevel; break;
                case zFriendFlixUser.GiftTypes.PowerupFireOffSteamPots : rtn = Puzzle.get.allPieces.Where( pp => pp.specialPieceLogicType == PuzzlePieceMod.eTypes.TNT ).Count() == 0; break;
                case zFriendFlixUser.GiftTypes.PowerupCompleteFirstCustomerOrder : rtn = level.levelInfo.collectibleType != PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder; break;
            }
        }

        return rtn;
    }

    /// <summary>
    /// This need to be kept in sync with what the reward is gven out there. See reward_given_statechart.yaml for more details.
    /// </summary>
    public static bool QueuedBonusRewardFizzledForCurrentState(zFriendFlixUser.GiftTypes giftType)
    {
        Puzzle puzzle = Puzzle.get;
        bool rcFizzled = false;
        switch (giftType)
        {
            case zFriendFlixUser.GiftTypes.PowerupHeartRefill:
                // The heart refill fizzles only when the goal was achieved and lives are already
                // at maximum.
                rcFizzled = puzzle.progressEvent.goalAchieved && Game.Get.progressTracking.life.maxed;
                break;
            case zFriendFlixUser.GiftTypes.PowerupDoubleDoggyBags:
                {
                    bool isMoveTimedOut;
                    // Timed levels check the time left and other levels check the moves left.
                    // Reaching zero counts as out, which fizzles the bonus together with a missed
                    // goal.
                    if (puzzle.puzzleLevelData.isTimed)
                    {
                        isMoveTimedOut = (puzzle.timerEvent.timeLeft <= 0);
                    }
                    else
                    {
                        isMoveTimedOut = (puzzle.movesEvent.movesLeft <= 0);
                    }
                    rcFizzled = !puzzle.progressEvent.goalAchieved || isMoveTimedOut;
                }
                break;
            case zFriendFlixUser.GiftTypes.PowerupStarBonus:
                {
                    var next = puzzle.progressEvent.starLevel; //next hold the star this level already have
                    // With starLevel 2 the count is 3, which does not fizzle. With starLevel 3 the
                    // count is 4, which is above 3 and fizzles, as does a missed goal.
                    var currentStarsCount = (int)(next + 1);
                    rcFizzled = !puzzle.progressEvent.goalAchieved || currentStarsCount > 3;
                }
                break;
        }
        return rcFizzled;
    }

    public PowerupInventoryEvent.Inventory GetInventory()
    {
        Game game = Game.Get;
        PowerupInventoryEvent pe = game != null ? game.powerupInventory : null;
        // Returns null when there is no game or no powerup inventory.
        return pe != null ? pe.getInv(m_GiftType, false) : null;
    }

    public bool CanUse()
    {
        PowerupInventoryEvent.Inventory inv = GetInventory();
        // A null inventory means the powerup cannot be used.
        return inv != null && inv.canUse;
    }
};

public class Powerups : ScriptableObject
{
    public List<Powerup> m_Powerups;
    public GameObject m_PowerupSetupFizzledGiveAwayPrefab;
};
