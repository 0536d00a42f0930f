/*
 * Chooses which train track variant a placed segment uses and enforces the rules around those
 * variants. GetInfo picks a connected, tunnel, slope, bridge, elevated or ground variant from
 * elevation, length, curvature and outside-connection state, and adds height or connection errors
 * along the way. GetElevationLimits and SupportUnderground allow tunnels only in game or asset
 * mode. CheckBuildPosition and CanUpgradeTo both refuse turning a segment into one of this AI's
 * own variants, and the build check also forbids joining metro, tram or trolleybus segments.
 */
using ColossalFramework;

public class TrainTrackAI : TrainTrackBaseAI
{
	/// <summary>
	/// Each variant may be null; GetInfo skips a null variant and moves on to the next rule.
	/// </summary>
	public NetInfo m_connectedInfo;

	public NetInfo m_connectedElevatedInfo;

	public NetInfo m_elevatedInfo;

	public NetInfo m_bridgeInfo;

	public NetInfo m_slopeInfo;

	public NetInfo m_tunnelInfo;

	public override void GetPlacementInfoMode(out global::InfoManager.InfoMode mode, out global::InfoManager.SubInfoMode subMode, float elevation)
	{
		// Placements deeper than -8 switch to the underground info view.
		if (elevation < -8f)
		{
			mode = global::InfoManager.InfoMode.Underground;
			subMode = global::InfoManager.SubInfoMode.Default;
		}
		else
		{
			mode = global::InfoManager.InfoMode.None;
			subMode = global::InfoManager.SubInfoMode.Default;
		}
	}

	public override void CreateSegment(ushort segmentID, ref NetSegment data)
	{
		base.CreateSegment(segmentID, ref data);
	}

	public override void GetElevationLimits(out int min, out int max)
	{
		// The limit can go down to -3 only when a tunnel variant exists and the tool mode includes
		// game or asset availability; it can go up to 5 only with an elevated or bridge variant.
		min = ((m_tunnelInfo != null && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != 0) ? (-3) : 0);
		max = ((m_elevatedInfo != null || m_bridgeInfo != null) ? 5 : 0);
	}

