/*
 * Classifies a placeable item by service, sub-service, level and layer, and maps that
 * classification to zones, dense array indexes and vertical collision rules. The enums give the
 * vocabulary, and the four serialized fields hold one item's values. The static index methods turn
 * the sparse Service and SubService values into zero-based slots, split into private and public
 * ranges whose sizes match the count constants. GetZone and GetSecondaryZone read the instance
 * fields through the sub-service properties. CheckCollisionType decides whether two vertical spans
 * conflict, given each side's collision type.
 */
using System;
using UnityEngine;
using ColossalFramework;

[Serializable]
public class ItemClass : ScriptableObject
{
	/// <summary>
	/// Bit flags: GameAndMap is Game|MapEditor (1|2), GameAndAsset is 1|4, MapAndAsset is 2|4, and
	/// All sets the low eight bits, so values can be tested with bitwise AND.
	/// </summary>
	[Flags]
	public enum Availability
	{
		None = 0,
		Game = 1,
		MapEditor = 2,
		AssetEditor = 4,
		ThemeEditor = 8,
		ScenarioEditor = 16,
		GameAndMap = 3,
		GameAndAsset = 5,
		MapAndAsset = 6,
		Editors = 254,
		All = 255
	}

	/// <summary>
	/// Not marked as flags, but each value is a distinct bit; CheckCollisionType packs two of them
	/// into one switch key, one per nibble.
	/// </summary>
	public enum CollisionType
	{
		Undefined = 0,
		Underground = 1,
		Terrain = 2,
		Elevated = 4,
		Zoned = 8
	}

	/// <summary>
	/// Bit flags, so one item can sit on several layers at once by OR-ing values.
	/// </summary>
	[Flags]
	public enum Layer
	{
		None = 0,
		Default = 1,
		WaterPipes = 2,
		PublicTransport = 4,
		MetroTunnels = 8,
		AirplanePaths = 16,
		ShipPaths = 32,
		Markers = 64,
		WaterStructures = 128,
		BlimpPaths = 256,
		HelicopterPaths = 512,
		FishingPaths = 1024,
		FerryPaths = 2048
	}

	/// <summary>
	/// None is -1 so that Level1..Level5 take 0..4 and can index arrays of LevelCount entries
	/// directly.
	/// </summary>
	public enum Level
	{
		None = -1,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5
	}

	public enum Placement
	{
		Manual,
		Automatic,
		Procedural
	}

