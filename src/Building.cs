/*
 * Holds one building record of a shared buffer: its flags, four frame slots of render state, and
 * the lot's position, angle and size in 8-unit cells. From these it works out world positions, the
 * sidewalk in front, the mesh offset, the foundation height and ray hits. Drawing, render group
 * data and sound are handed on to the prefab's AI. Most methods do nothing unless Created is set
 * and Deleted is clear, and the drawing methods also skip Hidden buildings. When terrain changes,
 * UpdateBuilding asks the terrain to redo the lot's area, and TerrainUpdated then recomputes the
 * base height and moves a building that is not FixedHeight onto the ground.
 */
using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// One building in BuildingManager.m_buildings. A building stands on a lot of Width x Length
/// cells of 8 units, centred on m_position and turned by m_angle (radians) about the down axis;
/// local +z is the front, where the road is.
/// </summary>
public struct Building
{
	/// <summary>
	/// The 32 state bits that saves keep, and BurnedDown above them, which the simulation only
	/// clears.
	/// </summary>
	[Flags]
	public enum Flags : ulong
	{
		None = 0uL,
		Created = 1uL,
		Deleted = 2uL,
		Original = 4uL,
		CustomName = 8uL,
		Untouchable = 0x10uL,
		FixedHeight = 0x20uL,
		Incoming = 0x40uL,
		Outgoing = 0x80uL,
		CapacityStep1 = 0x100uL,
		CapacityStep2 = 0x200uL,
		RateReduced = 0x400uL,
		HighDensity = 0x800uL,
		LevelUpEducation = 0x1000uL,
		LevelUpLandValue = 0x2000uL,
		RoadAccessFailed = 0x4000uL,
		Evacuating = 0x8000uL,
		Completed = 0x10000uL,
		Active = 0x20000uL,
		Abandoned = 0x40000uL,
		Demolishing = 0x80000uL,
		ZonesUpdated = 0x100000uL,
		Downgrading = 0x200000uL,
		Collapsed = 0x400000uL,
		Upgrading = 0x800000uL,
		Loading1 = 0x1000000uL,
		Loading2 = 0x2000000uL,
		SecondaryLoading = 0x4000000uL,
		Hidden = 0x8000000uL,
		EventActive = 0x10000000uL,
		Flooded = 0x20000000uL,
		Filling = 0x40000000uL,
		Historical = 0x80000000uL,
		BurnedDown = 0x100000000uL,
		IncomingOutgoing = Incoming | Outgoing,
		/// <summary>
		/// Bits 0 to 32 are all set, so All covers every flag up to and including BurnedDown.
		/// </summary>
		All = 0x1FFFFFFFFuL
	}

	[Flags]
	public enum Flags2 : uint
	{
		None = 0u,
		EffectDisabled = 1u,
		SubmeshVariation1 = 4u,
		SubmeshVariation2 = 8u,
		SubmeshVariation3 = 0x10u,
		SubmeshVariation4 = 0x20u,
		SubmeshVariation5 = 0x40u
	}

	/// <summary>
	/// What the renderer blends between: four of them are kept, one per 256 simulation frames.
	/// </summary>
	public struct Frame
	{
		public byte m_constructState;

		public byte m_fireDamage;

		public byte m_productionState;
	}

	/// <summary>
	/// The four slots are picked by (frameIndex &gt;&gt; 8) &amp; 3, so one slot is used for each
	/// run of 256 frames and the cycle repeats every 1024 frames.
	/// </summary>
	public Frame m_frame0;

	public Frame m_frame1;

	public Frame m_frame2;

	public Frame m_frame3;

	public Flags m_flags;

	public Flags2 m_flags2;

	public Notification.ProblemStruct m_problems;

	/// <summary>
	/// The lot's centre. Its y follows the smoothed ground in TerrainUpdated unless FixedHeight is
	/// set.
	/// </summary>
	public Vector3 m_position;

	/// <summary>
	/// In radians. Rotation converts it to degrees.
	/// </summary>
	public float m_angle;

	public uint m_buildIndex;

	public uint m_citizenUnits;

	public uint m_cargoTrafficRate;

	public uint m_garbageTrafficRate;

	public int m_cashBuffer;

	/// <summary>
	/// Prefab index read and written through Info.
	/// </summary>
	public ushort m_infoIndex;

	public ushort m_nextGridBuilding;

	public ushort m_nextGridBuilding2;

	public ushort m_ownVehicles;

	public ushort m_guestVehicles;

	public ushort m_sourceCitizens;

	public ushort m_targetCitizens;

	public ushort m_netNode;

