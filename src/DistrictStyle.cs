using System.Collections.Generic;

/// <summary>
/// A named set of zoned buildings that a district can be restricted to. The built-in styles come
/// with the game; the others are loaded from packages.
/// </summary>
public class DistrictStyle
{
	public const string kEuropeanStyleName = "European";
	public const string kEuropeanSuburbiaStyleName = "European Suburbia";
	public const string kModderPack5StyleName = "Modder Pack 5";
	public const string kModderPack11StyleName = "Modder Pack 11";
	public const string kModderPack14StyleName = "Modder Pack 14";

	private readonly string m_name;
	private readonly bool m_builtIn;
	private readonly List<BuildingInfo> m_infos = new List<BuildingInfo>();
	private readonly HashSet<int> m_affectedServices = new HashSet<int>();

	public DistrictStyle(string name, bool builtIn)
	{
		m_name = name;
		m_builtIn = builtIn;
	}

	public string Name => m_name;

	public bool BuiltIn => m_builtIn;

	public string PackageName { get; set; }

	/// <summary>
	/// The name saved with a district: package and style name, so that styles of the same name
	/// from two packages stay apart.
	/// </summary>
	public string FullName => string.IsNullOrEmpty(PackageName) ? m_name : PackageName + "." + m_name;

	public void Add(BuildingInfo info)
	{
		if (info == null || m_infos.Contains(info))
		{
			return;
		}
		m_infos.Add(info);
		m_affectedServices.Add(ServiceKey(info.m_class.m_service, info.m_class.m_subService, info.m_class.m_level));
	}

	/// <summary>
	/// True when the style holds a building of this service, sub-service and level; otherwise the
	/// district keeps spawning from the general lists.
	/// </summary>
	public bool AffectsService(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		return m_affectedServices.Contains(ServiceKey(service, subService, level));
	}

	public BuildingInfo[] GetBuildingInfos()
	{
		return m_infos.ToArray();
	}

	/// <summary>
	/// The prefab indices of the given buildings, in the same order.
	/// </summary>
	public ushort[] GetBuildingIndices(BuildingInfo[] infos)
	{
		ushort[] indices = new ushort[infos.Length];
		for (int i = 0; i < infos.Length; i++)
		{
			indices[i] = (ushort)infos[i].m_prefabDataIndex;
		}
		return indices;
	}

	private static int ServiceKey(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		return ((int)service << 16) | (((int)subService & 0xFF) << 8) | ((int)level & 0xFF);
	}
}
