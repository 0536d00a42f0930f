/// <summary>
/// Names of the settings files and of the settings kept in them.
/// </summary>
public static class Settings
{
	public const string gameSettingsFile = "gameSettings";

	public const string inputSettingsFile = "inputSettings";

	/// <summary>
	/// Developer switches (log channels and verbosity), read before the other files.
	/// </summary>
	public const string devGameSettingsFile = "gameSettingsDev";

	/// <summary>
	/// What the player has seen and chosen in play: advisors shown, asset states, account links.
	/// </summary>
	public const string userGameState = "userGameState";

	/// <summary>
	/// Settings shared by every installation of the player's (kept in the cloud).
	/// </summary>
	public const string sharedSettings = "sharedSettings";

	/// <summary>
	/// System-wide settings kept apart from the game's (legal consents, telemetry id).
	/// </summary>
	public const string colossal = "systemSettings";

	public const string debugOuput = "DebugOutput";

	public const string latestSeenWhatsNewPanelVersion = "LatestSeenWhatsNewPanelVersion";

	public const string latestSeenWhatsNewPanelDLCBitmask = "LatestSeenWhatsNewPanelDLCBitmask";

	public const string latestSeenModWarningVersion = "LatestSeenModWarningVersion";

	public const string agreedModsDisclaimer = "AgreedModsDisclaimer";

	public const string agreedStylesDisclaimer = "AgreedStylesDisclaimer";

	public const string screenWidth = "ScreenWidth";

	public const string screenHeight = "ScreenHeight";

	public const string fullscreen = "Fullscreen";

	public const string vsync = "VSync";

	public const string gameLogVerbose = "GameLogVerbose";

	public const string gameLogChannels = "GameLogChannels";

	public const string frameworkLogVerbose = "FrameworkLogVerbose";

	public const string frameworkLogChannels = "FrameworkLogChannels";

	public const string localeID = "LocaleID";

	public const string edgeScrolling = "EdgeScrolling";

	public const string invertYMouse = "InvertYMouse";

	public const string edgeScrollSensitivity = "EdgeScrollSensitivity";

	public const string mouseSensitivity = "MouseSensitivity";

	public const string mouseLightIntensity = "MouseLightIntensity";

	public const string pauseOnLoad = "PauseOnLoad";

	public const string tutorialMessages = "TutorialMessages";

	public const string autoExpandChirper = "AutoExpandChirper";

	public const string enableDayNight = "EnableDayNight";

	public const string enableWeather = "EnableWeather";

	public const string hasSetDisastersOnOff = "HasSetDisastersOnOff";

	public const string randomDisastersEnabled = "RandomDisastersEnabled";

	public const string randomDisastersProbability = "RandomDisastersProbability";

	public const string disableFireSpread = "DisableFireSpread";

	public const string roadNamesVisible = "RoadNamesVisible";

	public const string fadeAwayNotifications = "FadeAwayNotifications";

	public const string hideParkLevelUpNotifications = "HideParkLevelUpNotifications";

	public const string hideIndustryLevelUpNotifications = "HideIndustryLevelUpNotifications";

	public const string hideAirportLevelUpNotifications = "HideAirportLevelUpNotifications";

	public const string hideCampusLevelUpNotifications = "HideCampusLevelUpNotifications";

	public const string hideStockExchangeLevelUpNotifications = "HideStockExchangeLevelUpNotifications";

	public const string temperatureUnit = "TemperatureUnit";

	public const string autoSave = "AutoSave";

	public const string autoSaveInterval = "AutoSaveInterval";

	public const string editorAutoSave = "EditorAutoSave";

	public const string editorAutoSaveInterval = "EditorAutoSaveInterval";

	public const string mainAudioVolume = "MainAudioVolume";

	public const string musicAudioVolume = "MusicAudioVolume";

	public const string ambientAudioVolume = "AmbientAudioVolume";

	public const string broadcastAudioVolume = "BroadcastAudioVolume";

	public const string effectAudioVolume = "EffectAudioVolume";

	public const string uiAudioVolume = "UIAudioVolume";

	public const string chirperAudioVolume = "ChirperAudioVolume";

	public const string screenshot = "Screenshot";

	public const string hiresScreenshot = "HiresScreenshot";

	public const string loadingImageIndex = "LoadingImageIndex";

	/// <summary>
	/// Prefix of the saved telemetry ids; the signed-in user's id follows it.
	/// </summary>
	public const string buffID = "BuffID";

	public const string pdxLoginUsed = "AccountLoginUsed";

	public const string pdx_acc_nm = "AccountName";

	public const string pdx_acc_ps = "AccountPassword";

	public const string pdx_acc_rm = "AccountRememberMe";

	public const string pdx_acc_hasPromptedLink = "AccountHasPromptedLink";

	public const string pdx_acc_isLinked = "AccountIsLinked";

	public const string pdx_acc_sid = "AccountSteamAutologin";

	public const string pdx_acc_lsid = "AccountLastSteamID";

	/// <summary>
	/// Number format for money with cents.
	/// </summary>
	public const string moneyFormat = "N2";

	/// <summary>
	/// Number format for money shown without cents.
	/// </summary>
	public const string moneyFormatNoCents = "N0";
}
