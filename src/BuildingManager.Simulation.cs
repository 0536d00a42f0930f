/*
 * Finds the building a ray hits by walking the 64-unit building grid cell by cell. Each simulation
 * step drains the queued building updates, road checks and terrain-height refreshes, then advances
 * one slice of buildings, one bonus slot and one slice of prefab unlock checks. It also passes
 * terrain and zone changes on to buildings near the changed rectangle. UpdateFlags is the common
 * follow-up to a change in a building's flags: the simulation slice calls it with the changed
 * bits, and it decides which node, terrain, coverage, color and renderer state to refresh.
 * RoadCheckNeeded and TerrainHeightUpdateNeeded only queue work, which SimulationStepImpl performs
 * and clears on its next call. The refresh methods rebuild, per district style, tables of
 * spawnable prefab indices keyed by area index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Packaging;
using ColossalFramework.Threading;
using UnityEngine;

public partial class BuildingManager : SimulationManagerBase<BuildingManager, BuildingProperties>, ISimulationManager, IRenderableManager, IAudibleManager, ITerrainManager
{
    // Methods
    public bool RayCast(Segment3 ray, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Layer itemLayers, Building.Flags ignoreFlags, out Vector3 hit, out ushort buildingIndex)
    {
        // Clip the ray to the map volume, which spans ±8640 units in x and z and -64 to 1088 in y.
        // A ray wholly outside it falls through to the no-hit result.
        Bounds bounds = new Bounds(new Vector3(0f, 512f, 0f), new Vector3(17280f, 1152f, 17280f));
        if (ray.Clip(bounds))
        {
            Vector3 vector = ray.b - ray.a;
            // Grid cell of each endpoint: the coordinate divided by 64, plus 135, so that cell 0
            // starts at -8640. Example: x=100 gives 1.56+135, which is cell 136.
            int num = (int)((ray.a.x / 64f) + 135f);
            int num2 = (int)((ray.a.z / 64f) + 135f);
            int num3 = (int)((ray.b.x / 64f) + 135f);
            int num4 = (int)((ray.b.z / 64f) + 135f);
            int num5 = 0;
            int num6 = 0;
            float num7 = Mathf.Abs(vector.x);
            float num8 = Mathf.Abs(vector.z);
            // Steps go along the axis with the larger change, so each step advances exactly one
            // cell on that axis. The other axis is covered by a range of cells on every step.
            if (num7 >= num8)
            {
                num5 = (vector.x <= 0f) ? -1 : 1;
                if (num7 != 0f)
                {
                    // Scale so the major-axis component is 64 units, one cell per step. A
                    // zero-length ray keeps a zero vector and gets direction -1, so it stops after
                    // one step once num9 drops below num3.
                    vector *= 64f / num7;
                }
            }
            else
            {
                num6 = (vector.z <= 0f) ? -1 : 1;
                if (num8 != 0f)
                {
                    vector *= 64f / num8;
                }
            }
            // 2 is a no-hit sentinel above any hit parameter kept. Every building hit with a
            // smaller parameter replaces it, so the nearest hit along the ray wins.
            float t = 2f;
            buildingIndex = 0;
            // zero holds the previous sample point and a holds the current one. The cross-axis
            // cell range spans from the previous point to the next one.
            Vector3 zero = ray.a;
            Vector3 a = ray.a;
            int num9 = num;
            int num10 = num2;
            do
            {
                Vector3 vector3 = a + vector;
                int num11;
                int num12;
                int num13;
                int num14;
                if (num5 != 0)
                {
                    // On the first column, and on the last column when stepping backwards, the
                    // lower x bound comes from the next sample point minus the 72-unit margin
                    // rather than from the current column alone. This picks up buildings listed in
                    // neighboring cells that reach into this stretch. Results are clamped to
                    // 0..269.
                    if (((num9 == num) && (num5 > 0)) || ((num9 == num3) && (num5 < 0)))
                    {
                        num13 = Mathf.Max((int)(((vector3.x - 72f) / 64f) + 135f), 0);
                    }
                    else
                    {
                        num13 = Mathf.Max(num9, 0);
                    }
                    // Mirror of the lower bound: the upper x bound is widened from the next sample
                    // point plus 72 at the start or end column, and is otherwise just the current
                    // column.
                    if (((num9 == num) && (num5 < 0)) || ((num9 == num3) && (num5 > 0)))
                    {
                        num14 = Mathf.Min((int)(((vector3.x + 72f) / 64f) + 135f), 0x10d);
                    }
                    else
                    {
                        num14 = Mathf.Min(num9, 0x10d);
                    }
                    // Cross-axis range runs from the smaller to the larger z of the previous and
                    // next sample points, widened by 72 units on each side and clamped to 0..269.
                    num11 = Mathf.Max((int)(((Mathf.Min(zero.z, vector3.z) - 72f) / 64f) + 135f), 0);
                    num12 = Mathf.Min((int)(((Mathf.Max(zero.z, vector3.z) + 72f) / 64f) + 135f), 0x10d);
                }
                else
                {
                    // Same scheme with z as the stepping axis and x as the cross axis.
                    if (((num10 == num2) && (num6 > 0)) || ((num10 == num4) && (num6 < 0)))
                    {
                        num11 = Mathf.Max((int)(((vector3.z - 72f) / 64f) + 135f), 0);
                    }
                    else
                    {
                        num11 = Mathf.Max(num10, 0);
                    }
                    if (((num10 == num2) && (num6 < 0)) || ((num10 == num4) && (num6 > 0)))
                    {
                        num12 = Mathf.Min((int)(((vector3.z + 72f) / 64f) + 135f), 0x10d);
                    }
                    else
                    {
                        num12 = Mathf.Min(num10, 0x10d);
                    }
                    num13 = Mathf.Max((int)(((Mathf.Min(zero.x, vector3.x) - 72f) / 64f) + 135f), 0);
                    num14 = Mathf.Min((int)(((Mathf.Max(zero.x, vector3.x) + 72f) / 64f) + 135f), 0x10d);
                }
                for (int i = num11; i <= num12; i++)
                {
                    for (int j = num13; j <= num14; j++)
                    {
                        // Each grid cell heads a singly linked chain of building ids through
                        // m_nextGridBuilding, and id 0 ends the chain.
                        ushort num15 = this.m_buildingGrid[(i * BUILDINGGRID_RESOLUTION) + j];
                        int num16 = 0;
                        while (num15 != 0)
                        {
                            Building.Flags flags = this.m_buildings.m_buffer[num15].m_flags;
                            // A building with any of ignoreFlags set is skipped. None for service,
                            // sub-service or layers disables that filter, and layers match on any
                            // shared bit.
                            if ((flags & ignoreFlags) == Building.Flags.None)
                            {
                                BuildingInfo info = this.m_buildings.m_buffer[num15].Info;
                                if ((((service == ItemClass.Service.None) || (info.m_class.m_service == service)) && ((subService == ItemClass.SubService.None) || (info.m_class.m_subService == subService))) && ((itemLayers == ItemClass.Layer.None) || ((info.m_class.m_layer & itemLayers) != ItemClass.Layer.None)))
                                {
                                    float num17;
                                    // The building's own RayCast reports the hit parameter along
                                    // ray. Only a strictly smaller parameter replaces the current
                                    // best.
                                    if (this.m_buildings.m_buffer[num15].RayCast(num15, ray, out num17) && (num17 < t))
                                    {
                                        t = num17;
                                        buildingIndex = num15;
                                    }
                                }
                            }
                            num15 = this.m_buildings.m_buffer[num15].m_nextGridBuilding;
                            // Counting the visited links stops a cyclic chain from looping
                            // forever. Once more than MAX_BUILDING_COUNT links are seen, the error
                            // is logged and the rest of the cell is abandoned.
                            if (++num16 > MAX_BUILDING_COUNT)
                            {
                                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                                break;
                            }
                        }
                    }
                }
                zero = a;
                a = vector3;
                num9 += num5;
                num10 += num6;
                // Stop once the stepping column or row has passed the end cell in the step
                // direction. The while condition handles passing the end row while moving toward
                // negative z.
                if (((num9 > num3) && (num5 > 0)) || ((num9 < num3) && (num5 < 0)) || ((num10 > num4) && (num6 > 0)))
                {
                    break;
                }
            }
            while ((num10 >= num4) || (num6 >= 0));
            // t still at 2 means no building reported a hit.
            if (t != 2f)
            {
                hit = ray.Position(t);
                return true;
            }
        }
        hit = Vector3.zero;
        buildingIndex = 0;
        return false;
    }

    /// <summary>
    /// Work queued by other calls runs on every call. The building slice and the bonus slot run
    /// only when subStep is nonzero, and the prefab unlock slice runs only when subStep is 0 or 1.
    /// </summary>
    protected override void SimulationStepImpl(int subStep)
    {
        if (this.m_buildingsUpdated)
        {
            // m_updatedBuildings is a bitset in which bit k of word i marks building i*64+k.
            // Example: word 2 with bit 5 set marks building 133.
            int length = this.m_updatedBuildings.Length;
            // Pass one runs CalculateBuilding for every marked building before pass two runs any
            // UpdateBuilding. Each update therefore sees the results of all calculations.
            for (int i = 0; i < length; i++)
            {
                ulong num = this.m_updatedBuildings[i];
                if (num != 0L)
                {
                    for (int k = 0; k < 0x40; k++)
                    {
                        if ((num & (((ulong)1L) << k)) != 0L)
                        {
                            ushort building = (ushort) ((i * 0x40) | k);
                            this.m_buildings.m_buffer[building].CalculateBuilding(building);
                        }
                    }
                }
            }
            // The pending flag is cleared between the two passes, before any UpdateBuilding runs.
            this.m_buildingsUpdated = false;
            for (int j = 0; j < length; j++)
            {
                ulong num4 = this.m_updatedBuildings[j];
                if (num4 != 0L)
                {
                    // The word is copied and zeroed before its bits are handled. Any bit set in it
                    // while its buildings update stays in the bitset after this pass.
                    this.m_updatedBuildings[j] = 0L;
                    for (int m = 0; m < 0x40; m++)
                    {
                        if ((num4 & (((ulong)1L) << m)) != 0L)
                        {
                            ushort num9 = (ushort) ((j * 0x40) | m);
                            this.m_buildings.m_buffer[num9].UpdateBuilding(num9);
                            // The renderer is refreshed only after the building's own update has
                            // run.
                            this.UpdateBuildingRenderer(num9, true);
                        }
                    }
                }
            }
        }
        if (this.m_roadCheckNeeded.Count != 0)
        {
            foreach (ushort num10 in this.m_roadCheckNeeded)
            {
                // Only entries that are Created and not Deleted get a road-access check. Every
                // queued id is dropped afterwards whether or not it was checked.
                if ((this.m_buildings.m_buffer[num10].m_flags & (Building.Flags.Deleted | Building.Flags.Created)) == Building.Flags.Created)
                {
                    BuildingInfo info = this.m_buildings.m_buffer[num10].Info;
                    info.m_buildingAI.CheckRoadAccess(num10, ref this.m_buildings.m_buffer[num10]);
                }
            }
            this.m_roadCheckNeeded.Clear();
        }
        if (this.m_terrainHeightUpdateNeeded.m_size != 0)
        {
            for (int n = 0; n < this.m_terrainHeightUpdateNeeded.m_size; n++)
            {
                ushort building = this.m_terrainHeightUpdateNeeded.m_buffer[n];
                if ((this.m_buildings.m_buffer[building].m_flags & (Building.Flags.Deleted | Building.Flags.Created)) == Building.Flags.Created)
                {
                    // Same live-building filter as the road check. Each live queued building gets
                    // UpdateTerrain(true, false).
                    this.m_buildings.m_buffer[building].UpdateTerrain(true, false);
                }
            }
            this.m_terrainHeightUpdateNeeded.Clear();
        }
        if (subStep != 0)
        {
            // 256 frames form one cycle, and each frame simulates a fixed slice of 192 ids, given
            // by 0xc000·n/256. Example: a frame index ending in 5 covers ids 960..1151. Ids
            // 0..49151 are each visited once per cycle.
            int num12 = ((int)Singleton<SimulationManager>.instance.m_currentFrameIndex) & 0xff;
            int num13 = (num12 * 0xc000) >> 8;
            int num14 = (((num12 + 1) * 0xc000) >> 8) - 1;
            bool flag = false;
            Notification.ProblemStruct none = Notification.ProblemStruct.None;
            for (int num15 = num13; num15 <= num14; num15++)
            {
                Building.Flags flags = this.m_buildings.m_buffer[num15].m_flags;
                // Only Created slots are simulated.
                if ((flags & Building.Flags.Created) != Building.Flags.None)
                {
                    // Problems and flags are captured before the AI step so that its changes can
                    // be detected.
                    Notification.ProblemStruct problems = this.m_buildings.m_buffer[num15].m_problems;
                    BuildingInfo info2 = this.m_buildings.m_buffer[num15].Info;
                    info2.m_buildingAI.SimulationStep((ushort)num15, ref this.m_buildings.m_buffer[num15]);
                    Notification.ProblemStruct problems2 = this.m_buildings.m_buffer[num15].m_problems;
                    if (problems2 != problems)
                    {
                        this.UpdateNotifications((ushort)num15, problems, problems2);
                    }
                    // The union of every simulated building's problems in this slice feeds the
                    // per-cycle total.
                    none |= problems2;
                    Building.Flags flags2 = this.m_buildings.m_buffer[num15].m_flags;
                    if (flags2 != flags)
                    {
                        // XOR yields exactly the flag bits the AI step changed, which is the
                        // change mask UpdateFlags works from.
                        this.UpdateFlags((ushort)num15, flags2 ^ flags);
                    }
                    // Records that at least one building in the slice was simulated.
                    flag = true;
                }
            }
            // On the last slice of the cycle, the problems gathered over the cycle, this slice's
            // included, become m_lastBuildingProblems and gathering restarts from None.
            if (num12 == 0xff)
            {
                this.m_lastBuildingProblems = this.m_currentBuildingProblems | none;
                this.m_currentBuildingProblems = Notification.ProblemStruct.None;
            }
            else
            {
                this.m_currentBuildingProblems |= none;
            }
            if (flag)
            {
                // Only when one of these overlays is shown are the slice's colors recomputed, and
                // in any other mode nothing is recolored here. The whole id range is passed even
                // if only some ids were simulated.
                switch (Singleton<InfoManager>.instance.CurrentMode)
                {
                    case InfoManager.InfoMode.Electricity:
                    case InfoManager.InfoMode.Water:
                    case InfoManager.InfoMode.CrimeRate:
                    case InfoManager.InfoMode.Health:
                    case InfoManager.InfoMode.Happiness:
                    case InfoManager.InfoMode.Density:
                    case InfoManager.InfoMode.Transport:
                    case InfoManager.InfoMode.Pollution:
                    case InfoManager.InfoMode.Connections:
                    case InfoManager.InfoMode.Wind:
                    case InfoManager.InfoMode.Garbage:
                    case InfoManager.InfoMode.BuildingLevel:
                    case InfoManager.InfoMode.FireSafety:
                    case InfoManager.InfoMode.Education:
                    case InfoManager.InfoMode.Entertainment:
                    case InfoManager.InfoMode.Heating:
                    case InfoManager.InfoMode.EscapeRoutes:
                    case InfoManager.InfoMode.Radio:
                    case InfoManager.InfoMode.Destruction:
                    case InfoManager.InfoMode.DisasterHazard:
                    case InfoManager.InfoMode.Tours:
                    case InfoManager.InfoMode.ParkMaintenance:
                    case InfoManager.InfoMode.Tourism:
                    case InfoManager.InfoMode.Post:
                        this.UpdateBuildingColors((ushort) num13, (ushort) num14);
                        break;
                }
            }
        }
        if (subStep != 0)
        {
            int num16 = ((int)Singleton<SimulationManager>.instance.m_currentFrameIndex) & 0xff;
            // 16 bonus slots are spread across the 256-frame cycle, covering n·16/256 through
            // (n+1)·16/256−1. The range is empty unless n ends a group of 16. Example: n=31 gives
            // 496>>8=1 and (512>>8)−1=1, so slot 1; n=30 gives 1..0, so nothing runs. Slot s is
            // finalized at frame 16s+15.
            int num17 = (num16 << 4) >> 8;
            int num18 = (((num16 + 1) << 4) >> 8) - 1;
            for (int num19 = num17; num19 <= num18; num19++)
            {
                // The temp entry holds a summed position and a weight, so dividing gives the
                // weighted average position. A zero weight skips the division to avoid dividing by
                // zero.
                float num20 = this.m_tempFacultyBonus[num19].m_factor;
                if (num20 != 0f)
                {
                    this.m_tempFacultyBonus[num19].m_position /= num20;
                }
                // The averaged entry is published to the final array, and the temp entry is reset
                // so that accumulation restarts for the next cycle.
                this.m_finalFacultyBonus[num19] = this.m_tempFacultyBonus[num19];
                this.m_tempFacultyBonus[num19] = new UniqueFacultyAI.BonusData();
                // Monument effects are averaged the same way, with an integer weight.
                int num21 = this.m_tempMonumentEffect[num19].m_factor;
                if (num21 != 0)
                {
                    this.m_tempMonumentEffect[num19].m_position /= (float)num21;
                }
                this.m_finalMonumentEffect[num19] = this.m_tempMonumentEffect[num19];
                this.m_tempMonumentEffect[num19] = new MonumentAI.EffectData();
            }
        }
        if (subStep <= 1)
        {
            GuideController properties      = Singleton<GuideManager>.instance.m_properties;
            // Prefab unlock checks are spread over 1024 ticks, and tick n covers prefabs
            // n·count/1024 through (n+1)·count/1024−1. Example: with 2048 prefabs, tick 3 covers
            // 6..7. With 500 prefabs many ticks get an empty range, yet each prefab is still
            // reached once per 1024 ticks.
            int             num22          = ((int)Singleton<SimulationManager>.instance.m_currentTickIndex) & 0x3ff;
            int             num23          = (num22 * PrefabCollection<BuildingInfo>.PrefabCount()) >> 10;
            int             num24          = (((num22 + 1) * PrefabCollection<BuildingInfo>.PrefabCount()) >> 10) - 1;
            for (int num25 = num23; num25 <= num24; num25++)
            {
                BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)num25);
                // CheckUnlocking runs for every non-null prefab in the slice. The guide is updated
                // only when it returns true and guide properties exist.
                if ((prefab != null) && prefab.m_buildingAI.CheckUnlocking())
                {
                    if (properties != null)
                    {
                        prefab.m_buildingAI.UpdateGuide(properties);
                    }
                }
            }
        }
    }

    public void CheckAllMilestones()
    {
        // Unlike the sliced check in SimulationStepImpl, this checks every prefab in one call and
        // discards the results.
        int prefabCount = PrefabCollection<BuildingInfo>.PrefabCount();
        for (int i = 0; i < prefabCount; i++)
        {
            BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)i);
            if (prefab != null)
            {
                prefab.m_buildingAI.CheckUnlocking();
            }
        }
    }

    public override void EarlyUpdateData()
    {
        // Base data comes first. Then every prefab that has an unlock milestone gets its written
        // status reset, and the depot collection is emptied if it exists.
        base.EarlyUpdateData();
        int prefabCount = PrefabCollection<BuildingInfo>.PrefabCount();
        for (int i = 0; i < prefabCount; i++)
        {
            BuildingInfo prefab = PrefabCollection<BuildingInfo>.GetPrefab((uint)i);
            if (prefab != null)
            {
                MilestoneInfo unlockMilestone = prefab.m_UnlockMilestone;
                if (unlockMilestone != null)
                {
                    unlockMilestone.ResetWrittenStatus();
                }
            }
        }
        if (this.m_depots != null)
        {
            this.m_depots.Clear();
        }
    }

    public override void TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
    {
        // The height and surface areas are merged into one bounding rectangle, and every affected
        // building receives that combined rectangle.
        float num = Mathf.Min(heightArea.m_min.x, surfaceArea.m_min.x);
        float num2 = Mathf.Min(heightArea.m_min.z, surfaceArea.m_min.z);
        float num3 = Mathf.Max(heightArea.m_max.x, surfaceArea.m_max.x);
        float num4 = Mathf.Max(heightArea.m_max.z, surfaceArea.m_max.z);
        // The cell range is widened by 72 units, the largest reach a building is given below, and
        // clamped to 0..269.
        int num5 = Mathf.Max((int)(((num - 72f) / 64f) + 135f), 0);
        int num6 = Mathf.Max((int)(((num2 - 72f) / 64f) + 135f), 0);
        int num7 = Mathf.Min((int)(((num3 + 72f) / 64f) + 135f), 0x10d);
        int num8 = Mathf.Min((int)(((num4 + 72f) / 64f) + 135f), 0x10d);
        for (int i = num6; i <= num8; i++)
        {
            for (int j = num5; j <= num7; j++)
            {
                ushort num12 = this.m_buildingGrid[(i * BUILDINGGRID_RESOLUTION) + j];
                int num13 = 0;
                while (num12 != 0)
                {
                    Vector3 position = this.m_buildings.m_buffer[num12].m_position;
                    int width = this.m_buildings.m_buffer[num12].Width;
                    int length = this.m_buildings.m_buffer[num12].Length;
                    // A building's reach is 4 units per unit of width plus length, capped at 72.
                    // Example: a 4×4 building reaches 32.
                    float num17 = Mathf.Min(72f, (float) ((width + length) * 4));
                    // Each term is how far the building's square, reach units around its position,
                    // lies outside the rectangle on one side. The test passes only when all four
                    // terms are negative, meaning the square overlaps the rectangle. Example:
                    // minX=120, reach 32 and x=100 give 120−32−100 = −12 on that side.
                    if (Mathf.Max(Mathf.Max((float) ((num - num17) - position.x), (float) ((num2 - num17) - position.z)), Mathf.Max((float) ((position.x - num3) - num17), (float) ((position.z - num4) - num17))) < 0f)
                    {
                        this.m_buildings.m_buffer[num12].TerrainUpdated(num12, num, num2, num3, num4);
                    }
                    num12 = this.m_buildings.m_buffer[num12].m_nextGridBuilding;
                    // Same cycle guard as the ray cast, except that it trips on reaching
                    // MAX_BUILDING_COUNT links.
                    if (++num13 >= MAX_BUILDING_COUNT)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
    }

    public override void AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
    {
        // Skipped until simulation data has loaded. Only the height area counts here, using the
        // same reach and overlap test as TerrainUpdated.
        if (Singleton<LoadingManager>.instance.m_simulationDataLoaded)
        {
            float minX = heightArea.m_min.x;
            float minZ = heightArea.m_min.z;
            float maxX = heightArea.m_max.x;
            float maxZ = heightArea.m_max.z;
            int num5 = Mathf.Max((int)(((minX - 72f) / 64f) + 135f), 0);
            int num6 = Mathf.Max((int)(((minZ - 72f) / 64f) + 135f), 0);
            int num7 = Mathf.Min((int)(((maxX + 72f) / 64f) + 135f), 0x10d);
            int num8 = Mathf.Min((int)(((maxZ + 72f) / 64f) + 135f), 0x10d);
            for (int i = num6; i <= num8; i++)
            {
                for (int j = num5; j <= num7; j++)
                {
                    ushort num12 = this.m_buildingGrid[(i * BUILDINGGRID_RESOLUTION) + j];
                    int num13 = 0;
                    while (num12 != 0)
                    {
                        Vector3 position = this.m_buildings.m_buffer[num12].m_position;
                        int width = this.m_buildings.m_buffer[num12].Width;
                        int length = this.m_buildings.m_buffer[num12].Length;
                        float num17 = Mathf.Min(72f, (float) ((width + length) * 4));
                        if (Mathf.Max(Mathf.Max((float) ((minX - num17) - position.x), (float) ((minZ - num17) - position.z)), Mathf.Max((float) ((position.x - maxX) - num17), (float) ((position.z - maxZ) - num17))) < 0f)
                        {
                            this.m_buildings.m_buffer[num12].AfterTerrainUpdated(num12, minX, minZ, maxX, maxZ);
                        }
                        num12 = this.m_buildings.m_buffer[num12].m_nextGridBuilding;
                        if (++num13 >= MAX_BUILDING_COUNT)
                        {
                            CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                            break;
                        }
                    }
                }
            }
        }
    }

    public void ZonesUpdated(float minX, float minZ, float maxX, float maxZ)
    {
        int num = Mathf.Max((int)(((minX - 72f) / 64f) + 135f), 0);
        int num2 = Mathf.Max((int)(((minZ - 72f) / 64f) + 135f), 0);
        int num3 = Mathf.Min((int)(((maxX + 72f) / 64f) + 135f), 0x10d);
        int num4 = Mathf.Min((int)(((maxZ + 72f) / 64f) + 135f), 0x10d);
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                ushort num8 = this.m_buildingGrid[(i * BUILDINGGRID_RESOLUTION) + j];
                int num9 = 0;
                while (num8 != 0)
                {
                    Vector3 position = this.m_buildings.m_buffer[num8].m_position;
                    int width = this.m_buildings.m_buffer[num8].Width;
                    int length = this.m_buildings.m_buffer[num8].Length;
                    float num13 = Mathf.Min(72f, (float) ((width + length) * 4));
                    if (Mathf.Max(Mathf.Max((float) ((minX - num13) - position.x), (float) ((minZ - num13) - position.z)), Mathf.Max((float) ((position.x - maxX) - num13), (float) ((position.z - maxZ) - num13))) < 0f)
                    {
                        // The ZonesUpdated flag is the only effect here, and it is left set on
                        // each overlapping building.
                        this.m_buildings.m_buffer[num8].m_flags |= Building.Flags.ZonesUpdated;
                    }
                    num8 = this.m_buildings.m_buffer[num8].m_nextGridBuilding;
                    if (++num9 >= MAX_BUILDING_COUNT)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// changeMask holds the flag bits that changed, and the follow-up work is chosen by which bits
    /// they are. A slot whose flags are all clear is left untouched.
    /// </summary>
    public void UpdateFlags(ushort building, Building.Flags changeMask)
    {
        if (this.m_buildings.m_buffer[building].m_flags != Building.Flags.None)
        {
            BuildingInfo info;
            BuildingInfo.MeshInfo info2;
            info = this.m_buildings.m_buffer[building].Info;
            if ((changeMask & Building.Flags.Active) != Building.Flags.None)
            {
                NetManager instance = Singleton<NetManager>.instance;
                ushort nextBuildingNode = this.m_buildings.m_buffer[building].m_netNode;
                // Whether the building is Active now decides what happens to each node in its
                // chain, which is linked through m_nextBuildingNode.
                bool flag = (this.m_buildings.m_buffer[building].m_flags & Building.Flags.Active) != Building.Flags.None;
                int num4 = 0;
                while (nextBuildingNode != 0)
                {
                    if (flag)
                    {
                        // The AND keeps only the listed node flags. Disabled is not among them, so
                        // it is cleared, along with any other unlisted flag, when the building
                        // becomes active.
                        instance.m_nodes.m_buffer[nextBuildingNode].m_flags &= NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights;
                    }
                    else if (instance.m_nodes.m_buffer[nextBuildingNode].Info.m_canDisable)
                    {
                        // When the building is inactive, only nodes whose info allows disabling
                        // get Disabled.
                        instance.m_nodes.m_buffer[nextBuildingNode].m_flags |= NetNode.Flags.Disabled;
                    }
                    nextBuildingNode = instance.m_nodes.m_buffer[nextBuildingNode].m_nextBuildingNode;
                    // A chain longer than 32768 links is treated as corrupt: the error is logged
                    // and the walk ends.
                    if (++num4 > 0x8000)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
            if ((changeMask & Building.Flags.Collapsed) != Building.Flags.None)
            {
                // A collapse change redoes the terrain. Heights are applied if generated heights
                // exist, and clipping is applied if the building clips terrain or any cell surface
                // carries the Clip flag.
                bool heights = (info.m_generatedInfo.m_heights != null) && (info.m_generatedInfo.m_heights.Length != 0);
                bool clipped = info.m_clipTerrain;
                if (!clipped && (info.m_cellSurfaces != null))
                {
                    for (int i = 0; i < info.m_cellSurfaces.Length; i++)
                    {
                        if ((info.m_cellSurfaces[i] & TerrainModify.Surface.Clip) != TerrainModify.Surface.None)
                        {
                            clipped = true;
                            break;
                        }
                    }
                }
                this.m_buildings.m_buffer[building].UpdateTerrain(heights, clipped);
            }
            // For public-service buildings, coverage is recalculated for their service,
            // sub-service and level when RateReduced, Active, Downgrading or Collapsed changed,
            // and colors are refreshed when Active changed. Other buildings recolor on a change to
            // Completed, Abandoned or Collapsed.
            if (ItemClass.GetPublicServiceIndex(info.m_class.m_service) != -1)
            {
                if ((changeMask & (Building.Flags.RateReduced | Building.Flags.Active | Building.Flags.Downgrading | Building.Flags.Collapsed)) != Building.Flags.None)
                {
                    Singleton<CoverageManager>.instance.CoverageUpdated(info.m_class.m_service, info.m_class.m_subService, info.m_class.m_level);
                }
                if ((changeMask & Building.Flags.Active) != Building.Flags.None)
                {
                    this.UpdateBuildingColors(building);
                }
            }
            else if ((changeMask & (Building.Flags.Completed | Building.Flags.Abandoned | Building.Flags.Collapsed)) != Building.Flags.None)
            {
                this.UpdateBuildingColors(building);
            }
            if (info.m_subMeshes != null)
            {
                for (int j = 0; j < info.m_subMeshes.Length; j++)
                {
                    info2 = info.m_subMeshes[j];
                    // A submesh whose required or forbidden flags include a changed bit may appear
                    // or disappear. The renderer is refreshed once and the scan ends.
                    if (((info2.m_flagsRequired | info2.m_flagsForbidden) & changeMask) != Building.Flags.None)
                    {
                        this.UpdateBuildingRenderer(building, true);
                        break;
                    }
                    // The submesh is currently shown when all its required flags are set and none
                    // of its forbidden ones are. Only then are its nested BuildingInfoSub
                    // submeshes checked the same way.
                    if ((this.m_buildings.m_buffer[building].m_flags & (info2.m_flagsRequired | info2.m_flagsForbidden)) == info2.m_flagsRequired)
                    {
                        BuildingInfoSub subInfo = info2.m_subInfo as BuildingInfoSub;
                        if ((subInfo != null) && (subInfo.m_subMeshes != null))
                        {
                            for (int k = 0; k < subInfo.m_subMeshes.Length; k++)
                            {
                                info2 = subInfo.m_subMeshes[k];
                                if (((info2.m_flagsRequired | info2.m_flagsForbidden) & changeMask) != Building.Flags.None)
                                {
                                    this.UpdateBuildingRenderer(building, true);
                                    // The return ends both loops, so the renderer refreshes at
                                    // most once per call.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void RoadCheckNeeded(ushort building)
    {
        // Queued only here: the next SimulationStepImpl checks road access for each queued
        // building that is still live, then clears the queue.
        this.m_roadCheckNeeded.Add(building);
    }

    public void TerrainHeightUpdateNeeded(ushort building)
    {
        // Queued only here: the next SimulationStepImpl calls UpdateTerrain(true, false) for each
        // queued building that is still live, then clears the queue.
        this.m_terrainHeightUpdateNeeded.Add(building);
    }

    private void RefreshAreaBuildings()
    {
        // Every area slot is reset to null before the full prefab list is reapplied.
        for (int i = this.m_areaBuildings.Length - 1; i >= 0; i--)
        {
            this.m_areaBuildings[i] = null;
        }
        int num2 = PrefabCollection<BuildingInfo>.PrefabCount();
        BuildingInfo[] infos = new BuildingInfo[num2];
        ushort[] indices = new ushort[num2];
        // Each index equals its prefab's position in the collection, and style number 0 is passed.
        for (ushort j = 0; j < num2; j = (ushort) (j + 1))
        {
            infos[j] = PrefabCollection<BuildingInfo>.GetPrefab(j);
            indices[j] = j;
        }
        this.ApplyRefreshBuildings(infos, indices, 0);
    }

    private void RefreshStyleBuildings()
    {
        // Slot i pairs with DistrictManager style i. The style number passed is i+1, and
        // ApplyRefreshBuildingsStyles subtracts 1 to get back to slot i.
        for (ushort i = 0; i < this.m_styleBuildings.Length; i = (ushort) (i + 1))
        {
            this.m_styleBuildings[i].Clear();
            DistrictStyle style = Singleton<DistrictManager>.instance.m_Styles[i];
            BuildingInfo[] buildingInfos = style.GetBuildingInfos();
            ushort[] indices = style.GetBuildingIndices(buildingInfos);
            this.ApplyRefreshBuildingsStyles(buildingInfos, indices, i + 1);
        }
    }

    private void ApplyRefreshBuildingsStyles(BuildingInfo[] infos, ushort[] indices, int style)
    {
        // Maps an area index to the list of prefab indices placed in that area.
        Dictionary<int, FastList<ushort>> dictionary = this.m_styleBuildings[style - 1];
        for (int i = 0; i < infos.Length; i++)
        {
            BuildingInfo element = infos[i];
            // Only non-null prefabs with a service and automatic placement are considered.
            if (((element != null) && (element.m_class.m_service != ItemClass.Service.None)) && (element.m_placementStyle == ItemClass.Placement.Automatic))
            {
                int width;
                int length;
                // Prefabs marked not to spawn normally are admitted when style is above 0. Since
                // RefreshStyleBuildings always passes at least 1, this test always passes for that
                // caller.
                if (!element.m_dontSpawnNormally || (style > 0x0))
                {
                    // Only private services are listed; public-service prefabs are ignored.
                    int privateServiceIndex = ItemClass.GetPrivateServiceIndex(element.m_class.m_service);
                    if (privateServiceIndex != -1)
                    {
                        width = element.m_cellWidth;
                        length = element.m_cellLength;
                        // Width must be 1..4. Otherwise the error is logged through
                        // ThreadHelper.dispatcher and the prefab is skipped.
                        if ((element.m_cellWidth < 1) || (element.m_cellWidth > 4))
                        {
                            ThreadHelper.dispatcher.Dispatch(delegate {
                                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid width (" + element.gameObject.name + "): " + width, element.gameObject);
                            });
                            continue;
                        }
                        // Length must also be 1..4. Otherwise the error is logged and the prefab
                        // is not added.
                        if ((element.m_cellLength >= 1) && (element.m_cellLength <= 4))
                        {
                            // The key combines service, sub-service, level, width, length and
                            // zoning mode. A list is created on first use, and repeated prefab
                            // indices are not filtered out.
                            int num3 = GetAreaIndex(element.m_class.m_service, element.m_class.m_subService, element.m_class.m_level, element.m_cellWidth, element.m_cellLength, element.m_zoningMode);
                            if (!dictionary.ContainsKey(num3))
                            {
                                dictionary[num3] = new FastList<ushort>();
                            }
                            dictionary[num3].Add(indices[i]);
                        }
                        else
                        {
                            ThreadHelper.dispatcher.Dispatch(delegate {
                                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid length (" + element.gameObject.name + "): " + length, element.gameObject);
                            });
                        }
                    }
                }
            }
        }
        // Second pass: key = ((((j·5+k)·4+m)·4+n)·2) for j 0..27, k 0..4, m 0..3 and n 1..3,
        // touching only even keys. Each key takes in the entries of the key with n one lower,
        // which is key−2. Because n rises, entries cascade, so those at n=0 reach keys 1, 2 and 3.
        int num4 = 0x1c;
        for (int j = 0; j < num4; j++)
        {
            for (int k = 0; k < 5; k++)
            {
                for (int m = 0; m < 4; m++)
                {
                    for (int n = 1; n < 4; n++)
                    {
                        int num7 = j;
                        num7 = (num7 * 5) + k;
                        num7 = (num7 * 4) + m;
                        num7 = (num7 * 4) + n;
                        num7 *= 2;
                        // Example: n=0 holds [A] and n=1 holds [B], so n=1 becomes [B, A]. If n=2
                        // is missing it stores that same list object, and if n=3 exists it gets B
                        // and A appended.
                        if (dictionary.ContainsKey(num7 - 2))
                        {
                            if (!dictionary.ContainsKey(num7))
                            {
                                // This assigns by reference, so both keys share one FastList and
                                // any later change through either key shows under both.
                                dictionary[num7] = dictionary[num7 - 2];
                            }
                            else
                            {
                                FastList<ushort> list = dictionary[num7];
                                FastList<ushort> list2 = dictionary[num7 - 2];
                                for (int num8 = 0; num8 < list2.m_size; num8++)
                                {
                                    list.Add(list2.m_buffer[num8]);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Signals that the style tables have been rebuilt.
        this.m_buildingsRefreshed = true;
    }
}
