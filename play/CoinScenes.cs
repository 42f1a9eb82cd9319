using System;
using System.Collections.Generic;
using UnityEngine;

// The coin store's scene parts: the Play store's billing on the device, the products that the game
// scene's IAPManager and Invoker (CoinPurchaseProducts) hold, the coin store prefab that UIGlobal shows,
// and the system dialog that tells a failed purchase. No art.
public static class CoinScenes
{
	public static void Register()
	{
		GoogleIAB.Install();
		EngineLoop.RegisterResource("CoinStore", CoinStore);
		EngineLoop.RegisterResource("CoinStoreEntry", CoinStoreEntry);
		EngineLoop.RegisterResource("SystemDialog", SystemDialog);
		EngineLoop.RegisterResource("IAPGiftBundleConfirm", GiftConfirm);
		EngineLoop.RegisterResource("GiftDisplay/GiftDisplayRes", () => Scenes.Asset("GiftDisplayRes"));
		EngineLoop.AddToScene("init", Products);
		EngineLoop.AddToScene("map", () =>
		{
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_OutfitReward", "UIOutfitReward");
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_CreditConfirmation", "UICreditConfirmation");
			Scenes.Set(GameObject.Find("Map"), "Map", "m_UI.m_AppUpdate", "UIAppUpdate");
			// the sales that the game config holds, set up as the map opens
			Scenes.Obj(GameObject.Find("Map").transform, "LimitedTimePromotions", "LimitedTimePromotions");
			Scenes.Obj(GameObject.Find("Map").transform, "DynamicSaleSystem", "DynamicSaleSystem");
			// the chef shop's door: the map stage's exit by the HUD's chef shop button
			Scenes.Obj(GameObject.Find("Map").transform, "ChefShopExit", "StageSet m_ButtonZExit=chefshop m_NextState=chefshop");
		});
		EngineLoop.RegisterResource("UICoinPromotionOffer", CoinPromotionOffer);
		EngineLoop.RegisterResource("UIOutfitSpecialOffer", OutfitSpecialOffer);
		EngineLoop.RegisterResource("UIDynamicSalePopup", DynamicSale);
		EngineLoop.RegisterResource("DynamicSaleItem", DynamicSaleItem);
		EngineLoop.RegisterResource("UICreditConfirmation", CreditConfirmation);
		EngineLoop.RegisterResource("UIAppUpdate", AppUpdate);
		EngineLoop.RegisterResource("UIStarterPack", StarterPack);
		EngineLoop.RegisterResource("UILimitedTimeMummyCatOutfitPromotion", MummyCatPromotion);
		EngineLoop.RegisterResource("UIAmazonCoinsPromotionPopup", AmazonCoinsPromotion);
		EngineLoop.RegisterScene("chefshop", () => Scenes.Obj("ChefShopLauncher", "ChefShopLauncher", "StageSet m_NextState=map").GetComponent<ChefShopLauncher>().m_ShopPrefab = (GameObject)Resources.Load("ChefShop"));
		EngineLoop.RegisterResource("ChefShop", ChefShop);
		EngineLoop.RegisterResource("ChefShopHelpPopup", ChefShopHelp);
		EngineLoop.RegisterResource("Outfits/SpaceChef", () => ChefModel("SpaceChef"));
		EngineLoop.RegisterResource("Outfits/SpaceHat", () => Scenes.Obj("SpaceHat"));
		EngineLoop.RegisterResource("UIOutfitReward", OutfitReward);
		EngineLoop.RegisterResource("OutfitRewardEntry", OutfitRewardEntry);
		// the prefabs that these parts add to, each registered once, after the builders before it
		EngineLoop.AddToResource("UIMapHUD", oHud =>
		{
			Bank(oHud.transform, "showcoinstore_map");
			Scenes.Obj(oHud.transform, "ChefShopButton", "UIButtonZ m_ClickCommand=chefshop");
		});
		EngineLoop.AddToResource("UIGlobal", oUI =>
		{
			UIGlobal.ui oParts = oUI.GetComponent<UIGlobal>().m_UI;
			oParts.m_CoinStorePrefab = (GameObject)Resources.Load("CoinStore");
			oParts.dialogPrefab = oParts.dialogPrefab ?? (GameObject)Resources.Load("SystemDialog");
			oParts.m_IAPGiftBundleConfirmPrefab = (GameObject)Resources.Load("IAPGiftBundleConfirm");
		});
	}

