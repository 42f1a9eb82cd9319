public class AnalyticsReadyEvent : ZGameEvent
{
}
