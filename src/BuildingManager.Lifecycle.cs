/*
 * Manages the lifetime of buildings in the manager's shared building buffer. Creation claims a
 * slot, resets every field and links the building into the spatial grid. Release tears down
 * everything that points at the building (vehicles, citizens, network nodes, events, water
 * sources, sub-buildings) before it frees the slot. Spatial queries walk the same per-cell linked
 * lists that AddToGrid builds, and every grid edit happens under a Monitor lock on the grid array.
 * Side registries are kept here too: vehicle selections keyed by id, depots per sub-service,
 * public service buildings and outside connections.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
	/// <summary>
	/// Returns the highest smoothed surface height that any building in the given layers raises at
	/// worldPos, or 0 if none covers it. The result never drops below 0 because the running maximum
	/// starts there.
	/// </summary>
	public float SampleSmoothHeight(Vector3 worldPos, ItemClass.Layer layers)
	{
		float maxHeight = 0f;
		// The cell range covers 94 units around the point on each axis. Adding half the resolution
		// maps the world origin to the grid centre, and the result is clamped to cells 0..269.
		int minX = Mathf.Max((int)((worldPos.x - 94f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 0);
		int minZ = Mathf.Max((int)((worldPos.z - 94f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 0);
		int maxX = Mathf.Min((int)((worldPos.x + 94f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 269);
		int maxZ = Mathf.Min((int)((worldPos.z + 94f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 269);
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				// Each cell holds the head of a singly linked list threaded through
				// m_nextGridBuilding, and 0 ends the list.
				ushort buildingID = m_buildingGrid[i * BUILDINGGRID_RESOLUTION + j];
				// count stops a looping list from hanging the query.
				int count = 0;
				while (buildingID != 0)
				{
					m_buildings.m_buffer[buildingID].GetInfoWidthLength(out BuildingInfo info, out int width, out int length);
					if ((info.m_class.m_layer & layers) != 0)
					{
						Vector3 position = m_buildings.m_buffer[buildingID].m_position;
						Vector3 offset = worldPos - position;
						// Half extents along the building's own axes, with a 16-unit margin over
						// width*4 and length*4. For example, width 4 and length 2 give 32 and 24.
						float halfWidth = (float)(width + 4) * 4f;
						float halfLength = (float)(length + 4) * 4f;
						// A cheap circle test comes first. Its radius squared is the corner
						// distance squared, 32*32+24*24 = 1600 in the example, so only points
						// within 40 units reach the rotated box test.
						float radiusSqr = halfWidth * halfWidth + halfLength * halfLength;
						float distanceSqr = offset.x * offset.x + offset.z * offset.z;
						if (distanceSqr < radiusSqr)
						{
							float angle = m_buildings.m_buffer[buildingID].m_angle;
							// forward follows m_angle and right is forward turned a quarter turn.
							// Projecting the offset onto both gives local coordinates, which are
							// then checked against the half extents.
							Vector3 forward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
							Vector3 right = new Vector3(forward.z, 0f, 0f - forward.x);
							float dotForward = offset.x * forward.x + offset.z * forward.z;
							float dotRight = offset.x * right.x + offset.z * right.z;
							if (dotForward > 0f - halfWidth && dotForward < halfWidth && dotRight > 0f - halfLength && dotRight < halfLength)
							{
								// This is the distance to the nearest box edge. Scaled by 1/16 and
								// clamped, it becomes a blend factor that rises from 0 at the edge
								// and reaches 1 sixteen units inside. In the example, a point at
								// dotForward 24, dotRight 0 is 8 units from the edge, giving 0.5
								// before smoothing.
								float height = Mathf.Min(Mathf.Min(dotForward + halfWidth, halfWidth - dotForward), Mathf.Min(dotRight + halfLength, halfLength - dotRight));
								height = MathUtils.SmoothClamp01(height * 0.0625f);
								float collisionHeight = info.m_collisionHeight;
								Building.Flags flags = m_buildings.m_buffer[buildingID].m_flags;
								// A collapsed building whose last frame has construct state 0 uses
								// the collapsed model's generated height, when such a model
								// exists.
								if ((flags & Building.Flags.Collapsed) != 0 && m_buildings.m_buffer[buildingID].GetLastFrameData().m_constructState == 0)
								{
									if (info.m_collapsedInfo != null)
									{
										collisionHeight = info.m_collapsedInfo.m_generatedInfo.m_size.y;
									}
								}
								else if ((flags & Building.Flags.Upgrading) != 0)
								{
									// While upgrading, the taller of the current and upgraded
									// collision heights is used.
									BuildingInfo upgradeInfo = info.m_buildingAI.GetUpgradeInfo(buildingID, ref m_buildings.m_buffer[buildingID]);
									if (upgradeInfo != null)
									{
										collisionHeight = Mathf.Max(collisionHeight, upgradeInfo.m_collisionHeight);
									}
								}
								// Blends from the query point's own height to the building top. At
								// the edge the sample equals worldPos.y; once fully inside it
								// equals position.y plus collisionHeight.
								height = Mathf.Lerp(worldPos.y, position.y + collisionHeight, height);
								if (height > maxHeight)
								{
									maxHeight = height;
								}
							}
						}
					}
					buildingID = m_buildings.m_buffer[buildingID].m_nextGridBuilding;
					// After MAX_BUILDING_COUNT links the cell walk stops and logs a corrupted list
					// instead of looping forever.
					if (++count >= MAX_BUILDING_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return maxHeight;
	}

	/// <summary>
	/// On a miss, prefabIndex is set to -1 along with the false return, the same value that
	/// AssignSelectedServiceBuildingVehicle treats as clearing.
	/// </summary>
	public bool TryGetSelectedServiceBuildingVehicle(ushort lineID, out int prefabIndex)
	{
		if (!m_serviceBuildingVehicleSelectionIndices.TryGetValue(lineID, out prefabIndex))
		{
			prefabIndex = -1;
			return false;
		}
		return true;
	}

	public void AssignSelectedServiceBuildingVehicle(ushort lineID, int prefabIndex)
	{
		// Any negative index removes the entry, so a later TryGet reports no selection. A
		// non-negative index adds or overwrites.
		if (prefabIndex < 0)
		{
			if (m_serviceBuildingVehicleSelectionIndices.ContainsKey(lineID))
			{
				m_serviceBuildingVehicleSelectionIndices.Remove(lineID);
			}
		}
		else
		{
			m_serviceBuildingVehicleSelectionIndices[lineID] = prefabIndex;
		}
	}

	/// <summary>
	/// Building caps depend on the editor mode: MAX_MAP_BUILDINGS (8192) in the map editor, MAX_ASSET_BUILDINGS (1024) in the asset editor,
	/// 48640 in the game.
	/// </summary>
	public bool CheckLimits()
	{
		// Mode flags are tested in order, so a mode with both editor bits counts against the map
		// editor cap.
		ItemClass.Availability mode = Singleton<ToolManager>.instance.m_properties.m_mode;
		if ((mode & ItemClass.Availability.MapEditor) != ItemClass.Availability.None)
		{
			if (m_buildingCount >= MAX_MAP_BUILDINGS)
			{
				return false;
			}
		}
		else if ((mode & ItemClass.Availability.AssetEditor) != 0)
		{
			if (m_buildingCount >= MAX_ASSET_BUILDINGS)
			{
				return false;
			}
		}
		else if (m_buildingCount >= 48640)
		{
			return false;
		}
		// True only when m_buildingCount is below the cap chosen above.
		return true;
	}

	public bool CreateBuilding(out ushort building, ref Randomizer randomizer, BuildingInfo info, Vector3 position, float angle, int length, uint buildIndex)
	{
		// CreateItem picks a free slot using the randomizer. On failure, building is 0 and nothing
		// else changes.
		if (m_buildings.CreateItem(out var item, ref randomizer))
		{
			// A non-positive length falls back to the prefab's cell length, while width always
			// comes from the prefab.
			if (length <= 0)
			{
				length = info.m_cellLength;
			}
			building = item;
			// Every field is reset explicitly because a reused slot still holds the values of the
			// building released from it. m_flags starts as Created only.
			m_buildings.m_buffer[building].m_flags = Building.Flags.Created;
			m_buildings.m_buffer[building].Info = info;
			m_buildings.m_buffer[building].Width = info.m_cellWidth;
			m_buildings.m_buffer[building].Length = length;
			m_buildings.m_buffer[building].m_frame0 = default(Building.Frame);
			m_buildings.m_buffer[building].m_buildIndex = buildIndex;
			m_buildings.m_buffer[building].m_angle = angle;
			m_buildings.m_buffer[building].m_position = position;
			m_buildings.m_buffer[building].m_baseHeight = 0;
			m_buildings.m_buffer[building].m_ownVehicles = 0;
			m_buildings.m_buffer[building].m_guestVehicles = 0;
			m_buildings.m_buffer[building].m_sourceCitizens = 0;
			m_buildings.m_buffer[building].m_targetCitizens = 0;
			m_buildings.m_buffer[building].m_citizenUnits = 0u;
			m_buildings.m_buffer[building].m_netNode = 0;
			m_buildings.m_buffer[building].m_subBuilding = 0;
			m_buildings.m_buffer[building].m_parentBuilding = 0;
			m_buildings.m_buffer[building].m_waterSource = 0;
			m_buildings.m_buffer[building].m_eventIndex = 0;
			// Both grid links start at 0; InitializeBuilding below sets m_nextGridBuilding when it
			// pushes the building onto its cell list.
			m_buildings.m_buffer[building].m_nextGridBuilding = 0;
			m_buildings.m_buffer[building].m_nextGridBuilding2 = 0;
			m_buildings.m_buffer[building].m_electricityBuffer = 0;
			m_buildings.m_buffer[building].m_waterBuffer = 0;
			m_buildings.m_buffer[building].m_sewageBuffer = 0;
			m_buildings.m_buffer[building].m_heatingBuffer = 0;
			m_buildings.m_buffer[building].m_garbageBuffer = 0;
			m_buildings.m_buffer[building].m_crimeBuffer = 0;
			m_buildings.m_buffer[building].m_mailBuffer = 0;
			m_buildings.m_buffer[building].m_cashBuffer = 0;
			m_buildings.m_buffer[building].m_customBuffer1 = 0;
			m_buildings.m_buffer[building].m_customBuffer2 = 0;
			m_buildings.m_buffer[building].m_buildWaterHeight = 0;
			m_buildings.m_buffer[building].m_productionRate = 0;
			m_buildings.m_buffer[building].m_waterPollution = 0;
			m_buildings.m_buffer[building].m_fireIntensity = 0;
			m_buildings.m_buffer[building].m_problems = Notification.ProblemStruct.None;
			m_buildings.m_buffer[building].m_lastFrame = 0;
			m_buildings.m_buffer[building].m_tempImport = 0;
			m_buildings.m_buffer[building].m_tempExport = 0;
			m_buildings.m_buffer[building].m_finalImport = 0;
			m_buildings.m_buffer[building].m_finalExport = 0;
			m_buildings.m_buffer[building].m_education1 = 0;
			m_buildings.m_buffer[building].m_education2 = 0;
			m_buildings.m_buffer[building].m_education3 = 0;
			m_buildings.m_buffer[building].m_children = 0;
			m_buildings.m_buffer[building].m_teens = 0;
			m_buildings.m_buffer[building].m_youngs = 0;
			m_buildings.m_buffer[building].m_adults = 0;
			m_buildings.m_buffer[building].m_seniors = 0;
			m_buildings.m_buffer[building].m_fireHazard = 0;
			m_buildings.m_buffer[building].m_electricityProblemTimer = 0;
			m_buildings.m_buffer[building].m_heatingProblemTimer = 0;
			m_buildings.m_buffer[building].m_waterProblemTimer = 0;
			m_buildings.m_buffer[building].m_workerProblemTimer = 0;
			m_buildings.m_buffer[building].m_incomingProblemTimer = 0;
			m_buildings.m_buffer[building].m_outgoingProblemTimer = 0;
			m_buildings.m_buffer[building].m_healthProblemTimer = 0;
			m_buildings.m_buffer[building].m_deathProblemTimer = 0;
			m_buildings.m_buffer[building].m_serviceProblemTimer = 0;
			m_buildings.m_buffer[building].m_taxProblemTimer = 0;
			m_buildings.m_buffer[building].m_majorProblemTimer = 0;
			m_buildings.m_buffer[building].m_levelUpProgress = 0;
			m_buildings.m_buffer[building].m_level = 0;
			// The AI hook runs after the reset so it can fill frame0 and other fields. Frames 1 to
			// 3 are then copied from frame0, so all four frame slots start identical.
			info.m_buildingAI.CreateBuilding(building, ref m_buildings.m_buffer[building]);
			m_buildings.m_buffer[building].m_frame1 = m_buildings.m_buffer[building].m_frame0;
			m_buildings.m_buffer[building].m_frame2 = m_buildings.m_buffer[building].m_frame0;
			m_buildings.m_buffer[building].m_frame3 = m_buildings.m_buffer[building].m_frame0;
			// Grid insertion relies on the final position stored above.
			InitializeBuilding(building, ref m_buildings.m_buffer[building]);
			UpdateBuilding(building);
			UpdateBuildingColors(building);
			// The count is recomputed from the buffer rather than incremented, using the same
			// minus-one formula as the release path.
			m_buildingCount = (int)(m_buildings.ItemCount() - 1u);
			// Subscribers see the building only after it is in the grid and has been updated.
			if (EventBuildingCreated != null)
			{
				EventBuildingCreated(building);
			}
			return true;
		}
		building = 0;
		return false;
	}

	public void ReleaseBuilding(ushort building)
	{
		// The selection dictionary is keyed by the same ushort id. Without this removal, an entry
		// would carry over to a later object given the same id.
		if (m_serviceBuildingVehicleSelectionIndices.ContainsKey(building))
		{
			m_serviceBuildingVehicleSelectionIndices.Remove(building);
		}
		ReleaseBuildingImplementation(building, ref m_buildings.m_buffer[building]);
	}

	public BuildingInfo GetRandomBuildingInfo(ref Randomizer r, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, int width, int length, BuildingInfo.ZoningMode zoningMode, int style)
	{
		// Until m_buildingsRefreshed is set, every call logs an error and returns null.
		if (!m_buildingsRefreshed)
		{
			CODebugBase<LogChannel>.Error(LogChannel.Core, "Random buildings not refreshed yet!");
			return null;
		}
		// The area index folds service, sub-service, level, footprint and zoning mode into one
		// key, shared by the generic and per-style tables.
		int index = GetAreaIndex(service, subService, level, width, length, zoningMode);
		FastList<ushort> fastList;
		// style is 1-based here; 0 means no district style and uses the generic table.
		if (style > 0)
		{
			style--;
			DistrictStyle districtStyle = Singleton<DistrictManager>.instance.m_Styles[style];
			// The style table is used only when it exists, has entries and the style affects this
			// service. In that case a missing key yields null with no fallback to the generic
			// list, so a styled district can get no building at all.
			if (style < m_styleBuildings.Length && m_styleBuildings[style] != null && m_styleBuildings[style].Count > 0 && districtStyle.AffectsService(service, subService, level))
			{
				if (m_styleBuildings[style].ContainsKey(index))
				{
					fastList = m_styleBuildings[style][index];
				}
				else
				{
					fastList = null;
				}
			}
			else
			{
				fastList = m_areaBuildings[index];
			}
		}
		else
		{
			fastList = m_areaBuildings[index];
		}
		if (fastList == null)
		{
			return null;
		}
		if (fastList.m_size == 0)
		{
			return null;
		}
		// A uniform pick among the list's m_size entries; for example, size 3 gives index 0, 1 or
		// 2. The stored ushort is a prefab index.
		index = r.Int32((uint)fastList.m_size);
		return PrefabCollection<BuildingInfo>.GetPrefab(fastList.m_buffer[index]);
	}

	public void AddDepot(ushort buildingID, ItemClass.SubService subService)
	{
		// Lists are created lazily, one per sub-service, on the first add.
		if (!m_depots.TryGetValue(subService, out var depots))
		{
			depots = new FastList<ushort>();
			m_depots.Add(subService, depots);
		}
		depots.Add(buildingID);
	}

	public void ReleaseDepot(ushort buildingID, ItemClass.SubService subService)
	{
		// Unknown sub-services are ignored on release.
		if (m_depots.TryGetValue(subService, out var depots))
		{
			depots.Remove(buildingID);
		}
	}

	/// <summary>
	/// Null for a null transport info or for a sub-service with no registered depots.
	/// </summary>
	private FastList<ushort> GetDepots(TransportInfo transportInfo)
	{
		if (transportInfo == null)
		{
			return null;
		}
		if (!m_depots.TryGetValue(transportInfo.m_class.m_subService, out var depots))
		{
			return null;
		}
		return depots;
	}

	public TransportLine.DepotLevels GetDepotLevels(ushort lineID)
	{
		// The line's transport info selects the depot list by sub-service.
		TransportInfo info = Singleton<TransportManager>.instance.m_lines.m_buffer[lineID].Info;
		FastList<ushort> depots = GetDepots(info);
		TransportLine.DepotLevels result = default(TransportLine.DepotLevels);
		if (depots == null)
		{
			return result;
		}
		for (int i = 0; i < depots.m_size; i++)
		{
			BuildingInfo depotInfo = Singleton<BuildingManager>.instance.m_buildings.m_buffer[depots[i]].Info;
			// Depots are filtered again by service and sub-service, then by the level of their
			// transport info. An entry from another service or level contributes nothing.
			if (info.m_class.m_service == depotInfo.m_class.m_service && info.m_class.m_subService == depotInfo.m_class.m_subService)
			{
				DepotAI depotAI = depotInfo.m_buildingAI as DepotAI;
				if (!(depotAI == null) && !(depotAI.m_transportInfo == null) && info.m_class.m_level == depotAI.m_transportInfo.m_class.m_level)
				{
					// An override vehicle class on the depot replaces its transport class as the
					// level source. SetLevelsFrom is called once per matching depot, and how
					// repeated calls combine is up to it.
					if (!(depotAI.m_overrideVehicleClass == null))
					{
						result.SetLevelsFrom(depotAI.m_overrideVehicleClass);
					}
					else
					{
						result.SetLevelsFrom(depotAI.m_transportInfo.m_class);
					}
				}
			}
		}
		// With no depots or no match, the default levels are returned.
		return result;
	}

	public void AddServiceBuilding(ushort building, ItemClass.Service service)
	{
		// Services without a public service index (-1) are skipped, matching GetServiceBuildings,
		// which returns null for them.
		int publicServiceIndex = ItemClass.GetPublicServiceIndex(service);
		if (publicServiceIndex != -1)
		{
			m_serviceBuildings[publicServiceIndex].Add(building);
		}
	}

	public void RemoveServiceBuilding(ushort building, ItemClass.Service service)
	{
		int publicServiceIndex = ItemClass.GetPublicServiceIndex(service);
		if (publicServiceIndex != -1)
		{
			m_serviceBuildings[publicServiceIndex].Remove(building);
		}
	}

	public FastList<ushort> GetServiceBuildings(ItemClass.Service service)
	{
		int publicServiceIndex = ItemClass.GetPublicServiceIndex(service);
		if (publicServiceIndex != -1)
		{
			// The stored list itself is returned, so callers see later adds and removes.
			return m_serviceBuildings[publicServiceIndex];
		}
		return null;
	}

	public void AddOutsideConnection(ushort buildingID)
	{
		// Spins on TryEnter with the simulation timeout until the lock is taken. The finally
		// releases it even if Add throws.
		while (!Monitor.TryEnter(m_outsideConnections, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			m_outsideConnections.Add(buildingID);
		}
		finally
		{
			Monitor.Exit(m_outsideConnections);
		}
	}

	public void RemoveOutsideConnection(ushort buildingID)
	{
		// Uses the same lock as AddOutsideConnection, so the two edits never interleave.
		while (!Monitor.TryEnter(m_outsideConnections, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			m_outsideConnections.Remove(buildingID);
		}
		finally
		{
			Monitor.Exit(m_outsideConnections);
		}
	}

	public FastList<ushort> GetOutsideConnections()
	{
		// Returns the shared list itself without taking the lock that AddOutsideConnection and
		// RemoveOutsideConnection use.
		return m_outsideConnections;
	}

	private void InitializeBuilding(ushort building, ref Building data)
	{
		// Only adds the building to the fine grid; AddToGrid2 is not called here.
		AddToGrid(building, ref data);
	}

	private void AddToGrid(ushort building, ref Building data)
	{
		// The cell is position / 64 plus half the resolution, clamped to 0..269; for example, x =
		// 640 lands 10 cells right of centre. RemoveFromGrid repeats this exact formula, so the
		// position must match between the two calls.
		int gridX = Mathf.Clamp((int)(data.m_position.x / 64f + (float)(BUILDINGGRID_RESOLUTION / 2)), 0, 269);
		int gridZ = Mathf.Clamp((int)(data.m_position.z / 64f + (float)(BUILDINGGRID_RESOLUTION / 2)), 0, 269);
		int gridIndex = gridZ * BUILDINGGRID_RESOLUTION + gridX;
		while (!Monitor.TryEnter(m_buildingGrid, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			// Pushes onto the head of the cell list with no duplicate check, so the building must
			// not already be in a list.
			m_buildings.m_buffer[building].m_nextGridBuilding = m_buildingGrid[gridIndex];
			m_buildingGrid[gridIndex] = building;
		}
		finally
		{
			Monitor.Exit(m_buildingGrid);
		}
	}

	private void AddToGrid2(ushort building, ref Building data)
	{
		// A coarse 45 by 45 grid of 384-unit cells, centred by the 22.5 offset. For example, x =
		// 1000 gives 2.6 + 22.5, which is cell 25.
		int gridX = Mathf.Clamp((int)(data.m_position.x / 384f + 22.5f), 0, 44);
		int gridZ = Mathf.Clamp((int)(data.m_position.z / 384f + 22.5f), 0, 44);
		int gridIndex = gridZ * 45 + gridX;
		while (!Monitor.TryEnter(m_buildingGrid2, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			ushort current = m_buildingGrid2[gridIndex];
			int count = 0;
			// Walks the cell list first and returns early if the building is already present, so
			// repeated calls add it once. The finally still releases the lock on that return.
			while (current != 0)
			{
				if (current == building)
				{
					return;
				}
				current = m_buildings.m_buffer[current].m_nextGridBuilding2;
				if (++count > MAX_BUILDING_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			m_buildings.m_buffer[building].m_nextGridBuilding2 = m_buildingGrid2[gridIndex];
			m_buildingGrid2[gridIndex] = building;
		}
		finally
		{
			Monitor.Exit(m_buildingGrid2);
		}
	}

	private void RemoveFromGrid(ushort building, ref Building data)
	{
		// Info is read before locking. The cell comes from the current position, so a building
		// moved since AddToGrid is not found and only its own link is cleared.
		BuildingInfo info = data.Info;
		int gridX = Mathf.Clamp((int)(data.m_position.x / 64f + (float)(BUILDINGGRID_RESOLUTION / 2)), 0, 269);
		int gridZ = Mathf.Clamp((int)(data.m_position.z / 64f + (float)(BUILDINGGRID_RESOLUTION / 2)), 0, 269);
		int gridIndex = gridZ * BUILDINGGRID_RESOLUTION + gridX;
		while (!Monitor.TryEnter(m_buildingGrid, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			ushort previous = 0;
			ushort current = m_buildingGrid[gridIndex];
			int count = 0;
			// When the building is first in the list the head is replaced; otherwise its
			// predecessor is linked past it.
			while (current != 0)
			{
				if (current == building)
				{
					if (previous == 0)
					{
						m_buildingGrid[gridIndex] = data.m_nextGridBuilding;
					}
					else
					{
						m_buildings.m_buffer[previous].m_nextGridBuilding = data.m_nextGridBuilding;
					}
					break;
				}
				previous = current;
				current = m_buildings.m_buffer[current].m_nextGridBuilding;
				if (++count > MAX_BUILDING_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			// The link is cleared whether or not the building was found.
			data.m_nextGridBuilding = 0;
		}
		finally
		{
			Monitor.Exit(m_buildingGrid);
		}
		if (info != null)
		{
			// Fine cell coordinates are scaled by 45 / BUILDINGGRID_RESOLUTION down to the render
			// group grid.
			Singleton<RenderManager>.instance.UpdateGroup(gridX * 45 / BUILDINGGRID_RESOLUTION, gridZ * 45 / BUILDINGGRID_RESOLUTION, info.m_prefabDataLayer);
		}
	}

	private void RemoveFromGrid2(ushort building, ref Building data)
	{
		BuildingInfo info = data.Info;
		int gridX = Mathf.Clamp((int)(data.m_position.x / 384f + 22.5f), 0, 44);
		int gridZ = Mathf.Clamp((int)(data.m_position.z / 384f + 22.5f), 0, 44);
		int gridIndex = gridZ * 45 + gridX;
		while (!Monitor.TryEnter(m_buildingGrid2, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			ushort previous = 0;
			ushort current = m_buildingGrid2[gridIndex];
			int count = 0;
			while (current != 0)
			{
				if (current == building)
				{
					if (previous == 0)
					{
						m_buildingGrid2[gridIndex] = data.m_nextGridBuilding2;
					}
					else
					{
						m_buildings.m_buffer[previous].m_nextGridBuilding2 = data.m_nextGridBuilding2;
					}
					break;
				}
				previous = current;
				current = m_buildings.m_buffer[current].m_nextGridBuilding2;
				if (++count > MAX_BUILDING_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			data.m_nextGridBuilding2 = 0;
		}
		finally
		{
			Monitor.Exit(m_buildingGrid2);
		}
		if (info != null)
		{
			// Grid2 cells already match render group coordinates, so no scaling is needed.
			Singleton<RenderManager>.instance.UpdateGroup(gridX, gridZ, info.m_prefabDataLayer);
		}
	}

	private void ReleaseBuildingImplementation(ushort building, ref Building data)
	{
		// Zero flags mean a free slot, and Deleted means release is already under way; both return
		// at once. Setting Deleted below is what makes nested calls for this building stop here.
		if ((int)data.m_flags != 0 && (data.m_flags & Building.Flags.Deleted) == 0)
		{
			BuildingInfo info = data.Info;
			InstanceID id = default(InstanceID);
			id.Building = building;
			// The instance is released first, then the Deleted flag and cleared problems are
			// pushed through UpdateBuilding and a renderer update.
			Singleton<InstanceManager>.instance.ReleaseInstance(id);
			data.m_flags |= Building.Flags.Deleted;
			data.m_problems = Notification.ProblemStruct.None;
			data.UpdateBuilding(building);
			UpdateBuildingRenderer(building, updateGroup: true);
			if (info != null)
			{
				// Parking spaces are refreshed while Info is still attached, and the AI release
				// hook runs before citizen units, paths and vehicles are torn down.
				if ((int)info.m_hasParkingSpaces != 0)
				{
					UpdateParkingSpaces(building, ref data);
				}
				info.m_buildingAI.ReleaseBuilding(building, ref data);
			}
			if (data.m_citizenUnits != 0)
			{
				// Units are handed back and the field is zeroed, so nothing later reads a released
				// unit id.
				Singleton<CitizenManager>.instance.ReleaseUnits(data.m_citizenUnits);
				data.m_citizenUnits = 0u;
			}
			ReleasePaths(building, ref data);
			ReleaseWaterSource(building, ref data);
			ReleaseEvents(building, ref data);
			ReleaseSubBuildings(building, ref data);
			VehicleManager vehicleManager = Singleton<VehicleManager>.instance;
			ushort ownVehicle = data.m_ownVehicles;
			int ownCount = 0;
			// Own vehicles are released outright. The next link is read before each release, so
			// the walk does not depend on the released vehicle's record.
			while (ownVehicle != 0)
			{
				ushort nextOwnVehicle = vehicleManager.m_vehicles.m_buffer[ownVehicle].m_nextOwnVehicle;
				vehicleManager.ReleaseVehicle(ownVehicle);
				ownVehicle = nextOwnVehicle;
				if (++ownCount > 16384)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			ushort guestVehicle = data.m_guestVehicles;
			int guestCount = 0;
			// Guest vehicles are not released; their AI only sets their target to 0.
			while (guestVehicle != 0)
			{
				ushort nextGuestVehicle = vehicleManager.m_vehicles.m_buffer[guestVehicle].m_nextGuestVehicle;
				VehicleInfo vehicleInfo = vehicleManager.m_vehicles.m_buffer[guestVehicle].Info;
				if (vehicleInfo != null)
				{
					vehicleInfo.m_vehicleAI.SetTarget(guestVehicle, ref vehicleManager.m_vehicles.m_buffer[guestVehicle], 0);
				}
				guestVehicle = nextGuestVehicle;
				if (++guestCount > 16384)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			CitizenManager citizenManager = Singleton<CitizenManager>.instance;
			ushort sourceInstance = data.m_sourceCitizens;
			int sourceCount = 0;
			// Citizen instances that start or end here get source or target 0 through their AI.
			// Instance chains are capped at 65536 links, against 16384 for vehicles.
			while (sourceInstance != 0)
			{
				ushort nextSourceInstance = citizenManager.m_instances.m_buffer[sourceInstance].m_nextSourceInstance;
				CitizenInfo sourceInfo = citizenManager.m_instances.m_buffer[sourceInstance].Info;
				if (sourceInfo != null)
				{
					sourceInfo.m_citizenAI.SetSource(sourceInstance, ref citizenManager.m_instances.m_buffer[sourceInstance], 0);
				}
				sourceInstance = nextSourceInstance;
				if (++sourceCount > 65536)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			ushort targetInstance = data.m_targetCitizens;
			int targetCount = 0;
			while (targetInstance != 0)
			{
				ushort nextTargetInstance = citizenManager.m_instances.m_buffer[targetInstance].m_nextTargetInstance;
				CitizenInfo targetInfo = citizenManager.m_instances.m_buffer[targetInstance].Info;
				if (targetInfo != null)
				{
					targetInfo.m_citizenAI.SetTarget(targetInstance, ref citizenManager.m_instances.m_buffer[targetInstance], 0);
				}
				targetInstance = nextTargetInstance;
				if (++targetCount > 65536)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			// Flags go to None before the grid removal and slot release, so the guard above treats
			// the slot as free.
			data.m_flags = Building.Flags.None;
			RemoveFromGrid(building, ref data);
			m_buildings.ReleaseItem(building);
			// The count and the released event follow the slot release, so subscribers receive an
			// id that is already free.
			m_buildingCount = (int)(m_buildings.ItemCount() - 1u);
			if (EventBuildingReleased != null)
			{
				EventBuildingReleased(building);
			}
		}
	}

	/// <summary>
	/// Two passes run over the node chain linked by m_nextBuildingNode. The first releases attached
	/// segments flagged Untouchable while keeping their nodes, so the second pass sees the nodes
	/// without those segments.
	/// </summary>
	private void ReleasePaths(ushort building, ref Building data)
	{
		if (data.m_netNode == 0)
		{
			return;
		}
		NetManager netManager = Singleton<NetManager>.instance;
		ushort node = data.m_netNode;
		int count = 0;
		while (node != 0)
		{
			for (int i = 0; i < 8; i++)
			{
				ushort segment = netManager.m_nodes.m_buffer[node].GetSegment(i);
				if (segment != 0 && (netManager.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Untouchable) != NetSegment.Flags.None)
				{
					netManager.ReleaseSegment(segment, keepNodes: true);
				}
			}
			node = netManager.m_nodes.m_buffer[node].m_nextBuildingNode;
			if (++count > 32768)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		// The chain is rebuilt from scratch: the head is cleared and each node's link is reset,
		// then only the kept nodes are relinked.
		node = data.m_netNode;
		data.m_netNode = 0;
		ushort lastKeptNode = 0;
		count = 0;
		while (node != 0)
		{
			ushort nextBuildingNode = netManager.m_nodes.m_buffer[node].m_nextBuildingNode;
			netManager.m_nodes.m_buffer[node].m_nextBuildingNode = 0;
			// A node counts as in use if it carries a transport line or still has any of its 8
			// segments.
			bool inUse = netManager.m_nodes.m_buffer[node].m_transportLine != 0;
			if (!inUse)
			{
				for (int j = 0; j < 8; j++)
				{
					if (netManager.m_nodes.m_buffer[node].GetSegment(j) != 0)
					{
						inUse = true;
						break;
					}
				}
			}
			if (inUse)
			{
				// Nodes on a transport line stay attached to the building, relinked in their
				// original order behind lastKeptNode.
				if (netManager.m_nodes.m_buffer[node].m_transportLine != 0)
				{
					if (lastKeptNode != 0)
					{
						netManager.m_nodes.m_buffer[lastKeptNode].m_nextBuildingNode = node;
					}
					else
					{
						data.m_netNode = node;
					}
					lastKeptNode = node;
				}
				else
				{
					// Nodes still used by ordinary segments are detached from the building. The
					// mask keeps only the listed flags, clearing any other bits, and the node is
					// then updated.
					netManager.m_nodes.m_buffer[node].m_flags &= NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights;
					netManager.UpdateNode(node);
				}
			}
			else
			{
				// Unused nodes are released outright.
				netManager.ReleaseNode(node);
			}
			node = nextBuildingNode;
			if (++count > 32768)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	private void ReleaseSubBuildings(ushort building, ref Building data)
	{
		// A building with a parent sits inside its parent's m_subBuilding chain. It is spliced out
		// by linking its parent to its own sub-building in both directions. Its own m_subBuilding
		// is then 0, so it returns without releasing anything further.
		if (data.m_parentBuilding != 0)
		{
			ushort parentBuilding = data.m_parentBuilding;
			ushort subBuilding = data.m_subBuilding;
			m_buildings.m_buffer[parentBuilding].m_subBuilding = subBuilding;
			data.m_parentBuilding = 0;
			data.m_subBuilding = 0;
			if (subBuilding != 0)
			{
				m_buildings.m_buffer[subBuilding].m_parentBuilding = parentBuilding;
			}
		}
		if (data.m_subBuilding == 0)
		{
			return;
		}
		// A root building releases its whole chain. Each member's links are cleared before
		// ReleaseBuilding, so its own ReleaseSubBuildings sees no parent or child and does not
		// walk the chain again.
		ushort current = data.m_subBuilding;
		data.m_subBuilding = 0;
		int count = 0;
		while (current != 0)
		{
			ushort next = m_buildings.m_buffer[current].m_subBuilding;
			m_buildings.m_buffer[current].m_subBuilding = 0;
			m_buildings.m_buffer[current].m_parentBuilding = 0;
			ReleaseBuilding(current);
			current = next;
			if (++count > MAX_BUILDING_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	private void ReleaseWaterSource(ushort building, ref Building data)
	{
		if (data.m_waterSource != 0)
		{
			// Hands the source back to the water simulation and zeroes the id, so a later call
			// finds nothing to release.
			Singleton<TerrainManager>.instance.WaterSimulation.ReleaseWaterSource(data.m_waterSource);
			data.m_waterSource = 0;
		}
	}

	private void ReleaseEvents(ushort building, ref Building data)
	{
		if (data.m_eventIndex == 0)
		{
			return;
		}
		EventManager eventManager = Singleton<EventManager>.instance;
		// Each event is detached from the building, both its building id and its chain link,
		// before ReleaseEvent. The chain is capped at 256 events.
		ushort eventIndex = data.m_eventIndex;
		data.m_eventIndex = 0;
		int count = 0;
		while (eventIndex != 0)
		{
			ushort nextBuildingEvent = eventManager.m_events.m_buffer[eventIndex].m_nextBuildingEvent;
			eventManager.m_events.m_buffer[eventIndex].m_building = 0;
			eventManager.m_events.m_buffer[eventIndex].m_nextBuildingEvent = 0;
			eventManager.ReleaseEvent(eventIndex);
			eventIndex = nextBuildingEvent;
			if (++count > 256)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	public void RelocateBuilding(ushort building, Vector3 position, float angle)
	{
		// Passes the buffer slot by reference, so RelocateBuildingImpl edits the stored building
		// in place.
		RelocateBuildingImpl(building, ref m_buildings.m_buffer[building], position, angle);
	}
}
