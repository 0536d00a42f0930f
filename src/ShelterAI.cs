/*
 * Reports the shelter's water, food and electricity stores. The stockpile overrides return true
 * with each store's configured cap and rate, and the status getters read the building's buffers
 * against those same caps.
 */
using UnityEngine;

/// <summary>
/// An emergency shelter: it keeps stores of water, food (the first custom buffer) and
/// electricity for the evacuees, and may be opened for an evacuation (emptying).
/// </summary>
public class ShelterAI : PlayerBuildingAI
{
	public int m_waterStockpileAmount = 4000;

	public int m_waterStockpileRate = 20;

	public int m_goodsStockpileAmount = 4000;

	public int m_electricityStockpileAmount = 4000;

	public int m_electricityStockpileRate = 20;

	public override bool CanBeEmptied()
	{
		return true;
	}

	protected override bool CanStockpileWater(ushort buildingID, ref Building data, out int stockpileAmount, out int stockpileRate)
	{
		stockpileAmount = m_waterStockpileAmount;
		stockpileRate = m_waterStockpileRate;
		return true;
	}

	protected override bool CanStockpileElectricity(ushort buildingID, ref Building data, out int stockpileAmount, out int stockpileRate)
	{
		stockpileAmount = m_electricityStockpileAmount;
		stockpileRate = m_electricityStockpileRate;
		return true;
	}

	public void GetWaterStatus(ushort buildingID, ref Building data, out int amount, out int max)
	{
		max = m_waterStockpileAmount;
		// The amount is clamped to the cap, so a buffer above it reads as full. With the default
		// cap of 4000, a buffer of 4500 gives amount 4000 and max 4000.
		amount = Mathf.Min(data.m_waterBuffer, max);
	}

	public void GetFoodStatus(ushort buildingID, ref Building data, out int amount, out int max)
	{
		max = m_goodsStockpileAmount;
		// Food is the building's first custom buffer, capped by m_goodsStockpileAmount. No rate
		// field is read for it here.
		amount = Mathf.Min(data.m_customBuffer1, max);
	}

	public void GetElectricityStatus(ushort buildingID, ref Building data, out int amount, out int max)
	{
		max = m_electricityStockpileAmount;
		amount = Mathf.Min(data.m_electricityBuffer, max);
	}
}
