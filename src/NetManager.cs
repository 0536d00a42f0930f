/*
 * Keeps the network's nodes, segments and lanes in three pooled buffers where slot 0 means none,
 * and files nodes and segments in per-cell linked lists of a square grid so that position queries
 * only walk nearby cells. Creating, moving or releasing a piece keeps the grid lists, each node's
 * eight segment slots and the lane chains in step, then marks the piece in a bitset instead of
 * updating it at once. On the simulation thread SimulationStepImpl works those marks off, segments
 * before nodes, recalculating shapes, flags, lanes and renderers, and then steps a 1/256 slice of
 * both buffers through their AIs. The nested Data class writes and reads the used slots, and
 * AfterLoad rebuilds counts and grids and marks every piece for a full update pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Holds every node, segment and lane of the roads, tracks, paths and lines, with the grids that
/// find them by position; creates, releases and splits them, brings their flags, lanes and
/// renderers up to date when they change, and steps each one's AI on the simulation thread.
/// </summary>
public class NetManager : SimulationManagerBase<NetManager, NetProperties>, ISimulationManager, IRenderableManager, ITerrainManager
{
	/// <summary>
	/// Node ids are ushort; 32768 / 64 gives 512 whole words for the node bitset, and the frame
	/// slicing gives 128 nodes per frame.
	/// </summary>
	public const int MAX_NODE_COUNT = 32768;

	/// <summary>
	/// 36864 is 576 × 64, so the segment bitsets split into whole 64-bit words, and 36864 / 256
	/// gives 144 segments per simulation frame.
	/// </summary>
	public const int MAX_SEGMENT_COUNT = 36864;

	/// <summary>
	/// Lane ids are uint but are saved in 24 bits; 262144 stays well under the 16777216 values that
	/// 24 bits hold.
	/// </summary>
	public const int MAX_LANE_COUNT = 262144;

	/// <summary>
	/// 270 cells of 64 units span 17280 units, centred on the origin, so each axis runs from -8640
	/// to 8640.
	/// </summary>
	public const int NODEGRID_RESOLUTION = 270;

	public const float NODEGRID_CELL_SIZE = 64f;

	// Headroom kept below the buffer sizes, so one tool action can never run a buffer dry.
	private const int LIMIT_MARGIN = 1000;

	/// <summary>
	/// Used slots, rewritten as ItemCount() - 1 after each create, release and load so that
	/// reserved slot 0 is not counted; the save writes it as the record count, so it must match the
	/// slots with flags set.
	/// </summary>
	public int m_nodeCount;

	public int m_segmentCount;

	public int m_laneCount;

	/// <summary>
	/// Pool indexed by node id; a slot whose m_flags is None is treated as free throughout this
	/// class.
	/// </summary>
	[NonSerialized]
	public Array16<NetNode> m_nodes;

	[NonSerialized]
	public Array16<NetSegment> m_segments;

	/// <summary>
	/// Pool indexed by lane id; lanes of one segment form a chain through m_nextLane, and a lane
	/// with m_flags 0 is free.
	/// </summary>
	[NonSerialized]
	public Array32<NetLane> m_lanes;

	/// <summary>
	/// Heads of the node lists of each 64-unit cell of the 270 × 270 grid, linked through
	/// NetNode.m_nextGridNode.
	/// </summary>
	[NonSerialized]
	public ushort[] m_nodeGrid;

	/// <summary>
	/// The same for segments, by their middle position, linked through m_nextGridSegment.
	/// </summary>
	[NonSerialized]
	public ushort[] m_segmentGrid;

	/// <summary>
	/// One bit per node: word node &gt;&gt; 6, bit node &amp; 63. UpdateNode sets it,
	/// UpdateMarkedNodes and ReleaseNode clear it.
	/// </summary>
	[NonSerialized]
	public ulong[] m_updatedNodes;

	[NonSerialized]
	public ulong[] m_updatedSegments;

	/// <summary>
	/// One bit per segment that a tool adjusted this action, so that one action upgrades a segment
	/// once.
	/// </summary>
	[NonSerialized]
	public ulong[] m_adjustedSegments;

	/// <summary>
	/// Set together with any node mark, so the simulation step can skip scanning the 512 words when
	/// nothing changed; cleared before the pass so marks made during it are seen next step.
	/// </summary>
	[NonSerialized]
	public bool m_nodesUpdated;

	[NonSerialized]
	public bool m_segmentsUpdated;

	[NonSerialized]
	public float[] m_angleBuffer;

	[NonSerialized]
	public bool m_treatWetAsSnow;

	/// <summary>
	/// Frames left in which the wetness colours are refreshed in batches; a segment sets it when
	/// its wetness changes a little.
	/// </summary>
	[NonSerialized]
	public int m_wetnessChanged;

	[NonSerialized]
	public ushort m_visibleTrafficLightNode;

	[NonSerialized]
	public ushort m_visibleRoadNameSegment;

	[NonSerialized]
	public FastList<uint> m_nameInstanceBuffer;

	[NonSerialized]
	public HashSet<ushort> m_updateNameVisibility;

	[NonSerialized]
	public bool m_roadNamesVisibleSetting = true;

	[NonSerialized]
	public bool RenderDirectionArrowsInfo;

	[NonSerialized]
	public PathVisualizer PathVisualizer;

	[NonSerialized]
	public NetAdjust NetAdjust;

	[NonSerialized]
	public MaterialPropertyBlock m_materialBlock;

	[NonSerialized]
	public int m_arrowLayer;

	[NonSerialized]
	public ServiceTypeGuide m_optionsNotUsed;

	[NonSerialized]
	public NetSegmentInstanceGuide m_roadDestroyed;

	[NonSerialized]
	public ServiceTypeGuide m_roadDestroyed2;

	[NonSerialized]
	public NetSegmentInstanceGuide m_shortRoadTraffic;

	[NonSerialized]
	public NetNodeInstanceGuide m_outsideNodeNotConnected;

	[NonSerialized]
	public ServiceTypeGuide m_elevationNotUsed;

	[NonSerialized]
	public ServiceTypeGuide m_manualUpgrade;

	[NonSerialized]
	public GenericGuide m_onewayRoadPlacement;

	[NonSerialized]
	public GenericGuide m_visualAids;

	[NonSerialized]
	public GenericGuide m_yieldLights;

	[NonSerialized]
	public GenericGuide m_upgradeExistingRoad;

	/// <summary>
	/// Shader property ids, looked up by name once in Awake and reused wherever material properties
	/// are set.
	/// </summary>
	[NonSerialized]
	public int ID_LeftMatrix;

	[NonSerialized]
	public int ID_RightMatrix;

	[NonSerialized]
	public int ID_LeftMatrixB;

	[NonSerialized]
	public int ID_RightMatrixB;

	[NonSerialized]
	public int ID_MeshScale;

	[NonSerialized]
	public int ID_CenterPos;

	[NonSerialized]
	public int ID_SideScale;

	[NonSerialized]
	public int ID_ObjectIndex;

	[NonSerialized]
	public int ID_Color;

	[NonSerialized]
	public int ID_MainTex;

	[NonSerialized]
	public int ID_XYSMap;

	[NonSerialized]
	public int ID_APRMap;

	[NonSerialized]
	public int ID_SurfaceTexA;

	[NonSerialized]
	public int ID_SurfaceTexB;

	[NonSerialized]
	public int ID_SurfaceMapping;

	[NonSerialized]
	public int ID_HeightMap;

	[NonSerialized]
	public int ID_HeightMapping;

	[NonSerialized]
	public int ID_LeftMatrices;

	[NonSerialized]
	public int ID_RightMatrices;

	[NonSerialized]
	public int ID_MeshScales;

	[NonSerialized]
	public int ID_ObjectIndices;

	[NonSerialized]
	public int ID_MeshLocations;

	// Segments of each service and sub-service that someone asked to keep a list of.
	private Dictionary<int, FastList<ushort>> m_serviceSegments;

	// Nodes per 1920-unit map tile, by service and sub-service.
	private Dictionary<long, int> m_tileNodeCount;

	/// <summary>
	/// Nodes and segments waiting for a colour refresh; every access holds its lock, so
	/// AddSmoothColor can fill it while UpdateSmoothColors drains it.
	/// </summary>
	private HashSet<InstanceID> m_smoothColors;

	/// <summary>
	/// Allocates every buffer, grid and bitset at full size up front, so no later call grows them,
	/// and ends by taking slot 0 of each pool.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_nodes = new Array16<NetNode>(MAX_NODE_COUNT);
		m_segments = new Array16<NetSegment>(MAX_SEGMENT_COUNT);
		m_lanes = new Array32<NetLane>(MAX_LANE_COUNT);
		m_nodeGrid = new ushort[NODEGRID_RESOLUTION * NODEGRID_RESOLUTION];
		m_segmentGrid = new ushort[NODEGRID_RESOLUTION * NODEGRID_RESOLUTION];
		m_updatedNodes = new ulong[MAX_NODE_COUNT / 64];
		m_updatedSegments = new ulong[MAX_SEGMENT_COUNT / 64];
		m_adjustedSegments = new ulong[MAX_SEGMENT_COUNT / 64];
		m_angleBuffer = new float[16];
		m_nameInstanceBuffer = new FastList<uint>();
		m_updateNameVisibility = new HashSet<ushort>();
		m_serviceSegments = new Dictionary<int, FastList<ushort>>();
		m_tileNodeCount = new Dictionary<long, int>();
		m_smoothColors = new HashSet<InstanceID>();
		PathVisualizer = new PathVisualizer();
		NetAdjust = new NetAdjust();
		m_materialBlock = new MaterialPropertyBlock();
		m_arrowLayer = LayerMask.NameToLayer("Road");
		m_optionsNotUsed = new ServiceTypeGuide();
		m_roadDestroyed = new NetSegmentInstanceGuide();
		m_roadDestroyed2 = new ServiceTypeGuide();
		m_shortRoadTraffic = new NetSegmentInstanceGuide();
		m_outsideNodeNotConnected = new NetNodeInstanceGuide();
		m_elevationNotUsed = new ServiceTypeGuide();
		m_manualUpgrade = new ServiceTypeGuide();
		m_onewayRoadPlacement = new GenericGuide();
		m_visualAids = new GenericGuide();
		m_yieldLights = new GenericGuide();
		m_upgradeExistingRoad = new GenericGuide();
		ID_LeftMatrix = Shader.PropertyToID("_LeftMatrix");
		ID_RightMatrix = Shader.PropertyToID("_RightMatrix");
		ID_LeftMatrixB = Shader.PropertyToID("_LeftMatrixB");
		ID_RightMatrixB = Shader.PropertyToID("_RightMatrixB");
		ID_MeshScale = Shader.PropertyToID("_MeshScale");
		ID_CenterPos = Shader.PropertyToID("_CenterPos");
		ID_SideScale = Shader.PropertyToID("_SideScale");
		ID_ObjectIndex = Shader.PropertyToID("_ObjectIndex");
		ID_Color = Shader.PropertyToID("_Color");
		ID_MainTex = Shader.PropertyToID("_MainTex");
		ID_XYSMap = Shader.PropertyToID("_XYSMap");
		ID_APRMap = Shader.PropertyToID("_APRMap");
		ID_SurfaceTexA = Shader.PropertyToID("_SurfaceTexA");
		ID_SurfaceTexB = Shader.PropertyToID("_SurfaceTexB");
		ID_SurfaceMapping = Shader.PropertyToID("_SurfaceMapping");
		ID_HeightMap = Shader.PropertyToID("_HeightMap");
		ID_HeightMapping = Shader.PropertyToID("_HeightMapping");
		ID_LeftMatrices = Shader.PropertyToID("_LeftMatrices");
		ID_RightMatrices = Shader.PropertyToID("_RightMatrices");
		ID_MeshScales = Shader.PropertyToID("_MeshScales");
		ID_ObjectIndices = Shader.PropertyToID("_ObjectIndices");
		ID_MeshLocations = Shader.PropertyToID("_MeshLocations");
		// Index 0 of each buffer is reserved so that 0 always means "none".
		m_nodes.CreateItem(out ushort _);
		m_segments.CreateItem(out ushort _);
		m_lanes.CreateItem(out uint _);
	}

	public static int GridIndex(float coordinate)
	{
		// Truncates toward zero and then clamps. Example: -100 gives -1.5625 + 135 = 133.4375,
		// cell 133; 0 gives cell 135; anything beyond ±8640 lands in cell 0 or 269.
		return Mathf.Clamp((int)(coordinate / NODEGRID_CELL_SIZE + NODEGRID_RESOLUTION * 0.5f), 0, NODEGRID_RESOLUTION - 1);
	}

	/// <summary>
	/// False when the node or segment buffer is too near full for another tool action.
	/// </summary>
	public bool CheckLimits()
	{
		// Lanes get eight times the margin, since one segment holds several lanes: 262144 - 8000 =
		// 254144.
		return m_nodeCount < MAX_NODE_COUNT - LIMIT_MARGIN && m_segmentCount < MAX_SEGMENT_COUNT - LIMIT_MARGIN && m_laneCount < MAX_LANE_COUNT - LIMIT_MARGIN * 8;
	}

	/// <summary>
	/// Returns false with node 0 when the pool is full; otherwise the node starts Created with flat
	/// square bounds twice its half width across, is filed in the grid, given to its AI, counted
	/// and marked for the update pass.
	/// </summary>
	public bool CreateNode(out ushort node, ref Randomizer randomizer, NetInfo info, Vector3 position, uint buildIndex)
	{
		if (!m_nodes.CreateItem(out node, ref randomizer))
		{
			node = 0;
			return false;
		}
		NetNode data = default(NetNode);
		data.m_flags = NetNode.Flags.Created;
		data.Info = info;
		data.m_position = position;
		data.m_buildIndex = buildIndex;
		data.m_bounds = new Bounds(position, new Vector3(info.m_halfWidth * 2f, 0f, info.m_halfWidth * 2f));
		m_nodes.m_buffer[node] = data;
		// InitializeNode files the node by m_position, so the data must already be in the buffer.
		InitializeNode(node, ref m_nodes.m_buffer[node]);
		info.m_netAI.CreateNode(node, ref m_nodes.m_buffer[node]);
		m_nodeCount = (int)(m_nodes.ItemCount() - 1);
		UpdateNode(node);
		return true;
	}

	/// <summary>
	/// Does nothing for a free slot. Otherwise the node is flagged Deleted, loses its segments, AI
	/// data, building and lane link, leaves the grid and its bitset, and only then is its slot
	/// zeroed and returned to the pool.
	/// </summary>
	public void ReleaseNode(ushort node)
	{
		ref NetNode data = ref m_nodes.m_buffer[node];
		if (data.m_flags == NetNode.Flags.None)
		{
			return;
		}
		InstanceID id = default(InstanceID);
		id.NetNode = node;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		data.m_flags |= NetNode.Flags.Deleted;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment != 0)
			{
				// keepNodes is true so that ReleaseOrUpdateNode only marks this node instead of
				// releasing it a second time in the middle of its own release.
				ReleaseSegment(segment, true);
			}
		}
		NetInfo info = data.Info;
		if (info != null)
		{
			info.m_netAI.ReleaseNode(node, ref data);
		}
		// A null building with zero offset removes whatever building the node carried.
		data.UpdateBuilding(node, null, 0f);
		if (data.m_lane != 0)
		{
			RemoveLaneNode(node, ref data);
		}
		FinalizeNode(node, ref data);
		// The segment releases above marked this node through UpdateNode; the bit is cleared here
		// so the freed slot is not left marked.
		m_updatedNodes[node >> 6] &= ~(1uL << node);
		// Writing default through the ref sets the flags to None, which every check in this class
		// reads as a free slot.
		data = default(NetNode);
		m_nodes.ReleaseItem(node);
		m_nodeCount = (int)(m_nodes.ItemCount() - 1);
	}

	/// <summary>
	/// Unlinks the node from the singly linked node list of its lane, either at the head (the
	/// lane's m_nodes) or after its predecessor; the guard ends the walk after MAX_NODE_COUNT
	/// steps, and the node's own links are zeroed either way.
	/// </summary>
	private void RemoveLaneNode(ushort node, ref NetNode data)
	{
		ushort previous = 0;
		ushort current = m_lanes.m_buffer[data.m_lane].m_nodes;
		int guard = 0;
		while (current != 0)
		{
			ushort next = m_nodes.m_buffer[current].m_nextLaneNode;
			if (current == node)
			{
				if (previous == 0)
				{
					m_lanes.m_buffer[data.m_lane].m_nodes = next;
				}
				else
				{
					m_nodes.m_buffer[previous].m_nextLaneNode = next;
				}
				break;
			}
			previous = current;
			current = next;
			if (++guard > MAX_NODE_COUNT)
			{
				break;
			}
		}
		data.m_lane = 0;
		data.m_nextLaneNode = 0;
	}

	public bool CreateSegment(out ushort segment, ref Randomizer randomizer, NetInfo info, TreeInfo treeInfo, ushort startNode, ushort endNode, Vector3 startDirection, Vector3 endDirection, uint buildIndex, uint modifiedIndex, bool invert)
	{
		// Rejects a loop onto one node, id 0 for either end, and an end that already fills all
		// eight segment slots; segment is then 0.
		if (startNode == endNode || startNode == 0 || endNode == 0 || m_nodes.m_buffer[startNode].CountSegments() >= 8 || m_nodes.m_buffer[endNode].CountSegments() >= 8)
		{
			segment = 0;
			return false;
		}
		if (!m_segments.CreateItem(out segment, ref randomizer))
		{
			segment = 0;
			return false;
		}
		NetSegment data = default(NetSegment);
		data.m_flags = NetSegment.Flags.Created;
		if (invert)
		{
			data.m_flags |= NetSegment.Flags.Invert;
		}
		data.Info = info;
		// ushort.MaxValue stands for no tree, so a real prefab index is clamped to 65534 to keep
		// it distinct from that value.
		data.m_treeInfoIndex = (treeInfo == null) ? ushort.MaxValue : (ushort)Mathf.Clamp(treeInfo.m_prefabDataIndex, 0, 65534);
		data.m_startNode = startNode;
		data.m_endNode = endNode;
		data.m_startDirection = startDirection;
		data.m_endDirection = endDirection;
		data.m_buildIndex = buildIndex;
		data.m_modifiedIndex = modifiedIndex;
		// A new segment starts at full condition, the byte maximum.
		data.m_condition = 255;
		m_segments.m_buffer[segment] = data;
		// Each node takes the segment into a free slot, which the CountSegments check above left
		// room for.
		m_nodes.m_buffer[startNode].AddSegment(segment);
		m_nodes.m_buffer[endNode].AddSegment(segment);
		// InitializeSegment files the segment by m_middlePosition, so the shape is calculated
		// before it is filed.
		m_segments.m_buffer[segment].CalculateSegment(segment);
		InitializeSegment(segment, ref m_segments.m_buffer[segment]);
		info.m_netAI.CreateSegment(segment, ref m_segments.m_buffer[segment]);
		// Lanes are built after the AI's CreateSegment hook has run on the data.
		m_segments.m_buffer[segment].UpdateLanes(segment, false);
		m_segmentCount = (int)(m_segments.ItemCount() - 1);
		UpdateSegment(segment);
		return true;
	}

	/// <summary>
	/// Releases the segment with its lanes and zone blocks; its nodes go too when it was their
	/// last segment, unless keepNodes.
	/// </summary>
	public void ReleaseSegment(ushort segment, bool keepNodes)
	{
		// Does nothing for a free slot. The order is: AI release, zone blocks, lanes, detaching
		// from both nodes, leaving the grid and the service lists, clearing both bitsets, freeing
		// the slot, and last the two end nodes.
		ref NetSegment data = ref m_segments.m_buffer[segment];
		if (data.m_flags == NetSegment.Flags.None)
		{
			return;
		}
		InstanceID id = default(InstanceID);
		id.NetSegment = segment;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		data.m_flags |= NetSegment.Flags.Deleted;
		NetInfo info = data.Info;
		if (info != null)
		{
			info.m_netAI.ReleaseSegment(segment, ref data);
		}
		ZoneManager zoneManager = Singleton<ZoneManager>.instance;
		// Each of the four blocks is released once and zeroed, so a block id of 0 is skipped.
		ReleaseBlock(zoneManager, ref data.m_blockStartLeft);
		ReleaseBlock(zoneManager, ref data.m_blockStartRight);
		ReleaseBlock(zoneManager, ref data.m_blockEndLeft);
		ReleaseBlock(zoneManager, ref data.m_blockEndRight);
		if (data.m_lanes != 0)
		{
			ReleaseLanes(data.m_lanes);
			data.m_lanes = 0;
		}
		ushort startNode = data.m_startNode;
		ushort endNode = data.m_endNode;
		m_nodes.m_buffer[startNode].RemoveSegment(segment);
		m_nodes.m_buffer[endNode].RemoveSegment(segment);
		FinalizeSegment(segment, ref data);
		RemoveServiceSegment(segment);
		// The adjusted bit is cleared too, so a new segment that reuses this slot is not taken as
		// already adjusted in the same action.
		m_updatedSegments[segment >> 6] &= ~(1uL << segment);
		m_adjustedSegments[segment >> 6] &= ~(1uL << segment);
		data = default(NetSegment);
		m_segments.ReleaseItem(segment);
		m_segmentCount = (int)(m_segments.ItemCount() - 1);
		// The ends are handled after the slot is freed, so CountSegments no longer sees this
		// segment; with keepNodes false a node left with no segments and not Untouchable is
		// released, any other is marked for update.
		ReleaseOrUpdateNode(startNode, keepNodes);
		ReleaseOrUpdateNode(endNode, keepNodes);
	}

	private static void ReleaseBlock(ZoneManager zoneManager, ref ushort block)
	{
		// Zero means no block; the ref is zeroed after release so the segment keeps no stale block
		// id.
		if (block != 0)
		{
			zoneManager.ReleaseBlock(block);
			block = 0;
		}
	}

	private void ReleaseOrUpdateNode(ushort node, bool keepNode)
	{
		// A node already freed (flags None) is left alone.
		if (m_nodes.m_buffer[node].m_flags == NetNode.Flags.None)
		{
			return;
		}
		if (!keepNode && m_nodes.m_buffer[node].CountSegments() == 0 && (m_nodes.m_buffer[node].m_flags & NetNode.Flags.Untouchable) == 0)
		{
			ReleaseNode(node);
		}
		else
		{
			UpdateNode(node);
		}
	}

	/// <summary>
	/// Creates a chain of lanes for the segment, linked through m_nextLane; firstLane is its head.
	/// </summary>
	public bool CreateLanes(out uint firstLane, ref Randomizer randomizer, ushort segment, int count)
	{
		// Example: count 3 gives lanes a → b → c with firstLane a. If the pool runs out part way,
		// the lanes made so far are released and firstLane is 0; count 0 returns true with
		// firstLane 0.
		firstLane = 0;
		uint previous = 0;
		for (int i = 0; i < count; i++)
		{
			if (!m_lanes.CreateItem(out uint lane, ref randomizer))
			{
				if (firstLane != 0)
				{
					ReleaseLanes(firstLane);
					firstLane = 0;
				}
				return false;
			}
			// The slot is reset before use, so no field from an earlier lane in that slot
			// survives.
			m_lanes.m_buffer[lane] = default(NetLane);
			m_lanes.m_buffer[lane].m_flags = (ushort)NetLane.Flags.Created;
			m_lanes.m_buffer[lane].m_segment = segment;
			if (previous == 0)
			{
				firstLane = lane;
			}
			else
			{
				m_lanes.m_buffer[previous].m_nextLane = lane;
			}
			previous = lane;
		}
		m_laneCount = (int)(m_lanes.ItemCount() - 1);
		return true;
	}

	public void ReleaseLanes(uint firstLane)
	{
		// Walks the chain from firstLane; each lane first frees the nodes on its node list by
		// zeroing their lane link, then is cleared and returned to the pool. The guard stops after
		// MAX_LANE_COUNT lanes.
		uint lane = firstLane;
		int guard = 0;
		while (lane != 0)
		{
			// The next link is read before the lane is cleared, since clearing zeroes m_nextLane.
			uint next = m_lanes.m_buffer[lane].m_nextLane;
			ushort laneNode = m_lanes.m_buffer[lane].m_nodes;
			while (laneNode != 0)
			{
				ushort nextNode = m_nodes.m_buffer[laneNode].m_nextLaneNode;
				m_nodes.m_buffer[laneNode].m_lane = 0;
				m_nodes.m_buffer[laneNode].m_nextLaneNode = 0;
				laneNode = nextNode;
			}
			m_lanes.m_buffer[lane] = default(NetLane);
			m_lanes.ReleaseItem(lane);
			lane = next;
			if (++guard > MAX_LANE_COUNT)
			{
				break;
			}
		}
		m_laneCount = (int)(m_lanes.ItemCount() - 1);
	}

	private void InitializeNode(ushort node, ref NetNode data)
	{
		// Pushes the node on the front of its cell's list; the cell index is row z times 270 plus
		// column x.
		int index = GridIndex(data.m_position.z) * NODEGRID_RESOLUTION + GridIndex(data.m_position.x);
		data.m_nextGridNode = m_nodeGrid[index];
		m_nodeGrid[index] = node;
	}

	private void FinalizeNode(ushort node, ref NetNode data)
	{
		// The cell comes from the current position, so this must run before the position changes,
		// or the node would be looked for in the wrong list.
		int index = GridIndex(data.m_position.z) * NODEGRID_RESOLUTION + GridIndex(data.m_position.x);
		UnlinkFromGrid(m_nodeGrid, index, node, data.m_nextGridNode, i => m_nodes.m_buffer[i].m_nextGridNode, (i, next) => m_nodes.m_buffer[i].m_nextGridNode = next, MAX_NODE_COUNT + 1);
		data.m_nextGridNode = 0;
	}

	private void InitializeSegment(ushort segment, ref NetSegment data)
	{
		// Segments are filed by their middle only, so a long segment can reach cells beyond the
		// one it is listed in.
		int index = GridIndex(data.m_middlePosition.z) * NODEGRID_RESOLUTION + GridIndex(data.m_middlePosition.x);
		data.m_nextGridSegment = m_segmentGrid[index];
		m_segmentGrid[index] = segment;
	}

	private void FinalizeSegment(ushort segment, ref NetSegment data)
	{
		int index = GridIndex(data.m_middlePosition.z) * NODEGRID_RESOLUTION + GridIndex(data.m_middlePosition.x);
		UnlinkFromGrid(m_segmentGrid, index, segment, data.m_nextGridSegment, i => m_segments.m_buffer[i].m_nextGridSegment, (i, next) => m_segments.m_buffer[i].m_nextGridSegment = next, MAX_SEGMENT_COUNT + 1);
		data.m_nextGridSegment = 0;
	}

	/// <summary>
	/// Moves a node: it leaves its grid cell, takes the new position, and it and its segments are
	/// updated.
	/// </summary>
	public void MoveNode(ushort node, Vector3 position)
	{
		// Leaves the grid under the old position before m_position is overwritten, then is filed
		// under the new one.
		FinalizeNode(node, ref m_nodes.m_buffer[node]);
		m_nodes.m_buffer[node].m_position = position;
		InitializeNode(node, ref m_nodes.m_buffer[node]);
		for (int i = 0; i < 8; i++)
		{
			ushort segment = m_nodes.m_buffer[node].GetSegment(i);
			if (segment != 0)
			{
				// Each attached segment's shape and middle move with the node, so it is refiled
				// the same way and marked.
				FinalizeSegment(segment, ref m_segments.m_buffer[segment]);
				m_segments.m_buffer[segment].CalculateSegment(segment);
				InitializeSegment(segment, ref m_segments.m_buffer[segment]);
				UpdateSegment(segment);
			}
		}
		UpdateNode(node);
	}

	public void UpdateNode(ushort node)
	{
		// Free slots are never marked, so the update pass meets only live nodes or ones released
		// after being marked.
		if (m_nodes.m_buffer[node].m_flags == NetNode.Flags.None)
		{
			return;
		}
		// Example: node 130 sets word 2, bit 2; C# keeps only the low six bits of a ulong shift
		// count, so 1uL << 130 equals 1uL << 2.
		m_updatedNodes[node >> 6] |= 1uL << node;
		m_nodesUpdated = true;
	}

	/// <summary>
	/// Marks the segment and both its nodes for the next update pass.
	/// </summary>
	public void UpdateSegment(ushort segment)
	{
		if (m_segments.m_buffer[segment].m_flags == NetSegment.Flags.None)
		{
			return;
		}
		m_updatedSegments[segment >> 6] |= 1uL << segment;
		m_segmentsUpdated = true;
		// Both ends are marked because their flags and shape depend on the segments joined to
		// them.
		UpdateNode(m_segments.m_buffer[segment].m_startNode);
		UpdateNode(m_segments.m_buffer[segment].m_endNode);
	}

	/// <summary>
	/// Works out the node's shape from its segments (end, middle, bend or junction, on the
	/// ground or raised), then lets its AI add its own flags.
	/// </summary>
	public void UpdateNodeFlags(ushort node)
	{
		ref NetNode data = ref m_nodes.m_buffer[node];
		if (data.m_flags == NetNode.Flags.None)
		{
			return;
		}
		NetInfo info = data.Info;
		if (info == null)
		{
			return;
		}
		// Starts from the current flags with every shape and ground flag cleared, so a node that
		// lost a segment does not keep an old shape flag.
		NetNode.Flags flags = data.m_flags & ~(NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.OnGround | NetNode.Flags.Underground);
		// Counts the used slots and remembers the first two segments, which is all the two-segment
		// case needs.
		int count = 0;
		ushort first = 0;
		ushort second = 0;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment != 0)
			{
				if (++count == 1)
				{
					first = segment;
				}
				else if (count == 2)
				{
					second = segment;
				}
			}
		}
		// One segment is an End, two a Middle or Bend, three or more a Junction; a node with no
		// segments gets no shape flag.
		if (count == 1)
		{
			flags |= NetNode.Flags.End;
		}
		else if (count == 2)
		{
			Vector3 firstDirection = m_segments.m_buffer[first].GetDirection(node);
			Vector3 secondDirection = m_segments.m_buffer[second].GetDirection(node);
			// Only x and z count. Example with unit directions: (1,0,0) and (-1,0,0) give -1,
			// below -0.999, so straight; (1,0,0) and (0,0,1) give 0, a bend.
			bool straight = firstDirection.x * secondDirection.x + firstDirection.z * secondDirection.z < -0.999f;
			// A straight joint between segments of different infos is still a Bend; only the same
			// info makes it Middle and Moveable.
			if (straight && m_segments.m_buffer[first].m_infoIndex == m_segments.m_buffer[second].m_infoIndex)
			{
				flags |= NetNode.Flags.Middle | NetNode.Flags.Moveable;
			}
			else
			{
				flags |= NetNode.Flags.Bend;
			}
		}
		else if (count >= 3)
		{
			flags |= NetNode.Flags.Junction;
		}
		// Underground wins over OnGround; a raised node that is not underground gets neither flag.
		if (info.m_netAI.IsUnderground())
		{
			flags |= NetNode.Flags.Underground;
		}
		else if (data.m_elevation == 0)
		{
			flags |= NetNode.Flags.OnGround;
		}
		data.m_flags = flags;
		// The AI runs last, so it sees the shape flags worked out above and can add its own.
		info.m_netAI.UpdateNodeFlags(node, ref data);
	}

	public void UpdateSegmentFlags(ushort segment)
	{
		ref NetSegment data = ref m_segments.m_buffer[segment];
		if (data.m_flags == NetSegment.Flags.None)
		{
			return;
		}
		NetInfo info = data.Info;
		if (info == null)
		{
			return;
		}
		info.m_netAI.UpdateSegmentFlags(segment, ref data);
	}

	/// <summary>
	/// Asks the render groups under the node to be built again; with updateGroup false only the
	/// node's colour is refreshed.
	/// </summary>
	public void UpdateNodeRenderer(ushort node, bool updateGroup)
	{
		if (m_nodes.m_buffer[node].m_flags == NetNode.Flags.None)
		{
			return;
		}
		// Segment render ids start at 49152 and node ids at 86016; 49152 + 36863 = 86015, so the
		// two ranges never overlap.
		Singleton<RenderManager>.instance.UpdateInstance(86016u + node);
		if (updateGroup)
		{
			NetInfo info = m_nodes.m_buffer[node].Info;
			if (info != null)
			{
				Vector3 position = m_nodes.m_buffer[node].m_position;
				// Both net and prop layers are rebuilt, since either may draw in the group under
				// the node.
				UpdateGroups(position, info.m_netLayers | info.m_propLayers);
			}
		}
	}

	public void UpdateSegmentRenderer(ushort segment, bool updateGroup)
	{
		if (m_segments.m_buffer[segment].m_flags == NetSegment.Flags.None)
		{
			return;
		}
		Singleton<RenderManager>.instance.UpdateInstance(49152u + segment);
		if (updateGroup)
		{
			NetInfo info = m_segments.m_buffer[segment].Info;
			if (info != null)
			{
				Vector3 position = m_segments.m_buffer[segment].m_middlePosition;
				UpdateGroups(position, info.m_netLayers | info.m_propLayers);
			}
		}
	}

	// The render groups are 45 × 45 cells over the same area as the 270-cell grid.
	private static void UpdateGroups(Vector3 position, int layers)
	{
		// Maps the 270-cell index onto 45 groups, six cells each. Example: cell 135 gives 135 × 45
		// / 270 = 22; cell 269 gives 44.
		int x = GridIndex(position.x) * 45 / NODEGRID_RESOLUTION;
		int z = GridIndex(position.z) * 45 / NODEGRID_RESOLUTION;
		for (int layer = 0; layer < 32; layer++)
		{
			// Each set bit of the layer mask rebuilds that layer's group at this spot.
			if ((layers & (1 << layer)) != 0)
			{
				Singleton<RenderManager>.instance.UpdateGroup(x, z, layer);
			}
		}
	}

	public void UpdateSegmentColors()
	{
		// Starts at 1, skipping the reserved slot; free slots are skipped inside the overload.
		for (int i = 1; i < MAX_SEGMENT_COUNT; i++)
		{
			UpdateSegmentColors((ushort)i);
		}
	}

	public void UpdateSegmentColors(ushort segment)
	{
		if (m_segments.m_buffer[segment].m_flags != NetSegment.Flags.None)
		{
			Singleton<RenderManager>.instance.UpdateInstance(49152u + segment);
		}
	}

	/// <summary>
	/// Refreshes the colour of every node and segment, as after an info view change.
	/// </summary>
	public void UpdateNodeColors()
	{
		RenderManager renderManager = Singleton<RenderManager>.instance;
		for (int i = 1; i < MAX_NODE_COUNT; i++)
		{
			if (m_nodes.m_buffer[i].m_flags != NetNode.Flags.None)
			{
				renderManager.UpdateInstance(86016u + (uint)i);
			}
		}
		for (int j = 1; j < MAX_SEGMENT_COUNT; j++)
		{
			if (m_segments.m_buffer[j].m_flags != NetSegment.Flags.None)
			{
				renderManager.UpdateInstance(49152u + (uint)j);
			}
		}
	}

	/// <summary>
	/// Queues a gradual colour change for a segment or node; the queue is worked off on the next
	/// simulation steps.
	/// </summary>
	public void AddSmoothColor(InstanceID id)
	{
		// Duplicates fall away in the set, so a piece queued twice is refreshed once.
		lock (m_smoothColors)
		{
			m_smoothColors.Add(id);
		}
	}

	public void UpdateSegmentNotifications(ushort segment, Notification.ProblemStruct oldProblems, Notification.ProblemStruct newProblems)
	{
		// The renderer and its groups are rebuilt only when the problem set actually changed.
		if (oldProblems != newProblems)
		{
			UpdateSegmentRenderer(segment, true);
		}
	}

	private static int ServiceKey(ItemClass.Service service, ItemClass.SubService subService)
	{
		// Service in the high 16 bits, sub-service in the low 16. Example: service 3 with
		// sub-service 5 gives 196608 | 5 = 196613.
		return ((int)service << 16) | (int)subService;
	}

	public FastList<ushort> GetServiceSegments(ItemClass.Service service, ItemClass.SubService subService)
	{
		int key = ServiceKey(service, subService);
		// Creates and stores an empty list on first request, so every later call returns the same
		// list.
		if (!m_serviceSegments.TryGetValue(key, out FastList<ushort> list))
		{
			list = new FastList<ushort>();
			m_serviceSegments[key] = list;
		}
		return list;
	}

	public void AddServiceSegment(ushort segment, ItemClass.Service service, ItemClass.SubService subService)
	{
		FastList<ushort> list = GetServiceSegments(service, subService);
		// A linear scan keeps each segment in a list at most once.
		for (int i = 0; i < list.m_size; i++)
		{
			if (list.m_buffer[i] == segment)
			{
				return;
			}
		}
		list.Add(segment);
	}

	public void RemoveServiceSegment(ushort segment, ItemClass.Service service, ItemClass.SubService subService)
	{
		RemoveFromList(GetServiceSegments(service, subService), segment);
	}

	private void RemoveServiceSegment(ushort segment)
	{
		// Releasing a segment does not know its service, so every list is searched.
		foreach (FastList<ushort> list in m_serviceSegments.Values)
		{
			RemoveFromList(list, segment);
		}
	}

	private static void RemoveFromList(FastList<ushort> list, ushort segment)
	{
		// Compacts in place and keeps the order. Example: [5, 7, 5, 9] without 5 becomes [7, 9],
		// and the two extra entries are dropped with RemoveLast.
		int count = 0;
		for (int i = 0; i < list.m_size; i++)
		{
			if (list.m_buffer[i] != segment)
			{
				list.m_buffer[count++] = list.m_buffer[i];
			}
		}
		while (list.m_size > count)
		{
			list.RemoveLast();
		}
	}

	/// <summary>
	/// Counts a node of the service in the 1920-unit map tile under the position.
	/// </summary>
	public void AddTileNode(Vector3 position, ItemClass.Service service, ItemClass.SubService subService)
	{
		// 9 × 9 tiles of 1920 units cover the same 17280 units as the grid. Example: x = 0 gives 0
		// / 1920 + 4.5 = 4.5, tile column 4, the centre.
		int x = Mathf.Clamp(Mathf.FloorToInt(position.x / 1920f + 4.5f), 0, 8);
		int z = Mathf.Clamp(Mathf.FloorToInt(position.z / 1920f + 4.5f), 0, 8);
		// The tile index fills the high 32 bits and the service key the low 32; the uint cast
		// keeps the key from sign-extending into the tile bits.
		long key = ((long)(z * 9 + x) << 32) | (uint)ServiceKey(service, subService);
		m_tileNodeCount.TryGetValue(key, out int count);
		m_tileNodeCount[key] = count + 1;
	}

	/// <summary>
	/// The segment's custom name, or the name its AI makes from the name seed.
	/// </summary>
	public string GetSegmentName(ushort segment)
	{
		if ((m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Created) == 0)
		{
			// A segment that is not Created has no name, so null.
			return null;
		}
		if ((m_segments.m_buffer[segment].m_flags & NetSegment.Flags.CustomName) != 0)
		{
			InstanceID id = default(InstanceID);
			id.NetSegment = segment;
			// When the instance manager returns no name, the generated name is used instead.
			string name = Singleton<InstanceManager>.instance.GetName(id);
			if (name != null)
			{
				return name;
			}
		}
		NetInfo info = m_segments.m_buffer[segment].Info;
		return (info == null) ? null : info.m_netAI.GenerateName(segment, ref m_segments.m_buffer[segment]);
	}

	/// <summary>
	/// True when the quad, between the heights, hits a segment of the given layers (and none of
	/// the excluded ones) other than the ignored ones; the bits of the hit segments are set in
	/// segmentMask.
	/// </summary>
	public bool OverlapQuad(Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, ItemClass.Layer layers, ItemClass.Layer excludedLayers, ushort ignoreNode1, ushort ignoreNode2, ushort ignoreSegment, ulong[] segmentMask)
	{
		// The box is widened by one 64-unit cell on each side, since segments are listed only in
		// the cell of their middle.
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		int minX = GridIndex(min.x - 64f);
		int minZ = GridIndex(min.y - 64f);
		int maxX = GridIndex(max.x + 64f);
		int maxZ = GridIndex(max.y + 64f);
		bool result = false;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ushort segment = m_segmentGrid[z * NODEGRID_RESOLUTION + x];
				int guard = 0;
				while (segment != 0)
				{
					if (OverlapSegment(segment, quad, minY, maxY, collisionType, layers, excludedLayers, ignoreNode1, ignoreNode2, ignoreSegment))
					{
						// With no mask the first hit ends the search; with a mask every cell is
						// visited and each hit sets its bit.
						if (segmentMask == null)
						{
							return true;
						}
						segmentMask[segment >> 6] |= 1uL << segment;
						result = true;
					}
					segment = m_segments.m_buffer[segment].m_nextGridSegment;
					// Stops a list that loops from running forever; the walk ends after
					// MAX_SEGMENT_COUNT steps.
					if (++guard > MAX_SEGMENT_COUNT)
					{
						break;
					}
				}
			}
		}
		return result;
	}

	public bool OverlapQuad(Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, ItemClass.Layer layers, ushort ignoreNode1, ushort ignoreNode2, ushort ignoreSegment, ulong[] segmentMask = null)
	{
		return OverlapQuad(quad, minY, maxY, collisionType, layers, ItemClass.Layer.None, ignoreNode1, ignoreNode2, ignoreSegment, segmentMask);
	}

	private bool OverlapSegment(ushort segment, Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, ItemClass.Layer layers, ItemClass.Layer excludedLayers, ushort ignoreNode1, ushort ignoreNode2, ushort ignoreSegment)
	{
		// Cheap rejections come first; only a segment that passes all of them reaches the
		// geometric test.
		if (segment == ignoreSegment)
		{
			return false;
		}
		ref NetSegment data = ref m_segments.m_buffer[segment];
		// The segment must be Created and not Deleted; one in mid-release does not collide.
		if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
		{
			return false;
		}
		NetInfo info = data.Info;
		if (info == null || (info.m_class.m_layer & layers) == 0 || (info.m_class.m_layer & excludedLayers) != 0)
		{
			return false;
		}
		ushort startNode = data.m_startNode;
		ushort endNode = data.m_endNode;
		// Zero means no node to ignore; otherwise any segment with that node at either end is
		// skipped.
		if (ignoreNode1 != 0 && (startNode == ignoreNode1 || endNode == ignoreNode1))
		{
			return false;
		}
		if (ignoreNode2 != 0 && (startNode == ignoreNode2 || endNode == ignoreNode2))
		{
			return false;
		}
		return data.OverlapQuad(segment, quad, minY, maxY, collisionType);
	}

	/// <summary>
	/// Fills the buffer with the segments nearest the position (nearest first), as many as fit,
	/// from the grid cells around it.
	/// </summary>
	public void GetClosestSegments(Vector3 position, ushort[] closeSegments, out int closeSegmentCount)
	{
		closeSegmentCount = 0;
		// Squared distances, parallel to closeSegments, kept in the same ascending order; a fresh
		// array is made on each call.
		float[] distances = new float[closeSegments.Length];
		int minX = GridIndex(position.x - 64f);
		int minZ = GridIndex(position.z - 64f);
		int maxX = GridIndex(position.x + 64f);
		int maxZ = GridIndex(position.z + 64f);
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ushort segment = m_segmentGrid[z * NODEGRID_RESOLUTION + x];
				int guard = 0;
				while (segment != 0)
				{
					if ((m_segments.m_buffer[segment].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) == NetSegment.Flags.Created)
					{
						Vector3 closest = m_segments.m_buffer[segment].GetClosestPosition(position);
						float distance = (closest - position).sqrMagnitude;
						int index = closeSegmentCount;
						// Insertion sort. Example with room for 3 holding [4, 9, 16] and a new 5:
						// index walks back to 1, 16 falls off the end, 9 shifts to slot 2, and the
						// result is [4, 5, 9] with the count kept at 3.
						while (index > 0 && distances[index - 1] > distance)
						{
							index--;
						}
						// A segment farther than every kept one, with the buffer full, ends with
						// index equal to the length and is dropped.
						if (index < closeSegments.Length)
						{
							int last = Mathf.Min(closeSegmentCount, closeSegments.Length - 1);
							for (int k = last; k > index; k--)
							{
								closeSegments[k] = closeSegments[k - 1];
								distances[k] = distances[k - 1];
							}
							closeSegments[index] = segment;
							distances[index] = distance;
							closeSegmentCount = Mathf.Min(closeSegmentCount + 1, closeSegments.Length);
						}
					}
					segment = m_segments.m_buffer[segment].m_nextGridSegment;
					if (++guard > MAX_SEGMENT_COUNT)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the render groups of every net piece, a slice per frame.
	/// </summary>
	public Coroutine RebuildLods()
	{
		return StartCoroutine(RebuildLodsImpl());
	}

	private IEnumerator RebuildLodsImpl()
	{
		// The loop yields when i is a multiple of 4096, so the segments are spread over nine
		// frames, eight yields.
		for (int i = 1; i < MAX_SEGMENT_COUNT; i++)
		{
			if (m_segments.m_buffer[i].m_flags != NetSegment.Flags.None)
			{
				UpdateSegmentRenderer((ushort)i, true);
			}
			if ((i & 4095) == 0)
			{
				yield return null;
			}
		}
		// The nodes follow in the frame after the last yield, with no yield of their own.
		for (int j = 1; j < MAX_NODE_COUNT; j++)
		{
			if (m_nodes.m_buffer[j].m_flags != NetNode.Flags.None)
			{
				UpdateNodeRenderer((ushort)j, true);
			}
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		// Segments go first because UpdateNodeFlags and the node update read the shapes of their
		// segments.
		if (m_segmentsUpdated)
		{
			// The flag is cleared before the pass, so marks made while it runs set it again and
			// are handled next step.
			m_segmentsUpdated = false;
			UpdateMarkedSegments();
		}
		if (m_nodesUpdated)
		{
			m_nodesUpdated = false;
			UpdateMarkedNodes();
		}
		// The ground under the pieces just updated is laid again in the same step.
		TerrainModify.UpdateMarkedAreas();
		if (m_updateNameVisibility.Count != 0)
		{
			foreach (ushort segment in m_updateNameVisibility)
			{
				// False refreshes only the segment's instance, not its render groups.
				UpdateSegmentRenderer(segment, false);
			}
			m_updateNameVisibility.Clear();
		}
		UpdateSmoothColors();
		// Everything below runs only when subStep is not 0.
		if (subStep == 0)
		{
			return;
		}
		// Counts down once per such step and refreshes every colour when it hits zero. Example: 3
		// refreshes on the third step.
		if (m_wetnessChanged != 0 && --m_wetnessChanged == 0)
		{
			UpdateNodeColors();
		}
		int frame = (int)(Singleton<SimulationManager>.instance.m_currentFrameIndex & 255);
		// Each frame steps one 256th of the segments and of the nodes, so every piece is stepped
		// once every 256 frames.
		int firstSegment = frame * MAX_SEGMENT_COUNT >> 8;
		// Frame 0 covers segments 0 to 143 and frame 255 covers 36720 to 36863, so the slices meet
		// with no gap.
		int lastSegment = ((frame + 1) * MAX_SEGMENT_COUNT >> 8) - 1;
		for (int i = firstSegment; i <= lastSegment; i++)
		{
			// The reserved slot 0 is never Created, so it is passed over.
			if ((m_segments.m_buffer[i].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) == NetSegment.Flags.Created)
			{
				NetInfo info = m_segments.m_buffer[i].Info;
				if (info != null)
				{
					info.m_netAI.SimulationStep((ushort)i, ref m_segments.m_buffer[i]);
				}
			}
		}
		// The nodes use the same slicing: 128 per frame, from 0 to 127 up to 32640 to 32767.
		int firstNode = frame * MAX_NODE_COUNT >> 8;
		int lastNode = ((frame + 1) * MAX_NODE_COUNT >> 8) - 1;
		for (int j = firstNode; j <= lastNode; j++)
		{
			if ((m_nodes.m_buffer[j].m_flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) == NetNode.Flags.Created)
			{
				NetInfo info = m_nodes.m_buffer[j].Info;
				if (info != null)
				{
					info.m_netAI.SimulationStep((ushort)j, ref m_nodes.m_buffer[j]);
				}
			}
		}
	}

	private void UpdateMarkedSegments()
	{
		for (int i = 0; i < m_updatedSegments.Length; i++)
		{
			// Each word is taken and zeroed before its bits are handled, so a mark set during the
			// handling stays for the next pass.
			ulong bits = m_updatedSegments[i];
			if (bits == 0)
			{
				continue;
			}
			m_updatedSegments[i] = 0;
			for (int k = 0; k < 64; k++)
			{
				if ((bits & (1uL << k)) == 0)
				{
					continue;
				}
				// Word i and bit k give segment 64 × i + k; for example word 2, bit 5 is segment
				// 133.
				ushort segment = (ushort)(i << 6 | k);
				ref NetSegment data = ref m_segments.m_buffer[segment];
				// A released or deleted segment left marked is skipped.
				if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
				{
					continue;
				}
				// Refiled first, since the recalculated shape can move the middle into another
				// cell; bounds, lanes, flags and zones follow, and the renderer is rebuilt last
				// from the finished data.
				FinalizeSegment(segment, ref data);
				data.CalculateSegment(segment);
				InitializeSegment(segment, ref data);
				data.UpdateBounds(segment);
				data.UpdateSegment(segment);
				data.UpdateLanes(segment, false);
				UpdateSegmentFlags(segment);
				data.UpdateZones(segment);
				UpdateSegmentRenderer(segment, true);
			}
		}
	}

	private void UpdateMarkedNodes()
	{
		for (int i = 0; i < m_updatedNodes.Length; i++)
		{
			ulong bits = m_updatedNodes[i];
			if (bits == 0)
			{
				continue;
			}
			m_updatedNodes[i] = 0;
			for (int k = 0; k < 64; k++)
			{
				if ((bits & (1uL << k)) == 0)
				{
					continue;
				}
				ushort node = (ushort)(i << 6 | k);
				ref NetNode data = ref m_nodes.m_buffer[node];
				if ((data.m_flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) != NetNode.Flags.Created)
				{
					continue;
				}
				// Flags come first, as the node update and lane connection run on the new shape.
				UpdateNodeFlags(node);
				data.UpdateBounds(node);
				data.UpdateNode(node);
				data.UpdateLaneConnection(node);
				NetInfo info = data.Info;
				if (info != null)
				{
					// The AI picks the building for the node's new shape, which replaces any
					// earlier one.
					info.m_netAI.GetNodeBuilding(node, ref data, out BuildingInfo building, out float heightOffset);
					data.UpdateBuilding(node, building, heightOffset);
				}
				UpdateNodeRenderer(node, true);
			}
		}
	}

	private void UpdateSmoothColors()
	{
		InstanceID[] ids;
		// The set is copied and cleared under the lock, and the refreshes run outside it, so a
		// caller of AddSmoothColor waits only for the copy.
		lock (m_smoothColors)
		{
			if (m_smoothColors.Count == 0)
			{
				return;
			}
			ids = new InstanceID[m_smoothColors.Count];
			m_smoothColors.CopyTo(ids);
			m_smoothColors.Clear();
		}
		for (int i = 0; i < ids.Length; i++)
		{
			// An id with a segment set is taken as a segment; only otherwise is its node looked
			// at.
			if (ids[i].NetSegment != 0)
			{
				UpdateSegmentColors(ids[i].NetSegment);
			}
			else if (ids[i].NetNode != 0)
			{
				UpdateNodeRenderer(ids[i].NetNode, false);
			}
		}
	}

	public override void TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		// Before the terrain update finishes only the surface area is passed on; after it, the
		// height area.
		TerrainUpdated(surfaceArea, false);
	}

	public override void AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		TerrainUpdated(heightArea, true);
	}

	// Hands the area to the nodes and segments of the grid cells around it, as the update pass
	// (after false) or once it is over (after true).
	private void TerrainUpdated(TerrainArea area, bool after)
	{
		float minX = area.m_min.x;
		float minZ = area.m_min.z;
		float maxX = area.m_max.x;
		float maxZ = area.m_max.z;
		// Widened by one cell on each side for the same reason as OverlapQuad: segments are listed
		// by their middle.
		int gridMinX = GridIndex(minX - 64f);
		int gridMinZ = GridIndex(minZ - 64f);
		int gridMaxX = GridIndex(maxX + 64f);
		int gridMaxZ = GridIndex(maxZ + 64f);
		for (int z = gridMinZ; z <= gridMaxZ; z++)
		{
			for (int x = gridMinX; x <= gridMaxX; x++)
			{
				int index = z * NODEGRID_RESOLUTION + x;
				ushort node = m_nodeGrid[index];
				while (node != 0)
				{
					if (after)
					{
						// Every node and segment of each cell in range is told, whether or not its
						// own bounds touch the area.
						m_nodes.m_buffer[node].AfterTerrainUpdate(node, minX, minZ, maxX, maxZ);
					}
					else
					{
						m_nodes.m_buffer[node].TerrainUpdated(node, minX, minZ, maxX, maxZ);
					}
					node = m_nodes.m_buffer[node].m_nextGridNode;
				}
				ushort segment = m_segmentGrid[index];
				while (segment != 0)
				{
					if (after)
					{
						m_segments.m_buffer[segment].AfterTerrainUpdate(segment, minX, minZ, maxX, maxZ);
					}
					else
					{
						m_segments.m_buffer[segment].TerrainUpdated(segment, minX, minZ, maxX, maxZ);
					}
					segment = m_segments.m_buffer[segment].m_nextGridSegment;
				}
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		// Adds the container whose Serialize and Deserialize carry the net data in the save.
		data.Add(new Data());
	}

	string ISimulationManager.GetName()
	{
		// The explicit interface members only forward to the inherited methods of the same names.
		return GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		SimulationStep(subStep);
	}

	string IRenderableManager.GetName()
	{
		return GetName();
	}

	DrawCallData IRenderableManager.GetDrawCallData()
	{
		return GetDrawCallData();
	}

	void IRenderableManager.BeginRendering(RenderManager.CameraInfo cameraInfo)
	{
		BeginRendering(cameraInfo);
	}

	void IRenderableManager.EndRendering(RenderManager.CameraInfo cameraInfo)
	{
		EndRendering(cameraInfo);
	}

	void IRenderableManager.BeginOverlay(RenderManager.CameraInfo cameraInfo)
	{
		BeginOverlay(cameraInfo);
	}

	void IRenderableManager.EndOverlay(RenderManager.CameraInfo cameraInfo)
	{
		EndOverlay(cameraInfo);
	}

	void IRenderableManager.UndergroundOverlay(RenderManager.CameraInfo cameraInfo)
	{
		UndergroundOverlay(cameraInfo);
	}

	void ITerrainManager.TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		TerrainUpdated(heightArea, surfaceArea, zoneArea);
	}

	void ITerrainManager.AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		AfterTerrainUpdate(heightArea, surfaceArea, zoneArea);
	}

	/// <summary>
	/// Saves and loads the used nodes, segments and lanes, then rebuilds the grids and links.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			// Writes, for nodes, segments and lanes in turn, the count and then one record per
			// used slot, its index first; Deserialize reads the same fields in the same order, so
			// any change must be made in both.
			NetManager instance = Singleton<NetManager>.instance;
			NetNode[] nodes = instance.m_nodes.m_buffer;
			NetSegment[] segments = instance.m_segments.m_buffer;
			NetLane[] lanes = instance.m_lanes.m_buffer;
			s.WriteUInt32((uint)instance.m_nodeCount);
			for (int i = 1; i < nodes.Length; i++)
			{
				if (nodes[i].m_flags == NetNode.Flags.None)
				{
					continue;
				}
				// Node and segment indexes fit 16 bits; lane indexes need 24, as lane ids go past
				// 65535.
				s.WriteUInt16((uint)i);
				s.WriteUInt32((uint)nodes[i].m_flags);
				s.WriteUInt32((uint)nodes[i].m_flags2);
				s.WriteUInt16(nodes[i].m_infoIndex);
				s.WriteVector3(nodes[i].m_position);
				s.WriteUInt32(nodes[i].m_buildIndex);
				s.WriteUInt16(nodes[i].m_building);
				s.WriteUInt32(nodes[i].m_lane);
				s.WriteUInt8(nodes[i].m_laneOffset);
				s.WriteUInt8(nodes[i].m_elevation);
				s.WriteUInt8(nodes[i].m_heightOffset);
				s.WriteUInt16(nodes[i].m_transportLine);
				for (int j = 0; j < 8; j++)
				{
					s.WriteUInt16(nodes[i].GetSegment(j));
				}
			}
			s.WriteUInt32((uint)instance.m_segmentCount);
			for (int i = 1; i < segments.Length; i++)
			{
				if (segments[i].m_flags == NetSegment.Flags.None)
				{
					continue;
				}
				s.WriteUInt16((uint)i);
				s.WriteUInt32((uint)segments[i].m_flags);
				// Only one byte of the segment's second flag set is written, and read back as one
				// byte.
				s.WriteUInt8((uint)segments[i].m_flags2);
				s.WriteUInt16(segments[i].m_infoIndex);
				s.WriteUInt16(segments[i].m_treeInfoIndex);
				s.WriteUInt16(segments[i].m_startNode);
				s.WriteUInt16(segments[i].m_endNode);
				s.WriteVector3(segments[i].m_startDirection);
				s.WriteVector3(segments[i].m_endDirection);
				s.WriteUInt32(segments[i].m_buildIndex);
				s.WriteUInt32(segments[i].m_modifiedIndex);
				s.WriteUInt32(segments[i].m_lanes);
				s.WriteUInt16(segments[i].m_blockStartLeft);
				s.WriteUInt16(segments[i].m_blockStartRight);
				s.WriteUInt16(segments[i].m_blockEndLeft);
				s.WriteUInt16(segments[i].m_blockEndRight);
				s.WriteUInt16(segments[i].m_nameSeed);
				s.WriteUInt8(segments[i].m_condition);
				s.WriteUInt8(segments[i].m_wetness);
				s.WriteUInt8(segments[i].m_trafficDensity);
			}
			s.WriteUInt32((uint)instance.m_laneCount);
			for (int i = 1; i < lanes.Length; i++)
			{
				if (lanes[i].m_flags == 0)
				{
					continue;
				}
				// 24 bits cover every lane id below 262144, and m_nextLane is written with the
				// same width.
				s.WriteUInt24((uint)i);
				s.WriteUInt16(lanes[i].m_flags);
				s.WriteUInt16(lanes[i].m_segment);
				s.WriteUInt24(lanes[i].m_nextLane);
				s.WriteUInt16(lanes[i].m_nodes);
			}
		}

		public void Deserialize(DataSerializer s)
		{
			NetManager instance = Singleton<NetManager>.instance;
			// Clearing first leaves every slot absent from the save with flags None, which the
			// release loops below rely on.
			instance.ClearAll();
			NetNode[] nodes = instance.m_nodes.m_buffer;
			NetSegment[] segments = instance.m_segments.m_buffer;
			NetLane[] lanes = instance.m_lanes.m_buffer;
			// The count read is the number of records that follow; each record's index is used
			// directly as the slot to fill.
			int nodeCount = (int)s.ReadUInt32();
			for (int n = 0; n < nodeCount; n++)
			{
				int i = (int)s.ReadUInt16();
				nodes[i].m_flags = (NetNode.Flags)s.ReadUInt32();
				nodes[i].m_flags2 = (NetNode.Flags2)s.ReadUInt32();
				nodes[i].m_infoIndex = (ushort)s.ReadUInt16();
				nodes[i].m_position = s.ReadVector3();
				nodes[i].m_buildIndex = s.ReadUInt32();
				nodes[i].m_building = (ushort)s.ReadUInt16();
				nodes[i].m_lane = s.ReadUInt32();
				nodes[i].m_laneOffset = (byte)s.ReadUInt8();
				nodes[i].m_elevation = (byte)s.ReadUInt8();
				nodes[i].m_heightOffset = (byte)s.ReadUInt8();
				nodes[i].m_transportLine = (ushort)s.ReadUInt16();
				for (int j = 0; j < 8; j++)
				{
					nodes[i].SetSegment(j, (ushort)s.ReadUInt16());
				}
			}
			int segmentCount = (int)s.ReadUInt32();
			for (int n = 0; n < segmentCount; n++)
			{
				int i = (int)s.ReadUInt16();
				segments[i].m_flags = (NetSegment.Flags)s.ReadUInt32();
				segments[i].m_flags2 = (NetSegment.Flags2)s.ReadUInt8();
				segments[i].m_infoIndex = (ushort)s.ReadUInt16();
				segments[i].m_treeInfoIndex = (ushort)s.ReadUInt16();
				segments[i].m_startNode = (ushort)s.ReadUInt16();
				segments[i].m_endNode = (ushort)s.ReadUInt16();
				segments[i].m_startDirection = s.ReadVector3();
				segments[i].m_endDirection = s.ReadVector3();
				segments[i].m_buildIndex = s.ReadUInt32();
				segments[i].m_modifiedIndex = s.ReadUInt32();
				segments[i].m_lanes = s.ReadUInt32();
				segments[i].m_blockStartLeft = (ushort)s.ReadUInt16();
				segments[i].m_blockStartRight = (ushort)s.ReadUInt16();
				segments[i].m_blockEndLeft = (ushort)s.ReadUInt16();
				segments[i].m_blockEndRight = (ushort)s.ReadUInt16();
				segments[i].m_nameSeed = (ushort)s.ReadUInt16();
				segments[i].m_condition = (byte)s.ReadUInt8();
				segments[i].m_wetness = (byte)s.ReadUInt8();
				segments[i].m_trafficDensity = (byte)s.ReadUInt8();
			}
			int laneCount = (int)s.ReadUInt32();
			for (int n = 0; n < laneCount; n++)
			{
				int i = (int)s.ReadUInt24();
				lanes[i].m_flags = (ushort)s.ReadUInt16();
				lanes[i].m_segment = (ushort)s.ReadUInt16();
				lanes[i].m_nextLane = s.ReadUInt24();
				lanes[i].m_nodes = (ushort)s.ReadUInt16();
			}
			// Every slot the save left empty is free again; slot 0 stays taken as "none".
			instance.m_nodes.ClearUnused();
			instance.m_segments.ClearUnused();
			instance.m_lanes.ClearUnused();
			// Each slot that stayed empty goes back to its pool, counting from 1 so slot 0 stays
			// reserved.
			for (int i = 1; i < nodes.Length; i++)
			{
				if (nodes[i].m_flags == NetNode.Flags.None)
				{
					instance.m_nodes.ReleaseItem((ushort)i);
				}
			}
			for (int i = 1; i < segments.Length; i++)
			{
				if (segments[i].m_flags == NetSegment.Flags.None)
				{
					instance.m_segments.ReleaseItem((ushort)i);
				}
			}
			for (int i = 1; i < lanes.Length; i++)
			{
				if (lanes[i].m_flags == 0)
				{
					instance.m_lanes.ReleaseItem((uint)i);
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
			NetManager instance = Singleton<NetManager>.instance;
			// AfterLoad runs once the data is in place and gets the save's version for the AI
			// loaded hooks.
			instance.AfterLoad(s.version);
		}
	}

	// Empties the buffers and grids before a load fills them again.
	private void ClearAll()
	{
		// The counts are not reset here; AfterLoad works them out again from the pools.
		Array.Clear(m_nodes.m_buffer, 0, m_nodes.m_buffer.Length);
		Array.Clear(m_segments.m_buffer, 0, m_segments.m_buffer.Length);
		Array.Clear(m_lanes.m_buffer, 0, m_lanes.m_buffer.Length);
		Array.Clear(m_nodeGrid, 0, m_nodeGrid.Length);
		Array.Clear(m_segmentGrid, 0, m_segmentGrid.Length);
		Array.Clear(m_updatedNodes, 0, m_updatedNodes.Length);
		Array.Clear(m_updatedSegments, 0, m_updatedSegments.Length);
		Array.Clear(m_adjustedSegments, 0, m_adjustedSegments.Length);
		m_serviceSegments.Clear();
		m_tileNodeCount.Clear();
	}

	// After a load: counts, grids, segment shapes and bounds, the AIs' loaded hooks, and a full
	// update of every piece.
	private void AfterLoad(uint version)
	{
		// Counts leave out the reserved slot, as after a create or release.
		m_nodeCount = (int)(m_nodes.ItemCount() - 1);
		m_segmentCount = (int)(m_segments.ItemCount() - 1);
		m_laneCount = (int)(m_lanes.ItemCount() - 1);
		for (int i = 1; i < MAX_NODE_COUNT; i++)
		{
			if (m_nodes.m_buffer[i].m_flags != NetNode.Flags.None)
			{
				// ClearAll emptied the grid, so each used node is pushed into its cell once.
				InitializeNode((ushort)i, ref m_nodes.m_buffer[i]);
			}
		}
		for (int j = 1; j < MAX_SEGMENT_COUNT; j++)
		{
			if (m_segments.m_buffer[j].m_flags != NetSegment.Flags.None)
			{
				// The shape is calculated before filing, since the segment is filed by its middle,
				// and bounds follow from the shape.
				m_segments.m_buffer[j].CalculateSegment((ushort)j);
				InitializeSegment((ushort)j, ref m_segments.m_buffer[j]);
				m_segments.m_buffer[j].UpdateBounds((ushort)j);
			}
		}
		for (int i = 1; i < MAX_NODE_COUNT; i++)
		{
			if (m_nodes.m_buffer[i].m_flags != NetNode.Flags.None)
			{
				NetInfo info = m_nodes.m_buffer[i].Info;
				if (info != null)
				{
					// Each node's AI loaded hook runs before the node is marked, so the full
					// update pass on the next simulation step starts from the hooked data.
					info.m_netAI.NodeLoaded((ushort)i, ref m_nodes.m_buffer[i], version);
				}
				UpdateNode((ushort)i);
			}
		}
		for (int j = 1; j < MAX_SEGMENT_COUNT; j++)
		{
			if (m_segments.m_buffer[j].m_flags != NetSegment.Flags.None)
			{
				NetInfo info = m_segments.m_buffer[j].Info;
				if (info != null)
				{
					// Segments are marked the same way; UpdateSegment also marks their two ends.
					info.m_netAI.SegmentLoaded((ushort)j, ref m_segments.m_buffer[j], version);
				}
				UpdateSegment((ushort)j);
			}
		}
	}
}
