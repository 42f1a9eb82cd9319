public class GameConfigUpdatedEvent : ZGameEvent
{
	public GameConfig config;

	public GameConfigUpdatedEvent(GameConfig pConfig)
	{
		config = pConfig;
	}
}
