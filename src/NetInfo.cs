/*
 * Holds the settings for one kind of net piece and derives the lookup data the rest of the program
 * reads from it. The settings are serialized fields edited as prefab properties, plus nested lane,
 * segment and node descriptions. InitializePrefab checks that a class and an AI are present, links
 * the AI back, and turns the angle limits into cosines. InitializeLanes and InitializeMeshes then
 * fill the non-serialized fields from the lane, segment and node arrays, and only after that does
 * the AI initialize itself. Query methods such as IsPublicTransportRoad read those derived fields,
 * so their answers hold only after InitializePrefab has run.
 */
using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The prefab of one kind of road, track, path or line: its width, heights, lanes, meshes and
/// terrain rules, and the AI that runs its segments and nodes.
/// </summary>
public class NetInfo : PrefabInfo
{
	/// <summary>
	/// Bits 1 and 2 are the travel directions and Both is their union. Bits 4 and 8 make up Avoid.
	/// AvoidBackward is Both plus bit 4 (3 | 4 = 7), AvoidForward is Both plus bit 8 (3 | 8 = 11),
	/// and AvoidBoth sets all four bits.
	/// </summary>
	[Flags]
	public enum Direction : byte
	{
		None = 0,
		Forward = 1,
		Backward = 2,
		Both = 3,
		Avoid = 12,
		AvoidBackward = 7,
		AvoidForward = 11,
		AvoidBoth = 15
	}

	/// <summary>
	/// Lanes combine these bits, and the checks below test for any overlap, so a lane may count as
	/// several types at once. All sets every bit of the byte.
	/// </summary>
	[Flags]
	public enum LaneType : byte
	{
		None = 0,
		Vehicle = 1,
		Pedestrian = 2,
		Parking = 4,
		PublicTransport = 8,
		CargoVehicle = 16,
		TransportVehicle = 32,
		EvacuationTransport = 64,
		All = 255
	}

	/// <summary>
	/// Oneway is the union of OnewayStart and OnewayEnd (4 | 8 = 12).
	/// </summary>
	[Flags]
	public enum ConnectGroup
	{
		None = 0,
		Pedestrian = 1,
		Directional = 2,
		OnewayStart = 4,
		OnewayEnd = 8,
		Oneway = 12
	}

	/// <summary>
	/// Required: InitializePrefab throws a PrefabException when it is null. The service,
	/// sub-service and level getters fall back to None without it.
	/// </summary>
	public ItemClass m_class;

	/// <summary>
	/// May stay null; GetConnectionClass then uses m_class instead.
	/// </summary>
	public ItemClass m_connectionClass;

	public ItemClass.Placement m_placementStyle;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	[CustomizableProperty("Half Width", "Properties")]
	public float m_halfWidth = 8f;

	[CustomizableProperty("Pavement Width", "Properties")]
	public float m_pavementWidth = 3f;

	[CustomizableProperty("Segment Length", "Properties")]
	public float m_segmentLength = 64f;

	[CustomizableProperty("Min Height", "Properties")]
	public float m_minHeight;

	[CustomizableProperty("Max Height", "Properties")]
	public float m_maxHeight = 5f;

	[CustomizableProperty("Max Slope", "Properties")]
	public float m_maxSlope = 0.25f;

	[CustomizableProperty("Max Build Angle", "Properties")]
	public float m_maxBuildAngle = 180f;

	[CustomizableProperty("Max Turn Angle", "Properties")]
	public float m_maxTurnAngle = 180f;

	[CustomizableProperty("Min Corner Offset", "Properties")]
	public float m_minCornerOffset;

	[CustomizableProperty("Terrain Start Offset", "Properties")]
	public float m_terrainStartOffset;

	[CustomizableProperty("Terrain End Offset", "Properties")]
	public float m_terrainEndOffset;

	public float m_buildHeight;

	[CustomizableProperty("Lower Terrain", "Properties")]
	public bool m_lowerTerrain;

	/// <summary>
	/// A node of this net is disabled while the building that owns it is inactive.
	/// </summary>
	public bool m_canDisable;

	[CustomizableProperty("Flatten Terrain", "Properties")]
	public bool m_flattenTerrain = true;

	[CustomizableProperty("Create Pavement", "Properties")]
	public bool m_createPavement = true;

