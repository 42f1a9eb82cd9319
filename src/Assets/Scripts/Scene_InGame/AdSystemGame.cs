// The game's video ads. No ad network is linked in this build: nothing plays, and a request finishes at once.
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
