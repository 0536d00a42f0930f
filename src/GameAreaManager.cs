using ColossalFramework;

/// <summary>
/// The map tiles the city owns.
/// </summary>
public class GameAreaManager : Singleton<GameAreaManager>
{
	/// <summary>
	/// Number of owned tiles; a new city starts with one.
	/// </summary>
	public int m_areaCount = 1;
}
