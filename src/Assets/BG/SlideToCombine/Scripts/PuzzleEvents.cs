/*
 * Event payloads raised through ZEventSystem during a puzzle round. PuzzleProgressEvent
 * accumulates score, star level and fail flags, and re-raises itself on each score change.
 * PuzzleTimerEvent counts played time against a limit and re-raises itself when either value
 * changes. The move, star, round-start and round-over events carry per-event data.
 */
using UnityEngine;

public class PuzzleProgressEvent : ZGameEvent
{
	public bool forceSuccess;

	private CObfuscatedInt m_Score = 0;

	public PuzzleProgressEvent()
	{
	}

	public int score
	{
		get { return m_Score; }
		private set { m_Score = value; }
	}

	public int scoreChange { get; private set; }

	public int scoreGoal
	{
		get { return Puzzle.get.puzzleLevelData.scoreGoal; }
	}

	public float starLevel { get; private set; }

	public void AdjustScore(int nAdj)
	{
		// A star event fires only when the whole-number star level rises, and only once with the
		// new level: going from 0.5 to 2.3 raises StarEarnedEvent(2) alone. scoreChange holds nAdj
		// only while listeners handle this event, then returns to 0.
		score += nAdj;
		scoreChange = nAdj;
		float starLevelNew = Game.Get.selected.CalcStarLevel(score);
		int starLevelInt = (int)starLevelNew;
		if (starLevelInt > (int)starLevel)
		{
			ZEventSystem.Raise(new StarEarnedEvent(starLevelInt));
		}
		starLevel = starLevelNew;
		ZEventSystem.Raise(this);
		scoreChange = 0;
	}

	public void AdjustScoreToHitStarLevel(int nStarLevel)
	{
		// Only ever raises the score.
		int nNewScore = Game.Get.selected.GetLowestScoreForStarLevel(nStarLevel);
		if (nNewScore > score)
		{
			AdjustScore(nNewScore - score);
		}
	}

	public bool IsRoundOver { get { return noPossibleFail || goalAchieved; } }

	public bool goalAchieved
	{
		get
		{
			// forceSuccess wins outright. Otherwise a quit or no-moves fail blocks success,
			// collectible rounds judge collectibles, and other rounds judge score.
			return (forceSuccess || !quitFail && !noPossibleFail && (Puzzle.get.puzzleLevelData.isCollectibleRound ? collectiblesAchieved : scoreAchieved));
		}
	}

	public bool collectiblesAchieved
	{
		get { return Puzzle.get.puzzleLevelData.collectibleManager.complete || forceSuccess; }
	}

	public bool scoreAchieved
	{
		get { return score >= scoreGoal; }
	}

	public bool quitFail { get; private set; }
	public void quit() { quitFail = true; }

	public bool noPossibleFail { get; private set; }
	public void NoPossibleMoves() { noPossibleFail = true; }
	public void NoPossibleFailReset() { noPossibleFail = false; }

	public int loops { get; private set; }
	public int loopedPieces { get; private set; }
	public void AddLoop(int nPieces) { loops++; loopedPieces += nPieces; }

	public int coinValueSpent { get; private set; }
	public void SpendCoinValue(int nCoinValue) { coinValueSpent += nCoinValue; }

	public int totalPurchaseCents { get; private set; }
	public void AddPurchaseCents(int nPurchaseCents)
	{
		totalPurchaseCents += nPurchaseCents;
		if (Game.Get.selectedLevelIsCurrent)			//  Only track these for the current level
		{
			LocalSaveData.addInt("CurrentLevelCents", nPurchaseCents);
		}
	}

	public int movesTimeLeftAtGoalAchieved { get; private set; }
	public void OnGoalAchieved(int nMovesTimeLeft) { movesTimeLeftAtGoalAchieved = nMovesTimeLeft; }

	public void BumpToOneStar()
	{
		// Lifts a score that is below the goal to exactly the goal.
		if (!scoreAchieved)
		{
			AdjustScore(scoreGoal - score);
		}
	}

	public string resultString
	{
		get
		{
			if (goalAchieved)
			{
				return "Pass";
			}
			else if (quitFail)
			{
				return "Fail_Quit";
			}
			else if (noPossibleFail)
			{
				return "Fail_NoPossible";
			}
			else if (!collectiblesAchieved)
			{
				return "Fail_IncompleteObjectives";
			}
			else if (!scoreAchieved)
			{
				return "Fail_NoStars";
			}
			return "Fail";
		}
	}
}

public class StarEarnedEvent : ZGameEvent
{
	public StarEarnedEvent(int nStarCount) { starCount = nStarCount; }
	public int starCount { get; private set; }
}

