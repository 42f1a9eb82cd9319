/*
 * Grants extra moves, or extra time on timed levels, one unit at a time, each with a "+1" pop over
 * the target. PreSetup must run first because it stores the quantity and shows it on the label.
 * DoSetup raises m_bWaitingForSetupDone and starts the coroutine, which clears the flag only after
 * every unit has been applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupSetupExtraMoves : PowerupSetup
{
	public GameObject m_MainDisplayGroup;
	public UILabel  m_ExtraMovesLabel;
	public GameObject m_ImpactPrefab;
	public GameObject m_PopPrefab;
	
	/// <summary>
	/// Set only by PreSetup; if that was never called this stays 0 and both loops add nothing.
	/// </summary>
	private int m_Quantity;
	
	public float m_PostImpactDelay = 0.25f;
	public float m_BetweenMovesDelay = 0.5f;
	
	public override void PreSetup( PowerupInventoryEvent.Inventory pPowerupInventory, int nQuantity )
	{
		m_Quantity = nQuantity;
		m_ExtraMovesLabel.text = "+" + m_Quantity;
	}
	
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		m_bWaitingForSetupDone = true;
	
		StartCoroutine( crSetup( pPuzzle, tTargetTransform ) );
	}
	
	IEnumerator crSetup( Puzzle pPuzzle, Transform tTargetTransform ) 
	{
		m_MainDisplayGroup.SetActive(false);

		GameObject pImpactFX = Prefabber.Build(m_ImpactPrefab, gameObject.transform.parent, true);

        Camera pCamUI = NGUITools.FindCameraForLayer(pImpactFX.layer);
        Camera pCamTarget = NGUITools.FindCameraForLayer(tTargetTransform.gameObject.layer);
		
		Vector3 vScreen = pCamTarget.WorldToViewportPoint( tTargetTransform.position );
		Vector3 vUIpos = pCamUI.ViewportToWorldPoint( vScreen );
		vUIpos.z = 0.0f;
		pImpactFX.transform.position = vUIpos;
		
		yield return new WaitForSeconds( m_PostImpactDelay );
		
		// Timed levels raise the time limit by one per unit; other levels add one move per unit.
		// For example, m_Quantity 3 with the default 0.5 s spacing gives three pops and three
		// increments over about 1.5 s after the impact delay.
		if( pPuzzle.puzzleLevelData.isTimed )
		{
			for( int i=0; i < m_Quantity; i++ )
			{
				GameObject pPop = Prefabber.Build(m_PopPrefab, gameObject.transform.parent, true);
				pPop.transform.position = vUIpos;
			
				UIExtraMovesPop pPopComp = pPop.GetComponent<UIExtraMovesPop>();
				
				pPopComp.m_Label.text = "+1";
			
				pPuzzle.timerEvent.AdjustTimeLimit( 1 );
			
				yield return new WaitForSeconds( m_BetweenMovesDelay );
			}
		}
		else
		{
			for( int i=0; i < m_Quantity; i++ )
			{
				GameObject pPop = Prefabber.Build(m_PopPrefab, gameObject.transform.parent, true);
				pPop.transform.position = vUIpos;
			
				UIExtraMovesPop pPopComp = pPop.GetComponent<UIExtraMovesPop>();
				
				pPopComp.m_Label.text = "+1";
			
				pPuzzle.movesEvent.AddMoves( 1, false );
			
				yield return new WaitForSeconds( m_BetweenMovesDelay );
			}
			
		}	

		m_bWaitingForSetupDone = false;
	}
}