	/// <summary>
	/// Values 1-8 are the private services and 9-26 the public ones; GetPrivateServiceIndex and
	/// GetPublicServiceIndex rebase each group to start at 0.
	/// </summary>
	public enum Service
	{
		None = 0,
		[EnumPosition("AssetImporter", "Residential", 12)]
		Residential = 1,
		[EnumPosition("AssetImporter", "Commercial", 13)]
		Commercial = 2,
		[EnumPosition("AssetImporter", "Industrial", 14)]
		Industrial = 3,
		Natural = 4,
		Vehicles = 5,
		Citizen = 6,
		[EnumPosition("AssetImporter", "Tourism", 16)]
		Tourism = 7,
		[EnumPosition("AssetImporter", "Office", 15)]
		Office = 8,
		[EnumPosition("Game", "Roads", 0)]
		[EnumPosition("MapEditor", "Roads", 0)]
		[EnumPosition("AssetImporter", "Roads", 0)]
		[EnumPosition("Budget", "Roads", 0)]
		Road = 9,
		[EnumPosition("Game", "Electricity", 1)]
		[EnumPosition("Budget", "Electricity", 1)]
		[EnumPosition("AssetImporter", "Electricity", 1)]
		Electricity = 10,
		[EnumPosition("Game", "WaterAndSewage", 2)]
		[EnumPosition("Budget", "WaterAndSewage", 2)]
		[EnumPosition("AssetImporter", "WaterAndSewage", 2)]
		Water = 11,
		[EnumPosition("Game", "Beautification", 10)]
		[EnumPosition("Budget", "Beautification", 8)]
		[EnumPosition("AssetImporter", "Beautification", 10)]
		Beautification = 12,
		[EnumPosition("Game", "Garbage", 3)]
		[EnumPosition("Budget", "Garbage", 3)]
		[EnumPosition("AssetImporter", "Garbage", 3)]
		Garbage = 13,
		[EnumPosition("Game", "Healthcare", 4)]
		[EnumPosition("Budget", "Healthcare", 4)]
		[EnumPosition("AssetImporter", "Healthcare", 4)]
		HealthCare = 14,
		[EnumPosition("Game", "Police", 6)]
		[EnumPosition("Budget", "Police", 6)]
		[EnumPosition("AssetImporter", "Police", 6)]
		PoliceDepartment = 15,
		[EnumPosition("Game", "Education", 8)]
		[EnumPosition("Budget", "Education", 7)]
		[EnumPosition("AssetImporter", "Education", 8)]
		Education = 16,
		[EnumPosition("Game", "Monuments", 11)]
		[EnumPosition("Budget", "Monuments", 9)]
		[EnumPosition("AssetImporter", "Monuments", 12)]
		Monument = 17,
		[EnumPosition("Game", "FireDepartment", 5)]
		[EnumPosition("Budget", "FireDepartment", 5)]
		[EnumPosition("AssetImporter", "FireDepartment", 5)]
		FireDepartment = 18,
		[EnumPosition("Game", "PublicTransport", 9)]
		[EnumPosition("AssetImporter", "PublicTransport", 9)]
		PublicTransport = 19,
		Disaster = 20,
		[EnumPosition("Game", "PlayerIndustry", 12)]
		[EnumPosition("Budget", "PlayerIndustry", 10)]
		[EnumPosition("AssetImporter", "PlayerIndustry", 11)]
		PlayerIndustry = 21,
		[EnumPosition("Game", "PlayerEducation", 13)]
		[EnumPosition("AssetImporter", "PlayerEducation", 17)]
		PlayerEducation = 22,
		Museums = 23,
		[EnumPosition("Game", "VarsitySports", 14)]
		[EnumPosition("AssetImporter", "VarsitySports", 18)]
		VarsitySports = 24,
		[EnumPosition("Game", "Fishing", 15)]
		[EnumPosition("AssetImporter", "Fishing", 19)]
		Fishing = 25,
		[EnumPosition("Game", "ServicePoint", 15)]
		[EnumPosition("AssetImporter", "ServicePoint", 19)]
		ServicePoint = 26
	}

