/*
 * Holds the per-segment state of the road and pipe network, stored by value in NetManager's
 * segment buffer and indexed by a segment ID that every method takes as a parameter because the
 * struct does not know its own index. Node positions and the stored end directions produce corner
 * points (CalculateCorner) and Bezier control points (CalculateMiddlePoints). Those curves feed
 * bounds, terrain shaping, collision, ray casts, closest-point queries and three render paths:
 * per-frame instance draws, batched LOD draws, and meshes baked into render groups. The end
 * directions must be current before corners, bounds or neighbour links are computed, so
 * CalculateSegment runs ahead of UpdateBounds and the later updates. Name seeds are spread along
 * continuous roads by walks that share two static visited sets.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Callers mutate entries in place through ref into NetManager's buffer; methods that copy an entry
/// into a local, as FindDirection does for nodes and neighbours, only read from that copy.
/// </summary>
public struct NetSegment
{
	/// <summary>
	/// Bit flags. The composites near the end overlap single bits: StopBoth is StopRight|StopLeft
	/// (65536+131072=196608), StopBoth2 is StopRight2|StopLeft2, StopAll holds all four stop bits
	/// (983040), and All (-1) sets every bit.
	/// </summary>
	[Flags]
	public enum Flags
	{
		None = 0,
		/// <summary>
		/// Checks of the form (m_flags &amp; (Created|Deleted)) != Created treat a segment as live
		/// only when Created is set and Deleted is clear.
		/// </summary>
		Created = 1,
		Deleted = 2,
		Original = 4,
		Collapsed = 8,
		/// <summary>
		/// When set, the two ends swap roles for node state, lane direction, group data, arrows and
		/// the side choice in GetLeftAndRightLanes.
		/// </summary>
		Invert = 16,
		Untouchable = 32,
		/// <summary>
		/// CalculateSegment sets this when either node carries NetNode End and clears it otherwise.
		/// </summary>
		End = 64,
		Bend = 128,
		WaitingPath = 256,
		PathFailed = 512,
		PathLength = 1024,
		AccessFailed = 2048,
		TrafficStart = 4096,
		TrafficEnd = 8192,
		CrossingStart = 16384,
		CrossingEnd = 32768,
		StopRight = 65536,
		StopLeft = 131072,
		StopRight2 = 262144,
		StopLeft2 = 524288,
		HeavyBan = 1048576,
		Blocked = 2097152,
		Flooded = 4194304,
		BikeBan = 8388608,
		CarBan = 16777216,
		AsymForward = 33554432,
		AsymBackward = 67108864,
		CustomName = 134217728,
		NameVisible1 = 268435456,
		/// <summary>
		/// NameVisible2 gates building the name label while rendering and the name-only mode of
		/// RayCast.
		/// </summary>
		NameVisible2 = 536870912,
		YieldStart = 1073741824,
		/// <summary>
		/// The highest bit of a 32-bit flags field is the sign bit, so this member's value is
		/// int.MinValue.
		/// </summary>
		YieldEnd = int.MinValue,
		StopBoth = 196608,
		StopBoth2 = 786432,
		StopAll = 983040,
		CombustionBan = 256,
		All = -1
	}

	public enum Flags2 : byte
	{
		None = 0,
		ForbidTurn = 1,
		BollardEnterStart = 2,
		BollardEnterEnd = 4,
		BollardExitStart = 8,
		BollardExitEnd = 16,
		All = 255
	}

	/// <summary>
	/// Visited set shared by every segment. FindNameSeed and ValidateNameSeedPass1 clear or fill
	/// it, and ValidateNameSeedPass2 reads it, so nothing may call FindNameSeed between the two
	/// validation passes.
	/// </summary>
	private static HashSet<ushort> m_tempCheckedSet = new HashSet<ushort>();

	/// <summary>
	/// Visited set used only by ValidateNameSeedPass2, kept apart so pass 2 can still read the
	/// chain that pass 1 recorded.
	/// </summary>
	private static HashSet<ushort> m_tempCheckedSet2 = new HashSet<ushort>();

	/// <summary>
	/// Non-empty problems are drawn as a notification icon above m_middlePosition, both per frame
	/// and in baked group data.
	/// </summary>
	public Notification.ProblemStruct m_problems;

	/// <summary>
	/// Written by UpdateBounds. It is used for camera culling, the terrain, parking, zone, prop and
	/// tree update areas, and as the ray-cast prefilter, so it must be refreshed after node or
	/// direction changes.
	/// </summary>
	public Bounds m_bounds;

	/// <summary>
	/// The average of the two edge curves at t = 0.5, written by UpdateBounds.
	/// </summary>
	public Vector3 m_middlePosition;

	/// <summary>
	/// Points from the start node into the segment: IsStraight treats a straight segment as one
	/// whose start direction matches the chord and whose end direction is opposite. FindDirection
	/// recomputes only the y slope.
	/// </summary>
	public Vector3 m_startDirection;

	/// <summary>
	/// Points from the end node back into the segment, so on a straight segment it is roughly the
	/// negation of m_startDirection.
	/// </summary>
	public Vector3 m_endDirection;

	public Flags m_flags;

	public Flags2 m_flags2;

	public float m_averageLength;

	/// <summary>
	/// FindNameSeed reports this for the segment where it finds a seed, and UpdateNameSeed prefers
	/// the start side's seed when its build index is lower or equal.
	/// </summary>
	public uint m_buildIndex;

	public uint m_modifiedIndex;

	/// <summary>
	/// Head of a linked list of lane IDs chained through NetLane.m_nextLane. Every loop walks it in
	/// step with info.m_lanes and stops when either runs out, so list order must match the array
	/// order.
	/// </summary>
	public uint m_lanes;

	public uint m_path;

	public ushort m_startNode;

	public ushort m_endNode;

	/// <summary>
	/// Zone block IDs along the segment; zero means no block. GetClosestZoneBlock checks these four
	/// fields.
	/// </summary>
	public ushort m_blockStartLeft;

	public ushort m_blockStartRight;

	public ushort m_blockEndLeft;

	public ushort m_blockEndRight;

	/// <summary>
	/// AddTraffic saturates this and m_noiseBuffer at 65535 instead of wrapping.
	/// </summary>
	public ushort m_trafficBuffer;

	public ushort m_noiseBuffer;

	/// <summary>
	/// The four neighbour links are written by UpdateStartSegments and UpdateEndSegments and read
	/// back through GetLeftSegment, GetRightSegment and GetLeftAndRightSegments.
	/// </summary>
	public ushort m_startLeftSegment;

	public ushort m_startRightSegment;

	public ushort m_endLeftSegment;

	public ushort m_endRightSegment;

	/// <summary>
	/// Index into PrefabCollection&lt;NetInfo&gt;, read and written through the Info property.
	/// </summary>
	public ushort m_infoIndex;

	/// <summary>
	/// ushort.MaxValue means no tree; see the TreeInfo property.
	/// </summary>
	public ushort m_treeInfoIndex;

	public ushort m_nextGridSegment;

	/// <summary>
	/// Zero means unassigned. UpdateNameSeed and the validation passes give every segment of a
	/// continuous road the same nonzero seed.
	/// </summary>
	public ushort m_nameSeed;

	public byte m_trafficDensity;

	public int m_trafficLightState0;

	public int m_trafficLightState1;

	/// <summary>
	/// Byte angles that the render, lane and group code scale by 0.024543693 before passing them to
	/// lanes; the same factor appears in three places and they must stay equal.
	/// </summary>
	public byte m_cornerAngleStart;

	public byte m_cornerAngleEnd;

	public byte m_fireCoverage;

	public byte m_wetness;

	public byte m_condition;

	public byte m_noiseDensity;

	public bool m_overridePathFindDirectionLimit;

	/// <summary>
	/// Draws one segment for one camera. It culls by flags and bounds, draws the notification icon,
	/// gets or creates the cached render instance keyed by 49152 + segmentID, and hands off to the
	/// private overload. If that overload left name data on the instance, the instance index is
	/// queued for name drawing.
	/// </summary>
	public void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort segmentID, int layerMask)
	{
		// Segments with no flags set are skipped, as in the other update methods.
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		// Bounds culling happens after Info is read but before any other work.
		if (!cameraInfo.Intersect(m_bounds))
		{
			return;
		}
		// The icon is drawn only when the notification layer bit is in layerMask, and at least 5
		// units above the middle even for flat nets.
		if (m_problems.IsNotNone && (layerMask & (1 << Singleton<NotificationManager>.instance.m_notificationLayer)) != 0)
		{
			Vector3 worldPos = m_middlePosition;
			worldPos.y += Mathf.Max(5f, info.m_maxHeight);
			Notification.RenderInstance(cameraInfo, m_problems, worldPos, 1f);
		}
		// The icon may already be drawn at this point, so a mask holding only the notification
		// layer still returns here without touching meshes.
		if ((layerMask & (info.m_netLayers | info.m_propLayers)) == 0)
		{
			return;
		}
		RenderManager instance = Singleton<RenderManager>.instance;
		// The same key, 49152 + segmentID, is passed to GetColorLocation during the rebuild and to
		// GetInstanceIndex in RayCast, so all three must change together. A false result draws
		// nothing this frame.
		if (instance.RequireInstance(49152u + segmentID, 1u, out var instanceIndex))
		{
			RenderInstance(cameraInfo, segmentID, layerMask, info, ref instance.m_instances[instanceIndex]);
			// m_visibleRoadNameSegment is overwritten by every named segment drawn, so it ends up
			// holding the last one.
			if (instance.m_instances[instanceIndex].m_nameData != null)
			{
				NetManager netManager = Singleton<NetManager>.instance;
				netManager.m_visibleRoadNameSegment = segmentID;
				netManager.m_nameInstanceBuffer.Add(instanceIndex);
			}
		}
	}

	/// <summary>
	/// Works in two phases. When the cached instance is dirty it rebuilds the cached geometry,
	/// colours, name data and terrain textures. It then draws segment meshes, either directly or
	/// appended to a combined LOD batch, and finally lanes and props (or collapsed geometry) using
	/// node state from both ends.
	/// </summary>
	private void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort segmentID, int layerMask, NetInfo info, ref RenderManager.Instance data)
	{
		NetManager instance = Singleton<NetManager>.instance;
		// The cached data is reused every frame until something marks the instance dirty; the flag
		// is cleared first so the rebuild runs once.
		if (data.m_dirty)
		{
			data.m_dirty = false;
			Vector3 position = instance.m_nodes.m_buffer[m_startNode].m_position;
			Vector3 position2 = instance.m_nodes.m_buffer[m_endNode].m_position;
			// All matrices below are stored relative to this midpoint, and the full-detail mesh is
			// drawn at it.
			data.m_position = (position + position2) * 0.5f;
			data.m_rotation = Quaternion.identity;
			data.m_dataColor0 = info.m_color;
			// The prefab colour is kept with alpha forced to zero.
			data.m_dataColor0.a = 0f;
			// Wind speed is sampled once per rebuild and copied into the object index w for
			// wind-driven meshes and into the lane colour vectors.
			data.m_dataFloat0 = Singleton<WeatherManager>.instance.GetWindSpeed(data.m_position);
			// Maps mesh-space x and z into curve space. For example halfWidth 8 gives 0.5/8 =
			// 0.0625, so x from -8 to 8 becomes -0.5 to 0.5, which the shader or PopulateGroupData
			// shifts by 0.5 to 0..1.
			data.m_dataVector0 = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 1f, 1f);
			// Both ends start with this segment's colour location. An end whose node blends
			// junctions takes the node's location (86016 + nodeID) instead, and the vector stores
			// start in xy and end in zw.
			Vector4 colorLocation = RenderManager.GetColorLocation(49152u + segmentID);
			Vector4 colorLocation2 = colorLocation;
			if (NetNode.BlendJunction(m_startNode))
			{
				colorLocation = RenderManager.GetColorLocation(86016u + m_startNode);
			}
			if (NetNode.BlendJunction(m_endNode))
			{
				colorLocation2 = RenderManager.GetColorLocation(86016u + m_endNode);
			}
			data.m_dataVector3 = new Vector4(colorLocation.x, colorLocation.y, colorLocation2.x, colorLocation2.y);
			// Without segment meshes only the lanes refresh their part of the cached instance,
			// using the corner angles and the invert flag.
			if (info.m_segments == null || info.m_segments.Length == 0)
			{
				if (info.m_lanes != null)
				{
					NetNode.FlagsLong startFlags;
					Color startColor;
					NetNode.FlagsLong endFlags;
					Color endColor;
					bool invert2;
					// Under Invert the end node's state is queried first and becomes the start
					// flags and colour, so lanes see the segment from its other end.
					if ((m_flags & Flags.Invert) != 0)
					{
						invert2 = true;
						NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
						endNodeInfo.m_netAI.GetNodeState(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out startFlags, out startColor);
						NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
						startNodeInfo.m_netAI.GetNodeState(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out endFlags, out endColor);
					}
					else
					{
						invert2 = false;
						NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
						startNodeInfo.m_netAI.GetNodeState(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out startFlags, out startColor);
						NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
						endNodeInfo.m_netAI.GetNodeState(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out endFlags, out endColor);
					}
					// The byte corner angles are scaled by the shared factor; 0 stays 0.
					float cornerStartScale = (float)(int)m_cornerAngleStart * 0.024543693f;
					float cornerEndScale = (float)(int)m_cornerAngleEnd * 0.024543693f;
					int refreshIndex = 0;
					uint laneID = m_lanes;
					// refreshIndex is passed by ref so each lane continues where the previous one
					// stopped.
					for (int j = 0; j < info.m_lanes.Length && laneID != 0; j++)
					{
						instance.m_lanes.m_buffer[laneID].RefreshInstance(segmentID, laneID, info.m_lanes[j], cornerStartScale, cornerEndScale, invert2, ref data, ref refreshIndex);
						laneID = instance.m_lanes.m_buffer[laneID].m_nextLane;
					}
				}
			}
			else
			{
				// Four corners define two edge curves. The end corners are computed facing the end
				// node's direction, which points the other way, so the left corner at the end lies
				// on the same physical edge as the right corner at the start. That is why each
				// curve pairs startLeft with endRight.
				float vScale = info.m_netAI.GetVScale();
				CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: true, out var startLeftPos, out var startLeftDir, out var smoothStart);
				CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: true, out var endLeftPos, out var endLeftDir, out var smoothEnd);
				CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: false, out var startRightPos, out var startRightDir, out smoothStart);
				CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: false, out var endRightPos, out var endRightDir, out smoothEnd);
				CalculateMiddlePoints(startLeftPos, startLeftDir, endRightPos, endRightDir, smoothStart, smoothEnd, out var middlePos, out var middlePos2);
				CalculateMiddlePoints(startRightPos, startRightDir, endLeftPos, endLeftDir, smoothStart, smoothEnd, out var middlePos3, out var middlePos4);
				// Each matrix describes one edge and receives the other edge as B, which
				// CalculateControlMatrix uses for the staggered start and end offsets of the
				// texture V coordinate.
				data.m_dataMatrix0 = CalculateControlMatrix(startLeftPos, middlePos, middlePos2, endRightPos, startRightPos, middlePos3, middlePos4, endLeftPos, data.m_position, vScale);
				data.m_dataMatrix1 = CalculateControlMatrix(startRightPos, middlePos3, middlePos4, endLeftPos, startLeftPos, middlePos, middlePos2, endRightPos, data.m_position, vScale);
			}
			// The name curve runs between node centres raised by the AI's snap elevation and uses
			// smooth middle points with vScale 1, so its m33 is the rounded label length that
			// RayCast reads back.
			if ((m_flags & Flags.NameVisible2) != 0)
			{
				string segmentName = instance.GetSegmentName(segmentID);
				UIFont nameFont = instance.m_properties.m_nameFont;
				data.m_nameData = Singleton<InstanceManager>.instance.GetNameData(segmentName, nameFont, true);
				if (data.m_nameData != null)
				{
					float snapElevation = info.m_netAI.GetSnapElevation();
					position.y += snapElevation;
					position2.y += snapElevation;
					CalculateMiddlePoints(position, m_startDirection, position2, m_endDirection, smoothStart: true, smoothEnd: true, out var middlePos5, out var middlePos6);
					data.m_dataMatrix2 = CalculateControlMatrix(position, middlePos5, middlePos6, position2, data.m_position, 1f);
				}
			}
			else
			{
				data.m_nameData = null;
			}
			// Only one terrain mapping is cached per instance: surface maps win over the height
			// map, and both share m_dataTexture0.
			if (info.m_requireSurfaceMaps)
			{
				Singleton<TerrainManager>.instance.GetSurfaceMapping(data.m_position, out data.m_dataTexture0, out data.m_dataTexture1, out data.m_dataVector1);
			}
			else if (info.m_requireHeightMap)
			{
				Singleton<TerrainManager>.instance.GetHeightMapping(data.m_position, out data.m_dataTexture0, out data.m_dataVector1, out data.m_dataVector2);
			}
		}
		// Segment meshes are drawn only when a net layer is requested; the lane and prop pass
		// below checks its own conditions.
		if (info.m_segments != null && (layerMask & info.m_netLayers) != 0)
		{
			for (int i = 0; i < info.m_segments.Length; i++)
			{
				NetInfo.Segment segment = info.m_segments[i];
				// CheckFlags decides whether this mesh variant applies to the current flags and
				// whether it is drawn mirrored.
				if (!segment.CheckFlags(m_flags, out var invert))
				{
					continue;
				}
				Vector4 dataVector = data.m_dataVector3;
				Vector4 dataVector2 = data.m_dataVector0;
				// Meshes that need wind get the cached wind speed in w, replacing the end colour
				// location's y.
				if (segment.m_requireWindSpeed)
				{
					dataVector.w = data.m_dataFloat0;
				}
				// Negating both mesh scale terms mirrors the mesh across its width and its length
				// instead of rebuilding the control matrices.
				if (invert)
				{
					dataVector2.x = 0f - dataVector2.x;
					dataVector2.y = 0f - dataVector2.y;
				}
				// Within the mesh's LOD distance the mesh is drawn on its own. The material block
				// is shared by the whole NetManager, so it is cleared before each draw.
				if (cameraInfo.CheckRenderDistance(data.m_position, segment.m_lodRenderDistance))
				{
					instance.m_materialBlock.Clear();
					instance.m_materialBlock.SetMatrix(instance.ID_LeftMatrix, data.m_dataMatrix0);
					instance.m_materialBlock.SetMatrix(instance.ID_RightMatrix, data.m_dataMatrix1);
					instance.m_materialBlock.SetVector(instance.ID_MeshScale, dataVector2);
					instance.m_materialBlock.SetVector(instance.ID_ObjectIndex, dataVector);
					instance.m_materialBlock.SetColor(instance.ID_Color, data.m_dataColor0);
					// Terrain textures are bound only when this instance cached some; a mesh that
					// needs them but finds none is drawn without them.
					if (segment.m_requireSurfaceMaps && data.m_dataTexture0 != null)
					{
						instance.m_materialBlock.SetTexture(instance.ID_SurfaceTexA, data.m_dataTexture0);
						instance.m_materialBlock.SetTexture(instance.ID_SurfaceTexB, data.m_dataTexture1);
						instance.m_materialBlock.SetVector(instance.ID_SurfaceMapping, data.m_dataVector1);
					}
					else if (segment.m_requireHeightMap && data.m_dataTexture0 != null)
					{
						instance.m_materialBlock.SetTexture(instance.ID_HeightMap, data.m_dataTexture0);
						instance.m_materialBlock.SetVector(instance.ID_HeightMapping, data.m_dataVector1);
						instance.m_materialBlock.SetVector(instance.ID_SurfaceMapping, data.m_dataVector2);
					}
					instance.m_drawCallData.m_defaultCalls++;
					Graphics.DrawMesh(segment.m_segmentMesh, data.m_position, data.m_rotation, segment.m_segmentMaterial, segment.m_layer, null, 0, instance.m_materialBlock);
					continue;
				}
				// Beyond the LOD distance the instance joins the mesh's combined LOD batch; a mesh
				// without one is not drawn at distance.
				NetInfo.LodValue combinedLod = segment.m_combinedLod;
				if (combinedLod == null)
				{
					continue;
				}
				// A batch shares a single set of terrain textures. When this instance's texture
				// differs, the pending batch is flushed with the old textures before the new ones
				// are stored.
				if (segment.m_requireSurfaceMaps)
				{
					if (data.m_dataTexture0 != combinedLod.m_surfaceTexA)
					{
						if (combinedLod.m_lodCount != 0)
						{
							RenderLod(cameraInfo, combinedLod);
						}
						combinedLod.m_surfaceTexA = data.m_dataTexture0;
						combinedLod.m_surfaceTexB = data.m_dataTexture1;
						combinedLod.m_surfaceMapping = data.m_dataVector1;
					}
				}
				else if (segment.m_requireHeightMap && data.m_dataTexture0 != combinedLod.m_heightMap)
				{
					if (combinedLod.m_lodCount != 0)
					{
						RenderLod(cameraInfo, combinedLod);
					}
					combinedLod.m_heightMap = data.m_dataTexture0;
					combinedLod.m_heightMapping = data.m_dataVector1;
					combinedLod.m_surfaceMapping = data.m_dataVector2;
				}
				// Instances are appended at m_lodCount, and the array length is the batch
				// capacity; reaching it flushes at once, so m_lodCount never indexes past the
				// arrays.
				combinedLod.m_leftMatrices[combinedLod.m_lodCount] = data.m_dataMatrix0;
				combinedLod.m_rightMatrices[combinedLod.m_lodCount] = data.m_dataMatrix1;
				combinedLod.m_meshScales[combinedLod.m_lodCount] = dataVector2;
				combinedLod.m_objectIndices[combinedLod.m_lodCount] = dataVector;
				combinedLod.m_meshLocations[combinedLod.m_lodCount] = data.m_position;
				combinedLod.m_lodMin = Vector3.Min(combinedLod.m_lodMin, data.m_position);
				combinedLod.m_lodMax = Vector3.Max(combinedLod.m_lodMax, data.m_position);
				if (++combinedLod.m_lodCount == combinedLod.m_leftMatrices.Length)
				{
					RenderLod(cameraInfo, combinedLod);
				}
			}
		}
		// The lane pass is skipped when there are no lanes, or when prop layers are not requested
		// and the camera is beyond the largest prop distance plus 128. If prop layers are
		// requested it runs at any distance.
		if (info.m_lanes == null || ((layerMask & info.m_propLayers) == 0 && !cameraInfo.CheckRenderDistance(data.m_position, info.m_maxPropDistance + 128f)))
		{
			return;
		}
		NetNode.FlagsLong startFlags2;
		Color startColor2;
		NetNode.FlagsLong endFlags2;
		Color endColor2;
		bool invert3;
		// Node states are queried again here with the same Invert swap as in the rebuild, because
		// this part runs every frame, not only when dirty.
		if ((m_flags & Flags.Invert) != 0)
		{
			invert3 = true;
			NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
			endNodeInfo.m_netAI.GetNodeState(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out startFlags2, out startColor2);
			NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
			startNodeInfo.m_netAI.GetNodeState(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out endFlags2, out endColor2);
		}
		else
		{
			invert3 = false;
			NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
			startNodeInfo.m_netAI.GetNodeState(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out startFlags2, out startColor2);
			NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
			endNodeInfo.m_netAI.GetNodeState(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out endFlags2, out endColor2);
		}
		float startVScale = (float)(int)m_cornerAngleStart * 0.024543693f;
		float endVScale = (float)(int)m_cornerAngleEnd * 0.024543693f;
		// Start and end colour locations for lanes and props. z is 1 unless an info view is active
		// and the AI does not colourize props, and w carries the wind speed.
		Vector4 colorLocationStart = new Vector4(data.m_dataVector3.x, data.m_dataVector3.y, 1f, data.m_dataFloat0);
		Vector4 colorLocationEnd = new Vector4(data.m_dataVector3.z, data.m_dataVector3.w, 1f, data.m_dataFloat0);
		InfoManager.InfoMode currentMode = Singleton<InfoManager>.instance.CurrentMode;
		if (currentMode != InfoManager.InfoMode.None && !info.m_netAI.ColorizeProps(currentMode))
		{
			colorLocationStart.z = 0f;
			colorLocationEnd.z = 0f;
		}
		// The index starts at 0 when there are no segment meshes and at -1 otherwise; lanes
		// advance it through the ref parameter.
		int propRenderIndex = ((info.m_segments == null || info.m_segments.Length == 0) ? 0 : (-1));
		uint lane = m_lanes;
		// Collapsed building-type nets draw one collapsed building mesh in place of lanes; other
		// collapsed nets draw each lane's destroyed version.
		if ((m_flags & Flags.Collapsed) != 0)
		{
			if (info.m_netAI.isBuilding)
			{
				RenderDestroyedBuilding(cameraInfo, segmentID, info, ref data);
				return;
			}
			for (int k = 0; k < info.m_lanes.Length && lane != 0; k++)
			{
				instance.m_lanes.m_buffer[lane].RenderDestroyedInstance(cameraInfo, segmentID, lane, info, info.m_lanes[k], startFlags2, endFlags2, startColor2, endColor2, startVScale, endVScale, invert3, layerMask, colorLocationStart, colorLocationEnd, ref data, ref propRenderIndex);
				lane = instance.m_lanes.m_buffer[lane].m_nextLane;
			}
			return;
		}
		for (int l = 0; l < info.m_lanes.Length && lane != 0; l++)
		{
			instance.m_lanes.m_buffer[lane].RenderInstance(cameraInfo, segmentID, lane, info.m_lanes[l], startFlags2, endFlags2, startColor2, endColor2, startVScale, endVScale, invert3, layerMask, colorLocationStart, colorLocationEnd, ref data, ref propRenderIndex);
			lane = instance.m_lanes.m_buffer[lane].m_nextLane;
		}
	}

	/// <summary>
	/// Draws a collapsed-building mesh sized to the segment's horizontal length and full width,
	/// placed at the midpoint and rotated to the segment. Near the camera it draws directly;
	/// further away it appends a transform to the building sub-info's LOD batch.
	/// </summary>
	private void RenderDestroyedBuilding(RenderManager.CameraInfo cameraInfo, ushort segmentID, NetInfo info, ref RenderManager.Instance data)
	{
		// The nodes are read from the buffer entry for segmentID, which is this struct when called
		// through a ref into the buffer.
		ushort startNode = Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_startNode;
		ushort endNode = Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_endNode;
		Vector3 position = Singleton<NetManager>.instance.m_nodes.m_buffer[startNode].m_position;
		Vector3 position2 = Singleton<NetManager>.instance.m_nodes.m_buffer[endNode].m_position;
		Vector3 delta = position2 - position;
		// Horizontal length only: nodes at (0,0,0) and (30,5,40) give 50.
		float magnitude = VectorUtils.LengthXZ(delta);
		Vector3 posY = (position + position2) * 0.5f;
		// The mesh sits at the lower node's height.
		posY.y = Mathf.Min(position.y, position2.y);
		BuildingInfoSub buildingInfoSub = BuildingCommonCollection.FindCollapsedInfo(magnitude, info.m_halfWidth * 2f, out _, Singleton<BuildingManager>.instance.m_common.m_collapsedHigh);
		// Atan2 of x over z gives radians, 57.29578 converts to degrees for AngleAxis, and 90 is
		// added. For example delta along +x gives atan2(1,0) = 90 degrees, so the rotation is 180
		// degrees.
		Quaternion quaternion = Quaternion.AngleAxis(Mathf.Atan2(delta.x, delta.z) * 57.29578f + 90f, Vector3.up);
		Matrix4x4 matrix = Matrix4x4.TRS(posY, quaternion, Vector3.one);
		// Full-detail path: the shared building material block is cleared, then filled with height
		// and water mappings only when the mesh needs them.
		if (cameraInfo.CheckRenderDistance(posY, buildingInfoSub.m_minLodDistance))
		{
			BuildingManager instance = Singleton<BuildingManager>.instance;
			instance.m_materialBlock.Clear();
			if (buildingInfoSub.m_requireHeightMap)
			{
				Singleton<TerrainManager>.instance.GetHeightMapping(posY, out var heightMap, out var heightMapping, out var surfaceMapping);
				instance.m_materialBlock.SetTexture(instance.ID_HeightMap, heightMap);
				instance.m_materialBlock.SetVector(instance.ID_HeightMapping, heightMapping);
				instance.m_materialBlock.SetVector(instance.ID_SurfaceMapping, surfaceMapping);
			}
			if (buildingInfoSub.m_requireWaterMap)
			{
				Singleton<TerrainManager>.instance.GetWaterMapping(posY, out var waterHeightMap, out var waterHeightMapping, out var waterSurfaceMapping);
				instance.m_materialBlock.SetTexture(instance.ID_WaterHeightMap, waterHeightMap);
				instance.m_materialBlock.SetVector(instance.ID_WaterHeightMapping, waterHeightMapping);
				instance.m_materialBlock.SetVector(instance.ID_WaterSurfaceMapping, waterSurfaceMapping);
			}
			instance.m_drawCallData.m_defaultCalls++;
			Graphics.DrawMesh(buildingInfoSub.m_mesh, matrix, buildingInfoSub.m_material, info.m_prefabDataLayer, null, 0, instance.m_materialBlock);
			// The generated extra mesh reuses the block and fetches the height mapping only when
			// the main mesh did not already set it.
			if (buildingInfoSub.m_generatedMesh != null)
			{
				if (buildingInfoSub.m_generatedRequireHeightMap && !buildingInfoSub.m_requireHeightMap)
				{
					Singleton<TerrainManager>.instance.GetHeightMapping(posY, out var heightMap2, out var heightMapping2, out var surfaceMapping2);
					instance.m_materialBlock.SetTexture(instance.ID_HeightMap, heightMap2);
					instance.m_materialBlock.SetVector(instance.ID_HeightMapping, heightMapping2);
					instance.m_materialBlock.SetVector(instance.ID_SurfaceMapping, surfaceMapping2);
				}
				Graphics.DrawMesh(buildingInfoSub.m_generatedMesh, matrix, buildingInfoSub.m_extraMaterial, buildingInfoSub.m_prefabDataLayer, null, 0, instance.m_materialBlock);
			}
			return;
		}
		// LOD path. Any pending batch is flushed and the height mapping is replaced without
		// comparing it, unlike the water map below, which flushes only when the texture actually
		// changes.
		if (buildingInfoSub.m_requireHeightMap)
		{
			if (buildingInfoSub.m_lodCount != 0)
			{
				Building.RenderLod(cameraInfo, buildingInfoSub);
			}
			Singleton<TerrainManager>.instance.GetHeightMapping(posY, out var lodHeightMap, out var lodHeightMapping, out var lodSurfaceMapping);
			buildingInfoSub.m_lodHeightMap = lodHeightMap;
			buildingInfoSub.m_lodHeightMapping = lodHeightMapping;
			buildingInfoSub.m_lodSurfaceMapping = lodSurfaceMapping;
		}
		if (buildingInfoSub.m_requireWaterMap)
		{
			Singleton<TerrainManager>.instance.GetWaterMapping(posY, out var lodWaterHeightMap, out var lodWaterHeightMapping, out var lodWaterSurfaceMapping);
			if (lodWaterHeightMap != buildingInfoSub.m_lodWaterHeightMap)
			{
				if (buildingInfoSub.m_lodCount != 0)
				{
					Building.RenderLod(cameraInfo, buildingInfoSub);
				}
				buildingInfoSub.m_lodWaterHeightMap = lodWaterHeightMap;
				buildingInfoSub.m_lodWaterHeightMapping = lodWaterHeightMapping;
				buildingInfoSub.m_lodWaterSurfaceMapping = lodWaterSurfaceMapping;
			}
		}
		// The full transform is stored per batched instance, min and max grow for the batch
		// bounds, and a full array flushes at once.
		buildingInfoSub.m_lodLocations[buildingInfoSub.m_lodCount] = matrix;
		buildingInfoSub.m_lodMin = Vector3.Min(buildingInfoSub.m_lodMin, posY);
		buildingInfoSub.m_lodMax = Vector3.Max(buildingInfoSub.m_lodMax, posY);
		if (++buildingInfoSub.m_lodCount == buildingInfoSub.m_lodLocations.Length)
		{
			Building.RenderLod(cameraInfo, buildingInfoSub);
		}
	}

	/// <summary>
	/// Draws one combined LOD batch with a mesh that holds 1, 4 or 8 copies, picked from the
	/// batched count. For example a count of 3 picks the 4-copy mesh and pads slot 3. Afterwards it
	/// resets the count, the bounds and the terrain textures so the next batch starts clean.
	/// </summary>
	public static void RenderLod(RenderManager.CameraInfo cameraInfo, NetInfo.LodValue lod)
	{
		NetManager instance = Singleton<NetManager>.instance;
		MaterialPropertyBlock materialBlock = instance.m_materialBlock;
		materialBlock.Clear();
		Mesh mesh;
		int count;
		if (lod.m_lodCount <= 1)
		{
			mesh = lod.m_key.m_mesh.m_mesh1;
			count = 1;
		}
		else if (lod.m_lodCount <= 4)
		{
			mesh = lod.m_key.m_mesh.m_mesh4;
			count = 4;
		}
		else
		{
			mesh = lod.m_key.m_mesh.m_mesh8;
			count = 8;
		}
		// Padding copies get zero matrices and scales and are pushed 100000 units behind the
		// camera along its forward axis.
		for (int i = lod.m_lodCount; i < count; i++)
		{
			lod.m_leftMatrices[i] = default(Matrix4x4);
			lod.m_rightMatrices[i] = default(Matrix4x4);
			lod.m_meshScales[i] = Vector4.zero;
			lod.m_objectIndices[i] = Vector4.zero;
			lod.m_meshLocations[i] = cameraInfo.m_forward * -100000f;
		}
		materialBlock.SetMatrixArray(instance.ID_LeftMatrices, lod.m_leftMatrices);
		materialBlock.SetMatrixArray(instance.ID_RightMatrices, lod.m_rightMatrices);
		materialBlock.SetVectorArray(instance.ID_MeshScales, lod.m_meshScales);
		materialBlock.SetVectorArray(instance.ID_ObjectIndices, lod.m_objectIndices);
		materialBlock.SetVectorArray(instance.ID_MeshLocations, lod.m_meshLocations);
		// Terrain textures are consumed and set to null so the next instance's texture comparison
		// starts against null.
		if (lod.m_surfaceTexA != null)
		{
			materialBlock.SetTexture(instance.ID_SurfaceTexA, lod.m_surfaceTexA);
			materialBlock.SetTexture(instance.ID_SurfaceTexB, lod.m_surfaceTexB);
			materialBlock.SetVector(instance.ID_SurfaceMapping, lod.m_surfaceMapping);
			lod.m_surfaceTexA = null;
			lod.m_surfaceTexB = null;
		}
		if (lod.m_heightMap != null)
		{
			materialBlock.SetTexture(instance.ID_HeightMap, lod.m_heightMap);
			materialBlock.SetVector(instance.ID_HeightMapping, lod.m_heightMapping);
			materialBlock.SetVector(instance.ID_SurfaceMapping, lod.m_surfaceMapping);
			lod.m_heightMap = null;
		}
		// With no mesh nothing is drawn, but the count is still reset below, so those batched
		// instances are dropped.
		if (mesh != null)
		{
			Bounds bounds = default(Bounds);
			// The mesh is drawn at the identity transform, so its bounds are set to the gathered
			// instance extent padded by 100 on every axis.
			bounds.SetMinMax(lod.m_lodMin - new Vector3(100f, 100f, 100f), lod.m_lodMax + new Vector3(100f, 100f, 100f));
			mesh.bounds = bounds;
			// Inverted extremes make the next Min and Max calls start from the first appended
			// position.
			lod.m_lodMin = new Vector3(100000f, 100000f, 100000f);
			lod.m_lodMax = new Vector3(-100000f, -100000f, -100000f);
			instance.m_drawCallData.m_lodCalls++;
			// Every instance after the first in this draw counts as batched.
			instance.m_drawCallData.m_batchedCalls += lod.m_lodCount - 1;
			Graphics.DrawMesh(mesh, Matrix4x4.identity, lod.m_material, lod.m_key.m_layer, null, 0, materialBlock);
		}
		lod.m_lodCount = 0;
	}

	/// <summary>
	/// Wraps the prefab index. The setter clamps the prefab data index into the ushort range before
	/// storing it.
	/// </summary>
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

	public TreeInfo TreeInfo
	{
		get
		{
			// ushort.MaxValue is the sentinel for no tree.
			if (m_treeInfoIndex != ushort.MaxValue)
			{
				return PrefabCollection<TreeInfo>.GetPrefab(m_treeInfoIndex);
			}
			return null;
		}
		set
		{
			if (value != null)
			{
				// Clamping to 65534 keeps any real prefab index from colliding with the 65535
				// sentinel.
				m_treeInfoIndex = (ushort)Mathf.Clamp(value.m_prefabDataIndex, 0, 65534);
			}
			else
			{
				m_treeInfoIndex = ushort.MaxValue;
			}
		}
	}

	/// <summary>
	/// Returns the ground height for a net at worldPos plus the prefab's build height and the given
	/// elevation. Depending on the AI it takes the minimum or maximum of nine raw or water-aware
	/// samples (the centre plus eight points on a circle of the AI's sample radius), or a single
	/// water-aware sample.
	/// </summary>
	public static float SampleTerrainHeight(NetInfo info, Vector3 worldPos, bool timeLerp, float elevation)
	{
		float distance = info.m_netAI.HeightSampleDistance();
		// Diagonal offsets of distance × 0.70710677 in both x and z lie on the same circle as the
		// axis samples: (d·0.707, d·0.707) has length d.
		float diagonal = distance * 0.70710677f;
		float height;
		// Underground or minimum-height nets, and any elevation below -0.1, use the lowest raw
		// terrain sample.
		if (info.m_netAI.BuildUnderground() || info.m_netAI.UseMinHeight() || elevation < -0.1f)
		{
			height = Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos);
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(distance, 0f, 0f)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(diagonal, 0f, diagonal)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f, 0f, distance)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - diagonal, 0f, diagonal)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - distance, 0f, 0f)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - diagonal, 0f, 0f - diagonal)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f, 0f, 0f - distance)));
			height = Mathf.Min(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(diagonal, 0f, 0f - diagonal)));
		}
		else if (info.m_netAI.IgnoreWater())
		{
			height = Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos);
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(distance, 0f, 0f)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(diagonal, 0f, diagonal)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f, 0f, distance)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - diagonal, 0f, diagonal)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - distance, 0f, 0f)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f - diagonal, 0f, 0f - diagonal)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(0f, 0f, 0f - distance)));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmooth(worldPos + new Vector3(diagonal, 0f, 0f - diagonal)));
		}
		else if (info.m_netAI.BuildOnWater())
		{
			height = Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos, timeLerp, 8f);
		}
		else
		{
			// For example m_minHeight -3 gives 15 as the last argument to every water-aware
			// sample.
			float minBuildHeight = 12f - info.m_minHeight;
			height = Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos, timeLerp, minBuildHeight);
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(distance, 0f, 0f), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(diagonal, 0f, diagonal), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(0f, 0f, distance), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(0f - diagonal, 0f, diagonal), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(0f - distance, 0f, 0f), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(0f - diagonal, 0f, 0f - diagonal), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(0f, 0f, 0f - distance), timeLerp, minBuildHeight));
			height = Mathf.Max(height, Singleton<TerrainManager>.instance.SampleRawHeightSmoothWithWater(worldPos + new Vector3(diagonal, 0f, 0f - diagonal), timeLerp, minBuildHeight));
		}
		// Build height and elevation are added after sampling, so elevation moves the result but
		// does not pick the branch unless it is below -0.1.
		return height + info.m_buildHeight + elevation;
	}

	/// <summary>
	/// Returns this segment's stored direction at nodeID with its y slope recomputed. At Middle
	/// nodes it matches the slope of the first other segment there, at other nodes of non-flat nets
	/// it uses the straight slope to the far node, and at flat-junction nets it returns y 0. A
	/// nodeID other than m_startNode is treated as the end node.
	/// </summary>
	public Vector3 FindDirection(ushort segmentID, ushort nodeID)
	{
		NetInfo info = Info;
		Vector3 direction = ((nodeID == m_startNode) ? m_startDirection : m_endDirection);
		direction.y = 0f;
		NetNode netNode = Singleton<NetManager>.instance.m_nodes.m_buffer[nodeID];
		// Middle node: slopes are measured a third of the way along this segment and along the
		// first other segment at the node.
		if ((netNode.m_flags & NetNode.Flags.Middle) != 0)
		{
			NetNode otherNode = Singleton<NetManager>.instance.m_nodes.m_buffer[(nodeID == m_startNode) ? m_endNode : m_startNode];
			// Only the first other segment found is used; the loop breaks after it.
			for (int i = 0; i < 8; i++)
			{
				ushort segment = netNode.GetSegment(i);
				if (segment != 0 && segment != segmentID)
				{
					NetSegment netSegment = Singleton<NetManager>.instance.m_segments.m_buffer[segment];
					NetNode otherNode2 = Singleton<NetManager>.instance.m_nodes.m_buffer[(nodeID == netSegment.m_startNode) ? netSegment.m_endNode : netSegment.m_startNode];
					Vector3 direction2 = ((nodeID == netSegment.m_startNode) ? netSegment.m_startDirection : netSegment.m_endDirection);
					// Horizontal lengths are floored at 0.001 so coincident nodes cannot divide by
					// zero.
					float length = Mathf.Max(0.001f, new Vector2(otherNode.m_position.x - netNode.m_position.x, otherNode.m_position.z - netNode.m_position.z).magnitude);
					float length2 = Mathf.Max(0.001f, new Vector2(otherNode2.m_position.x - netNode.m_position.x, otherNode2.m_position.z - netNode.m_position.z).magnitude);
					float y = Mathf.Lerp(netNode.m_position.y, otherNode.m_position.y, 0.33333334f);
					float y2 = Mathf.Lerp(netNode.m_position.y, otherNode2.m_position.y, 0.33333334f);
					// Terrain-following nets above ground sample terrain a third of the way along
					// each direction instead of interpolating node heights.
					if (info.m_followTerrain && !info.m_netAI.IsUnderground())
					{
						Vector3 samplePos = netNode.m_position + direction * (length / 3f);
						Vector3 samplePos2 = netNode.m_position + direction2 * (length2 / 3f);
						y = SampleTerrainHeight(info, samplePos, timeLerp: false, 0f);
						y2 = SampleTerrainHeight(info, samplePos2, timeLerp: false, 0f);
					}
					// Rise over a third of the horizontal length. For example the far node 30 away
					// and 6 higher puts y 2 higher, giving (2·3)/30 = 0.2.
					float slope = (y - netNode.m_position.y) * 3f / length;
					float slope2 = (y2 - netNode.m_position.y) * 3f / length2;
					// Both directions point away from the node, so an even grade gives slope2 =
					// -slope. The clamp keeps the slope between 0 and -slope2: with slope 0.2 and
					// slope2 -0.2 it stays 0.2, but if both sides rise (slope2 0.1) it becomes 0,
					// flattening a peak or dip at the node.
					if (slope2 > 0f)
					{
						direction.y = Mathf.Clamp(slope, 0f - slope2, 0f);
					}
					else
					{
						direction.y = Mathf.Clamp(slope, 0f, 0f - slope2);
					}
					break;
				}
			}
		}
		else if (!info.m_flatJunctions)
		{
			NetNode otherNode3 = Singleton<NetManager>.instance.m_nodes.m_buffer[(nodeID == m_startNode) ? m_endNode : m_startNode];
			float length3 = Mathf.Max(0.001f, new Vector2(otherNode3.m_position.x - netNode.m_position.x, otherNode3.m_position.z - netNode.m_position.z).magnitude);
			// Straight slope to the other node. For example 20 units away and 2 higher gives 0.1.
			direction.y = (otherNode3.m_position.y - netNode.m_position.y) / length3;
		}
		return direction;
	}

	/// <summary>
	/// Recomputes the per-segment data derived from the nodes, in a fixed order. Directions come
	/// first because the neighbour search reads them, then the End flag, then the left and right
	/// neighbours at both ends, the name seed, and finally the segment is queued for a name
	/// visibility update.
	/// </summary>
	public void CalculateSegment(ushort segmentID)
	{
		if (m_flags != 0)
		{
			m_startDirection = FindDirection(segmentID, m_startNode);
			m_endDirection = FindDirection(segmentID, m_endNode);
			NetManager instance = Singleton<NetManager>.instance;
			if ((instance.m_nodes.m_buffer[m_startNode].m_flags & NetNode.Flags.End) != 0)
			{
				m_flags |= Flags.End;
			}
			else if ((instance.m_nodes.m_buffer[m_endNode].m_flags & NetNode.Flags.End) != 0)
			{
				m_flags |= Flags.End;
			}
			else
			{
				// This mask lists every named flag except End, so only End is cleared.
				m_flags &= Flags.Created | Flags.Deleted | Flags.Original | Flags.Collapsed | Flags.Invert | Flags.Untouchable | Flags.Bend | Flags.WaitingPath | Flags.PathFailed | Flags.PathLength | Flags.AccessFailed | Flags.TrafficStart | Flags.TrafficEnd | Flags.CrossingStart | Flags.CrossingEnd | Flags.StopRight | Flags.StopLeft | Flags.StopRight2 | Flags.StopLeft2 | Flags.HeavyBan | Flags.Blocked | Flags.Flooded | Flags.BikeBan | Flags.CarBan | Flags.AsymForward | Flags.AsymBackward | Flags.CustomName | Flags.NameVisible1 | Flags.NameVisible2 | Flags.YieldStart | Flags.YieldEnd;
			}
			UpdateStartSegments(segmentID);
			UpdateEndSegments(segmentID);
			UpdateNameSeed(segmentID);
			instance.m_updateNameVisibility.Add(segmentID);
		}
	}

	/// <summary>
	/// Gives this segment the name seed of the road it continues, or a new random one, and then
	/// validates it. Validation also writes the seed onto the rest of the continuous road. Segments
	/// marked in NetManager.m_adjustedSegments are left alone.
	/// </summary>
	public void UpdateNameSeed(ushort segmentID)
	{
		// Bit test in a 64-bit word array. C# masks a long shift count to its low 6 bits, so 1L <<
		// segmentID selects bit segmentID mod 64: segment 70 reads word 1, bit 6.
		if (((long)Singleton<NetManager>.instance.m_adjustedSegments[segmentID >> 6] & (1L << segmentID)) != 0L)
		{
			return;
		}
		bool changed = false;
		ushort startSeed = FindNameSeed(m_startNode, segmentID, out var startBuildIndex);
		ushort endSeed = FindNameSeed(m_endNode, segmentID, out var endBuildIndex);
		// If the start side already matches, only a different nonzero end seed needs action; the
		// seed is kept and validation spreads it over the end side.
		if (startSeed != 0 && startSeed == m_nameSeed)
		{
			if (endSeed != 0 && endSeed != m_nameSeed)
			{
				changed = true;
			}
		}
		else if (endSeed != 0 && endSeed == m_nameSeed)
		{
			if (startSeed != 0 && startSeed != m_nameSeed)
			{
				changed = true;
			}
		}
		else if (startSeed != 0 && (startSeed == endSeed || endSeed == 0 || startBuildIndex <= endBuildIndex))
		{
			m_nameSeed = startSeed;
			changed = true;
		}
		else if (endSeed != 0)
		{
			m_nameSeed = endSeed;
			changed = true;
		}
		// No seed found anywhere: a nonzero random one is drawn.
		if (m_nameSeed == 0)
		{
			m_nameSeed = (ushort)Singleton<SimulationManager>.instance.m_randomizer.UInt32(1u, 65535u);
			changed = true;
		}
		if (!changed)
		{
			return;
		}
		// Up to ten candidates are checked. The first retry prefers the other side's seed and
		// later ones are random; after the tenth failure the loop ends on a freshly assigned seed
		// that was not checked.
		for (int i = 0; i < 10; i++)
		{
			if (ValidateNameSeed(segmentID, m_nameSeed))
			{
				break;
			}
			if (i == 0 && m_nameSeed == startSeed && endSeed != startSeed && endSeed != 0)
			{
				m_nameSeed = endSeed;
			}
			else if (i == 0 && m_nameSeed == endSeed && startSeed != endSeed && startSeed != 0)
			{
				m_nameSeed = startSeed;
			}
			else
			{
				m_nameSeed = (ushort)Singleton<SimulationManager>.instance.m_randomizer.UInt32(1u, 65535u);
			}
		}
	}

	/// <summary>
	/// Marks the continuous road through this segment in both directions, then walks it again
	/// writing seed to each segment on it. The seed counts as valid unless a segment branching off
	/// at a junction, and not on the road, already carries it.
	/// </summary>
	private bool ValidateNameSeed(ushort segmentID, ushort seed)
	{
		m_tempCheckedSet.Clear();
		m_tempCheckedSet2.Clear();
		ValidateNameSeedPass1(m_startNode, segmentID);
		ValidateNameSeedPass1(m_endNode, segmentID);
		bool valid = true;
		ValidateNameSeedPass2(m_startNode, segmentID, seed, ref valid);
		ValidateNameSeedPass2(m_endNode, segmentID, seed, ref valid);
		return valid;
	}

	/// <summary>
	/// Follows the continuous road from segmentID across nodeID and adds each segment to
	/// m_tempCheckedSet. At each node it takes the first connected segment that is unvisited and
	/// not adjusted. At junctions that segment must also share service and sub-service and point
	/// nearly opposite, so it continues straight on.
	/// </summary>
	private static void ValidateNameSeedPass1(ushort nodeID, ushort segmentID)
	{
		NetManager instance = Singleton<NetManager>.instance;
		while (segmentID != 0)
		{
			NetInfo info = instance.m_segments.m_buffer[segmentID].Info;
			Vector3 direction = instance.m_segments.m_buffer[segmentID].GetDirection(nodeID);
			m_tempCheckedSet.Add(segmentID);
			segmentID = 0;
			bool isJunction = (instance.m_nodes.m_buffer[nodeID].m_flags & NetNode.Flags.Junction) != 0;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance.m_nodes.m_buffer[nodeID].GetSegment(i);
				// The visited set also stops the walk on closed loops, because a segment already
				// seen is never chosen again.
				if (segment == 0 || m_tempCheckedSet.Contains(segment) || ((long)instance.m_adjustedSegments[segment >> 6] & (1L << segment)) != 0L)
				{
					continue;
				}
				if (isJunction)
				{
					NetInfo info2 = instance.m_segments.m_buffer[segment].Info;
					if (info.m_class.m_service != info2.m_class.m_service || info.m_class.m_subService != info2.m_class.m_subService)
					{
						continue;
					}
					Vector3 direction2 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
					// Directions both point away from the node, so straight continuation gives a
					// dot near -1. (1,0) against (-1,0) gives -1 and passes; (1,0) against (0,1)
					// gives 0 and is skipped.
					if (direction.x * direction2.x + direction.z * direction2.z > -0.93f)
					{
						continue;
					}
				}
				segmentID = segment;
				// The walk moves to the chosen segment and its far node; if nothing qualified,
				// segmentID stays 0 and the loop ends.
				nodeID = instance.m_segments.m_buffer[segment].GetOtherNode(nodeID);
				break;
			}
		}
	}

	/// <summary>
	/// Repeats pass 1's walk, but scans all eight slots at each node. The first continuing segment
	/// is followed and receives seed; a non-continuing segment outside pass 1's chain that already
	/// holds seed clears valid. Seeds are written even when the candidate is later rejected, so the
	/// next attempt's pass overwrites them.
	/// </summary>
	private static void ValidateNameSeedPass2(ushort nodeID, ushort segmentID, ushort seed, ref bool valid)
	{
		NetManager instance = Singleton<NetManager>.instance;
		while (segmentID != 0)
		{
			NetInfo info = instance.m_segments.m_buffer[segmentID].Info;
			Vector3 direction = instance.m_segments.m_buffer[segmentID].GetDirection(nodeID);
			m_tempCheckedSet2.Add(segmentID);
			segmentID = 0;
			bool isJunction = (instance.m_nodes.m_buffer[nodeID].m_flags & NetNode.Flags.Junction) != 0;
			ushort nextNode = 0;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance.m_nodes.m_buffer[nodeID].GetSegment(i);
				if (segment == 0 || m_tempCheckedSet2.Contains(segment) || ((long)instance.m_adjustedSegments[segment >> 6] & (1L << segment)) != 0L)
				{
					continue;
				}
				// At non-junction nodes every unvisited segment counts as continuing, so only
				// junction branches can make the seed invalid.
				bool continues = true;
				if (isJunction)
				{
					NetInfo info2 = instance.m_segments.m_buffer[segment].Info;
					if (info.m_class.m_service != info2.m_class.m_service)
					{
						continues = false;
					}
					if (info.m_class.m_subService != info2.m_class.m_subService)
					{
						continues = false;
					}
					Vector3 direction2 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
					if (direction.x * direction2.x + direction.z * direction2.z > -0.93f)
					{
						continues = false;
					}
				}
				if (continues)
				{
					// Only the first continuing segment is followed; later ones at the same node
					// are skipped.
					if (segmentID == 0)
					{
						// Every followed segment is queued for a name visibility update, and its
						// renderer is refreshed only when the seed actually changes.
						instance.m_updateNameVisibility.Add(segment);
						if (seed != instance.m_segments.m_buffer[segment].m_nameSeed)
						{
							instance.m_segments.m_buffer[segment].m_nameSeed = seed;
							instance.UpdateSegmentRenderer(segment, false);
						}
						segmentID = segment;
						nextNode = instance.m_segments.m_buffer[segment].GetOtherNode(nodeID);
					}
				}
				else if (!m_tempCheckedSet.Contains(segment) && instance.m_segments.m_buffer[segment].m_nameSeed == seed)
				{
					valid = false;
				}
			}
			// nextNode stays 0 when nothing continued, and segmentID is then 0 too, which ends the
			// loop.
			nodeID = nextNode;
		}
	}

	/// <summary>
	/// Walks the continuous road from segmentID across nodeID with the same rules as pass 1 and
	/// returns the first nonzero seed met, with that segment's build index. The starting segment's
	/// own seed is not considered. The result is 0 with build index 0 when the road ends first.
	/// </summary>
	private static ushort FindNameSeed(ushort nodeID, ushort segmentID, out uint buildIndex)
	{
		NetManager instance = Singleton<NetManager>.instance;
		m_tempCheckedSet.Clear();
		while (segmentID != 0)
		{
			NetInfo info = instance.m_segments.m_buffer[segmentID].Info;
			Vector3 direction = instance.m_segments.m_buffer[segmentID].GetDirection(nodeID);
			m_tempCheckedSet.Add(segmentID);
			segmentID = 0;
			bool isJunction = (instance.m_nodes.m_buffer[nodeID].m_flags & NetNode.Flags.Junction) != 0;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance.m_nodes.m_buffer[nodeID].GetSegment(i);
				if (segment == 0 || m_tempCheckedSet.Contains(segment) || ((long)instance.m_adjustedSegments[segment >> 6] & (1L << segment)) != 0L)
				{
					continue;
				}
				if (isJunction)
				{
					NetInfo info2 = instance.m_segments.m_buffer[segment].Info;
					if (info.m_class.m_service != info2.m_class.m_service || info.m_class.m_subService != info2.m_class.m_subService)
					{
						continue;
					}
					Vector3 direction2 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
					if (direction.x * direction2.x + direction.z * direction2.z > -0.93f)
					{
						continue;
					}
				}
				ushort nameSeed = instance.m_segments.m_buffer[segment].m_nameSeed;
				if (nameSeed != 0)
				{
					buildIndex = instance.m_segments.m_buffer[segment].m_buildIndex;
					return nameSeed;
				}
				segmentID = segment;
				nodeID = instance.m_segments.m_buffer[segment].GetOtherNode(nodeID);
				break;
			}
		}
		buildIndex = 0u;
		return 0;
	}

	/// <summary>
	/// Recomputes m_bounds and m_middlePosition from the two edge curves. The box covers every
	/// control point, which contains the whole curve because a cubic Bezier lies inside its control
	/// points' convex hull. It is widened by half the width around both nodes, and its y range is
	/// extended by the prefab's min and max heights.
	/// </summary>
	public void UpdateBounds(ushort segmentID)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		// Without a prefab the previous bounds remain.
		if (info == null)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		Vector3 position = instance.m_nodes.m_buffer[m_startNode].m_position;
		Vector3 position2 = instance.m_nodes.m_buffer[m_endNode].m_position;
		CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: true, out var startLeftPos, out var startLeftDir, out var smoothStart);
		CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: true, out var endLeftPos, out var endLeftDir, out var smoothEnd);
		CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: false, out var startRightPos, out var startRightDir, out smoothStart);
		CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: false, out var endRightPos, out var endRightDir, out smoothEnd);
		CalculateMiddlePoints(startLeftPos, startLeftDir, endRightPos, endRightDir, smoothStart, smoothEnd, out var middlePos, out var middlePos2);
		CalculateMiddlePoints(startRightPos, startRightDir, endLeftPos, endLeftDir, smoothStart, smoothEnd, out var middlePos3, out var middlePos4);
		Vector3 min = Vector3.Min(Vector3.Min(Vector3.Min(startLeftPos, startRightPos), Vector3.Min(middlePos, middlePos3)), Vector3.Min(Vector3.Min(middlePos2, middlePos4), Vector3.Min(endRightPos, endLeftPos)));
		Vector3 max = Vector3.Max(Vector3.Max(Vector3.Max(startLeftPos, startRightPos), Vector3.Max(middlePos, middlePos3)), Vector3.Max(Vector3.Max(middlePos2, middlePos4), Vector3.Max(endRightPos, endLeftPos)));
		// Padding the node positions by halfWidth in x and z covers the node area even when
		// corners are pulled in by clipping.
		min = Vector3.Min(min, Vector3.Min(position, position2) - new Vector3(info.m_halfWidth, 0f, info.m_halfWidth));
		max = Vector3.Max(max, Vector3.Max(position, position2) + new Vector3(info.m_halfWidth, 0f, info.m_halfWidth));
		min.y += info.m_minHeight;
		max.y += info.m_maxHeight;
		Vector3 middle = Bezier3.Position(startLeftPos, middlePos, middlePos2, endRightPos, 0.5f);
		Vector3 middle2 = Bezier3.Position(startRightPos, middlePos3, middlePos4, endLeftPos, 0.5f);
		m_bounds.SetMinMax(min, max);
		m_middlePosition = (middle + middle2) * 0.5f;
	}

	/// <summary>
	/// Notifies other systems about the area under m_bounds, so UpdateBounds must run first.
	/// Terrain is asked to redo heights, surface, or both depending on the prefab's shaping
	/// options, parked vehicles inside the box are updated, and the AI's own UpdateSegment runs
	/// last.
	/// </summary>
	public void UpdateSegment(ushort segmentID)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		if (info == null)
		{
			return;
		}
		if (info.m_flattenTerrain || info.m_lowerTerrain || info.m_netAI.RaiseTerrain() || info.m_createPavement || info.m_createGravel || info.m_createRuining || info.m_clipTerrain)
		{
			bool updateHeights = info.m_flattenTerrain || info.m_lowerTerrain || info.m_netAI.RaiseTerrain();
			bool updateSurface = info.m_createPavement || info.m_createGravel || info.m_createRuining || info.m_clipTerrain;
			TerrainModify.UpdateArea(m_bounds.min.x, m_bounds.min.z, m_bounds.max.x, m_bounds.max.z, updateHeights, updateSurface, false);
		}
		if (info.m_hasParkingSpaces)
		{
			Vector3 min = m_bounds.min;
			Vector3 max = m_bounds.max;
			Singleton<VehicleManager>.instance.UpdateParkedVehicles(min.x, min.z, max.x, max.z);
		}
		info.m_netAI.UpdateSegment(segmentID, ref this);
	}

	/// <summary>
	/// Adds to forward and backward the number of lanes matching the filters, per travel direction
	/// after Invert is applied. The counters are not reset, so callers can sum several segments. A
	/// two-way lane counts once in each.
	/// </summary>
	public void CountLanes(ushort segmentID, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, ref int forward, ref int backward)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		if (info == null || info.m_lanes == null)
		{
			return;
		}
		for (int i = 0; i < info.m_lanes.Length; i++)
		{
			NetInfo.Lane lane = info.m_lanes[i];
			if (lane.CheckType(laneTypes, vehicleTypes, vehicleCategories))
			{
				NetInfo.Direction direction = lane.m_finalDirection;
				if ((m_flags & Flags.Invert) != 0)
				{
					direction = NetInfo.InvertDirection(direction);
				}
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
	/// Adds matching lanes to turn buckets relative to the given direction. Lanes whose direction
	/// overlaps directions go into left, forward or right; the rest into left2, forward2 or right2.
	/// The side value depends only on the segment and the given direction, so every lane lands in
	/// the same column and only the set changes.
	/// </summary>
	public void CountLanes(ushort segmentID, NetInfo.Direction directions, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, Vector3 direction, bool strictCheck, ref int left, ref int forward, ref int right, ref int left2, ref int forward2, ref int right2)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		if (info == null || info.m_lanes == null)
		{
			return;
		}
		for (int i = 0; i < info.m_lanes.Length; i++)
		{
			NetInfo.Lane lane = info.m_lanes[i];
			// strictCheck chooses StrictCheckType with fixed extra arguments over the looser
			// CheckType.
			if (!(strictCheck ? lane.StrictCheckType(laneTypes, vehicleTypes, vehicleCategories, false, false, true) : lane.CheckType(laneTypes, vehicleTypes, vehicleCategories)))
			{
				continue;
			}
			NetInfo.Direction laneDirection = lane.m_finalDirection;
			if ((m_flags & Flags.Invert) != 0)
			{
				laneDirection = NetInfo.InvertDirection(laneDirection);
			}
			// A request for Backward alone measures against the end direction; any other request
			// uses the start direction.
			Vector3 segmentDirection = (((directions & NetInfo.Direction.Both) == NetInfo.Direction.Backward) ? m_endDirection : m_startDirection);
			// Cross product of the two XZ vectors. For example a segment direction of (0,0,1) and
			// a direction of (1,0,0) give 0·0 - 1·1 = -1, which lands in a left bucket; anything
			// between -0.5 and 0.5 counts as forward.
			float side = segmentDirection.x * direction.z - segmentDirection.z * direction.x;
			if ((laneDirection & directions) != 0)
			{
				if (side < -0.5f)
				{
					left++;
				}
				else if (side > 0.5f)
				{
					right++;
				}
				else
				{
					forward++;
				}
			}
			else if (side < -0.5f)
			{
				left2++;
			}
			else if (side > 0.5f)
			{
				right2++;
			}
			else
			{
				forward2++;
			}
		}
	}

	public void UpdateLanes(ushort segmentID, bool loading)
	{
		if (m_flags == Flags.None)
		{
			return;
		}
		NetInfo info = Info;
		// The AI also runs when the prefab has no lanes but a lane list is still attached, so an
		// existing list can be handled.
		if (info != null && (m_lanes != 0 || (info.m_lanes != null && info.m_lanes.Length != 0)))
		{
			info.m_netAI.UpdateLanes(segmentID, ref this, loading);
		}
	}

	/// <summary>
	/// Only Default-layer nets affect zoning. The zone update uses a quad built from the XZ corners
	/// of m_bounds, and props and trees are refreshed in the same rectangle.
	/// </summary>
	public void UpdateZones(ushort segmentID)
	{
		NetInfo info = Info;
		if (info != null && info.m_class.m_layer == ItemClass.Layer.Default)
		{
			Vector3 min = m_bounds.min;
			Vector3 max = m_bounds.max;
			Quad2 quad = new Quad2(new Vector2(min.x, min.z), new Vector2(min.x, max.z), new Vector2(max.x, max.z), new Vector2(max.x, min.z));
			Singleton<ZoneManager>.instance.UpdateBlocks(quad);
			Singleton<PropManager>.instance.UpdateProps(m_bounds.min.x, m_bounds.min.z, m_bounds.max.x, m_bounds.max.z);
			Singleton<TreeManager>.instance.UpdateTrees(m_bounds.min.x, m_bounds.min.z, m_bounds.max.x, m_bounds.max.z);
		}
	}

	/// <summary>
	/// Writes this segment's terrain shaping into TerrainModify when the changed area overlaps it.
	/// It builds two edge curves, from the start corner on one side to the end corner on the same
	/// physical edge, then cuts them into quads along the length. Each quad is applied with height
	/// modes, surface paint and edges; the AI can request several passes with different width
	/// ranges and offsets.
	/// </summary>
	public void TerrainUpdated(ushort segmentID, float minX, float minZ, float maxX, float maxZ)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return;
		}
		NetInfo info = Info;
		if (info == null)
		{
			return;
		}
		// Nodes on the ground allow pavement at that end even when the segment lowers the terrain.
		bool startOnGround = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_flags & NetNode.Flags.OnGround) != 0;
		bool endOnGround = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_flags & NetNode.Flags.OnGround) != 0;
		bool segmentLowerTerrain = info.m_netAI.GetSegmentLowerTerrain();
		bool createPavement = info.m_createPavement && (!segmentLowerTerrain || startOnGround || endOnGround);
		bool createGravel = info.m_createGravel && !segmentLowerTerrain;
		bool createRuining = info.m_createRuining && !segmentLowerTerrain;
		bool clipTerrain = info.m_clipTerrain && !segmentLowerTerrain;
		// Raising applies only when neither flattening nor lowering is active.
		bool raiseTerrain = !info.m_flattenTerrain && !segmentLowerTerrain && info.m_netAI.RaiseTerrain();
		if (!info.m_flattenTerrain && !segmentLowerTerrain && !raiseTerrain && !info.m_blockWater && !createPavement && !createGravel && !createRuining && !clipTerrain)
		{
			return;
		}
		// If any segment at either node is not live, nothing is applied, so shaping waits until
		// the whole neighbourhood is live.
		for (int i = 0; i < 8; i++)
		{
			ushort segment = Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].GetSegment(i);
			if (segment != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[segment].m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
			{
				return;
			}
		}
		for (int j = 0; j < 8; j++)
		{
			ushort segment2 = Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].GetSegment(j);
			if (segment2 != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[segment2].m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
			{
				return;
			}
		}
		Bezier3 bezier = default(Bezier3);
		Bezier3 bezier2 = default(Bezier3);
		// Corners are taken without the node height offset. bezier runs start-left to end-right
		// and bezier2 start-right to end-left, which are the two physical edges.
		CalculateCorner(segmentID, heightOffset: false, start: true, leftSide: true, out bezier.a, out var startLeftDir, out var smoothStart);
		CalculateCorner(segmentID, heightOffset: false, start: false, leftSide: true, out bezier2.d, out var endLeftDir, out var smoothEnd);
		CalculateCorner(segmentID, heightOffset: false, start: true, leftSide: false, out bezier2.a, out var startRightDir, out smoothStart);
		CalculateCorner(segmentID, heightOffset: false, start: false, leftSide: false, out bezier.d, out var endRightDir, out smoothEnd);
		Vector3 startLeft = bezier.a;
		Vector3 startRight = bezier2.a;
		Vector3 endRight = bezier.d;
		Vector3 endLeft = bezier2.d;
		TerrainModify.Heights heights = TerrainModify.Heights.None;
		if (info.m_flattenTerrain)
		{
			heights |= TerrainModify.Heights.PrimaryLevel;
		}
		if (segmentLowerTerrain)
		{
			heights |= TerrainModify.Heights.PrimaryMax;
		}
		if (info.m_blockWater)
		{
			heights |= TerrainModify.Heights.BlockHeight;
		}
		// Raising replaces every other height mode instead of adding to it.
		if (raiseTerrain)
		{
			heights = TerrainModify.Heights.SecondaryMin;
		}
		TerrainModify.Surface surface = TerrainModify.Surface.None;
		if (createPavement)
		{
			surface |= TerrainModify.Surface.PavementA;
		}
		if (createGravel)
		{
			surface |= TerrainModify.Surface.Gravel;
		}
		if (createRuining)
		{
			surface |= TerrainModify.Surface.Ruined;
		}
		if (clipTerrain)
		{
			surface |= TerrainModify.Surface.Clip;
		}
		// Defaults are all edges, the full width (0 to 1) and no vertical offsets. The AI changes
		// them through ref in each pass, and changes persist into later passes.
		TerrainModify.Edges edges = TerrainModify.Edges.All;
		float minT = 0f;
		float maxT = 1f;
		float minStartOffset = 0f;
		float maxStartOffset = 0f;
		float minEndOffset = 0f;
		float maxEndOffset = 0f;
		for (int iteration = 0; info.m_netAI.SegmentModifyMask(segmentID, ref this, iteration, ref surface, ref heights, ref edges, ref minT, ref maxT, ref minStartOffset, ref maxStartOffset, ref minEndOffset, ref maxEndOffset); iteration++)
		{
			// Partial width ranges and every pass after the first rebuild the edge ends by lerping
			// across the width. For example corners at x -8 and 8 with minT 0.25 and maxT 0.75
			// give -4 and 4.
			if (minT != 0f || maxT != 1f || iteration != 0)
			{
				bezier.a = Vector3.Lerp(startLeft, startRight, minT);
				bezier2.a = Vector3.Lerp(startLeft, startRight, maxT);
				bezier.d = Vector3.Lerp(endRight, endLeft, minT);
				bezier2.d = Vector3.Lerp(endRight, endLeft, maxT);
			}
			bezier.a.y += minStartOffset;
			bezier2.a.y += maxStartOffset;
			bezier.d.y += minEndOffset;
			bezier2.d.y += maxEndOffset;
			CalculateMiddlePoints(bezier.a, startLeftDir, bezier.d, endRightDir, smoothStart, smoothEnd, out bezier.b, out bezier.c);
			CalculateMiddlePoints(bezier2.a, startRightDir, bezier2.d, endLeftDir, smoothStart, smoothEnd, out bezier2.b, out bezier2.c);
			Vector3 min = Vector3.Min(bezier.Min(), bezier2.Min());
			Vector3 max = Vector3.Max(bezier.Max(), bezier2.Max());
			// Written with negations so a NaN coordinate also skips the pass, since every
			// comparison with NaN is false.
			if (!(min.x <= maxX) || !(min.z <= maxZ) || !(minX <= max.x) || !(minZ <= max.z))
			{
				continue;
			}
			float length1 = Vector3.Distance(bezier.a, bezier.b);
			float length2 = Vector3.Distance(bezier.b, bezier.c);
			float length3 = Vector3.Distance(bezier.c, bezier.d);
			float length4 = Vector3.Distance(bezier2.a, bezier2.b);
			float length5 = Vector3.Distance(bezier2.b, bezier2.c);
			float length6 = Vector3.Distance(bezier2.c, bezier2.d);
			Vector3 dir1 = (bezier.a - bezier.b) * (1f / Mathf.Max(0.1f, length1));
			Vector3 dir2 = (bezier.c - bezier.b) * (1f / Mathf.Max(0.1f, length2));
			Vector3 dir3 = (bezier.d - bezier.c) * (1f / Mathf.Max(0.1f, length3));
			// Minimum dot between successive legs of the first curve's control polygon. On a
			// straight curve the legs from b point opposite ways, so the value is -1 and the
			// curvature term is 200, leaving the length term to decide.
			float curve = Mathf.Min(Vector3.Dot(dir1, dir2), Vector3.Dot(dir2, dir3));
			float totalLength = length1 + length2 + length3;
			float totalLength2 = length4 + length5 + length6;
			info.m_netAI.GetTerrainModifyRange(out var start, out var end);
			// One part per 4 units over the modified range, capped at 16. For example a straight
			// 40-unit segment over the full range gives 10 parts, and a 64-unit one gives 16. The
			// lower bound is the AI's minimum, itself capped at 16.
			int parts = Mathf.Clamp(Mathf.CeilToInt(Mathf.Min(Mathf.Max(totalLength, totalLength2) * 0.25f * (end - start), 100f - curve * 100f)), Mathf.Min(info.m_netAI.GetMinSegmentTerrainParts(), 16), 16);
			float t = start;
			Vector3 pos1 = bezier.Position(t);
			Vector3 pos2 = bezier2.Position(t);
			// Smoothstep of t blends the start and end terrain offsets: t 0.5 gives 0.5, t 0.25
			// gives 0.15625.
			t = 3f * t * t - 2f * t * t * t;
			float offset = info.m_terrainStartOffset + (info.m_terrainEndOffset - info.m_terrainStartOffset) * t;
			if (segmentLowerTerrain)
			{
				offset += info.m_netAI.GetTerrainLowerOffset();
			}
			if (raiseTerrain)
			{
				offset += info.m_maxHeight;
			}
			pos1.y += offset;
			pos2.y += offset;
			for (int k = 1; k <= parts; k++)
			{
				float t2 = start + (end - start) * k / parts;
				Vector3 pos3 = bezier.Position(t2);
				Vector3 pos4 = bezier2.Position(t2);
				t2 = 3f * t2 * t2 - 2f * t2 * t2 * t2;
				offset = info.m_terrainStartOffset + (info.m_terrainEndOffset - info.m_terrainStartOffset) * t2;
				if (segmentLowerTerrain)
				{
					offset += info.m_netAI.GetTerrainLowerOffset();
				}
				if (raiseTerrain)
				{
					offset += info.m_maxHeight;
				}
				pos3.y += offset;
				pos4.y += offset;
				TerrainModify.Surface partSurface = surface;
				bool pavement;
				// Under lowered terrain only the first part keeps pavement when the start is on
				// the ground, and only the last when the end is; with 8 parts and only the start
				// on ground just part 1 is paved.
				if (info.m_createPavement)
				{
					if (segmentLowerTerrain && (!startOnGround || k != 1))
					{
						pavement = endOnGround && k == parts;
					}
					else
					{
						pavement = true;
					}
				}
				else
				{
					pavement = false;
				}
				if (!pavement)
				{
					partSurface &= ~TerrainModify.Surface.PavementA;
				}
				// Pavement always brings gravel with it.
				if ((partSurface & TerrainModify.Surface.PavementA) != 0)
				{
					partSurface |= TerrainModify.Surface.Gravel;
				}
				// The side edges come from the mask. The first quad gets DA only when the range
				// starts inside the segment or the mask lacks DA, and the last gets BC on the same
				// terms, so a full-length range with DA in the mask leaves DA off.
				TerrainModify.Edges partEdges = edges & (TerrainModify.Edges.AB | TerrainModify.Edges.CD);
				if (k == 1 && (start != 0f || (edges & TerrainModify.Edges.DA) == 0))
				{
					partEdges |= TerrainModify.Edges.DA;
				}
				if (k == parts && (end != 1f || (edges & TerrainModify.Edges.BC) == 0))
				{
					partEdges |= TerrainModify.Edges.BC;
				}
				// The AI may apply each quad several times, changing surface and heights by ref.
				// Height changes made here persist for the later parts because heights is not
				// copied per part.
				for (int m = 0; info.m_netAI.SegmentIterationModifyMask(segmentID, ref this, m, t, t2, ref partSurface, ref heights); m++)
				{
					// Corners go round the quad: the previous and current points on the first
					// edge, then the current and previous points on the second.
					TerrainModify.ApplyQuad(pos1, pos3, pos4, pos2, partEdges, heights, partSurface);
				}
				pos1 = pos3;
				pos2 = pos4;
				t = t2;
			}
			// An extra ramp before the range start is built only on the first pass, when the range
			// does not start at 0 and the AI can raise terrain but raising is off for this
			// segment.
			if (iteration != 0 || start == 0f || raiseTerrain || !info.m_netAI.RaiseTerrain())
			{
				continue;
			}
			// Same part rule as above, but over the ramp length (start), with at least one part.
			parts = Mathf.Clamp(Mathf.CeilToInt(Mathf.Min(Mathf.Max(totalLength, totalLength2) * 0.25f * start, 100f - curve * 100f)), 1, 16);
			pos1 = bezier.a;
			pos2 = bezier2.a;
			// The ramp uses a fixed 0.75 of the start offset instead of the smoothstep blend.
			offset = info.m_terrainStartOffset * 0.75f;
			pos1.y += offset;
			pos2.y += offset;
			for (int l = 1; l <= parts; l++)
			{
				t = start * l / parts;
				Vector3 pos5 = bezier.Position(t);
				Vector3 pos6 = bezier2.Position(t);
				t = 3f * t * t - 2f * t * t * t;
				pos5.y += offset;
				pos6.y += offset;
				TerrainModify.Edges rampEdges = TerrainModify.Edges.AB | TerrainModify.Edges.CD;
				if (l == 1)
				{
					rampEdges |= TerrainModify.Edges.DA;
				}
				rampEdges &= edges;
				// Ramp quads only raise terrain to a minimum and paint no surface.
				TerrainModify.ApplyQuad(pos1, pos5, pos6, pos2, rampEdges, TerrainModify.Heights.SecondaryMin, TerrainModify.Surface.None);
				pos1 = pos5;
				pos2 = pos6;
			}
		}
	}

	/// <summary>
	/// Tests whether this live, collidable segment overlaps a horizontal quad within the given
	/// height band. After a coarse box test against the centre-line curve widened by the collision
	/// half width, it steps 16 slices along the modify range, shrunk halfway towards the ends.
	/// Rounded end caps are tested where the prefab clips ends at End, Bend or Junction nodes.
	/// </summary>
	public bool OverlapQuad(ushort segmentID, Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return false;
		}
		NetInfo info = Info;
		if (!info.m_canCollide)
		{
			return false;
		}
		float collisionHalfWidth = info.m_netAI.GetCollisionHalfWidth();
		Vector2 quadMin = quad.Min();
		Vector2 quadMax = quad.Max();
		Bezier3 bezier = default(Bezier3);
		bezier.a = Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_position;
		bezier.d = Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_position;
		CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, smoothStart: true, smoothEnd: true, out bezier.b, out bezier.c);
		Vector3 min = bezier.Min() + new Vector3(0f - collisionHalfWidth, info.m_minHeight, 0f - collisionHalfWidth);
		Vector3 max = bezier.Max() + new Vector3(collisionHalfWidth, info.m_maxHeight, collisionHalfWidth);
		ItemClass.CollisionType collisionType2 = info.m_netAI.GetCollisionType();
		if (min.x <= quadMax.x && min.z <= quadMax.y && quadMin.x <= max.x && quadMin.y <= max.z && ItemClass.CheckCollisionType(minY, maxY, min.y, max.y, collisionType, collisionType2))
		{
			int parts = 16;
			info.m_netAI.GetTerrainModifyRange(out var start, out var end);
			// The range moves halfway back towards each end: start 0.2 becomes 0.1 and end 0.8
			// becomes 0.9.
			start *= 0.5f;
			end = 1f - (1f - end) * 0.5f;
			float t = start;
			Vector3 position = bezier.Position(t);
			Vector3 side = bezier.Tangent(t);
			// The horizontal perpendicular of the tangent, scaled to the collision half width,
			// gives the left and right edge points.
			side = new Vector3(0f - side.z, 0f, side.x).normalized * collisionHalfWidth;
			Vector3 left = position + side;
			Vector3 right = position - side;
			float endRadius = info.m_netAI.GetEndRadius();
			if (info.m_clipSegmentEnds && endRadius != 0f && start == 0f && (Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Bend | NetNode.Flags.Junction)) != 0)
			{
				// Start cap: the first quad runs from the edges to points at 0.8 of the half width
				// pushed 0.6·endRadius back from the segment, and the second narrows to 0.3 of the
				// half width at the full endRadius.
				Vector3 corner1 = position;
				corner1.x += side.x * 0.8f - side.z * 0.6f * endRadius / collisionHalfWidth;
				corner1.z += side.z * 0.8f + side.x * 0.6f * endRadius / collisionHalfWidth;
				Vector3 corner2 = position;
				corner2.x -= side.x * 0.8f + side.z * 0.6f * endRadius / collisionHalfWidth;
				corner2.z -= side.z * 0.8f - side.x * 0.6f * endRadius / collisionHalfWidth;
				Vector3 corner3 = position;
				corner3.x += side.x * 0.3f - side.z * endRadius / collisionHalfWidth;
				corner3.z += side.z * 0.3f + side.x * endRadius / collisionHalfWidth;
				Vector3 corner4 = position;
				corner4.x -= side.x * 0.3f + side.z * endRadius / collisionHalfWidth;
				corner4.z -= side.z * 0.3f - side.x * endRadius / collisionHalfWidth;
				// Cap heights come from the end point only.
				min.y = position.y + info.m_minHeight;
				max.y = position.y + info.m_maxHeight;
				if (ItemClass.CheckCollisionType(minY, maxY, min.y, max.y, collisionType, collisionType2) && (quad.Intersect(Quad2.XZ(left, right, corner2, corner1)) || quad.Intersect(Quad2.XZ(corner1, corner2, corner4, corner3))))
				{
					return true;
				}
			}
			for (int i = 1; i <= parts; i++)
			{
				t = start + (end - start) * i / parts;
				position = bezier.Position(t);
				side = bezier.Tangent(t);
				side = new Vector3(0f - side.z, 0f, side.x).normalized * collisionHalfWidth;
				Vector3 left2 = position + side;
				Vector3 right2 = position - side;
				// Each slice's height band spans its four corner heights, extended by the prefab's
				// min and max heights.
				min.y = Mathf.Min(Mathf.Min(left.y, left2.y), Mathf.Min(right2.y, right.y)) + info.m_minHeight;
				max.y = Mathf.Max(Mathf.Max(left.y, left2.y), Mathf.Max(right2.y, right.y)) + info.m_maxHeight;
				if (ItemClass.CheckCollisionType(minY, maxY, min.y, max.y, collisionType, collisionType2) && quad.Intersect(Quad2.XZ(left, left2, right2, right)))
				{
					return true;
				}
				left = left2;
				right = right2;
			}
			// End cap: same shape as the start cap, mirrored to extend forward past the last
			// slice.
			if (info.m_clipSegmentEnds && endRadius != 0f && end == 1f && (Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Bend | NetNode.Flags.Junction)) != 0)
			{
				Vector3 corner5 = position;
				corner5.x += side.x * 0.8f + side.z * 0.6f * endRadius / collisionHalfWidth;
				corner5.z += side.z * 0.8f - side.x * 0.6f * endRadius / collisionHalfWidth;
				Vector3 corner6 = position;
				corner6.x -= side.x * 0.8f - side.z * 0.6f * endRadius / collisionHalfWidth;
				corner6.z -= side.z * 0.8f + side.x * 0.6f * endRadius / collisionHalfWidth;
				Vector3 corner7 = position;
				corner7.x += side.x * 0.3f + side.z * endRadius / collisionHalfWidth;
				corner7.z += side.z * 0.3f - side.x * endRadius / collisionHalfWidth;
				Vector3 corner8 = position;
				corner8.x -= side.x * 0.3f - side.z * endRadius / collisionHalfWidth;
				corner8.z -= side.z * 0.3f + side.x * endRadius / collisionHalfWidth;
				min.y = position.y + info.m_minHeight;
				max.y = position.y + info.m_maxHeight;
				if (ItemClass.CheckCollisionType(minY, maxY, min.y, max.y, collisionType, collisionType2) && (quad.Intersect(Quad2.XZ(left, corner5, corner6, right)) || quad.Intersect(Quad2.XZ(corner5, corner7, corner8, corner6))))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Forwards to the AI for live segments with a prefab; the area arguments are not passed on.
	/// </summary>
	public void AfterTerrainUpdate(ushort segmentID, float minX, float minZ, float maxX, float maxZ)
	{
		if ((m_flags & (Flags.Created | Flags.Deleted)) != Flags.Created)
		{
			return;
		}
		NetInfo info = Info;
		if (info != null)
		{
			info.m_netAI.AfterTerrainUpdate(segmentID, ref this);
		}
	}

	/// <summary>
	/// Hits a ray against the segment. In name-only mode the target is the rendered name label,
	/// taken from the cached render instance, so a segment that has not been rendered with a name
	/// cannot be hit. Otherwise it tests 16 chords of the raised centre line, with a radius that
	/// depends on elevation, plus a vertical wall test. priority returns how far the hit lies
	/// outside the collision half width.
	/// </summary>
	public bool RayCast(ushort segmentID, Segment3 ray, float snapElevation, bool nameOnly, out float t, out float priority)
	{
		NetInfo info = Info;
		t = 0f;
		priority = 0f;
		if (nameOnly && (m_flags & Flags.NameVisible2) == 0)
		{
			return false;
		}
		Bounds bounds = m_bounds;
		// A 16-unit margin lets rays just outside the bounds through to the finer tests.
		bounds.Expand(16f);
		if (!bounds.IntersectRay(new Ray(ray.a, ray.b - ray.a)))
		{
			return false;
		}
		NetManager instance = Singleton<NetManager>.instance;
		Bezier3 bezier = default(Bezier3);
		bezier.a = instance.m_nodes.m_buffer[m_startNode].m_position;
		bezier.d = instance.m_nodes.m_buffer[m_endNode].m_position;
		bool result = false;
		if (nameOnly)
		{
			RenderManager renderManager = Singleton<RenderManager>.instance;
			if (renderManager.GetInstanceIndex(49152u + segmentID, out var index))
			{
				InstanceManager.NameData nameData = renderManager.m_instances[index].m_nameData;
				Vector3 position = renderManager.m_instances[index].m_position;
				Matrix4x4 dataMatrix = renderManager.m_instances[index].m_dataMatrix2;
				float distance = Vector3.Distance(position, ray.a);
				// Names are not hit when the instance lies 1000 or more away from the ray start.
				if (nameData != null && distance < 1000f)
				{
					float nameElevation = info.m_netAI.GetSnapElevation();
					bezier.a.y += nameElevation;
					bezier.d.y += nameElevation;
					CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, smoothStart: true, smoothEnd: true, out bezier.b, out bezier.c);
					// m33 - m30 of the name matrix is the label curve's total rounded length,
					// floored at 1.
					float length = Mathf.Max(1f, Mathf.Abs(dataMatrix.m33 - dataMatrix.m30));
					// The label scale grows with distance: at 100 it is 100·0.0002 + 0.05/1.1 ≈
					// 0.0655.
					float scale = distance * 0.0002f + 0.05f / (1f + distance * 0.001f);
					Vector2 size = nameData.m_size * scale;
					// Keeps the middle of the curve that the label covers: label width 20 on
					// length 100 keeps t 0.4 to 0.6.
					float start = Mathf.Max(0f, 0.5f - size.x / length * 0.5f);
					float end = Mathf.Min(1f, 0.5f + size.x / length * 0.5f);
					bezier = bezier.Cut(start, end);
					float s;
					float rayT;
					float distanceSqr = bezier.DistanceSqr(ray, out s, out rayT);
					// The ray must pass within half the label height of the curve, and then again
					// at the curve point's own height, which is found on the ray.
					if (distanceSqr < size.y * size.y * 0.25f)
					{
						Vector3 curvePos = bezier.Position(s);
						if (Segment1.Intersect(ray.a.y, ray.b.y, curvePos.y, out s))
						{
							distanceSqr = Vector3.SqrMagnitude(ray.Position(s) - curvePos);
							if (distanceSqr < size.y * size.y * 0.25f)
							{
								t = s;
								result = true;
							}
						}
					}
				}
			}
		}
		else
		{
			// The centre line is raised to the AI's top ray-cast height; leftMin and rightMin feed
			// the wall test below.
			info.m_netAI.GetRayCastHeights(segmentID, ref this, out var leftMin, out var rightMin, out var max);
			bezier.a.y += max;
			bezier.d.y += max;
			bool middle = (instance.m_nodes.m_buffer[m_startNode].m_flags & NetNode.Flags.Middle) != 0;
			bool middle2 = (instance.m_nodes.m_buffer[m_endNode].m_flags & NetNode.Flags.Middle) != 0;
			CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, middle, middle2, out bezier.b, out bezier.c);
			float minNodeDistance = info.GetMinNodeDistance();
			float collisionHalfWidth = info.m_netAI.GetCollisionHalfWidth();
			float startElevation = instance.m_nodes.m_buffer[m_startNode].m_elevation;
			float endElevation = instance.m_nodes.m_buffer[m_endNode].m_elevation;
			if (info.m_netAI.IsUnderground())
			{
				startElevation = 0f - startElevation;
				endElevation = 0f - endElevation;
			}
			startElevation += info.m_netAI.GetSnapElevation();
			endElevation += info.m_netAI.GetSnapElevation();
			// At the snap elevation the radius is the minimum node distance, and it grows towards
			// the collision half width as the elevation difference reaches 12: a difference of 6
			// gives the midpoint.
			float startRadius = Mathf.Lerp(minNodeDistance, collisionHalfWidth, Mathf.Clamp01(Mathf.Abs(snapElevation - startElevation) / 12f));
			float endRadius = Mathf.Lerp(minNodeDistance, collisionHalfWidth, Mathf.Clamp01(Mathf.Abs(snapElevation - endElevation) / 12f));
			float minHeight = Mathf.Min(leftMin, rightMin);
			// Start values large enough that the first real hit replaces them; priority holds the
			// best squared distance.
			t = 1E+06f;
			priority = 1E+06f;
			Segment3 segment = default(Segment3);
			segment.a = bezier.a;
			for (int i = 1; i <= 16; i++)
			{
				segment.b = bezier.Position((float)i / 16f);
				float rayT;
				float segmentT;
				float distanceSqr = ray.DistanceSqr(segment, out rayT, out segmentT);
				float radius = Mathf.Lerp(startRadius, endRadius, ((float)(i - 1) + segmentT) / 16f);
				Vector3 segmentPos = segment.Position(segmentT);
				if (distanceSqr < priority && Segment1.Intersect(ray.a.y, ray.b.y, segmentPos.y, out rayT))
				{
					Vector3 rayPos = ray.Position(rayT);
					distanceSqr = Vector3.SqrMagnitude(rayPos - segmentPos);
					if (distanceSqr < priority && distanceSqr < radius * radius)
					{
						// At a Middle node, hits at the very start of the first chord add a
						// positive amount to rayT, computed from the hit position projected on the
						// outward chord direction. The end case below mirrors this.
						if (middle && i == 1 && segmentT < 0.001f)
						{
							Vector3 dir = segment.a - segment.b;
							rayT += Mathf.Max(0f, Vector3.Dot(rayPos, dir)) / Mathf.Max(0.001f, Mathf.Sqrt(dir.sqrMagnitude * ray.LengthSqr()));
						}
						if (middle2 && i == 16 && segmentT > 0.999f)
						{
							Vector3 dir2 = segment.b - segment.a;
							rayT += Mathf.Max(0f, Vector3.Dot(rayPos, dir2)) / Mathf.Max(0.001f, Mathf.Sqrt(dir2.sqrMagnitude * ray.LengthSqr()));
						}
						priority = distanceSqr;
						t = rayT;
						result = true;
					}
				}
				// When the cast profile is lower than the top, the segment has a vertical side.
				// The stretch of the ray between the top height and the bottom is tested in XZ
				// against the chord point.
				if (minHeight < max)
				{
					float bottom = segmentPos.y + minHeight - max;
					if (Mathf.Max(ray.a.y, ray.b.y) > bottom && Mathf.Min(ray.a.y, ray.b.y) < segmentPos.y)
					{
						Segment2 raySegment;
						float startT;
						float endT;
						// A ray that does not cross a height keeps its own endpoint, at parameter
						// 0 or 1.
						if (Segment1.Intersect(ray.a.y, ray.b.y, segmentPos.y, out rayT))
						{
							raySegment.a = VectorUtils.XZ(ray.Position(rayT));
							startT = rayT;
						}
						else
						{
							raySegment.a = VectorUtils.XZ(ray.a);
							startT = 0f;
						}
						if (Segment1.Intersect(ray.a.y, ray.b.y, bottom, out rayT))
						{
							raySegment.b = VectorUtils.XZ(ray.Position(rayT));
							endT = rayT;
						}
						else
						{
							raySegment.b = VectorUtils.XZ(ray.b);
							endT = 1f;
						}
						distanceSqr = raySegment.DistanceSqr(VectorUtils.XZ(segmentPos), out rayT);
						if (distanceSqr < priority && distanceSqr < radius * radius)
						{
							// The parameter on the clipped stretch is mapped back onto the full
							// ray.
							rayT = startT + (endT - startT) * rayT;
							Vector3 rayPos2 = ray.Position(rayT);
							if (middle && i == 1 && segmentT < 0.001f)
							{
								Vector3 dir3 = segment.a - segment.b;
								rayT += Mathf.Max(0f, Vector3.Dot(rayPos2, dir3)) / Mathf.Max(0.001f, Mathf.Sqrt(dir3.sqrMagnitude * ray.LengthSqr()));
							}
							if (middle2 && i == 16 && segmentT > 0.999f)
							{
								Vector3 dir4 = segment.b - segment.a;
								rayT += Mathf.Max(0f, Vector3.Dot(rayPos2, dir4)) / Mathf.Max(0.001f, Mathf.Sqrt(dir4.sqrMagnitude * ray.LengthSqr()));
							}
							priority = distanceSqr;
							t = rayT;
							result = true;
						}
					}
				}
				segment.a = segment.b;
			}
			// The squared distance becomes distance beyond the collision half width, floored at 0.
			priority = Mathf.Max(0f, Mathf.Sqrt(priority) - collisionHalfWidth);
		}
		return result;
	}

	/// <summary>
	/// Returns the first building within maxDistance (XZ) of the box spanned by both nodes whose
	/// segment list contains this segment, or 0. It scans a 270 × 270 building grid of 64-unit
	/// cells centred on the origin.
	/// </summary>
	public static ushort FindOwnerBuilding(ushort segmentID, float maxDistance)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		NetManager netManager = Singleton<NetManager>.instance;
		ushort startNode = netManager.m_segments.m_buffer[segmentID].m_startNode;
		ushort endNode = netManager.m_segments.m_buffer[segmentID].m_endNode;
		Vector3 position = netManager.m_nodes.m_buffer[startNode].m_position;
		Vector3 position2 = netManager.m_nodes.m_buffer[endNode].m_position;
		Vector3 min = Vector3.Min(position, position2);
		Vector3 max = Vector3.Max(position, position2);
		// Cell = coordinate / 64 + 135, clamped to 0..269. For example x -150 gives -2.34 + 135 =
		// 132.66, which truncates to cell 132.
		int minX = Mathf.Max((int)((min.x - maxDistance) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((min.z - maxDistance) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((max.x + maxDistance) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((max.z + maxDistance) / 64f + 135f), 269);
		ushort result = 0;
		float maxDistanceSqr = maxDistance * maxDistance;
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				ushort building = instance.m_buildingGrid[i * 270 + j];
				int count = 0;
				while (building != 0)
				{
					Vector3 position3 = instance.m_buildings.m_buffer[building].m_position;
					// Distance from the building's position to the node box, zero inside it.
					float x = Mathf.Max(0f, Mathf.Max(position3.x - max.x, min.x - position3.x));
					float z = Mathf.Max(0f, Mathf.Max(position3.z - max.z, min.z - position3.z));
					float distanceSqr = x * x + z * z;
					if (distanceSqr < maxDistanceSqr && instance.m_buildings.m_buffer[building].ContainsSegment(segmentID))
					{
						return building;
					}
					building = instance.m_buildings.m_buffer[building].m_nextGridBuilding;
					// A chain longer than 49152 is logged as invalid and that cell is abandoned,
					// which stops a cyclic list from looping forever.
					if (++count >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Values saturate at 65535 instead of wrapping.
	/// </summary>
	public void AddTraffic(int amount, int noise)
	{
		m_trafficBuffer = (ushort)Mathf.Min(m_trafficBuffer + amount, 65535);
		m_noiseBuffer = (ushort)Mathf.Min(m_noiseBuffer + noise, 65535);
	}

	public Vector3 GetClosestPosition(Vector3 point)
	{
		GetClosestPositionAndDirection(point, out var pos, out var _);
		return pos;
	}

	/// <summary>
	/// Finds the curve point nearest to point. A coarse pass checks 16 chords for the smallest
	/// squared distance, then 4 rounds compare the chords just before and after t and move towards
	/// the closer one. Each round halves the step, from 1/32 to 1/256. The direction is the
	/// normalized horizontal tangent there.
	/// </summary>
	public void GetClosestPositionAndDirection(Vector3 point, out Vector3 pos, out Vector3 dir)
	{
		Bezier3 bezier = default(Bezier3);
		bezier.a = Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_position;
		bezier.d = Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_position;
		bool middle = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_flags & NetNode.Flags.Middle) != 0;
		bool middle2 = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_flags & NetNode.Flags.Middle) != 0;
		// Middle nodes get the smooth control-point spacing, matching the curve used elsewhere for
		// these ends.
		CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, middle, middle2, out bezier.b, out bezier.c);
		float minDistance = 1E+11f;
		float t = 0f;
		Vector3 previous = bezier.a;
		for (int i = 1; i <= 16; i++)
		{
			Vector3 current = bezier.Position((float)i / 16f);
			float segmentT;
			float distance = Segment3.DistanceSqr(previous, current, point, out segmentT);
			if (distance < minDistance)
			{
				minDistance = distance;
				t = ((float)i - 1f + segmentT) / 16f;
			}
			previous = current;
		}
		float step = 0.03125f;
		for (int j = 0; j < 4; j++)
		{
			Vector3 before = bezier.Position(Mathf.Max(0f, t - step));
			Vector3 center = bezier.Position(t);
			Vector3 after = bezier.Position(Mathf.Min(1f, t + step));
			float t1;
			float distance1 = Segment3.DistanceSqr(before, center, point, out t1);
			float t2;
			float distance2 = Segment3.DistanceSqr(center, after, point, out t2);
			if (distance1 < distance2)
			{
				// Moves back by the part of the step before the closest point on the earlier
				// chord, never below 0.
				t = Mathf.Max(0f, t - step * (1f - t1));
			}
			else
			{
				t = Mathf.Min(1f, t + step * t2);
			}
			step *= 0.5f;
		}
		pos = bezier.Position(t);
		dir = VectorUtils.NormalizeXZ(bezier.Tangent(t));
	}

	/// <summary>
	/// Finds the lane matching the filters whose lateral position is nearest to refLane's. refLane
	/// itself qualifies when it matches. If refLane is not in the list the reference position is 0,
	/// the centre line. Ties keep the earlier lane, and the result is false when nothing matches.
	/// </summary>
	public bool GetClosestLane(uint refLane, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, out uint laneID, out NetInfo.Lane laneInfo)
	{
		laneID = 0u;
		laneInfo = null;
		if (m_flags != 0 && m_lanes != 0)
		{
			NetManager instance = Singleton<NetManager>.instance;
			NetInfo info = Info;
			if (info.m_lanes != null)
			{
				float refPosition = 0f;
				uint lane = m_lanes;
				for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
				{
					if (lane == refLane)
					{
						refPosition = info.m_lanes[i].m_position;
						break;
					}
					lane = instance.m_lanes.m_buffer[lane].m_nextLane;
				}
				float minDistance = 100000f;
				lane = m_lanes;
				for (int j = 0; j < info.m_lanes.Length && lane != 0; j++)
				{
					NetInfo.Lane laneData = info.m_lanes[j];
					if (laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories))
					{
						float distance = Mathf.Abs(laneData.m_position - refPosition);
						if (distance < minDistance)
						{
							laneID = lane;
							laneInfo = laneData;
							minDistance = distance;
						}
					}
					lane = instance.m_lanes.m_buffer[lane].m_nextLane;
				}
			}
		}
		return laneID != 0;
	}

	/// <summary>
	/// Same search keyed by lane index. Vertical offset differences count double: a lane 3 across
	/// and 1 up scores 3 + 2 = 5.
	/// </summary>
	public bool GetClosestLane(int refIndex, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, out int laneIndex, out uint laneID)
	{
		laneID = 0u;
		laneIndex = -1;
		if (m_flags != 0 && m_lanes != 0)
		{
			NetManager instance = Singleton<NetManager>.instance;
			NetInfo info = Info;
			// An out-of-range refIndex finds nothing and returns false.
			if (info.m_lanes != null && refIndex >= 0 && refIndex < info.m_lanes.Length)
			{
				float position = info.m_lanes[refIndex].m_position;
				float verticalOffset = info.m_lanes[refIndex].m_verticalOffset;
				float minDistance = 100000f;
				uint lane = m_lanes;
				for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
				{
					NetInfo.Lane laneData = info.m_lanes[i];
					if (laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories))
					{
						float distance = Mathf.Abs(laneData.m_position - position) + Mathf.Abs(laneData.m_verticalOffset - verticalOffset) * 2f;
						if (distance < minDistance)
						{
							laneID = lane;
							laneIndex = i;
							minDistance = distance;
						}
					}
					lane = instance.m_lanes.m_buffer[lane].m_nextLane;
				}
			}
		}
		return laneID != 0;
	}

	/// <summary>
	/// Returns the matching lane whose own closest point to point is nearest, with the lane's
	/// offset along itself. The result is false and position equals point when nothing matches.
	/// </summary>
	public bool GetClosestLanePosition(Vector3 point, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, out Vector3 position, out uint laneID, out int laneIndex, out float laneOffset)
	{
		position = point;
		laneID = 0u;
		laneIndex = -1;
		laneOffset = 0f;
		if (m_flags != 0 && m_lanes != 0)
		{
			NetInfo info = Info;
			if (info.m_lanes != null)
			{
				float minDistance = 10000000000f;
				uint lane = m_lanes;
				for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
				{
					NetInfo.Lane laneData = info.m_lanes[i];
					if (laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories))
					{
						Singleton<NetManager>.instance.m_lanes.m_buffer[lane].GetClosestPosition(point, out var pos, out var offset);
						float distance = Vector3.SqrMagnitude(point - pos);
						if (distance < minDistance)
						{
							minDistance = distance;
							position = pos;
							laneID = lane;
							laneIndex = i;
							laneOffset = offset;
						}
					}
					lane = Singleton<NetManager>.instance.m_lanes.m_buffer[lane].m_nextLane;
				}
			}
		}
		return laneIndex != -1;
	}

	/// <summary>
	/// Same as above, but lanes are filtered with stop types as well.
	/// </summary>
	public bool GetClosestLanePosition(Vector3 point, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, VehicleInfo.VehicleType stopTypes, out Vector3 position, out uint laneID, out int laneIndex, out float laneOffset)
	{
		position = point;
		laneID = 0u;
		laneIndex = -1;
		laneOffset = 0f;
		if (m_flags != 0 && m_lanes != 0)
		{
			NetInfo info = Info;
			if (info.m_lanes != null)
			{
				float minDistance = 10000000000f;
				uint lane = m_lanes;
				for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
				{
					NetInfo.Lane laneData = info.m_lanes[i];
					if (laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories, stopTypes))
					{
						Singleton<NetManager>.instance.m_lanes.m_buffer[lane].GetClosestPosition(point, out var pos, out var offset);
						float distance = Vector3.SqrMagnitude(point - pos);
						if (distance < minDistance)
						{
							minDistance = distance;
							position = pos;
							laneID = lane;
							laneIndex = i;
							laneOffset = offset;
						}
					}
					lane = Singleton<NetManager>.instance.m_lanes.m_buffer[lane].m_nextLane;
				}
			}
		}
		return laneIndex != -1;
	}

	/// <summary>
	/// Finds two lanes: A, the nearest lane in the forward group, and B, the nearest whose final
	/// direction is exactly Backward or AvoidForward. The two are swapped so A is the overall
	/// nearest. requireConnect drops lanes that disallow connection.
	/// </summary>
	public bool GetClosestLanePosition(Vector3 point, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, VehicleInfo.VehicleType stopTypes, bool requireConnect, out Vector3 positionA, out int laneIndexA, out float laneOffsetA, out Vector3 positionB, out int laneIndexB, out float laneOffsetB)
	{
		positionA = point;
		laneIndexA = -1;
		laneOffsetA = 0f;
		positionB = point;
		laneIndexB = -1;
		laneOffsetB = 0f;
		if (m_flags != 0 && m_lanes != 0)
		{
			NetInfo info = Info;
			if (info.m_lanes != null)
			{
				float minDistanceA = 1000000000f;
				float minDistanceB = 1000000000f;
				uint lane = m_lanes;
				for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
				{
					NetInfo.Lane laneData = info.m_lanes[i];
					if (laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories, stopTypes) && (laneData.m_allowConnect || !requireConnect))
					{
						Singleton<NetManager>.instance.m_lanes.m_buffer[lane].GetClosestPosition(point, out var pos, out var offset);
						float distance = Vector3.SqrMagnitude(point - pos);
						if (laneData.m_finalDirection == NetInfo.Direction.Backward || laneData.m_finalDirection == NetInfo.Direction.AvoidForward)
						{
							if (distance < minDistanceB)
							{
								minDistanceB = distance;
								positionB = pos;
								laneIndexB = i;
								laneOffsetB = offset;
							}
						}
						else if (distance < minDistanceA)
						{
							minDistanceA = distance;
							positionA = pos;
							laneIndexA = i;
							laneOffsetA = offset;
						}
					}
					lane = Singleton<NetManager>.instance.m_lanes.m_buffer[lane].m_nextLane;
				}
				if (minDistanceB < minDistanceA)
				{
					Vector3 tempPosition = positionA;
					int tempIndex = laneIndexA;
					float tempOffset = laneOffsetA;
					positionA = positionB;
					laneIndexA = laneIndexB;
					laneOffsetA = laneOffsetB;
					positionB = tempPosition;
					laneIndexB = tempIndex;
					laneOffsetB = tempOffset;
				}
				// Nets that forbid lane crossing drop B for any request that includes cars.
				if (!info.m_canCrossLanes && (vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
				{
					positionB = point;
					laneIndexB = -1;
					laneOffsetB = 0f;
				}
			}
		}
		return laneIndexA != -1;
	}

	/// <summary>
	/// Keeps block as the nearest of this segment's four zone blocks. The caller seeds distanceSq
	/// and block, and the current best distance is passed to PointDistanceSq as its limit; ties
	/// keep the earlier block.
	/// </summary>
	public void GetClosestZoneBlock(Vector3 point, ref float distanceSq, ref ushort block)
	{
		if (m_blockStartLeft != 0)
		{
			float distance = Singleton<ZoneManager>.instance.m_blocks.m_buffer[m_blockStartLeft].PointDistanceSq(point, distanceSq);
			if (distance < distanceSq)
			{
				block = m_blockStartLeft;
				distanceSq = distance;
			}
		}
		if (m_blockStartRight != 0)
		{
			float distance2 = Singleton<ZoneManager>.instance.m_blocks.m_buffer[m_blockStartRight].PointDistanceSq(point, distanceSq);
			if (distance2 < distanceSq)
			{
				block = m_blockStartRight;
				distanceSq = distance2;
			}
		}
		if (m_blockEndLeft != 0)
		{
			float distance3 = Singleton<ZoneManager>.instance.m_blocks.m_buffer[m_blockEndLeft].PointDistanceSq(point, distanceSq);
			if (distance3 < distanceSq)
			{
				block = m_blockEndLeft;
				distanceSq = distance3;
			}
		}
		if (m_blockEndRight != 0)
		{
			float distance4 = Singleton<ZoneManager>.instance.m_blocks.m_buffer[m_blockEndRight].PointDistanceSq(point, distanceSq);
			if (distance4 < distanceSq)
			{
				block = m_blockEndRight;
				distanceSq = distance4;
			}
		}
	}

	/// <summary>
	/// Finds where the line through point along direction crosses the curve in XZ, preferring the
	/// crossing nearest point along that line, measured in units of direction's length. Without any
	/// crossing it returns the nearer end node's position. Refinement follows
	/// GetClosestPositionAndDirection but moves towards whichever neighbouring chord still crosses
	/// the line.
	/// </summary>
	public Vector3 GetClosestPosition(Vector3 point, Vector3 direction)
	{
		Bezier3 bezier = default(Bezier3);
		bezier.a = Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_position;
		bezier.d = Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_position;
		bool middle = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_flags & NetNode.Flags.Middle) != 0;
		bool middle2 = (Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_flags & NetNode.Flags.Middle) != 0;
		CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, middle, middle2, out bezier.b, out bezier.c);
		float minDistance = 1E+11f;
		float t = 0f;
		if ((point - bezier.d).sqrMagnitude < (point - bezier.a).sqrMagnitude)
		{
			t = 1f;
		}
		Vector2 a = point.XZ();
		Vector2 b = a + direction.XZ();
		Vector2 previous = bezier.a.XZ();
		for (int i = 1; i <= 16; i++)
		{
			Vector2 current = bezier.Position((float)i / 16f).XZ();
			float segmentT;
			float lineT;
			if (Line2.Intersect(previous, current, a, b, out segmentT, out lineT) && segmentT >= 0f && segmentT <= 1f && Mathf.Abs(lineT) < minDistance)
			{
				minDistance = Mathf.Abs(lineT);
				t = ((float)i - 1f + segmentT) / 16f;
			}
			previous = current;
		}
		float step = 0.03125f;
		for (int j = 0; j < 4; j++)
		{
			Vector2 xz = bezier.Position(Mathf.Max(0f, t - step)).XZ();
			Vector2 xz2 = bezier.Position(t).XZ();
			Vector2 xz3 = bezier.Position(Mathf.Min(1f, t + step)).XZ();
			float t1;
			float lineT1;
			bool hit = Line2.Intersect(xz, xz2, a, b, out t1, out lineT1);
			float t2;
			float lineT2;
			bool hit2 = Line2.Intersect(xz2, xz3, a, b, out t2, out lineT2);
			if (hit && t1 >= 0f && t1 <= 1f)
			{
				if (hit2 && t2 >= 0f && t2 <= 1f)
				{
					if (Mathf.Abs(lineT1) < Mathf.Abs(lineT2))
					{
						t = Mathf.Max(0f, t - step * (1f - t1));
					}
					else
					{
						t = Mathf.Min(1f, t + step * t2);
					}
				}
				else
				{
					t = Mathf.Max(0f, t - step * (1f - t1));
				}
			}
			else if (hit2 && t2 >= 0f && t2 <= 1f)
			{
				t = Mathf.Min(1f, t + step * t2);
			}
			step *= 0.5f;
		}
		return bezier.Position(t);
	}

	/// <summary>
	/// Uses the node positions and both stored directions.
	/// </summary>
	public bool IsStraight()
	{
		NetManager instance = Singleton<NetManager>.instance;
		Vector3 position = instance.m_nodes.m_buffer[m_startNode].m_position;
		Vector3 position2 = instance.m_nodes.m_buffer[m_endNode].m_position;
		return IsStraight(position, m_startDirection, position2, m_endDirection);
	}

	/// <summary>
	/// Straight means the directions are opposite (dot below -0.999) and the start direction
	/// follows the horizontal chord (dot above 0.999); only the start direction is checked against
	/// the chord.
	/// </summary>
	public static bool IsStraight(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir)
	{
		Vector3 direction = VectorUtils.NormalizeXZ(endPos - startPos);
		float dirDot = startDir.x * endDir.x + startDir.z * endDir.z;
		float lineDot = startDir.x * direction.x + startDir.z * direction.z;
		if (dirDot < -0.999f)
		{
			return lineDot > 0.999f;
		}
		return false;
	}

	public static bool IsStraight(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, out float distance)
	{
		// Same test, also returning the horizontal chord length.
		Vector3 direction = VectorUtils.NormalizeXZ(endPos - startPos, out distance);
		float dirDot = startDir.x * endDir.x + startDir.z * endDir.z;
		float lineDot = startDir.x * direction.x + startDir.z * direction.z;
		if (dirDot < -0.999f)
		{
			return lineDot > 0.999f;
		}
		return false;
	}

	/// <summary>
	/// Picks the two inner control points of a cubic Bezier. A straight segment gets 0.3 of the
	/// chord from each end, or 0.15 at a non-smooth end. Otherwise the two direction lines are
	/// intersected in XZ, each distance is clamped to between 0.1 of the chord and the chord, and
	/// each point uses the smaller of that distance and 0.3 of their sum.
	/// </summary>
	public static void CalculateMiddlePoints(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, bool smoothStart, bool smoothEnd, out Vector3 middlePos1, out Vector3 middlePos2)
	{
		if (IsStraight(startPos, startDir, endPos, endDir, out var distance))
		{
			middlePos1 = startPos + startDir * (distance * (smoothStart ? 0.3f : 0.15f));
			middlePos2 = endPos + endDir * (distance * (smoothEnd ? 0.3f : 0.15f));
		}
		else
		{
			float dot = startDir.x * endDir.x + startDir.z * endDir.z;
			// Worked case with unit directions: start (0,0) facing (1,0) and end (10,10) facing
			// (0,-1) meet at (10,0), so both distances are 10 (chord 14.14). The sum is 20,
			// min(10, 6) = 6, and the points are (6,0) and (10,4).
			if (dot >= -0.999f && Line2.Intersect(startPos.XZ(), (startPos + startDir).XZ(), endPos.XZ(), (endPos + endDir).XZ(), out var t, out var t2))
			{
				t = Mathf.Clamp(t, distance * 0.1f, distance);
				t2 = Mathf.Clamp(t2, distance * 0.1f, distance);
				distance = t + t2;
				middlePos1 = startPos + startDir * Mathf.Min(t, distance * 0.3f);
				middlePos2 = endPos + endDir * Mathf.Min(t2, distance * 0.3f);
			}
			else
			{
				middlePos1 = startPos + startDir * (distance * 0.3f);
				middlePos2 = endPos + endDir * (distance * 0.3f);
			}
		}
	}

	/// <summary>
	/// Same as the first overload, except curved segments use the given ratios instead of 0.3;
	/// straight segments still use 0.3 or 0.15.
	/// </summary>
	public static void CalculateMiddlePoints(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, bool smoothStart, bool smoothEnd, float startRatio, float endRatio, out Vector3 middlePos1, out Vector3 middlePos2)
	{
		if (IsStraight(startPos, startDir, endPos, endDir, out var distance))
		{
			middlePos1 = startPos + startDir * (distance * (smoothStart ? 0.3f : 0.15f));
			middlePos2 = endPos + endDir * (distance * (smoothEnd ? 0.3f : 0.15f));
		}
		else
		{
			float dot = startDir.x * endDir.x + startDir.z * endDir.z;
			if (dot >= -0.999f && Line2.Intersect(startPos.XZ(), (startPos + startDir).XZ(), endPos.XZ(), (endPos + endDir).XZ(), out var t, out var t2))
			{
				t = Mathf.Clamp(t, distance * 0.1f, distance);
				t2 = Mathf.Clamp(t2, distance * 0.1f, distance);
				distance = t + t2;
				middlePos1 = startPos + startDir * Mathf.Min(t, distance * startRatio);
				middlePos2 = endPos + endDir * Mathf.Min(t2, distance * endRatio);
			}
			else
			{
				middlePos1 = startPos + startDir * (distance * startRatio);
				middlePos2 = endPos + endDir * (distance * endRatio);
			}
		}
	}

	/// <summary>
	/// Same as the first overload, but returns the horizontal chord length; the sum of the two
	/// distances is kept in a separate local so the output stays the chord.
	/// </summary>
	public static void CalculateMiddlePoints(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, bool smoothStart, bool smoothEnd, out Vector3 middlePos1, out Vector3 middlePos2, out float distance)
	{
		if (IsStraight(startPos, startDir, endPos, endDir, out distance))
		{
			middlePos1 = startPos + startDir * (distance * (smoothStart ? 0.3f : 0.15f));
			middlePos2 = endPos + endDir * (distance * (smoothEnd ? 0.3f : 0.15f));
		}
		else
		{
			float dot = startDir.x * endDir.x + startDir.z * endDir.z;
			if (dot >= -0.999f && Line2.Intersect(startPos.XZ(), (startPos + startDir).XZ(), endPos.XZ(), (endPos + endDir).XZ(), out var t, out var t2))
			{
				t = Mathf.Clamp(t, distance * 0.1f, distance);
				t2 = Mathf.Clamp(t2, distance * 0.1f, distance);
				float total = t + t2;
				middlePos1 = startPos + startDir * Mathf.Min(t, total * 0.3f);
				middlePos2 = endPos + endDir * Mathf.Min(t2, total * 0.3f);
			}
			else
			{
				middlePos1 = startPos + startDir * (distance * 0.3f);
				middlePos2 = endPos + endDir * (distance * 0.3f);
			}
		}
	}

	/// <summary>
	/// Builds a matrix whose columns are the four control points of one edge relative to transform,
	/// and whose bottom row holds the running texture V at each control point. Lengths are measured
	/// along the midline between this edge and edge B, which is why sums of A and B points are
	/// halved. The ends start shifted by how far this edge's corner sits ahead of B's along the
	/// first leg.
	/// </summary>
	public static Matrix4x4 CalculateControlMatrix(Vector3 startPos, Vector3 middlePos1, Vector3 middlePos2, Vector3 endPos, Vector3 startPosB, Vector3 middlePosB1, Vector3 middlePosB2, Vector3 endPosB, Vector3 transform, float vScale)
	{
		Vector3 direction = middlePos1 - startPos;
		float startOffset = Vector3.Dot(startPos - startPosB, direction) / Mathf.Max(0.001f, direction.magnitude) * vScale * 0.5f;
		direction = middlePos2 - endPos;
		float endOffset = Vector3.Dot(endPos - endPosB, direction) / Mathf.Max(0.001f, direction.magnitude) * vScale * 0.5f;
		float length1 = Vector3.Distance(startPos + startPosB, middlePos1 + middlePosB1) * vScale * 0.5f;
		float length2 = Vector3.Distance(middlePos1 + middlePosB1, middlePos2 + middlePosB2) * vScale * 0.5f;
		float length3 = Vector3.Distance(middlePos2 + middlePosB2, endPos + endPosB) * vScale * 0.5f;
		float total = length1 + length2 + length3;
		// Rescales so the end V lands on a multiple of 0.25. With zero offsets, a total of 10.1
		// gives round(40.4) = 40, a factor of 10.1·40/(4·102.01) ≈ 0.990, and an end V of exactly
		// 10.
		float scale = (total - startOffset - endOffset) * Mathf.Round(total * 4f) / Mathf.Max(0.01f, total * total * 4f);
		length1 *= scale;
		length2 *= scale;
		length3 *= scale;
		Matrix4x4 result = default(Matrix4x4);
		// Multiplying these columns by cubic Bernstein weights gives the edge point, and the
		// bottom row gives its V; PopulateGroupData does exactly that.
		result.SetColumn(0, startPos - transform);
		result.SetColumn(1, middlePos1 - transform);
		result.SetColumn(2, middlePos2 - transform);
		result.SetColumn(3, endPos - transform);
		result.m30 = startOffset;
		result.m31 = startOffset + length1;
		result.m32 = startOffset + length1 + length2;
		result.m33 = startOffset + length1 + length2 + length3;
		return result;
	}

	/// <summary>
	/// Single-curve version, used for name labels. The V length is blended two thirds towards the
	/// straight chord and then rounded so the end V is round(4·total)/4. For example chord 90 and
	/// curve length 100 with vScale 1 give a blended total of about 93.33 and an end V of 373/4 =
	/// 93.25.
	/// </summary>
	public static Matrix4x4 CalculateControlMatrix(Vector3 startPos, Vector3 middlePos1, Vector3 middlePos2, Vector3 endPos, Vector3 transform, float vScale)
	{
		float distance = Vector3.Distance(startPos, endPos);
		float length1 = Vector3.Distance(startPos, middlePos1) * vScale;
		float length2 = Vector3.Distance(middlePos1, middlePos2) * vScale;
		float length3 = Vector3.Distance(middlePos2, endPos) * vScale;
		float total = length1 + length2 + length3;
		// A zero total skips the blend; the rounding below then gives zero lengths, because its
		// divisor is floored at 0.01.
		if (total != 0f)
		{
			float scale = (distance * vScale * 0.667f + total * 0.333f) / total;
			length1 *= scale;
			length2 *= scale;
			length3 *= scale;
			total *= scale;
		}
		float round = total * Mathf.Round(total * 4f) / Mathf.Max(0.01f, total * total * 4f);
		length1 *= round;
		length2 *= round;
		length3 *= round;
		Matrix4x4 result = default(Matrix4x4);
		result.SetColumn(0, startPos - transform);
		result.SetColumn(1, middlePos1 - transform);
		result.SetColumn(2, middlePos2 - transform);
		result.SetColumn(3, endPos - transform);
		result.m30 = 0f;
		result.m31 = length1;
		result.m32 = length1 + length2;
		result.m33 = length1 + length2 + length3;
		return result;
	}

	/// <summary>
	/// Chooses the neighbours at the start node among segments with the same connection service.
	/// Each candidate gets a score that falls steadily with the angle from this segment's start
	/// direction, continued past ±180 degrees, and the highest score in each rotation sense wins.
	/// </summary>
	public void UpdateStartSegments(ushort segmentID)
	{
		NetManager instance = Singleton<NetManager>.instance;
		NetInfo info = Info;
		if (info == null)
		{
			return;
		}
		ItemClass connectionClass = info.GetConnectionClass();
		// -4 is below any score (scores lie in -3..1), so the first candidate always wins.
		float leftDot = -4f;
		float rightDot = -4f;
		ushort leftSegment = 0;
		ushort rightSegment = 0;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = instance.m_nodes.m_buffer[m_startNode].GetSegment(i);
			if (segment == 0 || segment == segmentID)
			{
				continue;
			}
			NetInfo info2 = instance.m_segments.m_buffer[segment].Info;
			if (info2 == null)
			{
				continue;
			}
			ItemClass connectionClass2 = info2.GetConnectionClass();
			if (connectionClass.m_service != connectionClass2.m_service)
			{
				continue;
			}
			Vector3 direction = ((m_startNode == instance.m_segments.m_buffer[segment].m_startNode) ? instance.m_segments.m_buffer[segment].m_startDirection : instance.m_segments.m_buffer[segment].m_endDirection);
			float dot = m_startDirection.x * direction.x + m_startDirection.z * direction.z;
			// Sign of the cross product picks the side. With this direction (0,0,1), a candidate
			// (1,0,0) has cross -1 and scores 0 for left and -2 for right; (-1,0,0) scores the
			// reverse; a straight-opposite (0,0,-1) scores -1 for both. Ties keep the earlier
			// slot.
			if (direction.z * m_startDirection.x - direction.x * m_startDirection.z < 0f)
			{
				if (dot > leftDot)
				{
					leftDot = dot;
					leftSegment = segment;
				}
				dot = -2f - dot;
				if (dot > rightDot)
				{
					rightDot = dot;
					rightSegment = segment;
				}
			}
			else
			{
				if (dot > rightDot)
				{
					rightDot = dot;
					rightSegment = segment;
				}
				dot = -2f - dot;
				if (dot > leftDot)
				{
					leftDot = dot;
					leftSegment = segment;
				}
			}
		}
		m_startLeftSegment = leftSegment;
		m_startRightSegment = rightSegment;
	}

	/// <summary>
	/// Mirror of UpdateStartSegments at the end node, using the end direction.
	/// </summary>
	public void UpdateEndSegments(ushort segmentID)
	{
		NetManager instance = Singleton<NetManager>.instance;
		NetInfo info = Info;
		if (info == null)
		{
			return;
		}
		ItemClass connectionClass = info.GetConnectionClass();
		float leftDot = -4f;
		float rightDot = -4f;
		ushort leftSegment = 0;
		ushort rightSegment = 0;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = instance.m_nodes.m_buffer[m_endNode].GetSegment(i);
			if (segment == 0 || segment == segmentID)
			{
				continue;
			}
			NetInfo info2 = instance.m_segments.m_buffer[segment].Info;
			if (info2 == null)
			{
				continue;
			}
			ItemClass connectionClass2 = info2.GetConnectionClass();
			if (connectionClass.m_service != connectionClass2.m_service)
			{
				continue;
			}
			Vector3 direction = ((m_endNode == instance.m_segments.m_buffer[segment].m_startNode) ? instance.m_segments.m_buffer[segment].m_startDirection : instance.m_segments.m_buffer[segment].m_endDirection);
			float dot = m_endDirection.x * direction.x + m_endDirection.z * direction.z;
			if (direction.z * m_endDirection.x - direction.x * m_endDirection.z < 0f)
			{
				if (dot > leftDot)
				{
					leftDot = dot;
					leftSegment = segment;
				}
				dot = -2f - dot;
				if (dot > rightDot)
				{
					rightDot = dot;
					rightSegment = segment;
				}
			}
			else
			{
				if (dot > rightDot)
				{
					rightDot = dot;
					rightSegment = segment;
				}
				dot = -2f - dot;
				if (dot > leftDot)
				{
					leftDot = dot;
					leftSegment = segment;
				}
			}
		}
		m_endLeftSegment = leftSegment;
		m_endRightSegment = rightSegment;
	}

	/// <summary>
	/// A node that is neither end yields 0 for both.
	/// </summary>
	public void GetLeftAndRightSegments(ushort nodeID, out ushort leftSegment, out ushort rightSegment)
	{
		if (nodeID == m_startNode)
		{
			leftSegment = m_startLeftSegment;
			rightSegment = m_startRightSegment;
		}
		else if (nodeID == m_endNode)
		{
			leftSegment = m_endLeftSegment;
			rightSegment = m_endRightSegment;
		}
		else
		{
			leftSegment = 0;
			rightSegment = 0;
		}
	}

	public ushort GetLeftSegment(ushort nodeID)
	{
		if (nodeID == m_startNode)
		{
			return m_startLeftSegment;
		}
		if (nodeID == m_endNode)
		{
			return m_endLeftSegment;
		}
		return 0;
	}

	public ushort GetRightSegment(ushort nodeID)
	{
		if (nodeID == m_startNode)
		{
			return m_startRightSegment;
		}
		if (nodeID == m_endNode)
		{
			return m_endRightSegment;
		}
		return 0;
	}

	/// <summary>
	/// Finds, among matching non-elevated lanes (only centre-platform ones when centerOnly), the
	/// nearest lane on each side of lane refIndex, at least 0.1 away. With no valid refIndex it
	/// takes the two outermost lanes instead. The result is then oriented for nodeID.
	/// </summary>
	public void GetLeftAndRightLanes(ushort nodeID, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, int refIndex, bool centerOnly, out int leftIndex, out int rightIndex, out uint leftLane, out uint rightLane)
	{
		NetManager instance = Singleton<NetManager>.instance;
		NetInfo info = Info;
		int laneCount = info.m_lanes.Length;
		uint lane = m_lanes;
		leftIndex = -1;
		rightIndex = -1;
		leftLane = 0u;
		rightLane = 0u;
		if (refIndex >= 0 && refIndex < laneCount)
		{
			float position = info.m_lanes[refIndex].m_position;
			float leftDistance = 100000f;
			float rightDistance = 100000f;
			for (int i = 0; i < laneCount && lane != 0; i++)
			{
				NetInfo.Lane laneData = info.m_lanes[i];
				if (i != refIndex && laneData.CheckType(laneTypes, vehicleTypes, vehicleCategories) && (laneData.m_centerPlatform || !centerOnly) && !laneData.m_elevated)
				{
					// Lanes at -6, -2, 2 and 6 with the reference at 2 give left -2 and right 6,
					// both 4 away.
					float distance = position - laneData.m_position;
					if (distance > 0.1f && distance < leftDistance)
					{
						leftIndex = i;
						leftLane = lane;
						leftDistance = distance;
					}
					float distance2 = laneData.m_position - position;
					if (distance2 > 0.1f && distance2 < rightDistance)
					{
						rightIndex = i;
						rightLane = lane;
						rightDistance = distance2;
					}
				}
				lane = instance.m_lanes.m_buffer[lane].m_nextLane;
			}
		}
		else
		{
			float leftMost = -100000f;
			float rightMost = -100000f;
			for (int j = 0; j < laneCount && lane != 0; j++)
			{
				NetInfo.Lane laneData2 = info.m_lanes[j];
				if (j != refIndex && laneData2.CheckType(laneTypes, vehicleTypes, vehicleCategories) && (laneData2.m_centerPlatform || !centerOnly) && !laneData2.m_elevated)
				{
					// Outermost search: left keeps the smallest position, right the largest;
					// -100000 starts below any real value.
					float left = 0f - laneData2.m_position;
					if (left > leftMost)
					{
						leftIndex = j;
						leftLane = lane;
						leftMost = left;
					}
					float right = laneData2.m_position;
					if (right > rightMost)
					{
						rightIndex = j;
						rightLane = lane;
						rightMost = right;
					}
				}
				lane = instance.m_lanes.m_buffer[lane].m_nextLane;
			}
		}
		// Sides are swapped when nodeID is the start node on a non-inverted segment, or the end
		// node on an inverted one.
		if ((nodeID == m_startNode) != ((m_flags & Flags.Invert) != 0))
		{
			int tempIndex = leftIndex;
			leftIndex = rightIndex;
			rightIndex = tempIndex;
			uint tempLane = leftLane;
			leftLane = rightLane;
			rightLane = tempLane;
		}
	}

	/// <summary>
	/// Any node other than the start, including one not on this segment, gets the end direction.
	/// </summary>
	public Vector3 GetDirection(ushort nodeID)
	{
		if (m_startNode == nodeID)
		{
			return m_startDirection;
		}
		return m_endDirection;
	}

	/// <summary>
	/// Any node other than the start, including one not on this segment, gets the start node back.
	/// </summary>
	public ushort GetOtherNode(ushort nodeID)
	{
		if (m_startNode == nodeID)
		{
			return m_endNode;
		}
		return m_startNode;
	}

	/// <summary>
	/// The start node wins when both nodes are shared; 0 means no shared node.
	/// </summary>
	public ushort GetSharedNode(ushort otherSegmentID)
	{
		NetManager instance = Singleton<NetManager>.instance;
		ushort startNode = instance.m_segments.m_buffer[otherSegmentID].m_startNode;
		ushort endNode = instance.m_segments.m_buffer[otherSegmentID].m_endNode;
		if (m_startNode == startNode || m_startNode == endNode)
		{
			return m_startNode;
		}
		if (m_endNode == startNode || m_endNode == endNode)
		{
			return m_endNode;
		}
		return 0;
	}

	/// <summary>
	/// Computes the corner for one end and side using only nodes and neighbours in the buffers: the
	/// requested end's node becomes the start of the static overload, and no extra segments are
	/// passed.
	/// </summary>
	public void CalculateCorner(ushort segmentID, bool heightOffset, bool start, bool leftSide, out Vector3 cornerPos, out Vector3 cornerDirection, out bool smooth)
	{
		NetInfo info = Info;
		NetManager instance = Singleton<NetManager>.instance;
		ushort startNode = (start ? m_startNode : m_endNode);
		ushort endNode = (start ? m_endNode : m_startNode);
		Vector3 position = instance.m_nodes.m_buffer[startNode].m_position;
		Vector3 position2 = instance.m_nodes.m_buffer[endNode].m_position;
		Vector3 startDir = (start ? m_startDirection : m_endDirection);
		Vector3 endDir = (start ? m_endDirection : m_startDirection);
		CalculateCorner(info, position, position2, startDir, endDir, null, Vector3.zero, Vector3.zero, Vector3.zero, null, Vector3.zero, Vector3.zero, Vector3.zero, segmentID, startNode, heightOffset, leftSide, out cornerPos, out cornerDirection, out smooth);
	}

	/// <summary>
	/// Finds where one edge of a segment stops at startNodeID: the corner point, the edge direction
	/// there, and whether the end is smooth (Middle node). A corner first sits at half the width
	/// beside the node. At clipped junctions, bends and Outside nodes it then slides along its edge
	/// curve past every crossing neighbour edge plus a minimum offset. Up to two extra segments can
	/// be supplied by value; startNodeID 0 means treating the end as a bare End with no neighbours.
	/// </summary>
	public static void CalculateCorner(NetInfo info, Vector3 startPos, Vector3 endPos, Vector3 startDir, Vector3 endDir, NetInfo extraInfo1, Vector3 extraEndPos1, Vector3 extraStartDir1, Vector3 extraEndDir1, NetInfo extraInfo2, Vector3 extraEndPos2, Vector3 extraStartDir2, Vector3 extraEndDir2, ushort ignoreSegmentID, ushort startNodeID, bool heightOffset, bool leftSide, out Vector3 cornerPos, out Vector3 cornerDirection, out bool smooth)
	{
		NetManager instance = Singleton<NetManager>.instance;
		Bezier3 bezier = default(Bezier3);
		Bezier3 bezier2 = default(Bezier3);
		NetNode.Flags flags = NetNode.Flags.End;
		ushort building = 0;
		if (startNodeID != 0)
		{
			flags = instance.m_nodes.m_buffer[startNodeID].m_flags;
			building = instance.m_nodes.m_buffer[startNodeID].m_building;
		}
		cornerDirection = startDir;
		// The sign selects the side: positive for leftSide, negative otherwise.
		float halfWidth = (leftSide ? info.m_halfWidth : (0f - info.m_halfWidth));
		smooth = (flags & NetNode.Flags.Middle) != 0;
		if (extraInfo1 != null)
		{
			// An End node with one compatible extra segment is treated as Middle when they
			// continue straight (dot below -0.999) and as Bend otherwise. These two masks drop End
			// before adding the new flag. Any other extra setup makes it a Junction, and that mask
			// drops Middle and Bend.
			if ((flags & NetNode.Flags.End) != 0 && info.IsCombatible(extraInfo1) && extraInfo2 == null)
			{
				if (startDir.x * extraStartDir1.x + startDir.z * extraStartDir1.z < -0.999f)
				{
					flags = (flags & (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights)) | NetNode.Flags.Middle;
				}
				else
				{
					flags = (flags & (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights)) | NetNode.Flags.Bend;
				}
			}
			else
			{
				flags = (flags & (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights)) | NetNode.Flags.Junction;
			}
		}
		// At a Middle node the direction becomes the normalized difference of this and the first
		// other direction. The other segment computes the negation, so both meet with a shared
		// tangent. For example (1,0,0) and (-0.8,0,0.6) give (1.8,0,-0.6) normalized.
		if ((flags & NetNode.Flags.Middle) != 0)
		{
			int first = ((extraInfo1 != null) ? (-1) : 0);
			int last = ((startNodeID != 0) ? 8 : 0);
			for (int i = first; i < last; i++)
			{
				Vector3 otherDir;
				if (i == -1)
				{
					otherDir = extraStartDir1;
				}
				else
				{
					ushort segment = instance.m_nodes.m_buffer[startNodeID].GetSegment(i);
					if (segment == 0 || segment == ignoreSegmentID)
					{
						continue;
					}
					ushort startNode = instance.m_segments.m_buffer[segment].m_startNode;
					otherDir = ((startNodeID != startNode) ? instance.m_segments.m_buffer[segment].m_endDirection : instance.m_segments.m_buffer[segment].m_startDirection);
				}
				cornerDirection = VectorUtils.NormalizeXZ(cornerDirection - otherDir);
				break;
			}
		}
		// Horizontal unit vector across the edge direction.
		Vector3 side = Vector3.Cross(cornerDirection, Vector3.up).normalized;
		if (info.m_twistSegmentEnds)
		{
			// Twisted ends next to a building align their cross axis with the building's angle,
			// flipped to keep the same sense as before.
			if (building != 0)
			{
				float angle = Singleton<BuildingManager>.instance.m_buildings.m_buffer[building].m_angle;
				Vector3 buildingSide = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
				side = ((!(Vector3.Dot(side, buildingSide) >= 0f)) ? (-buildingSide) : buildingSide);
			}
			else if ((flags & NetNode.Flags.Junction) != 0 && startNodeID != 0)
			{
				Vector3 untouchableSide = Vector3.zero;
				int untouchableCount = 0;
				for (int j = 0; j < 8; j++)
				{
					ushort segment2 = instance.m_nodes.m_buffer[startNodeID].GetSegment(j);
					if (segment2 == 0 || segment2 == ignoreSegmentID || (instance.m_segments.m_buffer[segment2].m_flags & Flags.Untouchable) == Flags.None)
					{
						continue;
					}
					Vector3 segmentDir = ((instance.m_segments.m_buffer[segment2].m_startNode != startNodeID) ? instance.m_segments.m_buffer[segment2].m_endDirection : instance.m_segments.m_buffer[segment2].m_startDirection);
					untouchableSide = new Vector3(segmentDir.z, 0f, 0f - segmentDir.x);
					untouchableCount++;
				}
				// At a junction with exactly one untouchable neighbour, the cross axis follows
				// that neighbour's perpendicular instead; two or more leave it unchanged.
				if (untouchableCount == 1)
				{
					side = ((!(Vector3.Dot(side, untouchableSide) >= 0f)) ? (-untouchableSide) : untouchableSide);
				}
			}
		}
		// Unclipped result: the node position offset by half the width on the requested side.
		bezier.a = startPos + side * halfWidth;
		bezier2.a = startPos - side * halfWidth;
		cornerPos = bezier.a;
		// Builds both edge curves to the far end. The far direction points back, so its cross
		// vector flips and the signs are reversed to stay on the same physical edges. leftCurve is
		// the requested side's edge and rightCurve the opposite edge, whichever leftSide is.
		if (((flags & NetNode.Flags.Junction) != 0 && info.m_clipSegmentEnds) || (flags & (NetNode.Flags.Bend | NetNode.Flags.Outside)) != 0)
		{
			side = Vector3.Cross(endDir, Vector3.up).normalized;
			bezier.d = endPos - side * halfWidth;
			bezier2.d = endPos + side * halfWidth;
			CalculateMiddlePoints(bezier.a, cornerDirection, bezier.d, endDir, smoothStart: false, smoothEnd: false, out bezier.b, out bezier.c);
			CalculateMiddlePoints(bezier2.a, cornerDirection, bezier2.d, endDir, smoothStart: false, smoothEnd: false, out bezier2.b, out bezier2.c);
			Bezier2 leftCurve = Bezier2.XZ(bezier);
			Bezier2 rightCurve = Bezier2.XZ(bezier2);
			float leftT = -1f;
			float rightT = -1f;
			bool sideFound = false;
			// Extra segments are visited as indices -2 and -1 before the eight node slots.
			int first2 = ((extraInfo1 != null) ? ((extraInfo2 != null) ? (-2) : (-1)) : 0);
			int last2 = ((startNodeID != 0) ? 8 : 0);
			// First pass: count the neighbours that take part, and grow maxHalfWidth from half of
			// this width to half of the widest neighbour.
			float maxHalfWidth = info.m_halfWidth * 0.5f;
			int count = 0;
			for (int k = first2; k < last2; k++)
			{
				NetInfo otherInfo;
				Vector3 otherEndPos;
				Vector3 otherEndDir;
				Vector3 otherStartDir;
				if (k == -2)
				{
					otherInfo = extraInfo2;
					otherEndPos = extraEndPos2;
					otherStartDir = extraStartDir2;
					otherEndDir = extraEndDir2;
					// An extra segment with the same far end and direction as this segment is
					// treated as this segment itself and skipped.
					if (otherEndPos == endPos && otherEndDir == endDir)
					{
						continue;
					}
				}
				else if (k == -1)
				{
					otherInfo = extraInfo1;
					otherEndPos = extraEndPos1;
					otherStartDir = extraStartDir1;
					otherEndDir = extraEndDir1;
					if (otherEndPos == endPos && otherEndDir == endDir)
					{
						continue;
					}
				}
				else
				{
					ushort segment3 = instance.m_nodes.m_buffer[startNodeID].GetSegment(k);
					if (segment3 == 0 || segment3 == ignoreSegmentID)
					{
						continue;
					}
					otherInfo = instance.m_segments.m_buffer[segment3].Info;
					otherStartDir = instance.m_segments.m_buffer[segment3].GetDirection(startNodeID);
				}
				if (otherInfo == null)
				{
					continue;
				}
				// Only nets that agree on clipping cut each other's ends.
				if (info.m_clipSegmentEnds != otherInfo.m_clipSegmentEnds)
				{
					continue;
				}
				// A higher-snapping neighbour takes part only if it shares a vehicle type and
				// leads straight on enough. Both cosines at 0.5 give a limit of 0.01 - 0.5 =
				// -0.49, so its direction must have a dot below -0.49 with this one.
				if (otherInfo.m_netAI.GetSnapElevation() > info.m_netAI.GetSnapElevation())
				{
					float maxTurn = 0.01f - Mathf.Min(info.m_maxTurnAngleCos, otherInfo.m_maxTurnAngleCos);
					float turn = otherStartDir.x * startDir.x + otherStartDir.z * startDir.z;
					if ((info.m_vehicleTypes & otherInfo.m_vehicleTypes) == 0 || turn >= maxTurn)
					{
						continue;
					}
				}
				maxHalfWidth = Mathf.Max(maxHalfWidth, otherInfo.m_halfWidth * 0.5f);
				count++;
			}
			// Second pass, run when a neighbour took part or the node is Outside; the eligibility
			// checks repeat the first pass exactly.
			if (count >= 1 || (flags & NetNode.Flags.Outside) != 0)
			{
				for (int l = first2; l < last2; l++)
				{
					NetInfo otherInfo2;
					Vector3 otherEndPos2;
					Vector3 otherStartDir2;
					Vector3 otherEndDir2;
					if (l == -2)
					{
						otherInfo2 = extraInfo2;
						otherEndPos2 = extraEndPos2;
						otherStartDir2 = extraStartDir2;
						otherEndDir2 = extraEndDir2;
						if (otherEndPos2 == endPos && otherEndDir2 == endDir)
						{
							continue;
						}
					}
					else if (l == -1)
					{
						otherInfo2 = extraInfo1;
						otherEndPos2 = extraEndPos1;
						otherStartDir2 = extraStartDir1;
						otherEndDir2 = extraEndDir1;
						if (otherEndPos2 == endPos && otherEndDir2 == endDir)
						{
							continue;
						}
					}
					else
					{
						ushort segment4 = instance.m_nodes.m_buffer[startNodeID].GetSegment(l);
						if (segment4 == 0 || segment4 == ignoreSegmentID)
						{
							continue;
						}
						ushort otherStartNode = instance.m_segments.m_buffer[segment4].m_startNode;
						ushort otherEndNode = instance.m_segments.m_buffer[segment4].m_endNode;
						otherStartDir2 = instance.m_segments.m_buffer[segment4].m_startDirection;
						otherEndDir2 = instance.m_segments.m_buffer[segment4].m_endDirection;
						// Segments whose start is elsewhere are flipped, so otherStartDir2 lies at
						// this node and otherEndNode is the far node.
						if (startNodeID != otherStartNode)
						{
							ushort tempNode = otherStartNode;
							otherStartNode = otherEndNode;
							otherEndNode = tempNode;
							Vector3 tempDir = otherStartDir2;
							otherStartDir2 = otherEndDir2;
							otherEndDir2 = tempDir;
						}
						otherInfo2 = instance.m_segments.m_buffer[segment4].Info;
						otherEndPos2 = instance.m_nodes.m_buffer[otherEndNode].m_position;
					}
					if (otherInfo2 == null)
					{
						continue;
					}
					if (info.m_clipSegmentEnds != otherInfo2.m_clipSegmentEnds)
					{
						continue;
					}
					if (otherInfo2.m_netAI.GetSnapElevation() > info.m_netAI.GetSnapElevation())
					{
						float maxTurn2 = 0.01f - Mathf.Min(info.m_maxTurnAngleCos, otherInfo2.m_maxTurnAngleCos);
						float turn2 = otherStartDir2.x * startDir.x + otherStartDir2.z * startDir.z;
						if ((info.m_vehicleTypes & otherInfo2.m_vehicleTypes) == 0 || turn2 >= maxTurn2)
						{
							continue;
						}
					}
					// Neighbours on the corner's side: their near edge, at least maxHalfWidth out,
					// is intersected with this segment's edge on that side, and the furthest hit
					// wins. Fallbacks are a 16-unit backwards ray from the neighbour's edge start
					// and, failing that, the far-end cross line extended by 1%, which pushes the
					// cut to 1.
					if (otherStartDir2.z * cornerDirection.x - otherStartDir2.x * cornerDirection.z > 0f == leftSide)
					{
						Bezier3 otherBezier = default(Bezier3);
						float otherHalfWidth = Mathf.Max(maxHalfWidth, otherInfo2.m_halfWidth);
						if (!leftSide)
						{
							otherHalfWidth = 0f - otherHalfWidth;
						}
						side = Vector3.Cross(otherStartDir2, Vector3.up).normalized;
						otherBezier.a = startPos - side * otherHalfWidth;
						side = Vector3.Cross(otherEndDir2, Vector3.up).normalized;
						otherBezier.d = otherEndPos2 + side * otherHalfWidth;
						CalculateMiddlePoints(otherBezier.a, otherStartDir2, otherBezier.d, otherEndDir2, smoothStart: false, smoothEnd: false, out otherBezier.b, out otherBezier.c);
						Bezier2 other = Bezier2.XZ(otherBezier);
						float leftHit;
						if (leftCurve.Intersect(other, out leftHit, out _, 6))
						{
							leftT = Mathf.Max(leftT, leftHit);
						}
						else if (leftCurve.Intersect(other.a, other.a - VectorUtils.XZ(otherStartDir2) * 16f, out leftHit, out _, 6))
						{
							leftT = Mathf.Max(leftT, leftHit);
						}
						else if (other.Intersect(leftCurve.d + (leftCurve.d - rightCurve.d) * 0.01f, rightCurve.d, out leftHit, out _, 6))
						{
							leftT = Mathf.Max(leftT, 1f);
						}
						float cornerDot = cornerDirection.x * otherStartDir2.x + cornerDirection.z * otherStartDir2.z;
						// A same-side neighbour that is not nearly opposite (dot at least -0.75)
						// marks sideFound, which stops the opposite edge's cut from being copied
						// below.
						if (cornerDot >= -0.75f)
						{
							sideFound = true;
						}
						continue;
					}
					Bezier3 otherBezier2 = default(Bezier3);
					float cornerDot2 = cornerDirection.x * otherStartDir2.x + cornerDirection.z * otherStartDir2.z;
					// Opposite-side neighbours pointing forward have the forward part of their
					// direction reflected backwards before their edge is built.
					if (cornerDot2 >= 0f)
					{
						otherStartDir2.x -= cornerDirection.x * cornerDot2 * 2f;
						otherStartDir2.z -= cornerDirection.z * cornerDot2 * 2f;
					}
					float otherHalfWidth2 = Mathf.Max(maxHalfWidth, otherInfo2.m_halfWidth);
					if (!leftSide)
					{
						otherHalfWidth2 = 0f - otherHalfWidth2;
					}
					side = Vector3.Cross(otherStartDir2, Vector3.up).normalized;
					otherBezier2.a = startPos + side * otherHalfWidth2;
					side = Vector3.Cross(otherEndDir2, Vector3.up).normalized;
					otherBezier2.d = otherEndPos2 - side * otherHalfWidth2;
					CalculateMiddlePoints(otherBezier2.a, otherStartDir2, otherBezier2.d, otherEndDir2, smoothStart: false, smoothEnd: false, out otherBezier2.b, out otherBezier2.c);
					Bezier2 other2 = Bezier2.XZ(otherBezier2);
					float rightHit;
					if (rightCurve.Intersect(other2, out rightHit, out _, 6))
					{
						rightT = Mathf.Max(rightT, rightHit);
					}
					else if (rightCurve.Intersect(other2.a, other2.a - VectorUtils.XZ(otherStartDir2) * 16f, out rightHit, out _, 6))
					{
						rightT = Mathf.Max(rightT, rightHit);
					}
					else if (other2.Intersect(leftCurve.d, rightCurve.d + (rightCurve.d - leftCurve.d) * 0.01f, out rightHit, out _, 6))
					{
						rightT = Mathf.Max(rightT, 1f);
					}
				}
				// At junctions and bends, with no qualifying same-side neighbour, the corner takes
				// the further of the two edge cuts.
				if ((flags & NetNode.Flags.Junction) != 0)
				{
					if (!sideFound)
					{
						leftT = Mathf.Max(leftT, rightT);
					}
				}
				else if ((flags & NetNode.Flags.Bend) != 0 && !sideFound)
				{
					leftT = Mathf.Max(leftT, rightT);
				}
				if ((flags & NetNode.Flags.Outside) != NetNode.Flags.None)
				{
					// Outside nodes also cut the edge where it crosses a square border at ±8640
					// and skip the minimum offset; the result is clamped to 0..1.
					float border = 8640f;
					Vector2 corner1 = new Vector2(0f - border, 0f - border);
					Vector2 corner2 = new Vector2(0f - border, border);
					Vector2 corner3 = new Vector2(border, border);
					Vector2 corner4 = new Vector2(border, 0f - border);
					float borderHit;
					if (leftCurve.Intersect(corner1, corner2, out borderHit, out _, 6))
					{
						leftT = Mathf.Max(leftT, borderHit);
					}
					if (leftCurve.Intersect(corner2, corner3, out borderHit, out _, 6))
					{
						leftT = Mathf.Max(leftT, borderHit);
					}
					if (leftCurve.Intersect(corner3, corner4, out borderHit, out _, 6))
					{
						leftT = Mathf.Max(leftT, borderHit);
					}
					if (leftCurve.Intersect(corner4, corner1, out borderHit, out _, 6))
					{
						leftT = Mathf.Max(leftT, borderHit);
					}
					leftT = Mathf.Clamp01(leftT);
				}
				else
				{
					if (leftT < 0f)
					{
						// No crossing found: start 8 units along the edge when halfWidth is at
						// least 4, otherwise at 0.
						leftT = ((!(info.m_halfWidth < 4f)) ? leftCurve.Travel(0f, 8f) : 0f);
					}
					float minCornerOffset = info.m_netAI.GetMinCornerOffset(ignoreSegmentID, ref instance.m_segments.m_buffer[ignoreSegmentID], startNodeID, ref instance.m_nodes.m_buffer[startNodeID]);
					if ((flags & (NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward)) != 0)
					{
						minCornerOffset = Mathf.Max(minCornerOffset, 8f);
					}
					leftT = Mathf.Clamp01(leftT);
					float travelled = VectorUtils.LengthXZ(bezier.Position(leftT) - bezier.a);
					// Moves on until the distance from the uncut corner reaches the AI's minimum
					// offset, always at least 2 more units: 5 travelled against an offset of 8
					// moves 3 more, 9 travelled moves 2.
					leftT = leftCurve.Travel(leftT, Mathf.Max(minCornerOffset - travelled, 2f));
					// Straight ends repeat the cut on the opposite edge and take the larger
					// parameter, so both edges stop level.
					if (info.m_straightSegmentEnds)
					{
						if (rightT < 0f)
						{
							rightT = ((!(info.m_halfWidth < 4f)) ? rightCurve.Travel(0f, 8f) : 0f);
						}
						rightT = Mathf.Clamp01(rightT);
						travelled = VectorUtils.LengthXZ(bezier2.Position(rightT) - bezier2.a);
						rightT = rightCurve.Travel(rightT, Mathf.Max(info.m_netAI.GetMinCornerOffset(ignoreSegmentID, ref instance.m_segments.m_buffer[ignoreSegmentID], startNodeID, ref instance.m_nodes.m_buffer[startNodeID]) - travelled, 2f));
						leftT = Mathf.Max(leftT, rightT);
					}
				}
				// The new direction is the edge tangent at the cut, flattened and normalized. It
				// keeps the previous slope unless junctions are flat, and the corner keeps the
				// node's height.
				float directionY = cornerDirection.y;
				cornerDirection = bezier.Tangent(leftT);
				cornerDirection.y = 0f;
				cornerDirection.Normalize();
				if (!info.m_flatJunctions)
				{
					cornerDirection.y = directionY;
				}
				cornerPos = bezier.Position(leftT);
				cornerPos.y = startPos.y;
			}
		}
		else if ((flags & NetNode.Flags.Junction) != 0 && info.m_netAI.GetMinCornerOffset(ignoreSegmentID, ref instance.m_segments.m_buffer[ignoreSegmentID], startNodeID, ref instance.m_nodes.m_buffer[startNodeID]) >= 0.01f)
		{
			side = Vector3.Cross(endDir, Vector3.up).normalized;
			bezier.d = endPos - side * halfWidth;
			bezier2.d = endPos + side * halfWidth;
			CalculateMiddlePoints(bezier.a, cornerDirection, bezier.d, endDir, smoothStart: false, smoothEnd: false, out bezier.b, out bezier.c);
			CalculateMiddlePoints(bezier2.a, cornerDirection, bezier2.d, endDir, smoothStart: false, smoothEnd: false, out bezier2.b, out bezier2.c);
			Bezier2 leftCurve = Bezier2.XZ(bezier);
			Bezier2 rightCurve = Bezier2.XZ(bezier2);
			float leftT;
			if (info.m_halfWidth < 4f)
			{
				leftT = 0f;
			}
			else
			{
				leftT = leftCurve.Travel(0f, 8f);
			}
			leftT = Mathf.Clamp01(leftT);
			float travelled = VectorUtils.LengthXZ(bezier.Position(leftT) - bezier.a);
			leftT = leftCurve.Travel(leftT, Mathf.Max(info.m_netAI.GetMinCornerOffset(ignoreSegmentID, ref instance.m_segments.m_buffer[ignoreSegmentID], startNodeID, ref instance.m_nodes.m_buffer[startNodeID]) - travelled, 2f));
			if (info.m_straightSegmentEnds)
			{
				float rightT;
				if (info.m_halfWidth < 4f)
				{
					rightT = 0f;
				}
				else
				{
					rightT = rightCurve.Travel(0f, 8f);
				}
				rightT = Mathf.Clamp01(rightT);
				travelled = VectorUtils.LengthXZ(bezier2.Position(rightT) - bezier2.a);
				rightT = rightCurve.Travel(rightT, Mathf.Max(info.m_netAI.GetMinCornerOffset(ignoreSegmentID, ref instance.m_segments.m_buffer[ignoreSegmentID], startNodeID, ref instance.m_nodes.m_buffer[startNodeID]) - travelled, 2f));
				leftT = Mathf.Max(leftT, rightT);
			}
			float directionY = cornerDirection.y;
			cornerDirection = bezier.Tangent(leftT);
			cornerDirection.y = 0f;
			cornerDirection.Normalize();
			if (!info.m_flatJunctions)
			{
				cornerDirection.y = directionY;
			}
			cornerPos = bezier.Position(leftT);
			cornerPos.y = startPos.y;
		}
		// The node's byte height offset raises the corner by 1/64 per step: 32 gives 0.5.
		if (heightOffset && startNodeID != 0)
		{
			cornerPos.y += (float)(int)instance.m_nodes.m_buffer[startNodeID].m_heightOffset * 0.015625f;
		}
	}

	/// <summary>
	/// Counts the vertices, triangle indices and objects this segment adds to a render group on one
	/// layer, and which vertex arrays it needs. PopulateGroupData must follow exactly the same
	/// conditions, because it writes into arrays sized from these counts. It returns whether
	/// anything was added.
	/// </summary>
	public bool CalculateGroupData(ushort segmentID, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		bool result = false;
		bool laneResult = false;
		NetInfo info = Info;
		if (m_problems.IsNotNone && layer == Singleton<NotificationManager>.instance.m_notificationLayer && Notification.CalculateGroupData(ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays))
		{
			result = true;
		}
		// One-way nets (forward lanes or backward lanes, not both) add a direction arrow on the
		// arrow layer.
		if (info.m_hasForwardVehicleLanes != info.m_hasBackwardVehicleLanes && layer == Singleton<NetManager>.instance.m_arrowLayer && CalculateArrowGroupData(ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays))
		{
			result = true;
		}
		if (info.m_lanes != null)
		{
			NetManager instance = Singleton<NetManager>.instance;
			NetNode.FlagsLong startFlags;
			NetNode.FlagsLong endFlags;
			bool invert;
			// Node flags follow the same Invert swap as rendering, so lanes see matching start and
			// end states.
			if ((m_flags & Flags.Invert) != 0)
			{
				invert = true;
				NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
				endNodeInfo.m_netAI.GetNodeFlags(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out startFlags);
				NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
				startNodeInfo.m_netAI.GetNodeFlags(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out endFlags);
			}
			else
			{
				invert = false;
				NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
				startNodeInfo.m_netAI.GetNodeFlags(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out startFlags);
				NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
				endNodeInfo.m_netAI.GetNodeFlags(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out endFlags);
			}
			bool collapsed = (m_flags & Flags.Collapsed) != Flags.None;
			uint lane = m_lanes;
			for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
			{
				if (instance.m_lanes.m_buffer[lane].CalculateGroupData(segmentID, lane, info.m_lanes[i], collapsed, startFlags, endFlags, invert, layer, ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays, ref laneResult))
				{
					result = true;
				}
				lane = instance.m_lanes.m_buffer[lane].m_nextLane;
			}
		}
		if ((info.m_netLayers & (1 << layer)) != 0)
		{
			bool hasSegments = info.m_segments != null && info.m_segments.Length != 0;
			// Segment meshes count only on a net layer of this prefab, and only when meshes exist
			// or a lane reported geometry; each mesh counted must pass the same layer, flag and
			// LOD test as in PopulateGroupData.
			if (hasSegments || laneResult)
			{
				result = true;
				if (hasSegments)
				{
					for (int j = 0; j < info.m_segments.Length; j++)
					{
						NetInfo.Segment segment = info.m_segments[j];
						if (segment.m_layer == layer && segment.CheckFlags(m_flags, out var _) && segment.m_combinedLod != null)
						{
							CalculateGroupData(segment, ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays);
						}
					}
				}
			}
		}
		return result;
	}

	public static void CalculateGroupData(NetInfo.Segment segmentInfo, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		RenderGroup.MeshData data = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
		vertexCount += data.m_vertices.Length;
		triangleCount += data.m_triangles.Length;
		objectCount++;
		// Colours, second UVs and fourth UVs are always requested because PopulateGroupData always
		// writes them.
		vertexArrays |= data.VertexArrayMask() | RenderGroup.VertexArrays.Colors | RenderGroup.VertexArrays.Uvs2 | RenderGroup.VertexArrays.Uvs4;
	}

	public static bool CalculateArrowGroupData(ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		// A quad: 4 vertices and 6 triangle indices (two triangles).
		vertexCount += 4;
		triangleCount += 6;
		objectCount++;
		vertexArrays |= RenderGroup.VertexArrays.Vertices | RenderGroup.VertexArrays.Normals | RenderGroup.VertexArrays.Uvs;
		return true;
	}

	/// <summary>
	/// Writes this segment's group geometry in coordinates relative to groupPosition, in the same
	/// order and under the same conditions as CalculateGroupData: notification, arrow, lanes, then
	/// one mesh per matching segment variant. It also grows the group's bounds and render
	/// distances.
	/// </summary>
	public void PopulateGroupData(ushort segmentID, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance, ref bool requireSurfaceMaps)
	{
		bool laneSurfaceMaps = false;
		NetInfo info = Info;
		NetManager instance = Singleton<NetManager>.instance;
		if (m_problems.IsNotNone && layer == Singleton<NotificationManager>.instance.m_notificationLayer)
		{
			Vector3 position = m_middlePosition;
			position.y += info.m_maxHeight;
			Notification.PopulateGroupData(m_problems, position, 1f, groupX, groupZ, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
		}
		if (info.m_hasForwardVehicleLanes != info.m_hasBackwardVehicleLanes && layer == Singleton<NetManager>.instance.m_arrowLayer)
		{
			Bezier3 bezier = default(Bezier3);
			bezier.a = Singleton<NetManager>.instance.m_nodes.m_buffer[m_startNode].m_position;
			bezier.d = Singleton<NetManager>.instance.m_nodes.m_buffer[m_endNode].m_position;
			CalculateMiddlePoints(bezier.a, m_startDirection, bezier.d, m_endDirection, smoothStart: true, smoothEnd: true, out bezier.b, out bezier.c);
			Vector3 arrowPos = bezier.Position(0.5f);
			arrowPos.y += info.m_netAI.GetSnapElevation();
			// The arrow sits at the curve midpoint at snap height, pointing along the tangent,
			// with half-length 4 + halfWidth/2.
			Vector3 arrowDir = VectorUtils.NormalizeXZ(bezier.Tangent(0.5f)) * (4f + info.m_halfWidth * 0.5f);
			bool inverted = (m_flags & Flags.Invert) != 0;
			bool forward = info.m_hasForwardVehicleLanes;
			// The arrow flips when Invert equals having forward lanes: forward lanes without
			// Invert stay as is, backward-only lanes without Invert flip, and forward lanes with
			// Invert flip.
			if (inverted == forward)
			{
				arrowDir = -arrowDir;
			}
			PopulateArrowGroupData(arrowPos, arrowDir, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
		}
		if (info.m_lanes != null)
		{
			NetNode.FlagsLong startFlags;
			NetNode.FlagsLong endFlags;
			bool invert;
			if ((m_flags & Flags.Invert) != 0)
			{
				invert = true;
				NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
				endNodeInfo.m_netAI.GetNodeFlags(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out startFlags);
				NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
				startNodeInfo.m_netAI.GetNodeFlags(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out endFlags);
			}
			else
			{
				invert = false;
				NetInfo startNodeInfo = instance.m_nodes.m_buffer[m_startNode].Info;
				startNodeInfo.m_netAI.GetNodeFlags(m_startNode, ref instance.m_nodes.m_buffer[m_startNode], segmentID, ref this, out startFlags);
				NetInfo endNodeInfo = instance.m_nodes.m_buffer[m_endNode].Info;
				endNodeInfo.m_netAI.GetNodeFlags(m_endNode, ref instance.m_nodes.m_buffer[m_endNode], segmentID, ref this, out endFlags);
			}
			bool noSegments = info.m_segments == null || info.m_segments.Length == 0;
			float startVScale = (float)(int)m_cornerAngleStart * 0.024543693f;
			float endVScale = (float)(int)m_cornerAngleEnd * 0.024543693f;
			bool collapsed = (m_flags & Flags.Collapsed) != Flags.None;
			uint lane = m_lanes;
			for (int i = 0; i < info.m_lanes.Length && lane != 0; i++)
			{
				instance.m_lanes.m_buffer[lane].PopulateGroupData(segmentID, lane, info.m_lanes[i], collapsed, startFlags, endFlags, startVScale, endVScale, invert, noSegments, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance, ref laneSurfaceMaps);
				lane = instance.m_lanes.m_buffer[lane].m_nextLane;
			}
		}
		if ((info.m_netLayers & (1 << layer)) == 0)
		{
			return;
		}
		bool hasSegments = info.m_segments != null && info.m_segments.Length != 0;
		// Bounds and distances grow only when there are meshes or a lane asked for surface maps;
		// lanes alone go no further.
		if (!hasSegments && !laneSurfaceMaps)
		{
			return;
		}
		min = Vector3.Min(min, m_bounds.min);
		max = Vector3.Max(max, m_bounds.max);
		maxRenderDistance = Mathf.Max(maxRenderDistance, 30000f);
		maxInstanceDistance = Mathf.Max(maxInstanceDistance, 1000f);
		if (!hasSegments)
		{
			return;
		}
		float vScale = info.m_netAI.GetVScale();
		CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: true, out var startLeftPos, out var startLeftDir, out var smoothStart);
		CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: true, out var endLeftPos, out var endLeftDir, out var smoothEnd);
		CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: false, out var startRightPos, out var startRightDir, out smoothStart);
		CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: false, out var endRightPos, out var endRightDir, out smoothEnd);
		CalculateMiddlePoints(startLeftPos, startLeftDir, endRightPos, endRightDir, smoothStart, smoothEnd, out var middlePos, out var middlePos2);
		CalculateMiddlePoints(startRightPos, startRightDir, endLeftPos, endLeftDir, smoothStart, smoothEnd, out var middlePos3, out var middlePos4);
		Vector3 startPosition = instance.m_nodes.m_buffer[m_startNode].m_position;
		Vector3 endPosition = instance.m_nodes.m_buffer[m_endNode].m_position;
		Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 1f, 1f);
		Vector4 colorLocation = RenderManager.GetColorLocation(49152u + segmentID);
		Vector4 colorLocation2 = colorLocation;
		if (NetNode.BlendJunction(m_startNode))
		{
			colorLocation = RenderManager.GetColorLocation(86016u + m_startNode);
		}
		if (NetNode.BlendJunction(m_endNode))
		{
			colorLocation2 = RenderManager.GetColorLocation(86016u + m_endNode);
		}
		Vector4 objectIndex = new Vector4(colorLocation.x, colorLocation.y, colorLocation2.x, colorLocation2.y);
		for (int i = 0; i < info.m_segments.Length; i++)
		{
			NetInfo.Segment segment = info.m_segments[i];
			if (segment.m_layer != layer || !segment.CheckFlags(m_flags, out var segmentInvert) || segment.m_combinedLod == null)
			{
				continue;
			}
			Vector4 segmentObjectIndex = objectIndex;
			if (segment.m_requireWindSpeed)
			{
				// Wind-driven meshes take wind speed at the node midpoint into w and skip the
				// inverted swap below.
				segmentObjectIndex.w = Singleton<WeatherManager>.instance.GetWindSpeed((startPosition + endPosition) * 0.5f);
			}
			else if (segmentInvert)
			{
				// Inverted meshes swap the start and end colour locations.
				segmentObjectIndex = new Vector4(segmentObjectIndex.z, segmentObjectIndex.w, segmentObjectIndex.x, segmentObjectIndex.y);
			}
			Matrix4x4 leftMatrix;
			Matrix4x4 rightMatrix;
			// Inverted meshes are built from the end, with the corner order reversed, instead of
			// negating the mesh scale as the per-frame path does.
			if (segmentInvert)
			{
				leftMatrix = CalculateControlMatrix(endLeftPos, middlePos4, middlePos3, startRightPos, endRightPos, middlePos2, middlePos, startLeftPos, groupPosition, vScale);
				rightMatrix = CalculateControlMatrix(endRightPos, middlePos2, middlePos, startLeftPos, endLeftPos, middlePos4, middlePos3, startRightPos, groupPosition, vScale);
			}
			else
			{
				leftMatrix = CalculateControlMatrix(startLeftPos, middlePos, middlePos2, endRightPos, startRightPos, middlePos3, middlePos4, endLeftPos, groupPosition, vScale);
				rightMatrix = CalculateControlMatrix(startRightPos, middlePos3, middlePos4, endLeftPos, startLeftPos, middlePos, middlePos2, endRightPos, groupPosition, vScale);
			}
			PopulateGroupData(info, segment, leftMatrix, rightMatrix, meshScale, segmentObjectIndex, ref vertexIndex, ref triangleIndex, groupPosition, data, ref requireSurfaceMaps);
		}
	}

	/// <summary>
	/// Bakes one segment mesh along two edge curves. Each vertex's scaled x blends from the first
	/// matrix's curve to the second's, and its scaled z is the curve parameter. The curve's bottom
	/// matrix row, blended by the mesh's green channel, replaces the V coordinate. Triangle and
	/// vertex indices continue from the running indices.
	/// </summary>
	public static void PopulateGroupData(NetInfo info, NetInfo.Segment segmentInfo, Matrix4x4 leftMatrix, Matrix4x4 rightMatrix, Vector4 meshScale, Vector4 objectIndex, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref bool requireSurfaceMaps)
	{
		if (segmentInfo.m_requireSurfaceMaps)
		{
			requireSurfaceMaps = true;
		}
		RenderGroup.MeshData meshData = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
		int[] triangles = meshData.m_triangles;
		int triangleCount = triangles.Length;
		for (int i = 0; i < triangleCount; i++)
		{
			// Mesh-local indices are shifted by the vertices already written to the group.
			data.m_triangles[triangleIndex++] = triangles[i] + vertexIndex;
		}
		RenderGroup.VertexArrays arrays = meshData.VertexArrayMask();
		Vector3[] vertices = meshData.m_vertices;
		Vector3[] normals = meshData.m_normals;
		Vector4[] tangents = meshData.m_tangents;
		Vector2[] uvs = meshData.m_uvs;
		Vector2[] uvs3 = meshData.m_uvs3;
		Color32[] colors = meshData.m_colors;
		int vertexCount = vertices.Length;
		Vector2 uv2 = new Vector2(objectIndex.x, objectIndex.y);
		Vector2 uv4 = new Vector2(objectIndex.z, objectIndex.w);
		for (int j = 0; j < vertexCount; j++)
		{
			Vector3 vertex = vertices[j];
			// The 0.5 shift maps the scaled mesh to 0..1. With halfWidth 8 and segment length 64,
			// a vertex at (-8, y, 32) gives x 0 and z 1, the end of the first curve.
			vertex.x = vertex.x * meshScale.x + 0.5f;
			vertex.z = vertex.z * meshScale.y + 0.5f;
			Vector4 terms;
			// The weights are the cubic Bernstein terms (1-t)³, 3t(1-t)², 3t²(1-t) and t³; the
			// derivative terms are their derivatives with respect to t.
			terms.x = vertex.z;
			terms.y = 1f - vertex.z;
			terms.z = 3f * vertex.z;
			terms.w = 0f - vertex.z;
			Vector4 weights;
			weights.x = terms.y * (terms.y * terms.y);
			weights.y = terms.z * (terms.y * terms.y);
			weights.z = terms.z * (terms.x * terms.y);
			weights.w = terms.x * (terms.x * terms.x);
			Vector4 derivative = default(Vector4);
			derivative.x = terms.y * (-1f - terms.w) * 3f;
			derivative.y = terms.y * (1f - terms.z) * 3f;
			derivative.z = terms.x * (2f - terms.z) * 3f;
			derivative.w = terms.x * (0f - terms.w) * 3f;
			Vector4 leftPos = leftMatrix * weights;
			Vector4 rightPos = rightMatrix * weights;
			// position.w carries the interpolated V value from the matrices' bottom rows.
			Vector4 position = leftPos + (rightPos - leftPos) * vertex.x;
			Vector4 leftTangent = leftMatrix * derivative;
			Vector4 rightTangent = rightMatrix * derivative;
			// The tangent across the blend gives forward, right is its horizontal perpendicular,
			// and up completes the frame used to rotate mesh normals and tangents.
			Vector3 forward = Vector3.Normalize(leftTangent + (rightTangent - leftTangent) * vertex.x);
			Vector3 right = Vector3.Normalize(new Vector3(forward.z, 0f, 0f - forward.x));
			Matrix4x4 rotation = default(Matrix4x4);
			rotation.SetColumn(0, right);
			rotation.SetColumn(1, Vector3.Cross(forward, right));
			rotation.SetColumn(2, forward);
			if (segmentInfo.m_requireHeightMap)
			{
				// Height-mapped meshes take the terrain detail height sampled at the vertex's
				// world position as their base y.
				position.y = Singleton<TerrainManager>.instance.SampleDetailHeight((Vector3)position + groupPosition);
			}
			data.m_vertices[vertexIndex] = new Vector3(position.x, position.y + vertex.y, position.z);
			if ((arrays & RenderGroup.VertexArrays.Normals) != 0)
			{
				data.m_normals[vertexIndex] = rotation.MultiplyVector(normals[j]);
			}
			else
			{
				data.m_normals[vertexIndex] = new Vector3(0f, 1f, 0f);
			}
			if ((arrays & RenderGroup.VertexArrays.Tangents) != 0)
			{
				// Only the xyz part is rotated; w, the tangent's handedness, is kept.
				Vector4 tangent = tangents[j];
				Vector3 rotatedTangent = rotation.MultiplyVector(tangent);
				tangent.x = rotatedTangent.x;
				tangent.y = rotatedTangent.y;
				tangent.z = rotatedTangent.z;
				data.m_tangents[vertexIndex] = tangent;
			}
			else
			{
				data.m_tangents[vertexIndex] = new Vector4(1f, 0f, 0f, 1f);
			}
			Color32 color;
			if ((arrays & RenderGroup.VertexArrays.Colors) != 0)
			{
				color = colors[j];
			}
			else
			{
				color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			}
			if ((arrays & RenderGroup.VertexArrays.Uvs) != 0)
			{
				Vector2 uv = uvs[j];
				// Green 255 (×0.003921569 = 1) uses the curve V fully and green 0 keeps the mesh
				// V; without mesh UVs the base V is 0.
				uv.y = Mathf.Lerp(uv.y, position.w, (float)(int)color.g * 0.003921569f);
				data.m_uvs[vertexIndex] = uv;
			}
			else
			{
				Vector2 uv = default(Vector2);
				uv.y = Mathf.Lerp(uv.y, position.w, (float)(int)color.g * 0.003921569f);
				data.m_uvs[vertexIndex] = uv;
			}
			// Vertex colour comes from the AI; the mesh colour only sets the V blend weight above.
			data.m_colors[vertexIndex] = info.m_netAI.GetGroupVertexColor(segmentInfo, j);
			// Colour locations go into the second and fourth UV sets for every vertex.
			data.m_uvs2[vertexIndex] = uv2;
			data.m_uvs4[vertexIndex] = uv4;
			if ((arrays & RenderGroup.VertexArrays.Uvs3) != 0)
			{
				data.m_uvs3[vertexIndex] = uvs3[j];
			}
			vertexIndex++;
		}
	}

	/// <summary>
	/// Adds a square arrow quad centred at pos. dir is the half-length along the arrow, and its
	/// perpendicular the half-width. The corners lie about 1.414·|dir| from the centre, so bounds
	/// grow by 1.42·|dir| horizontally and by |dir.y| vertically.
	/// </summary>
	public static void PopulateArrowGroupData(Vector3 pos, Vector3 dir, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		float size = VectorUtils.LengthXZ(dir) * 1.42f;
		Vector3 extents = new Vector3(size, Mathf.Abs(dir.y), size);
		min = Vector3.Min(min, pos - extents);
		max = Vector3.Max(max, pos + extents);
		maxRenderDistance = Mathf.Max(maxRenderDistance, 20000f);
		Vector3 center = pos - groupPosition;
		Vector3 side = new Vector3(dir.z, 0f, 0f - dir.x);
		data.m_vertices[vertexIndex] = center - dir - side;
		// The normal channel carries the arrow's world position rather than a surface normal.
		data.m_normals[vertexIndex] = pos;
		data.m_uvs[vertexIndex] = new Vector2(0f, 0f);
		vertexIndex++;
		data.m_vertices[vertexIndex] = center - dir + side;
		data.m_normals[vertexIndex] = pos;
		data.m_uvs[vertexIndex] = new Vector2(1f, 0f);
		vertexIndex++;
		data.m_vertices[vertexIndex] = center + dir + side;
		data.m_normals[vertexIndex] = pos;
		data.m_uvs[vertexIndex] = new Vector2(1f, 1f);
		vertexIndex++;
		data.m_vertices[vertexIndex] = center + dir - side;
		data.m_normals[vertexIndex] = pos;
		data.m_uvs[vertexIndex] = new Vector2(0f, 1f);
		vertexIndex++;
		// Two triangles over the four new vertices: (0,3,1) and (1,3,2) relative to the first one.
		data.m_triangles[triangleIndex++] = vertexIndex - 4;
		data.m_triangles[triangleIndex++] = vertexIndex - 1;
		data.m_triangles[triangleIndex++] = vertexIndex - 3;
		data.m_triangles[triangleIndex++] = vertexIndex - 3;
		data.m_triangles[triangleIndex++] = vertexIndex - 1;
		data.m_triangles[triangleIndex++] = vertexIndex - 2;
	}
}
