using ColossalFramework;

/// <summary>
/// Keeps milestones checked: asking it about a milestone runs that milestone's check.
/// </summary>
public class UnlockManager : Singleton<UnlockManager>
{
	/// <summary>
	/// Checks the milestone (forcing it passed or relocked when asked) and returns how many times
	/// it has passed.
	/// </summary>
	public int CheckMilestone(MilestoneInfo info, bool forceUnlock, bool forceRelock)
	{
		if ((object)info == null)
		{
			return 0;
		}
		return info.CheckPassed(forceUnlock, forceRelock).m_passedCount;
	}
}
