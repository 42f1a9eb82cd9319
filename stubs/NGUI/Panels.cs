// Stand-in for NGUI's panels and scrolling (UIPanel, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public enum RenderQueue
	{
		Automatic,
		StartAt,
		Explicit,
	}

	public delegate void OnClippingMoved(UIPanel panel);

	public float alpha = 1f;
	public int depth;
	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;
	public Vector2 clipOffset;
	public OnClippingMoved onClipMove;

	public GameObject cachedGameObject
	{
		get { return gameObject; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	[SerializeField]
	private Vector4 m_ClipRegion;

	public Vector4 baseClipRegion
	{
		get { return m_ClipRegion.z > 0f ? m_ClipRegion : new Vector4(m_ClipRegion.x, m_ClipRegion.y, Screen.width, Screen.height); }
		set { m_ClipRegion = value; }
	}

	public Vector4 finalClipRegion
	{
		get
		{
			Vector4 r = baseClipRegion;
			return new Vector4(r.x + clipOffset.x, r.y + clipOffset.y, r.z, r.w);
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector4 r = finalClipRegion;
			float x0 = r.x - r.z * 0.5f;
			float y0 = r.y - r.w * 0.5f;
			float x1 = x0 + r.z;
			float y1 = y0 + r.w;
			return new Vector3[] { transform.TransformPoint(new Vector3(x0, y0, 0f)), transform.TransformPoint(new Vector3(x0, y1, 0f)), transform.TransformPoint(new Vector3(x1, y1, 0f)), transform.TransformPoint(new Vector3(x1, y0, 0f)) };
		}
	}

	public bool IsVisible(Vector3 worldPos)
	{
		Vector3 p = transform.InverseTransformPoint(worldPos);
		Vector4 r = finalClipRegion;
		return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
	}

	public bool IsVisible(UIWidget w)
	{
		foreach (Vector3 corner in w.worldCorners)
		{
			if (IsVisible(corner))
			{
				return true;
			}
		}
		return false;
	}

	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 r = finalClipRegion;
		Vector2 clipMin = new Vector2(r.x - r.z * 0.5f, r.y - r.w * 0.5f);
		Vector2 clipMax = new Vector2(r.x + r.z * 0.5f, r.y + r.w * 0.5f);
		return new Vector3(ConstrainAxis(min.x, max.x, clipMin.x, clipMax.x), ConstrainAxis(min.y, max.y, clipMin.y, clipMax.y), 0f);
	}

	private static float ConstrainAxis(float min, float max, float clipMin, float clipMax)
	{
		if (max - min > clipMax - clipMin)
		{
			return min > clipMin ? clipMin - min : (max < clipMax ? clipMax - max : 0f);
		}
		return min < clipMin ? clipMin - min : (max > clipMax ? clipMax - max : 0f);
	}

	public bool ConstrainTargetToBounds(Transform target, bool immediate)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, target, false);
		Vector3 offset = CalculateConstrainOffset(b.min, b.max);
		if (offset.sqrMagnitude == 0f)
		{
			return false;
		}
		target.localPosition += offset;
		return true;
	}

	internal void MoveBy(Vector3 delta)
	{
		transform.localPosition += delta;
		clipOffset -= new Vector2(delta.x, delta.y);
		if (onClipMove != null)
		{
			onClipMove(this);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragFinished;

	private UIPanel m_Panel;
	private Vector3 m_vStartPos;

	public UIPanel panel
	{
		get
		{
			if (m_Panel == null)
			{
				m_Panel = GetComponent<UIPanel>();
			}
			return m_Panel;
		}
	}

	public virtual Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform, false); }
	}

	protected virtual void Awake()
	{
		m_vStartPos = transform.localPosition;
	}

	protected virtual void Start()
	{
	}

	public void ResetPosition()
	{
		if (panel != null)
		{
			panel.MoveBy(m_vStartPos - transform.localPosition);
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = bounds;
		Vector3 offset = panel.CalculateConstrainOffset(b.min, b.max);
		if (offset.sqrMagnitude == 0f)
		{
			return false;
		}
		panel.MoveBy(offset);
		return true;
	}

	public void UpdateScrollbars(bool recalculateBounds)
	{
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour
{
	private const float SPRING_STRENGTH = 8f;

	public void Recenter()
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel == null)
		{
			return;
		}
		Vector3[] corners = panel.worldCorners;
		Vector3 center = (corners[0] + corners[2]) * 0.5f;
		Transform closest = null;
		float fMin = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			float fDist = (t.position - center).sqrMagnitude;
			if (t.gameObject.activeInHierarchy && fDist < fMin)
			{
				fMin = fDist;
				closest = t;
			}
		}
		if (closest != null)
		{
			CenterOn(closest);
		}
	}

	public void CenterOn(Transform target)
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel == null || target == null)
		{
			return;
		}
		Vector3[] corners = panel.worldCorners;
		Vector3 center = (corners[0] + corners[2]) * 0.5f;
		Transform tPanel = panel.cachedTransform;
		Vector3 offset = tPanel.InverseTransformPoint(target.position) - tPanel.InverseTransformPoint(center);
		offset.z = 0f;
		SpringPanel.Begin(panel.cachedGameObject, tPanel.localPosition - offset, SPRING_STRENGTH);
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	private void Update()
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
		if ((after - target).sqrMagnitude < 0.0001f)
		{
			after = target;
			enabled = false;
		}
		if (panel != null)
		{
			panel.MoveBy(after - before);
		}
		else
		{
			transform.localPosition = after;
		}
	}
}
