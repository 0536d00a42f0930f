/*
 * Gives an airport auxiliary building its behaviour when it must sit inside an airport-type park
 * area. Placement checks add an error outside such an area, and park changes add or remove a "not
 * in airport area" notice and move the building's park registration. Once the building's airport
 * park has a gate (the random gate first, the main gate otherwise), the per-tick consumption pass
 * fetches electricity at the gate's position and pushes garbage and mail into the gate building's
 * buffers, and road access is found through paths. Without such a gate, consumption and road
 * access fall back to the base class. Several methods repeat the same lookup: GetPark, then park 0
 * for any non-airport park.
 */
using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Park ID 0 is treated as "no park" throughout, so every airport test reduces to comparing the
/// filtered park ID with 0.
/// </summary>
public class AirportAuxBuildingAI : AirportBuildingAI
{
		/// <summary>
		/// Draws the placement preview. The road-access arrow is drawn only for roadside buildings,
		/// and then only when the building has no pedestrian paths or the cursor is outside every
		/// park. The path overlay is drawn in all cases.
		/// </summary>
		public override void RenderBuildOverlay(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle, Segment3 connectionSegment)
		{
			if (this.RequireRoadAccess()) {
				// Here the park is not filtered by IsAirport, so for a path-bearing building any
				// park at the position hides the arrow.
				if (!this.m_info.m_hasPedestrianPaths || Singleton<DistrictManager>.instance.GetPark (position) == 0) {
					RenderRoadAccessArrow (cameraInfo, color, position, angle);
				}
			}
			RenderPathOverlay (cameraInfo, color, position, angle);
		}

		/// <summary>
		/// Draws overlays while a network is being placed next to an existing building. The base
		/// overlay appears only when the building is outside every park.
		/// </summary>
		public override void RenderNetOverlay (ushort buildingID, ref Building data, RenderManager.CameraInfo cameraInfo, NetInfo netInfo, Color color)
		{
			if (Singleton<DistrictManager>.instance.GetPark (data.m_position) == 0) {
				base.RenderNetOverlay (buildingID, ref data, cameraInfo, netInfo, color);
			}
			// The extra arrow is only for buildings without pedestrian paths, and only when the
			// net being drawn is above ground, is a road or beautification net, and has pedestrian
			// lanes, because those are the nets FindRoadAccess can accept.
			if (!m_info.m_hasPedestrianPaths) {
				if (netInfo.m_class.m_service == ItemClass.Service.Road || netInfo.m_class.m_service == ItemClass.Service.Beautification) {
					if (!netInfo.m_netAI.IsUnderground () && netInfo.m_hasPedestrianLanes) {
						RenderRoadAccessArrow (cameraInfo, color, data.m_position, data.m_angle);
					}
				}
			}
		}

		/// <summary>
		/// Runs when the building's park changes. A park that is not an airport is first turned
		/// into 0, so moving between two non-airport parks looks like staying outside any airport.
		/// </summary>
		public override void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
		{
			DistrictManager districtManager = Singleton<DistrictManager>.instance;
			if (oldPark != 0 && !districtManager.m_parks.m_buffer [(int)oldPark].IsAirport)
				oldPark = 0;
			if (newPark != 0 && !districtManager.m_parks.m_buffer [(int)newPark].IsAirport)
				newPark = 0;
			// Example: moving from airport park 3 to non-airport park 5 makes newPark 0. The
			// notice is added, the building is removed from park 3 and added with park ID 0.
			if (newPark == 0) {
				AddAreaNotification (buildingID, ref data);
			} else {
				RemoveAreaNotification (buildingID, ref data);
			}
			// Removal comes before addition and uses the normalized IDs, so a move between
			// non-airport parks calls both with 0.
			districtManager.RemoveParkBuilding (oldPark, this.m_info, DistrictPark.ParkType.Airport);
			districtManager.AddParkBuilding (newPark, this.m_info, DistrictPark.ParkType.Airport);
		}

		/// <summary>
		/// Sets the NotInAirportArea flag. The building and its notification icons are updated only
		/// when the flag set actually changes, so repeated calls do nothing.
		/// </summary>
		private void AddAreaNotification (ushort buildingID, ref Building data)
		{
			Notification.ProblemStruct problem = data.m_problems;
			Notification.ProblemStruct problemStruct = Notification.AddProblems (problem, Notification.Problem1.NotInAirportArea);
			if (problem != problemStruct) {
				data.m_problems = problemStruct;
				Singleton<BuildingManager>.instance.UpdateNotifications (buildingID, problem, problemStruct);
			}
		}

		/// <summary>
		/// Clears NotInAirportArea, again touching the building only when the flags change. This
		/// keeps ParkAreaChanged cheap when it is called with the same area twice.
		/// </summary>
		private void RemoveAreaNotification (ushort buildingID, ref Building data)
		{
			Notification.ProblemStruct problem = data.m_problems;
			Notification.ProblemStruct problemStruct = Notification.RemoveProblems (problem, Notification.Problem1.NotInAirportArea);
			if (problem != problemStruct) {
				data.m_problems = problemStruct;
				Singleton<BuildingManager>.instance.UpdateNotifications (buildingID, problem, problemStruct);
			}
		}

