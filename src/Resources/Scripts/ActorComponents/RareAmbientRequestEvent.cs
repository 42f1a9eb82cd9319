/// <summary>
/// Game event carrying which rare ambient appearance is requested, set at construction.
/// </summary>
public class RareAmbientRequestEvent : ZGameEvent
{
	public enum eStates { Hamburglar, Skateboarder, PuzzleWantsRareAmbient }

	public RareAmbientRequestEvent(eStates eState)
	{
		state = eState;
	}

	public eStates	state	{ get; private set; }
}
