/// <summary>
/// Behaviour of one building kind.
/// </summary>
public class BuildingAI : PrefabAI
{
	/// <summary>
	/// Whether the guide may point out a placed building of this kind that nothing uses.
	/// </summary>
	public virtual bool EnableNotUsedGuide()
	{
		return false;
	}

	/// <summary>
	/// Wonders are unique landmark buildings.
	/// </summary>
	public virtual bool IsWonder()
	{
		return false;
	}
}