	[CustomizableProperty("Create Gravel", "Properties")]
	public bool m_createGravel;

	[CustomizableProperty("Create Ruining", "Properties")]
	public bool m_createRuining;

	[CustomizableProperty("Clip Terrain", "Properties")]
	public bool m_clipTerrain = true;

	[CustomizableProperty("Follow Terrain", "Properties")]
	public bool m_followTerrain = true;

	public bool m_blockWater;

	[CustomizableProperty("Clip Segment Ends", "Properties")]
	public bool m_clipSegmentEnds;

	public bool m_useFixedHeight;

	public bool m_onlySameConnectionGroup;

	public bool m_canCollide = true;

	[CustomizableProperty("Flat Junctions", "Properties")]
	public bool m_flatJunctions;

	public bool m_enableMiddleNodes;

	[CustomizableProperty("Enable Bending Segments", "Properties")]
	public bool m_enableBendingSegments;

	public bool m_straightSegmentEnds;

	public bool m_twistSegmentEnds;

	public bool m_snapBuildingNodes;

	public bool m_overlayVisible = true;

	public bool m_requireSurfaceMaps;

	[CustomizableProperty("Can Cross Lanes", "Properties")]
	public bool m_canCrossLanes = true;

	public Color m_color = new Color(0.5f, 0.5f, 0.5f);

	[BitMask, CustomizableProperty("Connect Group", "Properties")]
	public ConnectGroup m_connectGroup;

	public ConnectGroup m_nodeConnectGroups;

	public Vehicle.Flags m_setVehicleFlags;

	/// <summary>
	/// May be null. InitializeLanes then leaves every lane-derived field at its empty value and
	/// sets the average speed to 0.
	/// </summary>
	[CustomizableProperty("Lanes")]
	public Lane[] m_lanes;

	[CustomizableProperty("Segments")]
	public Segment[] m_segments;

	[CustomizableProperty("Nodes")]
	public Node[] m_nodes;

	/// <summary>
	/// If left unset, InitializePrefab takes the NetAI component on the same object, and fails when
	/// there is none.
	/// </summary>
	public NetAI m_netAI;

	// What InitializePrefab works out from the lanes, meshes and angles above.

	[NonSerialized]
	public LaneType m_laneTypes;

	[NonSerialized]
	public VehicleInfo.VehicleType m_vehicleTypes;

	[NonSerialized]
	public VehicleInfo.VehicleCategory m_vehicleCategories;

	[NonSerialized]
	public bool m_hasForwardVehicleLanes;

	[NonSerialized]
	public bool m_hasBackwardVehicleLanes;

	[NonSerialized]
	public bool m_hasPedestrianLanes;

	[NonSerialized]
	public bool m_hasParkingSpaces;

	[NonSerialized]
	public bool m_hasUpgradableTreeLanes;

	[NonSerialized]
	public int m_forwardVehicleLaneCount;

	[NonSerialized]
	public int m_backwardVehicleLaneCount;

	[NonSerialized]
	public float m_averageVehicleLaneSpeed;

	/// <summary>
	/// Cosines of the two angle limits. The defaults of 180 degrees give -1; 90 degrees would give
	/// 0.
	/// </summary>
	[NonSerialized]
	public float m_maxBuildAngleCos;

	[NonSerialized]
	public float m_maxTurnAngleCos;

	/// <summary>
	/// The largest render distance among the props on all lanes, or 0 when no lane has a prop.
	/// </summary>
	[NonSerialized]
	public float m_maxPropDistance;

	/// <summary>
	/// Bit masks with one bit per prefab data layer. m_netLayers comes from the pieces' meshes and
	/// m_propLayers from the lane props and trees.
	/// </summary>
	[NonSerialized]
	public int m_netLayers;

	[NonSerialized]
	public int m_propLayers;

	[NonSerialized]
	public bool m_requireDirectRenderers;

	[NonSerialized]
	public bool m_requireSegmentRenderers;

	[NonSerialized]
	public bool m_requireHeightMap;

