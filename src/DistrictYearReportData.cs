using ColossalFramework.IO;

/// <summary>
/// The summary of one academic year of a campus: the level it reached and what it had when the
/// year closed, and what happened during it.
/// </summary>
public struct DistrictYearReportData
{
	public byte m_reputationLevel;

	public int m_studentCount;

	public int m_attractiveness;

	public int m_academicWorksCount;

	public int m_newAcademicWorks;

	public byte m_grantType;

	public int m_grantWorkIndex;

	public long m_togaPartySeed1;

	public long m_togaPartySeed2;

	public string m_unlockedMilestone;

	public void Serialize(DataSerializer s)
	{
		s.WriteUInt8(m_reputationLevel);
		s.WriteInt32(m_studentCount);
		s.WriteInt32(m_attractiveness);
		s.WriteInt32(m_academicWorksCount);
		s.WriteInt32(m_newAcademicWorks);
		s.WriteUInt8(m_grantType);
		s.WriteInt32(m_grantWorkIndex);
		s.WriteLong64(m_togaPartySeed1);
		s.WriteLong64(m_togaPartySeed2);
		s.WriteUniqueString(m_unlockedMilestone);
	}

	public void Deserialize(DataSerializer s)
	{
		m_reputationLevel = (byte)s.ReadUInt8();
		m_studentCount = s.ReadInt32();
		m_attractiveness = s.ReadInt32();
		m_academicWorksCount = s.ReadInt32();
		m_newAcademicWorks = s.ReadInt32();
		m_grantType = (byte)s.ReadUInt8();
		m_grantWorkIndex = s.ReadInt32();
		m_togaPartySeed1 = s.ReadLong64();
		m_togaPartySeed2 = s.ReadLong64();
		m_unlockedMilestone = s.ReadUniqueString();
	}
}
