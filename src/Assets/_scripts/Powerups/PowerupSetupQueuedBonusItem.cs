using UnityEngine;

public class PowerupSetupQueuedBonusItem : PowerupSetup
{
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		// This never sets m_bWaitingForSetupDone, so nothing waits on it. The reward is only
		// recorded on the puzzle for later.
		GameObject goIconPrefab = pPowerupInventory.getPowerup.m_Prefab;
		GameObject parentGo =  UIGameHUD.get.m_QueuedBonusRewardsArea;
		GameObject iconGo = Prefabber.Build(goIconPrefab, parentGo.transform, true);
		iconGo.transform.localScale = new Vector3( 0.17f, 0.17f, 0.17f ); 	// magic!
		GiveAwayIcon gai = iconGo.GetComponent<GiveAwayIcon>();

		parentGo.SetActive(true); // because the bonus area is initially inactive "Game HUD/HUD Root Nodes/HUD Title Node/HUD Middle Node/HUD Middle Right Node/QueuedBonusRewards"
		if ( gai != null )
		{
			gai.InitializeForIngameQueueBonusDisplay();				
		}	
		
		pPuzzle.m_QueuedBonusReward = pPowerupInventory.getPowerup.m_GiftType;
	}
}
