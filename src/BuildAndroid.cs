/*
 * Reads the device manufacturer and model once from Android's android.os.Build when the class is
 * first used; on other platforms both are left null unless assigned.
 */
using UnityEngine;

public class BuildAndroid
{
	static BuildAndroid()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		//http://answers.unity3d.com/questions/957813/determining-android-phone-model-number-in-game.html
		AndroidJavaClass oBuild = new AndroidJavaClass("android.os.Build");
		MANUFACTURER = oBuild.GetStatic<string>("MANUFACTURER");
		MODEL = oBuild.GetStatic<string>("MODEL");
	}

	public static string MODEL { get; set; }
	public static string MANUFACTURER { get; set; }
}
