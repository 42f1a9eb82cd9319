using System.Linq;
using UnityEngine;
using Xunit;

// The coin store as play/ joins it: the map's bank button opens the store with IAPManager's products,
// and buying one is answered unpaid by the billing stand-in: no coins, the failure dialog.
public class CoinJobsTests
{
	static void ToMap()
	{
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(100);
		if (Labels("Description").Length > 0)
		{
			Scenes.Click("cancelsystemdialog"); // the logged-out Facebook's "login failed"
			EngineLoop.RunFrames(30);
		}
	}

	static string[] Labels(string sName)
	{
		return Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.name == sName).Select(l => l.text).OrderBy(s => s).ToArray();
	}

	[Fact]
	public void TheStoreListsTheProductsAndBuyingIsUnpaid()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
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

	// the out-of-lives popup's "buy lives" (CoinPurchaseProducts.tryPurchaseProductCR): too few coins open the
	// coin store and spend nothing; with enough coins they are spent and the lives refilled
	[Fact]
	public void ACoinPricedProductIsBoughtOnlyWithEnoughCoins()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		int nCost = CoinPurchaseProducts.instance.getProduct("refilllives").Cost;
		Assert.True(zFriendFlixUser.coins(zCurrentUser.instance) < nCost);
		Map.bShowOutOfLivesOnLaunch = true;
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
		EngineLoop.RunFrames(120);

		int nCoins = zFriendFlixUser.coins(zCurrentUser.instance);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(30);
		Assert.Equal(new[] { "0.99", "4.99" }, Labels("Price"));
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		Scenes.Click("cancelbank");
		EngineLoop.RunFrames(60);

		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, nCost);
		Scenes.Click("buy lives");
		EngineLoop.RunFrames(30);
		Assert.Equal(nCoins, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(zFriendFlixUser.MaxLives, Game.Get.progressTracking.life.lives);
		ParseServer.Stop();
	}
}
