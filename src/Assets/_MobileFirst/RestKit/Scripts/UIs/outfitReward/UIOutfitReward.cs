/*
 * Fills a grid with one entry for each chef outfit that gives a daily coin bonus, marking which
 * outfits the current user owns. crPresentCoins is a coroutine that disables the buttons, dims the
 * entries and plays a coin-to-bank presentation. It waits until an animator event reports that the
 * presentation has finished, then pauses a further 1.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class UIOutfitReward: MonoBehaviour
{
	public GameObject m_OutfitRewardEntry;
	public UIGrid m_Grid;

	public GameObject m_CoinToBankPresentation;
	public GameObject m_DisableForPresentation;
	public GameObject m_CollectButton;
	public GameObject m_ChefShopButton;

	void Start()
	{
		// Existing children are cleared first, so running this again does not duplicate entries.
		UIGlobal.DestroyChildren(m_Grid.gameObject);

		foreach (ChefShopManager.ChefOutfit outfit in ChefShopManager.Get.m_ChefOutfits)
		{
			// Outfits with no daily bonus get no entry.
			if (outfit.DailyBonus > 0)
			{
				GameObject go = NGUITools.AddChild(m_Grid.gameObject, m_OutfitRewardEntry);
				UIOutfitRewardEntry oOutfitEntry = go.GetComponentInChildren<UIOutfitRewardEntry>();
				if (oOutfitEntry != null)
				{
					int sOutfitIdentifier = outfit.m_Identifier;
					oOutfitEntry.setup(outfit, zFriendFlixUser.OwnsChefOutfit(zCurrentUser.instance, sOutfitIdentifier));
				}
			}
		}
	}


	ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent)
			);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}


	private void DisableButtons()
	{
		UIGlobal.setActiveSafe(m_CollectButton, false);
		UIGlobal.setActiveSafe(m_ChefShopButton, false);
	}




	/// <summary>
	/// PRESENTING COINS
	/// </summary>
	private bool m_bPresentationFinished;

	/// <summary>
	/// If no presentation object is assigned, the flag is set at once, so the coroutine only waits
	/// the final 1.5 seconds.
	/// </summary>
	public IEnumerator crPresentCoins(int nCoins)
	{
		DisableButtons();

		if (m_CoinToBankPresentation != null)
		{
			m_bPresentationFinished = false;

			UIGlobal.setActiveSafe(m_DisableForPresentation, false);
			if (m_Grid != null)
			{
				UIOutfitRewardEntry[] pEntries = m_Grid.GetComponentsInChildren<UIOutfitRewardEntry>();
				if (pEntries != null)
				{
					foreach (UIOutfitRewardEntry oEntry in pEntries)
					{
						oEntry.disableHead();
					}
				}
			}

			m_CoinToBankPresentation.SetActive(true);
		}
		else
		{
			m_bPresentationFinished = true;
		}

		// Polls once per frame; only OnAnimatorEvent ends this loop, and it receives events only
		// while the component is enabled.
		while (m_bPresentationFinished == false)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1.5f);
	}

	/// <summary>
	/// Any event name other than CoinPresentationFinished is ignored.
	/// </summary>
	void OnAnimatorEvent(AnimatorEvent e)
	{
		switch (e.animatorEvent)
		{
		case "CoinPresentationFinished":
			m_bPresentationFinished = true;
			break;
		}
	}

}
