/*
 * Base for powerup setup components. Both hooks do nothing here, and subclasses that run a
 * sequence set m_bWaitingForSetupDone.
 */
using UnityEngine;

public class PowerupSetup : MonoBehaviour
{
	public bool m_bWaitingForSetupDone { get; protected set; }
	
	public virtual void PreSetup( PowerupInventoryEvent.Inventory pPowerupInventory, int nQuantity )
	{
		
	}
	
	public virtual void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		
	}
}
