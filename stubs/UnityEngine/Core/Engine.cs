// Stand-in for the Unity engine: the player's frame loop (lifecycle, coroutines, Invoke, destroys, scene loads), its
// registered scenes and prefabs (a builder may be added after one registered before) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 30f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float deltaTime { get { return Step * timeScale; } }
		public static float unscaledDeltaTime { get { return Step; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public static class EngineLoop
	{
		public static bool QuitRequested { get; internal set; }
		public static void Reset()
		{
			foreach (GameObject g in Engine.s_Objects.ToArray()) if (g.transform.parent == null) Engine.DestroyNow(g);
			Engine.s_Objects.Clear(); Engine.s_Components.Clear(); Engine.s_Coroutines.Clear(); Engine.s_Invokes.Clear();
			Engine.s_Pending.Clear(); Engine.s_Scenes.Clear(); Engine.s_Resources.Clear(); Engine.s_Assets.Clear();
			Engine.s_sLoad = null;
			Time.time = Time.unscaledTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
			Input.Clear(); QuitRequested = false; Application.OpenedURLs.Clear();
		}

		public static void Frame()
		{
			Time.frameCount++;
			Time.unscaledTime += Time.Step;
			Time.time += Time.deltaTime;
			Engine.s_bInFrame = true;
			try
			{
				Component[] a = Engine.s_Components.ToArray();
				foreach (Component c in a)
					if (Engine.Runs(c) && !c.m_bStarted)
					{
						c.m_bStarted = true;
						if (Engine.Call(c, "Start") is IEnumerator e) Engine.StartCoroutine((MonoBehaviour)c, e);
					}
				Engine.Each(a, "FixedUpdate");
				Engine.Each(a, "Update");
				foreach (Engine.Invocation i in Engine.s_Invokes.ToArray())
				{
					if (i.m_fTime > Time.time || !Engine.s_Invokes.Contains(i)) continue;
					Engine.s_Invokes.Remove(i);
					if (i.m_Owner) Engine.Call(i.m_Owner, i.m_sName);
				}
				Engine.RunCoroutines(false);
				Engine.Each(a, "LateUpdate");
				Engine.RunCoroutines(true);
				foreach (KeyValuePair<Object, float> p in Engine.s_Pending.ToArray())
					if (p.Value <= Time.time) { Engine.s_Pending.Remove(p.Key); Engine.DestroyNow(p.Key); }
				Engine.s_Coroutines.RemoveAll(c => c.m_bDone);
				Engine.s_Components.RemoveAll(c => c.m_bDestroyed);
				Input.NextFrame();
			}
			finally { Engine.s_bInFrame = false; }
			if (Engine.s_sLoad != null) Engine.LoadScene();
		}
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
		public static bool RunUntil(Func<bool> cond, int maxFrames = 10000)
		{
			for (int i = 0; i < maxFrames; i++) { if (cond()) return true; Frame(); }
			return cond();
		}
		public static void RegisterScene(string name, Action build) { Engine.s_Scenes[name] = build; }
		public static void RegisterResource(string path, Func<Object> build) { Engine.s_Resources[path] = build; Engine.s_Assets.Remove(path); }
		public static void AddToScene(string name, Action more) { Engine.s_Scenes.TryGetValue(name, out Action first); RegisterScene(name, first == null ? more : () => { first(); more(); }); }
		public static void AddToResource(string path, Action<GameObject> more) { AddToResource<GameObject>(path, more); }
		public static void AddToResource<T>(string path, Action<T> more) where T : Object { Func<Object> first = Engine.s_Resources[path]; RegisterResource(path, () => { T o = (T)first(); more(o); return o; }); }
		public static void SendApplicationPause(bool paused)
		{
			Engine.Broadcast("OnApplicationPause", paused, true);
			Engine.Broadcast("OnApplicationFocus", !paused, true);
		}
		public static void SendApplicationQuit() { Engine.Broadcast("OnApplicationQuit", null, false); }
	}

	internal static partial class Engine
	{
		internal sealed class Invocation { public MonoBehaviour m_Owner; public string m_sName; public float m_fTime; }

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Component> s_Components = new List<Component>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		internal static readonly Dictionary<Object, float> s_Pending = new Dictionary<Object, float>();
		internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Func<Object>> s_Resources = new Dictionary<string, Func<Object>>();
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static int s_nBuildingAsset, s_nDefer;
		internal static GameObject s_NewOwner;
		internal static bool s_bInFrame;
		internal static string s_sLoad;

		static MethodInfo Find(Type t, string s, int n)
		{
			if (s_Methods.TryGetValue((t, s, n), out MethodInfo m)) return m;
			for (Type b = t; b != null && m == null; b = b.BaseType)
				m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == s && x.GetParameters().Length == n && !x.IsGenericMethodDefinition);
			return s_Methods[(t, s, n)] = m;
		}

		internal static object Call(object o, string s) { return Call(o, s, null, false); }
		internal static object Call(object o, string s, object v, bool bArg = true)
		{
			Type t = o.GetType();
			MethodInfo m = bArg ? Find(t, s, 1) ?? Find(t, s, 0) : Find(t, s, 0) ?? Find(t, s, 1);
			if (m == null) return null;
			try { return m.Invoke(o, m.GetParameters().Length == 0 ? null : new[] { v }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		static bool Has(object o, string s) { return Find(o.GetType(), s, 0) != null || Find(o.GetType(), s, 1) != null; }

		internal static bool Runs(Component c) { return !c.m_bDestroyed && c.m_GameObject.live && (!(c is Behaviour b) || b.m_bEnabled) && c.m_bAwoken; }
		internal static void Each(Component[] a, string s) { foreach (Component c in a) if (Runs(c) && c.m_bStarted) Call(c, s); }
		internal static void Broadcast(string s, object v, bool bArg)
		{
			foreach (Component c in s_Components.ToArray()) if (c is MonoBehaviour && Runs(c)) Call(c, s, v, bArg);
		}

		internal static void Send(IEnumerable<GameObject> l, string s, object v, SendMessageOptions o)
		{
			bool bFound = false;
			foreach (GameObject g in l.ToArray())
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour && Has(c, s)) { bFound = true; Call(c, s, v, v != null); }
			if (!bFound && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + s + " has no receiver!");
		}

		internal static void Enable(Component c)
		{
			if (s_nDefer > 0 || !c.m_GameObject.live || c.m_bDestroyed) return;
			if (!c.m_bAwoken) { c.m_bAwoken = true; Call(c, "Awake"); }
			if (c is Behaviour b && b.m_bEnabled && !c.m_bOnEnabled && c.m_GameObject.live && !c.m_bDestroyed) { c.m_bOnEnabled = true; Call(c, "OnEnable"); }
		}
		internal static void Disable(Component c)
		{
			if (c.m_bOnEnabled) { c.m_bOnEnabled = false; Call(c, "OnDisable"); }
		}
		internal static void Activation(GameObject g, bool bOn)
		{
			foreach (Component c in g.m_Components.ToArray())
			{
				if (bOn) Enable(c);
				else { Disable(c); if (c is MonoBehaviour m) StopCoroutines(m); }
			}
			foreach (Transform t in g.transform.m_Children.ToArray()) if (t.gameObject.m_bActiveSelf) Activation(t.gameObject, bOn);
		}

		internal static void Build(Action a)
		{
			int n = s_Components.Count;
			s_nDefer++;
			try { a(); }
			finally { s_nDefer--; }
			foreach (Component c in s_Components.Skip(n).ToArray()) Enable(c);
		}
		internal static void LoadScene()
		{
			string s = s_sLoad;
			s_sLoad = null;
			if (!s_Scenes.TryGetValue(s, out Action a)) { Debug.LogError("Scene '" + s + "' couldn't be loaded: not registered"); return; }
			foreach (GameObject g in s_Objects.ToArray()) if (g.transform.parent == null && !g.m_bKeep) DestroyNow(g);
			Build(a);
			Broadcast("OnLevelWasLoaded", s_Scenes.Keys.ToList().IndexOf(s), true);
		}

		internal static void Destroy(Object o, float t)
		{
			if (!o) return;
			s_Pending[o] = Time.time + t;
		}
		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			s_Pending.Remove(o);
			if (o is GameObject g)
			{
				foreach (Transform t in g.transform.m_Children.ToArray()) DestroyNow(t.gameObject);
				foreach (Component c in g.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				g.transform.parent?.m_Children.Remove(g.transform);
				g.transform.m_bDestroyed = true;
				s_Objects.Remove(g);
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				Disable(c);
				if (c.m_bAwoken) { c.m_bAwoken = false; Call(c, "OnDestroy"); }
				if (c is MonoBehaviour m) { StopCoroutines(m); s_Invokes.RemoveAll(i => i.m_Owner == m); }
				c.m_GameObject.m_Components.Remove(c);
			}
			o.m_bDestroyed = true;
		}
	}
}
