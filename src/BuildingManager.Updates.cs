using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

public partial class BuildingManager
{
	/// <summary>
	/// Marks a building for the next simulation step, which runs CalculateBuilding and then
	/// UpdateBuilding on it.
	/// </summary>
	public void UpdateBuilding(ushort building)
	{
		m_updatedBuildings[building >> 6] |= 1uL << (building & 0x3F);
		m_buildingsUpdated = true;
	}

	/// <summary>
	/// The building's render instance is rebuilt when next drawn; with updateGroup its far batch
	/// (the 45 x 45 render group under it) is rebuilt too.
	/// </summary>
	public void UpdateBuildingRenderer(ushort building, bool updateGroup)
	{
		RenderManager renderManager = Singleton<RenderManager>.instance;
		renderManager.UpdateInstance(building);
		if (!updateGroup)
		{
			return;
		}
		BuildingInfo info = m_buildings.m_buffer[building].Info;
		if ((object)info == null)
		{
			return;
		}
		Vector3 position = m_buildings.m_buffer[building].m_position;
		int groupX = Mathf.Clamp((int)(position.x / 384f + 22.5f), 0, 44);
		int groupZ = Mathf.Clamp((int)(position.z / 384f + 22.5f), 0, 44);
		renderManager.UpdateGroup(groupX, groupZ, info.m_prefabDataLayer);
	}

	/// <summary>
	/// Parked cars on and around the lot look again for their places.
	/// </summary>
	public void UpdateParkingSpaces(ushort building, ref Building data)
	{
		float reach = (float)Mathf.Max(data.Width, data.Length) * 4f * 1.4142135f + 8f;
		Singleton<VehicleManager>.instance.UpdateParkedVehicles(data.m_position.x - reach, data.m_position.z - reach, data.m_position.x + reach, data.m_position.z + reach);
	}

	/// <summary>
	/// The icon is drawn with the building, so a change of problems refreshes its instance; a
	/// sub building's change is shown on its top building as well.
	/// </summary>
	public void UpdateNotifications(ushort building, Notification.ProblemStruct oldProblems, Notification.ProblemStruct newProblems)
	{
		if (oldProblems == newProblems)
		{
			return;
		}
		UpdateBuildingRenderer(building, false);
		if (m_updatingNotifications)
		{
			return;
		}
		ushort parent = m_buildings.m_buffer[building].m_parentBuilding;
		if (parent == 0)
		{
			return;
		}
		m_updatingNotifications = true;
		try
		{
			ushort top = Building.FindParentBuilding(building);
			UpdateBuildingRenderer(top, false);
		}
		finally
		{
			m_updatingNotifications = false;
		}
	}

