using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// A campus's arena for one sport: it registers with the campus it stands in (active while it
/// works), sends out the team's mascots and wears the campus's varsity colour.
/// </summary>
public class VarsitySportsArenaAI : PlayerBuildingAI
{
	/// <summary>
	/// Attractiveness a campus gains for each sport it has a working arena for.
	/// </summary>
	public const int CampusAttractiveness = 5;

	public DistrictPark.SportIndex m_sport = DistrictPark.SportIndex.None;

	/// <summary>
	/// The campus areas were checked: the arena is listed in its campus, as active while it
	/// works.
	/// </summary>
	public void AreaUpdated(byte park, ushort buildingID, ref Building data)
	{
		if (m_sport == DistrictPark.SportIndex.None || park == 0)
		{
			return;
		}
		DistrictPark[] parks = Singleton<DistrictManager>.instance.m_parks.m_buffer;
		if (!parks[park].GetArenas(m_sport).Contains(buildingID))
		{
			parks[park].AddArena(m_sport, buildingID);
		}
		bool active = (data.m_flags & Building.Flags.Active) != 0;
		bool listed = parks[park].GetActiveArenas(m_sport).Contains(buildingID);
		if (active && !listed)
		{
			parks[park].ActivateArena(m_sport, buildingID);
		}
		else if (!active && listed)
		{
			parks[park].DeactivateArena(m_sport, buildingID);
		}
	}

	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		byte park = Singleton<DistrictManager>.instance.GetPark(data.m_position);
		if (park != 0 && m_sport != DistrictPark.SportIndex.None)
		{
			DistrictPark[] parks = Singleton<DistrictManager>.instance.m_parks.m_buffer;
			if (parks[park].GetActiveArenas(m_sport).Contains(buildingID))
			{
				parks[park].DeactivateArena(m_sport, buildingID);
			}
			parks[park].ReleaseArena(m_sport, buildingID);
		}
		ReleaseMascots(buildingID, ref data);
		base.ReleaseBuilding(buildingID, ref data);
	}

	/// <summary>
	/// Takes the team's mascots (the sports people who left the arena) off the streets.
	/// </summary>
	public void ReleaseMascots(ushort buildingID, ref Building data)
	{
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		ushort instance = data.m_sourceCitizens;
		int guard = 0;
		while (instance != 0)
		{
			ushort next = citizenManager.m_instances.m_buffer[instance].m_nextSourceInstance;
			CitizenInfo info = citizenManager.m_instances.m_buffer[instance].Info;
			if ((object)info != null && info.m_class != null && info.m_class.m_service == ItemClass.Service.VarsitySports)
			{
				citizenManager.ReleaseCitizenInstance(instance);
			}
			instance = next;
			if (++guard > CitizenManager.MAX_INSTANCE_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	/// <summary>
	/// The campus chose a new colour: the arena is drawn anew in it.
	/// </summary>
	public void UpdateVarsityColor(ushort buildingID, ref Building data, Color color)
	{
		BuildingManager manager = Singleton<BuildingManager>.instance;
		manager.UpdateBuildingColors(buildingID);
		manager.UpdateBuildingRenderer(buildingID, true);
	}
}
