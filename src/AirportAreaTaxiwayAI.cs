/*
 * Taxiway network behaviour for taxiways that must lie inside airport areas. CheckBuildPosition
 * rejects placement unless the start, middle and end control points all fall in airport parks. The
 * park-change handlers, UpdateSegment and UpdateSegmentFlags share the runway's chain: a
 * membership change reruns UpdateSegment, which toggles the NotInAirportArea problem, and
 * UpdateSegmentFlags maps that problem onto Blocked. Segment creation and loading register the
 * segment with NetManager's service segments under this prefab's service and sub-service, and
 * release removes it.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

public class AirportAreaTaxiwayAI : TaxiwayAI
{
	public override bool DisplayParks()
	{
		return true;
	}

	/// <summary>
	/// Adds AirportAreaRequired to the base tool errors. The points are tested start, then middle,
	/// then end, and testing stops at the first one that is not in a park of type Airport, so the
	/// flag is added at most once.
	/// </summary>
	public override ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out Vector3 ownerPosition, out Vector3 ownerDirection, out int productionRate)
	{
		ToolBase.ToolErrors toolErrors = base.CheckBuildPosition(test, visualize, overlay, autofix, ref startPoint, ref middlePoint, ref endPoint, out ownerBuilding, out ownerPosition, out ownerDirection, out productionRate);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte park = instance.GetPark(startPoint.m_position);
		// Park 0 means no park at this position; any non-airport park type fails as well.
		if (park == 0 || instance.m_parks.m_buffer[park].m_parkType != DistrictPark.ParkType.Airport)
		{
			toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
		}
		else
		{
			park = instance.GetPark(middlePoint.m_position);
			if (park == 0 || instance.m_parks.m_buffer[park].m_parkType != DistrictPark.ParkType.Airport)
			{
				toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
			}
			else
			{
				park = instance.GetPark(endPoint.m_position);
				if (park == 0 || instance.m_parks.m_buffer[park].m_parkType != DistrictPark.ParkType.Airport)
				{
					toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
				}
			}
		}
		return toolErrors;
	}

	/// <summary>
	/// Returns the park index only for an airport park, and 0 otherwise.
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
	/// Updates and redraws every attached segment only when the node enters or leaves airport
	/// ground.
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
	/// Refreshes this segment only when its airport membership flips.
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
		// The midpoint plus both node positions are the three probes for airport membership.
		Vector3 position3 = (position + position2) * 0.5f;
		byte airport = GetAirport(position3);
		byte park = GetAirport(position);
		byte park2 = GetAirport(position2);
		// Each probe must be in some airport; different airports at each point still pass.
		bool inAirport = airport != 0 && park != 0 && park2 != 0;
		Notification.ProblemStruct problems = data.m_problems;
		data.m_problems = (inAirport ? Notification.RemoveProblems(data.m_problems, Notification.Problem1.NotInAirportArea) : Notification.AddProblems(data.m_problems, Notification.Problem1.NotInAirportArea));
		Notification.ProblemStruct problems2 = data.m_problems;
		// Notifications are pushed only when the problem set changed.
		if (problems2 != problems)
		{
			Singleton<NetManager>.instance.UpdateSegmentNotifications(segmentID, problems, problems2);
		}
		// Recomputes flags so the Blocked state below matches the new problem set.
		instance.UpdateSegmentFlags(segmentID);
	}

	public override void UpdateSegmentFlags(ushort segmentID, ref NetSegment data)
	{
		base.UpdateSegmentFlags(segmentID, ref data);
		if ((data.m_problems & Notification.Problem1.NotInAirportArea).IsNotNone)
		{
			// The first transition to blocked sets the flag and bumps the modified index; later
			// calls leave both alone.
			if ((data.m_flags & NetSegment.Flags.Blocked) == 0)
			{
				data.m_flags |= NetSegment.Flags.Blocked;
				data.m_modifiedIndex = Singleton<SimulationManager>.instance.m_currentBuildIndex++;
			}
		}
		else
		{
			// Blocked is absent from this mask, so it and any unlisted flag are cleared.
			data.m_flags &= (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Original | NetSegment.Flags.Collapsed | NetSegment.Flags.Invert | NetSegment.Flags.Untouchable | NetSegment.Flags.End | NetSegment.Flags.Bend | NetSegment.Flags.WaitingPath | NetSegment.Flags.PathFailed | NetSegment.Flags.PathLength | NetSegment.Flags.AccessFailed | NetSegment.Flags.TrafficStart | NetSegment.Flags.TrafficEnd | NetSegment.Flags.CrossingStart | NetSegment.Flags.CrossingEnd | NetSegment.Flags.StopRight | NetSegment.Flags.StopLeft | NetSegment.Flags.StopRight2 | NetSegment.Flags.StopLeft2 | NetSegment.Flags.HeavyBan | NetSegment.Flags.Flooded | NetSegment.Flags.BikeBan | NetSegment.Flags.CarBan | NetSegment.Flags.AsymForward | NetSegment.Flags.AsymBackward | NetSegment.Flags.CustomName | NetSegment.Flags.NameVisible1 | NetSegment.Flags.NameVisible2 | NetSegment.Flags.YieldStart | NetSegment.Flags.YieldEnd);
		}
	}

	public override void SimulationStep(ushort segmentID, ref NetSegment data)
	{
		base.SimulationStep(segmentID, ref data);
	}

	/// <summary>
	/// Registers the new segment as a service segment under this prefab's service and sub-service.
	/// </summary>
	public override void CreateSegment(ushort segmentID, ref NetSegment data)
	{
		base.CreateSegment(segmentID, ref data);
		Singleton<NetManager>.instance.AddServiceSegment(segmentID, m_info.m_class.m_service, m_info.m_class.m_subService);
	}

	/// <summary>
	/// Loaded segments are registered too, so they match segments created during play.
	/// </summary>
	public override void SegmentLoaded(ushort segmentID, ref NetSegment data, uint version)
	{
		base.SegmentLoaded(segmentID, ref data, version);
		Singleton<NetManager>.instance.AddServiceSegment(segmentID, m_info.m_class.m_service, m_info.m_class.m_subService);
	}

	/// <summary>
	/// Removes the registration made in CreateSegment or SegmentLoaded before the base release
	/// runs.
	/// </summary>
	public override void ReleaseSegment(ushort segmentID, ref NetSegment data)
	{
		Singleton<NetManager>.instance.RemoveServiceSegment(segmentID, m_info.m_class.m_service, m_info.m_class.m_subService);
        base.ReleaseSegment(segmentID, ref data);
    }
}
