// Stand-in for the Unity engine: GameObject (active state, tag, layer, components, messages, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_bActiveSelf = true, m_bAsset, m_bKeep;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, Engine.s_nBuildingAsset > 0)
		{
			if (!m_bAsset) Engine.s_Objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_bAsset = asset;
			m_Transform = new Transform { m_GameObject = this };
			m_Components.Add(m_Transform);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_bActiveSelf; } }
		public bool activeInHierarchy { get { return m_bActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }
		internal bool live { get { return !m_bAsset && !m_bDestroyed && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if (m_bActiveSelf == value) return;
			bool bWas = live;
			m_bActiveSelf = value;
			if (bWas != live) Engine.Activation(this, !bWas);
		}

		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type) == null) AddComponent(r.m_Type);
			Engine.s_NewOwner = this;
			Component c = (Component)Activator.CreateInstance(t, true);
			Engine.s_NewOwner = null;
			c.m_GameObject = this;
			m_Components.Add(c);
			if (!m_bAsset) { Engine.s_Components.Add(c); Engine.Enable(c); }
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t) { return m_Components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.m_bDestroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string s) { return m_Components.FirstOrDefault(c => c.GetType().Name == s); }
		public Component[] GetComponents(Type t) { return m_Components.Where(c => t.IsInstanceOfType(c) && !c.m_bDestroyed).ToArray(); }

		internal IEnumerable<GameObject> Tree(bool bInactive)
		{
			if (!bInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform c in m_Transform.m_Children.ToArray())
				foreach (GameObject g in c.gameObject.Tree(bInactive)) yield return g;
		}
		public Component GetComponentInChildren(Type t, bool includeInactive) { return GetComponentsInChildren(t, includeInactive).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return Tree(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component GetComponentInParent(Type t)
		{
			for (Transform p = m_Transform; p != null; p = p.parent)
			{
				Component c = p.gameObject.GetComponent(t);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string s) { SendMessage(s, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string s, object v) { SendMessage(s, v, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string s, SendMessageOptions o) { SendMessage(s, null, o); }
		public void SendMessage(string s, object v, SendMessageOptions o) { Engine.Send(new[] { this }, s, v, o); }
		public void BroadcastMessage(string s, object v) { BroadcastMessage(s, v, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string s, SendMessageOptions o) { BroadcastMessage(s, null, o); }
		public void BroadcastMessage(string s, object v, SendMessageOptions o) { Engine.Send(Tree(false), s, v, o); }

		public static GameObject Find(string s)
		{
			if (s.Contains('/'))
			{
				string[] a = s.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject r in Engine.s_Objects.Where(g => g.m_Transform.parent == null && g.name == a[0] && g.activeInHierarchy))
				{
					Transform t = r.m_Transform.Find(a[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.s_Objects.FirstOrDefault(g => g.name == s && g.activeInHierarchy);
		}
	}
}
