/*
 * Campus faculty building that can be placed only once and, while active, adds a production-scaled
 * bonus of its faculty type to the building manager's temporary bonus totals. Placement requires a
 * non-generic faculty to stand in a campus area of its own type that has a main gate. Maintenance
 * is adjusted by district education policies, the area's toga party flag and the visiting scholars
 * policy. The static helpers apply whatever totals the building manager holds in
 * m_finalFacultyBonus to any value.
 */
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

public class UniqueFacultyAI : CampusBuildingAI
{
    public const int FACULTY_BONUS_COUNT = 16;

    public enum FacultyBonus
    {
        None,
        Engineering,
        Police,
        Tourism,
        Environment,
        Education,
        Economics,
        Science,
        Medicine,
        Law
    }

    public FacultyBonus m_facultyBonus;
    /// <summary>
    /// Percentage of the final production rate contributed as bonus on each production step, so 20
    /// at rate 50 gives 10.
    /// </summary>
    public int m_facultyBonusFactor;

    /// <summary>
    /// Accumulator for one bonus type: m_factor sums the contributions, and m_position sums
    /// positions each weighted by its contribution.
    /// </summary>
    public struct BonusData
    {
        public int m_factor;
        public Vector3 m_position;

        public void Serialize(DataSerializer s)
        {
            s.WriteInt32(this.m_factor);
            s.WriteVector3(this.m_position);
        }

        /// <summary>
        /// Reads fields in the same order Serialize writes them, and changing one order without the
        /// other corrupts saved data.
        /// </summary>
        public void Deserialize(DataSerializer s)
        {
            this.m_factor = s.ReadInt32();
            this.m_position = s.ReadVector3();
        }
    }

