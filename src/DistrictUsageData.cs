/*
 * Sums the electricity, heating, water and sewage drawn by a district's buildings into temp
 * counters during a pass and copies them to final ones. Callers use the same Reset, Add and Update
 * order as for the production data.
 */
using ColossalFramework.IO;

/// <summary>
/// What a district's buildings actually drew from the utility networks in one pass.
/// </summary>
public struct DistrictUsageData
{
	public uint m_tempElectricityUsage;

	public uint m_tempHeatingUsage;

	public uint m_tempWaterUsage;

	public uint m_tempSewageUsage;

	public uint m_finalElectricityUsage;

	public uint m_finalHeatingUsage;

	public uint m_finalWaterUsage;

	public uint m_finalSewageUsage;

	/// <summary>
	/// Adds only the other instance's temp usages; its final values are ignored.
	/// </summary>
	public void Add(ref DistrictUsageData data)
	{
		m_tempElectricityUsage += data.m_tempElectricityUsage;
		m_tempHeatingUsage += data.m_tempHeatingUsage;
		m_tempWaterUsage += data.m_tempWaterUsage;
		m_tempSewageUsage += data.m_tempSewageUsage;
	}

	/// <summary>
	/// Copies the usages unscaled, unlike the production capacities, which are divided by 16.
	/// </summary>
	public void Update()
	{
		m_finalElectricityUsage = m_tempElectricityUsage;
		m_finalHeatingUsage = m_tempHeatingUsage;
		m_finalWaterUsage = m_tempWaterUsage;
		m_finalSewageUsage = m_tempSewageUsage;
	}

	/// <summary>
	/// Leaves the final usages readable for the whole next pass.
	/// </summary>
	public void Reset()
	{
		m_tempElectricityUsage = 0u;
		m_tempHeatingUsage = 0u;
		m_tempWaterUsage = 0u;
		m_tempSewageUsage = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempElectricityUsage);
		s.WriteUInt32(m_tempHeatingUsage);
		s.WriteUInt32(m_tempWaterUsage);
		s.WriteUInt32(m_tempSewageUsage);
		s.WriteUInt32(m_finalElectricityUsage);
		s.WriteUInt32(m_finalHeatingUsage);
		s.WriteUInt32(m_finalWaterUsage);
		s.WriteUInt32(m_finalSewageUsage);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempElectricityUsage = s.ReadUInt32();
		m_tempHeatingUsage = s.ReadUInt32();
		m_tempWaterUsage = s.ReadUInt32();
		m_tempSewageUsage = s.ReadUInt32();
		m_finalElectricityUsage = s.ReadUInt32();
		m_finalHeatingUsage = s.ReadUInt32();
		m_finalWaterUsage = s.ReadUInt32();
		m_finalSewageUsage = s.ReadUInt32();
	}
}
