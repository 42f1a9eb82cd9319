using UnityEngine;

public class OneShotParticle : MonoBehaviour
{
	// Public variables

	public float m_DurationOveride = 0.0f;
	public bool m_PauseIgnore = false;
	public float m_DecayTime = 0.3f;

	// MonoBehaviour functions

	private void Start()
	{
		float fDuration = m_DurationOveride;
		// A non-positive override means the duration is taken from child systems, including
		// inactive ones.
		if (fDuration <= 0.0f)
		{
			ParticleSystem[] aoParticleSystems = GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem oParticleSystem in aoParticleSystems)
			{
				// note: The loop property of ParticleSystem is really just badly-named
				// "Emit Rate" property in the Unity Editor.  It is possible for it to not
				// be looping for some particle systems, but for the system as a whole to
				// not be complete until the last particle reaches the end of its lifetime
				// (e.g., the Blue Tap Explosion mob, which only emits particles once and
				// then stops.)
				if (!oParticleSystem.loop)
				{
					// Looping systems are skipped. With a negative override and only looping
					// systems, the duration stays negative and the object is never destroyed here.
					fDuration = Mathf.Max(fDuration, oParticleSystem.duration);
				}
			}
		}

		if (fDuration >= 0.0f)
		{
			// For example, a 1.5 second duration plus 0.3 decay destroys it after 1.8 seconds.
			ZDestroy.Destroy(gameObject, fDuration + m_DecayTime, m_PauseIgnore);
		}
	}
}
