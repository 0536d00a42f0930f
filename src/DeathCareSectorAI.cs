/// <summary>
/// Values the sector from district entry 0. It takes death care productivity times ten, plus dead
/// capacity scaled by a hundredth and cremation capacity, with that sum divided by ten.
/// </summary>
public class DeathCareSectorAI : InvestmentAI
{
    public DeathCareSectorAI()
        : base()
    {
    }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        var deathCareProductivity = DistrictManager.instance.m_districts.m_buffer[0].GetDeathCareProductivity();
        var dead = DistrictManager.instance.m_districts.m_buffer[0].GetDeadCapacity();
        var cremate = DistrictManager.instance.m_districts.m_buffer[0].GetCremateCapacity();
        var deathDependency = (float)(((dead / 100) + cremate) / 10);
        return deathCareProductivity * 10 + deathDependency;
    }
}