	public ushort m_subBuilding;

	public ushort m_parentBuilding;

	public ushort m_waterSource;

	public ushort m_eventIndex;

	public ushort m_accessSegment;

	public ushort m_electricityBuffer;

	public ushort m_waterBuffer;

	public ushort m_sewageBuffer;

	public ushort m_heatingBuffer;

	public ushort m_garbageBuffer;

	public ushort m_crimeBuffer;

	public ushort m_mailBuffer;

	public ushort m_customBuffer1;

	public ushort m_customBuffer2;

	public ushort m_buildWaterHeight;

	/// <summary>
	/// The lot centre's height above the lowest ground at its corners, rounded and kept in 0..255.
	/// It is set by CalculateBuilding, and RayCast uses it as the depth of the box below the
	/// centre.
	/// </summary>
	public byte m_baseHeight;

	/// <summary>
	/// Lot size in cells. Half of it in units is the cell count times 4, because a cell is 8 units.
	/// </summary>
	public byte m_width;

	public byte m_length;

	public byte m_level;

	/// <summary>
	/// The slot, from 0 to 3, that SetFrameData wrote last.
	/// </summary>
	public byte m_lastFrame;

	public byte m_productionRate;

	public byte m_waterPollution;

	public byte m_fireIntensity;

	public byte m_fireHazard;

	public byte m_health;

	public byte m_childHealth;

	public byte m_seniorHealth;

	public byte m_happiness;

	public byte m_citizenCount;

	public byte m_tempImport;

	public byte m_tempExport;

	public byte m_finalImport;

	public byte m_finalExport;

	public byte m_education1;

	public byte m_education2;

	public byte m_education3;

	public byte m_children;

	public byte m_teens;

	public byte m_youngs;

	public byte m_adults;

	public byte m_seniors;

	public byte m_levelUpProgress;

	public byte m_electricityProblemTimer;

	public byte m_heatingProblemTimer;

	public byte m_waterProblemTimer;

	public byte m_workerProblemTimer;

	public byte m_incomingProblemTimer;

	public byte m_outgoingProblemTimer;

	public byte m_healthProblemTimer;

	public byte m_deathProblemTimer;

	public byte m_serviceProblemTimer;

	public byte m_taxProblemTimer;

	public byte m_majorProblemTimer;

	public BuildingInfo Info
	{
		get
		{
			return PrefabCollection<BuildingInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			// The prefab index is clamped and not wrapped, so an index above 65535 is stored as
			// 65535.
			m_infoIndex = (ushort)Mathf.Clamp(value.m_prefabDataIndex, 0, 65535);
		}
	}

	public int Width
	{
		get
		{
			return m_width;
		}
		set
		{
			// Clamped to a byte, so a width of 300 is stored as 255.
			m_width = (byte)Mathf.Clamp(value, 0, 255);
		}
	}

	public int Length
	{
		get
		{
			return m_length;
		}
		set
		{
			m_length = (byte)Mathf.Clamp(value, 0, 255);
		}
	}

	public void GetInfoWidthLength(out BuildingInfo info, out int width, out int length)
	{
		info = Info;
		width = m_width;
		length = m_length;
	}

	/// <summary>
	/// The frame slot that covers a simulation frame: slots turn every 256 frames.
	/// </summary>
	public Frame GetFrameData(uint frameIndex)
	{
		// For example, frame 933 gives 933 >> 8 = 3, which is slot 3. Frame 1024 gives 4 & 3 = 0,
		// which is slot 0 again.
		switch ((frameIndex >> 8) & 3u)
		{
		case 0u:
			return m_frame0;
		case 1u:
			return m_frame1;
		case 2u:
			return m_frame2;
		default:
			return m_frame3;
		}
	}

	public void SetFrameData(uint frameIndex, Frame data)
	{
		uint slot = (frameIndex >> 8) & 3u;
		switch (slot)
		{
		case 0u:
			m_frame0 = data;
			break;
		case 1u:
			m_frame1 = data;
			break;
		case 2u:
			m_frame2 = data;
			break;
		default:
			m_frame3 = data;
			break;
		}
		// Remembers the slot so that GetLastFrameData can find it without a frame index.
		m_lastFrame = (byte)slot;
	}

	public Frame GetLastFrameData()
	{
		// Shifting the slot back up by 8 gives a frame index that lands in that slot. For example,
		// slot 2 gives 512, and (512 >> 8) & 3 = 2.
		return GetFrameData((uint)m_lastFrame << 8);
	}

