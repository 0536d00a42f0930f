/*
 * Tracks the single airline headquarters building in a static ID so other code can ask whether it
 * is active. Creating the building records its ID, resets the shared airline settings stored on
 * park entry 0, and sends an airline-creation pops event through the thread dispatcher. Loading
 * records the ID again, and releasing clears both the ID and the selected airline.
 */
using ColossalFramework;
using ColossalFramework.Threading;
using UnityEngine;


public class AirlineHeadquartersAI : MonumentAI
{
	/// <summary>
	/// True only while a building ID is recorded and that building's production rate is above zero.
	/// </summary>
	public static bool isActive
	{
		get
		{
			ushort num = AirlineHeadquartersAI.m_buildingID;
			if (num == 0)
			{
				return false;
			}
			return Singleton<BuildingManager>.instance.m_buildings.m_buffer[num].m_productionRate > 0;
		}
	}

	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		AirlineHeadquartersAI.m_buildingID = buildingID;
		base.CreateBuilding(buildingID, ref data);
		this.ResetAirlineProperties();
		((DispatcherBase)ThreadHelper.dispatcher).Dispatch(delegate
		{
			Singleton<PopsManager>.instance.AirlineAction("airline_creation");
		});
	}

	private void ResetAirlineProperties()
	{
		Singleton<DistrictManager>.instance.m_parks.m_buffer[0].m_varsityColor = this.m_defaultAirlineColor;
		Singleton<DistrictManager>.instance.m_parks.m_buffer[0].m_ticketPrice = 5000;
		Singleton<DistrictManager>.instance.Airline = District.Airline.Airline06;
	}

	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		AirlineHeadquartersAI.m_buildingID = buildingID;
		base.BuildingLoaded(buildingID, ref data, version);
	}

	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		AirlineHeadquartersAI.m_buildingID = 0;
		Singleton<DistrictManager>.instance.Airline = District.Airline.None;
		base.ReleaseBuilding(buildingID, ref data);
	}

	public Color m_defaultAirlineColor;

	private static ushort m_buildingID = 0;
}
