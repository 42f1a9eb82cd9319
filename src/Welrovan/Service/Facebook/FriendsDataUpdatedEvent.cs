using UnityEngine;

/// <summary>
/// Players data updated event.
/// </summary>
public class FriendsDataUpdatedEvent : ZGameEvent {

	public FriendsDataUpdatedEvent(bool bSuccess)
	{
		Success = bSuccess;
	}

	/// <summary>
	/// Fixed by the constructor; false means the update failed.
	/// </summary>
	public bool Success { get; private set; }
}
