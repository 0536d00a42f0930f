/*
 * Keeps per-material sums in two sets: temp fields that are gathered during a pass, and final
 * fields that only change when Update copies temp into them. Add(ref) merges another record's temp
 * sums into this one, and Add(int, int, int) adds a single building's storage. Reset clears every
 * temp sum, while ResetBuffers clears only the three storage sums. Serialize and Deserialize
 * handle all fourteen fields, temp before final.
 */
using ColossalFramework.IO;

/// <summary>
/// One material of an industry area: production, consumption, import and export summed over the
/// week, and the storage state of its buildings from the last step.
/// </summary>
public struct DistrictAreaResourceData
{
	public uint m_tempProduction;

	public uint m_tempConsumption;

	public uint m_tempImport;

	public uint m_tempExport;

	public uint m_tempBufferAmount;

	public uint m_tempBufferIncoming;

	public uint m_tempBufferCapacity;

	public uint m_finalProduction;

	public uint m_finalConsumption;

	public uint m_finalImport;

	public uint m_finalExport;

	public uint m_finalBufferAmount;

	public uint m_finalBufferIncoming;

	public uint m_finalBufferCapacity;

	public void Add(ref DistrictAreaResourceData data)
	{
		// Only the other record's temp fields are merged and its final values are ignored, so
		// merged totals appear in final only after Update.
		m_tempProduction += data.m_tempProduction;
		m_tempConsumption += data.m_tempConsumption;
		m_tempImport += data.m_tempImport;
		m_tempExport += data.m_tempExport;
		m_tempBufferAmount += data.m_tempBufferAmount;
		m_tempBufferIncoming += data.m_tempBufferIncoming;
		m_tempBufferCapacity += data.m_tempBufferCapacity;
	}

	/// <summary>
	/// Adds one building's stored amount, amount on its way and capacity.
	/// </summary>
	public void Add(int amount, int incoming, int capacity)
	{
		// Sums accumulate across calls: two buildings, each with amount 30, incoming 10 and
		// capacity 100, leave 60, 20 and 200.
		m_tempBufferAmount += (uint)amount;
		m_tempBufferIncoming += (uint)incoming;
		m_tempBufferCapacity += (uint)capacity;
	}

	public void Update()
	{
		// Temp is copied, not cleared, so without a Reset before the next pass the new sums would
		// build on the old ones.
		m_finalProduction = m_tempProduction;
		m_finalConsumption = m_tempConsumption;
		m_finalImport = m_tempImport;
		m_finalExport = m_tempExport;
		m_finalBufferAmount = m_tempBufferAmount;
		m_finalBufferIncoming = m_tempBufferIncoming;
		m_finalBufferCapacity = m_tempBufferCapacity;
	}

	public void Reset()
	{
		m_tempProduction = 0u;
		m_tempConsumption = 0u;
		m_tempImport = 0u;
		m_tempExport = 0u;
		m_tempBufferAmount = 0u;
		m_tempBufferIncoming = 0u;
		m_tempBufferCapacity = 0u;
	}

	/// <summary>
	/// Clears only the storage state, which is gathered anew every step; the weekly sums go on.
	/// </summary>
	public void ResetBuffers()
	{
		m_tempBufferAmount = 0u;
		m_tempBufferIncoming = 0u;
		m_tempBufferCapacity = 0u;
	}

	public void Serialize(DataSerializer s)
	{
		// Values are read back by position, so this order must match Deserialize field for field;
		// changing one means changing the other.
		s.WriteUInt32(m_tempProduction);
		s.WriteUInt32(m_tempConsumption);
		s.WriteUInt32(m_tempImport);
		s.WriteUInt32(m_tempExport);
		s.WriteUInt32(m_tempBufferAmount);
		s.WriteUInt32(m_tempBufferIncoming);
		s.WriteUInt32(m_tempBufferCapacity);
		s.WriteUInt32(m_finalProduction);
		s.WriteUInt32(m_finalConsumption);
		s.WriteUInt32(m_finalImport);
		s.WriteUInt32(m_finalExport);
		s.WriteUInt32(m_finalBufferAmount);
		s.WriteUInt32(m_finalBufferIncoming);
		s.WriteUInt32(m_finalBufferCapacity);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempProduction = s.ReadUInt32();
		m_tempConsumption = s.ReadUInt32();
		m_tempImport = s.ReadUInt32();
		m_tempExport = s.ReadUInt32();
		m_tempBufferAmount = s.ReadUInt32();
		m_tempBufferIncoming = s.ReadUInt32();
		m_tempBufferCapacity = s.ReadUInt32();
		m_finalProduction = s.ReadUInt32();
		m_finalConsumption = s.ReadUInt32();
		m_finalImport = s.ReadUInt32();
		m_finalExport = s.ReadUInt32();
		m_finalBufferAmount = s.ReadUInt32();
		m_finalBufferIncoming = s.ReadUInt32();
		m_finalBufferCapacity = s.ReadUInt32();
	}
}
