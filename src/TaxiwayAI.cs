/*
 * Defines the network behaviour of taxiway segments and nodes: info-view colouring driven by
 * wetness and collapse state, a build check that limits where a taxiway may join a runway, node
 * flag and problem upkeep, a per-step wetness simulation, and vertex colours for grouped
 * rendering. The segment simulation step writes m_wetness, which both GetColor overloads turn into
 * alpha, and requests a redraw when it moves. UpdateLanes wakes nearby nodes after lanes change.
 * Collapse is applied only when demolishing or when the parent collapses.
 */
using ColossalFramework;
using ColossalFramework.Math;
using System;
using UnityEngine;

public class TaxiwayAI : PlayerNetAI
{
	public override Color GetColor(ushort segmentID, ref NetSegment data, global::InfoManager.InfoMode infoMode, global::InfoManager.SubInfoMode subInfoMode)
	{
		switch (infoMode)
		{
		case global::InfoManager.InfoMode.None:
		{
			// Alpha is (255 - wetness) / 255, since 0.003921569 is 1/255: a dry segment (0) gives
			// alpha 1, wetness 51 gives 0.8, and fully wet (255) gives 0.
			Color color = m_info.m_color;
			color.a = (float)(255 - data.m_wetness) * 0.003921569f;
			return color;
		}
		case global::InfoManager.InfoMode.Destruction:
			// Collapsed segments take the Destruction mode's negative colour; every other segment
			// is neutral.
			if ((data.m_flags & NetSegment.Flags.Collapsed) != 0)
			{
				return Singleton<global::InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
			}
			return Singleton<global::InfoManager>.instance.m_properties.m_neutralColor;
		default:
			return base.GetColor(segmentID, ref data, infoMode, subInfoMode);
		}
	}

