/*
 * Keeps per-year campus records in an array. Index 0 is the year in progress and receives the toga
 * party, grant, academic work and milestone writes. The match counters and income keep one entry
 * per year and sport, in flat arrays indexed by Slot. AdvanceYear stores the closing year's
 * summary, moves every year one slot older and drops the oldest. Trophies are then set for the
 * closed year by CalculateTrophies, and read back by the query methods.
 */
using ColossalFramework;
using ColossalFramework.IO;

/// <summary>
/// A campus's history over the last ten academic years (slot Current is the running year) and
/// its varsity results per sport. AdvanceYear closes the running year and shifts every slot by
/// one.
/// </summary>
public class DistrictYearReportLedger
{
	/// <summary>
	/// Both sizes come from the enum Count members, so adding a year or sport value resizes every
	/// array here and changes the saved layout.
	/// </summary>
	private const int kYears = (int)DistrictPark.AcademicYear.Count;

	private const int kSports = (int)DistrictPark.SportIndex.Count;

	private DistrictYearReportData[] m_years = new DistrictYearReportData[kYears];

	/// <summary>
	/// This and the next four arrays are laid out year by year, with all sports of one year
	/// together; see Slot.
	/// </summary>
	private byte[] m_matchesWon = new byte[kYears * kSports];

	private byte[] m_matchesLost = new byte[kYears * kSports];

	private bool[] m_trophies = new bool[kYears * kSports];

	private ulong[] m_winningsIncome = new ulong[kYears * kSports];

	private ulong[] m_ticketIncome = new ulong[kYears * kSports];

	private DistrictPark.TogaParty m_currentTogaParty;

	private long m_currentTogaPartySeed;

	/// <summary>
	/// Year-major index: with three sports, year 2 and sport 1 give 2 * 3 + 1 = 7.
	/// </summary>
	private static int Slot(DistrictPark.AcademicYear year, DistrictPark.SportIndex sport)
	{
		return (int)year * kSports + (int)sport;
	}

	/// <summary>
	/// Writes the closing year's figures into slot 0 first, so the shift carries them with the rest
	/// of that year's record.
	/// </summary>
	public void AdvanceYear(byte level, int studentCount, int attractiveness, int worksCount)
	{
		m_years[0].m_reputationLevel = level;
		m_years[0].m_studentCount = studentCount;
		m_years[0].m_attractiveness = attractiveness;
		m_years[0].m_academicWorksCount = worksCount;
		// Runs from the oldest slot down, so each slot is copied before it is overwritten; the
		// previous contents of the last slot are discarded.
		for (int year = kYears - 1; year > 0; year--)
		{
			m_years[year] = m_years[year - 1];
			for (int sport = 0; sport < kSports; sport++)
			{
				// Because the layout is year-major, the same sport one year earlier is always
				// kSports entries back.
				int to = year * kSports + sport;
				int from = to - kSports;
				m_matchesWon[to] = m_matchesWon[from];
				m_matchesLost[to] = m_matchesLost[from];
				m_trophies[to] = m_trophies[from];
				m_winningsIncome[to] = m_winningsIncome[from];
				m_ticketIncome[to] = m_ticketIncome[from];
			}
		}
		// Clears the new running year, including the seeds and milestone just shifted out of it.
		m_years[0] = default(DistrictYearReportData);
		for (int i = 0; i < kSports; i++)
		{
			m_matchesWon[i] = 0;
			m_matchesLost[i] = 0;
			m_trophies[i] = false;
			m_winningsIncome[i] = 0uL;
			m_ticketIncome[i] = 0uL;
		}
		m_currentTogaPartySeed = 0L;
	}

	/// <summary>
	/// A sport takes the trophy of the year just closed when its team won more matches than it
	/// lost.
	/// </summary>
	public void CalculateTrophies()
	{
		// Reads the Last slots, so it judges only results that AdvanceYear has already moved
		// there. A tie, such as 3 won and 3 lost, gives no trophy.
		for (int sport = 0; sport < kSports; sport++)
		{
			int slot = Slot(DistrictPark.AcademicYear.Last, (DistrictPark.SportIndex)sport);
			m_trophies[slot] = m_matchesWon[slot] > m_matchesLost[slot];
		}
	}

	public bool CheckIfTrophyWasWon(DistrictPark.AcademicYear year, DistrictPark.SportIndex sport)
	{
		return m_trophies[Slot(year, sport)];
	}

