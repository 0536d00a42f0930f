/// <summary>
/// Prefab of a building.
/// </summary>
public class BuildingInfo : PrefabInfo
{
}
