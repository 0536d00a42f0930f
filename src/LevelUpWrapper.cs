/// <summary>
/// Where mods may change how buildings level up. No level-up extension is loaded, so the target
/// level, the progress values and the land value check stay as the building AI worked them out.
/// </summary>
public class LevelUpWrapper
{
	private BuildingManager m_BuildingManager;

	public LevelUpWrapper(BuildingManager buildingManager)
	{
		m_BuildingManager = buildingManager;
	}

	public void OnCalculateCommercialLevelUp(ref ItemClass.Level targetLevel, ref int wealthProgress, ref int landValueProgress, ref bool landValueTooLow, int averageWealth, int landValue, ushort buildingID, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level currentLevel)
	{
	}

	public void Release()
	{
		m_BuildingManager = null;
	}
}
