/*
 * Confirms spending coins to continue playing: sets the title, reports the yes or no answer as an
 * analytics offer under one fixed ID, and disables all three buttons after either choice.
 */
using UnityEngine;

public class UIOutOfMovesConfirmationPopup : MonoBehaviour {
	
	public UIButton m_YesButton;
	public UIButton m_NoButton;
	public UIButton m_CancelButton;
	
	public UILabel m_Title;
	
	void Start()
	{
		UIGlobal.setLabelTextSafe(m_Title, "#spend_coins");
	}

	public void DoQuitChoice()
	{
		DisableButtons();
		Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.declined);
	}

	public void DoPlayOnChoice()
	{
		DisableButtons();
		Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.accepted);
	}

	string GetAnalyticsOfferID()
	{
		return "OutOfMoves_Confirmation";
	}

	/// <summary>
	/// All three buttons are disabled together, so only the first choice is acted on.
	/// </summary>
	private void DisableButtons()
	{
		UIGlobal.setButtonEnabledSafe(m_YesButton, false);
		UIGlobal.setButtonEnabledSafe(m_NoButton, false);
		UIGlobal.setButtonEnabledSafe(m_CancelButton, false);
	}
	
}