	// a bank button with the coin balance on it
	public static GameObject Bank(Transform tParent, string sCommand)
	{
		GameObject oBank = Scenes.Obj(tParent, "BankButton", "UIButtonZ m_ClickCommand=" + sCommand, "UIBankButton");
		GameObject oCoins = Scenes.Obj(oBank.transform, "Coins", "UILabel", "UIConnector m_ProcessType=CoinBalance m_UpdateRate=4");
		oCoins.GetComponent<UIConnector>().m_Component = oCoins.GetComponent<UILabel>();
		return oBank;
	}

	// the bundled gift's popup: the gift shows under its display root, the collect button takes it
	static GameObject GiftConfirm()
	{
		GameObject oPopup = Scenes.Obj("IAPGiftBundleConfirm", "UIIAPGiftConfirmation");
		oPopup.GetComponent<UIIAPGiftConfirmation>().m_AnimatedDisplayRoot = Scenes.Obj(oPopup.transform, "Display");
		Scenes.Obj(oPopup.transform, "Collect", "UIButtonZ m_ClickCommand=collect_confirm");
		return oPopup;
	}

	// this build's own products (the game's are in a scene file that isn't here)
	static void Products()
	{
		GameObject oGame = GameObject.Find("Game");
		IAPManager oIAP = oGame.GetComponentInChildren<IAPManager>();
		IAPManager.zIAPProduct oSmall = IAP("coins.small", "100", "0.99");
		// its bundled gift: 50 coins, once
		Scenes.Set(oSmall, "m_BundledGifts", new List<IAPManager.zIAPProduct.BundledGift> { new IAPManager.zIAPProduct.BundledGift { m_GiftType = zFriendFlixUser.GiftTypes.Coins, m_Quantity = 50, m_MaxClaims = 1 } });
		oIAP.m_IAPProducts.Add(oSmall);
		oIAP.m_IAPProducts.Add(IAP("coins.large", "550", "4.99"));
		// the starter pack that the puzzle's out-of-moves flow offers (not in the coin store)
		IAPManager.zIAPProduct oStarter = IAP(UIStarterPack.IAP_ID_STARTERPACK, "500", "1.99");
		oStarter.m_DisplayInStore = false;
		oIAP.m_IAPProducts.Add(oStarter);
		EngineLoop.AddToScene("puzzle", () => Scenes.Set(UnityEngine.Object.FindObjectOfType<Puzzle>().gameObject, "Puzzle", "m_UI.m_StarterPackOffer", "UIStarterPack"));

		if (UnityEngine.Object.FindObjectOfType<zCrazyKitchenCredits>() == null)
		{
			Scenes.Obj(oGame.transform, "zCrazyKitchenCredits", "zCrazyKitchenCredits");
		}
		if (UnityEngine.Object.FindObjectOfType<DynamicMessagingSystem>() == null)
		{
			Scenes.Obj(oGame.transform, "DynamicMessagingSystem", "DynamicMessagingSystem");
		}
		if (UnityEngine.Object.FindObjectOfType<Analytics>() == null)
		{
			Scenes.Obj(oGame.transform, "Analytics", "Analytics");
		}
		// the default chef model that ChefShop's ChefBuilders dress (the heads are the photo scenes' head pool), which the map's level set gives
		for (int i = 1; i <= 3; i++)
		{
			EngineLoop.AddToResource<CommonLevelSetRes>("PuzzleSets/Chapter" + i + "/CommonLevelSetRes", oCommon => oCommon.m_Chef = ChefModel("Chef"));
		}
		// the coin products, all there when the Invoker wakes: the lives, more moves and time, the powerups (three for 30
		// coins), and the chef shop's outfit (two colours): its coin price, its daily coin bonus and extra heart
		List<CoinPurchaseProduct> aProducts = Scenes.Obj(oGame.transform, "Invoker", "CoinPurchaseProducts").GetComponent<CoinPurchaseProducts>().m_Products;
		aProducts.AddRange(new[] { CoinProduct("PowerupBasket", 50, 3), CoinProduct("refilllives", 90, 5), CoinProduct("goldenheart_1", 100, 24), CoinProduct("moremoves", 90, 5), CoinProduct("moretime", 90, 15) });
		foreach (string sPowerup in new List<string>(PowerupScenes.InGame) { "Booster", "ExtraMoves" })
		{
			aProducts.Add(CoinProduct("powerup_" + sPowerup, 30, 3));
		}
		aProducts.Add(CoinProduct("chef_space", 50, 1));
		ChefShopManager.ChefOutfit oOutfit = new ChefShopManager.ChefOutfit { m_Identifier = 1, m_CoinProductIdentifier = "chef_space", m_DisplayName = "#Outfit_Space", m_DailyBonus = 10, m_MaxHearts = 1 };
		oOutfit.m_Variations = new List<ChefShopManager.ChefOutfit.Variation>();
		foreach (Color oColor in new[] { Color.red, Color.blue })
		{
			oOutfit.m_Variations.Add(new ChefShopManager.ChefOutfit.Variation { m_ChefOutfitPrefabName = "Outfits/SpaceChef", m_FriendOutfitPrefabName = "", m_HatPrefabName = "Outfits/SpaceHat", m_Color = oColor });
		}
		ChefShopManager oChefShopManager = Scenes.Obj(oGame.transform, "ChefShopManager", "ChefShopManager").GetComponent<ChefShopManager>();
		oChefShopManager.m_ChefOutfits.Add(oOutfit);
		// the limited time outfit that the Halloween promotion gives away (owned by all), off until the promotion's window
		ChefShopManager.ChefOutfit oMummyCat = new ChefShopManager.ChefOutfit { m_Identifier = 2, m_CoinProductIdentifier = "outfit_mummy_cat", m_DisplayName = "#Outfit_MummyCat", m_LimitedTime = true, m_Enabled = false, m_AlwaysOwned = true };
		oMummyCat.m_Variations = new List<ChefShopManager.ChefOutfit.Variation> { oOutfit.m_Variations[0] };
		oChefShopManager.m_ChefOutfits.Add(oMummyCat);
	}

