// When a special piece goes off for a kind of hit: not at all, at once, after the move, or after the move letting the hit pass through.
public enum eTriggerType
{
	none,
	instant,
	post,
	postPassThru,
}
