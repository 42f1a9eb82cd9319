/*
 * Plays an impact effect and a "-1" pop over the target in UI space, then after a short delay
 * forces the puzzle's collectible manager to collect. m_bWaitingForSetupDone stays true from
 * DoSetup until the coroutine finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupSetupCompleteFirstCustomerOrder : PowerupSetup
{
	public GameObject m_MainDisplayGroup;
	public GameObject m_ImpactPrefab;
	public GameObject m_PopPrefab;
	
	public float m_PostImpactDelay = 0.25f;
	public float m_BetweenMovesDelay = 0.5f;
	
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
		
		// The target's world position goes through its own camera into viewport coordinates and
		// back out through the UI camera, so the effect appears over the target on screen. z is
		// zeroed to keep it on the UI plane.
		Vector3 vScreen = pCamTarget.WorldToViewportPoint( tTargetTransform.position );
		Vector3 vUIpos = pCamUI.ViewportToWorldPoint( vScreen );
		vUIpos.z = 0.0f;
		pImpactFX.transform.position = vUIpos;
		
		GameObject pPop = Prefabber.Build(m_PopPrefab, gameObject.transform.parent, true);
		pPop.transform.position = vUIpos;
		
		UIExtraMovesPop pPopComp = pPop.GetComponent<UIExtraMovesPop>();
		
		pPopComp.m_Label.text = "-1";
		
		yield return new WaitForSeconds( m_PostImpactDelay );
		
		pPuzzle.puzzleLevelData.collectibleManager.ForceCollect();
				
		m_bWaitingForSetupDone = false;
	}
}
