/*
 * Runs a tour-type player building. It reserves visitor units sized from three wealth-tier counts,
 * emits entertainment scaled by local attractiveness against existing tour coverage, and posts
 * passive visitor offers to the transfer manager while it has free places. Each simulation step
 * runs the base step and keeps the building's own vehicle list at a target size. During the last
 * 256 frames of every 4096-frame cycle it also rolls temporary counters into final ones and adds
 * visiting citizens to the transport manager's passenger tallies. ProduceGoods fills
 * m_workerProblemTimer, m_tempExport and m_customBuffer1, which GetDebugString, GetColor and
 * GetLocalizedStats read back after the roll-over. A balloon flag switches the info view, status
 * text, vehicle count and entertainment scaling.
 */
using System;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

public class TourBuildingAI : PlayerBuildingAI
{
    /// <summary>
    /// The three tier counts are summed and multiplied by 5/4 to size the visitor units.
    /// ProduceGoods and GetDebugString also scale each one separately by production rate. Any
    /// non-zero count makes the building require road access.
    /// </summary>
    [CustomizableProperty("Low Wealth Tourists", "Tourists", 0)]
    public int m_visitPlaceCount0 = 50;

    [CustomizableProperty("Medium Wealth Tourists", "Tourists", 1)]
    public int m_visitPlaceCount1 = 50;

    [CustomizableProperty("High Wealth Tourists", "Tourists", 2)]
    public int m_visitPlaceCount2 = 50;

    /// <summary>
    /// Zero here gives a zero entertainment radius, skips the activation and deactivation happiness
    /// effects, and makes the entertainment computed in ProduceGoods round to 0.
    /// </summary>
    [CustomizableProperty("Entertainment Accumulation")]
    public int m_entertainmentAccumulation = 100;

    /// <summary>
    /// GetCurrentRange returns this radius unchanged. ProduceGoods uses it both to sample
    /// attractiveness and tour coverage and to spread entertainment and tour coverage.
    /// </summary>
    [CustomizableProperty("Entertainment Radius")]
    public float m_entertainmentRadius = 400f;

    /// <summary>
    /// CheckVehicles keeps this many own vehicles while the building is active and not evacuating.
    /// During the birthday it uses the age value instead.
    /// </summary>
    public int m_vehicleCount;

    /// <summary>
    /// This is a building-local offset, turned into a world position through data.CalculatePosition
    /// for both spawning and unspawning.
    /// </summary>
    public Vector3 m_vehicleSpawnPosition;

    /// <summary>
    /// Its transport type indexes the Tours view colours and the passenger record that CountUsers
    /// fills. When it is null, the passenger counting in SimulationStep is skipped.
    /// </summary>
    public TransportInfo m_transportInfo;

    /// <summary>
    /// When set, CheckVehicles picks spawned vehicles from this class instead of the building's own
    /// class.
    /// </summary>
    public ItemClass m_overrideVehicleClass;

    public bool m_isChirpyBirthdayBalloon = false;

    public override ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
    {
		// Only one entertainment entry is reported, and its radius collapses to 0 when the
		// building accumulates no entertainment.
		return new ImmaterialResourceManager.ResourceData[]
		{
			new ImmaterialResourceManager.ResourceData
			{
				m_resource = ImmaterialResourceManager.Resource.Entertainment,
				m_radius = ((this.m_entertainmentAccumulation == 0) ? 0f : this.m_entertainmentRadius)
			}
		};
	}

