using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The modal that tells of an error or another problem: a caption, the message, and an error
/// icon shown only for errors. Its "Close" button or the Escape key closes it.
/// </summary>
public class ExceptionPanel : UICustomControl
{
	private UILabel m_Caption;

	private UILabel m_Message;

	private UIComponent m_ErrorIcon;

	private void Awake()
	{
		m_Caption = Find<UILabel>("Caption");
		m_Message = Find<UILabel>("ExceptionMessage");
		m_ErrorIcon = Find("ErrorIcon");
		UIButton close = Find<UIButton>("Close");
		if (close != null)
		{
			close.eventClick += (c, p) => OnClosed();
		}
		component.eventKeyDown += OnKeyDown;
	}

	public void SetMessage(string title, string message, bool error)
	{
		if (m_Caption != null)
		{
			m_Caption.text = title;
		}
		if (m_Message != null)
		{
			m_Message.text = message;
		}
		if (m_ErrorIcon != null)
		{
			m_ErrorIcon.isVisible = error;
		}
		if (error)
		{
			Debug.LogError(title + ": " + message);
		}
		else
		{
			Debug.Log(title + ": " + message);
		}
	}

	public void OnClosed()
	{
		UIView.library.Hide(GetType().Name);
	}

	private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (!p.used && (p.keycode == KeyCode.Escape || p.keycode == KeyCode.Return))
		{
			OnClosed();
			p.Use();
		}
	}
}
