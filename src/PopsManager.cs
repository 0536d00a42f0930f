/*
 * Manages an online account session and gameplay telemetry through one PopsApiWrapper created in
 * Awake. Each account operation starts a coroutine that polls an IAsyncResult once per frame,
 * calls the matching End method inside try/catch, updates the cached login state, connections and
 * account details, then reports an AccountActionResult to an optional callback. Legal documents
 * are reloaded on Awake and on every locale change, and agreement flags are kept as saved bools
 * keyed by document type and title. Telemetry entries are either sent at once with Send or
 * collected with Buffer and flushed with Push, and both only reach the wrapper after
 * BeginTelemetry has run. If the wrapper cannot be built, the account and telemetry flags are
 * cleared, so gated account calls fail at once and telemetry sends are skipped.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.PlatformServices;
using PopsApi;
using static PopsApi.PopsApiWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public class PopsManager : Singleton<PopsManager>
{
	/// <summary>
	/// Result handed to every account callback: Success is the value returned by the service's End
	/// call, false if it threw, and StatusMessage holds the exception message, a ticket result
	/// name, a fixed text, or an empty string.
	/// </summary>
	public struct AccountActionResult
	{
		public bool Success;

		public string StatusMessage;

		public AccountActionResult(bool success, string statusMessage)
		{
			Success = success;
			StatusMessage = statusMessage;
		}
	}

	/// <summary>
	/// Raised after a successful login on any of the three login paths and after Logout; a failed
	/// login does not raise it.
	/// </summary>
	public delegate void OnLoginChangedHandler();

	private static readonly string kPdxTermsOfUseDefault = "https://legal.publisher.example/terms-of-use";

	private static readonly string kPdxPrivacyDefault = "https://legal.publisher.example/privacy";

	/// <summary>
	/// Last known login state: set by the login and poll coroutines, cleared by Logout and by
	/// AuthTokenRetrieve when no token comes back, and required by both connection checks.
	/// </summary>
	private bool m_CachedLoggedIn;

	/// <summary>
	/// Connections fetched after a successful login; null when logged out or when the fetch failed,
	/// and either case makes the connection checks return false.
	/// </summary>
	private ICollection<Connection> m_CachedConnections;

	/// <summary>
	/// Account details fetched after a successful login; reset to the default value when a login
	/// fails or the fetch throws.
	/// </summary>
	private AccountGetDetailsResult m_CachedAccountDetails;

	/// <summary>
	/// Gate for the public account calls: set in Awake, cleared when the wrapper cannot be created
	/// and on application quit.
	/// </summary>
	private bool m_AccountEnabled;

	private PopsApiWrapper m_PopsApiWrapper;

	/// <summary>
	/// Null while documents are loading, which makes LegalDocumentsReady false; afterwards holds
	/// the documents not yet agreed, in display order, shrinking as OnLegalDocumentAgreed removes
	/// them.
	/// </summary>
	private List<LegalDocument> m_RequiredLegalDocuments;

	/// <summary>
	/// Filled from the loaded privacy document; while null or empty, PrivacyURL falls back to the
	/// default constant.
	/// </summary>
	private string m_PrivacyUrl;

	/// <summary>
	/// Filled from the loaded terms-of-use document; while null or empty, TermsOfUseURL falls back
	/// to the default constant.
	/// </summary>
	private string m_TermsOfUseUrl;

	/// <summary>
	/// Entries queued by Buffer until Push sends them in one call and clears the list.
	/// </summary>
	private List<TelemetryEntry> m_EntryBuffer;

	/// <summary>
	/// Shortcut tags already reported, so ShortcutPressed sends each tag at most once per instance.
	/// </summary>
	private HashSet<string> m_ShortcutsUsed;

	/// <summary>
	/// Time.time of the last playthrough start or radio report; RadioChannel sends the seconds
	/// elapsed since this value.
	/// </summary>
	private float m_RadioStationTimer;

	/// <summary>
	/// Token passed as the first argument of the tracking call in SendBuffPanelEvent.
	/// </summary>
	private static readonly string sBuffPanelToken = "YOUR_BUFFPANEL_TOKEN";

	/// <summary>
	/// True after InitializePopsTelemetry and false after a wrapper failure or quit; Send and Push
	/// need both this and m_TelemetryStarted before calling the wrapper.
	/// </summary>
	private bool m_UseTelemetry;

	/// <summary>
	/// When true, Send and Push also log each entry through LogEvent; InitializePopsTelemetry sets
	/// it to false.
	/// </summary>
	private bool m_Debug;

	/// <summary>
	/// Pending delayed disaster-probability report, kept so a newer request can stop it before it
	/// fires.
	/// </summary>
	private Coroutine m_CurrentDelayedDisasterEvent;

	/// <summary>
	/// Set by BeginTelemetry; while false, Send drops entries and Push logs an error and keeps its
	/// buffer.
	/// </summary>
	private bool m_TelemetryStarted;

	public event OnLoginChangedHandler EventLoginChanged;

	public bool LoggedIn => m_CachedLoggedIn;

	public AccountGetDetailsResult AccountDetails => m_CachedAccountDetails;

	private void InitializePopsAccount()
	{
		m_AccountEnabled = true;
	}

	private void DisableAccount()
	{
		m_AccountEnabled = false;
	}

	/// <summary>
	/// When accounts are disabled the callback runs at once, before this method returns, with a
	/// fixed failure text; otherwise it runs on a later frame with the service's answer, which also
	/// overwrites m_CachedLoggedIn.
	/// </summary>
	public void PollAccountIsOnline(Action<AccountActionResult> callback)
	{
		if (!m_AccountEnabled)
		{
			if (callback != null)
			{
				callback(new AccountActionResult(success: false, "Renmeza account services currently unavailable"));
			}
		}
		else
		{
			StartCoroutine(PollAccountIsOnlineCoroutine(callback));
		}
	}

	/// <summary>
	/// Only forwards the account data to the service; creating an account does not log in or touch
	/// any cached state.
	/// </summary>
	public void CreateAccount(string email, string password, DateTime birth, string countryCode, bool newsletter, Action<AccountActionResult> callback)
	{
		if (!m_AccountEnabled)
		{
			if (callback != null)
			{
				callback(new AccountActionResult(success: false, "Renmeza account services currently unavailable"));
			}
		}
		else
		{
			StartCoroutine(CreateAccountCoroutine(email, password, birth, countryCode, newsletter, callback));
		}
	}

	/// <summary>
	/// Same gate as the other account calls; on success the coroutine fills the caches before the
	/// callback runs.
	/// </summary>
	public void LogInWithAuthToken(string token, Action<AccountActionResult> callback)
	{
		if (!m_AccountEnabled)
		{
			if (callback != null)
			{
				callback(new AccountActionResult(success: false, "Renmeza account services currently unavailable"));
			}
		}
		else
		{
			StartCoroutine(LoginWithAuthTokenCoroutine(token, callback));
		}
	}

	/// <summary>
	/// Same gate as the other account calls; empty credentials are rejected inside the coroutine
	/// without calling the service.
	/// </summary>
	public void Login(string username, string password, Action<AccountActionResult> callback)
	{
		if (!m_AccountEnabled)
		{
			if (callback != null)
			{
				callback(new AccountActionResult(success: false, "Renmeza account services currently unavailable"));
			}
		}
		else
		{
			StartCoroutine(LoginCoroutine(username, password, callback));
		}
	}

	/// <summary>
	/// Does nothing while accounts are disabled. The cached connections and details are left as
	/// they were, but the connection checks still return false because they also require
	/// m_CachedLoggedIn.
	/// </summary>
	public void Logout()
	{
		if (m_AccountEnabled)
		{
			m_CachedLoggedIn = false;
			m_PopsApiWrapper.AuthTokenRemove();
			// The saved account name and password entries are deleted only when the game settings
			// file can be found.
			SettingsFile settingsFile = GameSettings.FindSettingsFileByName(Settings.gameSettingsFile);
			if (settingsFile != null)
			{
				settingsFile.DeleteEntry(Settings.pdx_acc_nm);
				settingsFile.DeleteEntry(Settings.pdx_acc_ps);
			}
			if (this.EventLoginChanged != null)
			{
				this.EventLoginChanged();
			}
		}
	}

	/// <summary>
	/// Returns an empty string while accounts are disabled but null when the wrapper throws or
	/// yields no token, so callers must handle both; only the null case marks the session as logged
	/// out.
	/// </summary>
	public string AuthTokenRetrieve()
	{
		if (!m_AccountEnabled)
		{
			return string.Empty;
		}
		string text = null;
		try
		{
			text = m_PopsApiWrapper.AuthTokenRetrieve();
		}
		catch
		{
			text = null;
		}
		if (text == null)
		{
			m_CachedLoggedIn = false;
		}
		return text;
	}

	/// <summary>
	/// Yields one frame at a time until the request completes; an exception from the End call
	/// leaves flag false, so an error counts as offline and its message reaches the callback.
	/// </summary>
	private IEnumerator PollAccountIsOnlineCoroutine(Action<AccountActionResult> callback)
	{
		IAsyncResult result = m_PopsApiWrapper.BeginAccountIsOnline();
		while (!result.IsCompleted)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = string.Empty;
		try
		{
			flag = m_PopsApiWrapper.EndAccountIsOnline(result);
		}
		catch (Exception ex)
		{
			statusMessage = ex.Message;
		}
		m_CachedLoggedIn = flag;
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	private IEnumerator CreateAccountCoroutine(string email, string password, DateTime birth, string countryCode, bool newsletter, Action<AccountActionResult> callback)
	{
		// The product list for the newsletter is supplied only when newsletter is true; otherwise
		// null is passed.
		IAsyncResult result = m_PopsApiWrapper.BeginAccountCreate(email, password, null, countryCode, birth, "Cities Main menu", null, "cities_skylines", null, null, null, null, null, null, null, null, null, null, null, null, null, null, newsletter, newsletter ? new List<string>
		{
				"Cities: Skylines"
		} : null);
		while (!result.IsCompleted)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = string.Empty;
		try
		{
			flag = m_PopsApiWrapper.EndAccountCreate(result);
		}
		catch (Exception ex)
		{
			statusMessage = ex.Message;
		}
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	/// <summary>
	/// The login flag is set before the caches are fetched; each nested coroutine is awaited in
	/// turn, so connections load before details, and the event and callback see both caches filled.
	/// </summary>
	private IEnumerator LoginWithAuthTokenCoroutine(string token, Action<AccountActionResult> callback)
	{
		IAsyncResult result = m_PopsApiWrapper.BeginAccountLoginWithAuthToken(token);
		while (!result.IsCompleted)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = string.Empty;
		try
		{
			flag = m_PopsApiWrapper.EndAccountLoginWithAuthToken(result);
		}
		catch (Exception ex)
		{
			statusMessage = ex.Message;
		}
		m_CachedLoggedIn = flag;
		if (flag)
		{
			yield return StartCoroutine(CacheConnectionsCoroutine());
			yield return StartCoroutine(CacheAccountDetailsCoroutine());
		}
		else
		{
			// A failed token login drops any caches from an earlier session, so stale connections
			// cannot make the connection checks succeed.
			m_CachedConnections = null;
			m_CachedAccountDetails = default(AccountGetDetailsResult);
		}
		if (flag && this.EventLoginChanged != null)
		{
			this.EventLoginChanged();
		}
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	/// <summary>
	/// Follows the same order as the token login: login flag first, then connections, then details,
	/// then the event, then the callback.
	/// </summary>
	private IEnumerator LoginCoroutine(string username, string password, Action<AccountActionResult> callback)
	{
		bool success = false;
		string statusMessage = string.Empty;
		// A null or empty username or password skips the service call and reports the fixed
		// failure text with Success false.
		if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
		{
			IAsyncResult result = m_PopsApiWrapper.BeginAccountLogin(username, password);
			while (!result.IsCompleted)
			{
				yield return null;
			}
			try
			{
				success = m_PopsApiWrapper.EndAccountLogin(result);
			}
			catch (Exception ex)
			{
				statusMessage = ex.Message;
			}
		}
		else
		{
			statusMessage = "Wrong username or password";
		}
		m_CachedLoggedIn = success;
		if (success)
		{
			yield return StartCoroutine(CacheConnectionsCoroutine());
			yield return StartCoroutine(CacheAccountDetailsCoroutine());
		}
		else
		{
			m_CachedConnections = null;
			m_CachedAccountDetails = default(AccountGetDetailsResult);
		}
		if (success && this.EventLoginChanged != null)
		{
			this.EventLoginChanged();
		}
		if (callback != null)
		{
			callback(new AccountActionResult(success, statusMessage));
		}
	}

	/// <summary>
	/// A failed fetch is logged and leaves the cache null rather than failing the login that
	/// started it.
	/// </summary>
	private IEnumerator CacheConnectionsCoroutine()
	{
		IAsyncResult result = m_PopsApiWrapper.BeginAccountConnections();
		while (!result.IsCompleted)
		{
			yield return null;
		}
		try
		{
			m_CachedConnections = m_PopsApiWrapper.EndAccountConnections(result);
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to fetch account connections: " + ex);
			m_CachedConnections = null;
		}
	}

	/// <summary>
	/// A failed fetch is logged and resets the details to the default value; the login that started
	/// it still reports success.
	/// </summary>
	private IEnumerator CacheAccountDetailsCoroutine()
	{
		IAsyncResult result = m_PopsApiWrapper.BeginAccountGetDetails();
		while (!result.IsCompleted)
		{
			yield return null;
		}
		try
		{
			m_CachedAccountDetails = m_PopsApiWrapper.EndAccountGetDetails(result);
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to fetch account details: " + ex);
			m_CachedAccountDetails = default(AccountGetDetailsResult);
		}
	}

	/// <summary>
	/// True only for a cached connection in the "steam" universe whose UserId is the current
	/// platform user id and whose AccountId is the wrapper's account guid; the guid is fetched
	/// again for each connection checked.
	/// </summary>
	public bool IsAccountSteamConnected()
	{
		if (m_CachedConnections != null && m_CachedLoggedIn)
		{
			foreach (Connection cachedConnection in m_CachedConnections)
			{
				if (cachedConnection.Universe == "steam" && cachedConnection.UserId == PlatformService.userID.ToString() && cachedConnection.AccountId == m_PopsApiWrapper.AccountGuidRetrieve())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True when this account is linked in the "steam" universe to a platform user id other than
	/// the current one; with no cache or no login it returns false.
	/// </summary>
	public bool IsRenmezaAccountLinkedToOther()
	{
		if (m_CachedConnections != null && m_CachedLoggedIn)
		{
			foreach (Connection cachedConnection in m_CachedConnections)
			{
				if (cachedConnection.Universe == "steam" && cachedConnection.AccountId == m_PopsApiWrapper.AccountGuidRetrieve() && cachedConnection.UserId != PlatformService.userID.ToString())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike the other account calls, this is not gated by m_AccountEnabled.
	/// </summary>
	public void ConnectSteamAccount(Action<AccountActionResult> callback)
	{
		StartCoroutine(ConnectSteamAccountCoroutine(callback));
	}

	/// <summary>
	/// The status message starts as the ticket result name, so a ticket failure reports that name
	/// and a successful connect without an exception reports the name of Result.OK. The connection
	/// cache is not refreshed here, so IsAccountSteamConnected reflects the list from the last
	/// login.
	/// </summary>
	private IEnumerator ConnectSteamAccountCoroutine(Action<AccountActionResult> callback)
	{
		SteamTicketRequestHandle request = new SteamTicketRequestHandle();
		while (!request.finished)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = request.result.ToString();
		if (request.result == Result.OK)
		{
			IAsyncResult result = m_PopsApiWrapper.BeginAccountConnectAccountSteam(PlatformService.appID.ToString(), request.ticket);
			while (!result.IsCompleted)
			{
				yield return null;
			}
			try
			{
				flag = m_PopsApiWrapper.EndAccountConnectAccountSteam(result);
			}
			catch (Exception ex)
			{
				statusMessage = ex.Message;
			}
		}
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	/// <summary>
	/// Not gated by m_AccountEnabled; the connection cache is not refreshed afterwards.
	/// </summary>
	public void DisconnectSteamAccount(Action<AccountActionResult> callback)
	{
		StartCoroutine(DisconnectSteamAccountCoroutine(callback));
	}

	/// <summary>
	/// Same ticket flow as ConnectSteamAccountCoroutine, ending with the disconnect request instead
	/// of the connect request.
	/// </summary>
	private IEnumerator DisconnectSteamAccountCoroutine(Action<AccountActionResult> callback)
	{
		SteamTicketRequestHandle request = new SteamTicketRequestHandle();
		while (!request.finished)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = request.result.ToString();
		if (request.result == Result.OK)
		{
			IAsyncResult result = m_PopsApiWrapper.BeginAccountDisconnectAccountSteamTicket(PlatformService.appID.ToString(), request.ticket);
			while (!result.IsCompleted)
			{
				yield return null;
			}
			try
			{
				flag = m_PopsApiWrapper.EndAccountDisconnectAccountSteamTicket(result);
			}
			catch (Exception ex)
			{
				statusMessage = ex.Message;
			}
		}
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	public void LoginWithSteamToken(Action<AccountActionResult> callback)
	{
		StartCoroutine(LoginWithSteamTokenCoroutine(callback));
	}

	/// <summary>
	/// Unlike the other login paths, the login flag is written after the caches are fetched, and
	/// only when a ticket was obtained; a ticket failure leaves the login state and caches
	/// unchanged.
	/// </summary>
	private IEnumerator LoginWithSteamTokenCoroutine(Action<AccountActionResult> callback)
	{
		SteamTicketRequestHandle request = new SteamTicketRequestHandle();
		while (!request.finished)
		{
			yield return null;
		}
		bool flag = false;
		string statusMessage = request.result.ToString();
		if (request.result == Result.OK)
		{
			IAsyncResult result = m_PopsApiWrapper.BeginAccountLoginSteamTicket(PlatformService.appID.ToString(), request.ticket);
			while (!result.IsCompleted)
			{
				yield return null;
			}
			try
			{
				flag = m_PopsApiWrapper.EndAccountLoginSteamTicket(result);
			}
			catch (Exception ex)
			{
				statusMessage = ex.Message;
			}
			if (flag)
			{
				yield return StartCoroutine(CacheConnectionsCoroutine());
				yield return StartCoroutine(CacheAccountDetailsCoroutine());
			}
			else
			{
				m_CachedConnections = null;
				m_CachedAccountDetails = default(AccountGetDetailsResult);
			}
			m_CachedLoggedIn = flag;
			if (flag && this.EventLoginChanged != null)
			{
				this.EventLoginChanged();
			}
		}
		if (callback != null)
		{
			callback(new AccountActionResult(flag, statusMessage));
		}
	}

	public string PrivacyURL
	{
		get
		{
			if (!string.IsNullOrEmpty(m_PrivacyUrl))
			{
				return m_PrivacyUrl;
			}
			return kPdxPrivacyDefault;
		}
	}

	public string TermsOfUseURL
	{
		get
		{
			if (!string.IsNullOrEmpty(m_TermsOfUseUrl))
			{
				return m_TermsOfUseUrl;
			}
			return kPdxTermsOfUseDefault;
		}
	}

	public bool LegalDocumentsReady => m_RequiredLegalDocuments != null;

	/// <summary>
	/// Builds a new array on each read, so callers can iterate it while OnLegalDocumentAgreed
	/// removes items from the list; an empty array is returned while documents are still loading.
	/// </summary>
	public LegalDocument[] UnreadLegalDocuments
	{
		get
		{
			if (LegalDocumentsReady)
			{
				LegalDocument[] array = new LegalDocument[m_RequiredLegalDocuments.Count];
				int num = 0;
				foreach (LegalDocument requiredLegalDocument in m_RequiredLegalDocuments)
				{
					array[num] = requiredLegalDocument;
					num++;
				}
				return array;
			}
			return new LegalDocument[0];
		}
	}

	/// <summary>
	/// The telemetry and account flags are set before the wrapper is built so the catch block can
	/// clear them; m_UseTelemetry is still true when passed to the constructor. Legal documents are
	/// reloaded even if the wrapper is null.
	/// </summary>
	private void Awake()
	{
		InitializePopsTelemetry();
		InitializePopsAccount();
		bool debugBuild = Debug.isDebugBuild;
		string userid = PlatformService.userID.ToString();
		userid = EpicSDK.instance.m_EpicUserID;
		try
		{
			m_PopsApiWrapper = new PopsApiWrapper("cities_v2", BuildConfig.applicationVersion, null, null, "epic", userid, debugBuild, m_UseTelemetry, true, LogCallback, 3, false, false);
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to initialize Renmeza Online Publishing Services handle: " + ex);
			m_PopsApiWrapper = null;
			DisableTelemetry();
			DisableAccount();
		}
		ReloadLegalAgreements();
	}

	/// <summary>
	/// Routes the wrapper's log messages into the Unity log with a fixed prefix.
	/// </summary>
	private void LogCallback(string message)
	{
		Debug.Log(StringUtils.SafeFormat("PopsApi: {0}", message));
	}

	/// <summary>
	/// Subscriptions added here are removed in OnDisable; the locale handler makes legal documents
	/// load again whenever the locale changes.
	/// </summary>
	private void OnEnable()
	{
		RegisterTelemetryEvents();
		LocaleManager.eventLocaleChanged += ReloadLegalAgreements;
	}

	private void OnDisable()
	{
		UnRegisterTelemetryEvents();
		LocaleManager.eventLocaleChanged -= ReloadLegalAgreements;
	}

	/// <summary>
	/// Flags are cleared before disposal so later account calls fail at once and sends are skipped;
	/// the wrapper reference is set to null whether or not Dispose throws.
	/// </summary>
	private void OnApplicationQuit()
	{
		DisableAccount();
		DisableTelemetry();
		try
		{
			if (m_PopsApiWrapper != null)
			{
				m_PopsApiWrapper.Dispose();
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
		m_PopsApiWrapper = null;
	}

	public void ReloadLegalAgreements()
	{
		// Clearing the list first makes LegalDocumentsReady false until the coroutine stores the
		// new result.
		m_RequiredLegalDocuments = null;
		StartCoroutine(ReloadLegalAgreementsCoroutine());
	}

	/// <summary>
	/// Loads the document list, then loads every listed document, records the privacy and
	/// terms-of-use URLs, and collects each loaded document not yet agreed. Entries whose document
	/// failed to load are skipped for both the URLs and the unread list.
	/// </summary>
	private IEnumerator ReloadLegalAgreementsCoroutine()
	{
		LegalDocumentLoader loader = new LegalDocumentLoader(m_PopsApiWrapper);
		yield return StartCoroutine(loader.LoadDocumentList());
		List<LegalDocumentListEntry> entries = new List<LegalDocumentListEntry>();
		foreach (LegalDocumentListEntry documentEntry in loader.documentEntries)
		{
			entries.Add(documentEntry);
		}
		yield return StartCoroutine(loader.LoadDocuments(entries.ToArray()));
		List<LegalDocument> unreadDocuments = new List<LegalDocument>();
		foreach (LegalDocumentListEntry documentEntry2 in loader.documentEntries)
		{
			if (documentEntry2.Type == "privacy")
			{
				LegalDocument document;
				if (loader.TryGetLoadedDocument(documentEntry2, out document))
				{
					m_PrivacyUrl = document.Url;
				}
			}
			else if (documentEntry2.Type == "terms-of-use" && loader.TryGetLoadedDocument(documentEntry2, out var document2))
			{
				m_TermsOfUseUrl = document2.Url;
			}
			// This check runs for every entry, so privacy and terms documents also join the unread
			// list when not yet agreed.
			if (!IsDocumentAgreed(documentEntry2) && loader.TryGetLoadedDocument(documentEntry2, out var document3))
			{
				unreadDocuments.Add(document3);
			}
		}
		m_RequiredLegalDocuments = SortDocuments(unreadDocuments);
	}

	/// <summary>
	/// Groups documents as notices, privacy, terms of use, then every other type, keeping the input
	/// order inside each group; for example [terms A, other B, notice C, privacy D] becomes [C, D,
	/// A, B].
	/// </summary>
	private List<LegalDocument> SortDocuments(List<LegalDocument> documents)
	{
		List<LegalDocument> list = new List<LegalDocument>();
		foreach (LegalDocument document in documents)
		{
			if (document.Type == "notice")
			{
				list.Add(document);
			}
		}
		foreach (LegalDocument document2 in documents)
		{
			if (document2.Type == "privacy")
			{
				list.Add(document2);
			}
		}
		foreach (LegalDocument document3 in documents)
		{
			if (document3.Type == "terms-of-use")
			{
				list.Add(document3);
			}
		}
		foreach (LegalDocument document4 in documents)
		{
			if (document4.Type != "notice" && document4.Type != "privacy" && document4.Type != "terms-of-use")
			{
				list.Add(document4);
			}
		}
		return list;
	}

	/// <summary>
	/// Reads the flag stored under "legal.&lt;Type&gt;.&lt;Title&gt;" in the Settings.colossal
	/// file, default false; a document with a new title or type therefore shows as unread again.
	/// </summary>
	private bool IsDocumentAgreed(LegalDocumentListEntry document)
	{
		return new SavedBool("legal." + document.Type + "." + document.Title, Settings.colossal, false);
	}

	/// <summary>
	/// Must build the same key as IsDocumentAgreed so the document is not listed again on the next
	/// reload; it also drops the document from the current list when one is loaded.
	/// </summary>
	public void OnLegalDocumentAgreed(LegalDocument document)
	{
		new SavedBool("legal." + document.Type + "." + document.Title, Settings.colossal)
		{
			value = true
		};
		if (m_RequiredLegalDocuments != null)
		{
			m_RequiredLegalDocuments.Remove(document);
		}
	}

	public bool telemetryStarted => m_TelemetryStarted;

	/// <summary>
	/// Resets the shortcut set and buffer and turns telemetry on with debug logging off; Awake
	/// calls this before the wrapper exists.
	/// </summary>
	private void InitializePopsTelemetry()
	{
		m_ShortcutsUsed = new HashSet<string>();
		m_EntryBuffer = new List<TelemetryEntry>();
		m_UseTelemetry = true;
		m_Debug = false;
	}

	private void DisableTelemetry()
	{
		m_UseTelemetry = false;
	}

	/// <summary>
	/// Only the first call while telemetry is enabled sends the startup events; later calls do
	/// nothing.
	/// </summary>
	public void BeginTelemetry()
	{
		if (m_UseTelemetry && !m_TelemetryStarted)
		{
			m_TelemetryStarted = true;
			SendStartupEvents();
		}
	}

	/// <summary>
	/// Entries sent before BeginTelemetry or while telemetry is disabled are dropped, not queued;
	/// any exception is logged and swallowed.
	/// </summary>
	public void Send(TelemetryEntry telemetryEntry)
	{
		try
		{
			if (m_Debug)
			{
				LogEvent(telemetryEntry);
			}
			if (m_UseTelemetry && m_TelemetryStarted)
			{
				m_PopsApiWrapper.SendTelemetry(telemetryEntry.eventName, telemetryEntry.keyValuePairs);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Adds the entry whatever the telemetry state; only Push empties the list.
	/// </summary>
	public void Buffer(TelemetryEntry telemetryEntry)
	{
		m_EntryBuffer.Add(telemetryEntry);
	}

	/// <summary>
	/// Before telemetry starts the buffer is kept for a later Push. If telemetry is disabled the
	/// buffer is cleared without sending, and if sending throws Clear is skipped, so the entries
	/// remain for the next Push.
	/// </summary>
	public void Push()
	{
		if (!m_TelemetryStarted)
		{
			Debug.LogError("Pushing before telemetry started.");
			return;
		}
		try
		{
			if (m_Debug)
			{
				foreach (TelemetryEntry item in m_EntryBuffer)
				{
					LogEvent(item);
				}
			}
			if (m_EntryBuffer.Count > 0 && m_UseTelemetry && m_TelemetryStarted)
			{
				m_PopsApiWrapper.SendTelemetryMulti(m_EntryBuffer);
			}
			m_EntryBuffer.Clear();
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	private void LogEvent(TelemetryEntry telemetryEntry)
	{
		if (Debug.isDebugBuild || Application.isEditor)
		{
			Debug.Log(StringUtils.SafeFormat("Pops telemetry event: {0}", FormatDebugEvent(telemetryEntry)));
		}
	}

	/// <summary>
	/// Runs from BeginTelemetry after m_TelemetryStarted is set, so this Push reaches the wrapper
	/// and sends the hardware and language entries together.
	/// </summary>
	private void SendStartupEvents()
	{
		try
		{
			Buffer(PopsTelemetryEventFormatting.HardwareReport());
			Buffer(PopsTelemetryEventFormatting.GameLanguage(LocaleManager.instance.language, GetOSLanguageTwoLetterName()));
			Push();
			SendBuffPanelEvent();
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public static string GetOSLanguageTwoLetterName()
	{
		SystemLanguage currentLanguage = Application.systemLanguage;
		// This picks the culture whose English name equals the Unity SystemLanguage name, then
		// returns its two-letter code, or an empty string when no culture matches.
		return CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault((CultureInfo x) => x.EnglishName.Equals(currentLanguage.ToString()))?.TwoLetterISOLanguageName ?? string.Empty;
	}

	/// <summary>
	/// Keeps a random GUID in the saved settings, keyed by Settings.buffID plus the user id for a
	/// valid user or Settings.buffID alone otherwise. The value is read before a GUID may be
	/// generated, so the third argument is true when an id already existed and false when one was
	/// just created.
	/// </summary>
	private void SendBuffPanelEvent()
	{
		try
		{
			UserID userID = PlatformService.userID;
			if (userID != UserID.invalid)
			{
				SavedString savedString = new SavedString(Settings.buffID + userID, Settings.colossal, string.Empty);
				string value = savedString.value;
				value = savedString.value;
				if (string.IsNullOrEmpty(value))
				{
					savedString.value = Guid.NewGuid().ToString();
				}
				// Owned-content attributes are attached only in the branch with a valid platform
				// user.
				Dictionary<string, string> additionalAttributes = FormatDLCAttributesForBuffPanel();
				BuffPanel.BuffPanel.Track(sBuffPanelToken, savedString.value, !string.IsNullOrEmpty(value), additionalAttributes, null);
			}
			else
			{
				SavedString savedString2 = new SavedString(Settings.buffID, Settings.colossal, string.Empty);
				string value2 = savedString2.value;
				value2 = savedString2.value;
				if (string.IsNullOrEmpty(value2))
				{
					savedString2.value = Guid.NewGuid().ToString();
				}
				BuffPanel.BuffPanel.Track(sBuffPanelToken, savedString2.value, !string.IsNullOrEmpty(value2), null);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Maps each reportable, available and owned DLC to "dlc_&lt;numeric value&gt;" with its
	/// earliest purchase time; for example value 5 bought at Unix time 1500000000 adds "dlc_5" with
	/// "1500000000", and a time of zero adds nothing.
	/// </summary>
	private Dictionary<string, string> FormatDLCAttributesForBuffPanel()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (SteamHelper.DLC value in Enum.GetValues(typeof(SteamHelper.DLC)))
		{
			if (ShouldSendTelemetryForDLC(value) && SteamHelper.IsDLCAvailable(value) && SteamHelper.IsDLCOwned(value))
			{
				uint earliestPurchaseUnixTime = PlatformService.GetEarliestPurchaseUnixTime((uint)value);
				if (earliestPurchaseUnixTime != 0)
				{
					dictionary.Add("dlc_" + (int)value, earliestPurchaseUnixTime.ToString());
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Only queues entries; a later Push has to send them.
	/// </summary>
	public void BufferDLCEvents()
	{
		foreach (SteamHelper.DLC value in Enum.GetValues(typeof(SteamHelper.DLC)))
		{
			if (ShouldSendTelemetryForDLC(value) && EpicSDK.instance.IsDLCOwned(value))
			{
				Buffer(PopsTelemetryEventFormatting.DLC(value, SteamHelper.IsDLCOwned(value)));
			}
		}
	}

	/// <summary>
	/// Rejects value 0, NotAllowed and the four listed Football values; every other DLC is
	/// reported.
	/// </summary>
	private bool ShouldSendTelemetryForDLC(SteamHelper.DLC dlc)
	{
		if (dlc != 0 && dlc != SteamHelper.DLC.NotAllowed && dlc != SteamHelper.DLC.Football2 && dlc != SteamHelper.DLC.Football3 && dlc != SteamHelper.DLC.Football4)
		{
			return dlc != SteamHelper.DLC.Football5;
		}
		return false;
	}

	/// <summary>
	/// Must stay paired with UnRegisterTelemetryEvents, since it subscribes to long-lived
	/// singletons that would otherwise keep calling this instance.
	/// </summary>
	private void RegisterTelemetryEvents()
	{
		LocaleManager.eventLocaleChanged += OnLocaleChanged;
		Singleton<LoadingManager>.instance.m_levelPreUnloaded += OnLevelUnloaded;
		Singleton<UnlockManager>.instance.EventMilestoneUnlocked += OnMilestoneUnlocked;
	}

	private void UnRegisterTelemetryEvents()
	{
		LocaleManager.eventLocaleChanged -= OnLocaleChanged;
		Singleton<LoadingManager>.instance.m_levelPreUnloaded -= OnLevelUnloaded;
		Singleton<UnlockManager>.instance.EventMilestoneUnlocked -= OnMilestoneUnlocked;
	}

	public void OnBuildingPlaced(Building building)
	{
		try
		{
			// Elapsed game time is current date minus starting date from the simulation meta data;
			// the same difference is used by the other in-game events.
			Send(PopsTelemetryEventFormatting.BuildingPlaced(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, building.Info.m_requiredExpansion, building.Info.m_requiredModderPack, building.Info.m_isCustomContent, Singleton<SimulationManager>.instance.m_metaData.m_updateMode, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, building.Info.name, building.m_position.x, building.m_position.z, building.Info.m_class.m_service.ToString()));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void CityStats()
	{
		try
		{
			// Cash amount and delta are divided by 100 before formatting; happiness and population
			// come from entry 0 of the district buffer.
			Send(PopsTelemetryEventFormatting.CityStats(BuildConfig.applicationVersionFull, Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, (Singleton<EconomyManager>.instance.LastCashAmount / 100).ToString(), (Singleton<EconomyManager>.instance.LastCashDelta / 100).ToString(), Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_finalHappiness.ToString(), Singleton<VehicleManager>.instance.m_lastTrafficFlow.ToString(), Singleton<SimulationManager>.instance.nightCount.ToString(), Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount.ToString()));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	private void OnMilestoneUnlocked(MilestoneInfo info)
	{
		try
		{
			// Only named milestones that open the unlock panel are reported.
			if (!string.IsNullOrEmpty(info.name) && info.m_openUnlockPanel)
			{
				Send(PopsTelemetryEventFormatting.MilestoneReached(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, info, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime));
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Buffers the start event and one ModUsed entry per enabled plugin, then pushes them together,
	/// and resets the radio timer so the first RadioChannel measures from the playthrough start.
	/// </summary>
	public void Playthrough(SimulationManager.UpdateMode updateMode, string mapName)
	{
		try
		{
			Buffer(PopsTelemetryEventFormatting.Playthrough(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, updateMode, mapName, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, isStarting: true));
			foreach (PluginManager.PluginInfo pluginInfo in Singleton<PluginManager>.instance.GetPluginsInfo())
			{
				if (pluginInfo.isEnabled)
				{
					Buffer(PopsTelemetryEventFormatting.ModUsed(pluginInfo));
				}
			}
			Push();
			m_RadioStationTimer = Time.time;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void ScenarioStart(string name, bool builtin, PublishedFileId id, SteamHelper.DLC dlc)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.ScenarioStarted(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, dlc, !builtin, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, name));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void ScenarioEnd(string name, bool win, string trigger, SteamHelper.DLC dlc)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.ScenarioEnded(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, dlc, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, name, win, trigger));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Hooked to the level pre-unload event, so the simulation meta data is read before the level
	/// goes away; the end event is sent immediately with isStarting false.
	/// </summary>
	private void OnLevelUnloaded()
	{
		try
		{
			Send(PopsTelemetryEventFormatting.Playthrough(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, Singleton<SimulationManager>.instance.m_metaData.m_updateMode, Singleton<SimulationManager>.instance.m_metaData.m_MapName, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, isStarting: false));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void UGCManaged(string name, bool check)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.UGCManaged(check, name));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Same event as UGCManaged but queued for a later Push instead of sent now.
	/// </summary>
	public void BufferUGCManaged(string name, bool check)
	{
		try
		{
			Buffer(PopsTelemetryEventFormatting.UGCManaged(check, name));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	private void OnLocaleChanged()
	{
		try
		{
			string language = LocaleManager.instance.language;
			string oSLanguageTwoLetterName = GetOSLanguageTwoLetterName();
			Send(PopsTelemetryEventFormatting.GameLanguage(language, oSLanguageTwoLetterName));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// The tag is recorded before sending, so a send that throws is not retried for that tag.
	/// </summary>
	public void ShortcutPressed(string tagString)
	{
		try
		{
			if (!m_ShortcutsUsed.Contains(tagString))
			{
				m_ShortcutsUsed.Add(tagString);
				Send(PopsTelemetryEventFormatting.ShortcutUsed(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, Singleton<SimulationManager>.instance.m_metaData.m_updateMode, tagString));
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void GuideMessage(string name)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.GuideMessageReceived(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, name));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void RadioChannel(RadioChannelInfo lastStation)
	{
		try
		{
			float time = Time.time;
			// Elapsed time is truncated to whole seconds; a timer of 100.0 and a current time of
			// 163.7 report 63.
			Send(PopsTelemetryEventFormatting.RadioChannel(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, lastStation.name, (int)(time - m_RadioStationTimer)));
			m_RadioStationTimer = time;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void OnNewsFeedClicked(string message, uint appid)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.NewsFeedClicked(message, appid));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void DayNightCycleManaged()
	{
		try
		{
			// Skips the event when no simulation manager exists.
			if (Singleton<SimulationManager>.exists)
			{
				Send(PopsTelemetryEventFormatting.DayNightCycle(Singleton<SimulationManager>.instance.m_enableDayNight));
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void PromotionAction(string promotionType, string productPromotedName, string url, string position)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.PromotionAction(promotionType, productPromotedName, url, position));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void AchievementUnlocked(string achievementName)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.AchievementUnlocked(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, achievementName, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void AirlineAction(string type)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.AirlineAction(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, Singleton<SimulationManager>.instance.m_metaData.m_currentDateTime - Singleton<SimulationManager>.instance.m_metaData.m_startingDateTime, Singleton<DistrictManager>.instance.Airline.ToString(), Singleton<DistrictManager>.instance.m_parks.m_buffer[0].m_varsityColor.ToString(), type));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	public void VehicleChange(string type, string skinName)
	{
		try
		{
			Send(PopsTelemetryEventFormatting.VehicleChange(Singleton<SimulationManager>.instance.m_metaData.m_gameInstanceIdentifier, type, skinName));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Each call stops any pending report. A non-instant call waits one second, so several changes
	/// within a second produce one event carrying the final probability; an instant call sends at
	/// once.
	/// </summary>
	public void DisasterProbabilityManaged(bool instant = false)
	{
		if (m_CurrentDelayedDisasterEvent != null)
		{
			StopCoroutine(m_CurrentDelayedDisasterEvent);
			m_CurrentDelayedDisasterEvent = null;
		}
		if (instant)
		{
			SendDisasterProbabilityEvent();
		}
		else
		{
			m_CurrentDelayedDisasterEvent = StartCoroutine(DelayedDisasterProbabilityManaged());
		}
	}

	private IEnumerator DelayedDisasterProbabilityManaged(float delay = 1f)
	{
		yield return new WaitForSeconds(delay);
		SendDisasterProbabilityEvent();
	}

	/// <summary>
	/// Reports only when the natural disasters DLC is owned and a disaster manager exists.
	/// </summary>
	private void SendDisasterProbabilityEvent()
	{
		try
		{
			if (SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC) && Singleton<DisasterManager>.exists)
			{
				Send(PopsTelemetryEventFormatting.DisasterProbability(Singleton<DisasterManager>.instance.m_randomDisastersProbability));
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Failed to send telemetry event: " + ex);
		}
	}

	/// <summary>
	/// Builds a JSON-like string for the debug log by inserting names and values as-is; event "x"
	/// with pairs a=1 and b=2 gives {"x": {"a": "1", "b": "2"}}.
	/// </summary>
	private string FormatDebugEvent(TelemetryEntry telemetryEntry)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{\"");
		stringBuilder.Append(telemetryEntry.eventName);
		stringBuilder.Append("\": {");
		bool flag = true;
		foreach (KeyValuePair<string, string> keyValuePair in telemetryEntry.keyValuePairs)
		{
			if (flag)
			{
				flag = false;
			}
			else
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.Append("\"");
			stringBuilder.Append(keyValuePair.Key);
			stringBuilder.Append("\": \"");
			stringBuilder.Append(keyValuePair.Value);
			stringBuilder.Append("\"");
		}
		stringBuilder.Append("}}");
		return stringBuilder.ToString();
	}
}
