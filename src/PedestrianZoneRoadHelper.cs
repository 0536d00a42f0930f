/*
 * Holds the pedestrian-zone rules that PedestrianZoneBridgeAI delegates to: terrain clipping at
 * junctions, node colouring, counting neighbouring roads, a happiness wave on conversion, and
 * connection and upgrade checks. Each method reads nodes and segments from NetManager's buffers by
 * ID and scans a node's eight segment slots through GetSegment, skipping empty slots (0). The
 * connection and upgrade checks return ToolErrors flags for the caller to combine with its own,
 * while the terrain and state methods write into their ref or out parameters.
 */
using System;
using ColossalFramework;
using UnityEngine;

public static class PedestrianZoneRoadHelper
{
	public static void NodeModifyMask(ushort nodeID, ref NetNode data, ushort segment1, ushort segment2, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float leftT, ref float rightT, ref float leftY, ref float rightY)
	{
		// Acts only when the mask asks for clipping; each early return leaves all parameters
		// untouched.
		if ((surface & TerrainModify.Surface.Clip) == TerrainModify.Surface.None)
		{
			return;
		}
		if ((data.m_flags & NetNode.Flags.Junction) == NetNode.Flags.None)
		{
			return;
		}
		// At least one of the two segments must be a pedestrian-zone road.
		if (!Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment1].Info.IsPedestrianZoneRoad() && !Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment2].Info.IsPedestrianZoneRoad())
		{
			return;
		}
		// Same segment on both sides: clipping is dropped outright.
		if (segment1 == segment2)
		{
			surface &= ~TerrainModify.Surface.Clip;
			return;
		}
		int num;
		int num2;
		PedestrianZoneRoadHelper.CountRoads(ref data, segment1, segment2, out num, out num2);
		// Reaching this point means the segments differ, so two or more other non-pedestrian roads
		// at the junction cancel clipping.
		if (num2 >= ((segment1 != segment2) ? 2 : 1))
		{
			surface &= ~TerrainModify.Surface.Clip;
			return;
		}
		// leftT is 1 over the summed half widths, clamped to 0.05..0.25, and rightT mirrors it;
		// half widths 4 and 4 give 0.125 and 0.875, while a sum of 2 gives 0.5, clamped to 0.25.
		// The positive check avoids dividing by zero.
		float num3 = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment1].Info.m_halfWidth + Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment2].Info.m_halfWidth;
		if (num3 > 0f)
		{
			leftT = Mathf.Clamp(1f / num3, 0.05f, 0.25f);
			rightT = 1f - leftT;
		}
	}

	public static void GetNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags, out Color color)
	{
		// Starts from the node's own flags and gray; the branch then picks bollard or
		// traffic-light state by the segment's type.
		flags = nodeData.flags;
		color = Color.gray.gamma;
		if (segmentData.Info.IsPedestrianZoneRoad())
		{
			PedestrianZoneRoadAI.GetBollardNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
		}
		else
		{
			RoadBaseAI.GetTrafficLightNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
		}
	}

	/// <summary>
	/// Counts the node's other segments. One counts as pedestrian only if it is a pedestrian-zone
	/// road and in the Pedestrian connect group; anything else counts as not pedestrian. Passing
	/// the same ID twice excludes just that one segment.
	/// </summary>
	public static void CountRoads(ref NetNode data, ushort segment1, ushort segment2, out int pedestrian, out int notPedestrian)
	{
		pedestrian = 0;
		notPedestrian = 0;
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment != 0 && segment != segment1 && segment != segment2)
			{
				NetInfo info = instance.m_segments.m_buffer[(int)segment].Info;
				if (!info.IsPedestrianZoneRoad() || (info.m_connectGroup & NetInfo.ConnectGroup.Pedestrian) == NetInfo.ConnectGroup.None)
				{
					notPedestrian++;
				}
				else
				{
					pedestrian++;
				}
			}
		}
	}

	/// <summary>
	/// Only when replacing a road that was neither pedestrian-zone nor public-transport does it
	/// start a happy wave tied to noise pollution. The wave is centred midway between the segment's
	/// nodes, with the straight node-to-node distance as its length; a null oldInfo does nothing.
	/// </summary>
	public static void ManualActivation(ushort segmentID, ref NetSegment data, NetInfo oldInfo)
	{
		if (oldInfo != null && !oldInfo.IsPedestrianZoneOrPublicTransportRoad())
		{
			NetManager instance = Singleton<NetManager>.instance;
			Vector3 position = instance.m_nodes.m_buffer[(int)data.m_startNode].m_position;
			Vector3 position2 = instance.m_nodes.m_buffer[(int)data.m_endNode].m_position;
			Vector3 position3 = (position + position2) * 0.5f;
			float length = Vector3.Distance(position, position2);
			Singleton<NotificationManager>.instance.AddWaveEvent(position3, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.NoisePollution, 10f, length);
		}
	}

	/// <summary>
	/// With a node, each other segment there is checked, and the first RoadBridgeAI that is not
	/// pedestrian-zone sets RoadsCannotBeConnected and ends the scan. With node 0 the segment
	/// itself is checked the same way. Non-bridge roads never raise the error.
	/// </summary>
	public static ToolBase.ToolErrors CanConnectTo(ushort nodeID, ushort segmentID)
	{
		ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
		NetManager instance = Singleton<NetManager>.instance;
		if (nodeID != 0)
		{
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance.m_nodes.m_buffer[(int)nodeID].GetSegment(i);
				if (segment != 0 && segment != segmentID)
				{
					NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].Info;
					RoadBridgeAI roadBridgeAI = info.m_netAI as RoadBridgeAI;
					if (roadBridgeAI != null)
					{
						if (!info.IsPedestrianZoneRoad())
						{
							toolErrors |= ToolBase.ToolErrors.RoadsCannotBeConnected;
							break;
						}
					}
				}
			}
		}
		else if (segmentID != 0)
		{
			NetInfo info2 = instance.m_segments.m_buffer[(int)segmentID].Info;
			RoadBridgeAI roadBridgeAI2 = info2.m_netAI as RoadBridgeAI;
			if (roadBridgeAI2 != null)
			{
				if (!info2.IsPedestrianZoneRoad())
				{
					toolErrors |= ToolBase.ToolErrors.RoadsCannotBeConnected;
				}
			}
		}
		return toolErrors;
	}

	/// <summary>
	/// Runs the same bridge check at both end nodes of the segment being upgraded, skipping that
	/// segment. The flag is OR-ed so either end can set it, and each loop stops at its first hit.
	/// </summary>
	public static ToolBase.ToolErrors CanUpgradeFrom(ushort segment)
	{
		ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
		NetManager instance = Singleton<NetManager>.instance;
		ushort startNode = instance.m_segments.m_buffer[(int)segment].m_startNode;
		ushort endNode = instance.m_segments.m_buffer[(int)segment].m_endNode;
		for (int i = 0; i < 8; i++)
		{
			ushort segment2 = instance.m_nodes.m_buffer[(int)startNode].GetSegment(i);
			if (segment2 != 0 && segment2 != segment)
			{
				NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment2].Info;
				if (!info.IsPedestrianZoneRoad())
				{
					RoadBridgeAI roadBridgeAI = info.m_netAI as RoadBridgeAI;
					if (roadBridgeAI != null)
					{
						toolErrors |= ToolBase.ToolErrors.RoadsCannotBeConnected;
						break;
					}
				}
			}
		}
		for (int j = 0; j < 8; j++)
		{
			ushort segment3 = instance.m_nodes.m_buffer[(int)endNode].GetSegment(j);
			if (segment3 != 0 && segment3 != segment)
			{
				NetInfo info2 = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment3].Info;
				if (!info2.IsPedestrianZoneRoad())
				{
					RoadBridgeAI roadBridgeAI2 = info2.m_netAI as RoadBridgeAI;
					if (roadBridgeAI2 != null)
					{
						toolErrors |= ToolBase.ToolErrors.RoadsCannotBeConnected;
						break;
					}
				}
			}
		}
		return toolErrors;
	}
}