	/// <summary>
	/// 57.29578 converts radians to degrees for AngleAxis.
	/// </summary>
	public Quaternion Rotation => Quaternion.AngleAxis(m_angle * 57.29578f, Vector3.down);

	/// <summary>
	/// A point given in the lot's own frame, in world space.
	/// </summary>
	public Vector3 CalculatePosition(Vector3 offset)
	{
		return m_position + Rotation * offset;
	}

	public Vector3 CalculateSidewalkPosition()
	{
		// Default: the middle of the front edge, 4 units out.
		return CalculateSidewalkPosition(0f, 4f);
	}

	public Vector3 CalculateSidewalkPosition(float offset, float distance)
	{
		return CalculateSidewalkPosition(m_position, m_angle, m_length, offset, distance);
	}

	/// <summary>
	/// The point <paramref name="distance"/> in front of the lot's front edge, moved along that
	/// edge by <paramref name="offset"/>.
	/// </summary>
	public static Vector3 CalculateSidewalkPosition(Vector3 position, float angle, int length, float offset, float distance)
	{
		Quaternion rotation = Quaternion.AngleAxis(angle * 57.29578f, Vector3.down);
		// length * 4 is half the lot's depth, so z is the front edge plus distance. For example, a
		// lot of length 4 with distance 4 gives z = 20.
		return position + rotation * new Vector3(offset, 0f, (float)length * 4f + distance);
	}

	/// <summary>
	/// How far the mesh sits behind the lot centre: a prefab shorter than its lot stands at the
	/// front, so the offset is negative there.
	/// </summary>
	public static float CalculateLocalMeshOffset(BuildingInfo info, int length)
	{
		if ((object)info == null)
		{
			return 0f;
		}
		// The difference in cells times 4 is half the difference in depth, in units.
		return (float)(info.m_cellLength - length) * 4f;
	}

	public static Vector3 CalculateMeshPosition(BuildingInfo info, Vector3 position, float angle, int length)
	{
		float offset = CalculateLocalMeshOffset(info, length);
		// The offset is negated, so a prefab of cellLength 2 on a lot of length 4 gets an offset
		// of (2 - 4) * 4 = -8 and its mesh moves 8 units toward the front.
		return position + Quaternion.AngleAxis(angle * 57.29578f, Vector3.down) * new Vector3(0f, 0f, -offset);
	}

	public void CalculateMeshPosition(out Vector3 meshPosition, out Quaternion meshRotation)
	{
		meshPosition = CalculateMeshPosition(Info, m_position, m_angle, m_length);
		meshRotation = Rotation;
	}

