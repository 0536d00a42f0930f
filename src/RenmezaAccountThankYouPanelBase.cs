using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The thank-you modal shown after the first sign-in or a new account. Several panels share it
/// under their own names; "Close", Return or Escape closes the one shown with result 1.
/// </summary>
public class RenmezaAccountThankYouPanelBase : UICustomControl
{
	protected virtual void Awake()
	{
		UIButton close = Find<UIButton>("Close");
		if (close != null)
		{
			close.eventClick += (c, p) => OnClose();
		}
		component.eventKeyDown += OnKeyDown;
	}

	public virtual void OnClose()
	{
		UIView.library.Hide(component.name, 1);
	}

	private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (!p.used && (p.keycode == KeyCode.Return || p.keycode == KeyCode.Escape))
		{
			p.Use();
			OnClose();
		}
	}
}
