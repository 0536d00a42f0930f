using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Threading;

/// <summary>
/// Keeps the city's milestones checked and says what is unlocked. Its simulation step checks the
/// level's milestones (m_properties), the scenario's triggers and the buildings' unlock
/// milestones; a milestone that passes fires EventMilestoneUnlocked and m_milestonesUpdated on the
/// main thread. The progress of its own milestones is saved by milestone name.
/// </summary>
public class UnlockManager : SimulationManagerBase<UnlockManager, UnlockController>, ISimulationManager
{
	public enum Feature
	{
		None,
		Zoning,
		Districts,
		Policies,
		Economy,
		Taxes,
		Budget,
		Loans,
		SecondLoan,
		ThirdLoan,
		Bulldozer,
		InfoViews,
		Landscaping,
		Wonders,
		DeathCare,
		WaterPumping,
		EducationLevel2,
		EducationLevel3,
		Snowplow,
		CommercialSpecialization,
		CommercialSpecializationGC,
		IndustrySpecializations,
		OfficeSpecializations,
		ResidentialSpecializations,
		ParkAreas,
		IndustryAreas,
		IndustryAreasOil,
		IndustryAreasOre,
		CampusAreas,
		CampusAreasLiberalArts,
		CampusAreasUniversity,
		AirportAreas,
		PedestrianZones,
		Fishing,
		Ferry,
		Blimp,
		Helicopter,
		Trolleybus,
		Investments
	}

	/// <summary>
	/// Frames between two checks of every milestone.
	/// </summary>
	private const uint kCheckInterval = 16u;

	/// <summary>
	/// Called on the main thread whenever milestones may have changed.
	/// </summary>
	public Action m_milestonesUpdated;

	/// <summary>
	/// The triggers of the loaded scenario; checked with the other milestones.
	/// </summary>
	[NonSerialized]
	public TriggerMilestone[] m_scenarioTriggers;

	private readonly object m_checkLock = new object();

	/// <summary>
	/// Milestone data read from a save, by milestone name, until UpdateData hands it out.
	/// </summary>
	private readonly Dictionary<string, MilestoneInfo.Data> m_loadedData = new Dictionary<string, MilestoneInfo.Data>();

	private uint m_lastCheckFrame = uint.MaxValue;

	/// <summary>
	/// Called on the main thread with each milestone that passes.
	/// </summary>
	public event Action<MilestoneInfo> EventMilestoneUnlocked;

	public bool Unlocked(MilestoneInfo milestone)
	{
		return (object)milestone == null || milestone.IsPassed();
	}

	public bool Unlocked(Feature feature)
	{
		UnlockController properties = m_properties;
		return properties == null || Unlocked(Entry(properties.m_FeatureMilestones, (int)feature));
	}

	public bool Unlocked(ItemClass.Service service)
	{
		UnlockController properties = m_properties;
		return properties == null || Unlocked(Entry(properties.m_ServiceMilestones, (int)service));
	}

	public bool Unlocked(ItemClass.SubService subService)
	{
		UnlockController properties = m_properties;
		return properties == null || Unlocked(Entry(properties.m_SubServiceMilestones, (int)subService));
	}

	/// <summary>
	/// Policies come with the policies feature; a specialization comes with districts and its own
	/// milestone.
	/// </summary>
	public bool Unlocked(DistrictPolicies.Policies policy)
	{
		if (policy == DistrictPolicies.Policies.None)
		{
			return true;
		}
		if ((DistrictPolicies.Types)((int)policy >> 5) != DistrictPolicies.Types.Specialization)
		{
			return Unlocked(Feature.Policies);
		}
		UnlockController properties = m_properties;
		return Unlocked(Feature.Districts) && (properties == null || Unlocked(Entry(properties.m_SpecializationMilestones, (int)policy & 31)));
	}

	/// <summary>
	/// The first progression milestone not yet passed; null when all have passed.
	/// </summary>
	public MilestoneInfo GetCurrentMilestone()
	{
		UnlockController properties = m_properties;
		if (properties == null || properties.m_progressionMilestones == null)
		{
			return null;
		}
		for (int i = 0; i < properties.m_progressionMilestones.Length; i++)
		{
			MilestoneInfo milestone = properties.m_progressionMilestones[i];
			if ((object)milestone != null && !milestone.IsPassed())
			{
				return milestone;
			}
		}
		return null;
	}

	/// <summary>
	/// Checks the milestone; ignoring the threshold passes it whatever its progress.
	/// </summary>
	public int CheckMilestone(MilestoneInfo info, bool ignoreThreshold)
	{
		return CheckMilestone(info, ignoreThreshold, false);
	}

