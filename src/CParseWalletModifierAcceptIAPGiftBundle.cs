/*
 * Accepts one bundled IAP gift as a wallet change that can be undone. Modify saves the two locally
 * stored gift tables, then asks IAPManager to accept the gift and returns its result. Revert
 * writes those saved tables back and reloads the gifts. A Revert without a prior Modify changes
 * nothing.
 */
using UnityEngine;

public class CParseWalletModifierAcceptIAPGiftBundle : CParseWalletModifier
{
	IAPManager.zIAPProduct.BundledGift m_pGift;

	string m_sCachedBundledGiftTable;
	string m_sCachedBundledGiftClaimedTable;


	public CParseWalletModifierAcceptIAPGiftBundle(IAPManager.zIAPProduct.BundledGift pGift)
	{
		m_pGift = pGift;

		m_sCachedBundledGiftTable = null;
		m_sCachedBundledGiftClaimedTable = null;
	}

	//override
	public override bool Modify(ParseUserData oPUD)
	{
		// The tables are saved before the gift is accepted, so Revert restores the state from
		// before acceptance.
		m_sCachedBundledGiftTable = zCurrentUser.instance.getString("IAPBundledGifts", string.Empty, UserDataStore.Local);
		m_sCachedBundledGiftClaimedTable = zCurrentUser.instance.getString("IAPBundledGiftsClaimed", string.Empty, UserDataStore.Local);

		bool bRes = IAPManager.instance.BundledGiftAccepted(m_pGift);

		return bRes;
	}

	public override void Revert(ParseUserData oPUD)
	{
		bool bReloadBundledGiftFromMemory = false;
		// An empty saved gift table is not written back, while the claimed table is restored
		// whenever it was saved.
		if (!string.IsNullOrEmpty(m_sCachedBundledGiftTable))
		{
			bReloadBundledGiftFromMemory = true;
			zCurrentUser.instance.setString("IAPBundledGifts", m_sCachedBundledGiftTable, UserDataStore.Local);
		}

		if (m_sCachedBundledGiftClaimedTable != null)
		{
			bReloadBundledGiftFromMemory = true;
			zCurrentUser.instance.setString("IAPBundledGiftsClaimed", m_sCachedBundledGiftClaimedTable, UserDataStore.Local);
		}

		if (bReloadBundledGiftFromMemory)
			IAPManager.instance.LoadBundledGifts();
	}
}