	public override void InitializePrefab()
	{
		// The base prefab is set up first, before the class and AI checks, which can both throw.
		base.InitializePrefab();
		if (m_class == null)
		{
			throw new PrefabException(this, "Class missing");
		}
		if (m_netAI == null)
		{
			// Falls back to an AI component on the same game object when none was assigned.
			m_netAI = GetComponent<NetAI>();
		}
		if (m_netAI == null)
		{
			throw new PrefabException(this, "AI missing");
		}
		// Links the AI back to this prefab before the AI's own InitializePrefab runs below.
		m_netAI.m_info = this;
		// Both angles are converted from degrees, since Mathf.Cos takes radians.
		m_maxBuildAngleCos = Mathf.Cos(Mathf.Deg2Rad * m_maxBuildAngle);
		m_maxTurnAngleCos = Mathf.Cos(Mathf.Deg2Rad * m_maxTurnAngle);
		// Lanes come before meshes and both come before the AI, so every derived field is already
		// set when the AI's initialization runs.
		InitializeLanes();
		InitializeMeshes();
		m_netAI.InitializePrefab();
	}

	public override void DestroyPrefab()
	{
		// The AI can be null here if InitializePrefab threw before finding one, so it is only torn
		// down when present.
		if (m_netAI != null)
		{
			m_netAI.DestroyPrefab();
		}
		base.DestroyPrefab();
	}

	private void InitializeLanes()
	{
		// Every derived field is reset first, so calling this again recomputes from scratch
		// instead of adding to old results.
		m_laneTypes = LaneType.None;
		m_vehicleTypes = VehicleInfo.VehicleType.None;
		m_vehicleCategories = VehicleInfo.VehicleCategory.None;
		m_hasForwardVehicleLanes = false;
		m_hasBackwardVehicleLanes = false;
		m_hasPedestrianLanes = false;
		m_hasParkingSpaces = false;
		m_hasUpgradableTreeLanes = false;
		m_forwardVehicleLaneCount = 0;
		m_backwardVehicleLaneCount = 0;
		m_maxPropDistance = 0f;
		m_propLayers = 0;
		float speedSum = 0f;
		int speedCount = 0;
		// With no lanes the method returns early, and the reset values above stand.
		if (m_lanes == null)
		{
			m_averageVehicleLaneSpeed = 0f;
			return;
		}
		for (int i = 0; i < m_lanes.Length; i++)
		{
			Lane lane = m_lanes[i];
			// The final direction starts as the configured one, and the render code reads it in
			// place of m_direction.
			lane.m_finalDirection = lane.m_direction;
			m_laneTypes |= lane.m_laneType;
			m_vehicleTypes |= lane.m_vehicleType;
			m_vehicleCategories |= lane.m_vehicleCategories;
			if ((lane.m_laneType & LaneType.Pedestrian) != 0)
			{
				m_hasPedestrianLanes = true;
			}
			if ((lane.m_laneType & LaneType.Parking) != 0)
			{
				m_hasParkingSpaces = true;
			}
			// Only lanes that carry vehicles and name at least one vehicle type are counted. A
			// lane with Both set counts once forward and once backward, but its speed enters the
			// average only once.
			if ((lane.m_laneType & (LaneType.Vehicle | LaneType.TransportVehicle)) != 0 && lane.m_vehicleType != VehicleInfo.VehicleType.None)
			{
				if ((lane.m_direction & Direction.Forward) != 0)
				{
					m_hasForwardVehicleLanes = true;
					m_forwardVehicleLaneCount++;
				}
				if ((lane.m_direction & Direction.Backward) != 0)
				{
					m_hasBackwardVehicleLanes = true;
					m_backwardVehicleLaneCount++;
				}
				speedSum += lane.m_speedLimit;
				speedCount++;
			}
			if (lane.m_laneProps != null && lane.m_laneProps.m_props != null)
			{
				for (int j = 0; j < lane.m_laneProps.m_props.Length; j++)
				{
					NetLaneProps.Prop prop = lane.m_laneProps.m_props[j];
					// The final prop and tree start as the configured ones; the layer mask and
					// distance below are taken from these final references.
					prop.m_finalProp = prop.m_prop;
					prop.m_finalTree = prop.m_tree;
					if (prop.m_finalProp != null)
					{
						m_propLayers |= 1 << prop.m_finalProp.m_prefabDataLayer;
						m_maxPropDistance = Mathf.Max(m_maxPropDistance, prop.m_finalProp.m_maxRenderDistance);
					}
					if (prop.m_finalTree != null)
					{
						m_propLayers |= 1 << prop.m_finalTree.m_prefabDataLayer;
						if (prop.m_upgradable)
						{
							m_hasUpgradableTreeLanes = true;
						}
					}
				}
			}
		}
		// A plain mean over the counted lanes. For example, two vehicle lanes with speed limits 1
		// and 2 give 1.5, and no vehicle lanes give 0.
		m_averageVehicleLaneSpeed = (speedCount == 0) ? 0f : speedSum / speedCount;
		// A second pass is needed because each lane is compared with every lane of the net. The
		// pass includes the lane itself, so the count is at least 1.
		for (int i = 0; i < m_lanes.Length; i++)
		{
			Lane lane = m_lanes[i];
			lane.m_similarLaneCount = 0;
			lane.m_similarLaneIndex = 0;
			for (int j = 0; j < m_lanes.Length; j++)
			{
				Lane other = m_lanes[j];
				// Lanes match on lane type, vehicle type and travel direction. Only the Both bits
				// are compared, so the avoid bits are ignored here.
				if (other.m_laneType == lane.m_laneType && other.m_vehicleType == lane.m_vehicleType && (other.m_direction & Direction.Both) == (lane.m_direction & Direction.Both))
				{
					lane.m_similarLaneCount++;
					// Counted from the left as seen in the lane's own direction.
					bool before = ((lane.m_direction & Direction.Both) == Direction.Backward) ? other.m_position > lane.m_position : other.m_position < lane.m_position;
					// For three forward car lanes at positions -2, 2 and 6, the lane at 2 gets
					// index 1 of count 3. Backward lanes count from the greater position. A lane
					// never counts itself, and two lanes at the same position get the same index.
					if (before)
					{
						lane.m_similarLaneIndex++;
					}
				}
			}
		}
	}

