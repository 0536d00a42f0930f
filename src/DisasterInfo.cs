/// <summary>
/// Prefab of a disaster kind.
/// </summary>
public class DisasterInfo : PrefabInfo
{
}
