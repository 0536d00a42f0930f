/*
 * Gives a campus museum its simulation behaviour, tying it to the gate building of a campus park
 * instead of the default city paths when it sits in such a campus. Most overrides repeat the same
 * lookup: find the park at the building's position, drop it unless it is a campus of the right
 * type, then take the park's random gate or, failing that, its main gate. When a gate is found,
 * garbage, mail, crime and the dead are moved into that gate building, and road access is judged
 * by pedestrian paths. When no gate is found, each routine falls back to the MonumentAI behaviour.
 * HandleCommonConsumption returns a percentage rate that starts at 100 and is halved or zeroed by
 * utility shortages, full garbage, floods and collapse.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Monument AI whose campus handling is keyed on m_campusType: the building is served through the
/// gate of a campus park of that type.
/// </summary>
public class MuseumAI : MonumentAI
{
    /// <summary>
    /// Campus park type this museum belongs to. It is compared with m_parkType to decide whether
    /// campus handling applies, and GetPark uses it to choose the park whose academic works count.
    /// </summary>
    public DistrictPark.ParkType m_campusType;

    /// <summary>
    /// Adds the academic works count of the park returned by GetPark to the base attractiveness.
    /// When no park matches, the base value is returned unchanged. Example: a base of 10 with 3
    /// works gives 13.
    /// </summary>
    public override int GetAttractivenessAccumulation(ushort buildingID, ref Building data)
    {
        int result = base.GetAttractivenessAccumulation(buildingID, ref data);
        int worksCount;
        byte park;

        if (this.GetAcademicWorks(out worksCount, out park))
        {
            result += worksCount;
        }

        return result;
    }

    /// <summary>
    /// Extends the base placement check. Placement needs either a gate in a suitable campus or road
    /// access from the front sidewalk. Errors accumulate by bitwise OR, so the base errors are
    /// kept.
    /// </summary>
    public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        BuildingManager buildingManager = Singleton<BuildingManager>.instance;
        CitizenManager citizenManager = Singleton<CitizenManager>.instance;
        byte park = districtManager.GetPark(position);

        // A park that is not a campus is treated as no park, so a museum in an ordinary park goes
        // through the road access check.
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsCampus)
        {
            park = 0;
        }

        ushort gateID = 0;
        // The random gate is preferred and the main gate is the fallback; 0 means no gate was
        // found.
        if (park != 0)
        {
            gateID = districtManager.m_parks.m_buffer[(int)park].m_randomGate;

            if (gateID == 0)
            {
                gateID = districtManager.m_parks.m_buffer[(int)park].m_mainGate;
            }
        }

        // A museum may sit in a campus of its own type or in a generic campus; any other park type
        // counts as the wrong campus.
        bool wrongCampus = districtManager.m_parks.m_buffer[(int)park].m_parkType != m_campusType && districtManager.m_parks.m_buffer[(int)park].m_parkType != DistrictPark.ParkType.GenericCampus;

        // Road access is only probed when the campus cannot serve the building; a suitable campus
        // with a gate needs no road.
        if (gateID == 0 || wrongCampus)
        {
            Building building = new Building();
            // The probe point is the sidewalk spot 4 units in front of the lot. It is computed
            // from the proposed position and angle, because the building does not exist yet.
            Vector3 endPos = Building.CalculateSidewalkPosition(position, angle, this.m_info.m_cellLength, 0f, 4f);

            // FindRoadAccess is called with building ID 0 and a freshly constructed Building
            // value; only its success flag is used.
            if (!this.FindRoadAccess(0, ref building, endPos, out _))
            {
                // Choice of error: a wrong campus or no campus asks for a campus or a road, while
                // a campus of the right type that lacks a gate asks for its administration
                // building.
                if (park != 0)
                {
                    if (wrongCampus)
                    {
                        toolErrors |= ToolBase.ToolErrors.CampusOrRoadRequired;
                    }
                    else
                    {
                        toolErrors |= ToolBase.ToolErrors.AdministrationBuildingRequired;
                    }
                }
                else
                {
                    toolErrors |= ToolBase.ToolErrors.CampusOrRoadRequired;
                }
            }
        }

        return toolErrors;
    }

    /// <summary>
    /// Reports the academic works count of the park found by GetPark. It returns false, with
    /// worksCount 0, when GetPark yields 0.
    /// </summary>
    public bool GetAcademicWorks(out int worksCount, out byte park)
    {
        park = this.GetPark();
        worksCount = 0;

        if (park != 0)
        {
            worksCount = Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_academicWorksData.m_worksCount;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Scans the whole park buffer from index 0 and returns the first index whose park type equals
    /// m_campusType, or 0 if none matches. The park is chosen by type alone, not by the building's
    /// position. The index is narrowed to a byte.
    /// </summary>
    public byte GetPark()
    {
        byte parkIndex = 0;
        DistrictManager districtManager = Singleton<DistrictManager>.instance;

        for (ushort i = 0; i < districtManager.m_parks.m_buffer.Length; i++)
        {
            if (districtManager.m_parks.m_buffer[(int)i].m_parkType == this.m_campusType)
            {
                parkIndex = (byte)i;
                break;
            }
        }

        return parkIndex;
    }

    /// <summary>
    /// Runs the building's utility and service step against its campus gate and returns a rate
    /// percentage. The rate starts at 100. Each shortage halves it once its problem timer reaches 3
    /// consecutive calls and sets it to 0 at 65; a full garbage buffer, a flood or a collapse also
    /// lowers it. Without a campus gate of exactly this type, the base implementation runs instead.
    /// </summary>
    protected override int HandleCommonConsumption(ushort buildingID, ref Building data, ref Building.Frame frameData, ref int electricityConsumption, ref int heatingConsumption, ref int waterConsumption, ref int sewageAccumulation, ref int garbageAccumulation, ref int mailAccumulation, int maxMail, DistrictPolicies.Services policies)
    {
        int result = 100;
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        BuildingManager buildingManager = Singleton<BuildingManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        // The campus only counts when it is a campus of exactly this museum's type. Generic
        // campuses are not accepted here, unlike in CheckBuildPosition.
        bool campus = park != 0 ? (Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsCampus && this.m_campusType == Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_parkType) : false;

        if (!campus)
        {
            park = 0;
        }

        ushort gateID = 0;
        if (park != 0)
        {
            gateID = districtManager.m_parks.m_buffer[(int)park].m_randomGate;

            if (gateID == 0)
            {
                gateID = districtManager.m_parks.m_buffer[(int)park].m_mainGate;
            }
        }

        if (gateID == 0)
        {
            return base.HandleCommonConsumption(buildingID, ref data, ref frameData, ref electricityConsumption, ref heatingConsumption, ref waterConsumption, ref sewageAccumulation, ref garbageAccumulation, ref mailAccumulation, maxMail, policies);
        }

        // Starts from the stored problems with every utility and flood problem cleared; each is
        // added back below only if it is found again in this call.
        Notification.ProblemStruct problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Sewage | Notification.Problem1.Flood | Notification.Problem1.Heating);
        // Remembers whether an electricity problem was already active, so building colors are
        // refreshed only when that state flips.
        bool hadElectricityProblem = data.m_electricityProblemTimer > 0;
        bool electricityProblem = false;
        bool heatingProblem = false;
        int electricityUsage = 0;
        int heatingUsage = 0;
        int waterUsage = 0;
        int sewageUsage = 0;

        // Electricity and heating are only handled when the building draws electricity; otherwise
        // heating consumption is forced to 0.
        if (electricityConsumption != 0)
        {
            // Heating demand grows with how far the local temperature is below 20 degrees, 8
            // percent per degree, and is capped at 400 percent. Example: at 5 degrees the factor
            // is (20 - 5) * 8 = 120, so a base heating of 50 becomes (50 * 120 + 0..99) / 100 = 60
            // or 61. At 20 degrees or warmer it becomes 0.
            int heatingFactor = Mathf.RoundToInt((20f - Singleton<WeatherManager>.instance.SampleTemperature(data.m_position, false)) * 8f);
            heatingFactor = Mathf.Clamp(heatingFactor, 0, 400);
            int baseHeating = heatingConsumption;
            // Adding a random 0..99 before dividing by 100 rounds up by chance in proportion to
            // the remainder, instead of always truncating.
            heatingConsumption = (baseHeating * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32(100U)) / 100;

            // Power saving trims electricity to 90 percent, never below 1, and charges a policy
            // cost of 32 on each call. Example: 25 becomes 22.
            if ((policies & DistrictPolicies.Services.PowerSaving) != DistrictPolicies.Services.None)
            {
                electricityConsumption = Mathf.Max(1, electricityConsumption * 90 / 100);
                Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
            }
            // 난방
            bool heatingConnected = false;
            // The heating buffer is filled towards twice the consumption. bufferSpace is the room
            // left to that target and is zero or negative when the buffer is already at or over
            // it.
            int bufferSpace = heatingConsumption * 2 - (int)data.m_heatingBuffer;

            // The OnlyElectricity policy skips the heating network, so the shortfall below is
            // covered from electricity.
            if (bufferSpace > 0 && (policies & DistrictPolicies.Services.OnlyElectricity) == DistrictPolicies.Services.None)
            {
                int fetchedHeating = Singleton<WaterManager>.instance.TryFetchHeating(data.m_position, heatingConsumption, bufferSpace, out heatingConnected);
                data.m_heatingBuffer += (ushort)fetchedHeating;
            }

            if ((int)data.m_heatingBuffer < heatingConsumption)
            {
                // With the NoElectricity policy there is no electric backup, so the heating
                // shortfall becomes a heating problem with the same 3 and 65 thresholds as the
                // other utilities.
                if ((policies & DistrictPolicies.Services.NoElectricity) != DistrictPolicies.Services.None)
                {
                    heatingProblem = true;
                    // Problem timers are bytes, so increments are clamped at 255 to stop them
                    // wrapping to 0.
                    data.m_heatingProblemTimer = (byte)Mathf.Min(255, (int)(data.m_heatingProblemTimer + 1));

                    if (data.m_heatingProblemTimer >= 65)
                    {
                        result = 0;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Heating | Notification.Problem1.MajorProblem);
                    }
                    else if (data.m_heatingProblemTimer >= 3)
                    {
                        result /= 2;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Heating);
                    }
                }
                else
                {
                    // Otherwise the missing heat is drawn as extra electricity. The factor is
                    // raised by 50 and scaled by the share of heat missing, rounded up. Example:
                    // factor 120, consumption 60 and buffer 30 give (170 * 30 + 59) / 60 = 85,
                    // which adds (50 * 85 + 0..99) / 100 = 42 or 43 electricity for a base heating
                    // of 50.
                    heatingFactor = ((heatingFactor + 50) * (heatingConsumption - (int)data.m_heatingBuffer) + heatingConsumption - 1) / heatingConsumption;
                    electricityConsumption += (baseHeating * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32(100U)) / 100;
                    // A building that is connected to heating but still short is flagged. It still
                    // gets electric backup, and its rate is not reduced.
                    if (heatingConnected)
                    {
                        heatingProblem = true;
                        data.m_heatingProblemTimer = (byte)Mathf.Min(255, (int)(data.m_heatingProblemTimer + 1));
                        if (data.m_heatingProblemTimer >= 3)
                        {
                            problems = Notification.AddProblems(problems, Notification.Problem1.Heating);
                        }
                    }
                }
                // On a shortfall the whole buffer is consumed and recorded as usage; otherwise
                // exactly the consumption is taken.
                heatingUsage = (int)data.m_heatingBuffer;
                data.m_heatingBuffer = 0;
            }
            else
            {
                heatingUsage = heatingConsumption;
                data.m_heatingBuffer -= (ushort)heatingConsumption;
            }
            // 전기 (본체)
            int stockpileAmount;
            int stockpileRate;
            // When the building can stockpile, the fill target is the stockpile amount plus twice
            // the consumption. The request adds up to stockpileRate towards refilling the
            // stockpile.
            if (this.CanStockpileElectricity(buildingID, ref data, out stockpileAmount, out stockpileRate))
            {
                bufferSpace = stockpileAmount + electricityConsumption * 2 - (int)data.m_electricityBuffer;

                if (bufferSpace > 0)
                {
                    int electricityRequest = electricityConsumption;

                    if ((int)data.m_electricityBuffer < stockpileAmount)
                    {
                        electricityRequest += Mathf.Min(stockpileRate, stockpileAmount - (int)data.m_electricityBuffer);
                    }

                    int fetchedElectricity = Singleton<ElectricityManager>.instance.TryFetchElectricity(data.m_position, electricityRequest, bufferSpace);
                    data.m_electricityBuffer += (ushort)fetchedElectricity;

                    // Receiving less than both the room and the request counts as a supply
                    // failure. The timer is lifted to at least 64, so if the buffer is also below
                    // consumption just after, the increment there reaches the major threshold of
                    // 65 in the same call.
                    if (fetchedElectricity < bufferSpace && fetchedElectricity < electricityRequest)
                    {
                        electricityProblem = true;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Electricity);

                        if (data.m_electricityProblemTimer < 64)
                        {
                            data.m_electricityProblemTimer = 64;
                        }
                    }
                }
            }
            else
            {
                // Without stockpiling, the target is just twice the consumption. A short fetch
                // raises no problem here; the shortfall check that follows still catches it.
                bufferSpace = electricityConsumption * 2 - (int)data.m_electricityBuffer;

                if (bufferSpace > 0)
                {
                    int fetchedElectricity2 = Singleton<ElectricityManager>.instance.TryFetchElectricity(data.m_position, electricityConsumption, bufferSpace);
                    data.m_electricityBuffer += (ushort)fetchedElectricity2;
                }
            }
            // 전기 (에러 케이스)
            if ((int)data.m_electricityBuffer < electricityConsumption)
            {
                electricityProblem = true;
                data.m_electricityProblemTimer = (byte)Mathf.Min(255, (int)(data.m_electricityProblemTimer + 1));

                // Thresholds: 3 or more consecutive short calls halve the rate and show the
                // problem, and 65 or more set the rate to 0 and mark the problem major. Example: a
                // rate of 100 becomes 50 from the 3rd short call until the 65th.
                if (data.m_electricityProblemTimer >= 65)
                {
                    result = 0;
                    problems = Notification.AddProblems(problems, Notification.Problem1.Electricity | Notification.Problem1.MajorProblem);
                }
                else if (data.m_electricityProblemTimer >= 3)
                {
                    result /= 2;
                    problems = Notification.AddProblems(problems, Notification.Problem1.Electricity);
                }

                electricityUsage = (int)data.m_electricityBuffer;
                data.m_electricityBuffer = 0;

                // Electricity guide hints appear only once the service is unlocked. The second
                // hint is chosen when district entry 0 reports capacity at least equal to
                // consumption; otherwise the first hint is chosen.
                if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Electricity))
                {
                    GuideController properties = Singleton<GuideManager>.instance.m_properties;

                    if (properties != null)
                    {
                        int publicServiceIndex = ItemClass.GetPublicServiceIndex(ItemClass.Service.Electricity);
                        int electricityCapacity = districtManager.m_districts.m_buffer[0].GetElectricityCapacity();
                        int electricityConsumption2 = districtManager.m_districts.m_buffer[0].GetElectricityConsumption();

                        if (electricityCapacity >= electricityConsumption2)
                        {
                            Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex].Activate(properties.m_serviceNeeded2, ItemClass.Service.Electricity);
                        }
                        else
                        {
                            Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex].Activate(properties.m_serviceNeeded, ItemClass.Service.Electricity);
                        }
                    }
                }
            }
            else
            {
                electricityUsage = electricityConsumption;
                data.m_electricityBuffer -= (ushort)electricityConsumption;
            }
        }
        else
        {
            heatingConsumption = 0;
        }

        // 전기 노티
        if (!electricityProblem)
        {
            // Any call without an electricity problem resets the timer, so the thresholds count
            // consecutive short calls only.
            data.m_electricityProblemTimer = 0;
        }

        if (hadElectricityProblem != electricityProblem)
        {
            Singleton<BuildingManager>.instance.UpdateBuildingColors(buildingID);
        }

        if (!heatingProblem)
        {
            data.m_heatingProblemTimer = 0;
        }
        // 하수
        bool waterProblem = false;
        // sewageAmount starts as the full accumulation and is scaled down below when water runs
        // short. It also keeps that value when the building uses no water.
        int sewageAmount = sewageAccumulation;

        if (waterConsumption != 0)
        {
            // Water saving cuts water, and any non-zero sewage, to 85 percent, never below 1, for
            // a policy cost of 32. Example: water 20 becomes 17.
            if ((policies & DistrictPolicies.Services.WaterSaving) != DistrictPolicies.Services.None)
            {
                waterConsumption = Mathf.Max(1, waterConsumption * 85 / 100);
                if (sewageAccumulation != 0)
                {
                    sewageAccumulation = Mathf.Max(1, sewageAccumulation * 85 / 100);
                }

                Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
            }

            int waterStockpileAmount;
            int waterStockpileRate;
            // Same stockpile pattern as electricity: the target is the stockpile plus twice the
            // consumption, and a fetch below both the room and the request lifts the timer to at
            // least 64.
            if (this.CanStockpileWater(buildingID, ref data, out waterStockpileAmount, out waterStockpileRate))
            {
                int waterSpace = waterStockpileAmount + waterConsumption * 2 - (int)data.m_waterBuffer;

                if (waterSpace > 0)
                {
                    int waterRequest = waterConsumption;

                    if ((int)data.m_waterBuffer < waterStockpileAmount)
                    {
                        waterRequest += Mathf.Min(waterStockpileRate, waterStockpileAmount - (int)data.m_waterBuffer);
                    }

                    // TryFetchWater also updates the building's water pollution through the ref
                    // argument.
                    int fetchedWater = Singleton<WaterManager>.instance.TryFetchWater(data.m_position, waterRequest, waterSpace, ref data.m_waterPollution);
                    data.m_waterBuffer += (ushort)fetchedWater;

                    if (fetchedWater < waterSpace && fetchedWater < waterRequest)
                    {
                        waterProblem = true;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Water);

                        if (data.m_waterProblemTimer < 64)
                        {
                            data.m_waterProblemTimer = 64;
                        }
                    }
                }
            }
            else
            {
                int waterSpace = waterConsumption * 2 - (int)data.m_waterBuffer;

                if (waterSpace > 0)
                {
                    int fetchedWater2 = Singleton<WaterManager>.instance.TryFetchWater(data.m_position, waterConsumption, waterSpace, ref data.m_waterPollution);
                    data.m_waterBuffer += (ushort)fetchedWater2;
                }
            }

            if ((int)data.m_waterBuffer < waterConsumption)
            {
                waterProblem = true;
                data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));

                if ((int)data.m_waterProblemTimer >= 65)
                {
                    result = 0;
                    problems = Notification.AddProblems(problems, Notification.Problem1.Water | Notification.Problem1.MajorProblem);
                }
                else if ((int)data.m_waterProblemTimer >= 3)
                {
                    result /= 2;
                    problems = Notification.AddProblems(problems, Notification.Problem1.Water);
                }

                // Sewage shrinks with the water actually received. It is scaled by (consumption +
                // buffer) / (2 * consumption), so it ranges from half the accumulation with an
                // empty buffer to nearly all of it. Example: accumulation 8, consumption 10 and
                // buffer 4 give 8 * 14 / 20 = 5.
                sewageAmount = sewageAccumulation * (waterConsumption + (int)data.m_waterBuffer) / (waterConsumption << 1);
                waterUsage = (int)data.m_waterBuffer;
                data.m_waterBuffer = 0;

                if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Water))
                {
                    GuideController properties2 = Singleton<GuideManager>.instance.m_properties;

                    if (properties2 != null)
                    {
                        int publicServiceIndex2 = ItemClass.GetPublicServiceIndex(ItemClass.Service.Water);
                        int waterCapacity = districtManager.m_districts.m_buffer[0].GetWaterCapacity();
                        int waterConsumption2 = districtManager.m_districts.m_buffer[0].GetWaterConsumption();

                        if (waterCapacity >= waterConsumption2)
                        {
                            Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex2].Activate(properties2.m_serviceNeeded2, ItemClass.Service.Water);
                        }
                        else
                        {
                            Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex2].Activate(properties2.m_serviceNeeded, ItemClass.Service.Water);
                        }
                    }
                }
            }
            else
            {
                sewageAmount = sewageAccumulation;
                waterUsage = waterConsumption;
                data.m_waterBuffer -= (ushort)waterConsumption;
            }
        }

        // Sewage stockpiling is gated by CanStockpileWater and uses the amount and rate it
        // returns.
        int sewageStockpileAmount;
        int sewageStockpileRate;
        if (this.CanStockpileWater(buildingID, ref data, out sewageStockpileAmount, out sewageStockpileRate))
        {
            // Room left before the sewage buffer hits its cap of stockpile plus twice
            // sewageAmount. It is clamped at 0, so an over-full buffer has no room.
            int sewageSpace = Mathf.Max(0, sewageStockpileAmount + sewageAmount * 2 - (int)data.m_sewageBuffer);

            if (sewageSpace < sewageAmount)
            {
                // A sewage backup reuses the water problem timer. It is only reported when no
                // water problem was found in this call and the stored problems carry no water
                // problem, so one shortage is not counted twice.
                if (!waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None)
                {
                    waterProblem = true;
                    data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));

                    if (data.m_waterProblemTimer >= 65)
                    {
                        result = 0;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
                    }
                    else if (data.m_waterProblemTimer >= 3)
                    {
                        result /= 2;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Sewage);
                    }
                }

                // When room runs out, only the remaining room counts as usage and the buffer is
                // set to its cap.
                sewageUsage = sewageSpace;
                data.m_sewageBuffer = (ushort)(sewageStockpileAmount + sewageAmount * 2);
            }
            else
            {
                sewageUsage = sewageAmount;
                data.m_sewageBuffer += (ushort)sewageAmount;
            }

            // The dump request is sewageAmount plus the larger of sewageAmount and the stockpile
            // rate, so a stockpiling building tries to drain at least twice what it adds. The
            // amount offered is limited to what is in the buffer.
            int dumpRequest = sewageAmount + Mathf.Max(sewageAmount, sewageStockpileRate);
            sewageSpace = Mathf.Min(dumpRequest, (int)data.m_sewageBuffer);

            if (sewageSpace > 0)
            {
                int dumpedSewage = Singleton<WaterManager>.instance.TryDumpSewage(data.m_position, dumpRequest, sewageSpace);
                data.m_sewageBuffer -= (ushort)dumpedSewage;
                // A dump that falls short of both the request and the amount offered counts as a
                // sewage problem. It lifts the water timer to at least 64, without reducing the
                // rate in this call.
                if (dumpedSewage < dumpRequest && dumpedSewage < sewageSpace)
                {
                    if (!waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None)
                    {
                        waterProblem = true;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Sewage);

                        if (data.m_waterProblemTimer < 64)
                        {
                            data.m_waterProblemTimer = 64;
                        }
                    }
                }
            }
        }
        else if (sewageAmount != 0)
        {
            // Without stockpiling, the cap is twice sewageAmount, and up to twice sewageAmount is
            // offered for dumping on each call.
            int sewageSpace = Mathf.Max(0, sewageAmount * 2 - (int)data.m_sewageBuffer);

            if (sewageSpace < sewageAmount)
            {
                if (!waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None)
                {
                    waterProblem = true;
                    data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));

                    if (data.m_waterProblemTimer >= 65)
                    {
                        result = 0;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
                    }
                    else if (data.m_waterProblemTimer >= 3)
                    {
                        result /= 2;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Sewage);
                    }
                }
                sewageUsage = sewageSpace;
                data.m_sewageBuffer = (ushort)(sewageAmount * 2);
            }
            else
            {
                sewageUsage = sewageAmount;
                data.m_sewageBuffer += (ushort)sewageAmount;
            }

            sewageSpace = Mathf.Min(sewageAmount * 2, (int)data.m_sewageBuffer);

            if (sewageSpace > 0)
            {
                int dumpedSewage2 = Singleton<WaterManager>.instance.TryDumpSewage(data.m_position, sewageAmount * 2, sewageSpace);
                data.m_sewageBuffer -= (ushort)dumpedSewage2;
            }
        }

        // 하수 에러케이스
        if (!waterProblem)
        {
            // A call with neither a water problem nor a sewage problem resets the shared timer.
            data.m_waterProblemTimer = 0;
        }
        // 쓰레기
        if (garbageAccumulation != 0)
        {
            // The garbage buffer saturates at 65535, and reaching the cap halves the rate.
            // Example: a buffer of 65500 with accumulation 40 has room 35, so the buffer is pinned
            // to 65535 and the rate is halved.
            int garbageSpace = 65535 - (int)data.m_garbageBuffer;

            if (garbageSpace <= garbageAccumulation)
            {
                result /= 2;
                data.m_garbageBuffer = ushort.MaxValue;
            }
            else
            {
                data.m_garbageBuffer += (ushort)garbageAccumulation;
            }
        }

        if (garbageAccumulation != 0)
        {
            // Garbage moves from the museum into the gate building, limited by the gate's
            // remaining room below 65535. gateID is non-zero here because the zero case returned
            // earlier.
            ushort garbageTransfer = (ushort)Mathf.Min((int)data.m_garbageBuffer, 65535 - buildingManager.m_buildings.m_buffer[(int)gateID].m_garbageBuffer);
            buildingManager.m_buildings.m_buffer[(int)gateID].m_garbageBuffer += garbageTransfer;
            data.m_garbageBuffer -= garbageTransfer;
        }
        // 우편
        mailAccumulation = mailAccumulation + Singleton<SimulationManager>.instance.m_randomizer.Int32(4U) >> 2;

        if (mailAccumulation != 0)
        {
            // The mail buffer is capped at maxMail, which is itself limited to 65535.
            int mailSpace = Mathf.Min(maxMail, 65535) - (int)data.m_mailBuffer;

            if (mailSpace <= mailAccumulation)
            {
                data.m_mailBuffer = (ushort)Mathf.Min(maxMail, 65535);
            }
            else
            {
                data.m_mailBuffer += (ushort)mailAccumulation;
            }
        }

        if (mailAccumulation != 0)
        {
            // Up to twice the new mail moves to the gate, limited by the museum's buffer and by
            // keeping the gate at or below 2000. The Max with 0 stops a negative transfer when the
            // gate already holds more than 2000.
            ushort mailTransfer = (ushort)Mathf.Min(mailAccumulation << 1, Mathf.Max(0, Mathf.Min((int)data.m_mailBuffer, 2000 - (int)buildingManager.m_buildings.m_buffer[(int)gateID].m_mailBuffer)));
            buildingManager.m_buildings.m_buffer[(int)gateID].m_mailBuffer += mailTransfer;
            data.m_mailBuffer -= mailTransfer;
        }
        // 홍수
        bool onlyCollapse;

        // CanSufferFromFlood reports onlyCollapse. When it is set, shallow water is ignored and
        // only full submersion has an effect.
        if (this.CanSufferFromFlood(out onlyCollapse))
        {
            float waterLevel = Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(data.m_position));

            if (waterLevel > data.m_position.y)
            {
                // Submerged means the water stands above the building's base by more than its
                // collision height, with a minimum of 4 units.
                bool submerged = waterLevel > data.m_position.y + Mathf.Max(4f, this.m_info.m_collisionHeight);
                if (!onlyCollapse || submerged)
                {
                    // A flood disaster is attached only once, while the building is not yet marked
                    // Flooded and is not burning. An existing flood disaster nearby is reused;
                    // otherwise a generic flood of intensity 10 is created and started at the
                    // building.
                    if ((data.m_flags & Building.Flags.Flooded) == Building.Flags.None && data.m_fireIntensity == 0)
                    {
                        DisasterManager disasterManager = Singleton<DisasterManager>.instance;
                        ushort disasterID = disasterManager.FindDisaster<FloodBaseAI>(data.m_position);

                        if (disasterID == 0)
                        {
                            DisasterInfo info = DisasterManager.FindDisasterInfo<GenericFloodAI>();

                            if (info != null && disasterManager.CreateDisaster(out disasterID, info))
                            {
                                disasterManager.m_disasters.m_buffer[(int)disasterID].m_intensity = 10;
                                disasterManager.m_disasters.m_buffer[(int)disasterID].m_targetPosition = data.m_position;
                                info.m_disasterAI.StartNow(disasterID, ref disasterManager.m_disasters.m_buffer[(int)disasterID]);
                            }
                        }

                        if (disasterID != 0)
                        {
                            InstanceID disasterInstance = default(InstanceID);
                            InstanceID buildingInstance = default(InstanceID);
                            disasterInstance.Disaster = disasterID;
                            buildingInstance.Building = buildingID;
                            // Copying the group puts the building into the disaster's instance
                            // group, which lets the collapse code below credit that disaster.
                            Singleton<InstanceManager>.instance.CopyGroup(disasterInstance, buildingInstance);
                            DisasterInfo disasterInfo = disasterManager.m_disasters.m_buffer[(int)disasterID].Info;
                            disasterInfo.m_disasterAI.ActivateNow(disasterID, ref disasterManager.m_disasters.m_buffer[(int)disasterID]);
                            // Significant disasters are also detected and followed.
                            if ((disasterManager.m_disasters.m_buffer[(int)disasterID].m_flags & DisasterData.Flags.Significant) != DisasterData.Flags.None)
                            {
                                disasterManager.DetectDisaster(disasterID, false);
                                disasterManager.FollowDisaster(disasterID);
                            }
                        }

                        data.m_flags |= Building.Flags.Flooded;
                    }
                }

                if (submerged)
                {
                    // Each submerged call removes 1088 / GetCollapseTime() from the construct
                    // state, floored at 0. Example: a collapse time of 16 removes 68 per call, so
                    // a state of 255 reaches 0 on the 4th call.
                    frameData.m_constructState = (byte)Mathf.Max(0, (int)frameData.m_constructState - 1088 / this.GetCollapseTime());
                    data.SetFrameData(Singleton<SimulationManager>.instance.m_currentFrameIndex, frameData);
                    InstanceID id = new InstanceID
                    {
                        Building = buildingID
                    };
                    InstanceManager.Group group = Singleton<InstanceManager>.instance.GetGroup(id);

                    if (group != null)
                    {
                        ushort disaster = group.m_ownerInstance.Disaster;
                        if (disaster != 0)
                        {
                            // The owning disaster's collapsed count rises on every call that gets
                            // here while the building is still in its group.
                            Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster].m_collapsedCount += 1;
                        }
                    }

                    if (frameData.m_constructState == 0)
                    {
                        // Once the construct state reaches 0, the building leaves its instance
                        // group.
                        Singleton<InstanceManager>.instance.SetGroup(id, null);
                    }

                    // A collapsed building loses its level-up progress, fire and garbage and is
                    // flagged Collapsed. It then has 90 passed to RemovePeople, is deactivated,
                    // gets its parking and rendering refreshed, and has its flood guide hints
                    // cleared.
                    data.m_levelUpProgress = 0;
                    data.m_fireIntensity = 0;
                    data.m_garbageBuffer = 0;
                    data.m_flags |= Building.Flags.Collapsed;
                    result = 0;
                    this.RemovePeople(buildingID, ref data, 90);
                    this.BuildingDeactivated(buildingID, ref data);

                    if ((int)this.m_info.m_hasParkingSpaces != 0)
                    {
                        Singleton<BuildingManager>.instance.UpdateParkingSpaces(buildingID, ref data);
                    }

                    Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
                    Singleton<BuildingManager>.instance.UpdateBuildingColors(buildingID);
                    GuideController properties3 = Singleton<GuideManager>.instance.m_properties;

                    if (properties3 != null)
                    {
                        Singleton<BuildingManager>.instance.m_buildingFlooded.Deactivate(buildingID, false);
                        Singleton<BuildingManager>.instance.m_buildingFlooded2.Deactivate(buildingID, false);

                    }

                    // Only a top-level building with sub-buildings walks the sub-building chain
                    // and collapses each link. The counter stops after 49152 steps and logs an
                    // error if the chain loops.
                    if (data.m_subBuilding != 0 && data.m_parentBuilding == 0)
                    {
                        int loopCount = 0;
                        ushort subBuilding = data.m_subBuilding;

                        while (subBuilding != 0)
                        {
                            BuildingInfo subBuildingInfo = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].Info;
                            subBuildingInfo.m_buildingAI.CollapseBuilding(subBuilding, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding], group, false, false, 0);
                            subBuilding = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].m_subBuilding;

                            if (++loopCount > 49152)
                            {
                                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                                break;
                            }
                        }
                    }
                }
                else if (!onlyCollapse)
                {
                    // Partly flooded: if road access has not failed and no FloodWater guest
                    // vehicle is counted, a priority 5 outgoing FloodWater offer of amount 1 is
                    // posted.
                    if ((data.m_flags & Building.Flags.RoadAccessFailed) == Building.Flags.None)
                    {
                        int count = 0;
                        int cargo = 0;
                        int capacity = 0;
                        int outside = 0;
                        this.CalculateGuestVehicles(buildingID, ref data, TransferManager.TransferReason.FloodWater, ref count, ref cargo, ref capacity, ref outside);

                        if (count == 0)
                        {
                            TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
                            offer.Priority = 5;
                            offer.Building = buildingID;
                            offer.Position = data.m_position;
                            offer.Amount = 1;
                            Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.FloodWater, offer);
                        }
                    }

                    // Water more than 1 unit above the base stops the building with a major flood
                    // problem; shallower water halves the rate.
                    if (waterLevel > data.m_position.y + 1f)
                    {
                        result = 0;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Flood | Notification.Problem1.MajorProblem);
                    }
                    else
                    {
                        result /= 2;
                        problems = Notification.AddProblems(problems, Notification.Problem1.Flood);
                    }

                    GuideController properties4 = Singleton<GuideManager>.instance.m_properties;
                    if (properties4 != null)
                    {
                        // The second flooded hint is used when the natural disasters expansion is
                        // present and water pumping is unlocked; otherwise the first hint is used.
                        if (Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) &&
                            Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.WaterPumping))
                        {
                            Singleton<BuildingManager>.instance.m_buildingFlooded2.Activate(properties4.m_buildingFlooded2, buildingID);
                        }
                        else
                        {
                            Singleton<BuildingManager>.instance.m_buildingFlooded.Activate(properties4.m_buildingFlooded, buildingID);
                        }
                    }
                }
            }
            else if ((data.m_flags & Building.Flags.Flooded) != Building.Flags.None)
            {
                // Water has receded from a building still marked Flooded. The building leaves its
                // instance group, and the mask keeps only the listed flags, which clears Flooded.
                InstanceID id3 = default(InstanceID);
                id3.Building = buildingID;
                Singleton<InstanceManager>.instance.SetGroup(id3, null);
                data.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Filling | Building.Flags.Historical;
            }
        }
        // Usage of all four utilities is added to the district at the building's position. The
        // rebuilt problem set is stored only at the end, so the checks above that read
        // data.m_problems saw the previous call's problems.
        byte district = districtManager.GetDistrict(data.m_position);
        districtManager.m_districts.m_buffer[(int)district].AddUsageData(electricityUsage, heatingUsage, waterUsage, sewageUsage);
        data.m_problems = problems;

        return result;
    }

    /// <summary>
    /// Routes crime to the campus gate: the museum's crime is randomised, reduced by the law
    /// faculty bonus and moved into the gate's crime buffer. Without a campus gate of exactly this
    /// type, the base implementation runs.
    /// </summary>
    protected override void HandleCrime(ushort buildingID, ref Building data, int crimeAccumulation, int citizenCount)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        BuildingManager buildingManager = Singleton<BuildingManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        bool campus = park != 0 ? (Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsCampus && this.m_campusType == Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_parkType) : false;

        if (!campus)
        {
            park = 0;
        }

        ushort gateID = 0;
        if (park != 0)
        {
            gateID = districtManager.m_parks.m_buffer[(int)park].m_randomGate;

            if (gateID == 0)
            {
                gateID = districtManager.m_parks.m_buffer[(int)park].m_mainGate;

            }
        }

        if (gateID == 0)
        {
            base.HandleCrime(buildingID, ref data, crimeAccumulation, citizenCount);
            return;
        }
        // Gate state is read before the transfer: an inactive gate takes no crime, and a
        // rate-reduced gate takes at most half of this call's crime.
        bool gateInactive = (buildingManager.m_buildings.m_buffer[(int)gateID].m_flags & Building.Flags.Active) == Building.Flags.None;
        bool gateRateReduced = (buildingManager.m_buildings.m_buffer[(int)gateID].m_flags & Building.Flags.RateReduced) > Building.Flags.None;

        if (crimeAccumulation != 0)
        {
            if (Singleton<SimulationManager>.instance.m_isNightTime)
            {
                // Night raises crime by a quarter. Example: 40 becomes 40 * 5 >> 2 = 50.
                crimeAccumulation = crimeAccumulation * 5 >> 2;
            }

            if (data.m_eventIndex != 0)
            {
                EventManager eventManager = Singleton<EventManager>.instance;
                EventInfo info = eventManager.m_events.m_buffer[(int)data.m_eventIndex].Info;

                // An event held at the building can adjust the amount through its event AI.
                crimeAccumulation = info.m_eventAI.GetCrimeAccumulation(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int)data.m_eventIndex], crimeAccumulation);
            }
            // The amount is replaced by a random draw bounded by the current value, and then by
            // the law faculty reduction.
            crimeAccumulation = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)crimeAccumulation);
            crimeAccumulation = UniqueFacultyAI.DecreaseByBonus(UniqueFacultyAI.FacultyBonus.Law, crimeAccumulation);

            // Before the police department is unlocked, no new crime accumulates, though crime
            // already in the buffer is still transferred.
            if (!Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
            {
                crimeAccumulation = 0;
            }
        }

        // The buffer is capped at 100 per citizen. Example: 3 citizens cap it at 300, whatever the
        // buffer plus the accumulation comes to.
        data.m_crimeBuffer = (ushort)Mathf.Min(citizenCount * 100, (int)data.m_crimeBuffer + crimeAccumulation);
        // The transfer is all of the museum's crime, limited by the gate's room below 65535.
        ushort transferredCrime = (ushort)Mathf.Min((int)data.m_crimeBuffer, 65535 - (int)buildingManager.m_buildings.m_buffer[(int)gateID].m_crimeBuffer);

        if (gateInactive)
        {
            transferredCrime = 0;
        }
        else if (gateRateReduced)
        {
            // crimeAccumulation here is the randomised, bonus-reduced value from above, or 0 when
            // no crime accumulated this call.
            transferredCrime = (ushort)Mathf.Min((int)transferredCrime, crimeAccumulation >> 1);
        }

        buildingManager.m_buildings.m_buffer[(int)gateID].m_crimeBuffer += transferredCrime;
        data.m_crimeBuffer -= transferredCrime;
    }

    /// <summary>
    /// Moves dead citizens who are located at the museum into gate citizen units that carry the
    /// flag value 64. Without death care unlocked, or with no dead, it only clears the death
    /// problem. Without a campus gate of exactly this type, it calls HandleDead.
    /// </summary>
    public void HandleDead2(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, int citizenCount)
    {
        if (behaviour.m_deadCount != 0 && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.DeathCare))
        {
            DistrictManager districtManager = Singleton<DistrictManager>.instance;
            BuildingManager buildingManager = Singleton<BuildingManager>.instance;
            CitizenManager citizenManager = Singleton<CitizenManager>.instance;
            byte park = districtManager.GetPark(buildingData.m_position);
            bool campus = park != 0 ? (Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsCampus && this.m_campusType == Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_parkType) : false;

            if (!campus)
            {
                park = 0;
            }

            ushort gateID = 0;
            if (park != 0)
            {
                gateID = districtManager.m_parks.m_buffer[(int)park].m_randomGate;
                if (gateID == 0)
                {
                    gateID = districtManager.m_parks.m_buffer[(int)park].m_mainGate;
                }
            }

            if (gateID == 0)
            {
                this.HandleDead(buildingID, ref buildingData, ref behaviour, citizenCount);
                return;
            }

            uint unitID = buildingData.m_citizenUnits;
            uint gateUnitID = buildingManager.m_buildings.m_buffer[(int)gateID].m_citizenUnits;
            int unitCount = 0;

            // Walks the museum's citizen unit chain, five slots per unit. The next unit is read
            // before any slot changes, and the walk stops with an error after 524288 units.
            while (unitID != 0U)
            {
                uint nextUnit = citizenManager.m_units.m_buffer[(int)((UIntPtr)unitID)].m_nextUnit;

                for (int i = 0; i < 5; i++)
                {
                    uint citizen = citizenManager.m_units.m_buffer[(int)((UIntPtr)unitID)].GetCitizen(i);

                    // Only dead citizens whose location resolves to this building are moved.
                    if (citizen != 0U && citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].Dead && citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].GetBuildingByLocation() == buildingID && gateID != 0)
                    {
                        int gateUnitCount = 0;
                        // Searches for a gate unit that carries flag value 64 and accepts the
                        // citizen through AddToUnit. gateUnitID is not reset between citizens, so
                        // each search resumes from the unit that took the previous one. Once the
                        // chain is exhausted it stays 0, and later citizens are left in place.
                        while (gateUnitID != 0U)
                        {
                            if ((citizenManager.m_units.m_buffer[(int)((UIntPtr)gateUnitID)].m_flags & (CitizenUnit.Flags)64) != CitizenUnit.Flags.None && citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].AddToUnit(citizen, ref citizenManager.m_units.m_buffer[(int)((UIntPtr)gateUnitID)]))
                            {
                                break;
                            }
                            gateUnitID = citizenManager.m_units.m_buffer[(int)((UIntPtr)gateUnitID)].m_nextUnit;

                            if (++gateUnitCount > 524288)
                            {
                                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                                break;
                            }
                        }

                        // A non-zero gateUnitID means the citizen was added. The citizen is then
                        // removed from the museum slot, its active instance is released, it is set
                        // to visiting, it is taken out of any other visit building's units, and it
                        // is given the gate as its visit building.
                        if (gateUnitID != 0U)
                        {
                            citizenManager.m_units.m_buffer[(int)((UIntPtr)unitID)].SetCitizen(i, 0U);
                            ushort citizenInstance = citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].m_instance;

                            if (citizenInstance != 0)
                            {
                                citizenManager.ReleaseCitizenInstance(citizenInstance);
                            }

                            citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].CurrentLocation = Citizen.Location.Visit;
                            ushort visitBuilding = citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].m_visitBuilding;

                            if (visitBuilding != 0 && visitBuilding != buildingID)
                            {
                                citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].RemoveFromUnits(citizen, buildingManager.m_buildings.m_buffer[(int)visitBuilding].m_citizenUnits, CitizenUnit.Flags.Visit);
                            }
                            citizenManager.m_citizens.m_buffer[(int)((UIntPtr)citizen)].m_visitBuilding = gateID;
                        }
                    }
                }

                unitID = nextUnit;

                if (++unitCount > 524288)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
        }

        // The death timer and the death problem are cleared on every call, whichever path ran.
        buildingData.m_deathProblemTimer = 0;
        buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Death);
    }

    /// <summary>
    /// Placing a museum disables the museum-unlocked guide, if it exists.
    /// </summary>
    public override void PlacementSucceeded()
    {
        BuildingTypeGuide museumUnlocked = Singleton<DistrictManager>.instance.m_museumUnlocked;
        if (museumUnlocked != null)
        {
            museumUnlocked.Disable();
        }
    }

    /// <summary>
    /// Activates the museum-unlocked guide with this building's info, then runs the base guide
    /// update.
    /// </summary>
    public override void UpdateGuide(GuideController guideController)
    {
        BuildingTypeGuide museumUnlocked = Singleton<DistrictManager>.instance.m_museumUnlocked;
        if (museumUnlocked != null)
        {
            museumUnlocked.Activate(guideController.m_museumUnlocked, this.m_info);
        }

        base.UpdateGuide(guideController);
    }

    /// <summary>
    /// Fire hazard is reported only for an active building while helicopter priority is unlocked
    /// with the natural disasters expansion; otherwise it is 0. Fire size is always 255. Fires are
    /// enabled only when m_fireHazard is non-zero and either the building has road access, or
    /// random disasters or a scenario are active together with helicopter availability.
    /// </summary>
    public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
    {
        bool helicopterAvailable = Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) &&
            Singleton<UnlockManager>.instance.Unlocked(DistrictPolicies.Policies.HelicopterPriority);

        ushort segment;
        bool roadAccess = base.FindRoadAccess(buildingID, ref buildingData, buildingData.CalculateSidewalkPosition(), out segment);
        bool disastersEnabled = Singleton<DisasterManager>.instance.m_randomDisastersProbability != 0f || !string.IsNullOrEmpty(Singleton<SimulationManager>.instance.m_metaData.m_ScenarioAsset);

        fireHazard = (((buildingData.m_flags & Building.Flags.Active) != Building.Flags.None && helicopterAvailable) ? buildingData.m_fireHazard : 0);
        fireSize = 255;
        fireTolerance = this.m_fireTolerance;

        return this.m_fireHazard != 0 && ((disastersEnabled && helicopterAvailable) || roadAccess);
    }

    /// <summary>
    /// Recomputes road access and switches between the RoadNotConnected and PathNotConnectedCampus
    /// problems. Notifications are refreshed only when the problem set changed.
    /// </summary>
    public override void CheckRoadAccess(ushort buildingID, ref Building data)
    {
        bool noAccess = true;

        // Collapsed buildings, and buildings that need no road access, count as connected.
        if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && this.RequireRoadAccess())
        {
            Vector3 endPos;

            // Corner zoning modes shift the probe point sideways by Width * 4, to the left for
            // CornerLeft and to the right for CornerRight.
            if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
            {
                endPos = data.CalculateSidewalkPosition(data.Width * 4f, 4f);
            }
            else if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
            {
                endPos = data.CalculateSidewalkPosition(data.Width * -4f, 4f);
            }
            else
            {
                endPos = data.CalculateSidewalkPosition(0f, 4f);
            }

            ushort segment;
            if (this.FindRoadAccess(buildingID, ref data, endPos, out segment))
            {
                data.m_accessSegment = segment;
                noAccess = false;
            }
        }
        else
        {
            noAccess = false;
        }

        Notification.ProblemStruct problemStruct = data.m_problems;

        // Inside a campus of this museum's type, missing access is shown as the campus path
        // problem; elsewhere it is shown as the road problem. Each replaces the other.
        if (noAccess)
        {
            byte park = Singleton<DistrictManager>.instance.GetPark(data.m_position);
            if (((int)park) != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_parkType == this.m_campusType)
            {
                data.m_problems = Notification.AddProblems(Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected), Notification.Problem1.PathNotConnectedCampus);
            }
            else
            {
                data.m_problems = Notification.AddProblems(Notification.RemoveProblems(data.m_problems, Notification.Problem1.PathNotConnectedCampus), Notification.Problem1.RoadNotConnected);
            }
        }
        else
        {
            data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected | Notification.Problem1.PathNotConnectedCampus);
        }

        if (data.m_problems != problemStruct)
        {
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problemStruct, data.m_problems);
        }
    }

    /// <summary>
    /// Inside a campus of this museum's type that has a gate, access means a pedestrian connection.
    /// Buildings with their own pedestrian paths check their attached nodes, and others search
    /// nearby pedestrian lanes. On failure RoadAccessFailed is set. Without such a gate, the base
    /// search runs with false and true as its last two options.
    /// </summary>
    protected override bool FindRoadAccess(ushort buildingID, ref Building data, Vector3 position, out ushort segmentID, bool mostCloser = false, bool untouchable = true)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);

        // Only the park type is compared here; IsCampus is not checked.
        if (park != 0 && districtManager.m_parks.m_buffer[(int)park].m_parkType != this.m_campusType)
        {
            park = 0;
        }
        ushort gateID = 0;
        if (park != 0)
        {
            gateID = districtManager.m_parks.m_buffer[(int)park].m_randomGate;

            if (gateID == 0)
            {
                gateID = districtManager.m_parks.m_buffer[(int)park].m_mainGate;
            }
        }

        if (gateID == 0)
        {
            return base.FindRoadAccess(buildingID, ref data, position, out segmentID, false, true);
        }
        NetManager netManager = Singleton<NetManager>.instance;
        // Walks the building's own node chain. A node that carries a lane counts as access, with
        // segment 0. Otherwise the first attached segment without the Untouchable flag among the 8
        // slots is returned. The walk gives up with an error after 32768 nodes.
        if (this.m_info.m_hasPedestrianPaths)
        {
            ushort nodeID = data.m_netNode;
            int nodeCount = 0;

            while (nodeID != 0)
            {
                if (netManager.m_nodes.m_buffer[(int)nodeID].m_lane != 0u)
                {
                    segmentID = 0;
                    return true;
                }

                for (int i = 0; i < 8; i++)
                {
                    ushort segment = netManager.m_nodes.m_buffer[(int)nodeID].GetSegment(i);

                    if (segment != 0 && (netManager.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Untouchable) == NetSegment.Flags.None)
                    {
                        segmentID = segment;
                        return true;
                    }
                }

                nodeID = netManager.m_nodes.m_buffer[(int)nodeID].m_nextBuildingNode;

                if (++nodeCount > 32768)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
            data.m_flags |= Building.Flags.RoadAccessFailed;
            segmentID = 0;
            return false;
        }
        // Searches around a 40-unit box centred on the position, through the 270 by 270 segment
        // grid of 64-unit cells indexed with an offset of 135, widened by one cell on each side.
        // Example: x = 0 gives a min cell of (-20 - 64) / 64 + 135 = 133 and a max cell of (20 +
        // 64) / 64 + 135 = 136, both clamped to 0..269.
        Bounds bounds = new Bounds(position, new Vector3(40f, 40f, 40f));
        int minX = Mathf.Max((int)((bounds.min.x - 64f) / 64f + 135f), 0);
        int minZ = Mathf.Max((int)((bounds.min.z - 64f) / 64f + 135f), 0);
        int maxX = Mathf.Min((int)((bounds.max.x + 64f) / 64f + 135f), 269);
        int maxZ = Mathf.Min((int)((bounds.max.z + 64f) / 64f + 135f), 269);
        for (int j = minZ; j <= maxZ; j++)
        {
            for (int k = minX; k <= maxX; k++)
            {
                ushort gridSegment = netManager.m_segmentGrid[j * 270 + k];
                int segmentCount = 0;

                while (gridSegment != 0)
                {
                    NetInfo info = netManager.m_segments.m_buffer[(int)gridSegment].Info;

                    // Only above-ground road or beautification segments with pedestrian lanes
                    // qualify.
                    if ((info.m_class.m_service == ItemClass.Service.Road || info.m_class.m_service == ItemClass.Service.Beautification) && (!info.m_netAI.IsUnderground() && info.m_hasPedestrianLanes))
                    {
                        ushort startNode = netManager.m_segments.m_buffer[(int)gridSegment].m_startNode;
                        ushort endNode = netManager.m_segments.m_buffer[(int)gridSegment].m_endNode;
                        Vector3 position2 = netManager.m_nodes.m_buffer[(int)startNode].m_position;
                        Vector3 position3 = netManager.m_nodes.m_buffer[(int)endNode].m_position;
                        // Each value is the largest distance by which a node lies outside the box
                        // grown by 64 units. A negative value means the node is inside the grown
                        // box, and the segment is examined if either end is.
                        float startDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position2.x, bounds.min.z - 64f - position2.z), Mathf.Max(position2.x - bounds.max.x - 64f, position2.z - bounds.max.z - 64f));
                        float endDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position3.x, bounds.min.z - 64f - position3.z), Mathf.Max(position3.x - bounds.max.x - 64f, position3.z - bounds.max.z - 64f));

                        if (startDistance < 0f || endDistance < 0f)
                        {
                            Vector3 lanePosition;
                            int laneIndexA;
                            int laneIndexB;
                            float laneOffsetA;
                            float laneOffsetB;

                            // The segment must overlap the search box and have a pedestrian lane
                            // whose closest point lies within 20 units of the position, since 400
                            // is 20 squared. The first such segment in grid order is returned, not
                            // necessarily the closest one.
                            if (netManager.m_segments.m_buffer[(int)gridSegment].m_bounds.Intersects(bounds) && netManager.m_segments.m_buffer[(int)gridSegment].GetClosestLanePosition(position, NetInfo.LaneType.Pedestrian, VehicleInfo.VehicleType.None, VehicleInfo.VehicleCategory.None, VehicleInfo.VehicleType.None, false, out lanePosition, out laneIndexA, out laneOffsetA, out _, out laneIndexB, out laneOffsetB))
                            {
                                float sqrDistance = Vector3.SqrMagnitude(position - lanePosition);

                                if (sqrDistance < 400f)
                                {
                                    segmentID = gridSegment;
                                    return true;
                                }
                            }
                        }
                    }

                    gridSegment = netManager.m_segments.m_buffer[(int)gridSegment].m_nextGridSegment;

                    // Each grid cell's segment chain is capped at 36864 steps before an error is
                    // logged.
                    if (++segmentCount >= 36864)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
        data.m_flags |= Building.Flags.RoadAccessFailed;
        segmentID = 0;
        return false;
    }

}