	/// <summary>
	/// The top building of a chain of sub buildings.
	/// </summary>
	public static ushort FindParentBuilding(ushort buildingID)
	{
		Building[] buffer = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		int guard = 0;
		while (buffer[buildingID].m_parentBuilding != 0)
		{
			buildingID = buffer[buildingID].m_parentBuilding;
			// A chain longer than the building count must loop. It is logged, and the building
			// reached so far is returned.
			if (++guard > BuildingManager.MAX_BUILDING_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		return buildingID;
	}

	public bool ContainsNode(ushort nodeID)
	{
		NetNode[] nodes = Singleton<NetManager>.instance.m_nodes.m_buffer;
		ushort node = m_netNode;
		int guard = 0;
		while (node != 0)
		{
			if (node == nodeID)
			{
				return true;
			}
			// Nodes of a building are chained through m_nextBuildingNode, starting at m_netNode.
			node = nodes[node].m_nextBuildingNode;
			// Stops a looping chain after 32768 steps, logs it, and reports the node as not found.
			if (++guard > 32768)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether both ends of the segment are nodes of this building.
	/// </summary>
	public bool ContainsSegment(ushort segmentID)
	{
		NetSegment[] segments = Singleton<NetManager>.instance.m_segments.m_buffer;
		return ContainsNode(segments[segmentID].m_startNode) && ContainsNode(segments[segmentID].m_endNode);
	}

	/// <summary>
	/// Hit test of a ray segment against the lot box (footprint by the prefab's height); t is
	/// the hit's place along the segment, 0 to 1.
	/// </summary>
	public bool RayCast(ushort buildingID, Segment3 ray, out float t)
	{
		// 2 lies outside the range 0 to 1, so a miss leaves t at a value no hit can give.
		t = 2f;
		if ((m_flags & (Flags.Created | Flags.Deleted | Flags.Hidden)) != Flags.Created)
		{
			return false;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return false;
		}
		// Both ends of the ray are moved into the lot's own frame, so the box is axis aligned
		// there.
		Quaternion inverse = Quaternion.Inverse(Rotation);
		Vector3 a = inverse * (ray.a - m_position);
		Vector3 b = inverse * (ray.b - m_position);
		Vector3 min = new Vector3((float)m_width * -4f, -(float)m_baseHeight, (float)m_length * -4f);
		// The box's top is the prefab's height, but at least 1, so a flat prefab can still be hit.
		Vector3 max = new Vector3((float)m_width * 4f, Mathf.Max(1f, info.m_size.y), (float)m_length * 4f);
		float enter = 0f;
		float exit = 1f;
		Vector3 dir = b - a;
		// Each axis narrows the span [enter, exit] to the part of the ray inside that axis's slab.
		// A ray nearly parallel to an axis (component below 1E-06) misses unless it starts inside
		// that slab.
		for (int axis = 0; axis < 3; axis++)
		{
			if (Mathf.Abs(dir[axis]) < 1E-06f)
			{
				if (a[axis] < min[axis] || a[axis] > max[axis])
				{
					return false;
				}
				continue;
			}
			float t0 = (min[axis] - a[axis]) / dir[axis];
			float t1 = (max[axis] - a[axis]) / dir[axis];
			if (t0 > t1)
			{
				float swap = t0;
				t0 = t1;
				t1 = swap;
			}
			enter = Mathf.Max(enter, t0);
			exit = Mathf.Min(exit, t1);
			// Once enter passes exit, the spans of the axes no longer overlap, so there is no hit.
			if (enter > exit)
			{
				return false;
			}
		}
		// enter stays 0 when the ray starts inside the box.
		t = enter;
		return true;
	}

	/// <summary>
	/// Works out the foundation: how far the lot's centre stands above the lowest ground at its
	/// corners.
	/// </summary>
	public void CalculateBuilding(ushort buildingID)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return;
		}
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		float lowest = terrain.SampleRawHeightSmooth(m_position);
		for (int i = 0; i < 4; i++)
		{
			// Bit 0 of i picks the x side and bit 1 picks the z side, so i from 0 to 3 gives the
			// four corners.
			Vector3 corner = CalculatePosition(new Vector3((i & 1) == 0 ? (float)m_width * -4f : (float)m_width * 4f, 0f, (i & 2) == 0 ? (float)m_length * -4f : (float)m_length * 4f));
			lowest = Mathf.Min(lowest, terrain.SampleRawHeightSmooth(corner));
		}
		// For example, a centre at y 50 with its lowest corner ground at 46.6 gives 3.4, which
		// rounds to 3. A centre below the ground gives 0.
		m_baseHeight = (byte)Mathf.Clamp(Mathf.RoundToInt(m_position.y - lowest), 0, 255);
	}

	/// <summary>
	/// After a change: the ground under the lot is redone and the AI hears of it.
	/// </summary>
	public void UpdateBuilding(ushort buildingID)
	{
		// A record with no flags is an unused slot.
		if (m_flags == Flags.None)
		{
			return;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return;
		}
		bool heights = info.m_generatedInfo != null && info.m_generatedInfo.m_heights != null && info.m_generatedInfo.m_heights.Length != 0;
		// Heights are redone when the prefab brings generated heights or the building does not
		// keep a fixed height. Surfaces are always redone.
		UpdateTerrain(heights || (m_flags & Flags.FixedHeight) == Flags.None, true);
	}

	/// <summary>
	/// Asks the terrain to redo the lot's area: its heights, its surface, or both.
	/// </summary>
	public void UpdateTerrain(bool heights, bool surfaces)
	{
		// Half the longer side times √2 reaches the corner of a square that covers the lot at any
		// angle, and 4 units are added. For example, a 4 by 3 lot gives 4 * 4 * 1.414 + 4 ≈ 26.6.
		float reach = (float)Mathf.Max(m_width, m_length) * 4f * 1.4142135f + 4f;
		TerrainModify.UpdateArea(m_position.x - reach, m_position.z - reach, m_position.x + reach, m_position.z + reach, heights, surfaces, false);
	}

	public void TerrainUpdated(ushort buildingID, float minX, float minZ, float maxX, float maxZ)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return;
		}
		// The base height is recomputed first, then a building without FixedHeight follows the
		// ground when it has moved by more than 0.01.
		CalculateBuilding(buildingID);
		if ((m_flags & Flags.FixedHeight) == Flags.None)
		{
			float height = Singleton<TerrainManager>.instance.SampleRawHeightSmooth(m_position);
			if (Mathf.Abs(height - m_position.y) > 0.01f)
			{
				m_position.y = height;
				Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
			}
		}
	}

