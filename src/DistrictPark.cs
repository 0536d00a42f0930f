/*
 * Holds the saved state and the per-step simulation of one special area, which acts as a park, an
 * industry area, a campus, an airport or a pedestrian zone depending on m_parkType. SimulationStep
 * dispatches on that type to a private step method. Each step copies the m_temp counters into
 * their m_final partners and zeroes them, charges policy and upkeep costs through EconomyManager,
 * and may call LevelUp. Buildings and vehicles fill the m_temp counters during the period through
 * the Add... methods. Several values are read from, or summed into, the entry at index 0 of
 * DistrictManager.m_parks, and most tuning numbers come from DistrictManager.m_properties.
 * GetAircraftStands, GetAirportEntrances and GetCampusBuildings all refill one shared m_buildings
 * list, so a list returned by one is changed by the next call to any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Threading;

/// <summary>
/// A value type whose instances live in DistrictManager.m_parks.m_buffer and are changed in place
/// there. Changes made to a plain copy of the struct are lost. Fields that hold arrays, lists,
/// queues and dictionaries still point at the same objects from every copy, so those are shared.
/// </summary>
public struct DistrictPark
{
    /// <summary>
    /// Bit flags, so several groups can be combined in one mask. None is the empty set and All sets
    /// every bit except the sign bit. GetParkGroup maps each ParkType to one of the single-bit
    /// groups.
    /// </summary>
    [Flags]
    public enum ParkGroup : int
    {
        None        = 0,
        ParkLife    = (1 << 0),
        Industry    = (1 << 1),
        Campus      = (1 << 2),
        Airport     = (1 << 3),
        PedestrianZone = (1 << 4),
        All         = Int32.MaxValue,
    }

	/// <summary>
	/// Stored as a byte. The numeric value also serves as a table index, for example in
	/// m_parkAreaUpkeepCost[(Int32)m_parkType] and in the m_parkLevelInfo index type * 6 + level,
	/// so the values line up with those tables.
	/// </summary>
	public enum ParkType : byte
	{
        //DO NOT CHANGE ORDER or values, it may corrupt old savegames
		None        = 0x00,
		Generic     = 0x01,
		AmusementPark   = 0x02,
        Zoo         = 0x03,
        NatureReserve   = 0x04,
        Industry    = 0x05,
        Farming     = 0x06,
        Forestry    = 0x07,
        Ore         = 0x08,
        Oil         = 0x09,
        GenericCampus   = 0x0A,
        TradeSchool = 0x0B,
        LiberalArts = 0x0C,
        University  = 0x0D,
        Airport     = 0x0E,
        PedestrianZone = 0x0F,
    }
    
    /// <summary>
    /// The value indexes the per-level tables (m_airportLevelInfo, m_campusLevelInfo,
    /// m_industryLevelInfo, m_parkAreaMaxMaintenanceLevel). It also forms the low part of the
    /// m_parkLevelInfo index type * 6 + level, which leaves six slots, None through Level5, per
    /// park type.
    /// </summary>
    public enum ParkLevel : byte
    {
		None        = 0x00,
		Level1      = 0x01,
		Level2      = 0x02,
		Level3      = 0x03,
		Level4      = 0x04,
		Level5      = 0x05,
	}

    /// <summary>
    /// Preferred is charged 625 once and then cleared in ParkSimulationStep. NightMode and
    /// SpecialMode drive the night-show cycle. TogaParty and Graduation mark campus events that
    /// last across many steps.
    /// </summary>
    [Flags]
    public enum Flags
    {
        None        = 0,
        Created     = (1 << 0),
        CustomName  = (1 << 2),
        Invalid     = (1 << 3),
        Preferred   = (1 << 8),
        NightMode   = (1 << 9),
        SpecialMode = (1 << 10),
        TogaParty   = (1 << 11),
        Graduation  = (1 << 12),
        All         = ~(0)
    }

    /// <summary>
    /// Bit flags, so one focus value can name several zone kinds at once; Neutral is the empty set.
    /// </summary>
    [Flags]
    public enum ZoneFocus
    {
        Neutral             = 0,
        Residential         = (1 << 0),
        Commercial          = (1 << 1),
        Office              = (1 << 2),
        Industrial          = (1 << 3),
        LessThanLimit       = (1 << 4)
    }

	/// <summary>
	/// Indexes the ledger's year slots. Current is the running year and each higher value is one
	/// more year back. Count is the number of slots, not a year.
	/// </summary>
	public enum AcademicYear : int {
		// do not change order, it could corrupt savegames
		Current = 0,
		Last = 1,
		TwoAgo = 2,
		ThreeAgo = 3,
		FourAgo = 4,
		FiveAgo = 5,
		SixAgo = 6,
		SevenAgo = 7,
		EightAgo = 8,
		NineAgo = 9,
		Count = 10
	}

    /// <summary>
    /// Selects which party slot StartTogaParty writes into the ledger together with the start time.
    /// </summary>
    public enum TogaParty : int {
        First = 0,
        Second = 1,
    }

    /// <summary>
    /// Bit flags for the sports a campus plays, combined in m_sports. SportsToSportsIndex and
    /// SportIndexToSports convert a single bit to and from the dense SportIndex.
    /// </summary>
    [Flags]
    public enum Sports : int
    {
        // do not change the values - because of savegame compatibility
        None = 0,
        Baseball = 1 << 0,
        Basketball = 1 << 1,
        Football = 1 << 2,
        Swimming = 1 << 3,
        TrackAndField = 1 << 4,
    }

    /// <summary>
    /// Dense zero-based index used as a dictionary key and as the loop counter 0..Count-1 over
    /// sports. None is -1 so it can never collide with a real index.
    /// </summary>
    public enum SportIndex : int
    {
        None = -1,
        Baseball = 0,
        Basketball,
        Football,
        Swimming,
        TrackAndField,
        Count
    }

    /// <summary>
    /// Zero-based team identity. ResetVarsity and SetVarsityIdentity cast m_varsityIdentityIndex to
    /// this type, and TeamToEventPolicy maps each value to its own advertisement event policy. The
    /// order matches VARSITY_IDENTITIES and the cases of VarsityIdentityToAgePhaseID.
    /// </summary>
    public enum Team : int
    {
        // do not change the values - because of savegame compatibility
        Team01 = 0,
        Team02 = 1,
        Team03 = 2,
        Team04 = 3,
        Team05 = 4,
        Team06 = 5,
        Team07 = 6
    }

    /// <summary>
    /// One row of kPedestrianZoneTransferReasons. It holds the material, whether incoming and
    /// outgoing offers for it are posted as active, which service point category handles it, which
    /// vehicle category carries it, and the average truck load used to turn a shortage or surplus
    /// into a number of requests.
    /// </summary>
    public struct PedestrianZoneTransferReason
    {
        public TransferManager.TransferReason m_material;
        public bool                           m_activeIn;
        public bool                           m_activeOut;
        public DeliveryCategories             m_deliveryCategory;
        public VehicleInfo.VehicleCategory    m_vehicleCategory;
        public Int32                          m_averageTruckCapacity;
    }

    /// <summary>
    /// Bit flags; a service point's m_deliveryCategories may hold both bits. All is the union of
    /// Cargo and Garbage and matches no single entry of kDeliveryCategories.
    /// </summary>
    public enum DeliveryCategories : int
    {
        None    = 0,
        Cargo   = (1 << 0),
        Garbage = (1 << 1),
        All     = (1 << 0) | (1 << 1),
    }

    public float          m_terrainHeight; // DO NOT REMOVE, savegame compatibility

    /// <summary>
    /// Decodes a Policies value: shifting right by five gives the policy type, and the low five
    /// bits give the bit position inside that type's flag set. For example, a value of 32 * t + 3
    /// selects type t and flag 1 &lt;&lt; 3. Policy types other than Park and Specialization are
    /// ignored by this method.
    /// </summary>
    public void SetPolicy(DistrictPolicies.Policies policy) {
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Park:
                DistrictPolicies.Park parkpolicy = (DistrictPolicies.Park)(1 << ((int)policy & 31));
                // Acts only when the flag is not already set, so setting a policy twice does not
                // refresh the hidden-policy lists twice.
                if ((m_parkPolicies & parkpolicy) == 0)
                {
                    m_parkPolicies |= parkpolicy;
                    // These three flags change which other policies DistrictManager hides, so it
                    // is asked to recompute its hidden park or campus policy lists right after the
                    // change.
                    if (parkpolicy == DistrictPolicies.Park.ParkAdvertisement)
                    {
                        DistrictManager.instance.RefreshHiddenParkPolicies();
                    }
                    if (parkpolicy == DistrictPolicies.Park.VarsitySportsAds)
                    {
                        DistrictManager.instance.RefreshHiddenCampusPolicies();
                    }
                    if (parkpolicy == DistrictPolicies.Park.SponsorshipDeal)
                    {
                        DistrictManager.instance.RefreshHiddenCampusPolicies();
                    }
                }
                break;

            case DistrictPolicies.Types.Specialization:
                // Specialization policies are stored only for pedestrian zones; for any other area
                // type the call leaves the policies unchanged.
                if (IsPedestrianZone)
                {
                    DistrictPolicies.Specialization specialization = (DistrictPolicies.Specialization)(1 << ((int)policy & 31));
                    //mutually exclusive policies
                    if ((specialization & (DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore)) != 0)
                    {
                        // Setting any member of a group first clears the whole group, so at most
                        // one policy per group remains afterwards. For example, with Farming set,
                        // setting Oil clears Farming and then sets Oil. The three checks that
                        // follow do the same for the commercial, residential and office groups.
                        m_specializationPolicies &= (DistrictPolicies.Specialization)(~(DistrictPolicies.Specialization.Forest | DistrictPolicies.Specialization.Farming | DistrictPolicies.Specialization.Oil | DistrictPolicies.Specialization.Ore));
                    }
                    if ((specialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != 0)
                    {
                        m_specializationPolicies &= (DistrictPolicies.Specialization)(~(DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.CommercialWallToWall));
                    }
                    if ((specialization & (DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall)) != 0)
                    {
                        m_specializationPolicies &= (DistrictPolicies.Specialization)(~(DistrictPolicies.Specialization.Selfsufficient | DistrictPolicies.Specialization.ResidentialWallToWall));
                    }
                    if ((specialization & (DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.OfficeWallToWall | DistrictPolicies.Specialization.Financial)) != 0)
                    {
                        m_specializationPolicies &= (DistrictPolicies.Specialization)(~(DistrictPolicies.Specialization.Hightech | DistrictPolicies.Specialization.Financial | DistrictPolicies.Specialization.OfficeWallToWall));
                    }

                    //FORCE setting the policy, textures rely on it
                    m_specializationPolicies |= specialization;
                }
                break;
        }
    }
    /// <summary>
    /// Mirror of SetPolicy with the same decoding. Removing a park flag triggers the same
    /// hidden-policy refresh. Removing a specialization clears only its own bit and leaves the rest
    /// of its group untouched.
    /// </summary>
    public void UnsetPolicy(DistrictPolicies.Policies policy)
    {
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Park:
                DistrictPolicies.Park parkpolicy = (DistrictPolicies.Park)(1 << ((int)policy & 31));
                // Acts only when the flag is currently set, so unsetting twice refreshes only
                // once.
                if ((m_parkPolicies & parkpolicy) != 0)
                {
                    m_parkPolicies &= ~(parkpolicy);
                    if (parkpolicy == DistrictPolicies.Park.ParkAdvertisement)
                    {
                        DistrictManager.instance.RefreshHiddenParkPolicies();
                    }
                    if (parkpolicy == DistrictPolicies.Park.VarsitySportsAds)
                    {
                        DistrictManager.instance.RefreshHiddenCampusPolicies();
                    }
                    if (parkpolicy == DistrictPolicies.Park.SponsorshipDeal)
                    {
                        DistrictManager.instance.RefreshHiddenCampusPolicies();
                    }
                }
                break;

            case DistrictPolicies.Types.Specialization:
                if (IsPedestrianZone)
                {
                    DistrictPolicies.Specialization specialization = (DistrictPolicies.Specialization)(1 << ((int)policy & 31));
                    m_specializationPolicies &= (DistrictPolicies.Specialization)(~(DistrictPolicies.Specialization)(specialization));
                }
                break;
        }
    }

    /// <summary>
    /// True only after RefreshAirportConstructionRequirements has found a terminal, an aircraft
    /// stand and a runway inside the area. The three booleans are set nowhere else in this struct,
    /// so the value is as fresh as the last refresh.
    /// </summary>
    public Boolean isConstructionCompleted {
        get {
            return (m_hasTerminal == true) && (m_hasAircraftStand == true) && (m_hasRunway == true);
        }
    }

    /// <summary>
    /// Lifetime passengers in both directions. It is compared with 10000 for an achievement in both
    /// Add...Passengers methods, and with the per-level passenger requirement in
    /// AirportSimulationStep.
    /// </summary>
    public UInt64 totalPassengerCount {
        get {
            return m_totalIncomingPassengerCount + m_totalOutgoingPassengerCount;
        }
    }

    /// <summary>
    /// Bounds and default for the shared airport ticket price. GetAirportTicketPrice divides the
    /// stored price by AIRPORT_TICKETPRICE_NERFVALUE, and
    /// CalculateTicketPriceAttractivenessModifier divides that result's offset from 1666 by the
    /// attractiveness value.
    /// </summary>
    public const Int32 AIRPORT_TICKETPRICE_MINVALUE   = 800;
    public const Int32 AIRPORT_TICKETPRICE_MAXVALUE   = 20000;
    public const Int32 AIRPORT_TICKETPRICE_DEFAULTVALUE = 5000;
    public const Int32 AIRPORT_TICKETPRICE_NERFVALUE    = 3;
    public const Int32 AIRPORT_TICKETPRICE_ATTRACTIVENESS_NERFVALUE = 8;
    public const float AIRPORT_PASSENGERS_PER_ATTRACTIVENESS = 0.1f;

    /// <summary>
    /// Share of last period's passengers that arrived rather than departed. Both directions add
    /// into m_tempTouristCount, so the denominator holds all passengers. Returns 0.5 when nothing
    /// was counted, which shows an even split and avoids a division by zero. Example: 300 arrivals
    /// out of 1200 passengers give 0.25.
    /// </summary>
    public float incomingPassengerRatio {
        get {
            if (m_finalTouristCount == 0u)
                return .5f;

            return (float)m_finalIncomingPassengers / (float)m_finalTouristCount;
        }
    }

    /// <summary>
    /// Passengers over seats offered in the last period, or 0 when no seats were recorded. Both
    /// values come from the Add...Passengers calls. Example: 900 passengers on 1200 seats give
    /// 0.75.
    /// </summary>
    public float airplaneFullness {
        get {
            if (m_finalWeeklyPassengerCapacity == 0u)
                return 0f;

            return (float)m_finalTouristCount / (float)m_finalWeeklyPassengerCapacity;
        }
    }

    public UInt32 m_totalIncomingPassengerCount;             // incoming can be for Tourists and Two-Way and Incoming Fake assets
    public UInt32 m_totalOutgoingPassengerCount;
    /// <summary>
    /// The temp fields here build up during a period. AirportSimulationStep copies each into its
    /// final partner and zeroes it on frames whose position in the 4096-frame cycle is 3840 or
    /// later.
    /// </summary>
    public UInt32 m_tempWeeklyPassengerCapacity;
    public UInt32 m_finalWeeklyPassengerCapacity;
    public UInt32 m_tempIncomingPassengers;
    public UInt32 m_finalIncomingPassengers;

    public static String m_airlineName;                        // cache variable, not released like on the instance
    public static Boolean m_hasAutoOpenedAirportPanel = false; // not saved variable

    /// <summary>
    /// Set only by RefreshAirportConstructionRequirements and read through isConstructionCompleted.
    /// </summary>
    public Boolean m_hasTerminal;
    public Boolean m_hasAircraftStand;
    public Boolean m_hasRunway;

    public Boolean IsAirport {
        get {
            return (this.m_parkType == ParkType.Airport);
        }
    }

    public static Boolean IsAirportType(ParkType type) {
        return (type == ParkType.Airport);
    }

    // caches airport stands, and returns local cache reference
    public FastList<UInt16> GetAircraftStands(Byte airport) {
        // Reuses the m_buildings list instead of allocating one on every call. GetAirportEntrances
        // and GetCampusBuildings refill the same list, so a caller must finish with this result
        // before calling any of them again.
        if (this.m_buildings == null) {
            this.m_buildings = new FastList<UInt16>();
        } else {
            this.m_buildings.Clear();
        }

        BuildingManager bm = BuildingManager.instance;
        // Scans every public transport building. A building is kept when its AI is an
        // AirportGateAI and that AI's GetArea returns this airport's id.
        FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PublicTransport);
        for (Int32 i = 0; i < buildings.m_size; i++) {
            AirportGateAI airportGateAI = bm.m_buildings.m_buffer[(Int32)buildings[i]].Info.m_buildingAI as AirportGateAI;
            if (airportGateAI != null && airportGateAI.GetArea( buildings[i], ref bm.m_buildings.m_buffer[(Int32)buildings[i]] ) == airport) 
                this.m_buildings.Add( buildings[i] );
        }
        return this.m_buildings;
    }
    
    // caches Airport Terminals, and returns local cache reference
    public FastList<UInt16> GetAirportEntrances(Byte airport) {
        // Shares the m_buildings list with GetAircraftStands and GetCampusBuildings, and clears it
        // on entry.
        if (this.m_buildings == null) {
            this.m_buildings = new FastList<UInt16>();
        } else {
            this.m_buildings.Clear();
        }

        BuildingManager bm = BuildingManager.instance;
        FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PublicTransport);
        for (Int32 i = 0; i < buildings.m_size; i++) {
            AirportEntranceAI entranceAI = bm.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as AirportEntranceAI;
            // Buildings flagged Deleted are skipped even while they still appear in the service
            // list. The result therefore holds only live entrances that GetArea places in this
            // airport.
            if (entranceAI != null && (bm.m_buildings.m_buffer[buildings[i]].m_flags & Building.Flags.Deleted) == Building.Flags.None && 
                entranceAI.GetArea(buildings[i], ref bm.m_buildings.m_buffer[buildings[i]]) == airport) {
                this.m_buildings.Add(buildings[i]);
            }
        }
        return m_buildings;
    }

    /// <summary>
    /// Returns 0 instead of indexing an empty list. Otherwise it picks uniformly with the
    /// simulation randomizer, which advances that shared random state. Because it goes through
    /// GetAirportEntrances, it also overwrites the shared m_buildings list.
    /// </summary>
    public UInt16 GetRandomAirportEntrance(Byte airport) {
        FastList<UInt16> entrances = this.GetAirportEntrances(airport);
        return entrances.m_size == 0 ? (UInt16) 0u : entrances[SimulationManager.instance.m_randomizer.Int32((UInt32)entrances.m_size)];
    }

    /// <summary>
    /// Recomputes the three construction booleans from scratch on every call, so removing the last
    /// terminal, stand or runway clears its flag again. The previous completion state is captured
    /// first, so the achievement is requested only on a change from incomplete to complete.
    /// </summary>
    public void RefreshAirportConstructionRequirements(Byte airport) {
        Boolean wasComplete = this.isConstructionCompleted;
        this.m_hasTerminal = false;
        this.m_hasAircraftStand = false;
        this.m_hasRunway = false;
        BuildingManager bm = BuildingManager.instance;
        FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PublicTransport);
        for (Int32 i = 0; i < buildings.m_size; i++) {
            // Once a requirement has been found it is not checked again for later buildings. After
            // that, each further building only costs the casts for the requirements still missing.
            if (!this.m_hasTerminal) {
                AirportEntranceAI entranceAI = bm.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as AirportEntranceAI;
                if (entranceAI != null) {
                    if (BuildingIsInPark(buildings[i], airport)) {
                        this.m_hasTerminal = true; // do not invert the if, to save one call on the saved property array
                    }
                }
            }

            if (!this.m_hasAircraftStand) {
                AirportGateAI planeGateAI = bm.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as AirportGateAI;
                // A cargo gate counts whatever its sub-service, while a passenger gate counts only
                // with the plane sub-service. The cargo cast is tested first, so an AI that passes
                // both casts is judged by the cargo rule.
                AirportCargoGateAI cargoPlaneGateAI = bm.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as AirportCargoGateAI;
                if (cargoPlaneGateAI != null) {
                    if (BuildingIsInPark(buildings[i], airport)) {
                        this.m_hasAircraftStand = true; // do not invert the if, to save one call on the saved property array
                    }
                } else if (planeGateAI != null) {
                    if (planeGateAI.m_info.GetSubService() == ItemClass.SubService.PublicTransportPlane &&
                        BuildingIsInPark(buildings[i], airport)) {
                        this.m_hasAircraftStand = true; // do not invert the if, to save one call on the saved property array
                    }
                }
            }
        }

        NetManager nm = NetManager.instance;
        // Runways are network segments, not buildings. A segment counts only when its net AI is
        // AirportAreaRunwayAI with an owner building, and it is placed in an area by sampling the
        // park at the segment's middle position.
        FastList<UInt16> segments = nm.GetServiceSegments(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane);
        for (Int32 i = 0; i < segments.m_size; i++) {
            if (!this.m_hasRunway) {
                AirportAreaRunwayAI areaRunwayAI = nm.m_segments.m_buffer[(Int32) segments[i]].Info.m_netAI as AirportAreaRunwayAI;
                if (areaRunwayAI != null && areaRunwayAI.m_ownerBuilding != null) {
                    Byte park = DistrictManager.instance.SamplePark(nm.m_segments.m_buffer[segments[i]].m_middlePosition);
                    if (park == airport) {
                        this.m_hasRunway = true; // do not invert the if, to save one call on the saved property array
                    }
                }
            }
        }

        // The unlock is queued on ThreadHelper.dispatcher rather than called directly from inside
        // the simulation step.
        if (wasComplete == false && this.isConstructionCompleted == true) {
            ThreadHelper.dispatcher.Dispatch(
                delegate ()
                {
                    SteamHelper.UnlockAchievement("AirportArchitect");
                }
            );
        }
    }

    // to compare directly with AircraftWaitingPatience
    public Int32 CountActiveFlights(Byte airport) {
        // Adds up active flights over plane-class passenger gates and plane-class cargo gates
        // whose positions sample to this airport. Both kinds are counted through the same static
        // AirportGateAI.GetActiveFlightsCount.
        Int32 flightCount = 0;
        BuildingManager bm = BuildingManager.instance;

        FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PublicTransport);
        for (Int32 i = 0; i < buildings.m_size; i++) {
            UInt16 buildingId = (UInt16)buildings[i];

            // normal aircraft gates
            AirportGateAI airportGateAI = bm.m_buildings.m_buffer[buildingId].Info.m_buildingAI as AirportGateAI;
            if (airportGateAI != null && 
                airportGateAI.m_transportInfo.m_class.m_subService == ItemClass.SubService.PublicTransportPlane && 
                BuildingIsInPark(buildingId, airport)) {

                flightCount += AirportGateAI.GetActiveFlightsCount(buildingId, ref bm.m_buildings.m_buffer[buildingId]);
            }

            // cargo aircraft gates
            AirportCargoGateAI airportCargoAI = bm.m_buildings.m_buffer[buildingId].Info.m_buildingAI as AirportCargoGateAI;
            if (airportCargoAI != null &&
                airportCargoAI.m_transportInfo.m_class.m_subService == ItemClass.SubService.PublicTransportPlane &&
                BuildingIsInPark(buildingId, airport)) {

                flightCount += AirportGateAI.GetActiveFlightsCount(buildingId, ref bm.m_buildings.m_buffer[buildingId]);
            }
        }
        return flightCount;
    }

    /// <summary>
    /// Starts from this period's raw attractiveness. With displayOnly it uses instead the copy
    /// saved just before the last reset, so a display shows the last full period rather than a
    /// half-filled one. The ticket-price penalty applies only while an airline headquarters is
    /// active and is capped at the raw value; HotelDiscounts then adds 200. Example: raw 500,
    /// stored price 2400 gives a penalty of (800 - 1666) / 8 = -108, so the result is 500 + 108 =
    /// 608, and 808 with HotelDiscounts.
    /// </summary>
    public UInt16 CalculateFinalAttractiveness(Boolean displayOnly = false)
    {
        Int32 attractivenessAccu = displayOnly ? m_cachedTempAttractivenessAccumulation : m_tempAttractivenessAccumulation;

        Int32 nerf = AirlineHeadquartersAI.isActive ? this.CalculateTicketPriceAttractivenessModifier() : 0;
        nerf = Math.Min(attractivenessAccu, nerf);
        Int32 bonus = 0;
        if ((m_parkPolicies & DistrictPolicies.Park.HotelDiscounts) != DistrictPolicies.Park.None)
        {
            bonus = 200;
        }

        return (UInt16)(attractivenessAccu - nerf + bonus);
    }

    /// <summary>
    /// Uses the price shared by all airports, read from the entry at index 0, not this area's own
    /// m_ticketPrice. Example: a stored 5000 gives 5000 / 3 = 1666 and a modifier of 0. A stored
    /// 20000 gives 6666 and (6666 - 1666) / 8 = 625.
    /// </summary>
    public Int32 CalculateTicketPriceAttractivenessModifier() {
        return (GetAirportTicketPrice() - 1666) / AIRPORT_TICKETPRICE_ATTRACTIVENESS_NERFVALUE;
    }

    /// <summary>
    /// Runs on every step for airports. It closes the gate count and attractiveness for the period,
    /// checks for a level-up, and charges or credits the three airport policies. On the late frames
    /// of each 4096-frame cycle it also rolls over ticket income, passengers and seat capacity.
    /// </summary>
    private void AirportSimulationStep(Byte parkID) {
        SimulationManager sim = SimulationManager.instance;
        DistrictManager district = DistrictManager.instance;

        m_finalGateCount = m_tempGateCount;
        // Must run before the temp accumulator is zeroed, because CalculateFinalAttractiveness
        // reads m_tempAttractivenessAccumulation.
        m_finalAttractivenessAccumulation = this.CalculateFinalAttractiveness();
        // Keeps the raw value so that CalculateFinalAttractiveness(true) can still report the last
        // full period after the reset below.
        this.m_cachedTempAttractivenessAccumulation = this.m_tempAttractivenessAccumulation;
        m_tempAttractivenessAccumulation = 0;
        m_tempGateCount = 0;

        // Airports level up only to Level3 and only once they have a main gate. The thresholds
        // come from the table entry of the current level, so an airport at Level1 is measured
        // against entry 1 and on success moves to Level2.
        if (m_mainGate != 0 && m_parkLevel < ParkLevel.Level3 && district.m_properties != null) {
            UInt32 passengerRequirement = district.m_properties.m_parkProperties.m_airportLevelInfo[(Int32)m_parkLevel].m_passengerCountRequirement;
            UInt32 attractivenessRequirement = district.m_properties.m_parkProperties.m_airportLevelInfo[(Int32)m_parkLevel].m_attractivenessRequirement;

            // Both the lifetime passenger total and the final attractiveness just computed must
            // reach their thresholds.
            if (this.totalPassengerCount >= passengerRequirement && m_finalAttractivenessAccumulation >= attractivenessRequirement) {
                LevelUp(parkID);
            }
        }

        //policies
        //NOTE: Do we want a policy cost for ALL districts, even without Airport Service? From the policies UI is useless without it (though the policies make sense as they are implemented in the Simulation Step)
        //ticket discounts
        if ((m_parkPolicies & DistrictPolicies.Park.HotelDiscounts) != DistrictPolicies.Park.None)
        {
            // Setting the bit in m_parkPoliciesEffect records that the policy acted during this
            // step. CheckPolicies reads these bits to post messages and then clears them.
            m_parkPoliciesEffect |= DistrictPolicies.Park.HotelDiscounts;
            // The cost scales with last period's passengers. Example: 400 passengers cost 400 *
            // 12500 / 100 = 50000.
            Int32 cost = m_finalTouristCount * 12500;
            cost /= 100;
            EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, cost, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane, ItemClass.Level.None);
        }

        //upkeep
        if ((m_parkPolicies & DistrictPolicies.Park.GreatMaintenance) != DistrictPolicies.Park.None)
        {
            m_parkPoliciesEffect |= DistrictPolicies.Park.GreatMaintenance;

            // The cost is 3125 per 10000 cells, truncated. Example: 1000 cells cost 3125000 /
            // 10000 = 312.
            Int32 cost = Mathf.RoundToInt(this.sizeInCells) * 3125;
            cost /= 10000;

            EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, cost, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane, ItemClass.Level.None);

            // The area's resource cell indexes are built once for a 250 radius and cached.
            // SetDirty clears the cache so that a reshaped area rebuilds them.
            if (m_resourceIndexes == null) {
                m_resourceIndexes = ImmaterialResourceManager.instance.GetParkAreaResourceIndexes(parkID, 250f);
            }
            ImmaterialResourceManager.instance.AddParkResource(m_resourceIndexes, ImmaterialResourceManager.Resource.Entertainment, 3000, parkID, 250f);

        }
        //car rentals
        if ((m_parkPolicies & DistrictPolicies.Park.CarRentals) != DistrictPolicies.Park.None)
        {
            m_parkPoliciesEffect |= DistrictPolicies.Park.CarRentals;

            // Car rentals bring money in rather than cost it. Example: 400 passengers give 400 *
            // 1250 / 100 = 5000.
            Int32 incomeBonus = m_finalTouristCount * 1250;
            incomeBonus /= 100;
            EconomyManager.instance.FetchResource(EconomyManager.Resource.PublicIncome, incomeBonus, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane, ItemClass.Level.None);
        }

        //update statics
        if ((sim.m_currentFrameIndex & 4095) >= 3840) {
            m_finalTicketIncome = m_tempTicketIncome;
            m_tempTicketIncome = 0;
            m_finalTouristCount = m_tempTouristCount;
            m_tempTouristCount = 0;
            m_finalIncomingPassengers = m_tempIncomingPassengers;
            m_tempIncomingPassengers = 0;
            this.m_finalWeeklyPassengerCapacity = this.m_tempWeeklyPassengerCapacity;
            this.m_tempWeeklyPassengerCapacity = 0;
        }
    }

    /// <summary>
    /// All airports share one price, kept in the entry at index 0. The division turns the stored
    /// value into the per-passenger amount used for income; a stored 5000 gives 1666.
    /// </summary>
    public Int32 GetAirportTicketPrice() {
        // there is no data needed in the district manager, see IDistrictPolicy, but it requires a little voudoo
        return DistrictManager.instance.m_parks.m_buffer[0].m_ticketPrice / AIRPORT_TICKETPRICE_NERFVALUE; // default divider
    }

    /// <summary>
    /// Called for each arriving batch. It raises the period's passenger count, arrival count and
    /// seat count, the lifetime arrival total, and ticket income while a headquarters exists.
    /// m_tempTouristCount is a UInt16, so the count is cast down before it is added.
    /// </summary>
    public void AddIncomingPassengers(UInt32 passengerCount, Int32 passengerCapacity) {
        this.m_tempTouristCount += (UInt16) passengerCount;
        this.m_tempIncomingPassengers += passengerCount;
        this.m_tempWeeklyPassengerCapacity += (UInt32) passengerCapacity;

        // SafeAdd stops at UInt32.MaxValue instead of wrapping the lifetime total back toward
        // zero.
        this.m_totalIncomingPassengerCount = SafeAdd(this.m_totalIncomingPassengerCount, passengerCount);

        // The check runs again on every call once the lifetime total has reached 10000, so the
        // unlock is requested repeatedly from then on.
        if (this.totalPassengerCount >= 10000ul) {
            ThreadHelper.dispatcher.Dispatch(
                delegate ()
                {
                    SteamHelper.UnlockAchievement("Airlifter");
                }
                );
        }

        if(AirlineHeadquartersAI.isActive == true) {
            //currently the rules on per head or per head/weekly cost is only in effect when a headquarters exists
            Int32 actualTicketIncome = (Int32)passengerCount * this.GetAirportTicketPrice();
            EconomyManager.instance.AddResource(EconomyManager.Resource.PublicIncome, actualTicketIncome, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane, ItemClass.Level.Level1);
            m_tempTicketIncome += (UInt32)actualTicketIncome;
        }
    }

    /// <summary>
    /// Same bookkeeping as AddIncomingPassengers, except that m_tempIncomingPassengers is left
    /// alone. Only arrivals therefore raise the numerator of incomingPassengerRatio, while both
    /// directions raise its denominator.
    /// </summary>
    public void AddOutgoingPassengers(UInt32 passengerCount, Int32 passengerCapacity) {
        this.m_tempTouristCount += (UInt16)passengerCount;
        this.m_tempWeeklyPassengerCapacity += (UInt32)passengerCapacity;

        this.m_totalOutgoingPassengerCount = SafeAdd(this.m_totalOutgoingPassengerCount, passengerCount);

        if (this.totalPassengerCount >= 10000ul) {
            ThreadHelper.dispatcher.Dispatch(
                delegate ()
                {
                    SteamHelper.UnlockAchievement("Airlifter");
                }
                );
        }

        if (AirlineHeadquartersAI.isActive == true) {
            //currently the rules on per head or per head/weekly cost is only in effect when a headquarters exists
            Int32 actualTicketIncome = (Int32)passengerCount * this.GetAirportTicketPrice();
            EconomyManager.instance.AddResource(EconomyManager.Resource.PublicIncome, actualTicketIncome, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane, ItemClass.Level.Level1);
            this.m_tempTicketIncome += (UInt32) actualTicketIncome;
        }
    }

    // without overflow error, since it would crash the savegame part
    private static UInt32 SafeAdd(UInt32 var, UInt32 addValue) {
        // Clamps the addend to the headroom left below UInt32.MaxValue. Example: var 4294967290
        // plus addValue 100 has headroom 5, so the result is exactly UInt32.MaxValue.
        UInt32 safeAddValue = Math.Min(addValue, UInt32.MaxValue - var);
        var += safeAddValue;
        return var;
    }

    /// <summary>
    /// One sixth of a year. The five away games fall due once year progress passes 1/6, 2/6, 3/6,
    /// 4/6 and 5/6.
    /// </summary>
    private const float AWAY_GAMES_FREQUENCY = 0.16666667f;

    /// <summary>
    /// Recomputed from the campus buildings on every CampusSimulationStep, not built up across
    /// steps.
    /// </summary>
    public UInt32 m_studentCount;
    public UInt32 m_studentCapacity;
    /// <summary>
    /// Running total kept by ActivateCampusBuilding and DeactivateCampusBuilding, floored at 0 by
    /// ModifyBuildingCampusAttractiveness.
    /// </summary>
    public UInt32 m_campusBuildingAttractiveness;
    public AcademicWorksData m_academicWorksData;
    public DistrictYearReportData m_currentYearReportData;
    public DistrictYearReportData m_lastYearReportData;
    public DistrictYearReportData m_secondLastYearReportData;
    public DistrictYearReportLedger m_ledger;
    public Boolean m_isMainCampus;
    /// <summary>
    /// A non-zero value names an AcademicWorkGenericType. OnAcademicYearEnded turns it into one
    /// academic work, records it in the ledger and sets it back to 0.
    /// </summary>
    public Byte m_grantType;
    /// <summary>
    /// Clamped to the configured minimum and maximum on each step. Its position inside that range
    /// drives both wages and the academic work chance.
    /// </summary>
    public Byte m_academicStaffCount;
    /// <summary>
    /// The fraction of a full-staff year built up so far, kept within 0..1 and reset to 0 when the
    /// year ends.
    /// </summary>
    public float m_academicStaffAccumulation;
    /// <summary>
    /// Year progress seen on the previous step. It is used to compute the progress gained since
    /// then and the part of the year still left.
    /// </summary>
    public float m_previousYearProgress;
    public Int32 m_campusBuildingCount;

    public Boolean IsCampus
    {
        get
        {
            return IsCampusType(m_parkType);
        }
    }

    // pre-condition to deal with the temp level feature of Buildings
    public static Boolean IsCampusType(ParkType type)
    {
        // GenericCampus counts as a campus here, although CampusSimulationStep skips the student,
        // money and year handling for it.
        return (type == ParkType.GenericCampus || type == ParkType.TradeSchool || type == ParkType.LiberalArts || type == ParkType.University);
    }

    /// <summary>
    /// Refills the shared m_buildings list with PlayerEducation buildings whose CampusBuildingAI
    /// reports this campus id through GetArea. Like the airport lookups, the result is overwritten
    /// by the next lookup call.
    /// </summary>
    public FastList<UInt16> GetCampusBuildings(Byte campus)
    {
        if (this.m_buildings == null)
        {
            this.m_buildings = new FastList<UInt16>();
        }
        else
        {
            this.m_buildings.Clear();
        }

        FastList<UInt16> buildings = BuildingManager.instance.GetServiceBuildings(ItemClass.Service.PlayerEducation);
        for (Int32 i = 0; i < buildings.m_size; i++)
        {
            CampusBuildingAI campusBuildingAI = BuildingManager.instance.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as CampusBuildingAI;
            if (campusBuildingAI != null && campusBuildingAI.GetArea(buildings[i], ref BuildingManager.instance.m_buildings.m_buffer[buildings[i]]) == campus)
                this.m_buildings.Add(buildings[i]);
        }
        return m_buildings;
    }

    /// <summary>
    /// Seeding a new Randomizer with the given value makes the pick repeatable for the same seed
    /// and the same building set, and leaves the simulation randomizer untouched. The call also
    /// refills the shared m_buildings list.
    /// </summary>
    public UInt16 GetRandomCampusBuilding(Byte campus, UInt16 seed)
    {
        FastList<UInt16> entrances = this.GetCampusBuildings(campus);
        Randomizer rand = new Randomizer(seed);
        Int32 index = rand.Int32((UInt32)entrances.m_size);
        return entrances[index];
    }

    /// <summary>
    /// GenericCampus and every non-campus type map to None. The result is the sub-service under
    /// which campus expenses are booked.
    /// </summary>
    public ItemClass.SubService CampusTypeToSubservice() {
        switch (m_parkType) {
            case ParkType.TradeSchool:
                return ItemClass.SubService.PlayerEducationTradeSchool;

            case ParkType.LiberalArts:
                return ItemClass.SubService.PlayerEducationLiberalArts;

            case ParkType.University:
                return ItemClass.SubService.PlayerEducationUniversity;
        }

        return ItemClass.SubService.None;
    }

    /// <summary>
    /// The sum of varsity and building attractiveness. Each part has already had the
    /// UniversalEducation boost applied, and the varsity part is also capped.
    /// </summary>
    public Int32 GetCampusAttractiveness() {
        Int32 varsityAttractiveness = this.GetVarsityAttractiveness();
        Int32 campusAttractiveness = this.GetBuildingsAttractiveness();

        return varsityAttractiveness + campusAttractiveness;
    }

    public Int32 GetBuildingsAttractiveness() {
        // The unsigned field is converted to Int32 and floored at 0 before the policy boost is
        // applied.
        Int32 campusAttractiveness = Mathf.Max((Int32)m_campusBuildingAttractiveness, 0);

        if ((this.m_parkPolicies & DistrictPolicies.Park.UniversalEducation) != DistrictPolicies.Park.None)
        {
            // An integer 20% increase rounded up. Example: 101 gives (12120 + 99) / 100 = 122,
            // where the exact value would be 121.2.
            campusAttractiveness = (campusAttractiveness * 120 + 99) / 100; // 1.2f; +20%
        }

        return campusAttractiveness;
    }

    public Int32 GetVarsityAttractiveness() {
        // Adds the static part, which comes from cheerleading changes and is kept non-negative, to
        // the dynamic part, which comes from trophies and is reset each year, and floors the sum
        // at 0. The UniversalEducation boost is applied next and the configured cap last, so the
        // boost cannot lift the value past the cap.
        Int32 varsityAttractiveness = Mathf.Max(m_staticVarsityAttractivenessModifier + m_dynamicVarsityAttractivenessModifier, 0);

        if ((this.m_parkPolicies & DistrictPolicies.Park.UniversalEducation) != DistrictPolicies.Park.None) {
            varsityAttractiveness = (varsityAttractiveness * 120 + 99) / 100; // 1.2f; +20%
        }

        // just so we know, this should not happen, shouldn't it?
        var maxVarsityValue = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_maxVarsityAttractivenessBonus;
        varsityAttractiveness = Mathf.Min(varsityAttractiveness, maxVarsityValue);

        return varsityAttractiveness;
    }

    public void ModifyStaticAttractiveness(Int32 attractiveness) {
        // Floors the running total at 0. A later positive change then starts from 0 rather than
        // from the unfloored value. Example: 10 - 25 stores 0, and +5 afterwards gives 5, not -10.
        m_staticVarsityAttractivenessModifier = Mathf.Max(m_staticVarsityAttractivenessModifier + attractiveness, 0);
    }

    public void ModifyDynamicAttractiveness(Int32 attractiveness) {
        // Unlike the static part, this value is not floored here. GetVarsityAttractiveness floors
        // the sum of both parts instead.
        m_dynamicVarsityAttractivenessModifier += attractiveness;
    }

    /// <summary>
    /// Runs on every step for campus areas. It closes the gate and capacity periods and recounts
    /// students. For non-generic campuses it then books tuition and every cost while tracking their
    /// net in parkLedgerBalance. It also advances the year state (staff accumulation, away games,
    /// graduation flag), adds exchange-student attractiveness, ends an expired toga party, shows
    /// the year report and checks an achievement.
    /// </summary>
    private void CampusSimulationStep(Byte parkID)
    {
        SimulationManager sim = SimulationManager.instance;
        DistrictManager district = DistrictManager.instance;

        m_finalGateCount = m_tempGateCount;
        m_finalVisitorCapacity = m_tempVisitorCapacity;
        m_finalMainCapacity = m_tempMainCapacity;
        m_tempEntertainmentAccumulation = 0; // needed to reset, since we do not use it
        m_tempAttractivenessAccumulation = 0; // needed to reset, since we do not use it
        m_tempGateCount = 0;
        m_tempVisitorCapacity = 0;
        m_tempMainCapacity = 0;

        // Recalculate student count from buildings
        m_studentCount = 0;
        m_studentCapacity = 0;
        // Area 0 and GenericCampus get only the counter rollover and the student reset above, so
        // their student count stays 0.
        if (parkID != 0 && m_parkType != ParkType.GenericCampus)
        {
            BuildingManager bm = BuildingManager.instance;
            FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PlayerEducation);
            for (Int32 i = 0; i < buildings.m_size; i++)
            {
                UInt16 buildingID = buildings.m_buffer[i];
                // Membership is decided by the park at the building's position, not by GetArea as
                // in GetCampusBuildings.
                Byte park = district.GetPark(bm.m_buildings.m_buffer[buildingID].m_position);
                if (park == parkID)
                {
                    Int32 s = 0;
                    Int32 st = 0;
                    Int32 t = 0;

                    CampusBuildingAI campusBuildingAI = BuildingManager.instance.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as CampusBuildingAI;
                    UniqueFacultyAI uniqueFacultyAI = BuildingManager.instance.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as UniqueFacultyAI;

                    // If both casts succeed, the faculty values overwrite the campus values. The
                    // counters start at 0, so a building of neither kind adds nothing.
                    if (campusBuildingAI != null)
                    {
                        campusBuildingAI.GetStudentCount(buildings[i], ref BuildingManager.instance.m_buildings.m_buffer[buildings[i]], out s, out st, out t);
                    }
                    if (uniqueFacultyAI != null)
                    {
                        uniqueFacultyAI.GetStudentCount(buildings[i], ref BuildingManager.instance.m_buildings.m_buffer[buildings[i]], out s, out st, out t);
                    }

                    this.m_studentCount += (UInt32)s;
                    this.m_studentCapacity += (UInt32)st;
                }
            }

            Int32 parkLedgerBalance = 0;
            //tuition
            if ((BuildingManager.instance.m_buildings.m_buffer[this.m_mainGate].m_productionRate != 0) && ((BuildingManager.instance.m_buildings.m_buffer[m_mainGate].m_flags & Building.Flags.Collapsed) == Building.Flags.None) && ((this.m_parkPolicies & DistrictPolicies.Park.UniversalEducation) == DistrictPolicies.Park.None))
            {
                // Tuition is earned only while the main gate has a non-zero production rate, is
                // not collapsed, and UniversalEducation is off. m_finalTicketIncome keeps the
                // per-period figure, and the amount booked is that figure divided by 16 and
                // multiplied by 100. Example: 2000 students at 50 each give 100000, which books
                // 100000 / 16 * 100 = 625000.
                this.m_finalTicketIncome = (UInt32)this.m_studentCount * district.m_properties.m_parkProperties.m_campusLevelInfo[(Int32)m_parkLevel].m_tuitionMoneyPerStudent;
                Int32 aggregateTuition = ((Int32)this.m_finalTicketIncome / 16) * 100;
                EconomyManager.instance.AddResource(EconomyManager.Resource.PublicIncome, aggregateTuition, BuildingManager.instance.m_buildings.m_buffer[this.m_mainGate].Info.m_class);
            }
            else
            {
                // Without tuition the final figure is zeroed, so displays and the balance below
                // show no tuition.
                this.m_finalTicketIncome = 0;
            }
            //NOTE: Is tuition not taken in for Universal Education?
            parkLedgerBalance += (Int32)this.m_finalTicketIncome;

            // The whole academic-year block needs the main gate, because GetAcademicYearProgress
            // reads the year event attached to that building.
            if (this.m_mainGate != 0u)
            {
                float currentYearProgress = GetAcademicYearProgress();

                if (m_previousYearProgress > currentYearProgress)
                {
                    // this shouldn't happen but just in case it's handled
                    m_previousYearProgress = currentYearProgress;
                }

                // Progress gained since the last step. Because of the guard above, it is never
                // negative.
                float yearProgressDelta = currentYearProgress - m_previousYearProgress;
                m_previousYearProgress = currentYearProgress;

                // update academic staff wage
                this.m_academicStaffCount = (byte)Mathf.Clamp((Int32)this.m_academicStaffCount, district.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMin, district.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMax);
                float academicStaffLevel = (this.m_academicStaffCount - district.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMin) / (float)(district.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMax - district.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMin);
                this.m_academicStaffAccumulation += yearProgressDelta * academicStaffLevel;
                this.m_academicStaffAccumulation = Mathf.Clamp(m_academicStaffAccumulation, 0f, 1f);

                // CalculateAcademicStaffWages already multiplies the curve value by 100; here it
                // is divided by 0.16 and then by 100. Example: a curve value of 40 gives 4000,
                // 4000 / 0.16 = 25000, and 25000 / 100 = 250 booked per step.
                Int32 staffCost = (Int32)(CalculateAcademicStaffWages() / 0.16f) / 100;
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.Maintenance,
                    staffCost,
                    ItemClass.Service.PlayerEducation,
                    CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= staffCost;

                // The array is null after loading or after OnAcademicYearEnded, so it is recreated
                // here with five false slots.
                if (this.m_awayMatchesDone == null || this.m_awayMatchesDone.Length != 5)
                {
                    m_awayMatchesDone = new Boolean[5];
                }

                for (Int32 i = 0; i < 5; i++)
                {
                    // Each slot plays once, when progress passes its sixth, and is then marked. A
                    // step that jumps over several thresholds plays every pending game in that
                    // same step.
                    if (!m_awayMatchesDone[i])
                    {
                        // check if match is time to be played -> we spread it during the year
                        if (currentYearProgress > AWAY_GAMES_FREQUENCY * (i + 1))
                        {
                            this.SimulateVarsityAwayGame(parkID);
                            m_awayMatchesDone[i] = true;
                        }
                    }
                }

                // The flag is set from 95% progress on and stays set until OnAcademicYearEnded
                // clears it through EndGraduationCeremony.
                if (currentYearProgress >= 0.95f)
                {
                    m_flags |= Flags.Graduation;
                }
            }

            //coaches
            if (m_coachCount != 0)
            {
                //collect faculty salaries
                //faculty cost
                Int32 facultyCost = (Int32)(CalculateCoachingStaffCost() / 0.16f) / 100;
                // CalculateCoachingStaffCost returns 100000 per coach, and dividing by 0.16 and
                // then by 100 books 6250 per coach per step.
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.Maintenance,
                    facultyCost,
                    ItemClass.Service.PlayerEducation,
                    CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= facultyCost;
            }

            // Counted once and reused by the cheerleading cost and the two per-arena policy costs
            // below.
            Int32 activeArenas = this.GetActiveArenasCount();
            if (this.m_cheerleadingBudget != 0) {
                //collects cheerleading budget
                //cheerleading cost
                Int32 cheerleadingCost = (Int32)(m_cheerleadingBudget * activeArenas / 0.16f);
                // The cheerleading cost is the budget times the active arenas, divided by 0.16.
                // Example: a budget of 10 over 2 arenas costs 20 / 0.16 = 125.
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.Maintenance,
                    cheerleadingCost,
                    ItemClass.Service.PlayerEducation,
                    this.CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= cheerleadingCost;
            }

            //policies
            //universal education - 20% more
            if ((m_parkPolicies & DistrictPolicies.Park.UniversalEducation) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.UniversalEducation;
            }
            //student healthcare
            if ((m_parkPolicies & DistrictPolicies.Park.StudentHealthcare) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.StudentHealthcare;

                // Example: 1000 students give 1000 * 3125 / 100 = 31250.
                Int32 cost = (Int32)(this.m_studentCount * 3125) / 100; // 31.25f;
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.PolicyCost,
                    cost,
                    ItemClass.Service.PlayerEducation,
                    this.CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= cost; 
            }
            //student meal
            if ((m_parkPolicies & DistrictPolicies.Park.FreeLunch) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.FreeLunch;

                // Example: 1000 students give 1000 * 625 / 100 = 6250.
                Int32 cost = (Int32)(m_studentCount * 625) / 100; // 6.25f;
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.PolicyCost,
                    cost,
                    ItemClass.Service.PlayerEducation,
                    this.CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= cost;
            }
            //varsity ads
            if ((m_parkPolicies & DistrictPolicies.Park.VarsitySportsAds) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.VarsitySportsAds;

                Int32 cost = 0;
                Int32 costPerArena = 1250;
                // A flat 1250 per active arena, so a campus with no active arena pays nothing for
                // this policy.
                cost = costPerArena * activeArenas;
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.PolicyCost,
                    cost,
                    ItemClass.Service.PlayerEducation,
                    this.CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= cost;
            }
            //fan merchandise
            if ((m_parkPolicies & DistrictPolicies.Park.FreeFanMerchandise) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.FreeFanMerchandise;

                Int32 cost = 0;
                Int32 costPerArena = 1125;
                // 1125 per active arena; zero arenas give zero cost.
                cost = costPerArena * activeArenas;
                EconomyManager.instance.FetchResource(
                    EconomyManager.Resource.PolicyCost,
                    cost,
                    ItemClass.Service.PlayerEducation,
                    this.CampusTypeToSubservice(),
                    ItemClass.Level.None);
                parkLedgerBalance -= cost;
            }

            // Check foreign student presence
            if (CanAddExchangeStudentAttractiveness()) {
                // The base bonus from the level table, which is 50% higher during a toga party, is
                // divided by 4 and then multiplied by 10, truncating first: 37 gives 9 * 10 = 90.
                // It is then scaled by the tourism check value as a percentage and rounded up.
                // Example: with a check value of 50 that gives (4500 + 99) / 100 = 45.99, and
                // RoundToInt gives 46.
                Int32 foreignStudentBonus = this.CalculateExchangeStudentAttractiveness();
                if (foreignStudentBonus != 0) {
                    foreignStudentBonus = foreignStudentBonus / 4 * 10;
                    float modifier = ImmaterialResourceManager.instance.CheckActualTourismResource();
                    modifier = ((float)foreignStudentBonus * modifier + 99f) / 100f;
                    ImmaterialResourceManager.instance.AddResource(ImmaterialResourceManager.Resource.Attractiveness, Mathf.RoundToInt(modifier));
                }
            }

            // Check toga period
            long seed = this.m_ledger.ReadCurrentTogaPartySeed();
            // The stored seed is the party's start time in ticks, so it converts straight back
            // into a DateTime. A party more than 20 game days old is ended. A seed of 0 means no
            // party is recorded, and nothing is checked.
            if (seed != 0) {
                if ((SimulationManager.instance.m_currentGameTime - new DateTime(seed)).Days > 20) {
                    this.EndTogaParty(parkID);
                }
            }

            // show final graduation report from the second year on
            // year progress check caused the the report to be shown twice if no student had graduated
            if (m_mainGate != 0u && this.m_ledger.ReadYearData(AcademicYear.Last).m_reputationLevel != 0) {
                GuideController properties = GuideManager.instance.m_properties;
                if (properties != null) {
                    DistrictManager.instance.m_academicYearReportClosed.Activate(properties.m_academicYearReportClosed, m_mainGate);
                }
            }

            // Achievement check
            if (parkLedgerBalance >= 0 && m_studentCount >= 5000 &&
                SimulationManager.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
                // Requires a non-negative net for this step, that is tuition minus every cost
                // booked above, at least 5000 students, and achievements left enabled for the
                // save.
                ThreadHelper.dispatcher.Dispatch(() => SteamHelper.UnlockAchievement("ForForProfitEducation"));
            }
        }
    }

    /// <summary>
    /// Reads the event attached to the main gate and asks its AcademicYearAI for the year progress.
    /// The explicit cast throws if that event has another AI. CampusSimulationStep calls this only
    /// when m_mainGate is set.
    /// </summary>
    public float GetAcademicYearProgress() {
        BuildingManager bm = BuildingManager.instance;
        UInt16 eventIndex = bm.m_buildings.m_buffer[m_mainGate].m_eventIndex;
        AcademicYearAI academicAI = (AcademicYearAI)EventManager.instance.m_events.m_buffer[eventIndex].Info.m_eventAI;
        return academicAI.GetYearProgress(eventIndex, ref EventManager.instance.m_events.m_buffer[eventIndex]);
    }

    public Boolean GraduationInProgress() {
        return (this.m_flags & Flags.Graduation) != 0;
    }

    /// <summary>
    /// Called only at year end, so the Graduation flag stays on from 95% progress until
    /// OnAcademicYearEnded.
    /// </summary>
    private void EndGraduationCeremony() {
        this.m_flags &= ~(Flags.Graduation);
    }

    /// <summary>
    /// Returns the campus to a fresh start: staff, building attractiveness, academic works, ledger
    /// and all park policies, then the varsity state through ResetVarsity. Clearing every policy
    /// also drops any policy that fit the previous campus type.
    /// </summary>
    public void ResetCampus(Byte park) {
        m_academicStaffCount = 0;
        m_academicStaffAccumulation = 0f;

        // reset building createBuildingCampusAttractiveness
        m_campusBuildingAttractiveness = 0;

        // Academic works array, not saved directly, no need to execute methodically, unless we allow multiple years
        m_academicWorksData = default(AcademicWorksData);
        // A new ledger replaces the old one, so earlier years, parties and trophies can no longer
        // be read for this area.
        m_ledger = new DistrictYearReportLedger();

        // reset policies to ensure conflicted policies do not appear
        m_parkPolicies = DistrictPolicies.Park.None;
        m_parkPoliciesEffect = DistrictPolicies.Park.None;

        this.ResetVarsity(park);
    }

    /// <summary>
    /// Clears sports, trophies, coaches and budgets and sets the ticket price to 3000. It then
    /// draws a new random team identity, swapping that team's advertisement event policy in for the
    /// old one, and pushes the default colour to every arena.
    /// </summary>
    public void ResetVarsity(Byte park) {
        m_sports = Sports.None;
        m_lifetimeTrophies = 0;
        m_ticketPrice = 3000;
        m_cheerleadingBudget = 0;
        m_coachCount = 0;
        m_coachHireTimes = null;

        m_dynamicVarsityAttractivenessModifier = 0;
        m_staticVarsityAttractivenessModifier = 0;

        m_hadCheerleadingBudget = false;
        m_awayMatchesDone = null;

        // remove the advertisement of the current team
        m_eventPolicies &= ~DistrictPark.TeamToEventPolicy((DistrictPark.Team)m_varsityIdentityIndex);
        
        // random team identity
        Randomizer rand = SimulationManager.instance.m_randomizer;
        // The previous team's ad bit has already been removed, so only the new team's bit is added
        // after the draw.
        Int32 identity = rand.Int32(0, DistrictPark.VARSITY_IDENTITIES.Length - 1);
        m_varsityIdentityIndex = identity;
        m_eventPolicies |= DistrictPark.TeamToEventPolicy((DistrictPark.Team)identity);

        // default team color
        this.SetVarsityColor(park, new Color32(242, 199, 1, 255));
    }

    /// <summary>
    /// The current game time in ticks is both the party's start time, compared in
    /// CampusSimulationStep, and the seed for choosing the venue. It must be written to the ledger
    /// before FindPartyBuilding runs, because that method reads the seed back from the ledger.
    /// </summary>
    public void StartTogaParty(Byte park, TogaParty party) {
        Int64 seed = SimulationManager.instance.m_currentGameTime.Ticks;

        m_ledger.WriteCurrentTogaParty(party, seed);
        m_partyVenue = this.FindPartyBuilding(park);
        m_flags |= Flags.TogaParty;
    }

    public Boolean PartyInProgress() {
        return (this.m_flags & Flags.TogaParty) != 0;
    }

    /// <summary>
    /// Clears the flag and lets the venue's CampusBuildingAI produce its end-of-party result from
    /// the arrival count. It then zeroes the venue and both attendance counters so the next party
    /// starts clean. A venue whose AI is not a CampusBuildingAI skips the result.
    /// </summary>
    private void EndTogaParty(Byte parkID) {
        m_flags &= ~(Flags.TogaParty);

        // Generate report
        BuildingManager bm = BuildingManager.instance;
        CampusBuildingAI campusBuildingAI = bm.m_buildings.m_buffer[m_partyVenue].Info.m_buildingAI as CampusBuildingAI;
        if (campusBuildingAI != null) {
            campusBuildingAI.EndParty(parkID, m_partyVenue, ref bm.m_buildings.m_buffer[m_partyVenue], m_arrivedAtParty);
        }

        m_partyVenue = 0;
        m_arrivedAtParty = 0;
        m_goingToParty = 0;
    }

    /// <summary>
    /// Reservoir sampling: the k-th eligible building replaces the current pick with probability
    /// 1/k, so each eligible building is equally likely without building a list. Eligible means
    /// inside this park, with the HangAround door type, active, and with a CampusBuildingAI.
    /// Returns 0 when none qualify.
    /// </summary>
    private UInt16 FindPartyBuilding(Byte park) {
        BuildingManager bm = BuildingManager.instance;
        DistrictManager dm = DistrictManager.instance;

        UInt16 candidate = 0;
        UInt32 candidates = 0;

        Int64 seed = m_ledger.ReadCurrentTogaPartySeed();
        // Seeded from the stored party seed, so one party always picks the same venue while the
        // building set is unchanged.
        Randomizer rand = new Randomizer(seed);

        FastList<ushort> buildings = bm.GetServiceBuildings(ItemClass.Service.PlayerEducation);
        for (int i = 0; i < buildings.m_size; i++)
        {
            UInt16 buildingID = buildings[i];

            if (park != dm.GetPark(bm.m_buildings.m_buffer[buildingID].m_position)) continue;

            BuildingInfo info = bm.m_buildings.m_buffer[buildingID].Info;
            if (info == null) continue;

            if ((info.m_doorMask & PropInfo.DoorType.HangAround) != PropInfo.DoorType.HangAround) continue;
            if ((bm.m_buildings.m_buffer[buildingID].m_flags & Building.Flags.Active) == Building.Flags.None) continue;

            CampusBuildingAI campusAI = info.m_buildingAI as CampusBuildingAI;
            if (campusAI == null) continue;

            // For the first candidate, Int32(1) can only return 0, so it is always taken. For the
            // second, the draw from 0..1 hits 1 half the time, and so on.
            if (rand.Int32((UInt32)candidates + 1) == candidates)
            {
                candidate = buildingID;
            }

            candidates++;
        }

        return candidate;
    }

    /// <summary>
    /// Returns the first party start time of the main gate's event while it is non-zero, and the
    /// second start time otherwise.
    /// </summary>
    public Single GetNextTogaPartyTime() {
        BuildingManager bm = BuildingManager.instance;
        UInt16 eventIndex = bm.m_buildings.m_buffer[m_mainGate].m_eventIndex;
        EventData eventData = EventManager.instance.m_events.m_buffer[eventIndex];

        return (eventData.m_togaPartyStartTime1 != 0) ? eventData.m_togaPartyStartTime1 : eventData.m_togaPartyStartTime2;
    }

    /// <summary>
    /// Evaluates the configured wage curve at the current staff count, rounds the result and
    /// multiplies by 100. CampusSimulationStep then divides by 0.16 and by 100 before booking.
    /// </summary>
    public Int32 CalculateAcademicStaffWages() {
        return 100 * Mathf.RoundToInt(DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffWageCost.Evaluate(m_academicStaffCount));
    }

    /// <summary>
    /// Example: a base of 40 during a toga party gives (6000 + 99) / 100 = 60. Outside a party the
    /// table value is returned unchanged.
    /// </summary>
    public Int32 CalculateExchangeStudentAttractiveness() {
        Int32 foreignStudentBonus = DistrictManager.instance.m_properties.m_parkProperties.m_campusLevelInfo[(Int32)m_parkLevel].m_exchangeStudentAttractiveness;

        if ((m_flags & Flags.TogaParty) != 0) {
            foreignStudentBonus = (foreignStudentBonus * 150 + 99) / 100; // +50%
        }

        return foreignStudentBonus;
    }

    public Boolean CanAddExchangeStudentAttractiveness() {
        return m_flags != 0 && m_parkType == ParkType.TradeSchool || m_parkType == ParkType.LiberalArts || m_parkType == ParkType.University;
    }

    /// <summary>
    /// Closes a year in a fixed order. It ends graduation and clears the away games, turns a
    /// pending grant into a work, rolls for student works, refreshes the campus level from the new
    /// work count, and advances the ledger with the year's figures. It then settles trophies and
    /// rebuilds the dynamic varsity bonus from them. RefreshCampusLevel runs before AdvanceYear,
    /// whose arguments include m_parkLevel.
    /// </summary>
    public void OnAcademicYearEnded(Byte parkID) {
        EndGraduationCeremony();
        m_awayMatchesDone = null;

        // academic work from the grants of the last year
        if (this.m_grantType != 0)
        {
            AcademicWorksData.AcademicWorkGenericType grantWork = (AcademicWorksData.AcademicWorkGenericType)this.m_grantType;
            Int32 addedGrantWorkIndex;
            // A grant adds a random work of the granted type, and the index of the added work is
            // stored with the grant in the ledger.
            AcademicWorksData.AddRandomWorkToType( ref m_academicWorksData, m_parkType, grantWork, out addedGrantWorkIndex );
            m_ledger.WriteGrant( m_grantType, addedGrantWorkIndex );
            m_grantType = 0;
        }

        // academic work from students
        if (m_studentCount >= DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_studentsNeededForAcademicWorkChance)
        {
            // One roll per full block of students, at most four. Example: blocks of 50 and 180
            // students give 180 / 50 = 3 rolls.
            Int64 workCount = m_studentCount / DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_studentsNeededForAcademicWorkChance;
            if (workCount > 4)
            {
                workCount = 4;
            }

            float projectedAcademicStaffChance;
            float buildingsChance;
            float baseChance = CalculateAcademicWorkChance(out projectedAcademicStaffChance, out buildingsChance);

            for (Int32 i = 0; i < workCount; i++)
            {
                // Each roll succeeds when the draw does not exceed the chance in percent, so a
                // higher chance wins more rolls. Rolls use the shared simulation randomizer.
                Int32 chanceResult = SimulationManager.instance.m_randomizer.Int32(0, 100);
                if (baseChance >= chanceResult)
                {
                    this.AddAcademicWork();
                }
            }
        }

        // campus level
        RefreshCampusLevel(parkID);

        // per-year information
        m_ledger.AdvanceYear((byte)m_parkLevel, (int)m_studentCount, GetCampusAttractiveness(), this.m_academicWorksData.m_worksCount);

        // varsity
        m_dynamicVarsityAttractivenessModifier = 0;
        // The dynamic varsity bonus has just been zeroed. It is refilled from this year's trophies
        // only when the campus plays any sport, so a campus without sports starts the year with no
        // dynamic bonus.
        if (m_sports != Sports.None) {
            m_ledger.CalculateTrophies();
            this.AssignTrophyPrizeMoney();
            m_lifetimeTrophies += m_ledger.ReadTrophyCount(AcademicYear.Last);
            Int32 trophyAttractiveness = m_ledger.CalculateTrophyAttractivenessBonus();
            ModifyDynamicAttractiveness(trophyAttractiveness);
        }

        // General notification
        MessageManager.instance.TryCreateMessage("GRADUATIONCHIRP_GENERIC", null, MessageManager.instance.GetRandomResidentID());

        // Reset last, so the staff bonus already used in this year's rolls is not carried into the
        // next year.
        this.m_academicStaffAccumulation = 0f;
    }

    /// <summary>
    /// The returned chance in percent is the base chance, plus the staff bonus built up this year,
    /// plus the capped bonus of matching campus buildings. The projected staff value also adds what
    /// the current staff level would earn over the rest of the year, capped at the maximum staff
    /// bonus; it is returned only through the out parameter.
    /// </summary>
    public float CalculateAcademicWorkChance(out float academicStaffProjectedChance, out float buildingsChance)
    {
        float baseChance = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicWorkBaseChance;

        // current academic staff session progress
        float academicStaffAccumulationBonus = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffMaxChanceBonus * m_academicStaffAccumulation;

        // if the project were to continue with the current level (month projections modifier)
        float currentSessionProgress = 1f - m_previousYearProgress;
        // Same 0..1 staff level as in CampusSimulationStep, with the year still left taken as 1
        // minus the last seen progress. Example: level 0.5, 40% of the year left and a maximum
        // bonus of 20 project 20 * 0.5 * 0.4 = 4 on top of the bonus already built up.
        float academicStaffLevel = (m_academicStaffCount - DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMin) / (float)(DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMax - DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffCountMin);

        float academicStaffSessionBonus = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffMaxChanceBonus * academicStaffLevel * currentSessionProgress;

        academicStaffProjectedChance = academicStaffAccumulationBonus + academicStaffSessionBonus;
        academicStaffProjectedChance = Mathf.Min(academicStaffProjectedChance, (float)DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_academicStaffMaxChanceBonus);

        // add building bonus

        FastList<UInt16> buildings = BuildingManager.instance.GetServiceBuildings(ItemClass.Service.PlayerEducation);
        buildingsChance = 0;

        // Every PlayerEducation building that has this campus type and the Academics bonus adds
        // its m_academicBoostBonus, wherever it stands.
        for (Int32 i = 0; i < buildings.m_size; i++)
        {
            BuildingInfo info = BuildingManager.instance.m_buildings.m_buffer[buildings[i]].Info;
            if (info != null)
            {
                CampusBuildingAI campAI = BuildingManager.instance.m_buildings.m_buffer[buildings[i]].Info.m_buildingAI as CampusBuildingAI;
                if (campAI != null && campAI.m_campusType == m_parkType && (campAI.m_bonusEffect & CampusBuildingAI.BonusEffects.Academics) != 0)
                {
                    buildingsChance = buildingsChance + campAI.m_academicBoostBonus;
                }
            }
        }

        Int32 campusMaximumBonus = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_campusBuildingMaxAcademicChanceBonus;
        // The sum is clamped to 0..campusMaximumBonus, so more boosting buildings stop helping
        // once the cap is reached.
        buildingsChance = Mathf.Clamp(buildingsChance, 0, campusMaximumBonus);

        return baseChance + academicStaffAccumulationBonus + buildingsChance;
    }

    /// <summary>
    /// Adds a random work of a type allowed for this campus type, and records the generated type
    /// and its index in the ledger for the year report.
    /// </summary>
    public void AddAcademicWork() {
        AcademicWorksData.AcademicWorkGenericType generatedType;
        Int32 addedIndex;

        AcademicWorksData.AddRandomWork(ref m_academicWorksData, m_parkType, out generatedType, out addedIndex);
        m_ledger.WriteAcademicWork(generatedType, addedIndex);
    }

    /// <summary>
    /// Moves the level to what GetNextCampusLevel allows. Going up calls SetParkTypeLevel once for
    /// each level in between, so every intermediate level is passed through. Going down jumps
    /// straight to the target, and first unsets SponsorshipDeal when falling from Level4 or higher
    /// to Level3 or lower. Notices are posted when m_parkLevel differs from the level read at the
    /// start.
    /// </summary>
    private void RefreshCampusLevel(Byte parkID) {
        BuildingManager bm = BuildingManager.instance;
        DistrictManager dm = DistrictManager.instance;

        ParkLevel currentLevel = m_parkLevel;
        Int32 nextLevel = GetNextCampusLevel();

        if (nextLevel > (Int32)currentLevel) {
            // Example: at Level1 with a target of 3, SetParkTypeLevel is called for Level2 and
            // then for Level3.
            for (Int32 i = ((Int32)currentLevel) + 1; i <= nextLevel; i++) {
                DistrictManager.instance.SetParkTypeLevel(parkID, m_parkType, (ParkLevel)i);
            }
        } else {
            if (currentLevel >= ParkLevel.Level4 && nextLevel <= (Int32)ParkLevel.Level3 && DistrictManager.instance.IsParkPolicySet(DistrictPolicies.Policies.SponsorshipDeal, parkID)) {
                DistrictManager.instance.UnsetParkPolicy(DistrictPolicies.Policies.SponsorshipDeal, parkID);
            }

            DistrictManager.instance.SetParkTypeLevel(parkID, m_parkType, (ParkLevel)nextLevel);
        }

        // Called on every refresh, whether or not the level changed.
        dm.ParkNamesModified();

        // The check uses the computed target, so it requests the unlock at every year end whose
        // figures meet the Level5 entry.
        if (nextLevel == (Int32)ParkLevel.Level5 && SimulationManager.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
            ThreadHelper.dispatcher.Dispatch(() => SteamHelper.UnlockAchievement("DistinguishedAcademics"));
        }

        if (m_parkLevel != currentLevel) {
            FastList<UInt16> buildings = bm.GetServiceBuildings(ItemClass.Service.PlayerEducation);
            for (Int32 i = 0; i < buildings.m_size; i++) {
                UInt16 buildingID = buildings[i];
                Byte park = dm.GetPark(bm.m_buildings.m_buffer[buildingID].m_position);

                if (park == parkID) {
                    BuildingInfo info = bm.m_buildings.m_buffer[buildingID].Info;

                    if (info != null && (info.m_buildingAI is MainCampusBuildingAI || info.m_buildingAI is CampusBuildingAI)) {
                        Vector3 position = bm.m_buildings.m_buffer[buildingID].m_position;
                        position.y += info.m_size.y;

                        // The direction is taken from comparing the target with the starting
                        // level, so a drop posts level-down notices over each campus building.
                        NotificationEvent.Type type = (nextLevel < (Int32)currentLevel) ? NotificationEvent.Type.PlayerLevelDown : NotificationEvent.Type.PlayerLevelUp;
                        NotificationManager.instance.AddEvent(type, position, 1);
                    }
                }
            }
        }

        if (dm.m_properties != null) {
            // The effect is dispatched at the area's name position with a spawn radius of 100
            // whenever properties and an effect exist.
            EffectInfo effect = dm.m_properties.m_campusLevelupEffect;
            if (effect != null) {
                InstanceID instance = new InstanceID();
                instance.Park = parkID;

                EffectInfo.SpawnArea spawnArea = new EffectInfo.SpawnArea(m_nameLocation, Vector3.up, 100f);
                EffectManager.instance.DispatchEffect(effect, instance, spawnArea, Vector3.zero, 0f, 1f, AudioManager.instance.DefaultGroup);
            }
        }
    }

    /// <summary>
    /// Scans the level entries 0 to 5 and keeps the highest one whose three requirements are all
    /// met. The entries are not assumed to rise in order, so a met higher entry wins even if a
    /// lower one fails. Returns 0 when none is met.
    /// </summary>
    public Int32 GetNextCampusLevel() {
        Int32 maximum = 0;
        for (Int32 i = 0; i <= (Int32)ParkLevel.Level5; i++) {
            if (m_academicWorksData.m_worksCount >= DistrictManager.instance.m_properties.m_parkProperties.m_campusLevelInfo[i].m_academicWorksRequirement &&
                m_studentCount >= DistrictManager.instance.m_properties.m_parkProperties.m_campusLevelInfo[i].m_studentsRequirement &&
                GetCampusAttractiveness() >= DistrictManager.instance.m_properties.m_parkProperties.m_campusLevelInfo[i].m_attractivenessRequirement) {
                maximum = i;
            }
        }
        return maximum;
    }

    /// <summary>
    /// Each active campus building adds its attractiveness and one to the count.
    /// DeactivateCampusBuilding must be called with the same value to undo exactly this change.
    /// </summary>
    public void ActivateCampusBuilding(UInt32 attractiveness) {
        ModifyBuildingCampusAttractiveness((Int32)attractiveness);
        m_campusBuildingCount++;
    }

    public void DeactivateCampusBuilding(UInt32 attractiveness) {
        ModifyBuildingCampusAttractiveness(-((Int32)attractiveness));
        m_campusBuildingCount--;
    }

    private void ModifyBuildingCampusAttractiveness(Int32 attractiveness) {
        // The sum is done in Int64, so a negative change larger than the current value floors at 0
        // instead of wrapping the unsigned field. Example: 30 - 50 gives -20, which is stored as
        // 0.
        this.m_campusBuildingAttractiveness = (UInt32)Mathf.Max((Int64)m_campusBuildingAttractiveness + attractiveness, 0);
    }

    private Boolean BuildingIsInPark(Int32 building, Byte park) {
        // Park 0 and building 0 never match, and no sampling is done for them. Otherwise the park
        // is sampled at the building position.
        if (park == 0 || building == 0) return false;
        Byte bPark = DistrictManager.instance.SamplePark(BuildingManager.instance.m_buildings.m_buffer[building].m_position);
        return bPark == park;
    }

    /// <summary>
    /// Same decoding as SetPolicy: the high bits pick the type and the low five bits pick the flag.
    /// Specialization policies report false outside pedestrian zones, and every other type reports
    /// false.
    /// </summary>
    public Boolean IsPolicySet(DistrictPolicies.Policies policy)
    {
        switch ((DistrictPolicies.Types)((int)policy >> 5))
        {
            case DistrictPolicies.Types.Park:
                return ((int)m_parkPolicies & (1 << ((int)policy & 31))) != 0;

            case DistrictPolicies.Types.Specialization:
                if (IsPedestrianZone)
                {
                    return ((int)m_specializationPolicies & (1 << ((int)policy & 31))) != 0;
                }
                return false;
        }

        return false;
    }

    /// <summary>
    /// Each team identity maps to a fixed citizen age phase. Any index outside 0..6 falls back to
    /// Adult3, the same phase as the last team.
    /// </summary>
    public static Citizen.AgePhase VarsityIdentityToAgePhaseID(int index) {
        switch (index) {
            case 0:
                return Citizen.AgePhase.Young0; // Alligators

            case 1:
                return Citizen.AgePhase.Young1; // Broncos

            case 2:
                return Citizen.AgePhase.Young2; // Buccaneers

            case 3:
                return Citizen.AgePhase.Adult0; // Chirpers

            case 4:
                return Citizen.AgePhase.Adult1; // Eagles

            case 5:
                return Citizen.AgePhase.Adult2; // Lions

            case 6:
                return Citizen.AgePhase.Adult3; // Spartans

            default:
                return Citizen.AgePhase.Adult3;
        }
    }

    public Boolean IsPark
    {
        get
        {
            return IsParkType(m_parkType);
        }
    }

    //pre-condition to deal with the temp level feature of Buildings
    public static Boolean IsParkType(ParkType type)
    {
        return (type == ParkType.Generic || type == ParkType.AmusementPark || type == ParkType.Zoo || type == ParkType.NatureReserve);
    }

    public ParkGroup Group {
        get {
            return GetParkGroup(this.m_parkType);
        }
    }

    /// <summary>
    /// Any value outside the listed types maps to None, the same as ParkType.None.
    /// </summary>
    public static ParkGroup GetParkGroup(ParkType parkType) {
        switch (parkType) {
            case ParkType.None:
                return ParkGroup.None;

            case ParkType.Generic:
            case ParkType.AmusementPark:
            case ParkType.Zoo:
            case ParkType.NatureReserve:
                return ParkGroup.ParkLife;

            case ParkType.Industry:
            case ParkType.Farming:
            case ParkType.Forestry:
            case ParkType.Ore:
            case ParkType.Oil:
				return ParkGroup.Industry;

            case ParkType.GenericCampus:
            case ParkType.TradeSchool:
            case ParkType.LiberalArts:
            case ParkType.University:
                return ParkGroup.Campus;

            case ParkType.Airport:
                return ParkGroup.Airport;
            
            case ParkType.PedestrianZone:
                return ParkGroup.PedestrianZone;

            default: return ParkGroup.None;
        }
    }

    /// <summary>
    /// Both outputs depend on the area size. With properties, the deterioration rate comes from a
    /// size curve and the cost is size times the per-type cost curve times 6.25. Without
    /// properties, deterioration is 75 and the cost is size * 0.625 * 30; for example, 100 cells
    /// cost 1875.
    /// </summary>
    public void CalculateUpkeep(out Int32 deteriorationRate, out Int32 upkeepCost)
    {
        DistrictManager districtManager = DistrictManager.instance;

        if (districtManager.m_properties != null)
        {
            Single sizeInCells = this.sizeInCells;
            deteriorationRate = Mathf.RoundToInt(districtManager.m_properties.m_parkProperties.m_parkAreaDeteriorationRate.Evaluate(sizeInCells));
            upkeepCost = Mathf.RoundToInt(sizeInCells * districtManager.m_properties.m_parkProperties.m_parkAreaUpkeepCost[(Int32)m_parkType].Evaluate(sizeInCells) * 6.25f);
        }
        else
        {
            Single sizeInCells = this.sizeInCells;
            deteriorationRate = 75;
            upkeepCost = Mathf.RoundToInt(sizeInCells * CELL_MAINTANANCECOST * 30f);
        }
    }

    /// <summary>
    /// Used as the multiplier in ParkSimulationStep's entertainment boost and as the bit mask on
    /// the park id in PedestrianZoneSimulationStep's rotation.
    /// </summary>
    public const Int32 PARK_TYPE_COUNT = 15;
    /// <summary>
    /// Multiplies the table entertainment factor in GetEffectFactors. ParkSimulationStep also
    /// triples the entertainment requirement for leveling up.
    /// </summary>
    public const Int32 HACKED_PARK_ENTERTAINMENTBOOST_FACTOR = 3;

    /// <summary>
    /// Per-material statistics. AddConsumptionAmount, AddProductionAmount, AddImportAmount,
    /// AddExportAmount and AddBufferStatus write into them during a period, and the base and
    /// industry steps call Update and then Reset on each at the end of a period.
    /// </summary>
    public DistrictAreaResourceData m_grainData;
    public DistrictAreaResourceData m_logsData;
    public DistrictAreaResourceData m_oreData;
    public DistrictAreaResourceData m_oilData;
    public DistrictAreaResourceData m_animalProductsData;
    public DistrictAreaResourceData m_floursData;
    public DistrictAreaResourceData m_paperData;
    public DistrictAreaResourceData m_planedTimberData;
    public DistrictAreaResourceData m_petroleumData;
    public DistrictAreaResourceData m_plasticsData;
    public DistrictAreaResourceData m_glassData;
    public DistrictAreaResourceData m_metalsData;
    public DistrictAreaResourceData m_luxuryProductsData;

    /// <summary>
    /// Also used as the position of pedestrian-zone transfer offers and as the spawn point of
    /// level-up effects.
    /// </summary>
    public Vector3 m_nameLocation;
    public Vector2 m_nameSize;
    public UInt64 m_randomSeed;
    public Flags m_flags;
    public DistrictPolicies.Event m_eventPolicies;
    /// <summary>
    /// m_parkPolicies holds what the player enabled. m_parkPoliciesEffect collects the policies
    /// that acted during a step and is cleared by CheckPolicies.
    /// </summary>
    public DistrictPolicies.Park m_parkPolicies;
    public DistrictPolicies.Park m_parkPoliciesEffect;
    /// <summary>
    /// Source of sizeInCells.
    /// </summary>
    public UInt32 m_totalAlpha;
    /// <summary>
    /// Lifetime visitors, rebuilt on each step as the last closed total plus the current period's
    /// residents and tourists.
    /// </summary>
    public UInt32 m_totalVisitorCount;
    public UInt32 m_lastVisitorCount;
    public UInt32 m_tempTicketIncome;
    public UInt32 m_finalTicketIncome;
    public UInt32 m_treeCount;
    public UInt32 m_decorationCount;
    public UInt32 m_decorationCount2;
    public UInt64 m_totalProductionAmount;
    public UInt16 m_tempEntertainmentAccumulation;
    public UInt16 m_finalEntertainmentAccumulation;
    /// <summary>
    /// These accumulators are UInt16. AddEntertainment and AddAttractiveness stop at 65535 rather
    /// than wrapping.
    /// </summary>
    public UInt16 m_tempAttractivenessAccumulation;
    public UInt16 m_finalAttractivenessAccumulation;
    public UInt32 m_tempHappinessAccumulation;
    public UInt32 m_finalHappinessAccumulation;
    public UInt32 m_tempMaxHappinessAccumulation;
    public UInt32 m_finalMaxHappinessAccumulation;
    /// <summary>
    /// Building id of the main gate, where 0 means none. Level-ups, campus year handling and
    /// industry worker counts all skip work without it.
    /// </summary>
    public UInt16 m_mainGate;
    public UInt16 m_randomGate;
    /// <summary>
    /// The current maintenance level, written through SetMaintenanceLevel, which keeps it within
    /// 0..65535.
    /// </summary>
    public UInt16 m_condition;
    /// <summary>
    /// For parks, a multiplier in tenths of the table price (see GetTicketPrice). The entry at
    /// index 0 holds the price shared by all airports.
    /// </summary>
    public UInt16 m_ticketPrice;
    public UInt16 m_tempResidentCount;
    public UInt16 m_finalResidentCount;
    public UInt16 m_tempTouristCount;
    public UInt16 m_finalTouristCount;
    public UInt16 m_tempVisitorCapacity;
    public UInt16 m_finalVisitorCapacity;
    public UInt16 m_tempMainCapacity;
    public UInt16 m_finalMainCapacity;
    public UInt16 m_tempWorkerCount;
    public UInt16 m_finalWorkerCount;
    public UInt16 m_propCount;
    public ParkType m_parkType;
    public ParkLevel m_parkLevel;
    public Byte m_tempGateCount;
    public Byte m_finalGateCount;
    /// <summary>
    /// Nights counted since the last special show, capped at 7.
    /// </summary>
    public Byte m_dayNightCount;
    /// <summary>
    /// A percentage scale, kept within 1..255, applied to entertainment in ParkSimulationStep and
    /// recomputed there from the ratio of requested to delivered strength.
    /// </summary>
    public Byte m_areaFactor;
    public Byte m_tempWorkEfficiencyDelta;
    public Byte m_tempStorageDelta;
    public Byte m_finalWorkEfficiencyDelta;
    public Byte m_finalStorageDelta;
    public Boolean m_hadCheerleadingBudget;
    /// <summary>
    /// One flag per away-game slot in the current year, null until CampusSimulationStep first needs
    /// it.
    /// </summary>
    public Boolean[] m_awayMatchesDone;
    /// <summary>
    /// Keyed by sport: m_arenas holds every arena, and m_activeArenas holds those counted for
    /// costs, cheerleading and upkeep.
    /// </summary>
    public Dictionary<SportIndex, FastList<UInt16>> m_arenas;
    public Dictionary<SportIndex, FastList<UInt16>> m_activeArenas;
    /// <summary>
    /// Venue building of the running toga party, 0 when there is none. The two attendance counters
    /// below are reset together with it when the party ends.
    /// </summary>
    public UInt16 m_partyVenue;
    public Byte m_goingToParty;
    public Byte m_arrivedAtParty;
    /// <summary>
    /// Shared scratch list reused by the building lookup methods.
    /// </summary>
    public FastList<UInt16> m_buildings;
    /// <summary>
    /// Copy of the temp attractiveness taken just before it is reset, read by
    /// CalculateFinalAttractiveness(true).
    /// </summary>
    private UInt16 m_cachedTempAttractivenessAccumulation;
    /// <summary>
    /// Cached resource cell indexes; null means they are rebuilt on the next use.
    /// </summary>
    public ImmaterialResourceManager.ParkAreaIndex[] m_resourceIndexes;

    /// <summary>
    /// Scales normalizedLandValueBonus, which lies in 0..1, into landValueBonus; 0.5 gives 250.
    /// </summary>
    public static readonly uint BALANCING_LANDVALUEBONUSFACTOR = 500;
    public static readonly uint BALANCING_MINIMUMZONESQUARESFORFOCUS = 150;
    /// <summary>
    /// The entertainment per cell that maps to 1.0 in normalizedEntertainmentPerCell.
    /// </summary>
    public static readonly int BALANCING_MAXENTERTAINMENTPERCELL = 400;
    /// <summary>
    /// Per-home or per-job happiness ceiling added to the max accumulator, so happiness values are
    /// read as percentages.
    /// </summary>
    public static readonly int BALANCING_MAXHAPPINESSPERCENT = 100;
    /// <summary>
    /// Per-cell maintenance rate used by CalculateUpkeep's fallback and by
    /// pedestrianZoneMaintenanceCost.
    /// </summary>
    public static readonly float CELL_MAINTANANCECOST = 0.625f;

    /// <summary>
    /// Example: m_totalAlpha of 10000 gives about 225.9 cells.
    /// </summary>
    public Single sizeInCells => this.m_totalAlpha * 0.02258824f;

    /// <summary>
    /// Last closed period's residents plus tourists.
    /// </summary>
    public Int32 currentWeeklyVisitors => this.m_finalResidentCount + this.m_finalTouristCount;

    /// <summary>
    /// Entry point for each area. ParkType.None gets only the statistics rollover. Every other type
    /// runs its own step and then CheckPolicies, which must come after because it reads the effect
    /// bits the step has just set. Values outside the enum do nothing.
    /// </summary>
    public void SimulationStep(Byte parkID)
    {
        switch (m_parkType)
        {
            case ParkType.None: BaseSimulationStep(parkID); break;
            
            case ParkType.Generic:
            case ParkType.AmusementPark:
            case ParkType.Zoo:
            case ParkType.NatureReserve:  ParkSimulationStep(parkID); CheckPolicies(parkID); break;

            case ParkType.Industry:
            case ParkType.Farming:
            case ParkType.Forestry:
            case ParkType.Ore:
            case ParkType.Oil: IndustrySimulationStep(parkID); CheckPolicies(parkID); break;

            case ParkType.GenericCampus:
            case ParkType.TradeSchool:
            case ParkType.LiberalArts:
            case ParkType.University: CampusSimulationStep(parkID); CheckPolicies(parkID); break;

            case ParkType.Airport: AirportSimulationStep(parkID); CheckPolicies(parkID); break;

            //NOTE: maybe we need to charge money from the budget for active park policies
            case ParkType.PedestrianZone: PedestrianZoneSimulationStep(parkID); CheckPolicies(parkID); break;
        }
    }

    /// <summary>
    /// Takes the policies that are both enabled and acted during this step, and clears the effect
    /// bits for the next step. When the area has anyone in it, it may post a message for one of
    /// them. The message timer lives on DistrictManager and is shared by all areas, so once one
    /// policy posts, the timer blocks the others for roughly 5000 to 10000 frames.
    /// </summary>
    private void CheckPolicies(Byte parkID)
    {
        SimulationManager sim = SimulationManager.instance;
        DistrictManager district = DistrictManager.instance;
        DistrictPolicies.Park activeParkPolicies = this.m_parkPolicies & this.m_parkPoliciesEffect;
        m_parkPoliciesEffect = DistrictPolicies.Park.None;
        // The sum covers residents, tourists, workers and students, so the presence of any single
        // group is enough.
        if (activeParkPolicies != DistrictPolicies.Park.None && (m_finalResidentCount + m_finalTouristCount + m_finalWorkerCount + m_studentCount) != 0)
        {
            for (int i = 0; i < 25; i++)
            {
                DistrictPolicies.Park policy = (DistrictPolicies.Park)(1 << i);
                if ((activeParkPolicies & policy) != DistrictPolicies.Park.None)
                {
                    uint currentFrameIndex = sim.m_currentFrameIndex;
                    if (district.m_nextPolicyMessageFrame1 <= currentFrameIndex)
                    {
                        district.m_nextPolicyMessageFrame1 = currentFrameIndex + sim.m_randomizer.UInt32(5000u, 10000u);
                        MessageManager.instance.TryCreateParkMessage("CHIRP_POLICY", policy.ToString(), parkID);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Used for areas of type None. It rolls capacities on every step and, on the late frames of
    /// each cycle, rolls visitors and the material statistics. IndustrySimulationStep adds each
    /// area's material data into the entry at index 0, so when that entry has type None its sums
    /// are closed here.
    /// </summary>
    private void BaseSimulationStep(Byte parkID)
    {
        SimulationManager simManager = SimulationManager.instance;

        m_finalVisitorCapacity = m_tempVisitorCapacity;
        m_finalMainCapacity = m_tempMainCapacity;
        m_tempVisitorCapacity = 0;
        m_tempMainCapacity = 0;
        // Computed on every step, so the total always includes the running period.
        m_totalVisitorCount = m_lastVisitorCount + m_tempResidentCount + m_tempTouristCount;

        if ((simManager.m_currentFrameIndex & 4095u) >= 3840u)
        {
            m_finalResidentCount = m_tempResidentCount;
            m_finalTouristCount = m_tempTouristCount;
            m_tempResidentCount = 0;
            m_tempTouristCount = 0;
            m_lastVisitorCount = m_totalVisitorCount;

            m_grainData.Update();
            m_logsData.Update();
            m_oreData.Update();
            m_oilData.Update();
            m_animalProductsData.Update();
            m_floursData.Update();
            m_paperData.Update();
            m_planedTimberData.Update();
            m_petroleumData.Update();
            m_plasticsData.Update();
            m_glassData.Update();
            m_metalsData.Update();
            m_luxuryProductsData.Update();

            m_grainData.Reset();
            m_logsData.Reset();
            m_oreData.Reset();
            m_oilData.Reset();
            m_animalProductsData.Reset();
            m_floursData.Reset();
            m_paperData.Reset();
            m_planedTimberData.Reset();
            m_petroleumData.Reset();
            m_plasticsData.Reset();
            m_glassData.Reset();
            m_metalsData.Reset();
            m_luxuryProductsData.Reset();
        }
    }

    /// <summary>
    /// Each step adds entertainment and attractiveness from props, trees and decorations, turns the
    /// temp accumulators into final values and rolls visitors on the late frames. It applies upkeep
    /// to the condition and runs the night-show cycle. Except for area 0, it then charges policy
    /// and maintenance costs, spreads entertainment and attractiveness onto the map, checks for a
    /// level-up and adds capacities into the entry at index 0.
    /// </summary>
    private void ParkSimulationStep(Byte parkID)
    {
        SimulationManager simManager = SimulationManager.instance;
        DistrictManager districtManager = DistrictManager.instance;

        Int32 entertainmentFactor;
        Int32 attractivenessFactor;
        Int32 visitorCapacityFactor;
        this.GetEffectFactors(m_parkType, out entertainmentFactor, out attractivenessFactor, out visitorCapacityFactor);

        // Each source is clamped, scaled by the type factor in percent and rounded. Example: 40
        // props give min(80, 150) = 80, and with a factor of 300, (80 * 300 + 50) / 100 = 240.
        // Trees stop counting at 60, and the two decoration kinds at 3000 and 1000 pieces.
        this.AddEntertainment((Mathf.Clamp( this.m_propCount * 2, 0, 150) * entertainmentFactor + 50) / 100);
        this.AddEntertainment((Mathf.Clamp((Int32)this.m_treeCount, 0, 60) * entertainmentFactor + 50) / 100);
        this.AddEntertainment((Mathf.Clamp((Int32)this.m_decorationCount * 5, 0, 15000) * entertainmentFactor + 5000) / 10000);
        this.AddEntertainment((Mathf.Clamp((Int32)this.m_decorationCount2 * 10, 0, 10000) * entertainmentFactor + 5000) / 10000);
        this.AddAttractiveness((Mathf.Clamp((Int32)this.m_decorationCount2, 0, 300) * attractivenessFactor + 50) / 100);

        if (districtManager.m_properties != null)
        {
            Single sizeInCells = this.sizeInCells;
            // With properties, entertainment is scaled by a size curve and attractiveness is
            // capped by the table maximum for this type and level. Without properties the raw
            // values pass through unchanged.
            m_finalEntertainmentAccumulation = (UInt16)Mathf.RoundToInt(districtManager.m_properties.m_parkProperties.m_parkAreaEntertainmentFactor.Evaluate(sizeInCells) * m_tempEntertainmentAccumulation);
            // The index type * 6 + level addresses the park level table; for example, Zoo (3) at
            // Level2 reads entry 20.
            m_finalAttractivenessAccumulation = (UInt16)Mathf.Min((Int32)m_tempAttractivenessAccumulation, districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_maxAttractiveness);
        }
        else
        {
            m_finalEntertainmentAccumulation = m_tempEntertainmentAccumulation;
            m_finalAttractivenessAccumulation = m_tempAttractivenessAccumulation;
        }

        m_finalGateCount = m_tempGateCount;
        m_finalVisitorCapacity = m_tempVisitorCapacity;
        m_finalMainCapacity = m_tempMainCapacity;
        m_tempEntertainmentAccumulation = 0;
        m_tempAttractivenessAccumulation = 0;
        m_tempGateCount = 0;
        m_tempVisitorCapacity = 0;
        m_tempMainCapacity = 0;
        m_totalVisitorCount = m_lastVisitorCount + m_tempResidentCount + m_tempTouristCount;


        if ((simManager.m_currentFrameIndex & 4095u) >= 3840u)
        {
            m_finalResidentCount = m_tempResidentCount;
            m_finalTouristCount = m_tempTouristCount;
            m_finalTicketIncome = m_tempTicketIncome;
            m_tempResidentCount = 0;
            m_tempTouristCount = 0;
            m_tempTicketIncome = 0;
            m_lastVisitorCount = m_totalVisitorCount;

            // Area 0 does not add to itself. Other areas add their final counts to the temp
            // counters of the entry at index 0, stopping at 65535.
            if (parkID != 0)
            {
                Int32 visitorCounter = districtManager.m_parks.m_buffer[0].m_tempResidentCount + m_finalResidentCount;
                Int32 touristCounter = districtManager.m_parks.m_buffer[0].m_tempTouristCount + m_finalTouristCount;
                districtManager.m_parks.m_buffer[0].m_tempResidentCount = (UInt16)Mathf.Min(65535, visitorCounter);
                districtManager.m_parks.m_buffer[0].m_tempTouristCount = (UInt16)Mathf.Min(65535, touristCounter);
            }
        }

        #region upkeep
        Int32 maintenanceConsumption;
        Int32 maintenanceMax;
        this.CalculateUpkeep(out maintenanceConsumption, out maintenanceMax);
        Int32 maintenanceLevel;
        Int32 maintenanceCapacity;
        GetMaintenanceLevel(out maintenanceLevel, out maintenanceCapacity);
        // Upkeep lowers the condition by 7/16 of the deterioration rate, rounded. Example: a rate
        // of 75 removes (525 + 8) / 16 = 33. GetMaintenanceLevel has already capped the condition
        // at the current maximum.
        maintenanceLevel -= (maintenanceConsumption * 7 + 8) / 16;
        SetMaintenanceLevel(maintenanceLevel);
        #endregion
        #region nightmode
        // The first step of each night increments the night counter (up to 7) and sets NightMode.
        // FireworksBan turns the show off, FireworksBoost turns it on every night and resets the
        // counter, and otherwise a show starts once 7 nights have been counted. Daytime clears
        // both flags so the next night starts fresh.
        if (SimulationManager.instance.m_isNightTime)
        {
            if ((m_flags & Flags.NightMode) == Flags.None)
            {
                if (m_dayNightCount < 7)
                {
                    m_dayNightCount += 1;
                }
                m_flags |= Flags.NightMode;
            }
            if ((m_parkPolicies & DistrictPolicies.Park.FireworksBan) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.FireworksBan;
                m_flags &= ~(Flags.SpecialMode);
            }
            else if ((m_parkPolicies & DistrictPolicies.Park.FireworksBoost) != DistrictPolicies.Park.None)
            {
                m_parkPoliciesEffect |= DistrictPolicies.Park.FireworksBoost;
                m_dayNightCount = 0;
                m_flags |= Flags.SpecialMode;
            }
            else if ((m_flags & Flags.SpecialMode) == Flags.None && m_dayNightCount >= 7)
            {
                m_dayNightCount = 0;
                m_flags |= Flags.SpecialMode;
            }
        }
        else
        {
            m_flags &= ~(Flags.SpecialMode | Flags.NightMode);
        }
        #endregion
        #region policies
        if (parkID != 0)
        {
            if ((m_flags & Flags.Preferred) != Flags.None)
            {
                // Preferred is charged once and then cleared, so it costs 625 each time it is set.
                EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, 625, ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.Level.None);
                m_flags &= ~(Flags.Preferred);
            }
            if ((m_parkPolicies & DistrictPolicies.Park.ParkAdvertisement) != DistrictPolicies.Park.None)
            {
                EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, 1250, ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.Level.None);
            }
            if ((m_parkPolicies & DistrictPolicies.Park.NightTours) != DistrictPolicies.Park.None)
            {
                // Alternating between 313 and 312 on frame bit 256 averages 312.5 per step.
                if ((SimulationManager.instance.m_currentFrameIndex & 256u) != 0u)
                {
                    EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, 313, ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.Level.None);
                }
                else
                {
                    EconomyManager.instance.FetchResource(EconomyManager.Resource.PolicyCost, 312, ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.Level.None);
                }
            }
            if (maintenanceConsumption != 0)
            {
                EconomyManager.instance.FetchResource(EconomyManager.Resource.Maintenance, maintenanceConsumption, ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.Level.None);
            }

            if (m_finalEntertainmentAccumulation > 0)
            {
                Int32 baseEntertainment = m_finalEntertainmentAccumulation;
                Single range = GetEntertainmentRadius();

                if (maintenanceCapacity > 0)
                {
                    // The maintenance ratio as a percentage, times 1.11, rounded up and capped at
                    // 100. Example: condition 1500 of 3000 gives (166500 + 2999) / 3000 = 56.
                    // Entertainment of 1000 then gains (1000 * 56 * 15 + 9999) / 10000 = 84, and
                    // the range grows by 56 * 0.21% = 11.76%.
                    Int32 addition = Mathf.Min(100, (maintenanceLevel * 111 + maintenanceCapacity - 1) / maintenanceCapacity); // 1.11f;
                    baseEntertainment += (baseEntertainment * addition * PARK_TYPE_COUNT + 9999) / 10000; // 0.0015f;
                    range += range * addition * 0.0021f;
                }

                // Strength is the range squared times a constant times the entertainment. A zero
                // result skips the map update and keeps the previous area factor.
                Int32 strength = Mathf.RoundToInt(range * range * 0.00053263217f) * baseEntertainment;
                if (strength != 0)
                {
                    // Both values are scaled by the area factor left from the previous step.
                    strength = (strength * m_areaFactor + 50) / 100;
                    baseEntertainment = (baseEntertainment * m_areaFactor + 50) / 100;
                    if (m_resourceIndexes == null)
                    {
                        m_resourceIndexes = ImmaterialResourceManager.instance.GetParkAreaResourceIndexes(parkID, range);
                    }
                    Int32 areaEntertainment = ImmaterialResourceManager.instance.AddParkResource(m_resourceIndexes, ImmaterialResourceManager.Resource.Entertainment, baseEntertainment, parkID, range);
                    // NOTE: In order to avoid areaEntertaiment == zero (illegal division in next line) this code was added.
                    // It seems like a terrible fix, and the real cause of the condition should be elsewhere.
                    // At the very least, might want to explore better options than picking an arbitrary floor of 100.
                    if (areaEntertainment < 100) { areaEntertainment = 100; }
                    // The new factor is the requested strength over what the map reported, as a
                    // rounded percentage kept within 1..255. Example: strength 5000 and a reported
                    // 10000 give (500000 + 5000) / 10000 = 50.
                    m_areaFactor = (byte)Mathf.Clamp((strength * 100 + (areaEntertainment >> 1)) / areaEntertainment, 1, 255);
                }
            }

            // Example: 17050 gives 171, while anything below 50 gives 0 and adds nothing.
            Int32 landValueAttractiveness = (m_finalAttractivenessAccumulation + 50) / 100; //divided by 100 cause this value is cached *100
            if (landValueAttractiveness != 0)
            {
                ImmaterialResourceManager.instance.AddResource(ImmaterialResourceManager.Resource.Attractiveness, landValueAttractiveness);
            }

            // Level up
            if (m_parkLevel < ParkLevel.Level5 && districtManager.m_properties != null)
            {
                // Both thresholds come from the entry for the current type and level. The lifetime
                // visitor total and the final entertainment must both reach them.
                Int32 visitorMilestone = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_visitorLevelupRequirement;
                Int32 entertainmentMilestone = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_entertainmentLevelupRequirement;

                entertainmentMilestone *= 3; // Hacked parks have triple entertainment boosts

                if (m_totalVisitorCount >= visitorMilestone && m_finalEntertainmentAccumulation >= entertainmentMilestone)
                {
                    this.LevelUp(parkID);
                }
            }

            // Capacities are summed into the entry at index 0 on every step, stopping at 65535.
            Int32 visitorCounter2 = districtManager.m_parks.m_buffer[0].m_tempVisitorCapacity + m_finalVisitorCapacity;
            Int32 visitorCounter3 = districtManager.m_parks.m_buffer[0].m_tempMainCapacity + m_finalMainCapacity;
            districtManager.m_parks.m_buffer[0].m_tempVisitorCapacity = (UInt16)Mathf.Min((Int32)UInt16.MaxValue, visitorCounter2);
            districtManager.m_parks.m_buffer[0].m_tempMainCapacity = (UInt16)Mathf.Min((Int32)UInt16.MaxValue, visitorCounter3);
        }
        #endregion
    }

    /// <summary>
    /// Activates the creation guide for the area's group. None and values outside the enum activate
    /// nothing.
    /// </summary>
    public void UpdateGuide(GuideController guideController)
    {
        switch (m_parkType)
        {
            case ParkType.Generic:
            case ParkType.AmusementPark:
            case ParkType.Zoo:
            case ParkType.NatureReserve:
                DistrictManager.instance.m_parkAreaCreated.Activate(guideController.m_parkAreaCreated);
                break;

            case ParkType.Industry:
            case ParkType.Farming:
            case ParkType.Forestry:
            case ParkType.Ore:
            case ParkType.Oil:
                DistrictManager.instance.m_industryAreaCreated.Activate(guideController.m_industryAreaCreated);
                break;

            case ParkType.GenericCampus:
            case ParkType.TradeSchool:
            case ParkType.LiberalArts:
            case ParkType.University:
                DistrictManager.instance.m_campusAreaCreated.Activate(guideController.m_campusAreaCreated);
                break;

            case ParkType.Airport:
                DistrictManager.instance.m_airportAreaCreated.Activate(guideController.m_airportAreaCreated);
                break;

            case ParkType.PedestrianZone:
                DistrictManager.instance.m_pedestrianAreaCreated.Activate(guideController.m_pedestrianAreaCreated);
                break;
        }
    }

    /// <summary>
    /// The maximum comes from the level's size curve, or is 3000 without properties. The current
    /// value is the stored condition capped at that maximum, so a shrunk area never reports more
    /// than its new maximum.
    /// </summary>
    public void GetMaintenanceLevel(out Int32 current, out Int32 max)
    {
        DistrictManager districtManager = DistrictManager.instance;
        if (districtManager.m_properties != null)
        {
            Single sizeInCells = this.sizeInCells;
            max = Mathf.RoundToInt(districtManager.m_properties.m_parkProperties.m_parkAreaMaxMaintenanceLevel[(Int32)m_parkLevel].Evaluate(sizeInCells));
        }
        else
        {
            max = 3000;
        }
        current = Mathf.Min((Int32)m_condition, max);
    }

    /// <summary>
    /// The table range for this type and level. Without properties it is 0, which makes the
    /// strength computed in ParkSimulationStep 0 as well.
    /// </summary>
    public Single GetEntertainmentRadius()
    {
        DistrictManager districtManager = DistrictManager.instance;
        if (districtManager.m_properties != null)
        {
            return districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_entertainmentRange;
        }
        return 0f;
    }

    public Int32 GetTicketPrice()
    {
        DistrictManager districtManager = DistrictManager.instance;
        if (districtManager.m_properties != null)
        {
            Int32 defaultPrice = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_defaultTicketPrice;
            // m_ticketPrice is a multiplier in tenths of the table price. Example: a table price
            // of 100 with a stored 10 gives 100, and a stored 15 gives (1500 + 5) / 10 = 150.
            // Without properties the stored value is returned as it is.
            return (defaultPrice * m_ticketPrice + 5) / 10;
        }
        return m_ticketPrice;
    }

    /// <summary>
    /// Returns percentage factors for the given type. The table values are used only when the type
    /// equals this area's own type and properties exist; otherwise all three are 100. The
    /// entertainment factor is also multiplied by HACKED_PARK_ENTERTAINMENTBOOST_FACTOR.
    /// </summary>
    public void GetEffectFactors(ParkType type, out Int32 entertainmentFactor, out Int32 attractivenessFactor, out Int32 visitorCapacityFactor)
    {
        DistrictManager districtManager = DistrictManager.instance;
        if (type == m_parkType && districtManager.m_properties != null)
        {
            entertainmentFactor = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_entertainmentFactor * HACKED_PARK_ENTERTAINMENTBOOST_FACTOR;
            attractivenessFactor = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_attractivenessFactor;
            visitorCapacityFactor = districtManager.m_properties.m_parkProperties.m_parkLevelInfo[(Int32)m_parkType * 6 + (Int32)m_parkLevel].m_visitorCapacityFactor;
        }
        else
        {
            entertainmentFactor = 100;
            attractivenessFactor = 100;
            visitorCapacityFactor = 100;
        }
    }

    /// <summary>
    /// Both factors are percentages. Table values apply only when properties exist and the main
    /// gate is set and active. With RateReduced, each table value is averaged with 100, so 160
    /// becomes 130.
    /// </summary>
    public void GetProductionFactors(out Int32 processingFactor, out Int32 pollutionFactor)
    {
        DistrictManager districtManager = DistrictManager.instance;
        if (districtManager.m_properties != null)
        {
            if (m_mainGate != 0)
            {
                BuildingManager buildingManager = BuildingManager.instance;
                Building.Flags flags = buildingManager.m_buildings.m_buffer[(Int32)m_mainGate].m_flags;
                if ((flags & Building.Flags.Active) != Building.Flags.None)
                {
                    if ((flags & Building.Flags.RateReduced) != Building.Flags.None)
                    {
                        processingFactor = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_processingRateFactor;
                        processingFactor = (100 + processingFactor) / 2;
                        pollutionFactor = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_pollutionFactor;
                        pollutionFactor = (100 + pollutionFactor) / 2;
                    }
                    else
                    {
                        processingFactor = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_processingRateFactor;
                        pollutionFactor = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_pollutionFactor;
                    }
                }
                else
                {
                    processingFactor = 100;
                    pollutionFactor = 100;
                }
            }
            else
            {
                processingFactor = 100;
                pollutionFactor = 100;
            }
        }
        else
        {
            processingFactor = 100;
            pollutionFactor = 100;
        }
        // Finally, processing is raised by m_finalWorkEfficiencyDelta percent, rounded. Example:
        // 130 with a delta of 10 gives (14300 + 50) / 100 = 143.
        processingFactor = (processingFactor * (100 + m_finalWorkEfficiencyDelta) + 50) / 100;
    }

    /// <summary>
    /// Raises the level by one and then handles the effects per group. Park buildings, industry
    /// buildings and airport buildings in the area get level-up notices, and industry buildings are
    /// upgraded when m_parkLevel is Level3 or Level5. An airport at Level3 requests an achievement.
    /// Finally the group's effect is played and names are refreshed.
    /// </summary>
    public void LevelUp(Byte parkID)
    {
        // Passes for non-airports below Level5, or for any type below Level3. Example: an airport
        // at Level3 fails both parts, so nothing happens.
        if ((!IsAirport && m_parkLevel < ParkLevel.Level5) || m_parkLevel < ParkLevel.Level3)
        {
            DistrictManager districtManager = DistrictManager.instance;
            districtManager.SetParkTypeLevel(parkID, m_parkType, m_parkLevel + 1);
            BuildingManager buildingManager = BuildingManager.instance;

            if (IsPark)
            {
                FastList<ushort> buildings = buildingManager.GetServiceBuildings(ItemClass.Service.Beautification);
                for (Int32 i = 0; i < buildings.m_size; i++)
                {
                    ushort buildingID = buildings.m_buffer[i];
                    Byte park = districtManager.GetPark(buildingManager.m_buildings.m_buffer[(Int32)buildingID].m_position);

                    if (park == parkID)
                    {
                        BuildingInfo info = buildingManager.m_buildings.m_buffer[(Int32)buildingID].Info;
                        if (info != null)
                        {
                            if ((info.m_buildingAI is ParkGateAI) || (info.m_buildingAI is ParkBuildingAI))
                            {
                                Vector3 position = buildingManager.m_buildings.m_buffer[(Int32)buildingID].m_position;
                                position.y += info.m_size.y;
                                NotificationManager.instance.AddEvent(NotificationEvent.Type.PlayerLevelUp, position, 1f);
                            }
                        }
                    }
                }
            }
            else if (IsIndustry)
            {
                FastList<ushort> buildings = buildingManager.GetServiceBuildings(ItemClass.Service.PlayerIndustry);
                for (Int32 i = 0; i < buildings.m_size; i++)
                {
                    ushort buildingID = buildings.m_buffer[i];
                    Byte park = districtManager.GetPark(buildingManager.m_buildings.m_buffer[(Int32)buildingID].m_position);

                    if (park == parkID)
                    {
                        BuildingInfo info = buildingManager.m_buildings.m_buffer[(Int32)buildingID].Info;
                        if (info != null)
                        {
                            if ((info.m_buildingAI is MainIndustryBuildingAI) || (info.m_buildingAI is IndustryBuildingAI) || (info.m_buildingAI is WarehouseAI))
                            {
                                if (m_parkLevel == ParkLevel.Level3 || m_parkLevel == ParkLevel.Level5)
                                {
                                    // UpgradeBuilding may swap the building's info, so Info is
                                    // read again to place the notice at the new building's height.
                                    if (buildingManager.UpgradeBuilding(buildingID, false))
                                    {
                                        info = buildingManager.m_buildings.m_buffer[(Int32)buildingID].Info;
                                    }
                                }
                                Vector3 position = buildingManager.m_buildings.m_buffer[(Int32)buildingID].m_position;
                                position.y += info.m_size.y;
                                NotificationManager.instance.AddEvent(NotificationEvent.Type.PlayerLevelUp, position, 1f);
                            }
                        }
                    }
                }
            }
            else if (IsAirport)
            {
                FastList<ushort> buildings = buildingManager.GetServiceBuildings(ItemClass.Service.PublicTransport);
                for (Int32 i = 0; i < buildings.m_size; i++)
                {
                    ushort targetBuilding = buildings.m_buffer[i];
                    Byte park = districtManager.GetPark(buildingManager.m_buildings.m_buffer[targetBuilding].m_position);

                    if (park == parkID)
                    {
                        BuildingInfo info = buildingManager.m_buildings.m_buffer[targetBuilding].Info;
                        if (info != null)
                        {
                            if ((info.m_buildingAI is AirportEntranceAI) ||
                                (info.m_buildingAI is AirportAuxBuildingAI) ||
                                (info.m_buildingAI is AirportGateAI) ||
                                (info.m_buildingAI is AirportCargoGateAI))
                            {
                                Vector3 position = buildingManager.m_buildings.m_buffer[targetBuilding].m_position;
                                position.y += info.m_size.y;
                                NotificationManager.instance.AddEvent(NotificationEvent.Type.PlayerLevelUp, position, 1f);
                            }
                        }
                    }
                }

                if (m_parkLevel == ParkLevel.Level3)
                {
                    ThreadHelper.dispatcher.Dispatch(
                        delegate ()
                    {
                        SteamHelper.UnlockAchievement("AirlineTycoon");
                    }
                    );
                }
            }

            if (districtManager.m_properties != null)
            {
                // Industry and airport areas each have their own effect; every other group uses
                // the park effect.
                EffectInfo effect = this.IsIndustry ? districtManager.m_properties.m_industryLevelupEffect : this.IsAirport ? districtManager.m_properties.m_airportLevelupEffect : districtManager.m_properties.m_parkLevelupEffect;
                if (effect != null)
                {
                    InstanceID instance = new InstanceID();
                    instance.Park = parkID;

                    EffectInfo.SpawnArea spawnArea = new EffectInfo.SpawnArea(m_nameLocation, Vector3.up, 100f);
                    EffectManager.instance.DispatchEffect(effect, instance, spawnArea, Vector3.zero, 0f, 1f, AudioManager.instance.DefaultGroup);
                }
            }

            districtManager.ParkNamesModified();
        }
    }

    /// <summary>
    /// Clamps into the UInt16 range before storing, so a negative level becomes 0 and a huge one
    /// becomes 65535.
    /// </summary>
    public void SetMaintenanceLevel(Int32 current)
    {
        current = Mathf.Clamp(current, 0, ushort.MaxValue);
        m_condition = (ushort)current;
    }

    public void AddEntertainment(Int32 amount)
    {
        // Saturating add: with 65500 already stored, adding 100 adds only 35.
        amount = Mathf.Min(amount, ushort.MaxValue - m_tempEntertainmentAccumulation);
        m_tempEntertainmentAccumulation += (ushort)amount;
    }

    public void AddAttractiveness(Int32 amount) {
        amount = Mathf.Min(amount, ushort.MaxValue - m_tempAttractivenessAccumulation);
        m_tempAttractivenessAccumulation += (ushort)amount;
    }

    /// <summary>
    /// Same saturation as AddEntertainment, applied to the worker counter.
    /// </summary>
    public void AddWorkers(Int32 number)
    {
        number = Mathf.Min(number, ushort.MaxValue - m_tempWorkerCount);
        m_tempWorkerCount += (ushort)number;
    }

    /// <summary>
    /// Drops the cached resource indexes so the next step rebuilds them for the new shape. For
    /// pedestrian zones it also sets m_zonesDirty.
    /// </summary>
    public void SetDirty()
    {
        m_resourceIndexes = null;
        if (IsPedestrianZone)
        {
            SetPedestrianZoneDirty();
        }
    }

    public Boolean IsIndustry
    {
        get
        {
            return IsIndustryType(m_parkType);
        }
    }

    //pre-condition to deal with the temp level feature of Buildings
    public static Boolean IsIndustryType(ParkType type)
    {
        return (type == ParkType.Industry || type == ParkType.Farming || type == ParkType.Forestry || type == ParkType.Ore || type == ParkType.Oil);
    }

    /// <summary>
    /// The worker count is taken over only while the main gate is active, so an inactive gate keeps
    /// the last final value. On the late frames of each cycle the material data is added to the
    /// entry at index 0 and then updated and reset; on other steps only ResetBuffers runs. A
    /// level-up needs the current level's production and worker thresholds and an active main gate.
    /// </summary>
    private void IndustrySimulationStep(Byte parkID)
    {
        DistrictManager districtManager = DistrictManager.instance;
        m_finalGateCount = m_tempGateCount;

        if (m_mainGate != 0 && (BuildingManager.instance.m_buildings.m_buffer[m_mainGate].m_flags & Building.Flags.Active) != Building.Flags.None)
        {
            m_finalWorkerCount = m_tempWorkerCount;
        }

        m_tempGateCount = 0;
        m_tempWorkerCount = 0;
        m_finalWorkEfficiencyDelta = m_tempWorkEfficiencyDelta;
        m_finalStorageDelta = m_tempStorageDelta;
        m_tempWorkEfficiencyDelta = 0;
        m_tempStorageDelta = 0;

        if ((SimulationManager.instance.m_currentFrameIndex & 4095u) >= 3840u)
        {
            // Add must run before Update and Reset, because those two change this area's values.
            districtManager.m_parks.m_buffer[0].m_grainData.Add(ref m_grainData);
            districtManager.m_parks.m_buffer[0].m_logsData.Add(ref m_logsData);
            districtManager.m_parks.m_buffer[0].m_oreData.Add(ref m_oreData);
            districtManager.m_parks.m_buffer[0].m_oilData.Add(ref m_oilData);
            districtManager.m_parks.m_buffer[0].m_animalProductsData.Add(ref m_animalProductsData);
            districtManager.m_parks.m_buffer[0].m_floursData.Add(ref m_floursData);
            districtManager.m_parks.m_buffer[0].m_paperData.Add(ref m_paperData);
            districtManager.m_parks.m_buffer[0].m_planedTimberData.Add(ref m_planedTimberData);
            districtManager.m_parks.m_buffer[0].m_petroleumData.Add(ref m_petroleumData);
            districtManager.m_parks.m_buffer[0].m_plasticsData.Add(ref m_plasticsData);
            districtManager.m_parks.m_buffer[0].m_glassData.Add(ref m_glassData);
            districtManager.m_parks.m_buffer[0].m_metalsData.Add(ref m_metalsData);
            districtManager.m_parks.m_buffer[0].m_luxuryProductsData.Add(ref m_luxuryProductsData);

            m_grainData.Update();
            m_logsData.Update();
            m_oreData.Update();
            m_oilData.Update();
            m_animalProductsData.Update();
            m_floursData.Update();
            m_paperData.Update();
            m_planedTimberData.Update();
            m_petroleumData.Update();
            m_plasticsData.Update();
            m_glassData.Update();
            m_metalsData.Update();
            m_luxuryProductsData.Update();

            m_grainData.Reset();
            m_logsData.Reset();
            m_oreData.Reset();
            m_oilData.Reset();
            m_animalProductsData.Reset();
            m_floursData.Reset();
            m_paperData.Reset();
            m_planedTimberData.Reset();
            m_petroleumData.Reset();
            m_plasticsData.Reset();
            m_glassData.Reset();
            m_metalsData.Reset();
            m_luxuryProductsData.Reset();
        }
        else
        {
            m_grainData.ResetBuffers();
            m_logsData.ResetBuffers();
            m_oreData.ResetBuffers();
            m_oilData.ResetBuffers();
            m_animalProductsData.ResetBuffers();
            m_floursData.ResetBuffers();
            m_paperData.ResetBuffers();
            m_planedTimberData.ResetBuffers();
            m_petroleumData.ResetBuffers();
            m_plasticsData.ResetBuffers();
            m_glassData.ResetBuffers();
            m_metalsData.ResetBuffers();
            m_luxuryProductsData.ResetBuffers();
        }

        if (m_parkLevel < ParkLevel.Level5 && districtManager.m_properties != null)
        {
            Int32 productionRequirement = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_productionLevelupRequirement;
            Int32 workerRequirement = districtManager.m_properties.m_parkProperties.m_industryLevelInfo[(Int32)m_parkLevel].m_workerLevelupRequirement;

            if (m_totalProductionAmount >= (UInt64)productionRequirement && m_finalWorkerCount >= workerRequirement && m_mainGate != 0 && (BuildingManager.instance.m_buildings.m_buffer[m_mainGate].m_flags & Building.Flags.Active) != Building.Flags.None)
            {
                this.LevelUp(parkID);
            }
        }
    }

    /// <summary>
    /// Adds into the matching material's temp consumption. Materials that are not listed are
    /// ignored. The amount is converted to unsigned before it is added.
    /// </summary>
    public void AddConsumptionAmount(TransferManager.TransferReason material, Int32 amount)
    {
        switch (material)
        {
            case TransferManager.TransferReason.Grain:
                m_grainData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Logs:
                m_logsData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Ore:
                m_oreData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Oil:
                m_oilData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.AnimalProducts:
                m_animalProductsData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Flours:
                m_floursData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Paper:
                m_paperData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.PlanedTimber:
                m_planedTimberData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Petroleum:
                m_petroleumData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Plastics:
                m_plasticsData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Glass:
                m_glassData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.Metals:
                m_metalsData.m_tempConsumption += (uint)amount;
                break;
            case TransferManager.TransferReason.LuxuryProducts:
                m_luxuryProductsData.m_tempConsumption += (uint)amount;
                break;
        }
    }

    public void AddProductionAmount(TransferManager.TransferReason material, Int32 amount) {
        // The lifetime total used for leveling up grows only while the main gate is active. The
        // per-material statistics below are counted either way.
        if (this.m_mainGate != 0 && (BuildingManager.instance.m_buildings.m_buffer[m_mainGate].m_flags & Building.Flags.Active) != Building.Flags.None) {
            m_totalProductionAmount += (uint)amount;
        }

        switch (material)
        {
            case TransferManager.TransferReason.Grain:
                m_grainData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Logs:
                m_logsData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Ore:
                m_oreData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Oil:
                m_oilData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.AnimalProducts:
                m_animalProductsData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Flours:
                m_floursData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Paper:
                m_paperData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.PlanedTimber:
                m_planedTimberData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Petroleum:
                m_petroleumData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Plastics:
                m_plasticsData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Glass:
                m_glassData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.Metals:
                m_metalsData.m_tempProduction += (uint)amount;
                break;
            case TransferManager.TransferReason.LuxuryProducts:
                m_luxuryProductsData.m_tempProduction += (uint)amount;
                break;
        }
    }

    /// <summary>
    /// Passes the stock, incoming amount and capacity to the material's statistics. Materials that
    /// are not listed are ignored.
    /// </summary>
    public void AddBufferStatus(TransferManager.TransferReason material, Int32 amount, Int32 incoming, Int32 capacity)
    {
        switch (material)
        {
            case TransferManager.TransferReason.Grain:
                m_grainData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Logs:
                m_logsData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Ore:
                m_oreData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Oil:
                m_oilData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.AnimalProducts:
                m_animalProductsData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Flours:
                m_floursData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Paper:
                m_paperData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.PlanedTimber:
                m_planedTimberData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Petroleum:
                m_petroleumData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Plastics:
                m_plasticsData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Glass:
                m_glassData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.Metals:
                m_metalsData.Add(amount, incoming, capacity);
                break;
            case TransferManager.TransferReason.LuxuryProducts:
                m_luxuryProductsData.Add(amount, incoming, capacity);
                break;
        }
    }

    /// <summary>
    /// Same material mapping as AddConsumptionAmount, written into the temp import field.
    /// </summary>
    public void AddImportAmount(TransferManager.TransferReason material, Int32 amount)
    {
        switch (material)
        {
            case TransferManager.TransferReason.Grain:
                m_grainData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Logs:
                m_logsData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Ore:
                m_oreData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Oil:
                m_oilData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.AnimalProducts:
                m_animalProductsData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Flours:
                m_floursData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Paper:
                m_paperData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.PlanedTimber:
                m_planedTimberData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Petroleum:
                m_petroleumData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Plastics:
                m_plasticsData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Glass:
                m_glassData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.Metals:
                m_metalsData.m_tempImport += (uint)amount;
                break;
            case TransferManager.TransferReason.LuxuryProducts:
                m_luxuryProductsData.m_tempImport += (uint)amount;
                break;
        }
    }

    /// <summary>
    /// Same material mapping as AddConsumptionAmount, written into the temp export field.
    /// </summary>
    public void AddExportAmount(TransferManager.TransferReason material, Int32 amount)
    {
        switch (material)
        {
            case TransferManager.TransferReason.Grain:
                m_grainData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Logs:
                m_logsData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Ore:
                m_oreData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Oil:
                m_oilData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.AnimalProducts:
                m_animalProductsData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Flours:
                m_floursData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Paper:
                m_paperData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.PlanedTimber:
                m_planedTimberData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Petroleum:
                m_petroleumData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Plastics:
                m_plasticsData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Glass:
                m_glassData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.Metals:
                m_metalsData.m_tempExport += (uint)amount;
                break;
            case TransferManager.TransferReason.LuxuryProducts:
                m_luxuryProductsData.m_tempExport += (uint)amount;
                break;
        }
    }

    public Boolean IsPedestrianZone
    {
        get
        {
            return IsPedestrianZoneType(m_parkType);
        }
    }

    public static Boolean IsPedestrianZoneType( ParkType type )
    {
        return type == ParkType.PedestrianZone;
    }

    /// <summary>
    /// Functioning means at least one gate or service point was counted in the last period.
    /// </summary>
    public Boolean isFunctioning => m_finalGateCount > 0;

    public Single normalizedLandValueBonus
    {
        get
        {
            // The happiness weight grows with population and reaches 0.5 at 200 people; the rest
            // of the weight goes to entertainment density. Example: 100 people give weights 0.25
            // and 0.75, so happiness 0.8 and entertainment 0.4 give 0.2 + 0.3 = 0.5.
            Single population = (Single)(totalWorkerCount + totalResidentCount);
            Single populationFactor = Mathf.Clamp01(population / 200f);
            Single happinessWeight = populationFactor * 0.5f;
            Single entertainmentWeight = 1f - happinessWeight;
            return Mathf.Clamp01(normalizedAverageHappiness * happinessWeight + normalizedEntertainmentPerCell * entertainmentWeight);
        }
    }

    /// <summary>
    /// Example: a normalized bonus of 0.5 gives 250.
    /// </summary>
    public Int32 landValueBonus => Mathf.RoundToInt(normalizedLandValueBonus * (Single)BALANCING_LANDVALUEBONUSFACTOR);

    public UInt32 totalWorkerCount => m_officeData.m_finalAliveWorkCount + m_industrialData.m_finalAliveWorkCount + m_commercialData.m_finalAliveWorkCount;

    public UInt32 totalResidentCount => m_residentialData.totalResidentCount;

    public UInt32 weeklyTouristCount => m_finalTouristCount;

    public UInt32 weeklyGoodsSold => m_finalGoodsSold;

    /// <summary>
    /// Returns 0 when nothing was recorded, which avoids a division by zero.
    /// </summary>
    public Single normalizedAverageHappiness => m_finalMaxHappinessAccumulation != 0u ? Mathf.Clamp01((Single)m_finalHappinessAccumulation / (Single)m_finalMaxHappinessAccumulation) : 0f;

    public Int32 pedestrianZoneMaintenanceCost
    {
        get
        {
            if (IsPedestrianZone)
            {
                // Example: 320 cells cost 320 / 16 * 100 * 0.625 = 1250. Areas that are not
                // pedestrian zones cost 0.
                return Mathf.RoundToInt(sizeInCells / 16f * 100f * CELL_MAINTANANCECOST);
            }
            return 0;
        }
    }

    /// <summary>
    /// Example: 40 entertainment on 200 cells gives 40 * 2000 / 200 = 400, which
    /// normalizedEntertainmentPerCell maps to 1.
    /// </summary>
    public Int32 entertainmentPerCell => m_finalEntertainmentAccumulation * 2000 / (Int32)sizeInCells;

    public Single normalizedEntertainmentPerCell => Mathf.Clamp01((Single)entertainmentPerCell / (Single)BALANCING_MAXENTERTAINMENTPERCELL);

    /// <summary>
    /// Vehicle categories that GetDeliveryCategories treats as cargo or garbage delivery.
    /// </summary>
    public static readonly VehicleInfo.VehicleCategory kCargoDeliveryVehicles = VehicleInfo.VehicleCategory.CargoTruck | VehicleInfo.VehicleCategory.CargoPlane | VehicleInfo.VehicleCategory.CargoShip | VehicleInfo.VehicleCategory.CargoTrain | VehicleInfo.VehicleCategory.PostTruck | VehicleInfo.VehicleCategory.BankTruck;
    public static readonly VehicleInfo.VehicleCategory kGarbageDeliveryVehicles = VehicleInfo.VehicleCategory.GarbageTruck;

    /// <summary>
    /// The table order defines the index used by every per-material array (m_materialRequest,
    /// m_materialSuggestion, m_tempIncome, m_finalImport and the others), so reordering or
    /// inserting rows changes what existing slots mean. Incoming offers are passive for every row.
    /// Outgoing offers are active for every row except garbage, mail and cash.
    /// </summary>
    public static PedestrianZoneTransferReason[] kPedestrianZoneTransferReasons = new PedestrianZoneTransferReason[]
    {
        new PedestrianZoneTransferReason
        {
            m_material = TransferManager.TransferReason.Garbage,
            m_deliveryCategory = DeliveryCategories.Garbage,
            m_vehicleCategory = VehicleInfo.VehicleCategory.GarbageTruck,
            m_activeIn= false,
            m_activeOut = false,
            m_averageTruckCapacity = DistrictPark.AIRPORT_TICKETPRICE_MAXVALUE
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Ore,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Coal,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Oil,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Petrol,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Grain,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Food,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Logs,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Lumber,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Goods,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.LuxuryProducts,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_averageTruckCapacity = 8000,
            m_activeOut = true,
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Mail,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.PostTruck,
            m_activeIn= false,
            m_activeOut = false,
            m_averageTruckCapacity = 50000,
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Fish,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Cash,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.BankTruck,
            m_activeIn= false,
            m_activeOut = false,
            m_averageTruckCapacity = 100000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.PlanedTimber,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Paper,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.AnimalProducts,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Petroleum,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Plastics,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Metals,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Glass,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        },
        new PedestrianZoneTransferReason {
            m_material = TransferManager.TransferReason.Flours,
            m_deliveryCategory = DeliveryCategories.Cargo,
            m_vehicleCategory = VehicleInfo.VehicleCategory.CargoTruck,
            m_activeIn= false,
            m_activeOut = true,
            m_averageTruckCapacity = 8000
        }
    };

    public static int pedestrianReasonsCount => kPedestrianZoneTransferReasons.Length;

    public static Boolean IsPedestrianReason(TransferManager.TransferReason material, out Int32 index)
    {
        // Linear search by material that returns the first matching row, or -1 and false for
        // materials not in the table.
        index = Array.FindIndex<PedestrianZoneTransferReason>(kPedestrianZoneTransferReasons, (PedestrianZoneTransferReason i) => i.m_material == material);
        return index >= 0;
    }

    /// <summary>
    /// Holds each delivery category of the table once. Its positions are the slots of
    /// m_randomServicePoints.
    /// </summary>
    public static DeliveryCategories[] kDeliveryCategories = ( from i in kPedestrianZoneTransferReasons select i.m_deliveryCategory ).Distinct().ToArray();

    public static Boolean IsServicePointDelivery( DeliveryCategories deliveryCategory, out Int32 index )
    {
        // The position in kDeliveryCategories. A combined value such as All matches no entry and
        // returns false.
        index = Array.IndexOf( kDeliveryCategories, deliveryCategory );
        return index >= 0;
    }

    public static DeliveryCategories GetDeliveryCategories(VehicleInfo.VehicleCategory vehicleCategory)
    {
        // A category mask can set both results; for example, a mask holding a cargo truck and a
        // garbage truck gives Cargo | Garbage.
        DeliveryCategories categories = DeliveryCategories.None;
        if ((vehicleCategory & kCargoDeliveryVehicles) != VehicleInfo.VehicleCategory.None)
        {
            categories |= DeliveryCategories.Cargo;
        }
        if ((vehicleCategory & kGarbageDeliveryVehicles) != VehicleInfo.VehicleCategory.None)
        {
            categories |= DeliveryCategories.Garbage;
        }
        return categories;
    }

    public Single normalizedCargoTruckCapacity => this.GetNormalizedVehicleCapacity( DeliveryCategories.Cargo );

    public Single normalizedGarbageTruckCapacity => this.GetNormalizedVehicleCapacity( DeliveryCategories.Garbage );

    /// <summary>
    /// The ratio of used to available traffic capacity over active service points that handle the
    /// category. Each point's usage is capped at its own limit, so one overloaded point cannot push
    /// the ratio past its share. Example: limits 100 and 50 with rates 120 and 10 give (100 + 10) /
    /// 150, about 0.73.
    /// </summary>
    private Single GetNormalizedVehicleCapacity( DeliveryCategories deliveryCategory )
    {
        if (m_finalGateCount > 0)
        {
            UInt32 totalTruckCapacity = 0;
            UInt32 usedTruckCapacity = 0;

            Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
            for (Int32 i = 0; i < m_finalGateCount; i++)
            {
                UInt16 buildingID = m_finalServicePointList[i];
                if ((buildings[buildingID].m_flags & Building.Flags.Active) == Building.Flags.None)
                {
                    continue;
                }

                ServicePointAI servicePointAI = buildings[buildingID].Info.m_buildingAI as ServicePointAI;
                if (servicePointAI == null || (servicePointAI.m_deliveryCategories & deliveryCategory) == DeliveryCategories.None)
                {
                    continue;
                }

                UInt32 maxCapacity = servicePointAI.GetTrafficLimit( deliveryCategory );

                totalTruckCapacity += maxCapacity;
                usedTruckCapacity += Math.Min( maxCapacity, servicePointAI.GetAvgTrafficRate(buildingID, ref buildings[buildingID], deliveryCategory) );
            }

            if (totalTruckCapacity > 0)
            {
                return Mathf.Clamp01((float)usedTruckCapacity / (float)totalTruckCapacity);
            }
        }
        return 0f;
    }

    public UInt32 totalCargoTruckCapacity => this.GetTotalResourceCapacity( DeliveryCategories.Cargo );

    public UInt32 totalGarbageTruckCapacity => this.GetTotalResourceCapacity( DeliveryCategories.Garbage );

    private UInt32 GetTotalResourceCapacity( DeliveryCategories deliveryCategory )
    {
        // Sums the traffic limits of the active service points, among the first m_finalGateCount
        // entries, that handle the category.
        UInt32 totalTruckCapacity = 0;
        if (m_finalGateCount > 0)
        {
            Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
            for (Int32 i = 0; i < m_finalGateCount; i++)
            {
                UInt16 buildingID = m_finalServicePointList[i];
                if ((buildings[buildingID].m_flags & Building.Flags.Active) == Building.Flags.None)
                {
                    continue;
                }

                ServicePointAI servicePointAI = buildings[buildingID].Info.m_buildingAI as ServicePointAI;
                if (servicePointAI == null || (servicePointAI.m_deliveryCategories & deliveryCategory) == DeliveryCategories.None)
                {
                    continue;
                }

                totalTruckCapacity += servicePointAI.GetTrafficLimit( deliveryCategory );
            }
        }
        return totalTruckCapacity;
    }

    public UInt32 totalGarbageFlow {
        get {
            // Sums last period's in and out amounts over the garbage rows only.
            UInt32 garbageFlow = 0;

            for (Int32 i = 0; i < pedestrianReasonsCount; i++) {
                TransferManager.TransferReason reason = kPedestrianZoneTransferReasons[i].m_material;

                if (reason != TransferManager.TransferReason.Garbage) {
                    continue;
                }

                garbageFlow += m_finalIncome[i] + m_finalOutcome[i];
            }

            return garbageFlow;
        }
    }

    public UInt32 totalCargoFlow {
        get {
            // Mail is divided by 1000 before it is added, so an in-plus-out of 25000 adds 25. Rows
            // not named in the switch, such as Cash, Paper or Metals, are not counted.
            UInt32 cargoFlow = 0;

            for (Int32 i = 0; i < pedestrianReasonsCount; i++) {
                switch (kPedestrianZoneTransferReasons[i].m_material) {
                    case TransferManager.TransferReason.Oil:
                    case TransferManager.TransferReason.Ore:
                    case TransferManager.TransferReason.Logs:
                    case TransferManager.TransferReason.Grain:
                    case TransferManager.TransferReason.Goods:
                    case TransferManager.TransferReason.Coal:
                    case TransferManager.TransferReason.Petrol:
                    case TransferManager.TransferReason.Food:
                    case TransferManager.TransferReason.LuxuryProducts:
                    case TransferManager.TransferReason.Fish:
                    case TransferManager.TransferReason.Lumber:
                        cargoFlow += m_finalIncome[i] + m_finalOutcome[i];
                        break;
                    case TransferManager.TransferReason.Mail:
                        cargoFlow += (m_finalIncome[i] + m_finalOutcome[i]) / 1000u;
                        break;
                }
            }

            return cargoFlow;
        }
    }

    public UInt32 cargoTruckTrafficRate => this.GetTrafficRate( DeliveryCategories.Cargo );

    public UInt32 garbageTruckTrafficRate => this.GetTrafficRate( DeliveryCategories.Garbage );

    public UInt32 GetTrafficRate( DeliveryCategories deliveryCategory )
    {
        // The sum of average traffic rates, each capped at its point's limit, over the active
        // points that handle the category.
        UInt32 usedTruckCapacity = 0;
        if (m_finalGateCount > 0)
        {
            Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
            for (Int32 i = 0; i < m_finalGateCount; i++)
            {
                UInt16 buildingID = m_finalServicePointList[i];
                if ((buildings[buildingID].m_flags & Building.Flags.Active) == Building.Flags.None)
                {
                    continue;
                }

                ServicePointAI servicePointAI = buildings[buildingID].Info.m_buildingAI as ServicePointAI;
                if (servicePointAI == null || (servicePointAI.m_deliveryCategories & deliveryCategory) == DeliveryCategories.None)
                {
                    continue;
                }

                UInt32 trafficRate = servicePointAI.GetAvgTrafficRate( buildingID, ref buildings[buildingID], deliveryCategory );
                UInt32 trafficLimit = servicePointAI.GetTrafficLimit( deliveryCategory );
                usedTruckCapacity += Math.Min( trafficRate, trafficLimit );
            }
        }
        return usedTruckCapacity;
    }

    public Boolean hasActiveCargoServicePoints => this.TryGetRandomServicePoint( DeliveryCategories.Cargo, out UInt16 _ );

    public Boolean hasActiveGarbageServicePoints => this.TryGetRandomServicePoint( DeliveryCategories.Garbage, out UInt16 _ );

    public UInt32 GetIncomeAmount(TransferManager.TransferReason material)
    {
        // Returns last period's amount for the material's row, or 0 for materials outside the
        // table.
        Int32 pedestrianReasonIndex;
        if (IsPedestrianReason(material, out pedestrianReasonIndex))
        {
            return m_finalIncome[pedestrianReasonIndex];
        }
        return 0;
    }

    public UInt32 GetOutcomeAmount(TransferManager.TransferReason material)
    {
        Int32 pedestrianReasonIndex;
        if (IsPedestrianReason(material, out pedestrianReasonIndex))
        {
            return m_finalOutcome[pedestrianReasonIndex];
        }
        return 0;
    }

    public DistrictPolicies.Specialization m_specializationPolicies;
    /// <summary>
    /// One queue per table row. m_materialRequest holds buildings waiting to receive that material,
    /// and m_materialSuggestion holds buildings with that material to give away. AddMaterialRequest
    /// and AddMaterialSuggestion keep each building at most once per queue.
    /// </summary>
    public Queue<UInt16>[] m_materialRequest;
    public Queue<UInt16>[] m_materialSuggestion;
    /// <summary>
    /// One service point per delivery category, indexed like kDeliveryCategories; 0 means none.
    /// </summary>
    public UInt16[] m_randomServicePoints;
    public DistrictParkPrivateData m_residentialData;
    public DistrictParkPrivateData m_commercialData;
    public DistrictParkPrivateData m_industrialData;
    public DistrictParkPrivateData m_officeData;
    public ZoneFocus m_zoneFocus;
    public Boolean m_zonesDirty;
    /// <summary>
    /// The temp list is filled during the step and copied into the final list at the start of
    /// PedestrianZoneSimulationStep. Only the first m_finalGateCount entries of the final list are
    /// meaningful.
    /// </summary>
    public UInt16[] m_tempServicePointList;
    public UInt16[] m_finalServicePointList;
    public UInt32[] m_tempIncome;
    public UInt32[] m_finalIncome;
    public UInt32[] m_tempOutcome;
    public UInt32[] m_finalOutcome;
    /// <summary>
    /// Per-row vehicle counts, each stopping at 255.
    /// </summary>
    public Byte[] m_tempImport;
    public Byte[] m_finalImport;
    public Byte[] m_tempExport;
    public Byte[] m_finalExport;
    public UInt32 m_tempGoodsSold;
    public UInt32 m_finalGoodsSold;

    public Boolean m_cargoServicePointExist;
    public Boolean m_garbageServicePointExist;

    /// <summary>
    /// Each step snapshots the service points, posts transfer offers for waiting buildings, counts
    /// importing and exporting vehicles, and charges maintenance. It closes the zone and happiness
    /// statistics, and rolls the per-row flows on this area's turn in a 16-slot rotation. It then
    /// refreshes map resources, picks a random service point per delivery category and checks an
    /// achievement.
    /// </summary>
    private void PedestrianZoneSimulationStep(Byte parkID) {
        SimulationManager simManager = SimulationManager.instance;
        DistrictManager districtManager = DistrictManager.instance;

        m_finalGateCount = m_tempGateCount;
        // The service point list is copied before the offer, import and export passes read it.
        // Only the first m_finalGateCount entries are valid.
        Array.Copy(m_tempServicePointList, m_finalServicePointList, m_finalGateCount);
        m_tempGateCount = 0;

        // The offer passes use m_cargoServicePointExist and m_garbageServicePointExist as computed
        // on the previous step; both are recomputed further down in this method.
        AddParkInOffers(parkID);
        AddParkOutOffers(parkID);

        CalculateImport(parkID);
        CalculateExport(parkID);

        var maintenanceCost = this.pedestrianZoneMaintenanceCost;
        // Charged on every step under the ServicePoint service, using the size-based cost.
        EconomyManager.instance.FetchResource(EconomyManager.Resource.Maintenance, maintenanceCost, ItemClass.Service.ServicePoint, ItemClass.SubService.None, ItemClass.Level.None);

        m_finalEntertainmentAccumulation = m_tempEntertainmentAccumulation;
        m_finalAttractivenessAccumulation = m_tempAttractivenessAccumulation;

        m_finalHappinessAccumulation = m_tempHappinessAccumulation;
        m_finalMaxHappinessAccumulation = m_tempMaxHappinessAccumulation;

        // The four zone data sets are updated from their temp values and then reset further down,
        // after the accumulators have been cleared.
        m_residentialData.Update();
        m_commercialData.Update();
        m_industrialData.Update();
        m_officeData.Update();

        m_tempEntertainmentAccumulation = 0;
        m_tempAttractivenessAccumulation = 0;
        m_tempHappinessAccumulation = 0;
        m_tempMaxHappinessAccumulation = 0;

        m_residentialData.Reset();
        m_commercialData.Reset();
        m_industrialData.Reset();
        m_officeData.Reset();

        // Bits 8 to 11 of the frame form a counter from 0 to 15 that advances every 256 frames,
        // and the low four bits of the id pick this area's slot. Example: area 21 rolls its flows
        // while the counter is 5.
        if ((simManager.m_currentFrameIndex >> 8 & 15u) == (ulong)(parkID & PARK_TYPE_COUNT))
        {
            for (Int32 i = 0; i < pedestrianReasonsCount; i++)
            {
                m_finalIncome[i] = m_tempIncome[i];
                m_finalOutcome[i] = m_tempOutcome[i];
                m_finalImport[i] = m_tempImport[i];
                m_finalExport[i] = m_tempExport[i];
                m_tempIncome[i] = 0;
                m_tempOutcome[i] = 0;
                m_tempImport[i] = 0;
                m_tempExport[i] = 0;
            }

            m_finalGoodsSold = m_tempGoodsSold;
            m_tempGoodsSold = 0;
        }

        if ((simManager.m_currentFrameIndex & 4095u) >= 3840u)
        {
            m_finalTouristCount = m_tempTouristCount;
            m_tempTouristCount = 0;
        }

        // A remembered random service point that is no longer in the final list is cleared, so a
        // removed building is not handed out.
        for (Int32 i = 0; i < m_randomServicePoints.Length; i++)
        {
            if (m_randomServicePoints[i] != 0)
            {
                Boolean found = false;
                for (Int32 j = 0; j < m_finalGateCount; j++)
                {
                    if (m_finalServicePointList[j] == m_randomServicePoints[i])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    m_randomServicePoints[i] = 0;
                }
            }
        }

        // Rates per cell use the same * 2000 / size form as entertainmentPerCell. Land value is
        // added only while the zone has a gate and a positive bonus.
        List<ImmaterialResourceManager.ParkAreaResource> resources = new List<ImmaterialResourceManager.ParkAreaResource>(3);
        if (m_finalEntertainmentAccumulation > 0)
        {
            Int32 entertainmentRate = this.entertainmentPerCell;
            resources.Add(new ImmaterialResourceManager.ParkAreaResource()
            {
                m_resource = ImmaterialResourceManager.Resource.Entertainment,
                m_rate = entertainmentRate,
            });
        }
        if (m_finalAttractivenessAccumulation > 0)
        {
            Int32 attractivenessRate = m_finalAttractivenessAccumulation * 2000 / (Int32)this.sizeInCells;
            resources.Add(new ImmaterialResourceManager.ParkAreaResource()
            {
                m_resource = ImmaterialResourceManager.Resource.Attractiveness,
                m_rate = attractivenessRate
            });
        }
        if (this.isFunctioning && landValueBonus > 0)
        {
            Int32 landValueRate = this.landValueBonus;
            resources.Add(new ImmaterialResourceManager.ParkAreaResource()
            {
                m_resource = ImmaterialResourceManager.Resource.LandValue,
                m_rate = landValueRate
            });
        }

        if (m_resourceIndexes == null)
        {
            // The zone's resource indexes are built for a 50 radius and cached until SetDirty.
            m_resourceIndexes = ImmaterialResourceManager.instance.GetParkAreaResourceIndexes(parkID, 50f);
        }
        ImmaterialResourceManager.instance.AddParkResource(m_resourceIndexes, resources, parkID, 50f);

        // Recomputed from scratch here, for the offer passes of the next step.
        m_cargoServicePointExist = false;
        m_garbageServicePointExist = false;
        for (Int32 i = 0; i < kDeliveryCategories.Length; i++)
        {
            var deliveryCategory = kDeliveryCategories[i];

            // recalculate random service points
            List<UInt16> availableBuildingIDs = new List<UInt16>();
            List<UInt16> criticalTrafficBuildingIDs = new List<UInt16>();

            // enumerate all available service points and those that are not reaching critical limit for cargo/garbage
            for (Int32 j = 0; j < m_finalGateCount; j++)
            {
                // Only active service points that handle the category being processed are
                // considered.
                UInt16 buildingID = m_finalServicePointList[j];
                ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;

                if (((servicePointAI.m_deliveryCategories & deliveryCategory) == DeliveryCategories.None) || ((BuildingManager.instance.m_buildings.m_buffer[buildingID].m_flags & Building.Flags.Active) == Building.Flags.None))
                {
                    continue;
                }

                if (servicePointAI != null)
                {
                    if ((servicePointAI.m_deliveryCategories & DeliveryCategories.Cargo) != DeliveryCategories.None)
                    {
                        m_cargoServicePointExist = true;
                    }
                    if ((servicePointAI.m_deliveryCategories & DeliveryCategories.Garbage) != DeliveryCategories.None)
                    {
                        m_garbageServicePointExist = true;
                    }

                    Int32 limit;
                    // Points with spare capacity are preferred. Points without spare capacity but
                    // below the critical limit are the fallback, and points at the critical limit
                    // are never picked.
                    if (servicePointAI.HasAvailableCapacity(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID], deliveryCategory, out limit))
                    {
                        availableBuildingIDs.Add(buildingID);
                    }
                    else
                    if (!servicePointAI.IsReachedCriticalTrafficLimit(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID], deliveryCategory))
                    {
                        criticalTrafficBuildingIDs.Add(buildingID);
                    }
                }
            }

            //if there are zero delivered points this command will reset the random point to zero 
            //but Cargo Truck AI reset this value automatically when set to simulate a random entry point a la vanilla's ECC

            // single elements - what's the actual use case?
            if (availableBuildingIDs.Count == 1)
            {
                m_randomServicePoints[i] = availableBuildingIDs[0];
            }
            else
            if (availableBuildingIDs.Count > 0)
            {
                // A uniform pick among the available points, drawn from the simulation randomizer.
                Int32 r = simManager.m_randomizer.Int32((UInt32)availableBuildingIDs.Count);
                m_randomServicePoints[i] = availableBuildingIDs[r];
            }
            else
            if (criticalTrafficBuildingIDs.Count == 1)
            {
                m_randomServicePoints[i] = criticalTrafficBuildingIDs[0];
            }
            else
            if (criticalTrafficBuildingIDs.Count > 0)
            {
                Int32 r = simManager.m_randomizer.Int32((UInt32)criticalTrafficBuildingIDs.Count);
                m_randomServicePoints[i] = criticalTrafficBuildingIDs[r];
            }
            else
            {
                // 0 when every point is at its critical limit or when no active point handles this
                // category.
                m_randomServicePoints[i] = 0;
            }
        }

        if (m_finalGateCount >= 5)
        {
            Int32 trashAchievement = 1;

            Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
            for (Int32 i = 0; i < m_finalGateCount; i++)
            {
                UInt16 buildingID = this.m_finalServicePointList[i];
                BuildingInfo info = buildings[buildingID].Info;
                if (info == null)
                {
                    continue;
                }

                // Only service points that handle garbage and nothing else are considered. The
                // loop stops after requesting the unlock once.
                ServicePointAI servicePointAI = info.m_buildingAI as ServicePointAI;
                if (servicePointAI != null)
                {
                    if (servicePointAI.m_deliveryCategories == DeliveryCategories.Garbage)
                    {
                        UInt32 trafficRate = servicePointAI.GetAvgTrafficRate(buildingID, ref buildings[buildingID], DeliveryCategories.Garbage);
                        if (trafficRate >= Math.Max(servicePointAI.m_garbageTrafficLimit, servicePointAI.m_garbageTrafficLimit))
                        {
                            trashAchievement++;
                        }
                    }
                }

                if (trashAchievement >= 5)
                {
                    ThreadHelper.dispatcher.Dispatch(
                        delegate ()
                    {
                        SteamHelper.UnlockAchievement("GarbageCollection");
                    }
                    );
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For each table row whose category has a service point: rechecks the queued buildings,
    /// keeping those still short of the material and summing their shortage. It then subtracts the
    /// loads already arriving in matching guest vehicles of the zone's service points. Whatever
    /// remains is posted as incoming offers at the zone's name position, in batches of up to ten
    /// requests.
    /// </summary>
    private void AddParkInOffers(Byte parkID)
    {
        // if no service point, cargo/garbage can't be fetched
        if (!m_cargoServicePointExist && !m_garbageServicePointExist) return;

        VehicleManager vm = VehicleManager.instance;
        Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;

        for (Int32 i = 0; i < kPedestrianZoneTransferReasons.Length; i++)
        {
            PedestrianZoneTransferReason reason = kPedestrianZoneTransferReasons[i];
            TransferManager.TransferReason material = reason.m_material;

            if ((reason.m_deliveryCategory == DeliveryCategories.Cargo && !m_cargoServicePointExist) || (reason.m_deliveryCategory == DeliveryCategories.Garbage && !m_garbageServicePointExist))
            {
                continue;
            }

            Int32 missing = 0;

            // Each queued building is visited once per call. Those still short are put back at the
            // end, so the queue keeps its order.
            Queue<UInt16> queue = m_materialRequest[i];
            Int32 count = queue.Count;
            if (count != 0)
            {
                for (Int32 j = 0; j < count; j++)
                {
                    UInt16 buildingID = queue.Dequeue();
                    // Turned-off buildings are dropped from the queue, not put back, so they have
                    // to request again later.
                    if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
                    {
                        continue;
                    }
                    Int32 amount = 0;
                    Int32 capacity = 0;
                    BuildingInfo info = buildings[buildingID].Info;
                    if (info == null)
                    {
                        continue;
                    }
                    info.m_buildingAI.GetMaterialAmount(buildingID, ref buildings[(Int32)buildingID], material, out amount, out capacity);
                    // The shortage is the free capacity; a full building leaves the queue.
                    Int32 missingAmount = Math.Max(capacity - amount, 0);
                    missing += missingAmount;
                    if (missingAmount > 0)
                    {
                        queue.Enqueue(buildingID);
                    }
                }
            }

            for (Int32 j = 0; j < m_finalGateCount && missing > 0; j++)
            {
                UInt16 buildingID = m_finalServicePointList[j];
                if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
                {
                    continue;
                }
                ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;
                if (servicePointAI == null || (servicePointAI.m_deliveryCategories & reason.m_deliveryCategory) == DeliveryCategories.None)
                {
                    continue;
                }
                UInt16 vehicle = buildings[(Int32)buildingID].m_guestVehicles;

                Int32 vehicleCount = 0;
                // The walk stops early once the shortage is covered. After 16384 links it logs an
                // error and stops, which guards against a list that loops back on itself.
                while (vehicle != 0 && missing > 0)
                {
                    if (vm.m_vehicles.m_buffer[(Int32)vehicle].m_transferType == (Byte)material)
                    {
                        VehicleInfo info = vm.m_vehicles.m_buffer[(Int32)vehicle].Info;
                        Int32 vehicleSize;
                        Int32 vehicleCapacity;
                        info.m_vehicleAI.GetSize(vehicle, ref vm.m_vehicles.m_buffer[(Int32)vehicle], out vehicleSize, out vehicleCapacity);
                        missing -= vehicleSize;
                    }
                    vehicle = vm.m_vehicles.m_buffer[(Int32)vehicle].m_nextGuestVehicle;
                    if (++vehicleCount > 16384)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }

            TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
            offer.Park = (byte)parkID;
            if (missing > 0)
            {
                offer.Position = m_nameLocation;
                offer.Active = reason.m_activeIn;
                offer.Amount = 1;
                // The request count is the shortage divided by the average truck load, rounded up,
                // and capped at ten per service point. Example: a shortage of 20000 at 8000 per
                // truck gives 3 requests at priority 5 in one offer. 25 requests at priority 7 go
                // out as 10, 10 and 5 with priorities 7, 6 and 5.
                Int32 requestCount = Math.Min((reason.m_averageTruckCapacity > 0) ? Mathf.CeilToInt((Single)missing / (Single)reason.m_averageTruckCapacity) : 1, m_finalGateCount * 10);
                Int32 priority = Math.Min(5 + (requestCount / 10), 7);
                for (Int32 j = 0; j < requestCount; j += 10)
                {
                    offer.Priority = Math.Max(priority - (j / 10), 3);
                    offer.Amount = Math.Min(requestCount - j, 10);
                    TransferManager.instance.AddIncomingOffer(material, offer);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of AddParkInOffers for material waiting to leave. The surplus is the stock held by
    /// queued buildings, reduced by the free space of matching guest vehicles already present. The
    /// remainder is posted as outgoing offers with the same batching and priorities.
    /// </summary>
    private void AddParkOutOffers(Byte parkID)
    {
        // if no service point, cargo/garbage can't be delivered
        if (!m_cargoServicePointExist && !m_garbageServicePointExist) return;

        VehicleManager vm = VehicleManager.instance;
        Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;

        for (Int32 i = 0; i < kPedestrianZoneTransferReasons.Length; i++)
        {
            PedestrianZoneTransferReason reason = kPedestrianZoneTransferReasons[i];
            TransferManager.TransferReason material = reason.m_material;

            if ((reason.m_deliveryCategory == DeliveryCategories.Cargo && !m_cargoServicePointExist) || (reason.m_deliveryCategory == DeliveryCategories.Garbage && !m_garbageServicePointExist))
            {
                continue;
            }

            Int32 missing = 0;

            Queue<UInt16> queue = m_materialSuggestion[i];
            Int32 count = queue.Count;
            if (count != 0)
            {
                for (Int32 j = 0; j < count; j++)
                {
                    UInt16 buildingID = queue.Dequeue();
                    if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
                    {
                        continue;
                    }
                    Int32 amount = 0;
                    Int32 capacity = 0;
                    BuildingInfo info = buildings[buildingID].Info;
                    if (info == null)
                    {
                        continue;
                    }
                    info.m_buildingAI.GetMaterialAmount(buildingID, ref buildings[(Int32)buildingID], material, out amount, out capacity);
                    // Stock counts here, not free capacity; a building with nothing left to give
                    // leaves the queue.
                    missing += amount;
                    if (amount > 0)
                    {
                        queue.Enqueue(buildingID);
                    }
                }
            }

            for (Int32 j = 0; j < m_finalGateCount && missing > 0; j++)
            {
                UInt16 buildingID = m_finalServicePointList[j];
                if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
                {
                    continue;
                }
                ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;
                if (servicePointAI == null || (servicePointAI.m_deliveryCategories & reason.m_deliveryCategory) == DeliveryCategories.None)
                {
                    continue;
                }
                UInt16 vehicle = buildings[(Int32)buildingID].m_guestVehicles;

                Int32 vehicleCount = 0;
                while (vehicle != 0 && missing > 0)
                {
                    if (vm.m_vehicles.m_buffer[(Int32)vehicle].m_transferType == (Byte)material)
                    {
                        VehicleInfo info = vm.m_vehicles.m_buffer[(Int32)vehicle].Info;
                        Int32 vehicleSize;
                        Int32 vehicleCapacity;
                        info.m_vehicleAI.GetSize(vehicle, ref vm.m_vehicles.m_buffer[(Int32)vehicle], out vehicleSize, out vehicleCapacity);
                        // Each matching vehicle's free space, capacity minus load, is taken off
                        // the surplus.
                        missing -= vehicleCapacity - vehicleSize;
                    }
                    vehicle = vm.m_vehicles.m_buffer[(Int32)vehicle].m_nextGuestVehicle;
                    if (++vehicleCount > 16384)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }

            TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
            offer.Park = (byte)parkID;
            if (missing > 0)
            {
                offer.Position = m_nameLocation;
                offer.Active = reason.m_activeOut;
                offer.Amount = 1;
                Int32 requestCount = Math.Min((reason.m_averageTruckCapacity > 0) ? Mathf.CeilToInt((Single)missing / (Single)reason.m_averageTruckCapacity) : 1, m_finalGateCount * 10);
                Int32 priority = Math.Min(5 + (requestCount / 10), 7);
                for (Int32 j = 0; j < requestCount; j += 10)
                {
                    offer.Priority = Math.Max(priority - (j / 10), 3);
                    offer.Amount = Math.Min(requestCount - j, 10);
                    TransferManager.instance.AddOutgoingOffer(material, offer);
                }
            }
        }
    }

    /// <summary>
    /// Walks the guest vehicles of each switched-on service point and counts importing vehicles per
    /// table row, stopping at 255 per row. The 16384-link guard stops a looping list.
    /// </summary>
    private void CalculateImport(Byte parkID)
    {
        Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
        Vehicle[] vehicles = VehicleManager.instance.m_vehicles.m_buffer;

        for (Int32 i = 0; i < m_finalGateCount; i++)
        {
            UInt16 buildingID = m_finalServicePointList[i];
            if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
            {
                continue;
            }
            ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;
            if (servicePointAI == null)
            {
                continue;
            }
            UInt16 vehicleID = buildings[(Int32)buildingID].m_guestVehicles;
            Int32 count = 0;
            while (vehicleID != 0 && (vehicles[(Int32)vehicleID].m_flags & (Vehicle.Flags.Importing)) != Vehicle.Flags.None)
            {
                TransferManager.TransferReason material = (TransferManager.TransferReason)vehicles[(Int32)vehicleID].m_transferType;
                Int32 index;
                if (IsPedestrianReason(material, out index))
                {
                    m_tempImport[index] = (Byte)Math.Min(m_tempImport[index] + 1, 255);
                }
                vehicleID = vehicles[(Int32)vehicleID].m_nextGuestVehicle;
                if (++count > 16384)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same as CalculateImport, but over each point's own vehicles that carry the Exporting flag.
    /// </summary>
    private void CalculateExport(Byte parkID)
    {
        Building[] buildings = BuildingManager.instance.m_buildings.m_buffer;
        Vehicle[] vehicles = VehicleManager.instance.m_vehicles.m_buffer;

        for (Int32 i = 0; i < m_finalGateCount; i++)
        {
            UInt16 buildingID = m_finalServicePointList[i];
            if ((buildings[buildingID].m_problems & Notification.Problem1.TurnedOff) != Notification.Problem1.None)
            {
                continue;
            }
            ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;
            if (servicePointAI == null)
            {
                continue;
            }
            UInt16 vehicleID = buildings[(Int32)buildingID].m_ownVehicles;
            Int32 count = 0;
            while (vehicleID != 0 && (vehicles[(Int32)vehicleID].m_flags & Vehicle.Flags.Exporting) != Vehicle.Flags.None)
            {
                TransferManager.TransferReason material = (TransferManager.TransferReason)vehicles[(Int32)vehicleID].m_transferType;
                Int32 index;
                if (IsPedestrianReason(material, out index))
                {
                    m_tempExport[index] = (Byte)Math.Min(m_tempExport[index] + 1, 255);
                }
                vehicleID = vehicles[(Int32)vehicleID].m_nextOwnVehicle;
                if (++count > 16384)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
        }
    }

    public void AddMaterialRequest(UInt16 buildingID, TransferManager.TransferReason material)
    {
        Int32 i;
        // Adds the building once per material queue; materials outside the table are ignored. The
        // duplicate check is a linear scan of the queue.
        if (IsPedestrianReason(material, out i) && m_materialRequest[i].All((UInt16 id) => id != buildingID))
        {
            m_materialRequest[i].Enqueue(buildingID);
        }
    }

    public void AddMaterialSuggestion(UInt16 buildingID, TransferManager.TransferReason material)
    {
        Int32 i;
        if (IsPedestrianReason(material, out i) && m_materialSuggestion[i].All((UInt16 id) => id != buildingID))
        {
            m_materialSuggestion[i].Enqueue(buildingID);
        }
    }

    /// <summary>
    /// Moves a delivered amount between the zone and its queued buildings. A positive delta is
    /// handed to requesting buildings in queue order until it is used up; a negative delta is taken
    /// from suggesting buildings. Each building's AI adjusts the value passed to it to what it
    /// actually moved, and the total moved is returned through amountDelta. Materials outside the
    /// table move nothing and return 0.
    /// </summary>
    public void ModifyMaterialBuffer(TransferManager.TransferReason material, ref Int32 amountDelta)
    {
        Int32 i;
        if (IsPedestrianReason(material, out i))
        {
            Int32 modifiedDelta = 0;
            if (amountDelta > 0)
            {
                Queue<UInt16> queue = m_materialRequest[i];
                // Visits each queued building at most once per call. Example: a delta of 10000
                // with two buildings short by 6000 and 8000 gives 6000 to the first and 4000 to
                // the second, returning 10000.
                for (Int32 k = queue.Count, j = 0; j < k && queue.Count > 0 && modifiedDelta < amountDelta; j++)
                {
                    Int32 localDelta = amountDelta - modifiedDelta;
                    Int32 localModDelta = localDelta;
                    UInt16 buildingID = queue.Dequeue();
                    BuildingInfo info = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info;
                    if (info == null)
                    {
                        continue;
                    }
                    info.m_buildingAI.ModifyMaterialBuffer(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID], material, ref localModDelta);
                    modifiedDelta += localModDelta;
                    if (localModDelta <= localDelta)
                    {
                        TransferManager.instance.RemoveIncomingOffer(material, new TransferManager.TransferOffer
                        {
                            Building = buildingID
                        });
                        continue;
                    }
                    queue.Enqueue(buildingID);
                }
            }
            else
            {
                Queue<UInt16> queue = m_materialSuggestion[i];
                for (Int32 k = queue.Count, j = 0; j < k && queue.Count > 0 && modifiedDelta > amountDelta; j++)
                {
                    Int32 localDelta = amountDelta - modifiedDelta;
                    Int32 localModDelta = localDelta;
                    UInt16 buildingID = queue.Dequeue();
                    BuildingInfo info = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info;
                    if (info == null)
                    {
                        continue;
                    }
                    info.m_buildingAI.ModifyMaterialBuffer(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID], material, ref localModDelta);
                    modifiedDelta += localModDelta;
                    if (localModDelta >= localDelta)
                    {
                        TransferManager.instance.RemoveOutgoingOffer(material, new TransferManager.TransferOffer
                        {
                            Building = buildingID
                        });
                        continue;
                    }
                    queue.Enqueue(buildingID);
                }
            }
            // Income grows by the amount taken in. Outcome is unsigned, so the negative delta is
            // subtracted, which adds its size.
            amountDelta = modifiedDelta;
            if (amountDelta > 0)
            {
                m_tempIncome[i] += (UInt32)amountDelta;
            }
            else
            {
                m_tempOutcome[i] -= (UInt32)amountDelta;
            }
        }
        else
        {
            amountDelta = 0;
        }
    }

    /// <summary>
    /// Moves material straight between the offering building and the zone's queues. The building's
    /// shortage (desired minus current) is passed as a negative delta to ModifyMaterialBuffer,
    /// which takes it from suggesting buildings, and whatever was moved is then given to the
    /// offering building. Example: a building holding 2000 of 8000 asks for -6000; if only 4000 is
    /// found, it receives 4000.
    /// </summary>
    public void StartLocalTransfer(TransferManager.TransferReason material, TransferManager.TransferOffer offer)
    {
        Int32 side, desired;
        BuildingAI buildingAI = BuildingManager.instance.m_buildings.m_buffer[offer.Building].Info.m_buildingAI;
        buildingAI.GetMaterialAmount(offer.Building, ref BuildingManager.instance.m_buildings.m_buffer[offer.Building], material, out side, out desired);
        Int32 delta = -(desired - side);
        ModifyMaterialBuffer(material, ref delta);
        delta = -delta;
        buildingAI.ModifyMaterialBuffer(offer.Building, ref BuildingManager.instance.m_buildings.m_buffer[offer.Building], material, ref delta);
    }

    public void AddResidentialData(ref Citizen.BehaviourData behaviour, Int32 happiness, Int32 homeCount, ItemClass.SubService subService)
    {
        // Adds the age counts, plus happiness weighted by home count. The max accumulator grows by
        // 100 per home, so normalizedAverageHappiness reads as average happiness out of 100.
        m_residentialData.m_tempChildCount += (UInt32)behaviour.m_childCount;
        m_residentialData.m_tempTeenCount += (UInt32)behaviour.m_teenCount;
        m_residentialData.m_tempYoungCount += (UInt32)behaviour.m_youngCount;
        m_residentialData.m_tempAdultCount += (UInt32)behaviour.m_adultCount;
        m_residentialData.m_tempSeniorCount += (UInt32)behaviour.m_seniorCount;
        m_tempHappinessAccumulation += ((UInt32)happiness * (UInt32)homeCount);
        m_tempMaxHappinessAccumulation += ((UInt32)BALANCING_MAXHAPPINESSPERCENT * (UInt32)homeCount);
    }

    public void AddCommercialData(ref Citizen.BehaviourData behaviour, Int32 happiness, Int32 workCount, Int32 aliveWorkCount, ItemClass.SubService subService)
    {
        // Same per-job weighting of happiness as for homes. The industrial and office methods
        // below do the same for their own data.
        m_commercialData.m_tempWorkCount += (UInt32)workCount;
        m_commercialData.m_tempAliveWorkCount += (UInt32)aliveWorkCount;
        m_tempHappinessAccumulation += ((UInt32)happiness * (UInt32)workCount);
        m_tempMaxHappinessAccumulation += ((UInt32)BALANCING_MAXHAPPINESSPERCENT * (UInt32)workCount);
    }

    public void AddIndustrialData(ref Citizen.BehaviourData behaviour, Int32 happiness, Int32 workCount, Int32 aliveWorkCount, ItemClass.SubService subService)
    {
        m_industrialData.m_tempWorkCount += (UInt32)workCount;
        m_industrialData.m_tempAliveWorkCount += (UInt32)aliveWorkCount;
        m_tempHappinessAccumulation += ((UInt32)happiness * (UInt32)workCount);
        m_tempMaxHappinessAccumulation += ((UInt32)BALANCING_MAXHAPPINESSPERCENT * (UInt32)workCount);
    }

    public void AddOfficeData(ref Citizen.BehaviourData behaviour, Int32 happiness, Int32 workCount, Int32 aliveWorkCount, ItemClass.SubService subService)
    {
        m_officeData.m_tempWorkCount += (UInt32)workCount;
        m_officeData.m_tempAliveWorkCount += (UInt32)aliveWorkCount;
        m_tempHappinessAccumulation += ((UInt32)happiness * (UInt32)workCount);
        m_tempMaxHappinessAccumulation += ((UInt32)BALANCING_MAXHAPPINESSPERCENT * (UInt32)workCount);
    }

    public void AddPedestrianZoneVisitor()
    {
        m_tempTouristCount += 1;
    }

    public static Boolean TryGetPedestrianReason(TransferManager.TransferReason material, out PedestrianZoneTransferReason reason)
    {
        Int32 index;
        if (IsPedestrianReason(material, out index))
        {
            reason = kPedestrianZoneTransferReasons[index];
            return true;
        }

        reason = default(PedestrianZoneTransferReason);
        return false;
    }

    public Boolean TryGetRandomServicePoint( DeliveryCategories deliveryCategory, out UInt16 buildingID )
    {
        // Returns the stored point for the category even when it is 0. Returns false only for None
        // or for a category not in kDeliveryCategories.
        Int32 index;
        if (deliveryCategory != DeliveryCategories.None && DistrictPark.IsServicePointDelivery( deliveryCategory, out index ))
        {
            buildingID = m_randomServicePoints[index];
            return true;
        }

        buildingID = 0;
        return false;
    }

    public void SetRandomServicePoint( DeliveryCategories deliveryCategory, UInt16 buildingID )
    {
        // Categories that are not in kDeliveryCategories are ignored.
        Int32 index;
        if (DistrictPark.IsServicePointDelivery( deliveryCategory, out index ))
        {
            m_randomServicePoints[index] = buildingID;
        }
    }

    public Boolean TryGetRandomServicePoint(TransferManager.TransferReason material, out UInt16 buildingID)
    {
        // Succeeds only when the stored point's AI is a ServicePointAI below its critical traffic
        // limit; otherwise buildingID is set to 0.
        PedestrianZoneTransferReason reason;
        if (TryGetPedestrianReason(material, out reason) && TryGetRandomServicePoint(reason.m_deliveryCategory, out buildingID))
        {
            ServicePointAI servicePointAI = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as ServicePointAI;
            if (servicePointAI != null && !servicePointAI.IsReachedCriticalTrafficLimit(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID], reason.m_deliveryCategory))
            {
                return true;
            }
        }

        buildingID = 0;
        return false;
    }

    public void SetPedestrianZoneDirty()
    {
        m_zonesDirty = true;
    }

    public static SportIndex SportsToSportsIndex( Sports sport ) {
        // Only single-bit values map; a combined mask such as Baseball | Football returns None.
        switch (sport) {
            case Sports.Baseball:
                return SportIndex.Baseball;

            case Sports.Basketball:
                return SportIndex.Basketball;

            case Sports.Football:
                return SportIndex.Football;

            case Sports.Swimming:
                return SportIndex.Swimming;

            case Sports.TrackAndField:
                return SportIndex.TrackAndField;

            default:
                return SportIndex.None;
        }
    }

    public static Sports SportIndexToSports( SportIndex sportIndex ) {
        // Count and None both map to Sports.None.
        switch (sportIndex) {
            case SportIndex.Baseball:
                return Sports.Baseball;

            case SportIndex.Basketball:
                return Sports.Basketball;

            case SportIndex.Football:
                return Sports.Football;

            case SportIndex.Swimming:
                return Sports.Swimming;

            case SportIndex.TrackAndField:
                return Sports.TrackAndField;

            default:
                return Sports.None;
        }
    }

    public const Int32 MAX_CHEERLEADING_BONUS = 25;
    /// <summary>
    /// AddArena compares the number of sports that have arenas with this value.
    /// </summary>
    public const Int32 AWAY_GAMES_COUNT = 5;
    /// <summary>
    /// The index order matches Team and the cases of VarsityIdentityToAgePhaseID.
    /// </summary>
    public static String[] VARSITY_IDENTITIES = {
        "Alligators",
        "Broncos",
        "Buccaneers",
        "Chirpers",
        "Eagles",
        "Lions",
        "Spartans"};

    /// <summary>
    /// GetWinProbability reads this many entries from m_coachHireTimes, so the array must be at
    /// least this long whenever the count is non-zero.
    /// </summary>
    public Byte m_coachCount;
    /// <summary>
    /// Budget per active arena. It drives cheerleading costs, win chance and the cheerleading
    /// attractiveness bonus.
    /// </summary>
    public Int32 m_cheerleadingBudget;
    public DateTime[] m_coachHireTimes;
    public Byte m_winProbability;
    public Int32 m_varsityIdentityIndex;
    public Color32 m_varsityColor;
    public Int32 m_lifetimeTrophies;
    public Int32 m_staticVarsityAttractivenessModifier;
    public Int32 m_dynamicVarsityAttractivenessModifier;
    public Sports m_sports;

    public static DistrictPolicies.Event TeamToEventPolicy( Team team ) {
        // Team values outside 0..6 give None.
        switch (team) {
            case Team.Team01:
                return DistrictPolicies.Event.Team01Ad;

            case Team.Team02:
                return DistrictPolicies.Event.Team02Ad;

            case Team.Team03:
                return DistrictPolicies.Event.Team03Ad;

            case Team.Team04:
                return DistrictPolicies.Event.Team04Ad;

            case Team.Team05:
                return DistrictPolicies.Event.Team05Ad;

            case Team.Team06:
                return DistrictPolicies.Event.Team06Ad;

            case Team.Team07:
                return DistrictPolicies.Event.Team07Ad;

            default:
                return DistrictPolicies.Event.None;
        }
    }

    // used year-oriented (future release probably too)
    public ulong FetchArenasUpkeep() {
        // Sums the final maintenance of every active arena of every sport, then scales the total
        // by 16 / 100; for example, 2500 becomes 400.
        ulong upkeep = 0;

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            FastList<UInt16> sportArenas = this.GetActiveArenas((SportIndex)i);
            if (sportArenas == null || sportArenas.m_size == 0) continue;
            for (int j = 0; j < sportArenas.m_size; j++) {
                UInt16 buildingID = sportArenas[j];
                VarsitySportsArenaAI arena = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as VarsitySportsArenaAI;
                if (arena == null) continue;

                upkeep += (ulong)arena.GetFinalMaintenanceCost(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID]);
            }
        }

        return upkeep * 16ul / 100ul;
    }

    public void AddArena(SportIndex sport, UInt16 arenaID) {
        // Creates the sport's list on first use. The achievement check counts sports, not arenas,
        // so it fires when arenas of five different sports have been added.
        FastList<UInt16> sportArenas;
        if (!m_arenas.TryGetValue(sport, out sportArenas)) {
            sportArenas = new FastList<UInt16>();
            m_arenas.Add(sport, sportArenas);
        }

        sportArenas.Add(arenaID);

        // statistics
        if (m_arenas.Count == DistrictPark.AWAY_GAMES_COUNT && SimulationManager.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
            ThreadHelper.dispatcher.Dispatch(() => SteamHelper.UnlockAchievement("VarsitySportsPatron"));
        }
    }

    public void ActivateArena(SportIndex sport, UInt16 arenaID) {
        // Creates the sport's active list on first use. The cheerleading bonus is computed before
        // and after the change, and the difference is applied to the static varsity
        // attractiveness.
        Int32 sumBefore = this.CalculateCheerleadingAttractivenessBonus();

        FastList<UInt16> sportArenas;
        if (!m_activeArenas.TryGetValue(sport, out sportArenas)) {
            sportArenas = new FastList<UInt16>();
            m_activeArenas.Add(sport, sportArenas);
        }
        sportArenas.Add(arenaID);

        Int32 sumAfter = this.CalculateCheerleadingAttractivenessBonus();
        Int32 sumDifference = sumAfter - sumBefore;
        this.ModifyStaticAttractiveness(sumDifference);
    }

    public void ReleaseArena(SportIndex sport, UInt16 arenaID) {
        // The sport key stays even when its list becomes empty, so m_arenas.Count still includes
        // that sport.
        FastList<UInt16> sportArenas;
        if (m_arenas.TryGetValue(sport, out sportArenas)) {
            sportArenas.Remove(arenaID);
        }
    }

    public void DeactivateArena(SportIndex sport, UInt16 arenaID) {
        Int32 sumBefore = CalculateCheerleadingAttractivenessBonus();

        FastList<UInt16> sportArenas;
        if (m_activeArenas.TryGetValue(sport, out sportArenas)) {
            sportArenas.Remove(arenaID);
        }

        Int32 sumAfter = CalculateCheerleadingAttractivenessBonus();
        Int32 sumDifference = sumAfter - sumBefore;
        this.ModifyStaticAttractiveness(sumDifference);
    }

    public FastList<UInt16> GetArenas(SportIndex sport) {
        // Returns a fresh empty list for a sport without arenas, so callers can read m_size
        // without a null check. Adding to that returned list registers nothing.
        FastList<UInt16> sportArenas;
        if (!m_arenas.TryGetValue(sport, out sportArenas)) {
            return new FastList<UInt16>();
        }

        return sportArenas;
    }

    public FastList<UInt16> GetActiveArenas(SportIndex sport) {
        FastList<UInt16> sportArenas;
        if (!m_activeArenas.TryGetValue(sport, out sportArenas)) {
            return new FastList<UInt16>();
        }

        return sportArenas;
    }

    public Int32 GetArenasCount() {
        Int32 total = 0;

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            FastList<UInt16> sportArenas = this.GetArenas((SportIndex)i);
            total += sportArenas.m_size;
        }

        return total;
    }

    public Int32 GetActiveArenasCount() {
        // Sums the active lists of every sport. Costs and policy charges in CampusSimulationStep
        // multiply by this count.
        Int32 total = 0;

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            FastList<UInt16> sportArenas = this.GetActiveArenas((SportIndex)i);
            total += sportArenas.m_size;
        }

        return total;
    }

    internal void SetVarsityIdentity(Byte park, Int32 value) {
        // Clears all seven team ad bits before setting the new one, so only the chosen team is
        // advertised. It then asks DistrictManager to recompute the hidden campus policies, and
        // releases the mascots of every varsity building in this park.
        this.m_varsityIdentityIndex = value;

        // update advertisement/policy
        this.m_eventPolicies &= ~(DistrictPolicies.Event.Team01Ad | DistrictPolicies.Event.Team02Ad | DistrictPolicies.Event.Team03Ad | DistrictPolicies.Event.Team04Ad | DistrictPolicies.Event.Team05Ad | DistrictPolicies.Event.Team06Ad | DistrictPolicies.Event.Team07Ad);
        this.m_eventPolicies |= DistrictPark.TeamToEventPolicy((DistrictPark.Team)value);
        DistrictManager.instance.RefreshHiddenCampusPolicies();

        // revert all coaches/mascots - they need to match the age group
        FastList<UInt16> services = BuildingManager.instance.GetServiceBuildings(ItemClass.Service.VarsitySports);
        for (Int32 i = 0; i < services.m_size; i++) {
            UInt16 buildingID = services[i];

            Byte park2 = DistrictManager.instance.GetPark(BuildingManager.instance.m_buildings.m_buffer[(Int32)buildingID].m_position);
            if (park == park2) {
                VarsitySportsArenaAI ai = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as VarsitySportsArenaAI;
                if (ai != null) {
                    ai.ReleaseMascots(buildingID, ref BuildingManager.instance.m_buildings.m_buffer[buildingID]);
                }
            }
        }
    }

    public void SetVarsityColor(Byte park, Color color) {
        // Stores the colour and pushes it to every registered arena of every sport. Entries with
        // id 0 are skipped.
        m_varsityColor = color;

        BuildingManager building = BuildingManager.instance;
        DistrictManager district = DistrictManager.instance;
        EventManager events = EventManager.instance;

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            if (m_arenas.ContainsKey((SportIndex)i)) {
                for (Int32 j = 0; j < m_arenas[(SportIndex)i].m_size; j++) {
                    UInt16 arenaID = m_arenas[(SportIndex)i][j];
                    if (arenaID != 0) {
                        VarsitySportsArenaAI ai = building.m_buildings.m_buffer[arenaID].Info.m_buildingAI as VarsitySportsArenaAI;
                        if (ai != null) {
                            ai.UpdateVarsityColor(arenaID, ref building.m_buildings.m_buffer[arenaID], color);
                        }
                    }
                }
            }
        }
    }

    private void SimulateVarsityAwayGame( Byte parkID ) {
        // Plays one away game for each sport that has at least one arena, recording a win or a
        // loss in the ledger. The draws use the shared simulation randomizer.
        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            SportIndex sport = (SportIndex)i;

            Boolean hasSport = this.GetArenas(sport).m_size != 0;
            if (!hasSport) continue;

            Boolean won = this.GetMatchResult(ref SimulationManager.instance.m_randomizer);
            if (won) {
                m_ledger.WriteMatchWon(parkID, sport);
            } else {
                m_ledger.WriteMatchLost(parkID, sport);
            }
        }
    }

    public float GetWinProbability( Int32 randomChanceModifier ) {
        // The chance in percent is the configured start value plus the random modifier, plus each
        // hired coach's tenure share, plus 0.014 per budget unit, plus 7 with FreeFanMerchandise,
        // clamped to 0..100. A coach adds 1/280 per day, capped at 1 after 280 days. Example:
        // start 40, modifier 3, one coach hired 140 days ago, a budget of 100 and the policy give
        // 40 + 3 + 0.5 + 1.4 + 7 = 51.9.
        float winchance = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_initialWinPercentageChance;

        // random chance modifier, not saved (Init probably would be required or once per year)
        winchance += randomChanceModifier;

        // coaches
        Byte coachCount = m_coachCount;
        float coachLevel = 0f;
        const float coachTiming = 1f / 280f;

        for (Int32 i = 0; i < coachCount; i++) {
            DateTime time = m_coachHireTimes[i];
            // Unfilled hire slots hold DateTime.MinValue and add nothing.
            if (time == DateTime.MinValue) {
                continue;
            }

            float days = Mathf.Clamp((SimulationManager.instance.m_currentGameTime - time).Days, 0, 280);
            float curVal = coachTiming * days;

            coachLevel += curVal;
        }

        winchance += coachLevel;

        // cheerleading
        const float cheerleadingBonus = 0.014f;
        winchance += this.m_cheerleadingBudget * cheerleadingBonus;

        // policies
        if ((this.m_parkPolicies & DistrictPolicies.Park.FreeFanMerchandise) != DistrictPolicies.Park.None) {
            winchance += 7.0f;
        }

        winchance = Mathf.Clamp(winchance, 0f, 100f);
        return winchance;
    }

    private Boolean GetMatchResult( ref Randomizer randomizer ) {
        // Draws the random modifier first and then a value below 10000, compared with the chance
        // times 100. A 51.9% chance therefore wins when the second draw is below 5190.
        Int32 randomChance = randomizer.Int32(0, DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_randomChanceModifier);
        var percentage = this.GetWinProbability(randomChance);

        var result = randomizer.Int32(10000u);
        if (result < percentage * 100f) {
            return true;
        }
        return false;
    }

    private void AssignTrophyPrizeMoney() {
        // Rounds the prize down to its leading digit for values below 1000000; larger values round
        // down to a multiple of 100000. Example: 3750 becomes 3000 and 75 becomes 70, while values
        // under 10 are kept. Each sport whose trophy was won last year then earns 100 times that
        // amount, recorded in the ledger and booked as reward income.
        var rawSum = this.GetPrizeSum();
        if (rawSum < 10) {
            //dont round to zero value
        } else if (rawSum < 100) {
            rawSum = (rawSum / 10) * 10;
        } else if (rawSum < 1000) {
            rawSum = (rawSum / 100) * 100;
        } else if (rawSum < 10000) {
            rawSum = (rawSum / 1000) * 1000;
        } else if (rawSum < 100000) {
            rawSum = (rawSum / 10000) * 10000;
        } else {
            rawSum = (rawSum / 100000) * 100000;
        }

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            if (rawSum > 0 && m_ledger.CheckIfTrophyWasWon(AcademicYear.Last, (SportIndex)i)) {
                // money
                m_ledger.WriteWinningsIncome((SportIndex)i, (UInt64)rawSum * 100ul);

                EconomyManager.instance.AddResource(
                            EconomyManager.Resource.RewardAmount, // Campus trophy is pure income
                            rawSum * 100,
                            ItemClass.Service.PlayerEducation,
                            this.CampusTypeToSubservice(),
                            ItemClass.Level.None);

                // chirper
                GenericGuide vsTrophyEarned = DistrictManager.instance.m_vsTrophyEarned;
                if (vsTrophyEarned != null) {
                    vsTrophyEarned.Activate(GuideManager.instance.m_properties.m_vsTrophyEarned);
                }
            }
        }
    }

    private Int32 GetPrizeSum() {
        // The prize rises by one step for each thousand students from 1000 to 8000. Above 8000 it
        // starts at nine steps plus one per further full thousand, so 9500 students give the
        // minimum plus 10 steps.
        var minimumDefaultPrize = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_minPrizePerTrophy;
        var priceStepPrize = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties.m_prizeStep;

        var studentCount = (Int32)this.m_studentCount;
        if (studentCount <= 1000)
            return minimumDefaultPrize;
        if (studentCount <= 2000)
            return (minimumDefaultPrize + priceStepPrize);
        if (studentCount <= 3000)
            return (minimumDefaultPrize + (priceStepPrize * 2));
        if (studentCount <= 4000)
            return (minimumDefaultPrize + (priceStepPrize * 3));
        if (studentCount <= AIRPORT_TICKETPRICE_DEFAULTVALUE)
            return (minimumDefaultPrize + (priceStepPrize * 4));
        if (studentCount <= 6000)
            return (minimumDefaultPrize + (priceStepPrize * 5));
        if (studentCount <= 7000)
            return (minimumDefaultPrize + (priceStepPrize * 6));
        if (studentCount <= 8000)
            return (minimumDefaultPrize + (priceStepPrize * 7));

        return (minimumDefaultPrize + ((priceStepPrize * 9) + ((studentCount - 8000) / 1000 * priceStepPrize)));
    }

    public void CalculateVarsityIncome( out UInt64 totalWinnings, out UInt64 totalTicketIncome, out UInt64 totalIncome ) {
        // Sums the current year's winnings and ticket income over all sports from the ledger.
        totalWinnings = 0;
        totalTicketIncome = 0;

        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            Byte arenaCount = 0;
            Byte cheerleadingCount = 0;
            Byte matchCount = 0;
            UInt64 winningsIncome = 0;
            UInt64 ticketIncome = 0;
            m_ledger.ReadVarsitySportsData(AcademicYear.Current, (SportIndex)i, ref arenaCount, ref matchCount, ref cheerleadingCount, ref winningsIncome, ref ticketIncome);
            totalWinnings += winningsIncome;
            totalTicketIncome += ticketIncome;
        }

        totalIncome = totalWinnings + totalTicketIncome;
    }

    public Int32 CalculateCheerleadingAttractivenessBonus() {
        // 0.05 per budget unit, rounded; a budget of 100 gives 5.
        float bonusPerBudgetUnit = 5f / 100f;
        float calculatedBonus = this.m_cheerleadingBudget * bonusPerBudgetUnit;
        return Mathf.RoundToInt(calculatedBonus);
    }

    public void CalculateVarsityAttractiveness( out Int32 wins, out Int32 losses, out Int32 cheerleading, out Int32 trophies, out Int32 sports, out Int32 total ) {
        Byte arenaCount = 0;
        Byte matchesWon = 0;
        Byte matchesLost = 0;
        UInt64 winningsIncome = 0;
        UInt64 ticketIncome = 0;
        for (Int32 i = 0; i < (Int32)SportIndex.Count; i++) {
            m_ledger.ReadVarsitySportsData(AcademicYear.Current, (SportIndex)i, ref arenaCount, ref matchesWon, ref matchesLost, ref winningsIncome, ref ticketIncome);
        }

        DistrictParkProperties.CampusProperties campusProps = DistrictManager.instance.m_properties.m_parkProperties.m_campusProperties;
        wins = arenaCount * campusProps.m_attractivenessBonusPerMatchWon;
        losses = matchesWon * campusProps.m_attractivenessBonusPerMatchWon;

        cheerleading = this.CalculateCheerleadingAttractivenessBonus();
        trophies = m_ledger.CalculateTrophyAttractivenessBonus();

        // Each sport that is enabled in m_sports and has an active arena adds
        // VarsitySportsArenaAI.CampusAttractiveness.
        sports = 0;
        Sports[] lookup = new Sports[] { Sports.Baseball, Sports.Basketball, Sports.Football, Sports.Swimming, Sports.TrackAndField };
        for (Int32 i = 0; i < lookup.Length; i++) {
            if ((m_sports & lookup[i]) != Sports.None && GetActiveArenas(SportsToSportsIndex(lookup[i])).m_size != 0) {
                sports += VarsitySportsArenaAI.CampusAttractiveness;
            }
        }

        total = wins + cheerleading + trophies + sports - losses;
    }

    public Int32 CalculateCoachingStaffCost() {
        // 1000 per coach, times 100; three coaches give 300000. CalculateVarsityExpenses divides
        // by 100 again for display.
        Int32 coachingBaseTop = 1000;
        Int32 coachingTotal = 0;

        for (Int32 i = 0; i < this.m_coachCount; i++) {
            coachingTotal += coachingBaseTop;
        }

        coachingTotal *= 100;
        return coachingTotal;
    }

    public UInt32 CalculatePolicyExpenses() {
        // Display figures: 5 per student for StudentHealthcare and 1 per student for FreeLunch, so
        // 1000 students with both give 6000.
        UInt32 policyExpenses = 0;
        DistrictPolicies.Park activePolicies = this.m_parkPolicies;

		if ((activePolicies & DistrictPolicies.Park.StudentHealthcare) != DistrictPolicies.Park.None) 
            policyExpenses += this.m_studentCount * 5u;

		if ((activePolicies & DistrictPolicies.Park.FreeLunch) != DistrictPolicies.Park.None) 
            policyExpenses += (this.m_studentCount);

        return policyExpenses;
    }

    // for year-based display only
    public void CalculateVarsityExpenses( out ulong upkeep, out Int32 coaching, out Int32 cheerleading, out Int32 policies, out ulong total ) {
        // Display totals only: arena upkeep, coaching, cheerleading per active arena, and 180 and
        // 200 per arena for the two varsity policies. Nothing is charged here.
        upkeep = this.FetchArenasUpkeep();
        coaching = this.CalculateCoachingStaffCost() / 100;
        Int32 totalArenas = this.GetActiveArenasCount();
        cheerleading = this.m_cheerleadingBudget * totalArenas;

        policies = 0;
        DistrictPolicies.Park activePolicies = this.m_parkPolicies;
        if ((activePolicies & DistrictPolicies.Park.FreeFanMerchandise) != DistrictPolicies.Park.None) {
            policies += 180 * totalArenas;
        }

        if ((activePolicies & DistrictPolicies.Park.VarsitySportsAds) != DistrictPolicies.Park.None) {
            policies += 200 * totalArenas;
        }
        
        total = upkeep + (ulong) coaching + (ulong) cheerleading + (ulong) policies;
    }
}
