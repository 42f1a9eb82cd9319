using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A puzzle level played as play/ joins it: title → map → a level node → the board, the finger dragging
// across the pieces' screen points; the results read from the HUD, the popups and the saved progress.
public class PuzzleTests
{
	// boot to the map, then the level node's own button; the board filled and the screen wipe gone (a test's own data
	// chained on after the start's)
	internal static Puzzle ToPuzzle(int nLevel, System.Action data = null)
	{
		FromTheStart.ToTitle();
		data?.Invoke();
		if (nLevel > 1)
		{
			Game.Get.progressTracking.SetLevelResult(nLevel - 2, 500, 1, true);
			// a returning player: the map's scratchers tutorial (after two levels) was seen before
			zCurrentUser.instance.setBool("HasSeenScratchersFTUE", true, UserDataStore.LocalAndServer);
		}
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Object.FindObjectsOfType<MapNode>().First(n => n.name == nLevel.ToString()).m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		return Puzzle.get;
	}

	// a button's click and the frames the start runs after it
	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	static string Label(string sName)
	{
		return Object.FindObjectsOfType<UILabel>().Where(l => l.name == sName).Select(l => l.text).LastOrDefault();
	}

	// three pieces of one kind in a row of neighbours, as the board's own blocks find them (from one touching something;
	// plain: of no special pieces)
	static List<PuzzlePiece> Chain(Puzzle oPuzzle, System.Func<PuzzlePiece, bool> bTouching = null, bool bPlain = false)
	{
		foreach (HashSet<PuzzlePiece> blockAll in oPuzzle.contiguousBlocks.blocks.Where(b => b.Count >= 3 && (bTouching == null || b.Any(bTouching))))
		{
			HashSet<PuzzlePiece> block = new HashSet<PuzzlePiece>(blockAll.Where(pp => !bPlain || pp.GetComponentInChildren<PuzzlePieceMod>() == null && pp.IsMatchingType));
			if (block.Count == 0)
			{
				continue;
			}
			List<PuzzlePiece> chain = new List<PuzzlePiece> { bTouching == null ? block.First() : block.First(bTouching) };
			while (chain.Count < 3)
			{
				PuzzlePiece ppNext = block.FirstOrDefault(pp => !chain.Contains(pp) && pp.coordinates.IsAdjacent(chain.Last().coordinates));
				if (ppNext == null)
				{
					break;
				}
				chain.Add(ppNext);
			}
			if (chain.Count == 3)
			{
				return chain;
			}
		}
		return new List<PuzzlePiece>();
	}

	// the pieces a tutorial step leaves lit, in a row of neighbours from the one it lets the finger start on
	internal static List<PuzzlePiece> Lit(Puzzle oPuzzle)
	{
		List<PuzzlePiece> lit = oPuzzle.inViewPieces.Where(pp => !pp.boardSpot.darken.activeSelf).ToList();
		return Path(new List<PuzzlePiece> { lit.Single(pp => !pp.disableSelection) }, lit);
	}

	static List<PuzzlePiece> Path(List<PuzzlePiece> path, List<PuzzlePiece> pieces)
	{
		if (path.Count == pieces.Count)
		{
			return path;
		}
		foreach (PuzzlePiece pp in pieces.Where(pp => !path.Contains(pp) && pp.coordinates.IsAdjacent(path.Last().coordinates)))
		{
			List<PuzzlePiece> longer = Path(path.Concat(new[] { pp }).ToList(), pieces);
			if (longer != null)
			{
				return longer;
			}
		}
		return null;
	}

	// the finger through the pieces' screen points, as the camera projects them
	internal static void Drag(List<PuzzlePiece> pieces)
	{
		foreach (PuzzlePiece pp in pieces)
		{
			Input.SimulateTouch(Camera.main.WorldToScreenPoint(pp.transform.position));
			EngineLoop.RunFrames(2);
		}
		Input.SimulateRelease();
	}

