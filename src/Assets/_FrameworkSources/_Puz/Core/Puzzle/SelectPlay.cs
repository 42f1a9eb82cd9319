public class SelectPlay : ZGameEvent
{
}
