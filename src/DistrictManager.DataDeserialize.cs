/*
 * Rebuilds the district manager's districts, park areas, their two coverage grids and a set of
 * guide objects from a save stream. Each field is read only when the stream's version says it is
 * present; otherwise a default is assigned. Deserialize writes straight into the arrays owned by
 * the DistrictManager singleton in a fixed order: flag words for every district and park slot,
 * then one shared bit array of policies, then a record for each slot whose flags are nonzero, then
 * the grids and guides. Slots whose flags read as zero are released back to their pools, except
 * slot 0, which is marked Created. Every read advances the stream, so the order and count of reads
 * must match the stream's layout exactly, and the district style names are only collected in
 * m_TempStyleMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using UnityEngine;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
    public partial class Data : IDataContainer
    {
        /// <summary>
        /// Loads the whole manager state in one pass into arrays that already exist; nothing here
        /// resizes them. The lengths of those arrays therefore decide how many flag words, policy
        /// bits and grid bytes are consumed, so a stream laid out for different lengths would shift
        /// every later read.
        /// </summary>
        public void Deserialize(DataSerializer s)
        {
            // Opens a profiler section labelled "DistrictManager". It is paired with the
            // EndDeserialize call with the same label as the last statement of this method.
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "DistrictManager");
            DistrictManager instance = Singleton<DistrictManager>.instance;
            // These locals alias the manager's live buffers, so every assignment through
            // districts, parks and the two grids below changes the manager's state directly rather
            // than a copy of the array.
            District[] districts = instance.m_districts.m_buffer;
            DistrictPark[] parks = instance.m_parks.m_buffer;
            Cell[] districtGrid = instance.m_districtGrid;
            Cell[] parkGrid = instance.m_parkGrid;
            // The four lengths fix the bounds of every loop in the method: one flag word per slot,
            // districtCount or parkCount bools per policy bit, and one byte per cell for each grid
            // plane.
            int districtCount = districts.Length;
            int parkCount = parks.Length;
            int districtGridSize = districtGrid.Length;
            int parkGridSize = parkGrid.Length;
            // ClearUnused runs on both pools before any slot is read. The ReleaseItem calls in the
            // district and park loops come after it, so slots found empty are released into the
            // pools as they stand after this call.
            instance.m_districts.ClearUnused();
            instance.m_parks.ClearUnused();
            // A fresh map on every load keeps style names from an earlier load from carrying over.
            // Keys are district indexes; entries are added further down only for in-use districts
            // whose stream record says a style name follows.
            m_TempStyleMap = new Dictionary<int, string>();
            if (s.version < 120)
            {
                // Streams below version 120 carry district names inline in each district record,
                // and those names are passed to InstanceManager.SetName further down, so
                // InstanceManager data is reset before they arrive.
                Singleton<InstanceManager>.instance.ResetData();
            }
            // Park building counts are not part of this stream; clearing them leaves no counts
            // from the previous state attached to park indexes that are about to be reloaded.
            instance.m_parkBuildingCount.Clear();
            if (s.version >= 114006)
            {
                // The airline name is a static field on DistrictPark, so the stream holds one
                // value shared by all parks rather than one per park.
                DistrictPark.m_airlineName = s.ReadUniqueString();
            }
            if (s.version >= 114007)
            {
                // Also a single static value for all parks, present only from version 114007 on;
                // older streams leave the current static value as it is.
                DistrictPark.m_hasAutoOpenedAirportPanel = s.ReadBool();
            }
            // The district flags form one encoded uint block with an entry for every slot, used or
            // not, in index order; the block is closed with EndRead before anything else is read.
            EncodedArray.UInt flagsArray = EncodedArray.UInt.BeginRead(s);
            for (int i = 0; i < districtCount; i++)
            {
                districts[i].m_flags = (District.Flags)flagsArray.Read();
                // Every policy field and its effect twin is zeroed here because the policy loops
                // below only OR bits in and never clear them. Without this reset, bits from the
                // state held before loading would survive in districts whose saved bits are zero.
                districts[i].m_specializationPolicies = DistrictPolicies.Specialization.None;
                districts[i].m_specializationPoliciesEffect = DistrictPolicies.Specialization.None;
                districts[i].m_servicePolicies = DistrictPolicies.Services.None;
                districts[i].m_servicePoliciesEffect = DistrictPolicies.Services.None;
                districts[i].m_taxationPolicies = DistrictPolicies.Taxation.None;
                districts[i].m_taxationPoliciesEffect = DistrictPolicies.Taxation.None;
                districts[i].m_cityPlanningPolicies = DistrictPolicies.CityPlanning.None;
                districts[i].m_cityPlanningPoliciesEffect = DistrictPolicies.CityPlanning.None;
                districts[i].m_specialPolicies = DistrictPolicies.Special.None;
                districts[i].m_specialPoliciesEffect = DistrictPolicies.Special.None;
                districts[i].m_eventPolicies = DistrictPolicies.Event.None;
                districts[i].m_eventPoliciesEffect = DistrictPolicies.Event.None;
            }
            // EndRead finishes the flag block; the next read continues with whatever follows the
            // block in the stream.
            flagsArray.EndRead();
            // Park flags exist only in streams of version 110001 or later; they are read as a
            // second encoded uint block, one entry per park slot.
            if (s.version >= 110001)
            {
                EncodedArray.UInt parkFlagsArray = EncodedArray.UInt.BeginRead(s);
                for (int j = 0; j < parkCount; j++)
                {
                    parks[j].m_flags = (DistrictPark.Flags)parkFlagsArray.Read();
                    // Park event policies are cleared only under the same version check that later
                    // reads their bits, so clearing and filling stay in step.
                    if (s.version >= 112015)
                    {
                        parks[j].m_eventPolicies = DistrictPolicies.Event.None;
                    }
                    // These park policy fields are ORed into later, so they are zeroed for every
                    // park slot whatever the version.
                    parks[j].m_parkPolicies = DistrictPolicies.Park.None;
                    parks[j].m_parkPoliciesEffect = DistrictPolicies.Park.None;
                    parks[j].m_specializationPolicies = DistrictPolicies.Specialization.None;
                }
                parkFlagsArray.EndRead();
            }
            else
            {
                // Older streams have no park data at all, so every park slot is reset to its
                // default. Its flags are then zero, which sends every park down the empty-park
                // branch of the park loop: slot 0 is marked Created and the others are released.
                for (int k = 0; k < parkCount; k++)
                {
                    parks[k] = default(DistrictPark);
                }
            }
            // All policy groups share one encoded bool array. Each group that the version allows
            // follows the previous one directly in this order: the five district policy groups,
            // their five effect groups, the two event groups, then the park groups.
            if (s.version >= 70)
            {
                EncodedArray.Bool policyArray = EncodedArray.Bool.BeginRead(s);
                // The bits are laid out bit-major: for each of the 32 bits, one bool per district.
                // With 4 districts, entries 0 to 3 are bit 0 for districts 0 to 3 and entries 4 to
                // 7 are bit 1, so the group holds 128 bools.
                for (int l = 0; l < 32; l++)
                {
                    for (int m = 0; m < districtCount; m++)
                    {
                        if (policyArray.Read())
                        {
                            // The ref local writes straight into the array element, so the OR
                            // below lands in the stored district rather than in a temporary value.
                            ref District district = ref districts[m];
                            // Bit l becomes the mask 1 << l before the cast; for l = 3 the mask is
                            // 8, and a true read ORs that one flag into the district's
                            // specialization policies.
                            district.m_specializationPolicies |= (DistrictPolicies.Specialization)(1 << l);
                        }
                    }
                }
                // The service policy group starts immediately after the last specialization bool
                // and uses the same bit-major layout.
                for (int n = 0; n < 32; n++)
                {
                    for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                    {
                        if (policyArray.Read())
                        {
                            ref District district = ref districts[districtIndex];
                            district.m_servicePolicies |= (DistrictPolicies.Services)(1 << n);
                        }
                    }
                }
                // Taxation policies, read the same way: 32 bits times districtCount bools, ORed
                // into fields that were zeroed before the loops.
                for (int bit = 0; bit < 32; bit++)
                {
                    for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                    {
                        if (policyArray.Read())
                        {
                            ref District district = ref districts[districtIndex];
                            district.m_taxationPolicies |= (DistrictPolicies.Taxation)(1 << bit);
                        }
                    }
                }
                // City planning policies follow the taxation group in the same shared array.
                for (int bit = 0; bit < 32; bit++)
                {
                    for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                    {
                        if (policyArray.Read())
                        {
                            ref District district = ref districts[districtIndex];
                            district.m_cityPlanningPolicies |= (DistrictPolicies.CityPlanning)(1 << bit);
                        }
                    }
                }
                // Special policies are the last of the five groups present in every stream of
                // version 70 or later.
                for (int bit = 0; bit < 32; bit++)
                {
                    for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                    {
                        if (policyArray.Read())
                        {
                            ref District district = ref districts[districtIndex];
                            district.m_specialPolicies |= (DistrictPolicies.Special)(1 << bit);
                        }
                    }
                }
                // From version 171 the array also carries the five effect groups, in the same
                // order as the policy groups: specialization, services, taxation, city planning,
                // special.
                if (s.version >= 171)
                {
                    // Specialization effect bits, bit-major like the policy groups; for earlier
                    // streams the effect fields stay at the None set before the loops.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_specializationPoliciesEffect |= (DistrictPolicies.Specialization)(1 << bit);
                            }
                        }
                    }
                    // Service effect bits follow immediately after the specialization effect
                    // group.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_servicePoliciesEffect |= (DistrictPolicies.Services)(1 << bit);
                            }
                        }
                    }
                    // Taxation effect bits, the third effect group.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_taxationPoliciesEffect |= (DistrictPolicies.Taxation)(1 << bit);
                            }
                        }
                    }
                    // City planning effect bits, the fourth effect group.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_cityPlanningPoliciesEffect |= (DistrictPolicies.CityPlanning)(1 << bit);
                            }
                        }
                    }
                    // Special effect bits close the district effect groups.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_specialPoliciesEffect |= (DistrictPolicies.Special)(1 << bit);
                            }
                        }
                    }
                }
                // Event policies and their effect twin are present only from version 248; both
                // come after all other district groups and before any park group.
                if (s.version >= 248)
                {
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_eventPolicies |= (DistrictPolicies.Event)(1 << bit);
                            }
                        }
                    }
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref District district = ref districts[districtIndex];
                                district.m_eventPoliciesEffect |= (DistrictPolicies.Event)(1 << bit);
                            }
                        }
                    }
                }
                // Park groups follow the district groups in the same array and hold parkCount
                // bools per bit rather than districtCount.
                if (s.version >= 110009)
                {
                    // Park event bits sit before the park policy bits, but only in streams of
                    // version 112015 or later; this check matches the one that cleared the field
                    // earlier.
                    if (s.version >= 112015)
                    {
                        for (int bit = 0; bit < 32; bit++)
                        {
                            for (int parkIndex = 0; parkIndex < parkCount; parkIndex++)
                            {
                                if (policyArray.Read())
                                {
                                    ref DistrictPark park = ref parks[parkIndex];
                                    park.m_eventPolicies |= (DistrictPolicies.Event)(1 << bit);
                                }
                            }
                        }
                    }
                    // Park policy bits, present in every stream of version 110009 or later.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int parkIndex = 0; parkIndex < parkCount; parkIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref DistrictPark park = ref parks[parkIndex];
                                park.m_parkPolicies |= (DistrictPolicies.Park)(1 << bit);
                            }
                        }
                    }
                    // Park policy effect bits follow the park policies under the same version
                    // check.
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int parkIndex = 0; parkIndex < parkCount; parkIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref DistrictPark park = ref parks[parkIndex];
                                park.m_parkPoliciesEffect |= (DistrictPolicies.Park)(1 << bit);
                            }
                        }
                    }
                }
                // Park specialization bits are the last group in the array and appear only from
                // version 115012.
                if (s.version >= 115012)
                {
                    for (int bit = 0; bit < 32; bit++)
                    {
                        for (int parkIndex = 0; parkIndex < parkCount; parkIndex++)
                        {
                            if (policyArray.Read())
                            {
                                ref DistrictPark park = ref parks[parkIndex];
                                park.m_specializationPolicies |= (DistrictPolicies.Specialization)(1 << bit);
                            }
                        }
                    }
                }
                // EndRead closes the shared policy array after every group allowed by the version
                // has been consumed.
                policyArray.EndRead();
            }
            else if (s.version >= 43)
            {
                // Streams from version 43 up to 69 hold one policy group of 32 bits per district.
                // It is read and discarded so the stream stays aligned, and the district policies
                // keep the None values set earlier.
                EncodedArray.Bool skipArray = EncodedArray.Bool.BeginRead(s);
                for (int bit = 0; bit < 32; bit++)
                {
                    for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
                    {
                        skipArray.Read();
                    }
                }
                skipArray.EndRead();
            }
            for (int districtIndex = 0; districtIndex < districtCount; districtIndex++)
            {
                // Total alpha and the name label position and size are not stored in the stream;
                // they are reset for every slot, used or not.
                districts[districtIndex].m_totalAlpha = 0u;
                districts[districtIndex].m_nameLocation = Vector3.zero;
                districts[districtIndex].m_nameSize = Vector2.zero;
                // A nonzero flag word marks a district in use, and only those districts have a
                // record in the stream; for a zero word nothing is read, so the reads below must
                // stay inside this branch.
                if (districts[districtIndex].m_flags != (District.Flags)0)
                {
                    if (s.version >= 56)
                    {
                        // The stored random seed is read from version 56 on.
                        districts[districtIndex].m_randomSeed = s.ReadULong64();
                    }
                    else
                    {
                        // Older streams have no seed, so a new one is drawn from the simulation's
                        // randomizer; the result differs from load to load.
                        districts[districtIndex].m_randomSeed = Singleton<SimulationManager>.instance.m_randomizer.ULong64();
                    }
                    if (s.version >= 62)
                    {
                        // Population data comes first from version 62. Streams below version 64
                        // then carry three extra bytes, read with ReadUInt24 and discarded, before
                        // the happiness byte.
                        districts[districtIndex].m_populationData.Deserialize(s);
                        if (s.version < 64)
                        {
                            s.ReadUInt24();
                        }
                        districts[districtIndex].m_finalHappiness = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        // Without stored population data the struct is defaulted and its
                        // m_tempCount is set to 10000000; happiness starts at 0.
                        districts[districtIndex].m_populationData = default(DistrictPopulationData);
                        districts[districtIndex].m_populationData.m_tempCount = 10000000u;
                        districts[districtIndex].m_finalHappiness = 0;
                    }
                    if (s.version >= 203)
                    {
                        // The crime rate byte is present from version 203 and otherwise starts at
                        // 0.
                        districts[districtIndex].m_finalCrimeRate = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        districts[districtIndex].m_finalCrimeRate = 0;
                    }
                    // From version 63 the age groups are read in a fixed order: child, teen,
                    // young, adult, senior, then the health, education-eligible and zone data
                    // under further version checks.
                    if (s.version >= 63)
                    {
                        districts[districtIndex].m_childData.Deserialize(s);
                        districts[districtIndex].m_teenData.Deserialize(s);
                        districts[districtIndex].m_youngData.Deserialize(s);
                        districts[districtIndex].m_adultData.Deserialize(s);
                        districts[districtIndex].m_seniorData.Deserialize(s);
                        // The health and sickness blocks and the age-at-death data arrive together
                        // from version 113003; the dead-senior data and the lifespan byte need
                        // 113006 as well.
                        if (s.version >= 113003)
                        {
                            districts[districtIndex].m_childHealthData.Deserialize(s);
                            districts[districtIndex].m_childSickData.Deserialize(s);
                            districts[districtIndex].m_seniorHealthData.Deserialize(s);
                            districts[districtIndex].m_seniorSickData.Deserialize(s);
                            districts[districtIndex].m_ageAtDeathData.Deserialize(s);
                            if (s.version >= 113006)
                            {
                                districts[districtIndex].m_deadSeniorsData.Deserialize(s);
                                // The lifespan is read with ReadInt8 and cast to byte; when absent
                                // it is set to 70 in this branch and the one below.
                                districts[districtIndex].m_lastAverageLifespan = (byte)s.ReadInt8();
                            }
                            else
                            {
                                districts[districtIndex].m_deadSeniorsData = default(DistrictAgeData);
                                districts[districtIndex].m_lastAverageLifespan = 70;
                            }
                        }
                        else
                        {
                            // Streams between versions 63 and 113002 lack every health-related
                            // block, so all of them default and the lifespan is set to 70.
                            districts[districtIndex].m_childHealthData = default(DistrictAgeData);
                            districts[districtIndex].m_childSickData = default(DistrictAgeData);
                            districts[districtIndex].m_seniorHealthData = default(DistrictAgeData);
                            districts[districtIndex].m_seniorSickData = default(DistrictAgeData);
                            districts[districtIndex].m_ageAtDeathData = default(DistrictAgeData);
                            districts[districtIndex].m_deadSeniorsData = default(DistrictAgeData);
                            districts[districtIndex].m_lastAverageLifespan = 70;
                        }
                        // The three eligibility blocks appear together from version 112031 and
                        // otherwise default.
                        if (s.version >= 112031)
                        {
                            districts[districtIndex].m_elementaryEligibleData.Deserialize(s);
                            districts[districtIndex].m_highschoolEligibleData.Deserialize(s);
                            districts[districtIndex].m_universityEligibleData.Deserialize(s);
                        }
                        else
                        {
                            districts[districtIndex].m_elementaryEligibleData = default(DistrictAgeData);
                            districts[districtIndex].m_highschoolEligibleData = default(DistrictAgeData);
                            districts[districtIndex].m_universityEligibleData = default(DistrictAgeData);
                        }
                        // The zone data order is residential, commercial, visitor (only from
                        // version 71), industrial, office; the visitor check sits between the
                        // other reads, so the position of that block in the stream depends on the
                        // version.
                        districts[districtIndex].m_residentialData.Deserialize(s);
                        districts[districtIndex].m_commercialData.Deserialize(s);
                        if (s.version >= 71)
                        {
                            districts[districtIndex].m_visitorData.Deserialize(s);
                        }
                        else
                        {
                            districts[districtIndex].m_visitorData = default(DistrictPrivateData);
                        }
                        districts[districtIndex].m_industrialData.Deserialize(s);
                        districts[districtIndex].m_officeData.Deserialize(s);
                    }
                    else
                    {
                        // Streams below version 63 have none of the age, health, eligibility or
                        // zone blocks, so every one defaults and the lifespan is set to 70 as in
                        // the newer branch.
                        districts[districtIndex].m_childData = default(DistrictAgeData);
                        districts[districtIndex].m_teenData = default(DistrictAgeData);
                        districts[districtIndex].m_youngData = default(DistrictAgeData);
                        districts[districtIndex].m_adultData = default(DistrictAgeData);
                        districts[districtIndex].m_seniorData = default(DistrictAgeData);
                        districts[districtIndex].m_childHealthData = default(DistrictAgeData);
                        districts[districtIndex].m_childSickData = default(DistrictAgeData);
                        districts[districtIndex].m_seniorHealthData = default(DistrictAgeData);
                        districts[districtIndex].m_seniorSickData = default(DistrictAgeData);
                        districts[districtIndex].m_ageAtDeathData = default(DistrictAgeData);
                        districts[districtIndex].m_deadSeniorsData = default(DistrictAgeData);
                        districts[districtIndex].m_lastAverageLifespan = 70;
                        districts[districtIndex].m_elementaryEligibleData = default(DistrictAgeData);
                        districts[districtIndex].m_highschoolEligibleData = default(DistrictAgeData);
                        districts[districtIndex].m_universityEligibleData = default(DistrictAgeData);
                        districts[districtIndex].m_residentialData = default(DistrictPrivateData);
                        districts[districtIndex].m_commercialData = default(DistrictPrivateData);
                        districts[districtIndex].m_visitorData = default(DistrictPrivateData);
                        districts[districtIndex].m_industrialData = default(DistrictPrivateData);
                        districts[districtIndex].m_officeData = default(DistrictPrivateData);
                    }
                    // Player building data is read from version 144 on.
                    if (s.version >= 144)
                    {
                        districts[districtIndex].m_playerData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_playerData = default(DistrictPrivateData);
                    }
                    // The six specialization blocks are read together from version 218 on.
                    if (s.version >= 218)
                    {
                        districts[districtIndex].m_farmingData.Deserialize(s);
                        districts[districtIndex].m_forestryData.Deserialize(s);
                        districts[districtIndex].m_oreData.Deserialize(s);
                        districts[districtIndex].m_oilData.Deserialize(s);
                        districts[districtIndex].m_leisureData.Deserialize(s);
                        districts[districtIndex].m_touristData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_farmingData = default(DistrictSpecializationData);
                        districts[districtIndex].m_forestryData = default(DistrictSpecializationData);
                        districts[districtIndex].m_oreData = default(DistrictSpecializationData);
                        districts[districtIndex].m_oilData = default(DistrictSpecializationData);
                        districts[districtIndex].m_leisureData = default(DistrictSpecializationData);
                        districts[districtIndex].m_touristData = default(DistrictSpecializationData);
                    }
                    // Three further specialization blocks follow from version 109006; they come
                    // after the six above, whichever version checks pass.
                    if (s.version >= 109006)
                    {
                        districts[districtIndex].m_organicData.Deserialize(s);
                        districts[districtIndex].m_selfsufficientData.Deserialize(s);
                        districts[districtIndex].m_hightechData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_organicData = default(DistrictSpecializationData);
                        districts[districtIndex].m_selfsufficientData = default(DistrictSpecializationData);
                        districts[districtIndex].m_hightechData = default(DistrictSpecializationData);
                    }
                    // Birth and death data come in from version 167.
                    if (s.version >= 167)
                    {
                        districts[districtIndex].m_birthData.Deserialize(s);
                        districts[districtIndex].m_deathData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_birthData = default(DistrictAgeData);
                        districts[districtIndex].m_deathData = default(DistrictAgeData);
                    }
                    // The four education-level data blocks are present from version 67.
                    if (s.version >= 67)
                    {
                        districts[districtIndex].m_educated0Data.Deserialize(s);
                        districts[districtIndex].m_educated1Data.Deserialize(s);
                        districts[districtIndex].m_educated2Data.Deserialize(s);
                        districts[districtIndex].m_educated3Data.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_educated0Data = default(DistrictEducationData);
                        districts[districtIndex].m_educated1Data = default(DistrictEducationData);
                        districts[districtIndex].m_educated2Data = default(DistrictEducationData);
                        districts[districtIndex].m_educated3Data = default(DistrictEducationData);
                    }
                    // Three education age blocks are present from version 113.
                    if (s.version >= 113)
                    {
                        districts[districtIndex].m_education1Data.Deserialize(s);
                        districts[districtIndex].m_education2Data.Deserialize(s);
                        districts[districtIndex].m_education3Data.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_education1Data = default(DistrictAgeData);
                        districts[districtIndex].m_education2Data = default(DistrictAgeData);
                        districts[districtIndex].m_education3Data = default(DistrictAgeData);
                    }
                    // Student data for three levels comes in from version 143.
                    if (s.version >= 143)
                    {
                        districts[districtIndex].m_student1Data.Deserialize(s);
                        districts[districtIndex].m_student2Data.Deserialize(s);
                        districts[districtIndex].m_student3Data.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_student1Data = default(DistrictAgeData);
                        districts[districtIndex].m_student2Data = default(DistrictAgeData);
                        districts[districtIndex].m_student3Data = default(DistrictAgeData);
                    }
                    // Production data and the five consumption blocks form one group read from
                    // version 92, in the order player, residential, commercial, industrial,
                    // office.
                    if (s.version >= 92)
                    {
                        districts[districtIndex].m_productionData.Deserialize(s);
                        districts[districtIndex].m_playerConsumption.Deserialize(s);
                        districts[districtIndex].m_residentialConsumption.Deserialize(s);
                        districts[districtIndex].m_commercialConsumption.Deserialize(s);
                        districts[districtIndex].m_industrialConsumption.Deserialize(s);
                        districts[districtIndex].m_officeConsumption.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_productionData = default(DistrictProductionData);
                        districts[districtIndex].m_playerConsumption = default(DistrictConsumptionData);
                        districts[districtIndex].m_residentialConsumption = default(DistrictConsumptionData);
                        districts[districtIndex].m_commercialConsumption = default(DistrictConsumptionData);
                        districts[districtIndex].m_industrialConsumption = default(DistrictConsumptionData);
                        districts[districtIndex].m_officeConsumption = default(DistrictConsumptionData);
                    }
                    // Usage data is present from version 239.
                    if (s.version >= 239)
                    {
                        districts[districtIndex].m_usageData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_usageData = default(DistrictUsageData);
                    }
                    // Ground data is present from version 97.
                    if (s.version >= 97)
                    {
                        districts[districtIndex].m_groundData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_groundData = default(DistrictGroundData);
                    }
                    // Import and export resource data arrive together from version 118.
                    if (s.version >= 118)
                    {
                        districts[districtIndex].m_importData.Deserialize(s);
                        districts[districtIndex].m_exportData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_importData = default(DistrictResourceData);
                        districts[districtIndex].m_exportData = default(DistrictResourceData);
                    }
                    // The three tourist data blocks arrive together from version 119.
                    if (s.version >= 119)
                    {
                        districts[districtIndex].m_tourist1Data.Deserialize(s);
                        districts[districtIndex].m_tourist2Data.Deserialize(s);
                        districts[districtIndex].m_tourist3Data.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_tourist1Data = default(DistrictTouristData);
                        districts[districtIndex].m_tourist2Data = default(DistrictTouristData);
                        districts[districtIndex].m_tourist3Data = default(DistrictTouristData);
                    }
                    // The four subculture blocks arrive together from version 207.
                    if (s.version >= 207)
                    {
                        districts[districtIndex].m_hippieData.Deserialize(s);
                        districts[districtIndex].m_hipsterData.Deserialize(s);
                        districts[districtIndex].m_redneckData.Deserialize(s);
                        districts[districtIndex].m_gangstaData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_hippieData = default(DistrictSubCultureData);
                        districts[districtIndex].m_hipsterData = default(DistrictSubCultureData);
                        districts[districtIndex].m_redneckData = default(DistrictSubCultureData);
                        districts[districtIndex].m_gangstaData = default(DistrictSubCultureData);
                    }
                    // From version 217 a bool says whether a style name follows. The name is only
                    // recorded in m_TempStyleMap under the district index; m_Style is set to 0 for
                    // every in-use district in both branches, and this method never turns the
                    // recorded name into a style value.
                    if (s.version >= 217)
                    {
                        bool hasStyle = s.ReadBool();
                        if (hasStyle)
                        {
                            m_TempStyleMap.Add(districtIndex, s.ReadUniqueString());
                        }
                        districts[districtIndex].m_Style = 0;
                    }
                    else
                    {
                        districts[districtIndex].m_Style = 0;
                    }
                    // Streams below version 120 hold the district name inside the record, at this
                    // point in the field order. It is passed to InstanceManager under an
                    // InstanceID that carries the district index as a byte; InstanceManager was
                    // reset at the start of the method for these streams.
                    if (s.version < 120)
                    {
                        InstanceID id = new InstanceID
                        {
                            District = (byte)districtIndex
                        };
                        Singleton<InstanceManager>.instance.SetName(id, s.ReadUniqueString());
                    }
                    // Library visitor data is present from version 112006.
                    if (s.version >= 112006)
                    {
                        districts[districtIndex].m_libraryVisitorData.Deserialize(s);
                    }
                    else
                    {
                        districts[districtIndex].m_libraryVisitorData = default(DistrictAgeData);
                    }
                    // The airline is read as a signed byte, narrowed to byte and cast to
                    // District.Airline; older streams get Airline.None.
                    if (s.version >= 114003)
                    {
                        districts[districtIndex].m_airline = (District.Airline)(byte)s.ReadInt8();
                    }
                    else
                    {
                        districts[districtIndex].m_airline = District.Airline.None;
                    }
                }
                else if (districtIndex == 0)
                {
                    districts[districtIndex].m_flags |= District.Flags.Created;
                }
                else
                {
                    // Any other slot with zero flags goes back to the district pool, using the
                    // byte index the pool works with.
                    instance.m_districts.ReleaseItem((byte)districtIndex);
                }
            }
            // The park loop mirrors the district loop: it resets fields that are not stored, reads
            // a record only for parks with nonzero flags, and releases empty slots other than 0.
            for (int parkIndex = 0; parkIndex < parkCount; parkIndex++)
            {
                // These counters, the label position and size, the ledger and the resource index
                // list are not taken from the stream at this point; they restart empty for every
                // park slot, used or not. The ledger can be refilled from the stream further down
                // for campus parks.
                parks[parkIndex].m_totalAlpha = 0u;
                parks[parkIndex].m_nameLocation = Vector3.zero;
                parks[parkIndex].m_nameSize = Vector2.zero;
                parks[parkIndex].m_propCount = 0;
                parks[parkIndex].m_treeCount = 0u;
                parks[parkIndex].m_decorationCount = 0u;
                parks[parkIndex].m_decorationCount2 = 0u;
                parks[parkIndex].m_ledger = new DistrictYearReportLedger();
                parks[parkIndex].m_resourceIndexes = null;
                // Parks reach this branch only when their flags came from the stream; before
                // version 110001 every flag word was zeroed by the default reset, so the seed read
                // below needs no version check of its own.
                if (parks[parkIndex].m_flags != (DistrictPark.Flags)0)
                {
                    parks[parkIndex].m_randomSeed = s.ReadULong64();
                    // From version 110002 a 16-bit main gate value follows. For pedestrian zones
                    // it is read and discarded so later fields stay aligned, and m_mainGate is not
                    // assigned.
                    if (s.version >= 110002)
                    {
                        if (parks[parkIndex].IsPedestrianZone)
                        {
                            s.ReadUInt16();
                        }
                        else
                        {
                            parks[parkIndex].m_mainGate = (ushort)s.ReadUInt16();
                        }
                    }
                    else
                    {
                        parks[parkIndex].m_mainGate = 0;
                    }
                    // The park condition is a 16-bit value from version 110005, otherwise 0.
                    if (s.version >= 110005)
                    {
                        parks[parkIndex].m_condition = (ushort)s.ReadUInt16();
                    }
                    else
                    {
                        parks[parkIndex].m_condition = 0;
                    }
                    // From version 110014 the stream holds both entertainment accumulations and
                    // the last visitor count.
                    if (s.version >= 110014)
                    {
                        parks[parkIndex].m_tempEntertainmentAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalEntertainmentAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_lastVisitorCount = s.ReadUInt32();
                    }
                    else if (s.version >= 110007)
                    {
                        parks[parkIndex].m_tempEntertainmentAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalEntertainmentAccumulation = parks[parkIndex].m_tempEntertainmentAccumulation;
                        parks[parkIndex].m_lastVisitorCount = 0u;
                        s.ReadFloat();
                    }
                    else
                    {
                        parks[parkIndex].m_tempEntertainmentAccumulation = 0;
                        parks[parkIndex].m_finalEntertainmentAccumulation = 0;
                        parks[parkIndex].m_lastVisitorCount = 0u;
                    }
                    // From version 115022 four 32-bit happiness accumulations are stored.
                    if (s.version >= 115022)
                    {
                        parks[parkIndex].m_tempHappinessAccumulation = s.ReadUInt32();
                        parks[parkIndex].m_finalHappinessAccumulation = s.ReadUInt32();
                        parks[parkIndex].m_tempMaxHappinessAccumulation = s.ReadUInt32();
                        parks[parkIndex].m_finalMaxHappinessAccumulation = s.ReadUInt32();
                    }
                    else if (s.version >= 115011)
                    {
                        parks[parkIndex].m_tempHappinessAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalHappinessAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_tempMaxHappinessAccumulation = 0u;
                        parks[parkIndex].m_finalMaxHappinessAccumulation = 0u;
                    }
                    else
                    {
                        parks[parkIndex].m_tempHappinessAccumulation = 0u;
                        parks[parkIndex].m_finalHappinessAccumulation = 0u;
                        parks[parkIndex].m_tempMaxHappinessAccumulation = 0u;
                        parks[parkIndex].m_finalMaxHappinessAccumulation = 0u;
                    }
                    // The visitor and ticket fields form one group from version 110008: three
                    // 32-bit values, then five 16-bit values starting with the ticket price.
                    if (s.version >= 110008)
                    {
                        parks[parkIndex].m_totalVisitorCount = s.ReadUInt32();
                        parks[parkIndex].m_tempTicketIncome = s.ReadUInt32();
                        parks[parkIndex].m_finalTicketIncome = s.ReadUInt32();
                        parks[parkIndex].m_ticketPrice = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_tempResidentCount = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalResidentCount = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_tempTouristCount = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalTouristCount = (ushort)s.ReadUInt16();
                    }
                    else
                    {
                        parks[parkIndex].m_totalVisitorCount = 0u;
                        parks[parkIndex].m_tempTicketIncome = 0u;
                        parks[parkIndex].m_finalTicketIncome = 0u;
                        // Without stored ticket data the price starts at 1000 while every counter
                        // starts at 0.
                        parks[parkIndex].m_ticketPrice = 1000;
                        parks[parkIndex].m_tempResidentCount = 0;
                        parks[parkIndex].m_finalResidentCount = 0;
                        parks[parkIndex].m_tempTouristCount = 0;
                        parks[parkIndex].m_finalTouristCount = 0;
                    }
                    // Park type and level are single bytes from version 110011.
                    if (s.version >= 110011)
                    {
                        parks[parkIndex].m_parkType = (DistrictPark.ParkType)(byte)s.ReadUInt8();
                        parks[parkIndex].m_parkLevel = (DistrictPark.ParkLevel)(byte)s.ReadUInt8();
                    }
                    else
                    {
                        // For older streams slot 0 gets type and level None, while any other
                        // in-use slot becomes a Generic park at Level1.
                        parks[parkIndex].m_parkType = ((parkIndex == 0) ? DistrictPark.ParkType.None : DistrictPark.ParkType.Generic);
                        parks[parkIndex].m_parkLevel = ((parkIndex == 0) ? DistrictPark.ParkLevel.None : DistrictPark.ParkLevel.Level1);
                    }
                    // The random gate is followed by the temporary and final gate counts. These
                    // counts later bound how many service points are read for pedestrian zones.
                    if (s.version >= 110012)
                    {
                        parks[parkIndex].m_randomGate = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_tempGateCount = (byte)s.ReadUInt8();
                        parks[parkIndex].m_finalGateCount = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        parks[parkIndex].m_randomGate = 0;
                        parks[parkIndex].m_tempGateCount = 0;
                        parks[parkIndex].m_finalGateCount = 0;
                    }
                    // The four capacity values are present from version 110018, otherwise 0.
                    if (s.version >= 110018)
                    {
                        parks[parkIndex].m_tempVisitorCapacity = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalVisitorCapacity = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_tempMainCapacity = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalMainCapacity = (ushort)s.ReadUInt16();
                    }
                    else
                    {
                        parks[parkIndex].m_tempVisitorCapacity = 0;
                        parks[parkIndex].m_finalVisitorCapacity = 0;
                        parks[parkIndex].m_tempMainCapacity = 0;
                        parks[parkIndex].m_finalMainCapacity = 0;
                    }
                    // The day and night counter byte is present from version 110019.
                    if (s.version >= 110019)
                    {
                        parks[parkIndex].m_dayNightCount = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        parks[parkIndex].m_dayNightCount = 0;
                    }
                    // Attractiveness accumulations, temporary then final, are present from version
                    // 110020.
                    if (s.version >= 110020)
                    {
                        parks[parkIndex].m_tempAttractivenessAccumulation = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalAttractivenessAccumulation = (ushort)s.ReadUInt16();
                    }
                    else
                    {
                        parks[parkIndex].m_tempAttractivenessAccumulation = 0;
                        parks[parkIndex].m_finalAttractivenessAccumulation = 0;
                    }
                    // The area factor byte is present from version 110024.
                    if (s.version >= 110024)
                    {
                        parks[parkIndex].m_areaFactor = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        parks[parkIndex].m_areaFactor = 0;
                    }
                    // The four delta bytes come in the order temporary work efficiency, temporary
                    // storage, final work efficiency, final storage, which is not the order of the
                    // fields they pair with.
                    if (s.version >= 111011)
                    {
                        parks[parkIndex].m_tempWorkEfficiencyDelta = (byte)s.ReadUInt8();
                        parks[parkIndex].m_tempStorageDelta = (byte)s.ReadUInt8();
                        parks[parkIndex].m_finalWorkEfficiencyDelta = (byte)s.ReadUInt8();
                        parks[parkIndex].m_finalStorageDelta = (byte)s.ReadUInt8();
                    }
                    else
                    {
                        parks[parkIndex].m_tempWorkEfficiencyDelta = 0;
                        parks[parkIndex].m_tempStorageDelta = 0;
                        parks[parkIndex].m_finalWorkEfficiencyDelta = 0;
                        parks[parkIndex].m_finalStorageDelta = 0;
                    }
                    // From version 111009 the production total and worker counts are read; the
                    // total is 64-bit from version 111015 and a 32-bit value widened into the same
                    // field before that. Below 111009 none of these fields is assigned in this
                    // branch.
                    if (s.version >= 111009)
                    {
                        if (s.version >= 111015)
                        {
                            parks[parkIndex].m_totalProductionAmount = s.ReadULong64();
                        }
                        else
                        {
                            parks[parkIndex].m_totalProductionAmount = s.ReadUInt32();
                        }
                        parks[parkIndex].m_tempWorkerCount = (ushort)s.ReadUInt16();
                        parks[parkIndex].m_finalWorkerCount = (ushort)s.ReadUInt16();
                        // The thirteen resource blocks are stored only for parks reported as
                        // industry areas, in the fixed order raw goods, then processed goods, then
                        // luxury products; other parks get defaults and read nothing here.
                        if (parks[parkIndex].IsIndustry)
                        {
                            parks[parkIndex].m_grainData.Deserialize(s);
                            parks[parkIndex].m_logsData.Deserialize(s);
                            parks[parkIndex].m_oreData.Deserialize(s);
                            parks[parkIndex].m_oilData.Deserialize(s);
                            parks[parkIndex].m_animalProductsData.Deserialize(s);
                            parks[parkIndex].m_floursData.Deserialize(s);
                            parks[parkIndex].m_paperData.Deserialize(s);
                            parks[parkIndex].m_planedTimberData.Deserialize(s);
                            parks[parkIndex].m_petroleumData.Deserialize(s);
                            parks[parkIndex].m_plasticsData.Deserialize(s);
                            parks[parkIndex].m_glassData.Deserialize(s);
                            parks[parkIndex].m_metalsData.Deserialize(s);
                            parks[parkIndex].m_luxuryProductsData.Deserialize(s);
                        }
                        else
                        {
                            parks[parkIndex].m_grainData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_logsData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_oreData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_oilData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_animalProductsData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_floursData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_paperData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_planedTimberData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_petroleumData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_plasticsData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_glassData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_metalsData = default(DistrictAreaResourceData);
                            parks[parkIndex].m_luxuryProductsData = default(DistrictAreaResourceData);
                        }
                    }
                    // Campus data exists from version 112008. It is read for campus parks, and
                    // from version 114005 also for slot 0 whatever its type.
                    if (s.version >= 112008)
                    {
                        if (parks[parkIndex].IsCampus || (parkIndex == 0 && s.version >= 114005))
                        {
                            // The campus record starts with three 16-bit values and three data
                            // blocks: academic works, current year report and last year report.
                            parks[parkIndex].m_studentCount = s.ReadUInt16();
                            parks[parkIndex].m_studentCapacity = s.ReadUInt16();
                            parks[parkIndex].m_campusBuildingAttractiveness = s.ReadUInt16();
                            parks[parkIndex].m_academicWorksData.Deserialize(s);
                            parks[parkIndex].m_currentYearReportData.Deserialize(s);
                            parks[parkIndex].m_lastYearReportData.Deserialize(s);
                            // The second-to-last year report exists only from version 112009;
                            // below that the field is not assigned here.
                            if (s.version >= 112009)
                            {
                                parks[parkIndex].m_secondLastYearReportData.Deserialize(s);
                            }
                            // The ledger replaces nothing when absent: it keeps the new empty
                            // ledger created at the top of the loop.
                            if (s.version >= 112020)
                            {
                                parks[parkIndex].m_ledger.Deserialize(s);
                            }
                            // Main campus flag, grant type byte, coach count byte and cheerleading
                            // budget follow in this order for every version of this block.
                            parks[parkIndex].m_isMainCampus = s.ReadBool();
                            parks[parkIndex].m_grantType = (byte)s.ReadUInt8();
                            parks[parkIndex].m_coachCount = (byte)s.ReadUInt8();
                            parks[parkIndex].m_cheerleadingBudget = s.ReadInt16();
                            // Academic staff count and accumulation come in from version 112025;
                            // for older campus data they are left unassigned here.
                            if (s.version >= 112025)
                            {
                                parks[parkIndex].m_academicStaffCount = (byte)s.ReadUInt8();
                                parks[parkIndex].m_academicStaffAccumulation = s.ReadFloat();
                            }
                            // Coach hire times are an encoded block of exactly 25 tick values,
                            // read into a new array of 25 entries.
                            EncodedArray.Long hireTimes = EncodedArray.Long.BeginRead(s);
                            parks[parkIndex].m_coachHireTimes = new DateTime[25];
                            for (int i = 0; i < 25; i++)
                            {
                                long ticks = hireTimes.Read();
                                // Each tick count is clamped to the range DateTime accepts before
                                // construction, because the DateTime(long) constructor throws for
                                // ticks outside that range.
                                ticks = (long)Mathf.Clamp(ticks, DateTime.MinValue.Ticks, DateTime.MaxValue.Ticks);
                                parks[parkIndex].m_coachHireTimes[i] = new DateTime(ticks);
                            }
                            hireTimes.EndRead();
                            // Win probability byte and a 16-bit varsity identity index come before
                            // the colour block.
                            parks[parkIndex].m_winProbability = (byte)s.ReadUInt8();
                            parks[parkIndex].m_varsityIdentityIndex = s.ReadInt16();
                            EncodedArray.Byte colorArray = EncodedArray.Byte.BeginRead(s);
                            // The colour block holds three bytes; C# evaluates the constructor
                            // arguments left to right, so they become red, green and blue in that
                            // order, and alpha is fixed at 255.
                            parks[parkIndex].m_varsityColor = new Color32(colorArray.Read(), colorArray.Read(), colorArray.Read(), byte.MaxValue);
                            colorArray.EndRead();
                            // Trophies, the static and dynamic attractiveness modifiers and the
                            // sports set each appear from a later version of their own (112009,
                            // 112011, 112012, 112013).
                            if (s.version >= 112009)
                            {
                                parks[parkIndex].m_lifetimeTrophies = s.ReadInt16();
                            }
                            if (s.version >= 112011)
                            {
                                parks[parkIndex].m_staticVarsityAttractivenessModifier = s.ReadInt16();
                            }
                            if (s.version >= 112012)
                            {
                                parks[parkIndex].m_dynamicVarsityAttractivenessModifier = s.ReadInt16();
                            }
                            if (s.version >= 112013)
                            {
                                parks[parkIndex].m_sports = (DistrictPark.Sports)s.ReadInt16();
                            }
                            // From version 112014 exactly 5 away-match flags are read from an
                            // encoded bool block into a new array.
                            if (s.version >= 112014)
                            {
                                EncodedArray.Bool awayArray = EncodedArray.Bool.BeginRead(s);
                                parks[parkIndex].m_awayMatchesDone = new bool[5];
                                for (int j = 0; j < parks[parkIndex].m_awayMatchesDone.Length; j++)
                                {
                                    parks[parkIndex].m_awayMatchesDone[j] = awayArray.Read();
                                }
                                awayArray.EndRead();
                            }
                            // The campus building count is present from version 112024.
                            if (s.version >= 112024)
                            {
                                parks[parkIndex].m_campusBuildingCount = s.ReadInt16();
                            }
                            // Arena dictionaries are not stored; they start empty for every loaded
                            // campus.
                            parks[parkIndex].m_arenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                            parks[parkIndex].m_activeArenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                        }
                        else
                        {
                            parks[parkIndex].m_studentCount = 0u;
                            parks[parkIndex].m_studentCapacity = 0u;
                            parks[parkIndex].m_campusBuildingAttractiveness = 0u;
                            parks[parkIndex].m_academicWorksData = default(AcademicWorksData);
                            parks[parkIndex].m_currentYearReportData = default(DistrictYearReportData);
                            parks[parkIndex].m_lastYearReportData = default(DistrictYearReportData);
                            parks[parkIndex].m_secondLastYearReportData = default(DistrictYearReportData);
                            parks[parkIndex].m_ledger = new DistrictYearReportLedger();
                            parks[parkIndex].m_isMainCampus = false;
                            parks[parkIndex].m_grantType = 0;
                            parks[parkIndex].m_coachCount = 0;
                            parks[parkIndex].m_cheerleadingBudget = 0;
                            parks[parkIndex].m_coachHireTimes = new DateTime[25];
                            parks[parkIndex].m_winProbability = 0;
                            parks[parkIndex].m_varsityIdentityIndex = 0;
                            parks[parkIndex].m_varsityColor = Color.white;
                            parks[parkIndex].m_lifetimeTrophies = 0;
                            parks[parkIndex].m_staticVarsityAttractivenessModifier = 0;
                            parks[parkIndex].m_dynamicVarsityAttractivenessModifier = 0;
                            parks[parkIndex].m_sports = DistrictPark.Sports.None;
                            parks[parkIndex].m_campusBuildingCount = 0;
                            parks[parkIndex].m_awayMatchesDone = new bool[5];
                            parks[parkIndex].m_arenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                            parks[parkIndex].m_activeArenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                        }
                    }
                    else
                    {
                        // Streams below version 112008 have no campus block at all. This branch
                        // only allocates the hire time array and arena dictionaries; the other
                        // campus fields are not assigned in it.
                        parks[parkIndex].m_coachHireTimes = new DateTime[25];
                        parks[parkIndex].m_arenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                        parks[parkIndex].m_activeArenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                    }
                    // Airport fields are read only for airport parks from version 114000: terrain
                    // height first, then passenger totals, facility flags, weekly capacity and
                    // incoming passengers under their own version checks.
                    if (s.version >= 114000 && parks[parkIndex].IsAirport)
                    {
                        parks[parkIndex].m_terrainHeight = s.ReadFloat();
                        if (s.version >= 114004)
                        {
                            parks[parkIndex].m_totalIncomingPassengerCount = s.ReadUInt32();
                            parks[parkIndex].m_totalOutgoingPassengerCount = s.ReadUInt32();
                        }
                        if (s.version >= 114008)
                        {
                            parks[parkIndex].m_hasAircraftStand = s.ReadBool();
                            parks[parkIndex].m_hasRunway = s.ReadBool();
                            parks[parkIndex].m_hasTerminal = s.ReadBool();
                        }
                        if (s.version >= 114010)
                        {
                            parks[parkIndex].m_tempWeeklyPassengerCapacity = s.ReadUInt32();
                            parks[parkIndex].m_finalWeeklyPassengerCapacity = s.ReadUInt32();
                        }
                        if (s.version >= 114011)
                        {
                            parks[parkIndex].m_tempIncomingPassengers = s.ReadUInt32();
                            parks[parkIndex].m_finalIncomingPassengers = s.ReadUInt32();
                        }
                    }
                    // From version 115000 every pedestrian zone gets new queues and arrays sized
                    // by the pedestrian reason count and the delivery category count. The later
                    // pedestrian reads index into these, so this allocation must come first.
                    if (s.version >= 115000 && parks[parkIndex].IsPedestrianZone)
                    {
                        parks[parkIndex].m_materialRequest = Enumerable.Range(0, DistrictPark.pedestrianReasonsCount).Select((int j) => new Queue<ushort>()).ToArray();
                        parks[parkIndex].m_materialSuggestion = Enumerable.Range(0, DistrictPark.pedestrianReasonsCount).Select((int j) => new Queue<ushort>()).ToArray();
                        parks[parkIndex].m_randomServicePoints = new ushort[DistrictPark.kDeliveryCategories.Length];
                        parks[parkIndex].m_tempServicePointList = new ushort[255];
                        parks[parkIndex].m_finalServicePointList = new ushort[255];
                        parks[parkIndex].m_tempIncome = new uint[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_finalIncome = new uint[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_tempOutcome = new uint[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_finalOutcome = new uint[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_tempImport = new byte[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_finalImport = new byte[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_tempExport = new byte[DistrictPark.pedestrianReasonsCount];
                        parks[parkIndex].m_finalExport = new byte[DistrictPark.pedestrianReasonsCount];
                    }
                    // The reason count defaults to the built-in count and is replaced by the count
                    // stored in the stream. The income loop below reuses whichever value is in
                    // place, so both loops walk the same number of stored entries.
                    int reasonCount = DistrictPark.pedestrianReasonsCount;
                    if (s.version >= 115003 && parks[parkIndex].IsPedestrianZone)
                    {
                        // For each stored reason the stream holds the reason byte, an item count
                        // and an encoded ushort block. Every item is read even when the reason has
                        // no local slot (a negative index), so the stream stays aligned; such
                        // items are dropped.
                        reasonCount = s.ReadInt32();
                        for (int k = 0; k < reasonCount; k++)
                        {
                            TransferManager.TransferReason transferReason = (TransferManager.TransferReason)s.ReadUInt8();
                            int requestCount = s.ReadInt32();
                            DistrictPark.IsPedestrianReason(transferReason, out var index);
                            EncodedArray.UShort requestArray = EncodedArray.UShort.BeginRead(s);
                            for (int l = 0; l < requestCount; l++)
                            {
                                ushort item = requestArray.Read();
                                if (index >= 0)
                                {
                                    parks[parkIndex].m_materialRequest[index].Enqueue(item);
                                }
                            }
                            requestArray.EndRead();
                        }
                        // Suggestions follow all request entries with the same layout. For
                        // example, with a stored count of 2 where the second reason has no local
                        // slot, both blocks are consumed but only the first fills a queue.
                        for (int m = 0; m < reasonCount; m++)
                        {
                            TransferManager.TransferReason transferReason2 = (TransferManager.TransferReason)s.ReadUInt8();
                            int suggestionCount = s.ReadInt32();
                            DistrictPark.IsPedestrianReason(transferReason2, out var index2);
                            EncodedArray.UShort suggestionArray = EncodedArray.UShort.BeginRead(s);
                            for (int n = 0; n < suggestionCount; n++)
                            {
                                ushort item2 = suggestionArray.Read();
                                if (index2 >= 0)
                                {
                                    parks[parkIndex].m_materialSuggestion[index2].Enqueue(item2);
                                }
                            }
                            suggestionArray.EndRead();
                        }
                    }
                    // From version 115013 pedestrian zones store service point lists whose lengths
                    // are the final and temporary gate counts read earlier, final list first.
                    if (s.version >= 115013 && parks[parkIndex].IsPedestrianZone)
                    {
                        EncodedArray.UShort finalPointArray = EncodedArray.UShort.BeginRead(s);
                        for (int gate = 0; gate < parks[parkIndex].m_finalGateCount; gate++)
                        {
                            parks[parkIndex].m_finalServicePointList[gate] = finalPointArray.Read();
                        }
                        finalPointArray.EndRead();
                        EncodedArray.UShort tempPointArray = EncodedArray.UShort.BeginRead(s);
                        for (int gate = 0; gate < parks[parkIndex].m_tempGateCount; gate++)
                        {
                            parks[parkIndex].m_tempServicePointList[gate] = tempPointArray.Read();
                        }
                        tempPointArray.EndRead();
                        // A signed byte gives the number of category entries; each entry is a
                        // 64-bit vehicle category and a 16-bit service point. Array.IndexOf
                        // returns -1 for a category not listed in the delivery categories, and
                        // that entry is read but skipped.
                        int categoryCount = s.ReadInt8();
                        for (int c = 0; c < categoryCount; c++)
                        {
                            VehicleInfo.VehicleCategory vehicleCategory = (VehicleInfo.VehicleCategory)s.ReadLong64();
                            ushort servicePoint = (ushort)s.ReadUInt16();
                            int categoryIndex = Array.IndexOf(DistrictPark.kDeliveryCategories, vehicleCategory);
                            if (categoryIndex >= 0)
                            {
                                parks[parkIndex].m_randomServicePoints[categoryIndex] = servicePoint;
                            }
                        }
                    }
                    // Pedestrian zones store their own residential, commercial, industrial and
                    // office data from version 115007.
                    if (s.version >= 115007 && parks[parkIndex].IsPedestrianZone)
                    {
                        parks[parkIndex].m_residentialData.Deserialize(s);
                        parks[parkIndex].m_commercialData.Deserialize(s);
                        parks[parkIndex].m_industrialData.Deserialize(s);
                        parks[parkIndex].m_officeData.Deserialize(s);
                    }
                    // Zone focus is read as a signed byte, followed by a dirty flag, from version
                    // 115015.
                    if (s.version >= 115015 && parks[parkIndex].IsPedestrianZone)
                    {
                        parks[parkIndex].m_zoneFocus = (DistrictPark.ZoneFocus)s.ReadInt8();
                        parks[parkIndex].m_zonesDirty = s.ReadBool();
                    }
                    if (s.version >= 115016 && parks[parkIndex].IsPedestrianZone)
                    {
                        // Streams from version 115016 up to 115020 carry four 32-bit values before
                        // the goods-sold pair; they are read and discarded.
                        if (s.version < 115021)
                        {
                            s.ReadUInt32();
                            s.ReadUInt32();
                            s.ReadUInt32();
                            s.ReadUInt32();
                        }
                        parks[parkIndex].m_tempGoodsSold = s.ReadUInt32();
                        parks[parkIndex].m_finalGoodsSold = s.ReadUInt32();
                    }
                    // From version 115021 each stored reason has a byte and four 32-bit values.
                    // All are read, but they are written only when the reason maps to a local
                    // slot.
                    if (s.version >= 115021 && parks[parkIndex].IsPedestrianZone)
                    {
                        for (int r = 0; r < reasonCount; r++)
                        {
                            TransferManager.TransferReason transferReason3 = (TransferManager.TransferReason)s.ReadUInt8();
                            uint tempIncome = s.ReadUInt32();
                            uint finalIncome = s.ReadUInt32();
                            uint tempOutcome = s.ReadUInt32();
                            uint finalOutcome = s.ReadUInt32();
                            DistrictPark.IsPedestrianReason(transferReason3, out var index3);
                            if (index3 >= 0)
                            {
                                parks[parkIndex].m_tempIncome[index3] = tempIncome;
                                parks[parkIndex].m_finalIncome[index3] = finalIncome;
                                parks[parkIndex].m_tempOutcome[index3] = tempOutcome;
                                parks[parkIndex].m_finalOutcome[index3] = finalOutcome;
                            }
                        }
                    }
                    // The cargo and garbage service point flags are the last pedestrian fields,
                    // present from version 115023.
                    if (s.version >= 115023 && parks[parkIndex].IsPedestrianZone)
                    {
                        parks[parkIndex].m_cargoServicePointExist = s.ReadBool();
                        parks[parkIndex].m_garbageServicePointExist = s.ReadBool();
                    }
                }
                else
                {
                    parks[parkIndex].m_randomSeed = 0uL;
                    parks[parkIndex].m_mainGate = 0;
                    parks[parkIndex].m_condition = 0;
                    parks[parkIndex].m_tempEntertainmentAccumulation = 0;
                    parks[parkIndex].m_finalEntertainmentAccumulation = 0;
                    parks[parkIndex].m_totalVisitorCount = 0u;
                    parks[parkIndex].m_lastVisitorCount = 0u;
                    parks[parkIndex].m_tempTicketIncome = 0u;
                    parks[parkIndex].m_finalTicketIncome = 0u;
                    parks[parkIndex].m_ticketPrice = 0;
                    parks[parkIndex].m_tempResidentCount = 0;
                    parks[parkIndex].m_finalResidentCount = 0;
                    parks[parkIndex].m_tempTouristCount = 0;
                    parks[parkIndex].m_finalTouristCount = 0;
                    parks[parkIndex].m_parkType = DistrictPark.ParkType.None;
                    parks[parkIndex].m_parkLevel = DistrictPark.ParkLevel.None;
                    parks[parkIndex].m_randomGate = 0;
                    parks[parkIndex].m_tempGateCount = 0;
                    parks[parkIndex].m_finalGateCount = 0;
                    parks[parkIndex].m_tempVisitorCapacity = 0;
                    parks[parkIndex].m_finalVisitorCapacity = 0;
                    parks[parkIndex].m_tempMainCapacity = 0;
                    parks[parkIndex].m_finalMainCapacity = 0;
                    parks[parkIndex].m_dayNightCount = 0;
                    parks[parkIndex].m_tempAttractivenessAccumulation = 0;
                    parks[parkIndex].m_finalAttractivenessAccumulation = 0;
                    parks[parkIndex].m_areaFactor = 0;
                    parks[parkIndex].m_tempWorkEfficiencyDelta = 0;
                    parks[parkIndex].m_tempStorageDelta = 0;
                    parks[parkIndex].m_finalWorkEfficiencyDelta = 0;
                    parks[parkIndex].m_finalStorageDelta = 0;
                    parks[parkIndex].m_totalProductionAmount = 0uL;
                    parks[parkIndex].m_tempWorkerCount = 0;
                    parks[parkIndex].m_finalWorkerCount = 0;
                    parks[parkIndex].m_grainData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_logsData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_oreData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_oilData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_animalProductsData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_floursData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_paperData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_planedTimberData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_petroleumData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_plasticsData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_glassData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_metalsData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_luxuryProductsData = default(DistrictAreaResourceData);
                    parks[parkIndex].m_studentCount = 0u;
                    parks[parkIndex].m_studentCapacity = 0u;
                    parks[parkIndex].m_campusBuildingAttractiveness = 0u;
                    parks[parkIndex].m_academicWorksData = default(AcademicWorksData);
                    parks[parkIndex].m_currentYearReportData = default(DistrictYearReportData);
                    parks[parkIndex].m_lastYearReportData = default(DistrictYearReportData);
                    parks[parkIndex].m_secondLastYearReportData = default(DistrictYearReportData);
                    parks[parkIndex].m_ledger = new DistrictYearReportLedger();
                    parks[parkIndex].m_isMainCampus = false;
                    parks[parkIndex].m_grantType = 0;
                    parks[parkIndex].m_coachCount = 0;
                    parks[parkIndex].m_cheerleadingBudget = 0;
                    parks[parkIndex].m_coachHireTimes = new DateTime[25];
                    parks[parkIndex].m_winProbability = 0;
                    parks[parkIndex].m_varsityIdentityIndex = 0;
                    parks[parkIndex].m_varsityColor = Color.white;
                    parks[parkIndex].m_lifetimeTrophies = 0;
                    parks[parkIndex].m_staticVarsityAttractivenessModifier = 0;
                    parks[parkIndex].m_dynamicVarsityAttractivenessModifier = 0;
                    parks[parkIndex].m_sports = DistrictPark.Sports.None;
                    parks[parkIndex].m_campusBuildingCount = 0;
                    parks[parkIndex].m_awayMatchesDone = new bool[5];
                    parks[parkIndex].m_arenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                    parks[parkIndex].m_activeArenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
                    parks[parkIndex].m_academicStaffCount = 0;
                    parks[parkIndex].m_academicStaffAccumulation = 0f;
                    parks[parkIndex].m_terrainHeight = 0f;
                    parks[parkIndex].m_totalIncomingPassengerCount = 0u;
                    parks[parkIndex].m_totalOutgoingPassengerCount = 0u;
                    parks[parkIndex].m_tempWeeklyPassengerCapacity = 0u;
                    parks[parkIndex].m_finalWeeklyPassengerCapacity = 0u;
                    parks[parkIndex].m_tempIncomingPassengers = 0u;
                    parks[parkIndex].m_finalIncomingPassengers = 0u;
                    parks[parkIndex].m_hasTerminal = false;
                    parks[parkIndex].m_hasAircraftStand = false;
                    parks[parkIndex].m_hasRunway = false;
                    // As with districts, park slot 0 is kept and marked Created even when empty,
                    // and any other empty slot is released back to the park pool.
                    if (parkIndex == 0)
                    {
                        parks[parkIndex].m_flags |= DistrictPark.Flags.Created;
                    }
                    else
                    {
                        instance.m_parks.ReleaseItem((byte)parkIndex);
                    }
                }
            }
            // The district grid is stored plane by plane: every cell's first district byte, then
            // every cell's second, and so on through the four alpha planes. A grid of N cells
            // therefore consumes 8N bytes from one encoded block.
            EncodedArray.Byte gridArray = EncodedArray.Byte.BeginRead(s);
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_district1 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_district2 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_district3 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_district4 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_alpha1 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_alpha2 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_alpha3 = gridArray.Read();
            }
            for (int cell = 0; cell < districtGridSize; cell++)
            {
                districtGrid[cell].m_alpha4 = gridArray.Read();
            }
            gridArray.EndRead();
            // The park grid uses the same eight-plane layout from version 110001.
            if (s.version >= 110001)
            {
                EncodedArray.Byte parkGridArray = EncodedArray.Byte.BeginRead(s);
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_district1 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_district2 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_district3 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_district4 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_alpha1 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_alpha2 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_alpha3 = parkGridArray.Read();
                }
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_alpha4 = parkGridArray.Read();
                }
                parkGridArray.EndRead();
            }
            else
            {
                // Older streams have no park grid. Each cell gets indexes 0 to 3 with full alpha
                // only on the first, so every cell points fully at park slot 0.
                for (int cell = 0; cell < parkGridSize; cell++)
                {
                    parkGrid[cell].m_district1 = 0;
                    parkGrid[cell].m_district2 = 1;
                    parkGrid[cell].m_district3 = 2;
                    parkGrid[cell].m_district4 = 3;
                    parkGrid[cell].m_alpha1 = byte.MaxValue;
                    parkGrid[cell].m_alpha2 = 0;
                    parkGrid[cell].m_alpha3 = 0;
                    parkGrid[cell].m_alpha4 = 0;
                }
            }
            // Guide objects are read with ReadObject from version 156; older streams set these two
            // guides to null.
            if (s.version >= 156)
            {
                instance.m_districtsNotUsed = s.ReadObject<GenericGuide>();
                instance.m_policiesNotUsed = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_districtsNotUsed = null;
                instance.m_policiesNotUsed = null;
            }
            // Park area guides are present from version 110022, otherwise null.
            if (s.version >= 110022)
            {
                instance.m_parkAreasNotUsed = s.ReadObject<GenericGuide>();
                instance.m_parkAreaCreated = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_parkAreasNotUsed = null;
                instance.m_parkAreaCreated = null;
            }
            // Industry area guides are present from version 111008, otherwise null.
            if (s.version >= 111008)
            {
                instance.m_industryAreasNotUsed = s.ReadObject<GenericGuide>();
                instance.m_industryAreaCreated = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_industryAreasNotUsed = null;
                instance.m_industryAreaCreated = null;
            }
            // Campus guides are present from version 112016. Three of them changed type at later
            // versions: where the stream still holds a GenericGuide, it is read and discarded so
            // the stream stays aligned, and a new guide of the current type is created instead.
            if (s.version >= 112016)
            {
                instance.m_campusAreasNotUsed = s.ReadObject<GenericGuide>();
                instance.m_campusAreaCreated = s.ReadObject<GenericGuide>();
                instance.m_academicWorksTabOpened = s.ReadObject<GenericGuide>();
                // Midterm, museum and report-closed guides are read in that stream order even
                // though they share version checks, so the three blocks below cannot be merged or
                // reordered.
                if (s.version >= 112027)
                {
                    instance.m_academicYearMidterm = s.ReadObject<BuildingInstanceGuide>();
                }
                else
                {
                    instance.m_academicYearMidterm = new BuildingInstanceGuide();
                    s.ReadObject<GenericGuide>();
                }
                if (s.version >= 112028)
                {
                    instance.m_museumUnlocked = s.ReadObject<BuildingTypeGuide>();
                }
                else
                {
                    instance.m_museumUnlocked = new BuildingTypeGuide();
                    s.ReadObject<GenericGuide>();
                }
                if (s.version >= 112027)
                {
                    instance.m_academicYearReportClosed = s.ReadObject<BuildingInstanceGuide>();
                }
                else
                {
                    instance.m_academicYearReportClosed = new BuildingInstanceGuide();
                    s.ReadObject<GenericGuide>();
                }
                // The varsity tab and trophy guides close the campus group and are read for every
                // version from 112016.
                instance.m_varsityTabSelected = s.ReadObject<GenericGuide>();
                instance.m_vsTrophyEarned = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_campusAreasNotUsed = null;
                instance.m_campusAreaCreated = null;
                instance.m_academicWorksTabOpened = null;
                instance.m_academicYearMidterm = null;
                instance.m_museumUnlocked = null;
                instance.m_academicYearReportClosed = null;
                instance.m_varsityTabSelected = null;
                instance.m_vsTrophyEarned = null;
            }
            // Airport area guides are present from version 114009, otherwise null.
            if (s.version >= 114009)
            {
                instance.m_airportAreasNotUsed = s.ReadObject<GenericGuide>();
                instance.m_airportAreaCreated = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_airportAreasNotUsed = null;
                instance.m_airportAreaCreated = null;
            }
            // Pedestrian area guides are present from version 115024, otherwise null.
            if (s.version >= 115024)
            {
                instance.m_pedestrianAreasNotUsed = s.ReadObject<GenericGuide>();
                instance.m_pedestrianAreaCreated = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_pedestrianAreasNotUsed = null;
                instance.m_pedestrianAreaCreated = null;
            }
            // The stock exchange guide is present from version 116016, otherwise null.
            if (s.version >= 116016)
            {
                instance.m_stockExchangeNotUsed = s.ReadObject<GenericGuide>();
            }
            else
            {
                instance.m_stockExchangeNotUsed = null;
            }
            // Two 32-bit policy message frames follow from version 148 and start at 0 for older
            // streams.
            if (s.version >= 148)
            {
                instance.m_nextPolicyMessageFrame1 = s.ReadUInt32();
                instance.m_nextPolicyMessageFrame2 = s.ReadUInt32();
            }
            else
            {
                instance.m_nextPolicyMessageFrame1 = 0u;
                instance.m_nextPolicyMessageFrame2 = 0u;
            }
            // The policies-set counter is read from version 178 and otherwise starts at 0.
            if (s.version >= 178)
            {
                instance.m_districtPoliciesSet = s.ReadUInt32();
            }
            else
            {
                instance.m_districtPoliciesSet = 0u;
            }
            // Closes the profiler section opened at the start of the method with the same label.
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "DistrictManager");
        }
    }
}
