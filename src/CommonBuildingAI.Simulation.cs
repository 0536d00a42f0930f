using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

public partial class CommonBuildingAI
{
	/// <summary>
	/// Job titles GetTitle picks from, by gender and education.
	/// </summary>
	public string[] m_uneducatedMaleJobs;
	public string[] m_educatedMaleJobs;
	public string[] m_wellEducatedMaleJobs;
	public string[] m_highlyEducatedMaleJobs;
	public string[] m_uneducatedFemaleJobs;
	public string[] m_educatedFemaleJobs;
	public string[] m_wellEducatedFemaleJobs;
	public string[] m_highlyEducatedFemaleJobs;

	/// <summary>
	/// Seconds-like steps a building takes to rise; 0 finishes it when placed.
	/// </summary>
	protected virtual int GetConstructionTime()
	{
		return 30;
	}

	/// <summary>
	/// Steps the collapse takes; each step the construct state loses 1088 / this.
	/// </summary>
	protected virtual int GetCollapseTime()
	{
		return 30;
	}

	/// <summary>
	/// The manager steps a building with its latest frame; the frame comes back into the slot of
	/// the current simulation frame, where the renderer finds it.
	/// </summary>
	public override void SimulationStep(ushort buildingID, ref Building data)
	{
		Building.Frame frameData = data.GetLastFrameData();
		SimulationStep(buildingID, ref data, ref frameData);
		data.SetFrameData(Singleton<SimulationManager>.instance.m_currentFrameIndex, frameData);
	}

	/// <summary>
	/// A standing, finished building works (SimulationStepActive); one still rising grows by
	/// 1088 / GetConstructionTime() of 255 per step and is completed when full.
	/// </summary>
	public virtual void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
	{
		if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
		{
			return;
		}
		if ((buildingData.m_flags & Building.Flags.Completed) == Building.Flags.None)
		{
			int time = Mathf.Max(1, GetConstructionTime());
			int state = frameData.m_constructState + 1088 / time;
			if (state >= 255)
			{
				frameData.m_constructState = 255;
				BuildingCompleted(buildingID, ref buildingData);
			}
			else
			{
				frameData.m_constructState = (byte)state;
			}
			return;
		}
		SimulationStepActive(buildingID, ref buildingData, ref frameData);
	}

	/// <summary>
	/// The building stands finished: it works from now on and is drawn and coloured anew.
	/// </summary>
	protected virtual void BuildingCompleted(ushort buildingID, ref Building buildingData)
	{
		buildingData.m_frame0.m_constructState = 255;
		buildingData.m_flags |= Building.Flags.Completed;
		BuildingManager manager = Singleton<BuildingManager>.instance;
		manager.UpdateBuildingRenderer(buildingID, true);
		manager.UpdateBuildingColors(buildingID);
	}

	public virtual bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
	{
		fireHazard = 0;
		fireSize = 0;
		fireTolerance = 0;
		return false;
	}

	/// <summary>
	/// Every building must be reachable by the emergency and city services.
	/// </summary>
	public virtual VehicleInfo.VehicleCategory GetRequiredVehicleAccess(ushort buildingAI, ref Building data)
	{
		return VehicleInfo.VehicleCategory.Ambulance | VehicleInfo.VehicleCategory.Hearse | VehicleInfo.VehicleCategory.Police | VehicleInfo.VehicleCategory.FireTruck | VehicleInfo.VehicleCategory.GarbageTruck | VehicleInfo.VehicleCategory.PostTruck;
	}

	/// <summary>
	/// Inside a pedestrian zone deliveries and garbage go through the zone's service points.
	/// </summary>
	public virtual bool GetUseServicePoint(ushort buildingAI, ref Building data)
	{
		return true;
	}

