/*
 * Stores buildings and their spatial indexes, and handles building setup, teardown, info-view
 * colouring and rendering. Awake allocates a fixed-size building array, two grids of linked chains
 * and the per-category lists, and hooks relay creation and release to the level loading events.
 * InitializeProperties and DestroyProperties bracket a properties asset: they set up and release
 * the effects and the highlight material, and subscribe and unsubscribe RefreshUnlocks on
 * milestone updates. When a frame is drawn, BeginRenderingImpl binds the LOD atlases to the
 * building layer material, and EndRenderingImpl walks the grid chains of each rendered group and
 * then flushes LOD batches per prefab. UpdateColorMap repaints the pending id range held in two
 * shared fields and resets that range under a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using UnityEngine;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
	/// <summary>
	/// World units per cell of m_buildingGrid, so the 270-cell grid spans 270 × 64 = 17280 units on
	/// each axis.
	/// </summary>
	public const float BUILDINGGRID_CELL_SIZE = 64f;
	/// <summary>
	/// Cells per side of m_buildingGrid. EndRenderingImpl divides this by 45 render groups per
	/// side, so each group covers 6 × 6 cells.
	/// </summary>
	public const int BUILDINGGRID_RESOLUTION = 270;
	/// <summary>
	/// Size of m_buildings. It also caps grid chain walks in EndRenderingImpl, so a list that loops
	/// on itself is reported instead of hanging the render.
	/// </summary>
	public const int MAX_BUILDING_COUNT = 49152;
	public const int MAX_OUTSIDE_CONNECTIONS = 4;
	public const int MAX_MAP_BUILDINGS = 8192;
	public const int MAX_ASSET_BUILDINGS = 1024;

	public int m_buildingCount;
	public int m_infoCount;
	public bool m_abandonmentDisabled;
	public bool m_firesDisabled;

	[NonSerialized]
	public Array16<Building> m_buildings;
	[NonSerialized]
	public ulong[] m_updatedBuildings;
	[NonSerialized]
	public bool m_buildingsUpdated;
	[NonSerialized]
	public ushort[] m_buildingGrid;
	[NonSerialized]
	public ushort[] m_buildingGrid2;
	[NonSerialized]
	public MaterialPropertyBlock m_materialBlock;
	[NonSerialized]
	public int ID_BuildingState;
	[NonSerialized]
	public int ID_ObjectIndex;
	[NonSerialized]
	public int ID_Color;
	[NonSerialized]
	public int ID_BuildingSize;
	[NonSerialized]
	public int ID_MainTex;
	[NonSerialized]
	public int ID_XYSMap;
	[NonSerialized]
	public int ID_ACIMap;
	[NonSerialized]
	public int ID_BuildingLocations;
	[NonSerialized]
	public int ID_BuildingStates;
	[NonSerialized]
	public int ID_ObjectIndices;
	[NonSerialized]
	public int ID_BuildingColors;
	[NonSerialized]
	public int ID_HeightMap;
	[NonSerialized]
	public int ID_HeightMapping;
	[NonSerialized]
	public int ID_SurfaceMapping;
	[NonSerialized]
	public int ID_WaterHeightMap;
	[NonSerialized]
	public int ID_WaterHeightMapping;
	[NonSerialized]
	public int ID_WaterSurfaceMapping;
	[NonSerialized]
	public int ID_Speed;
	[NonSerialized]
	public int ID_State;
	[NonSerialized]
	public AudioGroup m_audioGroup;
	[NonSerialized]
	public BuildingCommonCollection m_common;

	[NonSerialized]
	[GuideMetaData(4)]
	public BuildingInstanceGuide m_buildingAbandoned1;
	[NonSerialized]
	[GuideMetaData(5)]
	public BuildingInstanceGuide m_buildingAbandoned2;
	[NonSerialized]
	[GuideMetaData(6)]
	public BuildingOnFireGuide m_buildingOnFire;
	[NonSerialized]
	[GuideMetaData(7)]
	public BuildingInstanceGuide m_buildingBurned;
	[NonSerialized]
	[GuideMetaData(8)]
	public BuildingInstanceGuide m_buildingLevelUp;
	[NonSerialized]
	[GuideMetaData(21)]
	public GenericGuide m_buildNextToRoad;
	[NonSerialized]
	[GuideMetaData(22)]
	public GenericGuide m_buildNextToWater;
	[NonSerialized]
	[GuideMetaData(43)]
	public BuildingInstanceGuide m_landfillSiteFull;
	[NonSerialized]
	[GuideMetaData(44)]
	public BuildingInstanceGuide m_cemeteryFull;
	[NonSerialized]
	[GuideMetaData(45)]
	public BuildingInstanceGuide m_landfillSiteEmpty;
	[NonSerialized]
	[GuideMetaData(46)]
	public BuildingInstanceGuide m_cemeteryEmpty;
	[NonSerialized]
	[GuideMetaData(49)]
	public GenericGuide m_windTurbinePlacement;
	[NonSerialized]
	[GuideMetaData(50)]
	public GenericGuide m_harborPlacement;
	[NonSerialized]
	[GuideMetaData(58)]
	public GenericGuide m_heatingPlacement;
	[NonSerialized]
	[GuideMetaData(59)]
	public GenericGuide m_roadMaintenancePlacement;
	[NonSerialized]
	[GuideMetaData(60)]
	public GenericGuide m_tramDepotPlacement;
	[NonSerialized]
	[GuideMetaData(61)]
	public BuildingInstanceGuide m_depotNotConnected;
	[NonSerialized]
	[GuideMetaData(62)]
	public BuildingInstanceGuide m_snowDumpFull;
	[NonSerialized]
	[GuideMetaData(64)]
	public BuildingInstanceGuide m_buildingFlooded;
	[NonSerialized]
	[GuideMetaData(65)]
	public BuildingInstanceGuide m_buildingFlooded2;
	[NonSerialized]
	[GuideMetaData(71)]
	public BuildingInstanceGuide m_escapeRoutes;
	[NonSerialized]
	[GuideMetaData(72)]
	public BuildingInstanceGuide m_buildingDestroyed;
	[NonSerialized]
	[GuideMetaData(73)]
	public BuildingInstanceGuide m_buildingDestroyed2;
	[NonSerialized]
	[GuideMetaData(76)]
	public BuildingInstanceGuide m_waterOutletOnLand;
	[NonSerialized]
	[GuideMetaData(74)]
	public GenericGuide m_evacuationNotUsed;
	[NonSerialized]
	[GuideMetaData(80)]
	public BuildingInstanceGuide m_citizensInShelter;
	[NonSerialized]
	[GuideMetaData(101)]
	public BuildingInstanceGuide m_parkGatePlaced;
	[NonSerialized]
	[GuideMetaData(102)]
	public BuildingInstanceGuide m_parkBuildingInsideParkArea;
	[NonSerialized]
	[GuideMetaData(103)]
	public BuildingInstanceGuide m_parkBuildingOutsideParkArea;
	[NonSerialized]
	[GuideMetaData(104)]
	public BuildingInstanceGuide m_rocketLaunchSite;
	[NonSerialized]
	[GuideMetaData(107)]
	public GenericGuide m_mainBuildingPlaced;
	[NonSerialized]
	[GuideMetaData(108)]
	public GenericGuide m_extractorPlaced;
	[NonSerialized]
	[GuideMetaData(109)]
	public BuildingInstanceGuide m_industryBuildingOutsideIndustryArea;
	[NonSerialized]
	[GuideMetaData(111)]
	public BuildingTypeGuide m_uniqueFactoryNotUsed;
	[NonSerialized]
	[GuideMetaData(110)]
	public BuildingInstanceGuide m_warehouseNeeded;
	[NonSerialized]
	[GuideMetaData(112)]
	public BuildingTypeGuide m_postServiceNotUsed;
	[NonSerialized]
	[GuideMetaData(113)]
	public BuildingTypeGuide m_roadTollsNotUsed;
	[NonSerialized]
	[GuideMetaData(114)]
	public BuildingInstanceGuide m_historicalBuilding;
	[NonSerialized]
	[GuideMetaData(118)]
	public BuildingInstanceGuide m_administrationBuildingPlaced;
	[NonSerialized]
	[GuideMetaData(120)]
	public BuildingTypeGuide m_uniqueFacultyNotUsed;
	[NonSerialized]
	[GuideMetaData(122)]
	public BuildingInstanceGuide m_vsArenaBuilt;
	[NonSerialized]
	[GuideMetaData(124)]
	public GenericGuide m_publicLibraryUnlocked;
	[NonSerialized]
	[GuideMetaData(127)]
	public BuildingInstanceGuide m_trolleybusDepotBuilt;
	[NonSerialized]
	[GuideMetaData(128)]
	public BuildingInstanceGuide m_intercityBusStationBuilt;
	[NonSerialized]
	[GuideMetaData(129)]
	public BuildingTypeGuide m_helicopterDepotNotUsed;
	[NonSerialized]
	[GuideMetaData(130)]
	public BuildingInstanceGuide m_helicopterStopBuilt;
	[NonSerialized]
	[GuideMetaData(131)]
	public BuildingTypeGuide m_fishingHarborNotUsed;
	[NonSerialized]
	[GuideMetaData(132)]
	public BuildingTypeGuide m_fishingHarborBuilt;
	[NonSerialized]
	[GuideMetaData(133)]
	public BuildingTypeGuide m_fishTypes;
	[NonSerialized]
	[GuideMetaData(134)]
	public BuildingInstanceGuide m_fishingPollutionDetected;
	[NonSerialized]
	[GuideMetaData(135)]
	public BuildingInstanceGuide m_fishFactoryMarketBuilt;
	[NonSerialized]
	[GuideMetaData(136)]
	public BuildingTypeGuide m_wasteTransferSystemNotUsed;
	[NonSerialized]
	[GuideMetaData(137)]
	public BuildingTypeGuide m_inlandWaterTreatmentNotUsed;
	[NonSerialized]
	[GuideMetaData(138)]
	public BuildingTypeGuide m_childCareNotUsed;
	[NonSerialized]
	[GuideMetaData(139)]
	public BuildingTypeGuide m_elderCareNotUsed;
	[NonSerialized]
	[GuideMetaData(140)]
	public BuildingInstanceGuide m_wasteTransferFacilityFull;
	[GuideMetaData(145)]
	public BuildingTypeGuide m_stockExchangeNotUsed;
	[GuideMetaData(146)]
	public BuildingTypeGuide m_bankNotUsed;
	[GuideMetaData(147)]
	public GenericGuide m_stockExchangePlaced;
	[GuideMetaData(148)]
	public BuildingTypeGuide m_internationalTradeBuildingNotUsed;
	[GuideMetaData(152)]
	public BuildingInstanceGuide m_stockExchangeNotUpgraded;

	[NonSerialized]
	public Notification.ProblemStruct m_lastBuildingProblems;
	[NonSerialized]
	public Notification.ProblemStruct m_currentBuildingProblems;
	[NonSerialized]
	public MonumentAI.EffectData[] m_tempMonumentEffect;
	[NonSerialized]
	public MonumentAI.EffectData[] m_finalMonumentEffect;
	[NonSerialized]
	public UniqueFacultyAI.BonusData[] m_tempFacultyBonus;
	[NonSerialized]
	public UniqueFacultyAI.BonusData[] m_finalFacultyBonus;
	[NonSerialized]
	public CityNameGroups.Environment m_cityNameGroups;
	[NonSerialized]
	public LevelUpWrapper m_LevelUpWrapper;
	[NonSerialized]
	public BuildingWrapper m_BuildingWrapper;

	/// <summary>
	/// The three LOD atlases are bound to the building layer material in BeginRenderingImpl. Both
	/// OnDestroy and DestroyProperties destroy them and set them to null, so whichever runs second
	/// skips them.
	/// </summary>
	public Texture2D m_lodRgbAtlas;
	public Texture2D m_lodXysAtlas;
	public Texture2D m_lodAciAtlas;

	/// <summary>
	/// 4480 slots, allocated in Awake without creating the lists, so each entry stays null until it
	/// is filled.
	/// </summary>
	private FastList<ushort>[] m_areaBuildings;
	/// <summary>
	/// Null until InitializeStyleArray runs; that call replaces every existing per-style
	/// dictionary.
	/// </summary>
	private Dictionary<int, FastList<ushort>>[] m_styleBuildings;
	private Dictionary<ItemClass.SubService, FastList<ushort>> m_depots;
	private Dictionary<ushort, string> m_serviceBuildingVehicleSelection;
	private Dictionary<ushort, int> m_serviceBuildingVehicleSelectionIndices;
	private FastList<ushort>[] m_serviceBuildings;
	private FastList<ushort> m_outsideConnections;
	private HashSet<ushort> m_roadCheckNeeded;
	private FastList<ushort> m_terrainHeightUpdateNeeded;
	private Mesh m_highlightMesh;
	private Mesh m_highlightMesh2;
	private Material m_highlightMaterial;
	private int m_buildingLayer;
	/// <summary>
	/// Inclusive range of building ids whose colour still has to be drawn into the colour map. An
	/// empty range is min 49152 and max -1. The range is read and reset only while
	/// m_colorUpdateLock is held.
	/// </summary>
	private int m_colorUpdateMin;
	private int m_colorUpdateMax;
	private object m_colorUpdateLock;
	private bool m_buildingsRefreshed;
	private bool m_updatingNotifications;

	public event BuildingCreatedHandler EventBuildingCreated;
	public event BuildingRelocatedHandler EventBuildingRelocated;
	public event BuildingReleasedHandler EventBuildingReleased;

	/// <summary>
	/// Packs the class and footprint into one integer, digit by digit: level takes 5 slots, width
	/// and length take 4 each (values 1 to 4), and a final binary digit follows. Keys stay distinct
	/// only within those ranges. Private sub-services are offset by 8 so they never share a base
	/// with plain private services. Example: base 2 with level 1 gives 51. Width 3 and length 2
	/// then give 51*4+2 = 206, 206*4+1 = 825, 825*2 + mode. With CornerRight the two sizes are
	/// swapped and the last digit is forced to 1: 51*4+1 = 205, 205*4+2 = 822, 822*2+1 = 1645.
	/// </summary>
	private static int GetAreaIndex(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, int width, int length, BuildingInfo.ZoningMode zoningMode)
	{
		int num = ItemClass.GetPrivateSubServiceIndex(subService);
		int num2;
		if (num != -1)
		{
			// GetPrivateSubServiceIndex returns -1 when the sub-service has no private index; in
			// that case the service index is used instead.
			num2 = 8 + num;
		}
		else
		{
			num2 = ItemClass.GetPrivateServiceIndex(service);
		}
		num2 = num2 * 5 + (int)level;
		if (zoningMode == BuildingInfo.ZoningMode.CornerRight)
		{
			// CornerRight puts length before width, so its key differs from a non-corner building
			// of the same size.
			num2 = num2 * 4 + length - 1;
			num2 = num2 * 4 + width - 1;
			num2 = num2 * 2 + 1;
		}
		else
		{
			num2 = num2 * 4 + width - 1;
			num2 = num2 * 4 + length - 1;
			num2 = num2 * 2 + (int)zoningMode;
		}
		return num2;
	}

	/// <summary>
	/// Allocates every fixed-size buffer before any level data arrives. The relay wrappers are
	/// built and dropped later by the loading events hooked here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_buildings = new Array16<Building>(49152u);
		// 768 ulongs give 768 × 64 = 49152 bits, the same count as MAX_BUILDING_COUNT.
		m_updatedBuildings = new ulong[768];
		m_buildingGrid = new ushort[BUILDINGGRID_RESOLUTION * BUILDINGGRID_RESOLUTION];
		m_buildingGrid2 = new ushort[2025];
		m_areaBuildings = new FastList<ushort>[4480];
		m_depots = new Dictionary<ItemClass.SubService, FastList<ushort>>();
		m_serviceBuildingVehicleSelection = new Dictionary<ushort, string>();
		m_serviceBuildingVehicleSelectionIndices = new Dictionary<ushort, int>();
		// Unlike m_areaBuildings, all 18 service lists are created up front, so code that reads
		// them never finds a null entry.
		m_serviceBuildings = new FastList<ushort>[18];
		for (int i = 0; i < 18; i++)
		{
			m_serviceBuildings[i] = new FastList<ushort>();
		}
		m_outsideConnections = new FastList<ushort>();
		m_roadCheckNeeded = new HashSet<ushort>();
		m_terrainHeightUpdateNeeded = new FastList<ushort>();
		m_materialBlock = new MaterialPropertyBlock();
		ID_BuildingState = Shader.PropertyToID("_BuildingState");
		ID_ObjectIndex = Shader.PropertyToID("_ObjectIndex");
		ID_Color = Shader.PropertyToID("_Color");
		ID_BuildingSize = Shader.PropertyToID("_BuildingSize");
		ID_MainTex = Shader.PropertyToID("_MainTex");
		ID_XYSMap = Shader.PropertyToID("_XYSMap");
		ID_ACIMap = Shader.PropertyToID("_ACIMap");
		ID_HeightMap = Shader.PropertyToID("_HeightMap");
		ID_HeightMapping = Shader.PropertyToID("_HeightMapping");
		ID_SurfaceMapping = Shader.PropertyToID("_SurfaceMapping");
		ID_WaterHeightMap = Shader.PropertyToID("_WaterHeightMap");
		ID_WaterHeightMapping = Shader.PropertyToID("_WaterHeightMapping");
		ID_WaterSurfaceMapping = Shader.PropertyToID("_WaterSurfaceMapping");
		ID_Speed = Animator.StringToHash("Speed");
		ID_State = Animator.StringToHash("State");
		ID_BuildingLocations = Shader.PropertyToID("_BuildingLocations");
		ID_BuildingStates = Shader.PropertyToID("_BuildingStates");
		ID_ObjectIndices = Shader.PropertyToID("_ObjectIndices");
		ID_BuildingColors = Shader.PropertyToID("_BuildingColors");
		m_buildingLayer = LayerMask.NameToLayer("Buildings");
		m_audioGroup = new AudioGroup(3, new SavedFloat(Settings.effectAudioVolume, Settings.gameSettingsFile, DefaultSettings.effectAudioVolume, true));
		m_colorUpdateLock = new object();
		// Min and max both start at 0, so the first UpdateColorMap call paints building 0 and sets
		// the reserved pixel at (0,0).
		m_colorUpdateMin = 0;
		m_colorUpdateMax = 0;
		m_tempMonumentEffect = new MonumentAI.EffectData[16];
		m_finalMonumentEffect = new MonumentAI.EffectData[16];
		m_tempFacultyBonus = new UniqueFacultyAI.BonusData[16];
		m_finalFacultyBonus = new UniqueFacultyAI.BonusData[16];
		Singleton<LoadingManager>.instance.m_metaDataReady += CreateRelay;
		Singleton<LoadingManager>.instance.m_levelUnloaded += ReleaseRelay;
		// One item is created and its id discarded straight away. Grid chains treat id 0 as their
		// end marker, so id 0 must never stand for a real building.
		m_buildings.CreateItem(out _);
	}

	/// <summary>
	/// Unity object cleanup for the meshes and atlases this manager owns. It then releases the
	/// relay wrappers in case the level-unloaded event never fired.
	/// </summary>
	private void OnDestroy()
	{
		if (m_highlightMesh != null)
		{
			UnityEngine.Object.Destroy(m_highlightMesh);
			m_highlightMesh = null;
		}
		if (m_highlightMesh2 != null)
		{
			UnityEngine.Object.Destroy(m_highlightMesh2);
			m_highlightMesh2 = null;
		}
		if (m_lodRgbAtlas != null)
		{
			UnityEngine.Object.Destroy(m_lodRgbAtlas);
			m_lodRgbAtlas = null;
		}
		if (m_lodXysAtlas != null)
		{
			UnityEngine.Object.Destroy(m_lodXysAtlas);
			m_lodXysAtlas = null;
		}
		if (m_lodAciAtlas != null)
		{
			UnityEngine.Object.Destroy(m_lodAciAtlas);
			m_lodAciAtlas = null;
		}
		ReleaseRelay();
	}

	/// <summary>
	/// Builds one dictionary per style with room for 64 keys. This must run before any per-style
	/// list is used, because Awake leaves the array null.
	/// </summary>
	public void InitializeStyleArray(int styleCount)
	{
		m_styleBuildings = new Dictionary<int, FastList<ushort>>[styleCount];
		for (int i = 0; i < styleCount; i++)
		{
			m_styleBuildings[i] = new Dictionary<int, FastList<ushort>>(64);
		}
	}

	/// <summary>
	/// Called when metadata is ready. The null checks make repeated loads keep their existing
	/// wrappers instead of creating duplicates.
	/// </summary>
	private void CreateRelay()
	{
		if (m_LevelUpWrapper == null)
		{
			m_LevelUpWrapper = new LevelUpWrapper(this);
		}
		if (m_BuildingWrapper == null)
		{
			m_BuildingWrapper = new BuildingWrapper(this);
		}
	}

	/// <summary>
	/// Runs on level unload and in OnDestroy. Each wrapper is released once and then set to null,
	/// so a second call does nothing.
	/// </summary>
	private void ReleaseRelay()
	{
		if (m_LevelUpWrapper != null)
		{
			m_LevelUpWrapper.Release();
			m_LevelUpWrapper = null;
		}
		if (m_BuildingWrapper != null)
		{
			m_BuildingWrapper.Release();
			m_BuildingWrapper = null;
		}
	}

	/// <summary>
	/// Each configured effect is set up here, and DestroyProperties releases the same set.
	/// </summary>
	public override void InitializeProperties(BuildingProperties properties)
	{
		base.InitializeProperties(properties);
		if (m_properties.m_placementEffect != null)
		{
			m_properties.m_placementEffect.InitializeEffect();
		}
		if (m_properties.m_bulldozeEffect != null)
		{
			m_properties.m_bulldozeEffect.InitializeEffect();
		}
		if (m_properties.m_levelupEffect != null)
		{
			m_properties.m_levelupEffect.InitializeEffect();
		}
		if (m_properties.m_fireEffect != null)
		{
			m_properties.m_fireEffect.InitializeEffect();
		}
		if (m_properties.m_collapseEffect != null)
		{
			m_properties.m_collapseEffect.InitializeEffect();
		}
		if (m_properties.m_collapseFloodedEffect != null)
		{
			m_properties.m_collapseFloodedEffect.InitializeEffect();
		}
		if (m_properties.m_highlightMaterial != null)
		{
			// The asset material is copied, so later changes to the highlight material do not
			// touch the shared asset. DestroyProperties destroys this copy.
			m_highlightMaterial = new Material(m_properties.m_highlightMaterial);
		}
		// The highlight meshes are built only once, so reloading properties keeps the existing
		// meshes.
		if (m_highlightMesh == null)
		{
			CreateHighlightMesh();
		}
		if (m_highlightMesh2 == null)
		{
			CreateHighlightMeshCircular();
		}
		m_cityNameGroups = properties.m_cityNameGroups.FindGroup(Singleton<SimulationManager>.instance.m_metaData.m_environment);
		// This subscription is removed in DestroyProperties. Without that removal, a reloaded
		// properties asset would run RefreshUnlocks twice per milestone update.
		Singleton<UnlockManager>.instance.m_milestonesUpdated += RefreshUnlocks;
	}

	public override void DestroyProperties(BuildingProperties properties)
	{
		// Teardown happens only for the properties currently in use. A call with any other
		// instance goes straight to the base class.
		if (m_properties == properties)
		{
			if (m_audioGroup != null)
			{
				m_audioGroup.Reset();
			}
			if (m_properties.m_placementEffect != null)
			{
				m_properties.m_placementEffect.ReleaseEffect();
			}
			if (m_properties.m_bulldozeEffect != null)
			{
				m_properties.m_bulldozeEffect.ReleaseEffect();
			}
			if (m_properties.m_levelupEffect != null)
			{
				m_properties.m_levelupEffect.ReleaseEffect();
			}
			if (m_properties.m_fireEffect != null)
			{
				m_properties.m_fireEffect.ReleaseEffect();
			}
			if (m_properties.m_collapseEffect != null)
			{
				m_properties.m_collapseEffect.ReleaseEffect();
			}
			if (m_properties.m_collapseFloodedEffect != null)
			{
				m_properties.m_collapseFloodedEffect.ReleaseEffect();
			}
			if (m_highlightMaterial != null)
			{
				UnityEngine.Object.Destroy(m_highlightMaterial);
				m_highlightMaterial = null;
			}
			if (m_lodRgbAtlas != null)
			{
				UnityEngine.Object.Destroy(m_lodRgbAtlas);
				m_lodRgbAtlas = null;
			}
			if (m_lodXysAtlas != null)
			{
				UnityEngine.Object.Destroy(m_lodXysAtlas);
				m_lodXysAtlas = null;
			}
			if (m_lodAciAtlas != null)
			{
				UnityEngine.Object.Destroy(m_lodAciAtlas);
				m_lodAciAtlas = null;
			}
			m_cityNameGroups = null;
			Singleton<UnlockManager>.instance.m_milestonesUpdated -= RefreshUnlocks;
		}
		base.DestroyProperties(properties);
	}

	/// <summary>
	/// Only runs in game mode. Each loaded prefab that has an unlock setting and is still locked is
	/// unlocked if its milestone has been reached. The flag stays true only if no such prefab stays
	/// locked afterwards. When it is true, and achievements are not disabled in the metadata, the
	/// achievement is granted.
	/// </summary>
	private void RefreshUnlocks()
	{
		ToolController properties = Singleton<ToolManager>.instance.m_properties;
		if (!(properties != null) || (properties.m_mode & ItemClass.Availability.Game) == ItemClass.Availability.None)
		{
			return;
		}
		bool flag = true;
		int num = PrefabCollection<BuildingInfo>.LoadedCount();
		for (int i = 0; i < num; i++)
		{
			BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
			if ((object)loaded == null)
			{
				continue;
			}
			SavedBool unlocked = loaded.m_unlocked;
			// Prefabs without an unlock setting, and prefabs already unlocked, leave the flag
			// unchanged.
			if ((SavedValue)unlocked != (SavedValue)null && !unlocked.value)
			{
				if (Singleton<UnlockManager>.instance.Unlocked(loaded.GetUnlockMilestone()))
				{
					unlocked.value = true;
					loaded.m_alreadyUnlocked = true;
				}
				else
				{
					flag = false;
				}
			}
		}
		if (flag && Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True)
		{
			SteamHelper.UnlockAchievement("IWantItAll");
		}
	}

	/// <summary>
	/// Returns true only when it painted something. It returns false when the pending range is
	/// empty (max &lt; min) or when the coverage manager is still busy. In that second case the
	/// range is left as it was, so a later call paints it.
	/// </summary>
	public bool UpdateColorMap(Texture2D colorMap)
	{
		if (m_colorUpdateMax >= m_colorUpdateMin)
		{
			if (Singleton<CoverageManager>.instance.WaitingForIt())
			{
				return false;
			}
			// Retries with the simulation timeout until the lock is taken. The shared min and max
			// are then copied and reset to empty in one step.
			while (!Monitor.TryEnter(m_colorUpdateLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
			{
			}
			int num;
			int num2;
			try
			{
				num = m_colorUpdateMin;
				num2 = m_colorUpdateMax;
				m_colorUpdateMin = 49152;
				m_colorUpdateMax = -1;
			}
			finally
			{
				Monitor.Exit(m_colorUpdateLock);
			}
			InfoManager.InfoMode currentMode = Singleton<InfoManager>.instance.CurrentMode;
			InfoManager.SubInfoMode currentSubMode = Singleton<InfoManager>.instance.CurrentSubMode;
			// Ids with no flags are unused slots and are skipped. Each used building gets its
			// colour from its own AI for the current info mode and submode.
			for (int i = num; i <= num2; i++)
			{
				if (m_buildings.m_buffer[i].m_flags != 0)
				{
					RenderManager.GetColorLocation((uint)i, out int x, out int y);
					BuildingInfo info = m_buildings.m_buffer[i].Info;
					Color color = info.m_buildingAI.GetColor((ushort)i, ref m_buildings.m_buffer[i], currentMode, currentSubMode);
					colorMap.SetPixel(x, y, color);
				}
			}
			// Pixel (0,0) sits at the colour location of the reserved id 0. It is reset only when
			// the drained range starts at 0: neutral colour in an info view, white in the normal
			// view.
			if (num == 0)
			{
				if (currentMode != 0)
				{
					colorMap.SetPixel(0, 0, Singleton<InfoManager>.instance.m_properties.m_neutralColor);
				}
				else
				{
					colorMap.SetPixel(0, 0, Color.white);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only texture slots that the layer shader declares are assigned, so materials without LOD
	/// atlas inputs are left alone.
	/// </summary>
	protected override void BeginRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		Material material = Singleton<RenderManager>.instance.m_groupLayerMaterials[m_buildingLayer];
		if (material != null)
		{
			if (material.HasProperty(ID_MainTex))
			{
				material.SetTexture(ID_MainTex, m_lodRgbAtlas);
			}
			if (material.HasProperty(ID_XYSMap))
			{
				material.SetTexture(ID_XYSMap, m_lodXysAtlas);
			}
			if (material.HasProperty(ID_ACIMap))
			{
				material.SetTexture(ID_ACIMap, m_lodAciAtlas);
			}
		}
	}

	/// <summary>
	/// Draws the building instances of each rendered group and then flushes LOD batches. Instances
	/// must be drawn first, because RenderInstance is what fills the batches that RenderLod draws.
	/// </summary>
	protected override void EndRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		FastList<RenderGroup> renderedGroups = Singleton<RenderManager>.instance.m_renderedGroups;
		for (int i = 0; i < renderedGroups.m_size; i++)
		{
			RenderGroup renderGroup = renderedGroups.m_buffer[i];
			// Notification layer bits are removed, so this pass never draws notification icons.
			int num = renderGroup.m_layersRendered & ~(1 << Singleton<NotificationManager>.instance.m_notificationLayer);
			// Layers in the instance mask are drawn from the fine grid, one cell chain at a time.
			// They are then removed from num, so the coarse pass below does not draw them again.
			// Example: group x = 2 covers cells 2*270/45 = 12 through 3*270/45 - 1 = 17.
			if (renderGroup.m_instanceMask != 0)
			{
				num &= ~renderGroup.m_instanceMask;
				int num2 = renderGroup.m_x * BUILDINGGRID_RESOLUTION / 45;
				int num3 = renderGroup.m_z * BUILDINGGRID_RESOLUTION / 45;
				int num4 = (renderGroup.m_x + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
				int num5 = (renderGroup.m_z + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
				for (int j = num3; j <= num5; j++)
				{
					for (int k = num2; k <= num4; k++)
					{
						int num6 = j * BUILDINGGRID_RESOLUTION + k;
						ushort num7 = m_buildingGrid[num6];
						int num8 = 0;
						while (num7 != 0)
						{
							m_buildings.m_buffer[num7].RenderInstance(cameraInfo, num7, num | renderGroup.m_instanceMask);
							num7 = m_buildings.m_buffer[num7].m_nextGridBuilding;
							// The counter stops a chain that loops back on itself once it has
							// visited 49152 buildings, and logs the stack instead of spinning
							// forever.
							if (++num8 >= MAX_BUILDING_COUNT)
							{
								CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
								break;
							}
						}
					}
				}
			}
			// Layers still left go through the group's single coarse chain, which is linked
			// through m_nextGridBuilding2.
			if (num != 0)
			{
				int num9 = renderGroup.m_z * 45 + renderGroup.m_x;
				ushort num10 = m_buildingGrid2[num9];
				int num11 = 0;
				while (num10 != 0)
				{
					m_buildings.m_buffer[num10].RenderInstance(cameraInfo, num10, num);
					num10 = m_buildings.m_buffer[num10].m_nextGridBuilding2;
					if (++num11 >= MAX_BUILDING_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// UpdatePrefabInstances runs for every non-null prefab, including ones not rendered this
		// frame. LOD batches are drawn only for rendered prefabs that have queued LOD entries.
		int num12 = PrefabCollection<BuildingInfo>.PrefabCount();
		for (int k2 = 0; k2 < num12; k2++)
		{
			BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)k2);
			if ((object)prefab == null)
			{
				continue;
			}
			prefab.UpdatePrefabInstances();
			if (!prefab.m_rendered)
			{
				continue;
			}
			if (prefab.m_lodCount != 0)
			{
				Building.RenderLod(cameraInfo, prefab);
			}
			if (prefab.m_subMeshes != null)
			{
				// Nested sub-infos are walked two levels deep. At the second level, batches are
				// flushed whenever m_lodCount is non-zero, without checking m_rendered.
				for (int l = 0; l < prefab.m_subMeshes.Length; l++)
				{
					BuildingInfoSub buildingInfoSub = prefab.m_subMeshes[l].m_subInfo as BuildingInfoSub;
					if (!buildingInfoSub.m_rendered)
					{
						continue;
					}
					if (buildingInfoSub.m_lodCount != 0)
					{
						Building.RenderLod(cameraInfo, buildingInfoSub);
					}
					if (buildingInfoSub.m_subMeshes == null)
					{
						continue;
					}
					for (int m = 0; m < buildingInfoSub.m_subMeshes.Length; m++)
					{
						BuildingInfoSub buildingInfoSub2 = buildingInfoSub.m_subMeshes[m].m_subInfo as BuildingInfoSub;
						if (buildingInfoSub2.m_lodCount != 0)
						{
							Building.RenderLod(cameraInfo, buildingInfoSub2);
						}
					}
				}
			}
		}
		// Shared sub-infos are flushed last, so LOD batches that come only from the common
		// collection are drawn too. Without a collection the flush ends here.
		if (!(m_common != null) || m_common.m_subInfos == null)
		{
			return;
		}
		for (int n = 0; n < m_common.m_subInfos.m_size; n++)
		{
			BuildingInfoBase subInfo = m_common.m_subInfos.m_buffer[n];
			if (subInfo.m_lodCount != 0)
			{
				Building.RenderLod(cameraInfo, subInfo);
			}
		}
	}
}
