/*
 * Drives the in-game main toolbar. RefreshPanel rebuilds the tab strip's entries from unlock state
 * and owned expansions, and records which tabs hold the policies and economy pages. Tab selection
 * changes flow through SetAdvisorFocus, and sub-tab changes through SetAdvisorSubFocus, into
 * UpdateAdvisor. UpdateAdvisor maps the selected components to an advisor name and shows or
 * refreshes the advisor panel. The policies and economy panels follow visibility handlers on their
 * tab pages, and the shared GeneratedPanel.m_IsRefreshing flag keeps those handlers quiet while
 * the strip is rebuilt. CleanPanel must remove those handlers before the next RefreshPanel can
 * register them again.
 */
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.Math;
using ColossalFramework.DataBinding;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The main toolbar notifies panel changes to the advisor panel to show suggestions
/// </summary>
public class GameMainToolbar : MainToolbar
{
	// visible component best fitting the expected advisor focus
	private UIComponent m_AdvisorFocus = null;
	// secondary panel best fitting the expected advisor focus (ie. show specific policy html-ui)
	private UIComponent m_AdvisorSubFocus = null;
    // tab that handles display of policies panel
    protected int m_PoliciesIndex = 0;
    // tab that handles display of economy panel
    protected int m_EconomyIndex = 0;
	// if the panel control events have been registered
	private bool m_EventsRegistered = false;

    /// <summary>
    /// Tab index saved at the start of RefreshPanel and restored at its end; -1 means there is
    /// nothing to restore.
    /// </summary>
    private int m_LastSelection = -1;

    /// <summary>
    /// The default tool is set before the base enable runs. The selection handler is attached here
    /// and detached in OnDisable, so each enable adds it once.
    /// </summary>
    protected override void OnEnable()
    {
		ToolsModifierControl.SetTool<DefaultTool>();
        base.OnEnable();
        UITabstrip tabstrip = component as UITabstrip;
        tabstrip.eventSelectedIndexChanged += SetAdvisorFocus;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        UITabstrip tabstrip = component as UITabstrip;
        tabstrip.eventSelectedIndexChanged -= SetAdvisorFocus;
    }

    /// <summary>
    /// Selecting the stored tab lets the tab page's visibility handler react first, and Set then
    /// applies the requested district. m_PoliciesIndex is the value recorded by the last
    /// RefreshPanel.
    /// </summary>
    public override void ShowPoliciesPanel(byte district)
    {
        UITabstrip tabstrip = component as UITabstrip;
        tabstrip.selectedIndex = m_PoliciesIndex;
        ToolsModifierControl.policiesPanel.Set(district);
    }
    /// <summary>
    /// Same pattern as ShowPoliciesPanel: the tab is selected first, then the requested economy tab
    /// is shown using the index recorded by the last RefreshPanel.
    /// </summary>
    public override void ShowEconomyPanel(int tabIndex)
    {
        UITabstrip tabstrip = component as UITabstrip;
        tabstrip.selectedIndex = m_EconomyIndex;
        ToolsModifierControl.economyPanel.Show(tabIndex);
    }

    /// <summary>
    /// Handler for the policies tab page's visibility. It does nothing while
    /// GeneratedPanel.m_IsRefreshing is set, so rebuilding the strip neither opens nor closes the
    /// panel.
    /// </summary>
    private void ShowHidePoliciesPanel(UIComponent comp, bool visible)
    {
        if (!GeneratedPanel.m_IsRefreshing)
        {
            if (visible)
            {
                ToolsModifierControl.policiesPanel.Show(0);
            }
            else
            {
                ToolsModifierControl.policiesPanel.Hide();
            }
        }
    }
    /// <summary>
    /// Economy counterpart of ShowHidePoliciesPanel; it opens with -1 rather than a specific tab.
    /// </summary>
    private void ShowHideEconomyPanel(UIComponent comp, bool visible)
    {
        if (!GeneratedPanel.m_IsRefreshing)
        {
            if (visible)
            {
                ToolsModifierControl.economyPanel.Show(-1);
            }
            else
            {
                ToolsModifierControl.economyPanel.Hide();
            }
        }
    }


