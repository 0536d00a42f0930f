using ColossalFramework.Globalization;
using ColossalFramework.UI;

/// <summary>
/// The modal "please wait" message shown while the game is busy; it has no buttons and stays
/// until Hide.
/// </summary>
public class WaitPanel : UICustomControl
{
	public static void ShowModal(string localeID)
	{
		WaitPanel panel = UIView.library.ShowModal<WaitPanel>(typeof(WaitPanel).Name);
		UILabel message = panel != null ? panel.Find<UILabel>("Message") : null;
		if (message != null)
		{
			message.text = Locale.Get(localeID);
		}
	}

	public static void Hide()
	{
		UIView.library.Hide(typeof(WaitPanel).Name);
	}
}
