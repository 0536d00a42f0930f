// Stand-in for the framework's growable list with its buffer open to callers (global namespace, as callers name it without a framework using).
using System;
using System.Collections;
using System.Collections.Generic;

public class FastList<T> : IEnumerable<T>
{
	// Items 0 to m_size - 1 are the list; the rest is spare room.
	public T[] m_buffer;

	public int m_size;

	public FastList()
	{
		m_buffer = new T[0];
	}

	public T this[int index]
	{
		get
		{
			if ((uint)index >= (uint)m_size)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			return m_buffer[index];
		}
		set
		{
			if ((uint)index >= (uint)m_size)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			m_buffer[index] = value;
		}
	}

	// Makes room for at least capacity items.
	public void EnsureCapacity(int capacity)
	{
		if (m_buffer.Length < capacity)
		{
			Array.Resize(ref m_buffer, Math.Max(capacity, Math.Max(4, m_buffer.Length * 2)));
		}
	}

	public void Add(T item)
	{
		EnsureCapacity(m_size + 1);
		m_buffer[m_size++] = item;
	}

	public bool Contains(T item)
	{
		return Array.IndexOf(m_buffer, item, 0, m_size) >= 0;
	}

	public bool Remove(T item)
	{
		int index = Array.IndexOf(m_buffer, item, 0, m_size);
		if (index < 0)
		{
			return false;
		}
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if ((uint)index >= (uint)m_size)
		{
			throw new ArgumentOutOfRangeException(nameof(index));
		}
		m_size--;
		Array.Copy(m_buffer, index + 1, m_buffer, index, m_size - index);
		m_buffer[m_size] = default(T);
	}

	public void RemoveLast()
	{
		if (m_size == 0)
		{
			throw new InvalidOperationException("The list is empty");
		}
		m_buffer[--m_size] = default(T);
	}

	// Empties the list; the buffer is kept (items are cleared so nothing stays referenced).
	public void Clear()
	{
		Array.Clear(m_buffer, 0, m_size);
		m_size = 0;
	}

	public T[] ToArray()
	{
		T[] result = new T[m_size];
		Array.Copy(m_buffer, result, m_size);
		return result;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < m_size; i++)
		{
			yield return m_buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
