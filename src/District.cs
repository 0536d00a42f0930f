/*
 * Holds the state of one district: policy bitmasks grouped by policy type, plus many statistics
 * accumulators for population, education, zones, specializations, consumption and production.
 * During a step, buildings report into the m_temp fields through the Add*Data methods.
 * SimulationStep then calls Update on each accumulator, derives happiness and crime averages,
 * folds every non-zero district into entry 0 of the manager's district buffer, and calls Reset.
 * Entry 0 therefore holds city-wide totals, and only its step publishes to StatisticsManager and
 * charges the BoostConnections cost. The Get* and Calculate* methods read m_final fields, so they
 * reflect the last Update, not data added since.
 */
using ColossalFramework;
using UnityEngine;

/// <summary>
/// A value type. SimulationStep reaches entry 0 through m_districts.m_buffer[0] directly, so the
/// change lands in the buffer itself. A District copied into a local variable is a separate copy,
/// and Add or Set calls on it do not change the stored district.
/// </summary>
public struct District
{
    /// <summary>
    /// A policy value packs two parts. The bits above bit 4 pick the policy group, and the low 5
    /// bits pick one bit inside that group's own mask. For example, a value of 37 gives group value
    /// 37 &gt;&gt; 5 = 1 and bit 37 &amp; 31 = 5, so it tests mask 1 &lt;&lt; 5 = 32 in the field
    /// of group 1. Group values not handled by the switch return false.
    /// </summary>
    public bool IsPolicySet(DistrictPolicies.Policies policy)
    {
        // Shifting right by 5 drops the bit index and leaves the group number. It must decode the
        // same way as SetPolicy and UnsetPolicy so the three methods agree on which field holds a
        // given policy.
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Specialization:
                // The single-bit mask is cast to the group's enum so it can be ANDed with the
                // typed field. A non-zero result means the bit is on. Other bits set in the field
                // do not affect the test.
                return (m_specializationPolicies & (DistrictPolicies.Specialization)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Specialization.None;
            case DistrictPolicies.Types.Services:
                return (m_servicePolicies & (DistrictPolicies.Services)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Services.None;
            case DistrictPolicies.Types.Taxation:
                return (m_taxationPolicies & (DistrictPolicies.Taxation)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Taxation.None;
            case DistrictPolicies.Types.CityPlanning:
                return (m_cityPlanningPolicies & (DistrictPolicies.CityPlanning)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.CityPlanning.None;
            case DistrictPolicies.Types.Special:
                return (m_specialPolicies & (DistrictPolicies.Special)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Special.None;
            case DistrictPolicies.Types.Event:
                return (m_eventPolicies & (DistrictPolicies.Event)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Event.None;
        }
        // Reached only when the group value matches none of the six cases. An out-of-range policy
        // reads as not set instead of throwing.
        return false;
    }

    /// <summary>
    /// Turns on one policy bit in the field of its group, decoded the same way as IsPolicySet.
    /// Specialization policies fall into four families that exclude each other within the family:
    /// setting one member first clears every member of that family. The other groups simply OR the
    /// bit in, so setting a policy twice changes nothing.
    /// </summary>
    public void SetPolicy(DistrictPolicies.Policies policy)
    {
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Specialization:
                {
                    // Builds the single-bit specialization mask once. The four family checks below
                    // and the final OR all reuse it.
                    DistrictPolicies.Specialization specialization = (DistrictPolicies.Specialization)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                    if ((specialization & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) != DistrictPolicies.Specialization.None)
                    {
                        m_specializationPolicies &= ~(DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore);
                    }
                    // Commercial family: Leisure, Tourist, Organic and CommercialWallToWall share
                    // one slot, in the same way as the industrial four.
                    if ((specialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != DistrictPolicies.Specialization.None)
                    {
                        m_specializationPolicies &= ~(DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall);
                    }
                    // Residential family: Selfsufficient and ResidentialWallToWall exclude each
                    // other.
                    if ((specialization & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) != DistrictPolicies.Specialization.None)
                    {
                        m_specializationPolicies &= ~(DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall);
                    }
                    // Office family: Hightech, OfficeWallToWall and Financial exclude each other.
                    if ((specialization & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) != DistrictPolicies.Specialization.None)
                    {
                        m_specializationPolicies &= ~(DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial);
                    }
                    // Must come after the clearing steps. If it came before, the new bit would be
                    // wiped along with its family. Bits from other families stay untouched, so a
                    // district can hold one specialization per family at the same time.
                    m_specializationPolicies |= specialization;
                    return;
                }
            case DistrictPolicies.Types.Services:
                // Services, taxation, city planning, special and event policies have no exclusion
                // rules, so any number can be on together.
                m_servicePolicies |= (DistrictPolicies.Services)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                return;
            case DistrictPolicies.Types.Taxation:
                m_taxationPolicies |= (DistrictPolicies.Taxation)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                return;
            case DistrictPolicies.Types.CityPlanning:
                m_cityPlanningPolicies |= (DistrictPolicies.CityPlanning)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                return;
            case DistrictPolicies.Types.Special:
                m_specialPolicies |= (DistrictPolicies.Special)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                return;
            case DistrictPolicies.Types.Event:
                m_eventPolicies |= (DistrictPolicies.Event)(1 << (int)(policy & (DistrictPolicies.Policies)31));
                return;
            // A group value outside the handled set is ignored and no field changes.
            default:
                return;
        }
    }

    /// <summary>
    /// Clears one policy bit, found the same way as in SetPolicy. It does no family handling, so
    /// unsetting one specialization leaves the others in its family as they were. Unsetting a bit
    /// that is already clear changes nothing.
    /// </summary>
    public void UnsetPolicy(DistrictPolicies.Policies policy)
    {
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Specialization:
                // ~(1 << n) has every bit set except bit n. ANDing with it clears only that policy
                // and keeps the rest of the group's flags.
                m_specializationPolicies &= (DistrictPolicies.Specialization)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            case DistrictPolicies.Types.Services:
                m_servicePolicies &= (DistrictPolicies.Services)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            case DistrictPolicies.Types.Taxation:
                m_taxationPolicies &= (DistrictPolicies.Taxation)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            case DistrictPolicies.Types.CityPlanning:
                m_cityPlanningPolicies &= (DistrictPolicies.CityPlanning)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            case DistrictPolicies.Types.Special:
                m_specialPolicies &= (DistrictPolicies.Special)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            case DistrictPolicies.Types.Event:
                m_eventPolicies &= (DistrictPolicies.Event)(~(1 << (int)(policy & (DistrictPolicies.Policies)31)));
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Picks one set bit at random from the lowest maxFlagCount bits of bitmask and returns it as a
    /// single-bit mask. It makes two passes: the first counts the set bits, then the randomizer
    /// picks a 1-based position among them, and the second pass walks the bits again until the
    /// running count reaches that position. Set bits at or above maxFlagCount are never counted or
    /// picked. An empty range returns 0, which every caller treats as no flag.
    /// </summary>
    private static int RandomFlagFromBitmask(int bitmask, int maxFlagCount = 32)
    {
        int flagCount = 0;
        // First pass: counts how many of the allowed low bits are set.
        for (int i = 0; i < maxFlagCount; i++)
        {
            if ((bitmask & 1 << i) != 0)
            {
                flagCount++;
            }
        }
        // Returns before asking the randomizer for a position when nothing is set. Callers then
        // see 0 and skip their message.
        if (flagCount == 0)
        {
            return 0;
        }
        // The target is a 1-based position among the set bits, not a bit index. For example, with
        // bitmask 10 (binary 1010) flagCount is 2. A target of 2 makes the second pass count bit 1
        // as the first and bit 3 as the second, so it returns 1 << 3 = 8.
        int target = Singleton<SimulationManager>.instance.m_randomizer.Int32(1, flagCount);
        flagCount = 0;
        // Second pass. The equality check runs on every bit, but the count only rises at set bits,
        // so it can first match only at the set bit that reached the target.
        for (int j = 0; j < maxFlagCount; j++)
        {
            if ((bitmask & 1 << j) != 0)
            {
                flagCount++;
            }
            if (flagCount == target)
            {
                return 1 << j;
            }
        }
        // Reached only if the target lies outside 1 to flagCount. The error is logged and 0 is
        // returned, so callers send no message.
        Debug.LogError("Error in finding random flag");
        return 0;
    }

    /// <summary>
    /// Runs the periodic step for one district; districtID is its index in the manager's buffer.
    /// The order is fixed: Update the accumulators, derive happiness and crime from the m_temp
    /// values, fold into entry 0 if non-zero, Reset, check one random policy group for a message,
    /// then (entry 0 only) publish statistics. Moving Reset before the fold or the averages would
    /// feed cleared values into them.
    /// </summary>
    public void SimulationStep(byte districtID)
    {
        // Both singletons are cached in locals because the policy message code below reads and
        // writes the frame throttle on the district manager many times.
        SimulationManager simulationManager = Singleton<SimulationManager>.instance;
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        // The frame index masked with 4095 is its position in a 4096-frame cycle. Values from 3840
        // to 4095 are the last 256 frames of each cycle. On those steps the birth, death, import,
        // export and tourist accumulators are also updated, folded into entry 0 and reset; on
        // other steps they are left alone.
        bool lastFrame = (simulationManager.m_currentFrameIndex & 4095u) >= 3840u;
        // The whole update block, including the happiness and crime averages, is skipped when the
        // population temp count is 10,000,000 or more. The fold into entry 0 and the resets below
        // still run, so that step's reported data is dropped.
        if (m_populationData.m_tempCount < 10000000u)
        {
            // Each accumulator is updated here, before any m_temp value is reset. The happiness
            // and crime code just below still reads m_temp fields after these calls.
            m_populationData.Update();
            m_productionData.Update();
            m_groundData.Update();
            m_childData.Update();
            m_teenData.Update();
            m_youngData.Update();
            m_adultData.Update();
            m_seniorData.Update();
            m_childHealthData.Update();
            m_childSickData.Update();
            m_seniorHealthData.Update();
            m_seniorSickData.Update();
            m_elementaryEligibleData.Update();
            m_highschoolEligibleData.Update();
            m_universityEligibleData.Update();
            m_educated0Data.Update();
            m_educated1Data.Update();
            m_educated2Data.Update();
            m_educated3Data.Update();
            m_education1Data.Update();
            m_education2Data.Update();
            m_education3Data.Update();
            m_student1Data.Update();
            m_student2Data.Update();
            m_student3Data.Update();
            m_libraryVisitorData.Update();
            m_residentialData.Update();
            m_commercialData.Update();
            m_visitorData.Update();
            m_industrialData.Update();
            m_officeData.Update();
            m_playerData.Update();
            m_farmingData.Update();
            m_forestryData.Update();
            m_oreData.Update();
            m_oilData.Update();
            m_leisureData.Update();
            m_touristData.Update();
            m_organicData.Update();
            m_selfsufficientData.Update();
            m_hightechData.Update();
            m_playerConsumption.Update();
            m_residentialConsumption.Update();
            m_commercialConsumption.Update();
            m_industrialConsumption.Update();
            m_officeConsumption.Update();
            m_usageData.Update();
            m_hippieData.Update();
            m_hipsterData.Update();
            m_redneckData.Update();
            m_gangstaData.Update();
            // These once-per-cycle accumulators are updated only on last-frame steps, which
            // matches the gated Reset at 279 and the gated add in AddDistrictData.
            if (lastFrame)
            {
                m_birthData.Update();
                m_deathData.Update();
                m_ageAtDeathData.Update();
                m_deadSeniorsData.Update();
                m_importData.Update();
                m_exportData.Update();
                m_tourist1Data.Update();
                m_tourist2Data.Update();
                m_tourist3Data.Update();
            }
            // The Add*Data methods add happiness multiplied by the home or workplace count. So
            // this sum divided by the count total is an average weighted by homes and workplaces
            // across the four zone types. Player buildings are left out here but included in
            // crime.
            uint happinessSum = m_residentialData.m_tempHappiness + m_commercialData.m_tempHappiness + m_industrialData.m_tempHappiness + m_officeData.m_tempHappiness;
            uint homeOrWorkCount = m_residentialData.m_tempHomeOrWorkCount + m_commercialData.m_tempHomeOrWorkCount + m_industrialData.m_tempHomeOrWorkCount + m_officeData.m_tempHomeOrWorkCount;
            if (homeOrWorkCount != 0u)
            {
                // Adding half the divisor before dividing rounds to the nearest integer instead of
                // down. For example, a sum of 1250 over 20 homes gives (1250 + 10) / 20 = 63,
                // where plain division would give 62. The byte cast keeps only the low 8 bits of
                // the quotient.
                m_finalHappiness = (byte)((happinessSum + (homeOrWorkCount >> 1)) / homeOrWorkCount);
            }
            else
            {
                // With no homes or workplaces there is nothing to average, so happiness is 0
                // instead of a division by zero.
                m_finalHappiness = 0;
            }
            // The crime sum includes player buildings, which the Add*Data methods also weight by
            // their work count.
            uint crimeSum = m_playerData.m_tempCrimeRate + m_residentialData.m_tempCrimeRate + m_commercialData.m_tempCrimeRate + m_industrialData.m_tempCrimeRate + m_officeData.m_tempCrimeRate;
            // Adds player buildings to the denominator only after happiness has used the four-zone
            // total. Moving this line up would dilute happiness with player workplaces, which add
            // no happiness.
            homeOrWorkCount += m_playerData.m_tempHomeOrWorkCount;
            if (homeOrWorkCount != 0u)
            {
                // Same nearest rounding as happiness. For example, a sum of 900 over 40 gives (900
                // + 20) / 40 = 23.
                m_finalCrimeRate = (byte)((crimeSum + (homeOrWorkCount >> 1)) / homeOrWorkCount);
            }
            else
            {
                m_finalCrimeRate = 0;
            }
        }
        // Update global statistics
        if (districtID != 0)
        {
            // Every district except entry 0 adds its accumulators into entry 0, so entry 0 ends up
            // with city-wide sums. This must run before the Reset calls below while m_temp data is
            // still present, and it runs even when the update block was skipped. Passing lastFrame
            // makes the once-per-cycle accumulators fold in only on the steps that also reset
            // them.
            districtManager.m_districts.m_buffer[0].AddDistrictData(ref this, lastFrame);
        }
        // Reset statistics for next simulation step
        m_populationData.Reset();
        // Clears every per-step accumulator so the next step starts counting from zero. Every
        // building must report again each step, because anything added now is lost at the next
        // Reset.
        m_productionData.Reset();
        m_groundData.Reset();
        m_childData.Reset();
        m_teenData.Reset();
        m_youngData.Reset();
        m_adultData.Reset();
        m_seniorData.Reset();
        m_childHealthData.Reset();
        m_childSickData.Reset();
        m_seniorHealthData.Reset();
        m_seniorSickData.Reset();
        m_elementaryEligibleData.Reset();
        m_highschoolEligibleData.Reset();
        m_universityEligibleData.Reset();
        m_educated0Data.Reset();
        m_educated1Data.Reset();
        m_educated2Data.Reset();
        m_educated3Data.Reset();
        m_education1Data.Reset();
        m_education2Data.Reset();
        m_education3Data.Reset();
        m_student1Data.Reset();
        m_student2Data.Reset();
        m_student3Data.Reset();
        m_libraryVisitorData.Reset();
        m_residentialData.Reset();
        m_commercialData.Reset();
        m_visitorData.Reset();
        m_industrialData.Reset();
        m_officeData.Reset();
        m_playerData.Reset();
        m_farmingData.Reset();
        m_forestryData.Reset();
        m_oreData.Reset();
        m_oilData.Reset();
        m_leisureData.Reset();
        m_touristData.Reset();
        m_organicData.Reset();
        m_selfsufficientData.Reset();
        m_hightechData.Reset();
        m_playerConsumption.Reset();
        m_residentialConsumption.Reset();
        m_commercialConsumption.Reset();
        m_industrialConsumption.Reset();
        m_officeConsumption.Reset();
        m_usageData.Reset();
        m_hippieData.Reset();
        m_hipsterData.Reset();
        m_redneckData.Reset();
        m_gangstaData.Reset();
        // The once-per-cycle accumulators are reset only here, on last-frame steps. Whatever is
        // added to them between those steps is kept across the in-between steps.
        if (lastFrame)
        {
            m_birthData.Reset();
            m_deathData.Reset();
            m_deadSeniorsData.Reset();
            m_ageAtDeathData.Reset();
            m_importData.Reset();
            m_exportData.Reset();
            m_tourist1Data.Reset();
            m_tourist2Data.Reset();
            m_tourist3Data.Reset();
        }
        // Each step picks one policy group at random by case number 0 to 5. Only that group's
        // effect mask is examined and cleared. Effect bits of the other groups stay in place until
        // their group is picked on a later step.
        switch (Singleton<SimulationManager>.instance.m_randomizer.Int32(0, 5))
        {
            case 0:
                {
                    // The effect field marks policies that had an effect. ANDing it with the
                    // active policies drops effect bits of policies that have since been unset, so
                    // no message is sent for them.
                    DistrictPolicies.Specialization specializationEffect = m_specializationPolicies & m_specializationPoliciesEffect;
                    // Cleared before the checks, so an effect not turned into a message this time
                    // is discarded, not retried.
                    m_specializationPoliciesEffect = DistrictPolicies.Specialization.None;
                    // Specialization messages need at least one industrial or commercial building
                    // in the district, measured by the final building counts of the last Update.
                    if (specializationEffect != DistrictPolicies.Specialization.None && (m_industrialData.m_finalBuildingCount != 0 || m_commercialData.m_finalBuildingCount != 0))
                    {
                        // Only the low 13 bits are eligible for picking.
                        DistrictPolicies.Specialization specializationFlag = (DistrictPolicies.Specialization)RandomFlagFromBitmask((int)specializationEffect, 13);
                        if (specializationFlag != DistrictPolicies.Specialization.None)
                        {
                            bool supported = false;
                            // A picked flag counts as supported only when the district has
                            // buildings of the matching zone. Because of the gate at 297, a
                            // residential or office family flag needs its own zone's buildings and
                            // also an industrial or commercial building.
                            if ((specializationFlag & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) != DistrictPolicies.Specialization.None && m_industrialData.m_finalBuildingCount != 0)
                            {
                                supported = true;
                            }
                            if ((specializationFlag & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != DistrictPolicies.Specialization.None && m_commercialData.m_finalBuildingCount != 0)
                            {
                                supported = true;
                            }
                            if ((specializationFlag & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) != DistrictPolicies.Specialization.None && m_residentialData.m_finalBuildingCount != 0)
                            {
                                supported = true;
                            }
                            if ((specializationFlag & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) != DistrictPolicies.Specialization.None && m_officeData.m_finalBuildingCount != 0)
                            {
                                supported = true;
                            }
                            // An unsupported flag sends nothing. Its effect bit was already
                            // cleared at 296.
                            if (supported)
                            {
                                // m_nextPolicyMessageFrame1 lives on the district manager, so one
                                // throttle covers all districts and all six policy groups. After a
                                // message is posted, no other policy message can be posted for
                                // 5000 to 10000 frames.
                                uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                                if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                                {
                                    districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                    // The flag holds a single bit, so ToString yields one enum
                                    // member name. That name is passed to TryCreateDistrictMessage
                                    // together with the district index.
                                    Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", specializationFlag.ToString(), districtID);
                                }
                            }
                        }
                    }
                    break;
                }
            case 1:
                {
                    // Services group: at least one building of any of the four zone types is
                    // needed. Picking covers the low 29 bits.
                    DistrictPolicies.Services servicesEffect = m_servicePolicies & m_servicePoliciesEffect;
                    m_servicePoliciesEffect = DistrictPolicies.Services.None;
                    if (servicesEffect != DistrictPolicies.Services.None && (m_residentialData.m_finalBuildingCount != 0 || m_commercialData.m_finalBuildingCount != 0 || m_industrialData.m_finalBuildingCount != 0 || m_officeData.m_finalBuildingCount != 0))
                    {
                        DistrictPolicies.Services servicesFlag = (DistrictPolicies.Services)RandomFlagFromBitmask((int)servicesEffect, 29);
                        if (servicesFlag != DistrictPolicies.Services.None)
                        {
                            uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                            if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                            {
                                districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", servicesFlag.ToString(), districtID);
                            }
                        }
                    }
                    break;
                }
            case 2:
                {
                    DistrictPolicies.Taxation taxationEffect = m_taxationPolicies & m_taxationPoliciesEffect;
                    m_taxationPoliciesEffect = DistrictPolicies.Taxation.None;
                    // Taxation group: the gate reads residential and commercial final building
                    // counts together with the office consumption building count. Picking covers
                    // the low 11 bits.
                    if (taxationEffect != DistrictPolicies.Taxation.None && (m_residentialData.m_finalBuildingCount != 0 || m_commercialData.m_finalBuildingCount != 0 || m_officeConsumption.m_finalBuildingCount != 0))
                    {
                        DistrictPolicies.Taxation taxationFlag = (DistrictPolicies.Taxation)RandomFlagFromBitmask((int)taxationEffect, 11);
                        if (taxationFlag != DistrictPolicies.Taxation.None)
                        {
                            uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                            if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                            {
                                districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", taxationFlag.ToString(), districtID);
                            }
                        }
                    }
                    break;
                }
            case 3:
                {
                    DistrictPolicies.CityPlanning cityPlanningEffect = m_cityPlanningPolicies & m_cityPlanningPoliciesEffect;
                    m_cityPlanningPoliciesEffect = DistrictPolicies.CityPlanning.None;
                    // City planning group: any zone building allows a message. Picking covers the
                    // low 26 bits.
                    if (cityPlanningEffect != DistrictPolicies.CityPlanning.None && (m_residentialData.m_finalBuildingCount != 0 || m_commercialData.m_finalBuildingCount != 0 || m_industrialData.m_finalBuildingCount != 0 || m_officeData.m_finalBuildingCount != 0))
                    {
                        DistrictPolicies.CityPlanning cityPlanningFlag = (DistrictPolicies.CityPlanning)RandomFlagFromBitmask((int)cityPlanningEffect, 26);
                        if (cityPlanningFlag != DistrictPolicies.CityPlanning.None)
                        {
                            uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                            if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                            {
                                districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", cityPlanningFlag.ToString(), districtID);
                            }
                        }
                    }
                    break;
                }
            case 4:
                {
                    DistrictPolicies.Special specialEffect = m_specialPolicies & m_specialPoliciesEffect;
                    m_specialPoliciesEffect = DistrictPolicies.Special.None;
                    if (specialEffect != DistrictPolicies.Special.None && (m_residentialData.m_finalBuildingCount != 0 || m_commercialData.m_finalBuildingCount != 0))
                    {
                        // With maxFlagCount 1 only bit 0 can be picked. Special effects on any
                        // higher bit clear at 392 without a message.
                        DistrictPolicies.Special specialFlag = (DistrictPolicies.Special)RandomFlagFromBitmask((int)specialEffect, 1);
                        if (specialFlag != DistrictPolicies.Special.None)
                        {
                            uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                            if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                            {
                                districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", specialFlag.ToString(), districtID);
                            }
                        }
                    }
                    break;
                }
            case 5:
                {
                    // ~480 clears bits 5 to 8 (480 = 32 + 64 + 128 + 256), so effects on those
                    // four event bits are never picked. Picking covers the low 17 bits and needs
                    // at least one residential building.
                    DistrictPolicies.Event eventEffect = m_eventPolicies & m_eventPoliciesEffect & (DistrictPolicies.Event)(~480);
                    m_eventPoliciesEffect = DistrictPolicies.Event.None;
                    if (eventEffect != DistrictPolicies.Event.None && m_residentialData.m_finalBuildingCount != 0)
                    {
                        DistrictPolicies.Event eventFlag = (DistrictPolicies.Event)RandomFlagFromBitmask((int)eventEffect, 17);
                        if (eventFlag != DistrictPolicies.Event.None)
                        {
                            uint currentFrameIndex = simulationManager.m_currentFrameIndex;
                            if (districtManager.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                            {
                                districtManager.m_nextPolicyMessageFrame1 = currentFrameIndex + simulationManager.m_randomizer.UInt32(5000u, 10000u);
                                Singleton<MessageManager>.instance.TryCreateDistrictMessage("CHIRP_POLICY", eventFlag.ToString(), districtID);
                            }
                        }
                    }
                    break;
                }
        }
        // Only entry 0, which holds the city-wide sums, publishes statistics and pays city-level
        // policy costs. Per-district steps stop here.
        if (districtID == 0)
        {
            // While BoostConnections is set on entry 0, each of its steps fetches 62500 as a
            // PolicyCost under the Tourism service.
            if ((m_cityPlanningPolicies & DistrictPolicies.CityPlanning.BoostConnections) != DistrictPolicies.CityPlanning.None)
            {
                Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 62500, ItemClass.Service.Tourism, ItemClass.SubService.None, ItemClass.Level.None);
            }
            StatisticsManager statisticsManager = Singleton<StatisticsManager>.instance;
            // Acquire(index, count) returns the slot at index in an array of count slots. The four
            // slots here follow education levels 0 to 3 from the m_educated* accumulators.
            StatisticBase unemployed = statisticsManager.Acquire<StatisticArray>(StatisticType.Unemployed);
            unemployed.Acquire<StatisticInt32>(0, 4).Set((int)m_educated0Data.m_finalUnemployed);
            unemployed.Acquire<StatisticInt32>(1, 4).Set((int)m_educated1Data.m_finalUnemployed);
            unemployed.Acquire<StatisticInt32>(2, 4).Set((int)m_educated2Data.m_finalUnemployed);
            unemployed.Acquire<StatisticInt32>(3, 4).Set((int)m_educated3Data.m_finalUnemployed);
            StatisticBase eligibleWorkers = statisticsManager.Acquire<StatisticArray>(StatisticType.EligibleWorkers);
            eligibleWorkers.Acquire<StatisticInt32>(0, 4).Set((int)m_educated0Data.m_finalEligibleWorkers);
            eligibleWorkers.Acquire<StatisticInt32>(1, 4).Set((int)m_educated1Data.m_finalEligibleWorkers);
            eligibleWorkers.Acquire<StatisticInt32>(2, 4).Set((int)m_educated2Data.m_finalEligibleWorkers);
            eligibleWorkers.Acquire<StatisticInt32>(3, 4).Set((int)m_educated3Data.m_finalEligibleWorkers);
            StatisticBase workplaceCount = statisticsManager.Acquire<StatisticArray>(StatisticType.WorkplaceCount);
            // Workplace slot order: commercial, industrial, office, then player buildings in slot
            // 3.
            workplaceCount.Acquire<StatisticInt32>(0, 4).Set((int)m_commercialData.m_finalHomeOrWorkCount);
            workplaceCount.Acquire<StatisticInt32>(1, 4).Set((int)m_industrialData.m_finalHomeOrWorkCount);
            workplaceCount.Acquire<StatisticInt32>(2, 4).Set((int)m_officeData.m_finalHomeOrWorkCount);
            workplaceCount.Acquire<StatisticInt32>(3, 4).Set((int)m_playerData.m_finalHomeOrWorkCount);
            StatisticBase electricityCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.ElectricityCapacity);
            // The production values are published as they are stored, without the factor of 16
            // that the Get*Capacity methods apply.
            electricityCapacity.Set((int)m_productionData.m_finalElectricityCapacity);
            StatisticBase renewableElectricity = statisticsManager.Acquire<StatisticInt32>(StatisticType.RenewableElectricity);
            renewableElectricity.Set((int)m_productionData.m_finalRenewableElectricity);
            StatisticBase pollutingElectricity = statisticsManager.Acquire<StatisticInt32>(StatisticType.PollutingElectricity);
            pollutingElectricity.Set((int)m_productionData.m_finalPollutingElectricity);
            StatisticBase waterCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.WaterCapacity);
            waterCapacity.Set((int)m_productionData.m_finalWaterCapacity);
            StatisticBase sewageCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.SewageCapacity);
            sewageCapacity.Set((int)m_productionData.m_finalSewageCapacity);
            StatisticBase incinerationCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.IncinerationCapacity);
            incinerationCapacity.Set((int)m_productionData.m_finalIncinerationCapacity);
            StatisticBase garbageAmount = statisticsManager.Acquire<StatisticInt32>(StatisticType.GarbageAmount);
            garbageAmount.Set((int)m_productionData.m_finalGarbageAmount);
            StatisticBase garbageCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.GarbageCapacity);
            garbageCapacity.Set((int)m_productionData.m_finalGarbageCapacity);
            StatisticBase healCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.HealCapacity);
            healCapacity.Set((int)m_productionData.m_finalHealCapacity);
            StatisticBase cremateCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.CremateCapacity);
            cremateCapacity.Set((int)m_productionData.m_finalCremateCapacity);
            StatisticBase deadAmount = statisticsManager.Acquire<StatisticInt32>(StatisticType.DeadAmount);
            deadAmount.Set((int)m_productionData.m_finalDeadAmount);
            StatisticBase deadCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.DeadCapacity);
            deadCapacity.Set((int)m_productionData.m_finalDeadCapacity);
            StatisticBase prisonerAmount = statisticsManager.Acquire<StatisticInt32>(StatisticType.PrisonerAmount);
            prisonerAmount.Set((int)m_productionData.m_finalCriminalAmount);
            StatisticBase educationCapacity = statisticsManager.Acquire<StatisticArray>(StatisticType.EducationCapacity);
            educationCapacity.Acquire<StatisticInt32>(0, 3).Set((int)m_productionData.m_finalEducation1Capacity);
            educationCapacity.Acquire<StatisticInt32>(1, 3).Set((int)m_productionData.m_finalEducation2Capacity);
            educationCapacity.Acquire<StatisticInt32>(2, 3).Set((int)m_productionData.m_finalEducation3Capacity);
            StatisticBase garbagePilesStatistic = statisticsManager.Acquire<StatisticInt32>(StatisticType.GarbagePiles);
            // The city garbage pile figure is the average of each zone's pile value weighted by
            // its building count, rounded to nearest.
            int garbagePiles = 0;
            int buildingCount = 0;
            garbagePiles += m_playerConsumption.m_finalGarbagePiles * m_playerConsumption.m_finalBuildingCount;
            garbagePiles += m_residentialConsumption.m_finalGarbagePiles * m_residentialConsumption.m_finalBuildingCount;
            garbagePiles += m_commercialConsumption.m_finalGarbagePiles * m_commercialConsumption.m_finalBuildingCount;
            garbagePiles += m_industrialConsumption.m_finalGarbagePiles * m_industrialConsumption.m_finalBuildingCount;
            garbagePiles += m_officeConsumption.m_finalGarbagePiles * m_officeConsumption.m_finalBuildingCount;
            buildingCount += m_playerConsumption.m_finalBuildingCount;
            buildingCount += m_residentialConsumption.m_finalBuildingCount;
            buildingCount += m_commercialConsumption.m_finalBuildingCount;
            buildingCount += m_industrialConsumption.m_finalBuildingCount;
            buildingCount += m_officeConsumption.m_finalBuildingCount;
            if (buildingCount != 0)
            {
                // Worked example: player 2 piles over 10 buildings and residential 5 piles over 30
                // give 20 + 150 = 170 over 40 buildings, so (170 + 20) / 40 = 4. With no buildings
                // the raw sum, which is then 0, is published.
                garbagePiles = (garbagePiles + (buildingCount >> 1)) / buildingCount;
            }
            garbagePilesStatistic.Set(garbagePiles);
            StatisticBase citizenHealth = statisticsManager.Acquire<StatisticArray>(StatisticType.CitizenHealth);
            citizenHealth.Acquire<StatisticInt32>(0, 4).Set((int)m_residentialData.m_finalHealth);
            citizenHealth.Acquire<StatisticInt32>(1, 4).Set((int)m_commercialData.m_finalHealth);
            citizenHealth.Acquire<StatisticInt32>(2, 4).Set((int)m_industrialData.m_finalHealth);
            citizenHealth.Acquire<StatisticInt32>(3, 4).Set((int)m_officeData.m_finalHealth);
            StatisticBase citizenHappiness = statisticsManager.Acquire<StatisticArray>(StatisticType.CitizenHappiness);
            citizenHappiness.Acquire<StatisticInt32>(0, 4).Set((int)m_residentialData.m_finalHappiness);
            citizenHappiness.Acquire<StatisticInt32>(1, 4).Set((int)m_commercialData.m_finalHappiness);
            citizenHappiness.Acquire<StatisticInt32>(2, 4).Set((int)m_industrialData.m_finalHappiness);
            citizenHappiness.Acquire<StatisticInt32>(3, 4).Set((int)m_officeData.m_finalHappiness);
            StatisticBase cityHappiness = statisticsManager.Acquire<StatisticInt32>(StatisticType.CityHappiness);
            cityHappiness.Set((int)m_finalHappiness);
            StatisticBase crimeRate = statisticsManager.Acquire<StatisticArray>(StatisticType.CrimeRate);
            // The single city crime rate is written into all four slots of the crime array.
            crimeRate.Acquire<StatisticInt32>(0, 4).Set((int)m_finalCrimeRate);
            crimeRate.Acquire<StatisticInt32>(1, 4).Set((int)m_finalCrimeRate);
            crimeRate.Acquire<StatisticInt32>(2, 4).Set((int)m_finalCrimeRate);
            crimeRate.Acquire<StatisticInt32>(3, 4).Set((int)m_finalCrimeRate);
            StatisticBase studentCount = statisticsManager.Acquire<StatisticArray>(StatisticType.StudentCount);
            studentCount.Acquire<StatisticInt32>(0, 3).Set((int)m_student1Data.m_finalCount);
            studentCount.Acquire<StatisticInt32>(1, 3).Set((int)m_student2Data.m_finalCount);
            studentCount.Acquire<StatisticInt32>(2, 3).Set((int)m_student3Data.m_finalCount);
            StatisticBase libraryVisitorCount = statisticsManager.Acquire<StatisticInt32>(StatisticType.LibraryVisitorCount);
            libraryVisitorCount.Set((int)m_libraryVisitorData.m_finalCount);
            StatisticBase educatedCount = statisticsManager.Acquire<StatisticArray>(StatisticType.EducatedCount);
            educatedCount.Acquire<StatisticInt32>(0, 4).Set((int)m_educated0Data.m_finalCount);
            educatedCount.Acquire<StatisticInt32>(1, 4).Set((int)m_educated1Data.m_finalCount);
            educatedCount.Acquire<StatisticInt32>(2, 4).Set((int)m_educated2Data.m_finalCount);
            educatedCount.Acquire<StatisticInt32>(3, 4).Set((int)m_educated3Data.m_finalCount);
            StatisticBase abandonedBuildings = statisticsManager.Acquire<StatisticArray>(StatisticType.AbandonedBuildings);
            abandonedBuildings.Acquire<StatisticInt32>(0, 4).Set((int)m_residentialData.m_finalAbandonedCount);
            abandonedBuildings.Acquire<StatisticInt32>(1, 4).Set((int)m_commercialData.m_finalAbandonedCount);
            abandonedBuildings.Acquire<StatisticInt32>(2, 4).Set((int)m_industrialData.m_finalAbandonedCount);
            abandonedBuildings.Acquire<StatisticInt32>(3, 4).Set((int)m_officeData.m_finalAbandonedCount);
            StatisticBase buildingArea = statisticsManager.Acquire<StatisticArray>(StatisticType.BuildingArea);
            // Building area uses five slots, the fifth for player buildings.
            buildingArea.Acquire<StatisticInt32>(0, 5).Set((int)m_residentialData.m_finalBuildingArea);
            buildingArea.Acquire<StatisticInt32>(1, 5).Set((int)m_commercialData.m_finalBuildingArea);
            buildingArea.Acquire<StatisticInt32>(2, 5).Set((int)m_industrialData.m_finalBuildingArea);
            buildingArea.Acquire<StatisticInt32>(3, 5).Set((int)m_officeData.m_finalBuildingArea);
            buildingArea.Acquire<StatisticInt32>(4, 5).Set((int)m_playerData.m_finalBuildingArea);
            StatisticBase specializationArea = statisticsManager.Acquire<StatisticArray>(StatisticType.SpecializationArea);
            // Specialization area slot order: farming, forestry, ore, oil, leisure, tourist,
            // organic, self-sufficient, high-tech.
            specializationArea.Acquire<StatisticInt32>(0, 9).Set((int)m_farmingData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(1, 9).Set((int)m_forestryData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(2, 9).Set((int)m_oreData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(3, 9).Set((int)m_oilData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(4, 9).Set((int)m_leisureData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(5, 9).Set((int)m_touristData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(6, 9).Set((int)m_organicData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(7, 9).Set((int)m_selfsufficientData.m_finalBuildingArea);
            specializationArea.Acquire<StatisticInt32>(8, 9).Set((int)m_hightechData.m_finalBuildingArea);
            StatisticBase groundPollution = statisticsManager.Acquire<StatisticInt32>(StatisticType.GroundPollution);
            // Ground pollution goes through GetGroundPollution, so it is published on a 0 to 100
            // scale. Water pollution uses the same building-weighted average as GetWaterPollution.
            groundPollution.Set(GetGroundPollution());
            StatisticBase waterPollution = statisticsManager.Acquire<StatisticInt32>(StatisticType.WaterPollution);
            waterPollution.Set(GetWaterPollution());
            StatisticBase touristVisits = statisticsManager.Acquire<StatisticArray>(StatisticType.TouristVisits);
            // Tourist visits publish m_averageCount, not m_finalCount like the other count
            // statistics.
            touristVisits.Acquire<StatisticInt32>(0, 3).Set((int)m_tourist1Data.m_averageCount);
            touristVisits.Acquire<StatisticInt32>(1, 3).Set((int)m_tourist2Data.m_averageCount);
            touristVisits.Acquire<StatisticInt32>(2, 3).Set((int)m_tourist3Data.m_averageCount);
            StatisticBase birthRate = statisticsManager.Acquire<StatisticInt32>(StatisticType.BirthRate);
            birthRate.Set((int)m_birthData.m_finalCount);
            StatisticBase deathRate = statisticsManager.Acquire<StatisticInt32>(StatisticType.DeathRate);
            deathRate.Set((int)m_deathData.m_finalCount);
            StatisticBase heatingCapacity = statisticsManager.Acquire<StatisticInt32>(StatisticType.HeatingCapacity);
            heatingCapacity.Set((int)m_productionData.m_finalHeatingCapacity);
            StatisticBase heatingConsumption = statisticsManager.Acquire<StatisticArray>(StatisticType.HeatingConsumption);
            heatingConsumption.Acquire<StatisticInt32>(0, 5).Set((int)m_residentialConsumption.m_finalHeatingConsumption);
            heatingConsumption.Acquire<StatisticInt32>(1, 5).Set((int)m_commercialConsumption.m_finalHeatingConsumption);
            heatingConsumption.Acquire<StatisticInt32>(2, 5).Set((int)m_industrialConsumption.m_finalHeatingConsumption);
            heatingConsumption.Acquire<StatisticInt32>(3, 5).Set((int)m_officeConsumption.m_finalHeatingConsumption);
            heatingConsumption.Acquire<StatisticInt32>(4, 5).Set((int)m_playerConsumption.m_finalHeatingConsumption);
            StatisticBase heatingUsage = statisticsManager.Acquire<StatisticInt32>(StatisticType.HeatingUsage);
            heatingUsage.Set((int)m_usageData.m_finalHeatingUsage);
            StatisticBase snowCover = statisticsManager.Acquire<StatisticInt32>(StatisticType.SnowCover);
            snowCover.Set((int)m_productionData.m_finalSnowCover);
        }
    }

    /// <summary>
    /// Adds each accumulator of source into this one; SimulationStep only calls it on entry 0.
    /// m_deadSeniorsData and m_ageAtDeathData are added on every call here, while the other
    /// once-per-cycle accumulators are added only when lastFrame is true.
    /// </summary>
    private void AddDistrictData(ref District source, bool lastFrame)
    {
        m_populationData.Add(ref source.m_populationData);
        m_productionData.Add(ref source.m_productionData);
        m_groundData.Add(ref source.m_groundData);
        m_childData.Add(ref source.m_childData);
        m_teenData.Add(ref source.m_teenData);
        m_youngData.Add(ref source.m_youngData);
        m_adultData.Add(ref source.m_adultData);
        m_seniorData.Add(ref source.m_seniorData);
        m_childHealthData.Add(ref source.m_childHealthData);
        m_childSickData.Add(ref source.m_childSickData);
        m_seniorHealthData.Add(ref source.m_seniorHealthData);
        m_seniorSickData.Add(ref source.m_seniorSickData);
        m_deadSeniorsData.Add(ref source.m_deadSeniorsData);
        m_ageAtDeathData.Add(ref source.m_ageAtDeathData);
        m_educated0Data.Add(ref source.m_educated0Data);
        m_educated1Data.Add(ref source.m_educated1Data);
        m_educated2Data.Add(ref source.m_educated2Data);
        m_educated3Data.Add(ref source.m_educated3Data);
        m_elementaryEligibleData.Add(ref source.m_elementaryEligibleData);
        m_highschoolEligibleData.Add(ref source.m_highschoolEligibleData);
        m_universityEligibleData.Add(ref source.m_universityEligibleData);
        m_education1Data.Add(ref source.m_education1Data);
        m_education2Data.Add(ref source.m_education2Data);
        m_education3Data.Add(ref source.m_education3Data);
        m_student1Data.Add(ref source.m_student1Data);
        m_student2Data.Add(ref source.m_student2Data);
        m_student3Data.Add(ref source.m_student3Data);
        m_libraryVisitorData.Add(ref source.m_libraryVisitorData);
        m_residentialData.Add(ref source.m_residentialData);
        m_commercialData.Add(ref source.m_commercialData);
        m_visitorData.Add(ref source.m_visitorData);
        m_industrialData.Add(ref source.m_industrialData);
        m_officeData.Add(ref source.m_officeData);
        m_playerData.Add(ref source.m_playerData);
        m_farmingData.Add(ref source.m_farmingData);
        m_forestryData.Add(ref source.m_forestryData);
        m_oreData.Add(ref source.m_oreData);
        m_oilData.Add(ref source.m_oilData);
        m_leisureData.Add(ref source.m_leisureData);
        m_touristData.Add(ref source.m_touristData);
        m_organicData.Add(ref source.m_organicData);
        m_selfsufficientData.Add(ref source.m_selfsufficientData);
        m_hightechData.Add(ref source.m_hightechData);
        m_playerConsumption.Add(ref source.m_playerConsumption);
        m_residentialConsumption.Add(ref source.m_residentialConsumption);
        m_commercialConsumption.Add(ref source.m_commercialConsumption);
        m_industrialConsumption.Add(ref source.m_industrialConsumption);
        m_officeConsumption.Add(ref source.m_officeConsumption);
        m_usageData.Add(ref source.m_usageData);
        m_hippieData.Add(ref source.m_hippieData);
        m_hipsterData.Add(ref source.m_hipsterData);
        m_redneckData.Add(ref source.m_redneckData);
        m_gangstaData.Add(ref source.m_gangstaData);
        // Birth, death, import, export and tourist data fold in only on last-frame steps, matching
        // when SimulationStep updates and resets them.
        if (lastFrame)
        {
            m_birthData.Add(ref source.m_birthData);
            m_deathData.Add(ref source.m_deathData);
            m_importData.Add(ref source.m_importData);
            m_exportData.Add(ref source.m_exportData);
            m_tourist1Data.Add(ref source.m_tourist1Data);
            m_tourist2Data.Add(ref source.m_tourist2Data);
            m_tourist3Data.Add(ref source.m_tourist3Data);
        }
    }

    /// <summary>
    /// Records one player-built building per call. Crime is weighted by the building's work count
    /// so it averages with the zoned buildings in SimulationStep. Consumption, piles, pollution and
    /// the behaviour's dead and sick counts go into the player consumption accumulator.
    /// </summary>
    public void AddPlayerData(ref Citizen.BehaviourData behaviour, int crimeRate, int workCount, int aliveWorkCount, int emptyWorkCount, int visitCount, int aliveVisitCount, int emptyVisitCount, int electricityConsumption, int heatingConsumption, int waterConsumption, int sewageAccumulation, int garbageAccumulation, int incomeAccumulation, int garbagePiles, int waterPollution)
    {
        // Crime multiplied by workCount. SimulationStep later divides the summed product by the
        // summed counts to get a weighted average.
        m_playerData.m_tempCrimeRate += (uint)(crimeRate * workCount);
        m_playerData.m_tempHomeOrWorkCount += (uint)workCount;
        m_playerData.m_tempAliveCount += (uint)aliveWorkCount;
        m_playerData.m_tempEmptyCount += (uint)emptyWorkCount;
        m_playerConsumption.m_tempElectricityConsumption += (uint)electricityConsumption;
        m_playerConsumption.m_tempHeatingConsumption += (uint)heatingConsumption;
        m_playerConsumption.m_tempWaterConsumption += (uint)waterConsumption;
        m_playerConsumption.m_tempSewageAccumulation += (uint)sewageAccumulation;
        m_playerConsumption.m_tempGarbageAccumulation += (uint)garbageAccumulation;
        // Each call adds one building. GetGarbagePiles and GetWaterPollution use this count as the
        // weight for per-building values, so a building reported twice in a step counts twice.
        m_playerConsumption.m_tempBuildingCount++;
        m_playerConsumption.m_tempGarbagePiles += (uint)garbagePiles;
        m_playerConsumption.m_tempWaterPollution += (uint)waterPollution;
        m_playerConsumption.m_tempDeadCount += (uint)behaviour.m_deadCount;
        m_playerConsumption.m_tempSickCount += (uint)behaviour.m_sickCount;
    }

    /// <summary>
    /// Adds one ground sample weighted by its coverage: land value and pollution are multiplied by
    /// coverage, and coverage is summed as the matching weight total. A sample with zero coverage
    /// adds nothing.
    /// </summary>
    public void AddGroundData(int landvalue, int pollution, int coverage)
    {
        m_groundData.m_tempLandvalue += (uint)(landvalue * coverage);
        m_groundData.m_tempPollution += (uint)(pollution * coverage);
        m_groundData.m_tempCoverage += (uint)coverage;
    }

    /// <summary>
    /// Records one residential building's citizens for the current step. Age, health, education and
    /// employment counts come from the behaviour data. Health, happiness, crime and level are
    /// weighted by homeCount, and consumption values are summed unweighted. Eco subservices also
    /// feed the self-sufficient specialization.
    /// </summary>
    public void AddResidentialData(ref Citizen.BehaviourData behaviour, int citizenCount, int health, int happiness, int crimeRate, int homeCount, int aliveHomeCount, int emptyHomeCount, int level, int electricityConsumption, int heatingConsumption, int waterConsumption, int sewageAccumulation, int garbageAccumulation, int incomeAccumulation, int garbagePiles, int waterPollution, ItemClass.SubService subService)
    {
        // Population is summed here only. The 10,000,000 check in SimulationStep reads this total.
        m_populationData.m_tempCount += (uint)citizenCount;
        m_childData.m_tempCount += (uint)behaviour.m_childCount;
        m_teenData.m_tempCount += (uint)behaviour.m_teenCount;
        m_youngData.m_tempCount += (uint)behaviour.m_youngCount;
        m_adultData.m_tempCount += (uint)behaviour.m_adultCount;
        m_seniorData.m_tempCount += (uint)behaviour.m_seniorCount;
        m_childHealthData.m_tempCount += (uint)behaviour.m_childHealthAccumulation;
        m_childSickData.m_tempCount += (uint)behaviour.m_sickChildCount;
        m_seniorHealthData.m_tempCount += (uint)behaviour.m_seniorHealthAccumulation;
        m_seniorSickData.m_tempCount += (uint)behaviour.m_sickSeniorCount;
        m_elementaryEligibleData.m_tempCount += (uint)behaviour.m_elementaryEligibleCount;
        m_highschoolEligibleData.m_tempCount += (uint)behaviour.m_highschoolEligibleCount;
        m_universityEligibleData.m_tempCount += (uint)behaviour.m_universityEligibleCount;
        m_educated0Data.m_tempCount += (uint)behaviour.m_educated0Count;
        m_educated0Data.m_tempUnemployed += (uint)behaviour.m_educated0Unemployed;
        m_educated0Data.m_tempEligibleWorkers += (uint)behaviour.m_educated0EligibleWorkers;
        m_educated1Data.m_tempCount += (uint)behaviour.m_educated1Count;
        m_educated1Data.m_tempUnemployed += (uint)behaviour.m_educated1Unemployed;
        m_educated1Data.m_tempEligibleWorkers += (uint)behaviour.m_educated1EligibleWorkers;
        m_educated2Data.m_tempCount += (uint)behaviour.m_educated2Count;
        m_educated2Data.m_tempUnemployed += (uint)behaviour.m_educated2Unemployed;
        m_educated2Data.m_tempEligibleWorkers += (uint)behaviour.m_educated2EligibleWorkers;
        m_educated3Data.m_tempCount += (uint)behaviour.m_educated3Count;
        m_educated3Data.m_tempUnemployed += (uint)behaviour.m_educated3Unemployed;
        m_educated3Data.m_tempEligibleWorkers += (uint)behaviour.m_educated3EligibleWorkers;
        m_education1Data.m_tempCount += (uint)behaviour.m_education1Count;
        m_education2Data.m_tempCount += (uint)behaviour.m_education2Count;
        m_education3Data.m_tempCount += (uint)behaviour.m_education3Count;
        // Health, happiness, crime and level are all multiplied by homeCount, so a building with
        // more homes weighs more in the averages.
        m_residentialData.m_tempHealth += (uint)(health * homeCount);
        m_residentialData.m_tempHappiness += (uint)(happiness * homeCount);
        m_residentialData.m_tempCrimeRate += (uint)(crimeRate * homeCount);
        m_residentialData.m_tempHomeOrWorkCount += (uint)homeCount;
        m_residentialData.m_tempAliveCount += (uint)aliveHomeCount;
        m_residentialData.m_tempEmptyCount += (uint)emptyHomeCount;
        m_residentialData.m_tempLevel += (uint)(level * homeCount);
        // Builds a histogram of homes by level: level 0 fills m_tempLevel1 up to level 4 filling
        // m_tempLevel5. Any other level value adds to the weighted m_tempLevel sum only. The
        // Calculate*DemandOffset methods read the final values of these five counters.
        switch (level)
        {
            case 0:
                m_residentialData.m_tempLevel1 += (uint)homeCount;
                break;
            case 1:
                m_residentialData.m_tempLevel2 += (uint)homeCount;
                break;
            case 2:
                m_residentialData.m_tempLevel3 += (uint)homeCount;
                break;
            case 3:
                m_residentialData.m_tempLevel4 += (uint)homeCount;
                break;
            case 4:

                m_residentialData.m_tempLevel5 += (uint)homeCount;
                break;
        }
        m_residentialConsumption.m_tempElectricityConsumption += (uint)electricityConsumption;
        m_residentialConsumption.m_tempHeatingConsumption += (uint)heatingConsumption;
        m_residentialConsumption.m_tempWaterConsumption += (uint)waterConsumption;
        m_residentialConsumption.m_tempSewageAccumulation += (uint)sewageAccumulation;
        m_residentialConsumption.m_tempGarbageAccumulation += (uint)garbageAccumulation;
        // One building per call, as in the other consumption accumulators.
        m_residentialConsumption.m_tempBuildingCount++;
        m_residentialConsumption.m_tempGarbagePiles += (uint)garbagePiles;
        m_residentialConsumption.m_tempWaterPollution += (uint)waterPollution;
        m_residentialConsumption.m_tempDeadCount += (uint)behaviour.m_deadCount;
        // Residential sickness uses the behaviour's m_totalSickCount, while the player,
        // commercial, industrial and office methods use m_sickCount. GetSickCount reads only this
        // residential figure.
        m_residentialConsumption.m_tempSickCount += (uint)behaviour.m_totalSickCount;
        switch (subService)
        {
            // Both eco residential subservices count toward the self-sufficient specialization;
            // other subservices add nothing here.
            case ItemClass.SubService.ResidentialLowEco:
            case ItemClass.SubService.ResidentialHighEco:
                m_selfsufficientData.m_tempHomeOrWorkCount += (uint)homeCount;
                m_selfsufficientData.m_tempAliveCount += (uint)aliveHomeCount;
                m_selfsufficientData.m_tempEmptyCount += (uint)emptyHomeCount;
                break;
        }
    }

    /// <summary>
    /// Records one residential building's area and condition. The condition counters are exclusive
    /// with a fixed priority: an abandoned building is never also counted as burned or collapsed,
    /// and a burned one never as collapsed.
    /// </summary>
    public void AddResidentialData(int buildingArea, bool abandoned, bool burned, bool collapsed, ItemClass.SubService subService)
    {
        m_residentialData.m_tempBuildingCount++;
        m_residentialData.m_tempBuildingArea += (uint)buildingArea;
        if (abandoned)
        {
            m_residentialData.m_tempAbandonedCount++;
        }
        else if (burned)
        {
            m_residentialData.m_tempBurnedCount++;
        }
        else if (collapsed)
        {
            m_residentialData.m_tempCollapsedCount++;
        }
        // Only eco subservices add area to self-sufficient data. The SpecializationArea statistic
        // reads it through slot 7.
        switch (subService)
        {
            case ItemClass.SubService.ResidentialLowEco:
            case ItemClass.SubService.ResidentialHighEco:
                m_selfsufficientData.m_tempBuildingArea += (uint)buildingArea;
                break;
        }
    }

    /// <summary>
    /// Records one commercial building. Workers are weighted into health, happiness, crime and
    /// level like homes in the residential method. Visitor counts go into m_visitorData, import and
    /// export into commercial consumption, and leisure, tourist and eco subservices into their
    /// specialization accumulators.
    /// </summary>
    public void AddCommercialData(ref Citizen.BehaviourData behaviour, int health, int happiness, int crimeRate, int workCount, int aliveWorkCount, int emptyWorkCount, int visitCount, int aliveVisitCount, int emptyVisitCount, int level, int electricityConsumption, int heatingConsumption, int waterConsumption, int sewageAccumulation, int garbageAccumulation, int incomeAccumulation, int garbagePiles, int waterPollution, int import, int export, ItemClass.SubService subService)
    {
        m_commercialData.m_tempHealth += (uint)(health * workCount);
        m_commercialData.m_tempHappiness += (uint)(happiness * workCount);
        m_commercialData.m_tempCrimeRate += (uint)(crimeRate * workCount);
        m_commercialData.m_tempHomeOrWorkCount += (uint)workCount;
        m_commercialData.m_tempAliveCount += (uint)aliveWorkCount;
        m_commercialData.m_tempEmptyCount += (uint)emptyWorkCount;
        m_commercialData.m_tempLevel += (uint)(level * workCount);
        // Level histogram by workplaces, same mapping as residential: level 0 fills Level1 up to
        // level 4 filling Level5.
        switch (level)
        {
            case 0:
                m_commercialData.m_tempLevel1 += (uint)workCount;
                break;
            case 1:
                m_commercialData.m_tempLevel2 += (uint)workCount;
                break;
            case 2:
                m_commercialData.m_tempLevel3 += (uint)workCount;
                break;
            case 3:
                m_commercialData.m_tempLevel4 += (uint)workCount;
                break;
            case 4:

                m_commercialData.m_tempLevel5 += (uint)workCount;
                break;
        }
        m_commercialConsumption.m_tempElectricityConsumption += (uint)electricityConsumption;
        m_commercialConsumption.m_tempHeatingConsumption += (uint)heatingConsumption;
        m_commercialConsumption.m_tempWaterConsumption += (uint)waterConsumption;
        m_commercialConsumption.m_tempSewageAccumulation += (uint)sewageAccumulation;
        m_commercialConsumption.m_tempGarbageAccumulation += (uint)garbageAccumulation;
        m_commercialConsumption.m_tempBuildingCount++;
        m_commercialConsumption.m_tempGarbagePiles += (uint)garbagePiles;
        m_commercialConsumption.m_tempWaterPollution += (uint)waterPollution;
        m_commercialConsumption.m_tempDeadCount += (uint)behaviour.m_deadCount;
        m_commercialConsumption.m_tempSickCount += (uint)behaviour.m_sickCount;
        // Commercial trade amounts are summed here. GetExportAmount and GetImportAmount add them
        // across all five consumption accumulators.
        m_commercialConsumption.m_tempExportAmount += (uint)export;
        m_commercialConsumption.m_tempImportAmount += (uint)import;
        // Visitor places are kept apart from workplaces, so GetWorkplaceCount and the workplace
        // statistic do not include them.
        m_visitorData.m_tempHomeOrWorkCount += (uint)visitCount;
        m_visitorData.m_tempAliveCount += (uint)aliveVisitCount;
        m_visitorData.m_tempEmptyCount += (uint)emptyVisitCount;
        // Only the three listed subservices feed a specialization. Other commercial subservices
        // count only in the general commercial totals.
        switch (subService)
        {
            case ItemClass.SubService.CommercialLeisure:
                m_leisureData.m_tempHomeOrWorkCount += (uint)workCount;
                m_leisureData.m_tempAliveCount += (uint)aliveWorkCount;
                m_leisureData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
            case ItemClass.SubService.CommercialTourist:
                m_touristData.m_tempHomeOrWorkCount += (uint)workCount;
                m_touristData.m_tempAliveCount += (uint)aliveWorkCount;
                m_touristData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
            case ItemClass.SubService.CommercialEco:
                m_organicData.m_tempHomeOrWorkCount += (uint)workCount;
                m_organicData.m_tempAliveCount += (uint)aliveWorkCount;
                m_organicData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
        }
    }

    /// <summary>
    /// Commercial counterpart of the residential area method: one building, its area, and at most
    /// one of abandoned, burned or collapsed, in that priority.
    /// </summary>
    public void AddCommercialData(int buildingArea, bool abandoned, bool burned, bool collapsed, ItemClass.SubService subService)
    {
        m_commercialData.m_tempBuildingCount++;
        m_commercialData.m_tempBuildingArea += (uint)buildingArea;
        if (abandoned)
        {
            m_commercialData.m_tempAbandonedCount++;
        }
        else if (burned)
        {
            m_commercialData.m_tempBurnedCount++;
        }
        else if (collapsed)
        {
            m_commercialData.m_tempCollapsedCount++;
        }
        switch (subService)
        {
            case ItemClass.SubService.CommercialLeisure:
                m_leisureData.m_tempBuildingArea += (uint)buildingArea;
                break;
            case ItemClass.SubService.CommercialTourist:
                m_touristData.m_tempBuildingArea += (uint)buildingArea;
                break;
            case ItemClass.SubService.CommercialEco:
                m_organicData.m_tempBuildingArea += (uint)buildingArea;
                break;
        }
    }

    /// <summary>
    /// Records one zoned industrial building. It is weighted like the commercial method, with trade
    /// amounts going to industrial consumption and the four natural-resource subservices feeding
    /// their specialization counters. It ends by handing area and productivity to AddIndustryData.
    /// </summary>
    public void AddIndustrialData(ref Citizen.BehaviourData behaviour, int health, int happiness, int crimeRate, int workCount, int aliveWorkCount, int emptyWorkCount, int level, int electricityConsumption, int heatingConsumption, int waterConsumption, int sewageAccumulation, int garbageAccumulation, int incomeAccumulation, int garbagePiles, int waterPollution, int import, int export, uint area, uint productivity, ItemClass.SubService subService)
    {
        m_industrialData.m_tempHealth += (uint)(health * workCount);
        m_industrialData.m_tempHappiness += (uint)(happiness * workCount);
        m_industrialData.m_tempCrimeRate += (uint)(crimeRate * workCount);
        m_industrialData.m_tempHomeOrWorkCount += (uint)workCount;
        m_industrialData.m_tempAliveCount += (uint)aliveWorkCount;
        m_industrialData.m_tempEmptyCount += (uint)emptyWorkCount;
        m_industrialData.m_tempLevel += (uint)(level * workCount);
        // Workplace level histogram for industry; only levels 0 to 4 map to a counter.
        switch (level)
        {
            case 0:
                m_industrialData.m_tempLevel1 += (uint)workCount;
                break;
            case 1:
                m_industrialData.m_tempLevel2 += (uint)workCount;
                break;
            case 2:
                m_industrialData.m_tempLevel3 += (uint)workCount;
                break;
            case 3:
                m_industrialData.m_tempLevel4 += (uint)workCount;
                break;
            case 4:

                m_industrialData.m_tempLevel5 += (uint)workCount;
                break;
        }
        m_industrialConsumption.m_tempElectricityConsumption += (uint)electricityConsumption;
        m_industrialConsumption.m_tempHeatingConsumption += (uint)heatingConsumption;
        m_industrialConsumption.m_tempWaterConsumption += (uint)waterConsumption;
        m_industrialConsumption.m_tempSewageAccumulation += (uint)sewageAccumulation;
        m_industrialConsumption.m_tempGarbageAccumulation += (uint)garbageAccumulation;
        m_industrialConsumption.m_tempBuildingCount++;
        m_industrialConsumption.m_tempGarbagePiles += (uint)garbagePiles;
        m_industrialConsumption.m_tempWaterPollution += (uint)waterPollution;
        m_industrialConsumption.m_tempDeadCount += (uint)behaviour.m_deadCount;
        m_industrialConsumption.m_tempSickCount += (uint)behaviour.m_sickCount;
        m_industrialConsumption.m_tempExportAmount += (uint)export;
        m_industrialConsumption.m_tempImportAmount += (uint)import;
        // Farming, forestry, ore and oil subservices feed their specialization accumulators.
        // Generic industry adds nothing here.
        switch (subService)
        {
            case ItemClass.SubService.IndustrialFarming:
                m_farmingData.m_tempHomeOrWorkCount += (uint)workCount;
                m_farmingData.m_tempAliveCount += (uint)aliveWorkCount;
                m_farmingData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
            case ItemClass.SubService.IndustrialForestry:
                m_forestryData.m_tempHomeOrWorkCount += (uint)workCount;
                m_forestryData.m_tempAliveCount += (uint)aliveWorkCount;
                m_forestryData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
            case ItemClass.SubService.IndustrialOre:
                m_oreData.m_tempHomeOrWorkCount += (uint)workCount;
                m_oreData.m_tempAliveCount += (uint)aliveWorkCount;
                m_oreData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
            case ItemClass.SubService.IndustrialOil:
                m_oilData.m_tempHomeOrWorkCount += (uint)workCount;
                m_oilData.m_tempAliveCount += (uint)aliveWorkCount;
                m_oilData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
        }
        // Area and productivity go to the production data through the shared AddIndustryData path,
        // which player-built industries also use.
        AddIndustryData(subService, area, productivity);
    }

    /// <summary>
    /// Sums area and productivity and counts buildings per industry kind. Zoned and player-built
    /// industries of the same resource share one set of counters, so the productivity getters
    /// average across both. Subservices not listed are ignored.
    /// </summary>
    public void AddIndustryData(ItemClass.SubService subService, uint area, uint productivity)
    {
        switch (subService)
        {
            case ItemClass.SubService.IndustrialGeneric:
                m_productionData.m_tempGenericIndustryArea += area;
                m_productionData.m_tempGenericIndustryProductivity += productivity;
                m_productionData.m_tempGenericIndustryCount++;
                break;
            case ItemClass.SubService.IndustrialFarming:
            case ItemClass.SubService.PlayerIndustryFarming:
                m_productionData.m_tempFarmingIndustryArea += area;
                m_productionData.m_tempFarmingIndustryProductivity += productivity;
                m_productionData.m_tempFarmingIndustryCount++;
                break;
            case ItemClass.SubService.IndustrialForestry:
            case ItemClass.SubService.PlayerIndustryForestry:
                m_productionData.m_tempForestryIndustryArea += area;
                m_productionData.m_tempForestryIndustryProductivity += productivity;
                m_productionData.m_tempForestryIndustryCount++;
                break;
            case ItemClass.SubService.IndustrialOre:
            case ItemClass.SubService.PlayerIndustryOre:
                m_productionData.m_tempOreIndustryArea += area;
                m_productionData.m_tempOreIndustryProductivity += productivity;
                m_productionData.m_tempOreIndustryCount++;
                break;
            case ItemClass.SubService.IndustrialOil:
            case ItemClass.SubService.PlayerIndustryOil:
                m_productionData.m_tempOilIndustryArea += area;
                m_productionData.m_tempOilIndustryProductivity += productivity;
                m_productionData.m_tempOilIndustryCount++;
                break;
        }
    }

    /// <summary>
    /// Industrial counterpart of the area-and-condition method; only the four resource subservices
    /// also add specialization area.
    /// </summary>
    public void AddIndustrialData(int buildingArea, bool abandoned, bool burned, bool collapsed, ItemClass.SubService subService)
    {
        m_industrialData.m_tempBuildingCount++;
        m_industrialData.m_tempBuildingArea += (uint)buildingArea;
        if (abandoned)
        {
            m_industrialData.m_tempAbandonedCount++;
        }
        else if (burned)
        {
            m_industrialData.m_tempBurnedCount++;
        }
        else if (collapsed)
        {
            m_industrialData.m_tempCollapsedCount++;
        }
        switch (subService)
        {
            case ItemClass.SubService.IndustrialFarming:
                m_farmingData.m_tempBuildingArea += (uint)buildingArea;
                break;
            case ItemClass.SubService.IndustrialForestry:
                m_forestryData.m_tempBuildingArea += (uint)buildingArea;
                break;
            case ItemClass.SubService.IndustrialOre:
                m_oreData.m_tempBuildingArea += (uint)buildingArea;
                break;
            case ItemClass.SubService.IndustrialOil:
                m_oilData.m_tempBuildingArea += (uint)buildingArea;
                break;
        }
    }

    /// <summary>
    /// Records one office building, weighted by workCount like commercial and industrial. It has no
    /// import or export. The high-tech subservice also feeds m_hightechData.
    /// </summary>
    public void AddOfficeData(ref Citizen.BehaviourData behaviour, int health, int happiness, int crimeRate, int workCount, int aliveWorkCount, int emptyWorkCount, int level, int electricityConsumption, int heatingConsumption, int waterConsumption, int sewageAccumulation, int garbageAccumulation, int incomeAccumulation, int garbagePiles, int waterPollution, ItemClass.SubService subService)
    {
        m_officeData.m_tempHealth += (uint)(health * workCount);
        m_officeData.m_tempHappiness += (uint)(happiness * workCount);
        m_officeData.m_tempCrimeRate += (uint)(crimeRate * workCount);
        m_officeData.m_tempHomeOrWorkCount += (uint)workCount;
        m_officeData.m_tempAliveCount += (uint)aliveWorkCount;
        m_officeData.m_tempEmptyCount += (uint)emptyWorkCount;
        m_officeData.m_tempLevel += (uint)(level * workCount);
        // Office level histogram; levels outside 0 to 4 only affect the weighted sum.
        switch (level)
        {
            case 0:
                m_officeData.m_tempLevel1 += (uint)workCount;
                break;
            case 1:
                m_officeData.m_tempLevel2 += (uint)workCount;
                break;
            case 2:
                m_officeData.m_tempLevel3 += (uint)workCount;
                break;
            case 3:
                m_officeData.m_tempLevel4 += (uint)workCount;
                break;
            case 4:

                m_officeData.m_tempLevel5 += (uint)workCount;
                break;
        }
        m_officeConsumption.m_tempElectricityConsumption += (uint)electricityConsumption;
        m_officeConsumption.m_tempHeatingConsumption += (uint)heatingConsumption;
        m_officeConsumption.m_tempWaterConsumption += (uint)waterConsumption;
        m_officeConsumption.m_tempSewageAccumulation += (uint)sewageAccumulation;
        m_officeConsumption.m_tempGarbageAccumulation += (uint)garbageAccumulation;
        m_officeConsumption.m_tempBuildingCount++;
        m_officeConsumption.m_tempGarbagePiles += (uint)garbagePiles;
        m_officeConsumption.m_tempWaterPollution += (uint)waterPollution;
        m_officeConsumption.m_tempDeadCount += (uint)behaviour.m_deadCount;
        m_officeConsumption.m_tempSickCount += (uint)behaviour.m_sickCount;
        switch (subService)
        {
            case ItemClass.SubService.OfficeHightech:
                m_hightechData.m_tempHomeOrWorkCount += (uint)workCount;
                m_hightechData.m_tempAliveCount += (uint)aliveWorkCount;
                m_hightechData.m_tempEmptyCount += (uint)emptyWorkCount;
                break;
        }
    }

    /// <summary>
    /// Office counterpart of the area-and-condition method; only high-tech adds specialization
    /// area.
    /// </summary>
    public void AddOfficeData(int buildingArea, bool abandoned, bool burned, bool collapsed, ItemClass.SubService subService)
    {
        m_officeData.m_tempBuildingCount++;
        m_officeData.m_tempBuildingArea += (uint)buildingArea;
        if (abandoned)
        {
            m_officeData.m_tempAbandonedCount++;
        }
        else if (burned)
        {
            m_officeData.m_tempBurnedCount++;
        }
        else if (collapsed)
        {
            m_officeData.m_tempCollapsedCount++;
        }
        switch (subService)
        {
            case ItemClass.SubService.OfficeHightech:
                m_hightechData.m_tempBuildingArea += (uint)buildingArea;
                break;
        }
    }

    /// <summary>
    /// Sums usage figures for the step. SimulationStep publishes the final heating usage from this
    /// accumulator.
    /// </summary>
    public void AddUsageData(int electricityUsage, int heatingUsage, int waterUsage, int sewageUsage)
    {
        m_usageData.m_tempElectricityUsage += (uint)electricityUsage;
        m_usageData.m_tempHeatingUsage += (uint)heatingUsage;
        m_usageData.m_tempWaterUsage += (uint)waterUsage;
        m_usageData.m_tempSewageUsage += (uint)sewageUsage;
    }

    /// <summary>
    /// Stored capacity is multiplied by 16 here. For example, a final value of 250 returns 4000.
    /// The product is computed in uint before the int cast. The other Get*Capacity methods that
    /// multiply use the same factor.
    /// </summary>
    public int GetElectricityCapacity()
    {
        return (int)(m_productionData.m_finalElectricityCapacity * 16u);
    }

    public int GetHeatingCapacity()
    {
        return (int)(m_productionData.m_finalHeatingCapacity * 16u);
    }

    public int GetWaterCapacity()
    {
        return (int)(m_productionData.m_finalWaterCapacity * 16u);
    }

    public int GetSewageCapacity()
    {
        return (int)(m_productionData.m_finalSewageCapacity * 16u);
    }

    public int GetIncinerationCapacity()
    {
        return (int)(m_productionData.m_finalIncinerationCapacity * 16u);
    }

    /// <summary>
    /// Garbage, healthcare, death care, education and criminal amounts and capacities are returned
    /// as stored, without the factor of 16.
    /// </summary>
    public int GetGarbageAmount()
    {
        return (int)m_productionData.m_finalGarbageAmount;
    }

    public int GetGarbageCapacity()
    {
        return (int)m_productionData.m_finalGarbageCapacity;
    }

    public int GetHealCapacity()
    {
        return (int)m_productionData.m_finalHealCapacity;
    }

    /// <summary>
    /// Average productivity per hospital, using integer division that truncates. For example, 350
    /// over 4 hospitals gives 87. With no hospitals it returns 0 instead of dividing by zero.
    /// </summary>
    public int GetHealthCareProductivity()
    {
        if (m_productionData.m_finalHospitalCount != 0u)
        {
            return (int)(m_productionData.m_finalHealthCareProductivity / m_productionData.m_finalHospitalCount);
        }
        return 0;
    }

    public int GetHospitalCount()
    {
        return (int)m_productionData.m_finalHospitalCount;
    }

    public int GetCemetery()
    {
        return (int)m_productionData.m_finalCemeteryCount;
    }

    public int GetCremateCapacity()
    {
        return (int)m_productionData.m_finalCremateCapacity;
    }

    /// <summary>
    /// Average death care productivity per cemetery; it returns 0 when the cemetery count is 0.
    /// </summary>
    public int GetDeathCareProductivity()
    {
        if (m_productionData.m_finalCemeteryCount != 0u)
        {
            return (int)(m_productionData.m_finalDeathCareProductivity / m_productionData.m_finalCemeteryCount);
        }
        return 0;
    }

    /// <summary>
    /// Computes a lifespan from the summed age at death over the count of dead seniors and caches
    /// it in m_lastAverageLifespan. When no seniors died in the last cycle it returns the cached
    /// value. The uint division runs before the float conversion. For example, 7000 over 20 gives
    /// 350, and 350 / 3.5 rounds to 100. The method writes a field, so on a copied District the
    /// cache update is lost.
    /// </summary>
    public int GetAverageLifespan()
    {
        int lifespan = (int)m_lastAverageLifespan;
        if (m_deadSeniorsData.m_finalCount != 0u)
        {
            lifespan = Mathf.RoundToInt((float)(m_ageAtDeathData.m_finalCount / m_deadSeniorsData.m_finalCount) / 3.5f);
            m_lastAverageLifespan = (byte)lifespan;
        }
        return lifespan;
    }

    public int GetDeadAmount()
    {
        return (int)m_productionData.m_finalDeadAmount;
    }

    public int GetDeadCapacity()
    {
        return (int)m_productionData.m_finalDeadCapacity;
    }

    public int GetEducation1Capacity()
    {
        return (int)m_productionData.m_finalEducation1Capacity;
    }

    public int GetEducation2Capacity()
    {
        return (int)m_productionData.m_finalEducation2Capacity;
    }

    public int GetEducation3Capacity()
    {
        return (int)m_productionData.m_finalEducation3Capacity;
    }

    public int GetLibraryCapacity()
    {
        return (int)m_productionData.m_finalLibraryCapacity;
    }

    public int GetLibraryVisitorCount()
    {
        return (int)m_libraryVisitorData.m_finalCount;
    }

    public int GetCriminalAmount()
    {
        return (int)m_productionData.m_finalCriminalAmount;
    }

    public int GetCriminalCapacity()
    {
        return (int)m_productionData.m_finalCriminalCapacity;
    }

    /// <summary>
    /// Divides by 100 rounding to nearest. For example, 250 gives (250 + 50) / 100 = 3, and 249
    /// gives 2.
    /// </summary>
    public int GetExtraCriminals()
    {
        return (int)((m_productionData.m_averageCriminalExtra + 50u) / 100u);
    }

    /// <summary>
    /// Sums final electricity consumption of all five building groups, each multiplied by 16 like
    /// the capacity getters so the two can be compared.
    /// </summary>
    public int GetElectricityConsumption()
    {
        return (int)(m_playerConsumption.m_finalElectricityConsumption * 16u + m_residentialConsumption.m_finalElectricityConsumption * 16u + m_commercialConsumption.m_finalElectricityConsumption * 16u + m_industrialConsumption.m_finalElectricityConsumption * 16u + m_officeConsumption.m_finalElectricityConsumption * 16u);
    }

    public int GetHeatingConsumption()
    {
        return (int)(m_playerConsumption.m_finalHeatingConsumption * 16u + m_residentialConsumption.m_finalHeatingConsumption * 16u + m_commercialConsumption.m_finalHeatingConsumption * 16u + m_industrialConsumption.m_finalHeatingConsumption * 16u + m_officeConsumption.m_finalHeatingConsumption * 16u);
    }

    public int GetWaterConsumption()
    {
        return (int)(m_playerConsumption.m_finalWaterConsumption * 16u + m_residentialConsumption.m_finalWaterConsumption * 16u + m_commercialConsumption.m_finalWaterConsumption * 16u + m_industrialConsumption.m_finalWaterConsumption * 16u + m_officeConsumption.m_finalWaterConsumption * 16u);
    }

    public int GetSewageAccumulation()
    {
        return (int)(m_playerConsumption.m_finalSewageAccumulation * 16u + m_residentialConsumption.m_finalSewageAccumulation * 16u + m_commercialConsumption.m_finalSewageAccumulation * 16u + m_industrialConsumption.m_finalSewageAccumulation * 16u + m_officeConsumption.m_finalSewageAccumulation * 16u);
    }

    public int GetGarbageAccumulation()
    {
        return (int)(m_playerConsumption.m_finalGarbageAccumulation * 16u + m_residentialConsumption.m_finalGarbageAccumulation * 16u + m_commercialConsumption.m_finalGarbageAccumulation * 16u + m_industrialConsumption.m_finalGarbageAccumulation * 16u + m_officeConsumption.m_finalGarbageAccumulation * 16u);
    }

    public int GetIncomeAccumulation()
    {
        return (int)(m_playerConsumption.m_finalIncomeAccumulation * 16u + m_residentialConsumption.m_finalIncomeAccumulation * 16u + m_commercialConsumption.m_finalIncomeAccumulation * 16u + m_industrialConsumption.m_finalIncomeAccumulation * 16u + m_officeConsumption.m_finalIncomeAccumulation * 16u);
    }

    /// <summary>
    /// Building-weighted average of garbage piles over the five consumption groups, rounded to
    /// nearest. It matches the value SimulationStep publishes for entry 0, and returns 0 when no
    /// buildings reported.
    /// </summary>
    public int GetGarbagePiles()
    {
        int weightedPiles = (int)(m_playerConsumption.m_finalGarbagePiles * (uint)m_playerConsumption.m_finalBuildingCount + m_residentialConsumption.m_finalGarbagePiles * (uint)m_residentialConsumption.m_finalBuildingCount + m_commercialConsumption.m_finalGarbagePiles * (uint)m_commercialConsumption.m_finalBuildingCount + m_industrialConsumption.m_finalGarbagePiles * (uint)m_industrialConsumption.m_finalBuildingCount + m_officeConsumption.m_finalGarbagePiles * (uint)m_officeConsumption.m_finalBuildingCount);
        uint buildingCount = (uint)(m_playerConsumption.m_finalBuildingCount + m_residentialConsumption.m_finalBuildingCount + m_commercialConsumption.m_finalBuildingCount + m_industrialConsumption.m_finalBuildingCount + m_officeConsumption.m_finalBuildingCount);
        if (buildingCount != 0u)
        {
            return (int)(weightedPiles + (buildingCount >> 1)) / (int)buildingCount;
        }
        return 0;
    }

    /// <summary>
    /// Same building-weighted, rounded average applied to water pollution. SimulationStep publishes
    /// this method's result for entry 0.
    /// </summary>
    public int GetWaterPollution()
    {
        int weightedPollution = (int)(m_playerConsumption.m_finalWaterPollution * (uint)m_playerConsumption.m_finalBuildingCount + m_residentialConsumption.m_finalWaterPollution * (uint)m_residentialConsumption.m_finalBuildingCount + m_commercialConsumption.m_finalWaterPollution * (uint)m_commercialConsumption.m_finalBuildingCount + m_industrialConsumption.m_finalWaterPollution * (uint)m_industrialConsumption.m_finalBuildingCount + m_officeConsumption.m_finalWaterPollution * (uint)m_officeConsumption.m_finalBuildingCount);
        uint buildingCount = (uint)(m_playerConsumption.m_finalBuildingCount + m_residentialConsumption.m_finalBuildingCount + m_commercialConsumption.m_finalBuildingCount + m_industrialConsumption.m_finalBuildingCount + m_officeConsumption.m_finalBuildingCount);
        if (buildingCount != 0u)
        {
            return (int)(weightedPollution + (buildingCount >> 1)) / (int)buildingCount;
        }
        return 0;
    }

    /// <summary>
    /// Dead counts are summed over all five building groups, while GetSickCount reads residential
    /// only.
    /// </summary>
    public int GetDeadCount()
    {
        return (int)(m_playerConsumption.m_finalDeadCount + m_residentialConsumption.m_finalDeadCount + m_commercialConsumption.m_finalDeadCount + m_industrialConsumption.m_finalDeadCount + m_officeConsumption.m_finalDeadCount);
    }

    public int GetSickCount()
    {
        return (int)m_residentialConsumption.m_finalSickCount;
    }

    public int GetExportAmount()
    {
        return (int)(m_playerConsumption.m_finalExportAmount + m_residentialConsumption.m_finalExportAmount + m_commercialConsumption.m_finalExportAmount + m_industrialConsumption.m_finalExportAmount + m_officeConsumption.m_finalExportAmount);
    }

    public int GetImportAmount()
    {
        return (int)(m_playerConsumption.m_finalImportAmount + m_residentialConsumption.m_finalImportAmount + m_commercialConsumption.m_finalImportAmount + m_industrialConsumption.m_finalImportAmount + m_officeConsumption.m_finalImportAmount);
    }

    public int GetLandValue()
    {
        return (int)m_groundData.m_finalLandvalue;
    }

    /// <summary>
    /// Rescales stored pollution from 0 to 255 into a 0 to 100 percentage, truncating. For example,
    /// 128 gives 12800 / 255 = 50.
    /// </summary>
    public int GetGroundPollution()
    {
        return (int)(m_groundData.m_finalPollution * 100u / 255u);
    }

    /// <summary>
    /// The education needs are the eligible counts for elementary, high school and university from
    /// the last Update.
    /// </summary>
    public int GetEducation1Need()
    {
        return (int)m_elementaryEligibleData.m_finalCount;
    }

    public int GetEducation2Need()
    {
        return (int)m_highschoolEligibleData.m_finalCount;
    }

    public int GetEducation3Need()
    {
        return (int)m_universityEligibleData.m_finalCount;
    }

    /// <summary>
    /// Workers are the alive counts at commercial, industrial, office and player workplaces;
    /// visitor places are excluded.
    /// </summary>
    public int GetWorkerCount()
    {
        return (int)(m_commercialData.m_finalAliveCount + m_industrialData.m_finalAliveCount + m_officeData.m_finalAliveCount + m_playerData.m_finalAliveCount);
    }

    public int GetWorkplaceCount()
    {
        int result = (int)(m_commercialData.m_finalHomeOrWorkCount + m_industrialData.m_finalHomeOrWorkCount + m_officeData.m_finalHomeOrWorkCount + m_playerData.m_finalHomeOrWorkCount);
        return result;
    }

    /// <summary>
    /// Unemployment as a percentage of young plus adult citizens, rounded to nearest and capped at
    /// 100. For example, 30 unemployed among 400 gives (3000 + 200) / 400 = 8. Max(1, ...) avoids
    /// dividing by zero when there are no working-age citizens, which yields 0.
    /// </summary>
    public int GetUnemployment()
    {
        int workingAgeCount = (int)(m_youngData.m_finalCount + m_adultData.m_finalCount);
        int unemployedCount = (int)(m_educated0Data.m_finalUnemployed + m_educated1Data.m_finalUnemployed + m_educated2Data.m_finalUnemployed + m_educated3Data.m_finalUnemployed);
        return Mathf.Min((unemployedCount * 100 + (workingAgeCount >> 1)) / Mathf.Max(1, workingAgeCount), 100);
    }

    /// <summary>
    /// Share of the whole population, children through seniors, counted at the first education
    /// level, as a rounded percentage capped at 100. For example, 150 of 600 gives (15000 + 300) /
    /// 600 = 25. An empty district returns 0.
    /// </summary>
    public int GetEducation1Rate()
    {
        int population = (int)(m_childData.m_finalCount + m_teenData.m_finalCount + m_youngData.m_finalCount + m_adultData.m_finalCount + m_seniorData.m_finalCount);
        if (population != 0)
        {
            return Mathf.Min(100, ((int)(m_education1Data.m_finalCount * 100u) + (population >> 1)) / population);
        }
        return 0;
    }

    public int GetEducation2Rate()
    {
        int population = (int)(m_childData.m_finalCount + m_teenData.m_finalCount + m_youngData.m_finalCount + m_adultData.m_finalCount + m_seniorData.m_finalCount);
        if (population != 0)
        {
            return Mathf.Min(100, ((int)(m_education2Data.m_finalCount * 100u) + (population >> 1)) / population);
        }
        return 0;
    }

    public int GetEducation3Rate()
    {
        int population = (int)(m_childData.m_finalCount + m_teenData.m_finalCount + m_youngData.m_finalCount + m_adultData.m_finalCount + m_seniorData.m_finalCount);
        if (population != 0)
        {
            return Mathf.Min(100, ((int)(m_education3Data.m_finalCount * 100u) + (population >> 1)) / population);
        }
        return 0;
    }

    public int GetWaterStorageAmount()
    {
        return (int)m_productionData.m_finalWaterStorageAmount;
    }

    public int GetWaterStorageCapacity()
    {
        return (int)m_productionData.m_finalWaterStorageCapacity;
    }

    public int GetShelterCitizenNumber()
    {
        return (int)m_productionData.m_finalShelterCitizenNumber;
    }

    public int GetShelterCitizenCapacity()
    {
        return (int)m_productionData.m_finalShelterCitizenCapacity;
    }

    public int GetGenericIndustryArea()
    {
        return (int)m_productionData.m_finalGenericIndustryArea;
    }

    public int GetFarmingIndustryArea()
    {
        return (int)m_productionData.m_finalFarmingIndustryArea;
    }

    public int GetForestryIndustryArea()
    {
        return (int)m_productionData.m_finalForestryIndustryArea;
    }

    public int GetOreIndustryArea()
    {
        return (int)m_productionData.m_finalOreIndustryArea;
    }

    public int GetOilIndustryArea()
    {
        return (int)m_productionData.m_finalOilIndustryArea;
    }

    /// <summary>
    /// Average productivity per generic industry building, truncated; 0 when there are none. The
    /// farming, forestry, ore and oil versions below work the same way.
    /// </summary>
    public int GetGenericIndustryProductivity()
    {
        if (m_productionData.m_finalGenericIndustryCount != 0u)
        {
            return (int)(m_productionData.m_finalGenericIndustryProductivity / m_productionData.m_finalGenericIndustryCount);
        }
        return 0;
    }

    public int GetFarmingIndustryProductivity()
    {
        if (m_productionData.m_finalFarmingIndustryCount != 0u)
        {
            return (int)(m_productionData.m_finalFarmingIndustryProductivity / m_productionData.m_finalFarmingIndustryCount);
        }
        return 0;
    }

    public int GetForestryIndustryProductivity()
    {
        if (m_productionData.m_finalForestryIndustryCount != 0u)
        {
            return (int)(m_productionData.m_finalForestryIndustryProductivity / m_productionData.m_finalForestryIndustryCount);
        }
        return 0;
    }

    public int GetOreIndustryProductivity()
    {
        if (m_productionData.m_finalOreIndustryCount != 0u)
        {
            return (int)(m_productionData.m_finalOreIndustryProductivity / m_productionData.m_finalOreIndustryCount);
        }
        return 0;
    }

    public int GetOilIndustryProductivity()
    {
        if (m_productionData.m_finalOilIndustryCount != 0u)
        {
            return (int)(m_productionData.m_finalOilIndustryProductivity / m_productionData.m_finalOilIndustryCount);
        }
        return 0;
    }

    /// <summary>
    /// Estimates how much the tax rates cut residential demand. Each AddTaxEffect call adds a
    /// penalty for taxes above a limit, weighted by the home count at that level, and the total is
    /// then averaged over all homes and scaled by 5. The limit is 11 for low density and 12 for
    /// high, minus the wealth level of that building level. Both densities share the same level
    /// counts, so every count enters the divider twice.
    /// </summary>
    public int CalculateResidentialDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level1, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level1), (int)m_residentialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level1, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level1), (int)m_residentialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level2, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level2), (int)m_residentialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level2, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level2), (int)m_residentialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level3, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level3), (int)m_residentialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level3, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level3), (int)m_residentialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level4, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level4), (int)m_residentialData.m_finalLevel4, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level4, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level4), (int)m_residentialData.m_finalLevel4, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level5, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level5), (int)m_residentialData.m_finalLevel5, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level5, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level5), (int)m_residentialData.m_finalLevel5, ref result, ref divider);
        if (divider != 0)
        {
            // Scaling by 5 with rounding. C# integer division truncates toward zero, so for
            // example a penalty of -40 over 20 homes gives (-200 + 10) / 20 = -9. With no homes
            // the result stays 0.
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Low-density residential only: the limit is 11 minus the wealth level, and each level's home
    /// count is weighted once.
    /// </summary>
    public int CalculateResidentialLowDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level1, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level1), (int)m_residentialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level2, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level2), (int)m_residentialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level3, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level3), (int)m_residentialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level4, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level4), (int)m_residentialData.m_finalLevel4, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level5, 11 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level5), (int)m_residentialData.m_finalLevel5, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// High-density residential only: the limit is 12 minus the wealth level.
    /// </summary>
    public int CalculateResidentialHighDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level1, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level1), (int)m_residentialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level2, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level2), (int)m_residentialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level3, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level3), (int)m_residentialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level4, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level4), (int)m_residentialData.m_finalLevel4, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level5, 12 - (int)Citizen.GetWealthLevel(ItemClass.Level.Level5), (int)m_residentialData.m_finalLevel5, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Commercial limits are fixed and fall by one per level: low density 11, 10, 9 and high
    /// density 12, 11, 10. Only levels 1 to 3 are checked, so workplaces counted at levels 4 and 5
    /// add neither penalty nor weight.
    /// </summary>
    public int CalculateCommercialDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level1, 11, (int)m_commercialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level1, 12, (int)m_commercialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level2, 10, (int)m_commercialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level2, 11, (int)m_commercialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level3, 9, (int)m_commercialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level3, 10, (int)m_commercialData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Low-density commercial only, with limits 11, 10 and 9 for levels 1 to 3.
    /// </summary>
    public int CalculateCommercialLowDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level1, 11, (int)m_commercialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level2, 10, (int)m_commercialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level3, 9, (int)m_commercialData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// High-density commercial only, with limits 12, 11 and 10.
    /// </summary>
    public int CalculateCommercialHighDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level1, 12, (int)m_commercialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level2, 11, (int)m_commercialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, ItemClass.Level.Level3, 10, (int)m_commercialData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Combines generic industry and generic office in one average, both with limits 11, 10 and 9
    /// for levels 1 to 3. A district with only offices still gets a result from the industry terms'
    /// zero weight.
    /// </summary>
    public int CalculateWorkplaceDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level1, 11, (int)m_industrialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level2, 10, (int)m_industrialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level3, 9, (int)m_industrialData.m_finalLevel3, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level1, 11, (int)m_officeData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level2, 10, (int)m_officeData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level3, 9, (int)m_officeData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Generic industry alone, with the same limits as the workplace offset.
    /// </summary>
    public int CalculateIndustrialDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level1, 11, (int)m_industrialData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level2, 10, (int)m_industrialData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level3, 9, (int)m_industrialData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Generic office alone, with the same limits as the workplace offset.
    /// </summary>
    public int CalculateOfficeDemandOffset()
    {
        int result = 0;
        int divider = 0;
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level1, 11, (int)m_officeData.m_finalLevel1, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level2, 10, (int)m_officeData.m_finalLevel2, ref result, ref divider);
        AddTaxEffect(ItemClass.Service.Office, ItemClass.SubService.OfficeGeneric, ItemClass.Level.Level3, 9, (int)m_officeData.m_finalLevel3, ref result, ref divider);
        if (divider != 0)
        {
            result = (result * 5 + (divider >> 1)) / divider;
        }
        return result;
    }

    /// <summary>
    /// Adds one level's penalty: how far the tax rate exceeds limit, times count. The rate comes
    /// from EconomyManager with this district's taxation policies, so tax policies change it. count
    /// is always added to divider, even with no penalty, so the caller's average covers every home
    /// or workplace. For example, a rate of 13, limit 11 and count 20 subtract 40.
    /// </summary>
    private void AddTaxEffect(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, int limit, int count, ref int result, ref int divider)
    {
        int taxRate = Singleton<EconomyManager>.instance.GetTaxRate(service, subService, level, m_taxationPolicies);
        if (taxRate > limit)
        {
            result -= (taxRate - limit) * count;
        }
        divider += count;
    }

    public Vector3 m_nameLocation;

    public Vector2 m_nameSize;

    public ulong m_randomSeed;

    public uint m_totalAlpha;

    public District.Flags m_flags;

    /// <summary>
    /// Active specialization policies. SetPolicy keeps at most one bit per family.
    /// </summary>
    public DistrictPolicies.Specialization m_specializationPolicies;

    /// <summary>
    /// Bits marked when a specialization policy had an effect. SimulationStep reads and clears this
    /// field only on steps that pick case 0.
    /// </summary>
    public DistrictPolicies.Specialization m_specializationPoliciesEffect;

    public DistrictPolicies.Services m_servicePolicies;

    public DistrictPolicies.Services m_servicePoliciesEffect;

    public DistrictPolicies.Taxation m_taxationPolicies;

    public DistrictPolicies.Taxation m_taxationPoliciesEffect;

    public DistrictPolicies.CityPlanning m_cityPlanningPolicies;

    public DistrictPolicies.CityPlanning m_cityPlanningPoliciesEffect;

    public DistrictPolicies.Special m_specialPolicies;

    public DistrictPolicies.Special m_specialPoliciesEffect;

    public DistrictPolicies.Event m_eventPolicies;

    /// <summary>
    /// Event effect bits, read in case 5 with bits 5 to 8 masked out.
    /// </summary>
    public DistrictPolicies.Event m_eventPoliciesEffect;

    public DistrictPopulationData m_populationData;

    public DistrictProductionData m_productionData;

    public DistrictGroundData m_groundData;

    public DistrictAgeData m_childData;

    public DistrictAgeData m_teenData;

    public DistrictAgeData m_youngData;

    public DistrictAgeData m_adultData;

    public DistrictAgeData m_seniorData;

    public DistrictAgeData m_childHealthData;

    public DistrictAgeData m_seniorHealthData;

    public DistrictAgeData m_childSickData;

    public DistrictAgeData m_seniorSickData;

    public DistrictAgeData m_deadSeniorsData;

    public DistrictAgeData m_ageAtDeathData;

    /// <summary>
    /// Cache for GetAverageLifespan, returned when no seniors died in the last counted cycle.
    /// </summary>
    public byte m_lastAverageLifespan;

    public DistrictAgeData m_elementaryEligibleData;

    public DistrictAgeData m_highschoolEligibleData;

    public DistrictAgeData m_universityEligibleData;

    public DistrictAgeData m_birthData;

    public DistrictAgeData m_deathData;

    public DistrictEducationData m_educated0Data;

    public DistrictEducationData m_educated1Data;

    public DistrictEducationData m_educated2Data;

    public DistrictEducationData m_educated3Data;

    public DistrictAgeData m_education1Data;

    public DistrictAgeData m_education2Data;

    public DistrictAgeData m_education3Data;

    public DistrictAgeData m_student1Data;

    public DistrictAgeData m_student2Data;

    public DistrictAgeData m_student3Data;

    public DistrictAgeData m_libraryVisitorData;

    public DistrictTouristData m_tourist1Data;

    public DistrictTouristData m_tourist2Data;

    public DistrictTouristData m_tourist3Data;

    /// <summary>
    /// Per-zone accumulators: residential counts homes, commercial, industrial and office count
    /// workplaces, visitor counts commercial visit places, and player counts player-built
    /// workplaces.
    /// </summary>
    public DistrictPrivateData m_residentialData;

    public DistrictPrivateData m_commercialData;

    public DistrictPrivateData m_visitorData;

    public DistrictPrivateData m_industrialData;

    public DistrictPrivateData m_officeData;

    public DistrictPrivateData m_playerData;

    public DistrictSpecializationData m_farmingData;

    public DistrictSpecializationData m_forestryData;

    public DistrictSpecializationData m_oreData;

    public DistrictSpecializationData m_oilData;

    public DistrictSpecializationData m_leisureData;

    public DistrictSpecializationData m_touristData;

    public DistrictSpecializationData m_organicData;

    public DistrictSpecializationData m_selfsufficientData;

    public DistrictSpecializationData m_hightechData;

    /// <summary>
    /// Consumption per building group. Each Add*Data call also increments its building count, which
    /// weights the garbage pile and water pollution averages.
    /// </summary>
    public DistrictConsumptionData m_playerConsumption;

    public DistrictConsumptionData m_residentialConsumption;

    public DistrictConsumptionData m_commercialConsumption;

    public DistrictConsumptionData m_industrialConsumption;

    public DistrictConsumptionData m_officeConsumption;

    public DistrictUsageData m_usageData;

    public DistrictResourceData m_importData;

    public DistrictResourceData m_exportData;

    public DistrictSubCultureData m_hippieData;

    public DistrictSubCultureData m_hipsterData;

    public DistrictSubCultureData m_redneckData;

    public DistrictSubCultureData m_gangstaData;

    /// <summary>
    /// Home-and-workplace-weighted happiness across the four zone types, set in SimulationStep only
    /// when the update block runs.
    /// </summary>
    public byte m_finalHappiness;

    /// <summary>
    /// Weighted crime across the four zones plus player buildings, set alongside happiness.
    /// </summary>
    public byte m_finalCrimeRate;

    public ushort m_Style;

    public District.Airline m_airline;

    /// <summary>
    /// Bit flags: Created is 1 and CustomName is 4, so both can be set at once. All is -1, with
    /// every bit set.
    /// </summary>
    [System.Flags]
    public enum Flags
    {
        None = 0,
        Created = 1,
        CustomName = 4,
        All = -1
    }

    /// <summary>
    /// Stored as a byte to keep the struct small.
    /// </summary>
    public enum Airline : byte
    {
        None,
        Airline01,
        Airline02,
        Airline03,
        Airline04,
        Airline05,
        Airline06
    }
}
