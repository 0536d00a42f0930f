using ColossalFramework.IO;

/// <summary>
/// Tourist visits of one wealth level over a cycle. The average smooths over cycles the same way
/// as DistrictResourceData.
/// </summary>
public struct DistrictTouristData
{
	public uint m_tempCount;

	public uint m_finalCount;

	public uint m_averageCount;

	public void Add(ref DistrictTouristData data)
	{
		m_tempCount += data.m_tempCount;
	}

	public void Update()
	{
		m_averageCount = (m_averageCount * 18 + m_finalCount + m_tempCount + 18) / 20;
		m_finalCount = m_tempCount;
	}

	public void Reset()
	{
		m_tempCount = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempCount);
		s.WriteUInt32(m_finalCount);
		s.WriteUInt32(m_averageCount);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempCount = s.ReadUInt32();
		m_finalCount = s.ReadUInt32();
		m_averageCount = s.ReadUInt32();
	}
}
