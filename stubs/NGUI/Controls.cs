// Stand-in for NGUI's controls: buttons (UIButton and its Color/Offset/Scale/Message helpers, UIPlaySound), UIToggle, UIInput, UISlider.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public Color hover = new Color(0.88f, 1f, 0.78f, 1f);
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
	private Color m_DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private bool m_bDefaultSet;
	private Color m_DefaultColor;
	protected bool m_bEnabled = true;

	private UIWidget targetWidget
	{
		get { return GetComponent<UIWidget>(); }
	}

	public Color defaultColor
	{
		get
		{
			if (!m_bDefaultSet)
			{
				UIWidget w = targetWidget;
				m_DefaultColor = w != null ? w.color : Color.white;
				m_bDefaultSet = true;
			}
			return m_DefaultColor;
		}
		set
		{
			m_DefaultColor = value;
			m_bDefaultSet = true;
		}
	}

	public void ReapplyState(bool immediate)
	{
		Color c = m_bEnabled ? defaultColor : m_DisabledColor;
		UIWidget w = targetWidget;
		if (w != null)
		{
			w.color = c;
		}
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	public bool isEnabled
	{
		get { return enabled && m_bEnabled; }
		set
		{
			m_bEnabled = value;
			ReapplyState(true);
		}
	}

	private void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}

public class UIButtonOffset : MonoBehaviour
{
}

public class UIButtonScale : MonoBehaviour
{
}

public class UIPlaySound : MonoBehaviour
{
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	private void OnClick()
	{
		if (enabled && !string.IsNullOrEmpty(functionName))
		{
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIToggle : MonoBehaviour
{
	public bool instantTween;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool m_bValue;

	public bool value
	{
		get { return m_bValue; }
		set
		{
			if (m_bValue != value)
			{
				m_bValue = value;
				EventDelegate.Execute(onChange);
			}
		}
	}

	private void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public string defaultText = "";
	public string value = "";
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	public void Submit(string text)
	{
		value = text;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = null;
		SendMessage("OnSubmit", text, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	public float value;
}
