/*
 * Keeps two layers of unsigned counters for a district's service buildings. The temp fields are
 * zeroed by Reset and then built up during a pass, either directly or by Add folding in another
 * instance's temp fields. The final fields are filled from them by Update. The calls must run in
 * that order: Reset, then contributions, then Update. Reset touches only the temp layer, so the
 * final values and m_averageCriminalExtra stay readable and unchanged while the next pass is being
 * summed. Serialize and Deserialize save both layers in one fixed order, so a save holds a
 * half-summed pass as well as the published one.
 */
using ColossalFramework.IO;

/// <summary>
/// What the service buildings of a district provide: capacities, amounts and counts, gathered in
/// temp during a pass and published to final by Update.
/// </summary>
public struct DistrictProductionData
{
	/// <summary>
	/// One of five utility capacities that Update divides by 16, rounding to nearest. For example,
	/// 40 becomes (40 + 8) &gt;&gt; 4 = 3, 23 becomes 1 and 24 becomes 2, so any total below 8
	/// publishes as 0.
	/// </summary>
	public uint m_tempElectricityCapacity;

	/// <summary>
	/// Scaled by 16 in Update like the electricity capacity, so the temp value is in units 16 times
	/// finer than the final one.
	/// </summary>
	public uint m_tempHeatingCapacity;

	/// <summary>
	/// Also divided by 16 with rounding on publish; a temp total of 100 gives (100 + 8) &gt;&gt; 4
	/// = 6.
	/// </summary>
	public uint m_tempWaterCapacity;

	/// <summary>
	/// The fourth of the scaled capacities; whoever compares it with the sewage usage in
	/// DistrictUsageData has to allow for the factor of 16 on this side only.
	/// </summary>
	public uint m_tempSewageCapacity;

	/// <summary>
	/// The last field that Update scales by 16; every capacity field after this one is published
	/// unchanged.
	/// </summary>
	public uint m_tempIncinerationCapacity;

	/// <summary>
	/// Not part of the scaled group: Update copies this and the polluting share straight across, so
	/// these two stay in temp units while m_finalElectricityCapacity is divided by 16.
	/// </summary>
	public uint m_tempRenewableElectricity;

	/// <summary>
	/// Summed and published exactly like the renewable share; nothing here checks that the two
	/// shares add up to the capacity.
	/// </summary>
	public uint m_tempPollutingElectricity;

	/// <summary>
	/// The amount and the capacity beside it are both copied unchanged, so their final values come
	/// from the same pass and can be compared directly.
	/// </summary>
	public uint m_tempGarbageAmount;

	public uint m_tempGarbageCapacity;

	public uint m_tempHealCapacity;

	/// <summary>
	/// Add sums productivity just as it sums capacities, so a total over several sources is the sum
	/// of their values; no average is formed here, but the hospital count alongside is kept to the
	/// same pass.
	/// </summary>
	public uint m_tempHealthCareProductivity;

	/// <summary>
	/// A plain count of contributions, summed by Add and published as is; it starts again from zero
	/// after each Reset.
	/// </summary>
	public uint m_tempHospitalCount;

	/// <summary>
	/// Death care follows the same pattern as health care, with a count, a capacity and a
	/// productivity summed side by side.
	/// </summary>
	public uint m_tempCemeteryCount;

	public uint m_tempCremateCapacity;

	public uint m_tempDeathCareProductivity;

	public uint m_tempDeadAmount;

	public uint m_tempDeadCapacity;

	/// <summary>
	/// The three numbered education capacities and the library capacity are four separate sums; Add
	/// never moves a value from one level to another.
	/// </summary>
	public uint m_tempEducation1Capacity;

	public uint m_tempEducation2Capacity;

	public uint m_tempEducation3Capacity;

	public uint m_tempLibraryCapacity;

	public uint m_tempCriminalAmount;

	public uint m_tempCriminalCapacity;

