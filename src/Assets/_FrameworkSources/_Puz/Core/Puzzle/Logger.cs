using UnityEngine;

public static class Logger
{
	public static void Log(string sMessage)
	{
		Debug.Log(sMessage);
	}
}
