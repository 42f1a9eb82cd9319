/*
 * Fills a promotion panel for one coin product when enabled, and buys that product when its button
 * command arrives. OnEnable picks the first product with a positive promotion bonus percentage.
 * Failing that, it takes the first product with a quantity bonus, or else the first product
 * listed. The chosen product fills the labels and the title. The event bank created in OnEnable
 * routes button messages to the purchase path until OnDisable removes it.
 */
using UnityEngine;

/// <summary>
/// UI element to handle the display and logic for the coin promotion.
/// </summary>
public class UICoinPromotionOffer : MonoBehaviour
{
    public UILabel m_AmountLabel;
    public UILabel m_OldAmountLabel;
    public UILabel m_BonusCoinsLabel;
    public UILabel m_PriceLabel;
    public UILabelRenderTexture m_Title;

    private IAPManager.zIAPProduct m_Product;
    private ZEventBank m_EventBank;

    private void OnEnable()
    {
        m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<UIMessageEvent>(new ZEventSystem.EventDelegate<UIMessageEvent>(OnUIMessageEvent))
        });

        // Cleared on each enable so a product chosen earlier is never reused when the product list
        // has changed.
        m_Product = null;

        // Look for one with a promotion
        foreach (IAPManager.zIAPProduct product in IAPManager.instance.GetIAPProducts())
        {
            if (product.promotionBonusPercentage > 0)
            {
                m_Product = product;
                break;
            }
        }

        // Look for a special quantity bonus, otherwise fall back to the first product
        if (m_Product == null)
        {
            foreach (IAPManager.zIAPProduct product in IAPManager.instance.GetIAPProducts())
            {
                // Keeps the first product as a fallback but replaces it with the first that has a
                // quantity bonus; for bonuses A=0, B=5, C=3 the result is B.
                if (m_Product == null)
                {
                    m_Product = product;
                }
                if (product.quantityBonus > 0)
                {
                    m_Product = product;
                    break;
                }
            }
        }

        // With an empty product list nothing is chosen, and the labels and title keep whatever
        // text they already had.
        if (m_Product != null)
        {
            string totalCoinsText = UIGlobal.Localize("#Dynamic_Coins", m_Product.quantityTotal.ToString());
            string quantityText = UIGlobal.Localize("#Dynamic_Coins", m_Product.quantity.ToString());
            string percentBonusText = UIGlobal.Localize("#Bonus_Coin_Percentage", m_Product.quantityBonusPercentage.ToString());

            UIGlobal.setLabelTextSafe(m_AmountLabel, totalCoinsText);
            UIGlobal.setLabelTextSafe(m_OldAmountLabel, quantityText);
            UIGlobal.setLabelTextSafe(m_BonusCoinsLabel, percentBonusText);
            UIGlobal.setLabelTextSafe(m_PriceLabel, m_Product.displayPrice);

            if (m_Title != null)
            {
                m_Title.RequestTextChange(m_Product.m_Title);
            }
        }
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
        m_EventBank = null;

        m_Product = null;
    }

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        switch (e.buttonZ.m_ClickCommand)
        {
            case "buy coin promotion offer now":
                if (m_Product != null)
                {
                    // Without a chosen product the command is ignored.
                    IAPManager.instance.purchaseIAP(m_Product.m_Identifier, OnCoinPurchaseCompleted, false);
                }
                break;
        }
    }

    private void OnCoinPurchaseCompleted(bool success, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
    {
        // Only a successful callback records the purchase with the chosen product, closes the
        // popup and logs the accepted offer; on failure the popup stays open.
        if (success)
        {
            zFriendFlixUser.DoIAPPurchase(m_Product, nTotalPurchaseCents, 0f);
            ZEventSystem.Raise(new ClosePopupEvent(gameObject));
            Analytics.Offer("CoinBonus", Analytics.eAMOfferAction.accepted);
        }
    }
}
