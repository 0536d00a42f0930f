/// <summary>
/// The main building of an industry area of m_industryType.
/// </summary>
public class MainIndustryBuildingAI : PlayerBuildingAI
{
	public DistrictPark.ParkType m_industryType;
}
