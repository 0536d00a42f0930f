using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// One junction, bend or end point of the net. Instances live in the NetManager node buffer and
/// are addressed by ushort ID; 0 means no node.
/// </summary>
public partial struct NetNode
{
	[Flags]
	public enum Flags
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		Original = 4,
		Disabled = 8,
		End = 16,
		Middle = 32,
		Bend = 64,
		Junction = 128,
		Moveable = 256,
		Untouchable = 512,
		Outside = 1024,
		Temporary = 2048,
		Double = 4096,
		Fixed = 8192,
		OnGround = 16384,
		Ambiguous = 32768,
		Water = 65536,
		Sewage = 131072,
		ForbidLaneConnection = 262144,
		Underground = 524288,
		Transition = 1048576,
		LevelCrossing = 2097152,
		OneWayOut = 4194304,
		TrafficLights = 8388608,
		OneWayIn = 16777216,
		Heating = 33554432,
		Electricity = 67108864,
		Collapsed = 134217728,
		DisableOnlyMiddle = 268435456,
		AsymForward = 536870912,
		AsymBackward = 1073741824,
		CustomTrafficLights = int.MinValue,
		All = -1
	}

	/// <summary>
	/// The flags that did not fit in Flags; FlagsLong carries them in its upper 32 bits.
	/// </summary>
	[Flags]
	public enum Flags2
	{
		None = 0,
		PedestrianBollards = 1,
		OnSegmentStart = 2,
		OnSegmentEnd = 4,
		RegularRoadEnd = 8,
		PedestrianStreetTransition = 16,
		All = -1
	}

	/// <summary>
	/// Flags and Flags2 in one value: Flags in the low 32 bits, Flags2 in the high 32 bits.
	/// </summary>
	[Flags]
	public enum FlagsLong : long
	{
		None = 0L,
		Junction = 128L,
		OnGround = 16384L,
		Transition = 1048576L,
		LevelCrossing = 2097152L,
		TrafficLights = 8388608L,
		CustomTrafficLights = 2147483648L,
		PedestrianBollards = 1L << 32,
		OnSegmentStart = 2L << 32,
		OnSegmentEnd = 4L << 32,
		RegularRoadEnd = 8L << 32,
		PedestrianStreetTransition = 16L << 32
	}

	// Scratch buffers for one node's segment slots; shared by every node, so only one node is
	// worked on at a time on each thread.
	[ThreadStatic]
	private static Vector3[] s_posBuffer;

	[ThreadStatic]
	private static Vector3[] s_deltaDirBuffer;

	public Notification.ProblemStruct m_problems;

	public Bounds m_bounds;

	public Vector3 m_position;

	public Flags m_flags;

	public Flags2 m_flags2;

	public uint m_buildIndex;

	public uint m_lane;

	public ushort m_segment0;

	public ushort m_segment1;

	public ushort m_segment2;

	public ushort m_segment3;

	public ushort m_segment4;

	public ushort m_segment5;

	public ushort m_segment6;

	public ushort m_segment7;

	public ushort m_building;

	public ushort m_nextGridNode;

	public ushort m_nextLaneNode;

	/// <summary>
	/// The next node of the same building's list, linked from Building.m_netNode.
	/// </summary>
	public ushort m_nextBuildingNode;

	public ushort m_transportLine;

	public ushort m_targetCitizens;

	public ushort m_infoIndex;

	public byte m_elevation;

	public byte m_heightOffset;

	public byte m_laneOffset;

	public byte m_coverage;

	public byte m_maxWaitTime;

	/// <summary>
	/// Per-node data an AI keeps beside the node (the pedestrian zone's bollard state).
	/// </summary>
	public object m_customData;

	public NetInfo Info
	{
		get
		{
			return PrefabCollection<NetInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Mathf.Clamp(value.m_prefabDataIndex, 0, 65535);
		}
	}

	public FlagsLong flags
	{
		get
		{
			return GetFlags(m_flags, m_flags2);
		}
		set
		{
			GetFlagParts(value, out m_flags, out m_flags2);
		}
	}

	private Vector3[] m_posBufferSimulation
	{
		get
		{
			return s_posBuffer ?? (s_posBuffer = new Vector3[8]);
		}
	}

	private Vector3[] m_deltaDirBufferSimulation
	{
		get
		{
			return s_deltaDirBuffer ?? (s_deltaDirBuffer = new Vector3[8]);
		}
	}

	public static FlagsLong GetFlags(Flags flags, Flags2 flags2)
	{
		return (FlagsLong)((long)(uint)flags | ((long)(uint)flags2 << 32));
	}

	public static void GetFlagParts(FlagsLong flagsLong, out Flags flags, out Flags2 flags2)
	{
		flags = (Flags)(int)((long)flagsLong & 0xFFFFFFFFL);
		flags2 = (Flags2)(int)((long)flagsLong >> 32);
	}

	public ushort GetSegment(int index)
	{
		switch (index)
		{
		case 0:
			return m_segment0;
		case 1:
			return m_segment1;
		case 2:
			return m_segment2;
		case 3:
			return m_segment3;
		case 4:
			return m_segment4;
		case 5:
			return m_segment5;
		case 6:
			return m_segment6;
		case 7:
			return m_segment7;
		default:
			return 0;
		}
	}

	public void SetSegment(int index, ushort segment)
	{
		switch (index)
		{
		case 0:
			m_segment0 = segment;
			break;
		case 1:
			m_segment1 = segment;
			break;
		case 2:
			m_segment2 = segment;
			break;
		case 3:
			m_segment3 = segment;
			break;
		case 4:
			m_segment4 = segment;
			break;
		case 5:
			m_segment5 = segment;
			break;
		case 6:
			m_segment6 = segment;
			break;
		case 7:
			m_segment7 = segment;
			break;
		}
	}

	/// <summary>
	/// Puts the segment in the first free slot; false when all 8 are taken.
	/// </summary>
	public bool AddSegment(ushort segment)
	{
		for (int i = 0; i < 8; i++)
		{
			if (GetSegment(i) == 0)
			{
				SetSegment(i, segment);
				return true;
			}
		}
		return false;
	}

	public void RemoveSegment(ushort segment)
	{
		for (int i = 0; i < 8; i++)
		{
			if (GetSegment(i) == segment)
			{
				SetSegment(i, 0);
			}
		}
	}

	public int CountSegments()
	{
		int count = 0;
		for (int i = 0; i < 8; i++)
		{
			if (GetSegment(i) != 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts the segments that have every required flag and none of the forbidden ones.
	/// </summary>
	public int CountSegments(NetSegment.Flags flags, ushort ignoreSegment)
	{
		NetManager instance = Singleton<NetManager>.instance;
		int count = 0;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = GetSegment(i);
			if (segment != 0 && segment != ignoreSegment && (instance.m_segments.m_buffer[segment].m_flags & flags) == flags)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// A junction's pieces take the node's own colour, so that the segments meeting there blend
	/// into one colour instead of each bringing its own.
	/// </summary>
	public static bool BlendJunction(ushort nodeID)
	{
		NetNode.Flags flags = Singleton<NetManager>.instance.m_nodes.m_buffer[nodeID].m_flags;
		return (flags & (Flags.Junction | Flags.Bend)) == Flags.Junction;
	}

	/// <summary>
	/// The centre of each segment slot's junction piece: the node position moved by the slot's
	/// own delta and by the deltas of every segment it connects to. With exactly two connecting
	/// segments the centre is the midpoint of the two corner curves between them.
	/// </summary>
	public void GetCenterPositions(ushort nodeID, Vector3[] deltaDirs, Vector3[] positions)
	{
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = GetSegment(i);
			if (segment == 0)
			{
				positions[i] = m_position;
				continue;
			}
			NetInfo info = instance.m_segments.m_buffer[segment].Info;
			ItemClass connectionClass = info.GetConnectionClass();
			positions[i] = m_position + deltaDirs[i];
			int count = 1;
			ushort other = 0;
			for (int j = 0; j < 8; j++)
			{
				ushort otherSegment = GetSegment(j);
				if (otherSegment == 0 || otherSegment == segment)
				{
					continue;
				}
				NetInfo otherInfo = instance.m_segments.m_buffer[otherSegment].Info;
				ItemClass otherClass = otherInfo.GetConnectionClass();
				bool connects = connectionClass.m_service == otherClass.m_service;
				connects = connects && ((!info.m_onlySameConnectionGroup && !otherInfo.m_onlySameConnectionGroup) || (info.m_connectGroup & otherInfo.m_connectGroup) != 0);
				connects = connects || (info.m_nodeConnectGroups & otherInfo.m_connectGroup) != 0;
				connects = connects || (otherInfo.m_nodeConnectGroups & info.m_connectGroup) != 0;
				if (connects)
				{
					positions[i] += deltaDirs[j];
					if (++count == 2)
					{
						other = otherSegment;
					}
				}
			}
			if (count == 2)
			{
				bool start = nodeID == instance.m_segments.m_buffer[segment].m_startNode;
				bool otherStart = nodeID == instance.m_segments.m_buffer[other].m_startNode;
				instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, start, false, out Vector3 a1, out Vector3 dirA1, out bool smooth);
				instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, start, true, out Vector3 b1, out Vector3 dirB1, out smooth);
				instance.m_segments.m_buffer[other].CalculateCorner(other, true, otherStart, true, out Vector3 a2, out Vector3 dirA2, out smooth);
				instance.m_segments.m_buffer[other].CalculateCorner(other, true, otherStart, false, out Vector3 b2, out Vector3 dirB2, out smooth);
				NetSegment.CalculateMiddlePoints(a1, -dirA1, a2, -dirA2, true, true, out Vector3 am1, out Vector3 am2);
				NetSegment.CalculateMiddlePoints(b1, -dirB1, b2, -dirB2, true, true, out Vector3 bm1, out Vector3 bm2);
				// The cubic curve's point at t = 0.5 is (a + 3b + 3c + d) / 8.
				Vector3 midA = (a1 + 3f * am1 + 3f * am2 + a2) * 0.125f;
				Vector3 midB = (b1 + 3f * bm1 + 3f * bm2 + b2) * 0.125f;
				positions[i] = (midA + midB) * 0.5f;
			}
			positions[i].y = m_position.y;
		}
	}

	/// <summary>
	/// Keeps the node's own building (a pillar or pylon the AI picked) in step: it is created,
	/// swapped or released to match the prefab, and set at the node raised by the height.
	/// </summary>
	public void UpdateBuilding(ushort nodeID, BuildingInfo newBuilding, float heightOffset)
	{
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		Vector3 position = m_position;
		position.y += heightOffset;
		NetInfo info = Info;
		// The AI gives the angle in turns.
		float angle = (info == null) ? 0f : info.m_netAI.GetNodeBuildingAngle(nodeID, ref this) * 6.2831855f;
		if (m_building != 0)
		{
			BuildingInfo oldBuilding = buildingManager.m_buildings.m_buffer[m_building].Info;
			if (oldBuilding == newBuilding)
			{
				buildingManager.RelocateBuilding(m_building, position, angle);
				return;
			}
			buildingManager.ReleaseBuilding(m_building);
			m_building = 0;
		}
		if (newBuilding != null && buildingManager.CreateBuilding(out ushort building, ref Singleton<SimulationManager>.instance.m_randomizer, newBuilding, position, angle, 0, m_buildIndex))
		{
			buildingManager.m_buildings.m_buffer[building].m_flags |= Building.Flags.Untouchable;
			m_building = building;
		}
	}

	/// <summary>
	/// Counts the matching lanes of the node's segments (but the ignored one) that leave the node
	/// (forward) and that come into it (backward); with requireConnect only lanes that may
	/// connect at nodes. A two-way lane counts in both.
	/// </summary>
	public void CountLanes(ushort nodeID, ushort ignoreSegment, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, bool requireConnect, ref int forward, ref int backward)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = GetSegment(i);
			if (segment == 0 || segment == ignoreSegment)
			{
				continue;
			}
			NetInfo info = instance.m_segments.m_buffer[segment].Info;
			if (info == null || info.m_lanes == null)
			{
				continue;
			}
			// Lane directions run from the segment's start; Invert and ending here each flip them.
			bool flip = ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) != 0) != (instance.m_segments.m_buffer[segment].m_endNode == nodeID);
			for (int j = 0; j < info.m_lanes.Length; j++)
			{
				NetInfo.Lane lane = info.m_lanes[j];
				if (!lane.CheckType(laneTypes, vehicleTypes, vehicleCategories) || (requireConnect && !lane.m_allowConnect))
				{
					continue;
				}
				NetInfo.Direction direction = flip ? NetInfo.InvertDirection(lane.m_finalDirection) : lane.m_finalDirection;
				if ((direction & NetInfo.Direction.Forward) != 0)
				{
					forward++;
				}
				if ((direction & NetInfo.Direction.Backward) != 0)
				{
					backward++;
				}
			}
		}
	}

	/// <summary>
	/// Writes a node piece that is bent like a segment between the two edge curves (direct
	/// connections and end pieces) into the group mesh.
	/// </summary>
	private void PopulateGroupData(NetInfo info, NetInfo.Node nodeInfo, Matrix4x4 leftMatrix, Matrix4x4 rightMatrix, Vector4 meshScale, Vector4 objectIndex, ref int vertexIndex, ref int triangleIndex, RenderGroup.MeshData data, ref bool requireSurfaceMaps)
	{
		PopulateGroupData(info, nodeInfo, leftMatrix, rightMatrix, leftMatrix, rightMatrix, meshScale, Vector4.zero, Vector4.zero, objectIndex, false, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
	}

	/// <summary>
	/// Writes a junction piece into the group mesh: the near half of the mesh follows the first
	/// pair of edge curves, the far half the second pair, and the middle meets at the centre.
	/// </summary>
	private void PopulateGroupData(NetInfo info, NetInfo.Node nodeInfo, Matrix4x4 leftMatrix, Matrix4x4 rightMatrix, Matrix4x4 leftMatrixB, Matrix4x4 rightMatrixB, Vector4 meshScale, Vector4 centerPos, Vector4 sideScale, Vector4 objectIndex, ref int vertexIndex, ref int triangleIndex, RenderGroup.MeshData data, ref bool requireSurfaceMaps)
	{
		PopulateGroupData(info, nodeInfo, leftMatrix, rightMatrix, leftMatrixB, rightMatrixB, meshScale, centerPos, sideScale, objectIndex, true, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
	}

	private static void PopulateGroupData(NetInfo info, NetInfo.Node nodeInfo, Matrix4x4 leftMatrix, Matrix4x4 rightMatrix, Matrix4x4 leftMatrixB, Matrix4x4 rightMatrixB, Vector4 meshScale, Vector4 centerPos, Vector4 sideScale, Vector4 objectIndex, bool junction, ref int vertexIndex, ref int triangleIndex, RenderGroup.MeshData data, ref bool requireSurfaceMaps)
	{
		if (nodeInfo.m_requireSurfaceMaps)
		{
			requireSurfaceMaps = true;
		}
		RenderGroup.MeshData meshData = nodeInfo.m_combinedLod.m_key.m_mesh.m_data;
		int[] triangles = meshData.m_triangles;
		for (int i = 0; i < triangles.Length; i++)
		{
			data.m_triangles[triangleIndex++] = triangles[i] + vertexIndex;
		}
		RenderGroup.VertexArrays arrays = meshData.VertexArrayMask();
		Vector3[] vertices = meshData.m_vertices;
		Vector2 uv2 = new Vector2(objectIndex.x, objectIndex.y);
		Vector2 uv4 = new Vector2(objectIndex.z, objectIndex.w);
		for (int j = 0; j < vertices.Length; j++)
		{
			Vector3 vertex = vertices[j];
			float x = vertex.x * meshScale.x + 0.5f;
			float z = vertex.z * meshScale.y + 0.5f;
			Matrix4x4 left = leftMatrix;
			Matrix4x4 right = rightMatrix;
			float t = z;
			if (junction)
			{
				// Each half runs its curves from the edge (0) to the middle (1).
				if (z < 0.5f)
				{
					t = z * 2f;
				}
				else
				{
					t = (1f - z) * 2f;
					left = leftMatrixB;
					right = rightMatrixB;
				}
			}
			Vector4 weights = BezierWeights(t);
			Vector4 leftPos = left * weights;
			Vector4 rightPos = right * weights;
			Vector4 position = leftPos + (rightPos - leftPos) * x;
			if (junction)
			{
				// The road part between the pavements is drawn toward the centre as it nears the
				// middle; the pavements (sideScale wide) keep to the edge curves.
				float inner = Mathf.Abs(x - 0.5f) * 2f;
				float pavement = Mathf.Max(sideScale.x, sideScale.z);
				float pull = (inner < 1f - pavement) ? t * t : 0f;
				position.x = Mathf.Lerp(position.x, centerPos.x, pull * 0.5f);
				position.z = Mathf.Lerp(position.z, centerPos.z, pull * 0.5f);
				position.w = Mathf.Lerp(position.w, centerPos.w, pull);
			}
			Vector4 derivative = BezierDerivative(t);
			Vector4 leftTangent = left * derivative;
			Vector4 rightTangent = right * derivative;
			Vector3 forward = Vector3.Normalize(leftTangent + (rightTangent - leftTangent) * x);
			Vector3 side = Vector3.Normalize(new Vector3(forward.z, 0f, -forward.x));
			Matrix4x4 rotation = default(Matrix4x4);
			rotation.SetColumn(0, side);
			rotation.SetColumn(1, Vector3.Cross(forward, side));
			rotation.SetColumn(2, forward);
			data.m_vertices[vertexIndex] = new Vector3(position.x, position.y + vertex.y, position.z);
			data.m_normals[vertexIndex] = ((arrays & RenderGroup.VertexArrays.Normals) != 0) ? rotation.MultiplyVector(meshData.m_normals[j]) : new Vector3(0f, 1f, 0f);
			if ((arrays & RenderGroup.VertexArrays.Tangents) != 0)
			{
				Vector4 tangent = meshData.m_tangents[j];
				Vector3 rotated = rotation.MultiplyVector(tangent);
				data.m_tangents[vertexIndex] = new Vector4(rotated.x, rotated.y, rotated.z, tangent.w);
			}
			else
			{
				data.m_tangents[vertexIndex] = new Vector4(1f, 0f, 0f, 1f);
			}
			Vector2 uv = ((arrays & RenderGroup.VertexArrays.Uvs) != 0) ? meshData.m_uvs[j] : Vector2.zero;
			data.m_uvs[vertexIndex] = uv;
			data.m_colors[vertexIndex] = info.m_netAI.GetGroupVertexColor(nodeInfo, j, position.w);
			data.m_uvs2[vertexIndex] = uv2;
			data.m_uvs4[vertexIndex] = uv4;
			if ((arrays & RenderGroup.VertexArrays.Uvs3) != 0)
			{
				data.m_uvs3[vertexIndex] = meshData.m_uvs3[j];
			}
			vertexIndex++;
		}
	}

	// The cubic Bezier weights of the four control points at t, and their derivatives.
	private static Vector4 BezierWeights(float t)
	{
		float u = 1f - t;
		return new Vector4(u * u * u, 3f * t * u * u, 3f * t * t * u, t * t * t);
	}

	private static Vector4 BezierDerivative(float t)
	{
		float u = 1f - t;
		return new Vector4(-3f * u * u, 3f * u * (1f - 3f * t), 3f * t * (2f - 3f * t), 3f * t * t);
	}
}
