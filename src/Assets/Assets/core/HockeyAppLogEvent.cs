/// <summary>
/// A line for the crash-report log (raised by CParseWrapper and PhotoBooth).
/// </summary>
public class HockeyAppLogEvent : ZGameEvent
{
	public HockeyAppLogEvent(string sMessage)
	{
		Message = sMessage;
	}

	public string Message { get; private set; }
}