	/// <summary>
	/// The stored amount and the storage capacity are summed independently, so nothing here keeps
	/// the amount at or below the capacity.
	/// </summary>
	public uint m_tempWaterStorageAmount;

	public uint m_tempWaterStorageCapacity;

	/// <summary>
	/// Citizen number and capacity are paired like the storage pair and are both copied unchanged
	/// on publish.
	/// </summary>
	public uint m_tempShelterCitizenNumber;

	public uint m_tempShelterCitizenCapacity;

	/// <summary>
	/// Summed like every other temp field, so the value after several Add calls is a total, not a
	/// mean.
	/// </summary>
	public uint m_tempSnowCover;

	/// <summary>
	/// Each of the five industry groups (generic, farming, forestry, ore and oil) has an area, a
	/// productivity and a count, all summed by Add and copied as is by Update.
	/// </summary>
	public uint m_tempGenericIndustryArea;

	public uint m_tempGenericIndustryProductivity;

	public uint m_tempGenericIndustryCount;

	public uint m_tempFarmingIndustryArea;

	public uint m_tempFarmingIndustryProductivity;

	public uint m_tempFarmingIndustryCount;

	public uint m_tempForestryIndustryArea;

	public uint m_tempForestryIndustryProductivity;

	public uint m_tempForestryIndustryCount;

	public uint m_tempOreIndustryArea;

	public uint m_tempOreIndustryProductivity;

	public uint m_tempOreIndustryCount;

	public uint m_tempOilIndustryArea;

	public uint m_tempOilIndustryProductivity;

	public uint m_tempOilIndustryCount;

	/// <summary>
	/// The only temp field without a final counterpart: Update feeds it into m_averageCriminalExtra
	/// and publishes it nowhere else.
	/// </summary>
	public uint m_tempCriminalExtra;

	/// <summary>
	/// The final fields are written only by Update and Deserialize. Since Reset leaves them alone,
	/// they show the last completed pass during the whole of the next one.
	/// </summary>
	public uint m_finalElectricityCapacity;

	/// <summary>
	/// Holds the heating temp total divided by 16 and rounded, not the raw sum.
	/// </summary>
	public uint m_finalHeatingCapacity;

	public uint m_finalWaterCapacity;

	public uint m_finalSewageCapacity;

	public uint m_finalIncinerationCapacity;

	/// <summary>
	/// Unlike m_finalElectricityCapacity, this holds the unscaled temp total.
	/// </summary>
	public uint m_finalRenewableElectricity;

	public uint m_finalPollutingElectricity;

	public uint m_finalGarbageAmount;

	public uint m_finalGarbageCapacity;

	public uint m_finalHealCapacity;

	public uint m_finalHealthCareProductivity;

	public uint m_finalHospitalCount;

	public uint m_finalCemeteryCount;

	public uint m_finalCremateCapacity;

	public uint m_finalDeathCareProductivity;

	public uint m_finalDeadAmount;

	public uint m_finalDeadCapacity;

	public uint m_finalEducation1Capacity;

	public uint m_finalEducation2Capacity;

	public uint m_finalEducation3Capacity;

	public uint m_finalLibraryCapacity;

	public uint m_finalCriminalAmount;

	public uint m_finalCriminalCapacity;

	public uint m_finalWaterStorageAmount;

	public uint m_finalWaterStorageCapacity;

	public uint m_finalShelterCitizenNumber;

	public uint m_finalShelterCitizenCapacity;

	public uint m_finalSnowCover;

	public uint m_finalGenericIndustryArea;

	public uint m_finalGenericIndustryProductivity;

	public uint m_finalGenericIndustryCount;

	public uint m_finalFarmingIndustryArea;

	public uint m_finalFarmingIndustryProductivity;

	public uint m_finalFarmingIndustryCount;

	public uint m_finalForestryIndustryArea;

	public uint m_finalForestryIndustryProductivity;