	static GameObject ChefModel(string sName)
	{
		GameObject oChef = Scenes.Obj(sName, "Chef");
		Scenes.Obj(oChef.transform, "neck_joint");
		return oChef;
	}

	static IAPManager.zIAPProduct IAP(string sID, string sQuantity, string sPrice)
	{
		IAPManager.zIAPProduct oProduct = new IAPManager.zIAPProduct();
		foreach (string sField in new[] { "m_FacebookProductURL", "m_FacebookProductIconURL", "m_Description", "m_DealTextBase", "m_CurrencyCode", "m_SpriteName" })
		{
			Scenes.Set(oProduct, sField, "");
		}
		Scenes.Set(oProduct, "m_BundledGifts", new List<IAPManager.zIAPProduct.BundledGift>());
		Scenes.Set(oProduct, "m_Identifier", sID);
		Scenes.Set(oProduct, "m_Title", "#IAP_" + sID);
		Scenes.Set(oProduct, "m_QuantityBase", sQuantity);
		Scenes.Set(oProduct, "m_Price", sPrice);
		Scenes.Set(oProduct, "m_Consumable", "true");
		return oProduct;
	}

	public static CoinPurchaseProduct CoinProduct(string sID, int nCost, int nQuantity)
	{
		CoinPurchaseProduct oProduct = new CoinPurchaseProduct();
		Scenes.Set(oProduct, "m_ID", sID);
		Scenes.Set(oProduct, "m_Cost", nCost);
		Scenes.Set(oProduct, "m_Quantity", nQuantity);
		return oProduct;
	}

