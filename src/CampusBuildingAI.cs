/*
 * Runs a school building that belongs to a campus park area. Many methods first resolve which park
 * it counts toward: the park at its position counts only if it is a campus of the same type as
 * m_campusType, and otherwise the index becomes 0. Lifecycle overrides keep the district's
 * park-building registry and the NotInCampusArea notification in step with that index. Activation
 * changes move m_campusAttractiveness into or out of the park. When the building has a campus gate
 * but no qualifying road access of its own, consumption, crime and the dead are handed to a gate
 * building instead of the normal city services, while party and graduation state held on the park
 * drives extra walkers, sounds and rendering.
 */
using System;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;

public class CampusBuildingAI : SchoolAI
{
	/// <summary>
	/// The campus park type this building must stand in. GenericCampus buildings never resolve to a
	/// park in GetArea, and they are exempt from the NotInCampusArea notification and from the
	/// campus placement checks.
	/// </summary>
	public DistrictPark.ParkType m_campusType;

	/// <summary>
	/// Amount passed to the park's ActivateCampusBuilding or DeactivateCampusBuilding whenever the
	/// building is activated, deactivated, collapsed or moved between areas.
	/// </summary>
	public uint m_campusAttractiveness;

	/// <summary>
	/// Bit flags from BonusEffects. Health, LandValue and Tourism add resources in ProduceGoods,
	/// and Health also sets the reported health care radius. Graduation switches rendering and
	/// sound, and only a value of exactly Academics shows the academic work chance in the stats
	/// text.
	/// </summary>
	[BitMask]
	public BonusEffects m_bonusEffect;

	/// <summary>
	/// Base amounts for the land value, health and tourism extras. ProduceGoods scales each by the
	/// production rate and rounds up, for example 50 at rate 75 gives (3750 + 99) / 100 = 38.
	/// </summary>
	public int m_landValueBonus;

	public int m_healthBonus;

	public int m_academicBoostBonus;

	public int m_tourismBonus;

	/// <summary>
	/// Radius used both for the health care coverage reported by GetImmaterialResourceRadius and
	/// for each resource that ProduceGoods adds.
	/// </summary>
	public float m_bonusEffectRadius = 400f;

	public override bool GetUseServicePoint(ushort buildingAI, ref Building data)
	{
		return false;
	}

	/// <summary>
	/// Graduation-effect prefabs whose instance uses a CampusBuildingAI pass their own parameters.
	/// Active is 1 or 0 from the Active flag, and the variant id is 1 while the resolved campus has
	/// a graduation in progress, otherwise 0. The same color goes in as both current and target
	/// color. Other prefabs use the base parameters.
	/// </summary>
	public override void SetRenderParameters(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, Vector3 position, Quaternion rotation, Vector4 buildingState, Vector4 objectIndex, Color color)
	{
		if ((m_bonusEffect & BonusEffects.Graduation) != BonusEffects.None)
		{
			var bm = Singleton<BuildingManager>.instance;
			var info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)buildingID].Info;