	public uint m_finalForestryIndustryCount;

	public uint m_finalOreIndustryArea;

	public uint m_finalOreIndustryProductivity;

	public uint m_finalOreIndustryCount;

	public uint m_finalOilIndustryArea;

	public uint m_finalOilIndustryProductivity;

	public uint m_finalOilIndustryCount;

	/// <summary>
	/// A running average that Reset never clears, so it carries over from pass to pass and through
	/// save and load. Starting from 0 with a steady input of 200, the first Update gives (0 + 200 +
	/// 5) / 10 = 20, and the value climbs toward 200 over many passes.
	/// </summary>
	public uint m_averageCriminalExtra;

	/// <summary>
	/// Only the other instance's temp fields are added; its final fields and average are ignored. A
	/// total built this way and then given its own Update therefore publishes sums of the raw temp
	/// values.
	/// </summary>
	public void Add(ref DistrictProductionData data)
	{
		// Sums use unchecked uint arithmetic, so a total above uint.MaxValue wraps around instead
		// of stopping at the maximum.
		m_tempElectricityCapacity += data.m_tempElectricityCapacity;
		m_tempHeatingCapacity += data.m_tempHeatingCapacity;
		m_tempWaterCapacity += data.m_tempWaterCapacity;
		m_tempSewageCapacity += data.m_tempSewageCapacity;
		m_tempIncinerationCapacity += data.m_tempIncinerationCapacity;
		m_tempRenewableElectricity += data.m_tempRenewableElectricity;
		m_tempPollutingElectricity += data.m_tempPollutingElectricity;
		m_tempGarbageAmount += data.m_tempGarbageAmount;
		m_tempGarbageCapacity += data.m_tempGarbageCapacity;
		m_tempHealCapacity += data.m_tempHealCapacity;
		m_tempHealthCareProductivity += data.m_tempHealthCareProductivity;
		m_tempHospitalCount += data.m_tempHospitalCount;
		m_tempCemeteryCount += data.m_tempCemeteryCount;
		m_tempCremateCapacity += data.m_tempCremateCapacity;
		m_tempDeathCareProductivity += data.m_tempDeathCareProductivity;
		m_tempDeadAmount += data.m_tempDeadAmount;
		m_tempDeadCapacity += data.m_tempDeadCapacity;
		m_tempEducation1Capacity += data.m_tempEducation1Capacity;
		m_tempEducation2Capacity += data.m_tempEducation2Capacity;
		m_tempEducation3Capacity += data.m_tempEducation3Capacity;
		m_tempLibraryCapacity += data.m_tempLibraryCapacity;
		m_tempCriminalAmount += data.m_tempCriminalAmount;
		m_tempCriminalCapacity += data.m_tempCriminalCapacity;
		m_tempWaterStorageAmount += data.m_tempWaterStorageAmount;
		m_tempWaterStorageCapacity += data.m_tempWaterStorageCapacity;
		m_tempShelterCitizenNumber += data.m_tempShelterCitizenNumber;
		m_tempShelterCitizenCapacity += data.m_tempShelterCitizenCapacity;
		m_tempSnowCover += data.m_tempSnowCover;
		m_tempGenericIndustryArea += data.m_tempGenericIndustryArea;
		m_tempGenericIndustryProductivity += data.m_tempGenericIndustryProductivity;
		m_tempGenericIndustryCount += data.m_tempGenericIndustryCount;
		m_tempFarmingIndustryArea += data.m_tempFarmingIndustryArea;
		m_tempFarmingIndustryProductivity += data.m_tempFarmingIndustryProductivity;
		m_tempFarmingIndustryCount += data.m_tempFarmingIndustryCount;
		m_tempForestryIndustryArea += data.m_tempForestryIndustryArea;
		m_tempForestryIndustryProductivity += data.m_tempForestryIndustryProductivity;
		m_tempForestryIndustryCount += data.m_tempForestryIndustryCount;
		m_tempOreIndustryArea += data.m_tempOreIndustryArea;
		m_tempOreIndustryProductivity += data.m_tempOreIndustryProductivity;
		m_tempOreIndustryCount += data.m_tempOreIndustryCount;
		m_tempOilIndustryArea += data.m_tempOilIndustryArea;
		m_tempOilIndustryProductivity += data.m_tempOilIndustryProductivity;
		m_tempOilIndustryCount += data.m_tempOilIndustryCount;
		// The crime extra is summed like the rest; smoothing happens only later, in Update on the
		// total.
		m_tempCriminalExtra += data.m_tempCriminalExtra;
	}

