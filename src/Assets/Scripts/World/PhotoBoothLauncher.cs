// How the photo booth was reached: set when a player takes a photo of a friend to earn a life.
public static class PhotoBoothLauncher
{
	public static bool m_IsIncentivizedAddLocalFriend = false;
}
