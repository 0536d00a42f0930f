/*
 * Sorts building prefabs into area buckets, prepares the manager's state for an update mode, and
 * serves building names, render-group geometry and colour-update ranges. ApplyRefreshBuildings
 * fills the m_areaBuildings buckets keyed by GetAreaIndex and folds lower slots into higher ones.
 * It then warns about prefabs that have no bucket one level up or down. UpdateData releases
 * buildings whose prefab is gone, resets unlock milestones and hint guides according to the mode,
 * and rebuilds the map from buildings to selected vehicle indices. CalculateGroupData and
 * PopulateGroupData walk the same building-grid linked lists for one render group, and the
 * colour-update methods share a pending ID range guarded by m_colorUpdateLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using UnityEngine;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
    /// <summary>
    /// Fills the bucket array in place from parallel arrays: infos[i] is the prefab and indices[i]
    /// is the value stored for it, so both arrays must be at least infos.Length long. style &gt; 0
    /// also admits prefabs flagged m_dontSpawnNormally.
    /// </summary>
    private void ApplyRefreshBuildings(BuildingInfo[] infos, ushort[] indices, int style)
    {
        // The local is the same array object as m_areaBuildings, so every bucket created or merged
        // below lands in the manager's field.
        FastList<ushort>[] array = m_areaBuildings;
        for (int i = 0; i < infos.Length; i++)
        {
            BuildingInfo buildingInfo = infos[i];
            // Only prefabs with a service, automatic placement and, unless style is positive, no
            // don't-spawn-normally flag get a bucket.
            if (!(buildingInfo != null) || buildingInfo.m_class.m_service == ItemClass.Service.None || buildingInfo.m_placementStyle != ItemClass.Placement.Automatic || (buildingInfo.m_dontSpawnNormally && style <= 0))
            {
                continue;
            }
            // A service with no private-service index (-1) is not bucketed at all.
            int privateServiceIndex = ItemClass.GetPrivateServiceIndex(buildingInfo.m_class.m_service);
            if (privateServiceIndex == -1)
            {
                continue;
            }
            // Widths outside 1 to 4 are logged and skipped rather than passed to GetAreaIndex.
            if (buildingInfo.m_cellWidth < 1 || buildingInfo.m_cellWidth > 4)
            {
                // The error is queued on the dispatcher instead of logged here. Because
                // buildingInfo is declared inside the loop, each queued lambda captures its own
                // prefab.
                ThreadHelper.dispatcher.Dispatch(delegate
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid width (" + buildingInfo.gameObject.name + "): " + buildingInfo.m_cellWidth, buildingInfo.gameObject);
                });
                continue;
            }
            if (buildingInfo.m_cellLength < 1 || buildingInfo.m_cellLength > 4)
            {
                ThreadHelper.dispatcher.Dispatch(delegate
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid length (" + buildingInfo.gameObject.name + "): " + buildingInfo.m_cellLength, buildingInfo.gameObject);
                });
                continue;
            }
            int areaIndex = GetAreaIndex(buildingInfo.m_class.m_service, buildingInfo.m_class.m_subService, buildingInfo.m_class.m_level, buildingInfo.m_cellWidth, buildingInfo.m_cellLength, buildingInfo.m_zoningMode);
            // Buckets are created lazily, so a null slot means no prefab mapped to that index.
            if (array[areaIndex] == null)
            {
                array[areaIndex] = new FastList<ushort>();
            }
            array[areaIndex].Add(indices[i]);
        }
        // Folds buckets together. The index is built digit by digit as ((j*5+k)*4+l)*4+m and then
        // doubled, so only even slots take part. The slot for m receives the slot for m-1. For
        // example, j=0, k=0, l=0, m=1 gives 2 and merges slot 0 into slot 2. Since m rises from 1
        // to 3, slot 6 ends up holding the entries of slots 0, 2, 4 and 6.
        int num = 28;
        for (int j = 0; j < num; j++)
        {
            for (int k = 0; k < 5; k++)
            {
                for (int l = 0; l < 4; l++)
                {
                    for (int m = 1; m < 4; m++)
                    {
                        int num2 = j;
                        num2 = num2 * 5 + k;
                        num2 = num2 * 4 + l;
                        num2 = num2 * 4 + m;
                        num2 *= 2;
                        FastList<ushort> fastList = array[num2];
                        FastList<ushort> fastList2 = array[num2 - 2];
                        // An empty source slot leaves the target as it was.
                        if (fastList2 == null)
                        {
                            continue;
                        }
                        // An empty target takes the source list object itself rather than a copy,
                        // so both slots then refer to one list.
                        if (fastList == null)
                        {
                            array[num2] = fastList2;
                            continue;
                        }
                        for (int n = 0; n < fastList2.m_size; n++)
                        {
                            fastList.Add(fastList2.m_buffer[n]);
                        }
                    }
                }
            }
        }
        // Second pass, over the finished buckets, checks level chains. Prefabs flagged
        // m_dontSpawnNormally are skipped here whatever style is.
        for (int num3 = 0; num3 < infos.Length; num3++)
        {
            BuildingInfo buildingInfo2 = infos[num3];
            if (!(buildingInfo2 != null) || buildingInfo2.m_class.m_service == ItemClass.Service.None || buildingInfo2.m_placementStyle != ItemClass.Placement.Automatic || buildingInfo2.m_dontSpawnNormally)
            {
                continue;
            }
            int privateServiceIndex2 = ItemClass.GetPrivateServiceIndex(buildingInfo2.m_class.m_service);
            if (privateServiceIndex2 == -1 || buildingInfo2.m_cellWidth < 1 || buildingInfo2.m_cellWidth > 4 || buildingInfo2.m_cellLength < 1 || buildingInfo2.m_cellLength > 4)
            {
                continue;
            }
            // level is the lowest level expected to have a bucket below it, and level2 is the
            // highest level expected to upgrade. For example, Residential runs from Level1 to
            // Level5, so a Level2 home checks both the Level3 and Level1 buckets. CommercialLow
            // stops at Level3. Other commercial sub-services set the low bound to Level3 and leave
            // the high bound at Level1, so a Level1 building there checks neither side.
            ItemClass.Level level = ItemClass.Level.Level1;
            ItemClass.Level level2 = ItemClass.Level.Level1;
            if (buildingInfo2.m_class.m_service == ItemClass.Service.Residential)
            {
                level2 = ItemClass.Level.Level5;
            }
            else if (buildingInfo2.m_class.m_service == ItemClass.Service.Commercial)
            {
                if (buildingInfo2.m_class.m_subService == ItemClass.SubService.CommercialLow || buildingInfo2.m_class.m_subService == ItemClass.SubService.CommercialHigh)
                {
                    level2 = ItemClass.Level.Level3;
                }
                else
                {
                    level = ItemClass.Level.Level3;
                }
            }
            else if (buildingInfo2.m_class.m_service == ItemClass.Service.Industrial)
            {
                if (buildingInfo2.m_class.m_subService == ItemClass.SubService.IndustrialGeneric)
                {
                    level2 = ItemClass.Level.Level3;
                }
                else
                {
                    level = ItemClass.Level.Level3;
                }
            }
            else if (buildingInfo2.m_class.m_service == ItemClass.Service.Office)
            {
                if (buildingInfo2.m_class.m_subService == ItemClass.SubService.OfficeGeneric)
                {
                    level2 = ItemClass.Level.Level3;
                }
                else
                {
                    level = ItemClass.Level.Level3;
                }
            }
            // A prefab below its top level must find a non-empty bucket at the next level with the
            // same service, sub-service, size and zoning mode. Otherwise only a warning is queued.
            if (buildingInfo2.m_class.m_level < level2)
            {
                int areaIndex2 = GetAreaIndex(buildingInfo2.m_class.m_service, buildingInfo2.m_class.m_subService, buildingInfo2.m_class.m_level + 1, buildingInfo2.m_cellWidth, buildingInfo2.m_cellLength, buildingInfo2.m_zoningMode);
                if (array[areaIndex2] == null)
                {
                    ThreadHelper.dispatcher.Dispatch(delegate
                    {
                        CODebugBase<LogChannel>.Warn(LogChannel.Core, "Building cannot upgrade to next level: " + buildingInfo2.gameObject.name, buildingInfo2.gameObject);
                    });
                }
            }
            // A prefab above its lowest level must likewise have a bucket one level down, or a
            // warning says nothing upgrades into it.
            if (!(buildingInfo2.m_class.m_level > level))
            {
                continue;
            }
            int areaIndex3 = GetAreaIndex(buildingInfo2.m_class.m_service, buildingInfo2.m_class.m_subService, buildingInfo2.m_class.m_level - 1, buildingInfo2.m_cellWidth, buildingInfo2.m_cellLength, buildingInfo2.m_zoningMode);
            if (array[areaIndex3] == null)
            {
                ThreadHelper.dispatcher.Dispatch(delegate
                {
                    CODebugBase<LogChannel>.Warn(LogChannel.Core, "There is no building that would upgrade to: " + buildingInfo2.gameObject.name, buildingInfo2.gameObject);
                });
            }
        }
        // Set only after both passes have finished.
        m_buildingsRefreshed = true;
    }

    /// <summary>
    /// An iterator that yields a single bool: true when the building slot is in use and not 0,
    /// whether or not anything changed. A blank name, or one equal to the generated name, removes
    /// any custom name instead of storing it.
    /// </summary>
    public IEnumerator<bool> SetBuildingName(ushort building, string name)
    {
        bool result = false;
        // Flags are read before the building != 0 test, so slot 0 is indexed but never changed.
        Building.Flags flags = m_buildings.m_buffer[building].m_flags;
        if (building != 0 && flags != Building.Flags.None)
        {
            if (!StringExtensions.IsNullOrWhiteSpace(name) && name != GenerateName(building, InstanceID.Empty))
            {
                // The CustomName flag is set before the name is stored. GetBuildingName reads the
                // stored name only while this flag is set.
                m_buildings.m_buffer[building].m_flags = (flags | Building.Flags.CustomName);
                InstanceID empty = default(InstanceID);
                empty.Building = building;
                Singleton<InstanceManager>.instance.SetName(empty, name);
                // A successful rename disables the rename hint guide.
                Singleton<GuideManager>.instance.m_renameNotUsed.Disable();
            }
            else if ((flags & Building.Flags.CustomName) != 0)
            {
                // The mask keeps only the listed flags, which drops CustomName along with any flag
                // not in the list. The stored name is then cleared, so GetBuildingName falls back
                // to GenerateName.
                m_buildings.m_buffer[building].m_flags = (flags & (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical));
                InstanceID empty2 = default(InstanceID);
                empty2.Building = building;
                Singleton<InstanceManager>.instance.SetName(empty2, null);
            }
            result = true;
        }
        yield return result;
    }

    /// <summary>
    /// Returns true if any building in the group reported data. The counts and arrays are
    /// accumulated through the refs by each building's CalculateGroupData.
    /// </summary>
    public override bool CalculateGroupData(int groupX, int groupZ, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
    {
        bool result = false;
        // Converts render-group coordinates to an inclusive range of building-grid cells. With a
        // resolution of 90, groupX 2 spans columns 4 to 5, because 2*90/45 = 4 and 3*90/45 - 1 =
        // 5.
        int num = groupX * BUILDINGGRID_RESOLUTION / 45;
        int num2 = groupZ * BUILDINGGRID_RESOLUTION / 45;
        int num3 = (groupX + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
        int num4 = (groupZ + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                int num5 = i * BUILDINGGRID_RESOLUTION + j;
                // Each grid cell holds the first building of a singly linked list continued
                // through m_nextGridBuilding, and 0 ends the list.
                ushort num6 = m_buildingGrid[num5];
                int num7 = 0;
                while (num6 != 0)
                {
                    if (m_buildings.m_buffer[num6].CalculateGroupData(num6, layer, ref vertexCount, ref triangleCount, ref objectCount, ref vertexArrays))
                    {
                        result = true;
                    }
                    num6 = m_buildings.m_buffer[num6].m_nextGridBuilding;
                    // Stops walking after MAX_BUILDING_COUNT steps, so a cycle in the list is
                    // logged instead of looping forever.
                    if (++num7 >= MAX_BUILDING_COUNT)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Must visit cells and buildings in the same order as CalculateGroupData, because vertexIndex
    /// and triangleIndex advance through buffers sized from those counts. The min/max bounds and
    /// the distances are widened by each building through the refs.
    /// </summary>
    public override void PopulateGroupData(int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance, ref bool requireSurfaceMaps)
    {
        int num = groupX * BUILDINGGRID_RESOLUTION / 45;
        int num2 = groupZ * BUILDINGGRID_RESOLUTION / 45;
        int num3 = (groupX + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
        int num4 = (groupZ + 1) * BUILDINGGRID_RESOLUTION / 45 - 1;
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                int num5 = i * BUILDINGGRID_RESOLUTION + j;
                ushort num6 = m_buildingGrid[num5];
                int num7 = 0;
                while (num6 != 0)
                {
                    m_buildings.m_buffer[num6].PopulateGroupData(num6, groupX, groupZ, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
                    num6 = m_buildings.m_buffer[num6].m_nextGridBuilding;
                    if (++num7 >= MAX_BUILDING_COUNT)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prepares buildings, prefabs, guides and vehicle selections for the given mode, bracketed by
    /// the loading profiler. flag marks the three modes that start a game or scenario from a map.
    /// Those modes recreate every guide and mark existing buildings as Original.
    /// </summary>
    public override void UpdateData(SimulationManager.UpdateMode mode)
    {
        Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("BuildingManager.UpdateData");
        base.UpdateData(mode);
        bool flag = mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap;
        // Slot 0 is skipped, and only slots with any flag set are in use. A building whose prefab
        // no longer resolves is released.
        for (int i = 1; i < MAX_BUILDING_COUNT; i++)
        {
            if (m_buildings.m_buffer[i].m_flags != Building.Flags.None)
            {
                BuildingInfo info = m_buildings.m_buffer[i].Info;
                if (info == null)
                {
                    ReleaseBuilding((ushort)i);
                }
                else if (flag)
                {
                    m_buildings.m_buffer[i].m_flags |= Building.Flags.Original;
                }
            }
        }
        // The tool mode decides which manually placed prefabs get a not-used guide.
        ItemClass.Availability mode2 = Singleton<ToolManager>.instance.m_properties.m_mode;
        int num = PrefabCollection<BuildingInfo>.PrefabCount();
        // m_infoCount is the prefab count at the time of this update.
        m_infoCount = num;
        for (int j = 0; j < num; j++)
        {
            BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)j);
            if (!(prefab != null))
            {
                continue;
            }
            // A prefab gets a not-used guide only if it is manually placed, available in the
            // current tool mode and its AI enables the guide. Any other prefab loses its guide. An
            // existing guide is kept unless flag forces a new one.
            if (prefab.m_placementStyle == ItemClass.Placement.Manual && (prefab.m_availableIn & mode2) != 0 && prefab.m_buildingAI.EnableNotUsedGuide())
            {
                if (flag || prefab.m_notUsedGuide == null)
                {
                    prefab.m_notUsedGuide = new BuildingTypeGuide();
                }
            }
            else
            {
                prefab.m_notUsedGuide = null;
            }
            if (!(prefab.m_UnlockMilestone != null))
            {
                continue;
            }
            // Map-based new games and scenarios reset milestones as not passed. Loaded games and
            // scenarios reset them as passed. Map and asset editing reset them as not passed and
            // skip the global check.
            switch (mode)
            {
                case SimulationManager.UpdateMode.NewGameFromMap:
                case SimulationManager.UpdateMode.NewScenarioFromMap:
                case SimulationManager.UpdateMode.UpdateScenarioFromMap:
                    {
                        prefab.m_UnlockMilestone.Reset(pass: false);
                        if (!prefab.m_UnlockMilestone.m_isGlobal)
                        {
                            break;
                        }
                        MilestoneInfo.Data data2 = prefab.m_UnlockMilestone.GetData();
                        // For global milestones the shared pass count is tied to
                        // m_alreadyUnlocked. A count of 0 becomes 1 when the prefab is already
                        // unlocked, and a count of exactly 1 becomes 0 when it is not. Other
                        // counts are left alone.
                        if (prefab.m_alreadyUnlocked)
                        {
                            if (data2.m_passedCount == 0)
                            {
                                data2.m_passedCount = 1;
                            }
                        }
                        else if (data2.m_passedCount == 1)
                        {
                            data2.m_passedCount = 0;
                        }
                        break;
                    }
                case SimulationManager.UpdateMode.LoadGame:
                case SimulationManager.UpdateMode.NewScenarioFromGame:
                case SimulationManager.UpdateMode.LoadScenario:
                case SimulationManager.UpdateMode.NewGameFromScenario:
                case SimulationManager.UpdateMode.UpdateScenarioFromGame:
                    {
                        prefab.m_UnlockMilestone.Reset(pass: true);
                        if (!prefab.m_UnlockMilestone.m_isGlobal)
                        {
                            break;
                        }
                        MilestoneInfo.Data data = prefab.m_UnlockMilestone.GetData();
                        if (prefab.m_alreadyUnlocked)
                        {
                            if (data.m_passedCount == 0)
                            {
                                data.m_passedCount = 1;
                            }
                        }
                        else if (data.m_passedCount == 1)
                        {
                            data.m_passedCount = 0;
                        }
                        break;
                    }
                case SimulationManager.UpdateMode.NewMap:
                case SimulationManager.UpdateMode.LoadMap:
                case SimulationManager.UpdateMode.NewAsset:
                case SimulationManager.UpdateMode.LoadAsset:
                    prefab.m_UnlockMilestone.Reset(pass: false);
                    break;
            }
        }
        // Each guide below is replaced in map-based modes and otherwise only created when missing,
        // so guides already present keep their state.
        if (flag || m_buildingAbandoned1 == null)
        {
            m_buildingAbandoned1 = new BuildingInstanceGuide();
        }
        if (flag || m_buildingAbandoned2 == null)
        {
            m_buildingAbandoned2 = new BuildingInstanceGuide();
        }
        if (flag || m_buildingBurned == null)
        {
            m_buildingBurned = new BuildingInstanceGuide();
        }
        if (flag || m_buildingLevelUp == null)
        {
            m_buildingLevelUp = new BuildingInstanceGuide();
        }
        if (flag || m_buildingOnFire == null)
        {
            m_buildingOnFire = new BuildingOnFireGuide();
        }
        if (flag || m_buildNextToRoad == null)
        {
            m_buildNextToRoad = new GenericGuide();
        }
        if (flag || m_buildNextToWater == null)
        {
            m_buildNextToWater = new GenericGuide();
        }
        if (flag || m_landfillSiteFull == null)
        {
            m_landfillSiteFull = new BuildingInstanceGuide();
        }
        if (flag || m_cemeteryFull == null)
        {
            m_cemeteryFull = new BuildingInstanceGuide();
        }
        if (flag || m_landfillSiteEmpty == null)
        {
            m_landfillSiteEmpty = new BuildingInstanceGuide();
        }
        if (flag || m_cemeteryEmpty == null)
        {
            m_cemeteryEmpty = new BuildingInstanceGuide();
        }
        if (flag || m_windTurbinePlacement == null)
        {
            m_windTurbinePlacement = new GenericGuide();
        }
        if (flag || m_harborPlacement == null)
        {
            m_harborPlacement = new GenericGuide();
        }
        if (flag || m_heatingPlacement == null)
        {
            m_heatingPlacement = new GenericGuide();
        }
        if (flag || m_roadMaintenancePlacement == null)
        {
            m_roadMaintenancePlacement = new GenericGuide();
        }
        if (flag || m_tramDepotPlacement == null)
        {
            m_tramDepotPlacement = new GenericGuide();
        }
        if (flag || m_depotNotConnected == null)
        {
            m_depotNotConnected = new BuildingInstanceGuide();
        }
        if (flag || m_snowDumpFull == null)
        {
            m_snowDumpFull = new BuildingInstanceGuide();
        }
        if (flag || m_buildingFlooded == null)
        {
            m_buildingFlooded = new BuildingInstanceGuide();
        }
        if (flag || m_buildingFlooded2 == null)
        {
            m_buildingFlooded2 = new BuildingInstanceGuide();
        }
        if (flag || m_escapeRoutes == null)
        {
            m_escapeRoutes = new BuildingInstanceGuide();
        }
        if (flag || m_buildingDestroyed == null)
        {
            m_buildingDestroyed = new BuildingInstanceGuide();
        }
        if (flag || m_waterOutletOnLand == null)
        {
            m_waterOutletOnLand = new BuildingInstanceGuide();
        }
        if (flag || m_evacuationNotUsed == null)
        {
            m_evacuationNotUsed = new GenericGuide();
        }
        if (flag || m_citizensInShelter == null)
        {
            m_citizensInShelter = new BuildingInstanceGuide();
        }
        if (flag || m_buildingDestroyed2 == null)
        {
            m_buildingDestroyed2 = new BuildingInstanceGuide();
        }
        if (flag || m_parkGatePlaced == null)
        {
            m_parkGatePlaced = new BuildingInstanceGuide();
        }
        if (flag || m_parkBuildingInsideParkArea == null)
        {
            m_parkBuildingInsideParkArea = new BuildingInstanceGuide();
        }
        if (flag || m_parkBuildingOutsideParkArea == null)
        {
            m_parkBuildingOutsideParkArea = new BuildingInstanceGuide();
        }
        if (flag || m_rocketLaunchSite == null)
        {
            m_rocketLaunchSite = new BuildingInstanceGuide();
        }
        if (flag || m_mainBuildingPlaced == null)
        {
            m_mainBuildingPlaced = new GenericGuide();
        }
        if (flag || m_extractorPlaced == null)
        {
            m_extractorPlaced = new GenericGuide();
        }
        if (flag || m_industryBuildingOutsideIndustryArea == null)
        {
            m_industryBuildingOutsideIndustryArea = new BuildingInstanceGuide();
        }
        if (flag || m_uniqueFactoryNotUsed == null)
        {
            m_uniqueFactoryNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_warehouseNeeded == null)
        {
            m_warehouseNeeded = new BuildingInstanceGuide();
        }
        if (flag || m_postServiceNotUsed == null)
        {
            m_postServiceNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_roadTollsNotUsed == null)
        {
            m_roadTollsNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_historicalBuilding == null)
        {
            m_historicalBuilding = new BuildingInstanceGuide();
        }
        if (flag || m_administrationBuildingPlaced == null)
        {
            m_administrationBuildingPlaced = new BuildingInstanceGuide();
        }
        if (flag || m_uniqueFacultyNotUsed == null)
        {
            m_uniqueFacultyNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_vsArenaBuilt == null)
        {
            m_vsArenaBuilt = new BuildingInstanceGuide();
        }
        if (flag || m_publicLibraryUnlocked == null)
        {
            m_publicLibraryUnlocked = new GenericGuide();
        }
        if (flag || m_trolleybusDepotBuilt == null)
        {
            m_trolleybusDepotBuilt = new BuildingInstanceGuide();
        }
        if (flag || m_intercityBusStationBuilt == null)
        {
            m_intercityBusStationBuilt = new BuildingInstanceGuide();
        }
        if (flag || m_helicopterDepotNotUsed == null)
        {
            m_helicopterDepotNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_helicopterStopBuilt == null)
        {
            m_helicopterStopBuilt = new BuildingInstanceGuide();
        }
        if (flag || m_fishingHarborNotUsed == null)
        {
            m_fishingHarborNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_fishingHarborBuilt == null)
        {
            m_fishingHarborBuilt = new BuildingTypeGuide();
        }
        if (flag || m_fishTypes == null)
        {
            m_fishTypes = new BuildingTypeGuide();
        }
        if (flag || m_fishingPollutionDetected == null)
        {
            m_fishingPollutionDetected = new BuildingInstanceGuide();
        }
        if (flag || m_fishFactoryMarketBuilt == null)
        {
            m_fishFactoryMarketBuilt = new BuildingInstanceGuide();
        }
        if (flag || m_wasteTransferSystemNotUsed == null)
        {
            m_wasteTransferSystemNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_inlandWaterTreatmentNotUsed == null)
        {
            m_inlandWaterTreatmentNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_childCareNotUsed == null)
        {
            m_childCareNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_elderCareNotUsed == null)
        {
            m_elderCareNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_wasteTransferFacilityFull == null)
        {
            m_wasteTransferFacilityFull = new BuildingInstanceGuide();
        }
        if (flag || m_bankNotUsed == null)
        {
            m_bankNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_stockExchangeNotUsed == null)
        {
            m_stockExchangeNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_stockExchangePlaced == null)
        {
            m_stockExchangePlaced = new GenericGuide();
        }
        if (flag || m_internationalTradeBuildingNotUsed == null)
        {
            m_internationalTradeBuildingNotUsed = new BuildingTypeGuide();
        }
        if (flag || m_stockExchangeNotUpgraded == null)
        {
            m_stockExchangeNotUpgraded = new BuildingInstanceGuide();
        }
        // For every building in use with a PlayerBuildingAI, any of its three create-pass
        // milestones that has never passed is unlocked.
        for (int k = 1; k < MAX_BUILDING_COUNT; k++)
        {
            if (!(m_buildings.m_buffer[k].m_flags != Building.Flags.None))
            {
                continue;
            }
            PlayerBuildingAI playerBuildingAI = m_buildings.m_buffer[k].Info.m_buildingAI as PlayerBuildingAI;
            if (playerBuildingAI != null)
            {
                if (playerBuildingAI.m_createPassMilestone != null && playerBuildingAI.m_createPassMilestone.GetPassCount() == 0)
                {
                    playerBuildingAI.m_createPassMilestone.Unlock();
                }
                if (playerBuildingAI.m_createPassMilestone2 != null && playerBuildingAI.m_createPassMilestone2.GetPassCount() == 0)
                {
                    playerBuildingAI.m_createPassMilestone2.Unlock();
                }
                if (playerBuildingAI.m_createPassMilestone3 != null && playerBuildingAI.m_createPassMilestone3.GetPassCount() == 0)
                {
                    playerBuildingAI.m_createPassMilestone3.Unlock();
                }
            }
        }
        // Rebuilds building ID to vehicle prefab index from the stored prefab names. Indices
        // change when the prefab list changes, but names do not.
        m_serviceBuildingVehicleSelectionIndices.Clear();
        int num3 = PrefabCollection<VehicleInfo>.PrefabCount();
        for (int l = 0; l < num3; l++)
        {
            VehicleInfo prefab2 = PrefabCollection<VehicleInfo>.GetPrefab((uint)l);
            if ((object)prefab2 != null)
            {
                string text = PrefabCollection<VehicleInfo>.PrefabName((uint)l);
                // Every building whose stored name equals this prefab's name gets index l. If two
                // prefabs share a name, the later index wins.
                if (m_serviceBuildingVehicleSelection.ContainsValue(text))
                {
                    foreach (KeyValuePair<ushort, string> item in m_serviceBuildingVehicleSelection)
                    {
                        if (item.Value == text)
                        {
                            m_serviceBuildingVehicleSelectionIndices[item.Key] = l;
                        }
                    }
                }
            }
        }
        // Buildings whose stored name matched no prefab fall back to their AI's default vehicle
        // index. A negative result leaves them with no entry.
        foreach (KeyValuePair<ushort, string> item2 in m_serviceBuildingVehicleSelection)
        {
            if (!m_serviceBuildingVehicleSelectionIndices.ContainsKey(item2.Key))
            {
                int defaultVehicleIndex = GetDefaultVehicleIndex(item2.Key);
                if (defaultVehicleIndex >= 0)
                {
                    m_serviceBuildingVehicleSelectionIndices[item2.Key] = defaultVehicleIndex;
                }
            }
        }
        Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
    }

    /// <summary>
    /// Returns -1 when the building has no prefab or its AI is not a PlayerBuildingAI. Otherwise
    /// the AI chooses the index.
    /// </summary>
    private int GetDefaultVehicleIndex(ushort buildingId)
    {
        BuildingInfo info = m_buildings.m_buffer[buildingId].Info;
        if (info == null)
        {
            return -1;
        }
        PlayerBuildingAI playerBuildingAI = info.m_buildingAI as PlayerBuildingAI;
        if (playerBuildingAI == null)
        {
            return -1;
        }
        return playerBuildingAI.GetDefaultVehicleIndex(buildingId);
    }

    /// <summary>
    /// Appends this manager's own container after the ones added by the base class.
    /// </summary>
    public override void GetData(FastList<IDataContainer> data)
    {
        base.GetData(data);
        data.Add(new Data());
    }

    /// <summary>
    /// Walks the m_subBuilding chain from the given building and takes the smallest and largest IDs
    /// seen, so one range covers the building and all its sub-buildings. For example, building 10
    /// with sub-buildings 15 and 7 yields 7 to 15.
    /// </summary>
    public void UpdateBuildingColors(ushort building)
    {
        ushort num = building;
        ushort num2 = building;
        building = m_buildings.m_buffer[building].m_subBuilding;
        int num3 = 0;
        while (building != 0)
        {
            if (building < num)
            {
                num = building;
            }
            if (building > num2)
            {
                num2 = building;
            }
            building = m_buildings.m_buffer[building].m_subBuilding;
            // Breaks once more than MAX_BUILDING_COUNT links have been followed, logging the
            // broken chain.
            if (++num3 > MAX_BUILDING_COUNT)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
        UpdateBuildingColors(num, num2);
    }

    /// <summary>
    /// Widens the pending colour-update range to include min..max and never narrows it. TryEnter is
    /// retried until the lock is taken, so this blocks until it is free.
    /// </summary>
    public void UpdateBuildingColors(ushort min, ushort max)
    {
        while (!Monitor.TryEnter(m_colorUpdateLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            m_colorUpdateMin = Mathf.Min(m_colorUpdateMin, min);
            m_colorUpdateMax = Mathf.Max(m_colorUpdateMax, max);
        }
        finally
        {
            Monitor.Exit(m_colorUpdateLock);
        }
    }

    /// <summary>
    /// Replaces the pending range with the fixed span 0 to 49151 instead of widening it.
    /// </summary>
    public void UpdateBuildingColors()
    {
        while (!Monitor.TryEnter(m_colorUpdateLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            m_colorUpdateMin = 0;
            m_colorUpdateMax = 49151;
        }
        finally
        {
            Monitor.Exit(m_colorUpdateLock);
        }
    }

    /// <summary>
    /// Locks the m_outsideConnections list itself while counting connections of the given service
    /// and sub-service. A connection flagged Outgoing adds to incoming, and one flagged Incoming
    /// adds to outgoing, so a connection with both flags adds to each.
    /// </summary>
    public void CalculateOutsideConnectionCount(ItemClass.Service service, ItemClass.SubService subService, out int incoming, out int outgoing)
    {
        while (!Monitor.TryEnter(m_outsideConnections, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            incoming = 0;
            outgoing = 0;
            for (int i = 0; i < m_outsideConnections.m_size; i++)
            {
                ushort num = m_outsideConnections.m_buffer[i];
                BuildingInfo info = m_buildings.m_buffer[num].Info;
                if (info != null && info.m_class.m_service == service && info.m_class.m_subService == subService)
                {
                    Building.Flags flags = m_buildings.m_buffer[num].m_flags;
                    if ((flags & Building.Flags.Outgoing) != 0)
                    {
                        incoming++;
                    }
                    if ((flags & Building.Flags.Incoming) != 0)
                    {
                        outgoing++;
                    }
                }
            }
        }
        finally
        {
            Monitor.Exit(m_outsideConnections);
        }
    }

    /// <summary>
    /// Always returns the generated name, ignoring any custom one.
    /// </summary>
    public string GetDefaultBuildingName(ushort building, InstanceID caller)
    {
        return GenerateName(building, caller);
    }

    /// <summary>
    /// Returns null for an unused slot. A custom name is looked up only while CustomName is set,
    /// and a missing stored name falls back to the generated one.
    /// </summary>
    public string GetBuildingName(ushort building, InstanceID caller)
    {
        if (m_buildings.m_buffer[building].m_flags != Building.Flags.None)
        {
            string text = null;
            if ((m_buildings.m_buffer[building].m_flags & Building.Flags.CustomName) != 0)
            {
                InstanceID empty = default(InstanceID);
                empty.Building = building;
                text = Singleton<InstanceManager>.instance.GetName(empty);
            }
            if (text == null)
            {
                text = GenerateName(building, caller);
            }
            return text;
        }
        return null;
    }

    /// <summary>
    /// Asks the prefab's AI for a name and returns "Invalid" when there is no prefab or the AI
    /// returns null, so callers never get null from here.
    /// </summary>
    private string GenerateName(ushort building, InstanceID caller)
    {
        string text = null;
        BuildingInfo info = m_buildings.m_buffer[building].Info;
        if (info != null)
        {
            text = info.m_buildingAI.GenerateName(building, caller);
        }
        if (text == null)
        {
            text = "Invalid";
        }
        return text;
    }

    /// <summary>
    /// The explicit interface members below only forward to the class's own methods.
    /// </summary>
    string ISimulationManager.GetName()
    {
        return GetName();
    }

    ThreadProfiler ISimulationManager.GetSimulationProfiler()
    {
        return GetSimulationProfiler();
    }

    void ISimulationManager.SimulationStep(int subStep)
    {
        SimulationStep(subStep);
    }

    string IRenderableManager.GetName()
    {
        return GetName();
    }

    public partial class Data : IDataContainer
    {
        /// <summary>
        /// The manager's data container, which GetData appends after the base class's containers.
        /// </summary>
        private uint[] m_guideInfoIndex;

        private uint[] m_milestoneInfoIndex;

        private BuildingTypeGuide[] m_buildingNotUsedGuides;

        private MilestoneInfo.Data[] m_UnlockMilestones;
    }

    DrawCallData IRenderableManager.GetDrawCallData()
    {
        return GetDrawCallData();
    }

    void IRenderableManager.BeginRendering(RenderManager.CameraInfo cameraInfo)
    {
        BeginRendering(cameraInfo);
    }

    void IRenderableManager.EndRendering(RenderManager.CameraInfo cameraInfo)
    {
        EndRendering(cameraInfo);
    }

    void IRenderableManager.BeginOverlay(RenderManager.CameraInfo cameraInfo)
    {
        BeginOverlay(cameraInfo);
    }

    void IRenderableManager.EndOverlay(RenderManager.CameraInfo cameraInfo)
    {
        EndOverlay(cameraInfo);
    }

    void IRenderableManager.UndergroundOverlay(RenderManager.CameraInfo cameraInfo)
    {
        UndergroundOverlay(cameraInfo);
    }

    void IAudibleManager.PlayAudio(AudioManager.ListenerInfo listenerInfo)
    {
        PlayAudio(listenerInfo);
    }
}
