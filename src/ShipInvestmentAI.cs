/*
 * Prices the investment on a log curve from the average resident plus tourist passengers in
 * passenger entry 3. 990 passengers give log10(100) * 3000 = 6000.
 */
using ColossalFramework;
using UnityEngine;

public class ShipInvestmentAI : InvestmentAI
{
	private readonly float kLogFunctionMultiplierY = 3000f;

	private readonly float kLogFunctionMultiplierX = 0.1f;

	protected override float CalculateValue(byte investmentID, ref Investment data)
	{
		TransportManager instance = Singleton<TransportManager>.instance;
		uint num = instance.m_passengers[3].m_residentPassengers.m_averageCount + instance.m_passengers[3].m_touristPassengers.m_averageCount;
		return Mathf.Log10((float)num * kLogFunctionMultiplierX + 1f) * kLogFunctionMultiplierY;
	}
}