    /// <summary>
    /// Called on every tab selection change. An index below zero, or a sender that is not a
    /// UITabstrip, clears the focus. The sub focus is left unchanged, so UpdateAdvisor may pair a
    /// new tab with the previous sub tab until SetAdvisorSubFocus is called again.
    /// </summary>
    public void SetAdvisorFocus(UIComponent comp, int idx)
    {
        UITabstrip tabstrip = comp as UITabstrip;
        if (tabstrip == null || idx < 0)
        {
            m_AdvisorFocus = null;
        }
        else
        {
            m_AdvisorFocus = tabstrip.components[idx];
        }
        UpdateAdvisor();
    }
    /// <summary>
    /// reference tabstrip and select a panel
    /// to know which advisor text to show in the panel
    /// </summary>
    /// <param name="comp">tabstrip to listen to</param>
    /// <param name="idx">
    ///  0: considered "same as parent tab = no sub tab selected"
    /// <0: considered "no sub tab selected"
    /// >0: index of subpanel
    /// </param>
    /// <param name="includeFirst">true if some panels start with a 0 subtab (ie. public transport)</param>
    public void SetAdvisorSubFocus(UIComponent comp, int idx, bool includeFirst = false)
    {
        UITabstrip tabstrip = comp as UITabstrip;
        // Example: idx 0 clears the sub focus by default, but with includeFirst true it selects
        // component 0; idx -1 clears it either way.
        if (tabstrip == null || (includeFirst ? idx < 0 : idx <= 0))
        {
            // either we don't care about the sub panel
            m_AdvisorSubFocus = null;
        }
        else
        {
            m_AdvisorSubFocus = tabstrip.components[idx];
        }
        UpdateAdvisor();
    }
    /// <summary>
    /// update the advisor panel appropriately
    /// </summary>
    public void UpdateAdvisor()
    {
        // Without a main focus nothing is mapped and the panel is refreshed with null.
        if (m_AdvisorFocus != null)
        {
            string advisorName = m_AdvisorFocus.name;
            if (m_AdvisorSubFocus != null) {
                string focus = m_AdvisorSubFocus.name;
                // objects worth their own hints and title
                switch (focus) {
                    case "CampusAreaTradeSchool":
                    case "CampusAreaLiberalArts":
                    case "CampusAreaUniversity":
                        advisorName = "CampusArea";
                        break;
                    case "IndustryForestry":
                    case "IndustryFarming":
                    case "IndustryOil":
                    case "IndustryOre":
                    case "IndustryWarehouses":
                    case "IndustryUniqueFactory":
                        advisorName = "Industry";
                        break;
                    case "CampusAreaMuseums":
                        advisorName = "Museums";
                        break;
                    case "CampusAreaVarsitySports":
                        advisorName = "VarsitySports";
                        break;
                    case "IndustryFishing":
                        advisorName = focus; // special case where hints text exist but not in the city services panel
                        break;
                    case "PublicTransportAirportArea":
                        advisorName = "AirportArea";
                        break;
                    case "BeautificationPedestrianZoneEssentials":
                        advisorName = "PedestrianArea";
                        break;
                    case "PoliceBank":
                    case "MonumentPudding":
                        advisorName = "InfoViewFinancial"; // two buildings giving money
                        break;
                    default:
                        break;
                }
            }
            // Sprite fallback order: first this fixed name, then the focused button's foreground
            // sprite if the focus is a UIButton, then a fixed fishing icon for IndustryFishing,
            // which overrides both.
            string defaultSpriteName = "ToolbarIconZoomOutCity";
            string spriteName = TutorialAdvisorPanel.GetSpriteName(advisorName);
            UIButton button = m_AdvisorFocus as UIButton;
            if (button != null) {
                defaultSpriteName = button.normalFgSprite;
            }
            if (advisorName == "IndustryFishing") {
                defaultSpriteName = "InfoIconFishing";
            }
            // The flag is stored per advisor name in the user game state and defaults to true, so
            // the full Show runs once per name. Clearing it after Show makes every later visit use
            // Refresh.
            SavedBool firstTime = new SavedBool(advisorName, Settings.userGameState, true);

            // Show advisor messages only the first time for each advisor
            if (firstTime)
            {
                ToolsModifierControl.advisorPanel.Show(
                    advisorName,
                    defaultSpriteName,
                    spriteName,
                    0f,
                    false,
                    true
                );
                firstTime.value = false;
            }
            else
            {
                ToolsModifierControl.advisorPanel.Refresh(
                    advisorName,
                    defaultSpriteName,
                    spriteName
                );
            }
        }
        else
        {
            ToolsModifierControl.advisorPanel.Refresh(null);
        }
    }

    /// <summary>
    /// Services in the order given by the "Game" position data; the index-based grouping in
    /// RefreshPanel depends on this order.
    /// </summary>
    static readonly PositionData<ItemClass.Service>[] kServices = Utils.GetOrderedEnumData<ItemClass.Service>("Game");

