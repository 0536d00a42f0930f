/*
 * Holds a fixed set of guide records on one Unity component and hands that component to the guide
 * manager. GuideController is a MonoBehaviour whose public GuideInfo fields each hold one
 * serializable guide record. The GuideMetaData attributes on most fields tag the record with a
 * category and an index, and sometimes with an icon name, a service or a DLC. When Unity wakes the
 * component, Awake passes the whole instance to GuideManager.InitializeProperties, and OnDestroy
 * passes the same instance to DestroyProperties, each call wrapped in a begin/end pair on the main
 * loading profiler. GuideInfo itself is plain data with no behaviour, and its Categories enum is a
 * set of bit flags, so one value can name several categories.
 */
using ColossalFramework;
using System;
using UnityEngine;

/// <summary>
/// As a MonoBehaviour, its public fields are serialized by Unity, and values stored with the
/// component replace the field initializers shown here when it loads. Each GuideInfo field is a
/// separate record, and the class itself never reads any of them; it only passes itself to
/// GuideManager.
/// </summary>
public class GuideController : MonoBehaviour
{
	/// <summary>
	/// 153 is one more than 152, the highest index given in any GuideMetaData attribute below, so
	/// every index shown lies in the range 0 to GUIDE_COUNT - 1; a guide given a higher index would
	/// no longer keep that relation unless this value grows with it.
	/// </summary>
	public const int GUIDE_COUNT = 153;

	/// <summary>
	/// This is the shortest attribute form: a single category flag and an index. Interface is flag
	/// 8, and the four camera guides take indices 0 to 3 in order.
	/// </summary>
	[GuideMetaData(GuideInfo.Categories.Interface, 0)]
	public GuideInfo m_cameraNotZoomed;

	[GuideMetaData(GuideInfo.Categories.Interface, 1)]
	public GuideInfo m_cameraNotMoved;

	[GuideMetaData(GuideInfo.Categories.Interface, 2)]
	public GuideInfo m_cameraNotRotated;

