// Stands in for the game's advertising id plug-in (com.renrobexplugin.GooglePlayAdvertisingIdClient) on a device with
// Google Play services: it answers GetAdvertisingId through UnitySendMessage with this device's (stand-in) id,
// ad tracking not limited.
using UnityEngine;

public class AdvertisingIdClient : AndroidJavaObject
{
	public const string ADVERTISING_ID = "00000000-standin-advertising-id";

	/// <summary>Puts the plug-in on the device.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.GooglePlayAdvertisingIdClient"] = new AdvertisingIdClient();
	}

	public override void Call(string method, params object[] args)
	{
		Call<object>(method, args);
	}

	public override T Call<T>(string method, params object[] args)
	{
		GameObject oClient = GameObject.Find("ZGooglePlayAdvertisingIdClient");
		if (method == "GetAdvertisingId" && oClient != null)
		{
			oClient.SendMessage("OnGetAdvertisingId", "{\"GooglePlayServicesAvailable\":true,\"AdvertisingId\":\"" + ADVERTISING_ID + "\",\"IsLimitAdTrackingEnabled\":false}");
		}
		return default(T);
	}
}
