using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Base of the tools on the tool controller's object. Only the controller's current tool is
/// enabled: it gets the frame's input, update and late update on the main thread, its
/// SimulationStep on the simulation thread and its drawing from ToolManager.
/// </summary>
public class ToolBase : MonoBehaviour
{
	/// <summary>
	/// What keeps a tool from doing its work; a tool reports the union of its errors.
	/// </summary>
	[Flags]
	public enum ToolErrors : long
	{
		None = 0L,
		Pending = 1L,
		RaycastFailed = 2L,
		ObjectCollision = 4L,
		OutOfArea = 8L,
		TooManyObjects = 0x10L,
		NotEnoughMoney = 0x20L,
		SlopeTooSteep = 0x40L,
		HeightTooHigh = 0x80L,
		TooShort = 0x100L,
		InvalidShape = 0x200L,
		TooManyConnections = 0x400L,
		CannotUpgrade = 0x800L,
		CannotCrossTrack = 0x1000L,
		RoadsCannotBeConnected = 0x2000L,
		CannotBuildOnWater = 0x4000L,
		ShoreNotFound = 0x8000L,
		AlreadyExists = 0x10000L,
		CannotBePlacedOnThisRoad = 0x20000L,
		NotEnoughDirt = 0x40000L,
		TooMuchDirt = 0x80000L,
		MainBuildingRequired = 0x100000L,
		AdministrationBuildingRequired = 0x200000L,
		CampusAreaRequired = 0x400000L,
		CampusOrRoadRequired = 0x800000L,
		WrongCampusAreaType = 0x1000000L,
		AirportAreaRequired = 0x2000000L,
		TaxiwayCannotConnect = 0x4000000L,
		PedestrianZoneRequired = 0x8000000L,
		MainPedestrianZoneRequired = 0x10000000L
	}

	/// <summary>
	/// Which nets a ray may hit; None in a field means any.
	/// </summary>
	public struct RaycastService
	{
		public ItemClass.Service m_service;

		public ItemClass.SubService m_subService;

		public ItemClass.Layer m_itemLayers;

		public RaycastService(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Layer itemLayers)
		{
			m_service = service;
			m_subService = subService;
			m_itemLayers = itemLayers;
		}
	}

	/// <summary>
	/// A ray from the camera and what it may hit. Flags in the m_ignore* fields hide the items
	/// that carry any of them (All hides every item of the kind).
	/// </summary>
	public struct RaycastInput
	{
		public Ray m_ray;

		public float m_length;

		/// <summary>
		/// What the tool builds; a net's snap height picks the node level the ray snaps to.
		/// </summary>
		public PrefabInfo m_buildObject;

		public RaycastService m_netService;

		public bool m_ignoreTerrain;

		public NetNode.Flags m_ignoreNodeFlags;

		public NetSegment.Flags m_ignoreSegmentFlags;

		public Building.Flags m_ignoreBuildingFlags;

		/// <summary>
		/// In the asset editor: the edited object counts as ground.
		/// </summary>
		public bool m_currentEditObject;

		public RaycastInput(Ray ray, float length)
		{
			m_ray = ray;
			m_length = length;
			m_buildObject = null;
			m_netService = default(RaycastService);
			m_ignoreTerrain = false;
			m_ignoreNodeFlags = NetNode.Flags.None;
			m_ignoreSegmentFlags = NetSegment.Flags.None;
			m_ignoreBuildingFlags = Building.Flags.None;
			m_currentEditObject = false;
		}
	}

	public struct RaycastOutput
	{
		public Vector3 m_hitPos;

		public ushort m_netNode;

		public ushort m_netSegment;

		public ushort m_building;

		/// <summary>
		/// The hit is on the object edited in the asset editor.
		/// </summary>
		public bool m_currentEditObject;
	}

	/// <summary>
	/// Set when the player picks an info view by hand; the current tool then stops forcing its
	/// own view. Choosing another tool clears it.
	/// </summary>
	public static bool OverrideInfoMode;

