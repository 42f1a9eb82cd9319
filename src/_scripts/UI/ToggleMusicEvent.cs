public class ToggleMusicEvent : ZGameEvent
{
}
