using System;
using ColossalFramework;

/// <summary>
/// A fishing harbour: its boats follow a fishing route (fishing nets laid from the harbour's
/// nodes) and land fish (m_outputResource) into its store.
/// </summary>
public class FishingHarborAI : PlayerBuildingAI
{
	public int m_storageBufferSize = 20000;

	public TransferManager.TransferReason m_outputResource = TransferManager.TransferReason.Fish;

	/// <summary>
	/// Whether a fishing route leaves any node of the harbour.
	/// </summary>
	public bool HasFishingRouteSegments(ushort buildingID, ref Building data)
	{
		return FindRouteSegment(ref data) != 0;
	}

	/// <summary>
	/// Removes the harbour's fishing route, segment by segment: the route's nodes go with their
	/// last segment, the harbour's own nodes stay.
	/// </summary>
	public void DeleteFishingRoute(ushort buildingID, ref Building data, BulldozeTool tool)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		int guard = 0;
		ushort segment;
		while ((segment = FindRouteSegment(ref data)) != 0)
		{
			ushort startNode = netManager.m_segments.m_buffer[segment].m_startNode;
			ushort endNode = netManager.m_segments.m_buffer[segment].m_endNode;
			netManager.ReleaseSegment(segment, true);
			ReleaseLooseNode(ref data, startNode);
			ReleaseLooseNode(ref data, endNode);
			if (++guard > 1024)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	private static void ReleaseLooseNode(ref Building data, ushort node)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		if (node != 0 && !data.ContainsNode(node) && netManager.m_nodes.m_buffer[node].m_flags != NetNode.Flags.None && netManager.m_nodes.m_buffer[node].CountSegments() == 0)
		{
			netManager.ReleaseNode(node);
		}
	}

	private static ushort FindRouteSegment(ref Building data)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		ushort node = data.m_netNode;
		int guard = 0;
		while (node != 0)
		{
			for (int i = 0; i < 8; i++)
			{
				ushort segment = netManager.m_nodes.m_buffer[node].GetSegment(i);
				if (segment == 0)
				{
					continue;
				}
				NetInfo info = netManager.m_segments.m_buffer[segment].Info;
				if ((object)info != null && info.m_class != null && info.m_class.m_service == ItemClass.Service.Fishing)
				{
					return segment;
				}
			}
			node = netManager.m_nodes.m_buffer[node].m_nextBuildingNode;
			if (++guard > 32768)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		return 0;
	}
}
