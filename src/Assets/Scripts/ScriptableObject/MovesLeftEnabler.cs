/*
 * At puzzle start on move-based levels, turns on decoration objects whose move threshold the
 * remaining moves exceed, up to a cap, one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovesLeftEnabler : MonoBehaviour
{
    [Serializable]
    public class MoveUnlockObject
    {
        public GameObject       disabledObject;
        public int              moveUnlockCount;
    }

    public List<MoveUnlockObject> m_UnlockObjects;

    // Leave at 0 if you DONT want to enable at all
    public int LowQualityMaxEnable;

    IEnumerator Start()
    {
        Puzzle puzzle = Puzzle.get;
        if (puzzle == null) {
            yield break;
        }
    
        PuzzleLevelData pld = puzzle.puzzleLevelData;
        if (pld == null || pld.isTimed) {
            yield break;
        }
        
        PuzzleProgressEvent pe = puzzle.progressEvent;
        if (pe == null) {
            yield break;
        }
        
        int nMaxEnable = zApplication.isLowMemoryDevice ? LowQualityMaxEnable : m_UnlockObjects.Count;

        // Uses the moves left when the goal was reached, or 10 if the round is not over. With 5
        // moves and thresholds 2, 4 and 5, only the first two are enabled.
        int movesLeft = pe.IsRoundOver ? pe.movesTimeLeftAtGoalAchieved : 10;
        
        foreach(MoveUnlockObject mo in m_UnlockObjects) {
            if (movesLeft > mo.moveUnlockCount && nMaxEnable > 0) {
                mo.disabledObject.SetActive(true);
                nMaxEnable--;
                //Let the rest of the game load up providing it's the end of the level
                yield return null;
            }
        }
    }
}