	/// <summary>
	/// Utility capacities are kept divided by 16 (rounded). The extra criminals (counted times 100)
	/// are smoothed, the old average weighing 9 of 10.
	/// </summary>
	public void Update()
	{
		// Adding 8 before shifting right by 4 rounds to the nearest multiple of 16. A temp value
		// within 8 of uint.MaxValue wraps in the addition and publishes as a small number.
		m_finalElectricityCapacity = (m_tempElectricityCapacity + 8u) >> 4;
		m_finalHeatingCapacity = (m_tempHeatingCapacity + 8u) >> 4;
		m_finalWaterCapacity = (m_tempWaterCapacity + 8u) >> 4;
		m_finalSewageCapacity = (m_tempSewageCapacity + 8u) >> 4;
		m_finalIncinerationCapacity = (m_tempIncinerationCapacity + 8u) >> 4;
		// From here to the industry fields, every final value is a straight copy of its temp value
		// from the pass that just ended.
		m_finalRenewableElectricity = m_tempRenewableElectricity;
		m_finalPollutingElectricity = m_tempPollutingElectricity;
		m_finalGarbageAmount = m_tempGarbageAmount;
		m_finalGarbageCapacity = m_tempGarbageCapacity;
		m_finalHealCapacity = m_tempHealCapacity;
		m_finalHealthCareProductivity = m_tempHealthCareProductivity;
		m_finalHospitalCount = m_tempHospitalCount;
		m_finalCemeteryCount = m_tempCemeteryCount;
		m_finalCremateCapacity = m_tempCremateCapacity;
		m_finalDeathCareProductivity = m_tempDeathCareProductivity;
		m_finalDeadAmount = m_tempDeadAmount;
		m_finalDeadCapacity = m_tempDeadCapacity;
		m_finalEducation1Capacity = m_tempEducation1Capacity;
		m_finalEducation2Capacity = m_tempEducation2Capacity;
		m_finalEducation3Capacity = m_tempEducation3Capacity;
		m_finalLibraryCapacity = m_tempLibraryCapacity;
		m_finalCriminalAmount = m_tempCriminalAmount;
		m_finalCriminalCapacity = m_tempCriminalCapacity;
		m_finalWaterStorageAmount = m_tempWaterStorageAmount;
		m_finalWaterStorageCapacity = m_tempWaterStorageCapacity;
		m_finalShelterCitizenNumber = m_tempShelterCitizenNumber;
		m_finalShelterCitizenCapacity = m_tempShelterCitizenCapacity;
		m_finalSnowCover = m_tempSnowCover;
		m_finalGenericIndustryArea = m_tempGenericIndustryArea;
		m_finalGenericIndustryProductivity = m_tempGenericIndustryProductivity;
		m_finalGenericIndustryCount = m_tempGenericIndustryCount;
		m_finalFarmingIndustryArea = m_tempFarmingIndustryArea;
		m_finalFarmingIndustryProductivity = m_tempFarmingIndustryProductivity;
		m_finalFarmingIndustryCount = m_tempFarmingIndustryCount;
		m_finalForestryIndustryArea = m_tempForestryIndustryArea;
		m_finalForestryIndustryProductivity = m_tempForestryIndustryProductivity;
		m_finalForestryIndustryCount = m_tempForestryIndustryCount;
		m_finalOreIndustryArea = m_tempOreIndustryArea;
		m_finalOreIndustryProductivity = m_tempOreIndustryProductivity;
		m_finalOreIndustryCount = m_tempOreIndustryCount;
		m_finalOilIndustryArea = m_tempOilIndustryArea;
		m_finalOilIndustryProductivity = m_tempOilIndustryProductivity;
		m_finalOilIndustryCount = m_tempOilIndustryCount;
		// With an old average of 100 and a new extra of 200 this gives (900 + 200 + 5) / 10 = 110.
		// The + 5 rounds to nearest, so a steady input of 200 holds the average at exactly 200.
		m_averageCriminalExtra = (m_averageCriminalExtra * 9u + m_tempCriminalExtra + 5u) / 10u;
	}

