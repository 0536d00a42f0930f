using ColossalFramework.UI;

/// <summary>
/// The milestones-and-achievements panel.
/// </summary>
public class UnlockingPanel : UICustomControl
{
	/// <summary>
	/// Called when an achievement unlocks. The achievement list is built with the panel's
	/// achievements page, which this panel does not hold yet, so there is nothing to redo.
	/// </summary>
	public void RefreshAchievements()
	{
	}
}
