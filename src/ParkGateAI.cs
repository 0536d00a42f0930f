/// <summary>
/// An entrance of a park area of m_parkType; the main gate names and opens the area.
/// </summary>
public class ParkGateAI : PlayerBuildingAI
{
	public DistrictPark.ParkType m_parkType;

	public bool m_mainGate = true;
}
