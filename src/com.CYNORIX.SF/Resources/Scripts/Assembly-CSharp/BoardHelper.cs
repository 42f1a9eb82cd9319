using System.Collections.Generic;

// Small helpers for board coordinates.
public static class BoardHelper
{
	public static void DecodeCR(ref CRPair cr, out int nRow, out int nColumn)
	{
		nRow = cr.row;
		nColumn = cr.col;
	}

	// A random coordinate of the list, or (-1, -1) when the list is empty.
	public static CRPair RandPick(this List<CRPair> crs)
	{
		return crs.Count == 0 ? new CRPair(-1, -1) : crs[UnityEngine.Random.Range(0, crs.Count)];
	}
}
