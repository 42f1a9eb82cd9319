public class EnterMapEvent : ZGameEvent
{
}
