/*
 * Writes the building manager's save data to a DataSerializer in one fixed sequence. The sequence
 * is: two flag columns covering every slot, the prefab references used by buildings, guides and
 * unlock milestones, a run of guide objects, the manager-wide problem masks, one encoded column
 * per building field, raw per-building records, and the monument and faculty tables. Serialize
 * reads everything from the BuildingManager singleton. The only state it changes is the name map
 * of service vehicle selections, which it rebuilds from the prefab-index map before writing. A
 * reader must consume values in exactly this order, so the position of each block and the filters
 * that pick slots or prefabs are part of the format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.IO;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
    public partial class Data : IDataContainer
    {
        /// <summary>
        /// Slot 0 of the building buffer is skipped by every loop, so indices start at 1. The two
        /// flag columns cover every slot. Every other per-building block covers only slots whose
        /// m_flags is not None. Example: a buffer of length 4 with slot 2 empty gives 3 values in
        /// each flag column and 2 in each later column.
        /// </summary>
        public void Serialize(DataSerializer s)
        {
            // Opens a profiler section for this manager. The EndSerialize call at the end passes
            // the same label, so the two strings must stay identical.
            LoadingManager.instance.m_loadingProfilerSimulation.BeginSerialize(s, "BuildingManager");
            // num is the full buffer capacity, not the number of buildings in use. Every loop runs
            // from 1 to num - 1 and applies its own filter on m_flags where one is needed.
            int num = BuildingManager.instance.m_buildings.m_buffer.Length;
            // The name map is cleared and rebuilt from the index map, so a building that no longer
            // has an entry in the index map carries no name into the save.
            BuildingManager.instance.m_serviceBuildingVehicleSelection.Clear();
            foreach (KeyValuePair<ushort, int> selection in BuildingManager.instance.m_serviceBuildingVehicleSelectionIndices)
            {
                // Each stored value is a VehicleInfo prefab index. It is resolved here so the
                // selection can be written by prefab name in the block near the end of this
                // method.
                VehicleInfo vehicleInfo = PrefabCollection<VehicleInfo>.GetPrefab((uint)selection.Value);
                // Selections whose index resolves to no prefab are dropped. The saved map can
                // therefore hold fewer entries than the index map.
                if (vehicleInfo != null)
                {
                    string prefabName = PrefabCollection<VehicleInfo>.PrefabName((uint)selection.Value);
                    BuildingManager.instance.m_serviceBuildingVehicleSelection[selection.Key] = prefabName;
                }
            }
            // The first flag column is written for every slot from 1 up, used or not. A reader
            // gets the slot count from it, and learns which slots are not None, which tells it
            // which buildings the filtered columns below belong to.
            EncodedArray.UInt flags = EncodedArray.UInt.BeginWrite(s);
            // No m_flags filter here: empty slots still contribute their value, keeping this
            // column aligned to slot numbers rather than to used buildings.
            for (int flagIndex = 1; flagIndex < num; flagIndex++)
            {
                flags.Write((uint)BuildingManager.instance.m_buildings.m_buffer[flagIndex].m_flags);
            }
            flags.EndWrite();
            // The second flag word is also written for all slots without filtering, so its length
            // equals that of the first flag column.
            EncodedArray.UInt flags2 = EncodedArray.UInt.BeginWrite(s);
            for (int flag2Index = 1; flag2Index < num; flag2Index++)
            {
                flags2.Write((uint)BuildingManager.instance.m_buildings.m_buffer[flag2Index].m_flags2);
            }
            flags2.EndWrite();
            // prefabCount is read once and reused by the counting pass and every later prefab
            // loop, so all of them walk the same range of prefab indices.
            int prefabCount = PrefabCollection<BuildingInfo>.PrefabCount();
            // Guide and milestone data for prefabs is saved only when the tool mode includes Game.
            // In any other mode two zero counts are written instead, so the layout always contains
            // both count fields.
            if ((ToolManager.instance.m_properties.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None)
            {
                // num2 counts prefabs that have an unused-type guide and a data index other than
                // -1. num3 counts prefabs that have an unlock milestone and such an index. One
                // prefab can add to both counts.
                uint num2 = 0u;
                uint num3 = 0u;
                for (int i = 0; i < prefabCount; i++)
                {
                    BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)i);
                    if (prefab != null)
                    {
                        if (prefab.m_notUsedGuide != null)
                        {
                            // This -1 test must match the filter in the later writing loops. If
                            // only one side changes, the count stops equalling the number of
                            // entries actually written and a reader misaligns on everything after
                            // it.
                            if (prefab.m_prefabDataIndex != -1)
                            {
                                num2 += 1;
                            }
                        }
                        if (prefab.m_UnlockMilestone != null)
                        {
                            if (prefab.m_prefabDataIndex != -1)
                            {
                                num3 += 1;
                            }
                        }
                    }
                }
                // The two counts come before the references and objects they describe, so a reader
                // knows how many guide entries and how many milestone entries to expect in each
                // later block.
                s.WriteUInt16(num2);
                s.WriteUInt16(num3);
            }
            else
            {
                s.WriteUInt16(0u);
                s.WriteUInt16(0u);
            }
            // Every PrefabCollection.Serialize call has to sit between BeginSerialize and
            // EndSerialize. The finally block makes sure EndSerialize runs even if a call in
            // between throws.
            try
            {
                PrefabCollection<BuildingInfo>.BeginSerialize(s);
                // Writes one prefab reference per used building, in slot order, taken from
                // m_infoIndex. The number of references equals the number of used slots in the
                // flag column.
                for (int j = 1; j < num; j++)
                {
                    // Same used-slot test as the later per-building columns, so the n-th reference
                    // here belongs to the n-th used building there.
                    if (BuildingManager.instance.m_buildings.m_buffer[j].m_flags != Building.Flags.None)
                    {
                        PrefabCollection<BuildingInfo>.Serialize((uint)BuildingManager.instance.m_buildings.m_buffer[j].m_infoIndex);
                    }
                }
                // Same mode test as the counting pass. The references below exist only when
                // nonzero counts were written above.
                if ((ToolManager.instance.m_properties.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None)
                {
                    // Writes the data index of each prefab that has an unused-type guide, in
                    // prefab order. The number written equals num2.
                    for (int k = 0; k < prefabCount; k++)
                    {
                        BuildingInfo prefab2 = PrefabCollection<BuildingInfo>.GetPrefab((uint)k);
                        // The null, guide and -1 checks repeat the counting conditions exactly.
                        // This keeps the written entries and the num2 count equal.
                        if (prefab2 != null && prefab2.m_notUsedGuide != null && prefab2.m_prefabDataIndex != -1)
                        {
                            PrefabCollection<BuildingInfo>.Serialize((uint)prefab2.m_prefabDataIndex);
                        }
                    }
                    // Next comes the data index of each prefab with an unlock milestone, under the
                    // same conditions used to count num3.
                    for (int l = 0; l < prefabCount; l++)
                    {
                        BuildingInfo prefab3 = PrefabCollection<BuildingInfo>.GetPrefab((uint)l);
                        if (prefab3 != null && prefab3.m_UnlockMilestone != null && prefab3.m_prefabDataIndex != -1)
                        {
                            PrefabCollection<BuildingInfo>.Serialize((uint)prefab3.m_prefabDataIndex);
                        }
                    }
                }
            }
            finally
            {
                PrefabCollection<BuildingInfo>.EndSerialize(s);
            }
            // The guide and milestone objects follow in the same prefab order and under the same
            // filters as the references written inside the try block. The n-th object therefore
            // pairs with the n-th reference of its kind.
            if ((ToolManager.instance.m_properties.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None)
            {
                for (int m = 0; m < prefabCount; m++)
                {
                    BuildingInfo prefab4 = PrefabCollection<BuildingInfo>.GetPrefab((uint)m);
                    if (prefab4 != null && prefab4.m_notUsedGuide != null && prefab4.m_prefabDataIndex != -1)
                    {
                        // Each prefab's unused-type guide is written as a BuildingTypeGuide
                        // object, one per prefab counted in num2.
                        s.WriteObject<BuildingTypeGuide>(prefab4.m_notUsedGuide);
                    }
                }
                for (int n = 0; n < prefabCount; n++)
                {
                    BuildingInfo prefab5 = PrefabCollection<BuildingInfo>.GetPrefab((uint)n);
                    if (prefab5 != null && prefab5.m_UnlockMilestone != null && prefab5.m_prefabDataIndex != -1)
                    {
                        // The milestone is saved through the object its GetData call returns, not
                        // through the milestone itself, one per prefab counted in num3.
                        s.WriteObject<MilestoneInfo.Data>(prefab5.m_UnlockMilestone.GetData());
                    }
                }
            }
            // The guide objects written from here onward have no count or tag around them. Their
            // order and the type argument of each WriteObject call are part of the format, and
            // inserting, removing or reordering an entry shifts everything after it.
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingAbandoned1);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingAbandoned2);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingBurned);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingLevelUp);
            s.WriteObject<BuildingOnFireGuide>(BuildingManager.instance.m_buildingOnFire);
            // The type argument alternates between BuildingInstanceGuide, BuildingTypeGuide,
            // GenericGuide and BuildingOnFireGuide. Each must match the field's guide kind as the
            // reader expects it.
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_buildNextToRoad);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_buildNextToWater);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_landfillSiteFull);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_windTurbinePlacement);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_cemeteryFull);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_harborPlacement);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_landfillSiteEmpty);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_cemeteryEmpty);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_heatingPlacement);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_roadMaintenancePlacement);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_tramDepotPlacement);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_depotNotConnected);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_snowDumpFull);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingFlooded);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingFlooded2);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_escapeRoutes);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingDestroyed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_waterOutletOnLand);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_evacuationNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_citizensInShelter);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_buildingDestroyed2);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_parkGatePlaced);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_parkBuildingInsideParkArea);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_parkBuildingOutsideParkArea);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_rocketLaunchSite);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_mainBuildingPlaced);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_extractorPlaced);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_industryBuildingOutsideIndustryArea);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_uniqueFactoryNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_warehouseNeeded);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_postServiceNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_roadTollsNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_historicalBuilding);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_administrationBuildingPlaced);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_uniqueFacultyNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_vsArenaBuilt);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_publicLibraryUnlocked);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_trolleybusDepotBuilt);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_intercityBusStationBuilt);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_helicopterDepotNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_helicopterStopBuilt);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_fishingHarborNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_fishingHarborBuilt);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_fishTypes);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_fishingPollutionDetected);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_fishFactoryMarketBuilt);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_wasteTransferSystemNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_inlandWaterTreatmentNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_childCareNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_elderCareNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_wasteTransferFacilityFull);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_bankNotUsed);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_stockExchangeNotUsed);
            s.WriteObject<GenericGuide>(BuildingManager.instance.m_stockExchangePlaced);
            s.WriteObject<BuildingTypeGuide>(BuildingManager.instance.m_internationalTradeBuildingNotUsed);
            s.WriteObject<BuildingInstanceGuide>(BuildingManager.instance.m_stockExchangeNotUpgraded);
            // Writes four 64-bit words: the last and then the current manager-wide problem sets,
            // each as m_Problems1 followed by m_Problems2.
            s.WriteULong64((ulong)BuildingManager.instance.m_lastBuildingProblems.m_Problems1);
            s.WriteULong64((ulong)BuildingManager.instance.m_lastBuildingProblems.m_Problems2);
            s.WriteULong64((ulong)BuildingManager.instance.m_currentBuildingProblems.m_Problems1);
            s.WriteULong64((ulong)BuildingManager.instance.m_currentBuildingProblems.m_Problems2);
            // Each used building writes two entries into this single column, m_Problems1 then
            // m_Problems2. With 2 used buildings the column holds 4 values, read back as pairs.
            EncodedArray.ULong uLong = EncodedArray.ULong.BeginWrite(s);
            for (int num4 = 1; num4 < num; num4++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num4].m_flags != Building.Flags.None)
                {
                    uLong.Write((ulong)BuildingManager.instance.m_buildings.m_buffer[num4].m_problems.m_Problems1);
                    uLong.Write((ulong)BuildingManager.instance.m_buildings.m_buffer[num4].m_problems.m_Problems2);
                }
            }
            uLong.EndWrite();
            // From here most blocks are one encoded column for a single field, with one value per
            // used building in slot order. A value is tied to its building only by counting used
            // slots in the flag column.
            EncodedArray.UShort uShort = EncodedArray.UShort.BeginWrite(s);
            for (int num5 = 1; num5 < num; num5++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num5].m_flags != Building.Flags.None)
                {
                    uShort.Write(BuildingManager.instance.m_buildings.m_buffer[num5].m_netNode);
                }
            }
            uShort.EndWrite();
            // Each ushort column starts its own BeginWrite and EndWrite pair. The reader must open
            // its columns in this same order: sub building, water source, then the utility
            // buffers.
            EncodedArray.UShort uShort2 = EncodedArray.UShort.BeginWrite(s);
            for (int num6 = 1; num6 < num; num6++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num6].m_flags != Building.Flags.None)
                {
                    uShort2.Write(BuildingManager.instance.m_buildings.m_buffer[num6].m_subBuilding);
                }
            }
            uShort2.EndWrite();
            EncodedArray.UShort uShort3 = EncodedArray.UShort.BeginWrite(s);
            for (int num7 = 1; num7 < num; num7++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num7].m_flags != Building.Flags.None)
                {
                    uShort3.Write(BuildingManager.instance.m_buildings.m_buffer[num7].m_waterSource);
                }
            }
            uShort3.EndWrite();
            // The buffer fields come one column each, in this order: electricity, water, sewage,
            // heating, garbage and crime.
            EncodedArray.UShort uShort4 = EncodedArray.UShort.BeginWrite(s);
            for (int num8 = 1; num8 < num; num8++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num8].m_flags != Building.Flags.None)
                {
                    uShort4.Write(BuildingManager.instance.m_buildings.m_buffer[num8].m_electricityBuffer);
                }
            }
            uShort4.EndWrite();
            EncodedArray.UShort uShort5 = EncodedArray.UShort.BeginWrite(s);
            for (int num9 = 1; num9 < num; num9++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num9].m_flags != Building.Flags.None)
                {
                    uShort5.Write(BuildingManager.instance.m_buildings.m_buffer[num9].m_waterBuffer);
                }
            }
            uShort5.EndWrite();
            EncodedArray.UShort uShort6 = EncodedArray.UShort.BeginWrite(s);
            for (int num10 = 1; num10 < num; num10++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num10].m_flags != Building.Flags.None)
                {
                    uShort6.Write(BuildingManager.instance.m_buildings.m_buffer[num10].m_sewageBuffer);
                }
            }
            uShort6.EndWrite();
            EncodedArray.UShort uShort7 = EncodedArray.UShort.BeginWrite(s);
            for (int num11 = 1; num11 < num; num11++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num11].m_flags != Building.Flags.None)
                {
                    uShort7.Write(BuildingManager.instance.m_buildings.m_buffer[num11].m_heatingBuffer);
                }
            }
            uShort7.EndWrite();
            EncodedArray.UShort uShort8 = EncodedArray.UShort.BeginWrite(s);
            for (int num12 = 1; num12 < num; num12++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num12].m_flags != Building.Flags.None)
                {
                    uShort8.Write(BuildingManager.instance.m_buildings.m_buffer[num12].m_garbageBuffer);
                }
            }
            uShort8.EndWrite();
            EncodedArray.UShort uShort9 = EncodedArray.UShort.BeginWrite(s);
            for (int num13 = 1; num13 < num; num13++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num13].m_flags != Building.Flags.None)
                {
                    uShort9.Write(BuildingManager.instance.m_buildings.m_buffer[num13].m_crimeBuffer);
                }
            }
            uShort9.EndWrite();
            // The mail column is written only when the configured save format version is at least
            // 111003. A reader has to apply the same version test, or every later column is read
            // from the wrong position.
            if (BuildConfig.SAVE_DATA_FORMAT_VERSION >= 111003u)
            {
                EncodedArray.UShort uShort10 = EncodedArray.UShort.BeginWrite(s);
                for (int num14 = 1; num14 < num; num14++)
                {
                    if (BuildingManager.instance.m_buildings.m_buffer[num14].m_flags != Building.Flags.None)
                    {
                        uShort10.Write(BuildingManager.instance.m_buildings.m_buffer[num14].m_mailBuffer);
                    }
                }
                uShort10.EndWrite();
            }
            // customBuffer1 and customBuffer2 are written as two separate columns, in that order.
            EncodedArray.UShort uShort11 = EncodedArray.UShort.BeginWrite(s);
            for (int num15 = 1; num15 < num; num15++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num15].m_flags != Building.Flags.None)
                {
                    uShort11.Write(BuildingManager.instance.m_buildings.m_buffer[num15].m_customBuffer1);
                }
            }
            uShort11.EndWrite();
            EncodedArray.UShort uShort12 = EncodedArray.UShort.BeginWrite(s);
            for (int num16 = 1; num16 < num; num16++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num16].m_flags != Building.Flags.None)
                {
                    uShort12.Write(BuildingManager.instance.m_buildings.m_buffer[num16].m_customBuffer2);
                }
            }
            uShort12.EndWrite();
            // m_buildWaterHeight is the last ushort column before the byte-wide fields begin.
            EncodedArray.UShort uShort13 = EncodedArray.UShort.BeginWrite(s);
            for (int num17 = 1; num17 < num; num17++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num17].m_flags != Building.Flags.None)
                {
                    uShort13.Write(BuildingManager.instance.m_buildings.m_buffer[num17].m_buildWaterHeight);
                }
            }
            uShort13.EndWrite();
            // Byte-wide fields use EncodedArray.Byte from here. The column type must match what
            // the reader uses for that field, or the values that follow are misread.
            EncodedArray.Byte @byte = EncodedArray.Byte.BeginWrite(s);
            for (int num18 = 1; num18 < num; num18++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num18].m_flags != Building.Flags.None)
                {
                    @byte.Write(BuildingManager.instance.m_buildings.m_buffer[num18].m_productionRate);
                }
            }
            @byte.EndWrite();
            EncodedArray.Byte byte2 = EncodedArray.Byte.BeginWrite(s);
            for (int num19 = 1; num19 < num; num19++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num19].m_flags != Building.Flags.None)
                {
                    byte2.Write(BuildingManager.instance.m_buildings.m_buffer[num19].m_waterPollution);
                }
            }
            byte2.EndWrite();
            EncodedArray.Byte byte3 = EncodedArray.Byte.BeginWrite(s);
            for (int num20 = 1; num20 < num; num20++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num20].m_flags != Building.Flags.None)
                {
                    // m_constructState is taken from the building's last frame data rather than a
                    // direct field. m_fireDamage and m_productionState below are read the same
                    // way.
                    Building.Frame lastFrameData = BuildingManager.instance.m_buildings.m_buffer[num20].GetLastFrameData();
                    byte3.Write(lastFrameData.m_constructState);
                }
            }
            byte3.EndWrite();
            EncodedArray.Byte byte4 = EncodedArray.Byte.BeginWrite(s);
            for (int num21 = 1; num21 < num; num21++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num21].m_flags != Building.Flags.None)
                {
                    byte4.Write(BuildingManager.instance.m_buildings.m_buffer[num21].m_fireIntensity);
                }
            }
            byte4.EndWrite();
            EncodedArray.Byte byte5 = EncodedArray.Byte.BeginWrite(s);
            for (int num22 = 1; num22 < num; num22++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num22].m_flags != Building.Flags.None)
                {
                    Building.Frame lastFrameData2 = BuildingManager.instance.m_buildings.m_buffer[num22].GetLastFrameData();
                    byte5.Write(lastFrameData2.m_fireDamage);
                }
            }
            byte5.EndWrite();
            EncodedArray.Byte byte6 = EncodedArray.Byte.BeginWrite(s);
            for (int num23 = 1; num23 < num; num23++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num23].m_flags != Building.Flags.None)
                {
                    Building.Frame lastFrameData3 = BuildingManager.instance.m_buildings.m_buffer[num23].GetLastFrameData();
                    byte6.Write(lastFrameData3.m_productionState);
                }
            }
            byte6.EndWrite();
            EncodedArray.Byte byte7 = EncodedArray.Byte.BeginWrite(s);
            for (int num24 = 1; num24 < num; num24++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num24].m_flags != Building.Flags.None)
                {
                    byte7.Write(BuildingManager.instance.m_buildings.m_buffer[num24].m_health);
                }
            }
            byte7.EndWrite();
            // Health is stored as three columns, one each for m_health, m_childHealth and
            // m_seniorHealth.
            EncodedArray.Byte byte8 = EncodedArray.Byte.BeginWrite(s);
            for (int num25 = 1; num25 < num; num25++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num25].m_flags != Building.Flags.None)
                {
                    byte8.Write(BuildingManager.instance.m_buildings.m_buffer[num25].m_childHealth);
                }
            }
            byte8.EndWrite();
            EncodedArray.Byte byte9 = EncodedArray.Byte.BeginWrite(s);
            for (int num26 = 1; num26 < num; num26++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num26].m_flags != Building.Flags.None)
                {
                    byte9.Write(BuildingManager.instance.m_buildings.m_buffer[num26].m_seniorHealth);
                }
            }
            byte9.EndWrite();
            EncodedArray.Byte byte10 = EncodedArray.Byte.BeginWrite(s);
            for (int num27 = 1; num27 < num; num27++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num27].m_flags != Building.Flags.None)
                {
                    byte10.Write(BuildingManager.instance.m_buildings.m_buffer[num27].m_happiness);
                }
            }
            byte10.EndWrite();
            EncodedArray.Byte byte11 = EncodedArray.Byte.BeginWrite(s);
            for (int num28 = 1; num28 < num; num28++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num28].m_flags != Building.Flags.None)
                {
                    byte11.Write(BuildingManager.instance.m_buildings.m_buffer[num28].m_citizenCount);
                }
            }
            byte11.EndWrite();
            // The temporary and final import and export values take four columns, in this order:
            // temp import, temp export, final import, final export.
            EncodedArray.Byte byte12 = EncodedArray.Byte.BeginWrite(s);
            for (int num29 = 1; num29 < num; num29++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num29].m_flags != Building.Flags.None)
                {
                    byte12.Write(BuildingManager.instance.m_buildings.m_buffer[num29].m_tempImport);
                }
            }
            byte12.EndWrite();
            EncodedArray.Byte byte13 = EncodedArray.Byte.BeginWrite(s);
            for (int num30 = 1; num30 < num; num30++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num30].m_flags != Building.Flags.None)
                {
                    byte13.Write(BuildingManager.instance.m_buildings.m_buffer[num30].m_tempExport);
                }
            }
            byte13.EndWrite();
            EncodedArray.Byte byte14 = EncodedArray.Byte.BeginWrite(s);
            for (int num31 = 1; num31 < num; num31++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num31].m_flags != Building.Flags.None)
                {
                    byte14.Write(BuildingManager.instance.m_buildings.m_buffer[num31].m_finalImport);
                }
            }
            byte14.EndWrite();
            EncodedArray.Byte byte15 = EncodedArray.Byte.BeginWrite(s);
            for (int num32 = 1; num32 < num; num32++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num32].m_flags != Building.Flags.None)
                {
                    byte15.Write(BuildingManager.instance.m_buildings.m_buffer[num32].m_finalExport);
                }
            }
            byte15.EndWrite();
            // This one column holds eleven timer fields back to back: every used building's
            // electricity timer first, then all heating timers, and so on through the major
            // problem timer. With 2 used buildings it holds 22 values, which the reader splits by
            // the used-building count.
            EncodedArray.Byte byte16 = EncodedArray.Byte.BeginWrite(s);
            for (int num33 = 1; num33 < num; num33++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num33].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num33].m_electricityProblemTimer);
                }
            }
            // These loops still write into byte16 rather than opening a new column. Each loop
            // appends one timer field for every used building.
            for (int num34 = 1; num34 < num; num34++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num34].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num34].m_heatingProblemTimer);
                }
            }
            for (int num35 = 1; num35 < num; num35++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num35].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num35].m_waterProblemTimer);
                }
            }
            for (int num36 = 1; num36 < num; num36++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num36].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num36].m_workerProblemTimer);
                }
            }
            // The timers run in this order: electricity, heating, water, worker, incoming,
            // outgoing, health, death, service, tax, major. Reordering these loops swaps the
            // values between fields on load.
            for (int num37 = 1; num37 < num; num37++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num37].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num37].m_incomingProblemTimer);
                }
            }
            for (int num38 = 1; num38 < num; num38++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num38].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num38].m_outgoingProblemTimer);
                }
            }
            for (int num39 = 1; num39 < num; num39++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num39].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num39].m_healthProblemTimer);
                }
            }
            for (int num40 = 1; num40 < num; num40++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num40].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num40].m_deathProblemTimer);
                }
            }
            for (int num41 = 1; num41 < num; num41++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num41].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num41].m_serviceProblemTimer);
                }
            }
            for (int num42 = 1; num42 < num; num42++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num42].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num42].m_taxProblemTimer);
                }
            }
            for (int num43 = 1; num43 < num; num43++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num43].m_flags != Building.Flags.None)
                {
                    byte16.Write(BuildingManager.instance.m_buildings.m_buffer[num43].m_majorProblemTimer);
                }
            }
            // The combined timer column is closed only after all eleven timer passes have appended
            // their values.
            byte16.EndWrite();
            EncodedArray.Byte byte17 = EncodedArray.Byte.BeginWrite(s);
            for (int num44 = 1; num44 < num; num44++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num44].m_flags != Building.Flags.None)
                {
                    byte17.Write(BuildingManager.instance.m_buildings.m_buffer[num44].m_levelUpProgress);
                }
            }
            byte17.EndWrite();
            EncodedArray.Byte byte18 = EncodedArray.Byte.BeginWrite(s);
            // Width and length are stored as two separate byte columns, width first.
            for (int num45 = 1; num45 < num; num45++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num45].m_flags != Building.Flags.None)
                {
                    byte18.Write(BuildingManager.instance.m_buildings.m_buffer[num45].m_width);
                }
            }
            byte18.EndWrite();
            EncodedArray.Byte byte19 = EncodedArray.Byte.BeginWrite(s);
            for (int num46 = 1; num46 < num; num46++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num46].m_flags != Building.Flags.None)
                {
                    byte19.Write(BuildingManager.instance.m_buildings.m_buffer[num46].m_length);
                }
            }
            byte19.EndWrite();
            EncodedArray.Byte byte20 = EncodedArray.Byte.BeginWrite(s);
            // Next come the three education fields and then the five age groups (children, teens,
            // youngs, adults, seniors), one column each in that order.
            for (int num47 = 1; num47 < num; num47++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num47].m_flags != Building.Flags.None)
                {
                    byte20.Write(BuildingManager.instance.m_buildings.m_buffer[num47].m_education1);
                }
            }
            byte20.EndWrite();
            EncodedArray.Byte byte21 = EncodedArray.Byte.BeginWrite(s);
            for (int num48 = 1; num48 < num; num48++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num48].m_flags != Building.Flags.None)
                {
                    byte21.Write(BuildingManager.instance.m_buildings.m_buffer[num48].m_education2);
                }
            }
            byte21.EndWrite();
            EncodedArray.Byte byte22 = EncodedArray.Byte.BeginWrite(s);
            for (int num49 = 1; num49 < num; num49++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num49].m_flags != Building.Flags.None)
                {
                    byte22.Write(BuildingManager.instance.m_buildings.m_buffer[num49].m_education3);
                }
            }
            byte22.EndWrite();
            EncodedArray.Byte byte23 = EncodedArray.Byte.BeginWrite(s);
            for (int num50 = 1; num50 < num; num50++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num50].m_flags != Building.Flags.None)
                {
                    byte23.Write(BuildingManager.instance.m_buildings.m_buffer[num50].m_children);
                }
            }
            byte23.EndWrite();
            EncodedArray.Byte byte24 = EncodedArray.Byte.BeginWrite(s);
            for (int num51 = 1; num51 < num; num51++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num51].m_flags != Building.Flags.None)
                {
                    byte24.Write(BuildingManager.instance.m_buildings.m_buffer[num51].m_teens);
                }
            }
            byte24.EndWrite();
            EncodedArray.Byte byte25 = EncodedArray.Byte.BeginWrite(s);
            for (int num52 = 1; num52 < num; num52++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num52].m_flags != Building.Flags.None)
                {
                    byte25.Write(BuildingManager.instance.m_buildings.m_buffer[num52].m_youngs);
                }
            }
            byte25.EndWrite();
            EncodedArray.Byte byte26 = EncodedArray.Byte.BeginWrite(s);
            for (int num53 = 1; num53 < num; num53++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num53].m_flags != Building.Flags.None)
                {
                    byte26.Write(BuildingManager.instance.m_buildings.m_buffer[num53].m_adults);
                }
            }
            byte26.EndWrite();
            EncodedArray.Byte byte27 = EncodedArray.Byte.BeginWrite(s);
            for (int num54 = 1; num54 < num; num54++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num54].m_flags != Building.Flags.None)
                {
                    byte27.Write(BuildingManager.instance.m_buildings.m_buffer[num54].m_seniors);
                }
            }
            byte27.EndWrite();
            EncodedArray.Byte byte28 = EncodedArray.Byte.BeginWrite(s);
            for (int num55 = 1; num55 < num; num55++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num55].m_flags != Building.Flags.None)
                {
                    byte28.Write(BuildingManager.instance.m_buildings.m_buffer[num55].m_fireHazard);
                }
            }
            byte28.EndWrite();
            EncodedArray.Byte byte29 = EncodedArray.Byte.BeginWrite(s);
            for (int num56 = 1; num56 < num; num56++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num56].m_flags != Building.Flags.None)
                {
                    byte29.Write(BuildingManager.instance.m_buildings.m_buffer[num56].m_level);
                }
            }
            byte29.EndWrite();
            // Both traffic rates use unsigned 32-bit columns, unlike the byte and ushort fields
            // around them.
            EncodedArray.UInt uInt = EncodedArray.UInt.BeginWrite(s);
            for (int num57 = 1; num57 < num; num57++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num57].m_flags != Building.Flags.None)
                {
                    uInt.Write(BuildingManager.instance.m_buildings.m_buffer[num57].m_cargoTrafficRate);
                }
            }
            uInt.EndWrite();
            EncodedArray.UInt uInt2 = EncodedArray.UInt.BeginWrite(s);
            for (int num58 = 1; num58 < num; num58++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num58].m_flags != Building.Flags.None)
                {
                    uInt2.Write(BuildingManager.instance.m_buildings.m_buffer[num58].m_garbageTrafficRate);
                }
            }
            uInt2.EndWrite();
            // The access segment gets its own ushort column, placed after the traffic rates and
            // before the cash buffer.
            EncodedArray.UShort uShort14 = EncodedArray.UShort.BeginWrite(s);
            for (int num59 = 1; num59 < num; num59++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num59].m_flags != Building.Flags.None)
                {
                    uShort14.Write(BuildingManager.instance.m_buildings.m_buffer[num59].m_accessSegment);
                }
            }
            uShort14.EndWrite();
            // m_cashBuffer is the only signed integer column and is written with EncodedArray.Int.
            EncodedArray.Int @int = EncodedArray.Int.BeginWrite(s);
            for (int num60 = 1; num60 < num; num60++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num60].m_flags != Building.Flags.None)
                {
                    @int.Write(BuildingManager.instance.m_buildings.m_buffer[num60].m_cashBuffer);
                }
            }
            @int.EndWrite();
            // The vehicle selection map rebuilt at the start is written as a count followed by key
            // and name pairs. The count is the map size after unresolved indices were dropped.
            s.WriteInt16(BuildingManager.instance.m_serviceBuildingVehicleSelection.Count);
            foreach (KeyValuePair<ushort, string> current in BuildingManager.instance.m_serviceBuildingVehicleSelection)
            {
                // The building id is cast to int for WriteInt16, and the prefab name is written
                // with WriteSharedString.
                s.WriteInt16((int)current.Key);
                s.WriteSharedString(current.Value);
            }
            // Unlike the columns above, these fields are written as one raw record per used
            // building: build index, position, angle, base height as one byte, and the citizen
            // unit id as a 24-bit value.
            for (int num61 = 1; num61 < num; num61++)
            {
                if (BuildingManager.instance.m_buildings.m_buffer[num61].m_flags != Building.Flags.None)
                {
                    s.WriteUInt32(BuildingManager.instance.m_buildings.m_buffer[num61].m_buildIndex);
                    s.WriteVector3(BuildingManager.instance.m_buildings.m_buffer[num61].m_position);
                    s.WriteFloat(BuildingManager.instance.m_buildings.m_buffer[num61].m_angle);
                    s.WriteUInt8((uint)BuildingManager.instance.m_buildings.m_buffer[num61].m_baseHeight);
                    s.WriteUInt24(BuildingManager.instance.m_buildings.m_buffer[num61].m_citizenUnits);
                }
            }
            // Writes sixteen monument effect entries, each as its temporary value followed by its
            // final value. The loop bound is fixed at 16, not taken from the arrays.
            for (int num62 = 0; num62 < 16; num62++)
            {
                BuildingManager.instance.m_tempMonumentEffect[num62].Serialize(s);
                BuildingManager.instance.m_finalMonumentEffect[num62].Serialize(s);
            }
            // The faculty bonus tables follow the same interleaved temporary-then-final pattern
            // over 16 entries.
            for (int num63 = 0; num63 < 16; num63++)
            {
                BuildingManager.instance.m_tempFacultyBonus[num63].Serialize(s);
                BuildingManager.instance.m_finalFacultyBonus[num63].Serialize(s);
            }
            // Closes the profiler section opened at the start, using the same label.
            LoadingManager.instance.m_loadingProfilerSimulation.EndSerialize(s, "BuildingManager");
        }
    }
}
