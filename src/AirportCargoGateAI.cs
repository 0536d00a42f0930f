/*
 * Runs a cargo station that has to sit inside an airport area and relies on that area's gate
 * building. Most methods first find the park at the building's position and treat any non-airport
 * park as none. The simulation handlers then use the park's random gate, or its main gate if no
 * random gate is set; with no gate they fall back to the base cargo station. Lifecycle overrides
 * add or remove the building from the park's airport building registry, and placement reports an
 * error outside an airport area. Each step, dead citizens, crime, garbage and mail are moved to
 * the gate and electricity is drawn at the gate's position, while SimulationStep's
 * SecondaryLoading flag drives the loading render state.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;

/// <summary>
/// Derives from CargoStationAI and overrides its lifecycle, simulation, access and rendering hooks
/// so the station works as part of an airport area rather than on its own.
/// </summary>
public class AirportCargoGateAI : CargoStationAI
{
	/// <summary>
	/// Picks the overlay colour for the tourism and electricity info views and leaves every other
	/// mode to the base class.
	/// </summary>
	public override Color GetColor (ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		switch (infoMode) {
		case InfoManager.InfoMode.Tourism:
			// Only the default tourism sub-mode is coloured; every other tourism sub-mode gets the
			// neutral colour.
			if (subInfoMode == InfoManager.SubInfoMode.Default) {
				// Tourism colour uses the larger of the two export counters, so m_tempExport 3 and
				// m_finalExport 7 tint by 7; both zero gives neutral.
				if (data.m_tempExport != 0 || data.m_finalExport != 0) {
					return CommonBuildingAI.GetTourismColor (Mathf.Max ((int)data.m_tempExport, (int)data.m_finalExport));
				}
				return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
			}
			return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
		case InfoManager.InfoMode.Electricity:
			// When an airport gate exists, power status is read at the gate's position, which is
			// where HandleCommonConsumption fetches electricity.
			if (ShowConsumption (buildingID, ref data)) {
				byte park = Singleton<DistrictManager>.instance.GetPark (data.m_position);
				// A park that is not an airport is treated as no park, the same normalisation used
				// throughout this class.
				if (park != 0 && !Singleton<DistrictManager>.instance.m_parks.m_buffer [(int)park].IsAirport) {
					park = 0;
				}
				ushort gateID = 0;
				if (park != 0) {
					// The random gate is preferred; the main gate is used only when no random gate
					// is set.
					gateID = Singleton<DistrictManager>.instance.m_parks.m_buffer [(int)park].m_randomGate;
					if (gateID == 0) {
						gateID = Singleton<DistrictManager>.instance.m_parks.m_buffer [(int)park].m_mainGate;
					}
				}
				// Without a gate the building's own position is checked instead.
				Vector3 position = (gateID != 0) ? Singleton<BuildingManager>.instance.m_buildings.m_buffer [(int)gateID].m_position : data.m_position;
				bool powered;
				Singleton<ElectricityManager>.instance.CheckElectricity (position, out powered);
				if (powered) {
					Color targetColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties [(int)infoMode].m_targetColor;
					// Alpha is zeroed on both the powered and the unpowered colour.
					targetColor.a = 0f;
					return targetColor;
				}
				Color negativeColor = Singleton<InfoManager>.instance.m_properties.m_modeProperties [(int)infoMode].m_negativeColor;
				negativeColor.a = 0f;
				return negativeColor;
			}
			// Buildings whose consumption is not shown get the neutral colour.
			return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
		default:
			return base.GetColor (buildingID, ref data, infoMode, subInfoMode);
		}
	}

	/// <summary>
	/// Only plane-class stations get the active flights line placed before the base stats; every
	/// other sub-service shows the base stats unchanged.
	/// </summary>
	public override string GetLocalizedStats(ushort buildingID, ref Building data)
    {
        if (this.m_transportInfo.m_class.m_subService != ItemClass.SubService.PublicTransportPlane)
        {
            return base.GetLocalizedStats(buildingID, ref data);
        }
        // The flight count comes from AirportGateAI's static helper, applied to this building's
        // own ID and data.
        int activeFlightsCount = AirportGateAI.GetActiveFlightsCount(buildingID, ref data);
        string result = LocaleFormatter.FormatGeneric("AIINFO_ACTIVE_FLIGHTS", new object[]
        {
			activeFlightsCount
        }) + System.Environment.NewLine;
        return result + base.GetLocalizedStats(buildingID, ref data);
    }
    /// <summary>
    /// Returns the airport park containing the building, or 0 when the position lies in no park or
    /// in a non-airport park.
    /// </summary>
    public byte GetArea(ushort buildingID, ref Building data)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        return park;
    }
    /// <summary>
    /// Runs base creation first, then registers the building as an airport building of its park and
    /// asks the district manager to re-evaluate airport building requirements.
    /// </summary>
    override public void CreateBuilding(ushort buildingID, ref Building data)
    {
        base.CreateBuilding(buildingID, ref data);
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        // Registration also happens when park resolves to 0, so it stays paired with the removal
        // in ReleaseBuilding, which resolves the park the same way.
        districtManager.AddParkBuilding(park, this.m_info, DistrictPark.ParkType.Airport);
        Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements();
    }

    /// <summary>
    /// Re-registers the building with its park after loading; unlike CreateBuilding it does not
    /// refresh airport requirements.
    /// </summary>
    public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
    {
        base.BuildingLoaded(buildingID, ref data, version);
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        districtManager.AddParkBuilding(park, this.m_info, DistrictPark.ParkType.Airport);
    }

    /// <summary>
    /// Moves the registration from the old park to the new one, each normalised to 0 when it is not
    /// an airport. The not-in-airport notification is shown whenever the new park resolves to 0 and
    /// cleared otherwise.
    /// </summary>
    public override void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        if (oldPark != 0 && !districtManager.m_parks.m_buffer[(int)oldPark].IsAirport)
        {
            oldPark = 0;
        }
        if (newPark != 0 && !districtManager.m_parks.m_buffer[(int)newPark].IsAirport)
        {
            newPark = 0;
        }
        if (newPark == 0)
        {
            this.AddAreaNotification(buildingID, ref data);
        }
        else
        {
            this.RemoveAreaNotification(buildingID, ref data);
        }
        // The old park is unregistered before the new one is registered; when both resolve to 0
        // both calls still run against park 0.
        districtManager.RemoveParkBuilding(oldPark, this.m_info, DistrictPark.ParkType.Airport);
        districtManager.AddParkBuilding(newPark, this.m_info, DistrictPark.ParkType.Airport);
    }

    /// <summary>
    /// Adds NotInAirportArea and pushes a notification update only when the problem set actually
    /// changed, so repeated calls change nothing further.
    /// </summary>
    private void AddAreaNotification(ushort buildingID, ref Building data)
    {
        Notification.ProblemStruct oldProblems = data.m_problems;
        // AddProblems returns a new set without touching data, which lets old and new be compared
        // before anything is written back.
        Notification.ProblemStruct newProblems = Notification.AddProblems(data.m_problems, Notification.Problem1.NotInAirportArea);
        if (oldProblems != newProblems)
        {
            data.m_problems = newProblems;
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, oldProblems, newProblems);
        }
    }

    /// <summary>
    /// Mirror of AddAreaNotification: clears NotInAirportArea and updates notifications only on a
    /// real change.
    /// </summary>
    private void RemoveAreaNotification(ushort buildingID, ref Building data)
    {
        Notification.ProblemStruct oldProblems = data.m_problems;
        Notification.ProblemStruct newProblems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.NotInAirportArea);
        if (oldProblems != newProblems)
        {
            data.m_problems = newProblems;
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, oldProblems, newProblems);
        }
    }

    /// <summary>
    /// Undoes CreateBuilding in four steps. It unregisters from the park found at the current
    /// position, releases walking beautification-service citizen instances and runs the base
    /// release. It refreshes airport requirements last, once the building has gone.
    /// </summary>
    override public void ReleaseBuilding(ushort buildingID, ref Building data)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        districtManager.RemoveParkBuilding(park, this.m_info, DistrictPark.ParkType.Airport);
        this.ReleaseWorkers(buildingID, ref data);
        base.ReleaseBuilding(buildingID, ref data);
        Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements();
    }
    /// <summary>
    /// Unregisters from the park at the old position once base relocation has started.
    /// EndRelocating registers again at the new position, so the two calls have to bracket a move.
    /// </summary>
    public override void BeginRelocating(ushort buildingID, ref Building data)
    {
        base.BeginRelocating(buildingID, ref data);
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        districtManager.RemoveParkBuilding(park, this.m_info, DistrictPark.ParkType.Airport);
    }

    /// <summary>
    /// Registers with the park found at the new position after base relocation completes.
    /// </summary>
    public override void EndRelocating(ushort buildingID, ref Building data)
    {
        base.EndRelocating(buildingID, ref data);
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
        byte park = districtManager.GetPark(data.m_position);
        if (park != 0 && !districtManager.m_parks.m_buffer[(int)park].IsAirport)
        {
            park = 0;
        }
        districtManager.AddParkBuilding(park, this.m_info, DistrictPark.ParkType.Airport);
    }

    /// <summary>
    /// Scans owned and guest vehicles for one stopped behind the spawn point, records the result in
    /// SecondaryLoading, then runs the base cargo simulation.
    /// </summary>
    override public void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        // Spawn point in world space; its offset from the building centre gives the direction used
        // to tell which side of it a vehicle is on.
        Vector3 spawnPosition = buildingData.CalculatePosition(this.m_spawnPosition);
        Vector3 spawnDirection = spawnPosition - buildingData.m_position;
        bool vehicleWaiting = false;
        VehicleManager vehicleManager = Singleton<VehicleManager>.instance;
        ushort vehicleID = buildingData.m_ownVehicles;
        int counter = 0;
        while (vehicleID != 0)
        {
            Vehicle.Flags flags = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_flags;
            // Only vehicles that are both spawned and stopped, and share this station's transport
            // sub-service, can count as waiting.
            flags &= (Vehicle.Flags.Spawned | Vehicle.Flags.Stopped);
            if (flags == (Vehicle.Flags.Spawned | Vehicle.Flags.Stopped) && vehicleManager.m_vehicles.m_buffer[(int)vehicleID].Info.m_class.m_subService == this.m_transportInfo.m_class.m_subService)
            {
                Vector3 lastFramePosition = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].GetLastFramePosition();
                Vector3 offset = lastFramePosition - spawnPosition;
                // A negative XZ dot product of the vehicle's offset from the spawn point with the
                // spawn direction puts the vehicle on the building-centre side. For example,
                // direction (0,0,10) and offset (0,0,-3) give -30, so the vehicle counts.
                if (offset.x * spawnDirection.x + offset.z * spawnDirection.z < 0f)
                {
                    vehicleWaiting = true;
                }
            }
            vehicleID = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_nextOwnVehicle;
            // Guards against a corrupted linked list: after 16384 steps the walk logs an error and
            // stops.
            if (++counter > 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
                break;
            }
        }
        // Guest vehicles get the same test, so a matching visiting vehicle also marks the station
        // as loading.
        vehicleID = buildingData.m_guestVehicles;
        counter = 0;
        while (vehicleID != 0)
        {
            Vehicle.Flags flags = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_flags;
            flags &= (Vehicle.Flags.Spawned | Vehicle.Flags.Stopped);
            if (flags == (Vehicle.Flags.Spawned | Vehicle.Flags.Stopped) && vehicleManager.m_vehicles.m_buffer[(int)vehicleID].Info.m_class.m_subService == this.m_transportInfo.m_class.m_subService)
            {
                Vector3 lastFramePosition = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].GetLastFramePosition();
                Vector3 offset = lastFramePosition - spawnPosition;
                if (offset.x * spawnDirection.x + offset.z * spawnDirection.z < 0f)
                {
                    vehicleWaiting = true;
                }
            }
            vehicleID = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_nextGuestVehicle;
            if (++counter > 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
                break;
            }
        }
        if (vehicleWaiting)
        {
            // SetRenderParameters reads SecondaryLoading to choose the loading render state.
            buildingData.m_flags |= Building.Flags.SecondaryLoading;
        }
        else
        {
            // The mask keeps every listed flag, so it clears SecondaryLoading, which the list
            // leaves out, along with any flag not named.
            buildingData.m_flags &= (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Flooded | Building.Flags.Filling | Building.Flags.Historical);
        }
        // The base simulation runs after the flag update and sees this step's loading state.
        base.SimulationStep(buildingID, ref buildingData, ref frameData);
    }

    /// <summary>
    /// Combines the base placement errors with AirportAreaRequired when the candidate position is
    /// not inside an airport park.
    /// </summary>
    override public ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		// The park is looked up at position after the base check, which receives position by
		// reference.
		byte park = districtManager.GetPark (position);
		if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport) {
			park = 0;
		}
		if (park == 0) {
			toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
		}
        return toolErrors;
    }

    /// <summary>
    /// Walks the building's source citizen instances and releases those whose info is a non-animal
    /// beautification-service citizen; all others are left alone.
    /// </summary>
    private void ReleaseWorkers(ushort buildingID, ref Building data)
    {
        CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		ushort instanceID = data.m_sourceCitizens;
		int counter = 0;
		while (instanceID != 0) {
			// The next link is read before any release so the walk can carry on after the current
			// instance is released.
			ushort nextSourceInstance = citizenManager.m_instances.m_buffer [(int)instanceID].m_nextSourceInstance;
			CitizenInfo info = citizenManager.m_instances.m_buffer [(int)instanceID].Info;
			if (!info.m_citizenAI.IsAnimal () && info.m_class.m_service == ItemClass.Service.Beautification) {
				citizenManager.ReleaseCitizenInstance (instanceID);
			}
			instanceID = nextSourceInstance;
			// Corruption guard: the walk stops after 65536 instances.
			if (++counter > 65536) {
				CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
				break;
			}
		}
    }

	/// <summary>
	/// When death care is unlocked and dead citizens are present, moves each dead citizen located
	/// here into a Visit unit of the airport gate; with no gate the base handling runs and returns
	/// early. On every other path the death timer and Death problem are then cleared.
	/// </summary>
	override protected void HandleDead (ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, int citizenCount)
	{
		if (behaviour.m_deadCount != 0 && Singleton<UnlockManager>.instance.Unlocked (UnlockManager.Feature.DeathCare)) {
			DistrictManager districtManager = Singleton<DistrictManager>.instance;
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			CitizenManager citizenManager = Singleton<CitizenManager>.instance;
			byte park = districtManager.GetPark (buildingData.m_position);
			if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport) {
				park = 0;
			}
			ushort gateID = 0;
			if (park != 0) {
				gateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
				if (gateID == 0) {
					gateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
				}
			}
			if (gateID == 0) {
				base.HandleDead (buildingID, ref buildingData, ref behaviour, citizenCount);
				return;
			}
			// gateUnitID is set once and not reset for each citizen, so each search resumes at the
			// gate unit where the previous dead citizen was placed.
			uint unitID = buildingData.m_citizenUnits;
			uint gateUnitID = buildingManager.m_buildings.m_buffer [(int)gateID].m_citizenUnits;
			int unitCounter = 0;
			while (unitID != 0u) {
				uint nextUnit = citizenManager.m_units.m_buffer [unitID].m_nextUnit;
				// Each citizen unit is read through five slots.
				for (int i = 0; i < 5 ; i ++) {
					uint citizen = citizenManager.m_units.m_buffer [unitID].GetCitizen (i);
					// Only dead citizens whose current location resolves to this building are
					// moved.
					if (citizen != 0u && citizenManager.m_citizens.m_buffer [citizen].Dead && citizenManager.m_citizens.m_buffer [citizen].GetBuildingByLocation () == buildingID && gateID != 0) {
						int gateUnitCounter = 0;
						while (gateUnitID != 0u) {
							// A gate unit qualifies when it carries the Visit flag and AddToUnit
							// accepts the citizen; the walk stops at the first such unit.
							if ((citizenManager.m_units.m_buffer [gateUnitID].m_flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None && citizenManager.m_citizens.m_buffer [citizen].AddToUnit (citizen, ref citizenManager.m_units.m_buffer [gateUnitID])) {
								break;
							}
							gateUnitID = citizenManager.m_units.m_buffer [gateUnitID].m_nextUnit;
							if (++gateUnitCounter > 524288) {
								CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
								break;
							}
						}
						// A nonzero gateUnitID means a gate unit took the citizen; if the gate's
						// list ran out, the citizen stays in this building untouched.
						if (gateUnitID != 0u) {
							citizenManager.m_units.m_buffer [unitID].SetCitizen (i, 0u);
							ushort citizenInstance = citizenManager.m_citizens.m_buffer [citizen].m_instance;
							if (citizenInstance != 0) {
								citizenManager.ReleaseCitizenInstance (citizenInstance);
							}
							// The citizen is marked as visiting, which, together with the
							// m_visitBuilding set below, places it at the gate.
							citizenManager.m_citizens.m_buffer [citizen].CurrentLocation = Citizen.Location.Visit;
							ushort visitBuilding = citizenManager.m_citizens.m_buffer [citizen].m_visitBuilding;
							// The citizen is detached from the Visit units of its previous visit
							// building, unless that was none or this building, before its visit
							// building becomes the gate.
							if (visitBuilding != 0 && visitBuilding != buildingID) {
								citizenManager.m_citizens.m_buffer [citizen].RemoveFromUnits (citizen, buildingManager.m_buildings.m_buffer [(int)visitBuilding].m_citizenUnits, CitizenUnit.Flags.Visit);
							}
							citizenManager.m_citizens.m_buffer [citizen].m_visitBuilding = gateID;
						}
					}
				}
				unitID = nextUnit;
				if (++unitCounter > 524288) {
					CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
					break;
				}
			}
		}
		buildingData.m_deathProblemTimer = 0;
		buildingData.m_problems = Notification.RemoveProblems (buildingData.m_problems, Notification.Problem1.Death);
	}
	/// <summary>
	/// Computes one step of utility consumption, using the airport gate as the electricity source
	/// and as the receiver of garbage and mail. The return value is an efficiency percentage that
	/// starts at 100, is halved by each moderate problem and drops to 0 on a major one. For
	/// example, electricity and water timers both at 5 return 25.
	/// </summary>
	override protected int HandleCommonConsumption (ushort buildingID, ref Building data, ref Building.Frame frameData, ref int electricityConsumption, ref int heatingConsumption, ref int waterConsumption, ref int sewageAccumulation, ref int garbageAccumulation, ref int mailAccumulation, int maxMail, DistrictPolicies.Services policies)
    {
		int result = 100;
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		byte park = districtManager.GetPark (data.m_position);
		if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport) {
			park = 0;
		}
		ushort gateID = 0;
		if (park != 0) {
			gateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
			if (gateID == 0) {
				gateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
			}
		}
		if (gateID == 0) {
			// Without a gate the whole calculation is left to the base class.
			return base.HandleCommonConsumption (buildingID, ref data, ref frameData, ref electricityConsumption, ref heatingConsumption, ref waterConsumption, ref sewageAccumulation, ref garbageAccumulation, ref mailAccumulation, maxMail, policies);
		}
		// Utility and flood problems are cleared here and added back below only if they still
		// apply; other problems pass through, and the result is written to data at the end.
		Notification.ProblemStruct problemStruct = Notification.RemoveProblems (data.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Sewage | Notification.Problem1.Flood | Notification.Problem1.Heating);
		// Compared at the end with the new state, so building colours refresh only when an
		// electricity problem starts or stops.
		bool hadElectricityProblem = data.m_electricityProblemTimer != 0;
		bool electricityProblem = false;
		bool heatingProblem = false;
		int electricityUsage = 0;
		int waterUsage = 0;
		int heatingUsage = 0;
		int sewageUsage = 0;
		if (electricityConsumption != 0) {
			// Heating demand scales by 8 points for each degree the local temperature is below 20,
			// clamped to 0..400. At 10 degrees the factor is 80, so a base heating of 50 becomes
			// (50*80 + random)/100, about 40.
			int heatingFactor = Mathf.RoundToInt ((20f - Singleton<WeatherManager>.instance.SampleTemperature (data.m_position, false)) * 8f);
			heatingFactor = Mathf.Clamp (heatingFactor, 0, 400);
			int baseHeating = heatingConsumption;
			heatingConsumption = (baseHeating * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32 (100u)) / 100;
			if ((policies & DistrictPolicies.Services.PowerSaving) != DistrictPolicies.Services.None) {
				// Power saving cuts electricity by 10% but never below 1, and charges a policy
				// cost of 32 on each step it applies.
				electricityConsumption = Mathf.Max (1, electricityConsumption * 90 / 100);
				Singleton<EconomyManager>.instance.FetchResource (EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
			}
			bool heatingConnected = false;
			// The heating buffer is topped up toward twice the step's demand; nothing is fetched
			// when OnlyElectricity is active or the buffer is already at that level.
			int bufferSpace = heatingConsumption * 2 - (int)data.m_heatingBuffer;
			if (bufferSpace > 0 && (policies & DistrictPolicies.Services.OnlyElectricity) == DistrictPolicies.Services.None) {
				int fetchedHeating = Singleton<WaterManager>.instance.TryFetchHeating (data.m_position, heatingConsumption, bufferSpace, out heatingConnected);
				data.m_heatingBuffer += (ushort)fetchedHeating;
			}
			if ((int)data.m_heatingBuffer < heatingConsumption) {
				// With NoElectricity, missing heat cannot be covered by power, so it becomes a
				// heating problem with the usual 3 and 65 thresholds.
				if ((policies & DistrictPolicies.Services.NoElectricity) != DistrictPolicies.Services.None) {
					heatingProblem = true;
					data.m_heatingProblemTimer = (byte)Mathf.Min (255, (int)(data.m_heatingProblemTimer + 1));
					if (data.m_heatingProblemTimer >= 65) {
						result = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating | Notification.Problem1.MajorProblem);
					}
					else if (data.m_heatingProblemTimer >= 3) {
						result /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating);
					}
				}
				else {
					// Otherwise the shortfall turns into extra electricity through a ceiling
					// division by demand. Factor 80, demand 40 and buffer 10 give (130*30 + 39)/40
					// = 98, so base heating 50 adds about 49 to electricity consumption.
					heatingFactor = ((heatingFactor + 50) * (heatingConsumption - (int)data.m_heatingBuffer) + heatingConsumption - 1) / heatingConsumption;
					electricityConsumption += (baseHeating * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32 (100u)) / 100;
					// The shortfall counts as a heating problem only when a heating network was
					// reached; an unconnected building simply runs on electricity.
					if (heatingConnected) {
						heatingProblem = true;
						data.m_heatingProblemTimer = (byte)Mathf.Min (255, (int)(data.m_heatingProblemTimer + 1));
						if (data.m_heatingProblemTimer >= 3) {
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating);
						}
					}
				}
				// Whatever heat was buffered is used up and the buffer emptied, since it could not
				// cover the full demand.
				heatingUsage = (int)data.m_heatingBuffer;
				data.m_heatingBuffer = 0;
			}
			else {
				heatingUsage = heatingConsumption;
				// Full demand is met from the buffer, and the rest is kept for the next step.
				data.m_heatingBuffer -= (ushort)heatingConsumption;
			}
			int electricityStockpileAmount;
			int electricityStockpileRate;
			// With stockpiling, the buffer target is the stockpile amount plus twice the demand,
			// and the request adds up to the stockpile rate to refill the stockpile.
			if (this.CanStockpileElectricity (buildingID, ref data, out electricityStockpileAmount, out electricityStockpileRate)) {
				bufferSpace = electricityStockpileAmount + electricityConsumption * 2 - (int)data.m_electricityBuffer;
				if (bufferSpace > 0) {
					int requestedElectricity = electricityConsumption;
					if ((int)data.m_electricityBuffer < electricityStockpileAmount) {
						requestedElectricity += Mathf.Min (electricityStockpileRate, electricityStockpileAmount - (int)data.m_electricityBuffer);
					}
					// Electricity is fetched at the gate's position rather than at the building's
					// own position.
					int fetchedElectricity = Singleton<ElectricityManager>.instance.TryFetchElectricity (buildingManager.m_buildings.m_buffer [(int)gateID].m_position, requestedElectricity, bufferSpace);
					data.m_electricityBuffer += (ushort)fetchedElectricity;
					// A fetch short of both the space and the request raises an electricity
					// problem and lifts the timer to at least 64, so one more short step reaches
					// the 65 threshold for a major problem.
					if (fetchedElectricity < bufferSpace && fetchedElectricity < requestedElectricity) {
						electricityProblem = true;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity);
						if (data.m_electricityProblemTimer < 64) {
							data.m_electricityProblemTimer = 64;
						}
					}
				}
			}
			else {
				bufferSpace = electricityConsumption * 2 - (int)data.m_electricityBuffer;
				if (bufferSpace > 0) {
					int fetchedElectricity = Singleton<ElectricityManager>.instance.TryFetchElectricity (buildingManager.m_buildings.m_buffer [(int)gateID].m_position, electricityConsumption, bufferSpace);
					data.m_electricityBuffer += (ushort)fetchedElectricity;
				}
			}
			// Problem timers saturate at 255: a value of 3 or more halves the result and adds the
			// problem, and 65 or more sets the result to 0 with a major problem.
			if ((int)data.m_electricityBuffer < electricityConsumption) {
				electricityProblem = true;
				data.m_electricityProblemTimer = (byte)Mathf.Min (255, (int)(data.m_electricityProblemTimer + 1));
				if (data.m_electricityProblemTimer >= 65) {
					result = 0;
					problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity | Notification.Problem1.MajorProblem);
				}
				else if (data.m_electricityProblemTimer >= 3) {
					result /= 2;
					problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity);
				}
				electricityUsage = (int)data.m_electricityBuffer;
				data.m_electricityBuffer = 0;
				// When electricity is unlocked, a guide hint is raised; the second variant is used
				// when district 0's capacity still covers its consumption.
				if (Singleton<UnlockManager>.instance.Unlocked (ItemClass.Service.Electricity)) {
					GuideController properties = Singleton<GuideManager>.instance.m_properties;
					if (properties != null) {
						int publicServiceIndex = ItemClass.GetPublicServiceIndex (ItemClass.Service.Electricity);
						int electricityCapacity = districtManager.m_districts.m_buffer [0].GetElectricityCapacity ();
						int totalElectricityConsumption = districtManager.m_districts.m_buffer [0].GetElectricityConsumption ();
						if (electricityCapacity >= totalElectricityConsumption) {
							Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (properties.m_serviceNeeded2, ItemClass.Service.Electricity);
						}
						else {
							Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (properties.m_serviceNeeded, ItemClass.Service.Electricity);
						}
					}
				}
			}
			else {
				electricityUsage = electricityConsumption;
				data.m_electricityBuffer -= (ushort)electricityConsumption;
			}
		}
		else {
			// With no electricity demand, heating demand is zeroed as well.
			heatingConsumption = 0;
		}
		// A timer is reset whenever a step passes without that problem.
		if (!electricityProblem) {
			data.m_electricityProblemTimer = 0;
		}
		if (hadElectricityProblem != electricityProblem) {
			Singleton<BuildingManager>.instance.UpdateBuildingColors (buildingID);
		}
		if (!heatingProblem) {
			data.m_heatingProblemTimer = 0;
		}
		bool waterProblem = false;
		int sewage = sewageAccumulation;
		if (waterConsumption != 0) {
			if ((policies & DistrictPolicies.Services.WaterSaving) != DistrictPolicies.Services.None) {
				// Water saving cuts water and sewage by 15%, each floored at 1, at a policy cost
				// of 32.
				waterConsumption = Mathf.Max (1, waterConsumption * 85 / 100);
				if (sewageAccumulation != 0) {
					sewageAccumulation = Mathf.Max (1, sewageAccumulation * 85 / 100);
				}
				Singleton<EconomyManager>.instance.FetchResource (EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
			}
			int waterStockpileAmount;
			int waterStockpileRate;
			if (this.CanStockpileWater (buildingID, ref data, out waterStockpileAmount, out waterStockpileRate)) {
				int waterBufferSpace = waterStockpileAmount + waterConsumption * 2 - (int)data.m_waterBuffer;
				if (waterBufferSpace > 0) {
					int requestedWater = waterConsumption;
					if ((int)data.m_waterBuffer < waterStockpileAmount) {
						requestedWater += Mathf.Min (waterStockpileRate, waterStockpileAmount - (int)data.m_waterBuffer);
					}
					// Water is fetched at the building's own position, unlike electricity, and the
					// call updates the building's water pollution.
					int fetchedWater = Singleton<WaterManager>.instance.TryFetchWater (data.m_position, requestedWater, waterBufferSpace, ref data.m_waterPollution);
					data.m_waterBuffer += (ushort)fetchedWater;
					if (fetchedWater < waterBufferSpace && fetchedWater < requestedWater) {
						waterProblem = true;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water);
						if (data.m_waterProblemTimer < 64) {
							data.m_waterProblemTimer = 64;
						}
					}
				}
			}
			else {
				int waterBufferSpace = waterConsumption * 2 - (int)data.m_waterBuffer;
				if (waterBufferSpace > 0) {
					int fetchedWater = Singleton<WaterManager>.instance.TryFetchWater (data.m_position, waterConsumption, waterBufferSpace, ref data.m_waterPollution);
					data.m_waterBuffer += (ushort)fetchedWater;
				}
			}
			if ((int)data.m_waterBuffer < waterConsumption) {
				waterProblem = true;
				data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
				if (data.m_waterProblemTimer >= 65) {
					result = 0;
					problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water | Notification.Problem1.MajorProblem);
				}
				else if (data.m_waterProblemTimer >= 3) {
					result /= 2;
					problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water);
				}
				// Sewage shrinks in step with the water shortfall: accumulation 20, buffer 5 and
				// demand 10 give 20*15/20 = 15.
				sewage = sewageAccumulation * ((int)data.m_waterBuffer + waterConsumption) / (waterConsumption << 1);
				waterUsage = (int)data.m_waterBuffer;
				data.m_waterBuffer = 0;
				if (Singleton<UnlockManager>.instance.Unlocked (ItemClass.Service.Water)) {
					GuideController properties = Singleton<GuideManager>.instance.m_properties;
					if (properties != null) {
						int publicServiceIndex = ItemClass.GetPublicServiceIndex (ItemClass.Service.Water);
						int waterCapacity = districtManager.m_districts.m_buffer [0].GetWaterCapacity ();
						int totalWaterConsumption = districtManager.m_districts.m_buffer [0].GetWaterConsumption ();
						if (waterCapacity >= totalWaterConsumption) {
							Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (properties.m_serviceNeeded2, ItemClass.Service.Water);
						}
						else {
							Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (properties.m_serviceNeeded, ItemClass.Service.Water);
						}
					}
				}
			}
			else {
				// With no shortage, sewage keeps its full accumulation.
				sewage = sewageAccumulation;
				waterUsage = waterConsumption;
				data.m_waterBuffer -= (ushort)waterConsumption;
			}
		}
		int sewageStockpileAmount;
		int sewageStockpileRate;
		// Sewage stockpiling reuses the water stockpile amount and rate.
		if (this.CanStockpileWater (buildingID, ref data, out sewageStockpileAmount, out sewageStockpileRate)) {
			// Space left before the sewage buffer reaches the stockpile amount plus twice this
			// step's sewage, floored at 0.
			int sewageSpace = Mathf.Max (0, sewageStockpileAmount + sewage * 2 - (int)data.m_sewageBuffer);
			if (sewageSpace < sewage) {
				// A sewage backlog counts as a water-side problem only if no water problem was
				// found this step and none is already on the building.
				if (!waterProblem && (data.m_problems & Notification.Problem1.Water).IsNone) {
					waterProblem = true;
					data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
					if (data.m_waterProblemTimer >= 65) {
						result = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
					}
					else if (data.m_waterProblemTimer >= 3) {
						result /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
					}
				}
				sewageUsage = sewageSpace;
				// When space runs out, the buffer is pinned at its cap and only the space that was
				// available is recorded as usage.
				data.m_sewageBuffer = (ushort)(sewageStockpileAmount + sewage * 2);
			}
			else {
				sewageUsage = sewage;
				data.m_sewageBuffer += (ushort)sewage;
			}
			// Dumping is tried up to this step's sewage plus the larger of that sewage and the
			// stockpile rate, limited by what is buffered.
			int sewageDumpCapacity = sewage + Mathf.Max (sewage, sewageStockpileRate);
			sewageSpace = Mathf.Min (sewageDumpCapacity, (int)data.m_sewageBuffer);
			if (sewageSpace > 0) {
				int dumpedSewage = Singleton<WaterManager>.instance.TryDumpSewage (data.m_position, sewageDumpCapacity, sewageSpace);
				data.m_sewageBuffer -= (ushort)dumpedSewage;
				// A partial dump flags Sewage and raises the water timer to at least 64, again
				// only when no water problem is already present.
				if (dumpedSewage < sewageDumpCapacity && dumpedSewage < sewageSpace && !waterProblem && (data.m_problems & Notification.Problem1.Water).IsNone) {
					waterProblem = true;
					problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
					if (data.m_waterProblemTimer < 64) {
						data.m_waterProblemTimer = 64;
					}
				}
			}
		}
		else if (sewage != 0) {
			// Without stockpiling, the sewage buffer is capped at twice the step's sewage, with
			// the same problem escalation.
			int sewageSpace = Mathf.Max (0, sewage * 2 - (int)data.m_sewageBuffer);
			if (sewageSpace < sewage) {
				if (!waterProblem && (data.m_problems & Notification.Problem1.Water).IsNone) {
					waterProblem = true;
					data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
					if (data.m_waterProblemTimer >= 65) {
						result = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
					}
					else if (data.m_waterProblemTimer >= 3) {
						result /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
					}
				}
				sewageUsage = sewageSpace;
				data.m_sewageBuffer = (ushort)(sewage * 2);
			}
			else {
				sewageUsage = sewage;
				data.m_sewageBuffer += (ushort)sewage;
			}
			// Up to twice the step's sewage is dumped; unlike the stockpiling branch, a partial
			// dump here raises no problem.
			sewageSpace = Mathf.Min (sewage * 2, (int)data.m_sewageBuffer);
			if (sewageSpace > 0) {
				int dumpedSewage = Singleton<WaterManager>.instance.TryDumpSewage (data.m_position, sewage * 2, sewageSpace);
				data.m_sewageBuffer -= (ushort)dumpedSewage;
			}
		}
		if (!waterProblem) {
			data.m_waterProblemTimer = 0;
		}
		if (garbageAccumulation != 0) {
			// Garbage fills a 16-bit buffer; reaching its 65535 limit halves the result and pins
			// the buffer there.
			int garbageSpace = 65535 - (int)data.m_garbageBuffer;
			if (garbageSpace <= garbageAccumulation) {
				result /= 2;
				data.m_garbageBuffer = 65535;
			}
			else {
				data.m_garbageBuffer += (ushort)garbageAccumulation;
			}
		}
		if (garbageAccumulation != 0) {
			// Garbage is then moved to the gate as far as the gate's own 65535 limit allows;
			// anything that does not fit stays here.
			ushort garbageTransfer = (ushort)Mathf.Min ((int)data.m_garbageBuffer, 65535 - (int)buildingManager.m_buildings.m_buffer [(int)gateID].m_garbageBuffer);
			buildingManager.m_buildings.m_buffer [(int)gateID].m_garbageBuffer += garbageTransfer;
			data.m_garbageBuffer -= garbageTransfer;
		}
		// Mail is quartered with random rounding: for 10, a random 0..3 is added and the sum
		// shifted right by 2, giving 2 or 3.
		mailAccumulation = mailAccumulation + Singleton<SimulationManager>.instance.m_randomizer.Int32 (4u) >> 2;
		if (mailAccumulation != 0) {
			// The mail buffer is capped at maxMail, which is itself limited to 65535.
			int mailSpace = Mathf.Min (maxMail, 65535) - (int)data.m_mailBuffer;
			if (mailSpace <= mailAccumulation) {
				data.m_mailBuffer = (ushort)Mathf.Min (maxMail, 65535);
			}
			else {
				data.m_mailBuffer += (ushort)mailAccumulation;
			}
		}
		if (mailAccumulation != 0) {
			// At most twice this step's mail goes to the gate, and only while the gate holds under
			// 2000. With mail 10, the gate at 1990 and a buffer of 30, min(20, 10) = 10 moves.
			ushort mailTransfer = (ushort)Mathf.Min (mailAccumulation << 1, Mathf.Max (0, Mathf.Min ((int)data.m_mailBuffer, 2000 - (int)buildingManager.m_buildings.m_buffer [(int)gateID].m_mailBuffer)));
			buildingManager.m_buildings.m_buffer [(int)gateID].m_mailBuffer += mailTransfer;
			data.m_mailBuffer -= mailTransfer;
		}
		bool onlyCollapse;
		// Water above the building's base floods it, and water more than max(4, collision height)
		// above the base submerges and collapses it.
		if (this.CanSufferFromFlood (out onlyCollapse)) {
			float waterLevel = Singleton<TerrainManager>.instance.WaterLevel (VectorUtils.XZ (data.m_position));
			if (waterLevel > data.m_position.y) {
				bool submerged = waterLevel > data.m_position.y + Mathf.Max (4f, this.m_info.m_collisionHeight);
				// Buildings that can only collapse skip the flooded state unless they are
				// submerged.
				if (!onlyCollapse || submerged) {
					// A flood disaster is attached once per flooding: an existing flood at this
					// position is reused, otherwise a generic flood of intensity 10 is created and
					// started here.
					if ((data.m_flags & Building.Flags.Flooded) == Building.Flags.None && (int)data.m_fireIntensity == 0) {
						DisasterManager disasterManager = Singleton<DisasterManager>.instance;
						ushort disasterID = disasterManager.FindDisaster<FloodBaseAI> (data.m_position);
						if (disasterID == 0) {
							DisasterInfo disasterInfo = DisasterManager.FindDisasterInfo<GenericFloodAI> ();
							if (disasterInfo != null && disasterManager.CreateDisaster (out disasterID, disasterInfo)) {
								disasterManager.m_disasters.m_buffer [(int)disasterID].m_intensity = 10;
								disasterManager.m_disasters.m_buffer [(int)disasterID].m_targetPosition = data.m_position;
								disasterInfo.m_disasterAI.StartNow (disasterID, ref disasterManager.m_disasters.m_buffer [(int)disasterID]);
							}
						}
						if (disasterID != 0) {
							InstanceID id;
							id = new InstanceID ();
							InstanceID source;
							source = new InstanceID ();
							id.Disaster = disasterID;
							source.Building = buildingID;
							// Copying the group ties this building to the disaster; the submerged
							// branch later reads the group's owner to count collapses.
							Singleton<InstanceManager>.instance.CopyGroup (id, source);
							DisasterInfo info = disasterManager.m_disasters.m_buffer [(int)disasterID].Info;
							info.m_disasterAI.ActivateNow (disasterID, ref disasterManager.m_disasters.m_buffer [(int)disasterID]);
							if ((disasterManager.m_disasters.m_buffer [(int)disasterID].m_flags & DisasterData.Flags.Significant) != DisasterData.Flags.None) {
								disasterManager.DetectDisaster (disasterID, false);
								disasterManager.FollowDisaster (disasterID);
							}
						}
						// Flooded is set whether or not a disaster was found, so this setup does
						// not run again until the water recedes.
						data.m_flags |= Building.Flags.Flooded;
					}
				}
				if (submerged) {
					// Each submerged step lowers construction state by 1088 / GetCollapseTime(),
					// clamped at 0, and stores the updated frame.
					frameData.m_constructState = (byte)Mathf.Max (0, (int)frameData.m_constructState - 1088 / this.GetCollapseTime ());
					data.SetFrameData (Singleton<SimulationManager>.instance.m_currentFrameIndex, frameData);
					InstanceID buildingInstance;
					buildingInstance = new InstanceID ();
					buildingInstance.Building = buildingID;
					InstanceManager.Group group = Singleton<InstanceManager>.instance.GetGroup (buildingInstance);
					if (group != null) {
						ushort disaster = group.m_ownerInstance.Disaster;
						if (disaster != 0) {
							Singleton<DisasterManager>.instance.m_disasters.m_buffer [(int)disaster].m_collapsedCount += 1u;
						}
					}
					// Once construction state reaches 0, the building leaves its instance group.
					if ((int)frameData.m_constructState == 0) {
						Singleton<InstanceManager>.instance.SetGroup (buildingInstance, null);
					}
					data.m_levelUpProgress = 0;
					data.m_fireIntensity = 0;
					data.m_garbageBuffer = 0;
					// Collapse sets result to 0, removes people, deactivates the building and
					// refreshes parking, rendering and colours.
					data.m_flags |= Building.Flags.Collapsed;
					result = 0;
					this.RemovePeople (buildingID, ref data, 90);
					this.BuildingDeactivated (buildingID, ref data);
					if (this.m_info.m_hasParkingSpaces != VehicleInfo.VehicleType.None) {
						Singleton<BuildingManager>.instance.UpdateParkingSpaces (buildingID, ref data);
					}
					Singleton<BuildingManager>.instance.UpdateBuildingRenderer (buildingID, true);
					Singleton<BuildingManager>.instance.UpdateBuildingColors (buildingID);
					GuideController properties = Singleton<GuideManager>.instance.m_properties;
					if (properties != null) {
						Singleton<BuildingManager>.instance.m_buildingFlooded.Deactivate (buildingID, false);
						Singleton<BuildingManager>.instance.m_buildingFlooded2.Deactivate (buildingID, false);
					}
					// Only a top-level building collapses its chain of sub-buildings, with a guard
					// at 49152 links.
					if (data.m_subBuilding != 0 && data.m_parentBuilding == 0) {
						int counter = 0;
						ushort subBuilding = data.m_subBuilding;
						while (subBuilding != 0) {
							BuildingInfo subInfo = Singleton<BuildingManager>.instance.m_buildings.m_buffer [(int)subBuilding].Info;
							subInfo.m_buildingAI.CollapseBuilding (subBuilding, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer [(int)subBuilding], group, false, false, 0);
							subBuilding = Singleton<BuildingManager>.instance.m_buildings.m_buffer [(int)subBuilding].m_subBuilding;
							if (++counter > 49152) {
								CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
								break;
							}
						}
					}
				}
				else if (!onlyCollapse) {
					// A partly flooded building with road access posts one outgoing FloodWater
					// offer at priority 5, but only while no FloodWater guest vehicle is counted.
					if ((data.m_flags & Building.Flags.RoadAccessFailed) == Building.Flags.None) {
						int count = 0;
						int cargo = 0;
						int capacity = 0;
						int outside = 0;
						this.CalculateGuestVehicles (buildingID, ref data, TransferManager.TransferReason.FloodWater, ref count, ref cargo, ref capacity, ref outside);
						if (count == 0) {
							TransferManager.TransferOffer offer;
							offer = new TransferManager.TransferOffer ();
							offer.Priority = 5;
							offer.Building = buildingID;
							offer.Position = data.m_position;
							offer.Amount = 1;
							Singleton<TransferManager>.instance.AddOutgoingOffer (TransferManager.TransferReason.FloodWater, offer);
						}
					}
					// Water more than 1 unit above the base is a major flood and sets the result
					// to 0; shallower water halves it.
					if (waterLevel > data.m_position.y + 1f) {
						result = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Flood | Notification.Problem1.MajorProblem);
					}
					else {
						result /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Flood);
					}
					GuideController properties = Singleton<GuideManager>.instance.m_properties;
					if (properties != null) {
						// The guide shows the second flood hint only when the natural disasters
						// expansion is present and water pumping is unlocked.
						if (Singleton<LoadingManager>.instance.SupportsExpansion (ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked (UnlockManager.Feature.WaterPumping)) {
							Singleton<BuildingManager>.instance.m_buildingFlooded2.Activate (properties.m_buildingFlooded2, buildingID);
						}
						else {
							Singleton<BuildingManager>.instance.m_buildingFlooded.Activate (properties.m_buildingFlooded, buildingID);
						}
					}
				}
			}
			else if ((data.m_flags & Building.Flags.Flooded) != Building.Flags.None) {
				// Once the water recedes, a flooded building leaves its disaster group, and the
				// mask below, which leaves Flooded out, clears that flag.
				InstanceID buildingInstance;
				buildingInstance = new InstanceID ();
				buildingInstance.Building = buildingID;
				Singleton<InstanceManager>.instance.SetGroup (buildingInstance, null);
				data.m_flags &= (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Filling | Building.Flags.Historical);
			}
		}
		byte district = districtManager.GetDistrict (data.m_position);
		// Actual usage, which can be below demand during a shortage, is credited to the building's
		// district.
		districtManager.m_districts.m_buffer [(int)district].AddUsageData (electricityUsage, heatingUsage, waterUsage, sewageUsage);
		data.m_problems = problemStruct;
		return result;
    }
	/// <summary>
	/// Accumulates crime, then moves as much of it as fits into the airport gate's buffer; without
	/// a gate the base handling runs instead.
	/// </summary>
	override protected void HandleCrime (ushort buildingID, ref Building data, int crimeAccumulation, int citizenCount)
	{
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		byte park = districtManager.GetPark (data.m_position);
		if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport) {
			park = 0;
		}
		ushort gateID = 0;
		if (park != 0) {
			gateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
			if (gateID == 0) {
				gateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
			}
		}
		if (gateID == 0) {
			base.HandleCrime (buildingID, ref data, crimeAccumulation, citizenCount);
			return;
		}
		if (crimeAccumulation != 0) {
			if (Singleton<SimulationManager>.instance.m_isNightTime) {
        		// Night raises crime by a quarter: 40 becomes 40*5>>2 = 50.
        		crimeAccumulation = (crimeAccumulation * 5 >> 2);
    		}
    		if (data.m_eventIndex != 0)
    		{
        		EventManager eventManager = Singleton<EventManager>.instance;
        		EventInfo info = eventManager.m_events.m_buffer[(int)data.m_eventIndex].Info;
        		crimeAccumulation = info.m_eventAI.GetCrimeAccumulation(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int)data.m_eventIndex], crimeAccumulation);
    		}
    		// Crime is replaced by a random draw bounded by the scaled value, then lowered by the
    		// Law faculty bonus, and zeroed while the police department is locked.
    		crimeAccumulation = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)crimeAccumulation);
    		crimeAccumulation = UniqueFacultyAI.DecreaseByBonus(UniqueFacultyAI.FacultyBonus.Law, crimeAccumulation);
    		if (!Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
    		{
       			crimeAccumulation = 0;
    		}
		}
		// The buffer is capped at 100 per citizen, so with 3 citizens it cannot exceed 300, and
		// with none it becomes 0.
		data.m_crimeBuffer = (ushort)Mathf.Min (citizenCount * 100, (int)data.m_crimeBuffer + crimeAccumulation);
		// The transfer is limited by the gate's 65535 ceiling; crime that does not fit stays in
		// this building.
		ushort crimeTransfer = (ushort)Mathf.Min ((int)data.m_crimeBuffer, 65535 - buildingManager.m_buildings.m_buffer [(int)gateID].m_crimeBuffer);
		buildingManager.m_buildings.m_buffer [(int)gateID].m_crimeBuffer += crimeTransfer;
		data.m_crimeBuffer -= crimeTransfer;
	}


	/// <summary>
	/// Fire hazard is reported only for an active building when helicopter priority is unlocked,
	/// fire size is always 255, and tolerance comes from m_fireTolerance.
	/// </summary>
	public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
		{
			bool helicopterPriority = Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked(DistrictPolicies.Policies.HelicopterPriority);
			ushort segment;
			// Calls the base road search directly, bypassing this class's gate-based
			// FindRoadAccess override.
			bool hasRoadAccess = base.FindRoadAccess(buildingID, ref buildingData, buildingData.CalculateSidewalkPosition(), out segment, false, true);
			// Disasters count as enabled when random disasters have a nonzero probability or a
			// scenario asset is set.
			bool disastersEnabled = Singleton<DisasterManager>.instance.m_randomDisastersProbability != 0f || !string.IsNullOrEmpty(Singleton<SimulationManager>.instance.m_metaData.m_ScenarioAsset);
			fireHazard = (((buildingData.m_flags & Building.Flags.Active) == Building.Flags.None || !helicopterPriority) ? 0 : ((int)buildingData.m_fireHazard));
			fireSize = 255;
			fireTolerance = this.m_fireTolerance;
			// The building can burn only with a nonzero m_fireHazard and either road access or
			// enabled disasters together with helicopter priority.
			return this.m_fireHazard != 0 && ((disastersEnabled && helicopterPriority) || hasRoadAccess);
		}

	/// <summary>
	/// Placement always opens the Transport info view with the WaterPower sub-mode, whatever the
	/// elevation.
	/// </summary>
	public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		mode = InfoManager.InfoMode.Transport;
		subMode = InfoManager.SubInfoMode.WaterPower;
	}

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		// Each initialised prefab raises one entry of the park building type counter;
		// DestroyPrefab lowers the same entry, so the two must stay paired.
		Singleton<DistrictManager>.instance.m_parkBuildingTypeCount[14]++;
	}

	public override void DestroyPrefab()
	{
		Singleton<DistrictManager>.instance.m_parkBuildingTypeCount[14]--;
		base.DestroyPrefab();
	}

	public override void SetRenderParameters(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, Vector3 position, Quaternion rotation, Vector4 buildingState, Vector4 objectIndex, Color color)
	{
		int loadingState = 0;
		// Loading state 1 needs both Active and the SecondaryLoading flag that SimulationStep
		// sets.
		if ((data.m_flags & Building.Flags.Active) != Building.Flags.None && (data.m_flags & Building.Flags.SecondaryLoading) != Building.Flags.None)
		{
			loadingState = 1;
		}
		this.m_info.SetRenderParameters(position, rotation, buildingState, objectIndex, loadingState, color);
	}
	/// <summary>
	/// Looks for road access from a sidewalk point picked by the zoning mode and toggles
	/// RoadNotConnected, notifying only on change. Collapsed buildings are treated as connected.
	/// </summary>
	public override void CheckRoadAccess(ushort buildingID, ref Building data)
    {
        bool notConnected = true;
        if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && this.RequireRoadAccess())
        {
            Vector3 position;
            // Corner zoning shifts the probe point sideways by Width*4, positive for CornerLeft
            // and negative for CornerRight.
            if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
            {
                position = data.CalculateSidewalkPosition(data.Width * 4f, 4f);
            }
            else if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
            {
                position = data.CalculateSidewalkPosition(data.Width * -4f, 4f);
            }
            else
            {
                position = data.CalculateSidewalkPosition(0f, 4f);
            }
            ushort accessSegment;
            // Uses this class's FindRoadAccess, so a building in an airport with a gate is tested
            // against pedestrian paths or nearby pedestrian lanes.
            if (this.FindRoadAccess(buildingID, ref data, position, out accessSegment, false, true))
            {
                data.m_accessSegment = accessSegment;
                notConnected = false;
            }
        }
        else
        {
            notConnected = false;
        }
        Notification.ProblemStruct problems = data.m_problems;
        if (notConnected)
        {
            data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.RoadNotConnected);
        }
        else
        {
            data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected);
        }
        if (data.m_problems != problems)
        {
            Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
        }
    }

    /// <summary>
    /// With an airport gate, access comes from the building's own pedestrian-path nodes when it has
    /// them, otherwise from any pedestrian lane within 20 units of position. Without a gate the
    /// base search runs with false and true, whatever mostCloser and untouchable were passed.
    /// </summary>
    override protected bool FindRoadAccess(ushort buildingID, ref Building data, Vector3 position, out ushort segmentID, bool mostCloser = false, bool untouchable = true)
    {
        DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte park = districtManager.GetPark (data.m_position);
		if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport) {
			park = 0;
		}
		ushort gateID = 0;
		if (park != 0) {
			gateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
			if (gateID == 0) {
				gateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
			}
		 }
		if (gateID == 0) {
			return base.FindRoadAccess(buildingID, ref data, position, out segmentID, false, true);
		}
        NetManager netManager = Singleton<NetManager>.instance;
        if (this.m_info.m_hasPedestrianPaths)
        {
            ushort nodeID = data.m_netNode;
            int counter = 0;
            while (nodeID != 0)
            {
                // A node with a lane attached counts as access on its own and returns segment 0.
                if (netManager.m_nodes.m_buffer[(int)nodeID].m_lane != 0u)
                {
                    segmentID = 0;
                    return true;
                }
                // Otherwise the first non-Untouchable segment among the node's eight slots is
                // returned.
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
                if (++counter > 32768)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
                    break;
                }
            }
            data.m_flags |= Building.Flags.RoadAccessFailed;
            segmentID = 0;
            return false;
        }
        else
        {
            // Searches a 40-unit cube around position over grid cells widened by 64. Cells are 64
            // units on a 270x270 grid offset by 135, so x = 0 maps to cells 133 (from -84/64+135)
            // through 136 (from 84/64+135).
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
                    int counter = 0;
                    while (gridSegment != 0)
                    {
                        NetInfo info = netManager.m_segments.m_buffer[(int)gridSegment].Info;
                        // Only surface road or beautification segments with pedestrian lanes are
                        // candidates.
                        if (info.m_class.m_service == ItemClass.Service.Road || info.m_class.m_service == ItemClass.Service.Beautification)
                        {
                            if (!info.m_netAI.IsUnderground() && info.m_hasPedestrianLanes)
                            {
                                ushort startNode = netManager.m_segments.m_buffer[(int)gridSegment].m_startNode;
                                ushort endNode = netManager.m_segments.m_buffer[(int)gridSegment].m_endNode;
                                Vector3 position2 = netManager.m_nodes.m_buffer[(int)startNode].m_position;
                                Vector3 position3 = netManager.m_nodes.m_buffer[(int)endNode].m_position;
                                // Each value is negative when its node lies inside the bounds
                                // widened by 64; at least one end of the segment must be that
                                // close.
                                float startDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position2.x, bounds.min.z - 64f - position2.z), Mathf.Max(position2.x - bounds.max.x - 64f, position2.z - bounds.max.z - 64f));
                                float endDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - position3.x, bounds.min.z - 64f - position3.z), Mathf.Max(position3.x - bounds.max.x - 64f, position3.z - bounds.max.z - 64f));
                                if (startDistance < 0f || endDistance < 0f)
                                {
                                    Vector3 lanePositionA;
                                    Vector3 lanePositionB;
                                    int laneIndexA;
                                    int laneIndexB;
                                    float laneOffsetA;
                                    float laneOffsetB;
                                    if (netManager.m_segments.m_buffer[(int)gridSegment].m_bounds.Intersects(bounds) && netManager.m_segments.m_buffer[(int)gridSegment].GetClosestLanePosition(position, NetInfo.LaneType.Pedestrian, VehicleInfo.VehicleType.None, VehicleInfo.VehicleCategory.None, VehicleInfo.VehicleType.None, false, out lanePositionA, out laneIndexA, out laneOffsetA, out lanePositionB, out laneIndexB, out laneOffsetB))
                                    {
                                        // A hit needs the nearest pedestrian lane point within 20
                                        // units, that is, a squared distance under 400.
                                        float sqrDistance = Vector3.SqrMagnitude(position - lanePositionA);
                                        if (sqrDistance < 400f)
                                        {
                                            segmentID = gridSegment;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        gridSegment = netManager.m_segments.m_buffer[(int)gridSegment].m_nextGridSegment;
                        // Guards each cell's segment list at 36864 entries.
                        if (++counter >= 36864)
                        {
                            CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
                            break;
                        }
                    }
                }
            }
            // Failure on either path sets RoadAccessFailed, which the flood code checks before
            // posting a FloodWater offer.
            data.m_flags |= Building.Flags.RoadAccessFailed;
            segmentID = 0;
            return false;
        }
    }
    /// <summary>
    /// Road access is always required, so CheckRoadAccess runs the search for every building that
    /// has not collapsed.
    /// </summary>
    override public bool RequireRoadAccess()
    {
        return true;
    }
}