    public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        switch (infoMode)
        {
            case InfoManager.InfoMode.Tourism:
                if (subInfoMode == InfoManager.SubInfoMode.Default)
                {
                    // Takes the larger of the in-progress and last finalized tourist shares (0 to
                    // 255). Without this, the colour would go neutral right after the roll-over
                    // zeroes m_tempExport.
                    if (data.m_tempExport != 0 || data.m_finalExport != 0)
                    {
                        return CommonBuildingAI.GetTourismColor((int)Mathf.Max((int)data.m_tempExport, (int)data.m_finalExport));
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
                return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
            case InfoManager.InfoMode.Tours:
                // The Active flag picks between the active and inactive colour of the building's
                // transport type.
                if ((data.m_flags & Building.Flags.Active) != Building.Flags.None)
                {
                    return Singleton<TransportManager>.instance.m_properties.m_transportColors[(int)this.m_transportInfo.m_transportType];
                }
                return Singleton<TransportManager>.instance.m_properties.m_inactiveColors[(int)this.m_transportInfo.m_transportType];
            case InfoManager.InfoMode.Entertainment:
                // The balloon variant is coloured only under the WaterPower sub-mode, which
                // GetPlacementInfoMode selects for it. Every other Entertainment sub-mode shows it
                // as neutral.
                if (m_isChirpyBirthdayBalloon)
                {
                    if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                    {
                        if ((data.m_flags & Building.Flags.Active) != Building.Flags.None)
                        {
                            return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_activeColor;
                        }
                        return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_inactiveColor;
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
                else
                {
                    return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
                }
            default:
                return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
        }
    }

    public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
    {
        // These modes must stay paired with the GetColor branches, or the placement view would
        // show the building in a neutral colour.
        if (m_isChirpyBirthdayBalloon)
        {
            mode = InfoManager.InfoMode.Entertainment;
            subMode = InfoManager.SubInfoMode.WaterPower;
        }
        else
        {
            mode = InfoManager.InfoMode.Tours;
            subMode = InfoManager.SubInfoMode.Default;
        }
    }

    public override string GetDebugString(ushort buildingID, ref Building data)
    {

        int visitors;
        int extraVisitors;
        // Visitors are counted with the park building's helper. The capacity is recomputed the
        // same way as in ProduceGoods, but from a budget-derived production rate instead of the
        // final one.
        ParkBuildingAI.CountVisitors((int)buildingID, ref data, out visitors, out extraVisitors);
        int budget = this.GetBudget(buildingID, ref data);
        int productionRate = PlayerBuildingAI.GetProductionRate(100, budget);
        // Rounds up and caps each tier at 5/4 of its count. At rate 150 with count 50:
        // (7500+99)/100 = 75, capped to 62.
        int visitPlaces0 = Mathf.Min((productionRate * this.m_visitPlaceCount0 + 99) / 100, this.m_visitPlaceCount0 * 5 / 4);
        int visitPlaces1 = Mathf.Min((productionRate * this.m_visitPlaceCount1 + 99) / 100, this.m_visitPlaceCount1 * 5 / 4);
        int visitPlaces2 = Mathf.Min((productionRate * this.m_visitPlaceCount2 + 99) / 100, this.m_visitPlaceCount2 * 5 / 4);
        int totalVisitPlaces = visitPlaces0 + visitPlaces1 + visitPlaces2;
        // This field holds the clamped attractiveness written by ProduceGoods and is shown here as
        // the pull.
        int pull = (int)data.m_workerProblemTimer;
        return StringUtils.SafeFormat("{0}\nPull: {1}\nVisitors: {2}(+{3}) / {4}", new object[]
        {
            base.GetDebugString(buildingID, ref data),
            pull,
            visitors,
            extraVisitors,
            totalVisitPlaces
        });

    }

    protected override string GetLocalizedStatusActive(ushort buildingID, ref Building data)
    {
        // The birthday status replaces the normal active text only for the balloon variant.
        if (IsCelebratingBirthday())
        {
            return Locale.Get("BUILDING_STATUS_CHIRPYBIRTHDAY");
        }

        return base.GetLocalizedStatusActive(buildingID, ref data);
    }

    public override void CreateBuilding(ushort buildingID, ref Building data)
    {
        base.CreateBuilding(buildingID, ref data);
        int visitPlaceCount = this.m_visitPlaceCount0 + this.m_visitPlaceCount1 + this.m_visitPlaceCount2;
        // Reserves visitor capacity for 5/4 of the summed counts, enough for the per-tier caps.
        // For counts of 50 each: 150*5/4 = 187, while the tier caps sum to 3*62 = 186.
        Singleton<CitizenManager>.instance.CreateUnits(out data.m_citizenUnits, ref Singleton<SimulationManager>.instance.m_randomizer, (int)buildingID, 0, 0, 0, visitPlaceCount * 5 / 4, 0, 0);
    }

    public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
    {
        base.BuildingLoaded(buildingID, ref data, version);
        int visitPlaceCount = this.m_visitPlaceCount0 + this.m_visitPlaceCount1 + this.m_visitPlaceCount2;
        // Applies the same unit total when a saved building is loaded, so its capacity matches the
        // current counts.
        base.EnsureCitizenUnits(buildingID, ref data, 0, 0, visitPlaceCount * 5 / 4, 0);
    }

    public override void ReleaseBuilding(ushort buildingID, ref Building data)
    {
        base.ReleaseBuilding(buildingID, ref data);
    }

    public override void EndRelocating(ushort buildingID, ref Building data)
    {
        base.EndRelocating(buildingID, ref data);
        int visitPlaceCount = this.m_visitPlaceCount0 + this.m_visitPlaceCount1 + this.m_visitPlaceCount2;
        // Re-ensures the same visitor capacity after the building is moved.
        base.EnsureCitizenUnits(buildingID, ref data, 0, 0, visitPlaceCount * 5 / 4, 0);
    }

    public override float GetCurrentRange(ushort buildingID, ref Building data)
    {
        // The range is constant and ignores building state. It is used for both sampling and
        // emitting resources.
        return this.m_entertainmentRadius;
    }

    protected override void ManualActivation(ushort buildingID, ref Building buildingData)
    {

        // Activation shows a one-off happiness icon above the roof and sends a positive
        // entertainment wave with the accumulation as strength.
        if (m_entertainmentAccumulation != 0)
        {

            Vector3 position = buildingData.m_position;
            position.y += this.m_info.m_size.y;
            Singleton<NotificationManager>.instance.AddEvent(NotificationEvent.Type.GainHappiness, position, 1.5f);
            Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Entertainment, (float)m_entertainmentAccumulation, this.m_entertainmentRadius);
        }
    }

    protected override void ManualDeactivation(ushort buildingID, ref Building buildingData)
    {
        // A collapsed building sends a negative abandonment wave sized by its footprint with
        // radius 64. For example, a 4 by 4 lot gives -16. No entertainment wave is sent in this
        // case.
        if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
        {


            Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Abandonment, (float)(-(float)buildingData.Width * buildingData.Length), 64f);
        }
        else if (this.m_entertainmentAccumulation != 0)
        {

            Vector3 position = buildingData.m_position;
            position.y += this.m_info.m_size.y;
            Singleton<NotificationManager>.instance.AddEvent(NotificationEvent.Type.LoseHappiness, position, 1.5f);
            // Mirrors ManualActivation with a loss icon and a negative entertainment wave of the
            // same size.
            Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Sad, ImmaterialResourceManager.Resource.Entertainment, (float)(-(float)this.m_entertainmentAccumulation), this.m_entertainmentRadius);
        }
    }

