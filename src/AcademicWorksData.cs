using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;

/// <summary>
/// The academic works a campus has produced: up to 48, twelve of each generic type, one bit each.
/// A work's index is its type slot times twelve plus its number within the type.
/// </summary>
public struct AcademicWorksData
{
	public enum AcademicWorkGenericType
	{
		None = 0,
		Research = 1,
		Publication = 2,
		Invention = 3,
		Artwork = 4
	}

	public const int kWorksPerType = 12;

	public const int kTypeCount = 4;

	public const int kMaxWorks = kWorksPerType * kTypeCount;

	public ulong m_works;

	public int m_worksCount;

	/// <summary>
	/// Adds a work of a random type that still has room; index is -1 when the campus has all 48.
	/// </summary>
	public static void AddRandomWork(ref AcademicWorksData data, DistrictPark.ParkType campusType, out AcademicWorkGenericType type, out int index)
	{
		List<AcademicWorkGenericType> open = new List<AcademicWorkGenericType>();
		for (int i = 1; i <= kTypeCount; i++)
		{
			if (data.FreeCount((AcademicWorkGenericType)i) != 0)
			{
				open.Add((AcademicWorkGenericType)i);
			}
		}
		if (open.Count == 0)
		{
			type = AcademicWorkGenericType.None;
			index = -1;
			return;
		}
		type = open[Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)open.Count)];
		AddRandomWorkToType(ref data, campusType, type, out index);
	}

	/// <summary>
	/// Adds a random work of this type that the campus does not have yet; index is -1 when the
	/// type is full or None.
	/// </summary>
	public static void AddRandomWorkToType(ref AcademicWorksData data, DistrictPark.ParkType campusType, AcademicWorkGenericType type, out int index)
	{
		index = -1;
		int free = data.FreeCount(type);
		if (free == 0)
		{
			return;
		}
		int pick = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)free);
		int first = ((int)type - 1) * kWorksPerType;
		for (int i = first; i < first + kWorksPerType; i++)
		{
			if ((data.m_works & (1uL << i)) == 0 && pick-- == 0)
			{
				data.m_works |= 1uL << i;
				data.m_worksCount++;
				index = i;
				return;
			}
		}
	}

	/// <summary>
	/// Lists the works the campus has, in index order: the icon suffix, the name and the
	/// description, looked up by campus type and index.
	/// </summary>
	public static void GetAllAvailableAcademicWorks(ref AcademicWorksData data, DistrictPark.ParkType campusType, List<string> thumbnails, List<string> names, List<string> descriptions)
	{
		for (int i = 0; i < kMaxWorks; i++)
		{
			if ((data.m_works & (1uL << i)) == 0)
			{
				continue;
			}
			AcademicWorkGenericType type = (AcademicWorkGenericType)(i / kWorksPerType + 1);
			string key = campusType.ToString() + "_" + type.ToString() + "_" + (i % kWorksPerType + 1);
			thumbnails.Add(type.ToString());
			names.Add(Locale.Get("ACADEMICWORK_NAME", key));
			descriptions.Add(Locale.Get("ACADEMICWORK_DESC", key));
		}
	}

	private int FreeCount(AcademicWorkGenericType type)
	{
		if (type <= AcademicWorkGenericType.None || (int)type > kTypeCount)
		{
			return 0;
		}
		int first = ((int)type - 1) * kWorksPerType;
		int free = 0;
		for (int i = first; i < first + kWorksPerType; i++)
		{
			if ((m_works & (1uL << i)) == 0)
			{
				free++;
			}
		}
		return free;
	}

	public void Serialize(DataSerializer s)
	{
		s.WriteULong64(m_works);
		s.WriteInt32(m_worksCount);
	}

	public void Deserialize(DataSerializer s)
	{
		m_works = s.ReadULong64();
		m_worksCount = s.ReadInt32();
	}
}
