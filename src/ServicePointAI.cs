/*
 * Runs a service point building inside a pedestrian zone park, which serves as the gateway for
 * cargo and garbage deliveries into the zone. Each handled category keeps a rolling traffic
 * history in the building: four 8-bit windows packed into one uint. ModifyMaterialBuffer bumps the
 * newest window on each delivery, and SimulationStepActive periodically shifts the windows left so
 * the oldest is dropped. The average of the four windows is compared with a normal limit and a
 * critical limit (1.4 times the normal one). That comparison raises warnings, redirects incoming
 * vehicles, refuses outside transfers, clamps material exchanges, and drives the map color, noise
 * and UI text. The lifecycle overrides keep the district manager's park building registry, gate
 * list and random service point slots in step with the building's position and state.
 */
using System;
using System.Linq;

using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;

public class ServicePointAI : PlayerBuildingAI
{
    /// <summary>
    /// Base noise value; ProduceGoods scales it by production rate and traffic load, while
    /// GetColor, GetPollutionAccumulation and GetResourceRate report it unscaled.
    /// </summary>
    [CustomizableProperty("Noise Accumulation", "Pollution")]
    public int m_noiseAccumulation = 50;
    [CustomizableProperty("Noise Radius", "Pollution")]
    public float m_noiseRadius = 100f;
    /// <summary>
    /// Bitmask of the delivery categories this building handles; nearly every traffic check below
    /// is masked by it, so a category missing here is ignored by those checks.
    /// </summary>
    [BitMask, CustomizableProperty("Delivery category", "Service Point")]
    public DistrictPark.DeliveryCategories m_deliveryCategories = 0;
    /// <summary>
    /// When set, placing the building outside any pedestrian zone creates a new zone around it
    /// (CreateBuilding), and CheckBuildPosition allows such placement.
    /// </summary>
    [CustomizableProperty("Main Building", "Service Point")]
    public bool m_mainBuilding;
    /// <summary>
    /// Vehicle spawn and unspawn points; only entries whose vehicle category overlaps the vehicle's
    /// category are used, otherwise the base placement is used.
    /// </summary>
    [CustomizableProperty("Spawn Points", "Service Point")]
    public BuildingAI.SpawnPoint[] m_spawnPoints;
    [CustomizableProperty("Unspawn Points", "Service Point")]
    public BuildingAI.SpawnPoint[] m_unspawnPoints;
    /// <summary>
    /// Park type used both when creating a new zone and when registering or unregistering the
    /// building with the district manager.
    /// </summary>
    public DistrictPark.ParkType m_parkType = DistrictPark.ParkType.PedestrianZone;
    /// <summary>
    /// Allowed average deliveries per traffic window for cargo; the critical limit is 1.4 times
    /// this, and total capacity over all four windows is 4 times this.
    /// </summary>
    [CustomizableProperty("Cargo trucks limit", "Service Point")]
    public uint m_cargoTrafficLimit = 10;
    [CustomizableProperty("Garbage trucks limit", "Service Point")]
    public uint m_garbageTrafficLimit = 10;

