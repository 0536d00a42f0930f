/*
 * Gathers per-district statistics for one kind of building in two stages. A pass first zeroes the
 * temp fields with Reset; totals then build up in the temp fields, with Add folding in another
 * instance's temp totals. Update copies the counts to the final fields and turns the weighted sums
 * into rounded byte averages. Within this struct the final fields change only in Update and
 * Deserialize, so readers keep seeing the last published pass while the next one is gathered.
 * Serialize and Deserialize write and read every field in one fixed order.
 */
using ColossalFramework.IO;

/// <summary>
/// Homes or workplaces of one kind of building in a district. Health, happiness, crime and level
/// are summed weighted by the home or work count, so final holds their weighted averages.
/// </summary>
public struct DistrictPrivateData
{
	public uint m_tempHealth;

	public uint m_tempHappiness;

	public uint m_tempCrimeRate;

	/// <summary>
	/// For Update to report level 1 as 50, each home or workplace must add its level minus one
	/// here. For example, three at level 2 add 3, and Update gives 50 + (3 * 50 + 1) / 3 = 50 + 50
	/// = 100.
	/// </summary>
	public uint m_tempLevel;

	public uint m_tempHomeOrWorkCount;

	public uint m_tempAliveCount;

	public uint m_tempEmptyCount;

	/// <summary>
	/// These five per-level counts are copied to m_finalLevel1 to m_finalLevel5, which
	/// GetLevelPercentages reads.
	/// </summary>
	public uint m_tempLevel1;

	public uint m_tempLevel2;

	public uint m_tempLevel3;

	public uint m_tempLevel4;

	public uint m_tempLevel5;

	public uint m_tempBuildingCount;

	public uint m_tempBuildingArea;

	public uint m_tempAbandonedCount;

	public uint m_tempBurnedCount;

	public uint m_tempCollapsedCount;

	public uint m_finalHomeOrWorkCount;

	public uint m_finalAliveCount;

	public uint m_finalEmptyCount;

	public uint m_finalLevel1;

	public uint m_finalLevel2;

	public uint m_finalLevel3;

	public uint m_finalLevel4;

	public uint m_finalLevel5;

	public uint m_finalBuildingCount;

	public uint m_finalBuildingArea;

	public uint m_finalAbandonedCount;

	public uint m_finalBurnedCount;

	public uint m_finalCollapsedCount;

	public byte m_finalHealth;

	public byte m_finalHappiness;

	public byte m_finalCrimeRate;

	public byte m_finalLevel;

	/// <summary>
	/// Only temp fields are summed; the final fields of both instances are left as they were, so
	/// the merged totals show up only after this instance's Update.
	/// </summary>
	public void Add(ref DistrictPrivateData data)
	{
		m_tempHealth += data.m_tempHealth;
		m_tempHappiness += data.m_tempHappiness;
		m_tempCrimeRate += data.m_tempCrimeRate;
		m_tempLevel += data.m_tempLevel;
		m_tempHomeOrWorkCount += data.m_tempHomeOrWorkCount;
		m_tempAliveCount += data.m_tempAliveCount;
		m_tempEmptyCount += data.m_tempEmptyCount;
		m_tempLevel1 += data.m_tempLevel1;
		m_tempLevel2 += data.m_tempLevel2;
		m_tempLevel3 += data.m_tempLevel3;
		m_tempLevel4 += data.m_tempLevel4;
		m_tempLevel5 += data.m_tempLevel5;
		m_tempBuildingCount += data.m_tempBuildingCount;
		m_tempBuildingArea += data.m_tempBuildingArea;
		m_tempAbandonedCount += data.m_tempAbandonedCount;
		m_tempBurnedCount += data.m_tempBurnedCount;
		m_tempCollapsedCount += data.m_tempCollapsedCount;
	}