	// The terrain is sampled every 8 units along the ray, then the crossing is halved down.
	private const float TERRAIN_STEP = 8f;

	private const int TERRAIN_REFINE = 12;

	private static readonly Color s_validColor = new Color(0.4f, 0.7f, 1f, 0.5f);

	private static readonly Color s_warningColor = new Color(1f, 0.8f, 0.2f, 0.5f);

	private static readonly Color s_errorColor = new Color(1f, 0.25f, 0.2f, 0.5f);

	protected ToolController m_toolController;

	private CursorInfo m_cursor;

	// What ShowToolInfo last asked to show beside the cursor.
	private bool m_infoVisible;

	private string m_infoText;

	private Vector3 m_infoPosition;

	/// <summary>
	/// The mouse cursor this tool shows; null for the plain one.
	/// </summary>
	public CursorInfo ToolCursor
	{
		get
		{
			return m_cursor;
		}
		set
		{
			m_cursor = value;
		}
	}

	protected virtual void Awake()
	{
		m_toolController = GetComponent<ToolController>();
		// A tool comes up disabled unless the controller has already picked it.
		if (m_toolController != null && m_toolController.CurrentTool != this)
		{
			base.enabled = false;
		}
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
		m_infoVisible = false;
		m_infoText = null;
	}

	private void OnGUI()
	{
		Event current = Event.current;
		if (current != null)
		{
			OnToolGUI(current);
		}
	}

	private void Update()
	{
		OnToolUpdate();
	}

	private void LateUpdate()
	{
		OnToolLateUpdate();
	}

	protected virtual void OnToolGUI(Event e)
	{
	}

	protected virtual void OnToolUpdate()
	{
	}

	protected virtual void OnToolLateUpdate()
	{
	}

