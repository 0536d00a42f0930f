/*
 * Keeps each park area's type and level matched to the milestones that unlock for them. It mirrors
 * per-park advertising and sponsorship policies onto hidden city-wide event policies stored on
 * district 0. It also counts the park buildings placed in each area. Those counts live in
 * m_parkBuildingCount under two key forms, one per prefab and one per park type; AddParkBuilding
 * and RemoveParkBuilding keep both in step, and the add path can grant achievements. UpdateData
 * and LateUpdateData run during loading: the first creates guide objects, and the second releases
 * invalid parks and, for older saves, replays SetParkTypeLevel so milestones and hidden policies
 * match the stored types. The remaining methods answer queries: seeded park and district names,
 * maintenance totals per area, a random aircraft stand for a plane, and which policies are loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Steamworks;
using ColossalFramework.Threading;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	/// <summary>
	/// Applies a new type and level to the park slot. The milestone for the old pair is relocked
	/// and the one for the new pair is unlocked, then the hidden city policies are recomputed. The
	/// old pair is read before anything is overwritten, because the relock needs it.
	/// </summary>
	public void SetParkTypeLevel(byte park, DistrictPark.ParkType newType, DistrictPark.ParkLevel newLevel)
	{
		DistrictPark.ParkType parkType = this.m_parks.m_buffer[(int)park].m_parkType;
		DistrictPark.ParkLevel parkLevel = this.m_parks.m_buffer[(int)park].m_parkLevel;
		// A park without a main gate has all its visitor, ticket, production and passenger
		// statistics zeroed. This happens on every call, even when the type and level stay the
		// same.
		if (this.m_parks.m_buffer[(int)park].m_mainGate == 0)
		{
			this.m_parks.m_buffer[(int)park].m_tempResidentCount = 0;
			this.m_parks.m_buffer[(int)park].m_finalResidentCount = 0;
			this.m_parks.m_buffer[(int)park].m_tempTouristCount = 0;
			this.m_parks.m_buffer[(int)park].m_finalTouristCount = 0;
			this.m_parks.m_buffer[(int)park].m_totalVisitorCount = 0u;
			this.m_parks.m_buffer[(int)park].m_lastVisitorCount = 0u;
			this.m_parks.m_buffer[(int)park].m_tempTicketIncome = 0u;
			this.m_parks.m_buffer[(int)park].m_finalTicketIncome = 0u;
			this.m_parks.m_buffer[(int)park].m_totalProductionAmount = 0uL;
			this.m_parks.m_buffer[(int)park].m_totalIncomingPassengerCount = 0u;
			this.m_parks.m_buffer[(int)park].m_totalOutgoingPassengerCount = 0u;
			this.m_parks.m_buffer[(int)park].m_tempWeeklyPassengerCapacity = 0u;
			this.m_parks.m_buffer[(int)park].m_finalWeeklyPassengerCapacity = 0u;
			this.m_parks.m_buffer[(int)park].m_tempIncomingPassengers = 0u;
			this.m_parks.m_buffer[(int)park].m_finalIncomingPassengers = 0u;
		}
		// Milestones and hidden policies are touched only when the type or the level actually
		// changes. Calling again with the same pair does nothing more than the reset above.
		if (parkType != newType || parkLevel != newLevel)
		{
			if (this.m_properties != null)
			{
				// Milestones sit in a flat array of six entries per park type, indexed type * 6 +
				// level. For example, a type value of 2 with a level value of 3 reads entry 15.
				ManualMilestone manualMilestone = this.m_properties.m_parkProperties.m_parkLevelMilestones[(int)((byte)parkType * 6) + (int)parkLevel];
				if (manualMilestone != null)
				{
					manualMilestone.Relock();
				}
			}
			this.m_parks.m_buffer[(int)park].m_parkType = newType;
			this.m_parks.m_buffer[(int)park].m_parkLevel = newLevel;
			if (this.m_properties != null)
			{
				int num = (int)((byte)newType * 6 + (byte)newLevel);
				ManualMilestone manualMilestone2 = this.m_properties.m_parkProperties.m_parkLevelMilestones[num];
				if (manualMilestone2 != null)
				{
					// A campus ledger records the milestone name only if the milestone has not
					// passed yet. The check must come before Unlock, which would otherwise make it
					// look passed already.
					if (this.m_parks.m_buffer[(int)park].IsCampus && !manualMilestone2.IsPassed())
					{
						this.m_parks.m_buffer[(int)park].m_ledger.WriteUnlockedMilestone(manualMilestone2.m_name);
					}
					manualMilestone2.Unlock();
				}
			}
			// Both refreshes rescan every park. The park's type decides which advertising bit it
			// feeds into the city-wide policies.
			this.RefreshHiddenParkPolicies();
			this.RefreshHiddenCampusPolicies();
		}
	}

	/// <summary>
	/// Collects one advertising event bit for each park type that has at least one created park
	/// running the ParkAdvertisement policy. The collected set is then made the exact set of those
	/// four ad bits in the city-wide event policies on district 0.
	/// </summary>
	public void RefreshHiddenParkPolicies()
	{
		DistrictPolicies.Event @event = DistrictPolicies.Event.None;
		int num = 0;
		while ((long)num < (long)((ulong)DistrictManager.MAX_DISTRICT_COUNT))
		{
			if ((this.m_parks.m_buffer[num].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None && (this.m_parks.m_buffer[num].m_parkPolicies & DistrictPolicies.Park.ParkAdvertisement) != DistrictPolicies.Park.None)
			{
				DistrictPark.ParkType parkType = this.m_parks.m_buffer[num].m_parkType;
				// Generic maps to the city-park ad, and amusement park, nature reserve and zoo map
				// to their own bits. Any other park type adds nothing.
				if (parkType != DistrictPark.ParkType.Generic)
				{
					if (parkType != DistrictPark.ParkType.AmusementPark)
					{
						if (parkType != DistrictPark.ParkType.NatureReserve)
						{
							if (parkType == DistrictPark.ParkType.Zoo)
							{
								@event |= DistrictPolicies.Event.ZooAd;
							}
						}
						else
						{
							@event |= DistrictPolicies.Event.NatureReserveAd;
						}
					}
					else
					{
						@event |= DistrictPolicies.Event.AmusementParkAd;
					}
				}
				else
				{
					@event |= DistrictPolicies.Event.CityParkAd;
				}
			}
			num++;
		}
		// Only the four ad bits are compared. If the collected set already matches the city's
		// bits, no policy call is made.
		if (@event != (this.m_districts.m_buffer[0].m_eventPolicies & (DistrictPolicies.Event.CityParkAd | DistrictPolicies.Event.AmusementParkAd | DistrictPolicies.Event.NatureReserveAd | DistrictPolicies.Event.ZooAd)))
		{
			// Walks the 17 event bit positions but acts only on the four ad bits. A bit that is
			// wanted but off is set, a bit that is on but no longer wanted is unset, and every
			// other event policy is left alone.
			for (int i = 0; i < 17; i++)
			{
				DistrictPolicies.Event event2 = (DistrictPolicies.Event)(1 << i);
				if ((event2 & (DistrictPolicies.Event.CityParkAd | DistrictPolicies.Event.AmusementParkAd | DistrictPolicies.Event.NatureReserveAd | DistrictPolicies.Event.ZooAd)) != DistrictPolicies.Event.None)
				{
					if ((@event & event2) != DistrictPolicies.Event.None && (this.m_districts.m_buffer[0].m_eventPolicies & event2) == DistrictPolicies.Event.None)
					{
						// Policy values pack the category into the bits above the low five and the
						// bit index into the low five. IsPolicyLoaded splits a value back apart
						// with >> 5 and & 31.
						this.SetCityPolicy((DistrictPolicies.Policies)((int)DistrictPolicies.Types.Event << 5 | i));
					}
					else if ((@event & event2) == DistrictPolicies.Event.None && (this.m_districts.m_buffer[0].m_eventPolicies & event2) != DistrictPolicies.Event.None)
					{
						this.UnsetCityPolicy((DistrictPolicies.Policies)((int)DistrictPolicies.Types.Event << 5 | i));
					}
				}
			}
		}
	}

	/// <summary>
	/// Does two things for each created park. It gathers team ad bits from parks running
	/// VarsitySportsAds into one city-wide set, and it sets each park's own event policies to
	/// either the sponsor ad or its team ad.
	/// </summary>
	public void RefreshHiddenCampusPolicies()
	{
		DistrictPolicies.Event event2 = DistrictPolicies.Event.None;
		DistrictPolicies.Event event3 = DistrictPolicies.Event.None;
		int num = 0;
		while ((long)num < (long)((ulong)DistrictManager.MAX_DISTRICT_COUNT))
		{
			if ((this.m_parks.m_buffer[num].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None)
			{
				// Varsity identity indices 0 to 6 select the team ad bits Team01Ad to Team07Ad in
				// order.
				switch (m_parks.m_buffer[num].m_varsityIdentityIndex)
				{
				case 0:
					event3 = DistrictPolicies.Event.Team01Ad;
					break;
				case 1:
					event3 = DistrictPolicies.Event.Team02Ad;
					break;
				case 2:
					event3 = DistrictPolicies.Event.Team03Ad;
					break;
				case 3:
					event3 = DistrictPolicies.Event.Team04Ad;
					break;
				case 4:
					event3 = DistrictPolicies.Event.Team05Ad;
					break;
				case 5:
					event3 = DistrictPolicies.Event.Team06Ad;
					break;
				case 6:
					event3 = DistrictPolicies.Event.Team07Ad;
					break;
				}
				// Team ads gathered here end up as city-wide policies below, independent of the
				// sponsorship choice.
				if ((this.m_parks.m_buffer[num].m_parkPolicies & DistrictPolicies.Park.VarsitySportsAds) != DistrictPolicies.Park.None)
				{
					event2 |= event3;
				}
				// Under SponsorshipDeal the park shows the sponsor ad and drops its own team ad.
				// Without that policy the reverse applies, so a park never carries both.
				if ((this.m_parks.m_buffer[num].m_parkPolicies & DistrictPolicies.Park.SponsorshipDeal) != DistrictPolicies.Park.None)
				{
					this.m_parks.m_buffer[num].m_eventPolicies |= DistrictPolicies.Event.SponsorAd;
					this.m_parks.m_buffer[num].m_eventPolicies &= ~event3;
				}
				else
				{
					this.m_parks.m_buffer[num].m_eventPolicies &= ~DistrictPolicies.Event.SponsorAd;
					this.m_parks.m_buffer[num].m_eventPolicies |= event3;
				}
			}
			num++;
		}
		// Same diff-and-apply step as for the park ads, limited here to the seven team ad bits on
		// district 0.
		if (event2 != (this.m_districts.m_buffer[0].m_eventPolicies & (DistrictPolicies.Event.Team01Ad | DistrictPolicies.Event.Team02Ad | DistrictPolicies.Event.Team03Ad | DistrictPolicies.Event.Team04Ad | DistrictPolicies.Event.Team05Ad | DistrictPolicies.Event.Team06Ad | DistrictPolicies.Event.Team07Ad)))
		{
			for (int i = 0; i < 17; i++)
			{
				DistrictPolicies.Event event4 = (DistrictPolicies.Event)(1 << i);
				if ((event4 & (DistrictPolicies.Event.Team01Ad | DistrictPolicies.Event.Team02Ad | DistrictPolicies.Event.Team03Ad | DistrictPolicies.Event.Team04Ad | DistrictPolicies.Event.Team05Ad | DistrictPolicies.Event.Team06Ad | DistrictPolicies.Event.Team07Ad)) != DistrictPolicies.Event.None)
				{
					if ((event2 & event4) != DistrictPolicies.Event.None && (this.m_districts.m_buffer[0].m_eventPolicies & event4) == DistrictPolicies.Event.None)
					{
						this.SetCityPolicy((DistrictPolicies.Policies)((int)DistrictPolicies.Types.Event << 5 | i));
					}
					else if ((event2 & event4) == DistrictPolicies.Event.None && (this.m_districts.m_buffer[0].m_eventPolicies & event4) != DistrictPolicies.Event.None)
					{
						this.UnsetCityPolicy((DistrictPolicies.Policies)((int)DistrictPolicies.Types.Event << 5 | i));
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts one more building of this prefab in the park and returns true. It returns false
	/// without counting when info is null or has a negative prefab index.
	/// </summary>
	public bool AddParkBuilding(byte park, BuildingInfo info, DistrictPark.ParkType type)
	{
		if (info != null && info.m_prefabDataIndex >= 0)
		{
			// Per-prefab key: the park index shifted into bits 16 and up, OR'd with the prefab
			// data index.
			uint key = (uint)((uint)park << 16 | (uint)info.m_prefabDataIndex);
			int num;
			if (this.m_parkBuildingCount.TryGetValue(key, out num))
			{
				this.m_parkBuildingCount[key] = num + 1;
			}
			else
			{
				// This is the first building of the prefab in this park, so the number of distinct
				// prefabs counted for the park type goes up by one.
				this.m_parkBuildingCount.Add(key, 1);
				// Bit 24 marks per-type keys, keeping them apart from per-prefab keys as long as
				// the prefab index fits in 16 bits. The low bits hold park << 16 | type.
				key = (16777216u | (uint)((uint)park << 16 | (uint)type));
				if (this.m_parkBuildingCount.TryGetValue(key, out num))
				{
					this.m_parkBuildingCount[key] = ++num;
				}
				else
				{
					num = 1;
					this.m_parkBuildingCount.Add(key, num);
				}
				// The equality test fires at the exact step where the distinct-prefab count goes
				// one past m_parkBuildingTypeCount for the type. For example, a stored value of 4
				// triggers on the fifth distinct prefab. Nothing fires when achievements are
				// disabled in the save metadata.
				if (num == (int)(this.m_parkBuildingTypeCount[(int)type] + 1) && Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True)
				{
					string achievement = null;
					DistrictPark.ParkType parkType = type;
					if (parkType != DistrictPark.ParkType.AmusementPark)
					{
						if (parkType != DistrictPark.ParkType.NatureReserve)
						{
							if (parkType == DistrictPark.ParkType.Zoo)
							{
								achievement = "Z00";
							}
						}
						else
						{
							achievement = "Naturally";
						}
					}
					else
					{
						achievement = "CoasterTycoon";
					}
					if (achievement != null)
					{
						// The Steam unlock is wrapped in a closure and handed to
						// ThreadHelper.dispatcher instead of being called inline. Only the
						// amusement park, nature reserve and zoo types have an achievement name.
						Action syncEvent = delegate()
						{
							SteamHelper.UnlockAchievement(achievement);
						};
						ThreadHelper.dispatcher.Dispatch(syncEvent);
					}
				}
			}
			// True means the input was valid and counted, not that an achievement was granted.
			return true;
		}
		return false;
	}

	/// <summary>
	/// Asks every used airport slot to recompute its construction requirements. Slot 0 is skipped.
	/// </summary>
	public void RefreshAirportBuildingRequirements()
	{
		for (byte b = 1; b < DistrictManager.MAX_DISTRICT_COUNT; b += 1)
		{
			if (this.m_parks.m_buffer[(int)b].m_flags != DistrictPark.Flags.None && this.m_parks.m_buffer[(int)b].IsAirport)
			{
				this.m_parks.m_buffer[(int)b].RefreshAirportConstructionRequirements(b);
			}
		}
	}

	/// <summary>
	/// Reverses AddParkBuilding. It returns true only if the per-prefab key existed, so removing a
	/// building that was never counted changes nothing.
	/// </summary>
	public bool RemoveParkBuilding(byte park, BuildingInfo info, DistrictPark.ParkType type)
	{
		if (info != null && info.m_prefabDataIndex >= 0)
		{
			uint key = (uint)((uint)park << 16 | (uint)info.m_prefabDataIndex);
			int num;
			if (this.m_parkBuildingCount.TryGetValue(key, out num))
			{
				if (num > 1)
				{
					this.m_parkBuildingCount[key] = num - 1;
				}
				else
				{
					this.m_parkBuildingCount.Remove(key);
					// The per-type distinct count drops only when the last building of this prefab
					// leaves the park. Entries that reach zero are removed, not stored as 0.
					key = (16777216u | (uint)((uint)park << 16 | (uint)type));
					if (this.m_parkBuildingCount.TryGetValue(key, out num))
					{
						if (num > 1)
						{
							this.m_parkBuildingCount[key] = num - 1;
						}
						else
						{
							this.m_parkBuildingCount.Remove(key);
						}
					}
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns how many buildings of this prefab are counted in the park. It returns 0 for unknown
	/// keys, null info or a negative prefab index.
	/// </summary>
	public int GetParkBuildingCount(byte park, BuildingInfo info)
	{
		if (info != null && info.m_prefabDataIndex >= 0)
		{
			uint key = (uint)((uint)park << 16 | (uint)info.m_prefabDataIndex);
			int result;
			if (this.m_parkBuildingCount.TryGetValue(key, out result))
			{
				return result;
			}
		}
		return 0;
	}

	public override void UpdateData(SimulationManager.UpdateMode mode)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("DistrictManager.UpdateData");
		base.UpdateData(mode);
		// Each guide is replaced with a fresh one when starting or updating from a map or
		// scenario. It is also created when the loaded data left it null. Otherwise a loaded guide
		// is kept as is.
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_districtsNotUsed == null)
		{
			this.m_districtsNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_policiesNotUsed == null)
		{
			this.m_policiesNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_parkAreasNotUsed == null)
		{
			this.m_parkAreasNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_parkAreaCreated == null)
		{
			this.m_parkAreaCreated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_industryAreasNotUsed == null)
		{
			this.m_industryAreasNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_industryAreaCreated == null)
		{
			this.m_industryAreaCreated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_campusAreasNotUsed == null)
		{
			this.m_campusAreasNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_campusAreaCreated == null)
		{
			this.m_campusAreaCreated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_academicWorksTabOpened == null)
		{
			this.m_academicWorksTabOpened = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_academicYearMidterm == null)
		{
			this.m_academicYearMidterm = new BuildingInstanceGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_museumUnlocked == null)
		{
			this.m_museumUnlocked = new BuildingTypeGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_academicYearReportClosed == null)
		{
			this.m_academicYearReportClosed = new BuildingInstanceGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_varsityTabSelected == null)
		{
			this.m_varsityTabSelected = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_vsTrophyEarned == null)
		{
			this.m_vsTrophyEarned = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_airportAreasNotUsed == null)
		{
			this.m_airportAreasNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_airportAreaCreated == null)
		{
			this.m_airportAreaCreated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_pedestrianAreasNotUsed == null)
		{
			this.m_pedestrianAreasNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_pedestrianAreaCreated == null)
		{
			this.m_pedestrianAreaCreated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || this.m_stockExchangeNotUsed == null)
		{
			this.m_stockExchangeNotUsed = new GenericGuide();
		}
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
	}

	/// <summary>
	/// Runs after all data is loaded. It first frees parks flagged Invalid, then migrates older
	/// saves, then signals that district and park names changed.
	/// </summary>
	public override void LateUpdateData(SimulationManager.UpdateMode mode)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("DistrictManager.LateUpdateData");
		base.LateUpdateData(mode);
		// Slot 0 is never released.
		for (int i = 1; i < (int)DistrictManager.MAX_DISTRICT_COUNT; i++)
		{
			if ((this.m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Invalid) != DistrictPark.Flags.None)
			{
				this.ReleasePark((byte)i);
			}
		}
		// For saves below this data format version, every created park's type and level is applied
		// again through SetParkTypeLevel. This brings milestones and hidden policies in line with
		// the stored values.
		if (Singleton<SimulationManager>.instance.m_metaData.m_dataFormatVersion < 110013u)
		{
			for (int j = 0; j < DistrictManager.MAX_DISTRICT_COUNT; j++)
			{
				if ((this.m_parks.m_buffer[j].m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None)
				{
					DistrictPark.ParkType parkType = this.m_parks.m_buffer[j].m_parkType;
					DistrictPark.ParkLevel parkLevel = this.m_parks.m_buffer[j].m_parkLevel;
					// Clearing the stored pair to None makes SetParkTypeLevel see a change.
					// Without that, the call would skip the milestone and policy work. The clear
					// also resets statistics for parks without a main gate.
					this.m_parks.m_buffer[j].m_parkType = DistrictPark.ParkType.None;
					this.m_parks.m_buffer[j].m_parkLevel = DistrictPark.ParkLevel.None;
					this.SetParkTypeLevel((byte)j, parkType, parkLevel);
				}
			}
		}
		this.NamesModified();
		this.ParkNamesModified();
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
	}

	/// <summary>
	/// Picks an aircraft stand for the given vehicle from all airport areas. A stand qualifies when
	/// its building class has the same service, sub-service and level as the vehicle's class.
	/// Returns 0 for vehicle 0 or when nothing matches.
	/// </summary>
	public ushort GetRandomAircraftStand(ushort airplane)
	{
		if (airplane == 0)
		{
			return 0;
		}
		// m_buildingFetcher is a shared scratch list, cleared at the start of each call. Its
		// contents are only valid until the next call.
		this.m_buildingFetcher.Clear();
		ItemClass @class = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)airplane].Info.m_class;
		for (byte b = 0; b < this.m_parks.m_size; b += 1)
		{
			if (this.m_parks.m_buffer[(int)b].IsAirport)
			{
				FastList<ushort> aircraftStands = this.m_parks.m_buffer[(int)b].GetAircraftStands(b);
				for (int i = 0; i < aircraftStands.m_size; i++)
				{
					ushort num = aircraftStands[i];
					ItemClass class2 = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)num].Info.m_class;
					if (class2.m_service == @class.m_service && class2.m_subService == @class.m_subService && class2.m_level == @class.m_level)
					{
						this.m_buildingFetcher.Add(aircraftStands[i]);
					}
				}
			}
		}
		if (this.m_buildingFetcher.m_size == 0)
		{
			return 0;
		}
		// The randomizer is seeded with the vehicle ID. The same plane picks the same stand as
		// long as the candidate list is unchanged.
		Randomizer randomizer = new Randomizer((int)airplane);
		int index = randomizer.Int32((uint)this.m_buildingFetcher.m_size);
		return this.m_buildingFetcher[index];
	}

	/// <summary>
	/// Appends a DistrictManager.Data container after the base class's containers, so this
	/// manager's data is collected with the rest.
	/// </summary>
	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new DistrictManager.Data());
	}

	/// <summary>
	/// Returns the index of the first used airport area whose construction is complete. It scans
	/// from 1, so 0 can double as "none found".
	/// </summary>
	public int GetFirstAirportArea()
	{
		for (int i = 1; i < DistrictManager.MAX_DISTRICT_COUNT; i++)
		{
			if (this.m_parks.m_buffer[i].m_flags != DistrictPark.Flags.None && this.m_parks.m_buffer[i].IsAirport && this.m_parks.m_buffer[i].isConstructionCompleted)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns null for an unused district. Otherwise it returns the custom name held by
	/// InstanceManager when the CustomName flag is set. If there is no custom name, or the lookup
	/// gives null, it falls back to a name generated from the district's seed.
	/// </summary>
	public string GetDistrictName(int district)
	{
		if (this.m_districts.m_buffer[district].m_flags != District.Flags.None)
		{
			string text = null;
			if ((this.m_districts.m_buffer[district].m_flags & District.Flags.CustomName) != District.Flags.None)
			{
				InstanceID id = default(InstanceID);
				id.District = (byte)district;
				text = Singleton<InstanceManager>.instance.GetName(id);
			}
			if (text == null)
			{
				text = this.GenerateName(district);
			}
			return text;
		}
		return null;
	}

	/// <summary>
	/// Counts created campus areas with at least one arena.
	/// </summary>
	public int GetVarsityCampusCount()
	{
		int num = 0;
		for (byte b = 0; b < this.m_parks.m_buffer.Length; b += 1)
		{
			DistrictPark districtPark = this.m_parks.m_buffer[(int)b];
			if ((districtPark.m_flags & DistrictPark.Flags.Created) != DistrictPark.Flags.None && districtPark.IsCampus && districtPark.GetArenasCount() != 0)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Finds the first campus area with a main gate that is flagged as the main campus. On success
	/// it reports the gate building through mainBuildingID; on failure the value is 0.
	/// </summary>
	public bool MainCampusExists(out ushort mainBuildingID)
	{
		mainBuildingID = 0;
		for (int i = 0; i < this.m_parks.m_buffer.Length; i++)
		{
			if (this.m_parks.m_buffer[i].m_flags != 0 && this.m_parks.m_buffer[i].IsCampus && this.m_parks.m_buffer[i].m_mainGate != 0 && this.m_parks.m_buffer[i].m_isMainCampus)
			{
				mainBuildingID = this.m_parks.m_buffer[i].m_mainGate;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Flags the first campus area that has a main gate as the main campus and stops there. Flags
	/// already set on other campuses are not cleared.
	/// </summary>
	public void AssignNewMainCampus()
	{
		for (int i = 0; i < this.m_parks.m_buffer.Length; i++)
		{
			if (this.m_parks.m_buffer[i].m_flags != 0 && this.m_parks.m_buffer[i].IsCampus && this.m_parks.m_buffer[i].m_mainGate != 0)
			{
				this.m_parks.m_buffer[i].m_isMainCampus = true;
				return;
			}
		}
	}

	/// <summary>
	/// Same lookup order as GetDistrictName, using the park's CustomName flag and GenerateParkName
	/// as the fallback.
	/// </summary>
	public string GetParkName(int park)
	{
		if (this.m_parks.m_buffer[park].m_flags != DistrictPark.Flags.None)
		{
			string text = null;
			if ((this.m_parks.m_buffer[park].m_flags & DistrictPark.Flags.CustomName) != DistrictPark.Flags.None)
			{
				InstanceID id = default(InstanceID);
				id.Park = (byte)park;
				text = Singleton<InstanceManager>.instance.GetName(id);
			}
			if (text == null)
			{
				text = this.GenerateParkName(park);
			}
			return text;
		}
		return null;
	}

	/// <summary>
	/// The randomizer is seeded from the district's stored seed, so the same name comes out each
	/// time. The pattern is drawn before the name, and swapping the two draws would change every
	/// generated name.
	/// </summary>
	private string GenerateName(int district)
	{
		Randomizer randomizer = new Randomizer(this.m_districts.m_buffer[district].m_randomSeed);
		string format = Locale.Get("DISTRICT_PATTERN", randomizer.Int32(Locale.Count("DISTRICT_PATTERN")));
		string arg = Locale.Get("DISTRICT_NAME", randomizer.Int32(Locale.Count("DISTRICT_NAME")));
		return StringUtils.SafeFormat(format, arg);
	}

	/// <summary>
	/// Builds a park name from a pattern keyed by the park type's enum name. The pattern is filled
	/// with either a type-specific area name or a general district name.
	/// </summary>
	private string GenerateParkName(int park)
	{
		Randomizer randomizer = new Randomizer(this.m_parks.m_buffer[park].m_randomSeed);
		string text = this.m_parks.m_buffer[park].m_parkType.ToString();
		string format = Locale.Get("AREA_PATTERN", text, randomizer.Int32(Locale.Count("AREA_PATTERN", text)));
		// The unchecked count is used because a park type may have no area names at all. A result
		// of 0 forces the district-name branch.
		uint num = Locale.CountUnchecked("AREA_NAME", text);
		string text2;
		// Roughly one call in three, judged by the seeded draw, uses a type-specific area name
		// when any exist.
		if (randomizer.Int32(3u) == 0 && num != 0u)
		{
			text2 = Locale.Get("AREA_NAME", text, randomizer.Int32(num));
		}
		else
		{
			text2 = Locale.Get("DISTRICT_NAME", randomizer.Int32(Locale.Count("DISTRICT_NAME")));
		}
		// University parks always use the city name. The random draws above still happen, so the
		// choice of pattern is unaffected.
		if (this.m_parks.m_buffer[park].m_parkType == DistrictPark.ParkType.University)
		{
			text2 = Singleton<SimulationManager>.instance.m_metaData.m_CityName;
		}
		return StringUtils.SafeFormat(format, text2);
	}

	/// <summary>
	/// Adds up the maintenance resource rates of park gate and park buildings whose position lies
	/// in this park. The magnitude of the total is returned.
	/// </summary>
	public int GetParkExpenses(int park)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		int num = 0;
		FastList<ushort> serviceBuildings = instance.GetServiceBuildings(ItemClass.Service.Beautification);
		ushort[] buffer = serviceBuildings.m_buffer;
		int num2 = serviceBuildings.m_size;
		// A null buffer is treated as empty, and the size is clamped to the buffer length so the
		// loop cannot read past the end.
		if (buffer == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = Mathf.Min(num2, buffer.Length);
		}
		for (int i = 0; i < num2; i++)
		{
			ushort num3 = buffer[i];
			BuildingInfo info = instance.m_buildings.m_buffer[(int)num3].Info;
			if (info != null && (info.m_buildingAI is ParkGateAI || info.m_buildingAI is ParkBuildingAI))
			{
				if (this.GetPark(instance.m_buildings.m_buffer[(int)num3].m_position) == park)
				{
					num += info.m_buildingAI.GetResourceRate(num3, ref instance.m_buildings.m_buffer[(int)num3], EconomyManager.Resource.Maintenance);
				}
			}
		}
		// Only the magnitude is returned, whatever sign the summed rates carry.
		return Mathf.Abs(num);
	}

	/// <summary>
	/// Works like GetParkExpenses, but over player-education buildings with main campus or campus
	/// building AIs.
	/// </summary>
	public int GetCampusExpenses(int park)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		int num = 0;
		FastList<ushort> serviceBuildings = instance.GetServiceBuildings(ItemClass.Service.PlayerEducation);
		ushort[] buffer = serviceBuildings.m_buffer;
		int num2 = serviceBuildings.m_size;
		if (buffer == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = Mathf.Min(num2, buffer.Length);
		}
		for (int i = 0; i < num2; i++)
		{
			ushort num3 = buffer[i];
			BuildingInfo info = instance.m_buildings.m_buffer[(int)num3].Info;
			if (info != null && (info.m_buildingAI is MainCampusBuildingAI || info.m_buildingAI is CampusBuildingAI))
			{
				if (this.GetPark(instance.m_buildings.m_buffer[(int)num3].m_position) == park)
				{
					num += info.m_buildingAI.GetResourceRate(num3, ref instance.m_buildings.m_buffer[(int)num3], EconomyManager.Resource.Maintenance);
				}
			}
		}
		return Mathf.Abs(num);
	}

	/// <summary>
	/// Combines three sources for the airport area. First, the maintenance rates of airport and
	/// transport-station buildings are added to the running total. Then the maintenance costs of
	/// runway, taxiway and concourse segments whose midpoint lies in the park are subtracted. The
	/// absolute value of the total is returned.
	/// </summary>
	public int GetAirportExpenses(int park)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		NetManager instance2 = Singleton<NetManager>.instance;
		int num = 0;
		FastList<ushort> serviceBuildings = instance.GetServiceBuildings(ItemClass.Service.PublicTransport);
		ushort[] buffer = serviceBuildings.m_buffer;
		int num2 = serviceBuildings.m_size;
		if (buffer == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = Mathf.Min(num2, buffer.Length);
		}
		for (int i = 0; i < num2; i++)
		{
			ushort num3 = buffer[i];
			BuildingInfo info = instance.m_buildings.m_buffer[(int)num3].Info;
			if (info != null && (info.m_buildingAI is AirportGateAI || info.m_buildingAI is AirportCargoGateAI || info.m_buildingAI is AirportEntranceAI || info.m_buildingAI is AirportAuxBuildingAI || info.m_buildingAI is TransportStationAI))
			{
				if (this.GetPark(instance.m_buildings.m_buffer[(int)num3].m_position) == park)
				{
					num += info.m_buildingAI.GetResourceRate(num3, ref instance.m_buildings.m_buffer[(int)num3], EconomyManager.Resource.Maintenance);
				}
			}
		}
		// A segment counts toward the park by its middle position alone, even if its ends cross
		// into another area.
		FastList<ushort> serviceSegments = instance2.GetServiceSegments(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane);
		buffer = serviceSegments.m_buffer;
		num2 = serviceSegments.m_size;
		if (buffer == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = Mathf.Min(num2, buffer.Length);
		}
		for (int j = 0; j < num2; j++)
		{
			ushort num4 = buffer[j];
			NetInfo info2 = instance2.m_segments.m_buffer[(int)num4].Info;
			if (info2 != null && (info2.m_netAI is AirportAreaRunwayAI || info2.m_netAI is AirportAreaTaxiwayAI))
			{
				if (this.GetPark(instance2.m_segments.m_buffer[(int)num4].m_middlePosition) == park)
				{
					num -= info2.m_netAI.GetMaintenanceCost();
				}
			}
		}
		serviceSegments = instance2.GetServiceSegments(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportConcourse);
		buffer = serviceSegments.m_buffer;
		num2 = serviceSegments.m_size;
		if (buffer == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = Mathf.Min(num2, buffer.Length);
		}
		for (int k = 0; k < num2; k++)
		{
			ushort num5 = buffer[k];
			NetInfo info3 = instance2.m_segments.m_buffer[(int)num5].Info;
			if (info3 != null && info3.m_netAI is ConcourseAI && this.GetPark(instance2.m_segments.m_buffer[(int)num5].m_middlePosition) == park)
			{
				num -= info3.m_netAI.GetMaintenanceCost();
			}
		}
		return Mathf.Abs(num);
	}

	/// <summary>
	/// Reports whether any policy of the category has its loaded bit set. Types not listed return
	/// false.
	/// </summary>
	public bool IsAnyPolicyLoaded(DistrictPolicies.Types type)
	{
		if (type == DistrictPolicies.Types.Specialization)
		{
			return this.m_industryPoliciesLoaded != DistrictPolicies.Specialization.None;
		}
		if (type == DistrictPolicies.Types.Services)
		{
			return this.m_servicePoliciesLoaded != DistrictPolicies.Services.None;
		}
		if (type == DistrictPolicies.Types.Taxation)
		{
			return this.m_taxationPoliciesLoaded != DistrictPolicies.Taxation.None;
		}
		if (type == DistrictPolicies.Types.CityPlanning)
		{
			return this.m_cityPlanningPoliciesLoaded != DistrictPolicies.CityPlanning.None;
		}
		if (type == DistrictPolicies.Types.Special)
		{
			return this.m_specialPoliciesLoaded != DistrictPolicies.Special.None;
		}
		if (type == DistrictPolicies.Types.Event)
		{
			return this.m_eventPoliciesLoaded != DistrictPolicies.Event.None;
		}
		return type == DistrictPolicies.Types.Park && this.m_parkPoliciesLoaded != DistrictPolicies.Park.None;
	}

	/// <summary>
	/// Splits the packed policy value into its category (value &gt;&gt; 5) and bit index (value
	/// &amp; 31), then tests that bit in the category's loaded mask. For example, bit index 3 tests
	/// the mask bit 1 &lt;&lt; 3.
	/// </summary>
	public bool IsPolicyLoaded(DistrictPolicies.Policies policy)
	{
		DistrictPolicies.Types types = (DistrictPolicies.Types)((int)policy >> 5);
		if (types != DistrictPolicies.Types.Specialization)
		{
			if (types != DistrictPolicies.Types.Services)
			{
				if (types != DistrictPolicies.Types.Taxation)
				{
					if (types != DistrictPolicies.Types.CityPlanning)
					{
						if (types != DistrictPolicies.Types.Special)
						{
							if (types != DistrictPolicies.Types.Event)
							{
								if (types == DistrictPolicies.Types.Park)
								{
									return (this.m_parkPoliciesLoaded & (DistrictPolicies.Park)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Park.None;
								}
								return false;
							}
							else
							{
								if ((this.m_eventPoliciesLoaded & (DistrictPolicies.Event)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Event.None)
								{
									return true;
								}
								return false;
							}
						}
						else if ((this.m_specialPoliciesLoaded & (DistrictPolicies.Special)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Special.None)
						{
							return true;
						}
					}
					else if ((this.m_cityPlanningPoliciesLoaded & (DistrictPolicies.CityPlanning)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.CityPlanning.None)
					{
						return true;
					}
				}
				else if ((this.m_taxationPoliciesLoaded & (DistrictPolicies.Taxation)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Taxation.None)
				{
					return true;
				}
			}
			else if ((this.m_servicePoliciesLoaded & (DistrictPolicies.Services)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Services.None)
			{
				return true;
			}
		}
		else if ((this.m_industryPoliciesLoaded & (DistrictPolicies.Specialization)(1 << (int)(policy & (DistrictPolicies.Policies)31))) != DistrictPolicies.Specialization.None)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// These overloads take enum masks directly and return true if any bit of the given mask is
	/// loaded.
	/// </summary>
	public bool IsPolicyLoaded(DistrictPolicies.Event policy)
	{
		return (this.m_eventPoliciesLoaded & policy) != DistrictPolicies.Event.None;
	}

	public bool IsPolicyLoaded(DistrictPolicies.Park policy)
	{
		return (this.m_parkPoliciesLoaded & policy) != DistrictPolicies.Park.None;
	}

	public bool IsPolicyLoaded(DistrictPolicies.Services policy)
	{
		return (this.m_servicePoliciesLoaded & policy) != DistrictPolicies.Services.None;
	}

	public bool IsPolicyLoaded(DistrictPolicies.CityPlanning policy)
	{
		return (this.m_cityPlanningPoliciesLoaded & policy) != DistrictPolicies.CityPlanning.None;
	}

	/// <summary>
	/// The explicit ISimulationManager members forward straight to the base class.
	/// </summary>
	string ISimulationManager.GetName()
	{
		return base.GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return base.GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		base.SimulationStep(subStep);
	}

	/// <summary>
	/// Static, so a single list is shared by every DistrictManager instance.
	/// </summary>
	private static List<byte> m_activeCampusAreas = new List<byte>();
}
