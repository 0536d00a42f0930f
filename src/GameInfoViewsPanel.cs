/*
 * Shows one button for each game info view the InfoManager offers, in the order of the "Game" enum
 * data, and keeps the selection in step with the mode the InfoManager is switching to. Because
 * unavailable views get no button, button positions and kResources positions differ, so two index
 * maps translate between them: RefreshPanel fills them, and ShowSelectedIndex and OnButtonClicked
 * read them. A click leaves the transport tool, or the net tool while tunnels are shown, before it
 * sets the new mode.
 */
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using ICities;
using ColossalFramework.Math;

public class GameInfoViewsPanel : InfoViewsPanel
{
    public UIComponent m_RootContainer;

    /// <summary>
    /// Position of m_cachedMode in the "Game" enum data; it is looked up again only when the
    /// InfoManager's next mode changes, not on every call.
    /// </summary>
    private int m_cachedIndex = ColossalFramework.Utils.GetEnumIndexByValue<InfoManager.InfoMode>(InfoManager.InfoMode.None, "Game");
    private InfoManager.InfoMode m_cachedMode;

    private static readonly PositionData<InfoManager.InfoMode>[] kResources = Utils.GetOrderedEnumData<InfoManager.InfoMode>("Game");

    /// <summary>
    /// Button index to kResources index and back; RefreshPanel fills only the first buttonsCount
    /// entries of the button map.
    /// </summary>
    private int[] m_buttonToResource = new int[kResources.Length];
    private int[] m_resourceToButton = new int[kResources.Length];
    public bool IgnoreInfoView(InfoManager.InfoMode mode)
    {
        // A view also counts as unavailable while no InfoManager exists.
        return !Singleton<InfoManager>.exists || !Singleton<InfoManager>.instance.IsInfoModeAvailable(mode);
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        UIButton lastButton = null;
        int buttonsCount = 0;
        for (int i = 0; i < kResources.Length; ++i)
        {
            if (IgnoreInfoView(kResources[i].enumValue))
                continue;

            lastButton = SpawnButtonEntry(kResources[i].enumName, "InfoIcon", "INFOVIEWS", buttonsCount, ToolsModifierControl.IsUnlocked(kResources[i].enumValue));

            m_buttonToResource[buttonsCount] = i;
            m_resourceToButton[i] = buttonsCount;

            ++buttonsCount;
        }

        if (lastButton != null)
        {
            var container = (UIPanel)m_ChildContainer;
            // Buttons sit two to a row, each row a button height plus the top padding, with one
            // more padding below. For example, 7 buttons of height 36 with padding 4 give
            // ceil(3.5) = 4 rows, and 4 * 40 + 4 = 164.
            m_RootContainer.height = Mathf.CeilToInt(buttonsCount / 2f) * (lastButton.height + container.autoLayoutPadding.top) + container.autoLayoutPadding.top;
        }
    }

    protected override void ShowSelectedIndex()
    {
        if (Singleton<InfoManager>.exists)
        {
            if (Singleton<InfoManager>.instance.NextMode != m_cachedMode)
            {
                m_cachedMode = Singleton<InfoManager>.instance.NextMode;
                m_cachedIndex = ColossalFramework.Utils.GetEnumIndexByValue<InfoManager.InfoMode>(m_cachedMode, "Game");
            }

            var newSelectedIndex = m_cachedIndex;
            // An index outside the map is passed on as it is, without translation.
            if (newSelectedIndex >= 0 && newSelectedIndex < m_resourceToButton.Length)
                newSelectedIndex = m_resourceToButton[newSelectedIndex];

            if (newSelectedIndex != selectedIndex)
                SelectByIndex(newSelectedIndex, false);
        }

        base.ShowSelectedIndex();
    }

    protected override void OnButtonClicked(int index)
    {
        // Translates the clicked button to its kResources entry. An index outside the map stays as
        // it is, and one outside kResources falls through to the branch that clears the info mode.
        if (index >= 0 && index < m_buttonToResource.Length)
            index = m_buttonToResource[index];

        if (ToolsModifierControl.GetCurrentTool<TransportTool>() != null)
        {
            ToolsModifierControl.SetTool<DefaultTool>();
            CloseToolbar();
        }
        else if (ToolsModifierControl.GetCurrentTool<NetTool>() != null && !ToolBase.OverrideInfoMode)
        {
            // close the edit panel in Tunnels button active
            if (Singleton<TransportManager>.instance.TunnelsVisible || Singleton<TransportManager>.instance.TunnelsVisibleInfo)
            {
                ToolsModifierControl.SetTool<DefaultTool>();
                CloseToolbar();
            }
        }

        if (index >= 0 && index < kResources.Length)
        {
            var buildingTool = ToolsModifierControl.GetCurrentTool<BuildingTool>();
            if (buildingTool != null && buildingTool.m_relocate != 0)
                buildingTool.CancelRelocate();

            ToolBase.OverrideInfoMode = true;
            WorldInfoPanel.HideAllWorldInfoPanels();
            if (Singleton<InfoManager>.exists)
            {
                Singleton<InfoManager>.instance.SetCurrentMode(kResources[index].enumValue, InfoManager.SubInfoMode.Default);
                Singleton<GuideManager>.instance.InfoViewUsed();
            }
        }
        else
        {
            ToolBase.OverrideInfoMode = true;
            if (Singleton<InfoManager>.exists)
            {
                Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
                Singleton<GuideManager>.instance.InfoViewUsed();
            }
        }
    }
}
