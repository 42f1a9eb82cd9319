using System;
using System.Collections.Generic;
using UnityEngine;

// The player's progress: the levels reached, with their best score and stars, and the lives.
// Kept in the current user's data (this device and the server); a finished puzzle round updates it.
public class ProgressTracking
{
	private const string HIGH_SCORES_KEY = "HighScorePerLevel";
	private const string STARS_KEY = "StarCountPerLevel";

	public class Level
	{
		private LevelInfo m_LevelInfo;

		public Level(int nLevelIndex)
		{
			index = nLevelIndex;
		}

		public int index { get; private set; }
		public int highScore { get; set; }
		public int stars { get; set; }

		public bool mainPassed
		{
			get { return index <= zFriendFlixUser.lastCompletedLevelIndex; }
		}

		public int questsRequired
		{
			get { return levelInfo.quests; }
		}

		public LevelInfo levelInfo
		{
			get
			{
				if (m_LevelInfo == null)
				{
					m_LevelInfo = new LevelInfo(index);
				}
				return m_LevelInfo;
			}
		}
	}

	// Lives come back one at a time, AddLifeMinutes apart, up to the most the player's outfits allow.
	public class Life
	{
		private const string LIVES_KEY = "Lives";
		private const string NEXT_LIFE_KEY = "LivesRefreshDate";

		public int lives
		{
			get
			{
				Refill();
				return LocalSaveData.getInt(LIVES_KEY, zFriendFlixUser.MaxLives);
			}
		}

		public bool maxed
		{
			get { return lives >= zFriendFlixUser.MaxLives; }
		}

		public bool outOfLives
		{
			get { return lives <= 0 && !isGoldenHeart; }
		}

		public bool isGoldenHeart
		{
			get { return zFriendFlixUser.isGoldenHeartActive(zCurrentUser.instance); }
		}

		// when the lives will be full again
		public DateTime DateTimeFullUTC
		{
			get
			{
				int nMissing = zFriendFlixUser.MaxLives - lives;
				if (nMissing <= 0)
				{
					return DateTime.UtcNow;
				}
				return nextLifeUTC.AddMinutes((nMissing - 1) * minutesPerLife);
			}
		}

		public bool hasTimerStarted(out DateTime oNextLifeUTC)
		{
			oNextLifeUTC = nextLifeUTC;
			return !maxed;
		}

		public void SetCount(int nLives)
		{
			int nMax = zFriendFlixUser.MaxLives;
			if (nLives < nMax && lives >= nMax)
			{
				LocalSaveData.setDate(NEXT_LIFE_KEY, DateTime.UtcNow.AddMinutes(minutesPerLife), "o");
			}
			LocalSaveData.setInt(LIVES_KEY, Mathf.Max(0, nLives));
			LocalSaveData.save();
			ZEventSystem.Raise(new LivesUpdatedEvent());
		}

		public void SetMaxed()
		{
			SetCount(Mathf.Max(lives, zFriendFlixUser.MaxLives));
		}

		public void GiftedLife(int nLives = 1)
		{
			SetCount(Mathf.Min(lives + nLives, Mathf.Max(lives, zFriendFlixUser.MaxLives)));
		}

		public void BuyLives()
		{
			SetMaxed();
		}

		private static float minutesPerLife
		{
			get { return Config.getValue<float>(Config.Keys.AddLifeMinutes, 30f); }
		}

		private DateTime nextLifeUTC
		{
			get { return LocalSaveData.getDate(NEXT_LIFE_KEY, "o", DateTime.UtcNow).ToUniversalTime(); }
		}

		// adds the lives that came back since the last look
		private void Refill()
		{
			int nLives = LocalSaveData.getInt(LIVES_KEY, zFriendFlixUser.MaxLives);
			int nMax = zFriendFlixUser.MaxLives;
			DateTime oNext = nextLifeUTC;
			while (nLives < nMax && oNext <= DateTime.UtcNow)
			{
				++nLives;
				oNext = oNext.AddMinutes(minutesPerLife);
			}

			if (nLives != LocalSaveData.getInt(LIVES_KEY, nMax))
			{
				LocalSaveData.setInt(LIVES_KEY, nLives);
				LocalSaveData.setDate(NEXT_LIFE_KEY, oNext, "o");
				ZEventSystem.Raise(new LivesUpdatedEvent());
			}
		}
	}

