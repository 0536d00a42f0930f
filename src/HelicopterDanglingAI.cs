/// <summary>
/// A load hanging under a helicopter, carried as a trailer of it.
/// </summary>
public class HelicopterDanglingAI : VehicleAI
{
}
