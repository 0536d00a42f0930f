using System;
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

	public DateTime timeStamp;

	// Identifies the asset across saves of it; a game started on it takes it as its own.
	public string guid;

	// The mods that were on when it was saved.
	public SaveGameMetaData.ModInfo[] mods;

	// The name of the loaded prefab it was made from, null for none.
	public string templateName;

	public Package.Asset assetRef;

	public Package.Asset imageRef;

	public Package.Asset userDataRef;

	public override DateTime getTimeStamp
	{
		get
		{
			return timeStamp;
		}
	}

	public override string[] getTags
	{
		get
		{
			return Tags(type.ToString(), service != ItemClass.Service.None ? service.ToString() : null, subService != ItemClass.SubService.None ? subService.ToString() : null);
		}
	}
}
