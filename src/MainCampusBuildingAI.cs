/// <summary>
/// The administration building of a campus area of m_campusType.
/// </summary>
public class MainCampusBuildingAI : PlayerBuildingAI
{
	public DistrictPark.ParkType m_campusType;
}
