/*
 * Drives player-built service buildings in the city simulation. It turns the building's production
 * rate, the service budget and the maintenance actually paid into utility use, garbage, crime and
 * fire hazard, and reports these to the building's district. SimulationStepActive holds that
 * pipeline and calls virtual hooks (HandleWorkAndVisitPlaces, HandleCommonConsumption,
 * ProduceGoods) that subclasses fill in; ProduceGoods sets or clears the Active flag, which the
 * status text, consumption display and fire parameters all read. The building's m_eventIndex links
 * it to EventManager, either as an event's host or, with the SecondaryLocation bit, as an extra
 * location of an event found elsewhere. Create, load, release, relocate and production-rate
 * changes keep that link, the milestones, road-access problems and renderer state in step.
 */
using System;
using System.Linq;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using UnityEngine;

/// <summary>
/// Base class for player service buildings. The virtual hooks here (work and visit counting, goods
/// production, maintenance adjustment, default vehicle name, vehicle type) do little or nothing by
/// default, so subclasses supply the service-specific behaviour.
/// </summary>
public class PlayerBuildingAI : CommonBuildingAI
{
    /// <summary>
    /// Stored in whole units. GetConstructionCost multiplies it by 100 before the economy hook
    /// runs, so the default 1000 becomes 100000 unless the hook changes it.
    /// </summary>
    [CustomizableProperty("Construction Cost", "Gameplay common")] public int m_constructionCost = 1000;
    /// <summary>
    /// GetMaintenanceCost scales this by 100 before the economy hook, and every caller here divides
    /// by 100 again. The rate formulas therefore work on this value as adjusted by the hook.
    /// </summary>
    [CustomizableProperty("Maintenance Cost", "Gameplay common")] public int m_maintenanceCost = 100;
    /// <summary>
    /// Acts as a percentage of the final production rate: consumption = rate × value / 100, so at
    /// rate 100 exactly this amount is drawn. The Electricity and Heating views turn neutral when
    /// it is zero, and the heating demand is also derived from it.
    /// </summary>
    [CustomizableProperty("Electricity Consumption", "Electricity")] public int m_electricityConsumption = 10;
    [CustomizableProperty("Water Consumption", "Water")] public int m_waterConsumption = 10;
    /// <summary>
    /// The Water view turns neutral only when both this and m_waterConsumption are zero.
    /// </summary>
    [CustomizableProperty("Sewage Accumulation", "Water")] public int m_sewageAccumulation = 10;
    /// <summary>
    /// Besides scaling garbage output, a non-zero value turns on road-access checks
    /// (RequireRoadAccess) and the garbage-truck vehicle requirement.
    /// </summary>
    [CustomizableProperty("Garbage Accumulation", "Gameplay common")] public int m_garbageAccumulation = 10;
    /// <summary>
    /// Multiplies the education-based hazard in SimulationStepActive. When it is zero,
    /// GetFireParameters returns false.
    /// </summary>
    [CustomizableProperty("Fire Hazard", "Gameplay common")] public int m_fireHazard = 1;
    /// <summary>
    /// Passed out unchanged by GetFireParameters.
    /// </summary>
    [CustomizableProperty("Fire Tolerance", "Gameplay common")] public int m_fireTolerance = 20;
    /// <summary>
    /// Sent through MessageManager, from a random resident, both when construction completes and
    /// when the building is upgraded.
    /// </summary>
    public MessageInfo m_onCompleteMessage;
    /// <summary>
    /// Each of the three milestones, when set, gets its prefab in InitializePrefab, is unlocked in
    /// CreateBuilding and relocked in ReleaseBuilding. Null entries are skipped.
    /// </summary>
    public ManualMilestone m_createPassMilestone;
    public ManualMilestone m_createPassMilestone2;
    public ManualMilestone m_createPassMilestone3;
    /// <summary>
    /// The SecondaryLocation bit switches the building from hosting its own events to attaching
    /// itself to an event found through FindEvent. The other bits filter which event types are
    /// looked for.
    /// </summary>
    [BitMask]
    public EventManager.EventType m_supportEvents;
    /// <summary>
    /// Used together with m_supportEvents as the group filter in FindEvent, FindEventInfo and
    /// SupportEvents.
    /// </summary>
    [BitMask]
    public EventManager.EventGroup m_supportGroups;
    /// <summary>
    /// Returned unchanged by GetUpgradeInfo for every building of this prefab.
    /// </summary>
    public BuildingInfo m_upgradeTarget;

    /// <summary>
    /// Garbage trucks are only needed when the building produces garbage.
    /// </summary>
    public override VehicleInfo.VehicleCategory GetRequiredVehicleAccess(ushort buildingAI, ref Building data)
    {
        if (m_garbageAccumulation == 0)
        {
            return VehicleInfo.VehicleCategory.None;
        }
        return VehicleInfo.VehicleCategory.GarbageTruck;
    }