public class PuzzleTimerEvent : ZGameEvent
{
	public PuzzleTimerEvent(PuzzleLevel puzzleLevel)
	{
		isTimedPuzzle = puzzleLevel.isTimed;
		// timeLimit starts at 0, so this call sets it: untimed puzzles get int.MaxValue and timed
		// ones at least 1. The constructor also raises the event.
		AdjustTimeLimit(isTimedPuzzle ? Mathf.Max(1, puzzleLevel.m_TimeLimit) : int.MaxValue);
	}

	public int timePlayed { get; private set; }
	public int timeLimit { get; private set; }
	public int timeBought { get; private set; }

	public void BuyTime(int nSeconds)
	{
		timeBought++;
		// Clearing disableAdds lets bought time land even after DisableAdds.
		disableAdds = false;
		AdjustTimeLimit(nSeconds);
	}

	public void AdjustTimeLimit(int nAdj)
	{
		if (!disableAdds)
		{
			timeLimit += nAdj;
			ZEventSystem.Raise(this);
		}
	}

	public void IncTimePlayed()
	{
		if (!pause)
		{
			// PauseResume(n) swallows the next n ticks. With n 2 the counter goes to 1, then 0,
			// then -1, so only the third tick counts; with 0 the first tick counts.
			if (--pauseResumeDelay < 0)
			{
				pauseResumeDelay = 0;
				++timePlayed;
				ZEventSystem.Raise(this);
			}
		}
	}

	public void Pause() { pause = true; }

	public void PauseResume(int nResumeDelay = 0)
	{
		if (pause)
		{
			pauseResumeDelay = nResumeDelay;
			pause = false;
		}
	}

	public void DisableAdds()
	{
		disableAdds = true;
		// Setting the limit to time played makes timedOut true once unpaused and timeLeft 0. Later
		// AdjustTimeLimit calls do nothing until BuyTime.
		timeLimit = timePlayed;
	}

	public bool timedOut { get { return !pause && timePlayed >= timeLimit; } }

	public int timeLeft { get { return Mathf.Max(0, timeLimit - timePlayed); } }

	/// <summary>
	/// With the int.MaxValue limit of untimed puzzles, this stays near 0.
	/// </summary>
	public float percentComplete { get { return Mathf.Clamp01((float)timePlayed / (float)timeLimit); } }

	public bool pause { get; private set; }
	public int pauseResumeDelay { get; private set; }
	public bool disableAdds { get; private set; }
	public bool isTimedPuzzle { get; private set; }
}

public class PuzzleMoveCompleteEvent : ZGameEvent
{
	public PuzzleMoveCompleteEvent(int nChainLength, bool bQualifiedChain)
	{
		chainLength = nChainLength;
		chainQualified = bQualifiedChain;
		specialMultiplier = 1;
	}
	public int chainLength { get; private set; }
	public bool chainQualified { get; private set; }

	public int moveTotalScore { get; private set; }

	public int chainScore { get; private set; }

	public int postScore { get { return moveTotalScore - chainScore; } }

	public float specialMultiplier { get; private set; }

	public void AdjustSpecialMultiplier(float fAdjust)
	{
		// Adjustments compound: two of 0.5 give 1.5 × 1.5 = 2.25, not 2.
		specialMultiplier *= (1.0f + fAdjust);
	}

	public void SetChainScore()
	{
		// Takes a snapshot so that postScore is what is added afterwards: 300 here and 450 in
		// total give a postScore of 150.
		chainScore = moveTotalScore;
	}

	public void AddScore(int nScore)
	{
		moveTotalScore += nScore;
	}

	// The moves left at the end of a won round, each turned into a bonus piece
	public int powerupsAchieved { get; private set; }
	public int specialsAchieved { get; private set; }
	public int boostersAchieved { get; private set; }

	public void SetMovePiece(PuzzlePieceMod ppm, GlobalLogic.SpecialPieceLogic.RemainingMovesBonus tarMin, GlobalLogic.SpecialPieceLogic.RemainingMovesBonus tarMax)
	{
		specialsAchieved++;
	}

	public void ClearMovePiece()
	{
	}
}

public class PuzzleRoundOverEvent : ZGameEvent
{
	public PuzzleRoundOverEvent(Puzzle p) { puzzle = p; }

	public Puzzle puzzle { get; private set; }
}

public class PuzzleRoundStartEvent : ZGameEvent
{
	public PuzzleRoundStartEvent(PuzzleLevel pl) { puzzleLevel = pl; }

	public PuzzleLevel puzzleLevel { get; private set; }
}
