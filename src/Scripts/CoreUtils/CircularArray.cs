using System.Collections.Generic;

// A fixed-size history: Add puts an item at the head (dropping the tail when full); head = newest, tail = oldest.
public class CircularArray<T>
{
	List<T> m_Items;
	int m_nCapacity;

	public CircularArray(int nCapacity)
	{
		m_nCapacity = nCapacity;
		m_Items = new List<T>(nCapacity);
	}

	public int Size { get { return m_Items.Count; } }
	public bool IsFull { get { return m_Items.Count >= m_nCapacity; } }

	public void Add(T item)
	{
		if (IsFull)
		{
			m_Items.RemoveAt(0);
		}
		m_Items.Add(item);
	}

	public T GetHead(int n = 0)
	{
		return m_Items[m_Items.Count - 1 - n];
	}

	public T GetTail(int n = 0)
	{
		return m_Items[n];
	}

	public T PopTail()
	{
		T item = m_Items[0];
		m_Items.RemoveAt(0);
		return item;
	}

	public void Clear()
	{
		m_Items.Clear();
	}

	// oldest first
	public T[] ToArray()
	{
		return m_Items.ToArray();
	}

	public IEnumerator<T> GetEnumerator()
	{
		return m_Items.GetEnumerator();
	}
}
