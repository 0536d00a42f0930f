using System.Collections.Generic;

/// <summary>
/// Info panel of a zoned (private) building; also tells how many levels the buildings of a zone
/// reach.
/// </summary>
public class ZonedBuildingWorldInfoPanel : BuildingWorldInfoPanel
{
	private static readonly Dictionary<long, int> m_maxLevels = new Dictionary<long, int>();

	private static int m_maxLevelsPrefabCount = -1;

	/// <summary>
	/// The highest level (1 to 5) among the loaded buildings of the zone; 1 when none is loaded.
	/// </summary>
	public static int GetMaxLevel(ItemClass.Zone zone)
	{
		return GetMaxLevel(zone, ItemClass.Service.None, ItemClass.SubService.None, false);
	}

	/// <summary>
	/// As above, for the buildings of the zone that belong to that service and sub-service.
	/// </summary>
	public static int GetMaxLevel(ItemClass.Zone zone, ItemClass.Service service, ItemClass.SubService subService)
	{
		return GetMaxLevel(zone, service, subService, true);
	}

	private static int GetMaxLevel(ItemClass.Zone zone, ItemClass.Service service, ItemClass.SubService subService, bool byClass)
	{
		long key = ((long)zone << 40) | ((long)(int)service << 20) | (long)(int)subService | (byClass ? (1L << 62) : 0L);
		int count = PrefabCollection<BuildingInfo>.LoadedCount();
		lock (m_maxLevels)
		{
			if (count != m_maxLevelsPrefabCount)
			{
				m_maxLevels.Clear();
				m_maxLevelsPrefabCount = count;
			}
			int cached;
			if (m_maxLevels.TryGetValue(key, out cached))
			{
				return cached;
			}
			int maxLevel = 1;
			for (int i = 0; i < count; i++)
			{
				BuildingInfo info = PrefabCollection<BuildingInfo>.GetLoaded((uint)i);
				if (info == null || info.m_class == null)
				{
					continue;
				}
				ItemClass itemClass = info.m_class;
				if (itemClass.GetZone() != zone && itemClass.GetSecondaryZone() != zone)
				{
					continue;
				}
				if (byClass && (itemClass.m_service != service || itemClass.m_subService != subService))
				{
					continue;
				}
				if ((int)itemClass.m_level + 1 > maxLevel)
				{
					maxLevel = (int)itemClass.m_level + 1;
				}
			}
			m_maxLevels[key] = maxLevel;
			return maxLevel;
		}
	}
}
