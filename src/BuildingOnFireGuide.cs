using ColossalFramework;

/// <summary>
/// The building-on-fire hint: bound to a building only while that building burns.
/// </summary>
public class BuildingOnFireGuide : BuildingInstanceGuide
{
	public BuildingOnFireGuide()
	{
	}

	public override bool Validate()
	{
		if (!base.Validate())
		{
			return false;
		}
		return Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_buildingID].m_fireIntensity != 0;
	}
}
