// Stand-in for the framework's fixed buffers with a free list (Array8, Array16, Array32): items are created (taken) and released by byte, ushort or uint index.
using System.Numerics;
using ColossalFramework.Math;

namespace ColossalFramework
{
	public class FreeListArray<T, TIndex> where TIndex : struct, IBinaryInteger<TIndex>
	{
		public T[] m_buffer;

		public uint m_size;

		// Free indices; the last one is handed out next.
		private TIndex[] m_unusedItems;

		private uint m_unusedCount;

		// Every index starts free; the first CreateItem gives 0 (callers reserve it as "none").
		public FreeListArray(uint arraySize)
		{
			m_size = arraySize;
			m_buffer = new T[arraySize];
			m_unusedItems = new TIndex[arraySize];
			ClearUnused();
			for (uint i = 0; i < arraySize; i++)
			{
				m_unusedItems[m_unusedCount++] = TIndex.CreateTruncating(arraySize - 1 - i);
			}
		}

		public bool CreateItem(out TIndex item)
		{
			if (m_unusedCount == 0)
			{
				item = TIndex.Zero;
				return false;
			}
			item = m_unusedItems[--m_unusedCount];
			return true;
		}

		// Takes a free index chosen by the generator.
		public bool CreateItem(out TIndex item, ref Randomizer randomizer)
		{
			if (m_unusedCount == 0)
			{
				item = TIndex.Zero;
				return false;
			}
			uint pick = randomizer.UInt32(m_unusedCount);
			item = m_unusedItems[pick];
			m_unusedItems[pick] = m_unusedItems[--m_unusedCount];
			return true;
		}

		// The index CreateItem(out, ref randomizer) would take with this generator, left free (0 when none is).
		public TIndex NextFreeItem(ref Randomizer randomizer)
		{
			if (m_unusedCount == 0)
			{
				return TIndex.Zero;
			}
			return m_unusedItems[randomizer.UInt32(m_unusedCount)];
		}

		public void ReleaseItem(TIndex item)
		{
			m_unusedItems[m_unusedCount++] = item;
		}

		// Marks every index used (before a load releases the empty ones).
		public void ClearUnused()
		{
			m_unusedCount = 0;
		}

		// How many indices are in use.
		public uint ItemCount()
		{
			return m_size - m_unusedCount;
		}
	}

	public class Array8<T> : FreeListArray<T, byte>
	{
		public Array8(uint arraySize) : base(arraySize)
		{
		}
	}

	public class Array16<T> : FreeListArray<T, ushort>
	{
		public Array16(uint arraySize) : base(arraySize)
		{
		}
	}

	public class Array32<T> : FreeListArray<T, uint>
	{
		public Array32(uint arraySize) : base(arraySize)
		{
		}
	}
}
