using ColossalFramework;
using ColossalFramework.UI;
using PopsApi;

/// <summary>
/// The modal that asks the player to agree to the publisher's legal documents not yet agreed,
/// one after the other. Once the last is agreed, telemetry starts and the panel closes with
/// result 1.
/// </summary>
public class LegalDisclaimerPanel : UICustomControl
{
	private UILabel m_Title;

	private UILabel m_Link;

	private PopsApiWrapper.LegalDocument m_Current;

	public static bool ShouldShow()
	{
		return Singleton<PopsManager>.instance.UnreadLegalDocuments.Length > 0;
	}

	/// <summary>
	/// Starts hidden: the document is picked each time the panel is shown.
	/// </summary>
	private void Awake()
	{
		component.Hide();
		m_Title = Find<UILabel>("Title");
		m_Link = Find<UILabel>("Link");
		UIButton agree = Find<UIButton>("Agree");
		if (agree != null)
		{
			agree.eventClick += (c, p) => OnAgree();
		}
		UIButton open = Find<UIButton>("Open");
		if (open != null)
		{
			open.eventClick += (c, p) => OnOpenDocument();
		}
		component.eventVisibilityChanged += (c, visible) =>
		{
			if (visible)
			{
				ShowNext();
			}
		};
	}

	private void ShowNext()
	{
		PopsApiWrapper.LegalDocument[] unread = Singleton<PopsManager>.instance.UnreadLegalDocuments;
		m_Current = unread.Length > 0 ? unread[0] : null;
		if (m_Title != null)
		{
			m_Title.text = m_Current != null ? m_Current.Title : string.Empty;
		}
		if (m_Link != null)
		{
			m_Link.text = m_Current != null ? m_Current.Url : string.Empty;
		}
	}

	public void OnOpenDocument()
	{
		if (m_Current != null && !string.IsNullOrEmpty(m_Current.Url))
		{
			FileSystemUtils.OpenURLInOverlayOrBrowser(m_Current.Url);
		}
	}

	public void OnAgree()
	{
		if (m_Current != null)
		{
			Singleton<PopsManager>.instance.OnLegalDocumentAgreed(m_Current);
		}
		ShowNext();
		if (m_Current == null)
		{
			Singleton<PopsManager>.instance.BeginTelemetry();
			UIView.library.Hide(component.name, 1);
		}
	}
}
