using UnityEngine;

public static class zLog
{
	public static void LogError(string sMessage)
	{
		Debug.LogError(sMessage);
	}
}
