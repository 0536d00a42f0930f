using System.Collections;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The net tool's state: the prefab being built, the placed control points, the mode and
/// snapping, the mouse ray, and what the last simulation step worked out for them.
/// </summary>
public partial class NetTool
{
	// Dot of two directions leaving one node above which they are less than 45 degrees apart
	// (cos 135° is about -0.707): too sharp for two pieces to share the node.
	private const float SHARP_LIMIT = 0.717f;

	/// <summary>
	/// Whether a new pedestrian-zone or public-transport road paints the pedestrian zone it
	/// belongs to along itself.
	/// </summary>
	public static SavedBool m_autoPaintPedZone = new SavedBool("AutoPaintPedestrianZone", Settings.gameSettingsFile, true, true);

	public NetInfo m_prefab;

	public Mode m_mode;

	public Snapping m_snap = Snapping.All;

	/// <summary>
	/// Height steps above (or below) the ground the next piece is built at.
	/// </summary>
	public int m_elevation;

	public bool m_switchingDir;

	// The start, middle and end points of the piece being placed; index m_controlPointCount is
	// the point that follows the mouse.
	private ControlPoint[] m_controlPoints = new ControlPoint[3];

	private int m_controlPointCount;

	private ushort[] m_closeSegments = new ushort[16];

	private int m_closeSegmentCount;

	private Ray m_mouseRay;

	private float m_mouseRayLength;

	private bool m_mouseRayValid;

	// Segments upgraded in this drag, so one drag upgrades a segment once.
	private HashSet<ushort> m_upgradedSegments = new HashSet<ushort>();

	private bool m_upgrading;

	private bool m_repairing;

	private bool m_lengthChanging;

	// Guards what the simulation step hands to the main thread: the errors, cost and rate.
	private object m_cacheLock = new object();

	private ToolErrors m_buildErrors;

	private int m_constructionCost;

	private int m_productionRate;

	public NetInfo Prefab
	{
		get
		{
			return m_prefab;
		}
		set
		{
			m_prefab = value;
		}
	}

	// Chosen again, the tool starts with no placed points and no upgrade drag.
	protected override void OnEnable()
	{
		base.OnEnable();
		m_controlPointCount = 0;
		m_upgrading = false;
		m_upgradedSegments.Clear();
	}

	// The planned piece's cost, as the last simulation step worked it out, beside the cursor.
	protected override void OnToolUpdate()
	{
		int cost;
		lock (m_cacheLock)
		{
			cost = m_constructionCost;
		}
		string text = (m_toolController.m_mode & ItemClass.Availability.Game) != 0 && cost != 0 ? StringUtils.SafeFormat(ColossalFramework.Globalization.Locale.Get("TOOL_CONSTRUCTION_COST"), cost / 100) : null;
		ShowToolInfo(!m_toolController.IsInsideUI && Cursor.visible && m_prefab != null, text, m_controlPoints[m_controlPointCount].m_position);
	}

	/// <summary>
	/// A left click places the point that follows the mouse, or builds when it is the last one;
	/// a right click takes the last point back. In upgrade mode a press starts upgrading the
	/// hovered segments and the release ends it.
	/// </summary>
	protected override void OnToolGUI(Event e)
	{
		if (m_toolController.IsInsideUI)
		{
			return;
		}
		if (e.type == EventType.MouseDown)
		{
			if (e.button == 0)
			{
				Singleton<SimulationManager>.instance.AddAction(CreateNode());
			}
			else if (e.button == 1)
			{
				Singleton<SimulationManager>.instance.AddAction(CancelNode());
			}
		}
		else if (e.type == EventType.MouseUp && e.button == 0 && m_mode == Mode.Upgrade)
		{
			Singleton<SimulationManager>.instance.AddAction(StopUpgrading());
		}
	}

	protected override void OnToolLateUpdate()
	{
		m_mouseRayValid = UpdateMouseRay(ref m_mouseRay, ref m_mouseRayLength);
	}

	private IEnumerator CreateNode()
	{
		if (m_mode == Mode.Upgrade)
		{
			m_upgradedSegments.Clear();
			m_upgrading = true;
		}
		else if (m_controlPointCount < ((m_mode == Mode.Curved || m_mode == Mode.Freeform) ? 2 : 1))
		{
			if ((m_buildErrors & ToolErrors.RaycastFailed) == 0)
			{
				m_controlPointCount++;
				m_controlPoints[m_controlPointCount] = m_controlPoints[m_controlPointCount - 1];
			}
		}
		else
		{
			CreateNodeImpl(m_switchingDir);
		}
		yield return 0;
	}

	private IEnumerator CancelNode()
	{
		if (m_controlPointCount > 0)
		{
			m_controlPointCount--;
		}
		m_lengthChanging = false;
		yield return 0;
	}

	private IEnumerator StopUpgrading()
	{
		m_upgrading = false;
		m_upgradedSegments.Clear();
		yield return 0;
	}

	/// <summary>
	/// The build height of the next piece: the elevation steps times the net's step height,
	/// within the AI's limits.
	/// </summary>
	public float GetElevation(NetInfo info)
	{
		if (info == null)
		{
			return 0f;
		}
		info.m_netAI.GetElevationLimits(out int min, out int max);
		if (min == max)
		{
			return 0f;
		}
		return Mathf.Clamp(m_elevation, min * 256, max * 256) / 256f * 12f;
	}