	/// <summary>
	/// Averages round to nearest. The level average is scaled by 50 and counts level 1 as 50, so
	/// 125 means 2.5.
	/// </summary>
	public void Update()
	{
		m_finalHomeOrWorkCount = m_tempHomeOrWorkCount;
		m_finalAliveCount = m_tempAliveCount;
		m_finalEmptyCount = m_tempEmptyCount;
		m_finalLevel1 = m_tempLevel1;
		m_finalLevel2 = m_tempLevel2;
		m_finalLevel3 = m_tempLevel3;
		m_finalLevel4 = m_tempLevel4;
		m_finalLevel5 = m_tempLevel5;
		m_finalBuildingCount = m_tempBuildingCount;
		m_finalBuildingArea = m_tempBuildingArea;
		m_finalAbandonedCount = m_tempAbandonedCount;
		m_finalBurnedCount = m_tempBurnedCount;
		m_finalCollapsedCount = m_tempCollapsedCount;
		// A zero count would divide by zero, so all four averages are set to 0 instead. A
		// published level of 0 therefore means nothing was counted, since any counted pass yields
		// at least 50.
		if (m_tempHomeOrWorkCount != 0u)
		{
			// Adding half the divisor before the integer division rounds to nearest. For example,
			// a health sum of 200 over 3 gives (200 + 1) / 3 = 67 rather than the truncated 66.
			uint half = m_tempHomeOrWorkCount >> 1;
			// Math.Min caps the quotient at 255 before the byte cast, so a larger average
			// saturates at 255 instead of wrapping around.
			m_finalHealth = (byte)System.Math.Min(255u, (m_tempHealth + half) / m_tempHomeOrWorkCount);
			m_finalHappiness = (byte)System.Math.Min(255u, (m_tempHappiness + half) / m_tempHomeOrWorkCount);
			m_finalCrimeRate = (byte)System.Math.Min(255u, (m_tempCrimeRate + half) / m_tempHomeOrWorkCount);
			m_finalLevel = (byte)System.Math.Min(255u, 50u + (m_tempLevel * 50u + half) / m_tempHomeOrWorkCount);
		}
		else
		{
			m_finalHealth = 0;
			m_finalHappiness = 0;
			m_finalCrimeRate = 0;
			m_finalLevel = 0;
		}
	}

	/// <summary>
	/// Clears only the temp fields; the final values and averages stay readable until the next
	/// Update replaces them.
	/// </summary>
	public void Reset()
	{
		m_tempHealth = 0u;
		m_tempHappiness = 0u;
		m_tempCrimeRate = 0u;
		m_tempLevel = 0u;
		m_tempHomeOrWorkCount = 0u;
		m_tempAliveCount = 0u;
		m_tempEmptyCount = 0u;
		m_tempLevel1 = 0u;
		m_tempLevel2 = 0u;
		m_tempLevel3 = 0u;
		m_tempLevel4 = 0u;
		m_tempLevel5 = 0u;
		m_tempBuildingCount = 0u;
		m_tempBuildingArea = 0u;
		m_tempAbandonedCount = 0u;
		m_tempBurnedCount = 0u;
		m_tempCollapsedCount = 0u;
	}

	/// <summary>
	/// Fills levels with the share in percent of the homes or workplaces at each level, for as many
	/// levels as the array holds; all zero when there are none.
	/// </summary>
	public void GetLevelPercentages(int[] levels)
	{
		// Index 0 holds level 1, so the percentage written to levels[j] belongs to level j + 1.
		uint[] counts = { m_finalLevel1, m_finalLevel2, m_finalLevel3, m_finalLevel4, m_finalLevel5 };
		// A shorter array sizes both loops, so the total covers only the levels returned and each
		// share is taken out of those levels alone.
		int length = System.Math.Min(levels.Length, counts.Length);
		uint total = 0u;
		for (int i = 0; i < length; i++)
		{
			total += counts[i];
		}
		for (int j = 0; j < length; j++)
		{
			// Each share is rounded on its own, so the results need not add up to 100. For counts
			// 1, 1, 1, 0, 0 the total is 3 and each share is (100 + 1) / 3 = 33, giving 99 in all.
			levels[j] = (total != 0u) ? (int)((counts[j] * 100u + (total >> 1)) / total) : 0;
		}
	}