    public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref ColossalFramework.Math.Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
        // Generic campus buildings skip the area checks and carry only the base errors.
        if (m_campusType != DistrictPark.ParkType.GenericCampus)
        {
            DistrictManager instance = Singleton<DistrictManager>.instance;
            byte park = instance.GetPark(position);
            // A park that is not a campus counts as no area, so it reports CampusAreaRequired.
            if (park != 0 && !instance.m_parks.m_buffer[park].IsCampus)
            {
                park = 0;
            }
            if (park == 0)
            {
                toolErrors |= ToolBase.ToolErrors.CampusAreaRequired;
            }
            else
            {
                ushort mainGate = instance.m_parks.m_buffer[park].m_mainGate;
                if (mainGate == 0)
                {
                    toolErrors |= ToolBase.ToolErrors.MainBuildingRequired;
                }
                else if (instance.m_parks.m_buffer[park].m_parkType != m_campusType)
                {
                    toolErrors |= ToolBase.ToolErrors.WrongCampusAreaType;
                }
            }
        }
        return toolErrors;
    }

    /// <summary>
    /// Each adjustment is a percentage of the unadjusted maintenanceCost, rounded up, and the
    /// adjustments add rather than compound: cost 101 with for-profit education and education boost
    /// gives the base result minus 51 plus 26.
    /// </summary>
    protected override int AdjustMaintenanceCost(ushort buildingID, ref Building data, int maintenanceCost)
    {
        int num = base.AdjustMaintenanceCost(buildingID, ref data, maintenanceCost);
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte district = instance.GetDistrict(data.m_position);
        byte park = instance.GetPark(data.m_position);
        DistrictPolicies.Services servicePolicies = instance.m_districts.m_buffer[district].m_servicePolicies;
        DistrictPolicies.Park parkPolicies = instance.m_parks.m_buffer[park].m_parkPolicies;

        if ((servicePolicies & DistrictPolicies.Services.ForProfitEducation) != DistrictPolicies.Services.None)
        {
            // Marks the policy as having an effect in this district.
            instance.m_districts.m_buffer[district].m_servicePoliciesEffect |= DistrictPolicies.Services.ForProfitEducation;
            num -= (maintenanceCost * 50 + 99) / 100;
        }
        if ((servicePolicies & DistrictPolicies.Services.EducationBoost) != DistrictPolicies.Services.None)
        {
            instance.m_districts.m_buffer[district].m_servicePoliciesEffect |= DistrictPolicies.Services.EducationBoost;
            num += (maintenanceCost * 25 + 99) / 100;
        }
        // The toga party adds 10% without setting any policy-effect flag.
        if ((instance.m_parks.m_buffer[park].m_flags & DistrictPark.Flags.TogaParty) != 0)
        {
            num += (maintenanceCost * 10 + 99) / 100;
        }
        if ((parkPolicies & DistrictPolicies.Park.VisitingScholars) != (DistrictPolicies.Park)0)
        {
            instance.m_parks.m_buffer[park].m_parkPoliciesEffect |= DistrictPolicies.Park.VisitingScholars;
            num += (maintenanceCost * 25 + 99) / 100;
        }
        return num;
    }

    protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
    {
        if ((buildingData.m_flags & Building.Flags.Active) != (Building.Flags)0 && m_facultyBonus != FacultyBonus.None)
        {
            // Rounded up, so any nonzero factor and rate give at least 1; factor 20 at rate 50
            // yields 10.
            int bonus = (m_facultyBonusFactor * finalProductionRate + 99) / 100;
            if (bonus != 0)
            {
                BuildingManager buildingManager = Singleton<BuildingManager>.instance;
                DistrictManager districtManager = Singleton<DistrictManager>.instance;
                byte campusArea = districtManager.GetPark(buildingData.m_position);

                // The bonus counts only when the building stands in a campus area of its own type.
                if (campusArea != 0 && districtManager.m_parks.m_buffer[campusArea].m_parkType == m_campusType)
                {
                    DistrictPolicies.Park parkPolicies = districtManager.m_parks.m_buffer[campusArea].m_parkPolicies;
                    if ((parkPolicies & DistrictPolicies.Park.VisitingScholars) != (DistrictPolicies.Park)0)
                    {
                        // Visiting scholars raise the contribution by 25%, rounded up, so 10
                        // becomes 13.
                        bonus = (bonus * 125 + 99) / 100;
                    }
                    buildingManager.m_tempFacultyBonus[(int)m_facultyBonus].m_factor += bonus;
                    // The position is weighted by the contribution, so dividing the summed vector
                    // by the summed factor gives a weighted average location.
                    buildingManager.m_tempFacultyBonus[(int)m_facultyBonus].m_position += buildingData.m_position * bonus;
                }
            }
        }

        // Base production runs whether or not a bonus was added.
        base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
    }

    public override void PlacementSucceeded()
    {
        BuildingTypeGuide guide = Singleton<BuildingManager>.instance.m_uniqueFacultyNotUsed;
        if (guide != null)
        {
            guide.Disable();
        }
    }

    public override void UpdateGuide(GuideController guideController)
    {
        BuildingTypeGuide guide = Singleton<BuildingManager>.instance.m_uniqueFacultyNotUsed;
        if (guide != null)
        {
            guide.Activate(guideController.m_uniqueFacultyNotUsed, m_info);
        }

        base.UpdateGuide(guideController);
    }

    public override bool CanBeBuiltOnlyOnce()
    {
        return true;
    }

    /// <summary>
    /// Adds the finalized percentage to value, rounded to nearest: value 200 with bonus 15 gives
    /// 200 + 30 = 230.
    /// </summary>
    public static int IncreaseByBonus(FacultyBonus facultyBonus, int value)
    {
        int bonus = Singleton<BuildingManager>.instance.m_finalFacultyBonus[(int)facultyBonus].m_factor;
        return value + (value * bonus + 49) / 100;
    }

    /// <summary>
    /// Mirror of IncreaseByBonus: value 200 with bonus 15 gives 170.
    /// </summary>
    public static int DecreaseByBonus(FacultyBonus facultyBonus, int value)
    {
        int bonus = Singleton<BuildingManager>.instance.m_finalFacultyBonus[(int)facultyBonus].m_factor;
        return value - (value * bonus + 49) / 100;
    }
}
