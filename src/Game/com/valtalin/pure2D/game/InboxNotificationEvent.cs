public class InboxNotificationEvent : ZGameEvent
{
}
