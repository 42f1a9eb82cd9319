/*
 * Attaches a ChainBooster4 sticky to the chosen board spot at one of eight random eRelatives
 * values and applies it at once.
 */
using UnityEngine;

public class PowerupSetupSingleBooster : PowerupSetup
{
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		GameObject boosterPrefab = Game.Get.levelSetPrefabs.getPrefab( CommonLevelSetRes.ePrefabTypes.ChainBooster4 );
		
		pBoardSpot.AddSticky( boosterPrefab, (CRPair.eRelatives)UnityEngine.Random.Range(0, 8) );
		pBoardSpot.ApplyStickies();
	}
}
