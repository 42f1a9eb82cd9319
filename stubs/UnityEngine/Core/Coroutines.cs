// Stand-in for the Unity engine: coroutines and their yield instructions.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal MonoBehaviour m_Owner;
		internal bool m_bDone, m_bEndOfFrame;
		internal float m_fWake;
		internal object m_Wait;
		internal int m_nFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_fSeconds;
		public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	internal static partial class Engine
	{
		internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator e)
		{
			if (e == null) return null;
			if (!m.m_GameObject.live) { Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!"); return null; }
			Coroutine c = new Coroutine { m_Owner = m };
			c.m_Stack.Push(e);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour m) { foreach (Coroutine c in s_Coroutines.Where(c => c.m_Owner == m)) c.m_bDone = true; }

		static void Step(Coroutine c)
		{
			c.m_nFrame = Time.frameCount;
			c.m_fWake = 0f; c.m_bEndOfFrame = false; c.m_Wait = null;
			while (!c.m_bDone)
			{
				IEnumerator e = c.m_Stack.Peek();
				bool bMoved;
				try { bMoved = e.MoveNext(); }
				catch (System.Exception x) { Debug.LogException(x); c.m_bDone = true; return; }
				if (c.m_bDone) return;
				if (!bMoved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) c.m_bDone = true;
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator n) { c.m_Stack.Push(n); continue; }
				if (y is WaitForSeconds w) c.m_fWake = Time.time + w.m_fSeconds;
				else if (y is WaitForEndOfFrame) c.m_bEndOfFrame = true;
				else if (y is Coroutine) c.m_Wait = y;
				return;
			}
		}

		internal static void RunCoroutines(bool bEndOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_bDone || c.m_bEndOfFrame != bEndOfFrame || (!bEndOfFrame && c.m_nFrame == Time.frameCount)) continue;
				if (!c.m_Owner) { c.m_bDone = true; continue; }
				if (c.m_fWake > Time.time || (c.m_Wait is Coroutine w && !w.m_bDone)) continue;
				Step(c);
			}
		}
	}
}
