/*
 * Shows the queued giveaway powerup's gift parameter as a plain number in the score bonus label,
 * and leaves the label unchanged when nothing is queued.
 */
using UnityEngine;

public class GiveAwayScoreBonus : MonoBehaviour
{
    public UILabel m_ScoreBonusLabel;
    
    void Awake()
    {
        PowerupInventoryEvent.GiveAwayPowerupQueueEntry gapqEntry = Game.Get.powerupInventory.PeekGiveAwayPowerup();
        if (gapqEntry != null)
        {
            int iScoreBonus = gapqEntry.m_GiftParameter;
            m_ScoreBonusLabel.text = iScoreBonus.ToString();
        }
    }
}
