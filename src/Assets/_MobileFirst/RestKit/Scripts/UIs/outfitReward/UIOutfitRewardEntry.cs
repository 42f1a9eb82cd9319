/*
 * Shows one outfit's row in the daily-bonus list. Setup dims the name, bonus and outfit-specific
 * visuals to the locked alpha when the outfit is not owned. When it is owned, it puts the user's
 * head on the marker and adds the outfit's hat. disableHead hides that head while the coin
 * presentation plays.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIOutfitRewardEntry : MonoBehaviour
{
	public UIPanel m_Panel;
	public UILabel m_OutfitName;
	public UILabel m_OutfitBonusQuantity;
	public UILabel m_PlusSign;
	public GameObject m_Checkmark;

	public Transform m_HeadMarker;

	/// <summary>
	/// 80/255, about 0.31 opacity for outfits that are not owned.
	/// </summary>
	public float m_LockedAlpha = (1.0f / 255.0f) * 80.0f;

	[System.Serializable]
	public class Item
	{
		public string m_OutfitID;
		public List<GameObject> m_OutfitSpecificObjects;
	}
	public List<Item> m_Items;

	public void setup(ChefShopManager.ChefOutfit outfit, bool bOwned)
	{
		if ((m_OutfitName != null) && (m_OutfitBonusQuantity != null))
		{
			m_OutfitName.alpha				= bOwned ? 1.0f : m_LockedAlpha;
			m_OutfitBonusQuantity.alpha		= bOwned ? 1.0f : m_LockedAlpha;		
			m_PlusSign.alpha				= bOwned ? 1.0f : m_LockedAlpha;
		}
		UIGlobal.setActiveSafe(m_Checkmark, bOwned);

		UIGlobal.setLabelTextSafe(m_OutfitBonusQuantity, outfit.m_DailyBonus.ToString());
		UIGlobal.setLabelTextSafe(m_OutfitName, UIGlobal.Localize(outfit.m_DisplayName));

		List<GameObject> aCurrentOutfitSpecificObject = new List<GameObject>();
		// Objects for non-matching items are turned off inside this loop, and those for the
		// matching item are turned on afterwards, so an object listed under both ends up active.
		foreach(Item item in m_Items)
		{
			bool bEnable = (outfit.m_CoinProductIdentifier == item.m_OutfitID);
			if (bEnable)
			{
				aCurrentOutfitSpecificObject.AddRange(item.m_OutfitSpecificObjects);
			}
			else
			{
				foreach(GameObject go in item.m_OutfitSpecificObjects)
				{
					UIGlobal.setActiveSafe(go, false);
				}
			}
		}

		foreach (GameObject go in aCurrentOutfitSpecificObject)
		{
			UIGlobal.setActiveSafe(go, true);

			UISprite oUISprite = go.GetComponentInChildren<UISprite>();
			if (oUISprite != null)
			{
				oUISprite.alpha = bOwned ? 1.0f : m_LockedAlpha;
			}

			MeshRenderer[] pRenderers = go.GetComponentsInChildren<MeshRenderer>();
			if (pRenderers != null)
			{
				foreach (MeshRenderer oRender in pRenderers)
				{
					// Only materials with a _Color property get the alpha change;
					// Renderer.materials gives per-renderer instances, so other users of the
					// shared material are not dimmed.
					foreach (Material oMaterial in oRender.materials)
					{
						if (oMaterial.HasProperty("_Color"))
						{
							Color oColor = oMaterial.color;
							oColor.a = bOwned ? 1.0f : m_LockedAlpha;
							oMaterial.color = oColor;
						}
					}
				}
			}
		}

		// Attach outfit to head if this character is "owned"
		if ((m_HeadMarker != null) && (bOwned))
		{
			HeadBase oHeadBase = Game.Get.headPool.GetHeadUser();
			if (oHeadBase != null)
			{
				oHeadBase.Anchor(m_HeadMarker, 1.0f);
				GameObject oHeadAccessory = null;
				// Uses the hat from the first variation whose prefab name is set and loads from
				// Resources; existing accessories are replaced only when such a hat is found.
				foreach(ChefShopManager.ChefOutfit.Variation oVariation in outfit.m_Variations)
				{
					if (string.IsNullOrEmpty(oVariation.m_HatPrefabName) == false)
					{
						oHeadAccessory = (GameObject)Resources.Load(oVariation.m_HatPrefabName);
						if (oHeadAccessory != null)
						{
							break;
						}
					}
				}
				if (oHeadAccessory != null)
				{
					oHeadBase.RemoveAllAccessaries();
					oHeadBase.AddAccessary(oHeadAccessory);
				}
			}
		}
	}

	public void disableHead()
	{
		if (m_HeadMarker != null)
		{
			UIGlobal.setActiveSafe(m_HeadMarker.gameObject, false);
		}
	}

}
