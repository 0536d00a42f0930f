using ColossalFramework.IO;

/// <summary>
/// Land value and ground pollution of a district. The temp sums are weighted by coverage, so
/// final is the coverage-weighted average.
/// </summary>
public struct DistrictGroundData
{
	public uint m_tempLandvalue;

	public uint m_tempPollution;

	public uint m_tempCoverage;

	public uint m_finalLandvalue;

	public uint m_finalPollution;

	public void Add(ref DistrictGroundData data)
	{
		m_tempLandvalue += data.m_tempLandvalue;
		m_tempPollution += data.m_tempPollution;
		m_tempCoverage += data.m_tempCoverage;
	}

	/// <summary>
	/// Rounded to nearest; with no coverage both values drop to 0.
	/// </summary>
	public void Update()
	{
		if (m_tempCoverage != 0u)
		{
			m_finalLandvalue = (m_tempLandvalue + (m_tempCoverage >> 1)) / m_tempCoverage;
			m_finalPollution = (m_tempPollution + (m_tempCoverage >> 1)) / m_tempCoverage;
		}
		else
		{
			m_finalLandvalue = 0u;
			m_finalPollution = 0u;
		}
	}

	public void Reset()
	{
		m_tempLandvalue = 0u;
		m_tempPollution = 0u;
		m_tempCoverage = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempLandvalue);
		s.WriteUInt32(m_tempPollution);
		s.WriteUInt32(m_tempCoverage);
		s.WriteUInt32(m_finalLandvalue);
		s.WriteUInt32(m_finalPollution);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempLandvalue = s.ReadUInt32();
		m_tempPollution = s.ReadUInt32();
		m_tempCoverage = s.ReadUInt32();
		m_finalLandvalue = s.ReadUInt32();
		m_finalPollution = s.ReadUInt32();
	}
}
