using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The coin store as play/ joins it: the map's bank button opens the store with IAPManager's products,
// and buying one is answered unpaid by the billing stand-in: no coins, the failure dialog.
public class CoinJobsTests
{
	static string[] Labels(string sName)
	{
		return Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.name == sName).Select(l => l.text).OrderBy(s => s).ToArray();
	}

	[Fact]
	public void TheStoreListsTheProductsAndBuyingIsUnpaid()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap(100);
		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);

		Scenes.Click("showcoinstore_map");
		EngineLoop.RunFrames(30);
		Assert.Equal(new[] { "0.99", "4.99" }, Labels("Price"));

		Scenes.Click("buycoins");
		EngineLoop.RunFrames(30);
		Assert.Contains("PurchaseProduct", GoogleIAB.Calls);
		Assert.Equal(new[] { Localization.Get("#IAP_PurchaseFailed") }, Labels("Description"));
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		ParseServer.Stop();
	}

	// the out-of-lives popup's "buy lives" (CoinPurchaseProducts.tryPurchaseProductCR), the lives gone: too few coins
	// open the coin store and spend nothing; with enough coins they are spent and the lives refilled
	[Fact]
	public void ACoinPricedProductIsBoughtOnlyWithEnoughCoins()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap(100);
		int nCost = CoinPurchaseProducts.instance.getProduct("refilllives").Cost;
		Assert.True(zFriendFlixUser.coins(zCurrentUser.instance) < nCost);
		Game.Get.progressTracking.life.SetCount(0);
		Map.bShowOutOfLivesOnLaunch = true;
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
		EngineLoop.RunFrames(120);

		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(30);
		Assert.Equal(new[] { "0.99", "4.99" }, Labels("Price"));
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(0, Game.Get.progressTracking.life.lives);
		Scenes.Click("cancelbank");
		EngineLoop.RunFrames(60);

		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, nCost);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(30);
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(zFriendFlixUser.MaxLives, Game.Get.progressTracking.life.lives);
		ParseServer.Stop();
	}

	static bool Shown(string sCommand)
	{
		return Object.FindObjectsOfType<UIButtonZ>().Any(b => b.gameObject.activeInHierarchy && b.m_ClickCommand == sCommand);
	}

	static int Coins()
	{
		return zFriendFlixUser.coins(zCurrentUser.instance);
	}

	// a paid purchase by a player signed in (the coins are kept in the Parse wallet): the Parse stand-in validates the
	// billing stand-in's receipt, the coins arrive and the bundled gift is collected once (collect_confirm); the same
	// receipt delivered again credits nothing
	[Fact]
	public void APaidPurchaseCreditsItsCoinsAndGiftOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		// a returning player: the Parse account of the Facebook user is there already
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			oHttp.PostAsync(ParseServer.Url + "users", new System.Net.Http.StringContent("{\"username\":\"10001\",\"password\":\"10001\"}")).Result.EnsureSuccessStatusCode();
		}
		FB.TestLogIn("10001", "token-10001", "public_profile", "user_friends");
		FB.GraphAnswers["/me"] = "{\"id\":\"10001\",\"first_name\":\"Ann\",\"last_name\":\"Lee\"}";
		Scenes.Click("facebooklogin");
		Assert.True(EngineLoop.RunUntil(() => CParseWrapper.IsLoggedIn, 1200), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(120);
		// the first login asks for a photo (the photo booth isn't here): on to the map
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.title));
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(100);
		int nCoins = Coins();
		Scenes.Click("showcoinstore_map");
		EngineLoop.RunFrames(30);

		GoogleIAB.PayNextPurchase();
		Scenes.Click("buycoins");
		Assert.True(EngineLoop.RunUntil(() => Shown("collect_confirm"), 900), "no gift popup: " + string.Join(",", Labels("Description")));
		Assert.Equal(nCoins + 100, Coins());
		Assert.Single(ParseServer.FunctionCalls, c => c.Key == "validateReceipt_GooglePlay");
		Scenes.Click("collect_confirm");
		Assert.True(EngineLoop.RunUntil(() => Coins() == nCoins + 150, 900), "coins: " + Coins());

		GameObject.Find("zGoogleIABWrapper").SendMessage("purchaseSucceeded", GoogleIAB.LastReceipt);
		Assert.True(EngineLoop.RunUntil(() => ParseServer.FunctionCalls.Count(c => c.Key == "validateReceipt_GooglePlay") == 2, 900));
		EngineLoop.RunFrames(300);
		Assert.Equal(nCoins + 150, Coins());
		Assert.False(Shown("collect_confirm"));
		FB.LogOut();
		ParseServer.Stop();
	}

	// the chef shop from the map: its help, an outfit bought with coins (owned, saved), its second colour equipped,
	// back to the map, where the outfit's daily coin bonus is paid once a day
	[Fact]
	public void TheChefShopSellsAnOutfitWhoseBonusIsPaidOnceADay()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap(100);
		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, 200);
		int nCoins = Coins();

		Scenes.Click("chefshop");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "chefshop" && Shown("cancelChefShopHelp"), 600), "state: " + Scenes.GameState());
		Assert.Equal(new[] { "+10" }, Labels("Coins").Where(s => s.StartsWith("+")).ToArray());
		Scenes.Click("cancelChefShopHelp");
		EngineLoop.RunFrames(60);
		Scenes.Click("showHelp");
		EngineLoop.RunFrames(30);
		Assert.True(Shown("cancelChefShopHelp"));
		Scenes.Click("cancelChefShopHelp");
		EngineLoop.RunFrames(60);

		Assert.Equal(new[] { "#Outfit_Space" }, Labels("OutfitName"));
		Scenes.Click("confirmBuyCharacter");
		EngineLoop.RunFrames(60);
		Assert.Equal(nCoins - 50, Coins());
		Assert.True(zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, 1));
		// the bought outfit's chef cheers and it is equipped
		int nOutfit, nVariation;
		Assert.True(zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nOutfit, out nVariation));
		Assert.Equal((1, 0), (nOutfit, nVariation));
		Object.FindObjectsOfType<UIButtonZ>().Single(b => b.m_ClickCommand == "selectOutfitVariation" && b.m_IntData == 1).simulateClick();
		Scenes.Click("equipcharacter");
		EngineLoop.RunFrames(30);
		Assert.True(zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nOutfit, out nVariation));
		Assert.Equal((1, 1), (nOutfit, nVariation));

		Scenes.Click("backbutton");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map" && Shown("collect_outfit_reward"), 600), "state: " + Scenes.GameState());
		Scenes.Click("collect_outfit_reward");
		Assert.True(EngineLoop.RunUntil(() => Coins() == nCoins - 50 + 10, 600), "coins: " + Coins());
		EngineLoop.RunFrames(60);
		Assert.False(Shown("collect_outfit_reward"));

		Scenes.Click("chefshop");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "chefshop", 600));
		EngineLoop.RunFrames(60);
		Scenes.Click("backbutton");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600));
		EngineLoop.RunFrames(120);
		Assert.False(Shown("collect_outfit_reward"));
		Assert.Equal(nCoins - 50 + 10, Coins());

		// a gift that clears the bonus's date pays it again on the next visit
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.ClearLastCollectedDailyCoinBonusDate, 1, false, "test");
		Scenes.Click("chefshop");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "chefshop", 600));
		EngineLoop.RunFrames(60);
		Scenes.Click("backbutton");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map" && Shown("collect_outfit_reward"), 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}

	// a credit that customer service leaves on the server for this device (an unredeemed Credits object, which the game
	// data's Credits table points at): the start redeems it and the map's confirmation grants it; the next start, nothing
	[Fact]
	public void AServerCreditIsRedeemedAndGrantedOnce()
	{
		if (FreshStart.Elsewhere(this)) return;
		string sDevice = "{\"deviceid\":\"" + zApplication.deviceID + "\"";
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			string sGameData = "{\"GameConfig\":\"[]\",\"Qualifications\":\"[]\",\"Credits\":" + System.Text.Json.JsonSerializer.Serialize("[" + sDevice + "}]") + "}";
			oHttp.PostAsync(ParseServer.Start() + "classes/GameData", new System.Net.Http.StringContent(sGameData)).Result.EnsureSuccessStatusCode();
			oHttp.PostAsync(ParseServer.Url + "classes/Credits", new System.Net.Http.StringContent(sDevice + ",\"item\":\"Coins\",\"quantity\":25,\"redeemed\":false}")).Result.EnsureSuccessStatusCode();
		}
		FromTheStart.ToTitle();
		int nCoins = Coins();
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map" && Shown("creditconfirm_complete"), 900), "state: " + Scenes.GameState());
		Assert.Equal(new[] { "25" }, Labels("AmountLabel"));
		Assert.True((bool)ParseServer.GetObjects("Credits")[0]["redeemed"]);
		Scenes.Click("creditconfirm_complete");
		EngineLoop.RunFrames(60);
		Assert.Equal(nCoins + 25, Coins());
		ParseServer.Stop();

		FromTheStart.ToMap(200);
		Assert.False(Shown("creditconfirm_complete"));
		Assert.Equal(nCoins + 25, Coins());
		ParseServer.Stop();
	}

	// the server's game config: a dynamic sale, a coin sale (20% more coins) and an outfit sale (40% off), each inside its
	// time window, and a message whose window has passed. The map shows the sales' popups one a visit and never the old
	// one; the dynamic and coin sales' buys go to billing (unpaid), the outfit sale's is paid with coins
	[Fact]
	public void SalesShowOnlyInsideTheirWindowsAndGoThroughBillingOrCoins()
	{
		if (FreshStart.Elsewhere(this)) return;
		System.Func<int, string> Day = n => System.DateTime.UtcNow.AddDays(n).ToString("o");
		System.Func<string, int, int, string> Message = (sID, nFrom, nTo) => ZMiniJSON.Encode(new System.Collections.Hashtable
		{
			{ "MessageID", sID }, { "StartDate", Day(nFrom) }, { "EndDate", Day(nTo) }, { "HardEndDate", Day(nTo) }, { "TotalNumberTimesShownMax", 1 }, { "PrefabName", "UICoinPromotionOffer" },
		});
		System.Collections.ArrayList aConfig = new System.Collections.ArrayList
		{
			new System.Collections.Hashtable { { "Parameter", "Game CoinSalePromotionRequiredLevel" }, { "Value", "0" } },
			new System.Collections.Hashtable { { "Parameter", "LimitedTimePromotions CoinSalePromotion" }, { "Value", "coins.small,20" } },
			new System.Collections.Hashtable { { "Parameter", "DynamicMessage oldsale" }, { "Value", Message("oldsale", -3, -2) } },
			new System.Collections.Hashtable { { "Parameter", "DynamicMessage coinsale" }, { "Value", Message("coinsale", -1, 1) } },
			new System.Collections.Hashtable { { "Parameter", "Game DynamicSalesRequiredLevel" }, { "Value", "0" } },
			new System.Collections.Hashtable { { "Parameter", "Game DynamicSalesCurrentSale" }, { "Value", ZMiniJSON.Encode(new System.Collections.Hashtable
			{
				{ "SaleID", "bigsale" }, { "PrefabName", "UIDynamicSalePopup" }, { "MaxPurchases", 1 },
				{ "Dates", new System.Collections.Hashtable { { "Method", "StartAndEndDates" }, { "Data", new System.Collections.Hashtable { { "StartDate", Day(-1) }, { "EndDate", Day(1) } } } } },
				{ "SaleProducts", new System.Collections.Hashtable { { "Method", "ProductList" }, { "Data", new System.Collections.Hashtable { { "Products", new System.Collections.ArrayList { "coins.large" } } } } } },
			}) } },
			new System.Collections.Hashtable { { "Parameter", "Game OutfitSpecialOfferPromotionRequiredLevel" }, { "Value", "0" } },
			new System.Collections.Hashtable { { "Parameter", "LimitedTimePromotions OutfitSpecialOfferPromotion" }, { "Value", "chef_space,40" } },
			new System.Collections.Hashtable { { "Parameter", "DynamicMessage outfitsale" }, { "Value", Message("outfitsale", -1, 1).Replace("UICoinPromotionOffer", "UIOutfitSpecialOffer") } },
		};
		System.Collections.Hashtable oGameData = new System.Collections.Hashtable { { "GameConfig", ZMiniJSON.Encode(aConfig) }, { "Qualifications", "[]" }, { "Credits", "[]" } };
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			oHttp.PostAsync(ParseServer.Start() + "classes/GameData", new System.Net.Http.StringContent(ZMiniJSON.Encode(oGameData))).Result.EnsureSuccessStatusCode();
		}
		FromTheStart.ToMap(100);
		// first the current sale's popup: its product goes to billing (unpaid)
		Assert.True(EngineLoop.RunUntil(() => Shown("buy_sale_item"), 300), "no dynamic sale");
		Assert.Equal(new[] { "4.99" }, Labels("Price"));
		Scenes.Click("buy_sale_item");
		EngineLoop.RunFrames(30);
		Assert.Contains(Localization.Get("#IAP_PurchaseFailed"), Labels("Description"));
		Scenes.Click("cancelsystemdialog");
		Scenes.Click("cancel_sale");
		EngineLoop.RunFrames(60);
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));

		Assert.True(EngineLoop.RunUntil(() => Shown("buy coin promotion offer now"), 600), "no coin sale");
		string sSeen = zCurrentUser.instance.getString("DynamicMessageSaveData", string.Empty, UserDataStore.LocalAndServer);
		Assert.Contains("coinsale", sSeen);
		Assert.DoesNotContain("oldsale", sSeen);
		Assert.Equal(new[] { "0.99" }, Labels("Price"));
		Assert.Equal(120, IAPManager.instance.getIAPProduct("coins.small").quantityTotal);
		BuyUnpaid("buy coin promotion offer now");

		// the next time on the map: the outfit sale (40% off), bought with coins
		Scenes.Click("cancelsystemdialog");
		Scenes.Click("message_seen");
		EngineLoop.RunFrames(60);
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
		Assert.True(EngineLoop.RunUntil(() => Shown("buy special offer outfit now"), 600), "no outfit sale");
		Assert.Equal(new[] { "30" }, Labels("Price"));
		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, 30 - Coins());
		Scenes.Click("buy special offer outfit now");
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, 1), 600));
		Assert.Equal(0, Coins());
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map" && !Shown("buy special offer outfit now"), 600));
		ParseServer.Stop();
	}

	// a product's buy button goes to billing, which answers unpaid: the failure, no coins
	static void BuyUnpaid(string sCommand)
	{
		int nCoins = Coins();
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
		Assert.Contains("PurchaseProduct", GoogleIAB.Calls);
		Assert.Contains(Localization.Get("#IAP_PurchaseFailed"), Labels("Description"));
		Assert.Equal(nCoins, Coins());
	}

	static void SeedConfig(params (string, string)[] aConfig)
	{
		System.Collections.ArrayList aEntries = new System.Collections.ArrayList();
		foreach ((string sParameter, string sValue) in aConfig)
		{
			aEntries.Add(new System.Collections.Hashtable { { "Parameter", sParameter }, { "Value", sValue } });
		}
		System.Collections.Hashtable oGameData = new System.Collections.Hashtable { { "GameConfig", ZMiniJSON.Encode(aEntries) }, { "Qualifications", "[]" }, { "Credits", "[]" } };
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			oHttp.PostAsync(ParseServer.Start() + "classes/GameData", new System.Net.Http.StringContent(ZMiniJSON.Encode(oGameData))).Result.EnsureSuccessStatusCode();
		}
	}

	// the starter pack, from level 2 on (the game config's StarterPackMinLevel): out of moves, the puzzle offers it
	// before the extra moves; buying goes to billing (unpaid: no coins), cancelling shows the out-of-moves popup
	[Fact]
	public void OutOfMovesOffersTheStarterPackThroughBilling()
	{
		if (FreshStart.Elsewhere(this)) return;
		SeedConfig(("Game StarterPackMinLevel", "2"));
		// on a device whose calendar counts other years (Persian), the offer's time is kept as the game reads it
		System.Globalization.CultureInfo oCulture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fa-IR");
		FromTheStart.ToTitle();
		Game.Get.progressTracking.SetLevelResult(0, 500, 1, true);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Object.FindObjectsOfType<MapNode>().First(n => n.name == "2").m_ButtonZ.simulateClick();
		FromTheStart.Play();
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.inViewPieces.Count >= 15 && !Puzzle.get.anyMoving && !UIGlobal.instance.inWipe, 3000), "board not ready");
		EngineLoop.RunFrames(300);
		for (int i = 0; i < 3 && !Shown("buystarterpack"); i++)
		{
			// three of a kind in a row of neighbours, dragged
			PuzzlePiece[] aPath = (from b in Puzzle.get.contiguousBlocks.blocks where b.Count >= 3 from p in b from q in b where q.coordinates.IsAdjacent(p.coordinates)
				from r in b where r != p && r.coordinates.IsAdjacent(q.coordinates) select new[] { p, q, r }).First();
			PuzzleTests.Drag(aPath.ToList());
			EngineLoop.RunFrames(300);
		}
		Assert.True(EngineLoop.RunUntil(() => Shown("buystarterpack"), 1200), "no starter pack");
		Assert.Equal("1.99", Object.FindObjectOfType<UIStarterPack>().m_IAPSetup.m_Price.text);
		BuyUnpaid("buystarterpack");
		Scenes.Click("cancelsystemdialog");
		Scenes.Click("cancelstarterpack");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIOutOfMoves>() != null, 600), "no out of moves popup");
		Assert.False(Shown("buystarterpack"));
		Assert.True(System.DateTime.Now - LocalSaveData.getDate("LastSeenStarterPackOfferDate", FBUtil.GetDateFormat(), System.DateTime.MinValue) < System.TimeSpan.FromHours(1));
		System.Globalization.CultureInfo.CurrentCulture = oCulture;
		ParseServer.Stop();
	}

	// the server's config names a newer version (1.1.0) with a reward: the map shows the update popup with the promised
	// coins; once the app runs the latest version (the config names 1.0.0), the next start queues them as a credit, which
	// creditconfirm_complete grants once; the start after grants nothing
	[Fact]
	public void TheAppUpdateRewardIsGrantedOnceAndSaved()
	{
		if (FreshStart.Elsewhere(this)) return;
		SeedConfig(("Game AppUpdateLatestGooglePlayVersion", "1.1.0"), ("Game AppUpdateRewardAmount", "50"));
		FromTheStart.ToMap(60);
		Assert.Equal(new[] { "50" }, Labels("Reward"));
		Assert.Equal(50, zFriendFlixUser.GetNumCachedCoinsForAppUpdate());
		Scenes.Click("cancel");
		ParseServer.Stop();

		string sGameData = ParseServer.Url + "classes/GameData/" + ParseServer.GetObjects("GameData")[0]["objectId"];
		string sConfig = "[{\"Parameter\":\"Game AppUpdateLatestGooglePlayVersion\",\"Value\":\"1.0.0\"}]";
		using (System.Net.Http.HttpClient oHttp = new System.Net.Http.HttpClient())
		{
			ParseServer.Start();
			oHttp.PutAsync(sGameData, new System.Net.Http.StringContent("{\"GameConfig\":" + System.Text.Json.JsonSerializer.Serialize(sConfig) + "}")).Result.EnsureSuccessStatusCode();
		}
		FromTheStart.ToMap(60);
		int nCoins = Coins();
		Assert.Equal(new[] { "50" }, Labels("AmountLabel"));
		Scenes.Click("creditconfirm_complete");
		EngineLoop.RunFrames(60);
		Assert.Equal(nCoins + 50, Coins());
		Assert.Equal(0, zFriendFlixUser.GetNumCachedCoinsForAppUpdate());
		Assert.Equal(string.Empty, LocalSaveData.getString("CreditsEarned", string.Empty));
		ParseServer.Stop();

		FromTheStart.ToMap(60);
		Assert.False(Shown("creditconfirm_complete"));
		Assert.Empty(Labels("Reward"));
		Assert.Equal(nCoins + 50, Coins());
		ParseServer.Stop();
	}

	// a newer version named by a plain number (2, which the config keeps as a number) shows the update popup too
	[Fact]
	public void AnUpdateNamedByANumberShowsItsPopup()
	{
		if (FreshStart.Elsewhere(this)) return;
		SeedConfig(("Game AppUpdateLatestGooglePlayVersion", "2"), ("Game AppUpdateRewardAmount", "50"));
		FromTheStart.ToMap(60);
		Assert.Equal(new[] { "50" }, Labels("Reward"));
		ParseServer.Stop();
	}

	static string Message(string sID, string sPrefab, int nFromDays, int nToDays)
	{
		System.Func<int, string> Day = n => System.DateTime.UtcNow.AddDays(n).ToString("o");
		return ZMiniJSON.Encode(new System.Collections.Hashtable
		{
			{ "MessageID", sID }, { "StartDate", Day(nFromDays) }, { "EndDate", Day(nToDays) }, { "HardEndDate", Day(nToDays) }, { "TotalNumberTimesShownMax", 1 }, { "PrefabName", sPrefab },
		});
	}

	// the Halloween promotion inside its window (LimitedTimePromotions FreeHolloweenMummyCatOutfitPromotion_2015) and its
	// server message: the map shows the popup, whose NGUI button (OnEquipNow) equips the free outfit, saved
	[Fact]
	public void TheHalloweenPromotionEquipsItsFreeOutfit()
	{
		if (FreshStart.Elsewhere(this)) return;
		string sWindow = System.DateTime.UtcNow.AddDays(-1).ToString("o") + "," + System.DateTime.UtcNow.AddDays(1).ToString("o");
		SeedConfig(("Game FreeHolloweenMummyCatPromotionRequiredLevel", "0"), ("LimitedTimePromotions FreeHolloweenMummyCatOutfitPromotion_2015", "outfit_mummy_cat," + sWindow),
			("DynamicMessage mummycat", Message("mummycat", "UILimitedTimeMummyCatOutfitPromotion", -1, 1)));
		FromTheStart.ToMap(100);
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UILimitedTimeMummyCatOutfitPromotion>() != null, 300), "no promotion");
		Assert.True(LimitedTimePromotions.instance.IsPromotionAvailable("FreeHolloweenMummyCatOutfitPromotion_2015"));
		EngineLoop.RunFrames(60);

		Scenes.Click("EquipNow");
		int nOutfit = 0, nVariation;
		Assert.True(EngineLoop.RunUntil(() => zFriendFlixUser.GetEquippedOutfit(zCurrentUser.instance, out nOutfit, out nVariation) && nOutfit == 2, 600), "outfit " + nOutfit);
		EngineLoop.RunFrames(120);
		Assert.Equal("map", Scenes.GameState());
		Assert.True(zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, 2));
		ParseServer.Stop();
	}

	// the Amazon coins sale's server message inside its window: its NGUI ok button (OnOkButtonClicked) opens the coin store;
	// a message whose window has passed shows nothing
	[Fact]
	public void TheAmazonCoinsPromotionOpensTheCoinStore()
	{
		if (FreshStart.Elsewhere(this)) return;
		SeedConfig(("DynamicMessage oldamazon", Message("oldamazon", "UIAmazonCoinsPromotionPopup", -3, -2)), ("DynamicMessage amazon", Message("amazon", "UIAmazonCoinsPromotionPopup", -1, 1)));
		FromTheStart.ToMap(100);
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIAmazonCoinsPromotionPopup>() != null, 300), "no promotion");
		Assert.DoesNotContain("oldamazon", zCurrentUser.instance.getString("DynamicMessageSaveData", string.Empty, UserDataStore.LocalAndServer));

		Scenes.Click("Ok");
		EngineLoop.RunFrames(30);
		Assert.Equal(new[] { "0.99", "4.99" }, Labels("Price"));
		Assert.Null(Object.FindObjectOfType<UIAmazonCoinsPromotionPopup>());
		ParseServer.Stop();
	}
}
