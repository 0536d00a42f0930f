using System;
using System.Collections;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using UnityEngine;

/// <summary>
/// Places the chosen building where the cursor is, or moves an existing one (m_relocate). The
/// simulation step tests the spot; a click builds there through BuildingManager.CreateBuilding
/// (or RelocateBuilding) once the test found no error, and charges the construction cost.
/// </summary>
public class BuildingTool : ToolBase
{
	public delegate void RelocateCompleted(InstanceID newID);

	public BuildingInfo m_prefab;

	/// <summary>
	/// The building being moved; 0 when a new one is placed.
	/// </summary>
	public ushort m_relocate;

	/// <summary>
	/// Called on the main thread when a move ends: with the moved building, or empty when it was
	/// cancelled.
	/// </summary>
	public RelocateCompleted m_relocateCompleted;

	// The lot's front faces the road; the tool keeps the angle the player last turned it to.
	private float m_angle;

	private Ray m_mouseRay;

	private float m_mouseRayLength;

	private bool m_mouseRayValid;

	// What the last simulation step worked out, read by the click on the simulation thread and by
	// the drawing on the main thread.
	private readonly object m_cacheLock = new object();

	private Vector3 m_cachedPosition;

	private float m_cachedAngle;

	private ToolErrors m_placementErrors = ToolErrors.Pending;

	private int m_constructionCost;

