using System.Collections;
using UnityEngine;
using Xunit;

// The game's shared helpers as its own code uses them: config JSON through ZMiniJSON, debug menu switches.
public class HelpersTests
{
	const string SALE_CONFIG = "{\"SaleID\":\"spring\",\"MaxPurchases\":3,\"Weight\":0.25,\"UseLocalTime\":true,"
		+ "\"Products\":[\"coins_1\",\"coins_2\"],\"Strings\":{\"Title\":\"Sale!\"}}";

	[Fact]
	public void AConfigRoundTripsThroughZMiniJSONWithTheCallersNumberDecoding()
	{
		object oDecoded = ZMiniJSON.Decode(SALE_CONFIG, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);
		Hashtable oConfig = (Hashtable)ZMiniJSON.Decode(ZMiniJSON.Encode(oDecoded, false), ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);

		// GameConfig reads such numbers `as double?`, DynamicSaleSystem through ExtractValue
		Assert.Equal(3.0, oConfig["MaxPurchases"] as double?);
		Assert.Equal(3, oConfig.ExtractValue<Hashtable, int>("MaxPurchases", 1));
		Assert.True(oConfig.ExtractValue<Hashtable, bool>("UseLocalTime", false));
		Assert.Equal(new ArrayList { "coins_1", "coins_2" }, oConfig["Products"] as ArrayList);
		Assert.Equal("Sale!", ((Hashtable)oConfig["Strings"])["Title"]);

		// ScratcherRewards asks for ints, GameConfig's qualifications for the numbers' text
		Assert.Equal(3, ((Hashtable)ZMiniJSON.Decode(SALE_CONFIG, ZMiniJSON.EJSONNumberDecoding.eDecodeAsInt))["MaxPurchases"]);
		Assert.Equal("0.25", ((Hashtable)ZMiniJSON.Decode(SALE_CONFIG, ZMiniJSON.EJSONNumberDecoding.eDecodeAsString))["Weight"]);

		// the billing plugin's answer, read by the game's own wrapper
		int nResponseCode = -1;
		System.Action<string, int, string> fnFailed = (sToken, nCode, sMessage) => nResponseCode = nCode;
		zGoogleIABWrapper.consumePurchaseFailedEvent += fnFailed;
		new GameObject("IAB").AddComponent<zGoogleIABWrapper>().consumePurchaseFailed("{\"purchaseToken\":\"t1\",\"responseCode\":8}");
		zGoogleIABWrapper.consumePurchaseFailedEvent -= fnFailed;
		Assert.Equal(zGoogleIABWrapper.BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, nResponseCode);
	}

	[Fact]
	public void ADebugMenuBoolRegisteredByTheGameReadsBack()
	{
		EngineLoop.Reset();
		new GameObject("TestSetup").AddComponent<TestSetup>().m_ParseDisabled = true;

		CParseWrapper.InitDebugMenu();
		Assert.True(DebugMenu.GetBool("Parse/Emulate Save Failure", false));

		DebugMenu.SetBool("Parse/Emulate Save Failure", false);
		Assert.False(DebugMenu.GetBool("Parse/Emulate Save Failure", true));
		Assert.False(WelmeRa.PlayerPrefs.GetBool("DebugMenu/Parse/Emulate Save Failure", true));

		DebugMenu.RemoveStartsWith("Parse/");
		Assert.False(DebugMenu.GetBool("Parse/Emulate Login Failure", false));
	}
}
