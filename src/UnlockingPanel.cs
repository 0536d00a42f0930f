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

	/// <summary>
	/// Opens the panel, or closes it when it is open.
	/// </summary>
	public void Toggle()
	{
		if (base.component.isVisible)
		{
			base.component.Hide();
		}
		else
		{
			base.component.Show(true);
		}
	}
}
