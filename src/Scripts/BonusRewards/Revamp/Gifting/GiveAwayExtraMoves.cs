/*
 * Sets the moves label from the queued giveaway powerup's gift parameter, with a plus sign in
 * front: 5 becomes "+5".
 */
using UnityEngine;

public class GiveAwayExtraMoves : MonoBehaviour
{
    public UILabel m_NumberOfMovesLabel;
    
    void Awake()
    {
        PowerupInventoryEvent.GiveAwayPowerupQueueEntry gapqEntry = Game.Get.powerupInventory.PeekGiveAwayPowerup();
        if (gapqEntry != null)
        {
            int iNumberOfMoves = gapqEntry.m_GiftParameter;
            m_NumberOfMovesLabel.text = "+" + iNumberOfMoves;
        }
    }
}