	// a chain dragged, and the frames until the move is counted and the board settles
	internal static void Move(Puzzle oPuzzle, List<PuzzlePiece> chain = null)
	{
		int nMovesLeft = oPuzzle.movesEvent.movesLeft;
		Drag(chain ?? Chain(oPuzzle));
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft != nMovesLeft, 600), "no move used");
		EngineLoop.RunFrames(300);
	}

	[Fact]
	public void ALevelStartsWithItsBoardMovesAndGoal()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2);

		Assert.Equal(1, Game.Get.selectedLevelIndex);
		Assert.All(oPuzzle.inViewPieces, pp => Assert.StartsWith("P", pp.name));
		Assert.Equal("3", Label("Moves"));
		Assert.Equal("0", Label("Score"));
		Assert.Equal("200", Label("GoalLabel"));
		Assert.Equal(3, oPuzzle.movesEvent.movesLeft);
		ParseServer.Stop();
	}

	[Fact]
	public void AChainScoresAndUsesAMove()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2);
		List<PuzzlePiece> chain = Chain(oPuzzle, null, true);
		Assert.True(chain.Count == 3, "no chain on the board");

		Move(oPuzzle, chain);
		Assert.Equal("2", Label("Moves"));
		Assert.Equal("60", Label("Score"));
		Assert.Equal(16, oPuzzle.inViewPieces.Count);
		Assert.All(chain, pp => Assert.True(pp == null || pp.IsDying, "a chain piece is still on the board"));
		ParseServer.Stop();
	}

	[Fact]
	public void AWonRoundSavesItsStarsAndUnlocksTheNextLevel()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(1);
		Drag(Lit(oPuzzle));
		EngineLoop.RunFrames(300);
		while (oPuzzle.progressEvent.score < 100)
		{
			Move(oPuzzle);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no round over popup");
		EngineLoop.RunFrames(300);
		Assert.Equal(UIPrePostFailCommon.eMode.success, Object.FindObjectOfType<UIPrePostGame>().mode);
		Assert.Equal(oPuzzle.progressEvent.score.ToString("N0"), Label("Score"));
		int nStars = new[] { 100, 200, 300 }.Count(n => oPuzzle.progressEvent.score >= n);

		Scenes.Click("next");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Assert.Equal(nStars, Game.Get.progressTracking.GetLevel(0).stars);
		Assert.Equal(nStars, Object.FindObjectsOfType<MapNode>().First(n => n.name == "1").m_Stars.Count(s => s.activeSelf));
		Assert.False(Object.FindObjectsOfType<MapNode>().First(n => n.name == "2").m_Lock.activeSelf);
		ParseServer.Stop();
	}

	[Fact]
	public void OutOfMovesOffersMoreMovesAndQuittingCostsALife()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2);
		int nLives = Game.Get.progressTracking.life.lives;
		for (int i = 0; i < 3; i++)
		{
			Move(oPuzzle);
		}
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIOutOfMoves>() != null, 1200), "no out of moves popup");
		EngineLoop.RunFrames(30);
		Assert.Equal("+5", Label("Quantity"));

		Scenes.Click("OutOfMovesQuit");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no fail popup");
		EngineLoop.RunFrames(60);
		Assert.Equal(UIPrePostFailCommon.eMode.fail, Object.FindObjectOfType<UIPrePostGame>().mode);
		Assert.Equal(nLives - 1, Game.Get.progressTracking.life.lives);
		Assert.Equal((nLives - 1).ToString(), Label("Lives"));
		Assert.Equal(0, Game.Get.progressTracking.GetLevel(1).stars);
		ParseServer.Stop();
	}

	[Fact]
	public void PauseResumesRetriesAndQuitsToTheMap()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2);
		Click("pause");
		Assert.True(UIGlobal.instance.isModalDialogActive());
		Click("pause resume");
		Assert.False(UIGlobal.instance.isModalDialogActive());
		Move(oPuzzle);

		Click("pause");
		Click("pause retry");
		Click("quit confirm");
		EngineLoop.RunFrames(300);
		Assert.Equal("3", Label("Moves"));
		Assert.Equal(UIPrePostFailCommon.eMode.pregame, Object.FindObjectOfType<UIPrePostGame>().mode);
		Click("play");
		EngineLoop.RunFrames(300);

		Click("pause");
		Click("pause quit");
		Click("quit confirm");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	[Fact]
	public void TheFirstLevelsTutorialWaitsForTheMoveItShows()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(1);
		Assert.Equal("#FTUE_Match3", Label("Instruction"));
		List<PuzzlePiece> lit = Lit(oPuzzle);
		Assert.True(lit.Count >= 3, "no lit chain");

		// the same chain from its other end, not as the tutorial shows it: nothing changes
		Drag(Enumerable.Reverse(lit).ToList());
		EngineLoop.RunFrames(200);
		Assert.Equal(10, oPuzzle.movesEvent.movesLeft);

		Drag(lit);
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft == 9, 600), "the shown move was not made");
		EngineLoop.RunFrames(300);
		Assert.Null(Object.FindObjectOfType<UITutorialDialog>());
		Assert.All(oPuzzle.inViewPieces, pp => Assert.False(pp.boardSpot.darken.activeSelf));
		ParseServer.Stop();
	}

	// the first level's score x3 add-on: a piece carrying it scores three times its share of the chain (its score
	// times its place in the chain)
	[Fact]
	public void AScoreX3PieceInAClearedChainTriplesItsShare()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(1);
		List<PuzzlePiece> lit = Lit(oPuzzle);
		int[] aMultipliers = lit.Select(pp => pp.scoreMultiplier).ToArray();
		Assert.Contains(3, aMultipliers);

		Drag(lit);
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft == 9, 600), "no move used");
		EngineLoop.RunFrames(300);
		Assert.Equal(Enumerable.Range(0, lit.Count).Sum(i => 10 * aMultipliers[i] * (i + 1)), oPuzzle.progressEvent.score);
		ParseServer.Stop();
	}

	// the first level's blocked spot: a chain cleared beside it breaks the block, and a piece falls in its place
	[Fact]
	public void AChainClearedBesideABlockBreaksIt()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(1);
		BoardSpot bsBlocked = oPuzzle.board.Single(bs => bs != null && bs.m_Block > 0);
		Assert.Null(bsBlocked.puzzlePiece);
		Drag(Lit(oPuzzle));
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft == 9, 600), "no move used");
		EngineLoop.RunFrames(300);
		Assert.Equal(1, bsBlocked.m_Block);

		Move(oPuzzle, Chain(oPuzzle, pp => pp.coordinates.IsSides(bsBlocked.coordinates)));
		Assert.Equal(0, bsBlocked.m_Block);
		Assert.NotNull(bsBlocked.puzzlePiece);
		Assert.Equal(16, oPuzzle.inViewPieces.Count);
		ParseServer.Stop();
	}

	// the third level's chain booster between two pieces of its kind: cleared in their chain, it sets off its line
	// (up and down) and every piece in its column goes too
	[Fact]
	public void AChainBoosterInAClearedChainClearsItsLine()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(3);
		PuzzlePiece ppBooster = oPuzzle.inViewPieces.Single(pp => pp.GetComponentInChildren<ChainBooster>() != null);
		List<PuzzlePiece> column = oPuzzle.inViewPieces.Where(pp => pp.coordinates.col == ppBooster.coordinates.col && pp != ppBooster).ToList();
		List<PuzzlePiece> chain = new[] { -1, 0, 1 }.Select(n => oPuzzle.GetPiece(ppBooster.coordinates + new CRPair(n, 0))).ToList();

		Move(oPuzzle, chain);
		Assert.All(chain.Concat(column), pp => Assert.True(pp == null || pp.IsDying, "a piece of the chain or the line is still on the board"));
		// the chain scores 60; the booster's line scores its logic's 100 a spot: its own spot and the three others of its column
		Assert.Equal(60 + 100 * (column.Count + 1), oPuzzle.progressEvent.score);
		Assert.Equal(16, oPuzzle.inViewPieces.Count);
		ParseServer.Stop();
	}

	// the third level's grease and jello bombs count down the moves on their labels; when the grease bomb's run out
	// its spot and its sides burn (their pieces go and the spots are blocked while they burn); when the jello bomb's
	// run out it goes and puts the pieces around it in jello
	[Fact]
	public void GreaseAndJelloBombsGoOffWhenTheirMovesRunOut()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(3);
		PuzzlePiece ppGrease = oPuzzle.inViewPieces.Single(pp => pp.GetComponentInChildren<GreaseBomb>() != null);
		UILabel oNumber = ppGrease.GetComponentInChildren<GreaseBomb>().m_NumberLabel;
		Assert.Equal("2", oNumber.text);
		PuzzlePiece ppJelloBomb = oPuzzle.inViewPieces.Single(pp => pp.GetComponentInChildren<JelloBomb>() != null);
		CRPair crJelloBomb = ppJelloBomb.coordinates;
		UILabel oCountdown = ppJelloBomb.GetComponentInChildren<JelloBomb>().m_CountdownLabel;
		Assert.Equal("2", oCountdown.text);

		Move(oPuzzle, Chain(oPuzzle, null, true));
		Assert.Equal("1", oNumber.text);
		Assert.Equal("1", oCountdown.text);
		Assert.DoesNotContain(oPuzzle.board, bs => bs != null && bs.isBurning);

		Move(oPuzzle, Chain(oPuzzle, null, true));
		BoardSpot bsGrease = oPuzzle.GetBoardSpot(new CRPair(3, 3));
		List<BoardSpot> burning = oPuzzle.board.Where(bs => bs != null && bs.isBurning).ToList();
		Assert.True(new HashSet<BoardSpot>(burning).SetEquals(oPuzzle.BoardSpotsSidesIV(bsGrease.coordinates).Concat(new[] { bsGrease })), "burning: " + string.Join(" ", burning.Select(bs => bs.coordinates)));
		Assert.All(burning, bs => Assert.True(bs.blocked && bs.puzzlePiece == null));

		// the jello bomb in the other corner counted down the same two moves: it is gone and the pieces around its spot are in jello
		Assert.True(ppJelloBomb == null, "the jello bomb is still on the board");
		Assert.All(oPuzzle.BoardSpotsAdjacentIV(crJelloBomb), bs => Assert.NotNull(bs.puzzlePiece.GetComponentInChildren<Jello>()));
		ParseServer.Stop();
	}

	// the third level's piece bomb beside two of its kind: cleared in their chain, it zaps every other piece of its
	// kind on the board and they go too
	[Fact]
	public void APieceBombInAClearedChainClearsEveryPieceOfItsKind()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(3);
		PuzzlePiece ppBomb = oPuzzle.inViewPieces.Single(pp => pp.GetComponentInChildren<PieceBomb>() != null);
		List<PuzzlePiece> chain = new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(ppBomb.coordinates + new CRPair(n, 0))).ToList();
		List<PuzzlePiece> kind = oPuzzle.inViewPieces.Where(pp => pp.prefab == ppBomb.prefab && !chain.Contains(pp)).ToList();
		Assert.NotEmpty(kind);

		Move(oPuzzle, chain);
		Assert.All(chain.Concat(kind), pp => Assert.True(pp == null || pp.IsDying, "a piece of the bomb's kind is still on the board"));
		Assert.Equal(16, oPuzzle.inViewPieces.Count);
		ParseServer.Stop();
	}

	// the fourth level's ice block over the two left spots of the top row: a chain cleared beside it hits it, and
	// one hit breaks it and frees its spots (three of a kind in the row below it); after the move the conveyor belt
	// along the bottom row runs (fast, then slow again) and carries its pieces one spot right, the last round to the first
	[Fact]
	public void AChainClearedBesideAnIceBlockBreaksItAndTheBeltMovesOn()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(4);
		IceBlock oIce = Object.FindObjectOfType<IceBlock>();
		BoardSpot bsIce = oPuzzle.GetBoardSpot(new CRPair(0, 0));
		Assert.True(bsIce.isInIceBlock && oPuzzle.GetBoardSpot(new CRPair(1, 0)).isInIceBlock, "the top left spots are not in ice");
		Assert.Equal("1", oIce.m_HitsLabel.text);

		List<PuzzlePiece> belt = Enumerable.Range(0, 4).Select(n => oPuzzle.GetPiece(new CRPair(n, 3))).ToList();
		ConveyorBelt oBelt = Object.FindObjectOfType<ConveyorBelt>();
		Assert.True(oBelt.scrollingElement.enabled, "the belt is not running");

		Move(oPuzzle, new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 1))).ToList());
		Assert.True(oIce.destroyed, "the ice block is not broken");
		Assert.False(bsIce.isInIceBlock || oPuzzle.GetBoardSpot(new CRPair(1, 0)).isInIceBlock, "a spot is still in ice");
		Assert.Equal(Enumerable.Range(0, 4).Select(n => new CRPair((n + 1) % 4, 3)), belt.Select(pp => pp.coordinates));
		Assert.Equal(-2f, oBelt.scrollingElement.scrollSpeedx);
		ParseServer.Stop();
	}

	// the fifth level's key of lock group "a" dragged through a piece onto a piece locked in that group: the key goes
	// and the lock comes off the piece, which stays
	[Fact]
	public void AKeyDraggedOntoItsLockUnlocksIt()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(5);
		PuzzlePiece ppKey = oPuzzle.GetPiece(new CRPair(0, 0));
		PuzzlePiece ppLocked = oPuzzle.GetPiece(new CRPair(2, 0));
		Assert.True(ppKey.IsDraggableKey && ppLocked.IsDragTargetLock, "no key and lock");

		Move(oPuzzle, new List<PuzzlePiece> { ppKey, oPuzzle.GetPiece(new CRPair(1, 0)), ppLocked });
		Assert.True(ppKey == null || ppKey.IsDying, "the key is still on the board");
		Assert.False(ppLocked.IsDragTargetLock, "the piece is still locked");
		Assert.Same(ppLocked, oPuzzle.GetPiece(new CRPair(2, 0)));
		ParseServer.Stop();
	}

	// the sixth level's to-go box with three hits to go, at the end of a chain of three of its kind: the chain's three
	// hits fill it, it stays on the board and turns into a piece bomb
	[Fact]
	public void AToGoBoxFilledByAChainTurnsIntoAPieceBomb()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(6);
		PuzzlePiece ppBox = oPuzzle.GetPiece(new CRPair(2, 0));
		Assert.True(ppBox.IsToGoBox && ppBox.m_ToGoBoxRemainingHits == 3, "no to-go box");
		Assert.Equal("3", ppBox.GetComponentInChildren<ToGoBox>().m_HitCountLabel.text);

		Move(oPuzzle, new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 0))).ToList());
		Assert.False(ppBox == null || ppBox.IsDying, "the to-go box left the board");
		Assert.False(ppBox.IsToGoBox, "the piece is still a to-go box");
		Assert.True(ppBox.IsPieceBomb, "the to-go box did not turn into a piece bomb");
		ParseServer.Stop();
	}

	// the third level's piece bomb's boiling pot: it boils (its selected animation and effect) while its piece is
	// selected, and goes back to idle when the selection is let go
	[Fact]
	public void ABoilingPotBoilsWhileItsPieceIsSelected()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(3);
		BoilingPot oPot = Object.FindObjectOfType<BoilingPot>();
		PuzzlePiece ppBomb = oPot.GetComponentInParent<PuzzlePiece>();
		Animation oAnim = oPot.GetComponent<Animation>();

		Input.SimulateTouch(Camera.main.WorldToScreenPoint(ppBomb.transform.position));
		EngineLoop.RunFrames(10);
		Assert.True(oAnim.IsPlaying("Boil") && oPot.fxActive.activeSelf && !oPot.fxIdle.activeSelf, "the pot is not boiling");
		Input.SimulateRelease();
		EngineLoop.RunFrames(60);
		Assert.True(oAnim.IsPlaying("Idle") && oPot.fxIdle.activeSelf && !oPot.fxActive.activeSelf, "the pot is not idle");
		ParseServer.Stop();
	}

	#region The third chapter's pieces: quick fail bombs, jelly and a goal of collectibles

	// the eighth level's two quick fail bombs count down the moves on their labels, three to go: the one cleared in a
	// chain (it matches any piece) goes with it and counts no more; when the other's run out the game offers to defuse
	// it, and turned down it goes off and the round fails, a life lost
	[Fact]
	public void AQuickFailBombClearedInAChainIsDefusedAndTheOtherFailsTheRound()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(8);
		int nLives = Game.Get.progressTracking.life.lives;
		PuzzlePiece ppCleared = oPuzzle.GetPiece(new CRPair(0, 0));
		QuickFailBomb oOther = oPuzzle.GetPiece(new CRPair(3, 3)).GetComponent<QuickFailBomb>();
		Assert.True(ppCleared.GetComponent<QuickFailBomb>() != null && oOther != null, "no quick fail bombs");
		Assert.Equal("3", oOther.m_CountdownLabel.text);

		List<PuzzlePiece> chain = (from a in oPuzzle.inViewPieces where a.IsMatchingType && a.coordinates.IsAdjacent(ppCleared.coordinates)
			from b in oPuzzle.inViewPieces where b != a && b.IsMatchingType && b.prefab == a.prefab && b.coordinates.IsAdjacent(a.coordinates)
			select new List<PuzzlePiece> { ppCleared, a, b }).First();
		Move(oPuzzle, chain);
		Assert.True(ppCleared == null || ppCleared.IsDying, "the cleared bomb is still on the board");
		Assert.Equal("2", oOther.m_CountdownLabel.text);
		Move(oPuzzle, Chain(oPuzzle, null, true));
		Assert.Equal("1", oOther.m_CountdownLabel.text);
		Assert.Null(Object.FindObjectOfType<UIQuickFailBombDefusePurchase>());

		Move(oPuzzle, Chain(oPuzzle, null, true));
		Assert.Equal("0", oOther.m_CountdownLabel.text);
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIQuickFailBombDefusePurchase>() != null, 600), "no defuse offer");
		EngineLoop.RunFrames(30);
		Scenes.Click("QuickFailBombExtendPurchaseDenied");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no fail popup");
		EngineLoop.RunFrames(60);
		Assert.True(oPuzzle.m_bQuickFailBombDetonated, "the bomb did not go off");
		Assert.False(oOther.m_QuickFailPiece.activeSelf);
		Assert.Equal(UIPrePostFailCommon.eMode.fail, Object.FindObjectOfType<UIPrePostGame>().mode);
		Assert.Equal(nLives - 1, Game.Get.progressTracking.life.lives);
		ParseServer.Stop();
	}

	// the seventh level's goal is its six jellies, under three of a kind in its top and bottom rows: the top row's chain
	// clears the jelly from its spots only, and the HUD shows the count collected of the six; the sixth wins the round
	// and passes the level
	[Fact]
	public void ACollectibleGoalShowsOnTheHudAndReachingItWins()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(7);
		List<BoardSpot> top = new[] { 0, 1, 2 }.Select(n => oPuzzle.GetBoardSpot(new CRPair(n, 0))).ToList();
		List<BoardSpot> bottom = new[] { 0, 1, 2 }.Select(n => oPuzzle.GetBoardSpot(new CRPair(n, 3))).ToList();
		Assert.All(top.Concat(bottom), bs => Assert.Equal(1, bs.m_Jelly));
		Assert.Equal("0/6", Label("Collected"));
		Move(oPuzzle, top.Select(bs => bs.puzzlePiece).ToList());
		Assert.All(top, bs => Assert.Equal(0, bs.m_Jelly));
		Assert.All(bottom, bs => Assert.Equal(1, bs.m_Jelly));
		Assert.Equal(3, oPuzzle.puzzleLevelData.collectibleManager.collectibles.Single().collected);
		Assert.Equal("3/6", Label("Collected"));
		Assert.Null(Object.FindObjectOfType<UIPrePostGame>());

		Drag(new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 3))).ToList());
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 1200), "no round over popup");
		EngineLoop.RunFrames(300);
		Assert.Equal("6/6", Label("Collected"));
		Assert.Equal(UIPrePostFailCommon.eMode.success, Object.FindObjectOfType<UIPrePostGame>().mode);
		Assert.True(Game.Get.progressTracking.GetLevel(6).mainPassed, "the level is not passed");
		ParseServer.Stop();
	}

	#endregion

	// the ninth level's board of eight rows under a view of four starts on its lower half; its chain over the jelly
	// of the bottom row leaves no jelly in view, and the view scrolls up to the half with the jelly left
	[Fact]
	public void AScrollingBoardScrollsUpWhenItsLowerJellyIsCleared()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(9);
		PuzzleView oView = oPuzzle.puzzleView;
		Assert.True(oView.isScrollableY && !oView.isScrollableX, "the board does not scroll up and down");
		Assert.Equal(new[] { 4, 7 }, new[] { oView.crbActive.min.row, oView.crbActive.max.row });
		Assert.True(oPuzzle.GetBoardSpot(new CRPair(0, 0)).isScrollClipped, "the top corner is in view");
		Vector3 vBoard = oPuzzle.transform.localPosition;

		Move(oPuzzle, new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 7))).ToList());
		Assert.Equal(new[] { 0, 3 }, new[] { oView.crbActive.min.row, oView.crbActive.max.row });
		Assert.False(oPuzzle.GetBoardSpot(new CRPair(0, 0)).isScrollClipped, "the top corner is not in view");
		Assert.True(oPuzzle.transform.localPosition.y < vBoard.y, "the board did not move down");
		Assert.All(oPuzzle.board.Where(bs => oView.crbActive.InRange(bs.coordinates)), bs => Assert.NotNull(bs.puzzlePiece));
		Assert.Equal(3, oPuzzle.puzzleLevelData.collectibleManager.collectibles[0].collected);
		ParseServer.Stop();
	}

	// won with moves left, the game's remaining-moves bonus turns them into doggy bags on pieces (one a move, not just
	// the first), which go off at the round's end: the score goes up, and the stars saved are those of the score with the bonus
	[Fact]
	public void AWinWithMovesLeftTurnsThemIntoDoggyBagsThatScore()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(9);
		Move(oPuzzle, new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 7))).ToList());
		BoardSpot bsJelly = oPuzzle.GetBoardSpot(new CRPair(0, 0));
		do
		{
			List<PuzzlePiece> chain = Chain(oPuzzle, pp => pp.coordinates == bsJelly.coordinates);
			int nMovesLeft = oPuzzle.movesEvent.movesLeft;
			Drag(chain.Count == 3 ? chain : Chain(oPuzzle));
			Assert.True(EngineLoop.RunUntil(() => oPuzzle.movesEvent.movesLeft < nMovesLeft, 600), "no move used");
			EngineLoop.RunUntil(() => bsJelly.m_Jelly == 0, 300);
		}
		while (bsJelly.m_Jelly > 0);
		int nMovesWon = oPuzzle.movesEvent.movesLeft;
		Assert.True(EngineLoop.RunUntil(() => oPuzzle.inViewPieces.Any(pp => pp.IsEndRoundTrigger), 1200), "no doggy bag");
		int nScore = oPuzzle.progressEvent.score;
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 3000), "no round over popup");
		EngineLoop.RunFrames(600);
		Assert.True(oPuzzle.progressEvent.score > nScore, "the doggy bags scored nothing: " + nScore);
		Assert.True(oPuzzle.movesEvent.movesLeft < nMovesWon - 1, "one move of " + nMovesWon + " became a doggy bag");
		Assert.Equal(oPuzzle.progressEvent.score.ToString("N0"), Label("Score"));
		int nStars = Game.Get.progressTracking.GetLevel(8).stars;
		Assert.Equal(new[] { 100, 500, 1000 }.Count(n => oPuzzle.progressEvent.score >= n), nStars);
		Assert.True((int)Game.Get.selected.CalcStarLevel(nScore) < nStars, "the doggy bags earned no star");
		ParseServer.Stop();
	}

	// the chain rules: after a piece, only a piece of its kind among the eight around it may follow (diagonals too,
	// no gaps); the finger going back onto the piece before drops the last one, a chain let go short of three
	// is no move, and a tap (down and up within one frame) leaves no piece selected
	[Fact]
	public void AChainFollowsOnlyNeighboursOfItsKindAndBacksOut()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2);
		SelectionListEvent selection = oPuzzle.selectedList;
		PuzzlePiece ppFirst = oPuzzle.inViewPieces.First(pp => oPuzzle.inViewPieces.Any(ppOther => ppOther.prefab == pp.prefab
			&& System.Math.Abs(ppOther.coordinates.col - pp.coordinates.col) == 1 && System.Math.Abs(ppOther.coordinates.row - pp.coordinates.row) == 1));
		selection.Add(ppFirst);
		Assert.All(oPuzzle.inViewPieces.Where(pp => pp != ppFirst), pp => Assert.Equal(pp.prefab == ppFirst.prefab
			&& System.Math.Abs(pp.coordinates.col - ppFirst.coordinates.col) <= 1 && System.Math.Abs(pp.coordinates.row - ppFirst.coordinates.row) <= 1, selection.isSelectable(pp)));
		selection.Clear();

		List<PuzzlePiece> chain = Chain(oPuzzle);
		Input.SimulateTouch(Camera.main.WorldToScreenPoint(chain[0].transform.position));
		Input.SimulateRelease();
		EngineLoop.RunFrames(30);
		Assert.Empty(selection.pieces);
		foreach (PuzzlePiece pp in chain.Concat(new[] { chain[1] }))
		{
			Input.SimulateTouch(Camera.main.WorldToScreenPoint(pp.transform.position));
			EngineLoop.RunFrames(2);
		}
		Assert.Equal(chain.Take(2), selection.pieces);
		Input.SimulateRelease();
		EngineLoop.RunFrames(200);
		Assert.Equal(3, oPuzzle.movesEvent.movesLeft);
		Assert.All(chain, pp => Assert.False(pp.IsDying));
		ParseServer.Stop();
	}

	// the star rule: a score earns a star from its threshold on (the second level's 200, 400, 600), not a point before
	[Fact]
	public void AScoreEarnsEachStarFromItsThresholdOn()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToPuzzle(2);
		LevelInfo oLevel = Game.Get.selected;
		Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3 }, new[] { 0, 199, 200, 399, 400, 599, 600, 5000 }.Select(n => (int)oLevel.CalcStarLevel(n)));
		ParseServer.Stop();
	}

	// the long-chain bonus (its length lowered to four, its pieces two, on a second level of one kind): a chain of three
	// scores its pieces 10, 20, 30 on their pops and clears no more; a chain of four then hits two more pieces two or
	// three spots from its last one, each popping its own 10
	[Fact]
	public void AChainOfTheBonusLengthHitsMorePiecesAndOneShorterDoesNot()
	{
		if (FreshStart.Elsewhere(this)) return;
		Puzzle oPuzzle = ToPuzzle(2, () =>
		{
			EngineLoop.AddToResource<PuzzleLevel>("PuzzleSets/Chapter1/Puzzles/Puzzle_02", oLevel => oLevel.m_Map = new[] { "D D D D", "D D D D", "D D D D", "D D D D" });
			EngineLoop.AddToResource<PuzzleLevelGameRes>("PuzzleLevelGameRes", oRes =>
			{
				oRes.m_LongChainBonus.m_MinChain = 4;
				oRes.m_LongChainBonus.m_MinPieces = 2;
				oRes.m_LongChainBonus.m_Effect = Scenes.Obj("LongChainFX");
			});
		});
		System.Func<string[]> pops = () => Object.FindObjectsOfType<UIScorePop>().Select(p => p.m_ScoreLabel.text).ToArray();
		List<PuzzlePiece> others = oPuzzle.inViewPieces.Where(pp => pp.coordinates.row > 0).ToList();
		Move(oPuzzle, new[] { 0, 1, 2 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 0))).ToList());
		Assert.Equal(60, oPuzzle.progressEvent.score);
		Assert.Equal(new[] { "10", "20", "30" }, pops());
		Assert.All(others, pp => Assert.False(pp == null || pp.IsDying));

		List<PuzzlePiece> chain = new[] { 0, 1, 2, 3 }.Select(n => oPuzzle.GetPiece(new CRPair(n, 3))).ToList();
		List<PuzzlePiece> near = oPuzzle.inViewPieces.Where(pp => !chain.Contains(pp) && (pp.coordinates - new CRPair(3, 3)).length2 >= 4 && (pp.coordinates - new CRPair(3, 3)).length2 <= 9).ToList();
		others = oPuzzle.inViewPieces.Where(pp => !chain.Contains(pp) && !near.Contains(pp)).ToList();
		Move(oPuzzle, chain);
		Assert.Equal(60 + 100 + 2 * 10, oPuzzle.progressEvent.score);
		Assert.Equal(new[] { "10", "20", "30", "10", "20", "30", "40", "10", "10" }, pops());
		Assert.Equal(2, near.Count(pp => pp == null || pp.IsDying));
		Assert.All(others, pp => Assert.False(pp == null || pp.IsDying));
		ParseServer.Stop();
	}
}