	/// <summary>
	/// Clears the temp layer only, ready for the next pass. Calling it before Update would publish
	/// zeros.
	/// </summary>
	public void Reset()
	{
		// Every temp field is zeroed here, including m_tempCriminalExtra, so a pass that adds
		// nothing feeds 0 into the average.
		m_tempElectricityCapacity = 0u;
		m_tempHeatingCapacity = 0u;
		m_tempWaterCapacity = 0u;
		m_tempSewageCapacity = 0u;
		m_tempIncinerationCapacity = 0u;
		m_tempRenewableElectricity = 0u;
		m_tempPollutingElectricity = 0u;
		m_tempGarbageAmount = 0u;
		m_tempGarbageCapacity = 0u;
		m_tempHealCapacity = 0u;
		m_tempHealthCareProductivity = 0u;
		m_tempHospitalCount = 0u;
		m_tempCemeteryCount = 0u;
		m_tempCremateCapacity = 0u;
		m_tempDeathCareProductivity = 0u;
		m_tempDeadAmount = 0u;
		m_tempDeadCapacity = 0u;
		m_tempEducation1Capacity = 0u;
		m_tempEducation2Capacity = 0u;
		m_tempEducation3Capacity = 0u;
		m_tempLibraryCapacity = 0u;
		m_tempCriminalAmount = 0u;
		m_tempCriminalCapacity = 0u;
		m_tempWaterStorageAmount = 0u;
		m_tempWaterStorageCapacity = 0u;
		m_tempShelterCitizenNumber = 0u;
		m_tempShelterCitizenCapacity = 0u;
		m_tempSnowCover = 0u;
		m_tempGenericIndustryArea = 0u;
		m_tempGenericIndustryProductivity = 0u;
		m_tempGenericIndustryCount = 0u;
		m_tempFarmingIndustryArea = 0u;
		m_tempFarmingIndustryProductivity = 0u;
		m_tempFarmingIndustryCount = 0u;
		m_tempForestryIndustryArea = 0u;
		m_tempForestryIndustryProductivity = 0u;
		m_tempForestryIndustryCount = 0u;
		m_tempOreIndustryArea = 0u;
		m_tempOreIndustryProductivity = 0u;
		m_tempOreIndustryCount = 0u;
		m_tempOilIndustryArea = 0u;
		m_tempOilIndustryProductivity = 0u;
		m_tempOilIndustryCount = 0u;
		// The last temp field. The average that this value feeds is deliberately not cleared.
		m_tempCriminalExtra = 0u;
	}

