/// <summary>
/// A public transport depot: it sends the vehicles of m_transportInfo, or of the override class
/// when one is set.
/// </summary>
public class DepotAI : PlayerBuildingAI
{
	public TransportInfo m_transportInfo;

	public ItemClass m_overrideVehicleClass;

	public override VehicleInfo.VehicleType GetVehicleType()
	{
		return m_transportInfo != null ? m_transportInfo.m_vehicleType : VehicleInfo.VehicleType.None;
	}
}
