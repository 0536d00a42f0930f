/*
 * Decides whether to warn about enabled mods not made for the current game version, and shows that
 * warning. The last acknowledged game version is stored as a string in the game settings file.
 * ShouldShow returns false once that stored version reaches the current game version. When the
 * panel is shown, the "don't show again" box is synced with the stored version; when it is hidden,
 * the box's state is written back. The default callback opens the content manager for result 0 and
 * an external page for result 1.
 */
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModWarningPanel : MenuPanel
{
    private UICheckBox m_dontShowAgain;

    private BindPropertyByKey m_Binding;

    /// <summary>
    /// Each access builds a SavedString over the same settings key, with an empty Version string as
    /// the default.
    /// </summary>
    private static Version latestSeenModWarningVersion
    {
        get
        {
            return new Version(new SavedString(Settings.latestSeenModWarningVersion, Settings.gameSettingsFile, new Version().ToString()));
        }
        set
        {
            SavedString savedString = new SavedString(Settings.latestSeenModWarningVersion, Settings.gameSettingsFile, new Version().ToString());
            if (value != null)
            {
                savedString.value = value.ToString();
            }
            else
            {
                // Clearing stores the default empty version, which is lower than any real game
                // version, so the warning can show again.
                savedString.value = new Version().ToString();
            }
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        m_Binding = GetComponent<BindPropertyByKey>();
    }

    protected override void Awake()
    {
        base.Awake();
        m_dontShowAgain = Find<UICheckBox>("StopBotheringMe");
        // The box starts checked only when the stored version already covers the current game
        // version.
        m_dontShowAgain.isChecked = (latestSeenModWarningVersion >= PluginManager.PluginInfo.gameVersion);
    }

    public static bool ShouldShow()
    {
        // Once the warning has been acknowledged for this game version or a later one, it is never
        // shown.
        if (latestSeenModWarningVersion >= PluginManager.PluginInfo.gameVersion)
        {
            return false;
        }
        List<PluginManager.PluginInfo> pluginsInfo = Singleton<PluginManager>.instance.GetPluginsInfo();
        foreach (PluginManager.PluginInfo item in pluginsInfo)
        {
            // Only plugins that have an instance created and are not marked as made for the
            // current version trigger the warning.
            if (item.instanceCreated && !item.madeForCurrentGameVersion)
            {
                return true;
            }
        }
        return false;
    }

    public static void ShowModal()
    {
        ShowModal(DefaultCallback);
    }

    public static void ShowModal(UIView.ModalPoppedReturnCallback callback)
    {
        ShowModal<ModWarningPanel>(callback);
    }

    public static void ShowModal<T>(UIView.ModalPoppedReturnCallback callback) where T : ModWarningPanel
    {
        T val = UIView.library.ShowModal<T>(typeof(T).Name, callback);
    }

    public virtual void SetMessage(string title, string message)
    {
        if (m_Binding != null)
        {
            m_Binding.SetProperties(TooltipHelper.Format("title", title, "message", message));
        }
    }

    protected virtual void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        if (p.gotFocus == base.component)
        {
            UIButton uIButton = Find<UIButton>("OpenContentManager");
            if (uIButton != null)
            {
                uIButton.Focus();
            }
        }
    }

    protected virtual void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            base.component.Focus();
            // On show, the checkbox is re-synced from the stored version. On hide, its state
            // decides whether the current game version is saved or the stored version is cleared.
            m_dontShowAgain.isChecked = (latestSeenModWarningVersion >= PluginManager.PluginInfo.gameVersion);
        }
        else if (m_dontShowAgain.isChecked)
        {
            latestSeenModWarningVersion = PluginManager.PluginInfo.gameVersion;
        }
        else
        {
            latestSeenModWarningVersion = null;
        }
    }

    protected virtual void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        // Only Return is handled; it acts like the content manager button.
        if (!p.used && p.keycode == KeyCode.Return)
        {
            p.Use();
            OnOpenContentManager();
        }
    }

    public virtual void OnOpenContentManager()
    {
        UIView.library.Hide(GetType().Name, 0);
    }

    public virtual void OnOpenCommunityDocument()
    {
        UIView.library.Hide(GetType().Name, 1);
    }

    public static void DefaultCallback(UIComponent component, int result)
    {
        // Result 0 comes from OnOpenContentManager and result 1 from OnOpenCommunityDocument.
        if (result == 0)
        {
            ContentManagerPanel contentManagerPanel = UIView.library.ShowModal<ContentManagerPanel>("ContentManagerPanel");
            if (contentManagerPanel != null)
            {
                contentManagerPanel.SetCategory(4);
            }
        }
        else if (result == 1)
        {
            FileSystemUtils.OpenURLInOverlayOrBrowser("https://links.example/BrokenModCS");
        }
    }
}
