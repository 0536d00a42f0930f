/*
 * Collects one pass of per-building-kind figures for a district. Add merges another instance's
 * temp sums into this one, Update publishes them to the final fields, and Reset clears only the
 * temp fields. Update publishes whatever the temp fields hold, so it yields one pass's totals only
 * when Reset ran before that pass's Add calls. Serialize and Deserialize move all 26 fields, temp
 * first and then final, and must keep the same order and widths to read back what was written.
 */
using ColossalFramework.IO;

/// <summary>
/// What one kind of building (player, residential, commercial, industrial, office) in a district
/// consumes and produces in one pass.
/// </summary>
public struct DistrictConsumptionData
{
	/// <summary>
	/// Temp fields are raw sums for the pass in progress. Update scales the six utility and income
	/// sums, averages piles and water pollution, and copies the rest.
	/// </summary>
	public uint m_tempElectricityConsumption;

	public uint m_tempHeatingConsumption;

	public uint m_tempWaterConsumption;

	public uint m_tempSewageAccumulation;

	public uint m_tempGarbageAccumulation;

	public uint m_tempIncomeAccumulation;

	public uint m_tempDeadCount;

	public uint m_tempSickCount;

	public uint m_tempExportAmount;

	public uint m_tempImportAmount;

	public uint m_tempGarbagePiles;

	public uint m_tempWaterPollution;

	public uint m_tempBuildingCount;

	/// <summary>
	/// Final fields hold the last published pass. The six from here through
	/// m_finalIncomeAccumulation are in units of 16 raw units.
	/// </summary>
	public uint m_finalElectricityConsumption;

	public uint m_finalHeatingConsumption;

	public uint m_finalWaterConsumption;

	public uint m_finalSewageAccumulation;

	public uint m_finalGarbageAccumulation;

	public uint m_finalIncomeAccumulation;

	public uint m_finalDeadCount;

	public uint m_finalSickCount;

	public uint m_finalExportAmount;

	public uint m_finalImportAmount;

	/// <summary>
	/// Signed final values: per-building averages of piles and pollution, and the building count
	/// cast from uint.
	/// </summary>
	public int m_finalGarbagePiles;

	public int m_finalWaterPollution;

	public int m_finalBuildingCount;

	/// <summary>
	/// These are plain uint additions, so in the default unchecked context a sum past uint.MaxValue
	/// wraps around. The final fields are not touched.
	/// </summary>
	public void Add(ref DistrictConsumptionData data)
	{
		m_tempElectricityConsumption += data.m_tempElectricityConsumption;
		m_tempHeatingConsumption += data.m_tempHeatingConsumption;
		m_tempWaterConsumption += data.m_tempWaterConsumption;
		m_tempSewageAccumulation += data.m_tempSewageAccumulation;
		m_tempGarbageAccumulation += data.m_tempGarbageAccumulation;
		m_tempIncomeAccumulation += data.m_tempIncomeAccumulation;
		m_tempDeadCount += data.m_tempDeadCount;
		m_tempSickCount += data.m_tempSickCount;
		m_tempExportAmount += data.m_tempExportAmount;
		m_tempImportAmount += data.m_tempImportAmount;
		m_tempGarbagePiles += data.m_tempGarbagePiles;
		m_tempWaterPollution += data.m_tempWaterPollution;
		m_tempBuildingCount += data.m_tempBuildingCount;
	}

	/// <summary>
	/// Utility amounts are kept divided by 16 (rounded), as the district getters scale them back up.
	/// Piles and water pollution become the average per building.
	/// </summary>
	public void Update()
	{
		// Adding 8 before the shift by 4 rounds halves up: a temp of 40 (2.5 units of 16) gives
		// (40 + 8) >> 4 = 3, and 39 gives 47 >> 4 = 2.
		m_finalElectricityConsumption = (m_tempElectricityConsumption + 8u) >> 4;
		m_finalHeatingConsumption = (m_tempHeatingConsumption + 8u) >> 4;
		m_finalWaterConsumption = (m_tempWaterConsumption + 8u) >> 4;
		m_finalSewageAccumulation = (m_tempSewageAccumulation + 8u) >> 4;
		m_finalGarbageAccumulation = (m_tempGarbageAccumulation + 8u) >> 4;
		m_finalIncomeAccumulation = (m_tempIncomeAccumulation + 8u) >> 4;
		// Death, sickness, export and import counts are published unscaled.
		m_finalDeadCount = m_tempDeadCount;
		m_finalSickCount = m_tempSickCount;
		m_finalExportAmount = m_tempExportAmount;
		m_finalImportAmount = m_tempImportAmount;
		m_finalBuildingCount = (int)m_tempBuildingCount;
		// Guards the divide: with no buildings there is nothing to average, and dividing by zero
		// would throw.
		if (m_tempBuildingCount != 0u)
		{
			// Adding half the building count before dividing rounds to nearest: 7 piles over 2
			// buildings give (7 + 1) / 2 = 4, and 4 piles over 3 give (4 + 1) / 3 = 1.
			m_finalGarbagePiles = (int)((m_tempGarbagePiles + (m_tempBuildingCount >> 1)) / m_tempBuildingCount);
			m_finalWaterPollution = (int)((m_tempWaterPollution + (m_tempBuildingCount >> 1)) / m_tempBuildingCount);
		}
		else
		{
			m_finalGarbagePiles = 0;
			m_finalWaterPollution = 0;
		}
	}

