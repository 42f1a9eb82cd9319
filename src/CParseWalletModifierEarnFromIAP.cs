using System.Collections.Generic;
using UnityEngine;

public class CParseWalletModifierEarnFromIAP : CParseWalletModifierEarn
{
	System.Collections.Generic.List<IAPManager.zIAPProduct> m_pProductList;

	string m_sCachedBundledGiftTable;

	public CParseWalletModifierEarnFromIAP(int nTotalCoinsToAdd, System.Collections.Generic.List<IAPManager.zIAPProduct> pProductList)
		: base(nTotalCoinsToAdd)
	{
		m_pProductList = pProductList;

		m_sCachedBundledGiftTable = null;
	}

	public CParseWalletModifierEarnFromIAP(IAPManager.zIAPProduct pProduct)
		: base(pProduct.quantityTotal)
	{
		m_pProductList = new System.Collections.Generic.List<IAPManager.zIAPProduct>();
		m_pProductList.Add(pProduct);

		m_sCachedBundledGiftTable = null;
	}



	//override
	protected override void ModifyInternal(ParseUserData oPUD)
	{
		m_sCachedBundledGiftTable = zCurrentUser.instance.getString("IAPBundledGifts", string.Empty, UserDataStore.Local);

		//loop through all the products that were included in the purchase,
		//grab all of the Credits and add them in to this users account.
		m_nTotalPurchaseCents = 0;
		foreach (IAPManager.zIAPProduct oProduct in m_pProductList)
		{
			int nAmount = oProduct.quantityTotal;
			float fCentsPerCoin = zFriendFlixUser.CalcIAPProductCentsPerQuantity(oProduct);

			//add this purchase for wallet stats
			string kPurchaseKey = zFriendFlixUser.CalcCoinBucketKey("IAP", fCentsPerCoin);
			m_nTotalPurchaseCents += Mathf.RoundToInt(fCentsPerCoin * nAmount);

			zCurrentUser.instance.EarnCoins(nAmount, kPurchaseKey);

			foreach (IAPManager.zIAPProduct.BundledGift oGift in oProduct.bundledGifts)
			{
				IAPManager.instance.QueueBundledGift(oGift, false);
			}
		}
	}

	protected override void RevertInternal(ParseUserData oPUD)
	{
		//we only need to do this, because the rest of the functionality is wrapped in completely revertable changes (wallet changes, notificationjson, etc).
		if (m_sCachedBundledGiftTable != null)
		{
			zCurrentUser.instance.setString("IAPBundledGifts", m_sCachedBundledGiftTable, UserDataStore.Local);

			IAPManager.instance.LoadBundledGifts();
		}
	}
}
