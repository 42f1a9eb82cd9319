// Stand-in for NGUI's camera scripts: UICamera (delivers clicks), UIAnchor, UIViewport, UIDraggableCamera, UIDragCamera.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;

	internal static List<UICamera> list = new List<UICamera>();

	public bool allowMultiTouch = true;

	private void Awake()
	{
		list.Add(this);
	}

	private void OnDestroy()
	{
		list.Remove(this);
	}

	private void Update()
	{
		if (list.Count > 0 && list[0] == this)
		{
			currentCamera = GetComponent<Camera>();
		}
	}

	internal bool SeesLayer(int layer)
	{
		Camera cam = GetComponent<Camera>();
		return cam != null && (cam.cullingMask & (1 << layer)) != 0;
	}

	public static bool Click(GameObject go)
	{
		UICamera uiCam = list.Find(c => c != null && c.enabled && c.gameObject.activeInHierarchy && c.SeesLayer(go.layer));
		UIButton button = go.GetComponent<UIButton>();
		if (uiCam == null || !go.activeInHierarchy || (button != null && !button.isEnabled))
		{
			return false;
		}
		currentCamera = uiCam.GetComponent<Camera>();
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;
	public Camera uiCamera;

	private void Update()
	{
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		Camera cam = uiCamera != null ? uiCamera : NGUITools.FindCameraForLayer(gameObject.layer);
		if (cam == null)
		{
			return;
		}
		float x = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? 0f : (side == Side.TopRight || side == Side.Right || side == Side.BottomRight ? 1f : 0.5f);
		float y = side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? 0f : (side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? 1f : 0.5f);
		float z = cam.WorldToViewportPoint(transform.position).z;
		transform.position = cam.ViewportToWorldPoint(new Vector3(x, y, z));
	}
}

public class UIViewport : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
}

public class UIDraggableCamera : MonoBehaviour
{
	private bool m_bPressed;

	public void Press(bool isPressed)
	{
		m_bPressed = isPressed;
	}
}

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
}
