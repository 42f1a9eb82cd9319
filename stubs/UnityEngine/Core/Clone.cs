// Stand-in for the Unity engine: Instantiate's copy of a GameObject tree and its serialized fields (a callback on an
// object of the tree calls the copy's object, as a serialized event's target does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static partial class Engine
	{
		internal static Object Clone(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.m_GameObject;
			if (g == null)
			{
				Object n = o.Copy();
				n.name = o.name + "(Clone)";
				return n;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject r = CloneTree(g, map);
			r.name = g.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> p in map.ToArray())
				if (p.Key is Component c && !(c is Transform)) CopyFields(c, (Component)p.Value, map);
			foreach (GameObject x in r.Tree(true))
			{
				if (s_nBuildingAsset > 0) break;
				x.m_bAsset = false;
				s_Objects.Add(x);
				s_Components.AddRange(x.m_Components.Where(c => !(c is Transform)));
			}
			if (r.live) Activation(r, true);
			return map[o];
		}

		static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
		{
			GameObject n = new GameObject(g.name, true) { m_bActiveSelf = g.m_bActiveSelf, tag = g.tag, layer = g.layer };
			map[g] = n;
			Transform t = g.transform, u = n.transform;
			map[t] = u;
			u.localPosition = t.localPosition; u.localRotation = t.localRotation; u.localScale = t.localScale;
			foreach (Component c in g.m_Components)
			{
				if (c is Transform) continue;
				s_NewOwner = n;
				Component d = (Component)Activator.CreateInstance(c.GetType(), true);
				s_NewOwner = null;
				d.m_GameObject = n;
				if (c is Behaviour b) ((Behaviour)d).m_bEnabled = b.m_bEnabled;
				n.m_Components.Add(d);
				map[c] = d;
			}
			foreach (Transform c in t.m_Children)
			{
				GameObject k = CloneTree(c.gameObject, map);
				k.transform.SetParent(u, false);
			}
			return n;
		}

		static bool Game(Type t) { return t.Assembly.GetName().Name == "Assembly-CSharp"; }
		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (!Game(t) || f.IsPublic || f.IsDefined(typeof(SerializeField))))
						yield return f;
		}
		static void CopyFields(object a, object b, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(a.GetType()))
			{
				object v = f.GetValue(a);
				if (Game(a.GetType()) && !Serializable(f.FieldType, v)) continue;
				f.SetValue(b, CopyValue(v, map));
			}
		}
		static bool Serializable(Type t, object v)
		{
			if (t.IsArray) t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int nDepth = 0)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object n) ? n : o;
				case Delegate d when d.Target is Object o && map.ContainsKey(o): return Delegate.CreateDelegate(d.GetType(), map[o], d.Method);
				case string _: return v;
				case Delegate d when d.Target is Object o && map.ContainsKey(o): return Delegate.CreateDelegate(d.GetType(), map[o], d.Method);
				case Array a:
					Array c = (Array)a.Clone();
					for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map, nDepth), i);
					return c;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList k = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in l) k.Add(CopyValue(e, map, nDepth));
					return k;
			}
			Type t = v.GetType();
			if (t.IsValueType || !t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly || nDepth > 7) return v;
			object r = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				f.SetValue(r, CopyValue(f.GetValue(v), map, nDepth + 1));
			return r;
		}
	}
}
