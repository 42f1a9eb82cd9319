using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The steps that the round-over and shuffle code of the puzzle calls.
public partial class Puzzle : MonoBehaviour
{
	// Times each board spot was hit from the side by a remaining-moves bonus.
	Dictionary<BoardSpot, int> sideCounters = new Dictionary<BoardSpot, int>();

	// Moves the movable pieces in view to each other's spots until the board has a chain to play.
	IEnumerator Shuffle(PuzzleLevel.ChainBuilder.eTypes eMode)
	{
		List<PuzzlePiece> pieces = inViewPieces.Where(pp => pp.IsMovable && !pp.IsDying && pp.boardSpot != null && pp.boardSpot.moveable).ToList();
		List<CRPair> spots = pieces.Select(pp => pp.coordinates).ToList();

		for (int nTry = 0; nTry < 100 && pieces.Count > 1; nTry++)
		{
			AIUtils.Shuffle(spots);
			for (int n = 0; n < pieces.Count; n++)
			{
				pieces[n].SwapTo(spots[n]);
			}

			contiguousBlocks.Build();
			if (contiguousBlocks.blocks.Count > 0 && ChainRequirementLength(eMode) == 0)
			{
				break;
			}
		}

		foreach (PuzzlePiece pp in pieces)
		{
			pp.FlyToCR(true);
		}

		while (anyMoving)
		{
			yield return null;
		}

		contiguousBlocks.Build();
	}

	// Shows a reaction toast as a wordless FTUE step; false when another FTUE step holds the board.
	bool StartedFTUE(string sToast, bool bWaitForToasts, bool bHoldInput, float fZ)
	{
		if (activeFTUE || progressEvent.quitFail)
		{
			return false;
		}

		if (!string.IsNullOrEmpty(sToast))
		{
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.ReactionTextCreated));
		}

		if (bHoldInput)
		{
			m_FTUEWrapUpHold = HoldInput();
		}
		return true;
	}

	Guid? m_FTUEWrapUpHold;

	void EndFTUEWrapUp()
	{
		if (m_FTUEWrapUpHold.HasValue)
		{
			EnableInput(m_FTUEWrapUpHold.Value);
			m_FTUEWrapUpHold = null;
		}
	}

	// Sets off the end-of-round pieces that a remaining move left on the board.
	void HandleMovesLeftReward()
	{
		foreach (var pp in inViewPieces.Where(ivp => ivp.IsEndRoundTrigger && !ivp.IsDying).ToList())
		{
			TriggerPiece(pp);
		}
	}
}