	/// <summary>
	/// Writes 30 UInt32 values (17 temp, then 13 final) followed by 4 bytes. Because the temp sums
	/// are saved as well, a load restores a partly gathered pass exactly as it stood.
	/// </summary>
	public void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_tempHealth);
		s.WriteUInt32(m_tempHappiness);
		s.WriteUInt32(m_tempCrimeRate);
		s.WriteUInt32(m_tempLevel);
		s.WriteUInt32(m_tempHomeOrWorkCount);
		s.WriteUInt32(m_tempAliveCount);
		s.WriteUInt32(m_tempEmptyCount);
		s.WriteUInt32(m_tempLevel1);
		s.WriteUInt32(m_tempLevel2);
		s.WriteUInt32(m_tempLevel3);
		s.WriteUInt32(m_tempLevel4);
		s.WriteUInt32(m_tempLevel5);
		s.WriteUInt32(m_tempBuildingCount);
		s.WriteUInt32(m_tempBuildingArea);
		s.WriteUInt32(m_tempAbandonedCount);
		s.WriteUInt32(m_tempBurnedCount);
		s.WriteUInt32(m_tempCollapsedCount);
		s.WriteUInt32(m_finalHomeOrWorkCount);
		s.WriteUInt32(m_finalAliveCount);
		s.WriteUInt32(m_finalEmptyCount);
		s.WriteUInt32(m_finalLevel1);
		s.WriteUInt32(m_finalLevel2);
		s.WriteUInt32(m_finalLevel3);
		s.WriteUInt32(m_finalLevel4);
		s.WriteUInt32(m_finalLevel5);
		s.WriteUInt32(m_finalBuildingCount);
		s.WriteUInt32(m_finalBuildingArea);
		s.WriteUInt32(m_finalAbandonedCount);
		s.WriteUInt32(m_finalBurnedCount);
		s.WriteUInt32(m_finalCollapsedCount);
		s.WriteUInt8(m_finalHealth);
		s.WriteUInt8(m_finalHappiness);
		s.WriteUInt8(m_finalCrimeRate);
		s.WriteUInt8(m_finalLevel);
	}

	/// <summary>
	/// Must read the same fields, widths and order that Serialize writes; moving or resizing any
	/// one field shifts every field read after it.
	/// </summary>
	public void Deserialize(DataSerializer s)
	{
		m_tempHealth = s.ReadUInt32();
		m_tempHappiness = s.ReadUInt32();
		m_tempCrimeRate = s.ReadUInt32();
		m_tempLevel = s.ReadUInt32();
		m_tempHomeOrWorkCount = s.ReadUInt32();
		m_tempAliveCount = s.ReadUInt32();
		m_tempEmptyCount = s.ReadUInt32();
		m_tempLevel1 = s.ReadUInt32();
		m_tempLevel2 = s.ReadUInt32();
		m_tempLevel3 = s.ReadUInt32();
		m_tempLevel4 = s.ReadUInt32();
		m_tempLevel5 = s.ReadUInt32();
		m_tempBuildingCount = s.ReadUInt32();
		m_tempBuildingArea = s.ReadUInt32();
		m_tempAbandonedCount = s.ReadUInt32();
		m_tempBurnedCount = s.ReadUInt32();
		m_tempCollapsedCount = s.ReadUInt32();
		m_finalHomeOrWorkCount = s.ReadUInt32();
		m_finalAliveCount = s.ReadUInt32();
		m_finalEmptyCount = s.ReadUInt32();
		m_finalLevel1 = s.ReadUInt32();
		m_finalLevel2 = s.ReadUInt32();
		m_finalLevel3 = s.ReadUInt32();
		m_finalLevel4 = s.ReadUInt32();
		m_finalLevel5 = s.ReadUInt32();
		m_finalBuildingCount = s.ReadUInt32();
		m_finalBuildingArea = s.ReadUInt32();
		m_finalAbandonedCount = s.ReadUInt32();
		m_finalBurnedCount = s.ReadUInt32();
		m_finalCollapsedCount = s.ReadUInt32();
		m_finalHealth = (byte)s.ReadUInt8();
		m_finalHappiness = (byte)s.ReadUInt8();
		m_finalCrimeRate = (byte)s.ReadUInt8();
		m_finalLevel = (byte)s.ReadUInt8();
	}
}
