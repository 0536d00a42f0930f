using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The options window ("OptionsPanel" in the library): it holds the option pages (gameplay,
/// audio...) as children. "Close" or Escape closes it with result -1.
/// </summary>
public class OptionsMainPanel : UICustomControl
{
	private void Awake()
	{
		UIButton close = Find<UIButton>("Close");
		if (close != null)
		{
			close.eventClick += (c, p) => OnClosed();
		}
		component.eventKeyDown += OnKeyDown;
	}

	public void OnClosed()
	{
		UIView.library.Hide(component.name, -1);
	}

	private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (!p.used && p.keycode == KeyCode.Escape)
		{
			p.Use();
			OnClosed();
		}
	}
}
