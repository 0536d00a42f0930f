/*
 * Tracks a subculture's member count and happiness in a district. Add accumulates a count and a
 * count-weighted happiness sum, Update turns these into a final count and a rounded average, and
 * Reset clears the sums.
 */
using ColossalFramework.IO;

public struct DistrictSubCultureData
{
	public uint m_tempCount;

	public uint m_tempHappiness;

	public uint m_finalCount;

	public byte m_finalHappiness;

	public void Add(ref DistrictSubCultureData data)
	{
		m_tempCount += data.m_tempCount;
		m_tempHappiness += data.m_tempHappiness;
	}

	public void Add(int count, int happiness)
	{
		m_tempCount += (uint)count;
		// Weighting by count lets Update divide by the total count to get a mean.
		m_tempHappiness += (uint)(happiness * count);
	}

	public void Update()
	{
		m_finalCount = m_tempCount;
		if (m_tempCount != 0)
		{
			// Adding half the count rounds to nearest: count 4, sum 250 gives (250+2)/4 = 63,
			// where plain division would give 62.
			m_finalHappiness = (byte)((m_tempHappiness + (m_tempCount >> 1)) / m_tempCount);
		}
		else
		{
			m_finalHappiness = 0;
		}
	}

	public void Reset()
	{
		m_tempCount = 0u;
		m_tempHappiness = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt24(m_tempCount);
		s.WriteUInt32(m_tempHappiness);
		s.WriteUInt24(m_finalCount);
		s.WriteUInt8(m_finalHappiness);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempCount = s.ReadUInt24();
		m_tempHappiness = s.ReadUInt32();
		m_finalCount = s.ReadUInt24();
		m_finalHappiness = (byte)s.ReadUInt8();
	}
}