    public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        // A building that takes no part in the chosen view gets the neutral colour. All other
        // cases defer to the base colouring.
        switch (infoMode)
        {
            case InfoManager.InfoMode.Health:
            case InfoManager.InfoMode.Happiness:
            case InfoManager.InfoMode.Entertainment:
                return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
            case InfoManager.InfoMode.Garbage:
                {
                    if (m_garbageAccumulation == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            case InfoManager.InfoMode.Electricity:
                {
                    if (m_electricityConsumption == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            // Heating shading is gated on electricity consumption, because SimulationStepActive
            // derives heating demand from the electricity figure.
            case InfoManager.InfoMode.Heating:
                {
                    if (m_electricityConsumption == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            case InfoManager.InfoMode.Water:
                {
                    if (m_waterConsumption == 0 && m_sewageAccumulation == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            // A building with no people counted in its last step has no crime to show.
            case InfoManager.InfoMode.CrimeRate:
                {
                    if (data.m_citizenCount == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            case InfoManager.InfoMode.Post:
                {
                    if (data.m_citizenCount == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    // Mail per person, doubled and capped at 100, picks the point on the gradient.
                    // For example, 300 mail and 10 people give 60, so the colour sits 60 % of the
                    // way from target toward negative.
                    int num = Mathf.Min(100, data.m_mailBuffer * 2 / data.m_citizenCount);
                    Color targetColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor;
                    Color negativeColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
                    return Color.Lerp(targetColor, negativeColor, (float)num * 0.01f);
                }
            case InfoManager.InfoMode.Radio:
                {
                    // Buildings that need road access (those producing garbage) are shaded by the
                    // radio coverage sampled at their position. All others stay neutral.
                    if (RequireRoadAccess())
                    {
                        int resourceRate;
                        var immaterialResourceManager = Singleton<ImmaterialResourceManager>.instance;
                        immaterialResourceManager.CheckLocalResource(ImmaterialResourceManager.Resource.RadioCoverage, data.m_position, out resourceRate);
                        return GetRadioCoverageColor(resourceRate);
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
            default:
                {
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
        }
    }

    /// <summary>
    /// Consumption figures are shown only while the Active flag is set.
    /// </summary>
    protected override bool ShowConsumption(ushort buildingID, ref Building data)
    {
        return !((data.m_flags & Building.Flags.Active) == Building.Flags.None);
    }

    public override int GetResourceRate(ushort buildingID, ref Building data, NaturalResourceManager.Resource resource)
    {
        return base.GetResourceRate(buildingID, ref data, resource);
    }

    public override int GetResourceRate(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource)
    {
        return base.GetResourceRate(buildingID, ref data, resource);
    }

    /// <summary>
    /// Maintenance is reported as a negative resource rate. For example, with rate 100, budget 100
    /// and a maintenance value of 60, the result is 100×100/100×60 = 6000, returned as −6000.
    /// Unlike GetMaintenanceCost(int,int,int), there is no final division by 100.
    /// </summary>
    public override int GetResourceRate(ushort buildingID, ref Building data, EconomyManager.Resource resource)
    {
        if (resource == EconomyManager.Resource.Maintenance)
        {
            int productionRate = (int)data.m_productionRate;
            // An evacuating building is treated as running at rate 0, so it reports no
            // maintenance. The same rule appears in the electricity, water and garbage rates.
            if ((data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
            {
                productionRate = 0;
            }
            int budget = GetBudget(buildingID, ref data);
            int num = GetMaintenanceCost() / 100;
            num = AdjustMaintenanceCost(buildingID, ref data, num);
            num = productionRate * budget / 100 * num;
            return -num;
        }
        return base.GetResourceRate(buildingID, ref data, resource);
    }

    /// <summary>
    /// The rate is first bent by the budget curve in GetProductionRate, then scaled by consumption.
    /// For example, rate 100 at budget 50 gives 25, and with consumption 40 that is 25×40/100 = 10,
    /// returned as −10.
    /// </summary>
    public override int GetElectricityRate(ushort buildingID, ref Building data)
    {
        int productionRate = (int)data.m_productionRate;
        if ((data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            productionRate = 0;
        }
        int budget = GetBudget(buildingID, ref data);
        productionRate = GetProductionRate(productionRate, budget);
        return -(productionRate * m_electricityConsumption / 100);
    }

    public override int GetWaterRate(ushort buildingID, ref Building data)
    {
        int productionRate = (int)data.m_productionRate;
        if ((data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            productionRate = 0;
        }
        int budget = GetBudget(buildingID, ref data);
        productionRate = GetProductionRate(productionRate, budget);
        return -(productionRate * m_waterConsumption / 100);
    }

    /// <summary>
    /// Garbage is produced rather than consumed, so the value comes back positive.
    /// </summary>
    public override int GetGarbageRate(ushort buildingID, ref Building data)
    {
        int productionRate = (int)data.m_productionRate;
        if ((data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            productionRate = 0;
        }
        int budget = GetBudget(buildingID, ref data);
        productionRate = GetProductionRate(productionRate, budget);
        return productionRate * m_garbageAccumulation / 100;
    }

    /// <summary>
    /// Ties each configured pass milestone to this prefab so it can later be unlocked and relocked
    /// per building.
    /// </summary>
    public override void InitializePrefab()
    {
        base.InitializePrefab();
        if (m_createPassMilestone != null)
        {
            m_createPassMilestone.SetPrefab(m_info);
        }
        if (m_createPassMilestone2 != null)
        {
            m_createPassMilestone2.SetPrefab(m_info);
        }
        if (m_createPassMilestone3 != null)
        {
            m_createPassMilestone3.SetPrefab(m_info);
        }
    }

    /// <summary>
    /// While placing the building, the road-access arrow is drawn only for buildings that require
    /// road access. The path overlay is always drawn.
    /// </summary>
    public override void RenderBuildOverlay(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle, Segment3 connectionSegment)
    {
        if (RequireRoadAccess())
        {
            RenderRoadAccessArrow(cameraInfo, color, position, angle);
        }
        RenderPathOverlay(cameraInfo, color, position, angle);
    }

    public override void RenderNetOverlay(ushort buildingID, ref Building data, RenderManager.CameraInfo cameraInfo, NetInfo netInfo, Color color)
    {
        // The arrow appears only over a ground-level RoadBaseAI road that has pedestrian lanes and
        // at least one vehicle direction, the same kind of segment FindRoadAccess accepts.
        if (RequireRoadAccess() && netInfo.m_class.m_service == ItemClass.Service.Road && !netInfo.m_netAI.IsUnderground() && (netInfo.m_netAI is RoadBaseAI) && netInfo.m_hasPedestrianLanes && (netInfo.m_hasForwardVehicleLanes || netInfo.m_hasBackwardVehicleLanes))
        {
            RenderRoadAccessArrow(cameraInfo, color, data.m_position, data.m_angle);
        }
    }

    /// <summary>
    /// Draws the arrow as a quad just in front of the footprint. Nothing is drawn if the game area
    /// properties are missing.
    /// </summary>
    protected void RenderRoadAccessArrow(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle)
    {
        var areaProperties = Singleton<GameAreaManager>.instance.m_properties;
        if (areaProperties != null)
        {
            // vector points along the building's angle in the ground plane; vector2 is that
            // direction turned a quarter turn, pointing away from the front.
            Vector3 vector = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            Vector3 vector2 = new Vector3(vector.z, 0f, -vector.x);
            int cellLength = m_info.m_cellLength;
            // The quad is 8 units wide along vector (±4) and runs from cellLength×4 to
            // cellLength×4+8 along −vector2. For cellLength 4 that is 16 to 24 units from the
            // position.
            Quad3 renderData = new Quad3
            {
                a = position - 4f * vector - (cellLength * 4f + 8f) * vector2,
                b = position - 4f * vector - cellLength * 4f * vector2,
                c = position + 4f * vector - cellLength * 4f * vector2,
                d = position + 4f * vector - (cellLength * 4f + 8f) * vector2
            };
            // Counts the overlay draw call for the tool's statistics.
            Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
            Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, areaProperties.m_directionArrow, color, renderData, -10f, 1034f, false, true);
        }
    }

    /// <summary>
    /// Status is chosen by priority: collapsed or burned, then under construction, then switched
    /// off, then inactive or evacuated, then the active variants.
    /// </summary>
    public override string GetLocalizedStatus(ushort buildingID, ref Building data)
    {
        if ((data.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
        {
            // Full fire damage (255) on a collapsed building counts as burned down rather than
            // merely collapsed.
            if (data.GetLastFrameData().m_fireDamage == 255)
            {
                return Locale.Get("BUILDING_STATUS_BURNED");
            }
            return Locale.Get("BUILDING_STATUS_COLLAPSED");
        }
        if ((data.m_flags & Building.Flags.Completed) == Building.Flags.None)
        {
            return Locale.Get("BUILDING_STATUS_UNDER_CONSTRUCTION");
        }
        if (data.m_productionRate == 0)
        {
            return Locale.Get("BUILDING_STATUS_OFF");
        }
        // True when the building is evacuating or when Active is not set. Only a building that is
        // Active and not evacuating reaches the active status texts.
        if ((data.m_flags & (Building.Flags.Evacuating | Building.Flags.Active)) != Building.Flags.Active)
        {
            return GetLocalizedStatusInactive(buildingID, ref data);
        }
        return GetLocalizedStatusActive(buildingID, ref data);
    }

    /// <summary>
    /// Override point for inactive wording. Evacuation takes precedence over the generic "not
    /// operating".
    /// </summary>
    protected virtual string GetLocalizedStatusInactive(ushort buildingID, ref Building data)
    {
        if ((data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            return Locale.Get("BUILDING_STATUS_EVACUATED");
        }
        return Locale.Get("BUILDING_STATUS_NOT_OPERATING");
    }

    /// <summary>
    /// Override point for active wording. RateReduced is set in SimulationStepActive when
    /// consumption was short.
    /// </summary>
    protected virtual string GetLocalizedStatusActive(ushort buildingID, ref Building data)
    {
        if ((data.m_flags & Building.Flags.RateReduced) != Building.Flags.None)
        {
            return Locale.Get("BUILDING_STATUS_REDUCED");
        }
        return Locale.Get("BUILDING_STATUS_DEFAULT");
    }

    /// <summary>
    /// Appends the linked event's own debug text when the building has an event index.
    /// </summary>
    public override string GetDebugString(ushort buildingID, ref Building data)
    {
        string text = base.GetDebugString(buildingID, ref data);
        if (data.m_eventIndex != 0)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)data.m_eventIndex].Info;
            text = text + "\nEVENT INFO:\n" + info.m_eventAI.GetDebugString(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int)data.m_eventIndex]);
        }
        return text;
    }

    /// <summary>
    /// Registers the new building with its service, records its default vehicle choice (−1 when
    /// there is none), starts it at full rate, unlocks the pass milestones and queues a road check
    /// when road access is needed.
    /// </summary>
    public override void CreateBuilding(ushort buildingID, ref Building data)
    {
        base.CreateBuilding(buildingID, ref data);
        int randomVehicleIndex = GetDefaultVehicleIndex(buildingID);
        Singleton<BuildingManager>.instance.AssignSelectedServiceBuildingVehicle(buildingID, randomVehicleIndex);
        // New buildings start at full production rate 100.
        data.m_productionRate = 100;
        Singleton<BuildingManager>.instance.AddServiceBuilding(buildingID, m_info.m_class.m_service);
        if (m_createPassMilestone != null)
        {
            m_createPassMilestone.Unlock();
        }
        if (m_createPassMilestone2 != null)
        {
            m_createPassMilestone2.Unlock();
        }
        if (m_createPassMilestone3 != null)
        {
            m_createPassMilestone3.Unlock();
        }
        if (RequireRoadAccess())
        {
            Singleton<BuildingManager>.instance.RoadCheckNeeded(buildingID);
        }
    }

    /// <summary>
    /// Relocks milestones, unregisters the service building and, for secondary locations, detaches
    /// from the event before the base release. Hosted events are left to the base class.
    /// </summary>
    public override void ReleaseBuilding(ushort buildingID, ref Building data)
    {
        if (m_createPassMilestone != null)
        {
            m_createPassMilestone.Relock();
        }
        if (m_createPassMilestone2 != null)
        {
            m_createPassMilestone2.Relock();
        }
        if (m_createPassMilestone3 != null)
        {
            m_createPassMilestone3.Relock();
        }
        Singleton<BuildingManager>.instance.RemoveServiceBuilding(buildingID, m_info.m_class.m_service);
        // Only the SecondaryLocation mode detaches here; the index is cleared so no stale link
        // survives the release.
        if (data.m_eventIndex != 0 && (m_supportEvents & EventManager.EventType.SecondaryLocation) != 0)
        {
            Singleton<EventManager>.instance.RemoveEventLocation(data.m_eventIndex, buildingID);
            data.m_eventIndex = 0;
        }
        base.ReleaseBuilding(buildingID, ref data);
    }

    /// <summary>
    /// Service registration is redone on load. For secondary locations, the event link is rebuilt
    /// by a fresh FindEvent search instead of relying on the loaded index.
    /// </summary>
    public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
    {
        base.BuildingLoaded(buildingID, ref data, version);
        Singleton<BuildingManager>.instance.AddServiceBuilding(buildingID, m_info.m_class.m_service);
        if ((m_supportEvents & EventManager.EventType.SecondaryLocation) != 0)
        {
            data.m_eventIndex = Singleton<EventManager>.instance.FindEvent(m_supportEvents, m_supportGroups);
            if (data.m_eventIndex != 0)
            {
                Singleton<EventManager>.instance.AddEventLocation(data.m_eventIndex, buildingID);
            }
        }
    }

    public override BuildingInfo GetUpgradeInfo(ushort buildingID, ref Building data)
    {
        return m_upgradeTarget;
    }

    /// <summary>
    /// An upgraded building is switched on manually and sends the completion message again.
    /// </summary>
    public override void BuildingUpgraded(ushort buildingID, ref Building data)
    {
        base.BuildingUpgraded(buildingID, ref data);
        ManualActivation(buildingID, ref data);
        Singleton<MessageManager>.instance.TryCreateMessage(m_onCompleteMessage, Singleton<MessageManager>.instance.GetRandomResidentID());
    }

    /// <summary>
    /// Only a building hosting its own event, not a secondary location, forwards deactivation to
    /// the event's AI, and only when the event info still exists.
    /// </summary>
    public override void BuildingDeactivated(ushort buildingID, ref Building data)
    {
        if (data.m_eventIndex != 0 && (m_supportEvents & EventManager.EventType.SecondaryLocation) == 0)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)data.m_eventIndex].Info;
            if (info != null)
            {
                info.m_eventAI.BuildingDeactivated(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int)data.m_eventIndex]);
            }
        }
        base.BuildingDeactivated(buildingID, ref data);
    }

    /// <summary>
    /// On completion, a building that supports events and has none yet either attaches to an
    /// existing event (SecondaryLocation) or creates a new event of a type picked with the
    /// simulation's shared randomizer.
    /// </summary>
    protected override void BuildingCompleted(ushort buildingID, ref Building buildingData)
    {
        base.BuildingCompleted(buildingID, ref buildingData);
        Singleton<MessageManager>.instance.TryCreateMessage(m_onCompleteMessage, Singleton<MessageManager>.instance.GetRandomResidentID());
        if (m_supportEvents != 0 && buildingData.m_eventIndex == (ushort) 0)
        {
            if ((m_supportEvents & EventManager.EventType.SecondaryLocation) != 0)
            {
                buildingData.m_eventIndex = Singleton<EventManager>.instance.FindEvent(m_supportEvents, m_supportGroups);
                if (buildingData.m_eventIndex != 0)
                {
                    Singleton<EventManager>.instance.AddEventLocation(buildingData.m_eventIndex, buildingID);
                }
            }
            else
            {
                EventInfo eventInfo = Singleton<EventManager>.instance.FindEventInfo(m_supportEvents, m_supportGroups, ref Singleton<SimulationManager>.instance.m_randomizer);
                if (eventInfo != null)
                {
                    ushort events;
                    Singleton<EventManager>.instance.CreateEvent(out events, buildingID, eventInfo);
                }
            }
        }
    }

    /// <summary>
    /// After a move, the building re-queues a road check, resyncs the TurnedOff problem with its
    /// rate and tells a hosted event's AI that the building moved.
    /// </summary>
    public override void EndRelocating(ushort buildingID, ref Building data)
    {
        base.EndRelocating(buildingID, ref data);
        if (RequireRoadAccess())
        {
            Singleton<BuildingManager>.instance.RoadCheckNeeded(buildingID);
        }
        // The old problem set is kept so UpdateNotifications is called only when the TurnedOff
        // change actually altered it.
        var problems = data.m_problems;
        if ((int)data.m_productionRate != 0)
        {
            data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.TurnedOff);
        }
        else
        {
            data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.TurnedOff);
        }
        if (data.m_problems != problems)
        {
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
        }
        if (data.m_eventIndex != 0 && (m_supportEvents & EventManager.EventType.SecondaryLocation) == 0)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)data.m_eventIndex].Info;
            if (info != null)
            {
                info.m_eventAI.BuildingRelocated(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int)data.m_eventIndex]);
            }
        }
    }

    /// <summary>
    /// Per-step bookkeeping that runs whether or not the building is Active: district tallies, a
    /// periodic city-value contribution, and syncing of the EventActive flag.
    /// </summary>
    public override void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        base.SimulationStep(buildingID, ref buildingData, ref frameData);
        // Only completed buildings count toward the district's building count, footprint area and
        // collapsed or burned tallies.
        if ((buildingData.m_flags & Building.Flags.Completed) != Building.Flags.None)
        {
            var districtManager = Singleton<DistrictManager>.instance;
            byte district = districtManager.GetDistrict(buildingData.m_position);
            var districts = districtManager.m_districts;
            districts.m_buffer[(int)district].m_playerData.m_tempBuildingCount += 1;
            // Area is counted in cells as Width × Length.
            districts.m_buffer[(int)district].m_playerData.m_tempBuildingArea += (uint)(buildingData.Width * buildingData.Length);
            // A collapsed building goes into exactly one bucket: burned when fire damage is 255,
            // otherwise collapsed.
            if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None &&
                frameData.m_fireDamage == 255)
            {
                districts.m_buffer[(int)district].m_playerData.m_tempBurnedCount += (uint) 1;
            }
            else
            {
                if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None &&
                    frameData.m_fireDamage != 255)
                {
                    districts.m_buffer[(int)district].m_playerData.m_tempCollapsedCount += (uint) 1;
                }
            }
        }
        // Bits 8–11 of the frame index cycle through 16 phases of 256 frames each, and each
        // building is matched to the phase given by the low 4 bits of its id. For example,
        // building 35 (35 & 15 = 3) matches frames 0x0300–0x03FF of every 4096.
        if ((Singleton<SimulationManager>.instance.m_currentFrameIndex >> 8 & 15u) == (uint)(buildingID & 15))
        {
            int num = GetConstructionCost();
            if (num != 0)
            {
                StatisticBase statisticBase = Singleton<StatisticsManager>.instance.Acquire<StatisticInt64>(StatisticType.CityValue);
                if (statisticBase != null)
                {
                    statisticBase.Add(num);
                }
            }
        }
        // An inactive building loses EventActive (the mask leaves that flag out) and is emptied of
        // its citizen units.
        if ((buildingData.m_flags & Building.Flags.Active) == Building.Flags.None)
        {
            buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
            EmptyBuilding(buildingID, ref buildingData, CitizenUnit.Flags.Created, false);
        }
        else
        {
            // EventActive mirrors the linked event's Active flag. When the event is not active,
            // the mask below clears EventActive.
            if (buildingData.m_eventIndex != 0)
            {
                if ((Singleton<EventManager>.instance.m_events.m_buffer[(int)buildingData.m_eventIndex].m_flags &
                     EventData.Flags.Active) != EventData.Flags.None)
                {
                    buildingData.m_flags |= Building.Flags.EventActive;
                }
                else
                {
                    buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
                }
            }
        }
    }

