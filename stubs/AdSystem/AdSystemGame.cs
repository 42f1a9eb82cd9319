// Stand-in for the game's video ads service (AdSystemGame): no ad network is here, nothing plays, and a
// request finishes at once.
public static class AdSystemGame
{
	public static bool IsPlaying()
	{
		return false;
	}

	public static void PlayStandard(System.Action onFinished)
	{
		if (onFinished != null)
		{
			onFinished();
		}
	}
}
