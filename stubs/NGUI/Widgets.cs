// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture) and what they draw with (UIFont, UIAtlas, UIDrawCall).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	private UIPanel m_Panel;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public UIPanel panel
	{
		get
		{
			if (m_Panel == null)
			{
				m_Panel = NGUITools.FindInParents<UIPanel>(gameObject);
			}
			return m_Panel;
		}
	}

	public UIDrawCall drawCall
	{
		get { return panel == null ? null : new UIDrawCall { finalRenderQueue = panel.startingRenderQueue + depth }; }
	}

	public Vector3[] worldCorners
	{
		get
		{
			float x = width * 0.5f;
			float y = height * 0.5f;
			Vector3[] corners = new Vector3[] { new Vector3(-x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f), new Vector3(x, -y, 0f) };
			for (int i = 0; i < 4; i++)
			{
				corners[i] = transform.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	public void ParentHasChanged()
	{
		m_Panel = null;
	}

	public Bounds CalculateBounds(Transform relativeParent)
	{
		Vector3[] corners = worldCorners;
		Bounds b = new Bounds(relativeParent.InverseTransformPoint(corners[0]), Vector3.zero);
		for (int i = 1; i < 4; i++)
		{
			b.Encapsulate(relativeParent.InverseTransformPoint(corners[i]));
		}
		return b;
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public bool shouldBeProcessed;
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIFont : MonoBehaviour
{
	public UIFont replacement;
}

public class UIAtlas : MonoBehaviour
{
}

public class UIDrawCall
{
	public static bool UpdatedDrawCalls;

	public int finalRenderQueue;
}