    /// <summary>
    /// While the service is locked, returns its milestone's localized progress text wrapped in a
    /// color tag. Returns null when the service is unlocked or no UnlockManager exists, and callers
    /// read null as no extra tooltip text. The enum value is used directly as the array index.
    /// </summary>
    string GetUnlockText(ItemClass.Service service)
    {
        if (Singleton<UnlockManager>.exists)
        {
            MilestoneInfo current = Singleton<UnlockManager>.instance.m_properties.m_ServiceMilestones[(int)service];
            if (!ToolsModifierControl.IsUnlocked(current))
            {
                return "<color #f4a755>" + current.GetLocalizedProgress().m_description + "</color>";
            }
        }
        return null;
    }

    /// <summary>
    /// Same as the service overload, but indexes the feature milestone array.
    /// </summary>
    string GetUnlockText(UnlockManager.Feature feature)
    {
        if (Singleton<UnlockManager>.exists)
        {
            MilestoneInfo current = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
            if (!ToolsModifierControl.IsUnlocked(current))
            {
                return "<color #f4a755>" + current.GetLocalizedProgress().m_description + "</color>";
            }
        }
        return null;
    }

    /// <summary>
    /// Handlers are removed using the indices from the last RefreshPanel, so this must run before
    /// those indices change. Resetting the flag lets the next RefreshPanel register them again; the
    /// flag is cleared even when the tab pages are missing and nothing is removed.
    /// </summary>
    public override void CleanPanel()
    {
        UITabstrip tabStrip = ToolsModifierControl.mainToolbar.component as UITabstrip;

        if (m_EventsRegistered)
        {
            if (tabStrip.tabPages != null && tabStrip.tabPages.components != null)
            {
                tabStrip.tabPages.components[m_PoliciesIndex].eventVisibilityChanged -= ShowHidePoliciesPanel;
                tabStrip.tabPages.components[m_EconomyIndex].eventVisibilityChanged -= ShowHideEconomyPanel;
            }
            m_EventsRegistered = false;
        }

        base.CleanPanel();
    }

    public override void RefreshPanel()
    {
        // Set before anything else so the visibility handlers ignore page changes during the
        // rebuild; it is cleared only at the very end.
        GeneratedPanel.m_IsRefreshing = true;
        UITabstrip tabStrip = ToolsModifierControl.mainToolbar.component as UITabstrip;

        // Avoid triggering advisor updates.
        m_LastSelection = tabStrip.selectedIndex;
        // The selection is cleared for the rebuild and restored after the new entries exist, using
        // the same index.
        tabStrip.selectedIndex = -1;

        base.RefreshPanel();
        // Ownership flags pick localization variants for the entries below; the parks flag is also
        // true when only the industry expansion is owned.
        bool hasWaterDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
        bool hasDisasterDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
        bool hasParksDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
        bool hasIndustryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
        bool hasCampusDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
        bool hasUrbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        bool hasPlazaDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
        bool hasFinancialDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

        // Bulldozer
        {
            string text = GetUnlockText(UnlockManager.Feature.Bulldozer);
            // Only a locked bulldozer gets the unlock text appended to its tooltip.
            if (text != null)
            {
                m_BulldozerButton.tooltip = Locale.Get("MAIN_TOOL", "Bulldozer") + " - " + text;
            }
        }


        // Group sizes for placing small separators between services, read from position 1 onward
        // because index 0 is handled with zoning and districts.
        int[] kGroupCount = { 3, 3, 3, 2, 3, 2, 1 };
        int currentGroupIndex = 1;
        int lastGroupStart = 0;
        // Services.
        for (int i = 0; i < kServices.Length; ++i)
        {
            bool available = ToolsModifierControl.IsUnlocked(kServices[i].enumValue);

            // Some services use an expansion-specific localization prefix when the matching
            // expansion is owned; the first matching branch wins.
            if (kServices[i].enumValue == ItemClass.Service.Water && hasWaterDLC)
            {
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL_WW", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }
            else if (kServices[i].enumValue == ItemClass.Service.FireDepartment && hasDisasterDLC)
            {
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL_ND", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }
            else if (kServices[i].enumValue == ItemClass.Service.Garbage && (hasIndustryDLC || hasUrbanDLC))
            {
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL_IN", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }
            else if (kServices[i].enumValue == ItemClass.Service.Education && hasCampusDLC)
            {
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL_CAMPUS", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }
            else if (kServices[i].enumValue == ItemClass.Service.PoliceDepartment && hasFinancialDLC)
            {
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL_PU", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }
            // The service point entry is shown only when the plazas expansion is owned.
            else if (kServices[i].enumValue != ItemClass.Service.ServicePoint || hasPlazaDLC)
            {
                // Otherwise the plain prefix is used. A service point left out here still counts
                // in the grouping below, which goes by position in kServices rather than by
                // spawned entries.
                SpawnSubEntry(tabStrip, kServices[i].enumName, "MAIN_TOOL", GetUnlockText(kServices[i].enumValue), "ToolbarIcon", available);
            }

            // Extend the unlock trees by category if needed.
            if (i == 0)
            {
                SpawnSubEntry(tabStrip, "Zoning", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Zoning), "ToolbarIcon",
                              ZoningPanel.IsZoningPossible());
                if (hasParksDLC || hasIndustryDLC || hasCampusDLC)
                {
                    SpawnSubEntry(tabStrip, "District", "MAIN_TOOL_PA", GetUnlockText(UnlockManager.Feature.Districts), "ToolbarIcon",
                                  ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Districts));
                }
                else
                {
                    SpawnSubEntry(tabStrip, "District", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Districts), "ToolbarIcon",
                              ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Districts));
                }
                SpawnSeparator(tabStrip);
            }
            else if (currentGroupIndex < kGroupCount.Length && (i - lastGroupStart) % kGroupCount[currentGroupIndex] == 0)
            {
                SpawnSmallSeparator(tabStrip);
                ++currentGroupIndex;
                lastGroupStart = i;
            }
        }
        // Wonders.
        SpawnSubEntry(tabStrip, "Wonders", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Wonders), "ToolbarIcon",
                      ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Wonders));
        SpawnSeparator(tabStrip);