			var campusBuildingAI = info.m_buildingAI as CampusBuildingAI;
			if (campusBuildingAI != null)
			{
				float active = (data.m_flags & Building.Flags.Active) != Building.Flags.None ? 1f : 0f;
				byte park = GetArea(buildingID, ref data);
				bool hasGraduation = Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].GraduationInProgress();
				int id = hasGraduation ? 1 : 0;
				bool showGraduation = hasGraduation ? true : false;
				Color targetColor = color;
				m_info.SetRenderParameters(buildingID, position, rotation, buildingState, objectIndex, active, id, showGraduation, color,  targetColor);
			}
		}
		else
		{
			base.SetRenderParameters(cameraInfo, buildingID, ref data, position, rotation, buildingState, objectIndex, color);
		}
	}

	/// <summary>
	/// Reports a single immaterial resource, health care. Its radius is m_bonusEffectRadius when
	/// the Health effect is set and 0 otherwise, which matches the health care that ProduceGoods
	/// adds.
	/// </summary>
	public override ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
	{
		ImmaterialResourceManager.ResourceData[] resourceData = new ImmaterialResourceManager.ResourceData[1];

		resourceData[0].m_resource = ImmaterialResourceManager.Resource.HealthCare;
		resourceData[0].m_radius = (m_bonusEffect & BonusEffects.Health) != BonusEffects.None ? m_bonusEffectRadius : 0f;

		return resourceData;
	}

	/// <summary>
	/// In the Education view, the PipeWater and WindPower sub-modes paint the building with the
	/// mode's active or inactive color according to its Active flag. WindPower is also the sub-mode
	/// chosen during placement. Other views and sub-modes use the base colors.
	/// </summary>
	public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		if (infoMode == InfoManager.InfoMode.Education)
		{
			if (subInfoMode == InfoManager.SubInfoMode.PipeWater || subInfoMode == InfoManager.SubInfoMode.WindPower)
			{
				if ((data.m_flags & Building.Flags.Active) != Building.Flags.None)
				{
					return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_activeColor;
				}
				else
				{
					return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_inactiveColor;
				}
			}
		}

		return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
	}

	/// <summary>
	/// True only when the building lies in its own campus, is that park's party venue, and the park
	/// reports a party in progress. SimulationStep uses this so the venue sends no party goers, and
	/// PlayAudio uses it for the party sound.
	/// </summary>
	public bool IsHostingParty(ushort buildingID, ref Building data)
	{
		var dm = Singleton<DistrictManager>.instance;

		byte park = GetArea(buildingID, ref data);

		return park != 0 && dm.m_parks.m_buffer[(int)park].m_partyVenue == buildingID && dm.m_parks.m_buffer[(int)park].PartyInProgress();
	}

	/// <summary>
	/// Unlike IsHostingParty, there is no venue check here. Any Graduation-effect building in its
	/// matching campus counts as hosting while the park's graduation runs, so several buildings can
	/// play the graduation sound at once.
	/// </summary>
	public bool IsHostingGraduation(ushort buildingID, ref Building data)
	{
		var dm = Singleton<DistrictManager>.instance;

		byte park = GetArea(buildingID, ref data);

		return park != 0 && (m_bonusEffect & BonusEffects.Graduation) != BonusEffects.None && dm.m_parks.m_buffer[(int)park].GraduationInProgress();
	}

	/// <summary>
	/// Decrements the district's count for this campus type, indexed by the type's byte value,
	/// before the base teardown runs.
	/// </summary>
	public override void DestroyPrefab()
	{
		Singleton<DistrictManager>.instance.m_parkBuildingTypeCount[(int)(byte)this.m_campusType]--;
		base.DestroyPrefab();
	}

	/// <summary>
	/// Resolves the campus this building counts toward: the park at its position, kept only if it
	/// is a campus whose type equals m_campusType and m_campusType is not GenericCampus, otherwise
	/// 0. For example, a building of one campus type standing in a campus of another type yields 0.
	/// Several methods below repeat this same test inline on the park at the position.
	/// </summary>
	public byte GetArea(ushort buildingID, ref Building data)
	{
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType))
			{
				park = 0;
			}
		}
		return park;
	}

	/// <summary>
	/// Registers with the district even when the resolved park is 0, so AddParkBuilding also sees
	/// buildings outside any campus. Each placement disables m_campusAreaCreated.
	/// </summary>
	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		base.CreateBuilding(buildingID, ref data);
		var dm = Singleton<DistrictManager>.instance;

		byte park = GetArea(buildingID, ref data);
		dm.AddParkBuilding(park, this.m_info, m_campusType);

		dm.m_campusAreaCreated.Disable();

		// Non-generic buildings outside a matching campus get NotInCampusArea at creation. Generic
		// ones never do, because GetArea always yields 0 for them.
		if (park == 0 && this.m_campusType != DistrictPark.ParkType.GenericCampus)
		{
			data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.NotInCampusArea);
		}
	}

	/// <summary>
	/// On load the building re-registers with the park found by the GetArea test. For non-generic
	/// types, the NotInCampusArea notification is then set or cleared to match the current area;
	/// CreateBuilding can only add it.
	/// </summary>
	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		base.BuildingLoaded(buildingID, ref data, version);
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType)
			{
				park = 0;
			}
		}
		dm.AddParkBuilding(park, this.m_info, this.m_campusType);

		if (this.m_campusType != DistrictPark.ParkType.GenericCampus)
		{
			if (park == 0)
			{
				data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.NotInCampusArea);
			}
			else
			{
				data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.NotInCampusArea);
			}
		}
	}

	/// <summary>
	/// Outside test calls, a collapse withdraws m_campusAttractiveness from the resolved park
	/// before the base collapse runs. Test-only calls leave the park untouched.
	/// </summary>
	public override bool CollapseBuilding(ushort buildingID, ref Building data, InstanceManager.Group group, bool testOnly, bool demolish, int burnAmount)
	{
		if (!testOnly)
		{
			var dm = Singleton<DistrictManager>.instance;

			byte park = GetArea(buildingID, ref data);
			dm.m_parks.m_buffer[(int)park].DeactivateCampusBuilding(m_campusAttractiveness);
		}

		return base.CollapseBuilding(buildingID, ref data, group, testOnly, demolish, burnAmount);
	}

	/// <summary>
	/// Activation adds m_campusAttractiveness to the resolved park after the base activation.
	/// </summary>
	protected override void ManualActivation(ushort buildingID, ref Building buildingData)
	{
		base.ManualActivation(buildingID, ref buildingData);
		var dm = Singleton<DistrictManager>.instance;

		byte park = GetArea(buildingID, ref buildingData);
		dm.m_parks.m_buffer[(int)park].ActivateCampusBuilding(m_campusAttractiveness);
	}

	protected override void ManualDeactivation(ushort buildingID, ref Building data)
	{
		base.ManualDeactivation(buildingID, ref data);
		// A collapsed building is skipped because CollapseBuilding has already withdrawn its
		// attractiveness, so it is not withdrawn a second time.
		if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None)
		{
			var dm = Singleton<DistrictManager>.instance;

			byte park = GetArea(buildingID, ref data);
			dm.m_parks.m_buffer[(int)park].DeactivateCampusBuilding(m_campusAttractiveness);
		}
	}

	/// <summary>
	/// Runs when the park under the building changes. Both indices are first reduced to 0 unless
	/// they are a campus of this building's type. The registration then moves from old to new, and
	/// the notification follows the new index through helpers that also refresh the display. Last,
	/// the attractiveness moves from the old park to the new one.
	/// </summary>
	public override void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
	{
		var dm = Singleton<DistrictManager>.instance;

		if (oldPark != 0)
		{
			if (!dm.m_parks.m_buffer[(int)oldPark].IsCampus)
			{
				oldPark = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != dm.m_parks.m_buffer[(int)oldPark].m_parkType))
			{
				oldPark = 0;
			}
		}
		if (newPark != 0)
		{
			if (!dm.m_parks.m_buffer[(int)newPark].IsCampus)
			{
				newPark = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != dm.m_parks.m_buffer[(int)newPark].m_parkType))
			{
				newPark = 0;
			}
		}
		dm.RemoveParkBuilding(oldPark, this.m_info, m_campusType);
		dm.AddParkBuilding(newPark, this.m_info, m_campusType);

		if (this.m_campusType != DistrictPark.ParkType.GenericCampus)
		{
			if (newPark == 0)
			{
				AddAreaNotification(buildingID, ref data);
			}
			else
			{
				RemoveAreaNotification(buildingID, ref data);
			}
		}

		dm.m_parks.m_buffer[(int)oldPark].DeactivateCampusBuilding(m_campusAttractiveness);
		dm.m_parks.m_buffer[(int)newPark].ActivateCampusBuilding(m_campusAttractiveness);
	}

	/// <summary>
	/// Unregisters from the park at the current position using the GetArea test, releases the
	/// walkers this building spawned for parties, and only then runs the base release.
	/// </summary>
	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte park = instance.GetPark(data.m_position);
		if (park != 0)
		{
			if (!instance.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != instance.m_parks.m_buffer[(int)park].m_parkType))
			{
				park = 0;
			}
		}
		instance.RemoveParkBuilding(park, this.m_info, this.m_campusType);

		ReleasePartyGoers(buildingID, ref data);

		base.ReleaseBuilding(buildingID, ref data);
	}

	/// <summary>
	/// Relocation is split in two. This half unregisters from the park at the old position after
	/// the base call, and EndRelocating registers with the park at the new position, so the
	/// registration follows the building.
	/// </summary>
	public override void BeginRelocating(ushort buildingID, ref Building data)
	{
		base.BeginRelocating(buildingID, ref data);
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType))
			{
				park = 0;
			}
		}
		dm.RemoveParkBuilding(park, this.m_info, this.m_campusType);
	}

	/// <summary>
	/// Besides registering at the new spot, the move refreshes NotInCampusArea for non-generic
	/// types through the helpers below.
	/// </summary>
	public override void EndRelocating(ushort buildingID, ref Building data)
	{
		base.EndRelocating(buildingID, ref data);
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || (this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType))
			{
				park = 0;
			}
		}
		dm.AddParkBuilding(park, this.m_info, this.m_campusType);

		if (this.m_campusType != DistrictPark.ParkType.GenericCampus)
		{
			if (park == 0)
			{
				AddAreaNotification(buildingID, ref data);
			}
			else
			{
				RemoveAreaNotification(buildingID, ref data);
			}
		}
	}

	/// <summary>
	/// Adds NotInCampusArea and pushes the change to BuildingManager.UpdateNotifications only when
	/// the problem set actually changed, so repeated calls make no further update.
	/// </summary>
	private void AddAreaNotification(ushort buildingID, ref Building data)
	{
		var problems = data.m_problems;
		var newProblems = Notification.AddProblems(data.m_problems, Notification.Problem1.NotInCampusArea);

		if (problems != newProblems)
		{
			data.m_problems = newProblems;
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, newProblems);
			return;
		}
	}

	/// <summary>
	/// Mirror of AddAreaNotification: the flag is cleared, and the notification update runs only
	/// when that changed the problem set.
	/// </summary>
	private void RemoveAreaNotification(ushort buildingID, ref Building data)
	{
		var problems = data.m_problems;
		var newProblems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.NotInCampusArea);

		if (problems != newProblems)
		{
			data.m_problems = newProblems;
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, newProblems);
			return;
		}
	}

	/// <summary>
	/// Placement check that keeps the base errors and ORs in campus errors for non-generic types.
	/// No campus at the spot gives CampusAreaRequired, and a campus without a main gate gives
	/// AdministrationBuildingRequired. A type mismatch is reported as WrongCampusAreaType only when
	/// a gate exists. Generic campus buildings get just the base result.
	/// </summary>
	public override ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref ColossalFramework.Math.Segment3 connectionSegment, out int productionRate, out int constructionCost)
	{
		var ret = ToolBase.ToolErrors.None;

		ret |= base.CheckBuildPosition(relocateID, ref position, ref angle, waterHeight, elevation, ref connectionSegment, out productionRate, out constructionCost);

		if (this.m_campusType != DistrictPark.ParkType.GenericCampus)
		{
			var dm = Singleton<DistrictManager>.instance;
			byte park = dm.GetPark(position);
			if (park != 0 && !dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			if (park == 0)
			{
				ret |= ToolBase.ToolErrors.CampusAreaRequired;
			}
			else
			{
				ushort mainGate = dm.m_parks.m_buffer[(int)park].m_mainGate;
				if (mainGate == 0)
				{
					ret |= ToolBase.ToolErrors.AdministrationBuildingRequired;
				}
				else if (dm.m_parks.m_buffer[(int)park].m_parkType != this.m_campusType)
				{
					ret |= ToolBase.ToolErrors.WrongCampusAreaType;
				}
			}
		}

		return ret;
	}

	public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		mode = InfoManager.InfoMode.Education;
		subMode = InfoManager.SubInfoMode.WindPower;
	}

	/// <summary>
	/// The road access arrow is drawn only when the prefab has no pedestrian paths or the spot lies
	/// outside every park. The path overlay is always drawn.
	/// </summary>
	public override void RenderBuildOverlay(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle, ColossalFramework.Math.Segment3 connectionSegment)
	{
		if (RequireRoadAccess())
		{
			if (!m_info.m_hasPedestrianPaths || Singleton<DistrictManager>.instance.GetPark(position) == 0)
			{
				RenderRoadAccessArrow(cameraInfo, color, position, angle);
			}
		}

		RenderPathOverlay(cameraInfo, color, position, angle);
	}

	/// <summary>
	/// For a placed building, the base net overlay is drawn only outside parks, and prefabs with
	/// pedestrian paths stop there. Others draw the access arrow when the net being placed is an
	/// above-ground road or beautification net with pedestrian lanes, the same kind of net the grid
	/// search in FindRoadAccess accepts.
	/// </summary>
	public override void RenderNetOverlay(ushort buildingID, ref Building data, RenderManager.CameraInfo cameraInfo, NetInfo netInfo, Color color)
	{
		if (Singleton<DistrictManager>.instance.GetPark(data.m_position) == 0)
		{
			base.RenderNetOverlay(buildingID, ref data, cameraInfo, netInfo, color);
		}

		if (m_info.m_hasPedestrianPaths)
		{
			return;
		}

		if (netInfo.m_class.m_service == ItemClass.Service.Road || netInfo.m_class.m_service == ItemClass.Service.Beautification)
		{
			if (!netInfo.m_netAI.IsUnderground() && netInfo.m_hasPedestrianLanes)
			{
				RenderRoadAccessArrow(cameraInfo, color, data.m_position, data.m_angle);
			}
		}
	}

	/// <summary>
	/// Defers entirely to the base when there is no matching campus, no main gate, or when base
	/// road access finds a segment whose net allows garbage trucks. Otherwise it runs its own
	/// electricity, heating, water, sewage and flood logic, and hands garbage and mail to the main
	/// gate. The returned rate starts at 100 and each shortage halves it or drops it to 0.
	/// </summary>
	protected override int HandleCommonConsumption(ushort buildingID, ref Building data, ref Building.Frame frameData, ref int electricityConsumption, ref int heatingConsumption, ref int waterConsumption, ref int sewageAccumulation, ref int garbageAccumulation, ref int mailAccumulation, int maxMail, DistrictPolicies.Services policies)
	{
		int result = 100;
		var dm = Singleton<DistrictManager>.instance;
		var bm = Singleton<BuildingManager>.instance;
		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType)
			{
				park = 0;
			}
		}
		ushort mainGate = 0;
		if (park != 0)
		{
			mainGate = dm.m_parks.m_buffer[(int)park].m_mainGate;
		}
		ushort lane;
		// The out value named lane is a segment index from the inherited FindRoadAccess.
		// Short-circuit evaluation means it is read only when access was found.
		if (mainGate == 0 || base.FindRoadAccess(buildingID, ref data, data.CalculateSidewalkPosition(), out lane, false, true) && ((Singleton<NetManager>.instance.m_segments.m_buffer[(int)lane].Info.m_vehicleCategories & VehicleInfo.VehicleCategory.GarbageTruck) != VehicleInfo.VehicleCategory.None))
		{
			return base.HandleCommonConsumption(buildingID, ref data, ref frameData, ref electricityConsumption, ref heatingConsumption, ref waterConsumption, ref sewageAccumulation, ref garbageAccumulation, ref mailAccumulation, maxMail, policies);
		}
		// commonBuildingActive is true when the gate lacks the Active flag, and in that case no
		// garbage or mail is handed over. RateReduced on the gate caps each handover at half of
		// this step's accumulation.
		bool commonBuildingActive = (bm.m_buildings.m_buffer[(int)mainGate].m_flags & Building.Flags.Active) == Building.Flags.None;
		bool gateRateReduced = (bm.m_buildings.m_buffer[(int)mainGate].m_flags & Building.Flags.RateReduced) != Building.Flags.None;
		// Starts from the current problems with the five utility and flood problems cleared, so
		// each shortage below must re-add its own problem every step or the problem disappears.
		Notification.Problem1 problem = (Notification.Problem1)Notification.RemoveProblems(data.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Sewage | Notification.Problem1.Flood | Notification.Problem1.Heating);
		// Remembered so that building colors are refreshed only when the electricity problem state
		// flips.
		bool hadElectricityProblem = data.m_electricityProblemTimer != 0;
		bool electricityProblem = false;
		bool warnHeating = false;
		int sentElectricity = 0;
		int sentHeating = 0;
		int sentWater = 0;
		int sentSewage = 0;

		if (electricityConsumption != 0)
		{
			// Heating demand scales with how far the sampled temperature is below 20: eight
			// percent per degree, clamped to 0..400. At 5 degrees the rate is 120, so a base
			// heating of 10 becomes (1200 + random 0..99) / 100 = 12.
			int heatingRate = Mathf.RoundToInt((20f - Singleton<WeatherManager>.instance.SampleTemperature(data.m_position, false)) * 8f);
			heatingRate = Mathf.Clamp(heatingRate, 0, 400);
			int baseHeating = heatingConsumption;
			heatingConsumption = (baseHeating * heatingRate + Singleton<SimulationManager>.instance.m_randomizer.Int32(100u)) / 100;
			if ((policies & DistrictPolicies.Services.PowerSaving) != DistrictPolicies.Services.None)
			{
				// PowerSaving cuts electricity to 90 percent but never below 1, so 5 becomes 4. It
				// also charges a policy cost of 32 each step.
				electricityConsumption = Mathf.Max(1, electricityConsumption * 90 / 100);
				Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
			}
			bool warningHeating = false;
			// Tops the heating buffer up toward two steps of demand. OnlyElectricity skips the
			// heating network, so any shortfall falls to the branches below.
			int heatingNeeded = heatingConsumption * 2 - data.m_heatingBuffer;
			if (heatingNeeded > 0 && (policies & DistrictPolicies.Services.OnlyElectricity) == DistrictPolicies.Services.None)
			{
				int heatingFetched = Singleton<WaterManager>.instance.TryFetchHeating(data.m_position, heatingConsumption, heatingNeeded, out warningHeating);
				data.m_heatingBuffer += (ushort)heatingFetched;
			}
			if (data.m_heatingBuffer < heatingConsumption)
			{
				// With NoElectricity there is no fallback, so the heating timer advances. From 3
				// steps the result halves with a Heating problem, and from 65 it drops to 0 with a
				// major one.
				if ((policies & DistrictPolicies.Services.NoElectricity) != DistrictPolicies.Services.None)
				{
					warnHeating = true;
					data.m_heatingProblemTimer = (byte)Mathf.Min(255, (int)(data.m_heatingProblemTimer + 1));
					if (data.m_heatingProblemTimer >= 65)
					{
						result = 0;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Heating | Notification.Problem1.MajorProblem);
					}
					else if (data.m_heatingProblemTimer >= 3)
					{
						result /= 2;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Heating);
					}
				}
				else
				{
					// Otherwise the unmet heat is bought as extra electricity: the rate is raised
					// by 50, scaled by the unmet share and rounded up. With rate 120, consumption
					// 12 and an empty buffer, (170 * 12 + 11) / 12 = 170, so a base of 10 adds 17
					// electricity.
					heatingRate = ((heatingRate + 50) * (heatingConsumption - data.m_heatingBuffer) + heatingConsumption - 1) / heatingConsumption;
					electricityConsumption += (baseHeating * heatingRate + Singleton<SimulationManager>.instance.m_randomizer.Int32(100u)) / 100;
					// A warning from the heating network still counts toward the Heating problem
					// here, but it never lowers the result.
					if (warningHeating)
					{
						warnHeating = true;
						data.m_heatingProblemTimer = (byte)Mathf.Min(255, (int)(data.m_heatingProblemTimer + 1));
						if (data.m_heatingProblemTimer >= 3)
						{
							problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Heating);
						}
					}
				}
				// Whatever heat was buffered counts as sent and the buffer empties, so the next
				// step refills from zero.
				sentHeating = data.m_heatingBuffer;
				data.m_heatingBuffer = 0;
			}
			else
			{
				sentHeating = heatingConsumption;
				data.m_heatingBuffer -= (ushort)heatingConsumption;
			}
			int electricityStock;
			int electricityStockRate;
			// Buildings that can stockpile also request an extra top-up of at most the stock rate
			// while they are below their stock. An incomplete fetch raises the Electricity problem
			// at once and lifts the timer to at least 64, one step short of the major threshold.
			if (this.CanStockpileElectricity(buildingID, ref data, out electricityStock, out electricityStockRate))
			{
				int electricityNeeded = electricityStock + electricityConsumption * 2 - (int)data.m_electricityBuffer;
				if (electricityNeeded > 0)
				{
					int electricityRequest = electricityConsumption;
					if ((int)data.m_electricityBuffer < electricityStock)
					{
						electricityRequest += Mathf.Min(electricityStockRate, electricityStock - (int)data.m_electricityBuffer);
					}
					int electricityFetched = Singleton<ElectricityManager>.instance.TryFetchElectricity(data.m_position, electricityRequest, electricityNeeded);
					data.m_electricityBuffer += (ushort)electricityFetched;
					if (electricityFetched < electricityNeeded && electricityFetched < electricityRequest)
					{
						electricityProblem = true;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Electricity);
						if (data.m_electricityProblemTimer < 64)
						{
							data.m_electricityProblemTimer = 64;
						}
					}
				}
			}
			else
			{
				// Without a stockpile, the buffer is only topped up toward two steps of
				// consumption.
				int electricityNeeded = electricityConsumption * 2 - (int)data.m_electricityBuffer;
				if (electricityNeeded > 0)
				{
					int electricityFetched = Singleton<ElectricityManager>.instance.TryFetchElectricity(data.m_position, electricityConsumption, electricityNeeded);
					data.m_electricityBuffer += (ushort)electricityFetched;
				}
			}
			// When electricity runs short, the byte timer counts up to a cap of 255, halving the
			// result from 3 and zeroing it from 65. The remaining buffer counts as sent.
			if (data.m_electricityBuffer < electricityConsumption)
			{
				electricityProblem = true;
				data.m_electricityProblemTimer = (byte)Mathf.Min(255, (int)(data.m_electricityProblemTimer + 1));
				if (data.m_electricityProblemTimer >= 65)
				{
					result = 0;
					problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Electricity | Notification.Problem1.MajorProblem);
				}
				else if (data.m_electricityProblemTimer >= 3)
				{
					result /= 2;
					problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Electricity);
				}
				sentElectricity = data.m_electricityBuffer;
				data.m_electricityBuffer = 0;
				// Once electricity is unlocked, the guide is triggered with one of two messages,
				// chosen by whether capacity covers consumption in the totals of district slot 0.
				if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Electricity))
				{
					GuideController properties = Singleton<GuideManager>.instance.m_properties;
					if (properties != null)
					{
						int publicServiceIndex = ItemClass.GetPublicServiceIndex(ItemClass.Service.Electricity);
						int electricityCapacity = dm.m_districts.m_buffer[0].GetElectricityCapacity();
						int electricityConsumption2 = dm.m_districts.m_buffer[0].GetElectricityConsumption();
						if (electricityCapacity >= electricityConsumption2)
						{
							Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex].Activate(properties.m_serviceNeeded2, ItemClass.Service.Electricity);
						}
						else
						{
							Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex].Activate(properties.m_serviceNeeded, ItemClass.Service.Electricity);
						}
					}
				}
			}
			else
			{
				sentElectricity = electricityConsumption;
				data.m_electricityBuffer -= (ushort)electricityConsumption;
			}
		}
		else
		{
			// A building that uses no electricity also has no heating demand this step.
			heatingConsumption = 0;
		}
		// Timers reset only after a step without the matching problem, so consecutive shortage
		// steps keep counting.
		if (!electricityProblem)
		{
			data.m_electricityProblemTimer = 0;
		}
		if (hadElectricityProblem != electricityProblem)
		{
			Singleton<BuildingManager>.instance.UpdateBuildingColors(buildingID);
		}
		if (!warnHeating)
		{
			data.m_heatingProblemTimer = 0;
		}

		bool warningWater = false;
		int sewage = sewageAccumulation;
		if (waterConsumption != 0)
		{
			if ((policies & DistrictPolicies.Services.WaterSaving) != DistrictPolicies.Services.None)
			{
				// WaterSaving cuts water, and sewage when it is nonzero, to 85 percent but not
				// below 1, so 20 becomes 17. It charges the same policy cost of 32.
				waterConsumption = Mathf.Max(1, waterConsumption * 85 / 100);
				if (sewageAccumulation != 0)
				{
					sewageAccumulation = Mathf.Max(1, sewageAccumulation * 85 / 100);
				}
				Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 32, this.m_info.m_class);
			}
			int waterStock;
			int waterStockRate;
			if (this.CanStockpileWater(buildingID, ref data, out waterStock, out waterStockRate))
			{
				// Applies the same stockpile rule as electricity: an extra top-up below the stock,
				// and an immediate Water problem with the timer lifted to 64 on an incomplete
				// fetch.
				int waterNeeded = waterStock + waterConsumption * 2 - (int)data.m_waterBuffer;
				if (waterNeeded > 0)
				{
					int waterRequest = waterConsumption;
					if ((int)data.m_waterBuffer < waterStock)
					{
						waterRequest += Mathf.Min(waterStockRate, waterStock - (int)data.m_waterBuffer);
					}
					int waterFetched = Singleton<WaterManager>.instance.TryFetchWater(data.m_position, waterRequest, waterNeeded, ref data.m_waterPollution);
					data.m_waterBuffer += (ushort)waterFetched;
					if (waterFetched < waterNeeded && waterFetched < waterRequest)
					{
						warningWater = true;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Water);
						if (data.m_waterProblemTimer < 64)
						{
							data.m_waterProblemTimer = 64;
						}
					}
				}
			}
			else
			{
				int waterNeeded = waterConsumption * 2 - (int)data.m_waterBuffer;
				if (waterNeeded > 0)
				{
					int waterFetched = Singleton<WaterManager>.instance.TryFetchWater(data.m_position, waterConsumption, waterNeeded, ref data.m_waterPollution);
					data.m_waterBuffer += (ushort)waterFetched;
				}
			}
			if ((int)data.m_waterBuffer < waterConsumption)
			{
				warningWater = true;
				data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));
				if (data.m_waterProblemTimer >= 65)
				{
					result = 0;
					problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Water | Notification.Problem1.MajorProblem);
				}
				else if (data.m_waterProblemTimer >= 3)
				{
					result /= 2;
					problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Water);
				}
				// When water runs short, sewage is scaled by how much water was actually
				// available. With sewage 40, consumption 20 and 10 left in the buffer, 40 * 30 /
				// 40 = 30.
				sewage = sewageAccumulation * (waterConsumption + (int)data.m_waterBuffer) / (waterConsumption << 1);
				sentWater = data.m_waterBuffer;
				data.m_waterBuffer = 0;
				if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Water))
				{
					GuideController properties2 = Singleton<GuideManager>.instance.m_properties;
					if (properties2 != null)
					{
						int publicServiceIndex2 = ItemClass.GetPublicServiceIndex(ItemClass.Service.Water);
						int waterCapacity = dm.m_districts.m_buffer[0].GetWaterCapacity();
						int waterConsumption2 = dm.m_districts.m_buffer[0].GetWaterConsumption();
						if (waterCapacity >= waterConsumption2)
						{
							Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex2].Activate(properties2.m_serviceNeeded2, ItemClass.Service.Water);
						}
						else
						{
							Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex2].Activate(properties2.m_serviceNeeded, ItemClass.Service.Water);
						}
					}
				}
			}
			else
			{
				sewage = sewageAccumulation;
				sentWater = waterConsumption;
				data.m_waterBuffer -= (ushort)waterConsumption;
			}
		}
		int sewageStock;
		int sewageStockRate;
		// Sewage uses the water stockpile figures as its own stock, so the buffer may hold the
		// stock plus two steps of sewage. An overflow raises a Sewage problem only when no water
		// warning came from this step and none is recorded on the building.
		if (this.CanStockpileWater(buildingID, ref data, out sewageStock, out sewageStockRate))
		{
			int sewageSpace = Mathf.Max(0, sewageStock + sewage * 2 - (int)data.m_sewageBuffer);
			if (sewageSpace < sewage)
			{
				if (!warningWater && (data.m_problems & Notification.Problem1.Water).IsNone)
				{
					warningWater = true;
					data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));
					if (data.m_waterProblemTimer >= 65)
					{
						result = 0;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
					}
					else if (data.m_waterProblemTimer >= 3)
					{
						result /= 2;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Sewage);
					}
				}
				// On overflow, only the free space counts as sent and the buffer is pinned at its
				// maximum.
				sentSewage = sewageSpace;
				data.m_sewageBuffer = (ushort)(sewageStock + sewage * 2);
			}
			else
			{
				sentSewage = sewage;
				data.m_sewageBuffer += (ushort)sewage;
			}
			// Each step tries to dump this step's sewage plus the larger of that amount and the
			// stock rate, limited to what is buffered. A partial dump raises Sewage and lifts the
			// water timer to at least 64 under the same condition.
			int sewageDump = sewage + Mathf.Max(sewage, sewageStockRate);
			sewageSpace = Mathf.Min(sewageDump, (int)data.m_sewageBuffer);
			if (sewageSpace > 0)
			{
				int sewageDumped = Singleton<WaterManager>.instance.TryDumpSewage(data.m_position, sewageDump, sewageSpace);
				data.m_sewageBuffer -= (ushort)sewageDumped;
				if (sewageDumped < sewageDump && sewageDumped < sewageSpace && !warningWater && (data.m_problems & Notification.Problem1.Water).IsNone)
				{
					warningWater = true;
					problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Sewage);
					if (data.m_waterProblemTimer < 64)
					{
						data.m_waterProblemTimer = 64;
					}
				}
			}
		}
		else if (sewage != 0)
		{
			// Without a stockpile, the sewage buffer holds at most two steps of sewage, and each
			// step dumps up to two steps' worth.
			int sewageSpace = Mathf.Max(0, sewage * 2 - (int)data.m_sewageBuffer);
			if (sewageSpace < sewage)
			{
				if (!warningWater && (data.m_problems & Notification.Problem1.Water).IsNone)
				{
					warningWater = true;
					data.m_waterProblemTimer = (byte)Mathf.Min(255, (int)(data.m_waterProblemTimer + 1));
					if (data.m_waterProblemTimer >= 65)
					{
						result = 0;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Sewage | Notification.Problem1.MajorProblem);
					}
					else if (data.m_waterProblemTimer >= 3)
					{
						result /= 2;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Sewage);
					}
				}
				sentSewage = sewageSpace;
				data.m_sewageBuffer = (ushort)(sewage * 2);
			}
			else
			{
				sentSewage = sewage;
				data.m_sewageBuffer += (ushort)sewage;
			}
			sewageSpace = Mathf.Min(sewage * 2, (int)data.m_sewageBuffer);
			if (sewageSpace > 0)
			{
				int sewageDumped = Singleton<WaterManager>.instance.TryDumpSewage(data.m_position, sewage * 2, sewageSpace);
				data.m_sewageBuffer -= (ushort)sewageDumped;
			}
		}
		if (!warningWater)
		{
			data.m_waterProblemTimer = 0;
		}
		if (garbageAccumulation != 0)
		{
			// Garbage accumulates up to the ushort limit of 65535. Reaching that limit halves the
			// result and pins the buffer there.
			int garbageSpace = (int)(65535 - data.m_garbageBuffer);
			if (garbageSpace <= garbageAccumulation)
			{
				result /= 2;
				data.m_garbageBuffer = 65535;
			}
			else
			{
				data.m_garbageBuffer += (ushort)garbageAccumulation;
			}
		}
		if (garbageAccumulation != 0)
		{
			// Moves as much garbage as the main gate can still hold: with 1000 buffered here and
			// the gate at 65000, 535 moves.
			ushort garbageTransfer = (ushort)Mathf.Min((int)data.m_garbageBuffer, 65535 - (int)bm.m_buildings.m_buffer[(int)mainGate].m_garbageBuffer);
			if (commonBuildingActive)
			{
				garbageTransfer = 0;
			}
			else if (gateRateReduced)
			{
				garbageTransfer = (ushort)Mathf.Min((int)garbageTransfer, garbageAccumulation >> 1);
			}
			bm.m_buildings.m_buffer[(int)mainGate].m_garbageBuffer += garbageTransfer;
			data.m_garbageBuffer -= garbageTransfer;
		}
		if (mailAccumulation != 0)
		{
			if ((policies & DistrictPolicies.Services.FreeWifi) != DistrictPolicies.Services.None)
			{
				// FreeWifi shrinks mail to about 17/80 with random rounding, so 40 becomes (680 +
				// random 0..79) / 80, which is 8 or 9. The policy cost is 13 when bit 0 of the
				// building ID and bit 8 of the frame index are both set, otherwise 12.
				mailAccumulation = (mailAccumulation * 17 + Singleton<SimulationManager>.instance.m_randomizer.Int32(80u)) / 80;
				if(((buildingID & Singleton<SimulationManager>.instance.m_currentFrameIndex >> 8) & 1U) != 0U)
				{
					Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 13, this.m_info.m_class);
				}
				else
				{
					Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 12, this.m_info.m_class);
				}
			}
			else
			{
				// Without FreeWifi, mail is quartered with random rounding, because addition binds
				// tighter than the shift: 10 becomes (10 + random 0..3) >> 2, which is 2 or 3.
				mailAccumulation = mailAccumulation + Singleton<SimulationManager>.instance.m_randomizer.Int32(4u) >> 2;
			}
		}
		if (mailAccumulation != 0)
		{
			// The mail buffer is capped at maxMail, and never above 65535.
			int mailSpace = Mathf.Min(maxMail, 65535) - (int)data.m_mailBuffer;
			if (mailSpace <= mailAccumulation)
			{
				data.m_mailBuffer = (ushort)Mathf.Min(maxMail, 65535);
			}
			else
			{
				data.m_mailBuffer += (ushort)mailAccumulation;
			}
		}
		if (mailAccumulation != 0)
		{
			// At most twice this step's mail moves to the gate, and only while the gate's mail
			// buffer is below 2000. With mail 5, 300 buffered and the gate at 1900, min(10, 100) =
			// 10 moves.
			ushort mailTransfer = (ushort)Mathf.Min(mailAccumulation << 1, Mathf.Max(0, Mathf.Min((int)data.m_mailBuffer, 2000 - (int)bm.m_buildings.m_buffer[(int)mainGate].m_mailBuffer)));
			if (commonBuildingActive)
			{
				mailTransfer = 0;
			}
			else if (gateRateReduced)
			{
				mailTransfer = (ushort)Mathf.Min((int)mailTransfer, mailAccumulation >> 1);
			}
			bm.m_buildings.m_buffer[(int)mainGate].m_mailBuffer += mailTransfer;
			data.m_mailBuffer -= mailTransfer;
		}
		bool noTarget;
		// Water above the building's base floods it, and water more than max(4, collision height)
		// above the base collapses it. For example, with a collision height of 10 the building
		// collapses once the water is more than 10 units above its position.
		if (this.CanSufferFromFlood(out noTarget))
		{
			float waterLevel = Singleton<TerrainManager>.instance.WaterLevel(ColossalFramework.Math.VectorUtils.XZ(data.m_position));

			if (waterLevel > data.m_position.y)
			{
				bool collapse = waterLevel > data.m_position.y + Mathf.Max(4f, this.m_info.m_collisionHeight);
				if (!noTarget || collapse)
				{
					// The flood disaster is joined or created once per flooding, guarded by the
					// Flooded flag, and not while the building burns. A new generic flood gets
					// intensity 10 at this position and starts at once.
					if ((data.m_flags & Building.Flags.Flooded) == Building.Flags.None && data.m_fireIntensity == 0)
					{
						ushort disaster = Singleton<DisasterManager>.instance.FindDisaster<FloodBaseAI>(data.m_position);
						if (disaster == 0)
						{
							DisasterInfo prefab = DisasterManager.FindDisasterInfo<GenericFloodAI>();
							if (prefab != null)
							{
								if (Singleton<DisasterManager>.instance.CreateDisaster(out disaster, prefab))
								{
									Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster].m_intensity = 10;
									Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster].m_targetPosition = data.m_position;
									prefab.m_disasterAI.StartNow(disaster, ref Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster]);
								}
							}
						}
						// The disaster's instance group is copied onto the building and the
						// disaster is activated. Significant disasters are also detected and
						// followed.
						if (disaster != 0)
						{
							InstanceID source = default(InstanceID);
							InstanceID target = default(InstanceID);
							source.Disaster = disaster;
							target.Building = buildingID;
							Singleton<InstanceManager>.instance.CopyGroup(source, target);
							DisasterInfo info = Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster].Info;
							info.m_disasterAI.ActivateNow(disaster, ref Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster]);
							if ((Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)disaster].m_flags & DisasterData.Flags.Significant) != DisasterData.Flags.None)
							{
								Singleton<DisasterManager>.instance.DetectDisaster(disaster, false);
								Singleton<DisasterManager>.instance.FollowDisaster(disaster);
							}
						}
						data.m_flags |= Building.Flags.Flooded;
					}
				}
				if (collapse)
				{
					// A collapse wears the construct state down by 1088 / GetCollapseTime per
					// step, floored at 0. It counts the collapse on the group's owning disaster
					// and detaches the group once the state reaches 0.
					frameData.m_constructState = (byte)Mathf.Max(0, (int)frameData.m_constructState - 1088 / this.GetCollapseTime());
					data.SetFrameData(Singleton<SimulationManager>.instance.m_currentFrameIndex, frameData);
					InstanceID groupID = default(InstanceID);
					groupID.Building = buildingID;
					InstanceManager.Group group = Singleton<InstanceManager>.instance.GetGroup(groupID);
					if (group != null)
					{
						ushort ownerDisaster = group.m_ownerInstance.Disaster;
						if (ownerDisaster != 0)
						{
							Singleton<DisasterManager>.instance.m_disasters.m_buffer[(int)ownerDisaster].m_collapsedCount++;
						}
					}
					if (frameData.m_constructState == 0)
					{
						Singleton<InstanceManager>.instance.SetGroup(groupID, null);
					}
					// The collapsed building loses level progress, fire and garbage, calls
					// RemovePeople with 90, and is deactivated, with parking, renderer and colors
					// refreshed.
					data.m_levelUpProgress = 0;
					data.m_fireIntensity = 0;
					data.m_garbageBuffer = 0;
					data.m_flags |= Building.Flags.Collapsed;
					result = 0;
					this.RemovePeople(buildingID, ref data, 90);
					this.BuildingDeactivated(buildingID, ref data);
					if (this.m_info.m_hasParkingSpaces != VehicleInfo.VehicleType.None)
					{
						Singleton<BuildingManager>.instance.UpdateParkingSpaces(buildingID, ref data);
					}
					Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
					Singleton<BuildingManager>.instance.UpdateBuildingColors(buildingID);
					GuideController properties3 = Singleton<GuideManager>.instance.m_properties;
					if (properties3 != null)
					{
						Singleton<BuildingManager>.instance.m_buildingFlooded.Deactivate(buildingID, false);
						Singleton<BuildingManager>.instance.m_buildingFlooded2.Deactivate(buildingID, false);
					}
					// Only the top building of a chain passes the collapse on to its
					// sub-buildings, following m_subBuilding and logging an error if the chain
					// exceeds the loop guard.
					if (data.m_subBuilding != 0 && data.m_parentBuilding == 0)
					{
						int subCount = 0;
						ushort subBuilding = data.m_subBuilding;
						while (subBuilding != 0)
						{
							BuildingInfo info2 = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].Info;
							info2.m_buildingAI.CollapseBuilding(subBuilding, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding], group, false, false, 0);
							subBuilding = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)subBuilding].m_subBuilding;
							if (++subCount > 49152)
							{
								CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
								break;
							}
						}
					}
				}
				else if (!noTarget)
				{
					// A flooded building with road access posts one outgoing FloodWater offer, and
					// only when no FloodWater guest vehicle is counted for it.
					if ((data.m_flags & Building.Flags.RoadAccessFailed) == Building.Flags.None)
					{
						int guestCount = 0;
						int guestCargo = 0;
						int guestCapacity = 0;
						int guestOutside = 0;
						this.CalculateGuestVehicles(buildingID, ref data, TransferManager.TransferReason.FloodWater, ref guestCount, ref guestCargo, ref guestCapacity, ref guestOutside);
						if (guestCount == 0)
						{
							TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
							offer.Priority = 5;
							offer.Building = buildingID;
							offer.Position = data.m_position;
							offer.Amount = 1;
							Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.FloodWater, offer);
						}
					}
					// Water more than 1 unit above the base zeroes the result with a major Flood
					// problem; shallower water halves it.
					if (waterLevel > data.m_position.y + 1f)
					{
						result = 0;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Flood | Notification.Problem1.MajorProblem);
					}
					else
					{
						result /= 2;
						problem = (Notification.Problem1)Notification.AddProblems(problem, Notification.Problem1.Flood);
					}
					GuideController properties4 = Singleton<GuideManager>.instance.m_properties;
					if (properties4 != null)
					{
						// The m_buildingFlooded2 guide is used only when the Natural Disasters
						// expansion is present and water pumping is unlocked; otherwise
						// m_buildingFlooded is used.
						if (Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.WaterPumping))
						{
							Singleton<BuildingManager>.instance.m_buildingFlooded2.Activate(properties4.m_buildingFlooded2, buildingID);
						}
						else
						{
							Singleton<BuildingManager>.instance.m_buildingFlooded.Activate(properties4.m_buildingFlooded, buildingID);
						}
					}
				}
			}
			else if ((data.m_flags & Building.Flags.Flooded) != Building.Flags.None)
			{
				// Once the water is no higher than the base, a building still marked Flooded
				// leaves its instance group and loses the Flooded and BurnedDown flags.
				InstanceID groupID = default(InstanceID);
				groupID.Building = buildingID;
				Singleton<InstanceManager>.instance.SetGroup(groupID, null);
				data.m_flags &= ~(Building.Flags.BurnedDown | Building.Flags.Flooded);
			}
		}
		// Usage is reported to the building's district, and the accumulated problem set replaces
		// the old one in a single write at the end.
		byte district = dm.GetDistrict(data.m_position);
		dm.m_districts.m_buffer[(int)district].AddUsageData(sentElectricity, sentHeating, sentWater, sentSewage);
		data.m_problems = (Notification.ProblemStruct)problem;
		return result;
	}

	/// <summary>
	/// Moves the dead of a building in a campus of its own type to a gate, and here GenericCampus
	/// is not excluded. Without a gate, or when inherited road access finds a segment, it falls
	/// back to HandleDead. The death timer and Death problem are cleared at the end in every case,
	/// even when nobody died.
	/// </summary>
	public void HandleDead2(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, int citizenCount)
    {
		if (behaviour.m_deadCount != 0 && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.DeathCare))
		{
			var dm = Singleton<DistrictManager>.instance;
			var bm = Singleton<BuildingManager>.instance;
			var cm = Singleton<CitizenManager>.instance;

			byte park = dm.GetPark(buildingData.m_position);
			bool isCampus = park != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsCampus && this.m_campusType == Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_parkType;

			if (!isCampus)
				park = 0;

			ushort targetGate = 0;
			if (park != 0)
			{
				// A random gate is preferred, with the main gate as the fallback when the park has
				// no random gate.
				targetGate = dm.m_parks.m_buffer[(int)park].m_randomGate;

				if (targetGate == 0)
					targetGate = dm.m_parks.m_buffer[(int)park].m_mainGate;
			}

			ushort lane;
			if (targetGate == 0 || base.FindRoadAccess(buildingID, ref buildingData, buildingData.CalculateSidewalkPosition(), out lane, false, true))
			{
				HandleDead(buildingID, ref buildingData, ref behaviour, citizenCount);
				return;
			}

			uint unit = buildingData.m_citizenUnits;
			// The gate unit cursor persists across citizens, so the search for a unit with room
			// resumes where the last citizen was placed. Once the cursor runs off the end of the
			// list, no further citizens are moved.
			uint campusUnit = bm.m_buildings.m_buffer[(int)targetGate].m_citizenUnits;
			int unitCount = 0;

			while (unit != 0u)
			{
				uint nextUnit = cm.m_units.m_buffer[unit].m_nextUnit;
				for (int i = 0; i < 5; i++)
				{
					uint citizen = cm.m_units.m_buffer[unit].GetCitizen(i);
					if (citizen != 0u)
					{
						if (cm.m_citizens.m_buffer[citizen].Dead)
						{
							if (cm.m_citizens.m_buffer[citizen].GetBuildingByLocation() == buildingID)
							{
								if (targetGate != 0)
								{
									int campusCount = 0;
									while (campusUnit != 0u)
									{
										// The search stops at the first gate unit whose flags
										// contain the tested bit and which accepts the citizen.
										if (((ushort)cm.m_units.m_buffer[campusUnit].m_flags & 64) != 0 && (cm.m_citizens.m_buffer[citizen].AddToUnit(citizen, ref cm.m_units.m_buffer[campusUnit])))
											break;

										campusUnit = cm.m_units.m_buffer[campusUnit].m_nextUnit;
										if (++campusCount > 524288)
										{
											CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
											break;
										}
									}

									// A nonzero cursor means a gate unit accepted the citizen.
									// Only then is the citizen cleared from this building's unit,
									// its instance released, its location set to Visit, removed
									// from any other visit building's units, and given the gate as
									// its visit building.
									if (campusUnit != 0u)
									{
										cm.m_units.m_buffer[unit].SetCitizen(i, 0u);
										ushort instance = cm.m_citizens.m_buffer[citizen].m_instance;
										if (instance != 0)
										{
											cm.ReleaseCitizenInstance(instance);
										}

										cm.m_citizens.m_buffer[citizen].CurrentLocation = Citizen.Location.Visit;
										ushort visitBuilding = cm.m_citizens.m_buffer[citizen].m_visitBuilding;
										if (visitBuilding != 0 && visitBuilding != buildingID)
										{
											cm.m_citizens.m_buffer[citizen].RemoveFromUnits(citizen, bm.m_buildings.m_buffer[(int)visitBuilding].m_citizenUnits, CitizenUnit.Flags.Visit);
										}

										cm.m_citizens.m_buffer[citizen].m_visitBuilding = targetGate;
									}
								}
							}
						}
					}
				}
				unit = nextUnit;
				if (++unitCount > 524288)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
		}

		buildingData.m_deathProblemTimer = 0;
		buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Death);
	}

	/// <summary>
	/// A park with the TogaParty flag raises upkeep by 10 percent of the unadjusted cost, rounded
	/// up, so 250 adds (2500 + 99) / 100 = 25.
	/// </summary>
	protected override int AdjustMaintenanceCost(ushort buildingID, ref Building data, int maintenanceCost)
	{
		int cost = base.AdjustMaintenanceCost(buildingID, ref data, maintenanceCost);
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if ((dm.m_parks.m_buffer[(int)park].m_flags & DistrictPark.Flags.TogaParty) != DistrictPark.Flags.None)
		{
			cost += (maintenanceCost * 10 + 99) / 100;
		}

		return cost;
	}

	/// <summary>
	/// Bonus resources are added only inside a matching campus; elsewhere finalProductionRate is
	/// forced to 0 before base production runs. The rounding up means any positive rate yields at
	/// least 1 for a positive bonus: a bonus of 20 gives (20 + 99) / 100 = 1 at rate 1 and 20 at
	/// rate 100.
	/// </summary>
	protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
	{
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(buildingData.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || m_campusType != dm.m_parks.m_buffer[park].m_parkType)
			{
				park = 0;
			}
		}
		if (park != 0)
		{
			if ((m_bonusEffect & BonusEffects.Health) != BonusEffects.None)
			{				
				int value = (this.m_healthBonus * productionRate + 99) / 100;
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.HealthCare, value, buildingData.m_position, m_bonusEffectRadius);
			}
			if ((m_bonusEffect & BonusEffects.LandValue) != BonusEffects.None)
			{
				int value = (this.m_landValueBonus * productionRate + 99) / 100;
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.LandValue, value, buildingData.m_position, m_bonusEffectRadius);				
			}
			if ((m_bonusEffect & BonusEffects.Tourism) != BonusEffects.None)
			{
				int value = (this.m_tourismBonus * productionRate + 99) / 100;
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Attractiveness, value, buildingData.m_position, m_bonusEffectRadius);
			}
		}
		else
		{
			finalProductionRate = 0;
		}

		base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
	}

	/// <summary>
	/// While the campus has a party and this building is not the venue, each step sends at most one
	/// party goer, until the park's m_goingToParty reaches a target between the campus building
	/// count and three times that count.
	/// </summary>
	public override void SimulationStep(ushort buildingID, ref Building data)
	{
		base.SimulationStep(buildingID, ref data);

		var dm = Singleton<DistrictManager>.instance;

		byte park = GetArea(buildingID, ref data);
		bool isPartying = dm.m_parks.m_buffer[(int)park].PartyInProgress();

		if (park != 0 && isPartying && !IsHostingParty(buildingID, ref data))
		{
			int buildingCount = dm.m_parks.m_buffer[(int)park].m_campusBuildingCount;

			int minGoers = buildingCount;
			int maxGoers = buildingCount * 3;
			// Seeding with the park index gives every building in the campus the same target on
			// every step, as long as the building count is unchanged.
			ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer((int)park);
			int targetGoers = randomizer.Int32(minGoers, maxGoers);

			if (dm.m_parks.m_buffer[(int)park].m_goingToParty < targetGoers)
			{
				CreatePartyGoer(buildingID, ref data, park);
			}
		}
	}

	/// <summary>
	/// Spawns a walker from the PlayerEducation, Hippie, Adult0 group pool with a random gender,
	/// tied to no citizen record. Its source is this building and its target is the park's party
	/// venue. m_goingToParty rises only when the instance was actually created.
	/// </summary>
	private void CreatePartyGoer(ushort buildingID, ref Building data, byte park)
	{
		var cm = Singleton<CitizenManager>.instance;

		Citizen.Gender citizenGender = (Citizen.Gender)Singleton<SimulationManager>.instance.m_randomizer.Int32(2u);
		CitizenInfo groupCitizenInfo = cm.GetGroupCitizenInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.PlayerEducation, citizenGender, Citizen.SubCulture.Hippie, Citizen.AgePhase.Adult0);

		if (groupCitizenInfo != null)
		{
			ushort instanceID;
			if (cm.CreateCitizenInstance(out instanceID, ref Singleton<SimulationManager>.instance.m_randomizer, groupCitizenInfo, 0u))
			{
				groupCitizenInfo.m_citizenAI.SetSource(instanceID, ref cm.m_instances.m_buffer[(int)instanceID], buildingID);
				ushort partyBuilding = Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_partyVenue;
				groupCitizenInfo.m_citizenAI.SetTarget(instanceID, ref cm.m_instances.m_buffer[(int)instanceID], partyBuilding);

				Singleton<DistrictManager>.instance.m_parks.m_buffer[park].m_goingToParty++;
			}
		}
	}

	/// <summary>
	/// Spawns a similar walker from this building to a random campus building of the park. If the
	/// park gives none, the new instance is released at once.
	/// </summary>
	private void CreatePartyReturner(ushort buildingID, ref Building data, byte campus)
	{
		var cm = Singleton<CitizenManager>.instance;

		Citizen.Gender citizenGender = (Citizen.Gender)Singleton<SimulationManager>.instance.m_randomizer.Int32(2u);
		CitizenInfo groupCitizenInfo = cm.GetGroupCitizenInfo(ref Singleton<SimulationManager>.instance.m_randomizer, ItemClass.Service.PlayerEducation, citizenGender, Citizen.SubCulture.Hippie, Citizen.AgePhase.Adult0);

		if (groupCitizenInfo != null)
		{
			ushort citizen;
			if (cm.CreateCitizenInstance(out citizen, ref Singleton<SimulationManager>.instance.m_randomizer, groupCitizenInfo, 0u))
			{
				ushort returnBuilding = Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)campus].GetRandomCampusBuilding(campus, citizen);

				if (returnBuilding == 0)
				{
					cm.ReleaseCitizenInstance(citizen);
				}
				else
				{
					groupCitizenInfo.m_citizenAI.SetSource(citizen, ref cm.m_instances.m_buffer[(int)citizen], buildingID);
					groupCitizenInfo.m_citizenAI.SetTarget(citizen, ref cm.m_instances.m_buffer[(int)citizen], returnBuilding);
				}
			}
		}
	}
	/// <summary>
	/// Creates count returners from this building, each drawn independently, so some may be
	/// released when no return building is found.
	/// </summary>
	internal void EndParty(byte campusID, ushort buildingID, ref Building data, int count)
	{
		for (int i = 0; i < count; i++)
		{
			CreatePartyReturner(buildingID, ref data, campusID);
		}
	}

	private int CountPartyGoers(ushort buildingID, ref Building data)
	{
		int count = 0;
		var cm = Singleton<CitizenManager>.instance;

		ushort instance = data.m_sourceCitizens;
		int loopCount = 0;
		while (instance != 0)
		{
			ushort next = cm.m_instances.m_buffer[(int)instance].m_nextSourceInstance;
			CitizenInfo info = cm.m_instances.m_buffer[(int)instance].Info;
			if (!info.m_citizenAI.IsAnimal() && info.m_class.m_service == ItemClass.Service.PlayerEducation)
			{
				count++;
			}
			instance = next;
			if (++loopCount > 65536)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		return count;
	}

	private int TargetPartyGoers(ushort buildingID, ref Building data)
	{
		if ((this.m_info.m_doorMask & PropInfo.DoorType.HangAround) == PropInfo.DoorType.HangAround)
		{
			byte park = GetArea(buildingID, ref data);

			if (park != 0)
			{
				ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer((int)buildingID);
				return randomizer.Int32(3u);
			}
		}
		return 0;
	}

	/// <summary>
	/// Releases each non-animal PlayerEducation instance sourced at this building. The next link is
	/// read before each release, so the walk does not depend on the released instance. The loop
	/// stops with an error log after 65536 steps.
	/// </summary>
	public void ReleasePartyGoers(ushort buildingID, ref Building data)
	{
		var cm = Singleton<CitizenManager>.instance;

		ushort instance = data.m_sourceCitizens;
		int loopCount = 0;
		while (instance != 0)
		{
			ushort nextSourceInstance = cm.m_instances.m_buffer[(int)instance].m_nextSourceInstance;
			CitizenInfo info = cm.m_instances.m_buffer[(int)instance].Info;
			if (!info.m_citizenAI.IsAnimal() && info.m_class.m_service == ItemClass.Service.PlayerEducation)
			{
				cm.ReleaseCitizenInstance(instance);
			}
			instance = nextSourceInstance;
			if (++loopCount > 65536)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

    /// <summary>
    /// Crime uses the same gate choice as the dead. Without a gate, or with inherited road access,
    /// the base handling runs. Otherwise crime builds up here and is handed to the gate's crime
    /// buffer.
    /// </summary>
    protected override void HandleCrime(ushort buildingID, ref Building data, int crimeAccumulation, int citizenCount)
    {
		var dm = Singleton<DistrictManager>.instance;
		var bm = Singleton<BuildingManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0)
		{
			if (!dm.m_parks.m_buffer[(int)park].IsCampus)
			{
				park = 0;
			}
			else if (this.m_campusType == DistrictPark.ParkType.GenericCampus || this.m_campusType != dm.m_parks.m_buffer[(int)park].m_parkType)
			{
				park = 0;
			}

		}
		ushort mainGate = 0;
		if (park != 0)
		{
			mainGate = dm.m_parks.m_buffer[(int)park].m_randomGate;
			if (mainGate == 0)
				mainGate = dm.m_parks.m_buffer[(int)park].m_mainGate;
		}

		ushort lane;
		if (mainGate == 0 || base.FindRoadAccess(buildingID, ref data, data.CalculateSidewalkPosition(), out lane, false, true))
		{
			base.HandleCrime(buildingID, ref data, crimeAccumulation, citizenCount);
			return;
		}
		bool commonBuildingActive = (bm.m_buildings.m_buffer[(int)mainGate].m_flags & Building.Flags.Active) == Building.Flags.None;
		bool gateRateReduced = (bm.m_buildings.m_buffer[(int)mainGate].m_flags & Building.Flags.RateReduced) != Building.Flags.None;
		if (crimeAccumulation != 0)
		{
			if (Singleton<SimulationManager>.instance.m_isNightTime)
			{
				// Night multiplies crime by 5/4 with truncation, so 8 becomes 10. An event on the
				// building may then adjust the amount.
				crimeAccumulation = crimeAccumulation * 5 >> 2;
			}
			if (data.m_eventIndex != 0)
			{
				var em = Singleton<EventManager>.instance;
				EventInfo info = em.m_events.m_buffer[(int)data.m_eventIndex].Info;
				crimeAccumulation = info.m_eventAI.GetCrimeAccumulation(data.m_eventIndex, ref em.m_events.m_buffer[(int)data.m_eventIndex], crimeAccumulation);
			}
			// The amount is replaced by a random draw bounded by it, then reduced by the Law
			// faculty bonus. It drops to 0 while the police department is locked.
			crimeAccumulation = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)crimeAccumulation);
			crimeAccumulation = UniqueFacultyAI.DecreaseByBonus(UniqueFacultyAI.FacultyBonus.Law, crimeAccumulation);
			if (!Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
			{
				crimeAccumulation = 0;
			}
		}
		// The building's buffer is capped at 100 per citizen. Then as much as the gate can still
		// take moves there: nothing when the gate lacks Active, and at most half of this step's
		// crime when the gate is RateReduced.
		data.m_crimeBuffer = (ushort)Mathf.Min(citizenCount * 100, (int)(data.m_crimeBuffer + crimeAccumulation));
		ushort transfer = (ushort)Mathf.Min((int)data.m_crimeBuffer, 65535 - (int)bm.m_buildings.m_buffer[(int)mainGate].m_crimeBuffer);
		if (commonBuildingActive)
		{
			transfer = 0;
		}
		else if (gateRateReduced)
		{
			transfer = (ushort)Mathf.Min((int)transfer, crimeAccumulation >> 1);
		}
		bm.m_buildings.m_buffer[(int)mainGate].m_crimeBuffer += transfer;
		data.m_crimeBuffer -= transfer;
		Notification.ProblemStruct problemStruct = Notification.RemoveProblems(data.m_problems, Notification.Problem1.Crime);
		// Thresholds are per citizen: with 10 citizens, more than 900 buffered is a major Crime
		// problem and more than 600 a normal one.
		if ((int)data.m_crimeBuffer > citizenCount * 90)
		{
			problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.Crime | Notification.Problem1.MajorProblem);
		}
		else if ((int)data.m_crimeBuffer > citizenCount * 60)
		{
			problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.Crime);
		}
		data.m_problems = problemStruct;
	}

	/// <summary>
	/// Fire hazard is reported only while the building is active and helicopter priority is
	/// available with Natural Disasters, and fire size is always 255. It returns true when the
	/// prefab's m_fireHazard is nonzero and either inherited road access exists, or disasters are
	/// enabled (by random probability or a scenario) together with helicopter priority.
	/// </summary>
	public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
	{
		bool helicopterPriority = Singleton<LoadingManager>.instance.SupportsExpansion(ICities.Expansion.NaturalDisasters) && Singleton<UnlockManager>.instance.Unlocked(DistrictPolicies.Policies.HelicopterPriority);

		ushort segment;
		bool hasRoadAccess = base.FindRoadAccess(buildingID, ref buildingData, buildingData.CalculateSidewalkPosition(), out segment, false, true);
		bool disastersEnabled = Singleton<DisasterManager>.instance.m_randomDisastersProbability != 0f || !string.IsNullOrEmpty(Singleton<SimulationManager>.instance.m_metaData.m_ScenarioAsset);
		fireHazard = (((buildingData.m_flags & Building.Flags.Active) == Building.Flags.None || !helicopterPriority) ? 0 : ((int)buildingData.m_fireHazard));
		fireSize = 255;
		fireTolerance = this.m_fireTolerance;
		return this.m_fireHazard != 0 && ((disastersEnabled && helicopterPriority) | hasRoadAccess);
	}

	/// <summary>
	/// Collapsed buildings count as connected. Otherwise the sidewalk probe shifts four units per
	/// width cell toward the corner for CornerLeft and CornerRight prefabs, and the overriding
	/// FindRoadAccess decides. A failure is reported as RoadNotConnected outside any park and as
	/// PathNotConnectedCampus inside one, each replacing the other, and UpdateNotifications runs
	/// only when the set changed.
	/// </summary>
	public override void CheckRoadAccess(ushort buildingID, ref Building data)
	{
		bool noAccess = true;
		if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && this.RequireRoadAccess())
		{
			Vector3 position;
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
			if (this.FindRoadAccess(buildingID, ref data, position, out accessSegment, false, true))
			{
				data.m_accessSegment = accessSegment;
				noAccess = false;
			}
		}
		else
		{
			noAccess = false;
		}
		var problems = data.m_problems;
		if (noAccess)
		{
			if (Singleton<DistrictManager>.instance.GetPark(data.m_position) == 0)
			{
				data.m_problems = Notification.AddProblems(Notification.RemoveProblems(data.m_problems, Notification.Problem1.PathNotConnectedCampus), Notification.Problem1.RoadNotConnected);
			}
			else
			{
				data.m_problems = Notification.AddProblems(Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected), Notification.Problem1.PathNotConnectedCampus);
			}
		}
		else
		{
			data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected | Notification.Problem1.PathNotConnectedCampus);
		}
		if (data.m_problems != problems)
		{
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
		}
	}

	/// <summary>
	/// Inside any campus that has a gate, whatever its type, access is searched on campus paths;
	/// without a gate the base search runs. A random gate is preferred over the main gate, but only
	/// its presence matters here. A failed campus search sets RoadAccessFailed.
	/// </summary>
	protected override bool FindRoadAccess(ushort buildingID, ref Building data, Vector3 position, out ushort segmentID, bool mostCloser = false, bool untouchable = true)
	{
		var dm = Singleton<DistrictManager>.instance;

		byte park = dm.GetPark(data.m_position);
		if (park != 0 && !dm.m_parks.m_buffer[(int)park].IsCampus)
		{
			park = 0;
		}
		ushort lane = 0;
		if (park != 0)
		{
			lane = dm.m_parks.m_buffer[(int)park].m_randomGate;
			if (lane == 0)
				lane = dm.m_parks.m_buffer[(int)park].m_mainGate;
		}
		if (lane == 0)
		{
			return base.FindRoadAccess(buildingID, ref data, position, out segmentID, false, true);
		}
		var nm = Singleton<NetManager>.instance;
		// Prefabs with pedestrian paths walk their own net nodes. A node already linked to a lane
		// succeeds with segment 0; otherwise the first attached segment without the Untouchable
		// flag is returned.
		if (this.m_info.m_hasPedestrianPaths)
		{
			ushort firstNode = data.m_netNode;
			int nodeCount = 0;
			while (firstNode != 0)
			{
				if (nm.m_nodes.m_buffer[(int)firstNode].m_lane != 0u)
				{
					segmentID = 0;
					return true;
				}
				for (int i = 0; i < 8; i++)
				{
					ushort segment = nm.m_nodes.m_buffer[(int)firstNode].GetSegment(i);
					if (segment != 0)
					{
						if ((nm.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Untouchable) == NetSegment.Flags.None)
						{
							segmentID = segment;
							return true;
						}
					}
				}
				firstNode = nm.m_nodes.m_buffer[(int)firstNode].m_nextBuildingNode;
				if (++nodeCount > 32768)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			data.m_flags |= Building.Flags.RoadAccessFailed;
			segmentID = 0;
			return false;
		}
		// Other prefabs search the segment grid around a 40-unit box at the probe, using 64-unit
		// cells on a 270 by 270 grid offset by 135, with one cell of margin. A probe at x = 0
		// spans int(-84 / 64 + 135) = 133 to int(84 / 64 + 135) = 136.
		Bounds bounds = new Bounds(position, new Vector3(40f, 40f, 40f));
		int minX = Mathf.Max((int)((bounds.min.x - 64f) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((bounds.min.z - 64f) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((bounds.max.x + 64f) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((bounds.max.z + 64f) / 64f + 135f), 269);
		for (int j = minZ; j <= maxZ; j++)
		{
			for (int k = minX; k <= maxX; k++)
			{
				ushort gridSegment = nm.m_segmentGrid[j * 270 + k];
				int segmentCount = 0;
				while (gridSegment != 0)
				{
					NetInfo info = nm.m_segments.m_buffer[(int)gridSegment].Info;
					if (info.m_class.m_service == ItemClass.Service.Road || info.m_class.m_service == ItemClass.Service.Beautification)
					{
						if (!info.m_netAI.IsUnderground() && info.m_hasPedestrianLanes)
						{
							ushort startNode = nm.m_segments.m_buffer[(int)gridSegment].m_startNode;
							ushort endNode = nm.m_segments.m_buffer[(int)gridSegment].m_endNode;
							Vector3 startPosition = nm.m_nodes.m_buffer[(int)startNode].m_position;
							Vector3 endPosition = nm.m_nodes.m_buffer[(int)endNode].m_position;
							// A segment qualifies only if an end node lies within 64 units of the
							// box on both axes, which gives a negative distance, and its bounds
							// overlap the box. Its closest pedestrian lane point must also be
							// within 20 units of the probe, since 400 is 20 squared.
							float startDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - startPosition.x, bounds.min.z - 64f - startPosition.z), Mathf.Max(startPosition.x - bounds.max.x - 64f, startPosition.z - bounds.max.z - 64f));
							float endDistance = Mathf.Max(Mathf.Max(bounds.min.x - 64f - endPosition.x, bounds.min.z - 64f - endPosition.z), Mathf.Max(endPosition.x - bounds.max.x - 64f, endPosition.z - bounds.max.z - 64f));
							if (startDistance < 0f || endDistance < 0f)
							{
								if (nm.m_segments.m_buffer[(int)gridSegment].m_bounds.Intersects(bounds))
								{
									Vector3 lanePosition;
									int laneIndex;
									float laneOffset;
									Vector3 positionB;
									int laneIndexB;
									float laneOffsetB;
									if (nm.m_segments.m_buffer[(int)gridSegment].GetClosestLanePosition(position, NetInfo.LaneType.Pedestrian, VehicleInfo.VehicleType.None, VehicleInfo.VehicleCategory.None, VehicleInfo.VehicleType.None, false, out lanePosition, out laneIndex, out laneOffset, out positionB, out laneIndexB, out laneOffsetB))
									{
										float sqrDistance = Vector3.SqrMagnitude(position - lanePosition);
										if (sqrDistance < 400f)
										{
											segmentID = gridSegment;
											return true;
										}
									}
								}
							}
						}
					}
					gridSegment = nm.m_segments.m_buffer[(int)gridSegment].m_nextGridSegment;
					if (++segmentCount >= 36864)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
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
	/// Each value is a separate bit, so the values combine in m_bonusEffect and are tested with
	/// masks. The stats text is the exception: it compares with Academics exactly.
	/// </summary>
	[Flags]
	public enum BonusEffects
	{
		None	 = 0,
		LandValue = 1,
		Health	 = 2,
		Academics = 4,
		Tourism	 = 8,
		Graduation = 16
	}

	/// <summary>
	/// Always true, so CheckRoadAccess searches for access on each building that is not collapsed.
	/// </summary>
	public override bool RequireRoadAccess()
	{
		return true;
	}

	/// <summary>
	/// Clears a fixed set of vehicle category bits from the base requirement.
	/// </summary>
	public override VehicleInfo.VehicleCategory GetRequiredVehicleAccess(ushort buildingAI, ref Building data)
	{
		return base.GetRequiredVehicleAccess(buildingAI, ref data) & ~(VehicleInfo.VehicleCategory)0x6000000000L;
	}

	/// <summary>
	/// Graduation and party sounds play only on an active, intact building that is not burning. The
	/// radius is 50 plus eight per width and length cell, capped at 100 extra: a 4 by 6 building
	/// uses 130, and buildings with 13 or more combined cells use 150.
	/// </summary>
	public override void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data)
	{
		base.PlayAudio(listenerInfo, buildingID, ref data);
		if ((data.m_flags & Building.Flags.Active) != Building.Flags.None && (data.m_flags & Building.Flags.Collapsed) == Building.Flags.None && data.m_fireIntensity == 0)
		{
			if (this.IsHostingGraduation(buildingID, ref data))
			{
				float radius = 50f + Mathf.Min((float)(data.Width + data.Length) * 8f, 100f);
				AudioInfo clip = Singleton<DistrictManager>.instance.m_properties.m_graduationClip;
				if (clip != null)
				{
					this.PlayAudio(listenerInfo, buildingID, ref data, 1f, clip, radius);
				}
			}
			if (this.IsHostingParty(buildingID, ref data))
			{
				float radius = 50f + Mathf.Min((float)(data.Width + data.Length) * 8f, 100f);
				AudioInfo clip = Singleton<DistrictManager>.instance.m_properties.m_togaPartyClip;
				if (clip != null)
				{
					this.PlayAudio(listenerInfo, buildingID, ref data, 1f, clip, radius);
				}

			}
		}
	}


	/// <summary>
	/// Student lines appear only when capacity is nonzero. The academic chance appears only when
	/// m_bonusEffect is exactly Academics and the park at the position has this building's type.
	/// The base chance plus both computed chances is rounded, so 10 + 2.4 + 3.3 = 15.7 shows as
	/// 16%.
	/// </summary>
	public override string GetLocalizedStats(ushort buildingID, ref Building data)
	{
		string text = string.Empty;
		int studentCount;
		int studentCapacity;
		int globalCount;
		this.GetStudentCount(buildingID, ref data, out studentCount, out studentCapacity, out globalCount);
		if (studentCapacity != 0)
		{
			text = LocaleFormatter.FormatGeneric("AIINFO_STUDENTS", new object[]
			{
				studentCount,
				studentCapacity
			}) + Environment.NewLine;
			string studentCountKey = "AIINFO_UNIVERSITY_STUDENTCOUNT";
			text += LocaleFormatter.FormatGeneric(studentCountKey, new object[]
			{
				globalCount
			});
		}
		if(m_bonusEffect == BonusEffects.Academics)
		{
			var bm = Singleton<BuildingManager>.instance;
			var dm = Singleton<DistrictManager>.instance;

			byte park = dm.GetPark(data.m_position);
			if (park != 0 && dm.m_parks.m_buffer[(int)park].m_parkType == this.m_campusType)
			{
				int baseChance = Singleton<DistrictManager>.instance.m_properties.m_parkProperties.m_campusProperties.m_academicWorkBaseChance;
				float chance1, chance2;
				dm.m_parks.m_buffer[(int)park].CalculateAcademicWorkChance(out chance1, out chance2);
				string percentInt = Mathf.RoundToInt(baseChance + chance1 + chance2) + "%";
				text += Environment.NewLine + LocaleFormatter.FormatGeneric("AIINFO_ACADEMICWORKSCHANCE", new object[] { percentInt });
			}
		}
		return text;
	}
}