	private void InitializeMeshes()
	{
		// These four fields are reset before the loops and then only ever turned on by them.
		m_netLayers = 0;
		m_requireDirectRenderers = false;
		m_requireSegmentRenderers = false;
		m_requireHeightMap = false;
		if (m_segments != null)
		{
			for (int i = 0; i < m_segments.Length; i++)
			{
				Segment segment = m_segments[i];
				// Every segment and node is drawn on the prefab's own data layer, so m_netLayers
				// gets only that one bit, and gets it only if there is at least one piece.
				segment.m_layer = m_prefabDataLayer;
				segment.m_segmentMesh = segment.m_mesh;
				segment.m_segmentMaterial = segment.m_material;
				// Each piece with a LOD mesh gets its own batch. A piece without one keeps a null
				// m_combinedLod.
				segment.m_combinedLod = (segment.m_lodMesh == null) ? null : new LodValue(segment.m_lodMesh, segment.m_lodMaterial, m_prefabDataLayer);
				segment.m_lodRenderDistance = LodRenderDistance(segment.m_mesh);
				m_netLayers |= 1 << m_prefabDataLayer;
				// Set as soon as there is a single segment entry, whatever its meshes or flags.
				m_requireSegmentRenderers = true;
				m_requireHeightMap |= segment.m_requireHeightMap;
			}
		}
		if (m_nodes != null)
		{
			for (int i = 0; i < m_nodes.Length; i++)
			{
				Node node = m_nodes[i];
				node.m_layer = m_prefabDataLayer;
				node.m_nodeMesh = node.m_mesh;
				node.m_nodeMaterial = node.m_material;
				node.m_combinedLod = (node.m_lodMesh == null) ? null : new LodValue(node.m_lodMesh, node.m_lodMaterial, m_prefabDataLayer);
				node.m_lodRenderDistance = LodRenderDistance(node.m_mesh);
				m_netLayers |= 1 << m_prefabDataLayer;
				// Only nodes marked for direct connection require the direct renderers. The
				// height-map need is OR-ed over segments and nodes alike.
				m_requireDirectRenderers |= m_nodes[i].m_directConnect;
				m_requireHeightMap |= m_nodes[i].m_requireHeightMap;
			}
		}
	}

