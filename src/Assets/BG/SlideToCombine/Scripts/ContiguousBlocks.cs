/*
 * Groups adjacent, mutually matching puzzle pieces into blocks that feed hints and chain-minimum
 * checks. Build clears the previous result and then pairs draggables with neighbouring drag
 * targets. It then flood-fills matching-type pieces through Find, folds draggables in when no such
 * pair was found, and falls back to multi-matching pieces through FindMM when no block exists.
 * Every candidate passes AddBlock, which drops sets contained in other blocks and tracks the
 * largest set in maxBlock. MakeHint, MakeChain, MeetsMinimums and CountAtLength read that state
 * after Build.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ContiguousBlocks
{
	private Puzzle m_Puzzle;

	public ContiguousBlocks(Puzzle puzzle)
	{
		m_Puzzle = puzzle;
		blocks = new List<HashSet<PuzzlePiece>>();
		maxBlock = new HashSet<PuzzlePiece>();
	}

	public List<HashSet<PuzzlePiece>> blocks { get; private set; }
	/// <summary>
	/// Holds the largest set given to AddBlock or UpdateMax, even one too small for blocks. It is
	/// assigned by reference, so it may be the same object as an entry of blocks.
	/// </summary>
	public HashSet<PuzzlePiece> maxBlock { get; private set; }

	public void Build()
	{
		float start = Time.realtimeSinceStartup;
		blocks.Clear();
		maxBlock.Clear();
		
		// Stays true until some draggable has an adjacent valid target; while it is true,
		// draggables are merged into the matching blocks.
		bool bFoundDraggable = true;

		foreach (PuzzlePiece draggable in m_Puzzle.draggables)
		{
			PuzzlePiece dr = draggable;
			foreach (PuzzlePiece ppAdj in m_Puzzle.PiecesAdjacentIV(dr).Where(ppa => ppa.IsValidDragTargetForDraggable(dr)))
			{
				HashSet<PuzzlePiece> cbDrag = new HashSet<PuzzlePiece>();
				cbDrag.Add(dr); cbDrag.Add(ppAdj);
				AddBlock(cbDrag, 2);
				bFoundDraggable = false;
			}
		}

		HashSet<PuzzlePiece> remaining = new HashSet<PuzzlePiece>(m_Puzzle.matchingTypes.Where(mt => mt != null));
		while (remaining.Count > 0)
		{
			PuzzlePiece pp = remaining.First();
			HashSet<PuzzlePiece> cb = Find(pp);
			// Only pieces with the seed's prefab leave the pool, so pieces of other prefabs that
			// the fill pulled in still seed their own searches.
			remaining.ExceptWith(cb.Where(cbpp => cbpp.prefab == pp.prefab));
			AddBlock(cb, m_Puzzle.selectedList.minChainDefault);

			if (bFoundDraggable)
			{
				HashSet<PuzzlePiece> cbDraggables = new HashSet<PuzzlePiece>(cb.Where(p => p.CanBeDraggedThrough()));
				if (AddDraggables(cbDraggables))
				{
					while (cbDraggables.Count >= m_Puzzle.selectedList.minChainDefault)
					{
						// A group starts from one piece and, in a single pass, gains each piece
						// adjacent to one already in it, so it follows enumeration order. The seed
						// is always removed, so cbDraggables shrinks every round and the loop
						// ends.
						HashSet<PuzzlePiece> subset = new HashSet<PuzzlePiece>(cbDraggables.Take(1));
						foreach (PuzzlePiece cbp in cbDraggables)
						{
							if (subset.FirstOrDefault(subPiece => subPiece.coordinates.IsAdjacent(cbp.coordinates)) != null)
							{
								subset.Add(cbp);
							}
						}
						cbDraggables.ExceptWith(subset);
						if (subset.Count >= m_Puzzle.selectedList.minChainDefault)
						{
							if (subset.FirstOrDefault(p => p.IsAnyDraggable))
							{
								remaining.ExceptWith(subset.Where(cbpp => cbpp.prefab == pp.prefab));
								AddBlock(subset, m_Puzzle.selectedList.minChainDefault);
							}
						}
					}
				}
			}
		}

		if (blocks.Count == 0)
		{
			HashSet<PuzzlePiece> remainingMM = new HashSet<PuzzlePiece>(m_Puzzle.multiMatchTypes);
			while (remainingMM.Count > 0)
			{
				PuzzlePiece pp = remainingMM.First();
				remainingMM.Remove(pp);
				HashSet<PuzzlePiece> cbMM = FindMM(pp);
				if (bFoundDraggable) AddDraggables(cbMM);
				remainingMM.ExceptWith(cbMM);
				AddBlock(cbMM, m_Puzzle.selectedList.minChainDefault);
			}
		}
	}

	public int CalculateAggregateBlockSize()
	{
		// Counts distinct pieces because blocks may overlap: {a,b,c} and {c,d} give 4, not 5.
		return blocks.Aggregate(new HashSet<PuzzlePiece>(), (aggr, block) => { aggr.UnionWith(block); return aggr; }).Count;
	}

	private void AddBlock(HashSet<PuzzlePiece> cb, int nMin)
	{
		// With nMin 3, adding {a,b,c} while blocks holds {a,b} replaces {a,b}. Adding {a,b} while
		// {a,b,c} exists returns early, which also skips the maxBlock update.
		if (cb.Count >= nMin)
		{
			List<HashSet<PuzzlePiece>> subsets = null;
			foreach (HashSet<PuzzlePiece> cbExisting in blocks)
			{
				if (cb.IsSubsetOf(cbExisting))
				{
					return;
				}
				if (cbExisting.IsProperSubsetOf(cb))
				{
					subsets = subsets ?? new List<HashSet<PuzzlePiece>>();
					subsets.Add(cbExisting);
				}
			}
			if (subsets != null)
			{
				foreach (HashSet<PuzzlePiece> cbSub in subsets)
				{
					blocks.Remove(cbSub);
				}
			}
			blocks.Add(cb);
		}
		if (maxBlock.Count < cb.Count) maxBlock = cb;
	}

	public void UpdateMax(PuzzlePiece pp)
	{
		HashSet<PuzzlePiece> cbFound = Find(pp);
		if (maxBlock == null || maxBlock.Count < cbFound.Count)
		{
			maxBlock = cbFound;
		}
	}

	public HashSet<PuzzlePiece> Find(PuzzlePiece pp)
	{
		return Find(pp, pp.coordinates);
	}

	public HashSet<PuzzlePiece> Find(PuzzlePiece pp, CRPair cr)
	{
		HashSet<PuzzlePiece> cb = new HashSet<PuzzlePiece>();
		cb.Add(pp);
		// The chain flag starts as the seed's SPL flag, turns on once any added piece has it, and
		// feeds every later IsMatching test. If only a neighbour turned it on, the fill restarts
		// with the flag already set, so earlier neighbours get the same test.
		bool bChainMod = pp.IsSelectableWithSPL;
		rcCBAdd(pp, cr, cb, ref bChainMod);
		if (bChainMod && !pp.IsSelectableWithSPL)
		{
			cb.Clear(); cb.Add(pp);
			rcCBAdd(pp, cr, cb, ref bChainMod);
		}
		return cb;
	}

	private void rcCBAdd(PuzzlePiece pp, CRPair cr, HashSet<PuzzlePiece> cb, ref bool bChainMod)
	{
		// Depth-first fill in which cb.Add returning false for known pieces ends the recursion.
		// Each neighbour is tested against the seed pp, not against the piece it was reached from.
		foreach (PuzzlePiece ppAdj in m_Puzzle.PiecesAdjacentIV(cr))
		{
			if (pp.IsMatching(ppAdj, bChainMod) && cb.Add(ppAdj))
			{
				bChainMod |= ppAdj.IsSelectableWithSPL;
				rcCBAdd(pp, ppAdj.coordinates, cb, ref bChainMod);
			}
		}
	}

	public HashSet<PuzzlePiece> FindMM(PuzzlePiece pp)
	{
		HashSet<PuzzlePiece> cb = new HashSet<PuzzlePiece>();
		cb.Add(pp);
		rcCBAddMM(pp, cb);
		return cb;
	}

	private void rcCBAddMM(PuzzlePiece pp, HashSet<PuzzlePiece> cb)
	{
		foreach (PuzzlePiece ppAdj in m_Puzzle.PiecesAdjacentIV(pp))
		{
			if (ppAdj.m_MatchingType == PuzzlePiece.eMatchingTypes.multimatching && cb.Add(ppAdj))
			{
				rcCBAddMM(ppAdj, cb);
			}
		}
	}

	private bool AddDraggables(HashSet<PuzzlePiece> cb)
	{
		// The first selectable draggable touching the block is added together with the first
		// selectable valid target that also touches it. Without such a target it is added alone if
		// the block has more than one piece; the method returns true after adding.
		foreach (PuzzlePiece ppDr in m_Puzzle.draggables)
		{
			if (!ppDr.IsSelectable) continue;
			if (cb.Overlaps(m_Puzzle.PiecesAdjacentIV(ppDr)))
			{
				foreach (PuzzlePiece ppDt in m_Puzzle.dragTargets)
				{
					if (!ppDt.IsSelectable || !ppDt.IsValidDragTargetForDraggable(ppDr)) continue;
					if (cb.Overlaps(m_Puzzle.PiecesAdjacentIV(ppDt)))
					{
						cb.Add(ppDt);
						cb.Add(ppDr);
						return true;
					}
				}
				if (cb.Count > 1)
				{
					cb.Add(ppDr);
					return true;
				}
			}
		}
		return false;
	}

	public List<PuzzlePiece> MakeChain(HashSet<PuzzlePiece> cb, int nMaxLength = 99)
	{
		if (cb == null) return null;

		PuzzlePiece ppDr = cb.FirstOrDefault(pp => pp.IsAnyDraggable);
		List<PuzzlePiece> cbList = cb.ToList();
		int nDirInc = 0;

		//  Outer loop only happens if we can't find a chain by first starting with the top draggable.
		//  Block should be pre-filtered so the draggable piece is at the top.
		while (true)
		{
			for (int i = 0; i < cb.Count; i++, nDirInc++)
			{
				HashSet<PuzzlePiece> cbForChain = new HashSet<PuzzlePiece>(cb);
				List<PuzzlePiece> chain = new List<PuzzlePiece>();
				bool bChainMod = false;
				PuzzlePiece matchPrefab = null;
				// With a draggable, every attempt starts from it and i only shifts nDirInc;
				// without one, attempt i starts at the i-th piece.
				PuzzlePiece pp = ppDr ?? cbList[i];
				bool bTgt = false;

				while (pp != null && chain.Count < nMaxLength)
				{
					chain.Add(pp);
					if (pp.IsValidDragTargetForDraggable(ppDr))
					{
						bTgt = true;
						break;
					}
					cbForChain.Remove(pp);

					matchPrefab = matchPrefab ?? (pp.IsMatchingType ? pp.prefab.GetComponent<PuzzlePiece>() : null);
					bChainMod |= pp.IsSelectableWithSPL;
					// Any unused adjacent piece qualifies until a matching-type piece sets
					// matchPrefab; after that only matches or valid targets qualify. Wrap picks
					// among them using nDirInc, which grows each attempt so retries can branch
					// differently.
					pp = cbForChain.Where(cbpp => cbpp.coordinates.IsAdjacent(pp.coordinates) && ((matchPrefab == null) || (matchPrefab.IsMatching(cbpp, bChainMod)) || (cbpp.IsValidDragTargetForDraggable(ppDr)))).ToList().Wrap(nDirInc);
				}

				if (chain.Count >= m_Puzzle.selectedList.minChainDefault || (pp != null && bTgt)) return chain;
			}

			//  We can't only do this if the initial ppDr didn't work as a starting point or you end up
			//  downloading PuzzlePieces from the inside out
			if (ppDr == null || cb.Count < 4) break;
			// The retry uses a copy without the draggable and drag targets, so the caller's set is
			// left intact; with ppDr null, this pass is the last.
			cb = new HashSet<PuzzlePiece>(cb);
			cb.Remove(ppDr);
			cb.RemoveWhere(pp => pp.IsAnyDragTarget);
			cbList = cb.ToList();
			ppDr = null;
		}
		
		foreach (PuzzlePiece pp in cb)
		{
			if (pp == null) continue;
		}
		return null;
	}

	public List<PuzzlePiece> MakeHint()
	{
		HashSet<GameObject> collectiblePrefabs = null;
		switch (m_Puzzle.puzzleLevelData.collectibleType)
		{
			case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
				collectiblePrefabs = m_Puzzle.currentCollectiblePrefabs;
				break;
			case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:
			case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:
				PuzzlePiece pp = m_Puzzle.draggables.FirstOrDefault();
				if (pp != null)
				{
					collectiblePrefabs = new HashSet<GameObject>();
					collectiblePrefabs.Add(pp.prefab);
					foreach (PuzzlePiece ppT in m_Puzzle.dragTargets)
					{
						if (ppT.IsValidDragTargetForDraggable(pp))
						{
							collectiblePrefabs.Add(ppT.prefab);
							break;
						}
					}
				}
				break;
		}
		
		HashSet<PuzzlePiece> cbLarge = null, cbBest = null;
		int nBestValue = 0;
		foreach (HashSet<PuzzlePiece> cb in blocks)
		{
			if (collectiblePrefabs != null)
			{
				if (collectiblePrefabs.Overlaps(cb.Select(pp => pp.prefab)))
				{
					//  Value is # of matching collectible prefabs * 100, plus the size of the block
					int nValue = collectiblePrefabs.Intersect(cb.Select(pp => pp.prefab)).Count() * 100 + cb.Count;
					// For example, 2 collectible prefabs in 5 pieces score 205 and beat 1 prefab
					// in 20 pieces at 120. A block that becomes the best skips the largest-size
					// check.
					if (cbBest == null || nValue > nBestValue)
					{
						cbBest = cb; nBestValue = nValue;
						continue;
					}
				}
			}
			if (cbLarge == null || cb.Count > cbLarge.Count)
			{
				cbLarge = cb;
			}
		}
		HashSet<PuzzlePiece> cbChain = cbBest ?? cbLarge;
		if (cbChain == null) return maxBlock.ToList();
		// With no blocks the hint falls back to maxBlock; under activeFTUE it is a walked chain of
		// at most 5 pieces.
		return m_Puzzle.activeFTUE ? MakeChain(cbChain, 5) : cbChain.ToList(); 
	}

	public bool MeetsMinimums(int nLength, int nChains)
	{
		// Zero chains always pass, and one chain checks maxBlock. Otherwise each block yields
		// floor(size/nLength) chains, so sizes 7 and 3 at length 3 give 3; a zero nLength throws
		// there.
		switch (nChains)
		{
			case 0: return true;
			case 1: return maxBlock.Count >= nLength;
			default:
				if (nChains > blocks.Count) return false;
				return CountAtLength(nLength) >= nChains;
		}
	}

	public int CountAtLength(int nLength)
	{
		return CountAtLength(nLength, blocks);
	}

	public int CountAtLength(int nLength, HashSet<GameObject> prefabs)
	{
		return CountAtLength(nLength, blocks.Where(cb => prefabs.Overlaps(cb.Select(pp => pp.prefab))));
	}

	private int CountAtLength(int nLength, IEnumerable<HashSet<PuzzlePiece>> cbs)
	{
		int nCount = 0;
		foreach (HashSet<PuzzlePiece> cb in cbs)
		{
			nCount += cb.Count / nLength;
		}
		return nCount;
	}

	public void DebugBlock(HashSet<PuzzlePiece> cb)
	{
		string s = "CB: ";
		GameObject go = null;
		foreach (PuzzlePiece pp in cb)
		{
			go = (go == null) ? pp.gameObject : go;
			s += pp.name + "@" + pp.coordinates.print + ", ";
		}
	}

	public void DebugAllBlocks()
	{
		foreach (HashSet<PuzzlePiece> cb in blocks)
		{
			DebugBlock(cb);
		}
	}
}
