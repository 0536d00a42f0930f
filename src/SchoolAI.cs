using ColossalFramework;

/// <summary>
/// A school: it teaches up to m_studentCount students, who study in its work units.
/// </summary>
public class SchoolAI : PlayerBuildingAI
{
	public int m_studentCount = 100;

	/// <summary>
	/// count: students in the building now; capacity: places at the current production rate;
	/// global: students enrolled, wherever they are.
	/// </summary>
	public void GetStudentCount(ushort buildingID, ref Building data, out int count, out int capacity, out int global)
	{
		count = 0;
		global = 0;
		capacity = (m_studentCount * data.m_productionRate + 99) / 100;
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		uint unit = data.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			if ((citizenManager.m_units.m_buffer[unit].m_flags & CitizenUnit.Flags.Work) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					uint citizen = citizenManager.m_units.m_buffer[unit].GetCitizen(i);
					if (citizen == 0 || citizenManager.m_citizens.m_buffer[citizen].Dead)
					{
						continue;
					}
					Citizen.AgeGroup age = Citizen.GetAgeGroup(citizenManager.m_citizens.m_buffer[citizen].Age);
					if (age != Citizen.AgeGroup.Child && age != Citizen.AgeGroup.Teen && age != Citizen.AgeGroup.Young)
					{
						continue;
					}
					global++;
					if (citizenManager.m_citizens.m_buffer[citizen].GetBuildingByLocation() == buildingID)
					{
						count++;
					}
				}
			}
			unit = citizenManager.m_units.m_buffer[unit].m_nextUnit;
			if (++guard > 524288)
			{
				break;
			}
		}
	}
}
