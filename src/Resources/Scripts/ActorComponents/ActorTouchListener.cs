/*
 * Flags an actor as touched when the screen position of a pointer-move event, cast as a ray from
 * the main camera, hits the actor's collider. Child components are looked up on the first input
 * event after each enable.
 */
using UnityEngine;

public class ActorTouchListener : MonoBehaviour
{
	private Collider	m_Collider;
	private Actor		m_Actor;
	
	private bool		m_bCheckedChildren;
	
	private void OnEnable()
	{
		ZEventSystem.AddListener<InputMoveEvent>( OnInputMoveEvent );
	}
	
	
	private void OnDisable()
	{
		ZEventSystem.RemoveListener<InputMoveEvent>(OnInputMoveEvent);
		
		if(m_Collider != null)
		m_Collider.enabled = false;
		m_Collider = null;
		
		m_Actor = null;
		m_bCheckedChildren = false;
	}
	
	private void OnInputMoveEvent(InputMoveEvent e)
	{
		// The lookup runs once per enable, because OnDisable clears this flag and the cached
		// references.
		if(!m_bCheckedChildren)
		{
			m_Actor = GetComponentInChildren<Actor>();
			m_Collider = GetComponentInChildren<Collider>();
			if(m_Collider != null)
			m_Collider.enabled = true;
			m_bCheckedChildren = true;
		}
		
		if(m_Actor == null || m_Collider == null || e == null || e.posTime == null)
		return;
		
		Ray ray = Camera.main.ScreenPointToRay(e.posTime.m_vPos);
		RaycastHit hit = new RaycastHit();
		// Only this one collider is tested, up to 100 units along the ray.
		bool result = m_Collider.Raycast(ray,out hit, 100.0f);
		
		if(result == true)
		m_Actor.ParamSet(Actor.eParams.Touched,true);
	}
}
