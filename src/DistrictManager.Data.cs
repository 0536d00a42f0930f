/*
 * Forwards the renderable-manager interface calls to the manager's own methods, and writes the
 * district manager's saved state to a DataSerializer. Serialize reads the singleton's district and
 * park buffers and its two cell grids, then writes, in a fixed order: the park-wide airline
 * fields, every slot's flags, all policy bits, a detail block for each slot whose flags are
 * nonzero, both grids, the area and tab state objects, and three counters. The sequence of writes
 * is the layout of the saved data, so inserting, removing or reordering a write changes that
 * layout. Flags go out before any block that is skipped for slots with zero flags.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	/// <summary>
	/// Each explicit interface member only calls the manager's method of the same name, so
	/// rendering behaviour lives in those methods and not here.
	/// </summary>
	string IRenderableManager.GetName()
	{
		return GetName();
	}

	DrawCallData IRenderableManager.GetDrawCallData()
	{
		return GetDrawCallData();
	}

	void IRenderableManager.BeginRendering(RenderManager.CameraInfo cameraInfo)
	{
		BeginRendering(cameraInfo);
	}

	void IRenderableManager.EndRendering(RenderManager.CameraInfo cameraInfo)
	{
		EndRendering(cameraInfo);
	}

	void IRenderableManager.BeginOverlay(RenderManager.CameraInfo cameraInfo)
	{
		BeginOverlay(cameraInfo);
	}

	void IRenderableManager.EndOverlay(RenderManager.CameraInfo cameraInfo)
	{
		EndOverlay(cameraInfo);
	}

	void IRenderableManager.UndergroundOverlay(RenderManager.CameraInfo cameraInfo)
	{
		UndergroundOverlay(cameraInfo);
	}
	public partial class Data : IDataContainer
	{
		private Dictionary<int, string> m_TempStyleMap;

		public Data()
		{

		}

		/// <summary>
		/// Walks the live buffers of Singleton&lt;DistrictManager&gt;.instance rather than a copy.
		/// In a few places it also repairs park fields before writing them (ledger, coach hire
		/// times, away matches), so those changes stay in the running simulation after saving.
		/// </summary>
		public void Serialize(DataSerializer s)
		{
			// Opens a profiler section labelled "DistrictManager"; the EndSerialize call at the
			// end uses the same label to close it.
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "DistrictManager");

			DistrictManager instance = Singleton<DistrictManager>.instance;

			// The loop bounds below come from these buffer and grid lengths, so the number of
			// values written follows the array sizes, whether or not a slot is in use.
			District[] District = instance.m_districts.m_buffer;

			int num = District.Length;
			DistrictPark[] Park = instance.m_parks.m_buffer;

			int num5 = Park.Length;
			Cell[] districtgrid = instance.m_districtGrid;

			int num3 = districtgrid.Length;
			Cell[] parkgrid = instance.m_parkGrid;

			int num4 = parkgrid.Length;
			// Both values are static on DistrictPark, so they are written once for the whole save,
			// not per park.
			s.WriteUniqueString(DistrictPark.m_airlineName);
			s.WriteBool(DistrictPark.m_hasAutoOpenedAirportPanel);
			// Flags for every district slot, including unused ones, are cast to uint and written
			// as one encoded array. The per-district detail blocks further down are written only
			// for slots whose flags are nonzero.
			EncodedArray.UInt uInt = EncodedArray.UInt.BeginWrite(s);
			int j;
			for (j = 0; j < num; j++)
			{
				uInt.Write((uint)District[j].m_flags);
			}
			uInt.EndWrite();
			// Park flags follow the same pattern, using the park buffer length num5.
			EncodedArray.UInt uInt2 = EncodedArray.UInt.BeginWrite(s);
			for (j = 0; j < num5; j++)
			{
				uInt2.Write((uint)Park[j].m_flags);
			}
			uInt2.EndWrite();
			// One Bool encoded array holds every policy bit, laid out bit plane by bit plane. For
			// each bit index, one value goes out per slot, then the next bit follows. With num =
			// 128 one policy field gives 32 × 128 = 4096 values. Twelve district fields and then
			// four park fields go into this same array before it is closed.
			EncodedArray.Bool @bool = EncodedArray.Bool.BeginWrite(s);
			int i;
			for (i = 0; i < 32; i++)
			{
				j = 0;
				while (j < num)
				{
					// At i = 31, 1 << 31 is negative as an int, but the uint cast keeps it as bit
					// 31, so all 32 bits of the mask are tested.
					@bool.Write(((uint)District[j].m_specializationPolicies & (uint)(1 << i)) != 0L);
					j++;
				}
			}
			int i2;
			for (i2 = 0; i2 < 32; i2++)
			{
				// j is reset to 0 before each while loop because the same variable serves as the
				// slot index in every plane.
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_servicePolicies & (uint)(1 << i2)) != 0L);
					j++;
				}
			}
			int i3;
			for (i3 = 0; i3 < 32; i3++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_taxationPolicies & (uint)(1 << i3)) != 0L);
					j++;
				}
			}
			int i4;
			for (i4 = 0; i4 < 32; i4++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_cityPlanningPolicies & (uint)(1 << i4)) != 0L);
					j++;
				}
			}
			int i5;
			for (i5 = 0; i5 < 32; i5++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_specialPolicies & (uint)(1 << i5)) != 0L);
					j++;
				}
			}
			int i6;
			for (i6 = 0; i6 < 32; i6++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_specializationPoliciesEffect & (uint)(1 << i6)) != 0L);
					j++;
				}
			}
			int i7;
			for (i7 = 0; i7 < 32; i7++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_servicePoliciesEffect & (uint)(1 << i7)) != 0L);
					j++;
				}
			}
			int i8;
			for (i8 = 0; i8 < 32; i8++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_taxationPoliciesEffect & (uint)(1 << i8)) != 0L);
					j++;
				}
			}
			int i9;
			for (i9 = 0; i9 < 32; i9++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_cityPlanningPoliciesEffect & (uint)(1 << i9)) != 0L);
					j++;
				}
			}
			int i10;
			for (i10 = 0; i10 < 32; i10++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_specialPoliciesEffect & (uint)(1 << i10)) != 0L);
					j++;
				}
			}
			int i11;
			for (i11 = 0; i11 < 32; i11++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_eventPolicies & (uint)(1 << i11)) != 0L);
					j++;
				}
			}
			int i12;
			for (i12 = 0; i12 < 32; i12++)
			{
				j = 0;
				while (j < num)
				{
					@bool.Write(((uint)District[j].m_eventPoliciesEffect & (uint)(1 << i12)) != 0L);
					j++;
				}
			}
			// From here on the planes cover park slots, so the inner bound switches from num to
			// num5.
			int i13;
			for (i13 = 0; i13 < 32; i13++)
			{
				j = 0;
				while (j < num5)
				{
					@bool.Write(((uint)Park[j].m_eventPolicies & (uint)(1 << i13)) != 0L);
					j++;
				}
			}
			int i14;
			for (i14 = 0; i14 < 32; i14++)
			{
				j = 0;
				while (j < num5)
				{
					@bool.Write(((uint)Park[j].m_parkPolicies & (uint)(1 << i14)) != 0L);
					j++;
				}
			}
			int i15;
			for (i15 = 0; i15 < 32; i15++)
			{
				j = 0;
				while (j < num5)
				{
					@bool.Write(((uint)Park[j].m_parkPoliciesEffect & (uint)(1 << i15)) != 0L);
					j++;
				}
			}
			int i16;
			for (i16 = 0; i16 < 32; i16++)
			{
				j = 0;
				while (j < num5)
				{
					@bool.Write(((uint)Park[j].m_specializationPolicies & (uint)(1 << i16)) != 0L);
					j++;
				}
			}
			// A single EndWrite closes all sixteen policy fields written above.
			@bool.EndWrite();
			// Zero flags mark an unused slot, which gets no detail block. A reader can only tell
			// which blocks are present from the flag array written earlier.
			for (j = 0; j < num; j++)
			{
				if (District[j].m_flags != 0)
				{
					// The seed comes first, then the statistics structures, each serialized by its
					// own Serialize in this exact order.
					s.WriteULong64(District[j].m_randomSeed);
					District[j].m_populationData.Serialize(s);
					s.WriteUInt8(District[j].m_finalHappiness);
					s.WriteUInt8(District[j].m_finalCrimeRate);
					District[j].m_childData.Serialize(s);
					District[j].m_teenData.Serialize(s);
					District[j].m_youngData.Serialize(s);
					District[j].m_adultData.Serialize(s);
					District[j].m_seniorData.Serialize(s);
					District[j].m_childHealthData.Serialize(s);
					District[j].m_childSickData.Serialize(s);
					District[j].m_seniorHealthData.Serialize(s);
					District[j].m_seniorSickData.Serialize(s);
					District[j].m_ageAtDeathData.Serialize(s);
					District[j].m_deadSeniorsData.Serialize(s);
					s.WriteInt8(District[j].m_lastAverageLifespan);
					District[j].m_elementaryEligibleData.Serialize(s);
					District[j].m_highschoolEligibleData.Serialize(s);
					District[j].m_universityEligibleData.Serialize(s);
					District[j].m_residentialData.Serialize(s);
					District[j].m_commercialData.Serialize(s);
					District[j].m_visitorData.Serialize(s);
					District[j].m_industrialData.Serialize(s);
					District[j].m_officeData.Serialize(s);
					District[j].m_playerData.Serialize(s);
					District[j].m_farmingData.Serialize(s);
					District[j].m_forestryData.Serialize(s);
					District[j].m_oreData.Serialize(s);
					District[j].m_oilData.Serialize(s);
					District[j].m_leisureData.Serialize(s);
					District[j].m_touristData.Serialize(s);
					District[j].m_organicData.Serialize(s);
					District[j].m_selfsufficientData.Serialize(s);
					District[j].m_hightechData.Serialize(s);
					District[j].m_birthData.Serialize(s);
					District[j].m_deathData.Serialize(s);
					District[j].m_educated0Data.Serialize(s);
					District[j].m_educated1Data.Serialize(s);
					District[j].m_educated2Data.Serialize(s);
					District[j].m_educated3Data.Serialize(s);
					District[j].m_education1Data.Serialize(s);
					District[j].m_education2Data.Serialize(s);
					District[j].m_education3Data.Serialize(s);
					District[j].m_student1Data.Serialize(s);
					District[j].m_student2Data.Serialize(s);
					District[j].m_student3Data.Serialize(s);
					District[j].m_productionData.Serialize(s);
					District[j].m_playerConsumption.Serialize(s);
					District[j].m_residentialConsumption.Serialize(s);
					District[j].m_commercialConsumption.Serialize(s);
					District[j].m_industrialConsumption.Serialize(s);
					District[j].m_officeConsumption.Serialize(s);
					District[j].m_usageData.Serialize(s);
					District[j].m_groundData.Serialize(s);
					District[j].m_importData.Serialize(s);
					District[j].m_exportData.Serialize(s);
					District[j].m_tourist1Data.Serialize(s);
					District[j].m_tourist2Data.Serialize(s);
					District[j].m_tourist3Data.Serialize(s);
					District[j].m_hippieData.Serialize(s);
					District[j].m_hipsterData.Serialize(s);
					District[j].m_redneckData.Serialize(s);
					District[j].m_gangstaData.Serialize(s);
					// m_Style is a 1-based index into m_Styles, and 0 means no style. A bool
					// records whether a name follows. For example, m_Style = 3 writes
					// m_Styles[2].FullName. An index past the end of m_Styles writes the text
					// "Unknown style" instead, so the bool and the string stay paired.
					ushort m_Style = District[j].m_Style;
					s.WriteBool(m_Style > 0);
					if (m_Style > 0)
					{
						if (m_Style <= Singleton<DistrictManager>.instance.m_Styles.Length)
						{
							s.WriteUniqueString(Singleton<DistrictManager>.instance.m_Styles[m_Style - 1].FullName);
						}
						else
						{
							s.WriteUniqueString("Unknown style");
						}
					}
					// These two fields follow the style entry, so they come after the optional
					// name.
					District[j].m_libraryVisitorData.Serialize(s);
					// The airline enum is cast to int and written as a signed byte.
					s.WriteInt8((int)District[j].m_airline);
				}
			}
			// Parks use the same rule as districts: only slots with nonzero flags write a block.
			for (j = 0; j < num5; j++)
			{
				if (Park[j].m_flags != 0)
				{
					// This common block is written for every active park whatever its kind. It
					// includes m_finalGateCount and m_tempGateCount, which later size the
					// pedestrian-zone service point lists.
					s.WriteULong64(Park[j].m_randomSeed);
					s.WriteUInt16(Park[j].m_mainGate);
					s.WriteUInt16(Park[j].m_condition);
					s.WriteUInt16(Park[j].m_tempEntertainmentAccumulation);
					s.WriteUInt16(Park[j].m_finalEntertainmentAccumulation);
					s.WriteUInt32(Park[j].m_lastVisitorCount);
					s.WriteUInt32(Park[j].m_tempHappinessAccumulation);
					s.WriteUInt32(Park[j].m_finalHappinessAccumulation);
					s.WriteUInt32(Park[j].m_tempMaxHappinessAccumulation);
					s.WriteUInt32(Park[j].m_finalMaxHappinessAccumulation);
					s.WriteUInt32(Park[j].m_totalVisitorCount);
					s.WriteUInt32(Park[j].m_tempTicketIncome);
					s.WriteUInt32(Park[j].m_finalTicketIncome);
					s.WriteUInt16(Park[j].m_ticketPrice);
					s.WriteUInt16(Park[j].m_tempResidentCount);
					s.WriteUInt16(Park[j].m_finalResidentCount);
					s.WriteUInt16(Park[j].m_tempTouristCount);
					s.WriteUInt16(Park[j].m_finalTouristCount);
					s.WriteUInt8((uint)Park[j].m_parkType);
					s.WriteUInt8((uint)Park[j].m_parkLevel);
					s.WriteUInt16(Park[j].m_randomGate);
					s.WriteUInt8(Park[j].m_tempGateCount);
					s.WriteUInt8(Park[j].m_finalGateCount);
					s.WriteUInt16(Park[j].m_tempVisitorCapacity);
					s.WriteUInt16(Park[j].m_finalVisitorCapacity);
					s.WriteUInt16(Park[j].m_tempMainCapacity);
					s.WriteUInt16(Park[j].m_finalMainCapacity);
					s.WriteUInt8(Park[j].m_dayNightCount);
					s.WriteUInt16(Park[j].m_tempAttractivenessAccumulation);
					s.WriteUInt16(Park[j].m_finalAttractivenessAccumulation);
					s.WriteUInt8(Park[j].m_areaFactor);
					s.WriteUInt8(Park[j].m_tempWorkEfficiencyDelta);
					s.WriteUInt8(Park[j].m_tempStorageDelta);
					s.WriteUInt8(Park[j].m_finalWorkEfficiencyDelta);
					s.WriteUInt8(Park[j].m_finalStorageDelta);
					s.WriteULong64(Park[j].m_totalProductionAmount);
					s.WriteUInt16(Park[j].m_tempWorkerCount);
					s.WriteUInt16(Park[j].m_finalWorkerCount);
					// Industry parks add thirteen resource statistics in this fixed order.
					if (Park[j].IsIndustry)
					{
						Park[j].m_grainData.Serialize(s);
						Park[j].m_logsData.Serialize(s);
						Park[j].m_oreData.Serialize(s);
						Park[j].m_oilData.Serialize(s);
						Park[j].m_animalProductsData.Serialize(s);
						Park[j].m_floursData.Serialize(s);
						Park[j].m_paperData.Serialize(s);
						Park[j].m_planedTimberData.Serialize(s);
						Park[j].m_petroleumData.Serialize(s);
						Park[j].m_plasticsData.Serialize(s);
						Park[j].m_glassData.Serialize(s);
						Park[j].m_metalsData.Serialize(s);
						Park[j].m_luxuryProductsData.Serialize(s);
					}
					// The campus block is written for campus parks and also for slot 0, provided
					// slot 0 has nonzero flags, even if it is not a campus.
					if (Park[j].IsCampus || j == 0)
					{
						s.WriteUInt16(Park[j].m_studentCount);
						s.WriteUInt16(Park[j].m_studentCapacity);
						s.WriteUInt16(Park[j].m_campusBuildingAttractiveness);
						Park[j].m_academicWorksData.Serialize(s);
						Park[j].m_currentYearReportData.Serialize(s);
						Park[j].m_lastYearReportData.Serialize(s);
						Park[j].m_secondLastYearReportData.Serialize(s);
						// A null ledger is replaced with a new empty one so that Serialize always
						// has an object to write. The park keeps the new ledger afterwards.
						if (Park[j].m_ledger == null)
							Park[j].m_ledger = new DistrictYearReportLedger();
						Park[j].m_ledger.Serialize(s);
						s.WriteBool(Park[j].m_isMainCampus);
						s.WriteUInt8((uint)Park[j].m_grantType);
						s.WriteUInt8(Park[j].m_coachCount);
						s.WriteInt16(Park[j].m_cheerleadingBudget);
						s.WriteUInt8(Park[j].m_academicStaffCount);
						s.WriteFloat(Park[j].m_academicStaffAccumulation);
						// Hire times are written as DateTime.Ticks in a Long encoded array. A null
						// or empty array becomes 25 default DateTime entries, which have Ticks =
						// 0. A non-empty array of any other length is written at its own length.
						EncodedArray.Long l = EncodedArray.Long.BeginWrite(s);
						if (Park[j].m_coachHireTimes == null || Park[j].m_coachHireTimes.Length == 0)
							Park[j].m_coachHireTimes = new DateTime[25];
						for (var i17 = 0; i17 < Park[j].m_coachHireTimes.Length; i17++)
						{
							l.Write(Park[j].m_coachHireTimes[i17].Ticks);
						}
						l.EndWrite();
						s.WriteUInt8(Park[j].m_winProbability);
						s.WriteInt16(Park[j].m_varsityIdentityIndex);
						// The three colour channels, r then g then b, share one Byte encoded
						// array.
						EncodedArray.Byte digits = EncodedArray.Byte.BeginWrite(s);
						digits.Write(Park[j].m_varsityColor.r);
						digits.Write(Park[j].m_varsityColor.g);
						digits.Write(Park[j].m_varsityColor.b);
						digits.EndWrite();
						s.WriteInt16(Park[j].m_lifetimeTrophies);
						s.WriteInt16(Park[j].m_staticVarsityAttractivenessModifier);
						s.WriteInt16(Park[j].m_dynamicVarsityAttractivenessModifier);
						s.WriteUInt16((uint)Park[j].m_sports);
						// Away-match results are forced to exactly five entries. Null or any other
						// length is replaced by five false values, so this array is always five
						// values long.
						EncodedArray.Bool awayMatches = EncodedArray.Bool.BeginWrite(s);
						if (Park[j].m_awayMatchesDone == null || Park[j].m_awayMatchesDone.Length != 5)
							Park[j].m_awayMatchesDone = new bool[5];
						for (var i17 = 0; i17 < Park[j].m_awayMatchesDone.Length; i17++)
							awayMatches.Write(Park[j].m_awayMatchesDone[i17]);
						awayMatches.EndWrite();
						s.WriteInt16(Park[j].m_campusBuildingCount);
					}
					// Airport parks add their terrain height, passenger totals, which facilities
					// are present, and the temp/final capacity and passenger counters.
					if (Park[j].IsAirport)
					{
						s.WriteFloat(Park[j].m_terrainHeight);
						s.WriteUInt32(Park[j].m_totalIncomingPassengerCount);
						s.WriteUInt32(Park[j].m_totalOutgoingPassengerCount);
						s.WriteBool(Park[j].m_hasAircraftStand);
						s.WriteBool(Park[j].m_hasRunway);
						s.WriteBool(Park[j].m_hasTerminal);
						s.WriteUInt32(Park[j].m_tempWeeklyPassengerCapacity);
						s.WriteUInt32(Park[j].m_finalWeeklyPassengerCapacity);
						s.WriteUInt32(Park[j].m_tempIncomingPassengers);
						s.WriteUInt32(Park[j].m_finalIncomingPassengers);
					}
					// Pedestrian zones write the reason count first. Each list below is then
					// tagged with its material, read from the static
					// kPedestrianZoneTransferReasons, before its entry count and entries.
					if (Park[j].IsPedestrianZone)
					{
						s.WriteInt32(DistrictPark.pedestrianReasonsCount);

						for (var i17 = 0; i17 < DistrictPark.pedestrianReasonsCount; i17++)
						{
							s.WriteUInt8((uint)DistrictPark.kPedestrianZoneTransferReasons[i17].m_material);
							s.WriteInt32(Park[j].m_materialRequest[i17].Count);
							EncodedArray.UShort uShort = EncodedArray.UShort.BeginWrite(s);

							// Entries are written in the enumeration order of each request
							// collection.
							foreach (var entry in Park[j].m_materialRequest[i17])
							{
								uShort.Write(entry);
							}

							uShort.EndWrite();
						}

						// Suggestions use the same shape as requests: material tag, count, then
						// one UShort array per reason.
						for (var i17 = 0; i17 < DistrictPark.pedestrianReasonsCount; i17++)
						{
							s.WriteUInt8((uint)DistrictPark.kPedestrianZoneTransferReasons[i17].m_material);
							s.WriteInt32(Park[j].m_materialSuggestion[i17].Count);
							EncodedArray.UShort uShort = EncodedArray.UShort.BeginWrite(s);

							foreach (var entry in Park[j].m_materialSuggestion[i17])
							{
								uShort.Write(entry);
							}

							uShort.EndWrite();
						}

						// The entry count comes from m_finalGateCount, which was already written
						// in this park's common fields. So this loop reads exactly that many items
						// from m_finalServicePointList.
						EncodedArray.UShort uShort2 = EncodedArray.UShort.BeginWrite(s);

						for (var i17 = 0; i17 < Park[j].m_finalGateCount; i17++)
						{	
							uShort2.Write(Park[j].m_finalServicePointList[i17]);
						}

						uShort2.EndWrite();

						EncodedArray.UShort uShort3 = EncodedArray.UShort.BeginWrite(s);

						// The temp list is sized by m_tempGateCount in the same way.
						for (var i17 = 0; i17 < Park[j].m_tempGateCount; i17++)
						{
							uShort3.Write(Park[j].m_tempServicePointList[i17]);
						}

						uShort3.EndWrite();

						// The length is written as a signed byte. Each point is paired with the
						// category at the same index in the static kDeliveryCategories, which
						// therefore needs at least as many entries as m_randomServicePoints. The
						// category is written as a 64-bit value.
						s.WriteInt8(Park[j].m_randomServicePoints.Length);
						for (var i17 = 0; i17 < Park[j].m_randomServicePoints.Length; i17++)
						{
							s.WriteLong64((int)DistrictPark.kDeliveryCategories[i17]);
							s.WriteUInt16(Park[j].m_randomServicePoints[i17]);
						}

						// Four zone statistics follow, in the order residential, commercial,
						// industrial, office.
						Park[j].m_residentialData.Serialize(s);
						Park[j].m_commercialData.Serialize(s);
						Park[j].m_industrialData.Serialize(s);
						Park[j].m_officeData.Serialize(s);

						s.WriteInt8((int)Park[j].m_zoneFocus);
						s.WriteBool(Park[j].m_zonesDirty);
						s.WriteUInt32(Park[j].m_tempGoodsSold);
						s.WriteUInt32(Park[j].m_finalGoodsSold);

						// Each reason gets its material tag followed by four values: temp income,
						// final income, temp outcome and final outcome.
						for (var i17 = 0; i17 < DistrictPark.pedestrianReasonsCount; i17++)
						{
							s.WriteUInt8((uint)DistrictPark.kPedestrianZoneTransferReasons[i17].m_material);
							s.WriteUInt32(Park[j].m_tempIncome[i17]);
							s.WriteUInt32(Park[j].m_finalIncome[i17]);
							s.WriteUInt32(Park[j].m_tempOutcome[i17]);
							s.WriteUInt32(Park[j].m_finalOutcome[i17]);
						}

						// The two existence flags end the pedestrian-zone block and the park's
						// record.
						s.WriteBool(Park[j].m_cargoServicePointExist);
						s.WriteBool(Park[j].m_garbageServicePointExist);
					}
				}
			}
			// The district grid goes into one Byte array in eight planes. All m_district1 values
			// come first, then m_district2 through m_district4, then m_alpha1 through m_alpha4.
			// With num3 cells that is 8 × num3 bytes, and the order of the planes is part of the
			// layout.
			EncodedArray.Byte @byte = EncodedArray.Byte.BeginWrite(s);
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_district1);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_district2);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_district3);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_district4);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_alpha1);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_alpha2);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_alpha3);
			}
			for (int k = 0; k < num3; k++)
			{
				@byte.Write(districtgrid[k].m_alpha4);
			}
			@byte.EndWrite();
			// The park grid uses the same eight-plane order in its own Byte array, with num4 as
			// the cell count.
			EncodedArray.Byte byte2 = EncodedArray.Byte.BeginWrite(s);
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_district1);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_district2);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_district3);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_district4);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_alpha1);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_alpha2);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_alpha3);
			}
			for (j = 0; j < num4; j++)
			{
				byte2.Write(parkgrid[j].m_alpha4);
			}
			byte2.EndWrite();
			// Nineteen manager state objects are written with WriteObject, one after another in a
			// fixed order. Moving one shifts every object after it.
			s.WriteObject(instance.m_districtsNotUsed);
			s.WriteObject(instance.m_policiesNotUsed);
			s.WriteObject(instance.m_parkAreasNotUsed);
			s.WriteObject(instance.m_parkAreaCreated);
			s.WriteObject(instance.m_industryAreasNotUsed);
			s.WriteObject(instance.m_industryAreaCreated);
			s.WriteObject(instance.m_campusAreasNotUsed);
			s.WriteObject(instance.m_campusAreaCreated);
			s.WriteObject(instance.m_academicWorksTabOpened);
			s.WriteObject(instance.m_academicYearMidterm);
			s.WriteObject(instance.m_museumUnlocked);
			s.WriteObject(instance.m_academicYearReportClosed);
			s.WriteObject(instance.m_varsityTabSelected);
			s.WriteObject(instance.m_vsTrophyEarned);
			s.WriteObject(instance.m_airportAreasNotUsed);
			s.WriteObject(instance.m_airportAreaCreated);
			s.WriteObject(instance.m_pedestrianAreasNotUsed);
			s.WriteObject(instance.m_pedestrianAreaCreated);
			s.WriteObject(instance.m_stockExchangeNotUsed);
			// The two policy message frame numbers and m_districtPoliciesSet close the data, each
			// as a uint32.
			s.WriteUInt32(instance.m_nextPolicyMessageFrame1);
			s.WriteUInt32(instance.m_nextPolicyMessageFrame2);
			s.WriteUInt32(instance.m_districtPoliciesSet);
			// Closes the profiler section opened at the start with the same label.
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "DistrictManager");
		}
	}
}
