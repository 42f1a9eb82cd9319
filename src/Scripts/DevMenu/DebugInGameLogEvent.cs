public class DebugInGameLogEvent : ZGameEvent
{
	public string text;
}