	// Pieces are drawn in full up to a distance that grows with the mesh's size.
	private static float LodRenderDistance(Mesh mesh)
	{
		// A piece with no mesh gets a distance of 0.
		if (mesh == null)
		{
			return 0f;
		}
		Vector3 size = mesh.bounds.size;
		// The larger ground extent times 8, with at least 100. A mesh 20 wide gives 160, while one
		// 10 wide gives 80 and is raised to 100.
		return Mathf.Max(100f, Mathf.Max(size.x, size.z) * 8f);
	}

	public override PrefabAI GetAI()
	{
		return m_netAI;
	}

	public override ItemClass.Service GetService()
	{
		return (m_class == null) ? ItemClass.Service.None : m_class.m_service;
	}

	public override ItemClass.SubService GetSubService()
	{
		return (m_class == null) ? ItemClass.SubService.None : m_class.m_subService;
	}

	public override ItemClass.Level GetClassLevel()
	{
		return (m_class == null) ? ItemClass.Level.None : m_class.m_level;
	}

	/// <summary>
	/// The class that decides which nets join at a node; the item class unless a separate one is
	/// set.
	/// </summary>
	public ItemClass GetConnectionClass()
	{
		// Uses the separate connection class when one is set, otherwise the item class.
		return m_connectionClass ?? m_class;
	}

	/// <summary>
	/// The shortest distance a node may lie from another one of this net.
	/// </summary>
	public float GetMinNodeDistance()
	{
		// The larger of half the width and the corner offset. With the defaults of 8 and 0 this is
		// 8.
		return Mathf.Max(m_halfWidth, m_minCornerOffset);
	}

	public bool IsCombatible(NetInfo with)
	{
		// Defers to the AI.
		return m_netAI.IsCombatible(with);
	}

	public bool IsPedestrianZoneRoad()
	{
		return m_netAI != null && m_netAI.IsPedestrianZoneRoad();
	}

	/// <summary>
	/// A road whose vehicle lanes carry public transport only.
	/// </summary>
	public bool IsPublicTransportRoad()
	{
		// Reads m_laneTypes, so it gives false before InitializeLanes has run. For example, a road
		// with TransportVehicle lanes but no Vehicle lane qualifies.
		return m_class != null && m_class.m_service == ItemClass.Service.Road && (m_laneTypes & LaneType.TransportVehicle) != 0 && (m_laneTypes & LaneType.Vehicle) == 0;
	}

	public bool IsPedestrianZoneOrPublicTransportRoad()
	{
		return IsPedestrianZoneRoad() || IsPublicTransportRoad();
	}

	/// <summary>
	/// Forward and Backward swap, in the direction bits and in the avoid bits alike.
	/// </summary>
	public static Direction InvertDirection(Direction direction)
	{
		// Keeps every bit other than the four direction and avoid bits, then rebuilds those four
		// mirrored.
		Direction result = direction & ~(Direction.Both | Direction.Avoid);
		if ((direction & Direction.Forward) != 0)
		{
			result |= Direction.Backward;
		}
		if ((direction & Direction.Backward) != 0)
		{
			result |= Direction.Forward;
		}
		Direction avoid = direction & Direction.Avoid;
		// A single avoid bit is swapped for the other, while both or neither are kept. For
		// example, AvoidBackward (7) becomes Both plus bit 8, which is AvoidForward (11), and
		// AvoidBoth (15) stays 15.
		if (avoid == (Direction)4)
		{
			result |= (Direction)8;
		}
		else if (avoid == (Direction)8)
		{
			result |= (Direction)4;
		}
		else
		{
			result |= avoid;
		}
		return result;
	}

	[Serializable]
	public class Lane
	{
		[CustomizableProperty("Position", "Properties")]
		public float m_position;

		[CustomizableProperty("Width", "Properties")]
		public float m_width = 3f;

		[CustomizableProperty("Vertical Offset", "Properties")]
		public float m_verticalOffset;

		[CustomizableProperty("Stop Offset", "Properties")]
		public float m_stopOffset;

		[CustomizableProperty("Speed Limit", "Properties")]
		public float m_speedLimit = 1f;

		[CustomizableProperty("Direction", "Properties")]
		public Direction m_direction = Direction.Forward;

		[BitMask, CustomizableProperty("Lane Type", "Properties")]
		public LaneType m_laneType;

		[BitMask, CustomizableProperty("Vehicle Type", "Properties")]
		public VehicleInfo.VehicleType m_vehicleType;