	/// <summary>
	/// SubService numbers interleave private and public groups (for example BeautificationParks 17
	/// sits between tram and commercial leisure), so array slots must come from the
	/// Get*SubServiceIndex methods, not from the raw value.
	/// </summary>
	public enum SubService
	{
		None = 0,
		[EnumPosition("AssetImporter", "ResidentialLow", 0)]
		ResidentialLow = 1,
		[EnumPosition("AssetImporter", "ResidentialHigh", 1)]
		ResidentialHigh = 2,
		[EnumPosition("AssetImporter", "CommercialLow", 2)]
		CommercialLow = 3,
		[EnumPosition("AssetImporter", "CommercialHigh", 3)]
		CommercialHigh = 4,
		[EnumPosition("AssetImporter", "Industrial", 4)]
		IndustrialGeneric = 5,
		[EnumPosition("AssetImporter", "IndustrialForestry", 5)]
		IndustrialForestry = 6,
		[EnumPosition("AssetImporter", "IndustrialFarming", 6)]
		IndustrialFarming = 7,
		[EnumPosition("AssetImporter", "IndustrialOil", 7)]
		IndustrialOil = 8,
		[EnumPosition("AssetImporter", "IndustrialOre", 8)]
		IndustrialOre = 9,
		[EnumPosition("Game", "Bus", 0)]
		[EnumPosition("Budget", "Bus", 0)]
		PublicTransportBus = 10,
		[EnumPosition("Game", "Metro", 3)]
		[EnumPosition("Budget", "Metro", 3)]
		PublicTransportMetro = 11,
		[EnumPosition("Game", "Train", 4)]
		[EnumPosition("Budget", "Train", 4)]
		PublicTransportTrain = 12,
		[EnumPosition("Game", "Ship", 5)]
		[EnumPosition("Budget", "Ship", 5)]
		PublicTransportShip = 13,
		[EnumPosition("Game", "Plane", 6)]
		[EnumPosition("Budget", "Plane", 6)]
		PublicTransportPlane = 14,
		[EnumPosition("Game", "Taxi", 9)]
		[EnumPosition("Budget", "Taxi", 9)]
		PublicTransportTaxi = 15,
		[EnumPosition("Game", "Tram", 2)]
		[EnumPosition("Budget", "Tram", 2)]
		PublicTransportTram = 16,
		BeautificationParks = 17,
		[EnumPosition("AssetImporter", "CommercialLeisure", 9)]
		CommercialLeisure = 18,
		[EnumPosition("AssetImporter", "CommercialTourist", 10)]
		CommercialTourist = 19,
		[EnumPosition("Game", "Monorail", 7)]
		[EnumPosition("Budget", "Monorail", 7)]
		PublicTransportMonorail = 20,
		[EnumPosition("Game", "CableCar", 8)]
		[EnumPosition("Budget", "CableCar", 8)]
		PublicTransportCableCar = 21,
		[EnumPosition("AssetImporter", "Office", 11)]
		OfficeGeneric = 22,
		[EnumPosition("AssetImporter", "OfficeHightech", 12)]
		OfficeHightech = 23,
		[EnumPosition("AssetImporter", "CommercialEco", 13)]
		CommercialEco = 24,
		[EnumPosition("AssetImporter", "ResidentialLowEco", 14)]
		ResidentialLowEco = 25,
		[EnumPosition("AssetImporter", "ResidentialHighEco", 15)]
		ResidentialHighEco = 26,
		[EnumPosition("Game", "Tours", 10)]
		[EnumPosition("Budget", "Tours", 10)]
		PublicTransportTours = 27,
		[EnumPosition("Game", "Post", 11)]
		[EnumPosition("Budget", "Post", 11)]
		PublicTransportPost = 28,
		[EnumPosition("AssetImporter", "IndustrialForestry", 5)]
		PlayerIndustryForestry = 29,
		[EnumPosition("AssetImporter", "IndustrialFarming", 6)]
		PlayerIndustryFarming = 30,
		[EnumPosition("AssetImporter", "IndustrialOil", 7)]
		PlayerIndustryOil = 31,
		[EnumPosition("AssetImporter", "IndustrialOre", 8)]
		PlayerIndustryOre = 32,
		[EnumPosition("Game", "PlayerEducationTradeSchool", 9)]
		[EnumPosition("AssetImporter", "PlayerEducationTradeSchool", 16)]
		PlayerEducationTradeSchool = 33,
		[EnumPosition("Game", "PlayerEducationLiberalArts", 10)]
		[EnumPosition("AssetImporter", "PlayerEducationLiberalArts", 17)]
		PlayerEducationLiberalArts = 34,
		[EnumPosition("Game", "PlayerEducationUniversity", 11)]
		[EnumPosition("AssetImporter", "PlayerEducationUniversity", 18)]
		PlayerEducationUniversity = 35,
		[EnumPosition("Game", "Trolleybus", 1)]
		[EnumPosition("Budget", "Trolleybus", 1)]
		PublicTransportTrolleybus = 36,
		PublicTransportConcourse = 37,
		[EnumPosition("AssetImporter", "ResidentialWallToWall", 16)]
		ResidentialWallToWall = 38,
		[EnumPosition("AssetImporter", "CommercialWallToWall", 17)]
		CommercialWallToWall = 39,
		[EnumPosition("AssetImporter", "OfficeWallToWall", 18)]
		OfficeWallToWall = 40,
		[EnumPosition("Game", "PoliceDepartmentBank", 12)]
		[EnumPosition("AssetImporter", "PoliceDepartmentBank", 19)]
		PoliceDepartmentBank = 41,
		[EnumPosition("AssetImporter", "OfficeFinancial", 19)]
		OfficeFinancial = 42
	}

