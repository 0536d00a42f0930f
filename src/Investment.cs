/*
 * Keeps the price history of one investment in a fixed-size ring buffer of floats and turns that
 * history into graph points. Investment.Queue overwrites its oldest entry once it is full, and it
 * can be read from the newest end (top) or from the oldest end (bottom). The struct's value is the
 * newest entry. The values queue is null until ClearValues runs, so ClearValues must come before
 * AddValue, value or FillGraphValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

public struct Investment
{
	public class Queue<T> : IEnumerable<T>, IEnumerable
	{
		public enum Direction
		{
			TopToBottom,
			BottomToTop
		}

		/// <summary>
		/// Walks from the newest item to the oldest, re-reading the queue by index on each step, so
		/// an Add during the walk shifts what Current returns.
		/// </summary>
		private class Enumerator : IEnumerator<T>, IDisposable, IEnumerator
		{
			private Queue<T> m_queue;

			private int m_index;

			public T Current => m_queue[m_index, Direction.TopToBottom];

			object IEnumerator.Current => Current;

			public Enumerator(Queue<T> queue)
			{
				m_queue = queue;
				m_index = -1;
			}

			public void Dispose()
			{
				m_queue = null;
			}

			public bool MoveNext()
			{
				m_index++;
				return m_index < m_queue.Count;
			}

			public void Reset()
			{
				m_index = -1;
			}
		}

		/// <summary>
		/// The array length is the fixed capacity; Clear only resets the indices and leaves the old
		/// items in the array.
		/// </summary>
		private readonly T[] m_queue;

		/// <summary>
		/// Slot of the oldest item; it advances only when an Add overwrites a full buffer.
		/// </summary>
		private int m_start;

		private int m_count;

		public int Count => m_count;

		public T this[int index, Direction direction = Direction.TopToBottom]
		{
			get
			{
				if (direction == Direction.TopToBottom)
				{
					return GetFromTop(index);
				}
				return GetFromBottom(index);
			}
		}

		public Queue(int count)
		{
			m_queue = new T[count];
		}

		public T GetFromTop(int index)
		{
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			// Converts a top-relative index to a bottom-relative one. With capacity 3, after
			// adding a, b, c, d the start is 1 and the count is 3, so top 0 maps to slot (1+2)%3 =
			// 0, which holds d.
			index = m_count - index - 1;
			return m_queue[(m_start + index) % m_queue.Length];
		}

		public T GetFromBottom(int index)
		{
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			return m_queue[(m_start + index) % m_queue.Length];
		}

		public void Add(T item)
		{
			// Writes into the slot after the newest item. When the buffer is full, that slot
			// belongs to the oldest item, so the start moves forward one and the count stays at
			// capacity.
			m_queue[(m_start + m_count) % m_queue.Length] = item;
			if (m_count == m_queue.Length)
			{
				m_start = (m_start + 1) % m_queue.Length;
			}
			else
			{
				m_count++;
			}
		}

		public void Clear()
		{
			m_start = 0;
			m_count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	[Flags]
	public enum Flags : ushort
	{
		None = 0x0,
		Created = 0x2,
		Deleted = 0x4,
		OutOfRequirements = 0x8
	}

	public static readonly int kPastValueCount = 30;

	public ushort m_infoIndex;

	public Queue<float> m_values;

	public uint m_playerOwnedShareCount;

	public int m_playerSpentMoney;

	public Flags m_flags;

	public float m_baseValue;

	/// <summary>
	/// DateTime.MaxValue.Date here means no requirement is missing; InvestmentAI stores the game
	/// date when availability is first lost.
	/// </summary>
	public DateTime m_requirementMissingDate;
	public float m_randomInfluence;
	public RandomRiskInvestmentAI.State m_currentState;

	public Queue<float> allValues => m_values;

	public float value
	{
		get
		{
			if (m_values.Count == 0)
			{
				return 0f;
			}
			return m_values[0, Queue<float>.Direction.TopToBottom];
		}
	}

	public InvestmentInfo Info
	{
		get
		{
			return PrefabCollection<InvestmentInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			// Clamps the prefab index into the ushort range before storing it.
			m_infoIndex = (ushort)Mathf.Clamp(value.m_prefabDataIndex, 0, 65535);
		}
	}

	public void AddValue(float value)
	{
		m_values.Add(value);
	}

	public void ClearValues()
	{
		if (m_values == null)
		{
			m_values = new Queue<float>(kPastValueCount);
		}
		else
		{
			m_values.Clear();
		}
	}

	public void FillGraphValues(float[] graphValues)
	{
		int i;
		// Counts how many of the newest values are exactly zero; that many are taken off the span
		// that gets sampled.
		for (i = 0; i < allValues.Count && allValues[i, Queue<float>.Direction.TopToBottom] == 0f; i++)
		{
		}
		float num = (float)allValues.Count - (float)i;
		// With at most one usable value there is nothing to interpolate, so every point gets the
		// newest value, or 0 for an empty history.
		if (num <= 1f)
		{
			float value = (allValues.Count == 0) ? 0f : allValues[0, Queue<float>.Direction.TopToBottom];
			for (int j = 0; j < graphValues.Length; j++)
			{
				graphValues[j] = value;
			}
		}
		else
		{
			for (int k = 0; k < graphValues.Length; k++)
			{
				// Sample position, counted from the oldest value. With 30 usable values and 10
				// points, point 3 sits at 29/10*3 = 8.7, so it blends bottom entries 8 and 9 with
				// weight 0.7 toward entry 9.
				float num2 = (num - 1f) / (float)graphValues.Length * (float)k;
				int num3 = Mathf.CeilToInt(num2);
				int num4 = Mathf.FloorToInt(num2);
				if (num3 == num4)
				{
					graphValues[k] = allValues[num3, Queue<float>.Direction.BottomToTop];
					continue;
				}
				float max = allValues[num3, Queue<float>.Direction.BottomToTop];
				float min = allValues[num4, Queue<float>.Direction.BottomToTop];
				graphValues[k] = Mathf.Lerp(min, max, num2 - (float)num4);
			}
		}
	}
}
