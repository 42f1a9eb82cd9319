using UnityEngine;

// Shows the silver, gold or diamond heart object that matches the current user's golden heart.
public class ToggleForGoldenHeartPresentType : ToggleForType
{
	public GameObject UpdateObjects()
	{
		return SetSpecifiedType(zFriendFlixUser.CalcGoldenHeartPresentType(zCurrentUser.instance).ToString());
	}
}
