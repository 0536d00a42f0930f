/*
 * Drives the entertainment info view's tabbed legend. Start finds the tab buttons and gives them
 * equal shares of the tabstrip width, based on which of two DLCs are owned. It hides the tabs for
 * unowned ones and hooks tab changes so the chosen index becomes the InfoManager's sub-mode.
 * UpdatePanel tints the legend and gradient once after loading, then on every call refreshes the
 * tab unlock states. It also copies InfoManager.NextSubMode back into the selected index, so the
 * tab and the sub-mode follow each other both ways.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class EntertainmentInfoViewPanel : InfoViewPanel
{
    bool m_initialized = false;

    UIPanel m_parkAreasContainer;
    UILabel m_buildingLabel;

    UITabstrip m_tabstrip;
    UIButton m_parksPlazasTab;
    UIButton m_parkAreasTab;
    UIButton m_uniqueBuildingsTab;
    UIButton m_librariesTab;
    UIButton m_arenasTab;

    protected override void Start()
    {
        base.Start();

        m_parkAreasContainer = Find<UIPanel>("LegendParks");
        m_buildingLabel = Find<UILabel>("BuildingLabel");

        m_tabstrip = Find<UITabstrip>("Tabstrip");
        m_parksPlazasTab = Find<UIButton>("ParkNPlazas");
        m_uniqueBuildingsTab = Find<UIButton>("UniqueBuildings");
        m_parkAreasTab = Find<UIButton>("Parks");
        m_librariesTab = Find<UIButton>("Libraries");
        m_arenasTab = Find<UIButton>("SportArenas");

        // Squeeze
        bool hasMadHattersDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC);
        bool hasCampusDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
        // The divisor is the number of visible tabs: 3 with neither DLC, 4 with exactly one, and 5
        // with both. For example, a 400-wide tabstrip with only the campus DLC gives each tab 100.
        float num = (hasMadHattersDLC == hasCampusDLC) ? ((!hasMadHattersDLC && !hasCampusDLC) ? 3f : 5f) : 4f;

        float w = m_tabstrip.width / num;
        m_parkAreasTab.width = w;
        m_parksPlazasTab.width = w;
        m_uniqueBuildingsTab.width = w;
        m_librariesTab.width = w;
        m_arenasTab.width = w;

        // Hidden tabs still received width w, but the count above already left them out, so the
        // visible tabs fill the strip.
        if (!hasMadHattersDLC)
        {
            m_parkAreasTab.Hide();
        }
        if (!hasCampusDLC)
        {
            m_arenasTab.Hide();
        }

        m_Tabstrip.eventSelectedIndexChanged += (UIComponent sender, int id) =>
        {
            if (Singleton<InfoManager>.exists)
            {
                // The flag is raised only when the picked tab differs from the pending sub-mode,
                // so UpdatePanel setting the index to NextSubMode does not raise it.
                if (id != (int)Singleton<InfoManager>.instance.NextSubMode)
                {
                    ToolBase.OverrideInfoMode = true;
                }
                // The tab index is cast straight to SubInfoMode, so the tab order must match that
                // enum's order.
                InfoManager.instance.SetCurrentMode(InfoManager.instance.NextMode, (InfoManager.SubInfoMode)id);
            }

            // The label text is looked up per tab index, so each tab needs its own locale entry.
            m_buildingLabel.text = Locale.Get("ENTERTAINMENTINFOVIEW_BUILDING", id);
            // The park-area legend is visible only on tab index 2, the third tab.
            m_parkAreasContainer.isVisible = id == 2;
        };
    }

    /// <summary>
    /// Public with no parameters, so it can be bound as a UI event handler to open the panel named
    /// ParksOverviewPanel.
    /// </summary>
    public void OnOpenParksOverviewPanel()
    {
        UIView.library.Show<ParksOverviewPanel>("ParksOverviewPanel");
    }
    
    protected override void UpdatePanel()
    {
        if (!m_initialized)
        {
            if (Singleton<LoadingManager>.exists)
            {
                if (Singleton<LoadingManager>.instance.m_loadingComplete)
                {
                    if (Singleton<InfoManager>.exists)
                    {
                        UISprite activeSprite = Find<UISprite>("ColorActive");
                        UISprite inactiveSprite = Find<UISprite>("ColorInactive");

                        activeSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Entertainment].m_activeColor;
                        inactiveSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Entertainment].m_inactiveColor;

                        UITextureSprite gradient = Find<UITextureSprite>("RateGradient");
                        gradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Entertainment].m_negativeColor);
                        gradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Entertainment].m_targetColor);
                    }
                }
                else
                {
                    // Returning here skips the unlock and tab sync below until loading completes.
                    return;
                }
            }
            // Also reached with no LoadingManager, in which case the tinting never happens.
            m_initialized = true;
        }

        SetTabUnlockedState(m_parkAreasTab, ItemClass.Service.Beautification);
        SetTabUnlockedState(m_parksPlazasTab, ItemClass.Service.Beautification);
        SetTabUnlockedState(m_librariesTab, ItemClass.Service.Beautification);
        // The arenas tab is gated on VarsitySports, and the other three tabs on Beautification.
        SetTabUnlockedState(m_arenasTab, ItemClass.Service.VarsitySports);

        if (Singleton<InfoManager>.exists)
        {
            // This is reassigned on every update, so a sub-mode changed elsewhere moves the
            // selected tab.
            this.m_Tabstrip.selectedIndex = (int)Singleton<InfoManager>.instance.NextSubMode;
        }
    }
}