	/// <summary>
	/// Zoned values run 0..7, matching ZoneCount; None is 15, outside that range, and is what
	/// GetZone returns for non-zoned services, unlike Unzoned (0).
	/// </summary>
	public enum Zone
	{
		[EnumPosition(6)]
		Unzoned = 0,
		Distant = 1,
		[EnumPosition(0)]
		[EnumPosition("Decoration", "ResidentialLow", 0)]
		[EnumPosition("Taxes", "ResidentialLow", 0)]
		ResidentialLow = 2,
		[EnumPosition(1)]
		[EnumPosition("Decoration", "ResidentialHigh", 1)]
		[EnumPosition("Taxes", "ResidentialHigh", 1)]
		ResidentialHigh = 3,
		[EnumPosition(2)]
		[EnumPosition("Decoration", "CommercialLow", 2)]
		[EnumPosition("Taxes", "CommercialLow", 2)]
		CommercialLow = 4,
		[EnumPosition(3)]
		[EnumPosition("Decoration", "CommercialHigh", 3)]
		[EnumPosition("Taxes", "CommercialHigh", 3)]
		CommercialHigh = 5,
		[EnumPosition(4)]
		[EnumPosition("Decoration", "Industrial", 4)]
		[EnumPosition("Taxes", "Industrial", 4)]
		Industrial = 6,
		[EnumPosition(5)]
		[EnumPosition("Decoration", "Office", 5)]
		[EnumPosition("Taxes", "Office", 5)]
		Office = 7,
		None = 15
	}

	/// <summary>
	/// PrivateServiceCount plus PublicServiceCount equals ServiceCount (8 + 18 = 26), and the two
	/// sub-service counts add to SubServiceCount (20 + 22 = 42); each count is one past the highest
	/// index the matching Get*Index method returns.
	/// </summary>
	public const int PrivateServiceCount = 8;
	public const int PublicServiceCount = 18;
	public const int ServiceCount = 26;
	public const int PrivateSubServiceCount = 20;
	public const int PublicSubServiceCount = 22;
	public const int SubServiceCount = 42;
	public const int LevelCount = 5;
	public const int ZoneCount = 8;

	public Service m_service;
	public SubService m_subService;
	public Level m_level;
	/// <summary>
	/// New instances start on the Default layer rather than None.
	/// </summary>
	public Layer m_layer = Layer.Default;

