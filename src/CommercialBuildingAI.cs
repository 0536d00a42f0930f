/*
 * Simulates commercial zoned buildings. It sizes each building's stock and cash stores from lot
 * area and level, moves stock through them on every active step, and books income and tax. It also
 * tracks happiness and problem notifications, and decides when a building levels up or is
 * demolished because its district policies do not match. Three per-building buffers carry the
 * shared state: m_customBuffer1 holds incoming material, m_customBuffer2 holds stock that shoppers
 * draw down, and m_cashBuffer holds takings. Capacities are never stored; they are recomputed from
 * CalculateVisitplaceCount seeded with the building ID, so they stay the same for a given
 * building, size and level. CheckBuildingLevel packs its results into m_levelUpProgress, and
 * GetLevelUpInfo decodes that byte for display.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using ICities;
using UnityEngine;

public class CommercialBuildingAI : PrivateBuildingAI
{
	/// <summary>
	/// The base access flags are OR-ed with the cargo truck and bank truck categories, so nothing
	/// the base class requires is dropped.
	/// </summary>
	public override VehicleInfo.VehicleCategory GetRequiredVehicleAccess(ushort buildingAI, ref Building data)
	{
		return base.GetRequiredVehicleAccess(buildingAI, ref data) | VehicleInfo.VehicleCategory.CargoTruck | VehicleInfo.VehicleCategory.BankTruck;
	}

	/// <summary>
	/// Validates the prefab after base initialization. The incoming resource must be one of the
	/// listed raw or processed materials, or None for a building that takes no deliveries. The
	/// prefab's service must be Commercial. Either violation throws a PrefabException naming the
	/// offending value.
	/// </summary>
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		switch (this.m_incomingResource) {
		case TransferManager.TransferReason.Goods:
		case TransferManager.TransferReason.Food:
		case TransferManager.TransferReason.Lumber:
		case TransferManager.TransferReason.Oil:
		case TransferManager.TransferReason.Ore:
		case TransferManager.TransferReason.Logs:
		case TransferManager.TransferReason.Grain:
		case TransferManager.TransferReason.Coal:
		case TransferManager.TransferReason.Petrol:
		case TransferManager.TransferReason.None:
			break;
		default:
			throw new PrefabException(this.m_info, "Invalid incoming resource (" + this.m_incomingResource.ToString() + ")");
		}
		if (this.m_info.m_class.m_service != ItemClass.Service.Commercial) {
			throw new PrefabException(this.m_info, "CommercialBuildingAI used with other service type (" + this.m_info.m_class.m_service + ")");
		}
	}

	/// <summary>
	/// Picks the overlay color for each info view. Most branches fall back to the neutral color
	/// when ShowConsumption is false. Modes not handled here go to the base class.
	/// </summary>
	public override Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		switch (infoMode) {
		case InfoManager.InfoMode.BuildingLevel:
			if (this.ShowConsumption(buildingID, ref data)) {
				Color b = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[4];
				Color b2 = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[5];
				// Blends the two zone colors at indices 4 and 5 evenly, then halves the brightness
				// of the result.
				Color b3 = Color.Lerp(b, b2, 0.5f) * 0.5f;
				if (this.m_info.m_class.isCommercialLowGeneric || this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
					// Generic low, generic high and wall-to-wall buildings fade from neutral
					// toward that color as their level rises. t grows by 0.333 per m_level step,
					// so m_level 2 gives t = 0.999, almost the full shade. Specialized types get
					// the full shade at once.
					return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, b3, 0.333f + (float)data.m_level * 0.333f);
				}
				return b3;
			}
			else {
				return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
			}
		case InfoManager.InfoMode.Connections:
			// The Connections view colors only the default sub-mode. A building shows its resource
			// color when either this period's or the last period's import counter is non-zero.
			if (this.ShowConsumption(buildingID, ref data) && subInfoMode == InfoManager.SubInfoMode.Default) {
				TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
				if (incomingTransferReason != TransferManager.TransferReason.None) {
					if (data.m_tempImport != 0 || data.m_finalImport != 0) {
						return Singleton<TransferManager>.instance.m_properties.m_resourceColors[(int)incomingTransferReason];
					}
				}
				int num;
				// For pedestrian-zone reasons, the park's own import counters at the index
				// returned in num decide the color, so goods routed through the park still light
				// up the building.
				if (DistrictPark.IsPedestrianReason(incomingTransferReason, out num)) {
					byte park = Singleton<DistrictManager>.instance.GetPark(data.m_position);
					if (park != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsPedestrianZone) {
						if (Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_tempImport[num] != 0 || Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_finalImport[num] != 0) {
							return Singleton<TransferManager>.instance.m_properties.m_resourceColors[(int)incomingTransferReason];
						}
					}
				}
			}
			return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
		case InfoManager.InfoMode.Tourism:
			if (this.ShowConsumption(buildingID, ref data)) {
				if (subInfoMode == InfoManager.SubInfoMode.Default) {
					// m_tempExport and m_finalExport hold tourist counts (see the end of
					// SimulationStepActive). The larger of the two sets the tourism shade.
					if (data.m_tempExport != 0 || data.m_finalExport != 0) {
						return CommonBuildingAI.GetTourismColor((int)Mathf.Max((int)data.m_tempExport, (int)data.m_finalExport));
					}
					return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
				else {
					if (subInfoMode != InfoManager.SubInfoMode.WaterPower) {
						return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
					}
					DistrictManager instance = Singleton<DistrictManager>.instance;
					byte district = instance.GetDistrict(data.m_position);
					DistrictPolicies.CityPlanning cityPlanningPolicies = instance.m_districts.m_buffer[(int)district].m_cityPlanningPolicies;
					DistrictPolicies.Taxation taxationPolicies = instance.m_districts.m_buffer[(int)district].m_taxationPolicies;
					int taxRate = this.GetTaxRate(buildingID, ref data, taxationPolicies);
					int num2;
					int num3;
					// Recomputes attractiveness as the simulation would. m_adults holds the last
					// final production rate written by SimulationStepActive, and it is scaled by
					// 100 here. The Randomizer is seeded with the building ID, so its rounding
					// draws repeat and the color stays stable between frames.
					this.GetAccumulation(new Randomizer((int)buildingID), data.m_adults * 100, taxRate, cityPlanningPolicies, taxationPolicies, out num2, out num3);
					if (num3 != 0) {
						return CommonBuildingAI.GetAttractivenessColor(num3);
					}
					return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
			}
			else {
				return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
			}
		case InfoManager.InfoMode.Financial:
			if (subInfoMode == InfoManager.SubInfoMode.WaterPower) {
				int illegalValue;
				Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(ImmaterialResourceManager.Resource.CashCollecting, data.m_position, out illegalValue);
				// Reads local cash-collecting coverage. A reading of 0 gives the negative color,
				// 100 or more gives the target color, and 50 lands halfway.
				return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColorB, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Mathf.Clamp01((float)illegalValue * 0.01f));
			}
			return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
		default:
			return base.GetColor(buildingID, ref data, infoMode, subInfoMode);
		}
	}

	public override int GetResourceRate(ushort buildingID, ref Building data, NaturalResourceManager.Resource resource)
	{
		return base.GetResourceRate(buildingID, ref data, resource);
	}

	public override int GetResourceRate(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource)
	{
		return base.GetResourceRate(buildingID, ref data, resource);
	}

	/// <summary>
	/// Reports private income capacity from lot area alone, not from live production.
	/// </summary>
	public override int GetResourceRate(ushort buildingID, ref Building data, EconomyManager.Resource resource)
	{
		if (resource == EconomyManager.Resource.PrivateIncome) {
			int width = (int)data.Width;
			int length = (int)data.Length;
			int num = width * length;
			// Because 100 * num is always a multiple of 100, the +99 never rounds anything up, so
			// productionRate equals the area. A 4x3 lot gives 12 and returns 1200.
			int productionRate = (100 * num + 99) / 100;
			return productionRate * 100;
		}
		return base.GetResourceRate(buildingID, ref data, resource);
	}

	/// <summary>
	/// Returns the negated lot area (for example -12 for a 4x3 lot). The sign matches the water
	/// rate below; garbage is reported as a positive area.
	/// </summary>
	public override int GetElectricityRate(ushort buildingID, ref Building data)
	{
		int width = (int)data.Width;
		int length = (int)data.Length;
		int num = width * length;
		int productionRate = (100 * num + 99) / 100;
		return -productionRate;
	}

	public override int GetWaterRate(ushort buildingID, ref Building data)
	{
		int width = (int)data.Width;
		int length = (int)data.Length;
		int num = width * length;
		int productionRate = (100 * num + 99) / 100;
		return -productionRate;
	}

	/// <summary>
	/// The same area formula as above, returned positive; a 4x3 lot yields 12.
	/// </summary>
	public override int GetGarbageRate(ushort buildingID, ref Building data)
	{
		int width = (int)data.Width;
		int length = (int)data.Length;
		int num = width * length;
		int productionRate = (100 * num + 99) / 100;
		return productionRate;
	}

	/// <summary>
	/// Appends stock and cash lines to the base debug text. The incoming line shows m_customBuffer1
	/// plus the second counter filled by CalculateGuestVehicles in brackets. Goods and Food
	/// buildings also count luxury product vehicles. Both money figures are divided by 10 before
	/// display.
	/// </summary>
	public override string GetDebugString(ushort buildingID, ref Building data)
	{
		string text = base.GetDebugString(buildingID, ref data);
		TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
		TransferManager.TransferReason outgoingTransferReason = this.GetOutgoingTransferReason(buildingID);
		if (incomingTransferReason != TransferManager.TransferReason.None) {
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			if (incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) {
				this.CalculateGuestVehicles(buildingID, ref data, incomingTransferReason, TransferManager.TransferReason.LuxuryProducts, ref num, ref num2, ref num3, ref num4);
			}
			else {
				this.CalculateGuestVehicles(buildingID, ref data, incomingTransferReason, ref num, ref num2, ref num3, ref num4);
			}
			text = StringUtils.SafeFormat("{0}\n{1}: {2} (+{3})", new object[]{
				text,
				incomingTransferReason.ToString(),
				data.m_customBuffer1,
				num2
			});
		}
		if (outgoingTransferReason != TransferManager.TransferReason.None) {
			text = StringUtils.SafeFormat("{0}\n{1}: {2}", new object[]{
				text,
				outgoingTransferReason.ToString(),
				data.m_customBuffer2
			});
		}
		text = StringUtils.SafeFormat("{0}\nMoney: {1}/{2}", new object[]{
			text,
			data.m_cashBuffer / 10,
			this.GetCashCapacity(buildingID, ref data) / 10
		});
		return text;
	}

	/// <summary>
	/// Starts an upgrade only when the requested level is above the current one and an upgrade
	/// prefab exists. Unlike CheckBuildingLevel, it does not look at problems or evacuation.
	/// </summary>
	public void LevelUp(ushort buildingID, ref Building buildingData, ItemClass.Level targetLevel)
	{
		if ((int)targetLevel > (int)buildingData.m_level && this.GetUpgradeInfo(buildingID, ref buildingData) != null) {
			this.StartUpgrading(buildingID, ref buildingData);
		}
	}

	/// <summary>
	/// Explains why a building is not levelling up. The checks run in a fixed order: fatal problem,
	/// non-generic type, top level (m_level 2), any problem, then the packed progress byte. The
	/// first check that matches decides the message.
	/// </summary>
	public override string GetLevelUpInfo(ushort buildingID, ref Building data, out float progress)
	{
		if ((data.m_problems & Notification.Problem1.FatalProblem).IsNotNone) {
			progress = 0f;
			return Locale.Get("LEVELUP_IMPOSSIBLE");
		}
		if (!this.m_info.m_class.isCommercialLowGeneric && !this.m_info.m_class.isCommercialHighGenegic && !this.m_info.m_class.isCommercialWallToWall) {
			progress = 0f;
			return Locale.Get("LEVELUP_SPECIAL_INDUSTRY");
		}
		if (data.m_level == 2) {
			progress = 0f;
			return Locale.Get("LEVELUP_COMMERCIAL_HAPPY");
		}
		if (data.m_problems.IsNotNone) {
			progress = 0f;
			return Locale.Get("LEVELUP_DISTRESS");
		}
		// Zero means CheckBuildingLevel has not yet stored anything, so the base explanation is
		// used.
		if (data.m_levelUpProgress == 0) {
			return base.GetLevelUpInfo(buildingID, ref data, out progress);
		}
		// The value 1 is written only by the high-rise ban branch of CheckBuildingLevel (wealth
		// nibble 1, land value nibble 0). It is shown as fourteen fifteenths of progress.
		if ((int)data.m_levelUpProgress == 1) {
			progress = 0.93333334f;
			return Locale.Get("LEVELUP_HIGHRISE_BAN");
		}
		// Unpacks the low nibble (wealth progress) and the high nibble (land value progress), each
		// stored as 1..15, and shifts them to 0..14. The lower of the two is reported as the
		// blocking factor. For 0x53, wealth is 2 and land value is 4, so the result is LOWWEALTH
		// at 2/15 ≈ 0.133. A tie also reports wealth.
		int num = (int)((data.m_levelUpProgress & 15) - 1);
		int num2 = (int)((data.m_levelUpProgress >> 4) - 1);
		if (num <= num2) {
			progress = (float)num * 0.06666667f;
			return Locale.Get("LEVELUP_LOWWEALTH");
		}
		progress = (float)num2 * 0.06666667f;
		return Locale.Get("LEVELUP_LOWLANDVALUE");
	}

	protected override string GetLocalizedStatusActive(ushort buildingID, ref Building data)
	{
		// A building running below full rate shows the reduced status instead of the base active
		// status.
		if ((data.m_flags & Building.Flags.RateReduced) != Building.Flags.None) {
			return Locale.Get("BUILDING_STATUS_REDUCED");
		}
		return base.GetLocalizedStatusActive(buildingID, ref data);
	}

	/// <summary>
	/// Chooses a collapsed model. Generic low buildings use the low set and every other commercial
	/// type uses the high set. With no common building data it returns null and zero rotations.
	/// </summary>
	public override BuildingInfoSub FindCollapsedInfo(out int rotations)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		if (instance.m_common != null) {
			if (this.m_info.m_class.isCommercialLowGeneric) {
				return this.FindCollapsedInfo(instance.m_common.m_collapsedLow, out rotations);
			}
			return this.FindCollapsedInfo(instance.m_common.m_collapsedHigh, out rotations);
		}
		else {
			rotations = 0;
			return null;
		}
	}

	/// <summary>
	/// Seeds the new building's stores. Incoming stock starts within one load of full. For 10 visit
	/// places, capacity is max(5000, 16000) = 16000, so the buffer starts randomly between 12000
	/// and 16000. Cash starts at half of four times that capacity, which is 32000.
	/// </summary>
	public override void CreateBuilding(ushort buildingID, ref Building data)
	{
		base.CreateBuilding(buildingID, ref data);
		int width = (int)data.Width;
		int length = (int)data.Length;
		int incomingLoadSize = this.MaxIncomingLoadSize();
		int num = this.CalculateVisitplaceCount((ItemClass.Level)data.m_level, new Randomizer((int)buildingID), width, length);
		int num2 = Mathf.Max(num * 500, incomingLoadSize * 4);
		data.m_customBuffer1 = (ushort)Singleton<SimulationManager>.instance.m_randomizer.Int32(num2 - incomingLoadSize, num2);
		// A specialized building marks its district's specialization policy as having an effect as
		// soon as it is created.
		DistrictPolicies.Specialization spec = this.SpecialPolicyNeeded();
		if (spec != DistrictPolicies.Specialization.None) {
			DistrictManager instance = Singleton<DistrictManager>.instance;
			byte district = instance.GetDistrict(data.m_position);
			instance.m_districts.m_buffer[(int)district].m_specializationPoliciesEffect = (instance.m_districts.m_buffer[(int)district].m_specializationPoliciesEffect | spec);
		}
		data.m_cashBuffer = this.GetCashCapacity(buildingID, ref data) >> 1;
	}

	public override void ReleaseBuilding(ushort buildingID, ref Building data)
	{
		base.ReleaseBuilding(buildingID, ref data);
	}

	/// <summary>
	/// Upgrades saved data. Older saves sized incoming stock at two loads instead of four. The
	/// difference is added so the free space stays the same: for 10 visit places, 8000 is added
	/// (16000 - 8000). Saves from before the cash buffer existed get a half-full cash store.
	/// </summary>
	public override void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
		base.BuildingLoaded(buildingID, ref data, version);
		if (version < 187u) {
			int width = (int)data.Width;
			int length = (int)data.Length;
			int incomingLoadSize = this.MaxIncomingLoadSize();
			int num = this.CalculateVisitplaceCount((ItemClass.Level)data.m_level, new Randomizer((int)buildingID), width, length);
			int num2 = Mathf.Max(num * 500, incomingLoadSize * 2);
			int num3 = Mathf.Max(num * 500, incomingLoadSize * 4);
			data.m_customBuffer1 += (ushort)(num3 - num2);
		}
		if (version < 116006u) {
			data.m_cashBuffer = this.GetCashCapacity(buildingID, ref data) >> 1;
		}
	}

	/// <summary>
	/// Shows a tax gain marker above the roof when the building is switched back on.
	/// </summary>
	protected override void ManualActivation(ushort buildingID, ref Building buildingData)
	{
		Vector3 position = buildingData.m_position;
		position.y += this.m_info.m_size.y;
		Singleton<NotificationManager>.instance.AddEvent(NotificationEvent.Type.GainTaxes, position, 1.5f);
	}

	protected override void ManualDeactivation(ushort buildingID, ref Building buildingData)
	{
		// Deactivating an abandoned or collapsed building sends a happy wave that lowers
		// abandonment, sized by the negative lot area. Otherwise a tax loss marker is shown above
		// the roof.
		if ((buildingData.m_flags & (Building.Flags.Abandoned | Building.Flags.Collapsed)) != Building.Flags.None) {
			Singleton<NotificationManager>.instance.AddWaveEvent(buildingData.m_position, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.Abandonment, (float)(-(float)buildingData.Width * (float)buildingData.Length), 64f);
		}
		else {
			Vector3 position = buildingData.m_position;
			position.y += this.m_info.m_size.y;
			Singleton<NotificationManager>.instance.AddEvent(NotificationEvent.Type.LoseTaxes, position, 1.5f);
		}
	}

	/// <summary>
	/// Incoming stock capacity is 500 per visit place, but never less than four loads of
	/// MaxIncomingLoadSize. The same formula is repeated inline in CreateBuilding, BuildingLoaded,
	/// ModifyMaterialBuffer, GetMaterialAmount and SimulationStepActive, so all copies must change
	/// together.
	/// </summary>
	private int GetGoodsCapacity(ushort buildingID, ref Building data)
	{
		int width = (int)data.Width;
		int length = (int)data.Length;
		int incomingLoadSize = this.MaxIncomingLoadSize();
		int num = this.CalculateVisitplaceCount((ItemClass.Level)data.m_level, new Randomizer((int)buildingID), width, length);
		return Mathf.Max(num * 500, incomingLoadSize * 4);
	}

	/// <summary>
	/// The cash store holds four times the goods capacity, for example 64000 for a goods capacity
	/// of 16000.
	/// </summary>
	private int GetCashCapacity(ushort buildingID, ref Building data)
	{
		return this.GetGoodsCapacity(buildingID, ref data) * 4;
	}

	/// <summary>
	/// Applies a transfer to this building's stores and writes back the amount that was actually
	/// moved. Callers must read amountDelta afterwards, because it is clamped here.
	/// </summary>
	public override void ModifyMaterialBuffer(ushort buildingID, ref Building data, TransferManager.TransferReason material, ref int amountDelta)
	{
		switch (material) {
		case TransferManager.TransferReason.Shopping:
		case TransferManager.TransferReason.ShoppingB:
		case TransferManager.TransferReason.ShoppingC:
		case TransferManager.TransferReason.ShoppingD:
		case TransferManager.TransferReason.ShoppingE:
		case TransferManager.TransferReason.ShoppingF:
		case TransferManager.TransferReason.ShoppingG:
		case TransferManager.TransferReason.ShoppingH:
		{
			// Shoppers can only remove stock. The delta is clamped to between minus the current
			// stock and zero, so asking for -100 with 60 in stock moves -60 and leaves 0. A sale
			// also clears the no-customers timer.
			int num = (int)data.m_customBuffer2;
			amountDelta = Mathf.Clamp(amountDelta, -num, 0);
			data.m_customBuffer2 = (ushort)(num + amountDelta);
			data.m_outgoingProblemTimer = 0;
			byte park = Singleton<DistrictManager>.instance.GetPark(data.m_position);
			if (park != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].IsPedestrianZone) {
				// amountDelta is zero or negative, so subtracting its unsigned cast adds the units
				// sold to the park's goods-sold tally.
				Singleton<DistrictManager>.instance.m_parks.m_buffer[(int)park].m_tempGoodsSold -= (uint)amountDelta;
			}
			int cashCapacity = this.GetCashCapacity(buildingID, ref data);
			// Each unit sold adds one unit of cash, capped at the cash capacity. Any amount above
			// the cap is lost.
			data.m_cashBuffer = (int)System.Math.Min(data.m_cashBuffer - amountDelta, cashCapacity);
			break;
		}
		case TransferManager.TransferReason.Cash:
		{
			int cashBuffer = data.m_cashBuffer;
			// Cash can only be withdrawn, never deposited, through this path. A withdrawal larger
			// than the balance is cut down to the balance.
			amountDelta = Mathf.Clamp(amountDelta, -cashBuffer, 0);
			data.m_cashBuffer = cashBuffer + amountDelta;
			break;
		}
		default:
		{
			TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
			// Goods and Food buildings also accept luxury products into the same incoming store.
			// Deliveries are clamped to between zero and the remaining free space, so an overfull
			// delivery is partly refused.
			if (material == incomingTransferReason || ((incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) && material == TransferManager.TransferReason.LuxuryProducts)) {
				int width = (int)data.Width;
				int length = (int)data.Length;
				int incomingLoadSize = this.MaxIncomingLoadSize();
				int num2 = this.CalculateVisitplaceCount((ItemClass.Level)data.m_level, new Randomizer((int)buildingID), width, length);
				int num3 = Mathf.Max(num2 * 500, incomingLoadSize * 4);
				int num4 = (int)data.m_customBuffer1;
				amountDelta = Mathf.Clamp(amountDelta, 0, num3 - num4);
				data.m_customBuffer1 = (ushort)(num4 + amountDelta);
			}
			else {
				base.ModifyMaterialBuffer(buildingID, ref data, material, ref amountDelta);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Reports current and maximum amounts for each material, matching the clamps in
	/// ModifyMaterialBuffer. Shopping stock is reported with a maximum of 0, and cash is reported
	/// against its full capacity.
	/// </summary>
	public override void GetMaterialAmount(ushort buildingID, ref Building data, TransferManager.TransferReason material, out int amount, out int max)
	{
		switch (material) {
		case TransferManager.TransferReason.Shopping:
		case TransferManager.TransferReason.ShoppingB:
		case TransferManager.TransferReason.ShoppingC:
		case TransferManager.TransferReason.ShoppingD:
		case TransferManager.TransferReason.ShoppingE:
		case TransferManager.TransferReason.ShoppingF:
		case TransferManager.TransferReason.ShoppingG:
		case TransferManager.TransferReason.ShoppingH:
			amount = (int)data.m_customBuffer2;
			max = 0;
			break;
		case TransferManager.TransferReason.Cash:
			amount = data.m_cashBuffer;
			max = this.GetCashCapacity(buildingID, ref data);
			break;
		default: {
			TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
			if (material == incomingTransferReason || ((incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) && material == TransferManager.TransferReason.LuxuryProducts)) {
				int width = (int)data.Width;
				int length = (int)data.Length;
				int incomingLoadSize = this.MaxIncomingLoadSize();
				int num = this.CalculateVisitplaceCount((ItemClass.Level)data.m_level, new Randomizer((int)buildingID), width, length);
				amount = (int)data.m_customBuffer1;
				max = Mathf.Max(num * 500, incomingLoadSize * 4);
			}
			else {
				base.GetMaterialAmount(buildingID, ref data, material, out amount, out max);
			}
			break; }
		}
	}

	/// <summary>
	/// Each entering visitor buys up to 100 units of stock through the shopping path, which also
	/// credits the cash store. This happens before the base class handles the visitor.
	/// </summary>
	public override void VisitorEnter(ushort buildingID, ref Building data, uint citizen)
	{
		int num = -100;
		this.ModifyMaterialBuffer(buildingID, ref data, TransferManager.TransferReason.Shopping, ref num);
		base.VisitorEnter(buildingID, ref data, citizen);
	}

	/// <summary>
	/// Withdraws every open transfer offer made in this building's name, including the luxury
	/// products offer for Goods and Food shops, so no vehicle is dispatched to an inactive
	/// building. Offers are matched by building ID alone.
	/// </summary>
	public override void BuildingDeactivated(ushort buildingID, ref Building data)
	{
		TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
		if (incomingTransferReason != TransferManager.TransferReason.None) {
			TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
			offer.Building = buildingID;
			Singleton<TransferManager>.instance.RemoveIncomingOffer(incomingTransferReason, offer);
			if (incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) {
				Singleton<TransferManager>.instance.RemoveIncomingOffer(TransferManager.TransferReason.LuxuryProducts, offer);
			}
		}
		TransferManager.TransferReason outgoingTransferReason = this.GetOutgoingTransferReason(buildingID);
		if (outgoingTransferReason != TransferManager.TransferReason.None) {
			TransferManager.TransferOffer offer2 = default(TransferManager.TransferOffer);
			offer2.Building = buildingID;
			Singleton<TransferManager>.instance.RemoveOutgoingOffer(outgoingTransferReason, offer2);
		}
		base.BuildingDeactivated(buildingID, ref data);
	}

	/// <summary>
	/// Runs every simulation step, whether or not the building is active. It handles district
	/// statistics, policy-driven demolition and the rollover of the import and export counters.
	/// </summary>
	public override void SimulationStep(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
	{
		base.SimulationStep(buildingID, ref buildingData, ref frameData);
		SimulationManager instance = Singleton<SimulationManager>.instance;
		DistrictManager instance2 = Singleton<DistrictManager>.instance;
		byte district = instance2.GetDistrict(buildingData.m_position);
		byte park = instance2.GetPark(buildingData.m_position);
		DistrictPolicies.CityPlanning cityPlanningPolicies = instance2.m_districts.m_buffer[(int)district].m_cityPlanningPolicies;
		if ((buildingData.m_flags & (Building.Flags.Completed | Building.Flags.Upgrading)) != Building.Flags.None) {
			// Completed or upgrading buildings add their lot area to district statistics.
			// Collapsed buildings are split by whether frame fire damage is 255 (burned) or not.
			instance2.m_districts.m_buffer[(int)district].AddCommercialData(buildingData.Width * buildingData.Length, (buildingData.m_flags & Building.Flags.Abandoned) > Building.Flags.None, (buildingData.m_flags & Building.Flags.Collapsed) > Building.Flags.None && frameData.m_fireDamage == 255, (buildingData.m_flags & Building.Flags.Collapsed) > Building.Flags.None && frameData.m_fireDamage != 255, this.m_info.m_class.m_subService);
		}
		// Policy checks run for any non-collapsed building, or when m_levelUpProgress is 255, and
		// only while no fire is burning.
		if ((int)buildingData.m_levelUpProgress == 255 || (buildingData.m_flags & Building.Flags.Collapsed) == Building.Flags.None) {
			if (buildingData.m_fireIntensity == 0 && (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall)) {
				// Under a high-rise ban, a level 3 generic high or wall-to-wall building has a
				// one-in-ten chance per step to be flagged for demolition. Demolition requires the
				// zone manager's last build index to equal the current build index. Incrementing
				// the index makes that equality fail for other buildings until m_lastBuildIndex
				// changes.
				if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.HighriseBan) != DistrictPolicies.CityPlanning.None && this.m_info.m_class.m_level == ItemClass.Level.Level3 && instance.m_randomizer.Int32(10u) == 0 && Singleton<ZoneManager>.instance.m_lastBuildIndex == instance.m_currentBuildIndex) {
					instance2.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= DistrictPolicies.CityPlanning.HighriseBan;
					buildingData.m_flags |= Building.Flags.Demolishing;
					instance.m_currentBuildIndex += 1u;
				}
			}
			// One in ten steps, compares the commercial specializations in force with what this
			// building needs. A park's specialization takes precedence; the district's is used
			// only when the park sets none.
			if (buildingData.m_fireIntensity == 0 && instance.m_randomizer.Int32(10u) == 0) {
				DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
				if (park != 0) {
					specialization |= (instance2.m_parks.m_buffer[(int)park].m_specializationPolicies & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall));
				}
				if (specialization == DistrictPolicies.Specialization.None && district != 0) {
					specialization |= (instance2.m_districts.m_buffer[(int)district].m_specializationPolicies & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall));
				}
				DistrictPolicies.Specialization specialization2 = this.SpecialPolicyNeeded();
				if (specialization2 != DistrictPolicies.Specialization.None) {
					// A specialized building in an area without its specialization is demolished.
					// When the area has it, the building marks that policy as effective.
					if ((specialization & specialization2) == DistrictPolicies.Specialization.None) {
						if (Singleton<ZoneManager>.instance.m_lastBuildIndex == instance.m_currentBuildIndex) {
							buildingData.m_flags |= Building.Flags.Demolishing;
							instance.m_currentBuildIndex += 1u;
						}
					}
					else {
						instance2.m_districts.m_buffer[(int)district].m_specializationPoliciesEffect |= specialization2;
					}
				}
				else if ((specialization & (DistrictPolicies.Specialization.Leisure | DistrictPolicies.Specialization.Tourist | DistrictPolicies.Specialization.Organic | DistrictPolicies.Specialization.CommercialWallToWall)) != DistrictPolicies.Specialization.None && Singleton<ZoneManager>.instance.m_lastBuildIndex == instance.m_currentBuildIndex) {
					buildingData.m_flags |= Building.Flags.Demolishing;
					instance.m_currentBuildIndex += 1u;
				}
			}
		}
		// Bits 8 to 11 of the frame index give a slot from 0 to 15. At slot 15 the running import
		// and export maxima become the reported values and restart from zero.
		uint num4 = (instance.m_currentFrameIndex & 3840u) >> 8;
		if (num4 == 15u) {
			buildingData.m_finalImport = buildingData.m_tempImport;
			buildingData.m_finalExport = buildingData.m_tempExport;
			buildingData.m_tempImport = 0;
			buildingData.m_tempExport = 0;
		}
	}

	/// <summary>
	/// The main economic step for an active building. In order, it records policy effects, gets the
	/// worker rate, refills and converts stock, computes consumption and income, sets happiness,
	/// tax and crime, and then posts transfer offers and problem flags. Later stages read values
	/// written by earlier ones, so the order matters.
	/// </summary>
	protected override void SimulationStepActive(ushort buildingID, ref Building buildingData, ref Building.Frame frameData)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(buildingData.m_position);
		byte park = instance.GetPark(buildingData.m_position);
		DistrictPolicies.Services servicePolicies = instance.m_districts.m_buffer[(int)district].m_servicePolicies;
		DistrictPolicies.Taxation taxationPolicies = instance.m_districts.m_buffer[(int)district].m_taxationPolicies;
		DistrictPolicies.CityPlanning cityPlanningPolicies = instance.m_districts.m_buffer[(int)district].m_cityPlanningPolicies;
		// Marks the district's service policies that this building type responds to as being in
		// effect.
		instance.m_districts.m_buffer[(int)district].m_servicePoliciesEffect = (instance.m_districts.m_buffer[(int)district].m_servicePoliciesEffect | (servicePolicies & (DistrictPolicies.Services.PowerSaving | DistrictPolicies.Services.WaterSaving | DistrictPolicies.Services.SmokeDetectors | DistrictPolicies.Services.Recycling | DistrictPolicies.Services.RecreationalUse | DistrictPolicies.Services.ExtraInsulation | DistrictPolicies.Services.NoElectricity | DistrictPolicies.Services.OnlyElectricity | DistrictPolicies.Services.FreeWifi)));
		if (this.m_info.m_class.isCommercialLowGeneric) {
			// When both the raise and the lower tax policies are set, the comparison fails and
			// neither is marked, so they cancel each other out.
			if ((taxationPolicies & (DistrictPolicies.Taxation.TaxRaiseComLow | DistrictPolicies.Taxation.TaxLowerComLow)) != (DistrictPolicies.Taxation.TaxRaiseComLow | DistrictPolicies.Taxation.TaxLowerComLow)) {
				instance.m_districts.m_buffer[(int)district].m_taxationPoliciesEffect |= (taxationPolicies & (DistrictPolicies.Taxation.TaxRaiseComLow | DistrictPolicies.Taxation.TaxLowerComLow));
			}
			instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= (cityPlanningPolicies & (DistrictPolicies.CityPlanning.SmallBusiness | DistrictPolicies.CityPlanning.LightningRods));
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			if ((taxationPolicies & (DistrictPolicies.Taxation.TaxRaiseComHigh | DistrictPolicies.Taxation.TaxLowerComHigh)) != (DistrictPolicies.Taxation.TaxRaiseComHigh | DistrictPolicies.Taxation.TaxLowerComHigh)) {
				instance.m_districts.m_buffer[(int)district].m_taxationPoliciesEffect |= (taxationPolicies & (DistrictPolicies.Taxation.TaxRaiseComHigh | DistrictPolicies.Taxation.TaxLowerComHigh));
			}
			instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= (cityPlanningPolicies & (DistrictPolicies.CityPlanning.BigBusiness | DistrictPolicies.CityPlanning.LightningRods));
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			instance.m_districts.m_buffer[(int)district].m_taxationPoliciesEffect |= (taxationPolicies & DistrictPolicies.Taxation.DontTaxLeisure);
			instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= (cityPlanningPolicies & (DistrictPolicies.CityPlanning.NoLoudNoises | DistrictPolicies.CityPlanning.LightningRods));
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= (cityPlanningPolicies & DistrictPolicies.CityPlanning.LightningRods);
		}
		else if (this.m_info.m_class.isCommercialEco) {
			instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= (cityPlanningPolicies & DistrictPolicies.CityPlanning.LightningRods);
		}
		Citizen.BehaviourData behaviourData = default(Citizen.BehaviourData);
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		// HandleWorkers returns the base production rate and fills the three worker counters used
		// below. An evacuating building produces nothing.
		int num4 = this.HandleWorkers(buildingID, ref buildingData, ref behaviourData, ref num, ref num2, ref num3);
		if ((buildingData.m_flags & Building.Flags.Evacuating) != Building.Flags.None) {
			num4 = 0;
		}
		int width = (int)buildingData.Width;
		int length = (int)buildingData.Length;
		int incomingLoadSize = this.MaxIncomingLoadSize();
		int num5 = 0;
		int num6 = 0;
		// GetVisitBehaviour fills num5 and num6 with visitor counts. num8 is the number of free
		// visit places, num9 is the visit-based stock size (500 per place), and num10 is the
		// capacity shared by both stock buffers.
		this.GetVisitBehaviour(buildingID, ref buildingData, ref behaviourData, ref num5, ref num6);
		int num7 = this.CalculateVisitplaceCount((ItemClass.Level)buildingData.m_level, new Randomizer((int)buildingID), width, length);
		int num8 = Mathf.Max(0, num7 - num6);
		int num9 = num7 * 500;
		int num10 = Mathf.Max(num9, incomingLoadSize * 4);
		int num11 = this.CalculateProductionCapacity((ItemClass.Level)buildingData.m_level, new Randomizer((int)buildingID), width, length);
		TransferManager.TransferReason incomingTransferReason = this.GetIncomingTransferReason();
		TransferManager.TransferReason outgoingTransferReason = this.GetOutgoingTransferReason(buildingID);
		// Only types with production capacity (eco shops) make their own incoming stock. The rate
		// is throttled to ceil(200 * free / capacity), so it runs at full rate while at least half
		// the store is free. With capacity 16000 and 4000 free, the throttle is 50. With 5
		// capacity, (5 * 50 + 9) / 10 = 25 units are added, never more than the free space.
		if (incomingTransferReason != TransferManager.TransferReason.None && num4 != 0 && num11 != 0) {
			int num12 = num10 - (int)buildingData.m_customBuffer1;
			int num13 = Mathf.Max(0, Mathf.Min(num4, (num12 * 200 + num10 - 1) / num10));
			int num14 = (num11 * num13 + 9) / 10;
			num14 = Mathf.Max(0, Mathf.Min(num14, num12));
			buildingData.m_customBuffer1 = (ushort)((int)buildingData.m_customBuffer1 + num14);
		}
		if (num4 != 0) {
			// The conversion limit is the incoming stock when deliveries are used, and the free
			// space in the sales stock when sales are used. The rate is then throttled by ceil(200
			// * limit / capacity), so a nearly empty input or a nearly full output slows the shop.
			int num15 = num10;
			if (incomingTransferReason != TransferManager.TransferReason.None) {
				num15 = Mathf.Min(num15, (int)buildingData.m_customBuffer1);
			}
			if (outgoingTransferReason != TransferManager.TransferReason.None) {
				num15 = Mathf.Min(num15, num10 - (int)buildingData.m_customBuffer2);
			}
			num4 = Mathf.Max(0, Mathf.Min(num4, (num15 * 200 + num10 - 1) / num10));
			// Moves ceil(visit places * rate / 10) units from incoming to sales stock, halved
			// (rounded up) at night. With 10 places at rate 100 that is 100 units by day and 50 at
			// night. The final rate becomes ceil(units / 10), so 10 or 5, and it drives all
			// consumption below.
			int num16 = (num7 * num4 + 9) / 10;
			if (Singleton<SimulationManager>.instance.m_isNightTime) {
				num16 = num16 + 1 >> 1;
			}
			num16 = Mathf.Max(0, Mathf.Min(num16, num15));
			if (incomingTransferReason != TransferManager.TransferReason.None) {
				buildingData.m_customBuffer1 -= (ushort)num16;
			}
			if (outgoingTransferReason != TransferManager.TransferReason.None) {
				buildingData.m_customBuffer2 += (ushort)num16;
			}
			num4 = (num16 + 9) / 10;
		}
		int num17;
		int num18;
		int num19;
		int num20;
		int num21;
		int num22;
		this.GetConsumptionRates((ItemClass.Level)buildingData.m_level, new Randomizer((int)buildingID), num4, out num17, out num18, out num19, out num20, out num21, out num22);
		int num23 = 0;
		// Heating demand exists only when the insulation policy is loaded. It is a quarter of
		// electricity, or three sixteenths with extra insulation, which also cuts income by 5%.
		// With electricity 16, heating is (16 + 2) >> 2 = 4, or (48 + 8) >> 4 = 3; it never drops
		// below 1.
		if (num17 != 0 && instance.IsPolicyLoaded(DistrictPolicies.Policies.ExtraInsulation)) {
			if ((servicePolicies & DistrictPolicies.Services.ExtraInsulation) != DistrictPolicies.Services.None) {
				num23 = Mathf.Max(1, num17 * 3 + 8 >> 4);
				num21 = num21 * 95 / 100;
			}
			else {
				num23 = Mathf.Max(1, num17 + 2 >> 2);
			}
		}
		// Recycling keeps 85% of garbage (at least 1) and costs 5% of income.
		if (num20 != 0 && (servicePolicies & DistrictPolicies.Services.Recycling) != DistrictPolicies.Services.None) {
			num20 = Mathf.Max(1, num20 * 85 / 100);
			num21 = num21 * 95 / 100;
		}
		int taxRate = this.GetTaxRate(buildingID, ref buildingData, taxationPolicies);
		// A leisure building under the no-loud-noises policy halves its consumption at night,
		// rounding up, and earns nothing.
		if (this.m_info.m_class.isCommercialLeisure && (cityPlanningPolicies & DistrictPolicies.CityPlanning.NoLoudNoises) != DistrictPolicies.CityPlanning.None && Singleton<SimulationManager>.instance.m_isNightTime) {
			num17 = num17 + 1 >> 1;
			num18 = num18 + 1 >> 1;
			num19 = num19 + 1 >> 1;
			num20 = num20 + 1 >> 1;
			num22 = num22 + 1 >> 1;
			num21 = 0;
		}
		if (num4 != 0) {
			int num24 = num3 * 50;
			// HandleCommonConsumption returns a supply percentage. The rate is scaled by it,
			// rounding up, so partial utilities still allow some output.
			int a = this.HandleCommonConsumption(buildingID, ref buildingData, ref frameData, ref num17, ref num23, ref num18, ref num19, ref num20, ref num22, num24, servicePolicies);
			num4 = (num4 * a + 99) / 100;
			if (num4 != 0) {
				int privateIncome = num21;
				if (privateIncome != 0) {
					// Small business doubles low-density income and big business triples
					// high-density income. Each charges its policy cost (12 or 25) on every step
					// where income is earned.
					if (this.m_info.m_class.isCommercialLowGeneric) {
						if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.SmallBusiness) != DistrictPolicies.CityPlanning.None) {
							Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 12, this.m_info.m_class);
							privateIncome *= 2;
						}
					}
					else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
						if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.BigBusiness) != DistrictPolicies.CityPlanning.None) {
							Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.PolicyCost, 25, this.m_info.m_class);
							privateIncome *= 3;
						}
					}
					if ((servicePolicies & DistrictPolicies.Services.RecreationalUse) != DistrictPolicies.Services.None) {
						// Recreational use adds 5%, rounded up.
						privateIncome = (privateIncome * 105 + 99) / 100;
					}
					int finalMonumentFactor = Singleton<BuildingManager>.instance.m_finalMonumentEffect[7].m_factor;
					if (finalMonumentFactor != 0) {
						Vector3 monumentPosition = Singleton<BuildingManager>.instance.m_finalMonumentEffect[7].m_position;
						// The monument effect at index 7 adds its factor as a percentage, rounded,
						// within 500 units on the ground plane (250000 is 500 squared).
						if (VectorUtils.LengthSqrXZ(monumentPosition - buildingData.m_position) < 250000f) {
							privateIncome += (privateIncome * finalMonumentFactor + 50) / 100;
						}
					}
					privateIncome = Singleton<EconomyManager>.instance.AddPrivateIncome(privateIncome, ItemClass.Service.Commercial, this.m_info.m_class.m_subService, (ItemClass.Level)buildingData.m_level, taxRate);
					// AddPrivateIncome's result is split by the share of tourists among visitors,
					// rounded to nearest. Income 1000 with 3 tourists out of 10 visitors gives 300
					// tourism and 700 citizen income. Max(1, ...) avoids division by zero when
					// there are no visitors.
					int num25 = (behaviourData.m_touristCount * privateIncome + (num5 >> 1)) / Mathf.Max(1, num5);
					int num26 = Mathf.Max(0, privateIncome - num25);
					if (num26 != 0) {
						Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.CitizenIncome, num26, this.m_info.m_class);
					}
					if (num25 != 0) {
						Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.TourismIncome, num25, this.m_info.m_class);
					}
				}
				int num27;
				int num28;
				this.GetPollutionRates((ItemClass.Level)buildingData.m_level, num4, cityPlanningPolicies, out num27, out num28);
				// Ground pollution is dumped on one step in three. Street music in the park raises
				// noise by 10%.
				if (num27 != 0 && Singleton<SimulationManager>.instance.m_randomizer.Int32(3u) == 0) {
					Singleton<NaturalResourceManager>.instance.TryDumpResource(NaturalResourceManager.Resource.Pollution, num27, num27, buildingData.m_position, 60f);
				}
				if (num28 != 0) {
					if (park != 0 && (instance.m_parks.m_buffer[(int)park].m_parkPolicies & DistrictPolicies.Park.StreetMusic) != DistrictPolicies.Park.None) {
						num28 = Mathf.RoundToInt((float)num28 * 1.1f);
					}
					Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.NoisePollution, num28, buildingData.m_position, 60f);
				}
				// RateReduced shows that utilities limited output. Active is set whenever the
				// final rate is non-zero.
				if (a < 100) {
					buildingData.m_flags |= Building.Flags.RateReduced;
				}
				else {
					buildingData.m_flags &= ~Building.Flags.RateReduced;
				}
				buildingData.m_flags |= Building.Flags.Active;
			}
			else {
				buildingData.m_flags &= ~(Building.Flags.RateReduced | Building.Flags.Active);
			}
		}
		else {
			// With no production, nothing is consumed. Utility shortage problems are cleared
			// because the building no longer needs those services.
			num17 = 0;
			num23 = 0;
			num18 = 0;
			num19 = 0;
			num20 = 0;
			num22 = 0;
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.Electricity | Notification.Problem1.Water | Notification.Problem1.Sewage | Notification.Problem1.Flood | Notification.Problem1.Heating);
			buildingData.m_flags &= ~(Building.Flags.RateReduced | Building.Flags.Active);
		}
		int num29 = 0;
		int num30 = 0;
		// Radius for the area effects, 2.5 units per cell of width plus length; a 4x4 lot gives
		// 20.
		float num31 = (float)((int)buildingData.Width + (int)buildingData.Length) * 2.5f;
		if (behaviourData.m_healthAccumulation != 0) {
			if ((num + num5) != 0) {
				// Average health per person present (workers plus visitors), rounded to nearest.
				// The whole accumulation is also spread over the area. Wellbeing below works the
				// same way.
				num29 = (behaviourData.m_healthAccumulation + ((num + num5) >> 1)) / (num + num5);
			}
			Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Health, behaviourData.m_healthAccumulation, buildingData.m_position, num31);
		}
		if (behaviourData.m_wellbeingAccumulation != 0) {
			if ((num + num5) != 0) {
				num30 = (behaviourData.m_wellbeingAccumulation + ((num + num5) >> 1)) / (num + num5);
			}
			Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Wellbeing, behaviourData.m_wellbeingAccumulation, buildingData.m_position, num31);
		}
		// Builds happiness from 0 to 100. It starts at 15% of citizen happiness, adds 20 with no
		// major problem and 25 with no problem at all, and adds up to num33 for a full incoming
		// store and up to num33 for an empty sales store.
		int num32 = Citizen.GetHappiness(num29, num30) * 15 / 100;
		int num33 = num * 20 / num3;
		if ((buildingData.m_problems & Notification.Problem1.MajorProblem).IsNone) {
			num32 += 20;
		}
		if (buildingData.m_problems.IsNone) {
			num32 += 25;
		}
		num32 += Mathf.Min(num33, (int)buildingData.m_customBuffer1 * num33 / num10);
		num32 += num33 - Mathf.Min(num33, (int)buildingData.m_customBuffer2 * num33 / num10);
		if (park != 0 && (instance.m_parks.m_buffer[(int)park].m_parkPolicies & DistrictPolicies.Park.StreetMusic) != DistrictPolicies.Park.None) {
			num32 += 20;
		}
		// A tax comfort band that narrows as the level rises and sits one point higher for generic
		// high and wall-to-wall buildings. At m_level 0 for generic low, taxes below 8 add the
		// shortfall and taxes above 11 subtract the excess; a rate of 13 costs 2 points.
		int num34 = 8 - (int)buildingData.m_level;
		int num35 = 11 - (int)buildingData.m_level;
		if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			num34++;
			num35++;
		}
		if (taxRate < num34) {
			num32 += num34 - taxRate;
		}
		if (taxRate > num35) {
			num32 -= taxRate - num35;
		}
		// Taxes at least 4 above the band's top raise a timer by a quarter of the excess. A timer
		// at zero only starts on a one-in-32 roll. At 32 the building shows a tax problem, and at
		// 96 it becomes major. Otherwise the timer decays by one and the problem clears.
		if (taxRate >= num35 + 4) {
			if (buildingData.m_taxProblemTimer != 0 || Singleton<SimulationManager>.instance.m_randomizer.Int32(32u) == 0) {
				int num36 = taxRate - num35 >> 2;
				buildingData.m_taxProblemTimer = (byte)Mathf.Min(255, (int)(buildingData.m_taxProblemTimer + (byte)num36));
				if ((int)buildingData.m_taxProblemTimer >= 96) {
					buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.TaxesTooHigh | Notification.Problem1.MajorProblem);
				}
				else if ((int)buildingData.m_taxProblemTimer >= 32) {
					buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.TaxesTooHigh);
				}
			}
		}
		else {
			buildingData.m_taxProblemTimer = (byte)Mathf.Max(0, (int)(buildingData.m_taxProblemTimer - 1));
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.TaxesTooHigh);
		}
		int num37;
		int num38;
		// Entertainment and attractiveness go to the park when it is a pedestrian zone, and to the
		// surrounding area otherwise. Attractiveness is added without a position or radius.
		this.GetAccumulation(new Randomizer((int)buildingID), num4, taxRate, cityPlanningPolicies, taxationPolicies, out num37, out num38);
		if (num37 != 0) {
			if (park != 0 && instance.m_parks.m_buffer[(int)park].IsPedestrianZone) {
				instance.m_parks.m_buffer[(int)park].AddEntertainment(num37);
			}
			else {
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Entertainment, num37, buildingData.m_position, num31);
			}
		}
		if (num38 != 0) {
			if (park != 0 && instance.m_parks.m_buffer[(int)park].IsPedestrianZone) {
				instance.m_parks.m_buffer[(int)park].AddAttractiveness(num38);
			}
			else {
				Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Attractiveness, num38);
			}
		}
		// Financial district specialization cuts happiness by 15% before the final clamp.
		if ((instance.m_districts.m_buffer[(int)district].m_specializationPolicies & DistrictPolicies.Specialization.Financial) != DistrictPolicies.Specialization.None) {
			num32 = (int)((float)num32 * 0.85f);
		}
		num32 = Mathf.Clamp(num32, 0, 100);
		buildingData.m_health = (byte)num29;
		buildingData.m_happiness = (byte)num32;
		buildingData.m_citizenCount = (byte)(num + num5);
		this.HandleDead(buildingID, ref buildingData, ref behaviourData, num2 + num6);
		// Crime starts at a tenth of accumulated crime. Leisure raises it about 25% ((n * 5 + 3)
		// >> 2) and recreational use lowers it about 25% ((n * 3 + 3) >> 2).
		int num39 = (int)(behaviourData.m_crimeAccumulation / 10);
		if (this.m_info.m_class.isCommercialLeisure) {
			num39 = num39 * 5 + 3 >> 2;
		}
		if ((servicePolicies & DistrictPolicies.Services.RecreationalUse) != DistrictPolicies.Services.None) {
			num39 = num39 * 3 + 3 >> 2;
		}
		if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Banks) && Singleton<UnlockManager>.instance.Unlocked(ItemClass.SubService.PoliceDepartmentBank)) {
			// With banks available, a cash store at or below half capacity scales crime from 50%
			// (empty) to 100% (at half). Cash at a quarter of capacity gives 75%.
			int num40 = this.GetCashCapacity(buildingID, ref buildingData) / 2;
			if (buildingData.m_cashBuffer <= num40) {
				float num41 = (float)buildingData.m_cashBuffer / (float)num40;
				num39 = (int)((float)num39 * (0.5f + 0.5f * num41));
			}
		}
		this.HandleCrime(buildingID, ref buildingData, num39, (int)buildingData.m_citizenCount);
		// After HandleCrime, the crime buffer is averaged per citizen and rounded; it is 0 when
		// nobody is present.
		int num42 = (int)buildingData.m_crimeBuffer;
		if (num != 0) {
			Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.Density, num, buildingData.m_position, num31);
			// Fire hazard is 50 plus an education-weighted average: 100 for each uneducated
			// worker, 50 for level 1, 30 for level 2 and 0 for level 3. An all-uneducated staff
			// gives 150. Nobody present gives 0.
			int num43 = behaviourData.m_educated0Count * 100 + behaviourData.m_educated1Count * 50 + behaviourData.m_educated2Count * 30;
			num43 = num43 / num + 50;
			buildingData.m_fireHazard = (byte)num43;
		}
		else {
			buildingData.m_fireHazard = 0;
		}
		if (buildingData.m_citizenCount != 0) {
			num42 = (num42 + (int)(buildingData.m_citizenCount >> 1)) / (int)buildingData.m_citizenCount;
		}
		else {
			num42 = 0;
		}
		int num44 = 0;
		int num45 = 0;
		int num46 = 0;
		int num47 = 0;
		if (incomingTransferReason != TransferManager.TransferReason.None) {
			if (incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) {
				this.CalculateGuestVehicles(buildingID, ref buildingData, incomingTransferReason, TransferManager.TransferReason.LuxuryProducts, ref num44, ref num45, ref num46, ref num47);
			}
			else {
				this.CalculateGuestVehicles(buildingID, ref buildingData, incomingTransferReason, ref num44, ref num45, ref num46, ref num47);
			}
			// Keeps the largest fourth guest-vehicle count seen this period, capped at 255.
			// SimulationStep rolls it into m_finalImport at slot 15.
			buildingData.m_tempImport = (byte)Mathf.Clamp(num47, (int)buildingData.m_tempImport, 255);
		}
		// Tracks the largest tourist count this period the same way; it becomes m_finalExport.
		buildingData.m_tempExport = (byte)Mathf.Clamp((int)behaviourData.m_touristCount, (int)buildingData.m_tempExport, 255);
		// Stores the final production rate for GetColor's attractiveness preview.
		buildingData.m_adults = (byte)num4;
		SimulationManager instance2 = Singleton<SimulationManager>.instance;
		uint num48 = (instance2.m_currentFrameIndex & 3840u) >> 8;
		// A level check runs only when frame slot bits 8 to 11 equal the low four bits of the
		// building ID. This spreads checks across 16 slots, and only generic buildings not already
		// upgrading are checked.
		if ((ulong)num48 == (ulong)((long)((int)buildingID & 15))) {
			if (this.m_info.m_class.isCommercialLowGeneric || this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
				if (Singleton<ZoneManager>.instance.m_lastBuildIndex == instance2.m_currentBuildIndex && (buildingData.m_flags & Building.Flags.Upgrading) == Building.Flags.None) {
					this.CheckBuildingLevel(buildingID, ref buildingData, ref frameData, ref behaviourData, num5);
				}
			}
		}
		if ((buildingData.m_flags & (Building.Flags.Completed | Building.Flags.Upgrading)) != Building.Flags.None) {
			// Both shop problems are rebuilt from a copy without them, so they disappear as soon
			// as their condition ends.
			Notification.ProblemStruct problemStruct = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.NoCustomers | Notification.Problem1.NoGoods);
			// The no-customers timer rises while sales stock is above capacity minus half the
			// visit stock and visitors fill at most half the places. The problem shows at 128 and
			// becomes major at 192. A sale in ModifyMaterialBuffer also resets the timer.
			if ((int)buildingData.m_customBuffer2 > num10 - (num9 >> 1) && num5 <= num7 >> 1) {
				buildingData.m_outgoingProblemTimer = (byte)Mathf.Min(255, (int)(buildingData.m_outgoingProblemTimer + 1));
				if ((int)buildingData.m_outgoingProblemTimer >= 192) {
					problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.NoCustomers | Notification.Problem1.MajorProblem);
				}
				else if ((int)buildingData.m_outgoingProblemTimer >= 128) {
					problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.NoCustomers);
				}
			}
			else {
				buildingData.m_outgoingProblemTimer = 0;
			}
			// An empty incoming store flags no goods at once, and it becomes major after 64 steps.
			if (buildingData.m_customBuffer1 == 0 && incomingTransferReason != TransferManager.TransferReason.None) {
				buildingData.m_incomingProblemTimer = (byte)Mathf.Min(255, (int)(buildingData.m_incomingProblemTimer + 1));
				if ((int)buildingData.m_incomingProblemTimer >= 64) {
					problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.NoGoods | Notification.Problem1.MajorProblem);
				}
				else {
					problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.NoGoods);
				}
			}
			else {
				buildingData.m_incomingProblemTimer = 0;
			}
			buildingData.m_problems = problemStruct;
			instance.m_districts.m_buffer[(int)district].AddCommercialData(ref behaviourData, num29, num32, num42, num3, num, Mathf.Max(0, num3 - num2), num7, num5, num8, (int)buildingData.m_level, num17, num23, num18, num19, num20, num21, Mathf.Min(100, (int)((int)buildingData.m_garbageBuffer / 50)), (int)(buildingData.m_waterPollution * 100 / 255), (int)buildingData.m_finalImport, (int)buildingData.m_finalExport, this.m_info.m_class.m_subService);
			if (park != 0 && instance.m_parks.m_buffer[(int)park].IsPedestrianZone) {
				instance.m_parks.m_buffer[(int)park].AddCommercialData(ref behaviourData, num32, num3, num, this.m_info.m_class.m_subService);
			}
			if (buildingData.m_fireIntensity == 0 && incomingTransferReason != TransferManager.TransferReason.None) {
				// Requests a delivery when free space, minus material already expected (the third
				// guest-vehicle counter), still exceeds half a load. Priority is the remainder
				// times 8 over 4000: capacity 16000 with 11000 stored and nothing expected gives
				// 5000 - 2000 = 3000 and priority 6.
				int num49 = num10 - (int)buildingData.m_customBuffer1 - num46;
				num49 -= incomingLoadSize >> 1;
				if (num49 >= 0) {
					TransferManager.TransferOffer offer = default(TransferManager.TransferOffer);
					offer.Priority = num49 * 8 / incomingLoadSize;
					offer.Building = buildingID;
					offer.Position = buildingData.m_position;
					offer.Amount = 1;
					offer.Active = false;
					// Goods and Food shops ask for luxury products instead when bits 8 to 9 of the
					// frame index match the low two bits of the ID. That is one slot in four.
					if ((incomingTransferReason == TransferManager.TransferReason.Goods || incomingTransferReason == TransferManager.TransferReason.Food) && (ulong)(((instance2.m_currentFrameIndex & 768u) >> 8)) == (ulong)((long)((int)buildingID & 3))) {
						Singleton<TransferManager>.instance.AddIncomingOffer(TransferManager.TransferReason.LuxuryProducts, offer);
					}
					else {
						Singleton<TransferManager>.instance.AddIncomingOffer(incomingTransferReason, offer);
					}
				}
			}
			if (buildingData.m_fireIntensity == 0 && outgoingTransferReason != TransferManager.TransferReason.None) {
				// Sales stock beyond 100 units per current visitor is offered to shoppers,
				// provided there are at least 100 surplus units and a free visit place. The amount
				// is the lesser of surplus hundreds and free places; priority is at least 1.
				int num50 = (int)buildingData.m_customBuffer2 - num5 * 100;
				if (num50 >= 100 && num8 > 0) {
					TransferManager.TransferOffer offer2 = default(TransferManager.TransferOffer);
					offer2.Priority = Mathf.Max(1, num50 * 8 / num10);
					offer2.Building = buildingID;
					offer2.Position = buildingData.m_position;
					offer2.Amount = Mathf.Min(num50 / 100, num8);
					offer2.Active = false;
					Singleton<TransferManager>.instance.AddOutgoingOffer(outgoingTransferReason, offer2);
				}
			}
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Banks) && Singleton<UnlockManager>.instance.Unlocked(ItemClass.SubService.PoliceDepartmentBank) && buildingData.m_fireIntensity == 0) {
				int cashCapacity = this.GetCashCapacity(buildingID, ref buildingData);
				if (cashCapacity != 0) {
					int cashBuffer = buildingData.m_cashBuffer;
					// With banks unlocked, a cash store at least one eighth full has a one-in-five
					// chance per step to request collection. The difference between the third and
					// second cash guest-vehicle counters is subtracted first, and the offer is
					// made only if the remainder still meets the one-eighth mark. Priority is cash
					// * 8 / capacity.
					if (cashBuffer >= cashCapacity / 8 && Singleton<SimulationManager>.instance.m_randomizer.Int32(5u) == 0) {
						int num51 = 0;
						int num52 = 0;
						int num53 = 0;
						int num54 = 0;
						this.CalculateGuestVehicles(buildingID, ref buildingData, TransferManager.TransferReason.Cash, ref num51, ref num52, ref num53, ref num54);
						cashBuffer -= num53 - num52;
						if (cashBuffer >= cashCapacity / 8) {
							TransferManager.TransferOffer offer3 = default(TransferManager.TransferOffer);
							offer3.Priority = cashBuffer * 8 / cashCapacity;
							offer3.Building = buildingID;
							offer3.Position = buildingData.m_position;
							offer3.Amount = 1;
							Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Cash, offer3);
						}
					}
				}
			}
			// The base active step and fire handling run only for completed or upgrading
			// buildings.
			base.SimulationStepActive(buildingID, ref buildingData, ref frameData);
			this.HandleFire(buildingID, ref buildingData, ref frameData, servicePolicies);
		}
	}

	/// <summary>
	/// Leisure is untaxed under its policy. Leisure, tourist and eco buildings pay the low or high
	/// commercial rate depending on the HighDensity flag, and all other types use their own class
	/// rate.
	/// </summary>
	private int GetTaxRate(ushort buildingID, ref Building buildingData, DistrictPolicies.Taxation taxationPolicies)
	{
		if (this.m_info.m_class.isCommercialLeisure) {
			if ((taxationPolicies & DistrictPolicies.Taxation.DontTaxLeisure) != DistrictPolicies.Taxation.None) {
				return 0;
			}
			if ((buildingData.m_flags & Building.Flags.HighDensity) != Building.Flags.None) {
				return Singleton<EconomyManager>.instance.GetTaxRate(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, (ItemClass.Level)((int)buildingData.m_level), taxationPolicies);
			}
			return Singleton<EconomyManager>.instance.GetTaxRate(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, (ItemClass.Level)((int)buildingData.m_level), taxationPolicies);
		}
		else {
			if (this.m_info.m_class.isCommercialTourist || this.m_info.m_class.isCommercialEco) {
				if ((buildingData.m_flags & Building.Flags.HighDensity) != Building.Flags.None) {
					return Singleton<EconomyManager>.instance.GetTaxRate(ItemClass.Service.Commercial, ItemClass.SubService.CommercialHigh, (ItemClass.Level)((int)buildingData.m_level), taxationPolicies);
				}
				return Singleton<EconomyManager>.instance.GetTaxRate(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, (ItemClass.Level)((int)buildingData.m_level), taxationPolicies);
			}
			else {
				return Singleton<EconomyManager>.instance.GetTaxRate(this.m_info.m_class.m_service, this.m_info.m_class.m_subService, (ItemClass.Level)((int)buildingData.m_level), taxationPolicies);
			}
		}
	}

	/// <summary>
	/// Computes target levels from visitor wealth and land value, shows the low land value problem,
	/// may start an upgrade, and stores both progress values packed into m_levelUpProgress.
	/// </summary>
	private void CheckBuildingLevel(ushort buildingID, ref Building buildingData, ref Building.Frame frameData, ref Citizen.BehaviourData behaviour, int visitorCount)
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(buildingData.m_position);
		DistrictPolicies.CityPlanning cityPlanningPolicies = instance.m_districts.m_buffer[(int)district].m_cityPlanningPolicies;
		// Weights wealth counts 1, 2 and 3. For 10 visitors with counts 2, 5 and 3, the sum is 21.
		// The score is (21 * 18 + 5) / 10 = 38, which is level 2 with progress 1 + 8 = 9. num2,
		// the average times 100, is 210.
		int num = (int)behaviour.m_wealth1Count + (int)behaviour.m_wealth2Count * 2 + (int)behaviour.m_wealth3Count * 3;
		int num2;
		ItemClass.Level level;
		int num3;
		if (visitorCount != 0) {
			num2 = (num * 100 + (visitorCount >> 1)) / visitorCount;
			num = (num * 18 + (visitorCount >> 1)) / visitorCount;
			// Without the education unlocks, the score is capped just below the threshold of the
			// locked level.
			if (num >= 45 && !Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.EducationLevel3)) {
				num = 44;
			}
			if (num >= 30 && !Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.EducationLevel2)) {
				num = 29;
			}
			if (num < 30) {
				level = ItemClass.Level.Level1;
				num3 = 1 + Mathf.Max(0, num - 15);
			}
			else if (num < 45) {
				level = ItemClass.Level.Level2;
				num3 = 1 + (num - 30);
			}
			else {
				level = ItemClass.Level.Level3;
				num3 = 1;
			}
			// Progress is forced to 1 when wealth points below the current level and to 15 when it
			// points above, so only a target equal to the current level shows partial progress.
			if ((int)level < (int)buildingData.m_level) {
				num3 = 1;
			}
			else if ((int)level > (int)buildingData.m_level) {
				num3 = 15;
			}
		}
		else {
			level = ItemClass.Level.Level1;
			num2 = 0;
			num3 = 0;
		}
		int num4;
		Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(ImmaterialResourceManager.Resource.LandValue, buildingData.m_position, out num4);
		ItemClass.Level level2;
		int num5;
		// Land value is read only when visitors exist. Below 21 it is level 1, below 41 level 2,
		// and above that level 3. A value of 30 gives level 2 with progress 1 + (135 + 10) / 20 =
		// 8.
		if (num3 != 0) {
			if (num4 < 21) {
				level2 = ItemClass.Level.Level1;
				num5 = 1 + (num4 * 15 + 10) / 21;
			}
			else if (num4 < 41) {
				level2 = ItemClass.Level.Level2;
				num5 = 1 + ((num4 - 21) * 15 + 10) / 20;
			}
			else {
				level2 = ItemClass.Level.Level3;
				num5 = 1;
			}
			if ((int)level2 < (int)buildingData.m_level) {
				num5 = 1;
			}
			else if ((int)level2 > (int)buildingData.m_level) {
				num5 = 15;
			}
		}
		else {
			level2 = ItemClass.Level.Level1;
			num5 = 0;
		}
		// Low land value is flagged when m_level is 1 and land value is at most 10, or when
		// m_level is 2 and land value is at most 30.
		bool serviceProblemCheck = false;
		if (buildingData.m_level == 1) {
			if (num4 <= 10) {
				serviceProblemCheck = true;
			}
		}
		else if (buildingData.m_level == 2 && num4 <= 30) {
			serviceProblemCheck = true;
		}
		// The target is the lower of the wealth and land value levels. The level-up wrapper may
		// then change the target, both progress values and the problem check before they are used.
		ItemClass.Level level3 = (ItemClass.Level)Mathf.Min((int)level, (int)level2);
		Singleton<BuildingManager>.instance.m_LevelUpWrapper.OnCalculateCommercialLevelUp(ref level3, ref num3, ref num5, ref serviceProblemCheck, num2, num4, buildingID, this.m_info.m_class.m_service, this.m_info.m_class.m_subService, (ItemClass.Level)buildingData.m_level);
		// The land value problem appears after 4 consecutive checks and becomes major at 8. Below
		// 4 it stays hidden.
		if (serviceProblemCheck) {
			buildingData.m_serviceProblemTimer = (byte)Mathf.Min(255, (int)(buildingData.m_serviceProblemTimer + 1));
			if ((int)buildingData.m_serviceProblemTimer >= 8) {
				buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.LandValueLow | Notification.Problem1.MajorProblem);
			}
			else if ((int)buildingData.m_serviceProblemTimer >= 4) {
				buildingData.m_problems = Notification.AddProblems(buildingData.m_problems, Notification.Problem1.LandValueLow);
			}
			else {
				buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.LandValueLow);
			}
		}
		else {
			buildingData.m_serviceProblemTimer = 0;
			buildingData.m_problems = Notification.RemoveProblems(buildingData.m_problems, Notification.Problem1.LandValueLow);
		}
		// A higher target zeroes both progress values. A high-rise ban holds generic high
		// buildings at level 2 and stores progress 1, which GetLevelUpInfo reports as the ban.
		if ((int)level3 > (int)buildingData.m_level) {
			num3 = 0;
			num5 = 0;
			if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
				if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.HighriseBan) != DistrictPolicies.CityPlanning.None && level3 == ItemClass.Level.Level3) {
					instance.m_districts.m_buffer[(int)district].m_cityPlanningPoliciesEffect |= DistrictPolicies.CityPlanning.HighriseBan;
					level3 = ItemClass.Level.Level2;
					num3 = 1;
				}
			}
			// An upgrade starts only with no problems, an available upgrade prefab and no
			// evacuation in progress. The construction state is reset first so the new model
			// builds from zero.
			if (buildingData.m_problems.IsNone && (int)level3 > (int)buildingData.m_level && this.GetUpgradeInfo(buildingID, ref buildingData) != null && !Singleton<DisasterManager>.instance.IsEvacuating(buildingData.m_position)) {
				frameData.m_constructState = 0;
				this.StartUpgrading(buildingID, ref buildingData);
			}
		}
		// Packs wealth progress into the low nibble and land value progress into the high nibble.
		// Both are at most 15, so the value fits in a byte.
		buildingData.m_levelUpProgress = (byte)(num3 | num5 << 4);
	}

	public override bool GetFireParameters(ushort buildingID, ref Building buildingData, out int fireHazard, out int fireSize, out int fireTolerance)
	{
		// Inactive buildings carry no fire hazard. Size and tolerance are fixed, except under
		// wall-to-wall specialization, which doubles the hazard and halves the tolerance from 10
		// to 5. A park's specializations take precedence over the district's.
		fireHazard = (((buildingData.m_flags & Building.Flags.Active) == Building.Flags.None) ? 0 : ((int)buildingData.m_fireHazard));
		fireSize = 127;
		fireTolerance = 10;
		DistrictManager instance = Singleton<DistrictManager>.instance;
		byte district = instance.GetDistrict(buildingData.m_position);
		byte park = instance.GetPark(buildingData.m_position);
		DistrictPolicies.Specialization specialization = DistrictPolicies.Specialization.None;
		if (park != 0) {
			specialization |= instance.m_parks.m_buffer[(int)park].m_specializationPolicies;
		}
		if (specialization == DistrictPolicies.Specialization.None && district != 0) {
			specialization |= instance.m_districts.m_buffer[(int)district].m_specializationPolicies;
		}
		if ((specialization & DistrictPolicies.Specialization.CommercialWallToWall) != DistrictPolicies.Specialization.None) {
			fireHazard *= 2;
			fireTolerance /= 2;
		}
		return true;
	}

	private TransferManager.TransferReason GetIncomingTransferReason()
	{
		return this.m_incomingResource;
	}

	/// <summary>
	/// One delivery load. It sets the minimum store size (four loads), the reorder margin (half a
	/// load) and the scale of delivery priority.
	/// </summary>
	private int MaxIncomingLoadSize()
	{
		return 4000;
	}

	/// <summary>
	/// Decides whether the building sells entertainment or one of eight shopping kinds. The chance
	/// of entertainment is 2% for generic low, 4% for generic high and wall-to-wall, 20% for
	/// leisure, 80% for tourist and 0% for eco. The randomizer is seeded with the building ID and
	/// drawn in a fixed order, so a building always returns the same reason.
	/// </summary>
	private TransferManager.TransferReason GetOutgoingTransferReason(ushort buildingID)
	{
		int num = 0;
		if (this.m_info.m_class.isCommercialLowGeneric) {
			num = 2;
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			num = 4;
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			num = 20;
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			num = 80;
		}
		else if (this.m_info.m_class.isCommercialEco) {
			num = 0;
		}
		Randomizer randomizer = new Randomizer((int)buildingID);
		if (randomizer.Int32(100u) < num) {
			switch (randomizer.Int32(4u)) {
			case 0:
				return TransferManager.TransferReason.Entertainment;
			case 1:
				return TransferManager.TransferReason.EntertainmentB;
			case 2:
				return TransferManager.TransferReason.EntertainmentC;
			case 3:
				return TransferManager.TransferReason.EntertainmentD;
			default:
				return TransferManager.TransferReason.Entertainment;
			}
		}
		else {
			switch (randomizer.Int32(8u)) {
			case 0:
				return TransferManager.TransferReason.Shopping;
			case 1:
				return TransferManager.TransferReason.ShoppingB;
			case 2:
				return TransferManager.TransferReason.ShoppingC;
			case 3:
				return TransferManager.TransferReason.ShoppingD;
			case 4:
				return TransferManager.TransferReason.ShoppingE;
			case 5:
				return TransferManager.TransferReason.ShoppingF;
			case 6:
				return TransferManager.TransferReason.ShoppingG;
			case 7:
				return TransferManager.TransferReason.ShoppingH;
			default:
				return TransferManager.TransferReason.Shopping;
			}
		}
	}

	/// <summary>
	/// Estimates how an event changes this building's condition. It applies the resource's effect
	/// curve to the current local value with and without the added amount, divides the change by a
	/// per-resource divisor, and clamps the result to between -1 and 1. Abandoned or collapsed
	/// buildings report no impact.
	/// </summary>
	public override float GetEventImpact(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource, float amount)
	{
		if ((data.m_flags & (Building.Flags.Abandoned | Building.Flags.Collapsed)) != Building.Flags.None) {
			return 0f;
		}
		switch (resource) {
		case ImmaterialResourceManager.Resource.PoliceDepartment:
		case ImmaterialResourceManager.Resource.PublicTransport:
		case ImmaterialResourceManager.Resource.Entertainment:
		{
			int illegalValue;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue);
			int num = ImmaterialResourceManager.CalculateResourceEffect(illegalValue, 100, 500, 50, 100);
			int num2 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue + Mathf.RoundToInt(amount), 100, 500, 50, 100);
			return Mathf.Clamp((float)(num2 - num) / 100f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.HealthCare:
		case ImmaterialResourceManager.Resource.FireDepartment:
		case ImmaterialResourceManager.Resource.DeathCare:
		case ImmaterialResourceManager.Resource.PostService:
		{
			int illegalValue2;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue2);
			int num3 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue2, 100, 500, 50, 100);
			int num4 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue2 + Mathf.RoundToInt(amount), 100, 500, 50, 100);
			return Mathf.Clamp((float)(num4 - num3) / 200f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.EducationElementary:
		case ImmaterialResourceManager.Resource.EducationHighSchool:
		case ImmaterialResourceManager.Resource.EducationUniversity:
		{
			int illegalValue3;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue3);
			int num5 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue3, 100, 500, 50, 100);
			int num6 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue3 + Mathf.RoundToInt(amount), 100, 500, 50, 100);
			return Mathf.Clamp((float)(num6 - num5) / 300f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.NoisePollution:
		{
			int illegalValue4;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue4);
			int num7 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue4, 10, 100, 0, 100);
			int num8 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue4 + Mathf.RoundToInt(amount), 10, 100, 0, 100);
			return Mathf.Clamp((float)(num8 - num7) / 250f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.Abandonment:
		{
			int illegalValue5;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue5);
			int num9 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue5, 15, 50, 10, 20);
			int num10 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue5 + Mathf.RoundToInt(amount), 15, 50, 10, 20);
			return Mathf.Clamp((float)(num10 - num9) / 100f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.CargoTransport:
		{
			int illegalValue6;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue6);
			int num11 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue6, 100, 500, 50, 100);
			int num12 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue6 + Mathf.RoundToInt(amount), 100, 500, 50, 100);
			return Mathf.Clamp((float)(num12 - num11) / 150f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.FirewatchCoverage:
		{
			int illegalValue7;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue7);
			int num13 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue7, 100, 1000, 0, 25);
			int num14 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue7 + Mathf.RoundToInt(amount), 100, 1000, 0, 25);
			return Mathf.Clamp((float)(num14 - num13) / 100f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.RadioCoverage:
		case ImmaterialResourceManager.Resource.DisasterCoverage:
		{
			int illegalValue8;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue8);
			int num15 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue8, 50, 100, 20, 25);
			int num16 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue8 + Mathf.RoundToInt(amount), 50, 100, 20, 25);
			return Mathf.Clamp((float)(num16 - num15) / 100f, -1f, 1f);
		}
		case ImmaterialResourceManager.Resource.CashCollecting:
		{
			int illegalValue9;
			Singleton<ImmaterialResourceManager>.instance.CheckLocalResource(resource, data.m_position, out illegalValue9);
			int num17 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue9, 50, 100, 20, 25);
			int num18 = ImmaterialResourceManager.CalculateResourceEffect(illegalValue9 + Mathf.RoundToInt(amount), 50, 100, 20, 25);
			return Mathf.Clamp((float)(num18 - num17) / 100f, -1f, 1f);
		}
		default:
			return base.GetEventImpact(buildingID, ref data, resource, amount);
		}
	}

	/// <summary>
	/// Same approach for ground pollution, read from the pollution map and divided by 150. Other
	/// natural resources use the base class.
	/// </summary>
	public override float GetEventImpact(ushort buildingID, ref Building data, NaturalResourceManager.Resource resource, float amount)
	{
		if ((data.m_flags & (Building.Flags.Abandoned | Building.Flags.Collapsed)) != Building.Flags.None) {
			return 0f;
		}
		switch (resource) {
		case NaturalResourceManager.Resource.Pollution: {
			byte illegalValue;
			Singleton<NaturalResourceManager>.instance.CheckPollution(data.m_position, out illegalValue);
			int num = ImmaterialResourceManager.CalculateResourceEffect((int)illegalValue, 50, 255, 50, 100);
			int num2 = ImmaterialResourceManager.CalculateResourceEffect((int)illegalValue + Mathf.RoundToInt(amount), 50, 255, 50, 100);
			return Mathf.Clamp((float)(num2 - num) / 150f, -1f, 1f);
		}
		default:
			return base.GetEventImpact(buildingID, ref data, resource, amount);
		}
	}

	/// <summary>
	/// Commercial buildings have no homes.
	/// </summary>
	public override int CalculateHomeCount(ItemClass.Level level, Randomizer r, int width, int length)
	{
		return 0;
	}

	/// <summary>
	/// Visit places per 100 area cells by type and level. The result is max(200, area * rate +
	/// random 0..99) / 100, so it is never below 2. A 2x2 generic low level 1 lot gives 360..459,
	/// which is 3 or 4. Types not listed get 0.
	/// </summary>
	public override int CalculateVisitplaceCount(ItemClass.Level level, Randomizer r, int width, int length)
	{
		int num = 0;
		if (this.m_info.m_class.isCommercialLowGeneric) {
			if (level == ItemClass.Level.Level1) {
				num = 90;
			}
			else if (level == ItemClass.Level.Level2) {
				num = 100;
			}
			else {
				num = 110;
			}
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			if (level == ItemClass.Level.Level1) {
				num = 200;
			}
			else if (level == ItemClass.Level.Level2) {
				num = 300;
			}
			else {
				num = 400;
			}
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			num = 250;
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			num = 250;
		}
		else if (this.m_info.m_class.isCommercialEco) {
			num = 100;
		}
		if (num != 0) {
			num = Mathf.Max(200, width * length * num + r.Int32(100u)) / 100;
		}
		return num;
	}

	/// <summary>
	/// The total is computed the same way as visit places. It is then split across the four
	/// education levels in proportion to the given weights, with random rounding. The remainder
	/// goes to level 3, so the four counts always add up to the total.
	/// </summary>
	public override void CalculateWorkplaceCount(ItemClass.Level level, Randomizer r, int width, int length, out int level0, out int level1, out int level2, out int level3)
	{
		int num = 0;
		level0 = 100;
		level1 = 0;
		level2 = 0;
		level3 = 0;
		if (this.m_info.m_class.isCommercialLowGeneric) {
			if (level == ItemClass.Level.Level1) {
				num = 50;
				level0 = 100;
				level1 = 0;
				level2 = 0;
				level3 = 0;
			}
			else if (level == ItemClass.Level.Level2) {
				num = 75;
				level0 = 20;
				level1 = 60;
				level2 = 20;
				level3 = 0;
			}
			else {
				num = 100;
				level0 = 5;
				level1 = 15;
				level2 = 30;
				level3 = 50;
			}
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			if (level == ItemClass.Level.Level1) {
				num = 75;
				level0 = 0;
				level1 = 40;
				level2 = 50;
				level3 = 10;
			}
			else if (level == ItemClass.Level.Level2) {
				num = 100;
				level0 = 0;
				level1 = 20;
				level2 = 50;
				level3 = 30;
			}
			else {
				num = 125;
				level0 = 0;
				level1 = 0;
				level2 = 40;
				level3 = 60;
			}
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			num = 100;
			level0 = 30;
			level1 = 30;
			level2 = 20;
			level3 = 20;
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			num = 100;
			level0 = 20;
			level1 = 20;
			level2 = 30;
			level3 = 30;
		}
		else if (this.m_info.m_class.isCommercialEco) {
			num = 100;
			level0 = 50;
			level1 = 50;
			level2 = 0;
			level3 = 0;
		}
		if (num != 0) {
			num = Mathf.Max(200, width * length * num + r.Int32(100u)) / 100;
			int num2 = level0 + level1 + level2 + level3;
			if (num2 != 0) {
				// Each share is taken from what remains. For example, 3 workers with weights
				// 0/40/50/10 give level0 = 0, then level1 = (3 * 40 + r) / 100, which is 1 or 2.
				level0 = (num * level0 + r.Int32((uint)num2)) / num2;
				num -= level0;
			}
			num2 = level1 + level2 + level3;
			if (num2 != 0) {
				level1 = (num * level1 + r.Int32((uint)num2)) / num2;
				num -= level1;
			}
			num2 = level2 + level3;
			if (num2 != 0) {
				level2 = (num * level2 + r.Int32((uint)num2)) / num2;
				num -= level2;
			}
			level3 = num;
		}
	}

	/// <summary>
	/// Only eco shops produce their own incoming stock: 50 per 100 area cells, with a minimum of 1.
	/// </summary>
	public override int CalculateProductionCapacity(ItemClass.Level level, Randomizer r, int width, int length)
	{
		int num = 0;
		if (this.m_info.m_class.isCommercialEco) {
			num = 50;
		}
		if (num != 0) {
			num = Mathf.Max(100, width * length * num + r.Int32(100u)) / 100;
		}
		return num;
	}

	/// <summary>
	/// Per-type base rates per 100 units of production, scaled by productionRate with a random
	/// remainder and a minimum of 1 wherever the base is non-zero. Water and sewage share one
	/// random draw, so equal bases give equal results.
	/// </summary>
	public override void GetConsumptionRates(ItemClass.Level level, Randomizer r, int productionRate, out int electricityConsumption, out int waterConsumption, out int sewageAccumulation, out int garbageAccumulation, out int incomeAccumulation, out int mailAccumulation)
	{
		electricityConsumption = 0;
		waterConsumption = 0;
		sewageAccumulation = 0;
		garbageAccumulation = 0;
		incomeAccumulation = 0;
		mailAccumulation = 0;
		if (this.m_info.m_class.isCommercialLowGeneric) {
			switch (level) {
			case ItemClass.Level.Level1:
				electricityConsumption = 50;
				waterConsumption = 60;
				sewageAccumulation = 60;
				garbageAccumulation = 100;
				incomeAccumulation = 520;
				mailAccumulation = 100;
				break;
			case ItemClass.Level.Level2:
				electricityConsumption = 60;
				waterConsumption = 80;
				sewageAccumulation = 80;
				garbageAccumulation = 50;
				incomeAccumulation = 800;
				mailAccumulation = 50;
				break;
			case ItemClass.Level.Level3:
				electricityConsumption = 70;
				waterConsumption = 100;
				sewageAccumulation = 100;
				garbageAccumulation = 25;
				incomeAccumulation = 1120;
				mailAccumulation = 25;
				break;
			}
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			switch (level) {
			case ItemClass.Level.Level1:
				electricityConsumption = 30;
				waterConsumption = 70;
				sewageAccumulation = 70;
				garbageAccumulation = 50;
				incomeAccumulation = 280;
				mailAccumulation = 50;
				break;
			case ItemClass.Level.Level2:
				electricityConsumption = 30;
				waterConsumption = 60;
				sewageAccumulation = 60;
				garbageAccumulation = 50;
				incomeAccumulation = 560;
				mailAccumulation = 50;
				break;
			case ItemClass.Level.Level3:
				electricityConsumption = 30;
				waterConsumption = 50;
				sewageAccumulation = 50;
				garbageAccumulation = 25;
				incomeAccumulation = 800;
				mailAccumulation = 25;
				break;
			}
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			electricityConsumption = 50;
			waterConsumption = 60;
			sewageAccumulation = 60;
			garbageAccumulation = 50;
			incomeAccumulation = 1000;
			mailAccumulation = 75;
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			electricityConsumption = 30;
			waterConsumption = 80;
			sewageAccumulation = 80;
			garbageAccumulation = 60;
			incomeAccumulation = 600;
			mailAccumulation = 125;
		}
		else if (this.m_info.m_class.isCommercialEco) {
			electricityConsumption = 72;
			waterConsumption = 70;
			sewageAccumulation = 70;
			garbageAccumulation = 40;
			incomeAccumulation = 700;
			mailAccumulation = 50;
		}
		if (electricityConsumption != 0) {
			electricityConsumption = Mathf.Max(100, productionRate * electricityConsumption + r.Int32(100u)) / 100;
		}
		if (waterConsumption != 0) {
			int num = r.Int32(100u);
			waterConsumption = Mathf.Max(100, productionRate * waterConsumption + num) / 100;
			if (sewageAccumulation != 0) {
				sewageAccumulation = Mathf.Max(100, productionRate * sewageAccumulation + num) / 100;
			}
		}
		else if (sewageAccumulation != 0) {
			sewageAccumulation = Mathf.Max(100, productionRate * sewageAccumulation + r.Int32(100u)) / 100;
		}
		if (garbageAccumulation != 0) {
			garbageAccumulation = Mathf.Max(100, productionRate * garbageAccumulation + r.Int32(100u)) / 100;
		}
		// Income is not divided by 100. It is the faculty-boosted base times the rate, so a rate
		// of 10 on generic low level 1 gives at least 5200. This is why later steps scale income
		// separately.
		if (incomeAccumulation != 0) {
			incomeAccumulation = UniqueFacultyAI.IncreaseByBonus(UniqueFacultyAI.FacultyBonus.Tourism, incomeAccumulation);
			incomeAccumulation = productionRate * incomeAccumulation;
		}
		if (mailAccumulation != 0) {
			mailAccumulation = Mathf.Max(100, productionRate * mailAccumulation + r.Int32(100u)) / 100;
		}
	}

	/// <summary>
	/// Noise per 100 production, rounded up; a rate of 10 for generic high level 1 gives (2000 +
	/// 99) / 100 = 20. Ground pollution is always 0 for commercial buildings.
	/// </summary>
	public override void GetPollutionRates(ItemClass.Level level, int productionRate, DistrictPolicies.CityPlanning cityPlanningPolicies, out int groundPollution, out int noisePollution)
	{
		noisePollution = 0;
		if (this.m_info.m_class.isCommercialLowGeneric) {
			switch (level) {
			case ItemClass.Level.Level1:
				noisePollution = 140;
				break;
			case ItemClass.Level.Level2:
				noisePollution = 120;
				break;
			case ItemClass.Level.Level3:
				noisePollution = 100;
				break;
			}
		}
		else if (this.m_info.m_class.isCommercialHighGenegic || this.m_info.m_class.isCommercialWallToWall) {
			switch (level) {
			case ItemClass.Level.Level1:
				noisePollution = 200;
				break;
			case ItemClass.Level.Level2:
				noisePollution = 175;
				break;
			case ItemClass.Level.Level3:
				noisePollution = 150;
				break;
			}
		}
		else if (this.m_info.m_class.isCommercialLeisure) {
			if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.NoLoudNoises) != DistrictPolicies.CityPlanning.None) {
				noisePollution = 150;
			}
			else {
				noisePollution = 300;
			}
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			noisePollution = 150;
		}
		else if (this.m_info.m_class.isCommercialEco) {
			noisePollution = 0;
		}
		groundPollution = 0;
		noisePollution = (productionRate * noisePollution + 99) / 100;
	}

	/// <summary>
	/// Leisure adds a base plus a tax-dependent bonus that shrinks as tax rises. The bonus is full
	/// when untaxed; at tax 9 entertainment gets 50 / 10 = 5 and attractiveness gets 4 / 5 = 0.
	/// Tourist buildings give attractiveness 8. Both values are scaled by rate / 100 with random
	/// rounding, then boosted by the tourism faculty.
	/// </summary>
	private void GetAccumulation(Randomizer r, int productionRate, int taxRate, DistrictPolicies.CityPlanning cityPlanningPolicies, DistrictPolicies.Taxation taxationPolicies, out int entertainment, out int attractiveness)
	{
		entertainment = 0;
		attractiveness = 0;
		if (this.m_info.m_class.isCommercialLeisure) {
			if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.NoLoudNoises) != DistrictPolicies.CityPlanning.None) {
				entertainment = 25;
				attractiveness = 2;
			}
			else {
				entertainment = 50;
				attractiveness = 4;
			}
			if ((taxationPolicies & DistrictPolicies.Taxation.DontTaxLeisure) != DistrictPolicies.Taxation.None) {
				entertainment += 50;
				attractiveness += 4;
			}
			else {
				entertainment += 50 / (taxRate + 1);
				attractiveness += 4 / ((taxRate >> 1) + 1);
			}
		}
		else if (this.m_info.m_class.isCommercialTourist) {
			attractiveness = 8;
		}
		if (entertainment != 0) {
			entertainment = (productionRate * entertainment + r.Int32(100u)) / 100;
		}
		if (attractiveness != 0) {
			attractiveness = (productionRate * attractiveness + r.Int32(100u)) / 100;
		}
		attractiveness = UniqueFacultyAI.IncreaseByBonus(UniqueFacultyAI.FacultyBonus.Tourism, attractiveness);
		entertainment = UniqueFacultyAI.IncreaseByBonus(UniqueFacultyAI.FacultyBonus.Tourism, entertainment);
	}

	/// <summary>
	/// Uses names specific to the prefab when any exist. Otherwise it uses generic low or high
	/// names for the building's level. The pick is seeded with the building ID, so the name is
	/// stable. Returns null when the prefab has no data index.
	/// </summary>
	public override string GenerateName(ushort buildingID, InstanceID caller)
	{
		if (this.m_info.m_prefabDataIndex != -1) {
			Randomizer r = new Randomizer((int)buildingID);
			string prefabName = PrefabCollection<BuildingInfo>.PrefabName((uint)this.m_info.m_prefabDataIndex);
			uint num = Locale.CountUnchecked("BUILDING_NAME", prefabName);
			if (num != 0u) {
				return Locale.Get("BUILDING_NAME", prefabName, r.Int32(num));
			}
			else if (this.m_info.m_class.isCommercialLowGeneric) {
				prefabName = this.m_info.m_class.m_level.ToString();
				num = Locale.Count("COMMERCIAL_LOW_NAME", prefabName);
				return Locale.Get("COMMERCIAL_LOW_NAME", prefabName, r.Int32(num));
			}
			else {
				prefabName = this.m_info.m_class.m_level.ToString();
				num = Locale.Count("COMMERCIAL_HIGH_NAME", prefabName);
				return Locale.Get("COMMERCIAL_HIGH_NAME", prefabName, r.Int32(num));
			}
		}
		return null;
	}

	/// <summary>
	/// Maps the specialized sub-services to the district specialization they need. Generic
	/// sub-services need none, which SimulationStep uses to demolish them in specialized areas.
	/// </summary>
	private DistrictPolicies.Specialization SpecialPolicyNeeded()
	{
		switch (this.m_info.m_class.m_subService) {
		case ItemClass.SubService.CommercialLeisure:
			return DistrictPolicies.Specialization.Leisure;
		case ItemClass.SubService.CommercialTourist:
			return DistrictPolicies.Specialization.Tourist;
		case ItemClass.SubService.CommercialEco:
			return DistrictPolicies.Specialization.Organic;
		case ItemClass.SubService.CommercialWallToWall:
			return DistrictPolicies.Specialization.CommercialWallToWall;
		default:
			return DistrictPolicies.Specialization.None;
		}
	}

	public CommercialBuildingAI()
	{
	}

	/// <summary>
	/// The material this building type receives by delivery. InitializePrefab rejects values
	/// outside its list; None means the building takes no deliveries.
	/// </summary>
	public TransferManager.TransferReason m_incomingResource = TransferManager.TransferReason.Goods;
}