	/// <summary>
	/// Writes each temp value, then each final value, then the average, all as UInt32. Deserialize
	/// must read them back in this exact sequence.
	/// </summary>
	public void Serialize(DataSerializer s)
	{
		// The temp block comes first, in declaration order; inserting a field anywhere shifts
		// every later value on load.
		s.WriteUInt32(m_tempElectricityCapacity);
		s.WriteUInt32(m_tempHeatingCapacity);
		s.WriteUInt32(m_tempWaterCapacity);
		s.WriteUInt32(m_tempSewageCapacity);
		s.WriteUInt32(m_tempIncinerationCapacity);
		s.WriteUInt32(m_tempRenewableElectricity);
		s.WriteUInt32(m_tempPollutingElectricity);
		s.WriteUInt32(m_tempGarbageAmount);
		s.WriteUInt32(m_tempGarbageCapacity);
		s.WriteUInt32(m_tempHealCapacity);
		s.WriteUInt32(m_tempHealthCareProductivity);
		s.WriteUInt32(m_tempHospitalCount);
		s.WriteUInt32(m_tempCemeteryCount);
		s.WriteUInt32(m_tempCremateCapacity);
		s.WriteUInt32(m_tempDeathCareProductivity);
		s.WriteUInt32(m_tempDeadAmount);
		s.WriteUInt32(m_tempDeadCapacity);
		s.WriteUInt32(m_tempEducation1Capacity);
		s.WriteUInt32(m_tempEducation2Capacity);
		s.WriteUInt32(m_tempEducation3Capacity);
		s.WriteUInt32(m_tempLibraryCapacity);
		s.WriteUInt32(m_tempCriminalAmount);
		s.WriteUInt32(m_tempCriminalCapacity);
		s.WriteUInt32(m_tempWaterStorageAmount);
		s.WriteUInt32(m_tempWaterStorageCapacity);
		s.WriteUInt32(m_tempShelterCitizenNumber);
		s.WriteUInt32(m_tempShelterCitizenCapacity);
		s.WriteUInt32(m_tempSnowCover);
		s.WriteUInt32(m_tempGenericIndustryArea);
		s.WriteUInt32(m_tempGenericIndustryProductivity);
		s.WriteUInt32(m_tempGenericIndustryCount);
		s.WriteUInt32(m_tempFarmingIndustryArea);
		s.WriteUInt32(m_tempFarmingIndustryProductivity);
		s.WriteUInt32(m_tempFarmingIndustryCount);
		s.WriteUInt32(m_tempForestryIndustryArea);
		s.WriteUInt32(m_tempForestryIndustryProductivity);
		s.WriteUInt32(m_tempForestryIndustryCount);
		s.WriteUInt32(m_tempOreIndustryArea);
		s.WriteUInt32(m_tempOreIndustryProductivity);
		s.WriteUInt32(m_tempOreIndustryCount);
		s.WriteUInt32(m_tempOilIndustryArea);
		s.WriteUInt32(m_tempOilIndustryProductivity);
		s.WriteUInt32(m_tempOilIndustryCount);
		s.WriteUInt32(m_tempCriminalExtra);
		// The final block follows the temp block in the same field order, ending with the average;
		// it has one entry fewer because m_tempCriminalExtra has no final field.
		s.WriteUInt32(m_finalElectricityCapacity);
		s.WriteUInt32(m_finalHeatingCapacity);
		s.WriteUInt32(m_finalWaterCapacity);
		s.WriteUInt32(m_finalSewageCapacity);
		s.WriteUInt32(m_finalIncinerationCapacity);
		s.WriteUInt32(m_finalRenewableElectricity);
		s.WriteUInt32(m_finalPollutingElectricity);
		s.WriteUInt32(m_finalGarbageAmount);
		s.WriteUInt32(m_finalGarbageCapacity);
		s.WriteUInt32(m_finalHealCapacity);
		s.WriteUInt32(m_finalHealthCareProductivity);
		s.WriteUInt32(m_finalHospitalCount);
		s.WriteUInt32(m_finalCemeteryCount);
		s.WriteUInt32(m_finalCremateCapacity);
		s.WriteUInt32(m_finalDeathCareProductivity);
		s.WriteUInt32(m_finalDeadAmount);
		s.WriteUInt32(m_finalDeadCapacity);
		s.WriteUInt32(m_finalEducation1Capacity);
		s.WriteUInt32(m_finalEducation2Capacity);
		s.WriteUInt32(m_finalEducation3Capacity);
		s.WriteUInt32(m_finalLibraryCapacity);
		s.WriteUInt32(m_finalCriminalAmount);
		s.WriteUInt32(m_finalCriminalCapacity);
		s.WriteUInt32(m_finalWaterStorageAmount);
		s.WriteUInt32(m_finalWaterStorageCapacity);
		s.WriteUInt32(m_finalShelterCitizenNumber);
		s.WriteUInt32(m_finalShelterCitizenCapacity);
		s.WriteUInt32(m_finalSnowCover);
		s.WriteUInt32(m_finalGenericIndustryArea);
		s.WriteUInt32(m_finalGenericIndustryProductivity);
		s.WriteUInt32(m_finalGenericIndustryCount);
		s.WriteUInt32(m_finalFarmingIndustryArea);
		s.WriteUInt32(m_finalFarmingIndustryProductivity);
		s.WriteUInt32(m_finalFarmingIndustryCount);
		s.WriteUInt32(m_finalForestryIndustryArea);
		s.WriteUInt32(m_finalForestryIndustryProductivity);
		s.WriteUInt32(m_finalForestryIndustryCount);
		s.WriteUInt32(m_finalOreIndustryArea);
		s.WriteUInt32(m_finalOreIndustryProductivity);
		s.WriteUInt32(m_finalOreIndustryCount);
		s.WriteUInt32(m_finalOilIndustryArea);
		s.WriteUInt32(m_finalOilIndustryProductivity);
		s.WriteUInt32(m_finalOilIndustryCount);
		// The average is the 88th and last value written.
		s.WriteUInt32(m_averageCriminalExtra);
	}

