// Stand-in for the Chartboost ads SDK: records each call, contacts no one.
using System.Collections.Generic;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		public static readonly List<string> Calls = new List<string>();

		public static void trackInAppGooglePlayPurchaseEvent(string title, string description, string price, string currency, string productID, string purchaseData, string purchaseSignature)
		{
			Calls.Add("trackInAppGooglePlayPurchaseEvent(" + string.Join(", ", title, description, price, currency, productID) + ")");
		}
	}
}