		[BitMask, CustomizableProperty("Stop Type", "Properties")]
		public VehicleInfo.VehicleType m_stopType;

		[BitMask, CustomizableProperty("Vehicle Categories", "Properties")]
		public VehicleInfo.VehicleCategory m_vehicleCategories = VehicleInfo.VehicleCategory.All;

		public NetLaneProps m_laneProps;

		[CustomizableProperty("Allow Connect", "Properties")]
		public bool m_allowConnect = true;

		[CustomizableProperty("Use Terrain Height", "Properties")]
		public bool m_useTerrainHeight;

		[CustomizableProperty("Center Platform", "Properties")]
		public bool m_centerPlatform;

		[CustomizableProperty("Elevated", "Properties")]
		public bool m_elevated;

		/// <summary>
		/// Filled by InitializeLanes from m_direction.
		/// </summary>
		[NonSerialized]
		public Direction m_finalDirection;

		/// <summary>
		/// How many lanes of the net share this lane's type, vehicle type and direction, and this
		/// lane's place among them from the left.
		/// </summary>
		[NonSerialized]
		public int m_similarLaneCount;

		[NonSerialized]
		public int m_similarLaneIndex;

		public VehicleInfo.VehicleCategory vehicleCategory
		{
			get
			{
				// Intersects the configured categories with those implied by the vehicle types.
				// Car and Bicycle with the default All give RoadTransport and Bicycle; a lane with
				// no listed type gets All, which leaves the configured categories unchanged.
				return m_vehicleCategories & VehicleCategoryOf(m_vehicleType);
			}
		}

		/// <summary>
		/// As the three-type check, and a lane with stops also passes for the stop types.
		/// </summary>
		public bool CheckType(LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, VehicleInfo.VehicleType stopTypes)
		{
			// A stop lane passes through its stop types even when its vehicle types do not match,
			// but its lane type still has to overlap.
			return CheckType(laneTypes, vehicleTypes, vehicleCategories) || ((m_laneType & laneTypes) != 0 && (m_stopType & stopTypes) != 0);
		}

		public bool CheckType(LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories)
		{
			if ((m_laneType & laneTypes) == 0)
			{
				return false;
			}
			// A lane with no vehicle-carrying type, such as a pedestrian or parking lane, passes
			// as soon as its lane type overlaps; vehicle types and categories are not checked for
			// it.
			if ((m_laneType & (LaneType.Vehicle | LaneType.TransportVehicle | LaneType.CargoVehicle | LaneType.PublicTransport | LaneType.EvacuationTransport)) == 0)
			{
				return true;
			}
			return (m_vehicleType & vehicleTypes) != 0 && (vehicleCategory & vehicleCategories) != 0;
		}

		/// <summary>
		/// Like CheckType, but the lane's types must lie within the asked ones, not just meet
		/// them; the flags loosen that for the lane types, vehicle types and categories.
		/// </summary>
		public bool StrictCheckType(LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, bool anyLaneType, bool anyVehicleType, bool anyVehicleCategory)
		{
			if (!CheckType(laneTypes, vehicleTypes, vehicleCategories))
			{
				return false;
			}
			// Any bit of the lane outside the asked set fails it. A lane of Vehicle and Parking
			// asked for Vehicle alone fails unless anyLaneType is true.
			if (!anyLaneType && (m_laneType & ~laneTypes) != 0)
			{
				return false;
			}
			if (!anyVehicleType && (m_vehicleType & ~vehicleTypes) != 0)
			{
				return false;
			}
			// This uses the derived vehicleCategory property, not the raw configured categories.
			if (!anyVehicleCategory && (vehicleCategory & ~vehicleCategories) != 0)
			{
				return false;
			}
			return true;
		}
	}

