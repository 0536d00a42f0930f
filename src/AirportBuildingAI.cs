/*
 * Runs an airport terminal building and ties it to an airport park area found at the building's
 * position, creating that area when the building is placed outside one. Creation, loading,
 * relocation and release keep the park's building registration and the building's citizen units in
 * step, and the same "park exists and is an airport" check is repeated inline in each of them.
 * ProduceGoods feeds attractiveness, workers and visitor capacity into the park and posts tourist
 * offers. SimulationStep periodically rolls the temporary export and visitor maxima into final
 * values that GetColor and GetLocalizedStats read. Dead citizens and crime are handed to the
 * park's gate building when one exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

public class AirportBuildingAI : PlayerBuildingAI {
	/// <summary>
	/// Visitor places per tourist wealth level; their sum sets capacity, and one and a half times
	/// the sum is reserved as visit units (defaults 50+50+50 give 150, so 225 units).
	/// </summary>
	[CustomizableProperty("Low Wealth Tourists", "Tourists", 0)]
	public int m_visitPlaceCount0 = 50;
	[CustomizableProperty("Medium Wealth Tourists", "Tourists", 1)]
	public int m_visitPlaceCount1 = 50;
	[CustomizableProperty("High Wealth Tourists", "Tourists", 2)]
	public int m_visitPlaceCount2 = 50;
	/// <summary>
	/// Worker places per education level, summed into the work unit count (defaults 5+12+9+4 give
	/// 30).
	/// </summary>
	[CustomizableProperty("Uneducated Workers", "Workers", 0)]
	public int m_workPlaceCount0 = 5;
	[CustomizableProperty("Educated Workers", "Workers", 1)]
	public int m_workPlaceCount1 = 12;
	[CustomizableProperty("Well Educated Workers", "Workers", 2)]
	public int m_workPlaceCount2 = 9;
	[CustomizableProperty("Highly Educated Workers", "Workers", 3)]
	public int m_workPlaceCount3 = 4;
    /// <summary>
    /// Noise reported through GetPollutionAccumulation; ground pollution is always zero.
    /// </summary>
    [CustomizableProperty("Noise Accumulation", "Pollution")]
    public int m_noiseAccumulation = 50;
    [CustomizableProperty("Noise Radius", "Pollution")]
    public float m_noiseRadius = 100f;
	/// <summary>
	/// Attractiveness strength; when zero, the influence radius, info-view color and activation
	/// waves all fall back to neutral or nothing.
	/// </summary>
	[CustomizableProperty("Attractiveness Accumulation")]
	public int m_attractivenessAccumulation = 100;
	[CustomizableProperty("Attractiveness Radius")]
	public float m_attractivenessRadius = 400f;

    /// <summary>
    /// Reports a single attractiveness entry; its radius is zero when accumulation is zero, so no
    /// area is drawn for a building that adds nothing.
    /// </summary>
    public override ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
	{
		return new ImmaterialResourceManager.ResourceData[1]
		{
				new ImmaterialResourceManager.ResourceData
				{
						m_resource = ImmaterialResourceManager.Resource.Attractiveness,
						m_radius = m_attractivenessAccumulation != 0 ? m_attractivenessRadius : 0f
				}
		};
	}
	
	/// <summary>
	/// Colors the building per info view: tourism share, attractiveness, or a fixed transport
	/// color.
	/// </summary>
	public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		switch (infoMode)
		{
			case InfoManager.InfoMode.Tourism:
				if (subInfoMode == InfoManager.SubInfoMode.Default)
				{
					// Uses the larger of the current-period and last-period tourist ratio, so the
					// color does not drop to neutral right after SimulationStep resets the
					// temporary value.
					if (data.m_tempExport != 0 || data.m_finalExport != 0)
						return GetTourismColor((int) Mathf.Max((int) data.m_tempExport, (int) data.m_finalExport));
					else
						return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
				else if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
				{
                    // Scaled by 100 before being passed to GetAttractivenessColor, so the default
                    // accumulation of 100 is passed as 10000.
                    if (m_attractivenessAccumulation != 0)
                        return GetAttractivenessColor(m_attractivenessAccumulation * 100);
                    else
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
				else
				{
					return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
				default:
					if (infoMode != InfoManager.InfoMode.Transport)
						return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
					// Fixed entry 4 of the transport color table, used for every building of this
					// type in the transport view.
					return Singleton<TransportManager>.instance.m_properties.m_transportColors[4];
		}
	}

	public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		// Placement opens the transport view with the WaterPower sub-mode, the same sub-mode
		// GetColor maps to attractiveness under tourism.
		mode = InfoManager.InfoMode.Transport;
		subMode = InfoManager.SubInfoMode.WaterPower;
	}

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		// Counter entry 14 goes up once per initialized prefab and is lowered again in
		// DestroyPrefab, so the two calls must stay paired.
		Singleton<DistrictManager>.instance.m_parkBuildingTypeCount[14]++;
	}

	public override void DestroyPrefab()
	{
		Singleton<DistrictManager>.instance.m_parkBuildingTypeCount[14]--;
		base.DestroyPrefab();
	}

	/// <summary>
	/// Returns the park index at the building's position, or 0 when there is none or it is not an
	/// airport. The other methods repeat this test inline, so a change to the rule must be made in
	/// each of them.
	/// </summary>
	public byte GetArea(ushort buildingID, ref Building data)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		return area;
	}

	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		base.CreateBuilding(buildingID, ref data);
		int workCount = m_workPlaceCount0 + m_workPlaceCount1 + m_workPlaceCount2 + m_workPlaceCount3;
		int visitCount = m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2;
		// Reserves workCount work units and one and a half times visitCount visit units; with the
		// defaults that is 30 workers and 225 visitors.
		Singleton<CitizenManager>.instance.CreateUnits(out data.m_citizenUnits, ref Singleton<SimulationManager>.instance.m_randomizer, buildingID, 0, 0, workCount, visitCount * 3 / 2, 0, 0);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		// Only when no airport area covers the building is a new Level1 airport park created and
		// painted with a 96-unit brush centered on the building. If CreatePark fails, area stays 0
		// and the building is registered under 0.
		if (area == 0 && instance.CreatePark(out area, DistrictPark.ParkType.Airport, DistrictPark.ParkLevel.Level1))
		{
			DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, area, 96f, data.m_position, data.m_position, false);
			instance.ParkNamesModified();
			// The new park's terrain height is taken from the building's height at creation.
			Singleton<DistrictManager>.instance.m_parks.m_buffer[(int) area].m_terrainHeight = data.m_position.y;
		}
		// Registration happens whether the park was found, created or not created, and must be
		// matched by RemoveParkBuilding in ReleaseBuilding or BeginRelocating.
		instance.AddParkBuilding(area, m_info, DistrictPark.ParkType.Airport);
		instance.m_airportAreaCreated.Disable();
	}

	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		// On load, units are topped up instead of created, so saves made with different place
		// counts still get enough units.
		base.BuildingLoaded(buildingID, ref data, version);
		int workCount = m_workPlaceCount0 + m_workPlaceCount1 + m_workPlaceCount2 + m_workPlaceCount3;
		int visitCount = m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2;
		EnsureCitizenUnits(buildingID, ref data, 0, workCount, visitCount * 3 / 2, 0);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		// Re-registers the building with its park, because registrations are rebuilt on load
		// rather than stored.
		instance.AddParkBuilding(area, m_info, DistrictPark.ParkType.Airport);
	}

	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		// Unregisters from the park first, while the position still resolves to the same area it
		// was registered under.
		instance.RemoveParkBuilding(area, m_info, DistrictPark.ParkType.Airport);
		ReleaseWorkers(buildingID, ref data);
		base.ReleaseBuilding(buildingID, ref data);
	}

	/// <summary>
	/// Walks the building's linked list of source citizen instances and releases those that are not
	/// animals and whose class service is PublicTransport; the next link is read before a release
	/// so the walk can continue.
	/// </summary>
	private void ReleaseWorkers(ushort buildingID, ref Building data)
	{
		CitizenManager instance = Singleton<CitizenManager>.instance;
		ushort instanceID = data.m_sourceCitizens;
		int count = 0;
		while (instanceID != 0)
		{
			ushort nextSourceInstance = instance.m_instances.m_buffer[(int) instanceID].m_nextSourceInstance;
			CitizenInfo info = instance.m_instances.m_buffer[(int) instanceID].Info;
			if (!info.m_citizenAI.IsAnimal() && info.m_class.m_service == ItemClass.Service.PublicTransport)
				instance.ReleaseCitizenInstance(instanceID);
			instanceID = nextSourceInstance;
			// Stops after 65536 steps and logs an error, so a corrupted or cyclic list cannot hang
			// the simulation.
			if (++count > 65536)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	public override void BeginRelocating(ushort buildingID, ref Building data)
	{
		base.BeginRelocating(buildingID, ref data);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		// Removes the registration at the old position; EndRelocating adds it back at the new one,
		// so each Begin must be followed by an End.
		instance.RemoveParkBuilding(area, m_info, DistrictPark.ParkType.Airport);
	}

	public override void EndRelocating(ushort buildingID, ref Building data)
	{
		base.EndRelocating(buildingID, ref data);
		// Park gates are rechecked after the move, then units are topped up and the building is
		// registered with the park at its new position.
		Singleton<DistrictManager>.instance.CheckParkGates();
		int workCount = m_workPlaceCount0 + m_workPlaceCount1 + m_workPlaceCount2 + m_workPlaceCount3;
		int visitCount = m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2;
		EnsureCitizenUnits(buildingID, ref data, 0, workCount, visitCount * 3 / 2, 0);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte area = instance.GetPark(data.m_position);
		if (area != 0 && ! instance.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		instance.AddParkBuilding(area, m_info, DistrictPark.ParkType.Airport);
	}

	public override void BuildingUpgraded(ushort buildingID, ref Building data)
	{
		base.BuildingUpgraded(buildingID, ref data);
		int workCount = m_workPlaceCount0 + m_workPlaceCount1 + m_workPlaceCount2 + m_workPlaceCount3;
		int visitCount = m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2;
		// An upgraded prefab may have different place counts, so units are topped up the same way
		// as on load.
		EnsureCitizenUnits(buildingID, ref data, 0, workCount, visitCount * 3 / 2, 0);
	}

	/// <summary>
	/// Shows a happiness icon above the roof and sends a positive attractiveness wave of
	/// m_attractivenessAccumulation over m_attractivenessRadius.
	/// </summary>
	protected override void ManualActivation(ushort buildingID, ref Building buildingData)
	{
        if (m_attractivenessAccumulation != 0)
		{
			Vector3 position = buildingData.m_position;
			position.y += m_info.m_size.y;
			NotificationManager instance = Singleton<NotificationManager>.instance;
			instance.AddEvent(NotificationEvent.Type.GainHappiness, position, 1.5f);
            instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Attractiveness, (float)m_attractivenessAccumulation, m_attractivenessRadius);
		}
	}

	protected override void ManualDeactivation(ushort buildingID, ref Building buildingData)
	{
		// A collapsed building sends a negative abandonment wave scaled by its footprint (width
		// times length) over a fixed 64 radius instead of the attractiveness loss.
		if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
			Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Abandonment, -(float) buildingData.Width * buildingData.Length, 64f);
        else if (m_attractivenessAccumulation != 0)
		{
			Vector3 position = buildingData.m_position;
			position.y += m_info.m_size.y;
			NotificationManager instance = Singleton<NotificationManager>.instance;
			instance.AddEvent(NotificationEvent.Type.LoseHappiness, position, 1.5f);
            instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Sad, ImmaterialResourceManager.Resource.Attractiveness, (float)-m_attractivenessAccumulation, m_attractivenessRadius);
		}
	}

	/// <summary>
	/// ProduceGoods posts its offer under one of four tourist reasons picked at random, so all four
	/// are withdrawn to be sure none remains for an inactive building.
	/// </summary>
	public override void BuildingDeactivated(ushort buildingID, ref Building data)
	{
		TransferManager.TransferOffer offer = new TransferManager.TransferOffer();
		offer.Building = buildingID;
		Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristA, offer);
		Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristB, offer);
		Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristC, offer);
		Singleton<TransferManager>.instance.RemoveOutgoingOffer(TransferManager.TransferReason.TouristD, offer);
		base.BuildingDeactivated(buildingID, ref data);
	}

	protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
	{
		base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte park = instance.GetPark(buildingData.m_position);
		byte district = instance.GetDistrict(buildingData.m_position);
		if (park != 0 && !instance.m_parks.m_buffer[(int) park].IsAirport)
			park = 0;
        // Rounds up, so any nonzero rate gives at least 1: rate 100 with accumulation 100 gives
        // (10000+99)/100 = 100, and rate 1 gives (100+99)/100 = 1.
        int attractiveness = (productionRate * m_attractivenessAccumulation + 99) / 100;
		if (attractiveness != 0 && park != 0)
			instance.m_parks.m_buffer[(int) park].AddAttractiveness(attractiveness);
		int resourceAmount = attractiveness;
		if (resourceAmount != 0)
		{
			// The immediate attractiveness radius comes from the footprint (a 4x6 building gives
			// 48), not from m_attractivenessRadius.
			float radius = (float) Mathf.Max(buildingData.Width, buildingData.Length) * 8f;
			Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Attractiveness, resourceAmount, buildingData.m_position, radius);
		}
		// Workers count toward the park only when the park has a main gate.
		if (park != 0 && instance.m_parks.m_buffer[(int) park].m_mainGate != (ushort) 0)
			instance.m_parks.m_buffer[(int) park].AddWorkers(aliveWorkerCount);
		// Everything below runs only while the building is producing, so an idle airport posts no
		// tourist offers and adds no visitor capacity.
		if (finalProductionRate == 0)
			return;
		frameData.m_productionState += (byte) 100;
		// Tourist share of alive visitors, scaled to 0..255. Clamping with the current value as
		// the lower bound makes m_tempExport the highest share seen this period; for example, 30
		// tourists among 60 visitors gives 127.
		buildingData.m_tempExport = (byte) Mathf.Clamp((int) behaviour.m_touristCount * (int) byte.MaxValue / Mathf.Max(1, aliveVisitorCount), (int) buildingData.m_tempExport, (int) byte.MaxValue);
		// Same running maximum for the alive visitor count; SimulationStep copies it to
		// m_customBuffer2 for the stats panel.
		buildingData.m_customBuffer1 = (ushort) Mathf.Clamp(aliveVisitorCount, (int) buildingData.m_customBuffer1, (int) ushort.MaxValue);
		if (buildingData.m_finalExport != (byte) 0)
		{
			instance.m_districts.m_buffer[(int) district].m_playerConsumption.m_tempExportAmount += buildingData.m_finalExport;
		}
		HandleDead(buildingID, ref buildingData, ref behaviour, totalVisitorCount);
		// Visit places per wealth level scale with the production rate, rounded up and capped at
		// one and a half times the configured count: rate 100 with 50 places gives 50, and rate
		// 200 is capped at 75.
		int visitCount1 = Mathf.Min((finalProductionRate * m_visitPlaceCount0 + 99) / 100, m_visitPlaceCount0 * 3 / 2);
		int visitCount2 = Mathf.Min((finalProductionRate * m_visitPlaceCount1 + 99) / 100, m_visitPlaceCount1 * 3 / 2);
		int visitCount3 = Mathf.Min((finalProductionRate * m_visitPlaceCount2 + 99) / 100, m_visitPlaceCount2 * 3 / 2);
		if (park != 0)
		{
			int visitorCapacity = (int) instance.m_parks.m_buffer[(int) park].m_tempVisitorCapacity + visitCount1 + visitCount2 + visitCount3;
			// The park's visitor capacity is capped at 65535 because the field is a ushort.
			instance.m_parks.m_buffer[(int) park].m_tempVisitorCapacity = (ushort) Mathf.Min((int) ushort.MaxValue, visitorCapacity);
		}
		// Kept at least 1 so the per-level division below never divides by zero.
		int totalVisitPlaces = Mathf.Max(1, visitCount1 + visitCount2 + visitCount3);
		int freeVisitPlaces = Mathf.Max(0, totalVisitPlaces - totalVisitorCount);
		int maxVisitCount = Mathf.Max(Mathf.Max(visitCount1, visitCount2), Mathf.Max(1, visitCount3));
		// Free places are split across wealth levels in proportion to their share, using integer
		// division: 60 free places over 50/50/50 give 20 each.
		int freeCount1 = freeVisitPlaces * visitCount1 / totalVisitPlaces;
		int freeCount2 = freeVisitPlaces * visitCount2 / totalVisitPlaces;
		int freeCount3 = freeVisitPlaces * visitCount3 / totalVisitPlaces;
		int maxFreeCount = Mathf.Max(Mathf.Max(freeCount1, freeCount2), Mathf.Max(1, freeCount3));
		if (freeCount1 + freeCount2 + freeCount3 > 0)
		{
			TransferManager.TransferOffer offer = new TransferManager.TransferOffer();
			// Priority grows with the largest free share relative to the largest level, with a
			// minimum of 1: with 20 free of 50 it is 20*8/50 = 3.
			offer.Priority = Mathf.Max(1, maxFreeCount * 8 / maxVisitCount);
			offer.Building = buildingID;
			offer.Position = buildingData.m_position;
			offer.Amount = freeCount1 + freeCount2 + freeCount3;
			// Passive offer: the building waits for tourists to be matched to it rather than
			// sending anyone.
			offer.Active = false;
			switch (Singleton<SimulationManager>.instance.m_randomizer.Int32(4U))
			{
				case 0:
					Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristA, offer);
					break;
				case 1:
					Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristB, offer);
					break;
				case 2:
					Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristC, offer);
					break;
				case 3:
					Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.TouristD, offer);
					break;
			}
		}
	}

	/// <summary>
	/// When death care is unlocked and the airport park has a gate (the random gate first,
	/// otherwise the main gate), dead citizens at this building are moved into visit units of the
	/// gate building. Without a gate the base handling runs. In every case the death timer and the
	/// death problem are cleared at the end.
	/// </summary>
	protected override void HandleDead(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, int citizenCount)
	{
		if (behaviour.m_deadCount != 0 && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.DeathCare))
		{
			DistrictManager districtManager = Singleton<DistrictManager>.instance;
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			CitizenManager citizenManager = Singleton<CitizenManager>.instance;
			byte area = districtManager.GetPark(buildingData.m_position);
			if (area != 0 && ! districtManager.m_parks.m_buffer[(int) area].IsAirport)
				area = 0;
			ushort gate = 0;
			if (area != 0)
			{
				gate = districtManager.m_parks.m_buffer[(int) area].m_randomGate;
				if (gate == 0)
					gate = districtManager.m_parks.m_buffer[(int) area].m_mainGate;
			}
			if (gate == 0)
			{
				base.HandleDead(buildingID, ref buildingData, ref behaviour, citizenCount);
			} else
			{
				uint citizenUnit1 = buildingData.m_citizenUnits;
				uint citizenUnit2 = buildingManager.m_buildings.m_buffer[(int) gate].m_citizenUnits;
				int unitCount = 0;
				while (citizenUnit1 != 0U)
				{
					uint nextUnit1 = citizenManager.m_units.m_buffer[(int) citizenUnit1].m_nextUnit;
					for (int index = 0; index < 5; ++index)
					{
						uint citizen = citizenManager.m_units.m_buffer[(int) citizenUnit1].GetCitizen(index);
						// Only dead citizens whose current location resolves to this building are
						// moved.
						if (citizen != 0U && citizenManager.m_citizens.m_buffer[(int) citizen].Dead && (citizenManager.m_citizens.m_buffer[(int) citizen].GetBuildingByLocation() == buildingID && gate != (ushort) 0))
						{
							int gateUnitCount = 0;
							// The position in the gate's unit list is kept across citizens, so
							// each search resumes at the unit that took the previous one. Once the
							// list is exhausted, no later citizen in this call is moved.
							while (citizenUnit2 != 0U)
							{
								if ((citizenManager.m_units.m_buffer[(int) citizenUnit2].m_flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None && citizenManager.m_citizens.m_buffer[(int) citizen].AddToUnit(citizen, ref citizenManager.m_units.m_buffer[(int) citizenUnit2]))
									break;
								citizenUnit2 = citizenManager.m_units.m_buffer[(int) citizenUnit2].m_nextUnit;
								// Guard against a corrupted or cyclic gate unit list; the walk
								// stops after 524288 steps.
								if (++gateUnitCount > 524288)
								{
									CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
									break;
								}
							}
							// A nonzero unit means AddToUnit succeeded. The citizen leaves this
							// building's unit, loses its instance, and becomes a visitor of the
							// gate.
							if (citizenUnit2 != 0U)
							{
								citizenManager.m_units.m_buffer[(int) citizenUnit1].SetCitizen(index, 0U);
								ushort citizenInstance = citizenManager.m_citizens.m_buffer[(int) citizen].m_instance;
								if (citizenInstance != (ushort) 0)
									citizenManager.ReleaseCitizenInstance(citizenInstance);
								citizenManager.m_citizens.m_buffer[(int) citizen].CurrentLocation = Citizen.Location.Visit;
								ushort visitBuilding = citizenManager.m_citizens.m_buffer[(int) citizen].m_visitBuilding;
								// Removes the citizen from the visit units of any other building
								// it was recorded at, so it is held in only one place.
								if (visitBuilding != (ushort) 0 && visitBuilding != buildingID)
									citizenManager.m_citizens.m_buffer[(int) citizen].RemoveFromUnits(citizen, buildingManager.m_buildings.m_buffer[(int) visitBuilding].m_citizenUnits, CitizenUnit.Flags.Visit);
								citizenManager.m_citizens.m_buffer[(int) citizen].m_visitBuilding = gate;
							}
						}
					}
					citizenUnit1 = nextUnit1;
					if (++unitCount > 524288)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// Runs after both branches, so the airport itself never shows a death problem, even when
		// dead citizens could not be moved.
		buildingData.m_deathProblemTimer = (byte) 0;
		buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, (Notification.ProblemStruct) Notification.Problem1.Death);
	}

	/// <summary>
	/// With a park gate present, crime is computed here and pushed to the gate building; otherwise
	/// the base handling applies.
	/// </summary>
	protected override void HandleCrime(ushort buildingID, ref Building data, int crimeAccumulation, int citizenCount)
	{
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		byte area = districtManager.GetPark(data.m_position);
		if (area != 0 && ! districtManager.m_parks.m_buffer[(int) area].IsAirport)
			area = 0;
		ushort gate = 0;
		if (area != 0)
		{
			gate = districtManager.m_parks.m_buffer[(int) area].m_randomGate;
			if (gate == 0)
				gate = districtManager.m_parks.m_buffer[(int) area].m_mainGate;
		}
		if (gate == 0)
			base.HandleCrime(buildingID, ref data, crimeAccumulation, citizenCount);
		else {
			if (crimeAccumulation != 0)
			{
				if (Singleton<SimulationManager>.instance.m_isNightTime)
					crimeAccumulation = crimeAccumulation * 5 >> 2;
				if (data.m_eventIndex != (ushort) 0)
				{
					EventManager eventManager = Singleton<EventManager>.instance;
					EventInfo info = eventManager.m_events.m_buffer[(int) data.m_eventIndex].Info;
					crimeAccumulation = info.m_eventAI.GetCrimeAccumulation(data.m_eventIndex, ref eventManager.m_events.m_buffer[(int) data.m_eventIndex], crimeAccumulation);
				}
				// Replaced by a random value from 0 up to the current amount before the Law
				// faculty bonus reduces it further.
				crimeAccumulation = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint) crimeAccumulation);
				crimeAccumulation = UniqueFacultyAI.DecreaseByBonus(UniqueFacultyAI.FacultyBonus.Law, crimeAccumulation);
				if (!Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
					crimeAccumulation = 0;
			}
			// The buffer is capped at 100 per citizen, so an empty building (citizenCount 0) holds
			// none.
			data.m_crimeBuffer = (ushort) Mathf.Min(citizenCount * 100, (int) data.m_crimeBuffer + crimeAccumulation);
			// Moves as much as fits into the gate's ushort buffer: a local 300 with the gate at
			// 65400 moves 135 and leaves 165 here.
			ushort transferredCrime = (ushort) Mathf.Min((int) data.m_crimeBuffer, 65535 - (int) buildingManager.m_buildings.m_buffer[(int) gate].m_crimeBuffer);
			buildingManager.m_buildings.m_buffer[(int) gate].m_crimeBuffer += transferredCrime;
			data.m_crimeBuffer -= transferredCrime;
			SetCrimeNotification(ref data, citizenCount);
		}
	}

	public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
	{
		ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
		Vector3 shorePosition;
		Vector3 direction;
		bool inWater;
		// Shoreline prefabs snap to water within 40 units, face away from the shore, and are
		// pushed inland by their generated depth minus 7. Not finding water adds ShoreNotFound but
		// keeps the snapped position.
		if (m_info.m_placementMode == BuildingInfo.PlacementMode.Shoreline && BuildingTool.SnapToCanal(position, out shorePosition, out direction, out inWater, 40f, false))
		{
			angle = Mathf.Atan2(direction.x, -direction.z);
			shorePosition += direction * (m_info.m_generatedInfo.m_max.z - 7f);
			position.x = shorePosition.x;
			position.z = shorePosition.z;
			if (!inWater)
				toolErrors |= ToolBase.ToolErrors.ShoreNotFound;
      }

      toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
      
      byte park = Singleton<DistrictManager>.instance.GetPark(position);
      if (park != 0 && !Singleton<DistrictManager>.instance.m_parks.m_buffer[(int) park].IsAirport)
        park = 0;

      // Outside any airport area, a new building is allowed only if CheckParkLimits lets a new
      // park be created; a relocation is never allowed there.
      if (park == 0)
      {
        if (relocateID != 0U || !Singleton<DistrictManager>.instance.CheckParkLimits())
          toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
      } else if (relocateID != 0U)
      {
        // A relocation must stay inside the park found at the building's current position; moving
        // it to another airport area fails.
        byte currentPark = Singleton<DistrictManager>.instance.GetPark(Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int) relocateID].m_position);
        if ((int) currentPark != (int) park)
          toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
      }
      return toolErrors;			
	}

	public override void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
	{
		base.SimulationStep(buildingID, ref buildingData, ref frameData);
		// The roll-over happens only when the low 12 bits of the frame index are 3840 or more, the
		// last 256 frames of every 4096.
		if ((Singleton<SimulationManager>.instance.m_currentFrameIndex & 4095U) < 3840U)
			return;
		// The period's maxima become the displayed final values and the temporaries reset, so
		// ProduceGoods starts collecting the next period from zero.
		buildingData.m_finalImport = buildingData.m_tempImport;
		buildingData.m_finalExport = buildingData.m_tempExport;
		buildingData.m_customBuffer2 = buildingData.m_customBuffer1;
		buildingData.m_tempImport = (byte) 0;
		buildingData.m_tempExport = (byte) 0;
		buildingData.m_customBuffer1 = (ushort) 0;
	}

	protected override void HandleWorkAndVisitPlaces(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveWorkerCount, ref int totalWorkerCount, ref int workPlaceCount, ref int aliveVisitorCount, ref int totalVisitorCount, ref int visitPlaceCount)
	{
		// Adds a fixed 100 visit places for the visit behaviour count, not the configured
		// per-level places.
		visitPlaceCount = visitPlaceCount + 100;
		GetVisitBehaviour(buildingID, ref buildingData, ref behaviour, ref aliveVisitorCount, ref totalVisitorCount);
		workPlaceCount = workPlaceCount + (m_workPlaceCount0 + m_workPlaceCount1 + m_workPlaceCount2 + m_workPlaceCount3);
		GetWorkBehaviour(buildingID, ref buildingData, ref behaviour, ref aliveWorkerCount, ref totalWorkerCount);
		// Worker counts must be gathered by GetWorkBehaviour before HandleWorkPlaces uses them.
		HandleWorkPlaces(buildingID, ref buildingData, m_workPlaceCount0, m_workPlaceCount1, m_workPlaceCount2, m_workPlaceCount3, ref behaviour, aliveWorkerCount, totalWorkerCount);
	}

	public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
	{
		// Helicopter support requires both the Natural Disasters expansion and the
		// HelicopterPriority policy being unlocked.
		bool helicoptersAvailable = Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked(DistrictPolicies.Policies.HelicopterPriority);
		ushort segmentID;
		bool hasRoadAccess = base.FindRoadAccess(buildingID, ref buildingData, buildingData.CalculateSidewalkPosition(), out segmentID, false, true);
		bool disastersEnabled = (double) Singleton<DisasterManager>.instance.m_randomDisastersProbability != 0.0 || !string.IsNullOrEmpty(Singleton<SimulationManager>.instance.m_metaData.m_ScenarioAsset);
		// Hazard is zero for an inactive building or when helicopters are unavailable; fire size
		// is always the maximum 255.
		fireHazard = (buildingData.m_flags & Building.Flags.Active) == Building.Flags.None || !helicoptersAvailable ? 0 : (int) buildingData.m_fireHazard;
		fireSize = (int) byte.MaxValue;
		fireTolerance = m_fireTolerance;
		// A burnable prefab reports fire parameters when it has road access, or when disasters are
		// possible and helicopters are available.
		if (m_fireHazard != 0)
			return (disastersEnabled && helicoptersAvailable || hasRoadAccess);
		return false;
	}

	/// <summary>
	/// Besides collapsing the building, marks as collapsed every building-network segment whose two
	/// end nodes both belong to this building. testOnly returns true for a standing building
	/// without calling the base, and an already collapsed building returns false.
	/// </summary>
	public override bool CollapseBuilding(ushort buildingID, ref Building data, InstanceManager.Group group, bool testOnly, bool demolish, int burnAmount)
	{
		bool flag = false;
		if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None)
		{
			if (testOnly)
			{
				return true;
			}
			flag = base.CollapseBuilding(buildingID, ref data, group, testOnly, demolish, burnAmount);
			if (flag)
			{
				HashSet<ushort> nodes = new HashSet<ushort>();
				ushort netNode = data.m_netNode;
				// Collects the building's own nodes by following the m_nextBuildingNode chain from
				// m_netNode; the set lets each segment's far end be checked quickly.
				while (netNode != 0)
				{
					nodes.Add(netNode);
					netNode = Singleton<NetManager>.instance.m_nodes.m_buffer[netNode].m_nextBuildingNode;
				}
				foreach (ushort segmentNode in nodes) {
					for (int m = 0; m < Singleton<NetManager>.instance.m_nodes.m_buffer[segmentNode].CountSegments(); ++m)
					{
						ushort segmentID = Singleton<NetManager>.instance.m_nodes.m_buffer[segmentNode].GetSegment(m);
						ushort otherNode = (Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_startNode == segmentNode) ? Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_endNode : Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_startNode;
						// Both ends must be this building's nodes and the segment must be a
						// building network, so roads joining the airport to the outside are left
						// intact.
						if (nodes.Contains(otherNode) && Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].Info.m_netAI.isBuilding)
						{
							Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].m_flags |= NetSegment.Flags.Collapsed;
							Singleton<NetManager>.instance.UpdateSegment(segmentID);
						}
					}
				}
			}
		}
		return flag;
	}

	public override bool CanBeBuiltOnlyOnce()
	{
		// Any number of these buildings may be placed.
		return false;
	}

  public override void GetPollutionAccumulation(out int ground, out int noise)
  {
    ground = 0;
    noise = this.m_noiseAccumulation;
  }

  public override string GetLocalizedTooltip()
	{
		int maxVisitors = m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2;
		// Water and electricity consumption are shown multiplied by 16.
		string text = LocaleFormatter.FormatGeneric("AIINFO_WATER_CONSUMPTION", GetWaterConsumption() * 16) + Environment.NewLine + LocaleFormatter.FormatGeneric("AIINFO_ELECTRICITY_CONSUMPTION", GetElectricityConsumption() * 16);
		string text2 = LocaleFormatter.FormatGeneric("AIINFO_ATTRACTIVENESS_ACCUMULATION", m_attractivenessAccumulation);
		return TooltipHelper.Append(base.GetLocalizedTooltip(), TooltipHelper.Format(new string[6]
		{
				LocaleFormatter.Info1,
				text,
				LocaleFormatter.Info2,
				LocaleFormatter.FormatGeneric("AIINFO_VISITOR_CAPACITY", maxVisitors),
				LocaleFormatter.Attractiveness,
				text2
		}));
	}

	/// <summary>
	/// Shows the last completed period's highest alive visitor count; it returns an empty string
	/// when the prefab has no visit places configured.
	/// </summary>
	public override string GetLocalizedStats(ushort buildingID, ref Building data)
	{
		string text = LocaleFormatter.FormatGeneric("AIINFO_VISITORS", data.m_customBuffer2);
		if (m_visitPlaceCount0 + m_visitPlaceCount1 + m_visitPlaceCount2 > 0)
			return text;
		return string.Empty;
	}
}