	static GameObject CoinStore()
	{
		GameObject oStore = Scenes.Obj("CoinStore", "UICoinStore");
		GameObject oReady = Scenes.Obj(oStore.transform, "Ready");
		GameObject oGrid = Scenes.Obj(oReady.transform, "Grid", "UIGrid");
		GameObject oNotReady = Scenes.Obj(oStore.transform, "NotReady");
		GameObject oConnecting = Scenes.Obj(oNotReady.transform, "Connecting");
		GameObject oNotSupported = Scenes.Obj(oNotReady.transform, "BillingNotSupported", "UILabel text=#IAP_BillingNotSupported");
		GameObject oMessage = Scenes.Obj(oNotReady.transform, "Message", "UILabel text=#IAP_ContactingStore");
		Scenes.Obj(oStore.transform, "Close", "UIButtonZ m_ClickCommand=cancelbank");
		UICoinStore oCoinStore = oStore.GetComponent<UICoinStore>();
		oCoinStore.m_IAPEntryPrefab = (GameObject)Resources.Load("CoinStoreEntry");
		oCoinStore.m_ReadyGroup = oReady;
		oCoinStore.m_Grid = oGrid.GetComponent<UIGrid>();
		oCoinStore.m_NotReadyGroup = oNotReady;
		oCoinStore.m_ConnectingIcon = oConnecting;
		oCoinStore.m_BillingNotSupportedLabel = oNotSupported.GetComponent<UILabel>();
		oCoinStore.m_NotReadyMessageLabel = oMessage.GetComponent<UILabel>();
		return oStore;
	}

	static GameObject SystemDialog()
	{
		GameObject oDialog = Scenes.Obj("SystemDialog", "UISystemDialog");
		oDialog.GetComponent<UISystemDialog>().m_Description = Scenes.Label(oDialog.transform, "Description");
		Scenes.Obj(oDialog.transform, "Ok", "UIButtonZ m_ClickCommand=cancelsystemdialog");
		return oDialog;
	}

	static GameObject CoinStoreEntry()
	{
		GameObject oEntry = Scenes.Obj("Entry", "UICoinIAP");
		UICoinIAP oIAP = oEntry.GetComponent<UICoinIAP>();
		oIAP.m_Title = Scenes.Label(oEntry.transform, "Title");
		oIAP.m_Quantity = Scenes.Label(oEntry.transform, "Quantity");
		oIAP.m_Price = Scenes.Label(oEntry.transform, "Price");
		Scenes.Obj(oEntry.transform, "Buy", "UIButtonZ m_ClickCommand=buycoins").GetComponent<UIButtonZ>().m_Owner = oEntry;
		return oEntry;
	}