	// The categories of vehicles that a lane of the given vehicle types can carry.
	private static VehicleInfo.VehicleCategory VehicleCategoryOf(VehicleInfo.VehicleType vehicleTypes)
	{
		// Each vehicle type bit adds the matching category. Types not listed here add nothing.
		VehicleInfo.VehicleCategory result = VehicleInfo.VehicleCategory.None;
		if ((vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
		{
			result |= VehicleInfo.VehicleCategory.RoadTransport;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Bicycle) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Bicycle;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Train) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Trains;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Tram) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Tram;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Metro) != 0)
		{
			result |= VehicleInfo.VehicleCategory.MetroTrain;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Monorail) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Monorail;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Plane) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Planes;
		}
		if ((vehicleTypes & VehicleInfo.VehicleType.Ship) != 0)
		{
			result |= VehicleInfo.VehicleCategory.Ships;
		}
		// When no type maps to a category the result is All, so the intersection in
		// vehicleCategory leaves the lane's own categories as configured.
		return (result == VehicleInfo.VehicleCategory.None) ? VehicleInfo.VehicleCategory.All : result;
	}

	/// <summary>
	/// The meshes a combined LOD batch draws: one, four or eight copies merged, and the
	/// single copy's data for the render groups.
	/// </summary>
	public class LodMesh
	{
		public Mesh m_mesh1;

		public Mesh m_mesh4;

		public Mesh m_mesh8;

		public RenderGroup.MeshData m_data;
	}

	/// <summary>
	/// The mesh, material and layer that identify which pieces can share one LOD batch.
	/// </summary>
	public class LodKey
	{
		public LodMesh m_mesh;

		public Material m_material;

		public int m_layer;
	}

	/// <summary>
	/// A batch of far-away pieces that share one LOD mesh and material: each piece adds its
	/// matrices and position, and the batch is drawn at once when full or at the frame's end.
	/// </summary>
	public class LodValue
	{
		/// <summary>
		/// Sets the size of each per-instance array below, so one batch holds at most 16 pieces.
		/// </summary>
		public const int MAX_COUNT = 16;

		public LodKey m_key;

		public Material m_material;

		public int m_lodCount;

		/// <summary>
		/// Min and max start inverted, so the first piece's bounds replace them whole through Min
		/// and Max.
		/// </summary>
		public Vector3 m_lodMin = new Vector3(100000f, 100000f, 100000f);

		public Vector3 m_lodMax = new Vector3(-100000f, -100000f, -100000f);

		public Matrix4x4[] m_leftMatrices = new Matrix4x4[MAX_COUNT];

		public Matrix4x4[] m_rightMatrices = new Matrix4x4[MAX_COUNT];

		public Vector4[] m_meshScales = new Vector4[MAX_COUNT];

		public Vector4[] m_objectIndices = new Vector4[MAX_COUNT];

		public Vector4[] m_meshLocations = new Vector4[MAX_COUNT];

		public Texture m_surfaceTexA;

		public Texture m_surfaceTexB;

		public Vector4 m_surfaceMapping;

		public Texture m_heightMap;

		public Vector4 m_heightMapping;

		public LodValue(Mesh lodMesh, Material material, int layer)
		{
			m_key = new LodKey();
			m_key.m_mesh = new LodMesh();
			// With a single source mesh, all three merge sizes refer to the same LOD mesh.
			m_key.m_mesh.m_mesh1 = lodMesh;
			m_key.m_mesh.m_mesh4 = lodMesh;
			m_key.m_mesh.m_mesh8 = lodMesh;
			m_key.m_mesh.m_data = new RenderGroup.MeshData(lodMesh);
			m_key.m_material = material;
			m_key.m_layer = layer;
			// The batch's material starts as the key's material.
			m_material = material;
		}
	}

	[Serializable]
	public class Segment
	{
		public Mesh m_mesh;

		public Mesh m_lodMesh;

		public Material m_material;

		public Material m_lodMaterial;

		[BitMask, CustomizableProperty("Forward Required", "Properties")]
		public NetSegment.Flags m_forwardRequired;

		[BitMask, CustomizableProperty("Forward Forbidden", "Properties")]
		public NetSegment.Flags m_forwardForbidden;

		[BitMask, CustomizableProperty("Backward Required", "Properties")]
		public NetSegment.Flags m_backwardRequired;

		[BitMask, CustomizableProperty("Backward Forbidden", "Properties")]
		public NetSegment.Flags m_backwardForbidden;

		[CustomizableProperty("Empty Transparent", "Properties")]
		public bool m_emptyTransparent;

		[CustomizableProperty("Disable Bend Nodes", "Properties")]
		public bool m_disableBendNodes;

		[CustomizableProperty("Require Wind Speed", "Properties")]
		public bool m_requireWindSpeed;

		[CustomizableProperty("Require Surface Maps", "Properties")]
		public bool m_requireSurfaceMaps;

		[NonSerialized]
		public float m_lodRenderDistance;

		[NonSerialized]
		public LodValue m_combinedLod;

		[NonSerialized]
		public bool m_requireHeightMap;

		[NonSerialized]
		public int m_layer;

		[NonSerialized]
		public Mesh m_segmentMesh;

		[NonSerialized]
		public Material m_segmentMaterial;

		public bool CheckFlags(NetSegment.Flags flags, out bool turnAround)
		{
			// A side matches when all its required bits are set and none of its forbidden bits
			// are. The forward side is tested first, so when both match, turnAround stays false.
			if ((flags & (m_forwardRequired | m_forwardForbidden)) == m_forwardRequired)
			{
				turnAround = false;
				return true;
			}
			if ((flags & (m_backwardRequired | m_backwardForbidden)) == m_backwardRequired)
			{
				turnAround = true;
				return true;
			}
			// When neither side matches, the output is false as well.
			turnAround = false;
			return false;
		}
	}

	[Serializable]
	public class Node
	{
		public Mesh m_mesh;

		public Mesh m_lodMesh;

		public Material m_material;

		public Material m_lodMaterial;

		[BitMask, CustomizableProperty("Flags Required", "Properties")]
		public NetNode.Flags m_flagsRequired;

		[BitMask, CustomizableProperty("Flags Required 2", "Properties")]
		public NetNode.Flags2 m_flagsRequired2;

		[BitMask, CustomizableProperty("Flags Forbidden", "Properties")]
		public NetNode.Flags m_flagsForbidden;

		[BitMask, CustomizableProperty("Flags Forbidden 2", "Properties")]
		public NetNode.Flags2 m_flagsForbidden2;

		[BitMask, CustomizableProperty("Connect Group", "Properties")]
		public ConnectGroup m_connectGroup;

		[CustomizableProperty("Direct Connect", "Properties")]
		public bool m_directConnect;

		[CustomizableProperty("Empty Transparent", "Properties")]
		public bool m_emptyTransparent;

		[CustomizableProperty("Require Wind Speed", "Properties")]
		public bool m_requireWindSpeed;

		[CustomizableProperty("Require Surface Maps", "Properties")]
		public bool m_requireSurfaceMaps;

		/// <summary>
		/// Names of nets this mesh is drawn beside; empty means any.
		/// </summary>
		[CustomizableProperty("Tags", "Properties")]
		public string[] m_tags;

		[NonSerialized]
		public float m_lodRenderDistance;

		[NonSerialized]
		public LodValue m_combinedLod;

		[NonSerialized]
		public bool m_requireHeightMap;

		[NonSerialized]
		public int m_layer;

		[NonSerialized]
		public Mesh m_nodeMesh;

		[NonSerialized]
		public Material m_nodeMaterial;

		public NetNode.FlagsLong flagsRequired
		{
			get
			{
				// Merges the two flag sets into one long mask, so the check below tests both sets
				// at once.
				return NetNode.GetFlags(m_flagsRequired, m_flagsRequired2);
			}
		}

		public NetNode.FlagsLong flagsForbidden
		{
			get
			{
				return NetNode.GetFlags(m_flagsForbidden, m_flagsForbidden2);
			}
		}

		public bool CheckFlags(NetNode.FlagsLong flags)
		{
			// The same rule as the segment check: required bits set and forbidden bits clear, with
			// no turnaround case.
			return (flags & (flagsRequired | flagsForbidden)) == flagsRequired;
		}

		/// <summary>
		/// True when the mesh has no tags or one of them names the other net at the node.
		/// </summary>
		public bool CheckTags(ushort nodeID, ref NetNode node, NetInfo otherInfo)
		{
			if (m_tags == null || m_tags.Length == 0)
			{
				return true;
			}
			// A null other net gives a null name, which matches only a null entry in the tags.
			string otherName = (otherInfo == null) ? null : otherInfo.name;
			for (int i = 0; i < m_tags.Length; i++)
			{
				if (m_tags[i] == otherName)
				{
					return true;
				}
			}
			return false;
		}
	}
}
