using ColossalFramework.IO;

/// <summary>
/// One count of citizens per district (an age group, a state or an event), gathered in temp during
/// a pass and published to final by Update.
/// </summary>
public struct DistrictAgeData
{
	public uint m_tempCount;

	public uint m_finalCount;

	public void Add(ref DistrictAgeData data)
	{
		m_tempCount += data.m_tempCount;
	}

	public void Update()
	{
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
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempCount = s.ReadUInt32();
		m_finalCount = s.ReadUInt32();
	}
}
