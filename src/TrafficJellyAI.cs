/*
 * The price is the last traffic flow squared, divided by three: a flow of 60 gives 1200.
 */
using ColossalFramework;

public class TrafficJellyAI : InvestmentAI
{
	protected override float CalculateValue(byte investmentID, ref Investment data)
	{
		return Singleton<VehicleManager>.instance.m_lastTrafficFlow * Singleton<VehicleManager>.instance.m_lastTrafficFlow / 3u;
	}
}
