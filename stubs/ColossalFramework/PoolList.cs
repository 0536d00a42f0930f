// Stand-in for the framework's pooled list: lists are obtained from and released back to a shared pool.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ColossalFramework
{
	public class PoolList<T> : IEnumerable<T>, IDisposable
	{
		private static readonly Stack<PoolList<T>> sPool = new Stack<PoolList<T>>();

		private readonly List<T> m_items = new List<T>();

		public static PoolList<T> Obtain()
		{
			lock (sPool)
			{
				return sPool.Count > 0 ? sPool.Pop() : new PoolList<T>();
			}
		}

		// Empties the list and hands it back to the pool.
		public void Release()
		{
			m_items.Clear();
			lock (sPool)
			{
				sPool.Push(this);
			}
		}

		// Disposing hands the list back to the pool.
		public void Dispose()
		{
			Release();
		}

		public int Count => m_items.Count;

		public T this[int index]
		{
			get { return m_items[index]; }
			set { m_items[index] = value; }
		}

		public void Add(T item)
		{
			m_items.Add(item);
		}

		public void Clear()
		{
			m_items.Clear();
		}

		public void Sort(Comparison<T> comparison)
		{
			m_items.Sort(comparison);
		}

		public T[] ToArray()
		{
			return m_items.ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
