/// <summary>
/// Where mods hear of levels being loaded and unloaded. No loading extension is loaded, so the
/// relay only keeps whether a level is loaded; Release tells of the unloading still owed.
/// </summary>
public class LoadingWrapper
{
	private LoadingManager m_LoadingManager;

	private bool m_LevelLoaded;

	public LoadingWrapper(LoadingManager loadingManager)
	{
		m_LoadingManager = loadingManager;
	}

	public void OnLevelLoaded(SimulationManager.UpdateMode mode)
	{
		m_LevelLoaded = m_LoadingManager != null;
	}

	public void OnLevelUnloading()
	{
		m_LevelLoaded = false;
	}

	public void Release()
	{
		if (m_LevelLoaded)
		{
			OnLevelUnloading();
		}
		m_LoadingManager = null;
	}
}
