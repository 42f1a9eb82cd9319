public class ToggleSfxEvent : ZGameEvent
{
}