	/// <summary>
	/// Turns the mouse ray into a control point: an existing node, a point on an existing
	/// segment, a node of a hovered building (nets that snap to building nodes), or a free
	/// point on the ground at the given elevation. False when the ray hits nothing.
	/// </summary>
	public static bool MakeControlPoint(Ray ray, float rayLength, NetInfo info, bool ignoreTerrain, NetNode.Flags ignoreNodeFlags, NetSegment.Flags ignoreSegmentFlags, Building.Flags ignoreBuildingFlags, float elevation, bool tunnels, out ControlPoint p)
	{
		p = default(ControlPoint);
		p.m_elevation = elevation;
		RaycastInput input = new RaycastInput(ray, rayLength);
		input.m_buildObject = info;
		input.m_netService = new RaycastService(info.m_class.m_service, info.m_class.m_subService, info.m_class.m_layer);
		if (tunnels)
		{
			input.m_netService.m_itemLayers |= ItemClass.Layer.MetroTunnels;
		}
		input.m_ignoreTerrain = ignoreTerrain;
		input.m_ignoreNodeFlags = ignoreNodeFlags;
		input.m_ignoreSegmentFlags = ignoreSegmentFlags;
		input.m_ignoreBuildingFlags = ignoreBuildingFlags;
		if (!RayCast(input, out RaycastOutput output))
		{
			return false;
		}
		NetManager instance = Singleton<NetManager>.instance;
		ushort node = output.m_netNode;
		if (node == 0 && output.m_building != 0)
		{
			node = FindBuildingNode(output.m_building, output.m_hitPos, info);
		}
		if (node != 0)
		{
			p.m_node = node;
			p.m_position = instance.m_nodes.m_buffer[node].m_position;
			p.m_direction = Vector3.zero;
			p.m_elevation = NodeElevation(node);
			p.m_outside = (instance.m_nodes.m_buffer[node].m_flags & NetNode.Flags.Outside) != 0;
			return true;
		}
		if (output.m_netSegment != 0)
		{
			ushort segment = output.m_netSegment;
			instance.m_segments.m_buffer[segment].GetClosestPositionAndDirection(output.m_hitPos, out Vector3 position, out Vector3 direction);
			ushort startNode = instance.m_segments.m_buffer[segment].m_startNode;
			ushort endNode = instance.m_segments.m_buffer[segment].m_endNode;
			float toStart = VectorUtils.LengthXZ(position - instance.m_nodes.m_buffer[startNode].m_position);
			float toEnd = VectorUtils.LengthXZ(position - instance.m_nodes.m_buffer[endNode].m_position);
			p.m_segment = segment;
			p.m_position = position;
			p.m_direction = direction;
			p.m_elevation = Mathf.Lerp(NodeElevation(startNode), NodeElevation(endNode), toStart / Mathf.Max(0.001f, toStart + toEnd));
			return true;
		}
		p.m_position = output.m_hitPos;
		p.m_position.y = NetSegment.SampleTerrainHeight(info, p.m_position, false, elevation);
		return true;
	}

	// Underground nodes keep their depth as a positive byte; a control point gives it a sign.
	private static float NodeElevation(ushort node)
	{
		NetManager instance = Singleton<NetManager>.instance;
		float elevation = instance.m_nodes.m_buffer[node].m_elevation;
		NetInfo info = instance.m_nodes.m_buffer[node].Info;
		if (info != null && info.m_netAI.IsUnderground())
		{
			elevation = -elevation;
		}
		return elevation;
	}

