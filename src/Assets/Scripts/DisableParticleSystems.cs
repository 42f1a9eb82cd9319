/*
 * Deactivates the objects of playing particle systems under a chosen transform when it starts, and
 * reactivates exactly those objects when it is destroyed or Reenable is called. Attach adds and
 * configures the component from code; its settings take effect because Start, which does the work,
 * runs after Attach returns.
 */
using System.Collections.Generic;

using UnityEngine;

public class DisableParticleSystems : MonoBehaviour
{
	public Transform m_ParentTransform;
	public bool m_ExcludeChildren;

	private List<GameObject> m_DisabledObjects;

	// Use this for initialization
	void Start ()
	{
		TurnOff ();
	}

	void TurnOff ()
	{
		m_DisabledObjects = new List<GameObject>();

		if (m_ParentTransform == null) {
			m_ParentTransform = this.transform;
		}

		var childParticles = new HashSet<ParticleSystem> (m_ParentTransform.GetComponentsInChildren<ParticleSystem> ());

		if (m_ExcludeChildren) {
			// Drops the systems under this component's own object, so a parent set higher up can
			// be covered without silencing the object that carries this component.
			childParticles.ExceptWith (GetComponentsInChildren<ParticleSystem>());
		}

		foreach (var particle in childParticles) {
			if (particle.isPlaying) {
				GameObject obj = particle.gameObject;
				
				if (obj != null) {
					// Looks on the object itself and on its ancestors, so one marker exempts a
					// whole branch.
					var hack = obj.GetComponentInParent<HackDontAutoDisableParticleSystems> ();

					if (hack == null) {
						obj.SetActive (false);
						m_DisabledObjects.Add(obj);
					}
				}
			}
		}
	}

	public void Reenable ()
	{
		if (m_DisabledObjects != null) {
			foreach (var obj in m_DisabledObjects) {
				if (obj != null) {
					obj.SetActive(true);
				}
			}
		}

		m_DisabledObjects = null;
	}

	void OnDestroy ()
	{
		Reenable ();
	}

	public static DisableParticleSystems Attach (GameObject attachObject, Transform tParticleParent, bool bExcludeChildren)
	{
		if (attachObject != null) {
			DisableParticleSystems dps = attachObject.AddComponent<DisableParticleSystems>();
			dps.m_ParentTransform = tParticleParent;
			dps.m_ExcludeChildren = bExcludeChildren;
			return dps;
		}
		return null;
	}
}
