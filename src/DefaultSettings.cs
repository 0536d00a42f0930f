using ColossalFramework;
using UnityEngine;

/// <summary>
/// Values the settings take before the player changes them.
/// </summary>
public static class DefaultSettings
{
	/// <summary>
	/// Ctrl+Shift+D toggles the debug output panel.
	/// </summary>
	public static readonly int debugOuput = SavedInputKey.Encode(KeyCode.D, true, true, false);

	// F12, the engine's key code 293; Ctrl+F12 takes the high-resolution shot.
	private const KeyCode SCREENSHOT_KEY = (KeyCode)293;

	public static readonly int screenshot = SavedInputKey.Encode(SCREENSHOT_KEY, false, false, false);

	public static readonly int hiresScreenshot = SavedInputKey.Encode(SCREENSHOT_KEY, true, false, false);

	/// <summary>
	/// Synchronise with every screen refresh.
	/// </summary>
	public const int vsync = 1;

	public const string localeID = "en";

	public const bool edgeScrolling = true;

	public const bool invertYMouse = false;

	public const float edgeScrollSensitivity = 0.25f;

	public const float mouseSensitivity = 1f;

	public const float mouseLightIntensity = 1f;

	public const bool pauseOnLoad = true;

	public const bool tutorialMessages = true;

	public const bool autoExpandChirper = true;

	public const bool enableDayNight = true;

	public const bool enableWeather = true;

	public const bool randomDisastersEnabled = false;

	/// <summary>
	/// Chance of random disasters, 0 to 1.
	/// </summary>
	public const float randomDisastersProbability = 0.3f;

	public const bool disableFireSpread = false;

	public const bool roadNamesVisible = true;

	public const bool fadeAwayNotifications = false;

	public const bool hideParkLevelUpNotifications = false;

	public const bool hideIndustryLevelUpNotifications = false;

	public const bool hideAirportLevelUpNotifications = false;

	public const bool hideCampusLevelUpNotifications = false;

	public const bool hideStockExchangeLevelUpNotifications = false;

	/// <summary>
	/// Index in the temperature units list: 0 is Celsius.
	/// </summary>
	public const int temperatureUnit = 0;

	public const bool autoSave = false;

	/// <summary>
	/// Minutes between automatic saves.
	/// </summary>
	public const int autoSaveInterval = 5;

	public const bool editorAutoSave = false;

	public const int editorAutoSaveInterval = 5;

	public const float mainAudioVolume = 1f;

	public const float musicAudioVolume = 0.5f;

	public const float ambientAudioVolume = 0.8f;

	public const float broadcastAudioVolume = 0.8f;

	public const float effectAudioVolume = 0.8f;

	public const float uiAudioVolume = 0.8f;

	public const float chirperAudioVolume = 0.8f;
}