		/// <summary>
		/// Keeps every error the base check reports and adds AirportAreaRequired when the position
		/// is not inside an airport park. productionRate and constructionCost are passed through
		/// from the base call unchanged.
		/// </summary>
		public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
		{
			ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
			toolErrors |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);
			var districtManager = Singleton<DistrictManager>.instance;
			byte park = districtManager.GetPark (position);
			if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport)
				park = 0;
			if (park == 0) {
				toolErrors |= ToolBase.ToolErrors.AirportAreaRequired;
			}
			return toolErrors;
		}

		/// <summary>
		/// Runs one tick of utility use and returns a production rate. The rate starts at 100, each
		/// minor problem halves it, and a major problem sets it to 0. All ref consumption values
		/// may be rewritten for the caller by policies or electric heating.
		/// </summary>
		protected override int HandleCommonConsumption(ushort buildingID, ref Building data, ref Building.Frame frameData, ref int electricityConsumption, ref int heatingConsumption, ref int waterConsumption, ref int sewageAccumulation, ref int garbageAccumulation, ref int mailAccumulation, int maxMail, DistrictPolicies.Services policies)
		{
			int productionRate = 100;
			DistrictManager districtManager = Singleton<DistrictManager>.instance;
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			byte park = districtManager.GetPark (data.m_position);
			if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport)
				park = 0;
			// The gate is named powerGateID because its building position is where electricity is
			// fetched, and its buffers receive this building's garbage and mail.
			ushort powerGateID = 0;
			if (park != 0) {
				powerGateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
				if (powerGateID == 0)
					powerGateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
			}
			// Without an airport gate the building behaves like an ordinary service building and
			// the whole custom pass is skipped.
			if (powerGateID == 0) {
				return base.HandleCommonConsumption (buildingID, ref data, ref frameData, ref electricityConsumption, ref heatingConsumption, ref waterConsumption, ref sewageAccumulation, ref garbageAccumulation, ref mailAccumulation, maxMail, policies);
			}
			// Utility and flood flags are cleared in a working copy and rebuilt below. The copy is
			// written back to the building only at the end, so data.m_problems still holds the
			// previous tick's flags during the pass.
			Notification.ProblemStruct problemStruct = Notification.RemoveProblems (data.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Sewage | Notification.Problem1.Flood | Notification.Problem1.Heating);
			// Compared with this tick's result after the electricity step, so building colors are
			// refreshed only when the electricity state flips.
			bool hadElectricityProblem = data.m_electricityProblemTimer != 0;
			bool electricityProblem = false;
			bool heatingProblem = false;
			int electricityUsage = 0;
			int heatingUsage = 0;
			int waterUsage = 0;
			int sewageUsage = 0;
			// Heating is handled only for buildings that use electricity. Otherwise heating demand
			// is forced to 0 in the else branch.
			if (electricityConsumption != 0) {
				// The heating factor grows by 8 per degree below 20 and is clamped to 0..400.
				// Example: at 5 degrees the factor is 120, so a base demand of 10 becomes (10*120
				// + random)/100, which is about 12. The random term gives a randomized rounding.
				int heatingFactor = Mathf.RoundToInt ((20f - Singleton<WeatherManager>.instance.SampleTemperature (data.m_position, false)) * 8f);
				heatingFactor = Mathf.Clamp (heatingFactor, 0, 400);
				int baseHeatingConsumption = heatingConsumption;
				heatingConsumption = (baseHeatingConsumption * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32 (100u)) / 100;
				// PowerSaving cuts electricity by 10%, with a floor of 1, and charges a policy
				// cost of 32 each tick it applies.
				if ((policies & DistrictPolicies.Services.PowerSaving) != DistrictPolicies.Services.None) {
					electricityConsumption = Mathf.Max (1, electricityConsumption * 90 / 100);
					Singleton<EconomyManager>.instance.FetchResource (EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
				}
				bool heatingConnected = false;
				// The heating buffer is filled up to twice the demand. The OnlyElectricity policy
				// skips the fetch, so heatingConnected stays false and any shortfall goes to
				// electric heating.
				int bufferSpace = heatingConsumption * 2 - (int)data.m_heatingBuffer;
				if (bufferSpace > 0 && (policies & DistrictPolicies.Services.OnlyElectricity) == DistrictPolicies.Services.None) {
					int heatingFetched = Singleton<WaterManager>.instance.TryFetchHeating (data.m_position, heatingConsumption, bufferSpace, out heatingConnected);
					data.m_heatingBuffer += (ushort)heatingFetched;
				}
				// Heating shortage. With NoElectricity set, the shortage itself is the problem.
				// The timer counts consecutive short ticks, capped at 255: from 3 it halves
				// production and shows a notice, and from 65 it stops production and shows a major
				// notice.
				if ((int)data.m_heatingBuffer < heatingConsumption) {
					if ((policies & DistrictPolicies.Services.NoElectricity) != DistrictPolicies.Services.None) {
						heatingProblem = true;
						data.m_heatingProblemTimer = (byte)Mathf.Min (255, (int)(data.m_heatingProblemTimer + 1));
						if (data.m_heatingProblemTimer >= 65) {
							productionRate = 0;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating | Notification.Problem1.MajorProblem);
						} else if (data.m_heatingProblemTimer >= 3) {
							productionRate /= 2;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating);
						}
					} else {
						// Otherwise the missing heat becomes extra electricity. The factor is
						// raised by 50 and scaled by the share of heat missing, rounded up.
						// Example: factor 120, demand 12, buffer 6 gives (170*6 + 11)/12 = 85, so
						// a base demand of 10 adds (850 + random)/100, about 8 units.
						heatingFactor = ((heatingFactor + 50) * (heatingConsumption - (int)data.m_heatingBuffer) + heatingConsumption - 1) / heatingConsumption;
						int extraElectricity = baseHeatingConsumption * heatingFactor + Singleton<SimulationManager>.instance.m_randomizer.Int32 (100u);
						electricityConsumption += extraElectricity / 100;
						// An electric-heating top-up counts as a heating problem only when the
						// heating fetch reported a connection, so buildings off the heating
						// network are not flagged.
						if (heatingConnected) {
							heatingProblem = true;
							data.m_heatingProblemTimer = (byte)Mathf.Min (255, (int)(data.m_heatingProblemTimer + 1));
							if (data.m_heatingProblemTimer >= 3) {
								problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Heating);
							}
						}
					}
					// A short buffer is used up in full. Usage reports only what was actually
					// there.
					heatingUsage = (int)data.m_heatingBuffer;
					data.m_heatingBuffer = 0;
				} else {
					heatingUsage = heatingConsumption;
					data.m_heatingBuffer -= (ushort)heatingConsumption;
				}
				int electricityStockpileAmount;
				int electricityStockpileRate;
				// With stockpiling, the buffer may hold the stockpile amount plus twice the
				// demand, and the request adds up to the stockpile rate while the buffer is under
				// the stockpile amount. Electricity is fetched at the gate building's position,
				// not this building's.
				if (this.CanStockpileElectricity (buildingID, ref data, out electricityStockpileAmount, out electricityStockpileRate)) {
					bufferSpace = electricityStockpileAmount + electricityConsumption * 2 - (int)data.m_electricityBuffer;
					if (bufferSpace > 0) {
						int electricityRequest = electricityConsumption;
						if ((int)data.m_electricityBuffer < electricityStockpileAmount) {
							electricityRequest += Mathf.Min (electricityStockpileRate, electricityStockpileAmount - (int)data.m_electricityBuffer);
						}
						int electricityFetched = Singleton<ElectricityManager>.instance.TryFetchElectricity (buildingManager.m_buildings.m_buffer[(int)powerGateID].m_position, electricityRequest, bufferSpace);
						data.m_electricityBuffer += (ushort)electricityFetched;
						// A fetch that falls short of both space and request shows the notice at
						// once. Raising the timer to at least 64 means a buffer shortfall below
						// pushes it to 65, a major problem, in the same tick.
						if (electricityFetched < bufferSpace && electricityFetched < electricityRequest) {
							electricityProblem = true;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity);
							if (data.m_electricityProblemTimer < 64) {
								data.m_electricityProblemTimer = 64;
							}
						}
					}
				} else {
					// Without stockpiling, only twice the demand is kept, and a short fetch shows
					// no notice by itself. The buffer check below decides.
					bufferSpace = electricityConsumption * 2 - (int)data.m_electricityBuffer;
					if (bufferSpace > 0) {
						int electricityFetched = Singleton<ElectricityManager>.instance.TryFetchElectricity (buildingManager.m_buildings.m_buffer[(int)powerGateID].m_position, electricityConsumption, bufferSpace);
						data.m_electricityBuffer += (ushort)electricityFetched;
					}
				}
				// Electricity shortage uses the same 3/65 timer steps as heating. The buffer is
				// then emptied and its contents are reported as usage.
				if ((int)data.m_electricityBuffer < electricityConsumption) {
					electricityProblem = true;
					data.m_electricityProblemTimer = (byte)Mathf.Min (255, (int)(data.m_electricityProblemTimer + 1));
					if (data.m_electricityProblemTimer >= 65) {
						productionRate = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity | Notification.Problem1.MajorProblem);
					} else if (data.m_electricityProblemTimer >= 3) {
						productionRate /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Electricity);
					}
					electricityUsage = (int)data.m_electricityBuffer;
					data.m_electricityBuffer = 0;
					// Shows the electricity hint only once the service is unlocked. It picks
					// between two hint variants by whether district 0's electricity capacity
					// covers its consumption.
					if (Singleton<UnlockManager>.instance.Unlocked (ItemClass.Service.Electricity)) {
						GuideController electricityGuideProperties = Singleton<GuideManager>.instance.m_properties;
						if (electricityGuideProperties != null) {
							int publicServiceIndex = ItemClass.GetPublicServiceIndex (ItemClass.Service.Electricity);
							int electricityCapacity = districtManager.m_districts.m_buffer [0].GetElectricityCapacity ();
							int districtElectricityConsumption = districtManager.m_districts.m_buffer [0].GetElectricityConsumption ();
							if (electricityCapacity >= districtElectricityConsumption) {
								Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (electricityGuideProperties.m_serviceNeeded2, ItemClass.Service.Electricity);
							} else {
								Singleton<GuideManager>.instance.m_serviceNeeded [publicServiceIndex].Activate (electricityGuideProperties.m_serviceNeeded, ItemClass.Service.Electricity);
							}
						}
					}
				} else {
					electricityUsage = electricityConsumption;
					data.m_electricityBuffer -= (ushort)electricityConsumption;
				}
			} else {
				heatingConsumption = 0;
			}
			// Problem timers reset on any tick without that problem, so they measure unbroken
			// streaks.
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
			// Sewage starts equal to its accumulation and is scaled down below when water runs
			// short.
			int sewageAmount = sewageAccumulation;
			if (waterConsumption != 0) {
				// WaterSaving cuts both water and sewage by 15%, with a floor of 1 (nonzero sewage
				// only), and charges the same policy cost of 32.
				if ((policies & DistrictPolicies.Services.WaterSaving) != DistrictPolicies.Services.None) {
					waterConsumption = Mathf.Max (1, waterConsumption * 85 / 100);
					if (sewageAccumulation != 0) {
						sewageAccumulation = Mathf.Max (1, sewageAccumulation * 85 / 100);
					}
					Singleton<EconomyManager>.instance.FetchResource (EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
				}
				int waterStockpileAmount;
				int waterStockpileRate;
				// Water follows the electricity pattern, with stockpile space, a top-up request
				// and an immediate notice with the timer raised to 64. The difference is that
				// water is fetched at this building's own position, and the fetch updates its
				// water pollution.
				if (this.CanStockpileWater (buildingID, ref data, out waterStockpileAmount, out waterStockpileRate)) {
					int waterBufferSpace = waterStockpileAmount + waterConsumption * 2 - (int)data.m_waterBuffer;
					if (waterBufferSpace > 0) {
						int waterRequest = waterConsumption;
						if ((int)data.m_waterBuffer < waterStockpileAmount) {
							waterRequest += Mathf.Min (waterStockpileRate, waterStockpileAmount - (int)data.m_waterBuffer);
						}
						int waterFetched = Singleton<WaterManager>.instance.TryFetchWater (data.m_position, waterRequest, waterBufferSpace, ref data.m_waterPollution);
						data.m_waterBuffer += (ushort)waterFetched;
						if (waterFetched < waterBufferSpace && waterFetched < waterRequest) {
							waterProblem = true;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water);
							if (data.m_waterProblemTimer < 64) {
								data.m_waterProblemTimer = 64;
							}
						}
					}
				} else {
					int waterBufferSpace = waterConsumption * 2 - (int)data.m_waterBuffer;
					if (waterBufferSpace > 0) {
						int waterFetched = Singleton<WaterManager>.instance.TryFetchWater (data.m_position, waterConsumption, waterBufferSpace, ref data.m_waterPollution);
						data.m_waterBuffer += (ushort)waterFetched;
					}
				}
				// On a water shortage, sewage is scaled by how much water was supplied. Example:
				// sewage 20, demand 10, buffer 4 gives 20*(4+10)/20 = 14. An empty buffer halves
				// the sewage.
				if ((int)data.m_waterBuffer < waterConsumption) {
					waterProblem = true;
					data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
					if (data.m_waterProblemTimer >= 65) {
						productionRate = 0;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water | Notification.Problem1.MajorProblem);
					} else if (data.m_waterProblemTimer >= 3) {
						productionRate /= 2;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Water);
					}
					sewageAmount = sewageAccumulation * ((int)data.m_waterBuffer + waterConsumption) / (waterConsumption << 1);
					waterUsage = (int)data.m_waterBuffer;
					data.m_waterBuffer = 0;
					if (Singleton<UnlockManager>.instance.Unlocked (ItemClass.Service.Water)) {
						GuideController waterGuideProperties = Singleton<GuideManager>.instance.m_properties;
						if (waterGuideProperties != null) {
							int waterServiceIndex = ItemClass.GetPublicServiceIndex (ItemClass.Service.Water);
							int waterCapacity = districtManager.m_districts.m_buffer [0].GetWaterCapacity ();
							int districtWaterConsumption = districtManager.m_districts.m_buffer [0].GetWaterConsumption ();
							if (waterCapacity >= districtWaterConsumption) {
								Singleton<GuideManager>.instance.m_serviceNeeded [waterServiceIndex].Activate (waterGuideProperties.m_serviceNeeded2, ItemClass.Service.Water);
							} else {
								Singleton<GuideManager>.instance.m_serviceNeeded [waterServiceIndex].Activate (waterGuideProperties.m_serviceNeeded, ItemClass.Service.Water);
							}
						}
					}
				} else {
					sewageAmount = sewageAccumulation;
					waterUsage = waterConsumption;
					data.m_waterBuffer -= (ushort)waterConsumption;
				}
			}
			int sewageStockpileAmount;
			int sewageStockpileRate;
			// Sewage uses the water stockpile settings for its own buffer size and dump rate.
			if (this.CanStockpileWater (buildingID, ref data, out sewageStockpileAmount, out sewageStockpileRate)) {
				// Free sewage space, never negative. If less than one tick's sewage fits, the
				// buffer overflows and is set to its limit.
				int sewageSpace = Mathf.Max (0, sewageStockpileAmount + sewageAmount * 2 - (int)data.m_sewageBuffer);
				if (sewageSpace < sewageAmount) {
					// A sewage overflow counts only when no water problem was found this tick and
					// the building's stored flags had no water notice. It shares the water timer
					// and 3/65 steps but shows a Sewage notice.
					if (!waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None) {
						waterProblem = true;
						data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
						if (data.m_waterProblemTimer >= 65) {
							productionRate = 0;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
						} else if (data.m_waterProblemTimer >= 3) {
							productionRate /= 2;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
						}
					}
					sewageUsage = sewageSpace;
					data.m_sewageBuffer = (ushort)(sewageStockpileAmount + sewageAmount * 2);
				} else {
					sewageUsage = sewageAmount;
					data.m_sewageBuffer += (ushort)sewageAmount;
				}
				// Tries to dump this tick's sewage plus the larger of that amount and the
				// stockpile rate, limited to what is in the buffer.
				int sewageDumpRequest = sewageAmount + Mathf.Max (sewageAmount, sewageStockpileRate);
				sewageSpace = Mathf.Min (sewageDumpRequest, (int)data.m_sewageBuffer);
				if (sewageSpace > 0) {
					int sewageDumped = Singleton<WaterManager>.instance.TryDumpSewage (data.m_position, sewageDumpRequest, sewageSpace);
					data.m_sewageBuffer -= (ushort)sewageDumped;
					// A short dump shows a Sewage notice and raises the water timer to 64, under
					// the same guard against an existing water problem.
					if (sewageDumped < sewageDumpRequest && sewageDumped < sewageSpace && !waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None) {
						waterProblem = true;
						problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
						if (data.m_waterProblemTimer < 64) {
							data.m_waterProblemTimer = 64;
						}
					}
				}
			} else if (sewageAmount != 0) {
				int sewageSpace = Mathf.Max (0, sewageAmount * 2 - (int)data.m_sewageBuffer);
				if (sewageSpace < sewageAmount) {
					if (!waterProblem && (data.m_problems & Notification.Problem1.Water) == Notification.Problem1.None) {
						waterProblem = true;
						data.m_waterProblemTimer = (byte)Mathf.Min (255, (int)(data.m_waterProblemTimer + 1));
						if (data.m_waterProblemTimer >= 65) {
							productionRate = 0;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
						} else if (data.m_waterProblemTimer >= 3) {
							productionRate /= 2;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Sewage);
						}
					}
					sewageUsage = sewageSpace;
					data.m_sewageBuffer = (ushort)(sewageAmount * 2);
				} else {
					sewageUsage = sewageAmount;
					data.m_sewageBuffer += (ushort)sewageAmount;
				}
				sewageSpace = Mathf.Min (sewageAmount * 2, (int)data.m_sewageBuffer);
				if (sewageSpace > 0) {
					int sewageDumped = Singleton<WaterManager>.instance.TryDumpSewage (data.m_position, sewageAmount * 2, sewageSpace);
					data.m_sewageBuffer -= (ushort)sewageDumped;
				}
			}
			// The water timer also covers sewage, so it is reset only when neither problem
			// happened this tick.
			if (!waterProblem) {
				data.m_waterProblemTimer = 0;
			}
			// Garbage is capped at 65535. Reaching the cap halves production, and the overflow is
			// dropped.
			if (garbageAccumulation != 0) {
				int garbageSpace = 65535 - (int)data.m_garbageBuffer;
				if (garbageSpace <= garbageAccumulation) {
					productionRate /= 2;
					data.m_garbageBuffer = 65535;
				} else {
					data.m_garbageBuffer += (ushort)garbageAccumulation;
				}
			}
			// Moves as much garbage as fits into the gate building's buffer, which is also capped
			// at 65535. Garbage therefore collects at the gate.
			if (garbageAccumulation != 0) {
				ushort garbageTransfer = (ushort)Mathf.Min ((int)data.m_garbageBuffer, 65535 - (int)buildingManager.m_buildings.m_buffer[(int)powerGateID].m_garbageBuffer);
				buildingManager.m_buildings.m_buffer [(int)powerGateID].m_garbageBuffer += garbageTransfer;
				data.m_garbageBuffer -= garbageTransfer;
			}
			// The + is evaluated before >>, so this is (mail + random) / 4 with integer
			// truncation. Example: mail 6 with random 2 gives 8 >> 2 = 2.
			mailAccumulation = mailAccumulation + Singleton<SimulationManager>.instance.m_randomizer.Int32 (4u) >> 2;
			if (mailAccumulation != 0) {
				// The mail buffer is capped at the smaller of maxMail and 65535, and a full buffer
				// takes no more.
				int mailSpace = Mathf.Min (maxMail, 65535) - (int)data.m_mailBuffer;
				if (mailSpace <= mailAccumulation) {
					data.m_mailBuffer = (ushort)Mathf.Min (maxMail, 65535);
				} else {
					data.m_mailBuffer += (ushort)mailAccumulation;
				}
			}
			if (mailAccumulation != 0) {
				// Sends at most twice this tick's mail to the gate, and only while the gate holds
				// under 2000. The Max(0, …) keeps the amount from going negative once the gate is
				// over 2000.
				ushort mailTransfer = (ushort)Mathf.Min (mailAccumulation << 1, Mathf.Max (0, Mathf.Min ((int)data.m_mailBuffer, 2000 - (int)buildingManager.m_buildings.m_buffer [(int)powerGateID].m_mailBuffer)));
				buildingManager.m_buildings.m_buffer [(int)powerGateID].m_mailBuffer += mailTransfer;
				data.m_mailBuffer -= mailTransfer;
			}
			bool onlyCollapse;
			// Flood handling. onlyCollapse limits a building to reacting only to deep water. The
			// water level is sampled at the building's XZ and compared with its base height.
			if (this.CanSufferFromFlood (out onlyCollapse)) {
				float waterLevel = Singleton<TerrainManager>.instance.WaterLevel (VectorUtils.XZ (data.m_position));
				if (waterLevel > data.m_position.y) {
					// Deep water is at least 4 units, or the building's collision height if that
					// is larger, above the base.
					bool deepFlood = waterLevel > data.m_position.y + Mathf.Max (4f, this.m_info.m_collisionHeight);
					if (!onlyCollapse || deepFlood) {
						// Sets up the flood only once per episode, when not already flagged and
						// not burning. The building joins a nearby flood disaster, or one is
						// started at intensity 10.
						if ((data.m_flags & Building.Flags.Flooded) == Building.Flags.None && data.m_fireIntensity == 0) {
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
								InstanceID src = default(InstanceID);
								src.Disaster = disasterID;
								InstanceID dst = default(InstanceID);
								dst.Building = buildingID;
								// Copies the disaster's instance group onto the building, so
								// damage can later be credited to that disaster through the group.
								Singleton<InstanceManager>.instance.CopyGroup (src, dst);
								DisasterInfo floodInfo = disasterManager.m_disasters.m_buffer [(int)disasterID].Info;
								floodInfo.m_disasterAI.ActivateNow (disasterID, ref disasterManager.m_disasters.m_buffer [(int)disasterID]);
								if ((disasterManager.m_disasters.m_buffer [(int)disasterID].m_flags & DisasterData.Flags.Significant) != DisasterData.Flags.None) {
									disasterManager.DetectDisaster (disasterID, false);
									disasterManager.FollowDisaster (disasterID);
								}
							}
							data.m_flags |= Building.Flags.Flooded;
						}
					}
					// Deep water collapses the building. Construct state drops by 1088 divided by
					// the collapse time each tick, floored at 0. With a collapse time of 17 that
					// is 64 per tick. Production is zeroed and buffers, fire and level-up progress
					// are reset.
					if (deepFlood) {
						frameData.m_constructState = (byte)Mathf.Max (0, (int)frameData.m_constructState - 1088 / this.GetCollapseTime ());
						data.SetFrameData (Singleton<SimulationManager>.instance.m_currentFrameIndex, frameData);
						InstanceID buildingInstance = default(InstanceID);
						buildingInstance.Building = buildingID;
						InstanceManager.Group group = Singleton<InstanceManager>.instance.GetGroup (buildingInstance);
						if (group != null) {
							ushort disaster = group.m_ownerInstance.Disaster;
							if (disaster != 0) {
								Singleton<DisasterManager>.instance.m_disasters.m_buffer [(int)disaster].m_collapsedCount += 1;
							}
						}
						// Once construct state reaches 0 the building leaves its disaster group.
						if (frameData.m_constructState == 0) {
							Singleton<InstanceManager>.instance.SetGroup (buildingInstance, null);
						}
						data.m_levelUpProgress = 0;
						data.m_fireIntensity = 0;
						data.m_garbageBuffer = 0;
						data.m_flags |= Building.Flags.Collapsed;
						productionRate = 0;
						this.RemovePeople (buildingID, ref data, 90);
						this.BuildingDeactivated (buildingID, ref data);
						if (this.m_info.m_hasParkingSpaces != VehicleInfo.VehicleType.None) {
							Singleton<BuildingManager>.instance.UpdateParkingSpaces (buildingID, ref data);
						}
						Singleton<BuildingManager>.instance.UpdateBuildingRenderer (buildingID, true);
						Singleton<BuildingManager>.instance.UpdateBuildingColors (buildingID);
						GuideController collapseGuideProperties = Singleton<GuideManager>.instance.m_properties;
						if (collapseGuideProperties != null) {
							Singleton<BuildingManager>.instance.m_buildingFlooded.Deactivate (buildingID, false);
							Singleton<BuildingManager>.instance.m_buildingFlooded2.Deactivate (buildingID, false);
						}
						// Only a top-level building with sub-buildings walks its sub-building
						// chain, collapsing each one into the same group. The counter stops a
						// corrupt, looping chain.
						if (data.m_subBuilding != 0 && data.m_parentBuilding == 0) {
							int subBuildingCount = 0;
							ushort subBuilding = data.m_subBuilding;
							while (subBuilding != 0) {
								BuildingInfo subInfo = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].Info;
								subInfo.m_buildingAI.CollapseBuilding (subBuilding, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding], group, false, false, 0);
								subBuilding = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].m_subBuilding;
								if (++subBuildingCount > 49152) {
									CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
									break;
								}
							}
						}
					} else if (!onlyCollapse) {
						if ((data.m_flags & Building.Flags.RoadAccessFailed) == Building.Flags.None) {
							int guestCount = 0;
							int guestCargo = 0;
							int guestCapacity = 0;
							int guestOutside = 0;
							this.CalculateGuestVehicles (buildingID, ref data, TransferManager.TransferReason.FloodWater, ref guestCount, ref guestCargo, ref guestCapacity, ref guestOutside);
							if (guestCount == 0) {
								TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
								offer.Priority = 5;
								offer.Building = buildingID;
								offer.Position = data.m_position;
								offer.Amount = 1;
								Singleton<TransferManager>.instance.AddOutgoingOffer (TransferManager.TransferReason.FloodWater, offer);
							}
						}
						// More than 1 unit of water is a major flood and stops production. Less
						// halves it.
						if (waterLevel > data.m_position.y + 1f) {
							productionRate = 0;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Flood | Notification.Problem1.MajorProblem);
						} else {
							productionRate /= 2;
							problemStruct = Notification.AddProblems (problemStruct, Notification.Problem1.Flood);
						}
						GuideController floodGuideProperties = Singleton<GuideManager>.instance.m_properties;
						if (floodGuideProperties != null) {
							if (Singleton<LoadingManager>.instance.SupportsExpansion (ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked (UnlockManager.Feature.WaterPumping)) {
								Singleton<BuildingManager>.instance.m_buildingFlooded2.Activate (floodGuideProperties.m_buildingFlooded2, buildingID);
							} else {
								Singleton<BuildingManager>.instance.m_buildingFlooded.Activate (floodGuideProperties.m_buildingFlooded, buildingID);
							}
						}
					}
				} else if ((data.m_flags & Building.Flags.Flooded) != Building.Flags.None) {
					InstanceID floodedInstance = default(InstanceID);
					floodedInstance.Building = buildingID;
					Singleton<InstanceManager>.instance.SetGroup (floodedInstance, null);
					data.m_flags &= Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Original | Building.Flags.CustomName | Building.Flags.Untouchable | Building.Flags.FixedHeight | Building.Flags.Incoming | Building.Flags.Outgoing | Building.Flags.CapacityStep1 | Building.Flags.CapacityStep2 | Building.Flags.RateReduced | Building.Flags.HighDensity | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue | Building.Flags.RoadAccessFailed | Building.Flags.Evacuating | Building.Flags.Completed | Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Demolishing | Building.Flags.ZonesUpdated | Building.Flags.Downgrading | Building.Flags.Collapsed | Building.Flags.Upgrading | Building.Flags.Loading1 | Building.Flags.Loading2 | Building.Flags.SecondaryLoading | Building.Flags.Hidden | Building.Flags.EventActive | Building.Flags.Filling | Building.Flags.Historical;
				}
			}
			// Usage is reported to the district at this building's position, even though
			// electricity came through the gate.
			byte district = districtManager.GetDistrict (data.m_position);
			districtManager.m_districts.m_buffer [(int)district].AddUsageData (electricityUsage, heatingUsage, waterUsage, sewageUsage);
			// Commits the rebuilt problem set in one write, replacing the flags cleared at the
			// start.
			data.m_problems = problemStruct;
			return productionRate;
		}

		/// <summary>
		/// Refreshes the road or path connection notices. Collapsed buildings and buildings that
		/// are not roadside count as connected.
		/// </summary>
		public override void CheckRoadAccess (ushort buildingID, ref Building data)
		{
			bool noAccess = true;
			if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && this.RequireRoadAccess ()) {
				Vector3 position;
				// The sidewalk probe point sits 4 units out from the front. Corner zoning moves it
				// sideways by 4 units per width cell, left for CornerLeft and right for
				// CornerRight.
				if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft) {
					position = data.CalculateSidewalkPosition (data.Width * 4f, 4f);
				} else if (this.m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight) {
					position = data.CalculateSidewalkPosition (data.Width * -4f, 4f);
				} else {
					position = data.CalculateSidewalkPosition (0f, 4f);
				}
				ushort accessSegment;
				if (this.FindRoadAccess (buildingID, ref data, position, out accessSegment, false, true)) {
					data.m_accessSegment = accessSegment;
					noAccess = false;
				}
			} else {
				noAccess = false;
			}
			Notification.ProblemStruct problemStruct = data.m_problems;
			// Which notice is shown depends on whether the building is inside any park, with no
			// airport filter. Outside a park it needs a road, and inside one it needs an airport
			// path. Each branch removes the other notice so only one shows.
			if (noAccess) {
				if (Singleton<DistrictManager>.instance.GetPark (data.m_position) == 0)
					data.m_problems = Notification.AddProblems (Notification.RemoveProblems (data.m_problems, Notification.Problem1.PathNotConnectedAirport), Notification.Problem1.RoadNotConnected);
				else {
					data.m_problems = Notification.AddProblems (Notification.RemoveProblems (data.m_problems, Notification.Problem1.RoadNotConnected), Notification.Problem1.PathNotConnectedAirport);
				}
			} else {
				data.m_problems = Notification.RemoveProblems (data.m_problems, Notification.Problem1.RoadNotConnected | Notification.Problem1.PathNotConnectedAirport);
			}
			// Notification icons are refreshed only when the flags changed.
			if (data.m_problems != problemStruct) {
				Singleton<BuildingManager>.instance.UpdateNotifications (buildingID, problemStruct, data.m_problems);
			}
		}

		/// <summary>
		/// Finds access for the building. The mostCloser and untouchable arguments are ignored, and
		/// the base call always receives false and true. Any failure sets RoadAccessFailed and
		/// returns segment 0.
		/// </summary>
		protected override bool FindRoadAccess (ushort buildingID, ref Building data, Vector3 position, out ushort segmentID, bool mostCloser = false, bool untouchable = true)
		{
			var districtManager = Singleton<DistrictManager>.instance;
			byte park = districtManager.GetPark (data.m_position);
			if (park != 0 && !districtManager.m_parks.m_buffer [(int)park].IsAirport)
				park = 0;
			ushort powerGateID = 0;
			if (park != 0) {
				powerGateID = districtManager.m_parks.m_buffer [(int)park].m_randomGate;
				if (powerGateID == 0)
					powerGateID = districtManager.m_parks.m_buffer [(int)park].m_mainGate;
			}
			if (powerGateID == 0) {
				return base.FindRoadAccess (buildingID, ref data, position, out segmentID, false, true);
			}
			NetManager netManager = Singleton<NetManager>.instance;
			// Path-bearing buildings look only at their own nodes. Any node with a lane counts as
			// connected and returns segment 0. Otherwise the first segment that is not
			// untouchable, among the node's 8 slots, is returned. The counter guards against a
			// corrupt node chain.
			if (this.m_info.m_hasPedestrianPaths) {
				ushort nodeID = data.m_netNode;
				int nodeCount = 0;
				while (nodeID != 0) {
					if (netManager.m_nodes.m_buffer [(int)nodeID].m_lane != 0u) {
						segmentID = 0;
						return true;
					}
					for (int i = 0; i < 8; i++) {
						ushort segment = netManager.m_nodes.m_buffer [(int)nodeID].GetSegment (i);
						if (segment != 0 && (netManager.m_segments.m_buffer [(int)segment].m_flags & NetSegment.Flags.Untouchable) == NetSegment.Flags.None) {
							segmentID = segment;
							return true;
						}
					}
					nodeID = netManager.m_nodes.m_buffer [(int)nodeID].m_nextBuildingNode;
					if (++nodeCount > 32768) {
						CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
				data.m_flags |= Building.Flags.RoadAccessFailed;
				segmentID = 0;
				return false;
			}
			// Otherwise nearby segments are searched inside a 40-unit cube centred on the probe
			// point.
			Bounds bounds = new Bounds(position, new Vector3 (40f, 40f, 40f));
			// Maps the box, widened by 64, onto the 270x270 segment grid of 64-unit cells centred
			// at index 135. Example: x from -20 to 20 gives cells 133 through 136.
			int minX = Mathf.Max ((int)((bounds.min.x - 64f) / 64f + 135f), 0);
			int minZ = Mathf.Max ((int)((bounds.min.z - 64f) / 64f + 135f), 0);
			int maxX = Mathf.Min ((int)((bounds.max.x + 64f) / 64f + 135f), 269);
			int maxZ = Mathf.Min ((int)((bounds.max.z + 64f) / 64f + 135f), 269);
			for (int j = minZ; j <= maxZ; j++) {
				for (int k = minX; k <= maxX; k++) {
					ushort gridSegment = netManager.m_segmentGrid [j * 270 + k];
					int segmentCount = 0;
					while (gridSegment != 0) {
						NetInfo segmentInfo = netManager.m_segments.m_buffer [(int)gridSegment].Info;
						// Candidates are above-ground roads, beautification nets or concourses
						// that carry pedestrian lanes.
						if (segmentInfo.m_class.m_service == ItemClass.Service.Road || segmentInfo.m_class.m_service == ItemClass.Service.Beautification || segmentInfo.m_class.m_subService == ItemClass.SubService.PublicTransportConcourse) {
							if (!segmentInfo.m_netAI.IsUnderground () && segmentInfo.m_hasPedestrianLanes) {
								ushort startNode = netManager.m_segments.m_buffer [(int)gridSegment].m_startNode;
								ushort endNode = netManager.m_segments.m_buffer [(int)gridSegment].m_endNode;
								Vector3 startPosition = netManager.m_nodes.m_buffer [(int)startNode].m_position;
								Vector3 endPosition = netManager.m_nodes.m_buffer [(int)endNode].m_position;
								// Positive outside distance from the widened box on the worse
								// axis. A negative value means that node lies inside it, and a
								// segment needs at least one such node.
								float startDistance = Mathf.Max (Mathf.Max (bounds.min.x - 64f - startPosition.x, bounds.min.z - 64f - startPosition.z), Mathf.Max (startPosition.x - bounds.max.x - 64f, startPosition.z - bounds.max.z - 64f));
								float endDistance = Mathf.Max (Mathf.Max (bounds.min.x - 64f - endPosition.x, bounds.min.z - 64f - endPosition.z), Mathf.Max (endPosition.x - bounds.max.x - 64f, endPosition.z - bounds.max.z - 64f));
								if (startDistance < 0f || endDistance < 0f) {
									if (netManager.m_segments.m_buffer [(int)gridSegment].m_bounds.Intersects (bounds))
									{
										Vector3 positionA;
										Vector3 positionB;
										int laneIndexA;
										int laneIndexB;
										float laneOffsetA;
										float laneOffsetB;
										// The segment is accepted when its nearest pedestrian lane
										// point is within 20 units (400 squared) of the probe. The
										// first match found wins.
										if (netManager.m_segments.m_buffer [(int)gridSegment].GetClosestLanePosition (position, NetInfo.LaneType.Pedestrian, VehicleInfo.VehicleType.None, VehicleInfo.VehicleCategory.None, VehicleInfo.VehicleType.None, false, out positionA, out laneIndexA, out laneOffsetA, out positionB, out laneIndexB, out laneOffsetB)) {
											float sqrDistance = Vector3.SqrMagnitude (position - positionA);
											if (sqrDistance < 400f) {
												segmentID = gridSegment;
												return true;
											}
										}
									}
								}
							}
						}
						gridSegment = netManager.m_segments.m_buffer [(int)gridSegment].m_nextGridSegment;
						// Stops a looping grid chain after 36864 steps and logs it.
						if (++segmentCount >= 36864) {
							CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
							break;
						}
					}
				}
			}
			data.m_flags |= Building.Flags.RoadAccessFailed;
			segmentID = 0;
			return false;
		}

		/// <summary>
		/// Only roadside placement needs road access. Every other placement mode returns false,
		/// which makes CheckRoadAccess treat the building as connected.
		/// </summary>
		public override bool RequireRoadAccess()
		{
			var placementMode = this.m_info.m_placementMode;
			if (placementMode == BuildingInfo.PlacementMode.Roadside) {
				return true;
			}
			return false;
		}
}
