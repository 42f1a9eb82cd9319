public class FacebookCachePermissionsEvent : ZGameEvent
{
}
