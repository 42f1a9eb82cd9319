public class EnterTitleScreen : ZGameEvent
{
}
