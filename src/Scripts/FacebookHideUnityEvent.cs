public class FacebookHideUnityEvent : ZGameEvent
{
	public bool Show;

	public FacebookHideUnityEvent(bool bShow)
	{
		Show = bShow;
	}
}
