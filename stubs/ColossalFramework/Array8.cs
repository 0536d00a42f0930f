// Stand-in for the framework's fixed buffer with a free list: items are created (taken) and released by byte index.
using ColossalFramework.Math;

namespace ColossalFramework
{
	public class Array8<T>
	{
		public T[] m_buffer;

		public uint m_size;

		// Free indices; the last one is handed out next.
		private byte[] m_unusedItems;

		private uint m_unusedCount;

		// Every index starts free; the first CreateItem gives 0 (callers reserve it as "none").
		public Array8(uint arraySize)
		{
			m_size = arraySize;
			m_buffer = new T[arraySize];
			m_unusedItems = new byte[arraySize];
			ClearUnused();
			for (uint i = 0; i < arraySize; i++)
			{
				m_unusedItems[m_unusedCount++] = (byte)(arraySize - 1 - i);
			}
		}

		public bool CreateItem(out byte item)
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
		public bool CreateItem(out byte item, ref Randomizer randomizer)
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

		public void ReleaseItem(byte item)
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
