using UnityEngine;

/// <summary>
/// Where mods may change which zoned building spawns. No building extension is loaded, so the
/// service, sub service, level and style stay as the zone worked them out.
/// </summary>
public class BuildingWrapper
{
	private BuildingManager m_BuildingManager;

	public BuildingWrapper(BuildingManager buildingManager)
	{
		m_BuildingManager = buildingManager;
	}

	public void OnCalculateSpawn(Vector3 location, ref ItemClass.Service service, ref ItemClass.SubService subService, ref ItemClass.Level level, ref ushort style)
	{
	}

	public void Release()
	{
		m_BuildingManager = null;
	}
}