	public override NetInfo GetInfo(float minElevation, float maxElevation, float length, bool incoming, bool outgoing, bool curved, bool enableDouble, ref ToolBase.ToolErrors errors)
	{
		if (incoming || outgoing)
		{
			// Outside connections are capped at four per direction; reaching the cap flags
			// TooManyConnections but still returns a connected variant if one exists.
			Singleton<BuildingManager>.instance.CalculateOutsideConnectionCount(m_info.m_class.m_service, m_info.m_class.m_subService, out var inCount, out var outCount);
			if ((incoming && inCount >= 4) || (outgoing && outCount >= 4))
			{
				errors |= ToolBase.ToolErrors.TooManyConnections;
			}
			if (m_connectedElevatedInfo != null && maxElevation > 0.1f)
			{
				return m_connectedElevatedInfo;
			}
			// Without a connected variant, the choice falls through to the normal elevation rules
			// below.
			if (m_connectedInfo != null)
			{
				return m_connectedInfo;
			}
		}
		if (maxElevation > 255f)
		{
			errors |= ToolBase.ToolErrors.HeightTooHigh;
		}
		// Tunnel and slope variants need game or asset mode; a tunnel needs the whole segment
		// below -8, a slope only its lowest end, so min -12 with max -2 gives a slope and min -12
		// with max -9 gives a tunnel.
		if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != 0)
		{
			if (m_tunnelInfo != null && maxElevation < -8f)
			{
				return m_tunnelInfo;
			}
			if (m_slopeInfo != null && minElevation < -8f)
			{
				return m_slopeInfo;
			}
		}
		// A bridge needs a height above 25, a length above 45 and a straight segment, with double
		// segments enabled unless the bridge does not require them; otherwise the elevated variant
		// is used from just above ground.
		if (m_bridgeInfo != null && maxElevation > 25f && length > 45f && !curved && (enableDouble || !m_bridgeInfo.m_netAI.RequireDoubleSegments()))
		{
			return m_bridgeInfo;
		}
		if (m_elevatedInfo != null && maxElevation > 0.1f)
		{
			return m_elevatedInfo;
		}
		// Staying on ground track above 8 is an error, as is any height over 255 checked earlier.
		if (maxElevation > 8f)
		{
			errors |= ToolBase.ToolErrors.HeightTooHigh;
		}
		return m_info;
	}

	public override float GetNodeInfoPriority(ushort segmentID, ref NetSegment data)
	{
		// Priority tiers are untouchable segments first (13000), then segments touching an outside
		// node (12000), then all others (11000); the half width breaks ties within a tier.
		if ((data.m_flags & NetSegment.Flags.Untouchable) != 0)
		{
			return m_info.m_halfWidth + 13000f;
		}
		if ((Singleton<NetManager>.instance.m_nodes.m_buffer[data.m_startNode].m_flags & NetNode.Flags.Outside) != 0)
		{
			return m_info.m_halfWidth + 12000f;
		}
		if ((Singleton<NetManager>.instance.m_nodes.m_buffer[data.m_endNode].m_flags & NetNode.Flags.Outside) != 0)
		{
			return m_info.m_halfWidth + 12000f;
		}
		return m_info.m_halfWidth + 11000f;
	}

	public override bool DisplayTempSegment()
	{
		return false;
	}

	public override bool SupportUnderground()
	{
		if (m_tunnelInfo != null)
		{
			return (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != 0;
		}
		return false;
	}

	public override ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out UnityEngine.Vector3 ownerPosition, out UnityEngine.Vector3 ownerDirection, out int productionRate)
	{
		ToolBase.ToolErrors toolErrors = base.CheckBuildPosition(test, visualize, overlay, autofix, ref startPoint, ref middlePoint, ref endPoint, out ownerBuilding, out ownerPosition, out ownerDirection, out productionRate);
		if (test)
		{
			NetManager instance = Singleton<NetManager>.instance;
			ushort segment = middlePoint.m_segment;
			// The middle segment is ignored when it is also the start or end segment, and a
			// collapsed segment is not checked.
			if (startPoint.m_segment == segment || endPoint.m_segment == segment)
			{
				segment = 0;
			}
			if (segment != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Collapsed) == 0)
			{
				NetInfo info = instance.m_segments.m_buffer[segment].Info;
				// Building over one of this AI's own variants is reported as CannotUpgrade;
				// CanUpgradeTo checks the same five fields.
				if (m_connectedInfo == info)
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
				if (m_elevatedInfo == info)
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
				if (m_bridgeInfo == info)
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
				if (m_tunnelInfo == info)
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
				if (m_slopeInfo == info)
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
			}
			// A start node fails if any of its up to eight segments carries metro, tram or
			// trolleybus vehicles; without a node, the snapped segment itself is checked. The end
			// point is handled the same way below.
			if (startPoint.m_node != 0)
			{
				for (int i = 0; i < 8; i++)
				{
					ushort startSegment = instance.m_nodes.m_buffer[startPoint.m_node].GetSegment(i);
					if (startSegment != 0)
					{
						NetInfo startInfo = instance.m_segments.m_buffer[startSegment].Info;
						if ((startInfo.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != 0)
						{
							toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
						}
					}
				}
			}
			else if (startPoint.m_segment != 0)
			{
				NetInfo startInfo = instance.m_segments.m_buffer[startPoint.m_segment].Info;
				if ((startInfo.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != 0)
				{
					toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
				}
			}
			if (endPoint.m_node != 0)
			{
				for (int j = 0; j < 8; j++)
				{
					ushort endSegment = instance.m_nodes.m_buffer[endPoint.m_node].GetSegment(j);
					if (endSegment != 0)
					{
						NetInfo endInfo = instance.m_segments.m_buffer[endSegment].Info;
						if ((endInfo.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != 0)
						{
							toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
						}
					}
				}
			}
			else if (endPoint.m_segment != 0)
			{
				NetInfo endInfo = instance.m_segments.m_buffer[endPoint.m_segment].Info;
				if ((endInfo.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != 0)
				{
					toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
				}
			}
		}
		return toolErrors;
	}

	public override bool CanUpgradeTo(NetInfo info)
	{
		// Returns false for each of the five variant infos, so none of them is offered as an
		// upgrade target; any other info is left to the base rule.
		if (m_connectedInfo == info)
		{
			return false;
		}
		if (m_elevatedInfo == info)
		{
			return false;
		}
		if (m_bridgeInfo == info)
		{
			return false;
		}
		if (m_tunnelInfo == info)
		{
			return false;
		}
		if (m_slopeInfo == info)
		{
			return false;
		}
		return base.CanUpgradeTo(info);
	}
}
