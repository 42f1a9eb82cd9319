/*
 * Sets up a giveaway icon for the screen that shows it: the background, the pack quantity badge
 * with its double and triple groups, and the gift parameter label. Each Prepare or Initialize
 * method raises all widget depths by a fixed amount and then fills the labels. The in-game queue
 * display also fades the widgets in and removes the fades two seconds later.
 */
using System.Collections;
using UnityEngine;
using static zFriendFlixUser;

public class GiveAwayIcon : MonoBehaviour
{
    public GameObject m_BackgroundGroup;
    
    public GameObject m_PackQuantityGroup;
    public UILabel m_PackQuantityLabel;
    
    public UILabel m_GiftParameterLabel;
    
    public GiftTypes m_eGiftType;
    
    public GameObject m_DoubleGroup;
    public GameObject m_TripleGroup;
    
    public void Awake()
    {
        ShowBackground();

        // In the puzzle state the pack quantity badge starts hidden.
        if (Game.Get.gameState == Game.eStates.puzzle)
        {
            HidePackQuantity();
        }
    }

    public void ShowBackground()
    {
        if (m_BackgroundGroup != null)
        {
            m_BackgroundGroup.SetActive(true);
        }
    }

    public void HideBackground()
    {
        if (m_BackgroundGroup != null)
        {
            m_BackgroundGroup.SetActive(false);
        }
    }
    
    public void HidePackQuantity()
    {
        if (m_PackQuantityGroup != null)
        {
            UIGlobal.setActiveSafe(m_PackQuantityGroup, false);
        }
        if (m_DoubleGroup != null)
        {
            m_DoubleGroup.SetActive(false);
        }
        if (m_TripleGroup != null)
        {
            m_TripleGroup.SetActive(false);
        }
    }

    public void ShowPackQuantity()
    {
        if (m_PackQuantityGroup != null)
        {
            UIGlobal.setActiveSafe(m_PackQuantityGroup, true);
        }
    }

    /// <summary>
    /// Adds nDepth to this object's own widget and to every widget that GetComponentsInChildren
    /// returns, which by default skips inactive objects.
    /// </summary>
    public void ForceAddWidgetDepths(int nDepth)
    {
        // Back up to get the parent too.
        UIWidget pWidget = GetComponent<UIWidget>();
        if (pWidget != null)
        {
            pWidget.depth += nDepth;
        }
        
        // Global object depth.
        UIWidget[] pChildWidgetList = GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < pChildWidgetList.Length; ++i)
        {
            UIWidget pChildWidget = pChildWidgetList[i];
            pChildWidget.depth += nDepth;
        }
    }
    
    public void PrepareForRewardPresentation()
    {
        int nDepth = 4000;
        ForceAddWidgetDepths(nDepth);
    }
    
    public void PrepareForScratcherRevealedPresentation(int nPackQuantity, int nGiftParameter)
    {
        SetPackQuantity(nPackQuantity);
        SetGiftParameter(nGiftParameter);

        int nDepth = 40;
        ForceAddWidgetDepths(nDepth);  
    }

    public void InitializeForPregameQueueDisplay(int nQueueIndex, int nGiftParameter)
    {
        // Earlier queue slots sit higher: index 0 adds 60, index 1 adds 40 and index 3 adds 0.
        int nDepth = (3 - nQueueIndex) * 20;
        ForceAddWidgetDepths(nDepth);
        
        HidePackQuantity();
        SetGiftParameter(nGiftParameter);
    }
    
    /// <summary>
    /// After the half-second fades have finished, removes the TweenAlpha from every child widget
    /// active at that time, including any not added by this icon.
    /// </summary>
    IEnumerator crRemoveTweenAlphas()
    {
        yield return new WaitForSeconds(2.0f);

        UIWidget[] pChildWidgetList = GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < pChildWidgetList.Length; i++)
        {
            UIWidget pChildWidget = pChildWidgetList[i];
            Destroy(pChildWidget.gameObject.GetComponent<TweenAlpha>());
        }
    }
    
    public void InitializeForIngameQueueBonusDisplay()
    {
        HidePackQuantity();
        
        UIWidget[] pChildWidgetList = GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < pChildWidgetList.Length; i++)
        {
            UIWidget pChildWidget = pChildWidgetList[i];
            // Each widget fades from transparent to opaque over half a second.
            TweenAlpha tweenAlpha = pChildWidget.gameObject.AddComponent<TweenAlpha>();
            tweenAlpha.from = 0.0f;
            tweenAlpha.to = 1.0f;
            tweenAlpha.duration = 0.5f;
            tweenAlpha.PlayForward();
        }

        StartCoroutine(crRemoveTweenAlphas());
    }
    
    /// <summary>
    /// Needs both the group and its label assigned, otherwise nothing changes. A quantity above 1
    /// shows "X" and the number: 3 gives "X3" with both the double and triple groups on, and 2
    /// turns only the double group on. A quantity of 1 or less hides the badge.
    /// </summary>
    public void SetPackQuantity(int nPackQuantity)
    {
        if (m_PackQuantityGroup != null && m_PackQuantityLabel != null)
        {
            if (nPackQuantity > 1)
            {
                string sPackQuantity = "X" + nPackQuantity;
                m_PackQuantityLabel.text = sPackQuantity;
                
                ShowPackQuantity();
                
                if (m_DoubleGroup != null)
                {
                    if (nPackQuantity >= 2)
                    {
                        m_DoubleGroup.SetActive(true);
                    }
                    else
                    {
                        m_DoubleGroup.SetActive(false);
                    }
                }
                if (m_TripleGroup != null)
                {
                    if (nPackQuantity >= 3)
                    {
                        m_TripleGroup.SetActive(true);
                    }
                    else
                    {
                        m_TripleGroup.SetActive(false);
                    }
                }
            }
            else
            {
                HidePackQuantity();
            }
        }
    }

    public void SetGiftParameter(int nGiftParameter)
    {
        if (m_GiftParameterLabel != null)
        {
            string sGiftParameter = nGiftParameter.ToString();

            // Only these three gift types get a plus sign, so 3 becomes "+3"; all other types show
            // the bare number.
            switch (m_eGiftType)
            {
                case GiftTypes.PowerupExtraMoves:
                case GiftTypes.PowerupPlusOneSteamPot:
                case GiftTypes.PowerupStarBonus:
                {
                    sGiftParameter = "+" + sGiftParameter;
                    break;
                }
            }

            m_GiftParameterLabel.text = sGiftParameter;
        }
    }
}
