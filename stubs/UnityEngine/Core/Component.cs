// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject = Engine.s_NewOwner;
		internal bool m_bAwoken, m_bStarted, m_bOnEnabled;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject?.transform; } }
		public override string name { get { return m_GameObject?.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		public void SendMessage(string s) { m_GameObject.SendMessage(s); }
		public void SendMessage(string s, object v, SendMessageOptions o) { m_GameObject.SendMessage(s, v, o); }
		public void BroadcastMessage(string s, SendMessageOptions o) { m_GameObject.BroadcastMessage(s, o); }
		public void BroadcastMessage(string s, object v, SendMessageOptions o) { m_GameObject.BroadcastMessage(s, v, o); }
	}

	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;
		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) return;
				m_bEnabled = value;
				if (m_GameObject != null && m_GameObject.live && m_bAwoken)
				{
					if (value) Engine.Enable(this); else Engine.Disable(this);
				}
			}
		}
		public bool isActiveAndEnabled { get { return m_bEnabled && m_GameObject != null && m_GameObject.live; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator e) { return Engine.StartCoroutine(this, e); }
		public void Invoke(string s, float t) { Engine.s_Invokes.Add(new Engine.Invocation { m_Owner = this, m_sName = s, m_fTime = Time.time + t }); }
		public void StopCoroutine(string s) { } // stops only what StartCoroutine(string) started: nothing here
	}
}
