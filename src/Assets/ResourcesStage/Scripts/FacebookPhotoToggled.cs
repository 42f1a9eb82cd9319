/*
 * An empty ZGameEvent subclass that carries no data of its own.
 */
using UnityEngine;

public class FacebookPhotoToggled : ZGameEvent
{
	#region Properties

	#endregion

	#region Methods

	#endregion
}