	/// <summary>
	/// Casts this frame's mouse ray from the main camera; false while the mouse is over the UI or
	/// the cursor is hidden, and when there is no camera (the ray then stays as it was).
	/// </summary>
	protected bool UpdateMouseRay(ref Ray ray, ref float length)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return false;
		}
		ray = camera.ScreenPointToRay(Input.mousePosition);
		length = camera.farClipPlane;
		return !m_toolController.IsInsideUI && Cursor.visible;
	}

	/// <summary>
	/// Runs on the simulation thread while this is the current tool.
	/// </summary>
	public virtual void SimulationStep()
	{
	}

	public virtual ToolErrors GetErrors()
	{
		return ToolErrors.None;
	}

	public virtual void RenderGeometry(RenderManager.CameraInfo cameraInfo)
	{
	}

	public virtual void RenderOverlay(RenderManager.CameraInfo cameraInfo)
	{
	}

	protected void ShowToolInfo(bool show, string text, Vector3 worldPos)
	{
		m_infoVisible = show;
		m_infoText = show ? text : null;
		m_infoPosition = worldPos;
	}

	/// <summary>
	/// The colour a tool draws its preview in: error over warning over valid.
	/// </summary>
	protected Color GetToolColor(bool warning, bool error)
	{
		if (error)
		{
			return s_errorColor;
		}
		if (warning)
		{
			return s_warningColor;
		}
		return s_validColor;
	}

	/// <summary>
	/// Switches to the info view the tool works in, unless the player picked another by hand.
	/// Only a change is passed on, so calling it every frame costs nothing.
	/// </summary>
	protected void ForceInfoMode(InfoManager.InfoMode mode, InfoManager.SubInfoMode subMode)
	{
		if (OverrideInfoMode || !Singleton<InfoManager>.exists)
		{
			return;
		}
		InfoManager infoManager = Singleton<InfoManager>.instance;
		if (infoManager.NextMode != mode || infoManager.NextSubMode != subMode)
		{
			infoManager.SetCurrentMode(mode, subMode);
		}
	}

	/// <summary>
	/// Hands each item whose bit is set in the mask to release, and clears the bits of the items
	/// it released (those it returns true for).
	/// </summary>
	protected static void ReleaseMasked(ulong[] mask, Func<ushort, bool> release)
	{
		if (mask == null)
		{
			return;
		}
		for (int i = 0; i < mask.Length; i++)
		{
			ulong bits = mask[i];
			while (bits != 0)
			{
				int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
				bits &= bits - 1;
				if (release((ushort)((i << 6) | bit)))
				{
					mask[i] &= ~(1UL << bit);
				}
			}
		}
	}

	/// <summary>
	/// Casts the ray at the terrain, the nets and the buildings. A node or segment under the ray
	/// wins over a building, a building over the ground; the hit position is where the ray meets
	/// the winner. Things behind the terrain are not hit, except underground nets.
	/// </summary>
	public static bool RayCast(RaycastInput input, out RaycastOutput output)
	{
		output = default(RaycastOutput);
		Vector3 origin = input.m_ray.origin;
		Segment3 ray = new Segment3(origin, origin + input.m_ray.direction * input.m_length);
		float terrainT = 2f;
		if (!input.m_ignoreTerrain && Singleton<TerrainManager>.exists)
		{
			RayCastTerrain(ray, input.m_length, out terrainT);
		}
		float snapElevation = 0f;
		NetInfo buildNet = input.m_buildObject as NetInfo;
		if (buildNet != null && buildNet.m_netAI != null)
		{
			snapElevation = buildNet.m_netAI.GetSnapElevation();
		}
		float nodeT = 2f;
		float segmentT = 2f;
		if (Singleton<NetManager>.exists)
		{
			output.m_netNode = RayCastNodes(ray, input, snapElevation, terrainT, out nodeT);
			output.m_netSegment = RayCastSegments(ray, input, snapElevation, terrainT, out segmentT);
		}
		Vector3 buildingHit = Vector3.zero;
		if (input.m_ignoreBuildingFlags != Building.Flags.All && Singleton<BuildingManager>.exists)
		{
			Segment3 clipped = (terrainT <= 1f) ? new Segment3(ray.a, ray.Position(Mathf.Min(1f, terrainT + 0.001f))) : ray;
			if (Singleton<BuildingManager>.instance.RayCast(clipped, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Layer.None, input.m_ignoreBuildingFlags, out buildingHit, out ushort building))
			{
				output.m_building = building;
				if (input.m_currentEditObject && IsEditObject(building))
				{
					output.m_currentEditObject = true;
				}
			}
		}
		if (output.m_netNode != 0)
		{
			output.m_hitPos = ray.Position(nodeT);
		}
		else if (output.m_netSegment != 0)
		{
			output.m_hitPos = ray.Position(segmentT);
		}
		else if (output.m_building != 0)
		{
			output.m_hitPos = buildingHit;
		}
		else if (terrainT <= 1f)
		{
			output.m_hitPos = ray.Position(terrainT);
		}
		else
		{
			return false;
		}
		return true;
	}

	private static bool IsEditObject(ushort building)
	{
		ToolController properties = Singleton<ToolManager>.exists ? Singleton<ToolManager>.instance.m_properties : null;
		if (properties == null || properties.m_editPrefabInfo == null)
		{
			return false;
		}
		BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[building].Info;
		return info != null && info == properties.m_editPrefabInfo;
	}

	/// <summary>
	/// The first place along the ray where it goes below the ground; t runs from 0 to 1 along
	/// the ray and stays 2 when the ray never meets the ground.
	/// </summary>
	private static bool RayCastTerrain(Segment3 ray, float length, out float t)
	{
		t = 2f;
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		int steps = Mathf.Clamp(Mathf.CeilToInt(length / TERRAIN_STEP), 1, 16384);
		float previousT = 0f;
		float previousAbove = ray.a.y - terrain.SampleRawHeightSmooth(ray.a);
		if (previousAbove <= 0f)
		{
			t = 0f;
			return true;
		}
		for (int i = 1; i <= steps; i++)
		{
			float currentT = (float)i / steps;
			Vector3 position = ray.Position(currentT);
			float above = position.y - terrain.SampleRawHeightSmooth(position);
			if (above <= 0f)
			{
				float low = previousT;
				float high = currentT;
				for (int j = 0; j < TERRAIN_REFINE; j++)
				{
					float middle = (low + high) * 0.5f;
					Vector3 middlePosition = ray.Position(middle);
					if (middlePosition.y - terrain.SampleRawHeightSmooth(middlePosition) > 0f)
					{
						low = middle;
					}
					else
					{
						high = middle;
					}
				}
				t = high;
				return true;
			}
			previousT = currentT;
		}
		return false;
	}

	private static bool ServiceMatches(ItemClass itemClass, RaycastService service)
	{
		if (itemClass == null)
		{
			return false;
		}
		if (service.m_service != ItemClass.Service.None && itemClass.m_service != service.m_service)
		{
			return false;
		}
		if (service.m_subService != ItemClass.SubService.None && itemClass.m_subService != service.m_subService)
		{
			return false;
		}
		return service.m_itemLayers == ItemClass.Layer.None || (itemClass.m_layer & service.m_itemLayers) != ItemClass.Layer.None;
	}

	// A net behind the ground can only be hit when it runs underground.
	private static bool Hidden(NetInfo info, float t, float terrainT)
	{
		return t > terrainT + 0.001f && !info.m_netAI.IsUnderground();
	}

	/// <summary>
	/// The node under the ray with the lowest priority (nearest first on a tie); 0 for none.
	/// </summary>
	private static ushort RayCastNodes(Segment3 ray, RaycastInput input, float snapElevation, float terrainT, out float bestT)
	{
		bestT = 2f;
		if (input.m_ignoreNodeFlags == NetNode.Flags.All)
		{
			return 0;
		}
		NetManager netManager = Singleton<NetManager>.instance;
		NetNode[] nodes = netManager.m_nodes.m_buffer;
		float bestPriority = float.MaxValue;
		ushort best = 0;
		for (int i = 1; i < nodes.Length; i++)
		{
			NetNode.Flags flags = nodes[i].m_flags;
			if ((flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) != NetNode.Flags.Created || (flags & input.m_ignoreNodeFlags) != NetNode.Flags.None)
			{
				continue;
			}
			NetInfo info = nodes[i].Info;
			if (info == null || !ServiceMatches(info.m_class, input.m_netService))
			{
				continue;
			}
			if (nodes[i].RayCast(ray, snapElevation, out float t, out float priority) && !Hidden(info, t, terrainT) && (priority < bestPriority || (priority == bestPriority && t < bestT)))
			{
				bestPriority = priority;
				bestT = t;
				best = (ushort)i;
			}
		}
		return best;
	}

	/// <summary>
	/// The segment under the ray with the lowest priority (nearest first on a tie); 0 for none.
	/// </summary>
	private static ushort RayCastSegments(Segment3 ray, RaycastInput input, float snapElevation, float terrainT, out float bestT)
	{
		bestT = 2f;
		if (input.m_ignoreSegmentFlags == NetSegment.Flags.All)
		{
			return 0;
		}
		NetManager netManager = Singleton<NetManager>.instance;
		NetSegment[] segments = netManager.m_segments.m_buffer;
		float bestPriority = float.MaxValue;
		ushort best = 0;
		for (int i = 1; i < segments.Length; i++)
		{
			NetSegment.Flags flags = segments[i].m_flags;
			if ((flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created || (flags & input.m_ignoreSegmentFlags) != NetSegment.Flags.None)
			{
				continue;
			}
			NetInfo info = segments[i].Info;
			if (info == null || !ServiceMatches(info.m_class, input.m_netService))
			{
				continue;
			}
			if (segments[i].RayCast((ushort)i, ray, snapElevation, false, out float t, out float priority) && !Hidden(info, t, terrainT) && (priority < bestPriority || (priority == bestPriority && t < bestT)))
			{
				bestPriority = priority;
				bestT = t;
				best = (ushort)i;
			}
		}
		return best;
	}
}