	/// <summary>
	/// Maps Residential..Office (values 1-8) to 0-7 for arrays of PrivateServiceCount entries; any
	/// public service or None yields -1, so callers must check before indexing.
	/// </summary>
	public static int GetPrivateServiceIndex(Service service)
	{
		switch (service)
		{
		case Service.Residential:
			return 0;
		case Service.Commercial:
			return 1;
		case Service.Industrial:
			return 2;
		case Service.Natural:
			return 3;
		case Service.Vehicles:
			return 4;
		case Service.Citizen:
			return 5;
		case Service.Tourism:
			return 6;
		case Service.Office:
			return 7;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Maps each public service to 0-17 in declaration order, e.g. Road (9) gives 0 and
	/// ServicePoint (26) gives 17; private services and None give -1.
	/// </summary>
	public static int GetPublicServiceIndex(Service service)
	{
		switch (service)
		{
		case Service.Road:
			return 0;
		case Service.Electricity:
			return 1;
		case Service.Water:
			return 2;
		case Service.Beautification:
			return 3;
		case Service.Garbage:
			return 4;
		case Service.HealthCare:
			return 5;
		case Service.PoliceDepartment:
			return 6;
		case Service.Education:
			return 7;
		case Service.Monument:
			return 8;
		case Service.FireDepartment:
			return 9;
		case Service.PublicTransport:
			return 10;
		case Service.Disaster:
			return 11;
		case Service.PlayerIndustry:
			return 12;
		case Service.PlayerEducation:
			return 13;
		case Service.Museums:
			return 14;
		case Service.VarsitySports:
			return 15;
		case Service.Fishing:
			return 16;
		case Service.ServicePoint:
			return 17;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Gathers the 20 private sub-services into 0-19 even though their enum values are scattered,
	/// e.g. CommercialLeisure (18) gives 9 and OfficeFinancial (42) gives 19; public ones and None
	/// give -1.
	/// </summary>
	public static int GetPrivateSubServiceIndex(SubService subService)
	{
		switch (subService)
		{
		case SubService.ResidentialLow:
			return 0;
		case SubService.ResidentialHigh:
			return 1;
		case SubService.CommercialLow:
			return 2;
		case SubService.CommercialHigh:
			return 3;
		case SubService.IndustrialGeneric:
			return 4;
		case SubService.IndustrialForestry:
			return 5;
		case SubService.IndustrialFarming:
			return 6;
		case SubService.IndustrialOil:
			return 7;
		case SubService.IndustrialOre:
			return 8;
		case SubService.CommercialLeisure:
			return 9;
		case SubService.CommercialTourist:
			return 10;
		case SubService.OfficeGeneric:
			return 11;
		case SubService.OfficeHightech:
			return 12;
		case SubService.CommercialEco:
			return 13;
		case SubService.ResidentialLowEco:
			return 14;
		case SubService.ResidentialHighEco:
			return 15;
		case SubService.ResidentialWallToWall:
			return 16;
		case SubService.CommercialWallToWall:
			return 17;
		case SubService.OfficeWallToWall:
			return 18;
		case SubService.OfficeFinancial:
			return 19;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Gathers the 22 public sub-services into 0-21; the order differs from enum order at the end,
	/// with Trolleybus (36) at 19, PoliceDepartmentBank (41) at 20 and Concourse (37) at 21.
	/// </summary>
	public static int GetPublicSubServiceIndex(SubService subService)
	{
		switch (subService)
		{
		case SubService.PublicTransportBus:
			return 0;
		case SubService.PublicTransportMetro:
			return 1;
		case SubService.PublicTransportTrain:
			return 2;
		case SubService.PublicTransportShip:
			return 3;
		case SubService.PublicTransportPlane:
			return 4;
		case SubService.PublicTransportTaxi:
			return 5;
		case SubService.PublicTransportTram:
			return 6;
		case SubService.PublicTransportMonorail:
			return 7;
		case SubService.PublicTransportCableCar:
			return 8;
		case SubService.BeautificationParks:
			return 9;
		case SubService.PublicTransportTours:
			return 10;
		case SubService.PublicTransportPost:
			return 11;
		case SubService.PlayerIndustryForestry:
			return 12;
		case SubService.PlayerIndustryFarming:
			return 13;
		case SubService.PlayerIndustryOil:
			return 14;
		case SubService.PlayerIndustryOre:
			return 15;
		case SubService.PlayerEducationTradeSchool:
			return 16;
		case SubService.PlayerEducationLiberalArts:
			return 17;
		case SubService.PlayerEducationUniversity:
			return 18;
		case SubService.PublicTransportTrolleybus:
			return 19;
		case SubService.PoliceDepartmentBank:
			return 20;
		case SubService.PublicTransportConcourse:
			return 21;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Derives the primary zone from m_service, refined by m_subService only for residential and
	/// commercial; every other service yields Zone.None.
	/// </summary>
	public Zone GetZone()
	{
		switch (m_service)
		{
		case Service.Residential:
			// Only the high and high-eco sub-services give ResidentialHigh; low, low-eco,
			// wall-to-wall and any other residential sub-service fall through to ResidentialLow.
			if (isResidentialHighAny)
				return Zone.ResidentialHigh;
			return Zone.ResidentialLow;
		case Service.Commercial:
			// Only plain CommercialHigh counts here, so leisure, tourist, eco and wall-to-wall
			// commercial items get CommercialLow as primary zone and pick up CommercialHigh from
			// GetSecondaryZone.
			if (isCommercialHighGenegic)
				return Zone.CommercialHigh;
			return Zone.CommercialLow;
		case Service.Industrial:
			return Zone.Industrial;
		case Service.Office:
			return Zone.Office;
		default:
			return Zone.None;
		}
	}

	/// <summary>
	/// Looks only at m_subService and gives the extra zone a sub-service may also use; e.g.
	/// ResidentialWallToWall has primary ResidentialLow from GetZone and secondary ResidentialHigh
	/// here, while plain sub-services return Zone.None.
	/// </summary>
	public Zone GetSecondaryZone()
	{
		switch (m_subService)
		{
		case SubService.CommercialWallToWall:
		case SubService.CommercialLeisure:
		case SubService.CommercialTourist:
		case SubService.CommercialEco:
			return Zone.CommercialHigh;
		case SubService.ResidentialWallToWall:
			return Zone.ResidentialHigh;
		case SubService.OfficeWallToWall:
			return Zone.Office;
		case SubService.OfficeFinancial:
			return Zone.Office;
		default:
			return Zone.None;
		}
	}

	/// <summary>
	/// Tests whether item 1's span [minY1, maxY1] and item 2's span conflict, given their collision
	/// types; swapping the two items gives the same answer because each mixed case has a mirrored
	/// case testing the opposite bound.
	/// </summary>
	public static bool CheckCollisionType(float minY1, float maxY1, float minY2, float maxY2, CollisionType collisionType1, CollisionType collisionType2)
	{
		// Builds a key with type2 in the low four bits and type1 in the next four, e.g.
		// Underground (1) against Terrain (2) gives (1 << 4) | 2 = 18.
		switch ((int)collisionType2 | ((int)collisionType1 << 4))
		{
		// Keys where either side is Undefined, plus Underground-Underground and Elevated-Elevated,
		// use a full interval overlap test: minY1 <= maxY2 and minY2 <= maxY1.
		case 0:
		case 1:
		case 2:
		case 4:
		case 8:
		case 16:
		case 17:
		case 64:
		case 68:
		case 32:
		case 128:
			return minY1 <= maxY2 && minY2 <= maxY1;
		// Item 1 is the lower type here (Underground under Terrain, Elevated or Zoned, or Terrain
		// under Elevated), so only the bottom of item 2 has to reach below the top of item 1.
		// Example: Underground 0..5 against Terrain 3..10 gives key 18, 3 <= 5, so they collide;
		// with maxY1 = 2 they do not.
		case 18:
		case 20:
		case 24:
		case 36:
			return minY2 <= maxY1;
		// Mirror of the previous group with item 1 as the higher type, e.g. Elevated against
		// Underground (65), so only minY1 <= maxY2 is tested.
		case 65:
		case 66:
		case 33:
		case 129:
			return minY1 <= maxY2;
		// All other keys count as a collision regardless of heights, including Terrain-Terrain
		// (34), Terrain-Zoned (40), Elevated-Zoned (72), Zoned against Terrain, Elevated or Zoned,
		// and any key built from values outside the enum.
		default:
			return true;
		}
	}

	/// <summary>
	/// The sub-service properties each compare m_subService and ignore m_service, so they are only
	/// meaningful when the two fields agree.
	/// </summary>
	public bool isResidentialLowGeneric
	{
		get
		{
			return m_subService == SubService.ResidentialLow;
		}
	}

	public bool isResidentialLowEco
	{
		get
		{
			return m_subService == SubService.ResidentialLowEco;
		}
	}

	/// <summary>
	/// Combines the plain and eco low-density sub-services; ResidentialWallToWall is not included.
	/// </summary>
	public bool isResidentialLowAny
	{
		get
		{
			return isResidentialLowGeneric || isResidentialLowEco;
		}
	}

	public bool isResidentialHighGeneric
	{
		get
		{
			return m_subService == SubService.ResidentialHigh;
		}
	}

	public bool isResidentialHighEco
	{
		get
		{
			return m_subService == SubService.ResidentialHighEco;
		}
	}

	/// <summary>
	/// GetZone relies on this to pick ResidentialHigh, so adding a sub-service here changes the
	/// primary zone of those items.
	/// </summary>
	public bool isResidentialHighAny
	{
		get
		{
			return isResidentialHighGeneric || isResidentialHighEco;
		}
	}

	public bool isResidentialWallToWall
	{
		get
		{
			return m_subService == SubService.ResidentialWallToWall;
		}
	}

	public bool isCommercialLowGeneric
	{
		get
		{
			return m_subService == SubService.CommercialLow;
		}
	}

	/// <summary>
	/// Matches only plain CommercialHigh, not leisure, tourist, eco or wall-to-wall; GetZone uses
	/// it to choose CommercialHigh over CommercialLow.
	/// </summary>
	public bool isCommercialHighGenegic
	{
		get
		{
			return m_subService == SubService.CommercialHigh;
		}
	}

	public bool isCommercialLeisure
	{
		get
		{
			return m_subService == SubService.CommercialLeisure;
		}
	}

	public bool isCommercialTourist
	{
		get
		{
			return m_subService == SubService.CommercialTourist;
		}
	}

	public bool isCommercialEco
	{
		get
		{
			return m_subService == SubService.CommercialEco;
		}
	}

	public bool isCommercialWallToWall
	{
		get
		{
			return m_subService == SubService.CommercialWallToWall;
		}
	}

	/// <summary>
	/// Returns true for OfficeGeneric, OfficeWallToWall and OfficeFinancial, so isOfficeGeneric and
	/// isOfficeFinancial are both true for a financial office.
	/// </summary>
	public bool isOfficeGeneric
	{
		get
		{
			return m_subService == SubService.OfficeGeneric || m_subService == SubService.OfficeWallToWall || isOfficeFinancial;
		}
	}

	public bool isOfficeHightech
	{
		get
		{
			return m_subService == SubService.OfficeHightech;
		}
	}

	public bool isOfficeFinancial
	{
		get
		{
			return m_subService == SubService.OfficeFinancial;
		}
	}

	/// <summary>
	/// True for any of the four office sub-services (generic, wall-to-wall, financial, high-tech).
	/// </summary>
	public bool isOfficeAny
	{
		get
		{
			return isOfficeGeneric || isOfficeHightech || isOfficeFinancial;
		}
	}

	public bool isIndustrialGeneric
	{
		get
		{
			return m_subService == SubService.IndustrialGeneric;
		}
	}

	public bool isIndustrialFarming
	{
		get
		{
			return m_subService == SubService.IndustrialFarming;
		}
	}

	public bool isIndustrialForestry
	{
		get
		{
			return m_subService == SubService.IndustrialForestry;
		}
	}

	public bool isIndustrialOil
	{
		get
		{
			return m_subService == SubService.IndustrialOil;
		}
	}

	public bool isIndustrialOre
	{
		get
		{
			return m_subService == SubService.IndustrialOre;
		}
	}

	/// <summary>
	/// Covers only the five zoned industrial sub-services; the PlayerIndustry sub-services are
	/// separate values and return false here.
	/// </summary>
	public bool isIndustrialAny
	{
		get
		{
			return isIndustrialGeneric || isIndustrialFarming || isIndustrialForestry || isIndustrialOil || isIndustrialOre;
		}
	}
}
