using UnityEngine;

/// <summary>
/// Called when a product validation event is canceled, either by the user or for other reasons,
/// but not because server validation is disabled.
/// </summary>
public class IAPCanceledValidationEvent : ZGameEvent
{
	/// <summary>
	/// Carries no data; listeners react to the event type alone.
	/// </summary>
	public IAPCanceledValidationEvent()
		: base()
	{
	}
}
