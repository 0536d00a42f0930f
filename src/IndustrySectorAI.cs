/// <summary>
/// Values an industry sector from district entry 0 according to m_type. It takes the matching
/// industry's productivity times ten plus its area times 0.05, and doubles the result. For example,
/// productivity 50 and area 2000 give (500 + 100) × 2 = 1200. An m_type outside the five listed
/// members yields 0.
/// </summary>
public class IndustrySectorAI : InvestmentAI
{
    /// <summary>
    /// Set per instance; it starts as Generic, the enum's first member.
    /// </summary>
    public Type m_type;

    public IndustrySectorAI()
        : base()
    { }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        var baseValue = GetBaseValue();
        return baseValue * 2f;
    }

    public enum Type
    {
        Generic,
        Farming,
        Forestry,
        Ore,
        Oil
    }

    private float GetBaseValue()
    {
        switch (m_type)
        {
            case Type.Generic:
                return DistrictManager.instance.m_districts.m_buffer[0].GetGenericIndustryProductivity() * 10 + DistrictManager.instance.m_districts.m_buffer[0].GetGenericIndustryArea() * 0.05f;
            case Type.Farming:
                return DistrictManager.instance.m_districts.m_buffer[0].GetFarmingIndustryProductivity() * 10 + DistrictManager.instance.m_districts.m_buffer[0].GetFarmingIndustryArea() * 0.05f;
            case Type.Forestry:
                return DistrictManager.instance.m_districts.m_buffer[0].GetForestryIndustryProductivity() * 10 + DistrictManager.instance.m_districts.m_buffer[0].GetForestryIndustryArea() * 0.05f;
            case Type.Ore:
                return DistrictManager.instance.m_districts.m_buffer[0].GetOreIndustryProductivity() * 10 + DistrictManager.instance.m_districts.m_buffer[0].GetOreIndustryArea() * 0.05f;
            case Type.Oil:
                return DistrictManager.instance.m_districts.m_buffer[0].GetOilIndustryProductivity() * 10 + DistrictManager.instance.m_districts.m_buffer[0].GetOilIndustryArea() * 0.05f;
        }
        return 0;
    }
}
