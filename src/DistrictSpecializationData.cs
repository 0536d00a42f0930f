/*
 * Holds a district's counts of homes or workplaces, alive and empty buildings, and building area,
 * as temp values summed during a pass. Update copies temp into final, after which Reset clears
 * temp for the next pass. No average is kept.
 */
using ColossalFramework.IO;

public struct DistrictSpecializationData
{
	public uint m_tempHomeOrWorkCount;

	public uint m_tempAliveCount;

	public uint m_tempEmptyCount;

	public uint m_tempBuildingArea;

	public uint m_finalHomeOrWorkCount;

	public uint m_finalAliveCount;

	public uint m_finalEmptyCount;

	public uint m_finalBuildingArea;

	public void Add(ref DistrictSpecializationData data)
	{
		m_tempHomeOrWorkCount += data.m_tempHomeOrWorkCount;
		m_tempAliveCount += data.m_tempAliveCount;
		m_tempEmptyCount +=data.m_tempEmptyCount;
		m_tempBuildingArea += data.m_tempBuildingArea;
	}

	public void Update()
	{
		m_finalBuildingArea = m_tempBuildingArea;
		m_finalHomeOrWorkCount = m_tempHomeOrWorkCount;
		m_finalAliveCount = m_tempAliveCount;
		m_finalEmptyCount = m_tempEmptyCount;
	}

	public void Reset()
	{
		m_tempHomeOrWorkCount = 0u;
		m_tempAliveCount = 0u;
		m_tempEmptyCount = 0u;
		m_tempBuildingArea = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		// Each value is stored in 24 bits, which holds up to 16,777,215. The interleaved order
		// differs from the field order and must match Deserialize exactly.
		s.WriteUInt24(m_tempHomeOrWorkCount);
		s.WriteUInt24(m_tempEmptyCount );
		s.WriteUInt24(m_finalHomeOrWorkCount);
		s.WriteUInt24(m_finalEmptyCount);
		s.WriteUInt24(m_tempBuildingArea);
		s.WriteUInt24(m_finalBuildingArea);
		s.WriteUInt24(m_tempAliveCount);
		s.WriteUInt24(m_finalAliveCount);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempHomeOrWorkCount = s.ReadUInt24();
		m_tempEmptyCount = s.ReadUInt24();
		m_finalHomeOrWorkCount = s.ReadUInt24();
		m_finalEmptyCount = s.ReadUInt24();
		m_tempBuildingArea = s.ReadUInt24();
		m_finalBuildingArea = s.ReadUInt24();
		m_tempAliveCount = s.ReadUInt24();
		m_finalAliveCount = s.ReadUInt24();
	}
}
