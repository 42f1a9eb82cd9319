/*
 * Sets the render queue of this object's renderer or of all its child renderers, either to a fixed
 * value or offset from a UI widget's draw call. A coroutine started on enable applies it once
 * after a short delay, then once per second until disabled. LateUpdate also reapplies it when draw
 * calls changed after the first pass, or when forced. Materials whose queue was changed are
 * tracked, and on disable their queue goes back to the shader's default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RenderQueueOverride : MonoBehaviour
{
	public int m_RenderQueue = 0;
	public UIWidget m_RelativeToWidget = null;

	// New for 2015-06-05
	public bool m_UpdateChildRenderers = true;

	public bool m_UpdateImmediately = false;
	
	private const float UPDATE_INTERVAL_INITIAL = 0.1f;
	private const float UPDATE_INTERVAL = 1.0f;
	
	float m_fTimeSinceLastUpdate = 0f;
	int m_nUpdateCount = 0;
	/// <summary>
	/// The -1 marks that nothing has been applied yet; with bRenderQueueSet it lets SetRenderQueue
	/// skip repeating an unchanged value.
	/// </summary>
	int lastSetRenderQueue = -1;
	TimerElapsed m_pfnTimerElapsedInitial;
	TimerElapsed m_pfnTimerElapsed;
	delegate void TimerElapsed();
	bool m_bThreadStopped = true;
	bool bRenderQueueSet = false;

	Renderer[] m_aRenderers = null;

	bool m_bForceUpdate = false;

	// New for 2015-06-05
	HashSet<Material> m_ChangedMaterials = new HashSet<Material>();
	/// <summary>
	/// Maps each original shared material to the per-renderer copy made from it, so later passes
	/// put the copy back rather than clone again.
	/// </summary>
	Dictionary<Material, Material> m_CombinedMaterials = new Dictionary<Material, Material>();

	bool m_bStopThread = false;
	
	void Awake()
	{
		m_pfnTimerElapsedInitial = new TimerElapsed(OnTimerElapsedInitial);
		m_pfnTimerElapsed = new TimerElapsed(UpdateRenderQueue);
	}
	
	void OnDisable()
	{
		foreach (Material m in m_ChangedMaterials)
		{
			ResetMaterialRenderQueue(m);
		}
		m_ChangedMaterials.Clear();
		m_CombinedMaterials.Clear();
		bRenderQueueSet = false;
		lastSetRenderQueue = -1;

		m_fTimeSinceLastUpdate = 0f;
		m_nUpdateCount = 0;
		m_bStopThread = true;
	}

	void OnEnable()
	{
		m_bStopThread = false;		// must be placed before the following if-statement
		if (m_bThreadStopped) {
			StartCoroutine(crUpdate());
		}
	}

	public void RecacheRenderers()
	{
		m_aRenderers = GetComponentsInChildren<Renderer>();
	}

	IEnumerator crUpdate()
	{
		// Let initialise
		yield return null;

		if (!m_UpdateImmediately) {
			// New for 2015-06-05: Initial delay's a bit shorter
			yield return null;
			yield return new WaitForSeconds(UPDATE_INTERVAL_INITIAL);
		}

		// The initial pass also raises m_nUpdateCount, which is what enables LateUpdate's
		// draw-call-driven updates.
		m_pfnTimerElapsedInitial();
		while (!m_bStopThread) {
			yield return new WaitForSeconds(UPDATE_INTERVAL);
			m_pfnTimerElapsed();
		}

		// signal
		m_bThreadStopped = true;
	}
	
	/// <summary>
	/// Accumulates unscaled time and fires once the interval is reached, resetting to zero; with
	/// interval 1.0, an accumulator of 1.02 fires and the 0.02 extra is dropped.
	/// </summary>
	void UpdateTimer(float fInterval, TimerElapsed pfnTimerElapsed)
	{
		// uses delta unscaled time because used in while loop coroutines
		m_fTimeSinceLastUpdate += Time.unscaledDeltaTime;
		if (m_fTimeSinceLastUpdate >= fInterval)
		{
			m_fTimeSinceLastUpdate = 0f;
			pfnTimerElapsed();
		}
	}

	void LateUpdate()
	{
		if ((UIDrawCall.UpdatedDrawCalls && m_nUpdateCount > 0) || m_bForceUpdate)		// New for 2015-06-05: Update it regardless of no update on UIDrawCall
		{
			UpdateRenderQueue();
			m_bForceUpdate = false;
		}
	}
	
	void OnTimerElapsedInitial()
	{
		UpdateRenderQueue();
		m_nUpdateCount++;
	}

	void UpdateRenderQueue()
	{
		if (m_RelativeToWidget != null && m_RelativeToWidget.drawCall != null)
		{
			// With a widget final queue of 3000 and m_RenderQueue 5, the result is 3005.
			SetRenderQueue(m_RelativeToWidget.drawCall.finalRenderQueue + m_RenderQueue);
		}
		else
		{
			SetRenderQueue(m_RenderQueue);
		}
	}

	void SetRenderQueue(int newRenderQueue)
	{
		if (newRenderQueue == lastSetRenderQueue && bRenderQueueSet && !m_bForceUpdate)
		{
			return;
		}
		lastSetRenderQueue = newRenderQueue;

		if (!m_UpdateChildRenderers) {
			SetRendererRQ(GetComponent<Renderer>(), newRenderQueue);
		}
		else {
			if (m_aRenderers == null)
			{
				// Cached once and including inactive children; RecacheRenderers refreshes it, but
				// without the inactive ones.
				m_aRenderers = GetComponentsInChildren<Renderer>(true);
			}
			for (int i = 0 ; i < m_aRenderers.Length ; i++)
			{
				SetRendererRQ(m_aRenderers[i], newRenderQueue);
			}
		}
	}

	void SetRendererRQ(Renderer r, int newRenderQueue)
	{
		if (r != null && r.sharedMaterial != null)
		{
			scrolling_uvs su = r.GetComponent<scrolling_uvs>();
			// With scrolling_uvs set to update its shared material, that material is edited
			// directly, and only while the component is enabled, so every renderer sharing it is
			// affected.
			if (null != su && su.UpdateSharedMaterial)
			{
				if (su.enabled)
				{
					r.sharedMaterial.renderQueue = newRenderQueue;
					bRenderQueueSet = true;
					m_ChangedMaterials.Add(r.sharedMaterial);
				}
			}
			else
			{
				if (m_CombinedMaterials.ContainsKey(r.sharedMaterial))
				{
					r.sharedMaterial = m_CombinedMaterials[r.sharedMaterial];
				}
				else if (m_CombinedMaterials.ContainsValue(r.sharedMaterial))
				{
					r.material.renderQueue = newRenderQueue;
					bRenderQueueSet = true;
				}
				else
				{
					m_CombinedMaterials.Add(r.sharedMaterial, r.material);
					r.material.renderQueue = newRenderQueue;
					bRenderQueueSet = true;
					m_ChangedMaterials.Add(r.material);
				}
			}
		}
	}

	static void ResetMaterialRenderQueue(Material mat)
	{
		if (mat != null)
		{
			mat.renderQueue = mat.shader.renderQueue;
		}
	}

	/// <summary>
	/// The force flag makes SetRenderQueue ignore its unchanged-value check now, and LateUpdate
	/// runs one more pass before clearing it.
	/// </summary>
	public void ForceUpdate()
	{
		m_bForceUpdate = true;
		UpdateRenderQueue();
		m_nUpdateCount++;
	}

}
