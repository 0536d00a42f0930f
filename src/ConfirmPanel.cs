using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The modal yes/no question. Its text is the locale entry of the given ID (the "Title" and
/// "Message" keys of it when present). The callback gets 1 for yes, 0 for no and -1 when the
/// panel is closed without an answer.
/// </summary>
public class ConfirmPanel : UICustomControl
{
	private UILabel m_Caption;

	private UILabel m_Message;

	public static void ShowModal(string localeID, UIView.ModalPoppedReturnCallback callback)
	{
		ConfirmPanel panel = UIView.library.ShowModal<ConfirmPanel>(typeof(ConfirmPanel).Name, callback);
		if (panel != null)
		{
			panel.SetMessage(localeID);
		}
	}

	private void Awake()
	{
		m_Caption = Find<UILabel>("Caption");
		m_Message = Find<UILabel>("Message");
		Hook("Yes", 1);
		Hook("No", 0);
		Hook("Close", -1);
		component.eventKeyDown += OnKeyDown;
	}

	private void Hook(string buttonName, int result)
	{
		UIButton button = Find<UIButton>(buttonName);
		if (button != null)
		{
			button.eventClick += (c, p) => Answer(result);
		}
	}

	private void SetMessage(string localeID)
	{
		string title = Locale.Exists(localeID, "Title") ? Locale.Get(localeID, "Title") : string.Empty;
		string message = Locale.Exists(localeID, "Message") ? Locale.Get(localeID, "Message") : Locale.Get(localeID);
		if (m_Caption != null)
		{
			m_Caption.text = title;
		}
		if (m_Message != null)
		{
			m_Message.text = message;
		}
	}

	public void Answer(int result)
	{
		UIView.library.Hide(GetType().Name, result);
	}

	private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (p.used)
		{
			return;
		}
		if (p.keycode == KeyCode.Escape)
		{
			Answer(-1);
			p.Use();
		}
		else if (p.keycode == KeyCode.Return)
		{
			Answer(1);
			p.Use();
		}
	}
}
