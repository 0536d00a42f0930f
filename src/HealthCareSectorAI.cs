/// <summary>
/// Values the sector from district entry 0. It adds the sick share (100 minus final health) times
/// ten, health care productivity times five, and heal capacity divided by ten.
/// </summary>
public class HealthCareSectorAI : InvestmentAI
{
    public HealthCareSectorAI()
        : base()
    {
    }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        var sickPercentage = 100 - DistrictManager.instance.m_districts.m_buffer[0].m_residentialData.m_finalHealth;
        var healthCareProductivity = DistrictManager.instance.m_districts.m_buffer[0].GetHealthCareProductivity();
        var healthDependency = (float)(DistrictManager.instance.m_districts.m_buffer[0].GetHealCapacity() / 10);
        return sickPercentage * 10 + healthCareProductivity * 5 + healthDependency;
    }
}
