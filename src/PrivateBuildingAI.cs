using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// A zoned building: its homes, jobs and visitor places follow from its level and lot, and it
/// levels up by rebuilding itself as a building of the next level of its zone.
/// </summary>
public class PrivateBuildingAI : CommonBuildingAI
{
	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		base.CreateBuilding(buildingID, ref data);
		EnsurePlaces(buildingID, ref data);
	}

	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		base.BuildingLoaded(buildingID, ref data, version);
		EnsurePlaces(buildingID, ref data);
	}

	/// <summary>
	/// The rebuilt building keeps its people and gets the places of its new level.
	/// </summary>
	public override void BuildingUpgraded(ushort buildingID, ref Building data)
	{
		base.BuildingUpgraded(buildingID, ref data);
		EnsurePlaces(buildingID, ref data);
	}

	private void EnsurePlaces(ushort buildingID, ref Building data)
	{
		ItemClass.Level level = (ItemClass.Level)data.m_level;
		Randomizer r = new Randomizer(buildingID);
		int width = data.Width;
		int length = data.Length;
		int homeCount = CalculateHomeCount(level, r, width, length);
		CalculateWorkplaceCount(level, r, width, length, out int level0, out int level1, out int level2, out int level3);
		int visitCount = CalculateVisitplaceCount(level, r, width, length);
		EnsureCitizenUnits(buildingID, ref data, homeCount, level0 + level1 + level2 + level3, visitCount, 0);
	}

	/// <summary>
	/// Counts the building's workers (alive and all) and its jobs, asks for the missing workers,
	/// and gives the rate the building can work at: the share of its jobs filled (full without
	/// jobs).
	/// </summary>
	protected int HandleWorkers(ushort buildingID, ref Building buildingData, ref Citizen.BehaviourData behaviour, ref int aliveWorkerCount, ref int totalWorkerCount, ref int workPlaceCount)
	{
		CalculateWorkplaceCount((ItemClass.Level)buildingData.m_level, new Randomizer(buildingID), buildingData.Width, buildingData.Length, out int level0, out int level1, out int level2, out int level3);
		workPlaceCount = level0 + level1 + level2 + level3;
		GetWorkBehaviour(buildingID, ref buildingData, ref behaviour, ref aliveWorkerCount, ref totalWorkerCount);
		HandleWorkPlaces(buildingID, ref buildingData, level0, level1, level2, level3, ref behaviour, aliveWorkerCount, totalWorkerCount);
		if (workPlaceCount == 0)
		{
			return 100;
		}
		return Mathf.Clamp(aliveWorkerCount * 100 / workPlaceCount, 0, 100);
	}

	/// <summary>
	/// Households on the lot; a building of no zone has none.
	/// </summary>
	public virtual int CalculateHomeCount(ItemClass.Level level, Randomizer r, int width, int length)
	{
		return 0;
	}

	public virtual int CalculateVisitplaceCount(ItemClass.Level level, Randomizer r, int width, int length)
	{
		return 0;
	}

	/// <summary>
	/// Jobs on the lot by the education they ask for (level0 none ... level3 the highest).
	/// </summary>
	public virtual void CalculateWorkplaceCount(ItemClass.Level level, Randomizer r, int width, int length, out int level0, out int level1, out int level2, out int level3)
	{
		level0 = 0;
		level1 = 0;
		level2 = 0;
		level3 = 0;
	}

	/// <summary>
	/// Goods the building makes at full rate.
	/// </summary>
	public virtual int CalculateProductionCapacity(ItemClass.Level level, Randomizer r, int width, int length)
	{
		return 0;
	}

	/// <summary>
	/// What the building takes and gives per step at a production rate (0 to 100).
	/// </summary>
	public virtual void GetConsumptionRates(ItemClass.Level level, Randomizer r, int productionRate, out int electricityConsumption, out int waterConsumption, out int sewageAccumulation, out int garbageAccumulation, out int incomeAccumulation, out int mailAccumulation)
	{
		electricityConsumption = 0;
		waterConsumption = 0;
		sewageAccumulation = 0;
		garbageAccumulation = 0;
		incomeAccumulation = 0;
		mailAccumulation = 0;
	}

	public virtual void GetPollutionRates(ItemClass.Level level, int productionRate, DistrictPolicies.CityPlanning cityPlanningPolicies, out int groundPollution, out int noisePollution)
	{
		groundPollution = 0;
		noisePollution = 0;
	}

	/// <summary>
	/// Why the building does or does not level up, and how far it is (0 to 1).
	/// </summary>
	public virtual string GetLevelUpInfo(ushort buildingID, ref Building data, out float progress)
	{
		progress = data.m_levelUpProgress / 255f;
		if (GetUpgradeInfo(buildingID, ref data) == null)
		{
			progress = 0f;
			return Locale.Get("LEVELUP_IMPOSSIBLE");
		}
		return Locale.Get("LEVELUP_NOTENOUGH");
	}

	public override string GetLocalizedStatus(ushort buildingID, ref Building data)
	{
		if ((data.m_flags & (Building.Flags.Completed | Building.Flags.Collapsed | Building.Flags.Abandoned)) == Building.Flags.Completed)
		{
			return GetLocalizedStatusActive(buildingID, ref data);
		}
		if ((data.m_flags & Building.Flags.Abandoned) != 0)
		{
			return Locale.Get("BUILDING_STATUS_ABANDONED");
		}
		if ((data.m_flags & Building.Flags.Upgrading) != 0)
		{
			return Locale.Get("BUILDING_STATUS_UPGRADING");
		}
		return base.GetLocalizedStatus(buildingID, ref data);
	}

	protected virtual string GetLocalizedStatusActive(ushort buildingID, ref Building data)
	{
		return Locale.Get("BUILDING_STATUS_DEFAULT");
	}

	/// <summary>
	/// A building of the next level of the same zone, lot and style, chosen by the building's
	/// id so the choice holds for the whole upgrade.
	/// </summary>
	public override BuildingInfo GetUpgradeInfo(ushort buildingID, ref Building data)
	{
		if (data.m_level >= (int)ItemClass.Level.Level5)
		{
			return null;
		}
		Randomizer r = new Randomizer(buildingID * 5 + data.m_level);
		ItemClass.Level level = (ItemClass.Level)(data.m_level + 1);
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		byte district = districtManager.GetDistrict(data.m_position);
		ushort style = districtManager.m_districts.m_buffer[district].m_Style;
		BuildingInfo info = Singleton<BuildingManager>.instance.GetRandomBuildingInfo(ref r, m_info.m_class.m_service, m_info.m_class.m_subService, level, data.Width, data.Length, m_info.m_zoningMode, style);
		return (info != m_info) ? info : null;
	}

	/// <summary>
	/// The building starts rebuilding itself as its upgrade; BuildingCompleted ends it.
	/// </summary>
	protected void StartUpgrading(ushort buildingID, ref Building buildingData)
	{
		Building.Flags oldFlags = buildingData.m_flags;
		buildingData.m_flags = (buildingData.m_flags & ~(Building.Flags.Completed | Building.Flags.LevelUpEducation | Building.Flags.LevelUpLandValue)) | Building.Flags.Upgrading;
		BuildingManager manager = Singleton<BuildingManager>.instance;
		manager.UpdateBuildingRenderer(buildingID, true);
		manager.UpdateFlags(buildingID, oldFlags ^ buildingData.m_flags);
	}

	/// <summary>
	/// An upgrade that has risen fully becomes the new building, one level up.
	/// </summary>
	protected override void BuildingCompleted(ushort buildingID, ref Building buildingData)
	{
		if ((buildingData.m_flags & Building.Flags.Upgrading) != 0)
		{
			BuildingInfo upgradeInfo = GetUpgradeInfo(buildingID, ref buildingData);
			buildingData.m_flags &= ~Building.Flags.Upgrading;
			if ((object)upgradeInfo != null)
			{
				buildingData.m_level = (byte)Mathf.Max(buildingData.m_level + 1, (int)upgradeInfo.m_class.m_level);
				buildingData.m_levelUpProgress = 0;
				Singleton<BuildingManager>.instance.UpdateBuildingInfo(buildingID, upgradeInfo);
				upgradeInfo.m_buildingAI.BuildingUpgraded(buildingID, ref buildingData);
			}
		}
		base.BuildingCompleted(buildingID, ref buildingData);
	}
}