	/// <summary>
	/// Checks the milestone (forcing it passed or relocked when asked) and returns how many times
	/// it has passed. A milestone that passes here is announced on the main thread.
	/// </summary>
	public int CheckMilestone(MilestoneInfo info, bool forceUnlock, bool forceRelock)
	{
		if ((object)info == null)
		{
			return 0;
		}
		int before;
		int after;
		lock (m_checkLock)
		{
			before = info.GetPassCount();
			after = info.CheckPassed(forceUnlock, forceRelock).m_passedCount;
		}
		if (before == 0 && after != 0)
		{
			Announce(info);
		}
		else if (before != 0 && after == 0)
		{
			Announce(null);
		}
		return after;
	}

	/// <summary>
	/// Tells the listeners of m_milestonesUpdated now (main thread).
	/// </summary>
	public void MilestonesUpdated()
	{
		Action handler = m_milestonesUpdated;
		if (handler != null)
		{
			handler();
		}
	}

	public void ResetWrittenStatus()
	{
		foreach (MilestoneInfo milestone in AllMilestones())
		{
			milestone.ResetWrittenStatus();
		}
	}

	/// <summary>
	/// Clears every milestone; with writeStatus the ones a save restored keep their state.
	/// </summary>
	public void ResetMilestones(bool writeStatus)
	{
		lock (m_checkLock)
		{
			foreach (MilestoneInfo milestone in AllMilestones())
			{
				milestone.ResetImpl(1, true, writeStatus);
			}
		}
		Announce(null);
	}

	/// <summary>
	/// Checks every milestone again, so after a reset each one matches the city.
	/// </summary>
	public void FixMilestones()
	{
		foreach (MilestoneInfo milestone in AllMilestones())
		{
			CheckMilestone(milestone, false, false);
		}
		Announce(null);
	}

	public void UnlockAllProgressionMilestones()
	{
		UnlockController properties = m_properties;
		if (properties != null && properties.m_progressionMilestones != null)
		{
			for (int i = 0; i < properties.m_progressionMilestones.Length; i++)
			{
				CheckMilestone(properties.m_progressionMilestones[i], true, false);
			}
		}
	}

	/// <summary>
	/// Unique buildings that are not wonders (landmarks).
	/// </summary>
	public void UnlockAllMonumentMilestones()
	{
		UnlockBuildingMilestones(info => info.m_buildingAI is MonumentAI && !info.m_buildingAI.IsWonder());
	}

	public void UnlockAllWonderMilestones()
	{
		UnlockBuildingMilestones(info => info.m_buildingAI != null && info.m_buildingAI.IsWonder());
	}

	/// <summary>
	/// The milestones of the given area buildings (pedestrian zone unlockables).
	/// </summary>
	public void UnlockAllAreaBuildingMilestones(List<BuildingInfo> buildings)
	{
		if (buildings == null)
		{
			return;
		}
		for (int i = 0; i < buildings.Count; i++)
		{
			if (buildings[i] != null)
			{
				CheckMilestone(buildings[i].m_UnlockMilestone, true, false);
			}
		}
	}

	public void UnlockFishingBuildings()
	{
		UnlockBuildingMilestones(info => info.m_class != null && info.m_class.m_service == ItemClass.Service.Fishing);
		CheckMilestone(Entry(m_properties?.m_FeatureMilestones, (int)Feature.Fishing), true, false);
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		uint frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		if (frame == m_lastCheckFrame || frame % kCheckInterval != 0)
		{
			return;
		}
		m_lastCheckFrame = frame;
		foreach (MilestoneInfo milestone in CheckedMilestones())
		{
			CheckMilestone(milestone, false, false);
		}
	}

	/// <summary>
	/// Starts the milestones for the new session: a save's progress is handed to the milestones of
	/// that name, and what no save wrote is cleared.
	/// </summary>
	public override void UpdateData(SimulationManager.UpdateMode mode)
	{
		base.UpdateData(mode);
		bool keepLoaded = mode == SimulationManager.UpdateMode.LoadGame || mode == SimulationManager.UpdateMode.NewScenarioFromGame || mode == SimulationManager.UpdateMode.LoadScenario || mode == SimulationManager.UpdateMode.NewGameFromScenario || mode == SimulationManager.UpdateMode.UpdateScenarioFromGame;
		lock (m_checkLock)
		{
			ResetWrittenStatus();
			if (keepLoaded)
			{
				foreach (MilestoneInfo milestone in AllMilestones())
				{
					MilestoneInfo.Data data;
					if (m_loadedData.TryGetValue(milestone.name, out data))
					{
						milestone.SetData(data);
					}
				}
			}
			m_loadedData.Clear();
			foreach (MilestoneInfo milestone in AllMilestones())
			{
				milestone.ResetImpl(1, true, keepLoaded);
			}
		}
	}

