using System;

// Tells its handlers (message text) about an exception that no code caught, e.g. on a worker thread.
public static class ErrorHandler
{
	public static event Action<string> ThreadHandlers;

	static ErrorHandler()
	{
		AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
		{
			if (ThreadHandlers != null)
			{
				ThreadHandlers(e.ExceptionObject.ToString());
			}
		};
	}
}
