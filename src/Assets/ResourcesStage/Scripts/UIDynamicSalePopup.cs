/*
 * Builds and runs a dynamic sale popup. Setup stores the sale as last seen, logs a show event,
 * starts the timer, fills keyed labels from the sale's strings, and creates one item tile per
 * product in the layout with a matching slot count. While enabled, the popup listens for button
 * messages and canceled IAP validations. A buy click purchases the clicked tile's product. On
 * success it logs the purchase, marks the sale bought, grants the purchase and then fires the
 * cancel button. Destroying the popup logs a close event.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDynamicSalePopup : MonoBehaviour
{
	[System.Serializable]
	public class DynamicLabel
	{
		public string			m_Key;
		public UILabel			m_Label;
		public UILabelRenderTexture m_LabelRT;
	}

	[System.Serializable]
	public class Layout
	{
		[System.Serializable]
		public class Slot
		{
			public GameObject	m_SlotPrefab;
			public Transform	m_Transform;
		}
		
		public GameObject		m_GameObject;
		public List<Slot>		m_Slots;
	}

	public List<Layout>				m_Layouts;
	public List<DynamicLabel>		m_DynamicLabels;

	public UIDynamicSaleTimer		m_SaleTimer;
	public UIButtonZ				m_CancelButton;

	private ZEventBank				m_EventBank;
	private DynamicSaleSystem.Sale	m_Sale;
	private string					m_Location;
	/// <summary>
	/// Holds the tile whose product is being bought. While it is non-null, further buy clicks are
	/// ignored until the completion callback clears it.
	/// </summary>
	private UIDynamicSaleItemSlot	m_PurchasingIAP;

	public void Setup(DynamicSaleSystem.Sale oSale, string sLocation)
	{
		m_Sale = oSale;
		m_Location = sLocation;

		// The ID is written and saved at once, so the last-seen sale is stored as soon as the
		// popup is set up.
		LocalSaveData.setString("DynamicSaleLastSeenPopupSaleID", m_Sale.SaleID);
		LocalSaveData.save();

		SendAnalytics("show");
		
		if (m_SaleTimer != null)
		{
			m_SaleTimer.Setup(m_Sale);
		}

		for (int i = 0; i < m_DynamicLabels.Count; i++)
		{
			string sText = m_Sale.GetString(m_DynamicLabels[i].m_Key);
			// An empty or missing string leaves the prefab's own label text in place.
			if (!string.IsNullOrEmpty(sText))
			{
				UIGlobal.setLabelTextSafe(m_DynamicLabels[i].m_Label, sText);
				if (m_DynamicLabels[i].m_LabelRT != null)
				{
					m_DynamicLabels[i].m_LabelRT.RequestTextChange(sText);
				}
			}
		}

		// FindLayout activates only the matching layout. If no layout has exactly as many slots as
		// there are products, no tiles are created.
		Layout oLayout = FindLayout(m_Sale.Products.Count);
		if (oLayout == null)
		{
			return;
		}
		for (int i = 0; i < m_Sale.Products.Count && i < oLayout.m_Slots.Count; i++)
		{
			Layout.Slot oSlot = oLayout.m_Slots[i];
			// Each product gets a fresh instance of its slot's prefab, parented under that slot's
			// transform.
			GameObject oItemSlotObject = NGUITools.AddChild(oSlot.m_Transform.gameObject, oSlot.m_SlotPrefab);
			UIDynamicSaleItemSlot oItemSlot = oItemSlotObject.GetComponent<UIDynamicSaleItemSlot>();
			if (oItemSlot != null)
			{
				oItemSlot.Setup(m_Sale.Products[i]);
			}
		}
	}

	private void OnDestroy()
	{
		SendAnalytics("close");
	}

	private void OnEnable()
	{
		// Listeners are created on enable and removed on disable, so messages are handled only
		// while the popup is active.
		m_EventBank = new ZEventBank (
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<IAPCanceledValidationEvent>(OnCanceledValidation)
			);
	}
	
	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}
	
	private void OnCanceledValidation(IAPCanceledValidationEvent e)
	{
		// A canceled validation is handled as if the player had clicked the cancel button.
		ZEventSystem.Raise (new UIMessageEvent (m_CancelButton, null));
	}

	private Layout FindLayout(int nQuantity)
	{
		Layout oResult = null;
		for (int i = 0; oResult == null && i < m_Layouts.Count; i++)
		{
			if (m_Layouts[i].m_Slots.Count == nQuantity)
			{
				oResult = m_Layouts[i];
			}
		}
		
		for (int i = 0; i < m_Layouts.Count; i++)
		{
			UIGlobal.setActiveSafe(m_Layouts[i].m_GameObject, (oResult == m_Layouts[i]) );
		}
		
		return oResult;
	}
	
	private void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
		case "buy_sale_item":
			// While an earlier purchase still awaits validation, a new purchase is refused, a
			// dialog is shown, and the manager is told to try validation immediately.
			if (IAPManager.instance.HasPurchaseAwaitingValidation)
			{
				ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Failed_IAP_Purchase_Banner"),
				                                     Localization.Get("#Failed_IAP_Purchase_PreviousPurchaseAwaitingValidation"),
				                                     string.Empty));
				IAPManager.instance.TryValidatePurchaseImmediately = true;

			}
			else if (m_PurchasingIAP == null)
			{
				// The product comes from the UIDynamicSaleItemSlot found under the clicked
				// button's owner.
				m_PurchasingIAP = e.buttonZ.m_Owner.GetComponentInChildren<UIDynamicSaleItemSlot>();
				if (m_PurchasingIAP != null)
				{
					if (m_PurchasingIAP.m_IAPProduct != null)
					{
						IAPManager.instance.purchaseIAP(m_PurchasingIAP.m_IAPProduct.m_Identifier, coinPurchaseCompleted, false);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Runs when purchaseIAP finishes. On success it logs accept with the product's name and price,
	/// reports the sale to DynamicSaleSystem, records the purchase with the total cents, fires the
	/// cancel button, and asks UIGlobal to try the next gift bundle confirmation. m_PurchasingIAP
	/// is cleared in every case so another buy can start.
	/// </summary>
	private void coinPurchaseCompleted(
		bool bSuccess,
		int nTotalPurchaseCents,
		IAPManager.PurchaseStatus eStatus)
	{
		if (bSuccess)
		{
			if (m_PurchasingIAP != null)
			{
				if (m_PurchasingIAP.m_IAPProduct != null)
				{
					SOList oVars = new SOList()
					{
						{ "purchase_id",		m_PurchasingIAP.m_IAPProduct.friendlyNameAN },
						{ "purchase_price",		m_PurchasingIAP.m_IAPProduct.priceCents }
					};
					SendAnalytics("accept", oVars);
				}
			}
			DynamicSaleSystem.instance.SalePurchased(m_Sale);

			zFriendFlixUser.DoIAPPurchase(m_PurchasingIAP.m_IAPProduct, 
				nTotalPurchaseCents, 
				0f);

			ZEventSystem.Raise (new UIMessageEvent (m_CancelButton, null));

			UIGlobal.instance.AttemptNextIAPGiftBundleConfirm(1f);
		}

		m_PurchasingIAP = null;
	}

	/// <summary>
	/// Each event carries the sale ID, the creative name, the instance name without Unity's
	/// "(Clone)" suffix, and the location. It also carries each known product's name and price
	/// cents keyed by index, plus any extra pairs passed in.
	/// </summary>
	private void SendAnalytics(string sEvent, SOList oExtra = null)
	{
		string sName = string.Empty;
		if (gameObject != null && gameObject.name != null)
		{
			sName = gameObject.name.Replace("(Clone)", string.Empty);
		}

		SOList oVars = new SOList()
		{
			{ "sale_id",			m_Sale.SaleID			},
			{ "creative",			m_Sale.PrefabName		},
			{ "actual_prefab",		sName					},
			{ "location",			m_Location				},
		};
		for (int i = 0; i < m_Sale.Products.Count; i++)
		{
			IAPManager.zIAPProduct oProduct = IAPManager.instance.getIAPProduct(m_Sale.Products[i]);
			if (oProduct != null)
			{
				oVars.Add("product_id_"+i, oProduct.friendlyNameAN);
				oVars.Add("product_price_"+i, oProduct.priceCents);
			}
			oVars.Add("num_products", m_Sale.Products.Count);
		}

		if (oExtra != null)
		{
			foreach (KeyValuePair<string, object> oPair in oExtra)
			{
				oVars.Add(oPair.Key, oPair.Value);
			}
		}
		Analytics.LogEventUP("Engagement", "Offer", "DynamicSale", sEvent, oVars);
	}
}