	/// <summary>
	/// Reads the 88 values in Serialize's order with no version check, so both methods must be
	/// changed together.
	/// </summary>
	public void Deserialize(DataSerializer s)
	{
		// Restores the temp sums as they were at save time, so a pass interrupted by saving can
		// continue summing after load.
		m_tempElectricityCapacity = s.ReadUInt32();
		m_tempHeatingCapacity = s.ReadUInt32();
		m_tempWaterCapacity = s.ReadUInt32();
		m_tempSewageCapacity = s.ReadUInt32();
		m_tempIncinerationCapacity = s.ReadUInt32();
		m_tempRenewableElectricity = s.ReadUInt32();
		m_tempPollutingElectricity = s.ReadUInt32();
		m_tempGarbageAmount = s.ReadUInt32();
		m_tempGarbageCapacity = s.ReadUInt32();
		m_tempHealCapacity = s.ReadUInt32();
		m_tempHealthCareProductivity = s.ReadUInt32();
		m_tempHospitalCount = s.ReadUInt32();
		m_tempCemeteryCount = s.ReadUInt32();
		m_tempCremateCapacity = s.ReadUInt32();
		m_tempDeathCareProductivity = s.ReadUInt32();
		m_tempDeadAmount = s.ReadUInt32();
		m_tempDeadCapacity = s.ReadUInt32();
		m_tempEducation1Capacity = s.ReadUInt32();
		m_tempEducation2Capacity = s.ReadUInt32();
		m_tempEducation3Capacity = s.ReadUInt32();
		m_tempLibraryCapacity = s.ReadUInt32();
		m_tempCriminalAmount = s.ReadUInt32();
		m_tempCriminalCapacity = s.ReadUInt32();
		m_tempWaterStorageAmount = s.ReadUInt32();
		m_tempWaterStorageCapacity = s.ReadUInt32();
		m_tempShelterCitizenNumber = s.ReadUInt32();
		m_tempShelterCitizenCapacity = s.ReadUInt32();
		m_tempSnowCover = s.ReadUInt32();
		m_tempGenericIndustryArea = s.ReadUInt32();
		m_tempGenericIndustryProductivity = s.ReadUInt32();
		m_tempGenericIndustryCount = s.ReadUInt32();
		m_tempFarmingIndustryArea = s.ReadUInt32();
		m_tempFarmingIndustryProductivity = s.ReadUInt32();
		m_tempFarmingIndustryCount = s.ReadUInt32();
		m_tempForestryIndustryArea = s.ReadUInt32();
		m_tempForestryIndustryProductivity = s.ReadUInt32();
		m_tempForestryIndustryCount = s.ReadUInt32();
		m_tempOreIndustryArea = s.ReadUInt32();
		m_tempOreIndustryProductivity = s.ReadUInt32();
		m_tempOreIndustryCount = s.ReadUInt32();
		m_tempOilIndustryArea = s.ReadUInt32();
		m_tempOilIndustryProductivity = s.ReadUInt32();
		m_tempOilIndustryCount = s.ReadUInt32();
		m_tempCriminalExtra = s.ReadUInt32();
		// The final values are restored directly rather than recomputed, so they match what was
		// published before the save even if the temp layer had moved on.
		m_finalElectricityCapacity = s.ReadUInt32();
		m_finalHeatingCapacity = s.ReadUInt32();
		m_finalWaterCapacity = s.ReadUInt32();
		m_finalSewageCapacity = s.ReadUInt32();
		m_finalIncinerationCapacity = s.ReadUInt32();
		m_finalRenewableElectricity = s.ReadUInt32();
		m_finalPollutingElectricity = s.ReadUInt32();
		m_finalGarbageAmount = s.ReadUInt32();
		m_finalGarbageCapacity = s.ReadUInt32();
		m_finalHealCapacity = s.ReadUInt32();
		m_finalHealthCareProductivity = s.ReadUInt32();
		m_finalHospitalCount = s.ReadUInt32();
		m_finalCemeteryCount = s.ReadUInt32();
		m_finalCremateCapacity = s.ReadUInt32();
		m_finalDeathCareProductivity = s.ReadUInt32();
		m_finalDeadAmount = s.ReadUInt32();
		m_finalDeadCapacity = s.ReadUInt32();
		m_finalEducation1Capacity = s.ReadUInt32();
		m_finalEducation2Capacity = s.ReadUInt32();
		m_finalEducation3Capacity = s.ReadUInt32();
		m_finalLibraryCapacity = s.ReadUInt32();
		m_finalCriminalAmount = s.ReadUInt32();
		m_finalCriminalCapacity = s.ReadUInt32();
		m_finalWaterStorageAmount = s.ReadUInt32();
		m_finalWaterStorageCapacity = s.ReadUInt32();
		m_finalShelterCitizenNumber = s.ReadUInt32();
		m_finalShelterCitizenCapacity = s.ReadUInt32();
		m_finalSnowCover = s.ReadUInt32();
		m_finalGenericIndustryArea = s.ReadUInt32();
		m_finalGenericIndustryProductivity = s.ReadUInt32();
		m_finalGenericIndustryCount = s.ReadUInt32();
		m_finalFarmingIndustryArea = s.ReadUInt32();
		m_finalFarmingIndustryProductivity = s.ReadUInt32();
		m_finalFarmingIndustryCount = s.ReadUInt32();
		m_finalForestryIndustryArea = s.ReadUInt32();
		m_finalForestryIndustryProductivity = s.ReadUInt32();
		m_finalForestryIndustryCount = s.ReadUInt32();
		m_finalOreIndustryArea = s.ReadUInt32();
		m_finalOreIndustryProductivity = s.ReadUInt32();
		m_finalOreIndustryCount = s.ReadUInt32();
		m_finalOilIndustryArea = s.ReadUInt32();
		m_finalOilIndustryProductivity = s.ReadUInt32();
		m_finalOilIndustryCount = s.ReadUInt32();
		// The average is restored last, which continues its smoothing across the save.
		m_averageCriminalExtra = s.ReadUInt32();
	}
}