    /// <summary>
    /// A linked event's budget overrides the service class budget. The event's Info is used without
    /// a null check.
    /// </summary>
    public int GetBudget(ushort buildingID, ref Building buildingData)
    {
        ushort eventIndex = buildingData.m_eventIndex;
        if (eventIndex != 0)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)eventIndex].Info;
            return info.m_eventAI.GetBudget(eventIndex, ref eventManager.m_events.m_buffer[(int)eventIndex]);
        }
        return Singleton<EconomyManager>.instance.GetBudget(m_info.m_class);
    }

    /// <summary>
    /// Same event override as GetBudget. Otherwise the day and night budgets are averaged, weighted
    /// by the relative lengths of day and night; with equal lengths, a day budget of 100 and a
    /// night budget of 50 would give 75.
    /// </summary>
    public int GetAverageBudget(ushort buildingID, ref Building buildingData)
    {
        ushort eventIndex = buildingData.m_eventIndex;
        if (eventIndex != 0)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)eventIndex].Info;
            return info.m_eventAI.GetBudget(eventIndex, ref eventManager.m_events.m_buffer[(int)eventIndex]);
        }
        int num = Singleton<EconomyManager>.instance.GetBudget(m_info.m_class, false) * SimulationManager.RELATIVE_DAY_LENGTH;
        int num2 = Singleton<EconomyManager>.instance.GetBudget(m_info.m_class, true) * SimulationManager.RELATIVE_NIGHT_LENGTH;
        return (num + num2) / (SimulationManager.RELATIVE_DAY_LENGTH + SimulationManager.RELATIVE_NIGHT_LENGTH);
    }

    /// <summary>
    /// Both divisions truncate. For example, rate 100, budget 80 and cost 60 give 100×80/100 = 80,
    /// then 80×60/100 = 48.
    /// </summary>
    protected virtual int GetMaintenanceCost(int productionRate, int serviceBudget, int maintenanceCost)
    {
        return productionRate * serviceBudget / 100 * maintenanceCost / 100;
    }

    /// <summary>
    /// Computes the same maintenance figure as SimulationStepActive, but from the raw production
    /// rate without the evacuation-to-zero rule.
    /// </summary>
    public int GetFinalMaintenanceCost(ushort buildingID, ref Building buildingData)
    {
        int num = GetMaintenanceCost() / 100;
        int num2 = GetBudget(buildingID, ref buildingData);
        int productionRate = (int)buildingData.m_productionRate;
        num = GetMaintenanceCost(productionRate, num2, num);
        num = AdjustMaintenanceCost(buildingID, ref buildingData, num);
        return num;
    }

    /// <summary>
    /// Main pipeline for a running building. It pays maintenance, reduces the rate when payment
    /// falls short, works out each consumption and policy effect, lets HandleCommonConsumption cut
    /// the rate further, hands off to ProduceGoods, then updates crime, fire hazard, district data
    /// and fire handling.
    /// </summary>
    protected override void SimulationStepActive(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        // num becomes the rate passed to ProduceGoods (curved by the average budget). num2 is the
        // final rate (curved by the current budget, zero when evacuating) that drives consumption
        // and payment.
        int num = (int)buildingData.m_productionRate;
        int num2 = num;
        if ((buildingData.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            num2 = 0;
        }
        int num3 = GetBudget(buildingID, ref buildingData);
        int budget = GetAverageBudget(buildingID, ref buildingData);
        // Maintenance is fixed here from num2 before fire or payment adjustments, so a burning
        // building still owes its maintenance for this step.
        int num4 = GetMaintenanceCost() / 100;
        num4 = GetMaintenanceCost(num2, num3, num4);
        num4 = AdjustMaintenanceCost(buildingID, ref buildingData, num4);
        num = GetProductionRate(num, budget);
        num2 = GetProductionRate(num2, num3);
        var districtManager = Singleton<DistrictManager>.instance;
        byte district = districtManager.GetDistrict(buildingData.m_position);
        var districts = districtManager.m_districts;
        var activePoliciesServices = districts.m_buffer[(int)district].m_servicePolicies;
        if ((int)buildingData.m_productionRate != 0)
        {
            buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.TurnedOff);
        }
        else
        {
            buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.TurnedOff);
        }
        // A burning building consumes and produces nothing this step.
        if ((int)buildingData.m_fireIntensity != 0)
        {
            num2 = 0;
        }
        // Buildings flagged Original never pay maintenance. For the others, if the treasury
        // returns only part of the cost, the rate is cut in proportion. For example, paying 30 of
        // 60 halves num2.
        if ((buildingData.m_flags & Building.Flags.Original) == Building.Flags.None && num4 != 0)
        {
            int num5 = Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Maintenance, num4, m_info.m_class);
            if (num5 < num4)
            {
                num2 = num2 * num5 / num4;
            }
        }
        // num6..num9 are electricity, water, sewage and garbage at the final rate; num10 is
        // heating, derived from electricity below.
        int num6 = num2 * m_electricityConsumption / 100;
        int num7 = num2 * m_waterConsumption / 100;
        int num8 = num2 * m_sewageAccumulation / 100;
        int num9 = num2 * m_garbageAccumulation / 100;
        int num10 = 0;
        // Heating is added only when electricity is used and the ExtraInsulation policy is loaded.
        // It is about 3/16 of electricity with insulation and about 1/4 without, at least 1. For
        // example, num6 = 40 gives (120+8)>>4 = 8 with insulation and 42>>2 = 10 without.
        if (num6 != 0 && districtManager.IsPolicyLoaded(DistrictPolicies.Policies.ExtraInsulation))
        {
            if ((activePoliciesServices & DistrictPolicies.Services.ExtraInsulation) != DistrictPolicies.Services.None)
            {
                num10 = Mathf.Max(1, (num6 * 3 + 8 >> 4));
            }
            else
            {
                num10 = Mathf.Max(1, (num6 + 2 >> 2));
            }
        }
        if (num9 != 0)
        {
            // Recycling cuts garbage to 85 %, keeping at least 1.
            if ((activePoliciesServices & DistrictPolicies.Services.Recycling) != DistrictPolicies.Services.None)
            {
                num9 = Mathf.Max(1, num9 * 85 / 100);
            }
            // Campus buildings in an area with a toga party make 20 % more garbage, rounded up.
            // For example, 10 becomes (1200+99)/100 = 12.
            CampusBuildingAI campusAI = buildingData.Info.m_buildingAI as CampusBuildingAI;
            if (campusAI != null)
            {
                byte area = campusAI.GetArea(buildingID, ref buildingData);
                if (area != 0 && (Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)area].m_flags & DistrictPark.Flags.TogaParty) != DistrictPark.Flags.None)
                {
                    num9 = (num9 * 120 + 99) / 100;
                }
            }
        }
        // The base HandleWorkAndVisitPlaces leaves every count at zero, so without an override
        // num11 below comes out as a random value under 100 divided by 100, which is 0.
        Citizen.BehaviourData behaviourData = default(Citizen.BehaviourData);
        int aliveWorkerCount = 0;
        int totalWorkerCount = 0;
        int workPlaceCount = 0;
        int aliveVisitorCount = 0;
        int totalVisitorCount = 0;
        int visitPlaceCount = 0;
        HandleWorkAndVisitPlaces(buildingID, ref buildingData, ref behaviourData, ref aliveWorkerCount, ref totalWorkerCount, ref workPlaceCount, ref aliveVisitorCount, ref totalVisitorCount, ref visitPlaceCount);
        // Scales the final rate by alive workers plus one fifth of alive visitors; the random 0–99
        // makes the division by 100 round up by chance. For example, rate 100 with 20 workers and
        // 50 visitors gives 3000 + r, then 30.
        int num11 = num2 * (aliveWorkerCount + aliveVisitorCount / 5) + Singleton<SimulationManager>.instance.m_randomizer.Int32(100u);
        num11 /= 100;
        bool active = (buildingData.m_flags & Building.Flags.Active) != Building.Flags.None;
        if ((int)num2 != 0)
        {
            // Weights workplaces by 50 and visit places by 5 for HandleCommonConsumption.
            int num12 = workPlaceCount * 50 + visitPlaceCount * 5;
            // HandleCommonConsumption may reduce the ref amounts and returns a percentage of
            // supply met, which is then applied to num2.
            int num13 = HandleCommonConsumption(buildingID, ref buildingData, ref frameData, ref num6, ref num10, ref num7, ref num8, ref num9, ref num11, num12, activePoliciesServices);
            // Rounds up, so any non-zero percentage keeps a rate of at least 1 when num2 was at
            // least 1.
            num2 = num2 * num13 + 99;
            num2 /= 100;
            if ((int)num2 != 0)
            {
                // Below 100 % supply the building is marked RateReduced; at full supply the mask
                // below clears RateReduced.
                if (num13 < 100)
                {
                    buildingData.m_flags |= Building.Flags.RateReduced;
                }
                else
                {
                    buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
                }
                ProduceGoods(buildingID, ref buildingData, ref frameData, num, (int)num2, ref behaviourData, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
            }
            else
            {
                // The rate fell to zero after the consumption check, so RateReduced is cleared and
                // ProduceGoods gets 0, which clears Active in the base version.
                buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
                ProduceGoods(buildingID, ref buildingData, ref frameData, num, (int)num2, ref behaviourData, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
            }
            if (aliveWorkerCount != 0)
            {
                // Alive workers add density around the building. For example, a 4×4 building
                // spreads it over a radius of (4+4)×2.5 = 20.
                float radius = (float)(buildingData.Width + buildingData.Length) * 2.5f;
                Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Density, aliveWorkerCount, buildingData.m_position, radius);
            }
        }
        else
        {
            // With no final rate, nothing is consumed, utility and pollution problems are cleared,
            // and a flooded building may collapse before ProduceGoods runs with rate 0.
            num6 = 0;
            num10 = 0;
            num7 = 0;
            num8 = 0;
            num9 = 0;
            num11 = 0;
            buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.DirtyWater | Notification.Problem1.Pollution | Notification.Problem1.Sewage | Notification.Problem1.Death | Notification.Problem1.Noise | Notification.Problem1.Flood | Notification.Problem1.Heating);
            buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
            CollapseIfFlooded(buildingID, ref buildingData, ref frameData);
            ProduceGoods(buildingID, ref buildingData, ref frameData, num, (int)num2, ref behaviourData, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
        }
        // When this step turned a hosting building from Active to inactive, the event AI is told,
        // using the Active state captured before ProduceGoods.
        if (buildingData.m_eventIndex != 0 && (m_supportEvents & EventManager.EventType.SecondaryLocation) == 0 && (buildingData.m_flags & Building.Flags.Active) == Building.Flags.None && active)
        {
            var eventManager = Singleton<EventManager>.instance;
            EventInfo info = eventManager.m_events.m_buffer[(int)buildingData.m_eventIndex].Info;
            if (info != null)
            {
                info.m_eventAI.BuildingDeactivated(buildingData.m_eventIndex, ref eventManager.m_events.m_buffer[(int)buildingData.m_eventIndex]);
            }
        }
        // m_citizenCount is a byte, so the head count is capped at 255 and the crime figure is
        // scaled down in the same ratio. For example, 510 people with crime 100 give
        // (25500+255)/510 = 50.
        int num14 = aliveWorkerCount + aliveVisitorCount;
        int num15 = behaviourData.m_crimeAccumulation / 10;
        if (num14 > 255)
        {
            num15 = (num15 * 255 + (num14 >> 1)) / num14;
            num14 = 255;
        }
        buildingData.m_citizenCount = (byte)num14;
        // The RecreationalUse policy cuts crime to about three quarters, rounded up:
        // (num15×3+3)>>2.
        if ((activePoliciesServices & DistrictPolicies.Services.RecreationalUse) != DistrictPolicies.Services.None)
        {
            num15 = num15 * 3 + 3 >> 2;
        }
        HandleCrime(buildingID, ref buildingData, num15, (int)buildingData.m_citizenCount);
        int num16 = (int)buildingData.m_crimeBuffer;
        // Crime buffer per counted person, rounded to nearest, or zero when nobody is counted.
        if (buildingData.m_citizenCount != 0)
        {
            num16 = (num16 + (int)(buildingData.m_citizenCount >> 1)) / (int)buildingData.m_citizenCount;
        }
        else
        {
            num16 = 0;
        }
        // Less educated people weigh more: 50, 25 and 15 points for the three lower education
        // levels and none for the highest. The average is offset by 50 and multiplied by
        // m_fireHazard. For example, 10 people all at level 0 give 500/10+50 = 100.
        if (aliveWorkerCount != 0 || aliveVisitorCount != 0)
        {
            int num17 = behaviourData.m_educated0Count * 50 + behaviourData.m_educated1Count * 25 + behaviourData.m_educated2Count * 15;
            num17 = num17 / (aliveWorkerCount + aliveVisitorCount) + 50;
            num17 *= m_fireHazard;
            buildingData.m_fireHazard = (byte)num17;
        }
        else
        {
            buildingData.m_fireHazard = 0;
        }
        // Garbage buffer is reported as buffer/50 capped at 100, and water pollution as a 0–100
        // share of 255. Empty places are work or visit places minus all assigned people, floored
        // at 0.
        districts.m_buffer[(int)district].AddPlayerData(ref behaviourData, num16, workPlaceCount, aliveWorkerCount, Mathf.Max(0, workPlaceCount - totalWorkerCount), visitPlaceCount, aliveVisitorCount, Mathf.Max(0, visitPlaceCount - totalVisitorCount), num6, num10, num7, num8, num9, num4, Mathf.Min(100, (int)buildingData.m_garbageBuffer / 50), (int)buildingData.m_waterPollution * 100 / 255);
        base.SimulationStepActive(buildingID, ref buildingData, ref frameData);
        // Fire handling runs after the base step so it sees the updated fire hazard and flags.
        HandleFire(buildingID, ref buildingData, ref frameData, activePoliciesServices);
        // Shows the "building on fire" guide hint while the fire burns, if guide properties are
        // loaded.
        if ((int)buildingData.m_fireIntensity != 0)
        {
            GuideController properties = Singleton<GuideManager>.instance.m_properties;
            if (properties != null)
            {
                Singleton<BuildingManager>.instance.m_buildingOnFire.Activate(properties.m_buildingOnFire, buildingID);
            }
        }
    }

    /// <summary>
    /// An inactive building reports hazard 0. Fire size is fixed at 255, and the return value only
    /// says whether the prefab has any fire hazard at all.
    /// </summary>
    public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
    {
        fireHazard = (((buildingData.m_flags & Building.Flags.Active) == Building.Flags.None) ? 0 : buildingData.m_fireHazard);
        fireSize = 255;
        fireTolerance = m_fireTolerance;
        return m_fireHazard != 0;
    }

    /// <summary>
    /// Subclasses fill in the citizen behaviour data and the worker and visitor counts; the base
    /// leaves them untouched.
    /// </summary>
    protected virtual void HandleWorkAndVisitPlaces(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveWorkerCount, ref int totalWorkerCount, ref int workPlaceCount, ref int aliveVisitorCount, ref int totalVisitorCount, ref int visitPlaceCount)
    {
    }

    /// <summary>
    /// Base production only sets or clears Active from the final rate. While active, it keeps
    /// events checked when the building supports or already has one.
    /// </summary>
    protected virtual void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
    {
        if (finalProductionRate != 0)
        {
            buildingData.m_flags |= Building.Flags.Active;
            if (m_supportEvents != 0 || buildingData.m_eventIndex != 0)
            {
                CheckEvents(buildingID, ref buildingData);
            }
        }
        else
        {
            // The mask leaves out Active, so a zero final rate clears it.
            buildingData.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical;
        }
    }

    /// <summary>
    /// Prefabs with any mesh needing the water map are drawn individually rather than in group
    /// meshes.
    /// </summary>
    public override bool CanUseGroupMesh(ushort buildingID, ref Building buildingData)
    {
        return !m_info.m_anyMeshRequireWaterMap && base.CanUseGroupMesh(buildingID, ref buildingData);
    }

    /// <summary>
    /// Keeps the building's event link up to date. Secondary locations re-validate or find an event
    /// to join; hosting buildings walk their own event list, create the next event when none is
    /// still running, and trim old finished ones.
    /// </summary>
    protected void CheckEvents(ushort buildingID, ref Building buildingData)
    {
        var eventManager = Singleton<EventManager>.instance;
        if ((m_supportEvents & EventManager.EventType.SecondaryLocation) != 0)
        {
            // The link is dropped when the event has no building or that building no longer points
            // back to the same event.
            if (buildingData.m_eventIndex != 0)
            {
                ushort building = eventManager.m_events.m_buffer[(int)buildingData.m_eventIndex].m_building;
                if (building == 0 || Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)building].
                        m_eventIndex != buildingData.m_eventIndex)
                {
                    eventManager.RemoveEventLocation(buildingData.m_eventIndex, buildingID);
                    buildingData.m_eventIndex = 0;
                }
            }
            if (buildingData.m_eventIndex == 0)
            {
                buildingData.m_eventIndex = Singleton<EventManager>.instance.FindEvent(m_supportEvents, m_supportGroups);
                if (buildingData.m_eventIndex != 0)
                {
                    eventManager.AddEventLocation(buildingData.m_eventIndex, buildingID);
                }
            }
        }
        else
        {
            ushort eventIndex = 0;
            ushort eventIndex2 = 0;
            ushort eventIndex3 = buildingData.m_eventIndex;
            int num = 0;
            EventInfo info = null;
            uint expireFrame = 0u;
            // The head event's info and expiry seed the choice of the next event in
            // FindNextEventInfo.
            if (eventIndex3 != 0)
            {
                info = eventManager.m_events.m_buffer[(int)eventIndex3].Info;
                expireFrame = eventManager.m_events.m_buffer[(int)eventIndex3].m_expireFrame;
            }
            int num2 = 0;
            while (eventIndex3 != 0)
            {
                // eventIndex ends as the last unfinished event in the list. eventIndex2 is the
                // finished or cancelled event with the earliest start frame, which is the one to
                // release when trimming. num counts all events.
                if ((eventManager.m_events.m_buffer[(int)eventIndex3].m_flags & (EventData.Flags.Completed | EventData.Flags.Cancelled)) == EventData.Flags.None)
                {
                    eventIndex = eventIndex3;
                }
                else if (eventIndex2 == 0 || eventManager.m_events.m_buffer[(int)eventIndex2].m_startFrame > eventManager.m_events.m_buffer[(int)eventIndex3].m_startFrame)
                {
                    eventIndex2 = eventIndex3;
                }
                num++;
                eventIndex3 = eventManager.m_events.m_buffer[(int)eventIndex3].m_nextBuildingEvent;
                // More than 256 steps means the linked list loops or is corrupt; the walk is cut
                // short and logged.
                if (++num2 > 256)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
            if (eventIndex == 0)
            {
                EventInfo eventInfo;
                uint num3;
                // A new event is created only when no unfinished event remains and a next event
                // type is found.
                if (FindNextEventInfo(buildingID, info, expireFrame, out eventInfo, out num3) && eventManager.CreateEvent(out eventIndex3, buildingID, eventInfo))
                {
                    // With 7 or more events already listed, the oldest finished one is released,
                    // so creating a new event keeps the list at 7.
                    if (num >= 7 && eventIndex2 != 0)
                    {
                        eventManager.ReleaseEvent(eventIndex2);
                    }
                    // When no finished event existed, the renderer is refreshed, since this is the
                    // building's first event state change to show.
                    if (eventIndex2 == 0)
                    {
                        Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
                    }
                }
            }
            else
            {
                // With an unfinished event running, trimming starts only above 7 entries.
                if (num > 7 && eventIndex2 != 0)
                {
                    eventManager.ReleaseEvent(eventIndex2);
                }
            }
        }
    }

    /// <summary>
    /// Picks the next event type from a seed built from the building id, the upper bits of the
    /// previous expiry frame and the previous prefab index. The same inputs always give the same
    /// choice.
    /// </summary>
    public override bool FindNextEventInfo(ushort buildingID, EventInfo prevEvent, uint prevExpireFrame, out EventInfo nextEvent, out uint nextStartFrame)
    {
        // Shift binds tighter than XOR, so this is buildingID ^ (prevExpireFrame >> 16). The +1
        // below makes prefab index 0 still change the seed.
        uint num = (uint)buildingID ^ prevExpireFrame >> 16;
        if (prevEvent != null)
        {
            num ^= (uint)(prevEvent.m_prefabDataIndex + 1);
        }
        Randomizer randomizer = new Randomizer(num);
        nextEvent = Singleton<EventManager>.instance.FindEventInfo(m_supportEvents, m_supportGroups, ref randomizer, prevEvent);
        if (nextEvent != null)
        {
            // The start frame is derived from the previous expiry by the event's own AI.
            nextStartFrame = nextEvent.m_eventAI.CalculateStartFrame(prevExpireFrame, false);
            return true;
        }
        nextStartFrame = 0u;
        return false;
    }

    public override bool ClearOccupiedZoning()
    {
        return true;
    }

    /// <summary>
    /// Acts only on a real change. A collapsed building just stores the rate. Otherwise, going up
    /// from 0 activates the building, dropping to 0 deactivates it and notifies events, and then
    /// the TurnedOff problem, renderer, changed flags and service coverage are all refreshed.
    /// </summary>
    public override void SetProductionRate(ushort buildingID, ref Building data, byte rate)
    {
        if (data.m_productionRate != rate)
        {
            if ((data.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
            {
                data.m_productionRate = rate;
                return;
            }
            Building.Flags flags = data.m_flags;
            if (data.m_productionRate == 0)
            {
                ManualActivation(buildingID, ref data);
            }
            else if (rate == 0)
            {
                ManualDeactivation(buildingID, ref data);
                BuildingDeactivated(buildingID, ref data);
            }
            data.m_productionRate = rate;
            var problems = data.m_problems;
            if ((int)data.m_productionRate != 0)
            {
                data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.TurnedOff);
            }
            else
            {
                data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.TurnedOff);
            }
            if (data.m_problems != problems)
            {
                Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
            }
            base.SetProductionRate(buildingID, ref data, rate);
            Building.Flags flags2 = data.m_flags;
            Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, false);
            // XOR of old and new flags passes just the bits that changed.
            if (flags2 != flags)
            {
                Singleton<BuildingManager>.instance.UpdateFlags(buildingID, flags2 ^ flags);
            }
            // Coverage is recomputed for the whole service, sub-service and level, since this
            // building's output changed.
            Singleton<CoverageManager>.instance.CoverageUpdated(m_info.m_class.m_service, m_info.m_class.m_subService, m_info.m_class.m_level);
        }
    }

    /// <summary>
    /// Evacuation changes how the building looks and whether it serves, so the renderer and
    /// coverage are refreshed after the base update.
    /// </summary>
    protected override void SetEvacuating(ushort buildingID, ref Building data, bool evacuating)
    {
        base.SetEvacuating(buildingID, ref data, evacuating);
        Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, false);
        Singleton<CoverageManager>.instance.CoverageUpdated(m_info.m_class.m_service, m_info.m_class.m_subService, m_info.m_class.m_level);
    }

    /// <summary>
    /// Adds placement errors on top of the base checks: a second copy of a once-only building, and
    /// a road that the vehicle-access check rejects.
    /// </summary>
    public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
        ToolBase.ToolErrors toolErrors = base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
        // Only applies to new placement; relocating an existing once-only building is allowed.
        if (relocateID == 0 && CanBeBuiltOnlyOnce() && HasBeenBuilt())
        {
            toolErrors |= ToolBase.ToolErrors.AlreadyExists;
        }
        if (RequireRoadAccess())
        {
            Vector3 sidewalkPosition;
            // Corner zoning moves the sidewalk probe sideways by cellWidth×4, left or right;
            // otherwise the probe is centred on the front.
            if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
            {
                sidewalkPosition = Building.CalculateSidewalkPosition(position, angle, m_info.m_cellLength, m_info.m_cellWidth * 4f, 4f);
            }
            else
            {
                if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
                {
                    sidewalkPosition = Building.CalculateSidewalkPosition(position, angle, m_info.m_cellLength, m_info.m_cellWidth * -4f, 4f);
                }
                else
                {
                    sidewalkPosition = Building.CalculateSidewalkPosition(position, angle, m_info.m_cellLength, 0f, 4f);
                }
            }
            ushort num;
            // A blank Building stands in for the not-yet-built one, so any RoadAccessFailed flag
            // set by FindRoadAccess lands on this temporary copy only.
            var building = new Building();
            if (FindRoadAccess(0, ref building, sidewalkPosition, out num, true, true) && num != 0)
            {
                bool flag;
                bool flag2;
                CheckVehicleAccess(0, ref building, position, num, out flag, out flag2);
                // The first out flag from CheckVehicleAccess marks a road the building cannot be
                // served from; CheckRoadAccess reports the same flag as CannotBeReached.
                if (flag)
                {
                    toolErrors |= ToolBase.ToolErrors.CannotBePlacedOnThisRoad;
                }
            }
        }
        return toolErrors;
    }

    /// <summary>
    /// Re-evaluates road access and rewrites the three road-related problems from scratch, so stale
    /// ones disappear. Collapsed buildings and those not needing road access report no missing
    /// road.
    /// </summary>
    public override void CheckRoadAccess(ushort buildingID, ref Building data)
    {
        // flag: no road found. flag2: not in a pedestrian zone. flag3: cannot be reached.
        bool flag = true;
        bool flag2 = false;
        bool flag3 = false;
        if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && RequireRoadAccess())
        {
            Vector3 sidewalkPosition;
            if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
            {
                sidewalkPosition = data.CalculateSidewalkPosition(data.Width * 4f, 4f);
            }
            else
            {
                if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
                {
                    sidewalkPosition = data.CalculateSidewalkPosition(data.Width * -4f, 4f);
                }
                else
                {
                    sidewalkPosition = data.CalculateSidewalkPosition(0f, 4f);
                }
            }
            ushort segment;
            if (FindRoadAccess(buildingID, ref data, sidewalkPosition, out segment, true, true))
            {
                data.m_accessSegment = segment;
                flag = false;
                if (segment != 0)
                {
                    // When the nearest segment is Untouchable, a second search that skips such
                    // segments is tried, and its result replaces the access segment if one is
                    // found.
                    if ((Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Untouchable) != NetSegment.Flags.None)
                    {
                        ushort num;
                        if (FindRoadAccess(buildingID, ref data, sidewalkPosition, out num, true, false))
                        {
                            segment = num;
                            data.m_accessSegment = segment;
                        }
                    }
                    CheckVehicleAccess(buildingID, ref data, data.m_position, segment, out flag3, out flag2);
                }
            }
        }
        else
        {
            flag = false;
        }
        var problems = data.m_problems;
        // All three road problems are cleared before being re-added, so each check starts from a
        // clean slate.
        data.m_problems = Notification.RemoveProblems(data.m_problems, new Notification.ProblemStruct(Notification.Problem1.RoadNotConnected, Notification.Problem2.NotInPedestrianZone | Notification.Problem2.CannotBeReached));
        if (flag)
        {
            data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.RoadNotConnected);
        }
        if (flag3)
        {
            data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem2.CannotBeReached);
        }
        if (flag2)
        {
            data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem2.NotInPedestrianZone);
        }
        // Service points are checked before comparing problem sets, so their changes are included
        // in the one notification update.
        CheckServicePoints(buildingID, ref data);
        if (data.m_problems != problems)
        {
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
        }
    }

    /// <summary>
    /// Searches the segment grid around the probe point for a ground-level road with pedestrian and
    /// vehicle lanes whose nearest car lane is within 20 units. It returns the first hit, or the
    /// nearest when mostCloser is set. On failure it sets RoadAccessFailed on data, and it does not
    /// clear that flag on success.
    /// </summary>
    protected virtual bool FindRoadAccess(ushort buildingID, ref Building data, Vector3 position, out ushort segmentID, bool mostCloser = false, bool untouchable = true)
    {
        // A 40-unit cube, so the probe reaches 20 units each way.
        var bounds = new Bounds(position, new Vector3(40f, 40f, 40f));
        // The segment grid is 270×270 cells of 64 units with world x or z = 0 at cell 135; one
        // extra cell of margin is added on each side. For example, x = 0 gives min (−84)/64+135 →
        // 133 and max 84/64+135 → 136.
        int num = Mathf.Max((int)((bounds.min.x - 64f) / 64f + 135f), 0);
        int num2 = Mathf.Max((int)((bounds.min.z - 64f) / 64f + 135f), 0);
        int num3 = Mathf.Min((int)((bounds.max.x + 64f) / 64f + 135f), 269);
        int num4 = Mathf.Min((int)((bounds.max.z + 64f) / 64f + 135f), 269);
        segmentID = 0;
        float num5 = float.MaxValue;
        NetManager instance = Singleton<NetManager>.instance;
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                int num6 = 0;
                ushort num7 = instance.m_segmentGrid[i * 270 + j];
                while (num7 != 0)
                {
                    // Caps each cell's linked-list walk to catch a corrupt list.
                    if (num6++ >= 36864)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                    NetInfo info = instance.m_segments.m_buffer[(int)num7].Info;
                    // Only ground-level road segments with RoadBaseAI qualify; tunnels and
                    // elevated roads are skipped.
                    if (info.m_class.m_service == ItemClass.Service.Road && !info.m_netAI.IsUnderground() && !info.m_netAI.IsOverground() && info.m_netAI is RoadBaseAI)
                    {
                        // With untouchable false, Untouchable segments are skipped.
                        // CheckRoadAccess uses this for its second search.
                        if (!untouchable && (instance.m_segments.m_buffer[(int)num7].m_flags & NetSegment.Flags.Untouchable) != NetSegment.Flags.None)
                        {
                            num7 = instance.m_segments.m_buffer[(int)num7].m_nextGridSegment;
                            continue;
                        }
                        if (info.m_hasPedestrianLanes && (info.m_hasForwardVehicleLanes || info.m_hasBackwardVehicleLanes))
                        {
                            ushort startNode = instance.m_segments.m_buffer[num7].m_startNode;
                            ushort endNode = instance.m_segments.m_buffer[num7].m_endNode;
                            Vector3 position2 = instance.m_nodes.m_buffer[startNode].m_position;
                            Vector3 position3 = instance.m_nodes.m_buffer[endNode].m_position;
                            // Each value is how far a node lies outside the search bounds widened
                            // by 64 in x and z. A negative value means the node is inside, and at
                            // least one end node must be.
                            float num8 = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position2.x, bounds.min.z - 64f - position2.z), Mathf.Max(position2.x - bounds.max.x - 64f, position2.z - bounds.max.z - 64f));
                            float num9 = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position3.x, bounds.min.z - 64f - position3.z), Mathf.Max(position3.x - bounds.max.x - 64f, position3.z - bounds.max.z - 64f));
                            if (num8 < 0f || num9 < 0f)
                            {
                                if (instance.m_segments.m_buffer[(int)num7].m_bounds.Intersects(bounds))
                                {
                                    Vector3 vector;
                                    Vector3 vector2;
                                    int num10;
                                    int num11;
                                    float d;
                                    float d2;
                                    if (instance.m_segments.m_buffer[(int)num7].GetClosestLanePosition(position, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car, VehicleInfo.VehicleCategory.RoadTransport, VehicleInfo.VehicleType.None, false, out vector, out num10, out d, out vector2, out num11, out d2))
                                    {
                                        float num12 = Vector3.SqrMagnitude(position - vector);
                                        // 400 is 20 squared, so the lane must lie within 20 units,
                                        // and nearer than the best found so far.
                                        if (num12 < 400f && num12 < num5)
                                        {
                                            segmentID = num7;
                                            // Without mostCloser, the first qualifying segment is
                                            // returned at once, regardless of distance order.
                                            if (mostCloser)
                                            {
                                                num5 = num12;
                                            }
                                            else
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    num7 = instance.m_segments.m_buffer[(int)num7].m_nextGridSegment;
                }
            }
        }
        if (segmentID == 0)
        {
            data.m_flags |= Building.Flags.RoadAccessFailed;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hook for subclasses; the base returns the cost unchanged.
    /// </summary>
    protected virtual int AdjustMaintenanceCost(ushort buildingID, ref Building data, int maintenanceCost)
    {
        return maintenanceCost;
    }

    /// <summary>
    /// Subclasses return a vehicle prefab name; null means no default vehicle.
    /// </summary>
    protected virtual string GetDefaultVehicleName(ushort buildingId)
    {
        return null;
    }

    /// <summary>
    /// Linear search over all vehicle prefabs for an exact name match; −1 when there is no name or
    /// no match.
    /// </summary>
    public int GetDefaultVehicleIndex(ushort buildingId)
    {
        string defaultVehicleName = GetDefaultVehicleName(buildingId);
        if (defaultVehicleName == null)
            return -1;
        int prefabCount = PrefabCollection<VehicleInfo>.PrefabCount();
        for (int index = 0; index < prefabCount; ++index)
        {
            var prefab = PrefabCollection<VehicleInfo>.GetPrefab((uint)index);
            if (prefab != null && PrefabCollection<VehicleInfo>.PrefabName((uint)index) == defaultVehicleName)
                return index;
        }
        return -1;
    }

    /// <summary>
    /// Maps budget to effective output. Below 100 it squares with round-up (50 → 25). From 101 to
    /// 150 it subtracts (100−b)²/100 (120 → 116, 150 → 125). Above 150 it is fixed at 125. The rate
    /// is then scaled and rounded up, so rate 100 at budget 50 gives 25.
    /// </summary>
    public static int GetProductionRate(int productionRate, int budget)
    {
        if (budget < 100)
        {
            budget = (budget * budget + 99) / 100;
        }
        else if (budget > 150)
        {
            budget = 125;
        }
        else if (budget > 100)
        {
            budget -= (100 - budget) * (100 - budget) / 100;
        }
        return (productionRate * budget + 99) / 100;
    }

    /// <summary>
    /// The ×100 scaled cost goes through the economy wrapper, which may change it.
    /// </summary>
    public override int GetConstructionCost()
    {
        int cost = m_constructionCost * 100;
        Singleton<EconomyManager>.instance.m_EconomyWrapper.OnGetConstructionCost(ref cost, m_info.m_class.m_service, m_info.m_class.m_subService, m_info.m_class.m_level);

        return cost;
    }

    /// <summary>
    /// Same ×100 scaling and wrapper hook as construction cost. Callers divide by 100 to get back
    /// to per-unit maintenance.
    /// </summary>
    public override int GetMaintenanceCost()
    {
        int maintenance = m_maintenanceCost * 100;
        Singleton<EconomyManager>.instance.m_EconomyWrapper.OnGetMaintenanceCost(ref maintenance, m_info.m_class.m_service, m_info.m_class.m_subService, m_info.m_class.m_level);
        return maintenance;
    }

    public override int GetWaterConsumption()
    {
        return m_waterConsumption;
    }

    public override int GetElectricityConsumption()
    {
        return m_electricityConsumption;
    }

    /// <summary>
    /// Adds the building's pollution and noise figures to the base tooltip.
    /// </summary>
    public override string GetLocalizedTooltip()
    {
        int resource, resource2;
        GetPollutionAccumulation(out resource, out resource2);
        return TooltipHelper.Append(base.GetLocalizedTooltip(), TooltipHelper.Format(new[]
        {
            LocaleFormatter.Pollution,
            LocaleFormatter.FormatGeneric("AIINFO_POLLUTION", resource),
            LocaleFormatter.NoisePollution,
            LocaleFormatter.FormatGeneric("AIINFO_NOISEPOLLUTION", resource2)
        }));
    }

    /// <summary>
    /// Once-only buildings can be built only while no instance of the same prefab exists.
    /// </summary>
    public override bool CanBeBuilt()
    {
        if (CanBeBuiltOnlyOnce())
        {
            return !HasBeenBuilt();
        }
        return true;
    }

    /// <summary>
    /// By default only wonders are limited to one copy.
    /// </summary>
    public virtual bool CanBeBuiltOnlyOnce()
    {
        return IsWonder();
    }

    public override bool CanBeRelocated(ushort buildingID, ref Building data)
    {
        return true;
    }

    public override MilestoneInfo GetUnlockMilestone()
    {
        CombinedMilestone combinedMilestone = m_info.m_UnlockMilestone as CombinedMilestone;
        if (combinedMilestone != null && combinedMilestone.m_requirePassed != null && combinedMilestone.m_requirePassed.Length == 1 && combinedMilestone.m_requirePassedLimit == 1 && combinedMilestone.m_delayWeeks == 0)
        {
            MilestoneInfo milestoneInfo = combinedMilestone.m_requirePassed[0];
            if (milestoneInfo != null && milestoneInfo.m_openUnlockPanel)
            {
                return milestoneInfo;
            }
        }
        return m_info.m_UnlockMilestone;
    }

    /// <summary>
    /// Buildings that make garbage need road access; the same test gates arrows, road checks and
    /// radio colouring.
    /// </summary>
    public virtual bool RequireRoadAccess()
    {
        return m_garbageAccumulation != 0;
    }

    /// <summary>
    /// Secondary locations never report support, so they are not chosen as event hosts; others need
    /// a match in both the type and group masks.
    /// </summary>
    public override bool SupportEvents(EventManager.EventType types, EventManager.EventGroup groups)
    {
        if ((m_supportEvents & EventManager.EventType.SecondaryLocation) == 0)
        {
            return (m_supportEvents & types) != 0 && (m_supportGroups & groups) != 0;
        }
        return false;
    }

    /// <summary>
    /// Scans the registered buildings of this service for one using the same prefab.
    /// </summary>
    protected virtual bool HasBeenBuilt()
    {
        BuildingManager instance = Singleton<BuildingManager>.instance;
        FastList<ushort> serviceBuildings = instance.GetServiceBuildings(m_info.m_class.m_service);
        for (int i = 0; i < serviceBuildings.m_size; i++)
        {
            ushort num = serviceBuildings.m_buffer[i];
            if (num != 0)
            {
                BuildingInfo info = instance.m_buildings.m_buffer[(int)num].Info;
                if (info == m_info)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Default reports no workplaces; subclasses with workers override it.
    /// </summary>
    public virtual void CountWorkPlaces(out int workPlaceCount0, out int workPlaceCount1, out int workPlaceCount2, out int workPlaceCount3)
    {
        workPlaceCount0 = 0;
        workPlaceCount1 = 0;
        workPlaceCount2 = 0;
        workPlaceCount3 = 0;
    }

    /// <summary>
    /// Returns null when no vehicle has been chosen for this building.
    /// </summary>
    public VehicleInfo GetSelectedVehicle(ushort buildingId)
    {
        int infoIdx;
        if (!Singleton<BuildingManager>.instance.TryGetSelectedServiceBuildingVehicle(buildingId, out infoIdx))
            return null;
        return PrefabCollection<VehicleInfo>.GetPrefab((uint)infoIdx);
    }

    /// <summary>
    /// A choice is offered only when more than one compatible vehicle is loaded.
    /// </summary>
    public virtual bool CanChangeVehicle(ushort buildingId)
    {
        return this.GetCompatibleVehiclesList().m_size > 1;
    }

    /// <summary>
    /// Fills and returns the shared static VehicleSelector list, so each call clears the result of
    /// the previous one. Procedural vehicles are left out, and a vehicle type of None yields an
    /// empty list.
    /// </summary>
    public FastList<VehicleSelector.Item> GetCompatibleVehiclesList()
    {
        VehicleSelector.fastList.Clear();
        var type = this.GetVehicleType();
        if (type != VehicleInfo.VehicleType.None)
        {
            var count = PrefabCollection<VehicleInfo>.LoadedCount();
            for (uint index = 0; index < count; ++index)
            {
                var prefab = PrefabCollection<VehicleInfo>.GetLoaded(index);
                if (prefab != null && prefab.m_placementStyle != ItemClass.Placement.Procedural &&
                    this.CheckVehicleClass(prefab, type))
                {
                    VehicleSelector.fastList.Add(new VehicleSelector.Item
                    {
                        m_prefabIndex = index,
                        m_selectable = true
                    });
                }
            }
        }
        return VehicleSelector.fastList;
    }

    /// <summary>
    /// The current choice is read now, and the change is queued on the simulation thread. Passing
    /// null stores −1, and choosing the same vehicle does nothing.
    /// </summary>
    public void ReplaceVehicles(ushort buildingId, VehicleInfo info)
    {
        var selectedInfo = this.GetSelectedVehicle(buildingId);
        Singleton<SimulationManager>.instance.AddAction(() =>
        {
            if ((info == null && selectedInfo == null) || info == selectedInfo)
                return;
            Singleton<BuildingManager>.instance.AssignSelectedServiceBuildingVehicle(buildingId,
                info == null ? -1 : info.m_prefabDataIndex);
        });
    }

    /// <summary>
    /// A vehicle matches only when its type, service, sub-service and level all equal this
    /// building's.
    /// </summary>
    private bool CheckVehicleClass(VehicleInfo vehicleInfo, VehicleInfo.VehicleType type)
    {
        return type == vehicleInfo.m_vehicleType &&
               this.m_info.m_class.m_service == vehicleInfo.m_class.m_service &&
               this.m_info.m_class.m_subService == vehicleInfo.m_class.m_subService &&
               this.m_info.m_class.m_level == vehicleInfo.m_class.m_level;
    }

    /// <summary>
    /// Default None means no compatible vehicles are listed.
    /// </summary>
    public virtual VehicleInfo.VehicleType GetVehicleType()
    {
        return VehicleInfo.VehicleType.None;
    }
}
