public class DebugMenuDirectoryViewEvent : ZGameEvent
{
	public string sDirectory;
}
