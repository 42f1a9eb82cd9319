/*
 * Fills one sale tile from an IAP product looked up by ID. It sets the price, shows one coin icon
 * chosen by the product's sprite name along with the total quantity, and shows the powerup group
 * whose slot count equals the number of claimable bundled gifts. If the product is unknown,
 * nothing changes. m_IAPProduct stays set so UIDynamicSalePopup can read it when buying.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDynamicSaleItemSlot : MonoBehaviour
{
	[System.Serializable]
	public class CoinIcon
	{
		public GameObject		m_GameObject;
		public string			m_Key;
		public UILabel			m_AmountLabel;
	}

	[System.Serializable]
	public class PowerupSlot
	{
		public ToggleForType	m_ToggleForType;
		
		public GameObject		m_QuantityGameObject;
		public UILabel			m_QuantityLabel;
	}

	[System.Serializable]
	public class PowerupGroup
	{
		public GameObject			m_GameObject;
		public List<PowerupSlot>	m_PowerupSlots;
	}

	public UILabel					m_PriceLabel;
	public List<CoinIcon>			m_CoinIcons;
	public List<PowerupGroup>		m_PowerupGroups;

	public IAPManager.zIAPProduct	m_IAPProduct;

	public void Setup(string sProductID)
	{
		m_IAPProduct = IAPManager.instance.getIAPProduct(sProductID);
		if (m_IAPProduct == null)
		{
			return;
		}
		
		UIGlobal.setLabelTextSafe(m_PriceLabel, m_IAPProduct.displayPrice);

		// Falls back to coin icon 0 when no key matches the product's sprite name.
		int nGroup = 0;
		for (int i = 0; i < m_CoinIcons.Count; i++)
		{
			if (m_CoinIcons[i].m_Key == m_IAPProduct.spriteName)
			{
				nGroup = i;
				break;
			}
		}
		for (int i = 0; i < m_CoinIcons.Count; i++)
		{
			UIGlobal.setActiveSafe(m_CoinIcons[i].m_GameObject, i == nGroup);
		}
		UIGlobal.setLabelTextSafe(m_CoinIcons[nGroup].m_AmountLabel, m_IAPProduct.quantityTotal.ToString());

		List<IAPManager.zIAPProduct.BundledGift> Gifts = new List<IAPManager.zIAPProduct.BundledGift>();
		// Only gifts the manager allows for claim are counted and shown, so the chosen group can
		// differ from the raw bundle size.
		for (int i = 0; i < m_IAPProduct.bundledGifts.Count; i++)
		{
			if (IAPManager.instance.BundledGiftAllowedForClaim(m_IAPProduct.bundledGifts[i]))
			{
				Gifts.Add(m_IAPProduct.bundledGifts[i]);
			}
		}
		PowerupGroup oPowerupGroup = FindPowerupGroup(Gifts.Count);
		if (oPowerupGroup == null)
		{
			return;
		}

		// Fills slots in order and stops at whichever is shorter, the slots or the gifts.
		for (int i = 0; i < oPowerupGroup.m_PowerupSlots.Count && i < Gifts.Count; i++)
		{
			PowerupSlot oPowerupSlot = oPowerupGroup.m_PowerupSlots[i];
			IAPManager.zIAPProduct.BundledGift oGift = Gifts[i];
			// The toggle type is the enum name, so GiftTypes.GoldenHeart selects the type named
			// "GoldenHeart".
			oPowerupSlot.m_ToggleForType.SetSpecifiedType(GetToggleTypeForGift(oGift.m_GiftType));
			UIGlobal.setLabelTextSafe(oPowerupSlot.m_QuantityLabel, GetQuantityText(oGift.m_GiftType, oGift.m_Quantity));
		}
	}

	private string GetQuantityText(zFriendFlixUser.GiftTypes eGiftType, int nQuantity)
	{
		string sResult = null;
		// Heart gifts show a localized hours string. All other gift types show the bare count.
		switch (eGiftType)
		{
		case zFriendFlixUser.GiftTypes.SilverHeart:
		case zFriendFlixUser.GiftTypes.DiamondHeart:
		case zFriendFlixUser.GiftTypes.GoldenHeart:
			sResult = UIGlobal.Localize("#Quantity_Hours", nQuantity.ToString());
			break;
		default:
			sResult = nQuantity.ToString();
			break;
		}

		return sResult;
	}
	
	private string GetToggleTypeForGift(zFriendFlixUser.GiftTypes eGift)
	{
		return eGift.ToString();
	}

	/// <summary>
	/// Picks the first group with exactly nQuantity slots and activates only that group. With no
	/// match it returns null and every group is hidden.
	/// </summary>
	private PowerupGroup FindPowerupGroup(int nQuantity)
	{
		PowerupGroup oResult = null;
		for (int i = 0; oResult == null && i < m_PowerupGroups.Count; i++)
		{
			if (m_PowerupGroups[i].m_PowerupSlots.Count == nQuantity)
			{
				oResult = m_PowerupGroups[i];
			}
		}

		for (int i = 0; i < m_PowerupGroups.Count; i++)
		{
			UIGlobal.setActiveSafe(m_PowerupGroups[i].m_GameObject, (oResult == m_PowerupGroups[i]) );
		}

		return oResult;
	}
}
