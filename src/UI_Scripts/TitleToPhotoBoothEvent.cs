public class TitleToPhotoBoothEvent : ZGameEvent
{
}