	// the chef shop: the outfits' slots (the outfit, then the default), the outfit's labels, the buy, equip, colour,
	// help and back buttons
	static GameObject ChefShop()
	{
		GameObject oShop = Scenes.Obj("ChefShop", "ChefShop");
		Transform t = oShop.transform;
		ChefShop oChefShop = oShop.GetComponent<ChefShop>();
		GameObject oGrid = Scenes.Obj(Scenes.Obj(t, "ScrollView").transform, "Grid", "UICharacterSelectGrid", "UICenterOnChild");
		oChefShop.m_Grid = oGrid.GetComponent<UICharacterSelectGrid>();
		string[] aOutfits = { "chef_space", "default" };
		for (int i = 0; i < aOutfits.Length; i++)
		{
			GameObject oSlot = Scenes.Obj(oGrid.transform, "Slot" + (i + 1), "ChefShopSlot m_ChefShopOutfit=" + aOutfits[i], "UIButtonZ m_ClickCommand=chefshopslot");
			Scenes.Obj(oSlot.transform, "check");
			GameObject oAvatar = Scenes.Obj(oSlot.transform, "pf_local_friend_avatar");
			Scenes.Obj(oAvatar.transform, "owned_fx", "ParticleSystem");
			Scenes.Obj(oAvatar.transform, "unlock_fx");
			// the colours' places, each with the builder of its chef model
			Scenes.Obj(Scenes.Obj(oAvatar.transform, "position01").transform, "Chef", "ChefBuilder m_BuildImmediately=false");
			Scenes.Obj(Scenes.Obj(oAvatar.transform, "position02").transform, "Chef", "ChefBuilder m_BuildImmediately=false");
		}
		oChefShop.m_EquipButton = Scenes.Obj(t, "Equip", "UIButtonZ m_ClickCommand=equipcharacter");
		oChefShop.m_EquipButtonCheck = Scenes.Obj(oChefShop.m_EquipButton.transform, "Check");
		oChefShop.m_EquipButtonUse = Scenes.Obj(oChefShop.m_EquipButton.transform, "Use");
		oChefShop.m_BuyButton = Scenes.Obj(t, "Buy", "UIButtonZ m_ClickCommand=confirmBuyCharacter");
		oChefShop.m_PriceLabel = Scenes.Label(t, "Price");
		oChefShop.m_OutfitNameLabel = Scenes.Label(t, "OutfitName");
		oChefShop.m_OutfitDailyBonusValueLabel = Scenes.Label(t, "DailyBonus");
		oChefShop.m_OutfitDailyBonusAdditionalValueLabel = Scenes.Label(t, "DailyBonusAdded");
		oChefShop.m_OutfitMaxHeartsValueLabel = Scenes.Label(t, "MaxHearts");
		oChefShop.m_TotalDailyBonusValueLabel = Scenes.Label(t, "TotalDailyBonus");
		oChefShop.m_TotalMaxHeartsValueLabel = Scenes.Label(t, "TotalMaxHearts");
		GameObject[] aVariations = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			aVariations[i] = Scenes.Obj(t, "Variation" + (i + 1), "UIButtonZ m_ClickCommand=selectOutfitVariation m_IntData=" + i);
			Scenes.Obj(aVariations[i].transform, "color", "UISprite");
			Scenes.Obj(aVariations[i].transform, "border");
		}
		oChefShop.m_VariationButton1 = aVariations[0];
		oChefShop.m_VariationButton2 = aVariations[1];
		oChefShop.m_VariationCheckmark1 = Scenes.Obj(aVariations[0].transform, "Checkmark");
		oChefShop.m_VariationCheckmark2 = Scenes.Obj(aVariations[1].transform, "Checkmark");
		oChefShop.m_OutfitHelpPopupPrefab = (GameObject)Resources.Load("ChefShopHelpPopup");
		oChefShop.m_HelpButton = Scenes.Obj(t, "Help", "UIButtonZ m_ClickCommand=showHelp");
		// the totals' heart slots, and the heart and coin that a bought outfit's bonus sends to them
		oChefShop.m_TotalInfo = Scenes.Obj(t, "TotalInfo");
		for (int i = 1; i <= 12; i++)
		{
			GameObject oSlot = Scenes.Obj(oChefShop.m_TotalInfo.transform, "heart_slot_" + i);
			Scenes.Obj(oSlot.transform, "heart");
			Scenes.Obj(oSlot.transform, "heart_added");
			Scenes.Obj(oSlot.transform, "fx_heart_unlock").SetActive(false);
		}
		oChefShop.m_AnimHeartPrefab = Scenes.Obj(t, "AnimHeart");
		oChefShop.m_AnimCoinPrefab = Scenes.Obj(t, "AnimCoin");
		Scenes.Obj(t, "Back", "UIButtonZ m_ClickCommand=backbutton");
		return oShop;
	}

	static GameObject ChefShopHelp()
	{
		GameObject oPopup = Scenes.Obj("ChefShopHelpPopup", "ChefShopHelpPopup");
		ChefShopHelpPopup oHelp = oPopup.GetComponent<ChefShopHelpPopup>();
		oHelp.m_HeartsLabel = Scenes.Label(oPopup.transform, "Hearts");
		oHelp.m_CoinsLabel = Scenes.Label(oPopup.transform, "Coins");
		Scenes.Obj(oPopup.transform, "Close", "UIButtonZ m_ClickCommand=cancelChefShopHelp");
		return oPopup;
	}

	// the owned outfits' daily coin bonus: an entry per outfit, the collect button
	static GameObject OutfitReward()
	{
		GameObject oPopup = Scenes.Obj("UIOutfitReward", "UIOutfitReward");
		UIOutfitReward oReward = oPopup.GetComponent<UIOutfitReward>();
		oReward.m_OutfitRewardEntry = (GameObject)Resources.Load("OutfitRewardEntry");
		oReward.m_Grid = Scenes.Obj(oPopup.transform, "Grid", "UIGrid").GetComponent<UIGrid>();
		oReward.m_CollectButton = Scenes.Obj(oPopup.transform, "Collect", "UIButtonZ m_ClickCommand=collect_outfit_reward");
		return oPopup;
	}

	static GameObject OutfitRewardEntry()
	{
		GameObject oEntry = Scenes.Obj("Entry", "UIOutfitRewardEntry");
		UIOutfitRewardEntry oReward = oEntry.GetComponent<UIOutfitRewardEntry>();
		oReward.m_OutfitName = Scenes.Label(oEntry.transform, "OutfitName");
		oReward.m_OutfitBonusQuantity = Scenes.Label(oEntry.transform, "Bonus");
		oReward.m_PlusSign = Scenes.Label(oEntry.transform, "Plus");
		oReward.m_Checkmark = Scenes.Obj(oEntry.transform, "Checkmark");
		return oEntry;
	}

	// an NGUI button that sends its click to the popup's method (UIButtonMessage)
	static void Send(GameObject oPopup, string sName, string sFunction)
	{
		GameObject oButton = Scenes.Obj(oPopup.transform, sName);
		oButton.AddComponent<UIButton>();
		UIButtonMessage oMessage = oButton.AddComponent<UIButtonMessage>();
		oMessage.target = oPopup;
		oMessage.functionName = sFunction;
	}

	// the Halloween promotion's server message: the outfit's chef model, equip now / no / cancel
	static GameObject MummyCatPromotion()
	{
		GameObject oPopup = Scenes.Obj("UILimitedTimeMummyCatOutfitPromotion", "UIDynamicMessagePopup", "UILimitedTimeMummyCatOutfitPromotion");
		UILimitedTimeMummyCatOutfitPromotion oPromotion = oPopup.GetComponent<UILimitedTimeMummyCatOutfitPromotion>();
		oPromotion.m_ChefBuilder = Scenes.Obj(oPopup.transform, "Chef", "ChefBuilder m_BuildImmediately=false").GetComponent<ChefBuilder>();
		Send(oPopup, "EquipNow", "OnEquipNow");
		Send(oPopup, "Unequip", "OnUnequip");
		Send(oPopup, "Close", "OnClose");
		oPromotion.m_YesButton = oPopup.transform.Find("EquipNow").gameObject;
		oPromotion.m_NoButton = oPopup.transform.Find("Unequip").gameObject;
		oPromotion.m_CancelButton = oPopup.transform.Find("Close").gameObject;
		return oPopup;
	}

	// the Amazon coins sale's server message: its ok opens the coin store
	static GameObject AmazonCoinsPromotion()
	{
		GameObject oPopup = Scenes.Obj("UIAmazonCoinsPromotionPopup", "UIDynamicMessagePopup", "UIAmazonCoinsPromotionPopup");
		Send(oPopup, "Ok", "OnOkButtonClicked");
		return oPopup;
	}

	// the starter pack's offer: the product's entry, the extras it adds, the buy and cancel buttons
	static GameObject StarterPack()
	{
		GameObject oPopup = Scenes.Obj("UIStarterPack", "UIStarterPack");
		UIStarterPack oPack = oPopup.GetComponent<UIStarterPack>();
		GameObject oEntry = Scenes.Obj(oPopup.transform, "Pack", "UICoinIAP");
		oPack.m_IAPSetup = oEntry.GetComponent<UICoinIAP>();
		oPack.m_IAPSetup.m_Title = Scenes.Label(oEntry.transform, "Title");
		oPack.m_IAPSetup.m_Quantity = Scenes.Label(oEntry.transform, "Quantity");
		oPack.m_IAPSetup.m_Price = Scenes.Label(oEntry.transform, "Price");
		oPack.m_ExtrasCount = Scenes.Label(oPopup.transform, "ExtrasCount");
		oPack.m_ExtrasMessage = Scenes.Label(oPopup.transform, "ExtrasMessage");
		Scenes.Obj(oPopup.transform, "Buy", "UIButtonZ m_ClickCommand=buystarterpack");
		Scenes.Obj(oPopup.transform, "Cancel", "UIButtonZ m_ClickCommand=cancelstarterpack");
		return oPopup;
	}

	// a queued credit's confirmation: what it gives, how many, the button that takes it
	static GameObject CreditConfirmation()
	{
		GameObject oPopup = Scenes.Obj("UICreditConfirmation", "UICreditConfirmation");
		UICreditConfirmation oCredit = oPopup.GetComponent<UICreditConfirmation>();
		oCredit.m_Title = Scenes.Label(oPopup.transform, "Title");
		oCredit.m_Description = Scenes.Label(oPopup.transform, "Description");
		oCredit.m_AmountParent = Scenes.Obj(oPopup.transform, "Amount");
		oCredit.m_AmountLabel = Scenes.Label(oCredit.m_AmountParent.transform, "AmountLabel");
		oCredit.m_Icon = Scenes.Obj(oPopup.transform, "Icon", "UISprite").GetComponent<UISprite>();
		Scenes.Obj(oPopup.transform, "Ok", "UIButtonZ m_ClickCommand=creditconfirm_complete");
		return oPopup;
	}

	// the newer version's popup: with a reward, the promised coins; its text, the close button
	static GameObject AppUpdate()
	{
		GameObject oPopup = Scenes.Obj("UIAppUpdate", "UIAppUpdate");
		UIAppUpdate oUpdate = oPopup.GetComponent<UIAppUpdate>();
		oUpdate.m_IncentivizedObject = Scenes.Obj(oPopup.transform, "Incentivized");
		GameObject oReward = Scenes.Obj(oUpdate.m_IncentivizedObject.transform, "Reward", "UILabel", "UIConnector m_ProcessType=AppUpdateRewardQuantity");
		oReward.GetComponent<UIConnector>().m_Component = oReward.GetComponent<UILabel>();
		oUpdate.m_NonIncentivizedObject = Scenes.Obj(oPopup.transform, "NonIncentivized");
		oUpdate.m_UpdateText = Scenes.Label(oPopup.transform, "UpdateText");
		Scenes.Obj(oPopup.transform, "Close", "UIButtonZ m_ClickCommand=cancel");
		return oPopup;
	}

	// the coin sale's popup, a server message: the coins with the sale's bonus, the price, the buy button
	static GameObject CoinPromotionOffer()
	{
		GameObject oPopup = Scenes.Obj("UICoinPromotionOffer", "UIDynamicMessagePopup", "UICoinPromotionOffer");
		UICoinPromotionOffer oOffer = oPopup.GetComponent<UICoinPromotionOffer>();
		oOffer.m_AmountLabel = Scenes.Label(oPopup.transform, "Amount");
		oOffer.m_OldAmountLabel = Scenes.Label(oPopup.transform, "OldAmount");
		oOffer.m_BonusCoinsLabel = Scenes.Label(oPopup.transform, "Bonus");
		oOffer.m_PriceLabel = Scenes.Label(oPopup.transform, "Price");
		Scenes.Obj(oPopup.transform, "Buy", "UIButtonZ").GetComponent<UIButtonZ>().m_ClickCommand = "buy coin promotion offer now";
		Scenes.Obj(oPopup.transform, "Close", "UIButtonZ m_ClickCommand=message_seen");
		return oPopup;
	}

	// the outfit sale's popup, a server message: the outfit's price and discount, its hearts and daily coins, the buy,
	// chef shop and cancel buttons
	static GameObject OutfitSpecialOffer()
	{
		GameObject oPopup = Scenes.Obj("UIOutfitSpecialOffer", "UIDynamicMessagePopup", "UIOutfitSpecialOffer");
		UIOutfitSpecialOffer oOffer = oPopup.GetComponent<UIOutfitSpecialOffer>();
		oOffer.m_PriceLabel = Scenes.Label(oPopup.transform, "Price");
		oOffer.m_PercentOffLabel = Scenes.Label(oPopup.transform, "PercentOff");
		oOffer.m_HeartsLabel = Scenes.Label(oPopup.transform, "Hearts");
		oOffer.m_CoinBonusLabel = Scenes.Label(oPopup.transform, "CoinBonus");
		oOffer.m_BuyNowButton = Scenes.Obj(oPopup.transform, "Buy", "UIButtonZ");
		oOffer.m_BuyNowButton.GetComponent<UIButtonZ>().m_ClickCommand = "buy special offer outfit now";
		oOffer.m_ChefShopButton = Scenes.Obj(oPopup.transform, "ChefShop", "UIButtonZ");
		oOffer.m_ChefShopButton.GetComponent<UIButtonZ>().m_ClickCommand = "outfit special offer confirm";
		oOffer.m_CancelButton = Scenes.Obj(oPopup.transform, "Close", "UIButtonZ m_ClickCommand=message_seen");
		return oPopup;
	}

	// the dynamic sale's popup: its title, one product's place, the cancel button
	static GameObject DynamicSale()
	{
		GameObject oPopup = Scenes.Obj("UIDynamicSalePopup", "UIDynamicSalePopup");
		UIDynamicSalePopup oSale = oPopup.GetComponent<UIDynamicSalePopup>();
		UIDynamicSalePopup.Layout oLayout = new UIDynamicSalePopup.Layout { m_GameObject = Scenes.Obj(oPopup.transform, "OneProduct") };
		oLayout.m_Slots = new List<UIDynamicSalePopup.Layout.Slot> { new UIDynamicSalePopup.Layout.Slot { m_SlotPrefab = (GameObject)Resources.Load("DynamicSaleItem"), m_Transform = oLayout.m_GameObject.transform } };
		oSale.m_Layouts.Add(oLayout);
		oSale.m_DynamicLabels.Add(new UIDynamicSalePopup.DynamicLabel { m_Key = "Title", m_Label = Scenes.Label(oPopup.transform, "Title") });
		oSale.m_CancelButton = Scenes.Obj(oPopup.transform, "Cancel", "UIButtonZ m_ClickCommand=cancel_sale").GetComponent<UIButtonZ>();
		return oPopup;
	}

	static GameObject DynamicSaleItem()
	{
		GameObject oItem = Scenes.Obj("Item", "UIDynamicSaleItemSlot");
		UIDynamicSaleItemSlot oSlot = oItem.GetComponent<UIDynamicSaleItemSlot>();
		oSlot.m_PriceLabel = Scenes.Label(oItem.transform, "Price");
		oSlot.m_CoinIcons.Add(new UIDynamicSaleItemSlot.CoinIcon { m_GameObject = Scenes.Obj(oItem.transform, "Coins"), m_Key = "", m_AmountLabel = Scenes.Label(oItem.transform, "Quantity") });
		Scenes.Obj(oItem.transform, "Buy", "UIButtonZ m_ClickCommand=buy_sale_item").GetComponent<UIButtonZ>().m_Owner = oItem;
		return oItem;
	}
}
