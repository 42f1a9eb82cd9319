/*
 * After a short delay, replaces the piece on the chosen board spot with a steam-pot piece that
 * carries the powerup inventory. DoSetup stores the inventory and spot in fields for the coroutine
 * and raises the waiting flag, which clears once the piece has been swapped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupSetupPlusOneSteamPot : PowerupSetup
{
	public GameObject m_MainDisplayGroup;
	public GameObject m_ImpactPrefab;
	public GameObject m_PopPrefab;
	public GameObject m_SteamPotPiecePrefab;
	
	private PowerupInventoryEvent.Inventory m_PowerupInventory;
	private BoardSpot m_BoardSpot;
	
	public float m_PostImpactDelay = 0.25f;
	public float m_BetweenMovesDelay = 0.5f;
	
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory, BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		m_bWaitingForSetupDone = true;		
	
		m_PowerupInventory = pPowerupInventory;
		m_BoardSpot = pBoardSpot;
		StartCoroutine( crSetup( pPuzzle, tTargetTransform ) );
	}
	
	IEnumerator crSetup( Puzzle pPuzzle, Transform tTargetTransform ) 
	{
		m_MainDisplayGroup.SetActive(false);

		yield return new WaitForSeconds( m_PostImpactDelay );

		PuzzlePiece pPowerupPiece = m_SteamPotPiecePrefab.GetComponent<PuzzlePiece>();
		PuzzlePiece newPiece = pPuzzle.ReplacePiece( m_BoardSpot, pPowerupPiece );
		newPiece.powerupItem = m_PowerupInventory;
		// Rebuilt after the replacement so the contiguous blocks account for the new piece.
		pPuzzle.contiguousBlocks.Build();
		
		zAudioController.Play( "PuzzlePieceSelect" );

		m_bWaitingForSetupDone = false;
	}
}
