/*
 * Runs the coin store popup. It checks billing support and store readiness and shows either the
 * product grid or a waiting or unsupported message. Until the store is ready, it polls every five
 * seconds. A buy button starts a purchase. Purchase callbacks set outcome flags, which OnDestroy
 * reports along with the time the store was open and a drag count. OnEnable subscribes to UI
 * messages and validation-cancel events, and OnDisable removes those listeners.
 */
using System.Collections;
using System.Linq;
using ProductRow = ProductConstraint.ProductRow;
using System.Collections.Generic;
using UnityEngine;

public class UICoinStore : MonoBehaviour
{
    /// <summary>
    /// Invalid is the zero value m_eStoreState holds before Start; CalcStoreState never returns it.
    /// </summary>
    private enum EStoreState : int
    {
        Invalid,
        BillingNotSupported,
        ContactingStore,
        Ready,
    }

    public GameObject m_IAPEntryPrefab;
    public GameObject m_ReadyGroup;
    public GameObject m_NotReadyGroup;
    public GameObject m_ConnectingIcon;
    public UILabel m_BillingNotSupportedLabel;
    public UILabel m_NotReadyMessageLabel;
    public UIGrid m_Grid;
    public UILabel m_AdsLabel;
    public GameObject m_ChefShop;
    public UIScrollView m_ScrollView;

    private ZEventBank m_EventBank;
    /// <summary>
    /// Holds the row whose purchase is in progress; while it is set, further buycoins commands
    /// start nothing, and the purchase callback clears it.
    /// </summary>
    private UICoinIAP m_PurchasingIAP;
    private bool m_bReady = false;
    /// <summary>
    /// The three outcome flags only ever become true; if several are set across purchases,
    /// OnDestroy reports Success ahead of Failed ahead of Canceled.
    /// </summary>
    private bool m_bPurchaseSuccess = false;
    private bool m_bPurchaseFailed = false;
    private bool m_bPurchaseCanceled = false;
    private EStoreState m_eStoreState;

    private float m_fOpenTime;
    /// <summary>
    /// Counts finished drags; OnDestroy reports half of it, rounded down, so 7 becomes 3.
    /// </summary>
    private int m_nDrags = 0;

    private void Awake()
    {
        m_fOpenTime = Time.time;
        Analytics.LogEventUP("Engagement", "Bank", "Open", "Success", null);
        zHelpshift.LeaveBreadcrumb("Coin Store - Open Coin Store");
    }

    void OnDestroy()
    {
        string outcome = "NotAttempted";
        if (m_bPurchaseSuccess) outcome = "Success";
        else if (m_bPurchaseFailed) outcome = "Failed";
        else if (m_bPurchaseCanceled) outcome = "Canceled";

        Analytics.LogEventUP("Engagement", "Bank", "Close", outcome, new SOList()
        {
            {"seconds_open", Mathf.RoundToInt(Time.time - m_fOpenTime) },
            {"drags", m_nDrags >> 1 },
        });
    }

