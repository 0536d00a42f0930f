/// <summary>
/// Values the company at the vehicle manager's current vehicle count.
/// </summary>
public class FuelCompanyAI : InvestmentAI
{
    public FuelCompanyAI()
        : base()
    {
    }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        return VehicleManager.instance.m_vehicleCount;
    }
}