	/// <summary>
	/// Moves a building and its sub buildings (they keep their place on the lot); the AI hears
	/// of the move before and after, and listeners of EventBuildingRelocated after.
	/// </summary>
	private void RelocateBuildingImpl(ushort building, ref Building data, Vector3 position, float angle)
	{
		if ((data.m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created)
		{
			return;
		}
		BuildingInfo info = data.Info;
		Vector3 oldPosition = data.m_position;
		float oldAngle = data.m_angle;
		if ((object)info != null)
		{
			info.m_buildingAI.BeginRelocating(building, ref data);
			if (info.m_hasParkingSpaces != 0)
			{
				UpdateParkingSpaces(building, ref data);
			}
		}
		UpdateBuildingRenderer(building, true);
		RemoveFromGrid(building, ref data);
		data.m_position = position;
		data.m_angle = angle;
		AddToGrid(building, ref data);
		UpdateBuilding(building);
		UpdateBuildingRenderer(building, true);
		if ((object)info != null)
		{
			if (info.m_hasParkingSpaces != 0)
			{
				UpdateParkingSpaces(building, ref data);
			}
			info.m_buildingAI.EndRelocating(building, ref data);
		}
		Quaternion turn = Quaternion.AngleAxis((angle - oldAngle) * 57.29578f, Vector3.down);
		ushort sub = data.m_subBuilding;
		int guard = 0;
		while (sub != 0)
		{
			ushort next = m_buildings.m_buffer[sub].m_subBuilding;
			Vector3 subPosition = position + turn * (m_buildings.m_buffer[sub].m_position - oldPosition);
			float subAngle = m_buildings.m_buffer[sub].m_angle + angle - oldAngle;
			RelocateBuildingImpl(sub, ref m_buildings.m_buffer[sub], subPosition, subAngle);
			sub = next;
			if (++guard > MAX_BUILDING_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		EventBuildingRelocated?.Invoke(building);
	}

	/// <summary>
	/// Swaps the prefab for another one on the same lot: the width follows the new prefab, the
	/// lot length stays.
	/// </summary>
	public void UpdateBuildingInfo(ushort building, BuildingInfo newInfo)
	{
		if ((object)newInfo == null || (m_buildings.m_buffer[building].m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created)
		{
			return;
		}
		UpdateBuildingRenderer(building, true);
		m_buildings.m_buffer[building].Info = newInfo;
		m_buildings.m_buffer[building].Width = newInfo.m_cellWidth;
		UpdateBuilding(building);
		UpdateBuildingRenderer(building, true);
		UpdateBuildingColors(building);
	}

	/// <summary>
	/// Turns the building into its AI's next prefab; with useMoney the construction cost of the
	/// new prefab is paid first, and a city that can't pay keeps the building as it is.
	/// </summary>
	public bool UpgradeBuilding(ushort building, bool useMoney)
	{
		if ((m_buildings.m_buffer[building].m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created)
		{
			return false;
		}
		BuildingInfo info = m_buildings.m_buffer[building].Info;
		if ((object)info == null)
		{
			return false;
		}
		BuildingInfo upgradeInfo = info.m_buildingAI.GetUpgradeInfo(building, ref m_buildings.m_buffer[building]);
		if ((object)upgradeInfo == null || upgradeInfo == info)
		{
			return false;
		}
		if (useMoney)
		{
			int cost = upgradeInfo.m_buildingAI.GetConstructionCost();
			if (cost > 0 && Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, cost, upgradeInfo.m_class) != cost)
			{
				return false;
			}
		}
		UpdateBuildingInfo(building, upgradeInfo);
		upgradeInfo.m_buildingAI.BuildingUpgraded(building, ref m_buildings.m_buffer[building]);
		return true;
	}

	/// <summary>
	/// Whether a ground quad between minY and maxY meets a building of the given layers. With a
	/// mask, every building met sets its bit and the walk goes on; without one the first hit
	/// answers. The ignored building, and the building that owns an ignored node, don't count.
	/// </summary>
	public bool OverlapQuad(Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, ItemClass.Layer layers, ushort ignoreBuilding, ushort ignoreNode1, ushort ignoreNode2, ulong[] buildingMask = null)
	{
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		int minX = Mathf.Max((int)((min.x - 72f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 0);
		int minZ = Mathf.Max((int)((min.y - 72f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), 0);
		int maxX = Mathf.Min((int)((max.x + 72f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), BUILDINGGRID_RESOLUTION - 1);
		int maxZ = Mathf.Min((int)((max.y + 72f) / BUILDINGGRID_CELL_SIZE + (float)(BUILDINGGRID_RESOLUTION / 2)), BUILDINGGRID_RESOLUTION - 1);
		bool result = false;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ushort building = m_buildingGrid[z * BUILDINGGRID_RESOLUTION + x];
				int guard = 0;
				while (building != 0)
				{
					if (OverlapBuilding(building, quad, minY, maxY, collisionType, layers, ignoreBuilding, ignoreNode1, ignoreNode2))
					{
						if (buildingMask == null)
						{
							return true;
						}
						buildingMask[building >> 6] |= 1uL << (building & 0x3F);
						result = true;
					}
					building = m_buildings.m_buffer[building].m_nextGridBuilding;
					if (++guard >= MAX_BUILDING_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return result;
	}

	private bool OverlapBuilding(ushort building, Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, ItemClass.Layer layers, ushort ignoreBuilding, ushort ignoreNode1, ushort ignoreNode2)
	{
		ref Building data = ref m_buildings.m_buffer[building];
		if (building == ignoreBuilding || (data.m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created)
		{
			return false;
		}
		BuildingInfo info = data.Info;
		if ((object)info == null || (layers != ItemClass.Layer.None && (info.m_class.m_layer & layers) == ItemClass.Layer.None))
		{
			return false;
		}
		if ((ignoreNode1 != 0 && data.ContainsNode(ignoreNode1)) || (ignoreNode2 != 0 && data.ContainsNode(ignoreNode2)))
		{
			return false;
		}
		float bottom = data.m_position.y - (float)data.m_baseHeight;
		float top = data.m_position.y + Mathf.Max(1f, info.m_collisionHeight);
		if (collisionType != ItemClass.CollisionType.Undefined && (maxY < bottom || minY > top))
		{
			return false;
		}
		float halfWidth = (float)data.Width * 4f - 0.5f;
		float halfLength = (float)data.Length * 4f - 0.5f;
		Vector3 a = data.CalculatePosition(new Vector3(0f - halfWidth, 0f, 0f - halfLength));
		Vector3 b = data.CalculatePosition(new Vector3(halfWidth, 0f, 0f - halfLength));
		Vector3 c = data.CalculatePosition(new Vector3(halfWidth, 0f, halfLength));
		Vector3 d = data.CalculatePosition(new Vector3(0f - halfWidth, 0f, halfLength));
		return quad.Intersect(Quad2.XZ(a, b, c, d));
	}

	public partial class Data
	{
		/// <summary>
		/// Rebuilds what a save doesn't hold: the count, the links from sub buildings to their
		/// top building, the guides and milestones read by prefab, and each building's AI state.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "BuildingManager");
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			BuildingManager instance = Singleton<BuildingManager>.instance;
			Building[] buffer = instance.m_buildings.m_buffer;
			if (m_guideInfoIndex != null)
			{
				for (int i = 0; i < m_guideInfoIndex.Length; i++)
				{
					BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab(m_guideInfoIndex[i]);
					if ((object)prefab != null && m_buildingNotUsedGuides[i] != null)
					{
						prefab.m_notUsedGuide = m_buildingNotUsedGuides[i];
					}
				}
				m_guideInfoIndex = null;
				m_buildingNotUsedGuides = null;
			}
			if (m_milestoneInfoIndex != null)
			{
				for (int i = 0; i < m_milestoneInfoIndex.Length; i++)
				{
					BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab(m_milestoneInfoIndex[i]);
					if ((object)prefab != null && prefab.m_UnlockMilestone != null && m_UnlockMilestones[i] != null)
					{
						prefab.m_UnlockMilestone.SetData(m_UnlockMilestones[i]);
					}
				}
				m_milestoneInfoIndex = null;
				m_UnlockMilestones = null;
			}
			for (int i = 1; i < buffer.Length; i++)
			{
				if ((buffer[i].m_flags & Building.Flags.Created) == Building.Flags.None)
				{
					continue;
				}
				ushort sub = buffer[i].m_subBuilding;
				if (sub != 0 && sub < buffer.Length)
				{
					buffer[sub].m_parentBuilding = (ushort)i;
				}
			}
			for (int i = 1; i < buffer.Length; i++)
			{
				if ((buffer[i].m_flags & Building.Flags.Created) == Building.Flags.None)
				{
					continue;
				}
				BuildingInfo info = buffer[i].Info;
				if ((object)info != null)
				{
					info.m_buildingAI.BuildingLoaded((ushort)i, ref buffer[i], s.version);
				}
			}
			instance.m_buildingCount = (int)(instance.m_buildings.ItemCount() - 1);
			instance.UpdateBuildingColors();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "BuildingManager");
		}
	}
}
