/// <summary>
/// A trailer: it has no drive of its own and follows the vehicle ahead of it in the chain (Vehicle.m_leadingVehicle).
/// </summary>
public class CarTrailerAI : VehicleAI
{
}
