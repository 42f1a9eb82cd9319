// Stand-in for the Upsight analytics/content SDK (with its Kontagent binding): records each call, contacts no one.
using System;
using System.Collections.Generic;

public enum UpsightAndroidPurchaseResolution
{
	UA_ANDROID_PURCHASE_UNKNOWN,
	UA_ANDROID_PURCHASE_COMPLETED,
	UA_ANDROID_PURCHASE_ERROR,
	UA_ANDROID_PURCHASE_CANCELED
}

public class UpsightReward
{
	public string name { get; private set; }
	public int quantity { get; private set; }
}

public static class UpsightManager
{
	public static event Action<UpsightReward> unlockedRewardEvent;
}

public static class Upsight
{
	public static readonly List<string> Calls = new List<string>();

	static void Record(string sCall, params object[] args)
	{
		Calls.Add(sCall + "(" + string.Join(", ", args) + ")");
	}

	public static void init(string appToken, string appSecret, string gcmProjectNumber) { Record("init", appToken, appSecret, gcmProjectNumber); }
	public static void requestAppOpen() { Record("requestAppOpen"); }
	public static void registerForPushNotifications() { Record("registerForPushNotifications"); }
	public static void sendContentRequest(string placement, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions) { Record("sendContentRequest", placement, showsOverlayImmediately, shouldAnimate); }
	public static void preloadContentRequest(string placement, Dictionary<string, object> dimensions) { Record("preloadContentRequest", placement); }
	public static void trackInAppPurchase(string productId, int quantity, UpsightAndroidPurchaseResolution resolution, double price, string orderId, string store) { Record("trackInAppPurchase", productId, quantity, resolution, price, orderId, store); }
}

public static class KontagentBinding
{
	public static readonly List<string> Calls = new List<string>();

	static void Record(string sCall, params object[] args)
	{
		Calls.Add(sCall + "(" + string.Join(", ", args) + ")");
	}

	public static void startSession(string apiKey, bool testMode, string senderId) { Record("startSession", apiKey, testMode, senderId); }
	public static void stopSession() { Record("stopSession"); }
	public static void sendDeviceInformation(Dictionary<string, string> values) { Record("sendDeviceInformation"); }
	public static void customEvent(string eventName, Dictionary<string, string> values) { Record("customEvent", eventName); }
	public static void revenueTracking(int value, Dictionary<string, string> values) { Record("revenueTracking", value); }
}