        // Landscaping.
        SpawnSubEntry(tabStrip, "Landscaping", hasDisasterDLC ? "MAIN_TOOL_ND" : "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Landscaping), "ToolbarIcon",
                      ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Landscaping));
        SpawnSeparator(tabStrip);

        // Policies and budget
        if (ToolsModifierControl.policiesPanel.m_DockingPosition == PoliciesPanel.DockingPosition.Left)
        {
            UIButton policiesButton = SpawnButtonEntry(tabStrip, "Policies", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Policies), "ToolbarIcon",
                          ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Policies));
            m_PoliciesIndex = policiesButton.zOrder;
            ToolsModifierControl.policiesPanel.SetParentButton( policiesButton );
            UIButton moneyButton = SpawnButtonEntry(tabStrip, "Money", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Economy), "ToolbarIcon",
                          ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy));
            m_EconomyIndex = moneyButton.zOrder;
            ToolsModifierControl.economyPanel.SetParentButton(moneyButton);
        }
        else
        {
            UIButton moneyButton = SpawnButtonEntry(tabStrip, "Money", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Economy), "ToolbarIcon",
                          ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy));
            m_EconomyIndex = moneyButton.zOrder;
            ToolsModifierControl.economyPanel.SetParentButton(moneyButton);
            UIButton policiesButton = SpawnButtonEntry(tabStrip, "Policies", "MAIN_TOOL", GetUnlockText(UnlockManager.Feature.Policies), "ToolbarIcon",
                          ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Policies));
            m_PoliciesIndex = policiesButton.zOrder;
            ToolsModifierControl.policiesPanel.SetParentButton( policiesButton );
        }

        // hook panel to mimic the UITabstrip behavior
        if (!m_EventsRegistered)
        {
            tabStrip.tabPages.components[m_PoliciesIndex].eventVisibilityChanged += ShowHidePoliciesPanel;
            tabStrip.tabPages.components[m_EconomyIndex].eventVisibilityChanged += ShowHideEconomyPanel;
        }
        m_EventsRegistered = true;

        // Restored while m_IsRefreshing is still set, so the visibility handlers don't react to
        // the restored selection.
        if (m_LastSelection != -1)
        {
            tabStrip.selectedIndex = m_LastSelection;
        }
        m_LastSelection = -1;
        GeneratedPanel.m_IsRefreshing = false;
    }

    /// <summary>
    /// Mouse handler for an advisor toggle button: state 1 shows the default advisor and state 0
    /// hides it. Other states and sources that are not multi-state buttons do nothing.
    /// </summary>
    public void ShowAdvisor(UIComponent comp, UIMouseEventParameter p)
    {
        var button = p.source as UIMultiStateButton;

        if (button != null)
        {
            if (button.activeStateIndex == 1)
            {
                ToolsModifierControl.advisorPanel.Show("Default",
                    "ToolbarIconZoomOutGlobe",
                    string.Empty,
                    0f,
                    false,
                    false
                );
            }
            else if (button.activeStateIndex == 0)
            {
                ToolsModifierControl.advisorPanel.Hide();
            }
        }
    }

    public void ShowUnlockPanel()
    {
        ToolsModifierControl.unlockingPanel.Toggle();
    }

    static GameMainToolbar m_instance;

    /// <summary>
    /// Found once by the component name MainToolstrip and cached; later calls return the cached
    /// component.
    /// </summary>
    public static GameMainToolbar instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = UIView.Find<UITabstrip>("MainToolstrip").GetComponent<GameMainToolbar>();
            }
            return m_instance;
        }
    }
}
