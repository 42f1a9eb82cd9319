// Stand-in for the Unity engine: Object (identity, destroyed-is-null, Instantiate, Destroy, Find) and ScriptableObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_nNextID;
		int m_nID = ++s_nNextID;
		string m_sName;
		internal bool m_bDestroyed;

		public virtual string name { get { return m_sName; } set { m_sName = value; } }
		internal Object Copy() { Object o = (Object)MemberwiseClone(); o.m_nID = ++s_nNextID; return o; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object b ? this == b : (o == null && !this); }
		public override int GetHashCode() { return m_nID; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_bDestroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (!Alive(a) || !Alive(b))
				return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Engine.Clone(original);
			Transform t = o is GameObject g ? g.transform : (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}

		public static void Destroy(Object o) { Engine.Destroy(o, 0f); }
		public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (g != null) g.transform.root.gameObject.m_bKeep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectsOfType(typeof(T)).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type t)
		{
			List<Object> l = new List<Object>();
			foreach (GameObject g in Engine.s_Objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				if (t.IsInstanceOfType(g)) l.Add(g);
				foreach (Component c in g.m_Components)
					if (t.IsInstanceOfType(c)) l.Add(c);
			}
			return l.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type t) { ScriptableObject o = (ScriptableObject)Activator.CreateInstance(t); o.name = ""; Engine.Call(o, "Awake"); Engine.Call(o, "OnEnable"); return o; }
	}
}