	public void AfterTerrainUpdated(ushort buildingID, float minX, float minZ, float maxX, float maxZ)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return;
		}
		Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
	}

	/// <summary>
	/// Draws the building through its AI, with the render instance kept under the building's own
	/// ID, and its notification icon above the roof.
	/// </summary>
	public void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort buildingID, int layerMask)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted | Flags.Hidden)) != Flags.Created)
		{
			return;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return;
		}
		// The notification icon is drawn before the layer test, so it shows even when the
		// building's layer is masked out. It sits at least 5 units up.
		if (!m_problems.IsNone)
		{
			Vector3 iconPosition = m_position;
			iconPosition.y += Mathf.Max(5f, info.m_size.y);
			Notification.RenderInstance(cameraInfo, m_problems, iconPosition, 1f);
		}
		if ((layerMask & (1 << info.m_prefabDataLayer)) == 0)
		{
			return;
		}
		RenderManager renderManager = Singleton<RenderManager>.instance;
		// The render instance is keyed by the building ID. A dirty instance gets its mesh position
		// and rotation recomputed once and is then marked clean.
		if (renderManager.RequireInstance(buildingID, 1u, out uint instanceIndex))
		{
			if (renderManager.m_instances[instanceIndex].m_dirty)
			{
				renderManager.m_instances[instanceIndex].m_dirty = false;
				CalculateMeshPosition(out renderManager.m_instances[instanceIndex].m_position, out renderManager.m_instances[instanceIndex].m_rotation);
			}
			info.m_buildingAI.RenderInstance(cameraInfo, buildingID, ref this, layerMask, ref renderManager.m_instances[instanceIndex]);
		}
	}

	/// <summary>
	/// Draws the queued far copies of one mesh in one call each and empties the queue.
	/// </summary>
	public static void RenderLod(RenderManager.CameraInfo cameraInfo, BuildingInfoBase info)
	{
		BuildingManager manager = Singleton<BuildingManager>.instance;
		if (info.m_lodMesh != null && info.m_lodMaterial != null)
		{
			MaterialPropertyBlock block = manager.m_materialBlock;
			// The manager's property block is shared, so it is cleared before this mesh's maps are
			// set.
			block.Clear();
			if (info.m_requireHeightMap)
			{
				block.SetTexture(manager.ID_HeightMap, info.m_lodHeightMap);
				block.SetVector(manager.ID_HeightMapping, info.m_lodHeightMapping);
				block.SetVector(manager.ID_SurfaceMapping, info.m_lodSurfaceMapping);
			}
			if (info.m_requireWaterMap)
			{
				block.SetTexture(manager.ID_WaterHeightMap, info.m_lodWaterHeightMap);
				block.SetVector(manager.ID_WaterHeightMapping, info.m_lodWaterHeightMapping);
				block.SetVector(manager.ID_WaterSurfaceMapping, info.m_lodWaterSurfaceMapping);
			}
			for (int i = 0; i < info.m_lodCount; i++)
			{
				manager.m_drawCallData.m_lodCalls++;
				// One draw call for each queued far copy.
				Graphics.DrawMesh(info.m_lodMesh, info.m_lodLocations[i], info.m_lodMaterial, info.m_prefabDataLayer, null, 0, block);
			}
		}
		// The queue is emptied even when the far mesh or material is missing. The bounds are reset
		// to inverted extremes, so the next Min and Max take the first point that is queued.
		info.m_lodCount = 0;
		info.m_lodMin = new Vector3(100000f, 100000f, 100000f);
		info.m_lodMax = new Vector3(-100000f, -100000f, -100000f);
	}

	public bool CalculateGroupData(ushort buildingID, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted | Flags.Hidden)) != Flags.Created)
		{
			return false;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return false;
		}
		return info.m_buildingAI.CalculateGroupData(buildingID, ref this, layer, ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays);
	}

	public void PopulateGroupData(ushort buildingID, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted | Flags.Hidden)) != Flags.Created)
		{
			return;
		}
		BuildingInfo info = Info;
		if ((object)info == null)
		{
			return;
		}
		// The height the AI gives back is not used here.
		float height = 0f;
		info.m_buildingAI.PopulateGroupData(buildingID, ref this, ref height, groupX, groupZ, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
	}

	public void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted | Flags.Hidden)) != Flags.Created)
		{
			return;
		}
		BuildingInfo info = Info;
		if ((object)info != null)
		{
			// Sound is played only through the prefab's AI.
			info.m_buildingAI.PlayAudio(listenerInfo, buildingID, ref this);
		}
	}
}