    /// <summary>
    /// Returns true only when the building stands in a park that is a pedestrian zone; any other
    /// park is reported as 0, so callers can treat 0 as "no zone".
    /// </summary>
    public bool GetPark(ushort buildingID, ref Building data, out byte park)
    {
        DistrictManager instance = Singleton<DistrictManager>.instance;
        park = instance.GetPark(data.m_position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        return park != 0;
    }

    /// <summary>
    /// Sums all four 8-bit windows of each category that is both handled here and requested, giving
    /// 0..1020 per category. Example: cargo windows 10, 12, 8, 6 sum to 36. When both categories
    /// are requested, the two sums are added together.
    /// </summary>
    private uint GetTrafficRate(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        uint trafficRate = 0;

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
            for (int shift = 0; shift < 32; shift += 8)
                trafficRate += (buildingData.m_cargoTrafficRate >> shift) & 0xFF;

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
            for (int shift = 0; shift < 32; shift += 8)
                trafficRate += (buildingData.m_garbageTrafficRate >> shift) & 0xFF;

        return trafficRate;
    }

    /// <summary>
    /// Divides the four-window sum by 4 with a right shift, truncating. Example: a sum of 36 gives
    /// 9, and a sum of 39 also gives 9.
    /// </summary>
    public uint GetAvgTrafficRate(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        return GetTrafficRate(buildingID, ref buildingData, deliveryCategory) >> 2;
    }

    /// <summary>
    /// Adds one to the lowest (newest) byte only, saturating at 255 so the count never carries into
    /// the next window; 255 stays 255. If both categories match, only cargo is counted because of
    /// the else.
    /// </summary>
    private void IncreaseTrafficRate(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
            buildingData.m_cargoTrafficRate = (buildingData.m_cargoTrafficRate & 0xFFFFFF00) + Math.Min((buildingData.m_cargoTrafficRate & 0xFF) + 1, 255u);
        else if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
            buildingData.m_garbageTrafficRate = (buildingData.m_garbageTrafficRate & 0xFFFFFF00) + Math.Min((buildingData.m_garbageTrafficRate & 0xFF) + 1, 255u);
    }

    /// <summary>
    /// Moves each window up one byte and starts a new empty window at the bottom; the oldest byte
    /// falls off the top of the uint. It is not masked by m_deliveryCategories, so callers can pass
    /// All safely.
    /// </summary>
    private void ShiftTrafficRate(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        if ((deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
            buildingData.m_cargoTrafficRate <<= 8;

        if ((deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
            buildingData.m_garbageTrafficRate <<= 8;
    }

    /// <summary>
    /// Adds the configured limits of the matching categories; 0 when none match, which ProduceGoods
    /// then divides by.
    /// </summary>
    public uint GetTrafficLimit(DistrictPark.DeliveryCategories deliveryCategory)
    {
        uint limit = 0;

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
            limit += m_cargoTrafficLimit;
        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
            limit += m_garbageTrafficLimit;

        return limit;
    }

    /// <summary>
    /// Starts at true and ANDs in each handled and requested category, so it stays true only if
    /// every such category's average is at or above its critical limit. If no category matches, the
    /// result remains true. Example: a limit of 10 gives a critical limit of 14, so an average of
    /// 14 counts as reached.
    /// </summary>
    public bool IsReachedCriticalTrafficLimit(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        bool fails = true;

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            // The average is already a whole number, so FloorToInt only round-trips it through
            // float.
            uint cargoTrafficRate = (uint)Mathf.FloorToInt(GetAvgTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Cargo));
            fails &= cargoTrafficRate >= cargoCriticalTrafficLimit;
        }
        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            uint garbageTrafficRate = (uint)Mathf.FloorToInt(GetAvgTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Garbage));
            fails &= garbageTrafficRate >= garbageCriticalTrafficLimit;
        }

        return fails;
    }

    /// <summary>
    /// Same AND logic as the critical check, but compares against the plain limit with a strict
    /// greater-than. With a limit of 10, an average of 11 is reached and 10 is not.
    /// </summary>
    public bool IsReachedTrafficLimit(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        bool fails = true;

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            uint cargoTrafficRate = (uint)Mathf.CeilToInt(GetAvgTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Cargo));
            fails &= cargoTrafficRate > m_cargoTrafficLimit;
        }
        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            uint garbageTrafficRate = (uint)Mathf.CeilToInt(GetAvgTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Garbage));
            fails &= garbageTrafficRate > m_garbageTrafficLimit;
        }

        return fails;
    }

    /// <summary>
    /// Capacity is limit × 4 compared with the four-window sum plus every guest vehicle of the
    /// requested category currently heading here. This means vehicles already on their way use up
    /// capacity before they are counted as deliveries.
    /// </summary>
    public bool HasAvailableCapacity(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory, out int left)
    {
        uint trafficRate = GetTrafficRate(buildingID, ref buildingData, deliveryCategory);

        ushort guestVehicle = buildingData.m_guestVehicles;
        int num2 = 0;
        // Walks the building's guest vehicle linked list; the counter stops the walk and logs an
        // error if the list is longer than any valid list could be (e.g. a cycle).
        while (guestVehicle != 0)
        {
            if ((DistrictPark.GetDeliveryCategories(Singleton<VehicleManager>.instance.m_vehicles.m_buffer[guestVehicle].Info.vehicleCategory) & deliveryCategory) != 0)
                trafficRate++;

            guestVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[guestVehicle].m_nextGuestVehicle;
            if (++num2 > 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }

        // Cargo is checked first, so if both categories match, only cargo capacity is reported.
        // Example: limit 10 gives 40; a sum of 36 plus 3 vehicles leaves 1. A sum of 41 wraps the
        // uint subtraction, and the int cast turns that into -1.
        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            left = (int)((m_cargoTrafficLimit * 4) - trafficRate);
            return left >= 1;
        }

        if ((m_deliveryCategories & deliveryCategory & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            left = (int)((m_garbageTrafficLimit * 4) - trafficRate);
            return left >= 1;
        }

        // With no matching category, the building reports one free slot and success.
        left = 1;
        return true;
    }

    protected override void SimulationStepActive(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        base.SimulationStepActive(buildingID, ref buildingData, ref frameData);

        byte park;
        GetPark(buildingID, ref buildingData, out park);

        // The four service point problems are removed first and then added again below only if
        // they still apply. This way a problem clears on its own once traffic drops.
        Notification.ProblemStruct problem2 = buildingData.m_problems;
        buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem2.PedestrianZoneHighCargoTraffic | Notification.Problem2.PedestrianZoneHighGarbageTraffic | Notification.Problem2.NoCargoServicePoint | Notification.Problem2.NoGarbageServicePoint);

        // For each handled category, the critical limit sets a major-problem warning and turns
        // away the vehicles heading here; otherwise the normal limit sets only the plain warning.
        // A category this building does not handle is instead reported as missing if the zone has
        // no service point for it.
        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            if (IsReachedCriticalTrafficLimit(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Cargo))
            {
                buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, new Notification.ProblemStruct(Notification.Problem1.MajorProblem, Notification.Problem2.PedestrianZoneHighCargoTraffic));
                RemoveGuestVehicles(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Cargo);
            }
            else if (IsReachedTrafficLimit(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Cargo))
            {
                buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem2.PedestrianZoneHighCargoTraffic);
            }
        }
        else if (park != 0 && !Singleton<DistrictManager>.instance.m_parks.m_buffer[park].m_cargoServicePointExist)
        {
            buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem2.NoCargoServicePoint);
        }
        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            if (IsReachedCriticalTrafficLimit(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Garbage))
            {
                buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, new Notification.ProblemStruct(Notification.Problem1.MajorProblem, Notification.Problem2.PedestrianZoneHighGarbageTraffic));
                RemoveGuestVehicles(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Garbage);
            }
            else if (IsReachedTrafficLimit(buildingID, ref buildingData, DistrictPark.DeliveryCategories.Garbage))
            {
                buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem2.PedestrianZoneHighGarbageTraffic);
            }
        }
        else if (park != 0 && !Singleton<DistrictManager>.instance.m_parks.m_buffer[park].m_garbageServicePointExist)
        {
            buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem2.NoGarbageServicePoint);
        }

        // Forget incoming traffic rate increases
        if ((long)((Singleton<SimulationManager>.instance.m_currentFrameIndex >> 8) & 15u) == (buildingID & 15))
        {
            ShiftTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.All);
        }

        // Active service points register themselves in the zone's temporary service point list
        // every step. The count saturates at 255 and is stored as a byte.
        if ((buildingData.m_problems & Notification.Problem1.TurnedOff).IsNone && park != 0)
        {
            var parks = Singleton<DistrictManager>.instance.m_parks.m_buffer;
            int gateCount = parks[park].m_tempGateCount;
            parks[park].m_tempGateCount = (byte)Mathf.Min(gateCount + 1, 0xFF);
            parks[park].m_tempServicePointList[gateCount] = buildingID;
            uint finalGateCount = parks[park].m_finalGateCount;
            // When the last completed count found exactly one service point, that building becomes
            // the random service point for every category it handles, since no other choice
            // exists.
            if (finalGateCount == 1)
            {
                for (int i = 0; i < DistrictPark.kDeliveryCategories.Length; ++i)
                {
                    if ((m_deliveryCategories & DistrictPark.kDeliveryCategories[i]) != 0)
                        parks[park].m_randomServicePoints[i] = buildingID;
                }
            }
        }
    }

    /// <summary>
    /// Resolves the pedestrian zone at the building's position, with non-pedestrian parks treated
    /// as none. A main building outside any zone creates a level 1 park of m_parkType and paints it
    /// with a 48-unit brush centred on the building. Gates are rechecked before the building is
    /// registered with whichever park (possibly 0) it ended up in.
    /// </summary>
    public override void CreateBuilding(ushort buildingID, ref Building data)
    {
        base.CreateBuilding(buildingID, ref data);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(data.m_position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        instance.m_pedestrianAreaCreated.Disable();
        if (this.m_mainBuilding && park == 0 && instance.CreatePark(out park, this.m_parkType, DistrictPark.ParkLevel.Level1))
        {
            DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, park, 48f, data.m_position, data.m_position, false);
            instance.ParkNamesModified();
        }
        instance.CheckParkGates();
        instance.AddParkBuilding(park, this.m_info, this.m_parkType);
        instance.m_parkAreaCreated.Disable();
    }

    /// <summary>
    /// Both parks are reduced to 0 unless they are pedestrian zones, so registration moves only
    /// between pedestrian zones. A plain park counts as no zone.
    /// </summary>
    public override void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
    {
        DistrictManager instance = Singleton<DistrictManager>.instance;
        if (oldPark != 0 && !instance.m_parks.m_buffer[oldPark].IsPedestrianZone)
        {
            oldPark = 0;
        }
        if (newPark != 0 && !instance.m_parks.m_buffer[newPark].IsPedestrianZone)
        {
            newPark = 0;
        }
        instance.RemoveParkBuilding(oldPark, this.m_info, this.m_parkType);
        instance.AddParkBuilding(newPark, this.m_info, this.m_parkType);
    }

    /// <summary>
    /// If this building was the zone's main gate, that reference is cleared before the building is
    /// removed from the registry and gates are rechecked. The base release runs last so the
    /// building data is still valid during this cleanup.
    /// </summary>
    public override void ReleaseBuilding(ushort buildingID, ref Building data)
    {
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(data.m_position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        if (park != 0 && instance.m_parks.m_buffer[park].m_mainGate == buildingID)
        {
            instance.m_parks.m_buffer[park].m_mainGate = 0;
        }
        instance.RemoveParkBuilding(park, this.m_info, this.m_parkType);
        instance.CheckParkGates();
        base.ReleaseBuilding(buildingID, ref data);
    }

    /// <summary>
    /// Unregisters from the zone at the old position; the base call runs first and the position is
    /// read afterwards.
    /// </summary>
    public override void BeginRelocating(ushort buildingID, ref Building data)
    {
        base.BeginRelocating(buildingID, ref data);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(data.m_position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        instance.RemoveParkBuilding(park, this.m_info, this.m_parkType);
    }

    /// <summary>
    /// After the base move, gates are rechecked and the building is registered with the zone at its
    /// new position, mirroring BeginRelocating.
    /// </summary>
    public override void EndRelocating(ushort buildingID, ref Building data)
    {
        base.EndRelocating(buildingID, ref data);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        instance.CheckParkGates();
        this.EnsureCitizenUnits(buildingID, ref data, 0, 0, 100, 0);
        byte park = instance.GetPark(data.m_position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        instance.AddParkBuilding(park, this.m_info, this.m_parkType);
    }

    /// <summary>
    /// A service point does not itself route deliveries through another service point.
    /// </summary>
    public override bool GetUseServicePoint(ushort buildingAI, ref Building data)
    {
        return false;
    }

    /// <summary>
    /// Adds the delivery vehicle categories for each handled category to the base access
    /// requirement, so roads to the building must admit those trucks.
    /// </summary>
    public override VehicleInfo.VehicleCategory GetRequiredVehicleAccess(ushort buildingAI, ref Building data)
    {
        VehicleInfo.VehicleCategory vehicleCategory = base.GetRequiredVehicleAccess(buildingAI, ref data);

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
            vehicleCategory |= DistrictPark.kCargoDeliveryVehicles;

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
            vehicleCategory |= DistrictPark.kGarbageDeliveryVehicles;

        return vehicleCategory;
    }

    protected override void ManualActivation(ushort buildingID, ref Building buildingData)
    {
    }

    /// <summary>
    /// A collapsed building only emits a negative abandonment wave sized by its footprint (e.g. 4×4
    /// gives -16) with radius 64. Otherwise, all vehicles heading here are turned away, and every
    /// random service point slot in the zone that points at this building is cleared so no new
    /// deliveries pick it.
    /// </summary>
    protected override void ManualDeactivation(ushort buildingID, ref Building buildingData)
    {
        if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
        {
            Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Abandonment, (float)(-buildingData.Width * buildingData.Length), 64f);
        }
        else
        {
            RemoveGuestVehicles(buildingID, ref buildingData, DistrictPark.DeliveryCategories.All);
            var instance = Singleton<DistrictManager>.instance;
            byte park;
            if (GetPark(buildingID, ref buildingData, out park) && instance.m_parks.m_buffer[park].IsPedestrianZone)
            {
                for (int i = 0; i < instance.m_parks.m_buffer[park].m_randomServicePoints.Length; ++i)
                {
                    if (instance.m_parks.m_buffer[park].m_randomServicePoints[i] == buildingID)
                        instance.m_parks.m_buffer[park].m_randomServicePoints[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Only vehicles that both target this building and match the category are retargeted to 0. The
    /// next link is read before SetTarget so the walk continues even if retargeting changes the
    /// vehicle's list links.
    /// </summary>
    private void RemoveGuestVehicles(ushort buildingID, ref Building buildingData, DistrictPark.DeliveryCategories deliveryCategory)
    {
        VehicleManager instance = Singleton<VehicleManager>.instance;
        ushort guestVehicle = buildingData.m_guestVehicles;
        int num2 = 0;
        while (guestVehicle != 0)
        {
            ushort nextGuestVehicle = instance.m_vehicles.m_buffer[guestVehicle].m_nextGuestVehicle;
            VehicleInfo info = instance.m_vehicles.m_buffer[guestVehicle].Info;
            if (instance.m_vehicles.m_buffer[guestVehicle].m_targetBuilding == buildingID &&
                (DistrictPark.GetDeliveryCategories(info.vehicleCategory) & deliveryCategory) != 0)
            {
                info.m_vehicleAI.SetTarget(guestVehicle, ref instance.m_vehicles.m_buffer[guestVehicle], 0);
            }
            guestVehicle = nextGuestVehicle;
            if (++num2 > 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
    }

    /// <summary>
    /// Four outcomes are possible. Outside a pedestrian zone, placement needs a new main building
    /// plus room for another park. When relocating, the building must stay in the same park. A new
    /// non-main building needs a zone that already has a main gate. Otherwise only the base errors
    /// apply.
    /// </summary>
    public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(position);
        if (park != 0 && !instance.m_parks.m_buffer[park].IsPedestrianZone)
        {
            park = 0;
        }
        if (park == 0)
        {
            if (!this.m_mainBuilding || relocateID != 0 || !instance.CheckParkLimits())
            {
                toolErrors |= ToolBase.ToolErrors.PedestrianZoneRequired;
            }
        }
        else if (relocateID != 0)
        {
            // This lookup does not filter out non-pedestrian parks; it compares the raw park IDs
            // at the old and new positions.
            byte park2 = instance.GetPark(Singleton<BuildingManager>.instance.m_buildings.m_buffer[relocateID].m_position);
            if (park2 != park)
            {
                toolErrors |= ToolBase.ToolErrors.PedestrianZoneRequired;
            }
        }
        else if (!this.m_mainBuilding && instance.m_parks.m_buffer[park].m_mainGate == 0)
        {
            toolErrors |= ToolBase.ToolErrors.MainPedestrianZoneRequired;
        }
        return toolErrors;
    }

    /// <summary>
    /// The base takes its share from a copy of the delta. The remainder goes to the zone's shared
    /// material buffer (clamped to ± half an average truck load when over the traffic limit), and
    /// the caller receives the sum of both shares. Example: a delta of 8000 with the base taking 0
    /// and a truck capacity of 8000 while over the limit gives a clamped remainder of 4000.
    /// </summary>
    public override void ModifyMaterialBuffer(ushort buildingID, ref Building data, TransferManager.TransferReason material, ref int amountDelta)
    {
        int oldAmountDelta = amountDelta;
        base.ModifyMaterialBuffer(buildingID, ref data, material, ref oldAmountDelta);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(data.m_position);
        DistrictPark.PedestrianZoneTransferReason pedestrianZoneTransferReason;
        if (park != 0 && DistrictPark.TryGetPedestrianReason(material, out pedestrianZoneTransferReason))
        {
            // Leaves only the part the base did not accept, so the same material is not counted
            // twice.
            amountDelta -= oldAmountDelta;

            if (IsReachedTrafficLimit(buildingID, ref data, pedestrianZoneTransferReason.m_deliveryCategory))
            {
                amountDelta = (int)Mathf.Clamp((float)amountDelta, (float)(-(double)pedestrianZoneTransferReason.m_averageTruckCapacity / 2), (float)pedestrianZoneTransferReason.m_averageTruckCapacity / 2);
            }

            instance.m_parks.m_buffer[park].ModifyMaterialBuffer(material, ref amountDelta);
            amountDelta += oldAmountDelta;

            // Any material actually exchanged counts as one delivery in the newest traffic window.
            // Capacity is read before the increment, so a left of 1 means this delivery used the
            // last slot.
            if (amountDelta != 0)
            {
                int left;
                bool available = HasAvailableCapacity(buildingID, ref data, pedestrianZoneTransferReason.m_deliveryCategory, out left);
                IncreaseTrafficRate(buildingID, ref data, pedestrianZoneTransferReason.m_deliveryCategory);

                ushort randomServicePoint;
                // When that last slot was used and this building is the zone's random service
                // point for the category, the slot is cleared so the next delivery can choose
                // another service point.
                if (available && left == 1 && instance.m_parks.m_buffer[park].TryGetRandomServicePoint(pedestrianZoneTransferReason.m_deliveryCategory, out randomServicePoint) && buildingID == randomServicePoint)
                {
                    instance.m_parks.m_buffer[park].SetRandomServicePoint(pedestrianZoneTransferReason.m_deliveryCategory, 0);
                }
            }
        }
        else
        {
            // Outside a zone, or for materials that are not pedestrian-zone materials, the caller
            // gets exactly what the base accepted.
            amountDelta = oldAmountDelta;
        }
    }

    /// <summary>
    /// Transfers whose partner is inside the same park are handed to the park's local transfer
    /// logic. Transfers to elsewhere start a truck from this building, but only for pedestrian-zone
    /// materials, below the critical limit, and when capacity allows.
    /// </summary>
    public override void StartTransfer(ushort buildingID, ref Building data, TransferManager.TransferReason material, TransferManager.TransferOffer offer)
    {
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte park = instance.GetPark(data.m_position);
        byte park2 = instance.GetPark(offer.Position);
        if (park != 0)
        {
            if (park == park2)
            {
                instance.m_parks.m_buffer[park].StartLocalTransfer(material, offer);
            }
            else
            {
                DistrictPark.PedestrianZoneTransferReason pedestrianZoneTransferReason;
                if (!DistrictPark.TryGetPedestrianReason(material, out pedestrianZoneTransferReason))
                {
                    return;
                }

                if (IsReachedCriticalTrafficLimit(buildingID, ref data, pedestrianZoneTransferReason.m_deliveryCategory))
                {
                    return;
                }

                int left;
                if (!HasAvailableCapacity(buildingID, ref data, pedestrianZoneTransferReason.m_deliveryCategory, out left) && left == 0)
                {
                    return;
                }

                VehicleInfo vehicleInfo = null;
                bool flag2 = false;
                // Each material maps to one random vehicle pool by service, sub-service and level.
                // Unsorted or outgoing mail sets flag2, which flips the two direction flags passed
                // to CreateVehicle. A material not listed leaves vehicleInfo null, and no vehicle
                // is created.
                if (material == TransferManager.TransferReason.Ore)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOre, ItemClass.Level.Level2);
                }
                else if (material == TransferManager.TransferReason.Coal)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOre, ItemClass.Level.Level1);
                }
                else if (material == TransferManager.TransferReason.Oil)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOil, ItemClass.Level.Level2);
                }
                else if (material == TransferManager.TransferReason.Petrol)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOil, ItemClass.Level.Level1);
                }
                else if (material == TransferManager.TransferReason.Grain)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialFarming, ItemClass.Level.Level2);
                }
                else if (material == TransferManager.TransferReason.Food)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialFarming, ItemClass.Level.Level1);
                }
                else if (material == TransferManager.TransferReason.Logs)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialForestry, ItemClass.Level.Level2);
                }
                else if (material == TransferManager.TransferReason.Lumber)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialForestry, ItemClass.Level.Level1);
                }
                else if (material == TransferManager.TransferReason.Goods)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level1);
                }
                else if (material == TransferManager.TransferReason.SortedMail || material == TransferManager.TransferReason.IncomingMail)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPost, ItemClass.Level.Level5);
                }
                else if (material == TransferManager.TransferReason.UnsortedMail || material == TransferManager.TransferReason.OutgoingMail)
                {
                    flag2 = true;
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPost, ItemClass.Level.Level5);
                }
                else if (material == TransferManager.TransferReason.Fish)
                {
                    vehicleInfo = Singleton<VehicleManager>.instance.GetRandomVehicleInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.Fishing, ItemClass.SubService.None, ItemClass.Level.Level1, VehicleInfo.VehicleType.Car);
                }

                // The chosen vehicle must fall in a category this building handles, so a
                // garbage-only point never sends a cargo truck.
                if (vehicleInfo != null && (DistrictPark.GetDeliveryCategories(vehicleInfo.vehicleCategory) & m_deliveryCategories) != 0)
                {
                    ushort vehicleID;
                    if (Singleton<VehicleManager>.instance.CreateVehicle(out vehicleID, ref Singleton<SimulationManager>.instance.m_randomizer, vehicleInfo, Singleton<BuildingManager>.instance.m_buildings.m_buffer[buildingID].m_position, material, flag2, !flag2))
                    {
                        vehicleInfo.m_vehicleAI.SetSource(vehicleID, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)vehicleID], buildingID);
                        vehicleInfo.m_vehicleAI.StartTransfer(vehicleID, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicleID], material, offer);
                        ushort building = offer.Building;
                        // When the partner is an outside connection, the amount the vehicle's
                        // first GetSize value reports is booked as an export.
                        if (building != 0 && (Singleton<BuildingManager>.instance.m_buildings.m_buffer[building].m_flags & Building.Flags.IncomingOutgoing) != Building.Flags.None)
                        {
                            int num;
                            int num2;
                            vehicleInfo.m_vehicleAI.GetSize(vehicleID, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[vehicleID], out num, out num2);
                            CommonBuildingAI.ExportResource(buildingID, ref data, material, num);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For handled vehicle categories, picks uniformly among spawn points whose category overlaps
    /// the vehicle's and converts both positions to world space. Otherwise, and when no point
    /// matches, the base placement is used.
    /// </summary>
    public override void CalculateSpawnPosition(ushort buildingID, ref Building data, ref Randomizer randomizer, VehicleInfo info, out Vector3 position, out Vector3 target)
    {
        if ((m_deliveryCategories & DistrictPark.GetDeliveryCategories(info.vehicleCategory)) != 0)
        {
            var spawnPoints = m_spawnPoints.Where(p => (p.vehicleCategory & info.vehicleCategory) != 0).ToArray();
            if (spawnPoints.Length > 0)
            {
                int index = randomizer.Int32((uint)spawnPoints.Length);
                position = data.CalculatePosition(spawnPoints[index].m_position);
                target = data.CalculatePosition(spawnPoints[index].m_target);
                return;
            }
        }

        base.CalculateSpawnPosition(buildingID, ref data, ref randomizer, info, out position, out target);
    }

    /// <summary>
    /// Mirror of CalculateSpawnPosition using the unspawn point list.
    /// </summary>
    public override void CalculateUnspawnPosition(ushort buildingID, ref Building data, ref Randomizer randomizer, VehicleInfo info, out Vector3 position, out Vector3 target)
    {
        if ((m_deliveryCategories & DistrictPark.GetDeliveryCategories(info.vehicleCategory)) != 0)
        {
            var spawnPoints = m_unspawnPoints.Where(p => (p.vehicleCategory & info.vehicleCategory) != 0).ToArray();
            if (spawnPoints.Length > 0)
            {
                int index = randomizer.Int32((uint)spawnPoints.Length);
                position = data.CalculatePosition(spawnPoints[index].m_position);
                target = data.CalculatePosition(spawnPoints[index].m_target);
                return;
            }
        }

        base.CalculateUnspawnPosition(buildingID, ref data, ref randomizer, info, out position, out target);
    }

    public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
    {
        mode = InfoManager.InfoMode.ServicePoint;
        subMode = InfoManager.SubInfoMode.Default;
    }

    /// <summary>
    /// In service point view, each handled category's color moves from target toward negative by
    /// average over limit, and a limit of 0 counts as fully loaded. Color.Lerp clamps the factor,
    /// so averages above the limit show as fully negative. Example: an average of 5 with a limit of
    /// 10 gives the halfway color. Handling both categories averages the two mixes.
    /// </summary>
    public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        switch (infoMode)
        {
            case InfoManager.InfoMode.ServicePoint:
                {
                    if ((data.m_problems & Notification.Problem1.TurnedOff).IsNone)
                    {
                        Color targetColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor;
                        Color negativeColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
                        Color mix1 = new Color();
                        Color mix2 = new Color();
                        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
                        {
                            uint cargoTrafficRate = GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Cargo);
                            mix1 = Color.Lerp(targetColor, negativeColor, m_cargoTrafficLimit == 0 ? 1f : (float)cargoTrafficRate / (float)m_cargoTrafficLimit);
                        }
                        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
                        {
                            uint garbageTrafficRate = GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Garbage);
                            mix2 = Color.Lerp(targetColor, negativeColor, m_garbageTrafficLimit == 0 ? 1f : (float)garbageTrafficRate / (float)m_garbageTrafficLimit);
                        }

                        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.All) == DistrictPark.DeliveryCategories.All)
                            return Color.LerpUnclamped(mix1, mix2, 0.5f);

                        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
                            return mix1;

                        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
                            return mix2;

                        return targetColor;
                    }
                    else
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_inactiveColor;
                    }
                }
            // Noise view shows the configured accumulation, not the traffic-scaled value
            // ProduceGoods actually emits.
            case InfoManager.InfoMode.NoisePollution:
                    int value = m_noiseAccumulation;
                    return CommonBuildingAI.GetNoisePollutionColor(value);
        }
        return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
    }

    /// <summary>
    /// The noise radius is reported as 0 when the building makes no noise at all.
    /// </summary>
    public override ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
    {
        return new ImmaterialResourceManager.ResourceData[]
        {
            new ImmaterialResourceManager.ResourceData
            {
                m_resource = ImmaterialResourceManager.Resource.NoisePollution,
                m_radius = m_noiseAccumulation != 0 ? m_noiseRadius : 0f
            }
        };
    }

    public override void GetPollutionAccumulation(out int ground, out int noise)
    {
        ground = 0;
        noise = m_noiseAccumulation;
    }

    public override int GetResourceRate(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource)
    {        
        if (resource == ImmaterialResourceManager.Resource.NoisePollution)
            return m_noiseAccumulation;

        return base.GetResourceRate(buildingID, ref data, resource);
    }

    /// <summary>
    /// Emitted noise is accumulation × production percent × (combined average ÷ combined limit),
    /// truncated to int. Example: 50 × 1.0 × (5 / 20) gives 12; 0 adds nothing.
    /// </summary>
    protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
    {
        int num = (int)((float)this.m_noiseAccumulation * ((float)finalProductionRate / 100f) * ((float)GetAvgTrafficRate(buildingID, ref buildingData, DistrictPark.DeliveryCategories.All) / (float)GetTrafficLimit(DistrictPark.DeliveryCategories.All)));
        if (num != 0)
        {
            Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.NoisePollution, num, buildingData.m_position, this.m_noiseRadius);
        }
        base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
    }

    public uint cargoTrafficLimit { get { return m_cargoTrafficLimit; } }

    public uint garbageTrafficLimit { get { return m_garbageTrafficLimit; } }

    /// <summary>
    /// Critical limits round 1.4 × limit up: 10 gives 14, and 7 gives 9.8, rounded up to 10.
    /// </summary>
    public uint cargoCriticalTrafficLimit { get { return (uint)Mathf.CeilToInt((float)m_cargoTrafficLimit * 1.4f); } }

    public uint garbageCriticalTrafficLimit { get { return (uint)Mathf.CeilToInt((float)m_garbageTrafficLimit * 1.4f); } }

    /// <summary>
    /// Adds the position and park ID, then for each pedestrian-zone material with pending offers, a
    /// line showing the random service point, vehicles en route, and the suggestion and request
    /// totals with averages. It finishes with the raw traffic windows.
    /// </summary>
    public override string GetDebugString(ushort buildingID, ref Building data)
    {
        string text = base.GetDebugString(buildingID, ref data);
        text = StringUtils.SafeFormat("{0}\nPosition: ({1},{2})", text, Mathf.Round(data.m_position.x), Mathf.Round(data.m_position.z));
        byte park = Singleton<DistrictManager>.instance.GetPark(data.m_position);
        text = StringUtils.SafeFormat("{0}\nPark: {1}", text, park);

        if (park != 0)
        {
            var buildingBuffer = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
            var parkBuffer = Singleton<DistrictManager>.instance.m_parks.m_buffer;
            var vehicleBuffer = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
            
            for (int i = 0; i < DistrictPark.pedestrianReasonsCount; ++i)
            {
                TransferManager.TransferReason reason = DistrictPark.kPedestrianZoneTransferReasons[i].m_material;
                int suggestionCount = parkBuffer[park].m_materialSuggestion[i].Count;
                int requestCount = parkBuffer[park].m_materialRequest[i].Count;

                int suggestionAmount = 0;
                // Suggestions sum the amount each building reports as outside; requests sum the
                // missing room (total minus outside).
                foreach (ushort buildingId in parkBuffer[park].m_materialSuggestion[i])
                {
                    int outside;
                    int total;
                    buildingBuffer[buildingId].Info.m_buildingAI.GetMaterialAmount(buildingId, ref buildingBuffer[buildingId], reason, out outside, out total);
                    suggestionAmount += outside;
                }

                int requestAmount = 0;
                foreach (ushort buildingId in parkBuffer[park].m_materialRequest[i])
                {
                    int outside;
                    int total;
                    buildingBuffer[buildingId].Info.m_buildingAI.GetMaterialAmount(buildingId, ref buildingBuffer[buildingId], reason, out outside, out total);
                    requestAmount += total - outside;
                }

                // Counts vehicles carrying this material toward every active service point in the
                // zone's final list; turned-off points are skipped.
                int vehicle = 0;
                for (int j = 0; j < parkBuffer[park].m_finalGateCount; ++j)
                {
                    ushort sp = parkBuffer[park].m_finalServicePointList[j];

                    if ((buildingBuffer[sp].m_problems & Notification.Problem1.TurnedOff).IsNotNone)
                        continue;

                    ushort vehicleID = buildingBuffer[sp].m_guestVehicles;
                    int num3 = 0;
                    while (vehicleID != 0)
                    {
                        if (vehicleBuffer[vehicleID].m_transferType == (int)reason)
                            vehicle++;

                        vehicleID = vehicleBuffer[vehicleID].m_nextGuestVehicle;
                        if (++num3 > 16384)
                        {
                            CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                            break;
                        }
                    }
                }

                if (suggestionCount != 0 || requestCount != 0)
                {
                    ushort servicePoint = 0;
                    for (int j = 0; j < DistrictPark.kDeliveryCategories.Length; ++j)
                    {
                        if (DistrictPark.kDeliveryCategories[j] == DistrictPark.kPedestrianZoneTransferReasons[i].m_deliveryCategory)
                        {
                            servicePoint = parkBuffer[park].m_randomServicePoints[j];
                            break;
                        }
                    }

                    string material = reason.ToString();

                    // The material name is cut or left-padded with spaces to exactly 15 characters
                    // so the columns line up.
                    if (material.Length > 15)
                        material = material.Substring(0, 15);
                    else if (material.Length < 15)
                        for (int j = material.Length; j < 15; ++j)
                            material = " " + material;

                    // Averages are divided only by counts already checked to be nonzero.
                    if (suggestionCount != 0 && requestCount != 0)
                        text = StringUtils.SafeFormat("{0}\n{1}\t(SP={2} Veh={3}): SUG Am={4} Bld={5} Avg={6}\tREQ Am={7} Bld={8} Avg={9}", text, material, servicePoint, vehicle, suggestionAmount, suggestionCount, suggestionAmount / suggestionCount, requestAmount, requestCount, requestAmount / requestCount);
                    else if (suggestionCount != 0)
                        text = StringUtils.SafeFormat("{0}\n{1}\t(SP={2} Veh={3}): SUG Am={4} Bld={5} Avg={6}", text, material, servicePoint, vehicle, suggestionAmount, suggestionCount, suggestionAmount / suggestionCount);
                    else if (requestCount != 0)
                        text = StringUtils.SafeFormat("{0}\n{1}\t(SP={2} Veh={3}): REQ Am={4} Bld={5} Avg={6}", text, material, servicePoint, vehicle, requestAmount, requestCount, requestAmount / requestCount);
                }
            }
        }

        // Windows print oldest first (top byte) down to the newest (bottom byte).
        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
            text = StringUtils.SafeFormat("{0}\nCargo traffic rate: {1} {2} {3} {4}, avg: {5:0.0}", text,
                (data.m_cargoTrafficRate >> 24) & 0xFF,
                (data.m_cargoTrafficRate >> 16) & 0xFF,
                (data.m_cargoTrafficRate >> 8) & 0xFF,
                (data.m_cargoTrafficRate >> 0) & 0xFF,
                GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Cargo));

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
            text = StringUtils.SafeFormat("{0}\nGarbage traffic rate: {1} {2} {3} {4}, avg: {5:0.0}", text,
                (data.m_garbageTrafficRate >> 24) & 0xFF,
                (data.m_garbageTrafficRate >> 16) & 0xFF,
                (data.m_garbageTrafficRate >> 8) & 0xFF,
                (data.m_garbageTrafficRate >> 0) & 0xFF,
                GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Garbage));

        return text;
    }

    public override string GetLocalizedStats(ushort buildingID, ref Building data)
    {
        string text = base.GetLocalizedStats(buildingID, ref data);

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            if (text != string.Empty)
                text += System.Environment.NewLine;
            uint cargoTrafficRate = GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Cargo);
            // The displayed load is capped at the limit, so an average of 13 against a limit of 10
            // shows as 10 of 10.
            text += LocaleFormatter.FormatGeneric("AIINFO_SERVICE_POINT_CARGO_CAPACITY", Mathf.Min(cargoTrafficRate, m_cargoTrafficLimit), m_cargoTrafficLimit);
        }

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            if (text != string.Empty)
                text += System.Environment.NewLine;
            uint garbageTrafficRate = GetAvgTrafficRate(buildingID, ref data, DistrictPark.DeliveryCategories.Garbage);
            text += LocaleFormatter.FormatGeneric("AIINFO_SERVICE_POINT_GARBAGE_CAPACITY", Mathf.Min(garbageTrafficRate, m_garbageTrafficLimit), m_garbageTrafficLimit);
        }

        return text;
    }

    /// <summary>
    /// Reports not operating when every handled category is at its critical limit. It reports
    /// partial operation when the building handles more than one category and either cargo or
    /// garbage alone is critical.
    /// </summary>
    protected override string GetLocalizedStatusActive(ushort buildingID, ref Building data)
    {
        if (IsReachedCriticalTrafficLimit(buildingID, ref data, m_deliveryCategories))
        {
            return Locale.Get("BUILDING_STATUS_NOT_OPERATING");
        }
        else if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0 && (m_deliveryCategories & ~DistrictPark.DeliveryCategories.Cargo) != 0 && IsReachedCriticalTrafficLimit(buildingID, ref data, DistrictPark.DeliveryCategories.Cargo))
        {
            return Locale.Get("BUILDING_STATUS_OPERATING_PARTIALLY");
        }
        else if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0 && (m_deliveryCategories & ~DistrictPark.DeliveryCategories.Garbage) != 0 && IsReachedCriticalTrafficLimit(buildingID, ref data, DistrictPark.DeliveryCategories.Garbage))
        {
            return Locale.Get("BUILDING_STATUS_OPERATING_PARTIALLY");
        }

        return base.GetLocalizedStatusActive(buildingID, ref data);
    }

    public override string GetLocalizedTooltip()
    {
        // Combines the base tooltip with a consumption block and a capacity block listing the
        // configured limit of each handled category.
        string text = LocaleFormatter.FormatGeneric("AIINFO_WATER_CONSUMPTION", this.GetWaterConsumption() * 16) + Environment.NewLine + LocaleFormatter.FormatGeneric("AIINFO_ELECTRICITY_CONSUMPTION", this.GetElectricityConsumption() * 16);

        string info2 = string.Empty;

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Cargo) != 0)
        {
            // A line break is added only between entries, so a single category produces no leading
            // blank line.
            if (!string.IsNullOrEmpty(info2))
                info2 += Environment.NewLine;

            info2 += LocaleFormatter.FormatGeneric("AIINFO_SERVICE_POINT_CARGO_CAPACITY_TOOLTIP", m_cargoTrafficLimit);
        }

        if ((m_deliveryCategories & DistrictPark.DeliveryCategories.Garbage) != 0)
        {
            if (!string.IsNullOrEmpty(info2))
                info2 += Environment.NewLine;

            info2 += LocaleFormatter.FormatGeneric("AIINFO_SERVICE_POINT_GARBAGE_CAPACITY_TOOLTIP", m_garbageTrafficLimit);
        }

        return ColossalFramework.DataBinding.TooltipHelper.Append(base.GetLocalizedTooltip(),
                ColossalFramework.DataBinding.TooltipHelper.Format(LocaleFormatter.Info1, text, LocaleFormatter.Info2, info2));
    }
}