	public override Color GetColor(ushort nodeID, ref NetNode data, global::InfoManager.InfoMode infoMode, global::InfoManager.SubInfoMode subInfoMode)
	{
		switch (infoMode)
		{
		case global::InfoManager.InfoMode.None:
		{
			// Node wetness is the integer mean over the up to eight attached segments; for
			// segments at 100 and 50 it is 75, so alpha is 180/255, about 0.71.
			int wetness = 0;
			NetManager netManager = Singleton<NetManager>.instance;
			int segmentCount = 0;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = data.GetSegment(i);
				if (segment != 0)
				{
					wetness += netManager.m_segments.m_buffer[segment].m_wetness;
					segmentCount++;
				}
			}
			// A node with no segments keeps wetness 0 and shows full alpha instead of dividing by
			// zero.
			if (segmentCount != 0)
			{
				wetness /= segmentCount;
			}
			Color color = m_info.m_color;
			color.a = (float)(255 - wetness) * 0.003921569f;
			return color;
		}
		case global::InfoManager.InfoMode.Destruction:
		{
			NetManager instance = Singleton<NetManager>.instance;
			// A single collapsed attached segment is enough to paint the node negative.
			bool collapsed = false;
			for (int j = 0; j < 8; j++)
			{
				ushort segment = data.GetSegment(j);
				if (segment != 0 && (instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Collapsed) != 0)
				{
					collapsed = true;
				}
			}
			if (collapsed)
			{
				return Singleton<global::InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
			}
			return Singleton<global::InfoManager>.instance.m_properties.m_neutralColor;
		}
		default:
			return base.GetColor(nodeID, ref data, infoMode, subInfoMode);
		}
	}

	public override ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out Vector3 ownerPosition, out Vector3 ownerDirection, out int productionRate)
	{
		// Base errors are kept and the taxiway error is OR-ed on, so both endpoints can add the
		// same flag without clearing anything.
		ToolBase.ToolErrors toolErrors = base.CheckBuildPosition(test, visualize, overlay, autofix, ref startPoint, ref middlePoint, ref endPoint, out ownerBuilding, out ownerPosition, out ownerDirection, out productionRate);
		if (!CheckBuildPositionNode(startPoint.m_node))
		{
			toolErrors |= ToolBase.ToolErrors.TaxiwayCannotConnect;
		}
		if (!CheckBuildPositionNode(endPoint.m_node))
		{
			toolErrors |= ToolBase.ToolErrors.TaxiwayCannotConnect;
		}
		return toolErrors;
	}

	/// <summary>
	/// Returns false only for a node whose net uses AirportAreaRunwayAI and that fails the runway
	/// rule; node 0 and non-runway nodes pass.
	/// </summary>
	private static bool CheckBuildPositionNode(ushort node)
	{
		NetManager instance = Singleton<NetManager>.instance;
		if (node != 0)
		{
			NetInfo info = instance.m_nodes.m_buffer[node].Info;
			if (info.GetAI() is AirportAreaRunwayAI)
			{
				int segmentCount = 0;
				bool hasEnd = false;
				for (int i = 0; i < 8; i++)
				{
					ushort segment = instance.m_nodes.m_buffer[node].GetSegment(i);
					if (segment != 0)
					{
						segmentCount++;
						ushort startNode = instance.m_segments.m_buffer[segment].m_startNode;
						ushort endNode = instance.m_segments.m_buffer[segment].m_endNode;
						// The flags of both ends of each attached segment are combined, so it is
						// enough for either end to be flagged End.
						NetNode.Flags flags = instance.m_nodes.m_buffer[startNode].m_flags | instance.m_nodes.m_buffer[endNode].m_flags;
						if ((flags & NetNode.Flags.End) != 0)
						{
							hasEnd = true;
						}
					}
				}
				// Joining a runway node needs at least two segments already attached and at least
				// one of them touching an End node; a node with a single segment, or whose
				// segments reach no End node, is rejected.
				if (segmentCount < 2 || !hasEnd)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override float GetNodeInfoPriority(ushort segmentID, ref NetSegment data)
	{
		// The node info priority is just the half width, so a wider taxiway returns a larger
		// value.
		return m_info.m_halfWidth;
	}

	public override bool DisplayTempSegment()
	{
		return false;
	}

	public override void UpdateNodeFlags(ushort nodeID, ref NetNode data)
	{
		base.UpdateNodeFlags(nodeID, ref data);
		// The mask keeps the listed flags and drops the rest, Transition among them, so Transition
		// is rebuilt from scratch below on every update.
		NetNode.Flags flags = data.m_flags & (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment != 0)
			{
				NetInfo info = instance.m_segments.m_buffer[segment].Info;
				// Any attached segment whose info builds no pavement marks the node as a
				// Transition; a segment with a null info is skipped.
				if (info != null && !info.m_createPavement)
				{
					flags |= NetNode.Flags.Transition;
				}
			}
		}
		data.m_flags = flags;
	}

	public override void UpdateNode(ushort nodeID, ref NetNode data)
	{
		base.UpdateNode(nodeID, ref data);
		// RoadNotConnected is cleared first and re-added only when the lane count below calls for
		// it, so a repaired connection clears the warning.
		Notification.ProblemStruct problemStruct = Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected);
		int forwardLanes = 0;
		int backwardLanes = 0;
		data.CountLanes(nodeID, 0, NetInfo.LaneType.Vehicle, VehicleInfo.VehicleType.None, VehicleInfo.VehicleCategory.All, requireConnect: true, ref forwardLanes, ref backwardLanes);
		// Connected vehicle lanes running only one way (for example 2 forward, 0 backward) flag
		// the node; no lanes at all, or lanes in both directions, leave it clear.
		if ((forwardLanes != 0 && backwardLanes == 0) || (forwardLanes == 0 && backwardLanes != 0))
		{
			problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.RoadNotConnected);
		}
		data.m_problems = problemStruct;
	}

	public override void SimulationStep(ushort segmentID, ref NetSegment data)
	{
		base.SimulationStep(segmentID, ref data);
		NetManager instance = Singleton<NetManager>.instance;
		Vector3 startPosition = instance.m_nodes.m_buffer[data.m_startNode].m_position;
		Vector3 endPosition = instance.m_nodes.m_buffer[data.m_endNode].m_position;
		Vector3 middlePosition = (startPosition + endPosition) * 0.5f;
		bool flooded = false;
		// Flooding is judged at the midpoint of the straight line between the end nodes, by
		// comparing the terrain water level with that point's height.
		float waterLevel = Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(middlePosition));
		if (waterLevel > middlePosition.y)
		{
			flooded = true;
		}
		int wetness = data.m_wetness;
		// When wetness is treated as snow this block is skipped and m_wetness keeps its value.
		if (!instance.m_treatWetAsSnow)
		{
			if (flooded)
			{
				wetness = 255;
			}
			else
			{
				// Drying speeds up with wetness: (0 + 63) >> 5 gives -1 per step and (255 + 63) >>
				// 5 gives -9.
				int change = -(wetness + 63 >> 5);
				float rainIntensity = Singleton<WeatherManager>.instance.SampleRainIntensity(middlePosition, TO_BE_DEPRECATED: false);
				if (rainIntensity != 0f)
				{
					// Rain intensity is scaled by 4000 and capped at 1000, then a random value
					// from rainAmount up to rainAmount + 99 is divided by 100; intensity 0.1 gives
					// 400 and adds 4, and any intensity of 0.25 or more adds 10.
					int rainAmount = Mathf.RoundToInt(Mathf.Min(rainIntensity * 4000f, 1000f));
					change += Singleton<SimulationManager>.instance.m_randomizer.Int32(rainAmount, rainAmount + 99) / 100;
				}
				// The result is clamped to the byte range before it is compared with the stored
				// value.
				wetness = Mathf.Clamp(wetness + change, 0, 255);
			}
		}
		if (wetness != data.m_wetness)
		{
			// Jumps of more than 10 queue smooth colour updates for the segment and both end
			// nodes, whose colours average this value; smaller changes only set m_wetnessChanged
			// to 256.
			if (Mathf.Abs(data.m_wetness - wetness) > 10)
			{
				data.m_wetness = (byte)wetness;
				InstanceID empty = InstanceID.Empty;
				empty.NetSegment = segmentID;
				instance.AddSmoothColor(empty);
				empty.NetNode = data.m_startNode;
				instance.AddSmoothColor(empty);
				empty.NetNode = data.m_endNode;
				instance.AddSmoothColor(empty);
			}
			else
			{
				data.m_wetness = (byte)wetness;
				instance.m_wetnessChanged = 256;
			}
		}
	}

	public override void SimulationStep(ushort nodeID, ref NetNode data)
	{
		base.SimulationStep(nodeID, ref data);
	}

	public override void UpdateLanes(ushort segmentID, ref NetSegment data, bool loading)
	{
		base.UpdateLanes(segmentID, ref data, loading);
		// While loading, only the base lane update runs and the nearby-node notification is
		// skipped.
		if (loading)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		// Cells are 64 units wide on a 270 by 270 grid offset by 135, so x = 0 falls in cell 135;
		// the bounds are widened by 16 and the indices clamped to 0..269.
		int minX = Mathf.Max((int)((data.m_bounds.min.x - 16f) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((data.m_bounds.min.z - 16f) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((data.m_bounds.max.x + 16f) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((data.m_bounds.max.z + 16f) / 64f + 135f), 269);
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				ushort node = instance.m_nodeGrid[i * 270 + j];
				int count = 0;
				while (node != 0)
				{
					NetInfo info = instance.m_nodes.m_buffer[node].Info;
					Vector3 position = instance.m_nodes.m_buffer[node].m_position;
					// The value is negative only when the node lies strictly inside the segment
					// bounds widened by 16 on every side, so nodes in the scanned cells but
					// outside that box are not notified.
					float distance = Mathf.Max(Mathf.Max(data.m_bounds.min.x - 16f - position.x, data.m_bounds.min.z - 16f - position.z), Mathf.Max(position.x - data.m_bounds.max.x - 16f, position.z - data.m_bounds.max.z - 16f));
					if (distance < 0f)
					{
						info.m_netAI.NearbyLanesUpdated(node, ref instance.m_nodes.m_buffer[node]);
					}
					node = instance.m_nodes.m_buffer[node].m_nextGridNode;
					// Each cell's node list is walked through m_nextGridNode; after 32768 steps it
					// is reported as invalid and the walk of that cell stops.
					if (++count >= 32768)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	public override bool CollapseSegment(ushort segmentID, ref NetSegment data, InstanceManager.Group group, bool demolish)
	{
		// Only a demolish request collapses the segment through the base logic; any other request
		// is refused with false.
		if (demolish)
		{
			return base.CollapseSegment(segmentID, ref data, group, demolish);
		}
		return false;
	}

	public override void ParentCollapsed(ushort segmentID, ref NetSegment data, InstanceManager.Group group)
	{
		// Applies only to a segment that is Created and neither Deleted nor already Collapsed,
		// then redraws it and refreshes its colours.
		if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Collapsed)) == NetSegment.Flags.Created)
		{
			data.m_flags |= NetSegment.Flags.Collapsed;
			Singleton<NetManager>.instance.UpdateSegmentRenderer(segmentID, updateGroup: true);
			Singleton<NetManager>.instance.UpdateSegmentColors(segmentID);
		}
	}

	public override Color32 GetGroupVertexColor(NetInfo.Segment segmentInfo, int vertexIndex)
	{
		RenderGroup.MeshData data = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
		Vector3 vector = data.m_vertices[vertexIndex];
		vector.x = vector.x * 0.5f / m_info.m_halfWidth + 0.5f;
		// Local z spans half a segment length either way, so dividing by m_segmentLength and
		// adding 0.5 maps it to 0..1; blue holds that position, so the middle (z = 0) gives 127.5,
		// which rounds to 128.
		vector.z = vector.z / m_info.m_segmentLength + 0.5f;
		Color32 result;
		// Existing mesh colours are kept where present; a missing or too-short colour array falls
		// back to opaque white. Green is then cleared and alpha forced to 255.
		if (data.m_colors != null && data.m_colors.Length > vertexIndex)
		{
			result = data.m_colors[vertexIndex];
		}
		else
		{
			result = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		result.b = (byte)Mathf.RoundToInt(vector.z * 255f);
		result.g = 0;
		result.a = byte.MaxValue;
		return result;
	}

	public override Color32 GetGroupVertexColor(NetInfo.Node nodeInfo, int vertexIndex, float vOffset)
	{
		RenderGroup.MeshData data = nodeInfo.m_combinedLod.m_key.m_mesh.m_data;
		Color32 result = ((data.m_colors == null || data.m_colors.Length <= vertexIndex) ? new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue) : data.m_colors[vertexIndex]);
		// Blue carries vOffset scaled to 0..255 and clamped, so an out-of-range offset cannot wrap
		// the byte.
		result.b = (byte)Mathf.Clamp(Mathf.RoundToInt(vOffset * 255f), 0, 255);
		result.g = 0;
		result.a = byte.MaxValue;
		return result;
	}

	public override void GetRayCastHeights(ushort segmentID, ref NetSegment data, out float leftMin, out float rightMin, out float max)
	{
		// Every ray-cast height is reported as zero.
		leftMin = 0f;
		rightMin = 0f;
		max = 0f;
	}
}
