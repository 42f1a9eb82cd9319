public class RareAmbientRequestEvent : ZGameEvent
{
	public enum eStates { Hamburglar, Skateboarder }

	public RareAmbientRequestEvent(eStates eState)
	{
		state = eState;
	}

	public eStates	state	{ get; private set; }
}