    public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
    {
		ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
		// Shoreline buildings are snapped to a canal within 40 units and turned to face along the
		// snap direction. The building is then pushed out by its generated depth minus 7. If no
		// shore is found, ShoreNotFound is flagged but the snapped position is still kept.
		if (this.m_info.m_placementMode == BuildingInfo.PlacementMode.Shoreline)
		{
			Vector3 snapPosition;
			Vector3 snapDirection;
			bool shoreFound;
			if (BuildingTool.SnapToCanal(position, out snapPosition, out snapDirection, out shoreFound, 40f, false))
			{
				// Converts the snap direction into the yaw angle used by the placement tool.
				angle = Mathf.Atan2(snapDirection.x, -snapDirection.z);
				snapPosition += snapDirection * (this.m_info.m_generatedInfo.m_max.z - 7f);
				position.x = snapPosition.x;
				position.z = snapPosition.z;
				if (!shoreFound)
				{
					toolErrors |= ToolBase.ToolErrors.ShoreNotFound;
				}
			}
		}
		// The base checks run on the snapped position, and their errors are added to any shore
		// error.
		toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
		return toolErrors;
	}

    public override bool GetWaterStructureCollisionRange(out float min, out float max)
    {
        if (this.m_info.m_placementMode == BuildingInfo.PlacementMode.Shoreline)
        {

            // The lower end of the collision range shrinks as the lot gets longer. Cell length 4
            // gives 12/32 = 0.375, and short lots are capped by the 14 floor at about 0.857.
            min = 12f / Mathf.Max(14f, (float)this.m_info.m_cellLength * 8f);
            max = 1f;
            return true;
        }
        return base.GetWaterStructureCollisionRange(out min, out max);
    }