    private void OnEnable()
    {
        Analytics.TrackPopup(gameObject, "coin_store");

        m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<UIMessageEvent>(new ZEventSystem.EventDelegate<UIMessageEvent>(OnUIMessageEvent)),
            ZEventBank.Listener<IAPCanceledValidationEvent>(new ZEventSystem.EventDelegate<IAPCanceledValidationEvent>(OnCanceledValidation))
        });

        int percent = zFriendFlixUser.CoinStoreBonusPercentage;
        // A positive store bonus replaces the ads label text with the deal text. Otherwise the
        // label is hidden only when the ShowAdsToSpenders config value is true. In all other cases
        // it is left unchanged.
        if (percent > 0)
        {
            string bonusText = Localization.Get("#Bank_24hr_Deal");
            UIGlobal.setLabelTextSafe(m_AdsLabel, bonusText);
        }
        else if (Config.getValue<bool>("ShowAdsToSpenders", false) && m_AdsLabel != null)
        {
            m_AdsLabel.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Special handling: if we abort a transaction because another transaction is pending, close now
    /// so that they can retry
    /// </summary>
    /// <param name="e"></param>
    private void OnCanceledValidation(IAPCanceledValidationEvent e)
    {
        // Asks for the store to be removed rather than leaving the player on a store whose
        // transaction was dropped.
        ZEventSystem.Raise(new RequestRemoveCoinStoreEvent());
    }

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        switch (e.buttonZ.m_ClickCommand)
        {
            case "buycoins":
                // While an earlier purchase still awaits validation, no new purchase starts: the
                // player gets a dialog, immediate validation is requested, and the command ends.
                if (IAPManager.instance.HasPurchaseAwaitingValidation)
                {
                    // Display a message describing the fact that we aren't going to purchase without validation occurring
                    ZEventSystem.Raise(new DisplayOkSystemDialog(
                        Localization.Get("#Failed_IAP_Purchase_Banner"),
                        Localization.Get("#Failed_IAP_Purchase_PreviousPurchaseAwaitingValidation"),
                        string.Empty));

                    // Try to validate immediately
                    IAPManager.instance.TryValidatePurchaseImmediately = true;

                    break;
                }

                if (m_PurchasingIAP == null)
                {
                    // The row is looked up under the pressed button's owner, so each product
                    // entry's button buys its own product.
                    m_PurchasingIAP = e.buttonZ.m_Owner.GetComponentInChildren<UICoinIAP>();
                    if (m_PurchasingIAP != null && m_PurchasingIAP.m_Product != null)
                    {
                        IAPManager.instance.purchaseIAP(m_PurchasingIAP.m_Product.m_Identifier, coinPurchaseCompleted, false);
                    }
                }
                break;
        }
    }

    private void coinPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
    {
        // Initiated and AwaitingValidation count as success for the analytics outcome, while
        // granting coins depends only on bSuccess below.
        switch (eStatus)
        {
            case IAPManager.PurchaseStatus.Completed:
            case IAPManager.PurchaseStatus.CompletedAsync:
            case IAPManager.PurchaseStatus.Initiated:
            case IAPManager.PurchaseStatus.AwaitingValidation:
                m_bPurchaseSuccess = true;
                break;
            case IAPManager.PurchaseStatus.Canceled:
                m_bPurchaseCanceled = true;
                break;
            case IAPManager.PurchaseStatus.Failed:
                m_bPurchaseFailed = true;
                break;
        }

        // On success the purchase is recorded against the row's product, the store is asked to
        // close, and a gift bundle confirmation is attempted with a 1f argument.
        if (bSuccess)
        {
            zFriendFlixUser.DoIAPPurchase(m_PurchasingIAP.m_Product, nTotalPurchaseCents, 0f);

            ZEventSystem.Raise(new RequestRemoveCoinStoreEvent());

            UIGlobal.instance.AttemptNextIAPGiftBundleConfirm(1f);
        }
        // Cleared after every callback, successful or not, so the next buy press can start a
        // purchase.
        m_PurchasingIAP = null;
    }

    private EStoreState CalcStoreState()
    {
        // Billing support is checked before readiness, so a device without billing never shows the
        // connecting state.
        if (!IAPManager.instance.IsBillingSupported())
        {
            return EStoreState.BillingNotSupported;
        }

        if (!IAPManager.instance.isReadyToPurchase())
        {
            return EStoreState.ContactingStore;
        }

        return EStoreState.Ready;
    }

    private void Start()
    {
        UIScrollView svForDrag = GetComponentInChildren<UIScrollView>();
        if (svForDrag != null)
        {
            // Drag counting needs the scroll view's callback; without a scroll view, drags stay at
            // zero.
            svForDrag.onDragFinished = OnDragFinished;
        }

        m_eStoreState = CalcStoreState();
        SetupForState(m_eStoreState);

        if (m_eStoreState != EStoreState.Ready)
        {
            // Polling starts only when the store was not ready at Start.
            StartCoroutine(CheckStoreStateUpdate());
        }
    }

    void OnDragFinished()
    {
        m_nDrags++;
    }

    void SetupForState(EStoreState eState)
    {
        // The ready group and the not-ready group are always toggled opposite to each other.
        bool bReady = eState == EStoreState.Ready;
        UIGlobal.setActiveSafe(m_ReadyGroup, bReady);
        UIGlobal.setActiveSafe(m_NotReadyGroup, !bReady);

        switch (eState)
        {
            case EStoreState.Ready:
                {
                    SetupProducts();
                    break;
                }
            case EStoreState.BillingNotSupported:
                {
                    UIGlobal.setActiveSafe(m_ConnectingIcon, false);
                    UIGlobal.setActiveSafe(m_BillingNotSupportedLabel, true);
                    UIGlobal.setActiveSafe(m_NotReadyMessageLabel, false);
                    break;
                }
            case EStoreState.ContactingStore:
                {
                    // indicate a need to retrieve product information
                    IAPManager.instance.TriggerImmediateProductInformationRetrieval();

                    UIGlobal.setActiveSafe(m_ConnectingIcon, true);
                    UIGlobal.setActiveSafe(m_BillingNotSupportedLabel, false);
                    UIGlobal.setActiveSafe(m_NotReadyMessageLabel, true);
                    break;
                }
        }
    }

    private IEnumerator CheckStoreStateUpdate()
    {
        // Polls every 5 seconds and stops only once the state is Ready. A change to
        // BillingNotSupported is recorded but leaves the UI unchanged, so polling continues with
        // the earlier messages shown.
        while (m_eStoreState != EStoreState.Ready)
        {
            yield return new WaitForSeconds(5.0f);

            EStoreState eCurrentStoreState = CalcStoreState();
            if (eCurrentStoreState != m_eStoreState)
            {
                switch(eCurrentStoreState)
                {
                    case EStoreState.BillingNotSupported:
                        break;
                    case EStoreState.ContactingStore:
                        SetupForState(eCurrentStoreState);
                        break;
                    case EStoreState.Ready:
                        SetupForState(eCurrentStoreState);
                        break;
                }

                m_eStoreState = eCurrentStoreState;
            }
        }
    }

    private void SetupProducts()
    {
        // Clears earlier rows so that rebuilding the grid never duplicates products.
        UIGlobal.DestroyChildren(m_Grid.gameObject);

        float bestCoinDollarRatio = 0;
        bool first = true;

        var iaps = new List<UICoinIAP>();
        for (int i = 0, n = IAPManager.instance.m_IAPProducts.Count; i < n; i++)
        {
            IAPManager.zIAPProduct ip = IAPManager.instance.m_IAPProducts[i];
            if (!ip.m_DisplayInStore) continue;

            GameObject go = NGUITools.AddChild(m_Grid.gameObject, m_IAPEntryPrefab);
            // Rows are named by their zero-padded index in the full product list, so product 7
            // becomes "007" and hidden products leave gaps.
            go.name = i.ToString("000");
            UICoinIAP iap = go.GetComponentInChildren<UICoinIAP>();

            if (iap != null)
            {
                iap.setup(ip);
                iaps.Add(iap);
            }

            // Tracks the smallest coins-per-cent ratio among shown products as the baseline. With
            // 100 coins for 99 cents (about 1.01) and 550 for 499 (about 1.10), the baseline is
            // about 1.01.
            float ratio = ((float)ip.quantity) / ip.priceCents;
            if (first || (ratio < bestCoinDollarRatio))
            {
                bestCoinDollarRatio = ratio;
                first = false;
            }
        }

        // Value displays are applied only after every row exists, so every row uses the final
        // baseline.
        foreach (var iap in iaps)
        {
            iap.ApplyValueDisplays(bestCoinDollarRatio);
        }

        if (m_ScrollView != null)
        {
            SetupFirstVisibleProduct();
        }
    }

    void SetupFirstVisibleProduct()
    {
        if (m_ScrollView == null || m_Grid == null)
        {
            return;
        }

        HashSet<string> itemsPurchased = zFriendFlixUser.GetPurchasedIAPProducts();

        UICoinIAP[] coinRows = m_Grid.GetComponentsInChildren<UICoinIAP>();
        if (coinRows != null)
        {
            float clipHeight = m_ScrollView.panel.baseClipRegion.w;
            // The furthest scroll distance is the grid height minus the visible clip height,
            // floored at 0. With 6 rows of 100 and a 400 clip, it is 200.
            float maxScroll = coinRows.Length * m_Grid.cellHeight - clipHeight;
            if (maxScroll < 0) maxScroll = 0;

            int foundPurchasedIndex = -1;
            // There is no break, so the last purchased row in grid order wins.
            for (int i = 0; i < coinRows.Length; i++)
            {
                if (itemsPurchased.Contains(coinRows[i].m_Product.m_Identifier))
                {
                    foundPurchasedIndex = i;
                }
            }

            if (foundPurchasedIndex != -1)
            {
                // Clamped so the view never scrolls past the second row.
                if (foundPurchasedIndex > 1)
                {
                    foundPurchasedIndex = 1;
                }


                // Scroll to found purchased index
                if (m_Grid.gameObject != null && m_Grid.gameObject.transform != null)
                {
                    // Scrolls to the middle of the chosen row; for index 1 with a cell height of
                    // 100, that is 150, capped by maxScroll.
                    float scrollAmount = m_Grid.cellHeight * foundPurchasedIndex + m_Grid.cellHeight / 2;
                    if (scrollAmount > maxScroll)
                    {
                        scrollAmount = maxScroll;
                    }

                    Vector3 finalPosition = m_Grid.gameObject.transform.localPosition;
                    finalPosition.y += scrollAmount;
                    // Animates the panel toward the offset grid position, with a strength of 200,
                    // instead of jumping there.
                    SpringPanel.Begin(m_ScrollView.panel.cachedGameObject, finalPosition, 200.0f);
                }
            }
        }
    }
}
