using UnityEngine;

// A HUD marker that follows one puzzle piece (a dropper on a scrolling board).
public class PieceHudTracker : MonoBehaviour
{
	public PuzzlePiece puzzlePiece { get; private set; }

	public void SetPuzzlePiece(PuzzlePiece pp)
	{
		puzzlePiece = pp;
	}
}
