public class AffirmationPopupEvent : ZGameEvent
{
}
