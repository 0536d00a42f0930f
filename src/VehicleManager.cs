using ColossalFramework;

/// <summary>
/// The vehicles of the city, moving and parked.
/// </summary>
public class VehicleManager : Singleton<VehicleManager>
{
	public const int MAX_VEHICLE_COUNT = 16384;

	public const int MAX_PARKED_COUNT = 32768;

	public Array16<Vehicle> m_vehicles;

	public Array16<VehicleParked> m_parkedVehicles;

	private void Awake()
	{
		m_vehicles = new Array16<Vehicle>(MAX_VEHICLE_COUNT);
		m_parkedVehicles = new Array16<VehicleParked>(MAX_PARKED_COUNT);
		// Index 0 stands for "none", so it is taken before anything else can be.
		m_vehicles.CreateItem(out ushort _);
		m_parkedVehicles.CreateItem(out ushort _);
	}
}
