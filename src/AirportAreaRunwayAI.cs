/*
 * Runway network behaviour for runways that must sit inside an airport area. While a taxiway is
 * being placed, RenderNode shows a taxiway icon on qualifying runway end nodes. GetNodeBuilding
 * picks props: decorations for runway end nodes, and landing markings for nodes one or two
 * segments in from a dead-end start. The park-change handlers, UpdateSegment and
 * UpdateSegmentFlags form one chain. A change in airport membership reruns UpdateSegment, which
 * sets or clears the NotInAirportArea problem and recomputes flags. UpdateSegmentFlags then turns
 * that problem into the Blocked flag.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

public class AirportAreaRunwayAI : RunwayAI
{
	public BuildingInfo m_ownerBuilding;

	/// <summary>
	/// Prop for an End node that is the end node of its runway segment; chosen in GetNodeBuilding.
	/// </summary>
	public BuildingInfo m_takeoffDecoration;

	/// <summary>
	/// Prop for an End node that is the start node of its runway segment.
	/// </summary>
	public BuildingInfo m_landingDecoration;

	/// <summary>
	/// Prop for the node two segments in from a runway start that has only one segment.
	/// </summary>
	public BuildingInfo m_landingMarkings;

	/// <summary>
	/// Prop for the node three segments in from such a start, one step further than
	/// m_landingMarkings.
	/// </summary>
	public BuildingInfo m_landingMarkingsOffset;

	public float m_minimumRunwayLength = 400f;

	public override void RenderNode(ushort nodeID, ref NetNode nodeData, RenderManager.CameraInfo cameraInfo)
	{
		float distance = Vector3.Distance(cameraInfo.m_position, nodeData.m_position);
		// The fade factor drops as camera distance goes from 500 to 1000 units; below 0.001 the
		// node draws nothing at all.
		float fadeDelta = MathUtils.SmoothStep(1000f, 500f, distance);
		if (fadeDelta < 0.001f)
		{
			return;
		}
		NetTool netTool = ToolsModifierControl.toolController.CurrentTool as NetTool;
		// The hint appears only while the active tool is a NetTool whose prefab is a taxiway.
		if (netTool != null && netTool.Prefab != null && netTool.Prefab.m_netAI is TaxiwayAI)
		{
			NetManager instance = Singleton<NetManager>.instance;
			int segmentCount = nodeData.CountSegments();
			// Only a node with exactly two segments, one of which matches the End filter, gets the
			// icon. It is drawn 5 units above the node at scale 1.5.
			if (segmentCount == 2)
			{
				int endSegmentCount = nodeData.CountSegments(NetSegment.Flags.End, 0);
				if (endSegmentCount == 1)
				{
					for (int i = 0; i < 8; i++)
					{
						ushort segment = nodeData.GetSegment(i);
						if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.End) != 0)
						{
							Vector3 position;
							position = new Vector3();
							position.x = nodeData.m_position.x;
							position.y = nodeData.m_position.y + 5f;
							position.z = nodeData.m_position.z;
							NotificationEvent.RenderInstance(cameraInfo, NotificationEvent.Type.Taxiway, position, 1.5f, fadeDelta);
						}
					}
				}
			}
		}
	}

	public override bool DisplayParks()
	{
		return true;
	}

	/// <summary>
	/// The node's segments are scanned in slot order, and the first runway segment that yields a
	/// prop decides the result. On an End node, the choice depends on whether the node starts or
	/// ends that segment. On an inner node, the code walks backwards against segment direction to
	/// find a start node with only one segment. Example chain A-&gt;B-&gt;C-&gt;D with A a dead
	/// end: A gets the landing decoration, B nothing, C landing markings, D offset markings.
	/// </summary>
	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment == 0 || !(instance.m_segments.m_buffer[segment].Info.m_netAI is AirportAreaRunwayAI))
			{
				continue;
			}
			ushort startNode = instance.m_segments.m_buffer[segment].m_startNode;
			ushort endNode = instance.m_segments.m_buffer[segment].m_endNode;
			// An End node takes its decoration from the first runway segment it belongs to. If the
			// node is neither that segment's start nor its end, the scan moves on.
			if ((data.m_flags & NetNode.Flags.End) != 0)
			{
				if (startNode == nodeID)
				{
					building = m_landingDecoration;
					heightOffset = 0f;
					return;
				}
				if (endNode == nodeID)
				{
					building = m_takeoffDecoration;
					heightOffset = 0f;
					return;
				}
				continue;
			}
			// Segments that start here point away from the runway start, so only segments ending
			// at this node are followed back.
			if (nodeID == startNode)
			{
				continue;
			}
			for (int j = 0; j < 8; j++)
			{
				ushort segment2 = instance.m_nodes.m_buffer[startNode].GetSegment(j);
				if (segment2 == 0 || !(instance.m_segments.m_buffer[segment2].Info.m_netAI is AirportAreaRunwayAI))
				{
					continue;
				}
				ushort startNode2 = instance.m_segments.m_buffer[segment2].m_startNode;
				// Skips the segment just walked; only a segment ending at startNode leads one step
				// further back.
				if (startNode == startNode2)
				{
					continue;
				}
				int segmentCount = instance.m_nodes.m_buffer[startNode2].CountSegments();
				// One segment back reaches a node with a single segment, so this node is the
				// second from the runway start.
				if (segmentCount == 1)
				{
					building = m_landingMarkings;
					heightOffset = 0f;
					return;
				}
				for (int k = 0; k < 8; k++)
				{
					ushort segment3 = instance.m_nodes.m_buffer[startNode2].GetSegment(k);
					if (segment3 == 0 || !(instance.m_segments.m_buffer[segment3].Info.m_netAI is AirportAreaRunwayAI))
					{
						continue;
					}
					ushort startNode3 = instance.m_segments.m_buffer[segment3].m_startNode;
					if (startNode2 == startNode3)
					{
						continue;
					}
					// Two segments back reaches a node with a single segment, so this node gets
					// the offset markings.
					segmentCount = instance.m_nodes.m_buffer[startNode3].CountSegments();
					if (segmentCount == 1)
					{
						building = m_landingMarkingsOffset;
						heightOffset = 0f;
						return;
					}
				}
			}
		}
		// No prop when no runway segment matches; the height offset is 0 on every path.
		building = null;
		heightOffset = 0f;
	}

	/// <summary>
	/// Returns the park index only when that park is an airport, and 0 for no park or a non-airport
	/// park.
	/// </summary>
	private byte GetAirport(Vector3 position)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte park = instance.GetPark(position);
		if (park != 0 && !instance.m_parks.m_buffer[park].IsAirport)
		{
			park = 0;
		}
		return park;
	}

	/// <summary>
	/// Acts only when airport membership flips. Each attached segment then reruns UpdateSegment and
	/// redraws, so its NotInAirportArea problem follows the new area.
	/// </summary>
	public override void ParkAreaChanged(ushort nodeID, ref NetNode data, byte oldPark, byte newPark)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		bool wasAirport = oldPark != 0 && instance.m_parks.m_buffer[oldPark].IsAirport;
		bool isAirport = newPark != 0 && instance.m_parks.m_buffer[newPark].IsAirport;
		if (wasAirport != isAirport)
		{
			NetManager instance2 = Singleton<NetManager>.instance;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = instance2.m_nodes.m_buffer[nodeID].GetSegment(i);
				if (segment != 0)
				{
					instance2.m_segments.m_buffer[segment].UpdateSegment(segment);
					instance2.UpdateSegmentRenderer(segment, true);
				}
			}
		}
	}

	/// <summary>
	/// Same rule as the node overload, applied to this one segment.
	/// </summary>
	public override void ParkAreaChanged(ushort segmentID, ref NetSegment data, byte oldPark, byte newPark)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		NetManager instance2 = Singleton<NetManager>.instance;
		bool wasAirport = oldPark != 0 && instance.m_parks.m_buffer[oldPark].IsAirport;
		bool isAirport = newPark != 0 && instance.m_parks.m_buffer[newPark].IsAirport;
		if (wasAirport != isAirport)
		{
			data.UpdateSegment(segmentID);
			instance2.UpdateSegmentRenderer(segmentID, true);
		}
	}

	public override void UpdateSegment(ushort segmentID, ref NetSegment data)
	{
		base.UpdateSegment(segmentID, ref data);
		NetManager instance = Singleton<NetManager>.instance;
		ushort startNode = instance.m_segments.m_buffer[segmentID].m_startNode;
		ushort endNode = instance.m_segments.m_buffer[segmentID].m_endNode;
		Vector3 position = instance.m_nodes.m_buffer[startNode].m_position;
		Vector3 position2 = instance.m_nodes.m_buffer[endNode].m_position;
		// Midpoint of the straight line between the end nodes; curvature is ignored.
		Vector3 position3 = (position + position2) * 0.5f;
		byte airport = GetAirport(position3);
		byte park = GetAirport(position);
		byte park2 = GetAirport(position2);
		// All three points must lie in airport areas, but they need not be the same airport, since
		// only a nonzero index is checked.
		bool inAirport = airport != 0 && park != 0 && park2 != 0;
		Notification.ProblemStruct problems = data.m_problems;
		data.m_problems = (inAirport ? Notification.RemoveProblems(data.m_problems, Notification.Problem1.NotInAirportArea) : Notification.AddProblems(data.m_problems, Notification.Problem1.NotInAirportArea));
		Notification.ProblemStruct problems2 = data.m_problems;
		// Notification listeners are told only when the problem set actually changed.
		if (problems2 != problems)
		{
			Singleton<NetManager>.instance.UpdateSegmentNotifications(segmentID, problems, problems2);
		}
		// Flags are recomputed after the problem change so that Blocked follows it.
		instance.UpdateSegmentFlags(segmentID);
	}

	public override void UpdateSegmentFlags(ushort segmentID, ref NetSegment data)
	{
		base.UpdateSegmentFlags(segmentID, ref data);
		if ((data.m_problems & Notification.Problem1.NotInAirportArea).IsNotNone)
		{
			// Blocked is set, and the modified index bumped, only on the transition; repeated
			// updates of an already blocked segment change nothing.
			if ((data.m_flags & NetSegment.Flags.Blocked) == 0)
			{
				data.m_flags |= NetSegment.Flags.Blocked;
				data.m_modifiedIndex = Singleton<SimulationManager>.instance.m_currentBuildIndex++;
			}
		}
		else
		{
			// The mask lists many flags but not Blocked, so this clears Blocked and any other flag
			// missing from the list.
			data.m_flags &= (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Original | NetSegment.Flags.Collapsed | NetSegment.Flags.Invert | NetSegment.Flags.Untouchable | NetSegment.Flags.End | NetSegment.Flags.Bend | NetSegment.Flags.WaitingPath | NetSegment.Flags.PathFailed | NetSegment.Flags.PathLength | NetSegment.Flags.AccessFailed | NetSegment.Flags.TrafficStart | NetSegment.Flags.TrafficEnd | NetSegment.Flags.CrossingStart | NetSegment.Flags.CrossingEnd | NetSegment.Flags.StopRight | NetSegment.Flags.StopLeft | NetSegment.Flags.StopRight2 | NetSegment.Flags.StopLeft2 | NetSegment.Flags.HeavyBan | NetSegment.Flags.Flooded | NetSegment.Flags.BikeBan | NetSegment.Flags.CarBan | NetSegment.Flags.AsymForward | NetSegment.Flags.AsymBackward | NetSegment.Flags.CustomName | NetSegment.Flags.NameVisible1 | NetSegment.Flags.NameVisible2 | NetSegment.Flags.YieldStart | NetSegment.Flags.YieldEnd);
		}
	}

	public override void SimulationStep(ushort segmentID, ref NetSegment data)
	{
		base.SimulationStep(segmentID, ref data);
	}
}
