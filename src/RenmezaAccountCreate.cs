using System;
using System.Globalization;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The modal that creates a publisher account from an e-mail, a password and a birth date. It
/// closes with result 1 once the account exists (the caller then signs in with m_Email and
/// m_Password), 0 when cancelled.
/// </summary>
public class RenmezaAccountCreate : UICustomControl
{
	/// <summary>
	/// The template of the confirmation e-mail and the page its link opens; set at start-up.
	/// </summary>
	public static string emailTemplate;

	public static string landingUrl;

	public UITextField m_Email;

	public UITextField m_Password;

	private UITextField m_BirthDate;

	private UICheckBox m_Newsletter;

	private UIButton m_Create;

	private void Awake()
	{
		m_Email = Find<UITextField>("Email");
		m_Password = Find<UITextField>("Password");
		m_BirthDate = Find<UITextField>("BirthDate");
		m_Newsletter = Find<UICheckBox>("Newsletter");
		m_Create = Find<UIButton>("Create");
		if (m_Create != null)
		{
			m_Create.eventClick += (c, p) => OnCreate();
		}
		UIButton cancel = Find<UIButton>("Cancel");
		if (cancel != null)
		{
			cancel.eventClick += (c, p) => OnCancel();
		}
	}

	/// <summary>
	/// The birth date is read as year-month-day; the country is the one of this machine.
	/// </summary>
	public void OnCreate()
	{
		DateTime birth;
		if (m_BirthDate == null || !DateTime.TryParseExact(m_BirthDate.text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birth))
		{
			ShowError("Birth date must read year-month-day, e.g. 1990-04-21");
			return;
		}
		if (string.IsNullOrEmpty(m_Email.text) || m_Email.text.IndexOf('@') <= 0 || string.IsNullOrEmpty(m_Password.text))
		{
			ShowError("E-mail and password are needed");
			return;
		}
		m_Create.isEnabled = false;
		bool newsletter = m_Newsletter != null && m_Newsletter.isChecked;
		Singleton<PopsManager>.instance.CreateAccount(m_Email.text, m_Password.text, birth, RegionInfo.CurrentRegion.TwoLetterISORegionName, newsletter, OnCreated);
	}

	private void OnCreated(PopsManager.AccountActionResult result)
	{
		m_Create.isEnabled = true;
		if (result.Success)
		{
			UIView.library.Hide(component.name, 1);
		}
		else
		{
			ShowError(result.StatusMessage);
		}
	}

	public void OnCancel()
	{
		UIView.library.Hide(component.name, 0);
	}

	private static void ShowError(string message)
	{
		UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage(Locale.Get("EXCEPTIONTITLE", "PdxAccountError"), message, true);
	}
}
