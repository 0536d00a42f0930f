using System;
using ColossalFramework;

/// <summary>
/// A building inside a park area.
/// </summary>
public class ParkBuildingAI : PlayerBuildingAI
{
	/// <summary>
	/// visitors: people in the building's visit places now; extraVisitors: those who are here
	/// though their place is another building's (a group visiting the park).
	/// </summary>
	public static void CountVisitors(int buildingID, ref Building data, out int visitors, out int extraVisitors)
	{
		visitors = 0;
		extraVisitors = 0;
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		uint unit = data.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			if ((citizenManager.m_units.m_buffer[unit].m_flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					uint citizen = citizenManager.m_units.m_buffer[unit].GetCitizen(i);
					if (citizen == 0 || citizenManager.m_citizens.m_buffer[citizen].Dead || citizenManager.m_citizens.m_buffer[citizen].CurrentLocation != Citizen.Location.Visit)
					{
						continue;
					}
					if (citizenManager.m_citizens.m_buffer[citizen].m_visitBuilding == buildingID)
					{
						visitors++;
					}
					else
					{
						extraVisitors++;
					}
				}
			}
			unit = citizenManager.m_units.m_buffer[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}
}
