using ColossalFramework.Packaging;

/// <summary>
/// What an asset package tells about the custom prefab it holds: its kind (which decides the
/// load order), its class and the add-ons it needs.
/// </summary>
public class CustomAssetMetaData : MetaData
{
	public enum Type
	{
		Building,
		Prop,
		Tree,
		Vehicle,
		Citizen,
		Road,
		SubBuilding,
		PropVariation,
		Trailer,
		Pillar,
		RoadElevation
	}

	public string name;

	public Type type;

	public ItemClass.Service service;

	public ItemClass.SubService subService;

	public VehicleInfo.VehicleType vehicleType;

	public SteamHelper.ExpansionBitMask expansionMask;

	public SteamHelper.ModderPackBitMask modderPackMask;

	public Package.Asset assetRef;

	public Package.Asset userDataRef;
}
