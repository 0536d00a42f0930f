/*
 * The main thread's late update refreshes the mouse ray, and SimulationStep raycasts with it. The
 * step stores the hovered segment, or else the building FindParentBuilding returns for the hit,
 * under m_hoverLock. A left click outside the UI queues DeleteHovered with the simulation manager.
 * DeleteHovered reads both ids under the same lock and prefers the segment. The delete helpers
 * check flags again before releasing and playing the bulldoze effect.
 */
using System.Collections;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Removes what the cursor is on: a building (with the building it is part of) or a segment of
/// a net. The simulation step finds it; a click releases it on the simulation thread.
/// </summary>
public class BulldozeTool : ToolBase
{
	/// <summary>
	/// Guards the two hover ids, which the simulation step writes and the overlay drawing and the
	/// queued delete read.
	/// </summary>
	private readonly object m_hoverLock = new object();

	private ushort m_hoverBuilding;

	private ushort m_hoverSegment;

	private Vector3 m_mousePosition;

	private Ray m_mouseRay;

	private float m_mouseRayLength;

	/// <summary>
	/// While this is false, the step stores zero for both hover ids.
	/// </summary>
	private bool m_mouseRayValid;

	protected override void OnDisable()
	{
		base.OnDisable();
		ToolCursor = null;
		m_mouseRayValid = false;
		// Once these are cleared, a delete that runs after the tool is switched off finds both ids
		// zero and does nothing.
		lock (m_hoverLock)
		{
			m_hoverBuilding = 0;
			m_hoverSegment = 0;
		}
	}

	protected override void OnToolGUI(Event e)
	{
		if (!m_toolController.IsInsideUI && e.type == EventType.MouseDown && e.button == 0)
		{
			Singleton<SimulationManager>.instance.AddAction(DeleteHovered());
		}
	}

	protected override void OnToolLateUpdate()
	{
		m_mouseRayValid = UpdateMouseRay(ref m_mouseRay, ref m_mouseRayLength);
	}

	public override void SimulationStep()
	{
		ushort building = 0;
		ushort segment = 0;
		RaycastInput input = new RaycastInput(m_mouseRay, m_mouseRayLength);
		input.m_ignoreNodeFlags = NetNode.Flags.All;
		// Nodes are ignored, as are segments flagged untouchable and hidden buildings.
		input.m_ignoreSegmentFlags = NetSegment.Flags.Untouchable;
		input.m_ignoreBuildingFlags = Building.Flags.Hidden;
		if (m_mouseRayValid && RayCast(input, out RaycastOutput output))
		{
			m_mousePosition = output.m_hitPos;
			// A segment hit wins over a building hit, so at most one of the two ids is set.
			if (output.m_netSegment != 0)
			{
				segment = output.m_netSegment;
			}
			else if (output.m_building != 0)
			{
				building = Building.FindParentBuilding(output.m_building);
			}
		}
		lock (m_hoverLock)
		{
			m_hoverBuilding = building;
			m_hoverSegment = segment;
		}
	}

	public override void RenderOverlay(RenderManager.CameraInfo cameraInfo)
	{
		ushort segment;
		lock (m_hoverLock)
		{
			segment = m_hoverSegment;
		}
		// Only a hovered segment gets an outline here; a hovered building gets none.
		if (segment != 0 && !m_toolController.IsInsideUI && Cursor.visible)
		{
			Color color = GetToolColor(true, false);
			NetTool.RenderOverlay(cameraInfo, ref Singleton<NetManager>.instance.m_segments.m_buffer[segment], color, color);
		}
		base.RenderOverlay(cameraInfo);
	}

	private IEnumerator DeleteHovered()
	{
		ushort building;
		ushort segment;
		lock (m_hoverLock)
		{
			building = m_hoverBuilding;
			segment = m_hoverSegment;
		}
		// The segment is tried first, matching the step, which never sets both ids.
		if (segment != 0)
		{
			DeleteSegment(segment);
		}
		else if (building != 0)
		{
			DeleteBuilding(building);
		}
		yield return 0;
	}

	private static void DeleteBuilding(ushort building)
	{
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		// Proceeds only when Created is set and both Deleted and Untouchable are clear.
		if ((buildingManager.m_buildings.m_buffer[building].m_flags & (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Untouchable)) != Building.Flags.Created)
		{
			return;
		}
		// These are read before ReleaseBuilding, so the effect gets the values the building had.
		BuildingInfo info = buildingManager.m_buildings.m_buffer[building].Info;
		Vector3 position = buildingManager.m_buildings.m_buffer[building].m_position;
		float angle = buildingManager.m_buildings.m_buffer[building].m_angle;
		int width = buildingManager.m_buildings.m_buffer[building].m_width;
		int length = buildingManager.m_buildings.m_buffer[building].m_length;
		buildingManager.ReleaseBuilding(building);
		// Id 0 spawns the effect at the area without an instance; bulldozing true with collapse
		// false picks m_bulldozeEffect.
		BuildingTool.DispatchPlacementEffect(info, 0, position, angle, width, length, true, false);
	}

	private static void DeleteSegment(ushort segment)
	{
		NetManager netManager = Singleton<NetManager>.instance;
		NetSegment data = netManager.m_segments.m_buffer[segment];
		// Proceeds only for a created segment that is neither deleted nor untouchable.
		if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Untouchable)) != NetSegment.Flags.Created)
		{
			return;
		}
		NetInfo info = data.Info;
		Vector3 start = netManager.m_nodes.m_buffer[data.m_startNode].m_position;
		Vector3 end = netManager.m_nodes.m_buffer[data.m_endNode].m_position;
		// The end positions and directions give the curve's middle points, which the effect
		// follows.
		NetSegment.CalculateMiddlePoints(start, data.m_startDirection, end, data.m_endDirection, true, true, out Vector3 middle1, out Vector3 middle2);
		netManager.ReleaseSegment(segment, false);
		// The half width falls back to 8 when the segment has no info.
		NetTool.DispatchPlacementEffect(start, middle1, middle2, end, (info != null) ? info.m_halfWidth : 8f, true);
	}
}
