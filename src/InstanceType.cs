/// <summary>
/// What an InstanceID points at.
/// </summary>
public enum InstanceType : byte
{
	Empty = 0,
	Vehicle = 1,
	Citizen = 2,
	ParkedVehicle = 3,
	CitizenInstance = 4,
	Building = 5,
	NetNode = 6,
	NetSegment = 7,
	District = 8,
	Park = 9,
	TransportLine = 10,
	Tree = 11,
	Disaster = 12,
	BuildingProp = 13
}