	/// <summary>
	/// Only temp fields are cleared, so the finals from the last Update stay readable until the
	/// next one.
	/// </summary>
	public void Reset()
	{
		m_tempElectricityConsumption = 0u;
		m_tempHeatingConsumption = 0u;
		m_tempWaterConsumption = 0u;
		m_tempSewageAccumulation = 0u;
		m_tempGarbageAccumulation = 0u;
		m_tempIncomeAccumulation = 0u;
		m_tempDeadCount = 0u;
		m_tempSickCount = 0u;
		m_tempExportAmount = 0u;
		m_tempImportAmount = 0u;
		m_tempGarbagePiles = 0u;
		m_tempWaterPollution = 0u;
		m_tempBuildingCount = 0u;
	}

	/// <summary>
	/// The last three final values are written as Int32 to match their signed fields. Deserialize
	/// reads the same 26 values in this exact order.
	/// </summary>
	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempElectricityConsumption);
		s.WriteUInt32(m_tempHeatingConsumption);
		s.WriteUInt32(m_tempWaterConsumption);
		s.WriteUInt32(m_tempSewageAccumulation);
		s.WriteUInt32(m_tempGarbageAccumulation);
		s.WriteUInt32(m_tempIncomeAccumulation);
		s.WriteUInt32(m_tempDeadCount);
		s.WriteUInt32(m_tempSickCount);
		s.WriteUInt32(m_tempExportAmount);
		s.WriteUInt32(m_tempImportAmount);
		s.WriteUInt32(m_tempGarbagePiles);
		s.WriteUInt32(m_tempWaterPollution);
		s.WriteUInt32(m_tempBuildingCount);
		s.WriteUInt32(m_finalElectricityConsumption);
		s.WriteUInt32(m_finalHeatingConsumption);
		s.WriteUInt32(m_finalWaterConsumption);
		s.WriteUInt32(m_finalSewageAccumulation);
		s.WriteUInt32(m_finalGarbageAccumulation);
		s.WriteUInt32(m_finalIncomeAccumulation);
		s.WriteUInt32(m_finalDeadCount);
		s.WriteUInt32(m_finalSickCount);
		s.WriteUInt32(m_finalExportAmount);
		s.WriteUInt32(m_finalImportAmount);
		s.WriteInt32(m_finalGarbagePiles);
		s.WriteInt32(m_finalWaterPollution);
		s.WriteInt32(m_finalBuildingCount);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempElectricityConsumption = s.ReadUInt32();
		m_tempHeatingConsumption = s.ReadUInt32();
		m_tempWaterConsumption = s.ReadUInt32();
		m_tempSewageAccumulation = s.ReadUInt32();
		m_tempGarbageAccumulation = s.ReadUInt32();
		m_tempIncomeAccumulation = s.ReadUInt32();
		m_tempDeadCount = s.ReadUInt32();
		m_tempSickCount = s.ReadUInt32();
		m_tempExportAmount = s.ReadUInt32();
		m_tempImportAmount = s.ReadUInt32();
		m_tempGarbagePiles = s.ReadUInt32();
		m_tempWaterPollution = s.ReadUInt32();
		m_tempBuildingCount = s.ReadUInt32();
		m_finalElectricityConsumption = s.ReadUInt32();
		m_finalHeatingConsumption = s.ReadUInt32();
		m_finalWaterConsumption = s.ReadUInt32();
		m_finalSewageAccumulation = s.ReadUInt32();
		m_finalGarbageAccumulation = s.ReadUInt32();
		m_finalIncomeAccumulation = s.ReadUInt32();
		m_finalDeadCount = s.ReadUInt32();
		m_finalSickCount = s.ReadUInt32();
		m_finalExportAmount = s.ReadUInt32();
		m_finalImportAmount = s.ReadUInt32();
		m_finalGarbagePiles = s.ReadInt32();
		m_finalWaterPollution = s.ReadInt32();
		m_finalBuildingCount = s.ReadInt32();
	}
}
