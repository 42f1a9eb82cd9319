public class PhotoBoothToTitleEvent : ZGameEvent
{
}
