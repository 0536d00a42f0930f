/*
 * Runs the per-tick work of an active building and the cleanup when it stops being active.
 * SimulationStepActive sets the garbage warning, feeds crime and fire-hazard values into the
 * immaterial resource map, and starts or ends evacuation. Starting evacuation goes through
 * SetEvacuating, which calls BuildingDeactivated. That call withdraws the building's transfer
 * offers, clears Active and empties its citizen units. Subclasses can override CanEvacuate to opt
 * out.
 */
using ColossalFramework;
using UnityEngine;

public partial class CommonBuildingAI : BuildingAI
{
    public override void BuildingDeactivated(ushort buildingID, ref Building data)
    {
        // The offer carries only the building ID. It is used to withdraw outgoing service and mail
        // requests and incoming worker requests for this building.
        TransferManager.TransferOffer offer = new TransferManager.TransferOffer();
        offer.Building = buildingID;

        TransferManager tm = Singleton<TransferManager>.instance;
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Garbage, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Crime, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Sick, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Sick2, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Dead, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Fire, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Fire2, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.ForestFire, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Collapsed, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Collapsed2, offer);
        tm.RemoveOutgoingOffer(TransferManager.TransferReason.Mail, offer);
        tm.RemoveIncomingOffer(TransferManager.TransferReason.Worker0, offer);
        tm.RemoveIncomingOffer(TransferManager.TransferReason.Worker1, offer);
        tm.RemoveIncomingOffer(TransferManager.TransferReason.Worker2, offer);
        tm.RemoveIncomingOffer(TransferManager.TransferReason.Worker3, offer);

        data.m_flags &= ~Building.Flags.Active;

        // Runs after Active is cleared and before the base deactivation.
        EmptyBuilding(buildingID, ref data, CitizenUnit.Flags.Created, false);

        base.BuildingDeactivated(buildingID, ref data);
    }

    protected virtual void SimulationStepActive(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        // garbage
        var problem = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Garbage);

        if (buildingData.m_garbageBuffer >= 2000)
        {
            // Garbage is counted in thousands, e.g. a buffer of 2500 gives 2.
            int count = buildingData.m_garbageBuffer / 1000;
            // With a 1 in 5 chance, it dumps pollution equal to the count after the Science
            // faculty reduction.
            if (Singleton<SimulationManager>.instance.m_randomizer.Int32(5u) == 0)
            {
                count = UniqueFacultyAI.DecreaseByBonus(UniqueFacultyAI.FacultyBonus.Science, count);
                Singleton<NaturalResourceManager>.instance.TryDumpResource(NaturalResourceManager.Resource.Pollution, count, count, buildingData.m_position, 0f);
            }
            // Campus, park gate and main industry buildings tolerate more garbage. For a buffer of
            // 6500 (count 6), a normal building gets the major warning, while these buildings get
            // the plain one, since their major threshold is 8.
            int minGarbageCount = this is MainCampusBuildingAI || this is ParkGateAI || this is MainIndustryBuildingAI ? 4 : 3;
            if (count >= minGarbageCount)
            {
                if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Garbage))
                {
                    int maxGarbageCount = this is MainCampusBuildingAI || this is ParkGateAI || this is MainIndustryBuildingAI ? 8 : 6;
                    if (count >= maxGarbageCount)
                    {
                        problem = Notification.AddProblems(problem, Notification.Problem1.Garbage | Notification.Problem1.MajorProblem);
                    }
                    else
                    {
                        problem = Notification.AddProblems(problem, Notification.Problem1.Garbage);
                    }
                    GuideController properties = Singleton<GuideManager>.instance.m_properties;
                    if (properties != null)
                    {
                        int index = ItemClass.GetPublicServiceIndex(ItemClass.Service.Garbage);
                        Singleton<GuideManager>.instance.m_serviceNeeded[index].Activate(properties.m_serviceNeeded, ItemClass.Service.Garbage);
                    }
                }
                else
                {
                    // Without the garbage service, the buffer is clamped to 2000, whose count of 2
                    // stays below every warning threshold.
                    buildingData.m_garbageBuffer = 2000;
                }
            }
        }

        // The problems are written back once, after garbage is decided.
        buildingData.m_problems = problem;

        // crime
        float radius = (buildingData.Width + buildingData.Length) * 2.5f;

        if (buildingData.m_crimeBuffer != 0)
            Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.CrimeRate, buildingData.m_crimeBuffer, buildingData.m_position, radius);

        // fire
        int fireHazard, fireTolerance, firewatchCoverage;
        if (GetFireParameters(buildingID, ref buildingData, out fireHazard, out fireTolerance, out firewatchCoverage))
        {
            DistrictManager instance = Singleton<DistrictManager>.instance;
            byte district = instance.GetDistrict(buildingData.m_position);
            DistrictPolicies.Services servicePolicies = instance.m_districts.m_buffer[district].m_servicePolicies;
            DistrictPolicies.CityPlanning cityPlanningPolicies = instance.m_districts.m_buffer[district].m_cityPlanningPolicies;

            if ((servicePolicies & DistrictPolicies.Services.SmokeDetectors) != 0)
                fireHazard = (fireHazard * 75) / 100;

            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.LightningRods) != 0)
                Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 10, m_info.m_class);
        }
        // A higher hazard or tolerance and lower coverage raise the value. For coverage 0, hazard
        // 50 and tolerance 50: 500000/22500 is 22, giving 78.
        fireHazard = 100 - (10 + firewatchCoverage) * 50000 / ((100 + fireHazard) * (100 + fireTolerance));
        if (fireHazard > 0)
        {
            // The hazard is scaled by the footprint, e.g. 78 on 2x2 becomes 312.
            fireHazard = fireHazard * buildingData.Width * buildingData.Length;
            Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.FireHazard, fireHazard, buildingData.m_position, radius);
        }
        // The building always adds a fixed 50 firewatch coverage within 100 units.
        Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.FirewatchCoverage, 50, buildingData.m_position, 100f);

        // evacuation
        if (Singleton<DisasterManager>.instance.IsEvacuating(buildingData.m_position))
        {
            // It only tries when the building is not already evacuating and the subclass allows
            // it.
            if ((buildingData.m_flags & Building.Flags.Evacuating) == Building.Flags.None && CanEvacuate())
            {
                int radioCoverage;
                Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(ImmaterialResourceManager.Resource.RadioCoverage, buildingData.m_position, out radioCoverage);
                // The chance is radio coverage plus 10 percent, e.g. 30 coverage gives 40%.
                if (Singleton<SimulationManager>.instance.m_randomizer.Int32(100u) < radioCoverage + 10)
                {
                    SetEvacuating(buildingID, ref buildingData, true);
                }
            }
        }
        else if ((buildingData.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
        {
            // Ending evacuation only clears the flag and does not set Active again.
            SetEvacuating(buildingID, ref buildingData, false);
        }
    }

    protected virtual void SetEvacuating(ushort buildingID, ref Building data, bool evacuating)
    {
        if (evacuating)
        {
            data.m_flags |= Building.Flags.Evacuating;
            // Evacuating immediately deactivates the building, withdrawing its offers and emptying
            // its units.
            BuildingDeactivated(buildingID, ref data);
        }
        else
        {
            data.m_flags &= ~Building.Flags.Evacuating;
        }
    }

    protected virtual bool CanEvacuate()
    {
        // By default every building can evacuate.
        return true;
    }

}
