using ColossalFramework.IO;

/// <summary>
/// Citizens of one education level in a district: how many there are, how many of them look for
/// work and how many can work.
/// </summary>
public struct DistrictEducationData
{
	public uint m_tempCount;

	public uint m_tempUnemployed;

	public uint m_tempEligibleWorkers;

	public uint m_finalCount;

	public uint m_finalUnemployed;

	public uint m_finalEligibleWorkers;

	public void Add(ref DistrictEducationData data)
	{
		m_tempCount += data.m_tempCount;
		m_tempUnemployed += data.m_tempUnemployed;
		m_tempEligibleWorkers += data.m_tempEligibleWorkers;
	}

	public void Update()
	{
		m_finalCount = m_tempCount;
		m_finalUnemployed = m_tempUnemployed;
		m_finalEligibleWorkers = m_tempEligibleWorkers;
	}

	public void Reset()
	{
		m_tempCount = 0u;
		m_tempUnemployed = 0u;
		m_tempEligibleWorkers = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempCount);
		s.WriteUInt32(m_tempUnemployed);
		s.WriteUInt32(m_tempEligibleWorkers);
		s.WriteUInt32(m_finalCount);
		s.WriteUInt32(m_finalUnemployed);
		s.WriteUInt32(m_finalEligibleWorkers);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempCount = s.ReadUInt32();
		m_tempUnemployed = s.ReadUInt32();
		m_tempEligibleWorkers = s.ReadUInt32();
		m_finalCount = s.ReadUInt32();
		m_finalUnemployed = s.ReadUInt32();
		m_finalEligibleWorkers = s.ReadUInt32();
	}
}