	// The building's node nearest to the point that the net may connect to; 0 when none is
	// within the net's minimum node distance.
	private static ushort FindBuildingNode(ushort building, Vector3 point, NetInfo info)
	{
		NetManager instance = Singleton<NetManager>.instance;
		ItemClass connectionClass = info.GetConnectionClass();
		float maxDistance = Mathf.Max(8f, info.GetMinNodeDistance());
		float bestDistance = maxDistance * maxDistance;
		ushort best = 0;
		ushort node = Singleton<BuildingManager>.instance.m_buildings.m_buffer[building].m_netNode;
		int count = 0;
		while (node != 0 && count++ < NetManager.MAX_NODE_COUNT)
		{
			NetInfo nodeInfo = instance.m_nodes.m_buffer[node].Info;
			if (nodeInfo != null && nodeInfo.GetConnectionClass().m_service == connectionClass.m_service)
			{
				float distance = VectorUtils.LengthSqrXZ(instance.m_nodes.m_buffer[node].m_position - point);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = node;
				}
			}
			node = instance.m_nodes.m_buffer[node].m_nextBuildingNode;
		}
		return best;
	}

	/// <summary>
	/// An upgrade of a segment that has a paired twin (the other carriageway) upgrades the twin
	/// too: the points become the twin's start node, middle and end node.
	/// </summary>
	private bool GetSecondaryControlPoints(NetInfo info, ref ControlPoint startPoint, ref ControlPoint middlePoint, ref ControlPoint endPoint)
	{
		if (m_mode != Mode.Upgrade || middlePoint.m_segment == 0)
		{
			return false;
		}
		ushort secondary = DefaultTool.FindSecondarySegment(middlePoint.m_segment);
		if (secondary == 0 || m_upgradedSegments.Contains(secondary))
		{
			return false;
		}
		NetManager instance = Singleton<NetManager>.instance;
		ushort startNode = instance.m_segments.m_buffer[secondary].m_startNode;
		ushort endNode = instance.m_segments.m_buffer[secondary].m_endNode;
		startPoint = default(ControlPoint);
		startPoint.m_node = startNode;
		startPoint.m_position = instance.m_nodes.m_buffer[startNode].m_position;
		startPoint.m_direction = instance.m_segments.m_buffer[secondary].m_startDirection;
		startPoint.m_elevation = NodeElevation(startNode);
		startPoint.m_outside = (instance.m_nodes.m_buffer[startNode].m_flags & NetNode.Flags.Outside) != 0;
		endPoint = default(ControlPoint);
		endPoint.m_node = endNode;
		endPoint.m_position = instance.m_nodes.m_buffer[endNode].m_position;
		endPoint.m_direction = -instance.m_segments.m_buffer[secondary].m_endDirection;
		endPoint.m_elevation = NodeElevation(endNode);
		endPoint.m_outside = (instance.m_nodes.m_buffer[endNode].m_flags & NetNode.Flags.Outside) != 0;
		middlePoint = default(ControlPoint);
		middlePoint.m_segment = secondary;
		middlePoint.m_position = startPoint.m_position + startPoint.m_direction * (info.GetMinNodeDistance() + 1f);
		middlePoint.m_direction = startPoint.m_direction;
		middlePoint.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, 0.5f);
		return true;
	}

	/// <summary>
	/// Builds what the control points describe (a straight piece from two points, a curve from
	/// three), after a test pass finds no error. A built road continues from its end point.
	/// </summary>
	private bool CreateNodeImpl(bool switchDirection)
	{
		NetInfo info = m_prefab;
		if (info == null)
		{
			return false;
		}
		ControlPoint startPoint;
		ControlPoint middlePoint;
		ControlPoint endPoint;
		if (m_controlPointCount == 2)
		{
			startPoint = m_controlPoints[0];
			middlePoint = m_controlPoints[1];
			endPoint = m_controlPoints[2];
		}
		else if (m_controlPointCount == 1 && m_mode != Mode.Curved && m_mode != Mode.Freeform && m_mode != Mode.Upgrade)
		{
			startPoint = m_controlPoints[0];
			endPoint = m_controlPoints[1];
			middlePoint = endPoint;
			middlePoint.m_node = 0;
			middlePoint.m_segment = 0;
			middlePoint.m_position = (startPoint.m_position + endPoint.m_position) * 0.5f;
			middlePoint.m_elevation = (startPoint.m_elevation + endPoint.m_elevation) * 0.5f;
		}
		else
		{
			return false;
		}
		bool upgrading = m_mode == Mode.Upgrade;
		ushort upgradeSegment = middlePoint.m_segment;
		bool collapsed = upgrading && upgradeSegment != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[upgradeSegment].m_flags & NetSegment.Flags.Collapsed) != 0;
		if (collapsed)
		{
			info = Singleton<NetManager>.instance.m_segments.m_buffer[upgradeSegment].Info;
		}
		bool needMoney = (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Game) != 0;
		ToolErrors errors = CreateNode(info, startPoint, middlePoint, endPoint, m_nodePositionsSimulation, 1000, true, true, false, true, needMoney, false, switchDirection, 0, out _, out _, out _, out int cost, out _);
		if (upgradeSegment != 0)
		{
			errors |= info.m_netAI.CanUpgradeFrom(upgradeSegment);
		}
		// Money short of the whole price stops the build before anything is made.
		if (needMoney && cost > 0 && Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, cost) != cost)
		{
			errors |= ToolErrors.NotEnoughMoney;
		}
		if (errors != ToolErrors.None)
		{
			if (upgrading)
			{
				info.m_netAI.UpgradeFailed();
			}
			return false;
		}
		ushort secondary = upgrading ? DefaultTool.FindSecondarySegment(upgradeSegment) : (ushort)0;
		CreateNode(info, startPoint, middlePoint, endPoint, m_nodePositionsSimulation, 1000, false, false, false, true, needMoney, false, switchDirection, 0, out ushort firstNode, out ushort lastNode, out ushort segment, out _, out _);
		if (upgrading)
		{
			if (m_upgradedSegments.Count == 0)
			{
				m_repairing = collapsed;
			}
			if (segment != 0)
			{
				m_upgradedSegments.Add(segment);
			}
			if (secondary != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[secondary].m_flags & NetSegment.Flags.Created) != 0)
			{
				middlePoint.m_segment = secondary;
				if (GetSecondaryControlPoints(info, ref startPoint, ref middlePoint, ref endPoint))
				{
					CreateNode(info, startPoint, middlePoint, endPoint, m_nodePositionsSimulation, 1000, false, false, false, true, needMoney, false, switchDirection, 0, out _, out _, out ushort secondSegment, out _, out _);
					if (secondSegment != 0)
					{
						m_upgradedSegments.Add(secondSegment);
					}
				}
			}
			info.m_netAI.UpgradeSucceeded();
			return true;
		}
		info.m_netAI.ConstructSucceeded();
		if (lastNode != 0)
		{
			NetManager instance = Singleton<NetManager>.instance;
			ControlPoint next = default(ControlPoint);
			next.m_node = lastNode;
			next.m_position = instance.m_nodes.m_buffer[lastNode].m_position;
			next.m_direction = (segment != 0) ? -instance.m_segments.m_buffer[segment].GetDirection(lastNode) : endPoint.m_direction;
			next.m_elevation = NodeElevation(lastNode);
			next.m_outside = (instance.m_nodes.m_buffer[lastNode].m_flags & NetNode.Flags.Outside) != 0;
			m_controlPoints[0] = next;
			m_controlPoints[1] = next;
			m_controlPoints[2] = next;
			m_controlPointCount = 1;
		}
		else
		{
			m_controlPointCount = 0;
		}
		return firstNode != 0 || lastNode != 0;
	}

	/// <summary>
	/// The start and the end must not be the same node or segment, nor a segment that ends at
	/// the other end's node, nor two nodes already joined by a segment (other than the one being
	/// upgraded). The segment in the way is marked colliding.
	/// </summary>
	private static bool CheckStartAndEnd(ushort upgrading, ushort startSegment, ushort startNode, ushort endSegment, ushort endNode, ulong[] collidingSegments)
	{
		NetManager instance = Singleton<NetManager>.instance;
		bool result = true;
		if (startNode != 0 && startNode == endNode)
		{
			result = false;
		}
		if (startSegment != 0 && startSegment == endSegment)
		{
			MarkColliding(collidingSegments, startSegment);
			result = false;
		}
		if (startNode != 0 && endSegment != 0 && HasNode(ref instance.m_segments.m_buffer[endSegment], startNode))
		{
			MarkColliding(collidingSegments, endSegment);
			result = false;
		}
		if (endNode != 0 && startSegment != 0 && HasNode(ref instance.m_segments.m_buffer[startSegment], endNode))
		{
			MarkColliding(collidingSegments, startSegment);
			result = false;
		}
		if (startNode != 0 && endNode != 0)
		{
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance.m_nodes.m_buffer[startNode].GetSegment(i);
				if (segment != 0 && segment != upgrading && instance.m_segments.m_buffer[segment].GetOtherNode(startNode) == endNode)
				{
					MarkColliding(collidingSegments, segment);
					result = false;
				}
			}
		}
		return result;
	}

	private static bool HasNode(ref NetSegment segment, ushort node)
	{
		return segment.m_startNode == node || segment.m_endNode == node;
	}

	private static void MarkColliding(ulong[] collidingSegments, ushort segment)
	{
		if (collidingSegments != null)
		{
			collidingSegments[segment >> 6] |= 1UL << (segment & 63);
		}
	}

	/// <summary>
	/// A node takes another segment while it has a free slot and no segment leaves it less than
	/// 45 degrees from the new direction; such a segment is marked colliding.
	/// </summary>
	private static bool CanAddSegment(ushort nodeID, Vector3 direction, ulong[] collidingSegments, ushort ignoreSegment)
	{
		NetManager instance = Singleton<NetManager>.instance;
		bool result = true;
		int count = 0;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = instance.m_nodes.m_buffer[nodeID].GetSegment(i);
			if (segment == 0 || segment == ignoreSegment)
			{
				continue;
			}
			count++;
			Vector3 segmentDir = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
			if (segmentDir.x * direction.x + segmentDir.z * direction.z >= SHARP_LIMIT)
			{
				MarkColliding(collidingSegments, segment);
				result = false;
			}
		}
		return result && count < 8;
	}

	/// <summary>
	/// A segment can be split at the point for a new piece unless the point is nearer to one of
	/// its ends than the net's minimum node distance, or (with checkDirection) the new piece
	/// leaves it less than 45 degrees from either way along it. The segment is marked colliding.
	/// </summary>
	private static bool CanAddNode(ushort segmentID, Vector3 position, Vector3 direction, bool checkDirection, ulong[] collidingSegments)
	{
		NetManager instance = Singleton<NetManager>.instance;
		NetInfo info = instance.m_segments.m_buffer[segmentID].Info;
		if (info == null)
		{
			return false;
		}
		float minDistance = info.GetMinNodeDistance();
		ushort startNode = instance.m_segments.m_buffer[segmentID].m_startNode;
		ushort endNode = instance.m_segments.m_buffer[segmentID].m_endNode;
		bool result = true;
		if (VectorUtils.LengthXZ(position - instance.m_nodes.m_buffer[startNode].m_position) < minDistance || VectorUtils.LengthXZ(position - instance.m_nodes.m_buffer[endNode].m_position) < minDistance)
		{
			result = false;
		}
		if (checkDirection)
		{
			instance.m_segments.m_buffer[segmentID].GetClosestPositionAndDirection(position, out _, out Vector3 segmentDir);
			float dot = segmentDir.x * direction.x + segmentDir.z * direction.z;
			if (dot >= SHARP_LIMIT || -dot >= SHARP_LIMIT)
			{
				result = false;
			}
		}
		if (!result)
		{
			MarkColliding(collidingSegments, segmentID);
		}
		return result;
	}

	/// <summary>
	/// Cuts the segment in two at the point nearest to the position: a new node there, and two
	/// segments that keep the old one's net, trees, build index, direction and yield signs.
	/// </summary>
	private static bool SplitSegment(ushort segment, out ushort node, Vector3 position)
	{
		node = 0;
		NetManager instance = Singleton<NetManager>.instance;
		NetSegment data = instance.m_segments.m_buffer[segment];
		NetInfo info = data.Info;
		if (info == null || (data.m_flags & NetSegment.Flags.Created) == 0)
		{
			return false;
		}
		data.GetClosestPositionAndDirection(position, out Vector3 splitPos, out Vector3 splitDir);
		ushort startNode = data.m_startNode;
		ushort endNode = data.m_endNode;
		NetNode.Flags startFlags = instance.m_nodes.m_buffer[startNode].m_flags;
		NetNode.Flags endFlags = instance.m_nodes.m_buffer[endNode].m_flags;
		float toStart = VectorUtils.LengthXZ(splitPos - instance.m_nodes.m_buffer[startNode].m_position);
		float toEnd = VectorUtils.LengthXZ(splitPos - instance.m_nodes.m_buffer[endNode].m_position);
		float t = toStart / Mathf.Max(0.001f, toStart + toEnd);
		if (!instance.CreateNode(out node, ref Singleton<SimulationManager>.instance.m_randomizer, info, splitPos, data.m_buildIndex))
		{
			node = 0;
			return false;
		}
		float elevation = Mathf.Lerp(instance.m_nodes.m_buffer[startNode].m_elevation, instance.m_nodes.m_buffer[endNode].m_elevation, t);
		instance.m_nodes.m_buffer[node].m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(elevation), 0, 255);
		if ((startFlags & endFlags & NetNode.Flags.Underground) != 0)
		{
			instance.m_nodes.m_buffer[node].m_flags |= NetNode.Flags.Underground;
		}
		else if (instance.m_nodes.m_buffer[node].m_elevation == 0)
		{
			instance.m_nodes.m_buffer[node].m_flags |= NetNode.Flags.OnGround;
		}
		bool invert = (data.m_flags & NetSegment.Flags.Invert) != 0;
		NetSegment.Flags kept = data.m_flags & (NetSegment.Flags.Untouchable | NetSegment.Flags.CustomName);
		TreeInfo treeInfo = (data.m_treeInfoIndex == ushort.MaxValue) ? null : data.TreeInfo;
		instance.ReleaseSegment(segment, true);
		uint buildIndex = Singleton<SimulationManager>.instance.m_currentBuildIndex;
		bool first = instance.CreateSegment(out ushort segment1, ref Singleton<SimulationManager>.instance.m_randomizer, info, treeInfo, startNode, node, data.m_startDirection, -splitDir, data.m_buildIndex, buildIndex, invert);
		bool second = instance.CreateSegment(out ushort segment2, ref Singleton<SimulationManager>.instance.m_randomizer, info, treeInfo, node, endNode, splitDir, data.m_endDirection, data.m_buildIndex, buildIndex, invert);
		if (first)
		{
			instance.m_segments.m_buffer[segment1].m_flags |= kept | (data.m_flags & NetSegment.Flags.YieldStart);
			instance.m_segments.m_buffer[segment1].m_nameSeed = data.m_nameSeed;
		}
		if (second)
		{
			instance.m_segments.m_buffer[segment2].m_flags |= kept | (data.m_flags & NetSegment.Flags.YieldEnd);
			instance.m_segments.m_buffer[segment2].m_nameSeed = data.m_nameSeed;
		}
		Singleton<SimulationManager>.instance.m_currentBuildIndex += 2u;
		if (!first && !second)
		{
			instance.ReleaseNode(node);
			node = 0;
			return false;
		}
		info.m_netAI.AfterSplitOrMove(node, ref instance.m_nodes.m_buffer[node], startNode, endNode);
		return true;
	}

	/// <summary>
	/// The point at t between a and b, with the distance from a rounded to whole snap steps.
	/// </summary>
	private static Vector3 LerpPosition(Vector3 a, Vector3 b, float t, float snap)
	{
		float length = VectorUtils.LengthXZ(b - a);
		if (snap == 0f || length < 0.001f)
		{
			return Vector3.Lerp(a, b, t);
		}
		float distance = Mathf.Round(t * length / snap) * snap;
		return Vector3.Lerp(a, b, Mathf.Clamp01(distance / length));
	}

	/// <summary>
	/// A straight piece from a node that already has a single straight segment in nearly the
	/// same line is lined up with it exactly: the node moves onto the line from that segment's
	/// far end to the other end of the piece, and the direction follows.
	/// </summary>
	private static void TryMoveNode(ref ushort node, ref Vector3 direction, NetInfo segmentInfo, Vector3 endPos)
	{
		NetManager instance = Singleton<NetManager>.instance;
		if (node == 0 || instance.m_nodes.m_buffer[node].CountSegments() != 1 || (instance.m_nodes.m_buffer[node].m_flags & (NetNode.Flags.Untouchable | NetNode.Flags.Outside)) != 0)
		{
			return;
		}
		ushort segment = 0;
		for (int i = 0; i < 8 && segment == 0; i++)
		{
			segment = instance.m_nodes.m_buffer[node].GetSegment(i);
		}
		if (instance.m_segments.m_buffer[segment].Info != segmentInfo || !instance.m_segments.m_buffer[segment].IsStraight())
		{
			return;
		}
		ushort farNode = instance.m_segments.m_buffer[segment].GetOtherNode(node);
		Vector3 farPos = instance.m_nodes.m_buffer[farNode].m_position;
		Vector3 nodePos = instance.m_nodes.m_buffer[node].m_position;
		Vector3 line = VectorUtils.NormalizeXZ(endPos - farPos);
		Vector3 back = VectorUtils.NormalizeXZ(farPos - nodePos);
		// Within about 2.5 degrees of running straight on.
		if (back.x * direction.x + back.z * direction.z > -0.999f || line.sqrMagnitude < 0.5f)
		{
			return;
		}
		float along = (nodePos.x - farPos.x) * line.x + (nodePos.z - farPos.z) * line.z;
		Vector3 newPos = farPos + line * along;
		newPos.y = nodePos.y;
		instance.MoveNode(node, newPos);
		if (instance.m_segments.m_buffer[segment].m_startNode == node)
		{
			instance.m_segments.m_buffer[segment].m_startDirection = -line;
			instance.m_segments.m_buffer[segment].m_endDirection = line;
		}
		else
		{
			instance.m_segments.m_buffer[segment].m_startDirection = line;
			instance.m_segments.m_buffer[segment].m_endDirection = -line;
		}
		instance.UpdateSegment(segment);
		direction = line;
	}

	/// <summary>
	/// Errors of the piece itself: a turn from a same-service segment at either end (or, with
	/// testEnds, from a segment an end splits) sharper than the nets allow; the segment is
	/// marked colliding.
	/// </summary>
	private static ToolErrors CanCreateSegment(NetInfo info, ushort startNode, ushort startSegment, ushort endNode, ushort endSegment, ushort upgrading, Vector3 startPos, Vector3 endPos, Vector3 startDir, Vector3 endDir, ulong[] collidingSegments, bool testEnds)
	{
		ToolErrors errors = ToolErrors.None;
		if (VectorUtils.LengthXZ(endPos - startPos) < 0.001f)
		{
			errors |= ToolErrors.TooShort;
		}
		errors |= CheckTurns(info, startNode, upgrading, startDir, collidingSegments);
		errors |= CheckTurns(info, endNode, upgrading, endDir, collidingSegments);
		if (testEnds)
		{
			errors |= CheckSplitTurn(info, startSegment, startPos, startDir, collidingSegments);
			errors |= CheckSplitTurn(info, endSegment, endPos, endDir, collidingSegments);
		}
		return errors;
	}

	// Both directions point away from the node, so straight on is a dot of -1; the tighter of the
	// two nets' turn limits applies.
	private static ToolErrors CheckTurns(NetInfo info, ushort nodeID, ushort ignoreSegment, Vector3 direction, ulong[] collidingSegments)
	{
		if (nodeID == 0)
		{
			return ToolErrors.None;
		}
		NetManager instance = Singleton<NetManager>.instance;
		ItemClass.Service service = info.GetConnectionClass().m_service;
		ToolErrors errors = ToolErrors.None;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = instance.m_nodes.m_buffer[nodeID].GetSegment(i);
			if (segment == 0 || segment == ignoreSegment)
			{
				continue;
			}
			NetInfo otherInfo = instance.m_segments.m_buffer[segment].Info;
			if (otherInfo == null || otherInfo.GetConnectionClass().m_service != service)
			{
				continue;
			}
			Vector3 segmentDir = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
			float turnLimit = 0.01f - Mathf.Min(info.m_maxTurnAngleCos, otherInfo.m_maxTurnAngleCos);
			if (instance.m_nodes.m_buffer[nodeID].CountSegments() == 1 && segmentDir.x * direction.x + segmentDir.z * direction.z >= turnLimit)
			{
				MarkColliding(collidingSegments, segment);
				errors |= ToolErrors.InvalidShape;
			}
		}
		return errors;
	}

	private static ToolErrors CheckSplitTurn(NetInfo info, ushort segment, Vector3 position, Vector3 direction, ulong[] collidingSegments)
	{
		if (segment == 0)
		{
			return ToolErrors.None;
		}
		NetInfo otherInfo = Singleton<NetManager>.instance.m_segments.m_buffer[segment].Info;
		if (otherInfo == null || otherInfo.GetConnectionClass().m_service != info.GetConnectionClass().m_service)
		{
			return ToolErrors.None;
		}
		Singleton<NetManager>.instance.m_segments.m_buffer[segment].GetClosestPositionAndDirection(position, out _, out Vector3 segmentDir);
		float turnLimit = 0.01f - Mathf.Min(info.m_maxTurnAngleCos, otherInfo.m_maxTurnAngleCos);
		float dot = segmentDir.x * direction.x + segmentDir.z * direction.z;
		if (dot >= turnLimit && -dot >= turnLimit)
		{
			MarkColliding(collidingSegments, segment);
			return ToolErrors.InvalidShape;
		}
		return ToolErrors.None;
	}

	/// <summary>
	/// Plays the net's placement (or bulldozing) effect along the curve of a built piece.
	/// </summary>
	public static void DispatchPlacementEffect(Vector3 startPos, Vector3 middlePos1, Vector3 middlePos2, Vector3 endPos, float halfWidth, bool bulldozing)
	{
		NetProperties properties = Singleton<NetManager>.instance.m_properties;
		if (properties == null)
		{
			return;
		}
		EffectInfo effect = bulldozing ? properties.m_bulldozeEffect : properties.m_placementEffect;
		if (effect == null)
		{
			return;
		}
		Bezier3 bezier = new Bezier3(startPos, middlePos1, middlePos2, endPos);
		float length = VectorUtils.LengthXZ(endPos - startPos);
		// One burst per 32 units of length, at least one.
		int count = Mathf.Max(1, Mathf.CeilToInt(length / 32f));
		for (int i = 0; i < count; i++)
		{
			Vector3 position = bezier.Position((i + 0.5f) / count);
			EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(position, Vector3.up, halfWidth);
			Singleton<EffectManager>.instance.DispatchEffect(effect, area, Vector3.zero, 0f, 1f, Singleton<AudioManager>.instance.DefaultGroup, 0u, true);
		}
	}

	// Ruins of a collapsed road are cleared by what is built over them; anything else stands in
	// the way.
	private static bool IsImportant(ref NetSegment segment)
	{
		return (segment.m_flags & NetSegment.Flags.Collapsed) == 0 || (segment.m_flags & NetSegment.Flags.Untouchable) != 0;
	}

	/// <summary>
	/// True when a colliding segment stands in the way. The segment being upgraded is no
	/// collision, nor a building's own segment while that building collides (the building is
	/// reported instead).
	/// </summary>
	private static bool CheckCollidingSegments(ulong[] segmentMask, ulong[] buildingMask, ushort upgrading)
	{
		if (segmentMask == null)
		{
			return false;
		}
		NetManager instance = Singleton<NetManager>.instance;
		if (upgrading != 0)
		{
			segmentMask[upgrading >> 6] &= ~(1UL << (upgrading & 63));
		}
		bool result = false;
		for (int i = 0; i < segmentMask.Length; i++)
		{
			ulong bits = segmentMask[i];
			while (bits != 0)
			{
				int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
				bits &= bits - 1;
				ushort segment = (ushort)((i << 6) | bit);
				if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Untouchable) != 0 && buildingMask != null)
				{
					ushort owner = NetSegment.FindOwnerBuilding(segment, 363f);
					if (owner != 0 && (buildingMask[owner >> 6] & (1UL << (owner & 63))) != 0)
					{
						segmentMask[i] &= ~(1UL << bit);
						continue;
					}
				}
				if (IsImportant(ref instance.m_segments.m_buffer[segment]))
				{
					result = true;
				}
			}
		}
		return result;
	}

	private static void ReleaseNonImportantSegments(ulong[] segmentMask)
	{
		ReleaseMasked(segmentMask, delegate(ushort segment)
		{
			NetManager instance = Singleton<NetManager>.instance;
			if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Created) == 0 || IsImportant(ref instance.m_segments.m_buffer[segment]))
			{
				return false;
			}
			instance.ReleaseSegment(segment, false);
			return true;
		});
	}

	/// <summary>
	/// Draws the preview of a node's building (a pillar or pylon) at the position, facing the
	/// direction.
	/// </summary>
	private static void RenderNodeBuilding(BuildingInfo info, Vector3 position, Vector3 direction)
	{
		if (info.m_mesh == null)
		{
			return;
		}
		float angle = Mathf.Atan2(-direction.x, direction.z);
		Quaternion rotation = Quaternion.AngleAxis(angle * 57.29578f, Vector3.down);
		Singleton<ToolManager>.instance.m_drawCallData.m_defaultCalls++;
		Graphics.DrawMesh(info.m_mesh, position, rotation, info.m_material, info.m_prefabDataLayer, null, 0, null);
	}

	/// <summary>
	/// Marks what a node's building would stand on (nets and buildings other than the ignored
	/// ones) and, when testing, reports a footprint outside the playable area.
	/// </summary>
	private static ToolErrors TestNodeBuilding(BuildingInfo info, Vector3 position, Vector3 direction, ushort ignoreNode, ushort ignoreSegment, ushort ignoreBuilding, bool test, ulong[] collidingSegments, ulong[] collidingBuildings)
	{
		Vector3 forward = VectorUtils.NormalizeXZ(direction);
		Vector3 right = new Vector3(forward.z, 0f, -forward.x);
		float halfWidth = info.m_cellWidth * 4f - 0.5f;
		float halfLength = info.m_cellLength * 4f - 0.5f;
		Quad2 quad = Quad2.XZ(position - right * halfWidth - forward * halfLength, position + right * halfWidth - forward * halfLength, position + right * halfWidth + forward * halfLength, position - right * halfWidth + forward * halfLength);
		float minY = position.y;
		float maxY = position.y + 20f;
		ItemClass.CollisionType collisionType = ItemClass.CollisionType.Elevated;
		Singleton<NetManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, ItemClass.Layer.Default, ignoreNode, 0, ignoreSegment, collidingSegments);
		Singleton<BuildingManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, ItemClass.Layer.Default, ignoreBuilding, ignoreNode, 0, collidingBuildings);
		if (test && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Game) != 0 && Singleton<GameAreaManager>.instance.QuadOutOfArea(quad))
		{
			return ToolErrors.OutOfArea;
		}
		return ToolErrors.None;
	}

	/// <summary>
	/// Draws a temporary segment of the net between the points, with the meshes its flags pick.
	/// </summary>
	private static void RenderSegment(NetInfo info, NetSegment.Flags flags, Vector3 startPosition, Vector3 endPosition, Vector3 startDirection, Vector3 endDirection, bool smoothStart, bool smoothEnd)
	{
		if (info.m_segments == null)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		startPosition.y += 0.15f;
		endPosition.y += 0.15f;
		NetSegment.CalculateMiddlePoints(startPosition, startDirection, endPosition, -endDirection, smoothStart, smoothEnd, out Vector3 middlePos1, out Vector3 middlePos2);
		Vector3 position = (startPosition + endPosition) * 0.5f;
		Vector3 startSide = new Vector3(startDirection.z, 0f, -startDirection.x) * info.m_halfWidth;
		Vector3 endSide = new Vector3(-endDirection.z, 0f, endDirection.x) * info.m_halfWidth;
		Vector3 startLeft = startPosition - startSide;
		Vector3 startRight = startPosition + startSide;
		Vector3 endLeft = endPosition - endSide;
		Vector3 endRight = endPosition + endSide;
		NetSegment.CalculateMiddlePoints(startLeft, startDirection, endLeft, -endDirection, smoothStart, smoothEnd, out Vector3 leftMiddle1, out Vector3 leftMiddle2);
		NetSegment.CalculateMiddlePoints(startRight, startDirection, endRight, -endDirection, smoothStart, smoothEnd, out Vector3 rightMiddle1, out Vector3 rightMiddle2);
		float vScale = info.m_netAI.GetVScale();
		Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(startLeft, leftMiddle1, leftMiddle2, endLeft, startRight, rightMiddle1, rightMiddle2, endRight, position, vScale);
		Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(startRight, rightMiddle1, rightMiddle2, endRight, startLeft, leftMiddle1, leftMiddle2, endLeft, position, vScale);
		Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 1f, 1f);
		instance.m_materialBlock.Clear();
		instance.m_materialBlock.SetMatrix(instance.ID_LeftMatrix, leftMatrix);
		instance.m_materialBlock.SetMatrix(instance.ID_RightMatrix, rightMatrix);
		instance.m_materialBlock.SetVector(instance.ID_MeshScale, meshScale);
		instance.m_materialBlock.SetColor(instance.ID_Color, info.m_color);
		for (int i = 0; i < info.m_segments.Length; i++)
		{
			NetInfo.Segment segment = info.m_segments[i];
			if (segment.CheckFlags(flags, out bool turnAround))
			{
				Singleton<ToolManager>.instance.m_drawCallData.m_defaultCalls++;
				Graphics.DrawMesh(segment.m_segmentMesh, position, Quaternion.identity, segment.m_segmentMaterial, segment.m_layer, null, 0, instance.m_materialBlock);
			}
		}
	}

	/// <summary>
	/// Outlines a segment on the ground, in the first colour when it stands in the way and in
	/// the second when building over it clears it.
	/// </summary>
	public static void RenderOverlay(RenderManager.CameraInfo cameraInfo, ref NetSegment segment, Color importantColor, Color nonImportantColor)
	{
		NetInfo info = segment.Info;
		if (info == null || (segment.m_flags & NetSegment.Flags.Created) == 0)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		Color color = IsImportant(ref segment) ? importantColor : nonImportantColor;
		Bezier3 bezier = default(Bezier3);
		bezier.a = instance.m_nodes.m_buffer[segment.m_startNode].m_position;
		bezier.d = instance.m_nodes.m_buffer[segment.m_endNode].m_position;
		NetSegment.CalculateMiddlePoints(bezier.a, segment.m_startDirection, bezier.d, segment.m_endDirection, false, false, out bezier.b, out bezier.c);
		float halfWidth = info.m_halfWidth;
		// One quad per 16 units of length, at least one.
		int steps = Mathf.Max(1, Mathf.CeilToInt(VectorUtils.LengthXZ(bezier.d - bezier.a) / 16f));
		Vector3 previous = bezier.a;
		Vector3 previousSide = SideOf(bezier.Tangent(0f)) * halfWidth;
		for (int i = 1; i <= steps; i++)
		{
			float t = (float)i / steps;
			Vector3 current = bezier.Position(t);
			Vector3 side = SideOf(bezier.Tangent(t)) * halfWidth;
			Quad3 quad;
			quad.a = previous - previousSide;
			quad.b = previous + previousSide;
			quad.c = current + side;
			quad.d = current - side;
			Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
			Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, color, quad, Mathf.Min(bezier.a.y, bezier.d.y) - 10f, Mathf.Max(bezier.a.y, bezier.d.y) + 10f, false, true);
			previous = current;
			previousSide = side;
		}
	}

	private static Vector3 SideOf(Vector3 tangent)
	{
		Vector3 direction = VectorUtils.NormalizeXZ(tangent);
		return new Vector3(direction.z, 0f, -direction.x);
	}

	/// <summary>
	/// Snaps a free point to the 8-unit grid turned by refAngle around refPoint, so that the net's
	/// edges fall on grid lines; a direction is turned to the nearest grid axis.
	/// </summary>
	public static void Snap(NetInfo info, ref Vector3 point, ref Vector3 direction, Vector3 refPoint, float refAngle)
	{
		Vector3 xAxis = new Vector3(Mathf.Cos(refAngle), 0f, Mathf.Sin(refAngle));
		Vector3 zAxis = new Vector3(xAxis.z, 0f, -xAxis.x);
		float halfWidth = info.m_halfWidth;
		Vector3 offset = point - refPoint;
		float x = offset.x * xAxis.x + offset.z * xAxis.z;
		float z = offset.x * zAxis.x + offset.z * zAxis.z;
		x = Mathf.Round((x - halfWidth) / 8f) * 8f + halfWidth;
		z = Mathf.Round((z - halfWidth) / 8f) * 8f + halfWidth;
		float y = point.y;
		point = refPoint + xAxis * x + zAxis * z;
		point.y = y;
		if (direction.x * direction.x + direction.z * direction.z > 0.0001f)
		{
			float dx = direction.x * xAxis.x + direction.z * xAxis.z;
			float dz = direction.x * zAxis.x + direction.z * zAxis.z;
			direction = (Mathf.Abs(dx) >= Mathf.Abs(dz)) ? xAxis * ((dx >= 0f) ? 1f : -1f) : zAxis * ((dz >= 0f) ? 1f : -1f);
		}
	}
}
