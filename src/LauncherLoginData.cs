using ColossalFramework;

/// <summary>
/// What the launcher passed on the command line: its session token, and whether to continue
/// the last save at once.
/// </summary>
public class LauncherLoginData : SingletonLite<LauncherLoginData>
{
	public string m_sessionToken;

	public bool m_continue;
}
