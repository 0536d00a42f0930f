/*
 * Rebuilds the building manager's state from a save stream, field by field, with nearly every
 * block gated on the stream's format version (s.version). It first empties the grids, the service
 * lists and the outside connections, then reads the flags of every slot. A slot whose flags are
 * None counts as empty, and every later per-building array holds values only for used slots.
 * Prefab indices, guide objects, problem masks and column arrays of buffers, timers and counts
 * follow in a fixed order that has to match the order in which the data was written. A final pass
 * reads each used building's placement record, copies its frame and calls InitializeBuilding,
 * while empty slots are zeroed and released; monument and faculty data close the stream.
 */
using System;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
    public partial class Data : IDataContainer
    {
        /// <summary>
        /// The serializer arrives positioned at this manager's data. s.version decides which blocks
        /// exist in the stream, so every read below must happen in exactly the order the data was
        /// written; one missing or extra read shifts every field after it.
        /// </summary>
        public void Deserialize(DataSerializer s)
        {
            // Opens a profiler section named BuildingManager; the EndDeserialize call with the
            // same name at the end of the method closes it.
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "BuildingManager");
            BuildingManager instance = Singleton<BuildingManager>.instance;
            // Local aliases for the building array and both grids. buildingCount is the full
            // buffer length and bounds every per-slot loop, and those loops start at 1 because
            // slot 0 is never read or written.
            Building[] buffer = instance.m_buildings.m_buffer;
            ushort[] buildingGrid = instance.m_buildingGrid;
            ushort[] buildingGrid2 = instance.m_buildingGrid2;
            int buildingCount = buffer.Length;
            int gridSize = buildingGrid.Length;
            int grid2Size = buildingGrid2.Length;
            // Runs before any slot is filled; the final pass later hands each slot found empty to
            // ReleaseItem one by one.
            instance.m_buildings.ClearUnused();
            // Both grids are zeroed entry by entry. Positions come back later in the final pass,
            // and m_nextGridBuilding is reset to 0 there for every slot, so no grid chain from
            // before the load survives.
            for (int i = 0; i < gridSize; i++)
            {
                buildingGrid[i] = 0;
            }
            for (int i = 0; i < grid2Size; i++)
            {
                buildingGrid2[i] = 0;
            }
            // The first 18 service building lists are emptied; nothing in this method reads their
            // contents back from the stream.
            for (int i = 0; i < 18; i++)
            {
                instance.m_serviceBuildings[i].Clear();
            }
            // Spins on Monitor.TryEnter with the simulation's synchronize timeout until the lock
            // is held. The empty body only retries after each timeout, so the Clear below cannot
            // overlap other code that holds the same lock.
            while (!Monitor.TryEnter(instance.m_outsideConnections, SimulationManager.SYNCHRONIZE_TIMEOUT))
            {
            }
            // The try/finally makes Monitor.Exit run even if Clear throws, so the lock is not left
            // held.
            try
            {
                instance.m_outsideConnections.Clear();
            }
            finally
            {
                Monitor.Exit(instance.m_outsideConnections);
            }
            // Flags come first because every later block tests buffer[i].m_flags != None to decide
            // whether a slot has a value in the stream. At version 222 or later the array holds
            // one value for each slot from 1 to buildingCount - 1.
            if (s.version >= 222u)
            {
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_flags = (Building.Flags)reader.Read();
                }
                // EndRead closes this encoded array before anything else is read from s.
                reader.EndRead();
            }
            else
            {
                // Below 222 the flags array holds exactly 32767 entries, for slots 1 to 32767.
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < 32768; i++)
                {
                    buffer[i].m_flags = (Building.Flags)reader.Read();
                }
                // Every slot from 32768 upward is set to None and so stays empty in all later
                // blocks; with a buffer of 49152 slots, slots 32768 to 49151 would end up empty.
                for (int i = 32768; i < buildingCount; i++)
                {
                    buffer[i].m_flags = Building.Flags.None;
                }
                reader.EndRead();
            }
            // The second flags word exists from version 112030; each slot gets one value, used or
            // not.
            if (s.version >= 112030u)
            {
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_flags2 = (Building.Flags2)reader.Read();
                }
                reader.EndRead();
            }
            // Both counts start at 0 so that, when their blocks are missing, the guide and
            // milestone loops below run zero times.
            uint guideCount = 0U;
            uint milestoneCount = 0U;
            if (s.version >= 82u)
            {
                // Read as an unsigned 16-bit count, so at most 65535 entries. Both arrays live on
                // this Data object and are sized to exactly this count.
                guideCount = (uint)s.ReadUInt16();
                this.m_guideInfoIndex = new uint[(int)guideCount];
                this.m_buildingNotUsedGuides = new BuildingTypeGuide[(int)guideCount];
            }
            if (s.version >= 128u)
            {
                // The same pattern for milestone entries, present from version 128.
                milestoneCount = (uint)s.ReadUInt16();
                this.m_milestoneInfoIndex = new uint[(int)milestoneCount];
                this.m_UnlockMilestones = new MilestoneInfo.Data[(int)milestoneCount];
            }
            // Prefab indices sit inside one BeginDeserialize/EndDeserialize bracket: first one per
            // used building, then one per guide, then one per milestone, matching the counts read
            // above.
            if (s.version >= 18u)
            {
                PrefabCollection<BuildingInfo>.BeginDeserialize(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        // Only used slots have an entry, so the number of reads equals the number
                        // of slots whose flags are not None. The result is narrowed to ushort for
                        // m_infoIndex.
                        buffer[i].m_infoIndex = (ushort)PrefabCollection<BuildingInfo>.Deserialize(true);
                    }
                }
                // Guide and milestone entries call Deserialize with false, unlike building
                // entries, and keep the full uint result.
                for (uint i = 0U; i < guideCount; i += 1U)
                {
                    this.m_guideInfoIndex[(int)i] = PrefabCollection<BuildingInfo>.Deserialize(false);
                }
                for (uint i = 0U; i < milestoneCount; i += 1U)
                {
                    this.m_milestoneInfoIndex[(int)i] = PrefabCollection<BuildingInfo>.Deserialize(false);
                }
                PrefabCollection<BuildingInfo>.EndDeserialize(s);
            }
            // The guide objects themselves come after the prefab bracket has closed; entry i goes
            // to the same index i as m_guideInfoIndex[i].
            for (uint i = 0U; i < guideCount; i += 1U)
            {
                this.m_buildingNotUsedGuides[(int)i] = s.ReadObject<BuildingTypeGuide>();
            }
            // Milestone data objects follow in the same order as m_milestoneInfoIndex.
            for (uint i = 0U; i < milestoneCount; i += 1U)
            {
                this.m_UnlockMilestones[(int)i] = s.ReadObject<MilestoneInfo.Data>();
            }
            // From here on, each guide field is read once its block's version has been reached and
            // is otherwise set to null, so none of these fields keeps a guide object from before
            // the load.
            if (s.version >= 82u)
            {
                // Two abandoned-building guides and one burned-building guide are read in this
                // fixed order; swapping them would hand each field the other's saved state.
                instance.m_buildingAbandoned1 = s.ReadObject<BuildingInstanceGuide>();
                instance.m_buildingAbandoned2 = s.ReadObject<BuildingInstanceGuide>();
                instance.m_buildingBurned = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_buildingAbandoned1 = null;
                instance.m_buildingAbandoned2 = null;
                instance.m_buildingBurned = null;
            }
            // The level-up guide exists from version 198.
            if (s.version >= 198u)
            {
                instance.m_buildingLevelUp = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_buildingLevelUp = null;
            }
            // Version 87 adds one fire guide and two generic placement guides, read in this order.
            if (s.version >= 87u)
            {
                instance.m_buildingOnFire = s.ReadObject<BuildingOnFireGuide>();
                instance.m_buildNextToRoad = s.ReadObject<GenericGuide>();
                instance.m_buildNextToWater = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_buildingOnFire = null;
                instance.m_buildNextToRoad = null;
                instance.m_buildNextToWater = null;
            }
            // Version 156 adds a landfill instance guide and a wind turbine placement guide.
            if (s.version >= 156u)
            {
                instance.m_landfillSiteFull = s.ReadObject<BuildingInstanceGuide>();
                instance.m_windTurbinePlacement = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_landfillSiteFull = null;
                instance.m_windTurbinePlacement = null;
            }
            if (s.version >= 166u)
            {
                instance.m_cemeteryFull = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_cemeteryFull = null;
            }
            // The harbor guide (160) comes after the cemetery guide (166) in the stream: the order
            // of blocks is fixed by this code, not by version number.
            if (s.version >= 160u)
            {
                instance.m_harborPlacement = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_harborPlacement = null;
            }
            // Version 188 adds the two empty-facility guides, landfill first.
            if (s.version >= 188u)
            {
                instance.m_landfillSiteEmpty = s.ReadObject<BuildingInstanceGuide>();
                instance.m_cemeteryEmpty = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_landfillSiteEmpty = null;
                instance.m_cemeteryEmpty = null;
            }
            // Six guides arrive together from version 237: three generic placement guides, then
            // three instance guides.
            if (s.version >= 237u)
            {
                instance.m_heatingPlacement = s.ReadObject<GenericGuide>();
                instance.m_roadMaintenancePlacement = s.ReadObject<GenericGuide>();
                instance.m_tramDepotPlacement = s.ReadObject<GenericGuide>();
                instance.m_depotNotConnected = s.ReadObject<BuildingInstanceGuide>();
                instance.m_snowDumpFull = s.ReadObject<BuildingInstanceGuide>();
                instance.m_buildingFlooded = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_heatingPlacement = null;
                instance.m_roadMaintenancePlacement = null;
                instance.m_tramDepotPlacement = null;
                instance.m_depotNotConnected = null;
                instance.m_snowDumpFull = null;
                instance.m_buildingFlooded = null;
            }
            // Version 295 adds four instance guides and one generic guide.
            if (s.version >= 295u)
            {
                instance.m_buildingFlooded2 = s.ReadObject<BuildingInstanceGuide>();
                instance.m_escapeRoutes = s.ReadObject<BuildingInstanceGuide>();
                instance.m_buildingDestroyed = s.ReadObject<BuildingInstanceGuide>();
                instance.m_waterOutletOnLand = s.ReadObject<BuildingInstanceGuide>();
                instance.m_evacuationNotUsed = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_buildingFlooded2 = null;
                instance.m_escapeRoutes = null;
                instance.m_buildingDestroyed = null;
                instance.m_waterOutletOnLand = null;
                instance.m_evacuationNotUsed = null;
            }
            if (s.version >= 304u)
            {
                instance.m_citizensInShelter = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_citizensInShelter = null;
            }
            if (s.version >= 309u)
            {
                instance.m_buildingDestroyed2 = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_buildingDestroyed2 = null;
            }
            if (s.version >= 110022u)
            {
                instance.m_parkGatePlaced = s.ReadObject<BuildingInstanceGuide>();
                instance.m_parkBuildingInsideParkArea = s.ReadObject<BuildingInstanceGuide>();
                instance.m_parkBuildingOutsideParkArea = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_parkGatePlaced = null;
                instance.m_parkBuildingInsideParkArea = null;
                instance.m_parkBuildingOutsideParkArea = null;
            }
            // The rocket launch site guide is present in three version ranges: 109012 up to
            // 109999, 110025 up to 110999, and 111002 or later. Version 110010, for example, falls
            // in none of them and gets null.
            if ((s.version >= 109012u && s.version < 110000u) || (s.version >= 110025u && s.version < 111000u) || s.version >= 111002u)
            {
                instance.m_rocketLaunchSite = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_rocketLaunchSite = null;
            }
            // From 111008, seven guides of three types follow. ReadObject is called with the type
            // each entry was written as, so the types and their order must stay as they are.
            if (s.version >= 111008u)
            {
                instance.m_mainBuildingPlaced = s.ReadObject<GenericGuide>();
                instance.m_extractorPlaced = s.ReadObject<GenericGuide>();
                instance.m_industryBuildingOutsideIndustryArea = s.ReadObject<BuildingInstanceGuide>();
                instance.m_uniqueFactoryNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_warehouseNeeded = s.ReadObject<BuildingInstanceGuide>();
                instance.m_postServiceNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_roadTollsNotUsed = s.ReadObject<BuildingTypeGuide>();
            }
            else
            {
                instance.m_mainBuildingPlaced = null;
                instance.m_extractorPlaced = null;
                instance.m_industryBuildingOutsideIndustryArea = null;
                instance.m_uniqueFactoryNotUsed = null;
                instance.m_warehouseNeeded = null;
                instance.m_postServiceNotUsed = null;
                instance.m_roadTollsNotUsed = null;
            }
            // The historical building guide exists from 112000.
            if (s.version >= 112000u)
            {
                instance.m_historicalBuilding = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_historicalBuilding = null;
            }
            // Version 112017 opens this block of four entries; between 112017 and 112026 two of
            // them were stored as other guide types.
            if (s.version >= 112017u)
            {
                if (s.version >= 112027u)
                {
                    // From 112027 the administration entry is a BuildingInstanceGuide.
                    instance.m_administrationBuildingPlaced = s.ReadObject<BuildingInstanceGuide>();
                }
                else
                {
                    // For 112017 to 112026 a GenericGuide sits in this place. It is read only to
                    // step past it, and the field gets a fresh BuildingInstanceGuide with no
                    // building bound.
                    instance.m_administrationBuildingPlaced = new BuildingInstanceGuide();
                    s.ReadObject<GenericGuide>();
                }
                instance.m_uniqueFacultyNotUsed = s.ReadObject<BuildingTypeGuide>();
                if (s.version >= 112027u)
                {
                    instance.m_vsArenaBuilt = s.ReadObject<BuildingInstanceGuide>();
                }
                else
                {
                    // The same for the arena entry: the stored BuildingTypeGuide is skipped and a
                    // new BuildingInstanceGuide takes the field.
                    instance.m_vsArenaBuilt = new BuildingInstanceGuide();
                    s.ReadObject<BuildingTypeGuide>();
                }
                instance.m_publicLibraryUnlocked = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_administrationBuildingPlaced = null;
                instance.m_uniqueFacultyNotUsed = null;
                instance.m_vsArenaBuilt = null;
                instance.m_publicLibraryUnlocked = null;
            }
            // Thirteen guides arrive together from 113011, mixing instance and type guides in a
            // fixed order.
            if (s.version >= 113011u)
            {
                instance.m_trolleybusDepotBuilt = s.ReadObject<BuildingInstanceGuide>();
                instance.m_intercityBusStationBuilt = s.ReadObject<BuildingInstanceGuide>();
                instance.m_helicopterDepotNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_helicopterStopBuilt = s.ReadObject<BuildingInstanceGuide>();
                instance.m_fishingHarborNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_fishingHarborBuilt = s.ReadObject<BuildingTypeGuide>();
                instance.m_fishTypes = s.ReadObject<BuildingTypeGuide>();
                instance.m_fishingPollutionDetected = s.ReadObject<BuildingInstanceGuide>();
                instance.m_fishFactoryMarketBuilt = s.ReadObject<BuildingInstanceGuide>();
                instance.m_wasteTransferSystemNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_inlandWaterTreatmentNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_childCareNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_elderCareNotUsed = s.ReadObject<BuildingTypeGuide>();
            }
            else
            {
                instance.m_trolleybusDepotBuilt = null;
                instance.m_intercityBusStationBuilt = null;
                instance.m_helicopterDepotNotUsed = null;
                instance.m_helicopterStopBuilt = null;
                instance.m_fishingHarborNotUsed = null;
                instance.m_fishingHarborBuilt = null;
                instance.m_fishTypes = null;
                instance.m_fishingPollutionDetected = null;
                instance.m_fishFactoryMarketBuilt = null;
                instance.m_wasteTransferSystemNotUsed = null;
                instance.m_inlandWaterTreatmentNotUsed = null;
                instance.m_childCareNotUsed = null;
                instance.m_elderCareNotUsed = null;
            }
            // The waste transfer facility guide exists from 113014.
            if (s.version >= 113014u)
            {
                instance.m_wasteTransferFacilityFull = s.ReadObject<BuildingInstanceGuide>();
            }
            else
            {
                instance.m_wasteTransferFacilityFull = null;
            }
            // Version 116017 adds four entries; the fifth depends on the next test.
            if (s.version >= 116017u)
            {
                instance.m_bankNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_stockExchangeNotUsed = s.ReadObject<BuildingTypeGuide>();
                instance.m_stockExchangePlaced = s.ReadObject<GenericGuide>();
                instance.m_internationalTradeBuildingNotUsed = s.ReadObject<BuildingTypeGuide>();
                // The last entry of this block changed type at 116019.
                if (s.version >= 116019u)
                {
                    instance.m_stockExchangeNotUpgraded = s.ReadObject<BuildingInstanceGuide>();
                }
                else
                {
                    // Data from 116017 or 116018 holds a BuildingTypeGuide here; it is read and
                    // dropped, and the field stays null.
                    s.ReadObject<BuildingTypeGuide>();
                    instance.m_stockExchangeNotUpgraded = null;
                }
            }
            else
            {
                instance.m_bankNotUsed = null;
                instance.m_stockExchangeNotUsed = null;
                instance.m_stockExchangePlaced = null;
                instance.m_internationalTradeBuildingNotUsed = null;
                instance.m_stockExchangeNotUpgraded = null;
            }
            // City-wide problem masks. From 115000 each mask is two 64-bit words, Problem1 then
            // Problem2; from 134 each is one 32-bit value cast up to Problem1 with Problem2 empty;
            // before 134 both masks are None.
            if (s.version >= 115000u)
            {
                instance.m_lastBuildingProblems = new Notification.ProblemStruct((Notification.Problem1)s.ReadULong64(), (Notification.Problem2)s.ReadULong64());
                instance.m_currentBuildingProblems = new Notification.ProblemStruct((Notification.Problem1)s.ReadULong64(), (Notification.Problem2)s.ReadULong64());
            }
            else if (s.version >= 134u)
            {
                // The 32-bit value widens to ulong, so bits 32 to 63 of Problem1 stay 0.
                instance.m_lastBuildingProblems = (Notification.ProblemStruct)(Notification.Problem1)((ulong)s.ReadUInt32());
                instance.m_currentBuildingProblems = (Notification.ProblemStruct)(Notification.Problem1)((ulong)s.ReadUInt32());
            }
            else
            {
                instance.m_lastBuildingProblems = Notification.ProblemStruct.None;
                instance.m_currentBuildingProblems = Notification.ProblemStruct.None;
            }
            // Per-building problems exist only for used slots. From 115000 the ULong reader gives
            // two values per used building, so its entry count is twice the used-slot count.
            if (s.version >= 115000u)
            {
                EncodedArray.ULong reader = EncodedArray.ULong.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_problems = new Notification.ProblemStruct((Notification.Problem1)reader.Read(), (Notification.Problem2)reader.Read());
                    }
                    else
                    {
                        buffer[i].m_problems = Notification.ProblemStruct.None;
                    }
                }
                reader.EndRead();
            }
            else if (s.version >= 221u && Singleton<SimulationManager>.instance.m_metaData.m_saveAppVersion >= BuildConfig.MakeVersionNumber(1u, 3u, 0u, BuildConfig.ReleaseType.Prototype, 1u, BuildConfig.BuildType.Unknown))
            {
                EncodedArray.ULong reader = EncodedArray.ULong.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_problems = new Notification.ProblemStruct((Notification.Problem1)reader.Read());
                    }
                    else
                    {
                        buffer[i].m_problems = Notification.ProblemStruct.None;
                    }
                }
                reader.EndRead();
            }
            else if (s.version >= 39u)
            {
                // In the 32-bit layout from version 39, the top two bits move up to bits 62 and 63
                // and the low 30 bits stay in place. For example 0x80000005 becomes
                // 0x8000000000000005.
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        ulong oldProblems = reader.Read();
                        buffer[i].m_problems = new Notification.ProblemStruct((Notification.Problem1)(((oldProblems & 3221225472UL) << 32) | (oldProblems & 1073741823UL)));
                    }
                    else
                    {
                        buffer[i].m_problems = Notification.ProblemStruct.None;
                    }
                }
                reader.EndRead();
            }
            else
            {
                // Before 39 no per-building problems are stored, and every slot starts with None.
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_problems = Notification.ProblemStruct.None;
                }
            }
            // Most blocks from here follow one pattern: a version check, one encoded array, one
            // value per used slot and 0 for each empty slot. Each array's EndRead must follow its
            // last Read before the next array begins.
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_netNode = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_netNode = 0;
                    }
                }
                reader.EndRead();
            }
            // Sub-building links exist from 208; before that every slot, used or not, gets 0.
            if (s.version >= 208u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_subBuilding = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_subBuilding = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_subBuilding = 0;
                }
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_waterSource = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_waterSource = 0;
                    }
                }
                reader.EndRead();
            }
            // Versions 95 to 183 carry a second water source id per used building. It is not kept:
            // each nonzero id is passed to the water simulation's ReleaseWaterSource, and 0 is
            // skipped.
            if (s.version >= 95u && s.version < 184u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        ushort waterSource = reader.Read();
                        if (waterSource != 0)
                        {
                            Singleton<TerrainManager>.instance.WaterSimulation.ReleaseWaterSource(waterSource);
                        }
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_electricityBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_electricityBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_waterBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_waterBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_sewageBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_sewageBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            // The heating buffer exists from 227; older data gives 0 for every slot.
            if (s.version >= 227u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_heatingBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_heatingBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_heatingBuffer = 0;
                }
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_garbageBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_garbageBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_crimeBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_crimeBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            // The mail buffer exists from 111003; older data gives 0 for every slot.
            if (s.version >= 111003u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_mailBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_mailBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_mailBuffer = 0;
                }
            }
            if (s.version >= 33u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_customBuffer1 = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_customBuffer1 = 0;
                    }
                }
                reader.EndRead();
            }
            // The second custom buffer exists from 66; older data gives 0 for every slot.
            if (s.version >= 66u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_customBuffer2 = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_customBuffer2 = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_customBuffer2 = 0;
                }
            }
            // Build water height is stored from 308. Below that, each slot is set to 0 here, and
            // used slots get a value derived from their height in the final pass.
            if (s.version >= 308u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_buildWaterHeight = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_buildWaterHeight = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_buildWaterHeight = 0;
                }
            }
            // Byte-sized fields use EncodedArray.Byte with the same used-slot rule.
            if (s.version >= 33u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_productionRate = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_productionRate = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_waterPollution = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_waterPollution = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 33u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        // Only frame0 is read from the stream; frames 1 to 3 are copied from it in
                        // the final pass.
                        buffer[i].m_frame0.m_constructState = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_frame0.m_constructState = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 35u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_fireIntensity = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_fireIntensity = 0;
                    }
                }
                reader.EndRead();
            }
            // A fire damage of 255 adds the Collapsed flag to the slot's flags read earlier; any
            // lower value leaves the flags as they were.
            if (s.version >= 35u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_frame0.m_fireDamage = reader.Read();
                        if (buffer[i].m_frame0.m_fireDamage == 255)
                        {
                            buffer[i].m_flags |= Building.Flags.Collapsed;
                        }
                    }
                    else
                    {
                        buffer[i].m_frame0.m_fireDamage = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 81u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_frame0.m_productionState = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_frame0.m_productionState = 0;
                    }
                }
                reader.EndRead();
            }
            // Health, happiness and citizen count each have their own array from 55.
            if (s.version >= 55u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_health = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_health = 0;
                    }
                }
                reader.EndRead();
            }
            // Child and senior health each get a separate array from 113004.
            if (s.version >= 113004u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_childHealth = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_childHealth = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 113004u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_seniorHealth = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_seniorHealth = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 55u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_happiness = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_happiness = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 55u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_citizenCount = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_citizenCount = 0;
                    }
                }
                reader.EndRead();
            }
            // Four byte arrays from 72 in this order: temporary import, temporary export, final
            // import, final export.
            if (s.version >= 72u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_tempImport = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_tempImport = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 72u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_tempExport = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_tempExport = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 72u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_finalImport = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_finalImport = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 72u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_finalExport = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_finalExport = 0;
                    }
                }
                reader.EndRead();
            }
            // All problem timers share one byte reader, laid out as consecutive runs of one value
            // per used building. At version 132 or later the runs are electricity, heating (231
            // and up), water, worker, incoming, outgoing, health, death and service, then tax (172
            // and up), then major.
            if (s.version >= 78u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                if (s.version >= 132u)
                {
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_electricityProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_electricityProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        // The version test sits inside the per-slot condition. Below 231 no
                        // heating value is read for any slot, so the water run that follows is not
                        // shifted, and every heating timer becomes 0.
                        if (buffer[i].m_flags != Building.Flags.None && s.version >= 231u)
                        {
                            buffer[i].m_heatingProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_heatingProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_waterProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_waterProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_workerProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_workerProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_incomingProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_incomingProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_outgoingProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_outgoingProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_healthProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_healthProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_deathProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_deathProblemTimer = 0;
                        }
                    }
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_serviceProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_serviceProblemTimer = 0;
                        }
                    }
                }
                else
                {
                    // Versions 78 to 131 store none of these eight timers; each is zeroed here for
                    // every slot.
                    for (int i = 1; i < buildingCount; i++)
                    {
                        buffer[i].m_electricityProblemTimer = 0;
                        buffer[i].m_waterProblemTimer = 0;
                        buffer[i].m_workerProblemTimer = 0;
                        buffer[i].m_incomingProblemTimer = 0;
                        buffer[i].m_outgoingProblemTimer = 0;
                        buffer[i].m_healthProblemTimer = 0;
                        buffer[i].m_deathProblemTimer = 0;
                        buffer[i].m_serviceProblemTimer = 0;
                    }
                }
                // The tax timer run exists from 172 and comes just before the major timer run.
                if (s.version >= 172u)
                {
                    for (int i = 1; i < buildingCount; i++)
                    {
                        if (buffer[i].m_flags != Building.Flags.None)
                        {
                            buffer[i].m_taxProblemTimer = reader.Read();
                        }
                        else
                        {
                            buffer[i].m_taxProblemTimer = 0;
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < buildingCount; i++)
                    {
                        buffer[i].m_taxProblemTimer = 0;
                    }
                }
                // The major timer run is always the last in this reader and is present for every
                // version from 78.
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_majorProblemTimer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_majorProblemTimer = 0;
                    }
                }
                reader.EndRead();
            }
            // Level-up progress exists from 170; older data gives 0 for every slot.
            if (s.version >= 170u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_levelUpProgress = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_levelUpProgress = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_levelUpProgress = 0;
                }
            }
            // From 78, width and length have their own byte arrays; before that they are packed
            // into the flags.
            if (s.version >= 78u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_width = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_width = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                // Width sits in flags bits 8 to 11 and is stored minus one, so it ranges from 1 to
                // 16: flags 0x300 give (0x300 >> 8) + 1 = 4. The mask 0xFFFFF0FF then clears those
                // bits so they are not taken as flags later. An empty slot, with flags 0, gets
                // width 1.
                for (int i = 1; i < buildingCount; i++)
                {
                    uint flags = (uint)buffer[i].m_flags;
                    buffer[i].m_width = (byte)(((flags & 3840U) >> 8) + 1U);
                    flags &= 4294963455U;
                    buffer[i].m_flags = (Building.Flags)flags;
                }
            }
            if (s.version >= 78u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_length = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_length = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                // Length uses bits 12 to 15 in the same way: flags 0x2000 give (0x2000 >> 12) + 1
                // = 3, and the mask 0xFFFF0FFF clears those bits.
                for (int i = 1; i < buildingCount; i++)
                {
                    uint flags = (uint)buffer[i].m_flags;
                    buffer[i].m_length = (byte)(((flags & 61440U) >> 12) + 1U);
                    flags &= 4294905855U;
                    buffer[i].m_flags = (Building.Flags)flags;
                }
            }
            // The three education levels each have an array from 98; the age group arrays follow,
            // with children in between from 113005.
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_education1 = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_education1 = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_education2 = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_education2 = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_education3 = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_education3 = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 113005u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_children = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_children = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_teens = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_teens = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_youngs = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_youngs = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_adults = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_adults = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 98u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_seniors = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_seniors = 0;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 175u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_fireHazard = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_fireHazard = 0;
                    }
                }
                reader.EndRead();
            }
            // The level byte is kept from 111005. From 207 to 111004 a byte per used building
            // still exists but is read and discarded, and every slot's level is 0.
            if (s.version >= 111005u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_level = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_level = 0;
                    }
                }
                reader.EndRead();
            }
            else if (s.version >= 207u)
            {
                EncodedArray.Byte reader = EncodedArray.Byte.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        reader.Read();
                    }
                    buffer[i].m_level = 0;
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_level = 0;
                }
            }
            // Cargo traffic rate is a UInt array from 115004.
            if (s.version >= 115004u)
            {
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_cargoTrafficRate = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_cargoTrafficRate = 0U;
                    }
                }
                reader.EndRead();
            }
            // The garbage traffic rate (115022) is read before the access segment (115013): the
            // stream order is fixed by this code, not by version.
            if (s.version >= 115022u)
            {
                EncodedArray.UInt reader = EncodedArray.UInt.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_garbageTrafficRate = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_garbageTrafficRate = 0U;
                    }
                }
                reader.EndRead();
            }
            if (s.version >= 115013u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_accessSegment = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_accessSegment = 0;
                    }
                }
                reader.EndRead();
            }
            // From 116006 the cash buffer is an int array. Data from 116001 to 116005 stores it as
            // ushort, so its values lie between 0 and 65535; older data gives 0.
            if (s.version >= 116006u)
            {
                EncodedArray.Int reader = EncodedArray.Int.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_cashBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_cashBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            else if (s.version >= 116001u)
            {
                EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
                for (int i = 1; i < buildingCount; i++)
                {
                    if (buffer[i].m_flags != Building.Flags.None)
                    {
                        buffer[i].m_cashBuffer = reader.Read();
                    }
                    else
                    {
                        buffer[i].m_cashBuffer = 0;
                    }
                }
                reader.EndRead();
            }
            else
            {
                for (int i = 1; i < buildingCount; i++)
                {
                    buffer[i].m_cashBuffer = 0;
                }
            }
            if (s.version >= 114001u)
            {
                // A count followed by pairs of building ID and shared string, keyed by building ID.
                int selectionCount = (int)s.ReadInt16();
                // A count of 0 or less reads no pairs. Entries go in through the indexer, so a
                // repeated ID keeps the last string.
                for (int i = 0; i < selectionCount; i++)
                {
                    // The Int16 cast to ushort keeps all 16 bits, so a stored -1 gives ID 65535.
                    ushort buildingID = (ushort)s.ReadInt16();
                    instance.m_serviceBuildingVehicleSelection[buildingID] = s.ReadSharedString();
                }
            }
            // Final pass over every slot. Vehicle, citizen, event, grid chain, parent building and
            // last frame links are not in the stream and start at 0 for every slot.
            for (int i = 1; i < buildingCount; i++)
            {
                buffer[i].m_eventIndex = 0;
                buffer[i].m_nextGridBuilding = 0;
                buffer[i].m_ownVehicles = 0;
                buffer[i].m_guestVehicles = 0;
                buffer[i].m_sourceCitizens = 0;
                buffer[i].m_targetCitizens = 0;
                buffer[i].m_lastFrame = 0;
                buffer[i].m_parentBuilding = 0;
                // Used slots read their placement record inline, one after another, so the stream
                // position depends on how many used slots came before.
                if (buffer[i].m_flags != Building.Flags.None)
                {
                    // Layout from 29: build index, position, angle and base height, then citizen
                    // units as 24 bits from 33. Versions 29 and 30 follow with five 32-bit values
                    // that are skipped.
                    if (s.version >= 29u)
                    {
                        buffer[i].m_buildIndex = s.ReadUInt32();
                        buffer[i].m_position = s.ReadVector3();
                        buffer[i].m_angle = s.ReadFloat();
                        buffer[i].m_baseHeight = (byte)s.ReadUInt8();
                        if (s.version >= 33u)
                        {
                            buffer[i].m_citizenUnits = s.ReadUInt24();
                        }
                        else
                        {
                            buffer[i].m_citizenUnits = 0U;
                        }
                        if (s.version < 31u)
                        {
                            s.ReadUInt32();
                            s.ReadUInt32();
                            s.ReadUInt32();
                            s.ReadUInt32();
                            s.ReadUInt32();
                        }
                    }
                    else
                    {
                        // The layout before 29 interleaves fields that later got their own arrays.
                        // Reading them here clashes with nothing, because those array blocks need
                        // version 33 or later.
                        buffer[i].m_buildIndex = s.ReadUInt32();
                        if (s.version >= 12u)
                        {
                            buffer[i].m_citizenUnits = s.ReadUInt24();
                        }
                        else
                        {
                            buffer[i].m_citizenUnits = 0U;
                        }
                        buffer[i].m_position = s.ReadVector3();
                        buffer[i].m_angle = s.ReadFloat();
                        // A 16-bit value in this place is read and dropped.
                        s.ReadUInt16();
                        if (s.version >= 15u)
                        {
                            buffer[i].m_netNode = (ushort)s.ReadUInt16();
                        }
                        else
                        {
                            buffer[i].m_netNode = 0;
                        }
                        if (s.version >= 15u)
                        {
                            buffer[i].m_waterSource = (ushort)s.ReadUInt16();
                        }
                        else
                        {
                            buffer[i].m_waterSource = 0;
                        }
                        buffer[i].m_waterPollution = (byte)s.ReadUInt8();
                        if (s.version >= 25u)
                        {
                            // Garbage is stored as one byte in units of 100: a byte of 7 becomes
                            // 700, and the largest, 255, gives 25500, which fits in a ushort.
                            buffer[i].m_garbageBuffer = (ushort)(s.ReadUInt8() * 100U);
                        }
                        else
                        {
                            buffer[i].m_garbageBuffer = 0;
                        }
                        buffer[i].m_baseHeight = (byte)s.ReadUInt8();
                        if (s.version >= 11u)
                        {
                            buffer[i].m_productionRate = (byte)s.ReadUInt8();
                        }
                        else
                        {
                            // Before 11, every used building gets production rate 100.
                            buffer[i].m_productionRate = 100;
                        }
                        if (s.version >= 14u)
                        {
                            buffer[i].m_frame0.m_constructState = (byte)s.ReadUInt8();
                        }
                        else
                        {
                            // Before 14 no construction state exists; every used building counts
                            // as finished, with state 255 and the Completed flag added.
                            buffer[i].m_frame0.m_constructState = 255;
                            buffer[i].m_flags |= Building.Flags.Completed;
                        }
                    }
                    // Only frame0 was restored; frames 1 to 3 become copies of it, so all four
                    // frames match after loading.
                    buffer[i].m_frame1 = buffer[i].m_frame0;
                    buffer[i].m_frame2 = buffer[i].m_frame0;
                    buffer[i].m_frame3 = buffer[i].m_frame0;
                    if (s.version < 308u)
                    {
                        // Below 308, used buildings derive m_buildWaterHeight from their y
                        // position times BUILDINGGRID_CELL_SIZE, rounded to the nearest int and
                        // clamped to 0..65535, so a building below 0 gets 0.
                        buffer[i].m_buildWaterHeight = (ushort)Mathf.Clamp(Mathf.RoundToInt(buffer[i].m_position.y * BuildingManager.BUILDINGGRID_CELL_SIZE), 0, 65535);
                    }
                    // Called only after every stored field of the slot has been set, with the slot
                    // index and a reference into the buffer.
                    instance.InitializeBuilding((ushort)i, ref buffer[i]);
                }
                else
                {
                    // Empty slots get default frames and zeroed placement fields, then go back to
                    // m_buildings through ReleaseItem.
                    buffer[i].m_frame0 = default(Building.Frame);
                    buffer[i].m_frame1 = default(Building.Frame);
                    buffer[i].m_frame2 = default(Building.Frame);
                    buffer[i].m_frame3 = default(Building.Frame);
                    buffer[i].m_buildIndex = 0U;
                    buffer[i].m_position = Vector3.zero;
                    buffer[i].m_angle = 0f;
                    buffer[i].m_baseHeight = 0;
                    buffer[i].m_netNode = 0;
                    buffer[i].m_waterSource = 0;
                    buffer[i].m_garbageBuffer = 0;
                    buffer[i].m_productionRate = 0;
                    buffer[i].m_citizenUnits = 0U;
                    instance.m_buildings.ReleaseItem((ushort)i);
                }
            }
            // From 110016, sixteen monument effects are read as interleaved pairs, temporary then
            // final for each index. Below that none are read, and the second loop resets all 16
            // pairs to default; with monumentCount 16 that loop runs zero times.
            int monumentCount = 16;
            if (s.version < 110016u)
            {
                monumentCount = 0;
            }
            for (int i = 0; i < monumentCount; i++)
            {
                instance.m_tempMonumentEffect[i].Deserialize(s);
                instance.m_finalMonumentEffect[i].Deserialize(s);
            }
            for (int i = monumentCount; i < 16; i++)
            {
                instance.m_tempMonumentEffect[i] = default(MonumentAI.EffectData);
                instance.m_finalMonumentEffect[i] = default(MonumentAI.EffectData);
            }
            // Faculty bonuses follow the same scheme from 112001: sixteen interleaved temporary
            // and final pairs, or defaults for all sixteen.
            int facultyCount = 16;
            if (s.version < 112001u)
            {
                facultyCount = 0;
            }
            for (int i = 0; i < facultyCount; i++)
            {
                instance.m_tempFacultyBonus[i].Deserialize(s);
                instance.m_finalFacultyBonus[i].Deserialize(s);
            }
            for (int i = facultyCount; i < 16; i++)
            {
                instance.m_tempFacultyBonus[i] = default(UniqueFacultyAI.BonusData);
                instance.m_finalFacultyBonus[i] = default(UniqueFacultyAI.BonusData);
            }
            // Closes the profiler section opened at the start of the method.
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "BuildingManager");
        }
    }
}
