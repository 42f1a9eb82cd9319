// Stand-in for NGUI's EventDelegate: a callback kept in a list and called by widgets.
using System.Collections.Generic;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	private Callback m_Callback;

	public EventDelegate(Callback callback)
	{
		m_Callback = callback;
	}

	public void Execute()
	{
		if (m_Callback != null)
		{
			m_Callback();
		}
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			del.Execute();
		}
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list)
		{
			if (del.m_Callback == callback)
			{
				return;
			}
		}
		list.Add(new EventDelegate(callback));
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.RemoveAll(del => del.m_Callback == callback) > 0;
	}
}