	protected override void OnEnable()
	{
		base.OnEnable();
		m_toolController.ClearColliding();
		lock (m_cacheLock)
		{
			m_placementErrors = ToolErrors.Pending;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ToolCursor = null;
		m_mouseRayValid = false;
		lock (m_cacheLock)
		{
			m_placementErrors = ToolErrors.Pending;
		}
	}

	protected override void OnToolGUI(Event e)
	{
		if (!m_toolController.IsInsideUI && e.type == EventType.MouseDown && e.button == 0)
		{
			Singleton<SimulationManager>.instance.AddAction(CreateBuilding());
		}
	}

	protected override void OnToolUpdate()
	{
		int cost;
		Vector3 position;
		lock (m_cacheLock)
		{
			cost = m_constructionCost;
			position = m_cachedPosition;
		}
		if (m_toolController.IsInsideUI || !Cursor.visible || CurrentInfo == null)
		{
			ShowToolInfo(false, null, position);
		}
		else if ((m_toolController.m_mode & ItemClass.Availability.Game) != 0 && cost != 0)
		{
			ShowToolInfo(true, StringUtils.SafeFormat(ColossalFramework.Globalization.Locale.Get("TOOL_CONSTRUCTION_COST"), cost / 100), position);
		}
		else
		{
			ShowToolInfo(true, null, position);
		}
	}

	protected override void OnToolLateUpdate()
	{
		m_mouseRayValid = UpdateMouseRay(ref m_mouseRay, ref m_mouseRayLength);
	}

	public override ToolErrors GetErrors()
	{
		lock (m_cacheLock)
		{
			return m_placementErrors;
		}
	}

	public override void RenderOverlay(RenderManager.CameraInfo cameraInfo)
	{
		BuildingInfo info = CurrentInfo;
		if (info != null && !m_toolController.IsInsideUI && Cursor.visible)
		{
			ToolErrors errors = GetErrors();
			Color color = GetToolColor(false, errors != ToolErrors.None);
			m_toolController.RenderColliding(cameraInfo, color, GetToolColor(true, false), color, GetToolColor(true, false), 0, m_relocate);
		}
		base.RenderOverlay(cameraInfo);
	}

	// The building being placed: the chosen prefab, or the one being moved.
	private BuildingInfo CurrentInfo
	{
		get
		{
			ushort relocate = m_relocate;
			if (relocate != 0)
			{
				return Singleton<BuildingManager>.instance.m_buildings.m_buffer[relocate].Info;
			}
			return m_prefab;
		}
	}

	public override void SimulationStep()
	{
		BuildingInfo info = CurrentInfo;
		ushort relocate = m_relocate;
		ToolErrors errors;
		Vector3 position = Vector3.zero;
		float angle = m_angle;
		int cost = 0;
		if (info == null)
		{
			errors = ToolErrors.Pending;
		}
		else
		{
			RaycastInput input = new RaycastInput(m_mouseRay, m_mouseRayLength);
			input.m_ignoreNodeFlags = NetNode.Flags.All;
			input.m_ignoreSegmentFlags = NetSegment.Flags.All;
			input.m_ignoreBuildingFlags = Building.Flags.All;
			if (m_mouseRayValid && RayCast(input, out RaycastOutput output))
			{
				position = output.m_hitPos;
				errors = TestPlacement(info, relocate, ref position, ref angle, out cost);
			}
			else
			{
				errors = ToolErrors.RaycastFailed;
			}
		}
		lock (m_cacheLock)
		{
			m_placementErrors = errors;
			m_cachedPosition = position;
			m_cachedAngle = angle;
			m_constructionCost = cost;
		}
	}

	/// <summary>
	/// What keeps the building from standing at the spot: its AI's own rules, what its lot
	/// overlaps, the city's area, the limit of buildings and the money.
	/// </summary>
	private ToolErrors TestPlacement(BuildingInfo info, ushort relocate, ref Vector3 position, ref float angle, out int cost)
	{
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		position.y = terrain.SampleRawHeightSmooth(position);
		float waterHeight = terrain.SampleRawHeightSmoothWithWater(position, false, 0f);
		Segment3 connectionSegment = default(Segment3);
		ToolErrors errors = info.m_buildingAI.CheckBuildPosition(relocate, ref position, ref angle, waterHeight, 0f, ref connectionSegment, out _, out cost);
		if (relocate != 0)
		{
			cost = info.m_buildingAI.GetRelocationCost();
		}
		Quad2 quad = LotQuad(position, angle, info.m_cellWidth, info.m_cellLength);
		float maxY = position.y + ((info.m_generatedInfo != null) ? Mathf.Max(1f, info.m_generatedInfo.m_max.y) : 10f);
		m_toolController.BeginColliding(out ulong[] collidingSegments, out ulong[] collidingBuildings);
		try
		{
			Singleton<NetManager>.instance.OverlapQuad(quad, position.y, maxY, ItemClass.CollisionType.Terrain, info.m_class.m_layer, 0, 0, 0, collidingSegments);
			Singleton<BuildingManager>.instance.OverlapQuad(quad, position.y, maxY, ItemClass.CollisionType.Terrain, info.m_class.m_layer, relocate, 0, 0, collidingBuildings);
			IgnoreRelocateSegments(relocate, collidingSegments, collidingBuildings);
			if (CheckCollidingSegments(collidingSegments) || CheckCollidingBuildings(info, collidingBuildings, collidingSegments))
			{
				errors |= ToolErrors.ObjectCollision;
			}
		}
		finally
		{
			m_toolController.EndColliding();
		}
		ItemClass.Availability mode = m_toolController.m_mode;
		if ((mode & ItemClass.Availability.AssetEditor) == 0 && Singleton<GameAreaManager>.instance.QuadOutOfArea(quad))
		{
			errors |= ToolErrors.OutOfArea;
		}
		if (relocate == 0 && !Singleton<BuildingManager>.instance.CheckLimits())
		{
			errors |= ToolErrors.TooManyObjects;
		}
		if ((mode & ItemClass.Availability.Game) != 0 && cost != 0 && Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, cost) != cost)
		{
			errors |= ToolErrors.NotEnoughMoney;
		}
		return errors;
	}

	// The lot of Width x Length cells of 8 units around the position, half a unit in from its
	// edges so that neighbours touching it don't collide.
	private static Quad2 LotQuad(Vector3 position, float angle, int width, int length)
	{
		Vector3 forward = new Vector3(0f - Mathf.Sin(angle), 0f, Mathf.Cos(angle));
		Vector3 right = new Vector3(forward.z, 0f, 0f - forward.x);
		Vector3 halfWidth = right * (width * 4f - 0.5f);
		Vector3 halfLength = forward * (length * 4f - 0.5f);
		return Quad2.XZ(position - halfWidth - halfLength, position + halfWidth - halfLength, position + halfWidth + halfLength, position - halfWidth + halfLength);
	}

