using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The tool in use when no other is chosen: it follows what is under the cursor, opens its info
/// panel on a click, and works the junction buttons that some nets draw on their nodes.
/// </summary>
public class DefaultTool : ToolBase
{
	private readonly object m_hoverLock = new object();

	private InstanceID m_hoverInstance;

	// The button of the hovered node the cursor is on, as NetAI.RayCastNodeButton numbers it.
	private int m_subHoverIndex;

	private Vector3 m_mousePosition;

	private Ray m_mouseRay;

	private float m_mouseRayLength;

	private bool m_mouseRayValid;

	protected override void OnDisable()
	{
		base.OnDisable();
		lock (m_hoverLock)
		{
			m_hoverInstance = InstanceID.Empty;
			m_subHoverIndex = 0;
		}
		m_mouseRayValid = false;
	}

	protected override void OnToolGUI(Event e)
	{
		if (m_toolController.IsInsideUI || e.type != EventType.MouseDown || e.button != 0)
		{
			return;
		}
		GetHoverInstance(out InstanceID instance, out int subIndex);
		ushort node = instance.NetNode;
		if (node != 0 && subIndex != 0)
		{
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				NetManager netManager = Singleton<NetManager>.instance;
				NetInfo info = netManager.m_nodes.m_buffer[node].Info;
				if (info != null)
				{
					info.m_netAI.ClickNodeButton(node, ref netManager.m_nodes.m_buffer[node], subIndex);
				}
			});
		}
		else if (!instance.IsEmpty)
		{
			OpenWorldInfoPanel(instance, m_mousePosition);
		}
		else
		{
			WorldInfoPanel.HideAllWorldInfoPanels();
		}
	}

	protected override void OnToolLateUpdate()
	{
		m_mouseRayValid = UpdateMouseRay(ref m_mouseRay, ref m_mouseRayLength);
	}

	public override void SimulationStep()
	{
		InstanceID hover = InstanceID.Empty;
		int subIndex = 0;
		RaycastInput input = new RaycastInput(m_mouseRay, m_mouseRayLength);
		input.m_ignoreSegmentFlags = NetSegment.Flags.Untouchable;
		input.m_ignoreBuildingFlags = Building.Flags.Hidden;
		if (m_mouseRayValid && RayCast(input, out RaycastOutput output))
		{
			m_mousePosition = output.m_hitPos;
			Segment3 ray = new Segment3(m_mouseRay.origin, m_mouseRay.origin + m_mouseRay.direction * m_mouseRayLength);
			NetManager netManager = Singleton<NetManager>.instance;
			if (output.m_netNode != 0)
			{
				hover.NetNode = output.m_netNode;
				subIndex = NodeButton(output.m_netNode, ray);
			}
			else if (output.m_netSegment != 0)
			{
				// A junction button may stick out over the end of a segment.
				ushort startNode = netManager.m_segments.m_buffer[output.m_netSegment].m_startNode;
				ushort endNode = netManager.m_segments.m_buffer[output.m_netSegment].m_endNode;
				if ((subIndex = NodeButton(startNode, ray)) != 0)
				{
					hover.NetNode = startNode;
				}
				else if ((subIndex = NodeButton(endNode, ray)) != 0)
				{
					hover.NetNode = endNode;
				}
				else
				{
					hover.NetSegment = output.m_netSegment;
				}
			}
			else if (output.m_building != 0)
			{
				hover.Building = Building.FindParentBuilding(output.m_building);
			}
		}
		lock (m_hoverLock)
		{
			m_hoverInstance = hover;
			m_subHoverIndex = subIndex;
		}
	}

	private static int NodeButton(ushort node, Segment3 ray)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		NetInfo info = netManager.m_nodes.m_buffer[node].Info;
		if (info == null)
		{
			return 0;
		}
		return info.m_netAI.RayCastNodeButton(node, ref netManager.m_nodes.m_buffer[node], ray);
	}

	/// <summary>
	/// What the cursor is on, and which of a node's buttons (0 for none).
	/// </summary>
	public void GetHoverInstance(out InstanceID instance, out int subIndex)
	{
		lock (m_hoverLock)
		{
			instance = m_hoverInstance;
			subIndex = m_subHoverIndex;
		}
	}

	/// <summary>
	/// Shows the info panel of a district or an area at the position; the other panels close.
	/// </summary>
	public static void OpenWorldInfoPanel(InstanceID id, Vector3 position)
	{
		if (id.District != 0)
		{
			WorldInfoPanel.Show<DistrictWorldInfoPanel>(position, id);
		}
		else if (id.Park != 0)
		{
			DistrictPark park = Singleton<DistrictManager>.instance.m_parks.m_buffer[id.Park];
			if (park.IsIndustry)
			{
				WorldInfoPanel.Show<IndustryWorldInfoPanel>(position, id);
			}
			else if (park.IsCampus)
			{
				WorldInfoPanel.Show<CampusWorldInfoPanel>(position, id);
			}
			else if (park.IsAirport)
			{
				WorldInfoPanel.Show<AirportWorldInfoPanel>(position, id);
			}
			else if (park.IsPedestrianZone)
			{
				WorldInfoPanel.Show<PedestrianZoneWorldInfoPanel>(position, id);
			}
			else
			{
				WorldInfoPanel.Show<ParkWorldInfoPanel>(position, id);
			}
		}
		else
		{
			WorldInfoPanel.HideAllWorldInfoPanels();
		}
	}

	/// <summary>
	/// The other half of a net that is built as two segments (RequireDoubleSegments): the segment
	/// of the same net across a node that joins only the two; 0 when there is none.
	/// </summary>
	public static ushort FindSecondarySegment(ushort segment)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		NetInfo info = netManager.m_segments.m_buffer[segment].Info;
		if (info == null || !info.m_netAI.RequireDoubleSegments())
		{
			return 0;
		}
		ushort other = OtherSegment(netManager.m_segments.m_buffer[segment].m_startNode, segment, info);
		if (other == 0)
		{
			other = OtherSegment(netManager.m_segments.m_buffer[segment].m_endNode, segment, info);
		}
		return other;
	}

	private static ushort OtherSegment(ushort node, ushort segment, NetInfo info)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		if (node == 0 || netManager.m_nodes.m_buffer[node].CountSegments() != 2)
		{
			return 0;
		}
		for (int i = 0; i < 8; i++)
		{
			ushort other = netManager.m_nodes.m_buffer[node].GetSegment(i);
			if (other != 0 && other != segment && netManager.m_segments.m_buffer[other].Info == info)
			{
				return other;
			}
		}
		return 0;
	}

	/// <summary>
	/// The segment lies outside the area the city owns.
	/// </summary>
	public static bool IsOutOfCityArea(ushort segment)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		GameAreaManager areaManager = Singleton<GameAreaManager>.instance;
		Vector3 start = netManager.m_nodes.m_buffer[netManager.m_segments.m_buffer[segment].m_startNode].m_position;
		Vector3 end = netManager.m_nodes.m_buffer[netManager.m_segments.m_buffer[segment].m_endNode].m_position;
		return areaManager.PointOutOfArea(start) && areaManager.PointOutOfArea(end);
	}
}