	/// <summary>
	/// Once every manager holds the loaded city, each milestone is checked against it quietly (no
	/// unlock notices for what the city already had).
	/// </summary>
	public override void LateUpdateData(SimulationManager.UpdateMode mode)
	{
		base.LateUpdateData(mode);
		lock (m_checkLock)
		{
			foreach (MilestoneInfo milestone in CheckedMilestones())
			{
				milestone.CheckPassed(false, false);
			}
		}
		Announce(null);
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// Saves each milestone's progress under its name, so a save loads whatever order the level
	/// lists them in.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			UnlockManager instance = Singleton<UnlockManager>.instance;
			List<MilestoneInfo> milestones = new List<MilestoneInfo>(instance.AllMilestones());
			s.WriteInt32(milestones.Count);
			for (int i = 0; i < milestones.Count; i++)
			{
				s.WriteUniqueString(milestones[i].name);
				s.WriteObject(milestones[i].GetData());
			}
		}

		public void Deserialize(DataSerializer s)
		{
			UnlockManager instance = Singleton<UnlockManager>.instance;
			lock (instance.m_checkLock)
			{
				instance.m_loadedData.Clear();
				int count = s.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = s.ReadUniqueString();
					MilestoneInfo.Data data = s.ReadObject<MilestoneInfo.Data>();
					if (data != null)
					{
						instance.m_loadedData[name] = data;
					}
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	/// <summary>
	/// Every milestone the level and the scenario name, each once (shared ones appear in several
	/// lists).
	/// </summary>
	private IEnumerable<MilestoneInfo> AllMilestones()
	{
		HashSet<MilestoneInfo> seen = new HashSet<MilestoneInfo>();
		UnlockController properties = m_properties;
		if (properties != null)
		{
			foreach (MilestoneInfo milestone in Each(seen, properties.m_FeatureMilestones))
			{
				yield return milestone;
			}
			foreach (MilestoneInfo milestone in Each(seen, properties.m_ServiceMilestones))
			{
				yield return milestone;
			}
			foreach (MilestoneInfo milestone in Each(seen, properties.m_SubServiceMilestones))
			{
				yield return milestone;
			}
			foreach (MilestoneInfo milestone in Each(seen, properties.m_SpecializationMilestones))
			{
				yield return milestone;
			}
			foreach (MilestoneInfo milestone in Each(seen, properties.m_progressionMilestones))
			{
				yield return milestone;
			}
		}
		foreach (MilestoneInfo milestone in Each(seen, m_scenarioTriggers))
		{
			yield return milestone;
		}
	}

	/// <summary>
	/// The milestones the step checks: this manager's, then the unlock milestones of the loaded
	/// buildings (BuildingManager resets and saves those).
	/// </summary>
	private IEnumerable<MilestoneInfo> CheckedMilestones()
	{
		HashSet<MilestoneInfo> seen = new HashSet<MilestoneInfo>();
		foreach (MilestoneInfo milestone in AllMilestones())
		{
			seen.Add(milestone);
			yield return milestone;
		}
		int count = PrefabCollection<BuildingInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			BuildingInfo info = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
			if (info != null && (object)info.m_UnlockMilestone != null && seen.Add(info.m_UnlockMilestone))
			{
				yield return info.m_UnlockMilestone;
			}
		}
	}

	private static IEnumerable<MilestoneInfo> Each(HashSet<MilestoneInfo> seen, MilestoneInfo[] milestones)
	{
		if (milestones == null)
		{
			yield break;
		}
		for (int i = 0; i < milestones.Length; i++)
		{
			if ((object)milestones[i] != null && seen.Add(milestones[i]))
			{
				yield return milestones[i];
			}
		}
	}

	private static MilestoneInfo Entry(MilestoneInfo[] milestones, int index)
	{
		return (milestones != null && index >= 0 && index < milestones.Length) ? milestones[index] : null;
	}

	private void UnlockBuildingMilestones(Predicate<BuildingInfo> match)
	{
		int count = PrefabCollection<BuildingInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			BuildingInfo info = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
			if (info != null && match(info))
			{
				CheckMilestone(info.m_UnlockMilestone, true, false);
			}
		}
	}

	/// <summary>
	/// Hands the news to the main thread: the milestone that passed (if any), then the general
	/// update.
	/// </summary>
	private void Announce(MilestoneInfo passed)
	{
		ThreadHelper.dispatcher.Dispatch(delegate
		{
			if ((object)passed != null)
			{
				Action<MilestoneInfo> handler = EventMilestoneUnlocked;
				if (handler != null)
				{
					handler(passed);
				}
			}
			MilestonesUpdated();
		});
	}
}
