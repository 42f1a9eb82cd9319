public class AnalyticsEvent : ZGameEvent
{
	public enum eActions
	{
		init,
		sendQueued,
		postEvent,
		setCustomerID,
	}

	public eActions action;
	public SOList soList;

	public AnalyticsEvent(eActions eAction)
	{
		action = eAction;
	}

	public AnalyticsEvent(SOList oData)
	{
		action = eActions.postEvent;
		soList = oData;
	}
}
