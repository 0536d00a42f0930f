/*
 * Drives an account sign-in panel with three views (a login form, a logged-out view and a
 * logged-in view) on top of PopsManager, the manager that talks to the account service. Awake
 * picks one automatic login path: a launcher session token, a first-time or remembered Steam
 * login, or a saved encoded auth token. Each path ends in a callback that updates persistent
 * settings and switches the view. The settings fields (remember-me, login-used, linked,
 * prompted-to-link, Steam auto-login ID, last Steam ID) carry state between runs and decide which
 * path and which modal prompts appear next. Every LockUI call is paired with an UnlockUI in the
 * matching callback, and both animate under the shared key "PdxLogin", which OnDisable cancels.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using ColossalFramework.Security;
using System;
using UnityEngine;

public class RenmezaAccountPanel : UICustomControl
{
	[SerializeField]
	private UIPanel m_LoginPanel;
	[SerializeField]
	private UIPanel m_LoggedInPanel;
	[SerializeField]
	private UIPanel m_LoggedOutPanel;
	[SerializeField]
	private UIPanel m_SteamAvatarPanel;
	[SerializeField]
	private UIPanel m_AccountsLinkedPanel;
	[SerializeField]
	private UIButton m_LinkAccountsButton;
	[SerializeField]
	private UIButton m_UnlinkAccountsButton;

	[SerializeField]
	public UICheckBox m_RememberMeBox;
	[SerializeField]
	private UIButton m_OpenLoginButton;
	[SerializeField]
	private UIButton m_LoginButton;
	[SerializeField]
	private UIButton m_LogoutButton;
	[SerializeField]
	private UILabel m_SteamUserLabel;
	[SerializeField]
	private UILabel m_RenmezaUserLabel;
	[SerializeField]
	private UIButton m_OpenCreateButton;
	[SerializeField]
	private UITextField m_UsernameField;
	[SerializeField]
	private UITextField m_PasswordField;
	[SerializeField]
	private UIButton m_SteamLoginButton;
	[SerializeField]
	private UIButton m_CancelLoginButton;
	[SerializeField]
	private UITextureSprite m_AvatarSprite;
	public UIComponent[] m_TabFocusList;

	/// <summary>
	/// The default here is the same placeholder text that OnLogout writes into the username field.
	/// </summary>
	private SavedString m_SavedUsername = new SavedString(Settings.pdx_acc_nm, Settings.gameSettingsFile, "email@email.com");
	/// <summary>
	/// Despite its name, this holds the auth token returned by PopsManager after Encode, not the
	/// typed password, and Awake passes it through Decode for token login.
	/// </summary>
	private SavedString m_SavedPassword = new SavedString(Settings.pdx_acc_ps, Settings.gameSettingsFile, "password");
	private SavedBool m_RememberMe = new SavedBool(Settings.pdx_acc_rm, Settings.gameSettingsFile, true, true);
	/// <summary>
	/// Becomes true after any successful login. It suppresses the first-login thank-you panel and
	/// the first-time Steam auto-login attempt in Awake.
	/// </summary>
	private SavedBool m_LoginUsed = new SavedBool(Settings.pdxLoginUsed, Settings.userGameState, false, true);
	private SavedBool m_HasPromptedLinking = new SavedBool(Settings.pdx_acc_hasPromptedLink, Settings.userGameState, false);
	private SavedBool m_IsLinked = new SavedBool(Settings.pdx_acc_isLinked, Settings.userGameState, false);
	/// <summary>
	/// Holds the Steam user ID for which Steam auto-login was enabled. Awake only logs in through
	/// Steam when this equals the current user ID.
	/// </summary>
	private SavedString m_SteamAutologin = new SavedString(Settings.pdx_acc_sid, Settings.userGameState, string.Empty);
	/// <summary>
	/// Last Steam user ID seen at startup. A mismatch resets the stored login so one user's session
	/// is not reused for another.
	/// </summary>
	private SavedString m_LastSteamID = new SavedString(Settings.pdx_acc_lsid, Settings.userGameState, string.Empty);

	private void Awake()
	{
		RefreshRenmezaUserlabelTextScale();
		// Starts the Steam label at a scale of 36 divided by the font size, the same starting
		// value that OnSteamUserLabelTextChanged uses before it shrinks the label.
		m_SteamUserLabel.textScale = 36f / m_SteamUserLabel.font.size;

		// Dirty hack to trigger update
		m_SteamAutologin.value = m_SteamAutologin.value;

		m_UsernameField.text = m_SavedUsername.value;
		m_PasswordField.text = m_SavedPassword.value;
		m_RememberMeBox.isChecked = m_RememberMe.value;
		m_RememberMeBox.eventCheckChanged += OnRememberMeCheckChanged;

		// A launcher session token takes precedence, and none of the stored-credential paths below
		// run when one is present.
		if (TryLoginWithAppArguments() == false)
		{
			// If the user ID changes on a Steam platform while we are logged in b/c the game was restarted, reset login.
			if (IsPlatformSteam())
			{
				// An empty stored ID also differs from the current one, so the first start on
				// Steam takes this reset branch too.
				if (m_LastSteamID.value != PlatformService.userID.ToString())
				{
					m_LastSteamID.value = PlatformService.userID.ToString();

					// Reset login.
					OnLogout();
					m_LoginUsed.value = false;
					m_HasPromptedLinking.value = false;
				}
			}

			// First-time path: on Steam, never linked, never prompted and never logged in.
			// OnSteamAutoLoginFirstTime then asks the user whether to keep the Steam-based login.
			if (IsPlatformSteam() && !m_IsLinked.value && !m_HasPromptedLinking.value && !m_LoginUsed.value)
			{
				PopsManager.instance.LoginWithSteamToken(OnSteamAutoLoginFirstTime);
			}
			else if (IsPlatformSteam() && m_SteamAutologin.exists && m_SteamAutologin.value == PlatformService.userID.ToString())
			{
				PopsManager.instance.LoginWithSteamToken(OnSteamAutoLogin);
			}
			else if (m_SavedUsername.exists && m_SavedPassword.exists)
			{
				// Saved-token path. This is reached only when neither Steam condition holds, so
				// EnableAutoLoginSteam and OnLoginEnded delete the competing setting to steer
				// which branch wins next time.
				PopsManager.instance.LogInWithAuthToken(Decode(m_SavedPassword), OnAutoLogin);
			}
		}

		// The view is chosen from the manager's current state, and the login callbacks switch to
		// the logged-in view when they succeed.
		if (PopsManager.instance.LoggedIn)
		{
			ShowLoggedInPanel();
		}
		else
		{
			ShowLoggedOutPanel();
		}

		// The user label's scale is recomputed whenever it becomes visible, because its width only
		// matters once it is shown.
		m_RenmezaUserLabel.eventVisibilityChanged += OnPDXUserlabelVisChanged;
	}

	void OnPDXUserlabelVisChanged(UIComponent component, bool value)
	{
		if (value)
		{
			RefreshRenmezaUserlabelTextScale();
		}
	}

	private bool TryLoginWithAppArguments()
	{
		// The session token comes from launch data. Null or empty means no launcher login, and
		// Awake falls through to the stored-credential paths.
		var token = LauncherLoginData.instance.m_sessionToken;
		if (string.IsNullOrEmpty(token))
		{
			return false;
		}

		PopsManager.instance.LogInWithAuthToken(token, OnAutoLogin);
		return true;
	}

	private void OnEnable()
	{
		// Subscribed in OnEnable and removed in OnDisable, so a logout reported by the manager
		// resets this panel only while it is active.
		PopsManager.instance.EventLoginChanged += OnLoginChanged;
	}

	private void OnDisable()
	{
		m_RememberMeBox.eventCheckChanged -= OnRememberMeCheckChanged;
		PopsManager.instance.EventLoginChanged -= OnLoginChanged;
		ValueAnimator.Cancel("PdxLogin");
	}

	private void OnLoginChanged()
	{
		// Only logouts are handled here. Logins are reflected through the individual login
		// callbacks instead.
		if (!PopsManager.instance.LoggedIn)
		{
			OnLogout();
		}
	}

	public void OnLogin()
	{
		LockUI();
		// The typed text goes straight to the manager. The UI stays locked until OnLoginEnded
		// unlocks it, whatever the result.
		PopsManager.instance.Login(m_UsernameField.text, m_PasswordField.text, OnLoginEnded);
	}

	// Get called when login is ended either from success or from failure
	private void OnLoginEnded(PopsManager.AccountActionResult result)
	{
		UnlockUI();
		if (result.Success)
		{
			// The thank-you modal appears only for the first successful login. Its close handler
			// then offers Steam linking once, on Steam, if the account is not linked and the user
			// was never prompted.
			if (m_LoginUsed.value == false)
			{
				m_LoginUsed.value = true;
				UIView.library.ShowModal<RenmezaAccountThankYouPanelBase>("RenmezaAccountThankYouLoginPanel", (c, r) => {
					if (IsPlatformSteam() && !m_HasPromptedLinking.value && !m_IsLinked.value)
					{
						UIView.library.ShowModal("RenmezaSteamLinkingPanel", (d, e) =>
						{
							// A result of 1 from the linking modal means it linked successfully.
							// The prompted flag is set in every case, so the prompt is not
							// repeated.
							if (e == 1)
							{
								m_IsLinked.value = true;
								UIView.library.ShowModal("RenmezaSteamSuccessPanel");
							}
							m_HasPromptedLinking.value = true;
							UpdateAccountsLinkedPanel();
						});
					}
				});
			}
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account successfully authenticated");
			// With remember-me on, the username and the freshly issued encoded token are saved.
			// Deleting the Steam auto-login ID makes Awake use the saved-token branch on the next
			// start.
			if (m_RememberMe.value)
			{
				m_SavedUsername.value = m_UsernameField.text;
				m_SavedPassword.value = Encode(PopsManager.instance.AuthTokenRetrieve());
				m_SteamAutologin.Delete();
			}
			// The linked flag is refreshed from the server rather than kept from earlier local
			// state.
			m_IsLinked.value = PopsManager.instance.IsAccountSteamConnected();
			ShowLoggedInPanel();
		}
		else
		{
			var errorText = result.StatusMessage;
			// The status message is used as a localization key under "ERRORMESSAGE" when such an
			// entry exists. Otherwise the raw message is shown.
			if (Locale.Exists("ERRORMESSAGE", result.StatusMessage))
			{
				errorText = Locale.Get("ERRORMESSAGE", result.StatusMessage);
			}

			UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage(
				Locale.Get("EXCEPTIONTITLE", "PdxAccountError"),
				StringUtils.SafeFormat(Locale.Get("PDXLOGIN_ERROR"), errorText),
				true
			);
		}
	}

	public void OnAutoLogin(PopsManager.AccountActionResult result)
	{
		if (result.Success)
		{
			// A successful token login yields a new token, which replaces the stored one so the
			// next start uses it. This happens regardless of the remember-me setting.
			var newBearerToken = PopsManager.instance.AuthTokenRetrieve();
			m_LoginUsed.value = true;

			m_SavedPassword.value = Encode(newBearerToken);
			ShowLoggedInPanel();
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account successfully authenticated!");
		}
		else
		{
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account session has expired!");

			// Clear token field
			m_PasswordField.text = string.Empty;
			m_PasswordField.Focus();
		}
	}

	public void OnLogout()
	{
		// These placeholders match the defaults of the saved username and token settings.
		m_UsernameField.text = "email@email.com";
		m_PasswordField.text = "password";
		m_RememberMeBox.isEnabled = true;
		m_LoginButton.isEnabled = true;
		m_OpenCreateButton.isEnabled = true;
		m_UsernameField.isEnabled = true;
		m_PasswordField.isEnabled = true;
		// All stored credentials and the linked flag are dropped, and remember-me is turned off.
		// After this, Awake finds nothing to auto-login with unless the first-time Steam
		// conditions hold.
		m_SavedUsername.Delete();
		m_SavedPassword.Delete();
		m_SteamAutologin.Delete();
		m_RememberMe.value = false;
		m_RememberMeBox.isChecked = false;
		m_IsLinked.value = false;
		ShowLoggedOutPanel();
	}

	public void OnSteamLogin(UIComponent comp, UIMouseEventParameter e)
	{
		LockUI();
		PopsManager.instance.LoginWithSteamToken(OnSteamLoginEnded);
	}

	// Get called when login is ended either from success or from failure
	private void OnSteamLoginEnded(PopsManager.AccountActionResult result)
	{
		UnlockUI();
		if (result.Success)
		{
			if (m_LoginUsed.value == false)
			{
				m_LoginUsed.value = true;
				UIView.library.ShowModal<RenmezaAccountThankYouPanelBase>("RenmezaAccountThankYouLoginPanel", true);
			}
			// Remember-me here switches future starts to Steam auto-login, replacing any saved
			// username and token.
			if (m_RememberMe.value)
			{
				EnableAutoLoginSteam();
			}
			m_IsLinked.value = PopsManager.instance.IsAccountSteamConnected();
			ShowLoggedInPanel();
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account successfully authenticated!");
		}
		else
		{
			var errorText = result.StatusMessage;
			// The same lookup as the credential path, but under the Steam-specific localization
			// section.
			if (Locale.Exists("PDX_STEAM_ERRORMESSAGE", errorText))
			{
				errorText = Locale.Get("PDX_STEAM_ERRORMESSAGE", result.StatusMessage);
			}

			UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage(
				Locale.Get("EXCEPTIONTITLE", "PdxAccountError"),
				StringUtils.SafeFormat(Locale.Get("PDXLOGIN_ERROR"), errorText),
				true
			);
		}
	}

	private void OnSteamAutoLogin(PopsManager.AccountActionResult result)
	{
		if (result.Success)
		{
			m_LoginUsed.value = true;
			ShowLoggedInPanel();
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account successfully authenticated!");
		}
		else
		{
			// Delete saved token.
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account Steam connection has expired!");
			// Only the Steam marker is removed. Awake can then fall back to saved credentials if
			// any exist.
			m_SteamAutologin.Delete();

			m_UsernameField.Focus();
		}
	}

	private void OnSteamAutoLoginFirstTime(PopsManager.AccountActionResult result)
	{
		if (result.Success)
		{
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account successfully authenticated!");

			// A result of 1 from this modal declines the Steam login and logs out. Any other
			// result treats the account as linked, turns on remember-me and enables Steam
			// auto-login.
			UIView.library.ShowModal("RenmezaSteamLoginWithSteamFirstTimePanel", (c, r) => {
				if (r == 1)
				{
					OnLogoutButtonClick();
				}
				else
				{
					m_IsLinked.value = true;
					m_LoginUsed.value = true;
					m_RememberMe.value = true;
					EnableAutoLoginSteam();
					ShowLoggedInPanel();
					UIView.library.ShowModal<RenmezaAccountThankYouPanelBase>("RenmezaAccountThankYouLoginPanel", true);
				}
			});
		}
		else
		{
			CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account not linked to current Steam user account.");
		}
	}

	private void EnableAutoLoginSteam()
	{
		// Steam auto-login and saved-token login are mutually exclusive in storage, and Awake
		// checks the Steam marker first.
		m_SavedUsername.Delete();
		m_SavedPassword.Delete();
		m_SteamAutologin.value = PlatformService.userID.ToString();
	}

	private void OnSteamUnlinkAttempted(PopsManager.AccountActionResult result)
	{
		// On failure, the error is shown and the UI is unlocked before the early return, so the
		// lock from OnUnlinkAccountsButtonClick is always released.
		if(!result.Success)
		{
			var errorText = result.StatusMessage;
			if (Locale.Exists("PDX_STEAM_ERRORMESSAGE", errorText))
			{
				errorText = Locale.Get("PDX_STEAM_ERRORMESSAGE", result.StatusMessage);
			}

			UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage(
				Locale.Get("EXCEPTIONTITLE", "PdxAccountError"),
				StringUtils.SafeFormat(Locale.Get("PDXLOGIN_ERROR"), errorText),
				true
			);
			UnlockUI();
			return;
		}

		m_IsLinked.value = false;
		UpdateAccountsLinkedPanel();
		UnlockUI();
	}

	private void OnSteamLinkAttempted(PopsManager.AccountActionResult result)
	{
		if(result.Success)
		{
			m_IsLinked.value = true;

			if (m_RememberMe.value)
			{
				EnableAutoLoginSteam();
			}
			UpdateAccountsLinkedPanel();

			UIView.library.ShowModal("RenmezaSteamSuccessPanel");
			UnlockUI();

		}
		else
		{
			// Ask the users if they want to use the game state from their renmeza account
			// or if they want to overwrite with their steam account

			UIView.library.ShowModal("RenmezaSteamConfirmOverwriteSteamPanel", (c, r) => {
				if (r == 1)
				{
					//Yes, overwrite renmeza account
					PopsManager.instance.ConnectSteamAccount(this.OnSteamLinkAttempted);
				}
				else if (r == -1)
				{
					// No, hide both popups.
					UnlockUI();
					// This hides the library panel named after this component's type.
					UIView.library.Hide(GetType().Name, -1);
				}
			});
		}
	}

	private void OnRememberMeCheckChanged(UIComponent component, bool value)
	{
		m_RememberMe.value = value;
	}

	public void OnTextFieldGotFocus(UIComponent comp, UIFocusEventParameter p)
	{
		UITextField textField = comp as UITextField;
		if (textField != null)
		{
			textField.SelectAll();
		}
	}

	/// I only need to check decrease the TextScale from UserID text label
	public void OnRenmezaLabelTextChanged(UIComponent comp, string value)
	{
		RefreshRenmezaUserlabelTextScale();
	}

	private void RefreshRenmezaUserlabelTextScale()
	{
		//min
		m_RenmezaUserLabel.textScale = 26f / m_RenmezaUserLabel.font.size;

		// The 2000-iteration cap ends the loop even if the width never falls below the limit.
		for (int j = 0; m_RenmezaUserLabel.width > 330f && j < 2000; j++)
		{
			m_RenmezaUserLabel.textScale -= 0.03846154f;
		}
	}

	public void OnSteamUserLabelTextChanged(UIComponent comp, string value)
	{
		m_SteamUserLabel.textScale = 36f / m_SteamUserLabel.font.size;

		// This reads the width of the sender, which is expected to be the Steam label that the
		// loop rescales.
		for (int j = 0; comp.width > 290f && j < 2000; j++)
		{
			m_SteamUserLabel.textScale -= 0.027777778f;
		}
	}

	private void UpdateAccountsLinkedPanel()
	{
		// Linked state is re-read from the manager first, so any value a caller wrote to the flag
		// just before is replaced by the server's answer.
		m_IsLinked.value = PopsManager.instance.IsAccountSteamConnected();

		if (m_AccountsLinkedPanel != null)
		{
			m_AccountsLinkedPanel.isVisible = (bool)m_IsLinked && IsPlatformSteam();
		}
		if(m_UnlinkAccountsButton != null)
		{
			m_UnlinkAccountsButton.isVisible = (bool)m_IsLinked && IsPlatformSteam();
		}
		if (m_LinkAccountsButton != null)
		{
			m_LinkAccountsButton.isVisible = !(bool)m_IsLinked && IsPlatformSteam();
		}

		// The avatar sprite is looked up by the child name "UserAvatar" when it is not yet
		// assigned, and it is reassigned only when the platform avatar texture changed.
		if (IsPlatformSteam() && (m_AvatarSprite == null || m_AvatarSprite.texture != PlatformService.user.largeAvatar))
		{
			m_AvatarSprite = m_SteamAvatarPanel.Find<UITextureSprite>("UserAvatar");
			m_AvatarSprite.texture = PlatformService.user.largeAvatar;
		}

		m_SteamUserLabel.isVisible = false;
		// On Steam with a linked account the Steam persona name is shown. Otherwise the account
		// email is shown, falling back to "User" when the email is null.
		if(IsPlatformSteam() && m_IsLinked && PlatformService.user != null)
		{
			m_SteamUserLabel.isVisible = m_AvatarSprite.isVisible = true;
			m_SteamUserLabel.text = PlatformService.user.personaName;
		}
		else
		{
			m_RenmezaUserLabel.isVisible = true;
			m_RenmezaUserLabel.text = PopsManager.instance.AccountDetails.Account.Email ?? "User";
		}
	}

	public void OnOpenLoginButtonClick()
	{
		ShowLoginPanel();
	}

	public void OnLinkAccountsButtonClick()
	{
		LockUI();
		// This offers the same linking modal as after the first login, but from a button, so the
		// prompt appears even if the user was already prompted.
		UIView.library.ShowModal("RenmezaSteamLinkingPanel", (d, e) =>
		{
			if (e == 1)
			{
				m_IsLinked.value = true;
				UIView.library.ShowModal("RenmezaSteamSuccessPanel");
			}
			m_HasPromptedLinking.value = true;
			UnlockUI();
			UpdateAccountsLinkedPanel();
		});
	}

	public void OnUnlinkAccountsButtonClick()
	{
		LockUI();
		PopsManager.instance.DisconnectSteamAccount(OnSteamUnlinkAttempted);
	}

	public void OnCancelLoginClick()
	{
		ShowLoggedOutPanel();
	}

	public void OnLogoutButtonClick()
	{
		LockUI();
		PopsManager.instance.Logout();
		CODebugBase<LogChannel>.Log(LogChannel.HTTP, "Renmeza Account logged out.");
		OnLogout();
		UnlockUI();
	}

	public void OnOpenCreateButtonClick()
	{
		// The remember-me box is resynced because the create panel can change the stored setting.
		UIView.library.ShowModal("RenmezaAccountCreate", (c, r) => {
			m_RememberMeBox.isChecked = m_RememberMe.value;
			if (r == 1)
			{
				var createPanel = c.GetComponent<RenmezaAccountCreate>();

				// Login with newly created account
				m_UsernameField.text = createPanel.m_Email.text;
				m_PasswordField.text = createPanel.m_Password.text;
				
				// Setting the login-used flag before OnLogin stops OnLoginEnded from showing the
				// login thank-you panel, since the creation thank-you panel is shown instead.
				m_LoginUsed.value = true;
				OnLogin();

				// After a new account is created, linking is offered on Steam without checking the
				// prompted flag.
				UIView.library.ShowModal<RenmezaAccountThankYouPanelBase>("RenmezaAccountThankYouCreatePanel", (a, b) =>
				{
					if (IsPlatformSteam())
					{
						UIView.library.ShowModal("RenmezaSteamLinkingPanel", (d, e) =>
						{
							if (e == 1)
							{
								m_IsLinked.value = true;
								UIView.library.ShowModal("RenmezaSteamSuccessPanel");
							}
							m_HasPromptedLinking.value = true;
							UpdateAccountsLinkedPanel();
						});
					}
				});
			}
		});
	}

	protected void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (p.used)
			return;

		// Enter and Tab are handled only while the login form is visible, and both consume the
		// event.
		if (p.keycode == KeyCode.Return && m_LoginPanel.isVisible)
		{
			OnLogin();
			p.Use();
		}
		else if (p.keycode == KeyCode.Tab && m_LoginPanel.isVisible)
		{
			var component = UIView.activeComponent;
			// If the active control is not in the list, IndexOf returns -1, so focus is not moved
			// but the Tab key is still consumed.
			var currentIdx = Array.IndexOf(m_TabFocusList, component);
			if (currentIdx != -1 && m_TabFocusList.Length > 0)
			{
				var loopCount = 0;
				do
				{
					if (p.shift)
					{
						// The C# remainder keeps the sign of the left operand. With three entries
						// and index 0, Shift+Tab gives (0-1)%3 = -1, which the next line corrects
						// to 2.
						currentIdx = (currentIdx - 1) % m_TabFocusList.Length;
						if (currentIdx < 0)
							currentIdx += m_TabFocusList.Length;
					}
					else
					{
						currentIdx = (currentIdx + 1) % m_TabFocusList.Length;
					}
					loopCount++;
				}
				while (!m_TabFocusList[currentIdx].isEnabled && loopCount < m_TabFocusList.Length);
				m_TabFocusList[currentIdx].Focus();
			}
			p.Use();
		}
	}

	private static bool IsPlatformSteam()
	{
		// Steam-only features require an active platform service whose type is Steam.
		return PlatformService.active && PlatformService.platformType == PlatformType.Steam;
	}

	private void ShowLoginPanel()
	{
		// Each Show method guards only on the panel it reveals, then hides the other two and sets
		// the cancel button for that view.
		if (m_LoginPanel != null)
		{
			m_LoggedInPanel.isVisible = false;
			m_LoggedOutPanel.isVisible = false;
			m_LoginPanel.isVisible = true;
			m_CancelLoginButton.isVisible = true;
			m_SteamLoginButton.isVisible = IsPlatformSteam();
			m_RememberMeBox.isChecked = m_RememberMe.value;
			m_UsernameField.Focus();
		}
	}

	private void ShowLoggedInPanel()
	{
		if (m_LoggedInPanel != null)
		{
			m_LoginPanel.isVisible = false;
			m_LoggedOutPanel.isVisible = false;
			m_LoggedInPanel.isVisible = true;
			m_CancelLoginButton.isVisible = false;

			UpdateAccountsLinkedPanel();
		}
	}

	private void ShowLoggedOutPanel()
	{
		if (m_LoggedOutPanel != null)
		{
			m_LoginPanel.isVisible = false;
			m_LoggedInPanel.isVisible = false;
			m_LoggedOutPanel.isVisible = true;
			m_CancelLoginButton.isVisible = false;
		}
	}

	private void LockUI()
	{
		// Every interactive control is disabled while a request is pending, and UnlockUI
		// re-enables the same set.
		m_RememberMeBox.isEnabled = false;
		m_LoginButton.isEnabled = false;
		m_LogoutButton.isEnabled = false;
		m_CancelLoginButton.isEnabled = false;
		m_SteamLoginButton.isEnabled = false;
		m_LinkAccountsButton.isEnabled = false;
		m_UnlinkAccountsButton.isEnabled = false;
		m_OpenLoginButton.isEnabled = false;
		m_OpenCreateButton.isEnabled = false;
		m_UsernameField.isEnabled = false;
		m_PasswordField.isEnabled = false;

		// The fields fade between opacity 1 and 0.4. UnlockUI animates back under the same key,
		// and OnDisable cancels it.
		ValueAnimator.Animate("PdxLogin", delegate(float val)
		{
			m_UsernameField.opacity = val;
			m_PasswordField.opacity = val;
		}, new AnimatedFloat(1f, 0.4f, 0.3f));
	}

	private void UnlockUI()
	{
		m_RememberMeBox.isEnabled = true;
		m_LoginButton.isEnabled = true;
		m_LogoutButton.isEnabled = true;
		m_CancelLoginButton.isEnabled = true;
		m_SteamLoginButton.isEnabled = true;
		m_LinkAccountsButton.isEnabled = true;
		m_UnlinkAccountsButton.isEnabled = true;
		m_OpenLoginButton.isEnabled = true;
		m_OpenCreateButton.isEnabled = true;
		m_UsernameField.isEnabled = true;
		m_PasswordField.isEnabled = true;

		ValueAnimator.Animate("PdxLogin", delegate(float val)
		{
			m_UsernameField.opacity = val;
			m_PasswordField.opacity = val;
		}, new AnimatedFloat(0.4f, 1f, 0.3f));
	}

	private static string Encode(string str)
	{
		// Null or empty input is returned unchanged, so an empty token is stored without
		// encryption. Decode mirrors this.
		if (string.IsNullOrEmpty(str))
		{
			return str;
		}
		var sAES = new SimpleAES();
		return sAES.Encrypt(str);
	}

	private static string Decode(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return str;
		}
		var sAES = new SimpleAES();
		return sAES.Decrypt(str);
	}
}
