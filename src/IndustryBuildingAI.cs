using ColossalFramework;

/// <summary>
/// A building of an industry area of m_industryType. Its variations are the other loaded
/// prefabs of the same kind, area type and lot size, which the player may swap it for.
/// </summary>
public class IndustryBuildingAI : PlayerBuildingAI
{
	public DistrictPark.ParkType m_industryType;

	private int m_lastVariationIndex;

	/// <summary>
	/// True when there are variations to choose from (this prefab is among them).
	/// </summary>
	public bool GetVariations(out FastList<IndustryBuildingAI> variations)
	{
		variations = new FastList<IndustryBuildingAI>();
		int count = PrefabCollection<BuildingInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			BuildingInfo info = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
			if ((object)info == null)
			{
				continue;
			}
			IndustryBuildingAI other = info.m_buildingAI as IndustryBuildingAI;
			if ((object)other != null && other.GetType() == GetType() && other.m_industryType == m_industryType && info.m_cellWidth == m_info.m_cellWidth && info.m_cellLength == m_info.m_cellLength)
			{
				variations.Add(other);
			}
		}
		return variations.m_size != 0;
	}

	/// <summary>
	/// Remembers the variation last chosen, so the next placement starts from it.
	/// </summary>
	public void SetLastVariationIndex(int index)
	{
		m_lastVariationIndex = index;
	}
}