	[GuideMetaData(GuideInfo.Categories.Interface, 3)]
	public GuideInfo m_cameraNotTilted;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 4)]
	public GuideInfo m_buildingAbandoned1;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 5)]
	public GuideInfo m_buildingAbandoned2;

	[GuideMetaData(GuideInfo.Categories.Services, 6)]
	public GuideInfo m_buildingOnFire;

	[GuideMetaData(GuideInfo.Categories.Services, 7)]
	public GuideInfo m_buildingBurned;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 8)]
	public GuideInfo m_buildingLevelUp;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 9)]
	public GuideInfo m_zoningNotUsed1;

	public GuideInfo m_zoningNotUsed2;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 11)]
	public GuideInfo m_zoningDemand;

	public GuideInfo m_serviceNotUsed;

	/// <summary>
	/// Seven attributes sit on one field, which C# only compiles when GuideMetaData allows multiple
	/// use. They give this single GuideInfo seven indices, 12 through 18, each pairing a toolbar
	/// icon name with one ItemClass.Service value; for example, index 13 pairs
	/// ToolbarIconWaterAndSewage with Service.Water. One record is therefore shared by seven
	/// metadata entries rather than one each.
	/// </summary>
	[GuideMetaData(GuideInfo.Categories.Services, 12, "ToolbarIconElectricity", ItemClass.Service.Electricity)]
	[GuideMetaData(GuideInfo.Categories.Services, 13, "ToolbarIconWaterAndSewage", ItemClass.Service.Water)]
	[GuideMetaData(GuideInfo.Categories.Services, 14, "ToolbarIconBeautification", ItemClass.Service.Beautification)]
	[GuideMetaData(GuideInfo.Categories.Services, 15, "ToolbarIconGarbage", ItemClass.Service.Garbage)]
	[GuideMetaData(GuideInfo.Categories.Services, 16, "ToolbarIconHealthcare", ItemClass.Service.HealthCare)]
	[GuideMetaData(GuideInfo.Categories.Services, 17, "ToolbarIconPolice", ItemClass.Service.PoliceDepartment)]
	[GuideMetaData(GuideInfo.Categories.Services, 18, "ToolbarIconEducation", ItemClass.Service.Education)]
	public GuideInfo m_serviceNeeded;

	public GuideInfo m_serviceNeeded2;

	public GuideInfo m_buildingNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 19)]
	public GuideInfo m_outsideNotConnected;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 20)]
	public GuideInfo m_areaNotUnlocked;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 21)]
	public GuideInfo m_buildNextToRoad;

	/// <summary>
	/// This is the three-argument form: an icon name string follows the index, with no service or
	/// DLC.
	/// </summary>
	[GuideMetaData(GuideInfo.Categories.CityPlanning, 22, "InfoIconWater")]
	public GuideInfo m_buildNextToWater;

	[GuideMetaData(GuideInfo.Categories.Services, 23, "SubBarWaterServices")]
	public GuideInfo m_drainPipeMissing;

	[GuideMetaData(GuideInfo.Categories.Services, 24, "SubBarWaterServices")]
	public GuideInfo m_waterPumpMissing;

	[GuideMetaData(GuideInfo.Categories.Interface, 25)]
	public GuideInfo m_speedNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 26)]
	public GuideInfo m_speedNotUsed2;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 27)]
	public GuideInfo m_economyNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 28)]
	public GuideInfo m_loanNeededGuide;

	[GuideMetaData(GuideInfo.Categories.Interface, 29)]
	public GuideInfo m_infoviewNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 30)]
	public GuideInfo m_upgradeExistingRoad;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 31, "ToolbarIconZoning")]
	public GuideInfo m_generalDemand;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 32)]
	public GuideInfo m_notEnoughMoney;

	[GuideMetaData(GuideInfo.Categories.Transport, 33)]
	public GuideInfo m_lineNotFinished;

	[GuideMetaData(GuideInfo.Categories.Transport, 34)]
	public GuideInfo m_shortRoadTraffic;

	[GuideMetaData(GuideInfo.Categories.Interface, 35)]
	public GuideInfo m_milestonesNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 36)]
	public GuideInfo m_roadOptionsNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 37)]
	public GuideInfo m_elevationNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 38)]
	public GuideInfo m_zoneOptionsNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 39)]
	public GuideInfo m_manualUpgrade;

	[GuideMetaData(GuideInfo.Categories.Services, 40, "ToolbarIconHealthcare")]
	public GuideInfo m_deathCareNeeded;

	[GuideMetaData(GuideInfo.Categories.Services, 41)]
	public GuideInfo m_bulldozerNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 42)]
	public GuideInfo m_roadsNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 43, "EmptyIcon")]
	public GuideInfo m_landfillSiteFull;

	[GuideMetaData(GuideInfo.Categories.Services, 44, "EmptyIcon")]
	public GuideInfo m_cemeteryFull;

	[GuideMetaData(GuideInfo.Categories.Services, 45, "StopEmptyingIcon")]
	public GuideInfo m_landfillSiteEmpty;

	[GuideMetaData(GuideInfo.Categories.Services, 46, "StopEmptyingIcon")]
	public GuideInfo m_cemeteryEmpty;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 47)]
	public GuideInfo m_districtsNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 48)]
	public GuideInfo m_policiesNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 49, "InfoIconWindSpeed")]
	public GuideInfo m_windTurbinePlacement;

	[GuideMetaData(GuideInfo.Categories.Transport, 50, "IconCargoShip")]
	public GuideInfo m_harborPlacement;

	[GuideMetaData(GuideInfo.Categories.Transport, 51, "ToolbarIconRoads")]
	public GuideInfo m_onewayRoadPlacement;

	[GuideMetaData(GuideInfo.Categories.Interface, 52)]
	public GuideInfo m_worldInfoNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 53)]
	public GuideInfo m_renameNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 54)]
	public GuideInfo m_zonedBuildingInfo;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 55, "SubBarLandscapingWaterStructures")]
	public GuideInfo m_canalsNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 56, "SubBarLandscapingWaterStructures")]
	public GuideInfo m_quaysNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 57)]
	public GuideInfo m_canalDemolished;

	public GuideInfo m_snowDumpNotUsed;

	/// <summary>
	/// This form passes SteamHelper.DLC.SnowFallDLC as the third argument in place of an icon name.
	/// The next attribute shows the four-argument form, which carries both an icon name and a DLC.
	/// </summary>
	[GuideMetaData(GuideInfo.Categories.Services, 58, SteamHelper.DLC.SnowFallDLC)]
	public GuideInfo m_heatingBuilt;

	[GuideMetaData(GuideInfo.Categories.Services, 59, "SubBarRoadsMaintenance", SteamHelper.DLC.SnowFallDLC)]
	public GuideInfo m_roadMaintenanceBuilt;

	[GuideMetaData(GuideInfo.Categories.Transport, 60, "SubBarPublicTransportTram", SteamHelper.DLC.SnowFallDLC)]
	public GuideInfo m_tramDepotBuilt;

	[GuideMetaData(GuideInfo.Categories.Transport, 61, "ToolbarIconPublicTransport")]
	public GuideInfo m_depotNotConnected;

	public GuideInfo m_heatingNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 62, "InfoIconSnow", SteamHelper.DLC.SnowFallDLC)]
	public GuideInfo m_snowDumpFull;

	[GuideMetaData(GuideInfo.Categories.Services, 63, "SubBarWaterServices", SteamHelper.DLC.SnowFallDLC)]
	public GuideInfo m_upgradeWaterPipes;

	[GuideMetaData(GuideInfo.Categories.Services, 64, "InfoIconGenericFlood")]
	public GuideInfo m_buildingFlooded;

	[GuideMetaData(GuideInfo.Categories.Services, 65, "InfoIconGenericFlood")]
	public GuideInfo m_buildingFlooded2;

	[GuideMetaData(GuideInfo.Categories.Interface, 66)]
	public GuideInfo m_terrainToolNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 67)]
	public GuideInfo m_notEnoughDirt;

	[GuideMetaData(GuideInfo.Categories.Interface, 68)]
	public GuideInfo m_tooMuchDirt;

	[GuideMetaData(GuideInfo.Categories.Interface, 69)]
	public GuideInfo m_teamColorNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 70, "SubBarMonumentFootball")]
	public GuideInfo m_matchPreparing;

	public GuideInfo m_disasterWarning;

	[GuideMetaData(GuideInfo.Categories.Services, 71, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_escapeRoutes;

	[GuideMetaData(GuideInfo.Categories.Services, 72, "InfoIconDisasterDetection", SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_buildingDestroyed;

	[GuideMetaData(GuideInfo.Categories.Services, 73, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_buildingDestroyed2;

	[GuideMetaData(GuideInfo.Categories.Services, 74, "IconDrawEvacuationroute", SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_evacuationNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 75, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_scenarioGoalsNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 76, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_waterOutletOnLand;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 77, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_roadDestroyed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 78, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_roadDestroyed2;

	public GuideInfo m_sheltersNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 80, SteamHelper.DLC.NaturalDisastersDLC)]
	public GuideInfo m_citizensInShelter;

	[GuideMetaData(GuideInfo.Categories.Transport, 81, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_monorailLine;

	[GuideMetaData(GuideInfo.Categories.Transport, 82, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_localOnlyStation;

	[GuideMetaData(GuideInfo.Categories.Transport, 83, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_endOfLineStation;

	[GuideMetaData(GuideInfo.Categories.Transport, 84, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_ferryBusHub;

	[GuideMetaData(GuideInfo.Categories.Interface, 85)]
	public GuideInfo m_roadNames;

	[GuideMetaData(GuideInfo.Categories.Interface, 86)]
	public GuideInfo m_roadNamesOpen;

	[GuideMetaData(GuideInfo.Categories.Transport, 87, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_ferryLine;

	[GuideMetaData(GuideInfo.Categories.Transport, 88, "FeatureFerry", SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_ferryDepot;

	[GuideMetaData(GuideInfo.Categories.Transport, 89, SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_blimpLine;

	[GuideMetaData(GuideInfo.Categories.Transport, 90, "FeatureBlimp", SteamHelper.DLC.InMotionDLC)]
	public GuideInfo m_blimpDepot;

	[GuideMetaData(GuideInfo.Categories.Transport, 91)]
	public GuideInfo m_routeButton;

	[GuideMetaData(GuideInfo.Categories.Transport, 92, "IconJunctionStopSign")]
	public GuideInfo m_yieldLights;

	[GuideMetaData(GuideInfo.Categories.Interface, 93)]
	public GuideInfo m_visualAids;

	[GuideMetaData(GuideInfo.Categories.Services, 94)]
	public GuideInfo m_undergroundBulldozer;

	[GuideMetaData(GuideInfo.Categories.Interface, 95)]
	public GuideInfo m_festivalColorNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 96, "SubBarMonumentConcerts")]
	public GuideInfo m_bandPreparing;

	[GuideMetaData(GuideInfo.Categories.Services, 97, "SubBarMonumentConcerts")]
	public GuideInfo m_bandPopularity;

	[GuideMetaData(GuideInfo.Categories.Services, 98)]
	public GuideInfo m_ticketPricesNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 99, "FeatureParkAreas", SteamHelper.DLC.ParksDLC)]
	public GuideInfo m_parkAreasNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 100, "ToolbarIconBeautification", SteamHelper.DLC.ParksDLC)]
	public GuideInfo m_parkAreaCreated;

	[GuideMetaData(GuideInfo.Categories.Services, 101, "ToolbarIconBeautification", SteamHelper.DLC.ParksDLC)]
	public GuideInfo m_parkGatePlaced;

	[GuideMetaData(GuideInfo.Categories.Services, 102, "ToolbarIconBeautification", SteamHelper.DLC.ParksDLC)]
	public GuideInfo m_parkBuildingInsideParkArea;

	[GuideMetaData(GuideInfo.Categories.Services, 103, "ToolbarIconBeautification", SteamHelper.DLC.ParksDLC)]
	public GuideInfo m_parkBuildingOutsideParkArea;

	[GuideMetaData(GuideInfo.Categories.Services, 104, "SubBarMonumentLandmarks")]
	public GuideInfo m_rocketLaunchSite;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 105, "FeatureIndustryAreas", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_industryAreasNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 106, "ToolbarIconIndustry", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_industryAreaCreated;

	[GuideMetaData(GuideInfo.Categories.Services, 107, "ToolbarIconIndustry", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_mainBuildingPlaced;

	[GuideMetaData(GuideInfo.Categories.Services, 108, "ToolbarIconIndustry", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_extractorPlaced;

	[GuideMetaData(GuideInfo.Categories.Services, 109, "ToolbarIconIndustry", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_industryBuildingOutsideIndustryArea;

	[GuideMetaData(GuideInfo.Categories.Services, 110, SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_warehouseNeeded;

	[GuideMetaData(GuideInfo.Categories.Services, 111, "SubBarIndustryUniqueFactory", SteamHelper.DLC.IndustryDLC)]
	public GuideInfo m_uniqueFactoryNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 112, "SubBarPublicTransportPost")]
	public GuideInfo m_postServiceNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 113, "SubBarRoadsRoadTolls")]
	public GuideInfo m_roadTollsNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 114, "InfoIconLevel")]
	public GuideInfo m_historicalBuilding;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 115, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_campusAreaCreated;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 116, "FeatureCampusAreas", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_campusAreaNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 117, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_academicWorksTabOpened;

	[GuideMetaData(GuideInfo.Categories.Services, 118, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_administrationBuildingPlaced;

	[GuideMetaData(GuideInfo.Categories.Services, 119, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_academicYearMidterm;

	[GuideMetaData(GuideInfo.Categories.Services, 120, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_uniqueFacultyNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 121, "SubBarCampusAreaMuseums", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_museumUnlocked;

	[GuideMetaData(GuideInfo.Categories.Services, 122, "SubBarCampusAreaVarsitySports", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_vsArenaBuilt;

	[GuideMetaData(GuideInfo.Categories.Services, 123, "ToolbarIconEducation", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_academicYearReportClosed;

	[GuideMetaData(GuideInfo.Categories.Services, 124, "ToolbarIconEducation")]
	public GuideInfo m_publicLibraryUnlocked;

	[GuideMetaData(GuideInfo.Categories.Services, 125, "SubBarCampusAreaVarsitySports", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_varsityTabSelected;

	[GuideMetaData(GuideInfo.Categories.Services, 126, "SubBarCampusAreaVarsitySports", SteamHelper.DLC.CampusDLC)]
	public GuideInfo m_vsTrophyEarned;

	[GuideMetaData(GuideInfo.Categories.Transport, 127, "SubBarPublicTransportTrolleybus", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_trolleybusDepotBuilt;

	[GuideMetaData(GuideInfo.Categories.Transport, 128, "SubBarPublicTransportBus", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_intercityBusStationBuilt;

	[GuideMetaData(GuideInfo.Categories.Transport, 129, "SubBarPublicTransportPlane", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_helicopterDepotNotUsed;

	[GuideMetaData(GuideInfo.Categories.Transport, 130, "SubBarPublicTransportPlane", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_helicopterStopBuilt;

	[GuideMetaData(GuideInfo.Categories.Services, 131, "SubBarIndustryFishing", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_fishingHarborNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 132, "SubBarIndustryFishing", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_fishingHarborBuilt;

	[GuideMetaData(GuideInfo.Categories.Services, 133, "SubBarIndustryFishing", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_fishTypes;

	[GuideMetaData(GuideInfo.Categories.Services, 134, "SubBarIndustryFishing", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_fishingPollutionDetected;

	[GuideMetaData(GuideInfo.Categories.Services, 135, "SubBarIndustryFishing", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_fishFactoryMarketBuilt;

	[GuideMetaData(GuideInfo.Categories.Services, 136, "SubBarIndustryGarbage", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_wasteTransferSystemNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 137, "InfoIconWater", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_inlandWaterTreatmentNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 138, "ToolbarIconHealthcare")]
	public GuideInfo m_childCareNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 139, "ToolbarIconHealthcare")]
	public GuideInfo m_elderCareNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 140, "EmptyIcon", SteamHelper.DLC.UrbanDLC)]
	public GuideInfo m_wasteTransferFacilityFull;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 141, "ToolbarIconPublicTransport", SteamHelper.DLC.AirportDLC)]
	public GuideInfo m_airportAreaCreated;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 142, "FeatureAirportAreas", SteamHelper.DLC.AirportDLC)]
	public GuideInfo m_airportAreaNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 143, "ToolbarIconBeautification", SteamHelper.DLC.PlazasAndPromenadesDLC)]
	public GuideInfo m_pedestrianAreaCreated;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 144, "FeaturePedestrianZones", SteamHelper.DLC.PlazasAndPromenadesDLC)]
	public GuideInfo m_pedestrianAreaNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 145, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_stockExchangeNotUsed;

	[GuideMetaData(GuideInfo.Categories.CityPlanning, 146, "SubBarPoliceBank", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_bankNotUsed;

	[GuideMetaData(GuideInfo.Categories.Services, 147, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_stockExchangePlaced;

	[GuideMetaData(GuideInfo.Categories.Services, 148, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_internationalTradeBuildingNotUsed;

	[GuideMetaData(GuideInfo.Categories.Interface, 149, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_investmentsPanelOpened;

	/// <summary>
	/// Categories.All is 0xF, the four single flags 1, 2, 4 and 8 combined, so this entry and
	/// m_investmentSold carry every category bit at once; every other attribute in the class passes
	/// exactly one flag.
	/// </summary>
	[GuideMetaData(GuideInfo.Categories.All, 150, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_investmentBought;

	[GuideMetaData(GuideInfo.Categories.All, 151, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_investmentSold;

	[GuideMetaData(GuideInfo.Categories.Services, 152, "SubBarMonumentPudding", SteamHelper.DLC.FinancialDistrictsDLC)]
	public GuideInfo m_stockExchangeNotUpgraded;

	/// <summary>
	/// Unlike the guide records, these two floats carry no attribute. Their initializers, 60 and
	/// 30, apply only when no serialized value is stored for the component, and nothing in this
	/// class reads either value.
	/// </summary>
	public float m_tutorialHideTimeout = 60f;

	public float m_tutorialNextTimeout = 30f;

	/// <summary>
	/// Unity calls Awake once per component instance, before Start. The three steps keep a fixed
	/// order: the profiler section opens, GuideManager receives this instance, then the section
	/// closes, so the time spent in InitializeProperties is what the GuideController label covers.
	/// </summary>
	private void Awake()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("GuideController");
		// Passing the component itself gives GuideManager one reference through which every public
		// field above, including the two timeouts, can be reached. Unity has already loaded the
		// serialized field values by the time Awake runs, so the manager sees the stored records
		// rather than the defaults.
		Singleton<GuideManager>.instance.InitializeProperties(this);
		// This EndLoading is the counterpart of the BeginLoading call two lines above. It must
		// stay after InitializeProperties for the measured section to include that call.
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
	}

	/// <summary>
	/// Unity calls OnDestroy when the component or its GameObject is destroyed, including when its
	/// scene unloads. It mirrors Awake step for step, reusing the same GuideController profiler
	/// label.
	/// </summary>
	private void OnDestroy()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("GuideController");
		// This hands DestroyProperties the same instance that InitializeProperties received, so
		// the manager sees one reference in both calls.
		Singleton<GuideManager>.instance.DestroyProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
	}
}

/// <summary>
/// [Serializable] lets Unity store each GuideInfo inline within the GuideController field that
/// holds it. Every record's name, icon, tag, delays, count and option flag are therefore kept as
/// data on the component; nothing in this file assigns them.
/// </summary>
[Serializable]
public class GuideInfo
{
	/// <summary>
	/// The three kinds of delay are numbered 0, 1 and 2 by declaration order. Unity serializes the
	/// enum as that integer, so reordering or inserting members would change the meaning of records
	/// already stored.
	/// </summary>
	public enum Delay
	{
		GameWeeks,
		RealSeconds,
		OccurrenceCount
	}

	/// <summary>
	/// These are bit flags stored in a byte. Each single category is its own power of two, so
	/// values combine with | and are tested with &amp;; for example, CityPlanning | Transport is 6,
	/// and 6 &amp; Transport is non-zero. None is 0, the value with no bit set.
	/// </summary>
	[Flags]
	public enum Categories : byte
	{
		None = 0,
		Services = 1,
		CityPlanning = 2,
		Transport = 4,
		Interface = 8,
		/// <summary>
		/// 0xF is 15, the sum 1 + 2 + 4 + 8, so All equals the four categories ORed together. A
		/// fifth category would need the next bit, 16, and All would not include it unless its
		/// value were widened too.
		/// </summary>
		All = 0xF
	}

	/// <summary>
	/// m_name, m_icon and m_tag are free-form strings. Nothing here checks them against the icon
	/// names passed to GuideMetaData, so the two can differ.
	/// </summary>
	public string m_name;

	public string m_icon;

	public string m_tag;

	/// <summary>
	/// This selects which Delay member applies to the record. As an enum, it defaults to GameWeeks,
	/// value 0, when nothing else is stored.
	/// </summary>
	public Delay m_delayType;

	/// <summary>
	/// m_displayDelay, m_repeatDelay and m_maxDisplayCount are plain ints. Nothing in this class
	/// bounds them, so zero or negative values are not rejected here.
	/// </summary>
	public int m_displayDelay;

	public int m_repeatDelay;

	public int m_maxDisplayCount;

	/// <summary>
	/// This is a per-record flag that defaults to false. This class only stores it and reads it
	/// nowhere.
	/// </summary>
	public bool m_overrideOptions;
}
