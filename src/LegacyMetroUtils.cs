/// <summary>
/// Mends custom stations from packages older than version 7, whose metro paths name a metro net
/// of an older build: each such path is moved to the loaded metro net with the same AI.
/// </summary>
public static class LegacyMetroUtils
{
	public static void PatchBuildingPaths(BuildingInfo info)
	{
		if (info == null || info.m_paths == null)
		{
			return;
		}
		for (int i = 0; i < info.m_paths.Length; i++)
		{
			if ((object)info.m_paths[i] == null)
			{
				continue;
			}
			NetInfo net = info.m_paths[i].m_netInfo;
			if (net == null || net.m_class == null || net.m_class.m_subService != ItemClass.SubService.PublicTransportMetro || IsLoaded(net))
			{
				continue;
			}
			NetInfo current = FindLoadedMetroNet(net);
			if (current != null)
			{
				info.m_paths[i].m_netInfo = current;
			}
		}
	}

	private static bool IsLoaded(NetInfo net)
	{
		int count = PrefabCollection<NetInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			if (PrefabCollection<NetInfo>.GetLoaded((uint)i) == net)
			{
				return true;
			}
		}
		return false;
	}

	private static NetInfo FindLoadedMetroNet(NetInfo legacy)
	{
		System.Type aiType = legacy.m_netAI != null ? legacy.m_netAI.GetType() : null;
		int count = PrefabCollection<NetInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			NetInfo net = PrefabCollection<NetInfo>.GetLoaded((uint)i);
			if (net != null && !net.m_isCustomContent && net.m_class != null && net.m_class.m_subService == ItemClass.SubService.PublicTransportMetro && (net.m_netAI != null ? net.m_netAI.GetType() : null) == aiType)
			{
				return net;
			}
		}
		return null;
	}
}
