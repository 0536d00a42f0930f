/*
 * The price is 50 plus 21 per point of district 0's final crime rate.
 */
using ColossalFramework;

public class VeryLegitCompanyAI : InvestmentAI
{
	protected override float CalculateValue(byte investmentID, ref Investment data)
	{
		return 50f + (float)Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_finalCrimeRate * 21f;
	}
}
