/*
 * DistrictManager holds districts and parks in two fixed 128-slot arrays, and in two 512 by 512
 * cell grids where each cell stores up to four area ids with alpha weights. It also owns the
 * textures, materials and meshes that draw area overlays and names. Awake allocates every buffer,
 * sets every cell fully to id 0, marks the whole grid dirty and creates the first district and
 * park entries. InitializeProperties builds materials and subscribes to font and locale events,
 * DestroyProperties undoes that for the same properties object, and OnDestroy releases the
 * remaining Unity objects. RequestCharacterInfo and UpdateNamesCallback supply glyph requests and
 * a dirty flag for name rendering.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	// Fields
	public const float DISTRICTGRID_CELL_SIZE = 19.2f;
	/// <summary>
	/// Grid side length in cells. Both grids hold 512 * 512 = 262144 cells, matching the arrays
	/// allocated in Awake, and cell coordinates run 0..511, as in the full-grid rectangles used
	/// below.
	/// </summary>
	public const int DISTRICTGRID_RESOLUTION = 512;
	/// <summary>
	/// Size of both the district and park arrays. The name loops in RequestCharacterInfo scan slots
	/// 1 to 127 and leave out slot 0.
	/// </summary>
	public const int MAX_DISTRICT_COUNT = 128;
	public const float CELL_AREA_TO_SQUARE = 5.76f;
	public int m_districtCount;
	public int m_parkCount;
	[NonSerialized]
	public Array8<District> m_districts;
	[NonSerialized]
	public Array8<DistrictPark> m_parks;
	[NonSerialized]
	public DistrictManager.Cell[] m_districtGrid;
	[NonSerialized]
	public DistrictManager.Cell[] m_parkGrid;
	[NonSerialized]
	public uint m_nextPolicyMessageFrame1;
	[NonSerialized]
	public uint m_nextPolicyMessageFrame2;
	[NonSerialized]
	public Dictionary<uint, int> m_parkBuildingCount;
	[NonSerialized]
	public int[] m_parkBuildingTypeCount;
	[NonSerialized]
	[GuideMetaData(47)]
	public GenericGuide m_districtsNotUsed;
	[NonSerialized]
	[GuideMetaData(48)]
	public GenericGuide m_policiesNotUsed;
	[NonSerialized]
	[GuideMetaData(99)]
	public GenericGuide m_parkAreasNotUsed;
	[NonSerialized]
	[GuideMetaData(100)]
	public GenericGuide m_parkAreaCreated;
	[NonSerialized]
	[GuideMetaData(105)]
	public GenericGuide m_industryAreasNotUsed;
	[NonSerialized]
	[GuideMetaData(106)]
	public GenericGuide m_industryAreaCreated;
	[NonSerialized]
	[GuideMetaData(116)]
	public GenericGuide m_campusAreasNotUsed;
	[NonSerialized]
	[GuideMetaData(115)]
	public GenericGuide m_campusAreaCreated;
	[NonSerialized]
	[GuideMetaData(117)]
	public GenericGuide m_academicWorksTabOpened;
	[NonSerialized]
	[GuideMetaData(119)]
	public BuildingInstanceGuide m_academicYearMidterm;
	[NonSerialized]
	[GuideMetaData(121)]
	public BuildingTypeGuide m_museumUnlocked;
	[NonSerialized]
	[GuideMetaData(123)]
	public BuildingInstanceGuide m_academicYearReportClosed;
	[NonSerialized]
	[GuideMetaData(125)]
	public GenericGuide m_varsityTabSelected;
	[NonSerialized]
	[GuideMetaData(126)]
	public GenericGuide m_vsTrophyEarned;
	[NonSerialized]
	[GuideMetaData(127)]
	public GenericGuide m_airportAreasNotUsed;
	[NonSerialized]
	[GuideMetaData(128)]
	public GenericGuide m_airportAreaCreated;
	[NonSerialized]
	[GuideMetaData(129)]
	public GenericGuide m_pedestrianAreasNotUsed;
	[NonSerialized]
	[GuideMetaData(130)]
	public GenericGuide m_pedestrianAreaCreated;
	[GuideMetaData(145)]
	public GenericGuide m_stockExchangeNotUsed;
	[NonSerialized]
	public FastList<ushort> m_buildingFetcher;
	public DistrictStyle[] m_Styles;
	/// <summary>
	/// Inclusive bounds, in grid cells, of the district area still waiting for a redraw. Awake sets
	/// them to 0..511 with m_fullDistrictsUpdate so the first update rebuilds the whole grid.
	/// </summary>
	private int m_districtsModifiedX1;
	private int m_districtsModifiedZ1;
	private int m_districtsModifiedX2;
	private int m_districtsModifiedZ2;
	/// <summary>
	/// Same dirty rectangle as the district bounds, but for the park grid, with m_fullParksUpdate
	/// as its full-rebuild flag.
	/// </summary>
	private int m_parksModifiedX1;
	private int m_parksModifiedZ1;
	private int m_parksModifiedX2;
	private int m_parksModifiedZ2;
	private bool m_fullDistrictsUpdate;
	private bool m_fullParksUpdate;
	private bool m_districtsVisible;
	private bool m_parksVisible;
	private bool m_namesVisible;
	private bool m_districtsInfoVisible;
	private bool m_parksInfoVisible;
	private DistrictPark.ParkGroup m_parkGroupsInfoVisible;
	private bool m_namesModified;
	private bool m_fontDirty;
	/// <summary>
	/// -1 means nothing is highlighted, which is the value Awake sets.
	/// </summary>
	private int m_highlightDistrict;
	private int m_highlightPark;
	private object m_modifyLock;
	private DistrictPolicies.Policies m_highlightPolicy;
	private Texture2D m_districtTexture1;
	private Texture2D m_districtTexture2;
	private Texture2D m_parkTexture1;
	private Texture2D m_parkTexture2;
	/// <summary>
	/// One color per grid cell (262144 entries), allocated once in Awake and reused.
	/// </summary>
	private Color32[] m_colorBuffer;
	private ushort[] m_distanceBuffer;
	private ushort[] m_indexBuffer;
	private DistrictManager.TempDistrictData[] m_tempData;
	private Mesh m_nameMesh;
	private Mesh m_iconMesh;
	private Material m_nameMaterial;
	private Material m_iconMaterial;
	private Material m_areaMaterial;
	private int ID_DistrictsA1;
	private int ID_DistrictsA2;
	private int ID_DistrictsB1;
	private int ID_DistrictsB2;
	private int ID_EdgeColorA;
	private int ID_AreaColorA;
	private int ID_EdgeColorB;
	private int ID_AreaColorB;
	private int ID_ColorR;
	private int ID_ColorG;
	private int ID_ColorB;
	private int ID_ColorA;
	private int ID_ColorRG;
	private int ID_DistrictMapping;
	private int ID_Highlight1;
	private int ID_Highlight2;
	private uint m_districtPoliciesSet;
	private bool m_parkGateCheckNeeded;
	private DistrictPolicies.Specialization m_industryPoliciesLoaded;
	private DistrictPolicies.Services m_servicePoliciesLoaded;
	private DistrictPolicies.Taxation m_taxationPoliciesLoaded;
	private DistrictPolicies.CityPlanning m_cityPlanningPoliciesLoaded;
	private DistrictPolicies.Special m_specialPoliciesLoaded;
	private DistrictPolicies.Event m_eventPoliciesLoaded;
	private DistrictPolicies.Park m_parkPoliciesLoaded;

	// Events
	public event DistrictManager.PoliciesChangedEventHandler EventPoliciesChanged;

	// Properties
	public bool DistrictsVisible
	{
		get
		{
			return m_districtsVisible;
		}
		set
		{
			if (m_districtsVisible != value)
			{
				m_districtsVisible = value;
			}
		}
	}
	public bool ParksVisible
	{
		get
		{
			return m_parksVisible;
		}
		set
		{
			if (m_parksVisible != value)
			{
				m_parksVisible = value;
			}
		}
	}
	public bool NamesVisible
	{
		get
		{
			return m_namesVisible;
		}
		set
		{
			if (m_namesVisible != value)
			{
				m_namesVisible = value;
			}
		}
	}
	public bool DistrictsInfoVisible
	{
		get
		{
			return m_districtsInfoVisible;
		}
		set
		{
			if (m_districtsInfoVisible != value)
			{
				m_districtsInfoVisible = value;
			}
		}
	}
	/// <summary>
	/// Turning the parks info view off also resets the group filter to All, so the next time the
	/// view opens no earlier filter still applies.
	/// </summary>
	public bool ParksInfoVisible
	{
		get
		{
			return m_parksInfoVisible;
		}
		set
		{
			if (m_parksInfoVisible != value)
			{
				m_parksInfoVisible = value;
				if (!m_parksInfoVisible)
				{
					ParkGroupsInfoVisible = DistrictPark.ParkGroup.All;
				}
			}
		}
	}
	public DistrictPark.ParkGroup ParkGroupsInfoVisible
	{
		get
		{
			return m_parkGroupsInfoVisible;
		}
		set
		{
			if (m_parkGroupsInfoVisible != value)
			{
				m_parkGroupsInfoVisible = value;
			}
		}
	}
	public int HighlightDistrict
	{
		get
		{
			return m_highlightDistrict;
		}
		set
		{
			if (m_highlightDistrict != value)
			{
				m_highlightDistrict = value;
			}
		}
	}
	public int HighlightPark
	{
		get
		{
			return m_highlightPark;
		}
		set
		{
			if (m_highlightPark != value)
			{
				m_highlightPark = value;
			}
		}
	}
	/// <summary>
	/// The airline lives on district slot 0 rather than in a field of the manager. The setter
	/// always notifies VehicleManager, even when the value is unchanged.
	/// </summary>
	public District.Airline Airline
	{
		get
		{
			return m_districts.m_buffer[0].m_airline;
		}
		set
		{
			m_districts.m_buffer[0].m_airline = value;
			Singleton<VehicleManager>.instance.AirlineModified();
		}
	}
	public DistrictPolicies.Policies HighlightPolicy
	{
		get
		{
			return m_highlightPolicy;
		}
		set
		{
			if (m_highlightPolicy != value)
			{
				m_highlightPolicy = value;
				// A new highlighted policy marks the full 0..511 rectangle as modified, so every
				// cell of the overlay is redrawn with the new highlight.
				AreaModified(0, 0, 511, 511, false);
			}
		}
	}

	// Methods
	private void RequestCharacterInfo()
	{
		// Runs as a UIFontManager callback registered in Awake. It exits early when no properties
		// are loaded, when the area-name font is not a UIDynamicFont, or when that font is not
		// dirty.
		if (m_properties == null)
		{
			return;
		}
		UIDynamicFont font = m_properties.m_areaNameFont as UIDynamicFont;
		if (font == null)
		{
			return;
		}
		if (!UIFontManager.IsDirty(font))
		{
			return;
		}
		// A nonzero m_flags marks a slot as in use. Each used district and park name is requested
		// at size 2 in normal style, so its glyphs are in the font texture before names are drawn.
		for (int district = 1; district < MAX_DISTRICT_COUNT; district++)
		{
			if (m_districts.m_buffer[district].m_flags != 0)
			{
				font.AddCharacterRequest(GetDistrictName(district), 2, FontStyle.Normal);
			}
		}
		for (int park = 1; park < MAX_DISTRICT_COUNT; park++)
		{
			if (m_parks.m_buffer[park].m_flags != 0)
			{
				font.AddCharacterRequest(GetParkName(park), 2, FontStyle.Normal);
			}
		}
	}
	protected override void Awake()
	{
		base.Awake();
		UIFontManager.callbackRequestCharacterInfo += RequestCharacterInfo;
		m_districts = new Array8<District>(MAX_DISTRICT_COUNT);
		m_parks = new Array8<DistrictPark>(MAX_DISTRICT_COUNT);
		// 512 * 512 cells, one per grid position, for both districts and parks.
		m_districtGrid = new DistrictManager.Cell[262144];
		m_parkGrid = new DistrictManager.Cell[262144];
		// Default cell: slot 1 holds id 0 at full weight 255, and slots 2 to 4 hold ids 1, 2 and 3
		// at weight 0. The weights add up to 255, so every cell starts entirely in area 0, and the
		// four slots still carry distinct ids.
		for (int i = 0; i < m_districtGrid.Length; i++)
		{
			m_districtGrid[i].m_district1 = 0;
			m_districtGrid[i].m_district2 = 1;
			m_districtGrid[i].m_district3 = 2;
			m_districtGrid[i].m_district4 = 3;
			m_districtGrid[i].m_alpha1 = 255;
			m_districtGrid[i].m_alpha2 = 0;
			m_districtGrid[i].m_alpha3 = 0;
			m_districtGrid[i].m_alpha4 = 0;
		}
		for (int j = 0; j < m_parkGrid.Length; j++)
		{
			m_parkGrid[j].m_district1 = 0;
			m_parkGrid[j].m_district2 = 1;
			m_parkGrid[j].m_district3 = 2;
			m_parkGrid[j].m_district4 = 3;
			m_parkGrid[j].m_alpha1 = 255;
			m_parkGrid[j].m_alpha2 = 0;
			m_parkGrid[j].m_alpha3 = 0;
			m_parkGrid[j].m_alpha4 = 0;
		}
		m_modifyLock = new object();
		m_namesVisible = true;
		m_districtsVisible = false;
		m_parksVisible = false;
		m_districtsInfoVisible = false;
		m_parksInfoVisible = false;
		m_parkGroupsInfoVisible = DistrictPark.ParkGroup.All;
		// Highlights start off: -1 for the district and park ids, and None for the policy.
		m_highlightDistrict = -1;
		m_highlightPark = -1;
		m_highlightPolicy = DistrictPolicies.Policies.None;
		m_colorBuffer = new Color32[262144];
		m_distanceBuffer = new ushort[65536];
		m_indexBuffer = new ushort[65536];
		m_tempData = new DistrictManager.TempDistrictData[MAX_DISTRICT_COUNT];
		m_parkBuildingCount = new Dictionary<uint, int>();
		m_parkBuildingTypeCount = new int[16];
		// 512x512 ARGB32 textures, one texel per cell, with no mipmaps and the linear flag set.
		// Clamp stops edge cells from wrapping onto the opposite border when sampled.
		m_districtTexture1 = new Texture2D(DISTRICTGRID_RESOLUTION, DISTRICTGRID_RESOLUTION, TextureFormat.ARGB32, false, true);
		m_districtTexture2 = new Texture2D(DISTRICTGRID_RESOLUTION, DISTRICTGRID_RESOLUTION, TextureFormat.ARGB32, false, true);
		m_districtTexture1.wrapMode = TextureWrapMode.Clamp;
		m_districtTexture2.wrapMode = TextureWrapMode.Clamp;
		m_parkTexture1 = new Texture2D(DISTRICTGRID_RESOLUTION, DISTRICTGRID_RESOLUTION, TextureFormat.ARGB32, false, true);
		m_parkTexture2 = new Texture2D(DISTRICTGRID_RESOLUTION, DISTRICTGRID_RESOLUTION, TextureFormat.ARGB32, false, true);
		m_parkTexture1.wrapMode = TextureWrapMode.Clamp;
		m_parkTexture2.wrapMode = TextureWrapMode.Clamp;
		// Shader property ids are looked up once here, so rendering can set these properties by
		// integer id instead of by string.
		ID_DistrictsA1 = Shader.PropertyToID("_DistrictsA1");
		ID_DistrictsA2 = Shader.PropertyToID("_DistrictsA2");
		ID_DistrictsB1 = Shader.PropertyToID("_DistrictsB1");
		ID_DistrictsB2 = Shader.PropertyToID("_DistrictsB2");
		ID_DistrictMapping = Shader.PropertyToID("_DistrictMapping");
		ID_Highlight1 = Shader.PropertyToID("_Highlight1");
		ID_Highlight2 = Shader.PropertyToID("_Highlight2");
		ID_EdgeColorA = Shader.PropertyToID("_EdgeColorA");
		ID_AreaColorA = Shader.PropertyToID("_AreaColorA");
		ID_EdgeColorB = Shader.PropertyToID("_EdgeColorB");
		ID_AreaColorB = Shader.PropertyToID("_AreaColorB");
		ID_ColorR = Shader.PropertyToID("_ColorR");
		ID_ColorG = Shader.PropertyToID("_ColorG");
		ID_ColorB = Shader.PropertyToID("_ColorB");
		ID_ColorA = Shader.PropertyToID("_ColorA");
		ID_ColorRG = Shader.PropertyToID("_ColorRG");
		// The initial dirty rectangles cover the whole grid for both districts and parks, together
		// with the full-update flags.
		m_districtsModifiedX1 = 0;
		m_districtsModifiedZ1 = 0;
		m_districtsModifiedX2 = 511;
		m_districtsModifiedZ2 = 511;
		m_fullDistrictsUpdate = true;
		m_parksModifiedX1 = 0;
		m_parksModifiedZ1 = 0;
		m_parksModifiedX2 = 511;
		m_parksModifiedZ2 = 511;
		m_fullParksUpdate = true;
		m_buildingFetcher = new FastList<ushort>();
		// Creates the first district and park entries at startup. The out value is not used
		// afterwards.
		byte created;
		CreateDistrict(out created);
		CreatePark(out created, DistrictPark.ParkType.None, DistrictPark.ParkLevel.None);
	}
	/// <summary>
	/// Each Unity object is destroyed once and its field set to null. Materials destroyed earlier
	/// in DestroyProperties are already null, so they are skipped here.
	/// </summary>
	private void OnDestroy()
	{
		if (m_districtTexture1 != null)
		{
			UnityEngine.Object.Destroy(m_districtTexture1);
			m_districtTexture1 = null;
		}
		if (m_districtTexture2 != null)
		{
			UnityEngine.Object.Destroy(m_districtTexture2);
			m_districtTexture2 = null;
		}
		if (m_parkTexture1 != null)
		{
			UnityEngine.Object.Destroy(m_parkTexture1);
			m_parkTexture1 = null;
		}
		if (m_parkTexture2 != null)
		{
			UnityEngine.Object.Destroy(m_parkTexture2);
			m_parkTexture2 = null;
		}
		if (m_nameMesh != null)
		{
			UnityEngine.Object.Destroy(m_nameMesh);
			m_nameMesh = null;
		}
		if (m_iconMesh != null)
		{
			UnityEngine.Object.Destroy(m_iconMesh);
			m_iconMesh = null;
		}
		if (m_nameMaterial != null)
		{
			UnityEngine.Object.Destroy(m_nameMaterial);
			m_nameMaterial = null;
		}
		if (m_iconMaterial != null)
		{
			UnityEngine.Object.Destroy(m_iconMaterial);
			m_iconMaterial = null;
		}
		if (m_areaMaterial != null)
		{
			UnityEngine.Object.Destroy(m_areaMaterial);
			m_areaMaterial = null;
		}
	}
	/// <summary>
	/// The name and icon materials are new instances that copy their properties from the font and
	/// atlas materials, so later edits to them leave those source materials unchanged. Level-up
	/// effects are initialized only when assigned. The font-rebuilt and locale-changed handlers are
	/// subscribed here and removed in DestroyProperties.
	/// </summary>
	public override void InitializeProperties(DistrictProperties properties)
	{
		base.InitializeProperties(properties);
		m_nameMaterial = new Material(properties.m_areaNameShader);
		m_nameMaterial.CopyPropertiesFromMaterial(properties.m_areaNameFont.material);
		m_iconMaterial = new Material(properties.m_areaIconShader);
		m_iconMaterial.CopyPropertiesFromMaterial(properties.m_areaIconAtlas.material);
		m_areaMaterial = new Material(properties.m_areaMaterial);
		if (m_properties.m_parkLevelupEffect != null)
		{
			m_properties.m_parkLevelupEffect.InitializeEffect();
		}
		if (m_properties.m_industryLevelupEffect != null)
		{
			m_properties.m_industryLevelupEffect.InitializeEffect();
		}
		if (m_properties.m_campusLevelupEffect != null)
		{
			m_properties.m_campusLevelupEffect.InitializeEffect();
		}
		Font.textureRebuilt += UpdateNamesCallback;
		LocaleManager.eventLocaleChanged += OnLocaleChanged;
	}
	/// <summary>
	/// Cleanup runs only when the given object is the active properties, so a call with some other
	/// properties does not unsubscribe handlers or destroy materials still in use. The base call
	/// runs in both cases.
	/// </summary>
	public override void DestroyProperties(DistrictProperties properties)
	{
		if (m_properties == properties)
		{
			Font.textureRebuilt -= UpdateNamesCallback;
			LocaleManager.eventLocaleChanged -= OnLocaleChanged;
			if (m_properties.m_parkLevelupEffect != null)
			{
				m_properties.m_parkLevelupEffect.ReleaseEffect();
			}
			if (m_properties.m_industryLevelupEffect != null)
			{
				m_properties.m_industryLevelupEffect.ReleaseEffect();
			}
			if (m_properties.m_campusLevelupEffect != null)
			{
				m_properties.m_campusLevelupEffect.ReleaseEffect();
			}
			if (m_nameMaterial != null)
			{
				UnityEngine.Object.Destroy(m_nameMaterial);
				m_nameMaterial = null;
			}
			if (m_iconMaterial != null)
			{
				UnityEngine.Object.Destroy(m_iconMaterial);
				m_iconMaterial = null;
			}
			if (m_areaMaterial != null)
			{
				UnityEngine.Object.Destroy(m_areaMaterial);
				m_areaMaterial = null;
			}
		}
		base.DestroyProperties(properties);
	}
	/// <summary>
	/// Font.textureRebuilt fires for every font. Only a rebuild of the area-name font's base font
	/// sets m_fontDirty.
	/// </summary>
	private void UpdateNamesCallback(Font font)
	{
		if (m_properties != null && m_properties.m_areaNameFont.baseFont == font)
		{
			m_fontDirty = true;
		}
	}
	/// <summary>
	/// Names are rebuilt when the locale changes, but only once properties are loaded.
	/// </summary>
	private void OnLocaleChanged()
	{
		if (m_properties != null)
		{
			UpdateNames();
		}
	}
}