	// A colliding segment stands in the way unless it is the ruin of a collapsed road.
	private static bool CheckCollidingSegments(ulong[] segmentMask)
	{
		NetSegment[] segments = Singleton<NetManager>.instance.m_segments.m_buffer;
		for (int i = 0; i < segmentMask.Length; i++)
		{
			ulong bits = segmentMask[i];
			while (bits != 0)
			{
				int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
				bits &= bits - 1;
				NetSegment.Flags flags = segments[(i << 6) | bit].m_flags;
				if ((flags & NetSegment.Flags.Collapsed) == 0 || (flags & NetSegment.Flags.Untouchable) != 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Builds (or moves) the building at the tested spot when the test found no error.
	/// </summary>
	private IEnumerator CreateBuilding()
	{
		BuildingInfo info = CurrentInfo;
		ushort relocate = m_relocate;
		ToolErrors errors;
		Vector3 position;
		float angle;
		int cost;
		lock (m_cacheLock)
		{
			errors = m_placementErrors;
			position = m_cachedPosition;
			angle = m_cachedAngle;
			cost = m_constructionCost;
		}
		if (info != null && errors == ToolErrors.None && Charge(info, cost))
		{
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			SimulationManager simulationManager = Singleton<SimulationManager>.instance;
			if (relocate != 0)
			{
				buildingManager.RelocateBuilding(relocate, position, angle);
				DispatchPlacementEffect(info, relocate, position, angle, info.m_cellWidth, info.m_cellLength, false, false);
				m_relocate = 0;
				InstanceID moved = InstanceID.Empty;
				moved.Building = relocate;
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					OnRelocateCompleted(moved);
				});
			}
			else if (buildingManager.CreateBuilding(out ushort building, ref simulationManager.m_randomizer, info, position, angle, 0, simulationManager.m_currentBuildIndex))
			{
				simulationManager.m_currentBuildIndex++;
				DispatchPlacementEffect(info, building, position, angle, info.m_cellWidth, info.m_cellLength, false, false);
			}
		}
		yield return 0;
	}

	// Takes the cost in the game; false when the city can't pay all of it.
	private bool Charge(BuildingInfo info, int cost)
	{
		if ((m_toolController.m_mode & ItemClass.Availability.Game) == 0 || cost == 0)
		{
			return true;
		}
		return Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, cost, info.m_class) == cost;
	}

	private void OnRelocateCompleted(InstanceID newID)
	{
		RelocateCompleted handler = m_relocateCompleted;
		if (handler != null)
		{
			handler(newID);
		}
	}

	/// <summary>
	/// Stops moving a building; the listeners learn it with an empty id.
	/// </summary>
	public void CancelRelocate()
	{
		if (m_relocate == 0)
		{
			return;
		}
		m_relocate = 0;
		OnRelocateCompleted(InstanceID.Empty);
	}

	/// <summary>
	/// Plays the placement effect over the lot, or the bulldozing one (the collapse effect for a
	/// building that falls).
	/// </summary>
	public static void DispatchPlacementEffect(BuildingInfo info, ushort buildingID, Vector3 pos, float angle, int width, int length, bool bulldozing, bool collapse)
	{
		BuildingProperties properties = Singleton<BuildingManager>.instance.m_properties;
		if (info == null || properties == null)
		{
			return;
		}
		EffectInfo effect = (!bulldozing) ? properties.m_placementEffect : (collapse ? properties.m_collapseEffect : properties.m_bulldozeEffect);
		if (effect == null)
		{
			return;
		}
		EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(pos, Vector3.up, Mathf.Max(width, length) * 4f);
		if (buildingID != 0)
		{
			InstanceID id = InstanceID.Empty;
			id.Building = buildingID;
			Singleton<EffectManager>.instance.DispatchEffect(effect, id, area, Vector3.zero, 0f, 1f, Singleton<AudioManager>.instance.DefaultGroup);
		}
		else
		{
			Singleton<EffectManager>.instance.DispatchEffect(effect, area, Vector3.zero, 0f, 1f, Singleton<AudioManager>.instance.DefaultGroup, 0u, true);
		}
	}

	/// <summary>
	/// Finds the bank of the nearest canal (a beautification net that lowers the ground to hold
	/// water) within maxDistance of refPos: the point on the bank, and the direction from it into
	/// the water. snapToCenter snaps to the canal's middle instead. inWater tells whether there
	/// is water in the canal there.
	/// </summary>
	public static bool SnapToCanal(Vector3 refPos, out Vector3 pos, out Vector3 dir, out bool inWater, float maxDistance, bool snapToCenter)
	{
		pos = refPos;
		dir = Vector3.forward;
		inWater = false;
		NetManager netManager = Singleton<NetManager>.instance;
		NetSegment[] segments = netManager.m_segments.m_buffer;
		float bestDistance = maxDistance;
		bool found = false;
		Vector3 bestCenter = refPos;
		for (int i = 1; i < segments.Length; i++)
		{
			if ((segments[i].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
			{
				continue;
			}
			NetInfo info = segments[i].Info;
			if (info == null || info.m_class == null || info.m_class.m_service != ItemClass.Service.Beautification || !info.m_lowerTerrain)
			{
				continue;
			}
			segments[i].GetClosestPositionAndDirection(refPos, out Vector3 center, out Vector3 direction);
			Vector3 toRef = refPos - center;
			toRef.y = 0f;
			float fromCenter = toRef.magnitude;
			Vector3 side;
			if (fromCenter > 0.001f)
			{
				side = toRef / fromCenter;
			}
			else
			{
				Vector3 along = VectorUtils.NormalizeXZ(direction);
				side = new Vector3(along.z, 0f, 0f - along.x);
			}
			Vector3 bank = snapToCenter ? center : (center + side * info.m_halfWidth);
			float distance = VectorUtils.LengthXZ(refPos - bank);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				found = true;
				pos = bank;
				dir = -side;
				bestCenter = center;
			}
		}
		if (found)
		{
			inWater = Singleton<TerrainManager>.instance.HasWater(VectorUtils.XZ(bestCenter));
		}
		return found;
	}

	/// <summary>
	/// A moved building doesn't collide with itself: its own buildings and the segments between
	/// its own nodes come off the masks.
	/// </summary>
	public static void IgnoreRelocateSegments(ushort relocateID, ulong[] segmentMask, ulong[] buildingMask)
	{
		if (relocateID == 0)
		{
			return;
		}
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		ushort building = relocateID;
		int guard = 0;
		while (building != 0)
		{
			if (buildingMask != null)
			{
				buildingMask[building >> 6] &= ~(1UL << (building & 63));
			}
			if (segmentMask != null)
			{
				for (int i = 0; i < segmentMask.Length; i++)
				{
					ulong bits = segmentMask[i];
					while (bits != 0)
					{
						int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
						bits &= bits - 1;
						if (buildings[building].ContainsSegment((ushort)((i << 6) | bit)))
						{
							segmentMask[i] &= ~(1UL << bit);
						}
					}
				}
			}
			building = buildings[building].m_subBuilding;
			if (++guard > BuildingManager.MAX_BUILDING_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	/// <summary>
	/// True when a colliding building stands in the way. A part of another building doesn't count
	/// when that building collides too (it is reported instead); ruins are cleared by building
	/// over them.
	/// </summary>
	public static bool CheckCollidingBuildings(BuildingInfo info, ulong[] buildingMask, ulong[] segmentMask)
	{
		if (buildingMask == null)
		{
			return false;
		}
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		bool result = false;
		for (int i = 0; i < buildingMask.Length; i++)
		{
			ulong bits = buildingMask[i];
			while (bits != 0)
			{
				int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
				bits &= bits - 1;
				ushort building = (ushort)((i << 6) | bit);
				ushort parent = buildings[building].m_parentBuilding;
				if (parent != 0 && (buildingMask[parent >> 6] & (1UL << (parent & 63))) != 0)
				{
					buildingMask[i] &= ~(1UL << bit);
					continue;
				}
				if (IsImportant(ref buildings[building]))
				{
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Clears the ruins that a build overlaps.
	/// </summary>
	public static void ReleaseNonImportantBuildings(ulong[] buildingMask)
	{
		ReleaseMasked(buildingMask, delegate(ushort building)
		{
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			if ((buildingManager.m_buildings.m_buffer[building].m_flags & Building.Flags.Created) == 0 || IsImportant(ref buildingManager.m_buildings.m_buffer[building]))
			{
				return false;
			}
			buildingManager.ReleaseBuilding(building);
			return true;
		});
	}

	/// <summary>
	/// A building stands in the way unless it is a ruin that is not part of another.
	/// </summary>
	internal static bool IsImportant(ref Building data)
	{
		return (data.m_flags & Building.Flags.Collapsed) == 0 || (data.m_flags & Building.Flags.Untouchable) != 0;
	}
}
