using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Reflection;

public static class ZEventSystem
{
	public delegate void EventDelegate<T>(T e) where T : ZGameEvent;

	// listeners by the event type they were added for
	private static Dictionary<Type, Delegate> ms_oListeners = new Dictionary<Type, Delegate>();

	public static void AddListener<T>(EventDelegate<T> pDel) where T : ZGameEvent
	{
		AddListener(new ZEventBank.ListenerSet(typeof(T), pDel));
	}

	public static void RemoveListener<T>(EventDelegate<T> pDel) where T : ZGameEvent
	{
		RemoveListener(new ZEventBank.ListenerSet(typeof(T), pDel));
	}

	public static void AddListener(ZEventBank.ListenerSet oListener)
	{
		Delegate pDel;
		ms_oListeners.TryGetValue(oListener.type, out pDel);
		ms_oListeners[oListener.type] = Delegate.Combine(pDel, oListener.del);
	}

	public static void RemoveListener(ZEventBank.ListenerSet oListener)
	{
		Delegate pDel;
		if (ms_oListeners.TryGetValue(oListener.type, out pDel))
		{
			ms_oListeners[oListener.type] = Delegate.Remove(pDel, oListener.del);
		}
	}

	// delivers the event to the listeners of its own type
	public static void Raise<T>(T e) where T : ZGameEvent
	{
		Delegate pDel;
		if (e == null || !ms_oListeners.TryGetValue(e.GetType(), out pDel) || pDel == null)
		{
			return;
		}

		EventDelegate<T> pTyped = pDel as EventDelegate<T>;
		if (pTyped != null)
		{
			pTyped(e);
			return;
		}

		try
		{
			pDel.DynamicInvoke(e);
		}
		catch (TargetInvocationException ex)
		{
			ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
		}
	}
}
