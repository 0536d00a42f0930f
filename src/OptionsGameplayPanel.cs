/*
 * Binds the gameplay options controls to settings kept in the game settings file. Each Saved*
 * field pairs one setting key with its DefaultSettings value. The public properties read and write
 * those fields, and several setters also push the new value into a running manager when that
 * singleton exists. Awake finds the named controls, fills the language and temperature dropdowns,
 * and hides rows whose DLC is not owned. It then calls InitializeControlSettings and
 * InitializeIngameSettings, which set each control from its saved value before attaching a change
 * handler. OnVisibilityChanged refreshes enabled states and the hide checkboxes each time the
 * panel is shown, and a language change runs as a coroutine behind a wait dialog.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Find, inherited from UICustomControl, looks up child components by name; Awake relies on it for
/// every control that is not assigned as a serialized field.
/// </summary>
public class OptionsGameplayPanel : UICustomControl {

    /// <summary>
    /// Each Saved* field is bound to a Settings key in Settings.gameSettingsFile and uses the
    /// matching DefaultSettings entry as its default; writing to .value is how every handler in
    /// this class stores a change.
    /// </summary>
    private ColossalFramework.SavedBool m_EdgeScrolling = new ColossalFramework.SavedBool(Settings.edgeScrolling, Settings.gameSettingsFile, DefaultSettings.edgeScrolling, true);

    private ColossalFramework.SavedBool m_InvertYMouse = new ColossalFramework.SavedBool(Settings.invertYMouse, Settings.gameSettingsFile, DefaultSettings.invertYMouse, true);

    private ColossalFramework.SavedFloat m_EdgeScrollSensitivity = new ColossalFramework.SavedFloat(Settings.edgeScrollSensitivity, Settings.gameSettingsFile, DefaultSettings.edgeScrollSensitivity, true);

    private ColossalFramework.SavedFloat m_MouseSensitivity = new ColossalFramework.SavedFloat(Settings.mouseSensitivity, Settings.gameSettingsFile, DefaultSettings.mouseSensitivity, true);

    private ColossalFramework.SavedFloat m_MouseLightIntensity = new ColossalFramework.SavedFloat(Settings.mouseLightIntensity, Settings.gameSettingsFile, DefaultSettings.mouseLightIntensity, true);

    private ColossalFramework.SavedString m_LocaleID = new ColossalFramework.SavedString(Settings.localeID, Settings.gameSettingsFile, DefaultSettings.localeID, true);

    private ColossalFramework.SavedBool m_PauseOnLoad = new ColossalFramework.SavedBool(Settings.pauseOnLoad, Settings.gameSettingsFile, DefaultSettings.pauseOnLoad, true);

    private ColossalFramework.SavedBool m_TutorialMessages = new ColossalFramework.SavedBool(Settings.tutorialMessages, Settings.gameSettingsFile, DefaultSettings.tutorialMessages, true);

    private ColossalFramework.SavedBool m_AutoExpandChirper = new ColossalFramework.SavedBool(Settings.autoExpandChirper, Settings.gameSettingsFile, DefaultSettings.autoExpandChirper, true);

    private ColossalFramework.SavedBool m_EnableDayNight = new ColossalFramework.SavedBool(Settings.enableDayNight, Settings.gameSettingsFile, DefaultSettings.enableDayNight, true);

    private ColossalFramework.SavedBool m_EnableWeather = new ColossalFramework.SavedBool(Settings.enableWeather, Settings.gameSettingsFile, DefaultSettings.enableWeather, true);

    private ColossalFramework.SavedBool m_RandomDisastersEnabled = new ColossalFramework.SavedBool(Settings.randomDisastersEnabled, Settings.gameSettingsFile, DefaultSettings.randomDisastersEnabled, true);

    private ColossalFramework.SavedFloat m_RandomDisastersProbability = new ColossalFramework.SavedFloat(Settings.randomDisastersProbability, Settings.gameSettingsFile, DefaultSettings.randomDisastersProbability, true);

    private ColossalFramework.SavedBool m_DisableFireSpread = new ColossalFramework.SavedBool(Settings.disableFireSpread, Settings.gameSettingsFile, DefaultSettings.disableFireSpread, true);

    private ColossalFramework.SavedBool m_RoadNamesVisible = new ColossalFramework.SavedBool(Settings.roadNamesVisible, Settings.gameSettingsFile, DefaultSettings.roadNamesVisible, true);

    private ColossalFramework.SavedBool m_FadeAwayNotifications = new ColossalFramework.SavedBool(Settings.fadeAwayNotifications, Settings.gameSettingsFile, DefaultSettings.fadeAwayNotifications, true);

    /// <summary>
    /// The five hide-notification settings get plain pass-through properties; the checkboxes write
    /// the Saved fields directly rather than going through those properties.
    /// </summary>
    private ColossalFramework.SavedBool m_HideParkLevelUpNotifications = new ColossalFramework.SavedBool(Settings.hideParkLevelUpNotifications, Settings.gameSettingsFile, DefaultSettings.hideParkLevelUpNotifications, true);

    private ColossalFramework.SavedBool m_HideIndustryLevelUpNotifications = new ColossalFramework.SavedBool(Settings.hideIndustryLevelUpNotifications, Settings.gameSettingsFile, DefaultSettings.hideIndustryLevelUpNotifications, true);

    private ColossalFramework.SavedBool m_HideAirportLevelUpNotifications = new ColossalFramework.SavedBool(Settings.hideAirportLevelUpNotifications, Settings.gameSettingsFile, DefaultSettings.hideAirportLevelUpNotifications, true);

    /// <summary>
    /// Despite its LevelUp name, this field is driven by the year-report checkbox and the
    /// hideCampusAreaYearReport property.
    /// </summary>
    private ColossalFramework.SavedBool m_HideCampusLevelUpNotifications = new ColossalFramework.SavedBool(Settings.hideCampusLevelUpNotifications, Settings.gameSettingsFile, DefaultSettings.hideCampusLevelUpNotifications, true);

    private ColossalFramework.SavedBool m_HideStockExchangeLevelUpNotifications = new ColossalFramework.SavedBool(Settings.hideStockExchangeLevelUpNotifications, Settings.gameSettingsFile, DefaultSettings.hideStockExchangeLevelUpNotifications, true);

    /// <summary>
    /// Stores the temperature dropdown index: 0 selects the OPTIONS_TEMP_C item and 1 selects
    /// OPTIONS_TEMP_F, in the order Awake assigns localizedItems.
    /// </summary>
    private ColossalFramework.SavedInt m_Temperature = new ColossalFramework.SavedInt(Settings.temperatureUnit, Settings.gameSettingsFile, DefaultSettings.temperatureUnit, true);

    private ColossalFramework.SavedBool m_AutoSave = new ColossalFramework.SavedBool(Settings.autoSave, Settings.gameSettingsFile, DefaultSettings.autoSave, true);

    /// <summary>
    /// The apply handlers clamp this to at least 1 before storing it; a non-number leaves it
    /// unchanged.
    /// </summary>
    private ColossalFramework.SavedInt m_AutoSaveInterval = new ColossalFramework.SavedInt(Settings.autoSaveInterval, Settings.gameSettingsFile, DefaultSettings.autoSaveInterval, true);

    private ColossalFramework.SavedBool m_EditorAutoSave = new ColossalFramework.SavedBool(Settings.editorAutoSave, Settings.gameSettingsFile, DefaultSettings.editorAutoSave, true);

    private ColossalFramework.SavedInt m_EditorAutoSaveInterval = new ColossalFramework.SavedInt(Settings.editorAutoSaveInterval, Settings.gameSettingsFile, DefaultSettings.editorAutoSaveInterval, true);

    /// <summary>
    /// The fields from here to m_EditorAutoSaveIntervalTextField are not serialized; Awake fills
    /// them by name with Find.
    /// </summary>
    private UIPanel m_randomDisastersProbabilityPanel;

    /// <summary>
    /// This is a separate reference from the serialized m_RandomDisastersEnabledCheckBox; Awake
    /// uses it to hide the toggle when the disasters DLC is missing.
    /// </summary>
    private UICheckBox m_randomDisastersEnabled;

    private UIDropDown m_LanguagesDropdown;

    private UIDropDown m_TemperaturesDropdown;

    private UITextField m_AutoSaveIntervalTextField;

    private UITextField m_EditorAutoSaveIntervalTextField;

    /// <summary>
    /// The serialized controls come from the prefab. The Initialize methods skip any that are null,
    /// but OnVisibilityChanged uses the disaster and hide checkboxes without a check.
    /// </summary>
    [SerializeField]
    private UICheckBox m_EdgeScrollCheckBox;

    [SerializeField]
    private UISlider m_EdgeScrollSlider;

    [SerializeField]
    private UISlider m_MouseSensitivitySlider;

    [SerializeField]
    private UICheckBox m_InvertYCheckBox;

    [SerializeField]
    private UICheckBox m_PauseOnLoadCheckBox;

    [SerializeField]
    private UICheckBox m_TutorialMessageCheckBox;

    [SerializeField]
    private UICheckBox m_AutoExpandChirperCheckBox;

    [SerializeField]
    private UICheckBox m_EnableDayNightCheckBox;

    [SerializeField]
    private UISlider m_MouseLightIntensitySlider;

    [SerializeField]
    private UICheckBox m_AutoSaveCheckBox;

    [SerializeField]
    private UICheckBox m_EditorAutoSaveCheckBox;

    [SerializeField]
    private UICheckBox m_EnableWeatherCheckBox;

    [SerializeField]
    private UISlider m_RandomDisastersProbabilitySlider;

    [SerializeField]
    private UICheckBox m_RandomDisastersEnabledCheckBox;

    [SerializeField]
    private UICheckBox m_DisableFireSpreadCheckBox;

    [SerializeField]
    private UICheckBox m_RoadNamesVisibleCheckBox;

    [SerializeField]
    private UICheckBox m_FadeAwayNotificationsCheckBox;

    [SerializeField]
    private UICheckBox m_HideParkLevelUpNotificationsCheckBox;

    [SerializeField]
    private UICheckBox m_HideIndustryLevelUpNotificationsCheckBox;

    [SerializeField]
    private UICheckBox m_HideAirportLevelUpNotificationsCheckBox;

    [SerializeField]
    private UICheckBox m_HideStockExchangeLevelUpNotificationsCheckBox;

    [SerializeField]
    private UICheckBox m_HideYearReportCheckbox;

    /// <summary>
    /// The getters return the Saved fields through their implicit conversions. Setters like this
    /// one only persist the value, because nothing else reads it live.
    /// </summary>
    public bool edgeScrolling {
        get {
            return this.m_EdgeScrolling;
        }
        set {
            this.m_EdgeScrolling.value = value;
        }
    }

    public bool invertYMouse {
        get {
            return this.m_InvertYMouse;
        }
        set {
            this.m_InvertYMouse.value = value;
        }
    }

    public float mouseSensitivity {
        get {
            return this.m_MouseSensitivity;
        }
        set {
            this.m_MouseSensitivity.value = value;
        }
    }

    public float mouseLightIntensity {
        get {
            return this.m_MouseLightIntensity;
        }
        set {
            this.m_MouseLightIntensity.value = value;
        }
    }

    public float edgeScrollSensitivity {
        get {
            return this.m_EdgeScrollSensitivity;
        }
        set {
            this.m_EdgeScrollSensitivity.value = value;
        }
    }

    public bool pauseOnLoad {
        get {
            return this.m_PauseOnLoad;
        }
        set {
            this.m_PauseOnLoad.value = value;
        }
    }

    public bool tutorialMessages {
        get {
            return this.m_TutorialMessages;
        }
        set {
            this.m_TutorialMessages.value = value;
        }
    }

    public bool autoExpandChirper {
        get {
            return this.m_AutoExpandChirper;
        }
        set {
            this.m_AutoExpandChirper.value = value;
        }
    }

    /// <summary>
    /// Besides saving, this setter copies the value to SimulationManager and notifies PopsManager,
    /// but only if each singleton exists, so it also works before a city is loaded.
    /// </summary>
    public bool enableDayNight {
        get {
            return this.m_EnableDayNight;
        }
        set {
            this.m_EnableDayNight.value = value;
            if (Singleton<SimulationManager>.exists) {
                Singleton<SimulationManager>.instance.m_enableDayNight = value;
            }
            if (Singleton<PopsManager>.exists) {
                Singleton<PopsManager>.instance.DayNightCycleManaged();
            }
        }
    }

    /// <summary>
    /// Copies the flag to WeatherManager when it exists, so weather changes apply to a running game
    /// right away.
    /// </summary>
    public bool enableWeather {
        get {
            return this.m_EnableWeather;
        }
        set {
            this.m_EnableWeather.value = value;
            if (Singleton<WeatherManager>.exists) {
                Singleton<WeatherManager>.instance.m_enableWeather = value;
            }
        }
    }

    /// <summary>
    /// The fire-spread option is greyed out while random disasters are on. The manager's
    /// probability becomes the saved probability or 0. For example, with a saved probability of
    /// 0.7, turning this off gives the manager 0, and turning it back on restores 0.7, because the
    /// saved probability is never overwritten here.
    /// </summary>
    public bool randomDisastersEnabled {
        get {
            return this.m_RandomDisastersEnabled;
        }
        set {
            this.m_RandomDisastersEnabled.value = value;
            // This keeps the same rule that OnVisibilityChanged applies when the panel opens: fire
            // spread can only be edited while random disasters are off.
            this.m_DisableFireSpreadCheckBox.isEnabled = !value;
            if (Singleton<DisasterManager>.exists) {
                Singleton<DisasterManager>.instance.m_randomDisastersProbability = (value ? this.m_RandomDisastersProbability.value : 0f);
            }
            if (Singleton<PopsManager>.exists) {
                // true sends the event at once; the probability slider passes false, so its
                // changes are sent once, a second after the last one.
                Singleton<PopsManager>.instance.DisasterProbabilityManaged(true);
            }
        }
    }

    /// <summary>
    /// The slider's value is always saved, even while disasters are disabled, so the user's choice
    /// survives. The manager receives it only when m_RandomDisastersEnabled is true and otherwise
    /// gets 0.
    /// </summary>
    public float randomDisastersProbability {
        get {
            return this.m_RandomDisastersProbability;
        }
        set {
            this.m_RandomDisastersProbability.value = value;
            if (Singleton<DisasterManager>.exists) {
                Singleton<DisasterManager>.instance.m_randomDisastersProbability = (this.m_RandomDisastersEnabled.value ? value : 0f);
            }
            if (Singleton<PopsManager>.exists) {
                Singleton<PopsManager>.instance.DisasterProbabilityManaged(false);
            }
        }
    }

    /// <summary>
    /// Copies the flag to DisasterManager when that singleton exists.
    /// </summary>
    public bool disableFireSpread {
        get {
            return this.m_DisableFireSpread;
        }
        set {
            this.m_DisableFireSpread.value = value;
            if (Singleton<DisasterManager>.exists) {
                Singleton<DisasterManager>.instance.m_disableFireSpread = value;
            }
        }
    }

    /// <summary>
    /// Pushes the flag into NetManager's m_roadNamesVisibleSetting when the net manager exists.
    /// </summary>
    public bool roadNamesVisible {
        get {
            return this.m_RoadNamesVisible;
        }
        set {
            this.m_RoadNamesVisible.value = value;
            if (Singleton<NetManager>.exists) {
                Singleton<NetManager>.instance.m_roadNamesVisibleSetting = value;
            }
        }
    }

    /// <summary>
    /// Sets NotificationManager.FadeAwayNotifications when the manager exists.
    /// </summary>
    public bool fadeAwayNotifications {
        get {
            return this.m_FadeAwayNotifications;
        }
        set {
            this.m_FadeAwayNotifications.value = value;
            if (Singleton<NotificationManager>.exists) {
                Singleton<NotificationManager>.instance.FadeAwayNotifications = value;
            }
        }
    }

    public bool hideParkAreaUnlockingNotifications {
        get {
            return this.m_HideParkLevelUpNotifications;
        }
        set {
            this.m_HideParkLevelUpNotifications.value = value;
        }
    }

    public bool hideIndustryAreaUnlockingNotifications {
        get {
            return this.m_HideIndustryLevelUpNotifications;
        }
        set {
            this.m_HideIndustryLevelUpNotifications.value = value;
        }
    }

    public bool hideAirportAreaUnlockingNotifications {
        get {
            return this.m_HideAirportLevelUpNotifications;
        }
        set {
            this.m_HideAirportLevelUpNotifications.value = value;
        }
    }

    public bool hideCampusAreaYearReport {
        get {
            return this.m_HideCampusLevelUpNotifications;
        }
        set {
            this.m_HideCampusLevelUpNotifications.value = value;
        }
    }

    public bool hideStockExchangeUnlockingNotifications {
        get {
            return this.m_HideStockExchangeLevelUpNotifications;
        }
        set {
            this.m_HideStockExchangeLevelUpNotifications.value = value;
        }
    }

    /// <summary>
    /// The timer is started or stopped only when ToolManager properties are loaded and the mode is
    /// exactly Game. In the main menu or an editor, only the saved flag changes.
    /// </summary>
    public bool autoSave {
        get {
            return this.m_AutoSave;
        }
        set {
            this.m_AutoSave.value = value;
            if (Singleton<LoadingManager>.exists && Singleton<ToolManager>.instance.m_properties != null && Singleton<ToolManager>.instance.m_properties.m_mode == ItemClass.Availability.Game) {
                if (value) {
                    Singleton<LoadingManager>.instance.autoSaveTimer.Start();
                } else {
                    Singleton<LoadingManager>.instance.autoSaveTimer.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Handles text submitted in the autosave interval field. The text is parsed as an int and
    /// values of 0 or below become 1. For example, "-5" stores 1, and " 007" parses to 7 and is
    /// shown again as "7". Text that cannot be parsed, such as "abc" or a number too large for an
    /// int, is replaced by the stored interval.
    /// </summary>
    public void OnApplyAutoSaveInterval(UIComponent comp, string text) {
        int num;
        if (int.TryParse(text, out num)) {
            if (num <= 0) {
                num = 1;
            }
            // The value is stored first and the field is then rewritten from the stored value, so
            // the field always shows exactly what was saved.
            this.m_AutoSaveInterval.value = num;
            this.m_AutoSaveIntervalTextField.text = this.m_AutoSaveInterval.value.ToString();
            // The timer is started only in game mode and after the new interval is stored. This
            // check does not consult m_AutoSave.
            if (Singleton<LoadingManager>.exists && Singleton<ToolManager>.instance.m_properties != null && Singleton<ToolManager>.instance.m_properties.m_mode == ItemClass.Availability.Game) {
                Singleton<LoadingManager>.instance.autoSaveTimer.Start();
            }
        } else {
            this.m_AutoSaveIntervalTextField.text = this.m_AutoSaveInterval.value.ToString();
        }
    }

    /// <summary>
    /// Unlike autoSave, this tests the mode with a bitwise AND against Editors, so any mode that
    /// carries an editor flag counts.
    /// </summary>
    public bool editorAutoSave {
        get {
            return this.m_EditorAutoSave;
        }
        set {
            this.m_EditorAutoSave.value = value;
            if (Singleton<LoadingManager>.exists && Singleton<ToolManager>.instance.m_properties != null && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Editors) != ItemClass.Availability.None) {
                if (value) {
                    Singleton<LoadingManager>.instance.autoSaveTimer.Start();
                } else {
                    Singleton<LoadingManager>.instance.autoSaveTimer.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Works the same way as OnApplyAutoSaveInterval but on the editor interval and field: values
    /// of 0 or below become 1, and text that cannot be parsed is reset to the stored value.
    /// </summary>
    public void OnApplyEditorAutoSaveInterval(UIComponent comp, string text) {
        int num;
        if (int.TryParse(text, out num)) {
            if (num <= 0) {
                num = 1;
            }
            this.m_EditorAutoSaveInterval.value = num;
            this.m_EditorAutoSaveIntervalTextField.text = this.m_EditorAutoSaveInterval.value.ToString();
            // Uses the same editor-flag test as editorAutoSave, so this Start call happens only
            // while an editor mode is active.
            if (Singleton<LoadingManager>.exists && Singleton<ToolManager>.instance.m_properties != null && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Editors) != ItemClass.Availability.None) {
                Singleton<LoadingManager>.instance.autoSaveTimer.Start();
            }
        } else {
            this.m_EditorAutoSaveIntervalTextField.text = this.m_EditorAutoSaveInterval.value.ToString();
        }
    }

    private void Awake() {

        m_LanguagesDropdown = Find<UIDropDown>("Languages");

        // The items must be set before selectedIndex so that the locale index points into the
        // filled list.
        m_LanguagesDropdown.items = SingletonLite<LocaleManager>.instance.supportedLocales;

        // m_LocaleID is converted implicitly to its string ID, and GetLocaleIndex maps that ID to
        // a dropdown position.
        m_LanguagesDropdown.selectedIndex = SingletonLite<LocaleManager>.instance.GetLocaleIndex(this.m_LocaleID);

        // The handler is attached only after the initial selection is made, so opening the panel
        // does not trigger a language reload.
        m_LanguagesDropdown.eventSelectedIndexChanged += (OnChangedLanguage);

        m_AutoSaveIntervalTextField = Find<UITextField>("AutoSaveInterval");

        m_AutoSaveIntervalTextField.text = m_AutoSaveInterval.value.ToString();

        m_EditorAutoSaveIntervalTextField = Find<UITextField>("EditorAutoSaveInterval");

        m_EditorAutoSaveIntervalTextField.text = m_EditorAutoSaveInterval.value.ToString();

        // Units

        bool snowFallDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);

        // Without the Snowfall DLC the units row is hidden, but the temperature dropdown below is
        // still wired and synced.
        Find("UnitsSettings").isVisible = snowFallDLC;

        m_TemperaturesDropdown = Find<UIDropDown>("Temperatures");

        m_TemperaturesDropdown.localizedItems = new string[2] {
            "OPTIONS_TEMP_C",
            "OPTIONS_TEMP_F"
        };

        // This handler is attached before selectedIndex is set, so the next line can raise it and
        // write the same saved index back.
        m_TemperaturesDropdown.eventSelectedIndexChanged += ((component, i) => {
            m_Temperature.value = i;
        });

        m_TemperaturesDropdown.selectedIndex = m_Temperature.value;

        // Disasters

        bool disasters = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);

        m_randomDisastersProbabilityPanel = Find<UIPanel>("RandomDisastersProbability");

        m_randomDisastersEnabled = Find<UICheckBox>("RandomDisastersEnabled");

        // The chained assignment shows or hides both the probability panel and the enable toggle
        // from the single disasters DLC check.
        m_randomDisastersProbabilityPanel.isVisible = m_randomDisastersEnabled.isVisible = disasters;

        //Unlocking notifications

        bool parks = SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC);

        // Each hide-notification row is visible only if its DLC is owned. The campus DLC controls
        // the year-report row.
        Find("HideParkLevelUpNotifications").isVisible = parks;


        bool industry = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);

        Find("HideIndustryLevelUpNotifications").isVisible = industry;

        bool campuses = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);

        Find("HideYearReports").isVisible = campuses;


        bool airport = SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC);

        Find("HideAirportLevelUpNotifications").isVisible = airport;


        bool exchange = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

        Find("HideStockExchangeLevelUpNotifications").isVisible = exchange;

        // Both initializers run after the Find lookups above, because they read serialized
        // controls and, through the setters, touch m_DisableFireSpreadCheckBox.
        InitializeControlSettings();
        InitializeIngameSettings();
    }

    /// <summary>
    /// Each control is set from its property before its handler is attached, so the initial
    /// assignment does not call back into the setter. Controls that are null are skipped.
    /// </summary>
    private void InitializeControlSettings() {
        if (m_EdgeScrollCheckBox != null) {
            this.m_EdgeScrollCheckBox.isChecked = this.edgeScrolling;
            this.m_EdgeScrollCheckBox.eventCheckChanged += delegate (UIComponent c, bool v)
            {
                this.edgeScrolling = v;
            };
        }

        if (m_EdgeScrollSlider != null) {
            this.m_EdgeScrollSlider.value = this.edgeScrollSensitivity;
            this.m_EdgeScrollSlider.eventValueChanged += delegate (UIComponent c, float v)
            {
                this.edgeScrollSensitivity = v;
            };
        }

        if (m_MouseSensitivitySlider != null) {
            this.m_MouseSensitivitySlider.value = this.mouseSensitivity;
            this.m_MouseSensitivitySlider.eventValueChanged += delegate (UIComponent c, float v)
            {
                this.mouseSensitivity = v;
            };
        }

        if (m_InvertYCheckBox != null) {
            this.m_InvertYCheckBox.isChecked = this.invertYMouse;
            this.m_InvertYCheckBox.eventCheckChanged += delegate (UIComponent c, bool v)
            {
                this.invertYMouse = v;
            };
        }
    }

    /// <summary>
    /// The if tests use Unity's object-to-bool conversion, which is false for null or destroyed
    /// controls. Apart from the hide boxes, each handler goes through a property setter, so those
    /// values also reach the managers.
    /// </summary>
    private void InitializeIngameSettings() {
        if (this.m_PauseOnLoadCheckBox) {
            this.m_PauseOnLoadCheckBox.isChecked = this.pauseOnLoad;
            this.m_PauseOnLoadCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.pauseOnLoad = v;
            };
        }
        if (this.m_TutorialMessageCheckBox) {
            this.m_TutorialMessageCheckBox.isChecked = this.tutorialMessages;
            this.m_TutorialMessageCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.tutorialMessages = v;
            };
        }
        if (this.m_AutoExpandChirperCheckBox) {
            this.m_AutoExpandChirperCheckBox.isChecked = this.autoExpandChirper;
            this.m_AutoExpandChirperCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.autoExpandChirper = v;
            };
        }
        if (this.m_EnableDayNightCheckBox) {
            this.m_EnableDayNightCheckBox.isChecked = this.enableDayNight;
            this.m_EnableDayNightCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.enableDayNight = v;
            };
        }
        if (this.m_MouseLightIntensitySlider) {
            this.m_MouseLightIntensitySlider.value = this.mouseLightIntensity;
            this.m_MouseLightIntensitySlider.eventValueChanged += delegate (UIComponent c, float v) {
                this.mouseLightIntensity = v;
            };
        }
        if (this.m_AutoSaveCheckBox) {
            this.m_AutoSaveCheckBox.isChecked = this.autoSave;
            this.m_AutoSaveCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.autoSave = v;
            };
        }
        if (this.m_EditorAutoSaveCheckBox) {
            this.m_EditorAutoSaveCheckBox.isChecked = this.editorAutoSave;
            this.m_EditorAutoSaveCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.editorAutoSave = v;
            };
        }
        if (this.m_EnableWeatherCheckBox) {
            this.m_EnableWeatherCheckBox.isChecked = this.enableWeather;
            this.m_EnableWeatherCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.enableWeather = v;
            };
        }
        if (this.m_RandomDisastersProbabilitySlider) {
            this.m_RandomDisastersProbabilitySlider.value = this.randomDisastersProbability;
            this.m_RandomDisastersProbabilitySlider.eventValueChanged += delegate (UIComponent c, float v) {
                this.randomDisastersProbability = v;
            };
        }
        if (this.m_RandomDisastersEnabledCheckBox) {
            // The check state is assigned before the handler is attached. The
            // randomDisastersEnabled setter's effect on the fire-spread checkbox therefore does
            // not run here; OnVisibilityChanged applies it instead.
            this.m_RandomDisastersEnabledCheckBox.isChecked = this.randomDisastersEnabled;
            this.m_RandomDisastersEnabledCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.randomDisastersEnabled = v;
            };
        }
        if (this.m_DisableFireSpreadCheckBox) {
            this.m_DisableFireSpreadCheckBox.isChecked = this.disableFireSpread;
            this.m_DisableFireSpreadCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.disableFireSpread = v;
            };
        }
        if (this.m_RoadNamesVisibleCheckBox) {
            this.m_RoadNamesVisibleCheckBox.isChecked = this.roadNamesVisible;
            this.m_RoadNamesVisibleCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.roadNamesVisible = v;
            };
        }
        if (this.m_FadeAwayNotificationsCheckBox) {
            this.m_FadeAwayNotificationsCheckBox.isChecked = this.fadeAwayNotifications;
            this.m_FadeAwayNotificationsCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.fadeAwayNotifications = v;
            };
        }
        // The hide-notification boxes read and write the Saved fields directly, skipping the
        // pass-through properties, and have no side effects.
        if (this.m_HideParkLevelUpNotificationsCheckBox) {
            this.m_HideParkLevelUpNotificationsCheckBox.isChecked = this.m_HideParkLevelUpNotifications.value;
            this.m_HideParkLevelUpNotificationsCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.m_HideParkLevelUpNotifications.value = v;
            };
        }
        if (this.m_HideIndustryLevelUpNotificationsCheckBox) {
            this.m_HideIndustryLevelUpNotificationsCheckBox.isChecked = this.m_HideIndustryLevelUpNotifications.value;
            this.m_HideIndustryLevelUpNotificationsCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.m_HideIndustryLevelUpNotifications.value = v;
            };
        }
        if (this.m_HideAirportLevelUpNotificationsCheckBox) {
            this.m_HideAirportLevelUpNotificationsCheckBox.isChecked = this.m_HideAirportLevelUpNotifications.value;
            this.m_HideAirportLevelUpNotificationsCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.m_HideAirportLevelUpNotifications.value = v;
            };
        }
        if (this.m_HideStockExchangeLevelUpNotificationsCheckBox) {
            this.m_HideStockExchangeLevelUpNotificationsCheckBox.isChecked = this.m_HideStockExchangeLevelUpNotifications.value;
            this.m_HideStockExchangeLevelUpNotificationsCheckBox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.m_HideStockExchangeLevelUpNotifications.value = v;
            };
        }
        if (this.m_HideYearReportCheckbox) {
            this.m_HideYearReportCheckbox.isChecked = this.m_HideCampusLevelUpNotifications.value;
            this.m_HideYearReportCheckbox.eventCheckChanged += delegate (UIComponent c, bool v) {
                this.m_HideCampusLevelUpNotifications.value = v;
            };
        }
    }

    /// <summary>
    /// Runs only when the panel becomes visible and does nothing on hide.
    /// </summary>
    private void OnVisibilityChanged(UIComponent comp, bool visible) {
        if (visible) {
            // A scenario counts as being edited when loading has finished and the loaded metadata
            // names a non-empty scenario asset. In that case the disaster controls are locked.
            bool isUnderScenarioEditor = Singleton<LoadingManager>.instance.m_loadingComplete && !string.IsNullOrEmpty(Singleton<SimulationManager>.instance.m_metaData.m_ScenarioAsset);
            Find<UIPanel>("RandomDisastersProbability").isEnabled = !isUnderScenarioEditor;
            m_RandomDisastersEnabledCheckBox.isEnabled = !isUnderScenarioEditor;
            // Fire spread is editable when no scenario is being edited and random disasters are
            // off, or whenever the disasters DLC is not owned. For example, with the DLC owned and
            // disasters on, it is disabled; without the DLC it is enabled even though the disaster
            // toggle is hidden.
            m_DisableFireSpreadCheckBox.isEnabled = (!isUnderScenarioEditor && !this.m_RandomDisastersEnabled.value) || !SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
            // The hide checkboxes are reset from their saved values each time the panel appears,
            // so they match what is stored.
            this.m_HideParkLevelUpNotificationsCheckBox.isChecked = this.m_HideParkLevelUpNotifications.value;
            this.m_HideIndustryLevelUpNotificationsCheckBox.isChecked = this.m_HideIndustryLevelUpNotifications.value;
            this.m_HideAirportLevelUpNotificationsCheckBox.isChecked = this.m_HideAirportLevelUpNotifications.value;
            this.m_HideStockExchangeLevelUpNotificationsCheckBox.isChecked = this.m_HideStockExchangeLevelUpNotifications.value;
            this.m_HideYearReportCheckbox.isChecked = this.m_HideCampusLevelUpNotifications.value;
        }
    }

    /// <summary>
    /// Running the change as a coroutine lets the wait dialog appear before the locale loads.
    /// </summary>
    private void OnChangedLanguage(UIComponent comp, int sel) {
        base.StartCoroutine(this.ChangeLanguage(sel));
    }

    /// <summary>
    /// The selected index is used to load the locale and also to pick the ID that is saved. This
    /// relies on supportedLocaleIDs being in the same order as the supportedLocales shown in the
    /// dropdown.
    /// </summary>
    private System.Collections.IEnumerator ChangeLanguage(int id) {

        WaitPanel.ShowModal("PLEASEWAIT_DIALOG");

        // The half-second wait gives the modal dialog time to be drawn before LoadLocaleByIndex
        // runs. WaitForSeconds is measured in Unity's scaled time.
        yield return new WaitForSeconds(0.5f);

        SingletonLite<LocaleManager>.instance.LoadLocaleByIndex(id);

        // The ID is saved only after the locale has loaded, and then the dialog is hidden.
        m_LocaleID.value = SingletonLite<LocaleManager>.instance.supportedLocaleIDs[id];

        WaitPanel.Hide();
    }
}
