/*
 * Runs the single stock exchange building, recording its ID in a static field that all instances
 * share so static members can read that building's state. CreateBuilding and BuildingLoaded set
 * the ID, and ReleaseBuilding clears it and resets all investments. On each production step,
 * ProduceGoods spreads the tax-bonus resource around the building, refreshes the static bonus
 * value and raises guide hints. The level and the upgrade figures are read from the AI of the
 * recorded building's prefab, not from the building record.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using System;
using UnityEngine;

public class StockExchangeAI : MonumentAI
{
	/// <summary>
	/// GetLevel returns None when no exchange is recorded or the recorded building's AI is not a
	/// StockExchangeAI.
	/// </summary>
	public enum Level
	{
		None,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5
	}

	public StockExchangeAI.Level m_level;

	/// <summary>
	/// Zero means no exchange is recorded. Whichever building was last created or loaded overwrites
	/// it.
	/// </summary>
	private static ushort m_buildingID;

	public float m_taxBonusRadius = 500f;

	public int m_taxBonus = 10;

	public int m_earnForUpgrade = 5000;

	public int m_upgradePrice = 20000;

	private static int sTaxBonus = 0;
	/// <summary>
	/// The stored value outlives a disabled period. For example, a stored 10 reads as 0 while
	/// production rate is 0, then as 10 again once production resumes.
	/// </summary>
	public static int taxBonus
	{
		get
		{
			return isEnabled ? sTaxBonus : 0;
		}
		set
		{
			sTaxBonus = value;
		}
	}

	public static bool isExisted => m_buildingID != 0;

	/// <summary>
	/// Enabled needs all three conditions: a recorded building, a positive production rate and no
	/// fatal problem on that building.
	/// </summary>
	public static bool isEnabled => isExisted
		&& Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_buildingID].m_productionRate > 0
		&& !Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_buildingID].m_problems.IsFatal;

	public static ushort buildingID
	{
		get
		{
			return m_buildingID;
		}
		set
		{
			// The bonus resets only when the ID actually changes. CreateBuilding, ReleaseBuilding
			// and BuildingLoaded write the field directly, so they skip this reset.
			if (value != m_buildingID)
			{
				m_buildingID = value;
				taxBonus = 0;
			}
			 
		}
	}


	public bool canBeUpdated
	{
		get
		{
			// A threshold of -1 means no further upgrade. Otherwise investment earnings are
			// compared with the threshold; with the default 5000, earnings of 5000 give true.
			return m_earnForUpgrade != -1 && Singleton<EconomyManager>.instance.moneyEarnedFromInvestments >= m_earnForUpgrade;
		}
	}

	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		m_buildingID = buildingID;
		Singleton<DistrictManager>.instance.m_stockExchangeNotUsed.Disable();
		base.CreateBuilding(buildingID, ref data);
		GuideController properties = Singleton<GuideManager>.instance.m_properties;
		if (properties != null)
		{
			Singleton<BuildingManager>.instance.m_mainBuildingPlaced.Activate(properties.m_stockExchangePlaced);
		}
	}

	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		// Only releasing the recorded exchange clears the ID and investments, so releasing any
		// other building leaves that state alone.
		if (m_buildingID == buildingID)
		{
			m_buildingID = 0;
			Singleton<EconomyManager>.instance.ResetAllInvestments();
		}
		base.ReleaseBuilding(buildingID, ref data);
	}

	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		m_buildingID = buildingID;
		// Restores the static bonus from this prefab's setting at load time, so it is available
		// before the first ProduceGoods step.
		taxBonus = m_taxBonus;
		base.BuildingLoaded(buildingID, ref data, version);
	}

	public static StockExchangeAI.Level GetLevel()
	{
		if (m_buildingID != 0)
		{
			BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)m_buildingID].Info;
			if (info != null)
			{
				StockExchangeAI stockExchangeAI = info.m_buildingAI as StockExchangeAI;
				if (stockExchangeAI != null)
				{
					return stockExchangeAI.m_level;
				}
			}
		}
		return StockExchangeAI.Level.None;
	}

	public static int GetMoneyNeededForNextLevel()
	{
		if (m_buildingID != 0)
		{
			// Unlike GetLevel, this reads Info without a null check.
			StockExchangeAI stockExchangeAI = (Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)m_buildingID].Info.m_buildingAI as StockExchangeAI);
			if (stockExchangeAI != null)
			{
				return stockExchangeAI.m_earnForUpgrade;
			}
		}
		// -1 signals that there is no exchange or that its AI is not a StockExchangeAI, the same
		// sentinel canBeUpdated treats as no upgrade.
		return -1;
	}

	public static int GetUpgradeCostForNextLevel()
	{
		if (m_buildingID != 0)
		{
			StockExchangeAI stockExchangeAI = (Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)m_buildingID].Info.m_buildingAI as StockExchangeAI);
			if (stockExchangeAI != null)
			{
				return stockExchangeAI.m_upgradePrice;
			}
		}
		return -1;
	}

	public override bool CanBeBuiltOnlyOnce()
	{
		return true;
	}

	protected override bool HasBeenBuilt()
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		FastList<ushort> serviceBuildings = instance.GetServiceBuildings(m_info.m_class.m_service);
		for (int i = 0; i < serviceBuildings.m_size; i++)
		{
			ushort num = serviceBuildings.m_buffer[i];
			// A building counts only if it has the Created flag and a StockExchangeAI. Other
			// buildings of the same service are ignored.
			if ((instance.m_buildings.m_buffer[(int)num].m_flags & Building.Flags.Created) != 0 && instance.m_buildings.m_buffer[(int)num].Info.m_buildingAI is StockExchangeAI)
			{
				return true;
			}
		}
		return base.HasBeenBuilt();
	}

	public override void PlacementSucceeded()
	{
		BuildingTypeGuide stockExchangeNotUsed = Singleton<BuildingManager>.instance.m_stockExchangeNotUsed;
		if (stockExchangeNotUsed != null)
		{
			stockExchangeNotUsed.Disable();
		}
	}

	public override void UpdateGuide(GuideController guideController)
	{
		if (m_info.m_UnlockMilestone != null && m_info.m_UnlockMilestone.IsPassed() && !HasBeenBuilt())
		{
			int constructionCost = GetConstructionCost();
			// PeekResource returning the full cost means the construction budget can cover the
			// building without spending anything. Only then is the hint shown.
			if (Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, constructionCost) == constructionCost)
			{
				BuildingTypeGuide stockExchangeNotUsed = Singleton<BuildingManager>.instance.m_stockExchangeNotUsed;
				if (stockExchangeNotUsed != null)
				{
					stockExchangeNotUsed.Activate(guideController.m_stockExchangeNotUsed, m_info);
				}
			}
		}
	}

	public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		mode = InfoManager.InfoMode.Financial;
		subMode = InfoManager.SubInfoMode.Default;
	}

	public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		if (infoMode != InfoManager.InfoMode.Financial)
		{
			return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
		}
		// In the financial view's default sub-mode the colour follows the Active flag. Other
		// financial sub-modes get the neutral colour.
		if (subInfoMode == InfoManager.SubInfoMode.Default)
		{
			if ((data.m_flags & Building.Flags.Active) != Building.Flags.None)
			{
				return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_activeColor;
			}
			return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_inactiveColor;
		}
		else
		{
			return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
		}
	}

	protected override void ProduceGoods(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, int productionRate, int finalProductionRate, ref Citizen.BehaviourData behaviour, int aliveWorkerCount, int totalWorkerCount, int workPlaceCount, int aliveVisitorCount, int totalVisitorCount, int visitPlaceCount)
	{
		// A zero or negative m_taxBonus clears the static bonus. Otherwise the bonus is stored
		// even while disabled, because the taxBonus getter masks it.
		if (m_taxBonus > 0)
		{
			if (m_taxBonusRadius > 0f && isEnabled)
			{
				// The emitted amount is finalProductionRate, spread over m_taxBonusRadius around
				// the building's position.
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.TaxBonus, finalProductionRate, buildingData.m_position, m_taxBonusRadius);
			}
			taxBonus = m_taxBonus;
		}
		else
		{
			taxBonus = 0;
		}

		GuideController properties = Singleton<GuideManager>.instance.m_properties;
		if (properties != null)
		{
			Singleton<BuildingManager>.instance.m_stockExchangePlaced.Activate(properties.m_stockExchangePlaced);
			if (canBeUpdated)
			{
				// The upgrade hint is raised once canBeUpdated holds, meaning investment earnings
				// have reached m_earnForUpgrade.
				Singleton<BuildingManager>.instance.m_stockExchangeNotUpgraded.Activate(properties.m_stockExchangeNotUpgraded, buildingID);
			}
		}
		base.ProduceGoods(buildingID, ref buildingData, ref frameData, productionRate, finalProductionRate, ref behaviour, aliveWorkerCount, totalWorkerCount, workPlaceCount, aliveVisitorCount, totalVisitorCount, visitPlaceCount);
	}

	public void LevelUp(ushort buildingID)
	{
		// The price is multiplied by 100 before being charged. With the default 20000, 2,000,000
		// is fetched from the construction resource before the upgrade is requested.
		Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, m_upgradePrice * 100, m_info.m_class);
		Singleton<BuildingManager>.instance.UpgradeBuilding(buildingID, false);
	}

	public override ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
	{
		return new ImmaterialResourceManager.ResourceData[]
		{
			new ImmaterialResourceManager.ResourceData()
			{
				// Entertainment and noise radii drop to 0 when their accumulation is 0. The
				// tax-bonus radius is always listed in full, whether or not the exchange is
				// enabled.
				m_resource = ImmaterialResourceManager.Resource.Entertainment,
				m_radius = ((this.GetEntertainmentAccumulation(buildingID, ref data) != 0) ? this.m_entertainmentRadius : 0f)
			},
			new ImmaterialResourceManager.ResourceData()
			{
				m_resource = ImmaterialResourceManager.Resource.NoisePollution,
				m_radius = ((this.m_noiseAccumulation != 0) ? this.m_noiseRadius : 0f)
			},
			new ImmaterialResourceManager.ResourceData()
			{
				m_resource = ImmaterialResourceManager.Resource.TaxBonus,
				m_radius = this.m_taxBonusRadius
			}
		};
	}
}