    public override void BuildingDeactivated(ushort buildingID, ref Building data)
    {
        // ProduceGoods may post under any of these eight reasons, so all of them are withdrawn.
        // The offer is matched by building alone.
        TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
        offer.Building = buildingID;
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.Entertainment, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.EntertainmentB, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.EntertainmentC, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.EntertainmentD, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristA, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristB, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristC, offer);
        Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristD, offer);
        base.BuildingDeactivated(buildingID, ref data);
    }

    public override void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
    {
        base.SimulationStep(buildingID, ref buildingData, ref frameData);
        // Only when the frame index falls in the last 256 frames of each 4096-frame cycle are the
        // counters rolled over and passengers tallied.
        if ((Singleton<SimulationManager>.instance.m_currentFrameIndex & 4095u) >= 3840u)
        {
            // Final values are what GetColor and GetLocalizedStats read. The temporary ones are
            // zeroed so the next cycle collects fresh running maxima.
            buildingData.m_finalImport = buildingData.m_tempImport;
            buildingData.m_finalExport = buildingData.m_tempExport;
            buildingData.m_customBuffer2 = buildingData.m_customBuffer1;
            buildingData.m_tempImport = 0;
            buildingData.m_tempExport = 0;
            buildingData.m_customBuffer1 = 0;
            if (this.m_transportInfo != null)
            {
                // Adds this building's visitors to the shared passenger record for its transport
                // type.
                this.CountUsers(buildingID, ref buildingData, ref Singleton<TransportManager>.instance.m_passengers[(int)this.m_transportInfo.m_transportType]);
            }
        }
        // Vehicle balancing runs on every step, not only during the roll-over window.
        this.CheckVehicles(buildingID, ref buildingData);
    }

    /// <summary>
    /// Walks the building's citizen-unit chain and counts only units flagged Visit. The counter
    /// stops the walk with an error if the chain grows beyond 524288 entries, which would mean a
    /// broken or cyclic list.
    /// </summary>
    private void CountUsers(ushort buildingID, ref Building buildingData, ref TransportPassengerData passengers)
    {
        CitizenManager citizenManager = Singleton<CitizenManager>.instance;
        uint unitID = buildingData.m_citizenUnits;
        int counter = 0;
        while (unitID != 0u)
        {
            if ((citizenManager.m_units.m_buffer[unitID].m_flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None)
            {
                this.CountUsers(ref citizenManager.m_units.m_buffer[unitID], ref passengers);
            }
            unitID = citizenManager.m_units.m_buffer[unitID].m_nextUnit;
            if (++counter > 524288)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
    }

    /// <summary>
    /// Each unit has five citizen slots, and 0 marks an empty slot.
    /// </summary>
    private void CountUsers(ref CitizenUnit unit, ref TransportPassengerData passengers)
    {
        CitizenManager citizenManager = Singleton<CitizenManager>.instance;
        if (unit.m_citizen0 != 0u)
        {
            this.CountUsers(ref citizenManager.m_citizens.m_buffer[unit.m_citizen0], ref passengers);
        }
        if (unit.m_citizen1 != 0u)
        {
            this.CountUsers(ref citizenManager.m_citizens.m_buffer[unit.m_citizen1], ref passengers);
        }
        if (unit.m_citizen2 != 0u)
        {
            this.CountUsers(ref citizenManager.m_citizens.m_buffer[unit.m_citizen2], ref passengers);
        }
        if (unit.m_citizen3 != 0u)
        {
            this.CountUsers(ref citizenManager.m_citizens.m_buffer[unit.m_citizen3], ref passengers);
        }
        if (unit.m_citizen4 != 0u)
        {
            this.CountUsers(ref citizenManager.m_citizens.m_buffer[unit.m_citizen4], ref passengers);
        }
    }

    private void CountUsers(ref Citizen citizen, ref TransportPassengerData passengers)
    {
        // Only citizens currently at their visit location count, so members who are away are
        // skipped. Each counted citizen adds to one tourist-or-resident tally and one age tally.
        if (citizen.CurrentLocation == Citizen.Location.Visit)
        {
            if ((citizen.m_flags & Citizen.Flags.Tourist) != Citizen.Flags.None)
            {
                passengers.m_touristPassengers.m_tempCount++;
            }
            else
            {
                passengers.m_residentPassengers.m_tempCount++;
            }
            switch (Citizen.GetAgeGroup(citizen.Age))
            {
                case Citizen.AgeGroup.Child:
                    passengers.m_childPassengers.m_tempCount++;
                    break;
                case Citizen.AgeGroup.Teen:
                    passengers.m_teenPassengers.m_tempCount++;
                    break;
                case Citizen.AgeGroup.Young:
                    passengers.m_youngPassengers.m_tempCount++;
                    break;
                case Citizen.AgeGroup.Adult:
                    passengers.m_adultPassengers.m_tempCount++;
                    break;
                case Citizen.AgeGroup.Senior:
                    passengers.m_seniorPassengers.m_tempCount++;
                    break;
            }
        }
    }

    protected override void HandleWorkAndVisitPlaces(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveWorkerCount, ref int totalWorkerCount, ref int workPlaceCount, ref int aliveVisitorCount, ref int totalVisitorCount, ref int visitPlaceCount)
    {
        // Declares visit places only, with no work places, and lets GetVisitBehaviour fill the
        // visitor counts.
        visitPlaceCount += this.m_visitPlaceCount0 + this.m_visitPlaceCount1 + this.m_visitPlaceCount2;
        this.GetVisitBehaviour(buildingID, ref buildingData, ref behaviour, ref aliveVisitorCount, ref totalVisitorCount);
    }

    protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
    {
        // The base logic runs first, and the entertainment and offer logic below builds on its
        // rates.
        base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);

		ImmaterialResourceManager resourceManager = Singleton<ImmaterialResourceManager>.instance;
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte district = districtManager.GetDistrict(buildingData.m_position);
		DistrictPolicies.Services servicePolicies = districtManager.m_districts.m_buffer[(int)district].m_servicePolicies;
		// Rounds up the production-scaled share of the accumulation. At rate 50 with accumulation
		// 100 the result is 50.
		int entertainment = (productionRate * this.m_entertainmentAccumulation + 99) / 100;
		float currentRange = this.GetCurrentRange(buildingID, ref buildingData);
		int attractiveness;
		resourceManager.CheckLocalResource(ImmaterialResourceManager.Resource.Attractiveness, buildingData.m_position, currentRange, out attractiveness);
		int tourCoverage;
		resourceManager.CheckLocalResource(ImmaterialResourceManager.Resource.TourCoverage, buildingData.m_position, currentRange, out tourCoverage);
		// More nearby tour coverage lowers attractiveness. With attractiveness 80 and coverage 40
		// the result is 80*250/100 = 200, but with coverage 100 it is 80*250/200 = 100.
		attractiveness = attractiveness * 250 / Mathf.Max(100, tourCoverage * 2);
		// Stores attractiveness in a byte for the debug pull, clamped to 0 to 255.
		buildingData.m_workerProblemTimer = (byte)Mathf.Clamp(attractiveness, 0, 255);
		if (!m_isChirpyBirthdayBalloon)
		{
			// Non-balloon entertainment is scaled by attractiveness as a percent. For example, 100
			// with attractiveness 200 gives 200. The balloon keeps the unscaled value.
			entertainment = (entertainment * attractiveness + 50) / 100;
		}
		if (entertainment != 0 && currentRange > 0f)
		{
			byte park = districtManager.GetPark(buildingData.m_position);
			// Inside a pedestrian-zone park the entertainment goes to the park instead of the area
			// resource.
			if (park != 0 && districtManager.m_parks.m_buffer[(int)park].IsPedestrianZone)
			{
				districtManager.m_parks.m_buffer[(int)park].AddEntertainment(entertainment);
			}
			else
			{
				resourceManager.AddResource(ImmaterialResourceManager.Resource.Entertainment, entertainment, buildingData.m_position, currentRange);
			}
		}
		if (currentRange > 0f)
		{
			// Adds a fixed 50 tour coverage on every call, whatever the production rate. This is
			// what other tour buildings then sample to lower their attractiveness.
			resourceManager.AddResource(ImmaterialResourceManager.Resource.TourCoverage, 50, buildingData.m_position, currentRange);
		}

        // With no final production, the entertainment and coverage above are still emitted, but
        // statistics and visitor offers are skipped.
        if (finalProductionRate == 0)
        {
            return;
        }
        // Records the tourist share of alive visitors as 0 to 255, with the divisor kept at least
        // 1. The lower clamp bound keeps the cycle's maximum. For example, 30 tourists out of 60
        // visitors gives 127.
        buildingData.m_tempExport = (byte)Mathf.Clamp(behaviour.m_touristCount * 255 / Mathf.Max(1, aliveVisitorCount), (int)buildingData.m_tempExport, 255);
        // Keeps the largest alive-visitor count seen this cycle.
        buildingData.m_customBuffer1 = (ushort)Mathf.Clamp(aliveVisitorCount, (int)buildingData.m_customBuffer1, 65535);
        if (buildingData.m_finalExport != 0)
        {
            // The last finalized tourist share is added to the district's export tally.
            districtManager.m_districts.m_buffer[(int)district].m_playerConsumption.m_tempExportAmount += buildingData.m_finalExport;
        }
        this.HandleDead(buildingID, ref buildingData, ref behaviour, totalVisitorCount);
        int visitPlaces0 = Mathf.Min((finalProductionRate * this.m_visitPlaceCount0 + 99) / 100, this.m_visitPlaceCount0 * 5 / 4);
        int visitPlaces1 = Mathf.Min((finalProductionRate * this.m_visitPlaceCount1 + 99) / 100, this.m_visitPlaceCount1 * 5 / 4);
        int visitPlaces2 = Mathf.Min((finalProductionRate * this.m_visitPlaceCount2 + 99) / 100, this.m_visitPlaceCount2 * 5 / 4);
        // Total places are kept at least 1 so the proportional splits below never divide by zero.
        int totalVisitPlaces = Mathf.Max(1, visitPlaces0 + visitPlaces1 + visitPlaces2);
        int freePlaces = Mathf.Max(0, totalVisitPlaces - totalVisitorCount);
        int maxVisitPlaces = Mathf.Max(Mathf.Max(visitPlaces0, visitPlaces1), Mathf.Max(1, visitPlaces2));
        // Free places are split by tier share, and integer division can drop some. With 10 free
        // places and tiers of 50, 50 and 50, each tier gets 3, so 9 are offered.
        int free0 = freePlaces * visitPlaces0 / totalVisitPlaces;
        int free1 = freePlaces * visitPlaces1 / totalVisitPlaces;
        int free2 = freePlaces * visitPlaces2 / totalVisitPlaces;
        if (free0 + free1 + free2 > 0)
        {
            // Priority starts from the largest free share, is scaled by attractiveness, then
            // becomes an eighth-based fraction of the largest tier, with a floor of 1. For
            // example, 30 with attractiveness 200 gives 60, and 60*8/50 gives 9.
            int priority = Mathf.Max(Mathf.Max(free0, free1), Mathf.Max(1, free2));
            priority = (priority * attractiveness + 50) / 100;
            TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
            offer.Priority = Mathf.Max(1, priority * 8 / maxVisitPlaces);
            offer.Building = buildingID;
            offer.Position = buildingData.m_position;
            offer.Amount = free0 + free1 + free2;
            // The offer is passive, so matched visitors come to the building rather than anything
            // being sent out.
            offer.Active = false;
            // Only under PreferParks can the offer go out under a tourist reason, picked at random
            // from eight reasons. Otherwise it is one of the four entertainment reasons.
            if ((servicePolicies & DistrictPolicies.Services.PreferParks) != DistrictPolicies.Services.None)
            {
                switch (Singleton<SimulationManager>.instance.m_randomizer.Int32(8u))
                {
                    case 0:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Entertainment, offer);
                        return;
                    case 1:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentB, offer);
                        return;
                    case 2:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentC, offer);
                        return;
                    case 3:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentD, offer);
                        return;
                    case 4:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristA, offer);
                        return;
                    case 5:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristB, offer);
                        return;
                    case 6:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristC, offer);
                        return;
                    case 7:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristD, offer);
                        return;
                    default:
                        return;
                }
            }
            else
            {
                switch (Singleton<SimulationManager>.instance.m_randomizer.Int32(4u))
                {
                    case 0:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Entertainment, offer);
                        return;
                    case 1:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentB, offer);
                        return;
                    case 2:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentC, offer);
                        return;
                    case 3:
                        Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.EntertainmentD, offer);
                        return;
                    default:
                        return;
                }
            }
        }

    }

    public override void CalculateUnspawnPosition(ushort buildingID, ref Building data, ref Randomizer randomizer, VehicleInfo info, out Vector3 position, out Vector3 target)
    {
        // Vehicles of the building's own service, sub-service and level vanish at the spawn point,
        // with the target set to the same position. Other vehicles use the base behaviour.
        if (info.m_class.m_service == this.m_info.m_class.m_service && info.m_class.m_subService == this.m_info.m_class.m_subService && info.m_class.m_level == this.m_info.m_class.m_level)
        {
            position = data.CalculatePosition(this.m_vehicleSpawnPosition);
            target = position;
            return;
        }
        base.CalculateUnspawnPosition(buildingID, ref data, ref randomizer, info, out position, out target);
    }

    private bool IsCelebratingBirthday()
    {
        // The birthday only ever applies to the balloon variant.
        if (m_isChirpyBirthdayBalloon)
        {
            return SimulationManager.IsSkylinesBirthday();
        }

        return false;
    }

    private int GetCitiesSkylinesAge()
    {
        // Subtracts a fixed year from the current local year, with a floor of 7. The result is
        // used as the birthday vehicle count.
        var age = DateTime.Now.Year - 2015;
        if (age < 7)
        {
            age = 7;
        }
        return age;
    }

    private void CheckVehicles(ushort buildingID, ref Building data)
    {
        // The birthday count replaces m_vehicleCount only while IsCelebratingBirthday holds.
        int vehicleCount = IsCelebratingBirthday() ? GetCitiesSkylinesAge() : m_vehicleCount;
        int targetCount;
        // The target is non-zero only when Active is set and Evacuating is not, so evacuating
        // buildings send all their vehicles home.
        if ((data.m_flags & (Building.Flags.Evacuating | Building.Flags.Active)) == Building.Flags.Active)
        {
            targetCount = vehicleCount;
        }
        else
        {
            targetCount = 0;
        }
        int activeCount = 0;
        int totalCount = 0;
        VehicleManager vehicleManager = Singleton<VehicleManager>.instance;
        ushort vehicleID = data.m_ownVehicles;
        int counter = 0;
        while (vehicleID != 0)
        {
            totalCount++;
            Vehicle.Flags flags = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_flags;
            // Returning vehicles are sent back to the building while the active total is below
            // target. Any extra ones keep returning.
            if ((flags & Vehicle.Flags.GoingBack) != Vehicle.Flags.None)
            {
                if (activeCount < targetCount)
                {
                    activeCount++;
                    VehicleInfo info = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].Info;
                    info.m_vehicleAI.SetTarget(vehicleID, ref vehicleManager.m_vehicles.m_buffer[(int)vehicleID], buildingID);
                }
            }
            else if (++activeCount > targetCount)
            {
                VehicleInfo info2 = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].Info;
                info2.m_vehicleAI.SetTarget(vehicleID, ref vehicleManager.m_vehicles.m_buffer[(int)vehicleID], 0);
            }
            vehicleID = vehicleManager.m_vehicles.m_buffer[(int)vehicleID].m_nextOwnVehicle;
            // Stops with an error if the own-vehicle chain exceeds 16384 entries.
            if (++counter > 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
        // The total includes returning vehicles. At most one vehicle is created per step, so the
        // fleet tops up gradually.
        if (totalCount < targetCount)
        {
            SimulationManager simulationManager = Singleton<SimulationManager>.instance;
            VehicleInfo vehicleInfo = null;
            if (m_overrideVehicleClass != null)
            {
                vehicleInfo = vehicleManager.GetRandomVehicleInfo(ref simulationManager.m_randomizer, this.m_overrideVehicleClass.m_service, this.m_overrideVehicleClass.m_subService, this.m_overrideVehicleClass.m_level);
            }
            else
            {
                vehicleInfo = vehicleManager.GetRandomVehicleInfo(ref simulationManager.m_randomizer, this.m_info.m_class.m_service, this.m_info.m_class.m_subService, this.m_info.m_class.m_level);
            }
            if (vehicleInfo != null)
            {
                Vector3 position = data.CalculatePosition(this.m_vehicleSpawnPosition);
                // A new vehicle gets the building as both source and target. If creation fails,
                // nothing happens and the next step tries again.
                if (vehicleManager.CreateVehicle(out vehicleID, ref simulationManager.m_randomizer, vehicleInfo, position, TransferManager.TransferReason.None, false, false))
                {
                    vehicleInfo.m_vehicleAI.SetSource(vehicleID, ref vehicleManager.m_vehicles.m_buffer[(int)vehicleID], buildingID);
                    vehicleInfo.m_vehicleAI.SetTarget(vehicleID, ref vehicleManager.m_vehicles.m_buffer[(int)vehicleID], buildingID);
                }
            }
        }
    }

    public override string GetLocalizedTooltip()
    {
		// The tooltip shows the combined tier capacity, not the 5/4 unit reserve.
		int visitPlaceCount = this.m_visitPlaceCount0 + this.m_visitPlaceCount1 + this.m_visitPlaceCount2;

		string tooltip = LocaleFormatter.FormatGeneric("AIINFO_WATER_CONSUMPTION", new object[]
		{
		this.GetWaterConsumption() * 16
		}) + Environment.NewLine + LocaleFormatter.FormatGeneric("AIINFO_ELECTRICITY_CONSUMPTION", new object[]
		{
		this.GetElectricityConsumption() * 16
		});

		return TooltipHelper.Append(base.GetLocalizedTooltip(), TooltipHelper.Format(new string[]
		{
			LocaleFormatter.Info1, tooltip,
			LocaleFormatter.Info2, LocaleFormatter.FormatGeneric("AIINFO_VISITOR_CAPACITY", new object[]
			{
				visitPlaceCount
			}),
			LocaleFormatter.Entertainment, LocaleFormatter.FormatGeneric("AIINFO_ENTERTAINMENT_ACCUMULATION", new object[]
			{
				this.m_entertainmentAccumulation
			})
		}));
    }

    public override string GetLocalizedStats(ushort buildingID, ref Building data)
    {
        // Converts the 0 to 255 tourist share back into a head count, rounded up. A share of 127
        // with 60 visitors gives (7620+254)/255 = 30.
        int touristCount = (data.m_finalExport * data.m_customBuffer2 + 254) / 255;
        int visitorCount = (int)data.m_customBuffer2;
        string text = LocaleFormatter.FormatGeneric("AIINFO_VISITORS", new object[]
        {
            visitorCount
        });
        text += Environment.NewLine;
        return text + LocaleFormatter.FormatGeneric("AIINFO_TOURISTS", new object[]
        {
            touristCount
        });
    }

    public override bool RequireRoadAccess()
    {
        // Any non-zero visitor tier forces road access even when the base class would not require
        // it.
        return base.RequireRoadAccess() || this.m_visitPlaceCount0 != 0 || this.m_visitPlaceCount1 != 0 || this.m_visitPlaceCount2 != 0;
    }

}