	public int ReadTrophyCount(DistrictPark.AcademicYear year)
	{
		int count = 0;
		for (int sport = 0; sport < kSports; sport++)
		{
			if (m_trophies[Slot(year, (DistrictPark.SportIndex)sport)])
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The trophies of the last year times the bonus per trophy, capped at the varsity maximum.
	/// </summary>
	public int CalculateTrophyAttractivenessBonus()
	{
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		if (districtManager.m_properties == null)
		{
			return 0;
		}
		DistrictParkProperties.CampusProperties campus = districtManager.m_properties.m_parkProperties.m_campusProperties;
		// With 2 trophies and a bonus of 5 per trophy this is 10; a cap of 8 lowers it to 8.
		int bonus = ReadTrophyCount(DistrictPark.AcademicYear.Last) * campus.m_attractivenessBonusPerTrophy;
		// A cap of zero or less means the bonus is not capped.
		if (campus.m_maxVarsityAttractivenessBonus > 0 && bonus > campus.m_maxVarsityAttractivenessBonus)
		{
			bonus = campus.m_maxVarsityAttractivenessBonus;
		}
		return bonus;
	}

	/// <summary>
	/// Adds this sport's results of the year to the counters given, so that a loop over the
	/// sports sums them.
	/// </summary>
	public void ReadVarsitySportsData(DistrictPark.AcademicYear year, DistrictPark.SportIndex sport, ref byte matchesWon, ref byte matchesLost, ref byte trophies, ref ulong winningsIncome, ref ulong ticketIncome)
	{
		// The byte counters are incremented, not assigned, so callers must zero them before their
		// loop.
		int slot = Slot(year, sport);
		matchesWon += m_matchesWon[slot];
		matchesLost += m_matchesLost[slot];
		if (m_trophies[slot])
		{
			trophies++;
		}
		winningsIncome += m_winningsIncome[slot];
		ticketIncome += m_ticketIncome[slot];
	}

	public DistrictYearReportData ReadYearData(DistrictPark.AcademicYear year)
	{
		return m_years[(int)year];
	}

	public long ReadCurrentTogaPartySeed()
	{
		return m_currentTogaPartySeed;
	}

	/// <summary>
	/// Any party other than First records its seed as the second one.
	/// </summary>
	public void WriteCurrentTogaParty(DistrictPark.TogaParty party, long seed)
	{
		m_currentTogaParty = party;
		m_currentTogaPartySeed = seed;
		if (party == DistrictPark.TogaParty.First)
		{
			m_years[0].m_togaPartySeed1 = seed;
		}
		else
		{
			m_years[0].m_togaPartySeed2 = seed;
		}
	}

	public void WriteAcademicWork(AcademicWorksData.AcademicWorkGenericType type, int index)
	{
		// A negative index is not counted; the type argument is not used.
		if (index >= 0)
		{
			m_years[0].m_newAcademicWorks++;
		}
	}

	public void WriteGrant(byte grantType, int workIndex)
	{
		m_years[0].m_grantType = grantType;
		m_years[0].m_grantWorkIndex = workIndex;
	}

	public void WriteMatchWon(byte parkID, DistrictPark.SportIndex sport)
	{
		int slot = Slot(DistrictPark.AcademicYear.Current, sport);
		// Stops at 255 rather than wrapping back to 0.
		if (m_matchesWon[slot] < byte.MaxValue)
		{
			m_matchesWon[slot]++;
		}
	}

	public void WriteMatchLost(byte parkID, DistrictPark.SportIndex sport)
	{
		int slot = Slot(DistrictPark.AcademicYear.Current, sport);
		if (m_matchesLost[slot] < byte.MaxValue)
		{
			m_matchesLost[slot]++;
		}
	}

	public void WriteWinningsIncome(DistrictPark.SportIndex sport, ulong amount)
	{
		m_winningsIncome[Slot(DistrictPark.AcademicYear.Current, sport)] += amount;
	}

	public void WriteUnlockedMilestone(string name)
	{
		m_years[0].m_unlockedMilestone = name;
	}

	/// <summary>
	/// Writes all years, then five values for each slot, then the party; Deserialize must follow
	/// the same order.
	/// </summary>
	public void Serialize(DataSerializer s)
	{
		for (int year = 0; year < kYears; year++)
		{
			m_years[year].Serialize(s);
		}
		for (int i = 0; i < kYears * kSports; i++)
		{
			s.WriteUInt8(m_matchesWon[i]);
			s.WriteUInt8(m_matchesLost[i]);
			s.WriteBool(m_trophies[i]);
			s.WriteULong64(m_winningsIncome[i]);
			s.WriteULong64(m_ticketIncome[i]);
		}
		s.WriteInt32((int)m_currentTogaParty);
		s.WriteLong64(m_currentTogaPartySeed);
	}

	/// <summary>
	/// Expects arrays sized by the current counts, so a save made with other enum counts would be
	/// read misaligned.
	/// </summary>
	public void Deserialize(DataSerializer s)
	{
		for (int year = 0; year < kYears; year++)
		{
			m_years[year].Deserialize(s);
		}
		for (int i = 0; i < kYears * kSports; i++)
		{
			m_matchesWon[i] = (byte)s.ReadUInt8();
			m_matchesLost[i] = (byte)s.ReadUInt8();
			m_trophies[i] = s.ReadBool();
			m_winningsIncome[i] = s.ReadULong64();
			m_ticketIncome[i] = s.ReadULong64();
		}
		m_currentTogaParty = (DistrictPark.TogaParty)s.ReadInt32();
		m_currentTogaPartySeed = s.ReadLong64();
	}
}
