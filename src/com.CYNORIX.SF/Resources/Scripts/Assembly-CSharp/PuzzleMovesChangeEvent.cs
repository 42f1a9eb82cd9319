// Raised when the moves left stop counting (a remaining move became a bonus).
public class PuzzleMovesChangeEvent : ZGameEvent
{
	public bool finished { get; private set; }

	public void Finish()
	{
		finished = true;
	}
}
