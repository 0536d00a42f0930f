/*
 * Measures one city statistic chosen by m_type, such as a facility count, stock exchange state,
 * passenger averages or the city vehicle count, against m_targetCount. CheckPassed reads the
 * statistic from the relevant manager, caps it at the target and marks the milestone passed on
 * reaching it. GetProgress and GetLocalizedProgressImpl read the stored value for the UI.
 */
using System;
using ColossalFramework;
using UnityEngine;

public class InvestmentMilestone : MilestoneInfo
{
	/// <summary>
	/// Although declared as flags, the switch in CheckPassed matches single values only, so a
	/// combined value reaches the default case and counts 0.
	/// </summary>
	[Flags]
	public enum InvestmentType
	{
		HealthSector = 1,
		DeathSector = 2,
		GeneralIndustrySector = 4,
		FarmingIndustrySector = 8,
		ForestryIndustrySector = 0x10,
		OreIndustrySector = 0x20,
		OilIndustrySector = 0x40,
		StockLevel = 0x80,
		AirplanePassengers = 0x100,
		ShipPassengers = 0x200,
		CarsCount = 0x400,
		StockIsWorking = 0x800
	}

	public uint m_targetCount;

	public InvestmentType m_type;

	public override Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		if (data.m_passedCount != 0 && !m_canRelock)
		{
			return data;
		}
		if (forceUnlock)
		{
			data.m_progress = m_targetCount;
			data.m_passedCount = Mathf.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			uint count;
			// The facility counts are read from entry 0 of the district buffer.
			switch (m_type)
			{
			case InvestmentType.HealthSector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetHospitalCount();
				break;
			case InvestmentType.DeathSector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetCemetery();
				break;
			case InvestmentType.GeneralIndustrySector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetGenericIndustryArea();
				break;
			case InvestmentType.FarmingIndustrySector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetFarmingIndustryArea();
				break;
			case InvestmentType.ForestryIndustrySector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetForestryIndustryArea();
				break;
			case InvestmentType.OreIndustrySector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetOreIndustryArea();
				break;
			case InvestmentType.OilIndustrySector:
				count = (uint)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetOilIndustryArea();
				break;
			case InvestmentType.StockLevel:
				// The level is 0 when no stock exchange exists.
				count = ((!StockExchangeAI.isExisted) ? 0u : ((uint)StockExchangeAI.GetLevel()));
				break;
			case InvestmentType.AirplanePassengers:
			{
				TransportManager transportManager = Singleton<TransportManager>.instance;
				// Resident and tourist averages are added together, read from slot 4 of the
				// passenger stats; the ship case uses slot 3.
				count = transportManager.m_passengers[4].m_residentPassengers.m_averageCount + transportManager.m_passengers[4].m_touristPassengers.m_averageCount;
				break;
			}
			case InvestmentType.ShipPassengers:
			{
				TransportManager transportManager = Singleton<TransportManager>.instance;
				count = transportManager.m_passengers[3].m_residentPassengers.m_averageCount + transportManager.m_passengers[3].m_touristPassengers.m_averageCount;
				break;
			}
			case InvestmentType.CarsCount:
				count = Singleton<VehicleManager>.instance.cityVehicleCount;
				break;
			case InvestmentType.StockIsWorking:
				// Gives 1 or 0, so a target of 1 passes once the exchange is enabled.
				count = (StockExchangeAI.isEnabled ? 1u : 0u);
				break;
			default:
				count = 0u;
				break;
			}
			// Capped at the target, so passing means the statistic has reached the target.
			data.m_progress = Math.Min(m_targetCount, count);
			data.m_passedCount = ((data.m_progress == m_targetCount) ? 1 : 0);
		}
		return data;
	}

	public override float GetProgress()
	{
		Data data = m_data;
		if (data == null)
		{
			return 0f;
		}
		if (data.m_passedCount != 0)
		{
			return 1f;
		}
		// A target of 0 leaves the fraction at 1.
		float progress = 1f;
		if (m_targetCount != 0)
		{
			progress = Mathf.Min(progress, Mathf.Clamp01((float)data.m_progress / (float)m_targetCount));
		}
		return progress;
	}

	/// <summary>
	/// Sets only the range and a "progress / target" text on the given row; it never adds to
	/// subProgress and leaves the description, passed flag and current value as they were.
	/// </summary>
	public override void GetLocalizedProgressImpl(int targetCount, ref ProgressInfo info, FastList<ProgressInfo> subProgress)
	{
		info.m_min = 0f;
		info.m_max = m_targetCount;
		info.m_progress = $"{GetData().m_progress} / {m_targetCount}";
	}
}
