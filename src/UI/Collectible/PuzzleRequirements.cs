// The requirement types that UICollectible names in its alias; no member of them is called.
public class PuzzleRequirements
{
	public class PuzzleRequirement
	{
	}
}
