/// <summary>
/// The application's bundle identifier and version, as the build records them.
/// </summary>
public static class TrackedBundleVersion
{
	public static readonly string identifier = "com.renrobexgames.crazykitchen";
	public static readonly string version = "1.0.0";
}
