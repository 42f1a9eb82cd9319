/*
 * A wallet modifier that adds powerups while spending zero through its base. ModifyInternal gifts
 * give-away items to the game's powerup inventory and pre-buys the others. RevertInternal undoes
 * each one with the matching ungift or cancel call, using the same quantity and gift parameter, so
 * both paths must see the same list. Both paths flush the inventory afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class CParseWalletAcquirePowerupsModifier : CParseWalletModifierSpend
{
    private int m_nAddQuantity = 0;
    private List<PowerupInventoryEvent.Inventory> m_oPowerUps;
    private int m_nGiveAwaysGiftParameter = 0;
    

    public CParseWalletAcquirePowerupsModifier( int nAddQuantity, PowerupInventoryEvent.Inventory oInventory, int nGiveAwaysGiftParameter = 0 ) : base( 0 )
    {
        m_nAddQuantity = nAddQuantity;
        // Wraps the single inventory in a list so that both paths can iterate one collection.
        m_oPowerUps = new List<PowerupInventoryEvent.Inventory>() { oInventory };
        m_nGiveAwaysGiftParameter = nGiveAwaysGiftParameter;
    }

    public CParseWalletAcquirePowerupsModifier( int nAddQuantity, List<PowerupInventoryEvent.Inventory> oInventList, int nGiveAwaysGiftParameter = 0 )
        : base( 0 )
    {
        m_nAddQuantity = nAddQuantity;
        // The list is kept by reference, so changes the caller makes between modify and revert
        // also change what gets reverted.
        m_oPowerUps = oInventList;
        m_nGiveAwaysGiftParameter = nGiveAwaysGiftParameter;
    }

    private void FlushInventory()
    {
        // Skipped when there is no game or powerup inventory. Give-away gifts are skipped in the
        // same case, but purchases still go through PreBuy and CancelBuy.
        if ( Game.Get != null && Game.Get.powerupInventory != null )
        {
            Game.Get.powerupInventory.Flush();
        }

    }

    protected override void ModifyInternal(ParseUserData oPUD)
    {
        foreach( PowerupInventoryEvent.Inventory oInventorty in m_oPowerUps )
        {
            if( oInventorty.IsGiveAway() )
            {
                if( Game.Get != null && Game.Get.powerupInventory != null )
                {
                    Game.Get.powerupInventory.GiftGiveAwayPowerup( oInventorty.getPowerup.m_GiftType, m_nAddQuantity, m_nGiveAwaysGiftParameter );
                }
            }
            else
            {
                oInventorty.PreBuy( m_nAddQuantity, m_nTotalPurchaseCents );
            }
        }

        FlushInventory();
    }

    protected override void RevertInternal(ParseUserData oPUD)
    {
        foreach( PowerupInventoryEvent.Inventory oInventory in m_oPowerUps )
        {
            if( oInventory.IsGiveAway() )
            {
                if( Game.Get != null && Game.Get.powerupInventory != null )
                {
                    Game.Get.powerupInventory.UnGiftGiveAwayPowerup( oInventory.getPowerup.m_GiftType, m_nAddQuantity, m_nGiveAwaysGiftParameter );
                }
            }
            else
            {
                oInventory.CancelBuy( m_nAddQuantity, m_nTotalPurchaseCents );
            }
        }

        FlushInventory();
    }
}
