namespace WelmeRa
{
	/// <summary>
	/// Player prefs broadcast event.
	/// </summary>
	public class PlayerPrefsSaveErrorEvent : ZGameEvent
	{
		/// <summary>
		/// The message is fixed at construction; it has no public setter.
		/// </summary>
		public PlayerPrefsSaveErrorEvent( string sMessage )
		{
			Message = sMessage;
		}
		
		public string Message { get; private set; }
	}
}
