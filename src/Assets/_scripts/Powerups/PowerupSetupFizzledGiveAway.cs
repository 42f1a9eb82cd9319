/*
 * Shows the give-away powerup's own prefab inside the display group, shrinks it, then swaps it for
 * a fizzle effect over the target. PreSetup builds the icon and must precede DoSetup, which tweens
 * the icon that PreSetup stored. The coroutine destroys the icon after half a second, matching the
 * tween duration, and keeps m_bWaitingForSetupDone set through the post-impact delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupSetupFizzledGiveAway : PowerupSetup
{
	public GameObject m_MainDisplayGroup;
	public GameObject m_FizzleFXPrefab;

	private GameObject m_FizzledGiveAwayGameObject;
	private GameObject m_pFizzleFX;
	
	public float m_PostImpactDelay = 2.0f;
	
	/// <summary>
	/// The fizzle effect is parented to this object's parent, not to this object, so it is removed
	/// here if this component goes away first. The same applies to an icon that is still alive.
	/// </summary>
	void OnDestroy()
	{
		if(m_FizzledGiveAwayGameObject != null) Object.Destroy(m_FizzledGiveAwayGameObject);
		if(m_pFizzleFX != null) Object.Destroy(m_pFizzleFX);
	
	}
	
	public override void PreSetup( PowerupInventoryEvent.Inventory pPowerupInventory, int nQuantity )
	{
		m_FizzledGiveAwayGameObject = Prefabber.Build(pPowerupInventory.getPowerup.m_Prefab, m_MainDisplayGroup.transform, true);
		if(m_FizzledGiveAwayGameObject != null)
		{
			// The icon starts at a scale of 0.00125, and DoSetup tweens it down to 0.0006, roughly
			// half size, over 0.5 s.
			m_FizzledGiveAwayGameObject.transform.localScale = new Vector3(.00125f, .00125f, .00125f);
			var renderQueueOverride = m_FizzledGiveAwayGameObject.AddComponent<RenderQueueOverride>();
			renderQueueOverride.m_RenderQueue = 3000;
		}
	}
	
	public override void DoSetup(PowerupInventoryEvent.Inventory pPowerupInventory,  BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle)
	{
		m_bWaitingForSetupDone = true;
		
		//Shrink
		var tween = m_FizzledGiveAwayGameObject.AddComponent<TweenScale>();
		tween.from = m_FizzledGiveAwayGameObject.transform.localScale;
		tween.to = new Vector3(.0006f, .0006f, .0006f);
		tween.duration = 0.5f;
		tween.PlayForward();
	
		StartCoroutine( crSetup( pPuzzle, tTargetTransform ) );
	}
	
	IEnumerator crSetup( Puzzle pPuzzle, Transform tTargetTransform ) 
	{
		zAudioController.Play( "BoardOnFood" );
		yield return new WaitForSeconds(.5f);

		Object.Destroy(m_FizzledGiveAwayGameObject);
		// Cleared so that OnDestroy skips the icon once it is gone.
		m_FizzledGiveAwayGameObject = null;

		m_pFizzleFX = Prefabber.Build(m_FizzleFXPrefab, gameObject.transform.parent, true);
		m_pFizzleFX.transform.localPosition = new Vector3(0,0,-218);
			
        Camera pCamUI = NGUITools.FindCameraForLayer(m_pFizzleFX.layer);
        Camera pCamTarget = NGUITools.FindCameraForLayer(tTargetTransform.gameObject.layer);
		
		Vector3 vScreen = pCamTarget.WorldToViewportPoint( tTargetTransform.position );
		Vector3 vUIpos = pCamUI.ViewportToWorldPoint( vScreen );
		vUIpos.z = 0.0f;
		
		var renderQueueOverride = m_pFizzleFX.AddComponent<RenderQueueOverride>();
		renderQueueOverride.m_RenderQueue = 5000;
		renderQueueOverride.ForceUpdate();
		
		m_pFizzleFX.transform.position = vUIpos;
		
		yield return new WaitForSeconds( m_PostImpactDelay );
			
		m_bWaitingForSetupDone = false;
	}
}
