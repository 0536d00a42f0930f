// Stand-in for the framework's fixed buffer with a free list: items are created (taken) and released by uint index.
using ColossalFramework.Math;

namespace ColossalFramework
{
	public class Array32<T>
	{
		public T[] m_buffer;

		public uint m_size;

		// Free indices; the last one is handed out next.
		private uint[] m_unusedItems;

		private uint m_unusedCount;

		// Every index starts free; the first CreateItem gives 0 (callers reserve it as "none").
		public Array32(uint arraySize)
		{
			m_size = arraySize;
			m_buffer = new T[arraySize];
			m_unusedItems = new uint[arraySize];
			ClearUnused();
			for (uint i = 0; i < arraySize; i++)
			{
				m_unusedItems[m_unusedCount++] = (uint)(arraySize - 1 - i);
			}
		}

		public bool CreateItem(out uint item)
		{
			if (m_unusedCount == 0)
			{
				item = 0;
				return false;
			}
			item = m_unusedItems[--m_unusedCount];
			return true;
		}

		// Takes a free index chosen by the generator.
		public bool CreateItem(out uint item, ref Randomizer randomizer)
		{
			if (m_unusedCount == 0)
			{
				item = 0;
				return false;
			}
			uint pick = randomizer.UInt32(m_unusedCount);
			item = m_unusedItems[pick];
			m_unusedItems[pick] = m_unusedItems[--m_unusedCount];
			return true;
		}

		// The index CreateItem(out, ref randomizer) would take with this generator, left free (0 when none is).
		public uint NextFreeItem(ref Randomizer randomizer)
		{
			if (m_unusedCount == 0)
			{
				return 0;
			}
			return m_unusedItems[randomizer.UInt32(m_unusedCount)];
		}

		public void ReleaseItem(uint item)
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
}
