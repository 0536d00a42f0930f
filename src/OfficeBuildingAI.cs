/// <summary>
/// A zoned office building: jobs that level up with education.
/// </summary>
public class OfficeBuildingAI : PrivateBuildingAI
{
	/// <summary>
	/// Starts the upgrade towards a higher level when there is a building to become.
	/// </summary>
	public void LevelUp(ushort buildingID, ref Building buildingData, ItemClass.Level targetLevel)
	{
		if ((int)targetLevel > buildingData.m_level && GetUpgradeInfo(buildingID, ref buildingData) != null)
		{
			StartUpgrading(buildingID, ref buildingData);
		}
	}
}
