using ColossalFramework.UI;

/// <summary>
/// Base of the option panels a construction panel shows on the options bar (road, zoning,
/// landscaping... options).
/// </summary>
public class OptionPanelBase : UICustomControl
{
	public void ShowPanel()
	{
		component.Show();
	}

	public void Hide()
	{
		component.Hide();
	}
}
