/*
 * Runs the district and park simulation spread over a 256-frame cycle and keeps park gates,
 * building problem icons and pedestrian-zone statistics consistent with the current area map.
 * SimulationStepImpl is the entry point: on nonzero sub-steps it steps one 1/256 slice of
 * districts and parks, at frame 1 it totals campus data for achievements, and at frame 127 it
 * recounts zoning in pedestrian zones and publishes their maxima as statistics. Whenever
 * m_parkGateCheckNeeded is set, it calls CheckParkGates. That method first drops main and random
 * gates that were removed or now lie outside their area. It then rescans service buildings by
 * category and has the private Check* helpers reassign gates and update each building's m_problems
 * flags. Guide hints and per-park guide updates run on their own slicing, keyed to the tick index.
 */
using System;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using ICities;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager {

	#region Simulation

	/// <summary>
	/// Called with a sub-step number; all per-frame work is keyed to the low 8 bits of the frame
	/// counter, so every task repeats once per 256 frames.
	/// </summary>
	protected override void SimulationStepImpl(int subStep) {
		if (subStep != 0) {
			// The range is [f*N/256, (f+1)*N/256), so over 256 consecutive frames the slices cover
			// every index once, with no gaps or overlaps. With N=128, f=10 gives [5,5), an empty
			// slice, and f=11 gives [5,6), so some frames step nothing. The (byte)v cast below
			// assumes every index fits in a byte.
			int p = ((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) * DistrictManager.MAX_DISTRICT_COUNT >> 8; // index start range
			int q = (((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) + 1) * DistrictManager.MAX_DISTRICT_COUNT >> 8; // index end range
			for(int v = p; v < q; v++) { // for each district
				if((m_districts.m_buffer[v].m_flags & District.Flags.Created) != District.Flags.None) {
					m_districts.m_buffer[v].SimulationStep((byte)v);
				}
			}
		}
		// Uses the same sub-step test and slicing as the district loop above, but runs over the
		// park buffer, so district v and park v are stepped on the same frame.
		if (subStep != 0) {
			int p = ((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) * MAX_DISTRICT_COUNT >> 8; // index start range
			int q = (((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) + 1) * MAX_DISTRICT_COUNT >> 8; // index end range
			for(int v = p; v < q; v++) { // for each park district
				if((m_parks.m_buffer[v].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None) {
					m_parks.m_buffer[v].SimulationStep((byte)v);
				}
			}
			// Runs once per 256 frames. Campus student counts and academic works counts are
			// totalled over all created campus areas, not checked per area.
			if(((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) == 1) { // achievements check
				uint num = 0u;
				int numCampusDistricts = 0;
				for(int i = 0; i < MAX_DISTRICT_COUNT; i++) {
					if((m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None && m_parks.m_buffer[i].IsCampus) {
						num += m_parks.m_buffer[i].m_studentCount;
						// Despite its name, this variable sums m_worksCount across campuses, so
						// the threshold below applies to total academic works, not to the number
						// of campus areas.
						numCampusDistricts += m_parks.m_buffer[i].m_academicWorksData.m_worksCount;
					}
				}
				// The threshold is 15000 students in total across every campus, and the check is
				// skipped when the save has achievements disabled.
				if(num >= 15000u && Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
					// The unlock is queued on the dispatcher, not called directly from the
					// simulation step.
					ThreadHelper.dispatcher.Dispatch(() => {
						SteamHelper.UnlockAchievement("GraduationNation");
					});
				}
				if(numCampusDistricts >= 100 && Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
					ThreadHelper.dispatcher.Dispatch(() => {
						SteamHelper.UnlockAchievement("AcademicScholar");
					});
				}
			}
			// Runs once per 256 frames. Counts are rebuilt only for pedestrian zones flagged
			// dirty, but the statistics at the end are republished on every pass.
			if(((int)Singleton<SimulationManager>.instance.m_currentFrameIndex & 255) == 127) { // zoning specialisation data
				int numPedestrianZonesUpdated = 0;
				for(int k = 0; k < MAX_DISTRICT_COUNT; k++) { // for each district
					if((m_parks.m_buffer[k].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None && m_parks.m_buffer[k].IsPedestrianZone) {
						// Only dirty zones are reset, so clean zones keep the counts from their
						// last recount, and the block scan below adds only to dirty zones.
						if(m_parks.m_buffer[k].m_zonesDirty) {
							numPedestrianZonesUpdated++;
							m_parks.m_buffer[k].m_residentialData.m_zonedSquares = 0u;
							m_parks.m_buffer[k].m_commercialData.m_zonedSquares = 0u;
							m_parks.m_buffer[k].m_officeData.m_zonedSquares = 0u;
							m_parks.m_buffer[k].m_industrialData.m_zonedSquares = 0u;
						}
					}
				}
				// Skips the costly scan of every zone block when no pedestrian zone needs
				// recounting.
				if(numPedestrianZonesUpdated > 0) {
					ZoneBlock[] zoneblocks = Singleton<ZoneManager>.instance.m_blocks.m_buffer;
					NetSegment[] segments = Singleton<NetManager>.instance.m_segments.m_buffer;
					// Walks every slot of the zone block buffer. The block's park is resolved from
					// its position, so a block counts toward whichever park area contains it.
					for(int i = 0; i < 49152; i++) {
						// Skips blocks whose lowest flag bit is clear.
						if((zoneblocks[i].m_flags & 1u) == 0u) {
							continue;
						}
						byte parkdistrict = GetPark(zoneblocks[i].m_position);
						// Only blocks inside a dirty pedestrian zone are counted, because clean
						// zones were not reset above and would be counted twice.
						if(parkdistrict == 0 || !m_parks.m_buffer[(int)parkdistrict].IsPedestrianZone || !m_parks.m_buffer[(int)parkdistrict].m_zonesDirty) {
							continue;
						}
						ushort segment = zoneblocks[i].m_segment;
						// Only blocks attached to a road segment whose info passes
						// IsPedestrianZoneOrPublicTransportRoad are counted. Blocks with no
						// segment are skipped.
						if(segment == 0 || !segments[(int)segment].Info.IsPedestrianZoneOrPublicTransportRoad()) {
							continue;
						}
						int zCount = zoneblocks[i].RowCount;
						for(int z = 0; z < zCount; z++) {
							for(int x = 0; x < 4; x++) {
								// The cell bit index is (z<<3)|x, one byte per row. For example,
								// row 2, column 3 is bit 19. A cell counts only when it is valid
								// and not shared, and only columns 0 to 3 are examined.
								if((((zoneblocks[i].m_valid & ~zoneblocks[i].m_shared) & (ulong)(1L << ((z << 3) | x))) != 0uL)) { // simplified zone (valid & !shared) for specified cell
									// Both low and high residential count as residential, and both
									// low and high commercial count as commercial. Any other zone
									// type, including unzoned, is ignored.
									switch(zoneblocks[i].GetZone(x, z)) {
										case ItemClass.Zone.ResidentialLow:
										case ItemClass.Zone.ResidentialHigh:
											m_parks.m_buffer[(int)parkdistrict].m_residentialData.m_zonedSquares++;
											break;
										case ItemClass.Zone.CommercialLow:
										case ItemClass.Zone.CommercialHigh:
											m_parks.m_buffer[(int)parkdistrict].m_commercialData.m_zonedSquares++;
											break;
										case ItemClass.Zone.Office:
											m_parks.m_buffer[(int)parkdistrict].m_officeData.m_zonedSquares++;
											break;
										case ItemClass.Zone.Industrial:
											m_parks.m_buffer[(int)parkdistrict].m_industrialData.m_zonedSquares++;
											break;
										default:
											break;
									}
								}
							}
						}
					}
					// Derives each dirty zone's focus from its fresh counts, then clears the dirty
					// flag, so the zone is not recounted until something marks it dirty again.
					for(int k = 0; k < MAX_DISTRICT_COUNT; k++) { // for each district
						if((m_parks.m_buffer[k].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None && m_parks.m_buffer[k].IsPedestrianZone && m_parks.m_buffer[k].m_zonesDirty) {
							uint res = m_parks.m_buffer[k].m_residentialData.m_zonedSquares;
							uint com = m_parks.m_buffer[k].m_commercialData.m_zonedSquares;
							// Office and industrial squares are pooled, so the Office focus covers
							// both kinds.
							uint ind = m_parks.m_buffer[k].m_officeData.m_zonedSquares + m_parks.m_buffer[k].m_industrialData.m_zonedSquares;
							// A category wins only if it exceeds each of the other two by more
							// than 20 percent. For example, res=60, com=30, ind=20 gives
							// Residential, since 60 > 36 and 60 > 24, while res=50, com=45 gives
							// Neutral, since 50 is not above 54. Below the minimum total, the zone
							// is marked LessThanLimit whatever its mix.
							if(res + com + ind < DistrictPark.BALANCING_MINIMUMZONESQUARESFORFOCUS) {
								m_parks.m_buffer[k].m_zoneFocus = DistrictPark.ZoneFocus.LessThanLimit;
							} else if(res > com * 1.2 && res > ind * 1.2f) {
								m_parks.m_buffer[k].m_zoneFocus = DistrictPark.ZoneFocus.Residential;
							} else if(com > res * 1.2 && com > ind * 1.2f) {
								m_parks.m_buffer[k].m_zoneFocus = DistrictPark.ZoneFocus.Commercial;
							} else if(ind > res * 1.2f && ind > com * 1.2) {
								m_parks.m_buffer[k].m_zoneFocus = DistrictPark.ZoneFocus.Office;
							} else {
								m_parks.m_buffer[k].m_zoneFocus = DistrictPark.ZoneFocus.Neutral;
							}
							m_parks.m_buffer[k].m_zonesDirty = false;
						}
					}
				}
				// Each value is the maximum over all created pedestrian zones. Resident, goods and
				// worker maxima only consider zones whose focus includes the matching flag. With
				// no zones, every value stays 0.
				uint resPop = 0, goodsSold = 0, workerCount = 0, visitorCount = 0, rateLandValue = 0, rateCargoTruck = 0, rateGarbageTruck = 0;
				DistrictPark.ZoneFocus zoneFocus = DistrictPark.ZoneFocus.Neutral;
				for(int i = 0; i < MAX_DISTRICT_COUNT; i++) {
					if(m_parks.m_buffer[i].IsPedestrianZone && (m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None) {
						// Focus values are combined as bit flags, with Neutral as the empty value,
						// so zoneFocus ends up holding every focus that any zone has.
						zoneFocus |= m_parks.m_buffer[i].m_zoneFocus;
						if((m_parks.m_buffer[i].m_zoneFocus & DistrictPark.ZoneFocus.Residential) != DistrictPark.ZoneFocus.Neutral) {
							resPop = Math.Max(resPop, m_parks.m_buffer[i].totalResidentCount);
						}
						if((m_parks.m_buffer[i].m_zoneFocus & DistrictPark.ZoneFocus.Commercial) != DistrictPark.ZoneFocus.Neutral) {
							goodsSold = Math.Max(goodsSold, m_parks.m_buffer[i].weeklyGoodsSold);
						}
						if((m_parks.m_buffer[i].m_zoneFocus & DistrictPark.ZoneFocus.Office) != DistrictPark.ZoneFocus.Neutral) {
							workerCount = Math.Max(workerCount, m_parks.m_buffer[i].totalWorkerCount);
						}
						// The comparison is done as long and the result is cast back to uint.
						rateLandValue = (uint)Math.Max((long)rateLandValue, (long)m_parks.m_buffer[i].landValueBonus);
						rateCargoTruck = Math.Max(rateCargoTruck, m_parks.m_buffer[i].cargoTruckTrafficRate);
						rateGarbageTruck = Math.Max(rateGarbageTruck, m_parks.m_buffer[i].garbageTruckTrafficRate);
						visitorCount = Math.Max(visitorCount, m_parks.m_buffer[i].weeklyTouristCount);
					}
				}
				// Requires residential, commercial and office focus to each appear in at least one
				// pedestrian zone at the same time. They need not be in the same zone.
				if((zoneFocus & (DistrictPark.ZoneFocus.Residential | DistrictPark.ZoneFocus.Commercial | DistrictPark.ZoneFocus.Office)) == (DistrictPark.ZoneFocus.Residential | DistrictPark.ZoneFocus.Commercial | DistrictPark.ZoneFocus.Office)) {
					ThreadHelper.dispatcher.Dispatch(() => {
						SteamHelper.UnlockAchievement("VeryFocused");
					});
				}
				// The statistics are overwritten with the current maxima on every frame-127 pass,
				// so they can go down when zones change or are removed.
				StatisticsManager statisticsManager = Singleton<StatisticsManager>.instance;
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneMostResidents).Set(resPop);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneMostGoodsSold).Set(goodsSold);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneMostJobs).Set(workerCount);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneHighestLandValue).Set(rateLandValue);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneHighestCargoFlow).Set(rateCargoTruck);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneHighestGarbageFlow).Set(rateGarbageTruck);
				statisticsManager.Acquire<StatisticInt64>(StatisticType.PedZoneHighestVisitorCount).Set(visitorCount);
			}

		}
		// Runs on any sub-step while the flag is set. CheckParkGates clears the flag itself, so
		// the check runs once per request.
		if(this.m_parkGateCheckNeeded) {
			this.CheckParkGates();
		}
		// Guide hints need the guide properties and run only on sub-steps 0 and 1. They use the
		// tick index, not the frame index used above.
		GuideController properties = Singleton<GuideManager>.instance.m_properties;
		if(subStep <= 1 && properties != null) {
			int frameIndex = (int)Singleton<SimulationManager>.instance.m_currentTickIndex & 255; // current frame index
			// Each hint is tried at a different tick in the 256-tick cycle, so at most one is
			// activated per tick. Each is gated on its feature being unlocked, and most also on
			// the expansion being present.
			switch(frameIndex) {
				case 75:
					if(Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Districts)) {
						this.m_districtsNotUsed.Activate(properties.m_districtsNotUsed);
					}
					break;
				case 141:
					if(Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Parks) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.ParkAreas)) {
						this.m_parkAreasNotUsed.Activate(properties.m_parkAreasNotUsed);
					}
					break;
				case 193:
					if(Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Industry) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.IndustryAreas)) {
						this.m_industryAreasNotUsed.Activate(properties.m_industryAreasNotUsed);
					}
					break;
				case 215:
					if(Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Campuses) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.CampusAreas)) {
						this.m_campusAreasNotUsed.Activate(properties.m_campusAreaNotUsed);
					}
					break;
				case 35:
					if(Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Airport) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.AirportAreas)) {
						this.m_airportAreasNotUsed.Activate(properties.m_airportAreaNotUsed);
					}
					break;
				case 3:
					if(Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Modderpack3) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.PedestrianZones)) {
						this.m_pedestrianAreasNotUsed.Activate(properties.m_pedestrianAreaNotUsed);
					}
					break;
				case 231:
					if(Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Policies)) {
						this.m_policiesNotUsed.Activate(properties.m_policiesNotUsed);
					}
					break;
			}
			// Uses the same 1/256 slicing as the simulation loops, but any park slot with a
			// nonzero flag gets a guide update, not only slots marked Created.
			int p = frameIndex * MAX_DISTRICT_COUNT >> 8; // index start range
			int q = (frameIndex + 1) * MAX_DISTRICT_COUNT >> 8; // index end range
			for(int v = p; v < q; v++) { // for each park district
				if(m_parks.m_buffer[v].m_flags != DistrictPark.Flags.None) {
					m_parks.m_buffer[v].UpdateGuide(properties);
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Works in two phases. The first pass invalidates stale gate references per park. The later
	/// passes rescan buildings by service, and the main-gate buildings of each category are
	/// processed before the ordinary buildings, so those see the reassigned m_mainGate.
	/// ParkNamesModified is raised at most once, at the end.
	/// </summary>
	public void CheckParkGates() {
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;

		// ------ CHECK DISRUPTED PARKS ------
		bool namesModified = false;
		// For each created park, a main gate is invalid if the building is not Created or is
		// Deleted, or if it now lies in a different park. Either case clears it and resets the
		// park to its category's default type.
		for(int i = 0; i < MAX_DISTRICT_COUNT; i++) { // for each district
			if((m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None) {
				ushort mainGateID = m_parks.m_buffer[i].m_mainGate;
				if(mainGateID != 0) {
					// Masking both flags and comparing with Created requires Created to be set and
					// Deleted to be clear at the same time.
					if((buildingManager.m_buildings.m_buffer[mainGateID].m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created) {
						m_parks.m_buffer[i].m_mainGate = 0; // disrupted at least one main gate -> restore default params
						namesModified = true;
						if(m_parks.m_buffer[i].IsIndustry) {
							this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Industry, DistrictPark.ParkLevel.Level1);
						} else if(m_parks.m_buffer[i].IsCampus) {
							this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.GenericCampus, DistrictPark.ParkLevel.Level1);
							m_parks.m_buffer[i].ResetCampus((byte)i);
						} else if(m_parks.m_buffer[i].IsAirport) {
							// An airport that lost its terminal tries to adopt another entrance
							// inside the area, keeping Level1. If none is found, it drops to level
							// None, which the inline comment notes needs no main gate.
							ushort terminalID = m_parks.m_buffer[i].GetRandomAirportEntrance((byte)i);
							if(terminalID != 0) {
								m_parks.m_buffer[i].m_mainGate = terminalID;
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Airport, DistrictPark.ParkLevel.Level1); // found a valid building -> level 1
							} else {
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Airport, DistrictPark.ParkLevel.None); // level 0 terminal has no active guide and doesn't depend on a main gate
							}
						} else {
							this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Generic, DistrictPark.ParkLevel.Level1);
						}
					} else {
						// The gate still exists but its position resolves to another park or to
						// none, for example after the area was repainted.
						byte mainGatePlaceID = GetPark(buildingManager.m_buildings.m_buffer[mainGateID].m_position);
						if(mainGatePlaceID != i) {
							m_parks.m_buffer[i].m_mainGate = 0; // disrupted at least one main gate -> restore default params
							namesModified = true;
							if(m_parks.m_buffer[i].IsIndustry) {
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Industry, DistrictPark.ParkLevel.Level1);
							} else if(m_parks.m_buffer[i].IsCampus) {
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.GenericCampus, DistrictPark.ParkLevel.Level1);
								m_parks.m_buffer[i].ResetCampus((byte)i);
							} else if(m_parks.m_buffer[i].IsAirport) {
								// Unlike the destroyed-gate branch above, a moved-out airport
								// terminal is only reset to Level1, with no replacement entrance
								// chosen here.
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Airport, DistrictPark.ParkLevel.Level1);
							} else {
								this.SetParkTypeLevel((byte)i, DistrictPark.ParkType.Generic, DistrictPark.ParkLevel.Level1);
							}
						}
					}
				}
				// Random gates get the same validity test, but clearing one does not change the
				// park's type or names.
				ushort randomGateID = m_parks.m_buffer[i].m_randomGate;
				if(randomGateID != 0) {
					if((buildingManager.m_buildings.m_buffer[randomGateID].m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created) {
						m_parks.m_buffer[i].m_randomGate = 0; // destroyed random gate -> choose a new one
					} else {
						byte randomGatePlaceID = GetPark(buildingManager.m_buildings.m_buffer[randomGateID].m_position);
						if(randomGatePlaceID != i) {
							m_parks.m_buffer[i].m_randomGate = 0; // disrupted a random gate -> choose a new one
						}
					}
				}
			}
		}

		// ------ CHECK GATES ------
		FastList<ushort> bServices = buildingManager.GetServiceBuildings(ItemClass.Service.Beautification);
		// Main gates run in their own full pass before random gates and park buildings.
		// CheckParkGate for a non-main gate reads the park's m_mainGate, and CheckParkBuilding
		// reads both gates, so they must see the updated values.
		for(int s = 0; s < bServices.m_size; s++) { // find park size buildings
			ushort buildingID = bServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				ParkGateAI bAi = info.m_buildingAI as ParkGateAI;
				if((object)bAi != null && bAi.m_mainGate) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], bAi.m_parkType, bAi.m_mainGate, ref namesModified);
				}
			}
		}
		for(int s = 0; s < bServices.m_size; s++) { // find random gates
			ushort buildingID = bServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				ParkGateAI bAi = info.m_buildingAI as ParkGateAI;
				if((object)bAi != null && !bAi.m_mainGate) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], bAi.m_parkType, bAi.m_mainGate, ref namesModified);
				}
				// Park buildings are checked in the same pass as random gates. By then, each
				// park's main gate has been reassigned and stale gates have been cleared.
				ParkBuildingAI parkBuildingAI = info.m_buildingAI as ParkBuildingAI;
				if((object)parkBuildingAI != null) {
					this.CheckParkBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
			}
		}

		// Main industry buildings claim their area first and may change its park type through
		// CheckParkGate. The second pass then compares ordinary industry buildings against the
		// updated type.
		FastList<ushort> iServices = buildingManager.GetServiceBuildings(ItemClass.Service.PlayerIndustry);
		for(int s = 0; s < iServices.m_size; s++) { // find industry area buildings
			ushort buildingID = iServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				MainIndustryBuildingAI ai = info.m_buildingAI as MainIndustryBuildingAI;
				if((object)ai != null) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], ai.m_industryType, true, ref namesModified);
				}
			}
		}
		for(int s = 0; s < iServices.m_size; s++) { // update buildings with correct industry area
			ushort buildingID = iServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				IndustryBuildingAI ai = info.m_buildingAI as IndustryBuildingAI;
				if((object)ai != null) {
					this.CheckIndustryBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], ai.m_industryType);
				}
			}
		}

		// Same two-pass order as industry: main campus buildings set the area's type before
		// ordinary campus buildings are checked against it.
		FastList<ushort> cServices = buildingManager.GetServiceBuildings(ItemClass.Service.PlayerEducation);
		for(int s = 0; s < cServices.m_size; s++) { // find campus area buildings
			ushort buildingID = cServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				MainCampusBuildingAI ai = info.m_buildingAI as MainCampusBuildingAI;
				if((object)ai != null) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], ai.m_campusType, true, ref namesModified);
				}
			}
		}
		for(int s = 0; s < cServices.m_size; s++) { // update buildings with correct campus area
			ushort buildingID = cServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				CampusBuildingAI ai = info.m_buildingAI as CampusBuildingAI;
				if((object)ai != null) {
					this.CheckCampusBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], ai.m_campusType);
				}
			}
		}

		// Airport entrances act as main gates of type Airport. The later pass checks gates,
		// auxiliary buildings and cargo gates against whatever terminal each area ends up with.
		FastList<ushort> pServices = buildingManager.GetServiceBuildings(ItemClass.Service.PublicTransport);
		for(int s = 0; s < pServices.m_size; s++) { // find airport terminals
			ushort buildingID = pServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				AirportEntranceAI ai = info.m_buildingAI as AirportEntranceAI;
				if((object)ai != null) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], DistrictPark.ParkType.Airport, true, ref namesModified);
				}
			}
		}
		for(int s = 0; s < pServices.m_size; s++) { // update buildings with correct airport area
			ushort buildingID = pServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				AirportGateAI ai0 = info.m_buildingAI as AirportGateAI;
				if((object)ai0 != null) {
					this.CheckAirportBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
				AirportAuxBuildingAI ai1 = info.m_buildingAI as AirportAuxBuildingAI;
				if((object)ai1 != null) {
					this.CheckAirportBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
				AirportCargoGateAI ai2 = info.m_buildingAI as AirportCargoGateAI;
				if((object)ai2 != null) {
					this.CheckAirportBuilding(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
			}
		}

		FastList<ushort> sServices = buildingManager.GetServiceBuildings(ItemClass.Service.ServicePoint);
		// Service points are checked with the PedestrianZone type. CheckParkGate never assigns a
		// main gate for that type, so this only updates their NotInPedestrianZone problem.
		for(int s = 0; s < sServices.m_size; s++) { // find fake park gates for pedestrian zone
			ushort buildingID = sServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				ServicePointAI ai = info.m_buildingAI as ServicePointAI;
				if((object)ai != null) {
					this.CheckParkGate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], DistrictPark.ParkType.PedestrianZone, ai.m_mainBuilding, ref namesModified);
				}
			}
		}

		FastList<ushort> mServices = buildingManager.GetServiceBuildings(ItemClass.Service.Monument);
		for(int s = 0; s < mServices.m_size; s++) { // check road access of museums
			ushort buildingID = mServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			if((object)info != null) {
				MuseumAI bAi = info.m_buildingAI as MuseumAI;
				if((object)bAi != null) {
					bAi.CheckRoadAccess(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
			}
		}

		// Arenas are told their area only when their position lies in a campus area. The park
		// index is resolved before the null check on info.
		FastList<ushort> vServices = buildingManager.GetServiceBuildings(ItemClass.Service.VarsitySports);
		for(int s = 0; s < vServices.m_size; s++) { // find buildings of a campus area
			ushort buildingID = vServices.m_buffer[s];
			BuildingInfo info = buildingManager.m_buildings.m_buffer[buildingID].Info;
			Vector3 position = buildingManager.m_buildings.m_buffer[buildingID].m_position;
			byte park = GetPark(position);
			if((object)info != null && m_parks.m_buffer[(int)park].IsCampus) {
				VarsitySportsArenaAI arenaAI = info.m_buildingAI as VarsitySportsArenaAI;
				if((object)arenaAI != null) {
					arenaAI.AreaUpdated(park, buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
				}
			}
		}

		// Cleared only after every pass has run, so a new request raised later triggers another
		// full check.
		this.m_parkGateCheckNeeded = false; // check made
		if(namesModified) {
			this.ParkNamesModified();
		}
	}

	// Part of CheckParkGates() subroutine => optimization purpose!
	private void CheckParkGate(ushort buildingID, ref Building buildingData, DistrictPark.ParkType type, bool isMainGate, ref bool namesUpdated) { // check if a building is in the correct district
		// Removed or not-yet-created buildings are ignored entirely, and their problem flags stay
		// as they were.
		if((buildingData.m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created) {
			return;
		}
		// park is reset to 0 if the area's category (park, industry, campus, airport or pedestrian
		// zone) disagrees with the building's type in any of the five tests. A mismatched area is
		// then treated as no area at all.
		byte park = GetPark(buildingData.m_position);
		ushort newMainGateID = 0;
		if(park != 0) {
			if(DistrictPark.IsParkType(type) != m_parks.m_buffer[park].IsPark) {
				park = 0;
			} else if(DistrictPark.IsIndustryType(type) != m_parks.m_buffer[park].IsIndustry) {
				park = 0;
			} else if(DistrictPark.IsCampusType(type) != m_parks.m_buffer[park].IsCampus) {
				park = 0;
			} else if(DistrictPark.IsAirportType(type) != m_parks.m_buffer[park].IsAirport) {
				park = 0;
			} else if(DistrictPark.IsPedestrianZoneType(type) != m_parks.m_buffer[park].IsPedestrianZone) {
				park = 0;
			}
			if(park != 0) {
				newMainGateID = m_parks.m_buffer[park].m_mainGate;
			}
			// A main gate claims the area if the area has no main gate or already points at this
			// building. In that case, the area adopts the gate's type and keeps its current level.
			if(park != 0 && isMainGate && !DistrictPark.IsPedestrianZoneType(type)) {
				if(newMainGateID == 0 || newMainGateID == buildingID) {
					newMainGateID = buildingID;
					// The names change only when an area that had no main gate gains one.
					// Re-claiming by the same gate does not set the flag unless the type differs.
					if((m_parks.m_buffer[park].m_mainGate == 0) != (buildingID == 0)) {
						namesUpdated = true;
					}
					m_parks.m_buffer[park].m_mainGate = buildingID;
					if(m_parks.m_buffer[park].m_parkType != type) {
						namesUpdated = true;
						this.SetParkTypeLevel(park, type, m_parks.m_buffer[park].m_parkLevel);
					}
				} else if(newMainGateID != buildingID && !DistrictPark.IsAirportType(type)) {
					park = 0;
				}
			}
		}
		Notification.ProblemStruct problems = buildingData.m_problems;
		Notification.ProblemStruct problem1, problem2;
		// Each category has a pair of flags: the not-in-area problem, and a missing-main-gate
		// problem. Pedestrian zones, industry and campus have only the first, so problem2 is None
		// for them.
		if(DistrictPark.IsAirportType(type)) {
			problem1 = Notification.Problem1.NotInAirportArea;
			problem2 = Notification.Problem1.NoTerminal;
		} else if(DistrictPark.IsPedestrianZoneType(type)) {
			problem1 = Notification.Problem2.NotInPedestrianZone;
			problem2 = Notification.ProblemStruct.None;
		} else if(DistrictPark.IsIndustryType(type)) {
			problem1 = Notification.Problem1.NotInIndustryArea;
			problem2 = Notification.ProblemStruct.None;
		} else if(DistrictPark.IsCampusType(type)) {
			problem1 = Notification.Problem1.NotInCampusArea;
			problem2 = Notification.ProblemStruct.None;
		} else {
			problem1 = Notification.Problem1.NoPark;
			problem2 = Notification.Problem1.NoMainGate;
		}
		// There are three outcomes: in a valid area with a main gate, clear both flags; in an area
		// with no gate, keep only problem2; outside, keep only problem1. A random gate in a park
		// with no main gate therefore shows NoMainGate.
		if(park != 0 && newMainGateID != 0) { // remove problems on updated domain
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, problem1 | problem2);
		} else if(park != 0) { // no main gate
			buildingData.m_problems = Notification.AddProblems(Notification.RemoveProblems(buildingData.m_problems, problem1), problem2);
		} else { // not in a park/industry/campus area/airport
			buildingData.m_problems = Notification.AddProblems(Notification.RemoveProblems(buildingData.m_problems, problem2), problem1);
		}
		// The notification update is done only when the flags changed, and it receives the old and
		// new values.
		if(buildingData.m_problems != problems) { // update possible notification on a domain disruption
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, buildingData.m_problems);
		}
	}

	// Part of CheckParkGates() subroutine => optimization purpose!
	private void CheckAirportBuilding(ushort buildingID, ref Building buildingData) { // check if an airport gate has a terminal gate in the same domain and update 'm_problems' accordingly
		// The airport form of the problem logic in CheckParkGate: the area's main gate acts as the
		// terminal, and road access is re-checked afterwards in every case.
		byte park = GetPark(buildingData.m_position);
		ushort terminalID = 0;
		if(park != 0 && !m_parks.m_buffer[park].IsAirport) {
			park = 0;
		}
		if(park != 0) {
			terminalID = m_parks.m_buffer[park].m_mainGate;
		}
		Notification.ProblemStruct problems = buildingData.m_problems;
		if(park != 0 && terminalID != 0) { // remove problems on updated domain
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.NotInAirportArea | Notification.Problem1.NoTerminal);
		} else if(park != 0) { // no terminal gate
			buildingData.m_problems = Notification.AddProblems(Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.NotInAirportArea), Notification.Problem1.NoTerminal);
		} else { // not in an airport area
			buildingData.m_problems = Notification.AddProblems(Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.NoTerminal), Notification.Problem1.NotInAirportArea);
		}
		if(buildingData.m_problems != problems) { // update possible notification on a domain disruption
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, buildingData.m_problems);
		}
		// Runs after the problem update, and whatever the outcome.
		buildingData.Info.m_buildingAI.CheckRoadAccess(buildingID, ref buildingData);
	}

	/// <summary>
	/// Requests a road check in three cases: the building has RoadNotConnected and is inside a
	/// park; it has PathNotConnected and is either outside a park or its park has a gate; or it has
	/// neither problem and it has no gate to reach, which includes being outside any park.
	/// </summary>
	private void CheckParkBuilding(ushort buildingID, ref Building buildingData) { // hack-in-a-path
		byte park = GetPark(buildingData.m_position);
		if(park != 0 && !m_parks.m_buffer[park].IsPark) {
			park = 0;
		}
		if((buildingData.m_problems & Notification.Problem1.RoadNotConnected).IsNotNone) {
			if(park != 0) {
				Singleton<BuildingManager>.instance.RoadCheckNeeded(buildingID);
			}
		} else if((buildingData.m_problems & Notification.Problem1.PathNotConnected).IsNotNone) {
			ushort gateID = 0;
			if(park != 0) {
				// The random gate is preferred, and the main gate is the fallback.
				gateID = m_parks.m_buffer[park].m_randomGate;
				if(gateID == 0) {
					gateID = m_parks.m_buffer[park].m_mainGate;
				}
			}
			if(park == 0 || gateID != 0) {
				Singleton<BuildingManager>.instance.RoadCheckNeeded(buildingID);
			}
		} else {
			ushort gateID = 0;
			if(park != 0) {
				gateID = m_parks.m_buffer[park].m_randomGate;
				if(gateID == 0) {
					gateID = m_parks.m_buffer[park].m_mainGate;
				}
			}
			if(gateID == 0) {
				Singleton<BuildingManager>.instance.RoadCheckNeeded(buildingID);
			}
		}
	}

	// Part of CheckParkGates() subroutine => optimization purpose!
	private void CheckIndustryBuilding(ushort buildingID, ref Building buildingData, DistrictPark.ParkType type) { // check if a building is in the correct area type
		// Outside an industry area, WrongAreaType is always cleared. Inside one, it is set only
		// for buildings of a specific industry type that differs from the area's type. Generic
		// Industry buildings fit any industry area.
		byte park = GetPark(buildingData.m_position);
		if(park != 0 && !m_parks.m_buffer[park].IsIndustry) {
			park = 0;
		}
		Notification.ProblemStruct problems = buildingData.m_problems;
		if((park != 0) && (type != DistrictPark.ParkType.Industry) && (type != m_parks.m_buffer[park].m_parkType)) {
			buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.WrongAreaType);
		} else {
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.WrongAreaType);
		}
		if(buildingData.m_problems != problems) { // update possible notification on a domain disruption
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, buildingData.m_problems);
		}
	}

	// Part of CheckParkGates() subroutine => optimization purpose!
	private void CheckCampusBuilding(ushort buildingID, ref Building buildingData, DistrictPark.ParkType type) { // check if a building is in the correct area type
		// A building inside a campus area loses NotInCampusArea, and WrongCampusAreaType follows
		// whether its type matches the area's. Outside, it gets NotInCampusArea and never
		// WrongCampusAreaType. Road access is re-checked afterwards in every case.
		byte park = GetPark(buildingData.m_position);
		if(park != 0 && !m_parks.m_buffer[park].IsCampus) {
			park = 0;
		}
		Notification.ProblemStruct problems = buildingData.m_problems;
		if(park != 0) {
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.NotInCampusArea);
			if(type != m_parks.m_buffer[park].m_parkType) {
				buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.WrongCampusAreaType);
			} else {
				buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.WrongCampusAreaType);
			}
		} else {
			buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.NotInCampusArea);
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.WrongCampusAreaType);
		}
		if(buildingData.m_problems != problems) { // update possible notification on a domain disruption
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, buildingData.m_problems);
		}
		buildingData.Info.m_buildingAI.CheckRoadAccess(buildingID, ref buildingData);
	}

}
