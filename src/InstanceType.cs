/// <summary>
/// What an InstanceID points at.
/// </summary>
public enum InstanceType : byte
{
	Empty = 0,
	Vehicle = 1,
	Citizen = 2,
	ParkedVehicle = 3,
	CitizenInstance = 4
}
