/*
 * Holds one district's resident counts by age group and its worker counts, along with a count of
 * zoned squares. Counting works in two buffers: Reset clears the temp counts, a counting pass
 * fills them, and Update copies them into the final counts. Readers such as totalResidentCount
 * therefore see the last finished pass, not a partly filled one. Serialize and Deserialize store
 * both buffers in a fixed order, with m_zonedSquares at the end.
 */
using ColossalFramework.IO;

public struct DistrictParkPrivateData
{
	public uint m_tempChildCount;

	public uint m_tempTeenCount;

	public uint m_tempYoungCount;

	public uint m_tempAdultCount;

	public uint m_tempSeniorCount;

	public uint m_tempWorkCount;

	public uint m_tempAliveWorkCount;

	public uint m_finalChildCount;

	public uint m_finalTeenCount;

	public uint m_finalYoungCount;

	public uint m_finalAdultCount;

	public uint m_finalSeniorCount;

	public uint m_finalWorkCount;

	public uint m_finalAliveWorkCount;

	public uint m_zonedSquares;

	/// <summary>
	/// Sums only the five final age counts and leaves out the work counts; for example, final
	/// counts of 2, 3, 4, 5 and 6 give 20.
	/// </summary>
	public uint totalResidentCount => m_finalChildCount + m_finalTeenCount + m_finalYoungCount + m_finalAdultCount + m_finalSeniorCount;

	/// <summary>
	/// Clears only the temp counts, so the final counts and m_zonedSquares keep their values while
	/// a new pass runs.
	/// </summary>
	public void Reset()
	{
		m_tempChildCount = 0u;
		m_tempTeenCount = 0u;
		m_tempYoungCount = 0u;
		m_tempAdultCount = 0u;
		m_tempSeniorCount = 0u;
		m_tempWorkCount = 0u;
		m_tempAliveWorkCount = 0u;
	}

	/// <summary>
	/// Publishes the finished pass; m_zonedSquares is not part of this copy.
	/// </summary>
	public void Update()
	{
		m_finalChildCount = m_tempChildCount;
		m_finalTeenCount = m_tempTeenCount;
		m_finalYoungCount = m_tempYoungCount;
		m_finalAdultCount = m_tempAdultCount;
		m_finalSeniorCount = m_tempSeniorCount;
		m_finalWorkCount = m_tempWorkCount;
		m_finalAliveWorkCount = m_tempAliveWorkCount;
	}

	public void Serialize(DataSerializer s)
	{
		// The field order here must match Deserialize exactly: seven temp counts, then seven final
		// counts, then m_zonedSquares.
		s.WriteUInt24(m_tempChildCount);
		s.WriteUInt24(m_tempTeenCount);
		s.WriteUInt24(m_tempYoungCount);
		s.WriteUInt24(m_tempAdultCount);
		s.WriteUInt24(m_tempSeniorCount);
		s.WriteUInt24(m_tempWorkCount);
		s.WriteUInt24(m_tempAliveWorkCount);
		s.WriteUInt24(m_finalChildCount);
		s.WriteUInt24(m_finalTeenCount);
		s.WriteUInt24(m_finalYoungCount);
		s.WriteUInt24(m_finalAdultCount);
		s.WriteUInt24(m_finalSeniorCount);
		s.WriteUInt24(m_finalWorkCount);
		s.WriteUInt24(m_finalAliveWorkCount);
		s.WriteUInt32(m_zonedSquares);
	}

	public void Deserialize(DataSerializer s)
	{
		m_tempChildCount = s.ReadUInt24();
		m_tempTeenCount = s.ReadUInt24();
		m_tempYoungCount = s.ReadUInt24();
		m_tempAdultCount = s.ReadUInt24();
		m_tempSeniorCount = s.ReadUInt24();
		m_tempWorkCount = s.ReadUInt24();
		m_tempAliveWorkCount = s.ReadUInt24();
		m_finalChildCount = s.ReadUInt24();
		m_finalTeenCount = s.ReadUInt24();
		m_finalYoungCount = s.ReadUInt24();
		m_finalAdultCount = s.ReadUInt24();
		m_finalSeniorCount = s.ReadUInt24();
		m_finalWorkCount = s.ReadUInt24();
		m_finalAliveWorkCount = s.ReadUInt24();
		// Data saved before this version has no zoned-squares value, so m_zonedSquares keeps
		// whatever it held before this call.
		if (s.version >= 115015)
		{
			m_zonedSquares = s.ReadUInt32();
		}
	}
}