	/// <summary>
	/// A building in a pedestrian zone that lacks a cargo or garbage service point is told so.
	/// </summary>
	protected void CheckServicePoints(ushort buildingID, ref Building data)
	{
		data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem2.NoCargoServicePoint | Notification.Problem2.NoGarbageServicePoint);
		if (!GetUseServicePoint(buildingID, ref data))
		{
			return;
		}
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte park = districtManager.GetPark(data.m_position);
		if (park == 0 || !districtManager.m_parks.m_buffer[park].IsPedestrianZone)
		{
			return;
		}
		VehicleInfo.VehicleCategory access = GetRequiredVehicleAccess(buildingID, ref data);
		if ((access & DistrictPark.kCargoDeliveryVehicles) != 0 && !districtManager.m_parks.m_buffer[park].m_cargoServicePointExist)
		{
			data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem2.NoCargoServicePoint);
		}
		if ((access & DistrictPark.kGarbageDeliveryVehicles) != 0 && !districtManager.m_parks.m_buffer[park].m_garbageServicePointExist)
		{
			data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem2.NoGarbageServicePoint);
		}
	}

	/// <summary>
	/// Makes sure the chain of citizen units holds at least the given numbers of home, work,
	/// visit and student places (five per unit); missing units are added at the end.
	/// </summary>
	protected void EnsureCitizenUnits(ushort buildingID, ref Building data, int homeCount, int workCount, int visitCount, int studentCount)
	{
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		CitizenUnit[] units = citizenManager.m_units.m_buffer;
		int homePlaces = 0;
		int workPlaces = 0;
		int visitPlaces = 0;
		uint last = 0u;
		uint unit = data.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			CitizenUnit.Flags flags = units[unit].m_flags;
			if ((flags & CitizenUnit.Flags.Home) != CitizenUnit.Flags.None)
			{
				homePlaces += 5;
			}
			if ((flags & CitizenUnit.Flags.Work) != CitizenUnit.Flags.None)
			{
				workPlaces += 5;
			}
			if ((flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None)
			{
				visitPlaces += 5;
			}
			last = unit;
			unit = units[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		// Students learn in the work units of their school.
		int missingHome = Mathf.Max(0, homeCount - homePlaces);
		int missingWork = Mathf.Max(0, workCount + studentCount - workPlaces);
		int missingVisit = Mathf.Max(0, visitCount - visitPlaces);
		if (missingHome == 0 && missingWork == 0 && missingVisit == 0)
		{
			return;
		}
		if (citizenManager.CreateUnits(out uint added, ref Singleton<SimulationManager>.instance.m_randomizer, buildingID, 0, missingHome, missingWork, missingVisit, 0, 0))
		{
			if (last != 0)
			{
				citizenManager.m_units.m_buffer[last].m_nextUnit = added;
			}
			else
			{
				data.m_citizenUnits = added;
			}
		}
	}

	/// <summary>
	/// Everybody of the given kinds of units who is in the building now leaves it: home to their
	/// own home if they have another, otherwise out on the move. With onlyMoving only those who
	/// are walking about (have an instance) are sent.
	/// </summary>
	protected void EmptyBuilding(ushort buildingID, ref Building data, CitizenUnit.Flags flags, bool onlyMoving)
	{
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		CitizenUnit[] units = citizenManager.m_units.m_buffer;
		Citizen[] citizens = citizenManager.m_citizens.m_buffer;
		uint unit = data.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			if ((units[unit].m_flags & flags) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					uint citizen = units[unit].GetCitizen(i);
					if (citizen == 0 || citizens[citizen].Dead || citizens[citizen].GetBuildingByLocation() != buildingID)
					{
						continue;
					}
					if (onlyMoving && citizens[citizen].m_instance == 0)
					{
						continue;
					}
					ushort home = citizens[citizen].m_homeBuilding;
					citizens[citizen].CurrentLocation = (home != 0 && home != buildingID) ? Citizen.Location.Home : Citizen.Location.Moving;
					if ((units[unit].m_flags & CitizenUnit.Flags.Visit) != CitizenUnit.Flags.None)
					{
						units[unit].SetCitizen(i, 0u);
						citizens[citizen].m_visitBuilding = 0;
					}
				}
			}
			unit = units[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	protected void GetWorkBehaviour(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveCount, ref int totalCount)
	{
		GetBehaviour(buildingID, ref buildingData, CitizenUnit.Flags.Work, ref behaviour, ref aliveCount, ref totalCount);
	}

	protected void GetVisitBehaviour(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveCount, ref int totalCount)
	{
		GetBehaviour(buildingID, ref buildingData, CitizenUnit.Flags.Visit, ref behaviour, ref aliveCount, ref totalCount);
	}

	/// <summary>
	/// Counts the people of the building's units of one kind: every one in total, the living
	/// ones who are here as alive, and those by age, education and tourism; the dead here too.
	/// </summary>
	private void GetBehaviour(ushort buildingID, ref Building buildingData, CitizenUnit.Flags kind, ref Citizen.BehaviourData behaviour, ref int aliveCount, ref int totalCount)
	{
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		CitizenUnit[] units = citizenManager.m_units.m_buffer;
		Citizen[] citizens = citizenManager.m_citizens.m_buffer;
		uint unit = buildingData.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			if ((units[unit].m_flags & kind) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					uint citizen = units[unit].GetCitizen(i);
					if (citizen == 0)
					{
						continue;
					}
					totalCount++;
					bool here = citizens[citizen].GetBuildingByLocation() == buildingID;
					if (citizens[citizen].Dead)
					{
						if (here)
						{
							behaviour.m_deadCount++;
						}
						continue;
					}
					if (!here)
					{
						continue;
					}
					aliveCount++;
					AddBehaviour(ref citizens[citizen], ref behaviour);
				}
			}
			unit = units[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	private static void AddBehaviour(ref Citizen citizen, ref Citizen.BehaviourData behaviour)
	{
		switch (Citizen.GetAgeGroup(citizen.Age))
		{
		case Citizen.AgeGroup.Child:
			behaviour.m_childCount++;
			break;
		case Citizen.AgeGroup.Teen:
			behaviour.m_teenCount++;
			break;
		case Citizen.AgeGroup.Young:
			behaviour.m_youngCount++;
			break;
		case Citizen.AgeGroup.Adult:
			behaviour.m_adultCount++;
			break;
		default:
			behaviour.m_seniorCount++;
			break;
		}
		switch (citizen.EducationLevel)
		{
		case Citizen.Education.Uneducated:
			behaviour.m_educated0Count++;
			break;
		case Citizen.Education.OneSchool:
			behaviour.m_educated1Count++;
			break;
		case Citizen.Education.TwoSchools:
			behaviour.m_educated2Count++;
			break;
		default:
			behaviour.m_educated3Count++;
			break;
		}
		if ((citizen.m_flags & Citizen.Flags.Tourist) != Citizen.Flags.None)
		{
			behaviour.m_touristCount++;
		}
	}

	/// <summary>
	/// Asks for the workers the building lacks, per education level: a level takes the workers
	/// of its own level that are here.
	/// </summary>
	protected void HandleWorkPlaces(ushort buildingID, ref Building data, int workPlaces0, int workPlaces1, int workPlaces2, int workPlaces3, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount)
	{
		int totalPlaces = workPlaces0 + workPlaces1 + workPlaces2 + workPlaces3;
		if (totalWorkerCount >= totalPlaces || (data.m_flags & Building.Flags.Evacuating) != Building.Flags.None)
		{
			return;
		}
		TransferManager transferManager = Singleton<TransferManager>.instance;
		AddWorkerOffer(transferManager, TransferManager.TransferReason.Worker0, buildingID, ref data, workPlaces0 - behaviour.m_educated0Count);
		AddWorkerOffer(transferManager, TransferManager.TransferReason.Worker1, buildingID, ref data, workPlaces1 - behaviour.m_educated1Count);
		AddWorkerOffer(transferManager, TransferManager.TransferReason.Worker2, buildingID, ref data, workPlaces2 - behaviour.m_educated2Count);
		AddWorkerOffer(transferManager, TransferManager.TransferReason.Worker3, buildingID, ref data, workPlaces3 - behaviour.m_educated3Count);
	}

	private static void AddWorkerOffer(TransferManager transferManager, TransferManager.TransferReason reason, ushort buildingID, ref Building data, int missing)
	{
		if (missing <= 0)
		{
			return;
		}
		TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
		offer.Priority = Mathf.Max(1, missing * 8 / Mathf.Max(1, missing + 4));
		offer.Building = buildingID;
		offer.Position = data.m_position;
		offer.Amount = missing;
		offer.Active = false;
		transferManager.AddIncomingOffer(reason, offer);
	}

	/// <summary>
	/// The dead are collected by hearses: an offer while any lie here, a Death problem when
	/// there are as many as a fifth of the people.
	/// </summary>
	protected virtual void HandleDead(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, int citizenCount)
	{
		Notification.ProblemStruct problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Death);
		if (behaviour.m_deadCount != 0)
		{
			TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
			offer.Priority = Mathf.Clamp(behaviour.m_deadCount * 7 / Mathf.Max(1, citizenCount) + 1, 1, 7);
			offer.Building = buildingID;
			offer.Position = buildingData.m_position;
			offer.Amount = behaviour.m_deadCount;
			offer.Active = false;
			Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Dead, offer);
			if (behaviour.m_deadCount * 5 >= Mathf.Max(1, citizenCount))
			{
				problems = Notification.AddProblems(problems, Notification.Problem1.Death);
			}
		}
		buildingData.m_problems = problems;
	}

	/// <summary>
	/// Crime gathers in the crime buffer; past a threshold the police are asked for, and the
	/// notification follows the crime per person.
	/// </summary>
	protected virtual void HandleCrime(ushort buildingID, ref Building data, int crimeAccumulation, int citizenCount)
	{
		if (crimeAccumulation != 0)
		{
			data.m_crimeBuffer = (ushort)Mathf.Min(65535, data.m_crimeBuffer + crimeAccumulation);
		}
		int crime = data.m_crimeBuffer;
		if (citizenCount != 0 && crime > citizenCount * 25)
		{
			TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
			offer.Priority = Mathf.Clamp(crime / Mathf.Max(1, citizenCount * 25) - 1, 1, 7);
			offer.Building = buildingID;
			offer.Position = data.m_position;
			offer.Amount = 1;
			offer.Active = false;
			Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Crime, offer);
		}
		SetCrimeNotification(ref data, citizenCount);
	}

	protected void SetCrimeNotification(ref Building data, int citizenCount)
	{
		Notification.ProblemStruct problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.Crime);
		if (citizenCount != 0 && data.m_crimeBuffer > citizenCount * 90)
		{
			problems = Notification.AddProblems(problems, new Notification.ProblemStruct(Notification.Problem1.Crime | Notification.Problem1.MajorProblem));
		}
		else if (citizenCount != 0 && data.m_crimeBuffer > citizenCount * 60)
		{
			problems = Notification.AddProblems(problems, Notification.Problem1.Crime);
		}
		data.m_problems = problems;
	}

	/// <summary>
	/// A fire may start by the building's hazard (unless fires are off); a burning building
	/// calls the fire department and takes damage, and at full damage it burns down.
	/// </summary>
	protected void HandleFire(ushort buildingID, ref Building data, ref Building.Frame frameData, DistrictPolicies.Services policies)
	{
		BuildingManager manager = Singleton<BuildingManager>.instance;
		if (data.m_fireIntensity == 0)
		{
			if (!manager.m_firesDisabled && GetFireParameters(buildingID, ref data, out int fireHazard, out int fireSize, out int fireTolerance) && fireHazard != 0)
			{
				int chance = fireHazard * 100 / Mathf.Max(1, 100 + fireTolerance);
				if (Singleton<SimulationManager>.instance.m_randomizer.Int32(100000u) < chance)
				{
					data.m_fireIntensity = (byte)Mathf.Clamp(fireSize, 1, 255);
					data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem1.Fire);
				}
			}
			return;
		}
		TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
		offer.Priority = 7;
		offer.Building = buildingID;
		offer.Position = data.m_position;
		offer.Amount = 1;
		offer.Active = false;
		Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Fire, offer);
		int damage = frameData.m_fireDamage + Mathf.Max(1, data.m_fireIntensity >> 4);
		if (damage >= 255)
		{
			frameData.m_fireDamage = 255;
			frameData.m_constructState = 255;
			data.m_fireIntensity = 0;
			data.m_flags = (data.m_flags | Building.Flags.Collapsed) & ~Building.Flags.Active;
			data.m_problems = Notification.AddProblems(Notification.RemoveProblems(data.m_problems, Notification.Problem1.Fire), new Notification.ProblemStruct(Notification.Problem1.StructureDamaged | Notification.Problem1.FatalProblem));
		}
		else
		{
			frameData.m_fireDamage = (byte)damage;
		}
	}

	/// <summary>
	/// A building standing in flood water collapses once.
	/// </summary>
	protected void CollapseIfFlooded(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
	{
		if ((buildingData.m_flags & (Building.Flags.Flooded | Building.Flags.Collapsed)) != Building.Flags.Flooded)
		{
			return;
		}
		buildingData.m_flags = (buildingData.m_flags | Building.Flags.Collapsed) & ~Building.Flags.Active;
		frameData.m_constructState = 255;
		buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, new Notification.ProblemStruct(Notification.Problem1.StructureDamaged | Notification.Problem1.FatalProblem));
	}

	/// <summary>
	/// Takes what the building uses from its buffers and adds what it produces: electricity,
	/// heating and water come out of the buffers the networks fill, sewage and garbage go in,
	/// and mail gathers up to maxMail. Past a load the garbage and mail are offered for pick-up.
	/// Returns how much of its need was met, in percent; each shortage raises its problem.
	/// </summary>
	protected virtual int HandleCommonConsumption(ushort buildingID, ref Building data, ref Building.Frame frameData, ref int electricityConsumption, ref int heatingConsumption, ref int waterConsumption, ref int sewageAccumulation, ref int garbageAccumulation, ref int mailAccumulation, int maxMail, DistrictPolicies.Services policies)
	{
		int result = 100;
		Notification.ProblemStruct problems = Notification.RemoveProblems(data.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Heating | Notification.Problem1.Sewage | Notification.Problem1.Garbage);
		result = Mathf.Min(result, Consume(ref data.m_electricityBuffer, ref electricityConsumption, ref problems, Notification.Problem1.Electricity));
		result = Mathf.Min(result, Consume(ref data.m_heatingBuffer, ref heatingConsumption, ref problems, Notification.Problem1.Heating));
		result = Mathf.Min(result, Consume(ref data.m_waterBuffer, ref waterConsumption, ref problems, Notification.Problem1.Water));
		if (sewageAccumulation != 0)
		{
			int room = 65535 - data.m_sewageBuffer;
			if (sewageAccumulation > room)
			{
				problems = Notification.AddProblems(problems, Notification.Problem1.Sewage);
				sewageAccumulation = room;
			}
			data.m_sewageBuffer = (ushort)(data.m_sewageBuffer + sewageAccumulation);
		}
		if (garbageAccumulation != 0)
		{
			data.m_garbageBuffer = (ushort)Mathf.Min(65535, data.m_garbageBuffer + garbageAccumulation);
		}
		if (data.m_garbageBuffer >= 1000)
		{
			OfferForPickUp(TransferManager.TransferReason.Garbage, buildingID, ref data, data.m_garbageBuffer / 1000);
			if (data.m_garbageBuffer >= 3000)
			{
				problems = Notification.AddProblems(problems, Notification.Problem1.Garbage);
			}
		}
		if (mailAccumulation != 0)
		{
			int room = Mathf.Max(0, maxMail - data.m_mailBuffer);
			mailAccumulation = Mathf.Min(mailAccumulation, room);
			data.m_mailBuffer = (ushort)Mathf.Min(65535, data.m_mailBuffer + mailAccumulation);
		}
		if (data.m_mailBuffer >= 100)
		{
			OfferForPickUp(TransferManager.TransferReason.Mail, buildingID, ref data, data.m_mailBuffer / 100);
		}
		data.m_problems = problems;
		return result;
	}

	private static int Consume(ref ushort buffer, ref int consumption, ref Notification.ProblemStruct problems, Notification.Problem1 shortage)
	{
		if (consumption <= 0)
		{
			return 100;
		}
		int used = Mathf.Min(buffer, consumption);
		buffer = (ushort)(buffer - used);
		int percent = used * 100 / consumption;
		consumption = used;
		if (percent < 100)
		{
			problems = Notification.AddProblems(problems, shortage);
		}
		return percent;
	}

	private static void OfferForPickUp(TransferManager.TransferReason reason, ushort buildingID, ref Building data, int loads)
	{
		TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
		offer.Priority = Mathf.Clamp(loads, 1, 7);
		offer.Building = buildingID;
		offer.Position = data.m_position;
		offer.Amount = 1;
		offer.Active = false;
		Singleton<TransferManager>.instance.AddOutgoingOffer(reason, offer);
	}

	/// <summary>
	/// The player may pick a look when the prefab offers more than one variation.
	/// </summary>
	public bool CanChangeVariation()
	{
		uint variationCount;
		GetVariations(out variationCount);
		return variationCount > 1;
	}

	public Building.Flags2 GetSelectedVariation(ushort buildingID)
	{
		uint variationCount;
		return Singleton<BuildingManager>.instance.m_buildings.m_buffer[buildingID].m_flags2 & GetVariations(out variationCount);
	}

	public FastList<VariationSelector.Item> GetVariationsList()
	{
		uint variationCount;
		Building.Flags2 variations = GetVariations(out variationCount);
		FastList<VariationSelector.Item> list = new FastList<VariationSelector.Item>();
		for (int bit = 0; bit < 5; bit++)
		{
			Building.Flags2 flag = (Building.Flags2)(4u << bit);
			if ((variations & flag) != Building.Flags2.None)
			{
				list.Add(new VariationSelector.Item { m_variation = flag, m_selectable = true });
			}
		}
		return list;
	}

	/// <summary>
	/// Swaps the building's variation bit for the chosen one.
	/// </summary>
	public void ReplaceVariation(ushort buildingID, Building.Flags2 variation)
	{
		uint variationCount;
		Building.Flags2 variations = GetVariations(out variationCount);
		ref Building data = ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[buildingID];
		data.m_flags2 = (data.m_flags2 & ~variations) | (variation & variations);
		Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, true);
	}

	/// <summary>
	/// The sub mesh variation bits the prefab offers, and how many there are.
	/// </summary>
	protected Building.Flags2 GetVariations(out uint variationCount)
	{
		Building.Flags2 variations = Building.Flags2.None;
		variationCount = 0u;
		if (m_info.m_subMeshes == null)
		{
			return variations;
		}
		for (int i = 0; i < m_info.m_subMeshes.Length; i++)
		{
			Building.Flags2 required = m_info.m_subMeshes[i].m_flagsRequired2 & (Building.Flags2.SubmeshVariation1 | Building.Flags2.SubmeshVariation2 | Building.Flags2.SubmeshVariation3 | Building.Flags2.SubmeshVariation4 | Building.Flags2.SubmeshVariation5);
			for (int bit = 0; bit < 5; bit++)
			{
				Building.Flags2 flag = (Building.Flags2)(4u << bit);
				if ((required & flag) != Building.Flags2.None && (variations & flag) == Building.Flags2.None)
				{
					variations |= flag;
					variationCount++;
				}
			}
		}
		return variations;
	}

	/// <summary>
	/// Colour by how many of the building's visitors are tourists (0..255).
	/// </summary>
	public static Color GetTourismColor(int touristShare)
	{
		return ModeColor(InfoManager.InfoMode.Tourism, (float)touristShare / 255f);
	}

	/// <summary>
	/// Colour by attractiveness, full at 10000 (callers pass the accumulation times 100).
	/// </summary>
	public static Color GetAttractivenessColor(int attractiveness)
	{
		return ModeColor(InfoManager.InfoMode.Tourism, (float)attractiveness / 10000f);
	}

	/// <summary>
	/// Colour by noise, full at 100.
	/// </summary>
	public static Color GetNoisePollutionColor(float noise)
	{
		return ModeColor(InfoManager.InfoMode.NoisePollution, noise / 100f);
	}

	/// <summary>
	/// Colour by radio coverage in percent.
	/// </summary>
	public static Color GetRadioCoverageColor(int coverage)
	{
		return ModeColor(InfoManager.InfoMode.Radio, (float)coverage / 100f);
	}

	private static Color ModeColor(InfoManager.InfoMode mode, float amount)
	{
		InfoManager infoManager = Singleton<InfoManager>.instance;
		if (infoManager.m_properties == null)
		{
			return Color.gray;
		}
		return Color.Lerp(infoManager.m_properties.m_neutralColor, infoManager.m_properties.m_modeProperties[(int)mode].m_activeColor, Mathf.Clamp01(amount));
	}

	/// <summary>
	/// Whether water can harm the building; onlyCollapse tells that it collapses without
	/// asking for pumping trucks.
	/// </summary>
	protected virtual bool CanSufferFromFlood(out bool onlyCollapse)
	{
		onlyCollapse = false;
		return true;
	}

	/// <summary>
	/// A building with its own store of electricity says how much it holds and gives per step;
	/// the common building has none.
	/// </summary>
	protected virtual bool CanStockpileElectricity(ushort buildingID, ref Building data, out int stockpileAmount, out int stockpileRate)
	{
		stockpileAmount = 0;
		stockpileRate = 0;
		return false;
	}

	protected virtual bool CanStockpileWater(ushort buildingID, ref Building data, out int stockpileAmount, out int stockpileRate)
	{
		stockpileAmount = 0;
		stockpileRate = 0;
		return false;
	}

	/// <summary>
	/// A disaster strikes the people inside: each dies with the given chance in percent, the
	/// others leave the building.
	/// </summary>
	protected void RemovePeople(ushort buildingID, ref Building data, int killPercentage)
	{
		CitizenManager citizenManager = Singleton<CitizenManager>.instance;
		CitizenUnit[] units = citizenManager.m_units.m_buffer;
		Citizen[] citizens = citizenManager.m_citizens.m_buffer;
		uint unit = data.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			for (int i = 0; i < 5; i++)
			{
				uint citizen = units[unit].GetCitizen(i);
				if (citizen != 0 && !citizens[citizen].Dead && citizens[citizen].GetBuildingByLocation() == buildingID && Singleton<SimulationManager>.instance.m_randomizer.Int32(100u) < killPercentage)
				{
					citizens[citizen].Dead = true;
				}
			}
			unit = units[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		EmptyBuilding(buildingID, ref data, CitizenUnit.Flags.Created, false);
	}

	/// <summary>
	/// Sums up the vehicles coming to the building with the given material: how many, what they
	/// carry, what they could carry, and how many come from outside the city.
	/// </summary>
	protected void CalculateGuestVehicles(ushort buildingID, ref Building data, TransferManager.TransferReason material, ref int count, ref int cargo, ref int capacity, ref int inbound)
	{
		CalculateGuestVehicles(buildingID, ref data, material, TransferManager.TransferReason.None, ref count, ref cargo, ref capacity, ref inbound);
	}

	protected void CalculateGuestVehicles(ushort buildingID, ref Building data, TransferManager.TransferReason material1, TransferManager.TransferReason material2, ref int count, ref int cargo, ref int capacity, ref int inbound)
	{
		VehicleManager vehicleManager = Singleton<VehicleManager>.instance;
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		ushort vehicle = data.m_guestVehicles;
		int guard = 0;
		while (vehicle != 0)
		{
			ref Vehicle v = ref vehicleManager.m_vehicles.m_buffer[vehicle];
			TransferManager.TransferReason material = (TransferManager.TransferReason)v.m_transferType;
			VehicleInfo info = v.Info;
			if ((material == material1 || (material2 != TransferManager.TransferReason.None && material == material2)) && (object)info != null)
			{
				info.m_vehicleAI.GetSize(vehicle, ref v, out int size, out int max);
				count++;
				cargo += Mathf.Min(size, max);
				capacity += max;
				if (v.m_sourceBuilding != 0 && (buildings[v.m_sourceBuilding].m_flags & Building.Flags.IncomingOutgoing) != Building.Flags.None)
				{
					inbound++;
				}
			}
			vehicle = v.m_nextGuestVehicle;
			if (++guard > VehicleManager.MAX_VEHICLE_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}


	/// <summary>
	/// Counts material leaving the city in the export statistics of the building's district,
	/// by resource group.
	/// </summary>
	public static void ExportResource(ushort buildingID, ref Building data, TransferManager.TransferReason material, int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte district = districtManager.GetDistrict(data.m_position);
		uint value = (uint)amount;
		switch (material)
		{
		case TransferManager.TransferReason.Ore:
		case TransferManager.TransferReason.Coal:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempOre += value;
			break;
		case TransferManager.TransferReason.Oil:
		case TransferManager.TransferReason.Petrol:
		case TransferManager.TransferReason.Petroleum:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempOil += value;
			break;
		case TransferManager.TransferReason.Logs:
		case TransferManager.TransferReason.Lumber:
		case TransferManager.TransferReason.PlanedTimber:
		case TransferManager.TransferReason.Paper:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempForestry += value;
			break;
		case TransferManager.TransferReason.Grain:
		case TransferManager.TransferReason.Food:
		case TransferManager.TransferReason.Flours:
		case TransferManager.TransferReason.AnimalProducts:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempAgricultural += value;
			break;
		case TransferManager.TransferReason.Mail:
		case TransferManager.TransferReason.SortedMail:
		case TransferManager.TransferReason.UnsortedMail:
		case TransferManager.TransferReason.IncomingMail:
		case TransferManager.TransferReason.OutgoingMail:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempMail += value;
			break;
		case TransferManager.TransferReason.Fish:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempFish += value;
			break;
		default:
			districtManager.m_districts.m_buffer[district].m_exportData.m_tempGoods += value;
			break;
		}
	}

}
