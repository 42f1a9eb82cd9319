using UnityEngine;

/// <summary>
/// Called when a the specified store has up-to-date product information. 
/// </summary>
public class IAPHasStoreInfoEvent : ZGameEvent
{
	/// <summary>
	/// Carries no data; listeners only learn that store info is current.
	/// </summary>
	public IAPHasStoreInfoEvent()
		: base()
	{
	}
}
