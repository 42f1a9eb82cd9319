/*
 * Queues the powerup inventory on the puzzle to be triggered on start, with no presentation.
 */
using UnityEngine;

public class PowerupSetupSimpleActivation : PowerupSetup
{
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		pPuzzle.m_PowerupsToTriggerOnStart.Add( pPowerupInventory );
	}
}
