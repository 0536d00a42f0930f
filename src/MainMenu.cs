/*
 * Runs the title-screen menu. Awake caches child panels, publishes this panel through static
 * fields that GoToMenu and SetFocus use, and calls Refresh to build one button per entry in
 * m_MenuItems. Each button keeps its item name in stringUserData, and OnClick calls the method
 * with that name, so every entry must match a parameterless method here such as NewGame, LoadGame,
 * Continue or Credits. Refresh runs again on package, asset or locale changes and when the load
 * panel closes, so button states follow the saves and maps on hand. Continuing goes through
 * Continue, CheckForDisasterActivation and ContinueGame, while Credits and CreditsEnded crossfade
 * the panels in opposite directions.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;

using System.IO;
using System.Collections.Generic;
using ICities;

public class MainMenu : MenuPanel
{
    /// <summary>
    /// Name of the button template that Refresh clears and clones, so old and new buttons come from
    /// the same pool.
    /// </summary>
    private const string kMainMenuButtonTemplate = "MainMenuButtonTemplate";

    /// <summary>
    /// Menu that GoToMenu hides before showing the next one; Awake seeds it with this panel.
    /// </summary>
    public static UIComponent m_CurrentlyActiveMenu;
    /// <summary>
    /// Cleared in OnDestroy, which makes SetFocus do nothing once the menu is gone.
    /// </summary>
    public static UIComponent m_MainMenu;

    private UIComponent m_ContinueButton;
    private UIComponent m_NewGameButton;
    private UIComponent m_LoadGameButton;
    public UIComponent m_ToolsMenu;
    public List<string> m_MenuItems;
    public UIComponent m_MenuContainer;
    public UIComponent m_CreditsScroller;
    public UITextureSprite m_BackgroundImage;
    private UIComponent m_ModsCount;
    private UIComponent m_MenuPanel;
    private UIComponent m_NewsFeedPanel;
    private UIComponent m_WorkshopPanel;
    private UIComponent m_PDXPanel;
    private UILabel m_VersionNumber;
    private UIComponent m_DLCPanel;

    /// <summary>
    /// Both keys are read from and saved to the input settings file, with defaults used when no
    /// binding is stored.
    /// </summary>
    private SavedInputKey m_Screenshot = new SavedInputKey(Settings.screenshot, Settings.inputSettingsFile, DefaultSettings.screenshot, true);
    private SavedInputKey m_HiresScreenshot = new SavedInputKey(Settings.hiresScreenshot, Settings.inputSettingsFile, DefaultSettings.hiresScreenshot, true);
    private string m_ScreenshotPath;

    /// <summary>
    /// Does not call base.Awake, so this panel stays visible instead of being hidden the way
    /// MenuPanel.Awake would hide it.
    /// </summary>
    protected override void Awake()
    {
        PlatformService.ActivateActionSet("InGameControls");

        m_DLCPanel = UIView.Find("DLCPanelNew");

        m_VersionNumber = UIView.Find<UILabel>("VersionNumber");
        m_VersionNumber.text = BuildConfig.applicationVersion;
        // GoToMenu hides whatever this holds, so the first switch away from the main menu hides
        // this panel.
        m_CurrentlyActiveMenu = component;
        m_MainMenu = component;
        m_CreditsScroller.Hide();

        if (m_MenuContainer != null)
        {
            m_MenuPanel = m_MenuContainer.Find("CenterPart");
            m_NewsFeedPanel = m_MenuContainer.Find("NewsFeedPanel");
            m_WorkshopPanel = m_MenuContainer.Find("WorkshopAdPanel");
            m_ModsCount = m_MenuContainer.Find("Mods");
            // These lookups only run when a container is assigned; the credits methods use the
            // cached panels without checks.
            m_PDXPanel = m_MenuContainer.Find("RenmezaAccountPanel");
        }

        // Builds the buttons during Awake, before MenuPanel's Start focuses the component.
        Refresh(true);
        AudioManager sfx = Singleton<AudioManager>.instance;
        sfx.isAfterDarkMenu = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
    }

    public string screenShotPath
    {
        // The path is built once, but the directory is created on every read, so a folder deleted
        // while the game runs comes back before the next capture.
        get
        {
            if (string.IsNullOrEmpty(m_ScreenshotPath)) {
                m_ScreenshotPath = Path.Combine(DataLocation.localApplicationData, "Screenshots");
            }

            Directory.CreateDirectory(m_ScreenshotPath);
            return m_ScreenshotPath;
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame, once for each GUI event, and each key is checked
    /// against the current event.
    /// </summary>
    private void OnGUI()
    {
        if (m_Screenshot.IsPressed(Event.current)) {
            // The last argument is Unity's supersize factor: 1 captures at screen resolution, and
            // 4 in the next branch renders at four times each dimension.
            Application.CaptureScreenshot(PathUtils.MakeUniquePath(Path.Combine(screenShotPath, "Screenshot.png")), 1);
        } else if (m_HiresScreenshot.IsPressed(Event.current)) {
            Application.CaptureScreenshot(PathUtils.MakeUniquePath(Path.Combine(screenShotPath, "HiresScreenshot.png")), 4);
        }
    }

    public static void SetFocus()
    {
        if (m_MainMenu != null) {
            m_MainMenu.Focus();
        }
    }

    private void OnDestroy()
    {
        m_MainMenu = null;
    }

    private void OnPackagesChanged()
    {
        Refresh(false);
    }

    /// <summary>
    /// OnEnable and OnDisable must add and remove the same three handlers, or a disabled menu would
    /// keep refreshing on package and locale events.
    /// </summary>
    private void OnEnable()
    {
        PackageManager.eventPackagesChanged += OnPackagesChanged;
        PackageManager.eventAssetStateChanged += OnPackagesChanged;
        LocaleManager.eventLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        PackageManager.eventPackagesChanged -= OnPackagesChanged;
        PackageManager.eventAssetStateChanged -= OnPackagesChanged;
        LocaleManager.eventLocaleChanged -= OnLocaleChanged;
    }

    public void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible) {
            component.Focus();
        }
    }

    private void OnLocaleChanged()
    {
        Refresh(true);
    }
    
    /// <summary>
    /// firstTime rebuilds the buttons, which the locale handler needs for new labels; false only
    /// re-evaluates which buttons are enabled and shown.
    /// </summary>
    private void Refresh(bool firstTime)
    {
        UIView.Show(true);

        if (firstTime)
        {
            // Removes the buttons made earlier from this template so a rebuild does not add a
            // second set.
            UITemplateManager.ClearInstances(kMainMenuButtonTemplate);

            for (int i = 0; i < m_MenuItems.Count; ++i)
            {
                // The first entry always becomes the Continue button, whatever its name; for
                // example ["Continue","NewGame","LoadGame"] gives Continue at index 0, and the
                // other two are matched by name.
                if (i == 0)
                {
                    m_ContinueButton = CreateMenuItem(kMainMenuButtonTemplate, m_MenuItems[i], Locale.Get("MENUITEM", m_MenuItems[i]));
                }
                else
                {
                    var item = CreateMenuItem(kMainMenuButtonTemplate, m_MenuItems[i], Locale.Get("MENUITEM", m_MenuItems[i]));

                    if (m_MenuItems[i] == "LoadGame")
                    {
                        m_LoadGameButton = item;
                    }
                    else if (m_MenuItems[i] == "NewGame")
                    {
                        m_NewGameButton = item;
                    }
                }
            }
        }

        // enable/disable start game menu options depending on the available saves and maps.
        if (m_LoadGameButton != null)
        {
            m_LoadGameButton.isEnabled = SaveHelper.AreThereSaveGames();
        }

        if (m_NewGameButton != null)
        {
            m_NewGameButton.isEnabled = SaveHelper.AreThereMaps() || SaveHelper.AreTherePublishedScenarios();
        }

        // only show continue game when it is possible
        if (m_ContinueButton != null)
        {
            if (SaveHelper.AreThereSaveGames())
            {
                m_ContinueButton.Show();
            }
            else
            {
                m_ContinueButton.Hide();
                // With no saves the launcher's continue request is dropped, so the auto-continue
                // below cannot fire for a missing game.
                LauncherLoginData.instance.m_continue = false;
            }
        }

        component.FitChildren();

        // The request is cleared before scheduling, so a later Refresh does not start a second
        // auto-continue; AutoContinue runs after 2.5 seconds.
        if (LauncherLoginData.instance.m_continue == true)
        {
            LauncherLoginData.instance.m_continue = false;
            Invoke("AutoContinue", 2.5f);
            // Puts the background above every sibling so it covers the menu while the automatic
            // continue waits.
            m_BackgroundImage.zOrder = int.MaxValue;
        }
        else
        {
            m_BackgroundImage.zOrder = 0;
        }
    }

    /// <summary>
    /// Only buttons whose direct parent is this component dispatch; Unity's Invoke calls the method
    /// named in stringUserData, which can be private, after a zero delay.
    /// </summary>
    protected virtual void OnClick(UIComponent comp, UIMouseEventParameter p)
    {
        if (p != null && p.source.parent == component)
        {
            Invoke(p.source.stringUserData, 0);
        }
    }

    private void Continue()
    {
        CheckForDisasterActivation();
    }

    private void CheckForDisasterActivation()
    {
        // Stored in the game settings file with false as default, so the question is asked until a
        // choice has been made once.
        SavedBool hasSetDisasters = new SavedBool(Settings.hasSetDisastersOnOff, Settings.gameSettingsFile, false);

        if (hasSetDisasters.value == false && SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            ConfirmPanel.ShowModal("TEXTFORRANDOMDISASTERS", delegate (UIComponent c, int r)
                {
                    // Results 0 and 1 both record the choice and continue, with 1 turning random
                    // disasters on; any other result does nothing, so the flag stays unset and the
                    // prompt comes back next time.
                    if (r == 0 || r == 1)
                    {
                        hasSetDisasters.value = true;
                        SavedBool randomDisasters = new SavedBool(Settings.randomDisastersEnabled, Settings.gameSettingsFile, DefaultSettings.randomDisastersEnabled, true);
                        randomDisasters.value = (r == 1);
                        ContinueGame();
                    }
                });
        }
        else
        {
            ContinueGame();
        }
    }

    private void ContinueGame()
    {
        // With no save or no metadata nothing happens, and the menu stays as it is.
        var saveFile = SaveHelper.GetLatestSaveGame();
        var saveMetaData = saveFile != null ? saveFile.Instantiate<SaveGameMetaData>() : null;

        if (saveMetaData != null)
        {
            var loadingMetaData = new SimulationMetaData
            {
                m_CityName = saveMetaData.cityName,
                m_updateMode = SimulationManager.UpdateMode.LoadGame,
            };

            // A save whose package has a valid published file ID loads with achievements disabled.
            if (saveFile.package != null && saveFile.package.GetPublishedFileID() != PublishedFileId.invalid)
            {
                loadingMetaData.m_disableAchievements = SimulationMetaData.MetaBool.True;
            }

            if (!string.IsNullOrEmpty(saveMetaData.mapThemeRef))
            {
                var mapThemeAsset = PackageManager.FindAssetByName(saveMetaData.mapThemeRef, UserAssetType.MapThemeMetaData);

                // If the theme asset named in the save is not found, the level loads without theme
                // metadata.
                if (mapThemeAsset != null)
                {
                    loadingMetaData.m_MapThemeMetaData = mapThemeAsset.Instantiate<MapThemeMetaData>();
                    loadingMetaData.m_MapThemeMetaData.SetSelfRef(mapThemeAsset);
                }
            }

            LoadingManager.instance.LoadLevel(saveMetaData.assetRef, "Game", "InGame", loadingMetaData, false);
        }
    }
    
    public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        // Escape is only acted on if no other handler used the event, and Use marks it so handlers
        // after this one ignore it.
        if (p.used == false && p.keycode == KeyCode.Escape)
        {
            Exit();
            p.Use();
        }
    }

    private void Exit()
    {
        ConfirmPanel.ShowModal("MAINMENU_CONFIRM_EXITGAME", delegate(UIComponent comp, int ret) {
            // Only result 1 quits; any other result puts focus back on the menu so keyboard input
            // keeps reaching it.
            if (ret == 1) {
                this.OnClosed();
                LoadingManager.instance.QuitApplication();
            } else {
                this.component.Focus();
            }
        });
    }

    private void NewGame()
    {
        UIView.library.ShowModal("NewGamePanel");
    }

    private void LoadGame()
    {
        UIView.library.ShowModal("LoadPanel");
    }

    private void Options()
    {
        UIView.library.ShowModal("OptionsPanel");
    }

    private void ContentManager()
    {
        UIView.library.ShowModal("ContentManagerPanel");
    }

    public void ModsManager()
    {
        // Opens the content manager and, if the typed panel comes back, switches it to the
        // category with index 4.
        var cmPanel = UIView.library.ShowModal<ContentManagerPanel>("ContentManagerPanel");

        if (cmPanel != null) {
            cmPanel.SetCategory(4);
        }
    }

    public void OnStoreClick()
    {
        // When the overlay is off the click does nothing.
        if (PlatformService.IsOverlayEnabled()) {
            PlatformService.ActivateGameOverlay(GameOverlayDialog.Store);
        }
    }
    
    protected virtual void Tools()
    {
        GoToMenu(m_ToolsMenu);
    }


    /// <summary>
    /// Reverses Credits: the panels are shown first, at whatever opacity Credits left them, and
    /// then faded in as the animation value goes from 0 to 2.
    /// </summary>
    public void CreditsEnded()
    {
        AudioManager sfx = Singleton<AudioManager>.instance;
        sfx.isShowingCredits = false;
        CreditsScroller cs = m_CreditsScroller.GetComponent<CreditsScroller>();

        bool workshopAvailable = PlatformService.workshop.IsAvailable();
        m_MenuPanel.Show();
        m_ModsCount.Show();
        m_NewsFeedPanel.Show();
        m_PDXPanel.Show();
        m_CreditsScroller.isVisible = false;



        ValueAnimator.Animate("CreditsEndFademenus", delegate(float val)
        {
            // Each opacity is Clamp01(val - offset), which staggers the fade; for example at val
            // 0.5 the news feed is at 0.5, the DLC panel at 0.25 and the menu panel at 0, while
            // the version number, mods count and workshop panel start only after val passes 1.
            m_BackgroundImage.color = Color32.Lerp(cs.m_BackgroundColor, Color.white, Mathf.Clamp01(val));
            if (workshopAvailable)
            {
                m_WorkshopPanel.opacity = Mathf.Clamp01(val - 1.0f);
            }
            m_DLCPanel.opacity = Mathf.Clamp01(val - 0.25f);
            m_VersionNumber.opacity = Mathf.Clamp01(val - 1.0f);
            m_ModsCount.opacity = Mathf.Clamp01(val - 1.0f);
            m_MenuPanel.opacity = Mathf.Clamp01(val - 0.5f);
            m_NewsFeedPanel.opacity = Mathf.Clamp01(val);
            m_PDXPanel.opacity = Mathf.Clamp01(val);


        }, new AnimatedFloat(0, 2, cs.m_CreditsFadeinTime)); 
    }

    /// <summary>
    /// Fades the menu out as the value runs from 2 down to 0, then hides the panels and starts the
    /// scroller in the completion callback.
    /// </summary>
    private void Credits()
    {
        AudioManager sfx = Singleton<AudioManager>.instance;
        sfx.isShowingCredits = true;

        CreditsScroller cs = m_CreditsScroller.GetComponent<CreditsScroller>();

        bool workshopAvailable = PlatformService.workshop.IsAvailable();

        ValueAnimator.Animate("CreditsAppearFademenus", delegate (float val)
        {
            m_BackgroundImage.color = Color32.Lerp(cs.m_BackgroundColor, Color.white, Mathf.Clamp01(val));
            // Panels with larger offsets reach 0 first; the news feed and m_PDXPanel are already
            // gone by val 1, while the version number and mods count fade only in the last half.
            m_DLCPanel.opacity = Mathf.Clamp01(val - 0.75f);
            m_VersionNumber.opacity = Mathf.Clamp01(val);
            if (workshopAvailable)
            {
                m_WorkshopPanel.opacity = Mathf.Clamp01(val);
            }
            m_ModsCount.opacity = Mathf.Clamp01(val);
            m_MenuPanel.opacity = Mathf.Clamp01(val - 0.5f);
            m_NewsFeedPanel.opacity = Mathf.Clamp01(val - 1.0f);
            m_PDXPanel.opacity = Mathf.Clamp01(val - 1.0f);
        }, new AnimatedFloat(2.0f, 0.0f, cs.m_MenuFadeoutTime), () =>
        {
            // Hiding happens only after the fade ends, so the faded panels stop taking input while
            // the credits scroll.
            m_MenuPanel.Hide();
            if (workshopAvailable)
            {
                m_WorkshopPanel.Hide();
            }
            m_ModsCount.Hide();
            m_NewsFeedPanel.Hide();
            m_PDXPanel.Hide();
            m_CreditsScroller.Show();
            cs.StartScrolling();
        }); 
    }

    void OnNewGamePanelClosed(UIComponent comp)
    {
        comp.Hide();
    }

    void OnOptionPanelClosed(UIComponent comp)
    {
        comp.Hide();
    }
        
    public void OnLoadPanelClosed(UIComponent comp, int ret)
    {
        // Re-checks saves so Continue and Load Game match whatever is on disk after the load panel
        // closes.
        Refresh(false);
        comp.Hide();
    }

    /// <summary>
    /// Called by name from the timer that Refresh sets for a launcher continue request.
    /// </summary>
    private void AutoContinue()
    {
        Continue();
    }

}
