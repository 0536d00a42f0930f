using System;
using ColossalFramework;

/// <summary>
/// An aircraft stand of an airport.
/// </summary>
public class AirportGateAI : AirportBuildingAI
{
	public TransportInfo m_transportInfo;

	/// <summary>
	/// Planes of the building that are out in the world.
	/// </summary>
	public static int GetActiveFlightsCount(ushort buildingID, ref Building data)
	{
		VehicleManager vehicleManager = Singleton<VehicleManager>.instance;
		int count = 0;
		ushort vehicle = data.m_ownVehicles;
		int guard = 0;
		while (vehicle != 0)
		{
			VehicleInfo info = vehicleManager.m_vehicles.m_buffer[vehicle].Info;
			if ((vehicleManager.m_vehicles.m_buffer[vehicle].m_flags & Vehicle.Flags.Spawned) != 0 && (object)info != null && info.m_class.m_subService == ItemClass.SubService.PublicTransportPlane)
			{
				count++;
			}
			vehicle = vehicleManager.m_vehicles.m_buffer[vehicle].m_nextOwnVehicle;
			if (++guard > VehicleManager.MAX_VEHICLE_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		return count;
	}
}