	// the latest tracker alone records the rounds
	private static ZEventBank ms_EventBank;

	public ProgressTracking()
	{
		life = new Life();
		levelList = new List<Level>();

		zCurrentUser user = zCurrentUser.instance;
		List<int> highScores = user.getListInt(HIGH_SCORES_KEY, UserDataStore.LocalAndServer) ?? new List<int>();
		List<int> stars = user.getListInt(STARS_KEY, UserDataStore.LocalAndServer) ?? new List<int>();

		// the levels passed, and the next one unless a viral gate or the end of the levels holds it back
		bool bHeld = LocalSaveData.getBool("IsAtViralGate", false) || IsAtEndOfContent;
		int nReached = zFriendFlixUser.lastCompletedLevelIndex + (bHeld ? 0 : 1);
		for (int i = 0; i <= nReached; ++i)
		{
			Level level = GetMakeLevel(i);
			level.highScore = i < highScores.Count ? highScores[i] : 0;
			level.stars = i < stars.Count ? stars[i] : 0;
		}

		if (ms_EventBank != null)
		{
			ms_EventBank.RemoveAll();
		}
		ms_EventBank = new ZEventBank(ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent));
	}

	public static string lastPlayedLevelType { get; private set; }

	public static float hoursSinceLastPassEMA
	{
		get { return LocalSaveData.getFloat("PuzzleCompletionHoursEMA", 0f); }
	}

	public List<Level> levelList { get; private set; }

	// the player has passed the last level there is
	public bool IsAtEndOfContent
	{
		get { return LocalSaveData.getBool("ShowOutOfContent", false); }
	}

	public Life life { get; private set; }

	public Level maxLevel
	{
		get { return levelList[levelList.Count - 1]; }
	}

	// the level being played or last selected
	public Level GetLevel()
	{
		return GetLevel(Game.Get.selectedLevelIndex);
	}

	// null when the player hasn't reached the level
	public Level GetLevel(int nLevelIndex)
	{
		return (nLevelIndex >= 0 && nLevelIndex < levelList.Count) ? levelList[nLevelIndex] : null;
	}

	public Level GetMakeLevel(int nLevelIndex)
	{
		while (levelList.Count <= nLevelIndex)
		{
			levelList.Add(new Level(levelList.Count));
		}
		return levelList[nLevelIndex];
	}

	// Records a round of a level: a better score or more stars are kept, and a pass opens the next level
	// (unless bGate: the next chapter is still locked, or bLastLevel). Returns true when the level had not been passed before.
	public bool SetLevelResult(int nLevelIndex, int nScore, int nStars, bool bPassed, bool bGate = false, bool bLastLevel = false)
	{
		Level level = GetMakeLevel(nLevelIndex);
		bool bFirstPass = bPassed && !level.mainPassed;
		level.highScore = Mathf.Max(level.highScore, nScore);
		level.stars = Mathf.Max(level.stars, nStars);

		zCurrentUser user = zCurrentUser.instance;
		List<int> highScores = new List<int>();
		List<int> stars = new List<int>();
		foreach (Level l in levelList)
		{
			highScores.Add(l.highScore);
			stars.Add(l.stars);
		}
		user.setListInt(HIGH_SCORES_KEY, highScores, UserDataStore.LocalAndServer);
		user.setListInt(STARS_KEY, stars, UserDataStore.LocalAndServer);

		if (bFirstPass)
		{
			DateTime oLastPass = user.getDate("LastCompletedNewLevelDate", zFriendFlixUser.getDateFormat(), DateTime.MinValue, UserDataStore.LocalAndServer);
			if (oLastPass != DateTime.MinValue)
			{
				LocalSaveData.setEMA("PuzzleCompletionHoursEMA", (float)(DateTime.UtcNow - oLastPass.ToUniversalTime()).TotalHours);
			}
			user.setDate("LastCompletedNewLevelDate", DateTime.UtcNow, zFriendFlixUser.getDateFormat(), UserDataStore.LocalAndServer);
			user.setInt("LastCompletedLevelIndex", nLevelIndex, UserDataStore.LocalAndServer);
			LocalSaveData.setInt("FailedCurrentLevelCount", 0);
			LocalSaveData.setInt("CurrentLevelCents", 0);
			LocalSaveData.setBool("IsAtViralGate", bGate);
			LocalSaveData.setBool("ShowOutOfContent", bLastLevel);
			LocalSaveData.setInt("ShowOutOfContentLevel", nLevelIndex);
			if (!bGate && !bLastLevel)
			{
				GetMakeLevel(nLevelIndex + 1);
			}
		}
		else if (!bPassed && !level.mainPassed)
		{
			LocalSaveData.addInt("FailedCurrentLevelCount", 1);
		}

		user.save(UserDataStore.LocalAndServer);
		ZEventSystem.Raise(new ProgressUpdatedEvent());
		return bFirstPass;
	}

	// a challenge of the chapter's gate was won: enough of them unlock the next chapter
	public void QuestPassed(LevelInfo oLevelInfo)
	{
		zCurrentUser user = zCurrentUser.instance;
		int nQuests = user.addInt("NumQuestsCompleted", 1, 0, UserDataStore.LocalAndServer);
		user.setDate("LastQuestCompletedDate", DateTime.UtcNow, zFriendFlixUser.getDateFormat(), UserDataStore.LocalAndServer);
		if (nQuests >= oLevelInfo.quests)
		{
			UnlockLevelSet(oLevelInfo.levelSetIndex + 1);
		}
		user.save(UserDataStore.LocalAndServer);
	}

	public void UnlockLevelSet(int nLevelSet)
	{
		zCurrentUser user = zCurrentUser.instance;
		if (zFriendFlixUser.isLevelSetUnlocked(nLevelSet))
		{
			return;
		}

		user.setInt("UnlockedLevelSet", nLevelSet, UserDataStore.LocalAndServer);
		user.setInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
		if (LocalSaveData.getBool("IsAtViralGate", false))
		{
			LocalSaveData.setBool("IsAtViralGate", false);
			GetMakeLevel(zFriendFlixUser.lastCompletedLevelIndex + 1);
		}
		ZEventSystem.Raise(new ProgressUpdatedEvent());
	}

	public void CalcStarMetaPlatformStuff()
	{
		int nStars = 0;
		foreach (Level level in levelList)
		{
			nStars += level.stars;
			if (level.stars >= 3)
			{
				GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.ThreeStarOneLevel);
			}
		}
		GameMetaPlatform.instance.UpdateLeaderboard(GameMetaPlatform.Leaderboard.TotalStars, nStars, true);
	}

	void OnPuzzleRoundOverEvent(PuzzleRoundOverEvent e)
	{
		LevelInfo oLevelInfo = Game.Get.selected;
		PuzzleProgressEvent oProgress = e.puzzle.progressEvent;
		bool bPassed = oProgress.goalAchieved;
		bool bUnplayed;

		lastPlayedLevelType = oLevelInfo.isQuest ? "Quest" : oLevelInfo.collectibleType.ToString();

		if (oLevelInfo.isQuest)
		{
			bUnplayed = false;
			if (bPassed)
			{
				QuestPassed(oLevelInfo);
			}
		}
		else
		{
			bool bGate = oLevelInfo.hasQuests && !zFriendFlixUser.isLevelSetUnlocked(oLevelInfo.levelSetIndex + 1);
			bool bLastLevel = oLevelInfo.levelIndex >= Game.Get.puzzleLevelGame.levelCount - 1;
			bUnplayed = SetLevelResult(oLevelInfo.levelIndex, oProgress.score, (int)oProgress.starLevel, bPassed, bGate, bLastLevel);
		}

		// a lost round costs a life, unless a golden heart is on
		if (!bPassed && !life.isGoldenHeart)
		{
			life.SetCount(life.lives - 1);
		}

		ZEventSystem.Raise(new ProgressRoundOverCalculated(oLevelInfo, bPassed, bUnplayed));
	}
}
