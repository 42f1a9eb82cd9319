// Stands in for the device's Google Play billing: the game's IAB plug-in (com.renrobexplugin.iab.zGoogleIABWrapper) and the Play store app.
using System.Collections.Generic;
using UnityEngine;

public class GoogleIAB : AndroidJavaObject
{
	static readonly GoogleIAB ms_oPlugin = new GoogleIAB();
	static int ms_nPaid;
	static int ms_nOrders;
	// the store signs each receipt it hands out (an HMAC here, where Google Play uses its RSA key), and the
	// game's server checks the signature
	const string STORE_SIGNATURE_KEY = "play-store-receipts";

	/// <summary>The calls the game made to the plug-in, in order.</summary>
	public static readonly List<string> Calls = new List<string>();

	/// <summary>Puts the plug-in and the Play store on the device.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.iab.zGoogleIABWrapper"] = ms_oPlugin;
		Plugins["com.unity3d.player.UnityPlayer"] = ms_oPlugin;
		ms_nPaid = 0;
		Calls.Clear();
	}

	/// <summary>A test's own call: the apps installed on the device beside the game (by package name).</summary>
	internal static readonly HashSet<string> Packages = new HashSet<string>();

	/// <summary>A test's own call: the next purchase is paid.</summary>
	internal static void PayNextPurchase()
	{
		ms_nPaid++;
	}

	/// <summary>The plug-in's answer for the last paid purchase, as the plug-in sends it (a test may deliver it again).</summary>
	internal static string LastReceipt { get; private set; }

	public override void Call(string method, params object[] args)
	{
		Call<object>(method, args);
	}

	public override T Call<T>(string method, params object[] args)
	{
		Calls.Add(method);
		switch (method)
		{
			case "instance":
			case "currentActivity":
			case "getPackageManager":
				return (T)(object)this;
			case "getPackageInfo":
				return (string)args[0] == "com.android.vending" ? (T)(object)this : default(T);
			case "getLaunchIntentForPackage":
				return Packages.Contains((string)args[0]) ? (T)(object)this : default(T);
			case "IsBillingSupported":
				return (T)(object)true;
			case "Init":
				Answer("billingSupported", "");
				break;
			case "QueryInventory":
				Answer("queryInventorySucceeded", "{\"purchases\":[],\"skus\":[]}");
				break;
			case "PurchaseProduct":
				if (ms_nPaid == 0)
				{
					Answer("purchaseFailed", "6: the payment was not made");
					break;
				}
				ms_nPaid--;
				string sToken = "token-" + (++ms_nOrders);
				string sReceipt = "{\"productId\":\"" + args[0] + "\",\"purchaseToken\":\"" + sToken + "\"}";
				LastReceipt = "{\"productId\":\"" + args[0] + "\",\"purchaseToken\":\"" + sToken + "\",\"orderId\":\"order-" + ms_nOrders
					+ "\",\"purchaseState\":\"0\",\"signature\":\"" + Sign(sReceipt) + "\",\"originalJson\":" + System.Text.Json.JsonSerializer.Serialize(sReceipt) + "}";
				Answer("purchaseSucceeded", LastReceipt);
				break;
			case "ConsumeProduct":
				Answer("consumePurchaseSucceeded", (string)args[0]);
				break;
		}
		return default(T);
	}

	static string Sign(string sReceipt)
	{
		return System.Convert.ToBase64String(System.Security.Cryptography.HMACSHA256.HashData(System.Text.Encoding.UTF8.GetBytes(STORE_SIGNATURE_KEY), System.Text.Encoding.UTF8.GetBytes(sReceipt)));
	}

	// the plug-in answers through UnitySendMessage to the wrapper's object
	static void Answer(string sMethod, string sMessage)
	{
		GameObject oWrapper = GameObject.Find("zGoogleIABWrapper");
		if (oWrapper != null)
		{
			oWrapper.SendMessage(sMethod, sMessage);
		}
	}
}
