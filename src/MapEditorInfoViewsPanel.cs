/*
 * Builds the map editor's info view buttons from the ordered "MapEditor" list of info modes and
 * keeps the selected button in step with the info manager. Clicking a button switches the info
 * manager to that mode, and an out-of-range index switches it off. The mode-to-index lookup is
 * cached and redone only when the mode changes.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using UnityEngine;

public class MapEditorInfoViewsPanel : InfoViewsPanel
{
    private static readonly PositionData<InfoManager.InfoMode>[] kResources = Utils.GetOrderedEnumData<InfoManager.InfoMode>("MapEditor");

    private InfoManager.InfoMode m_cachedMode;

    /// <summary>
    /// Starts at the index of the None mode, to match the initial value of m_cachedMode.
    /// </summary>
    private int m_cachedIndex = Utils.GetEnumIndexByValue(InfoManager.InfoMode.None, "MapEditor");

    public override void RefreshPanel()
    {
        base.RefreshPanel();
        for (int i = 0; i < kResources.Length; i++)
        {
            // The Fishing entry is added only when the DLC check passes. Each button keeps its
            // list position i, so indices still match kResources in OnButtonClicked.
            if (kResources[i].enumValue != InfoManager.InfoMode.Fishing || SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC))
            {
                SpawnButtonEntry(kResources[i].enumName, "InfoIcon", "MAPEDITOR_INFOVIEWS", i, IsUnlocked(kResources[i].enumValue));
            }
        }
    }

    protected override void ShowSelectedIndex()
    {
        if (InfoManager.exists)
        {
            // The index lookup runs only when the upcoming mode differs from the cached one.
            if (InfoManager.instance.NextMode != m_cachedMode)
            {
                m_cachedMode = InfoManager.instance.NextMode;
                m_cachedIndex = Utils.GetEnumIndexByValue(m_cachedMode, "MapEditor");
            }
            selectedIndex = m_cachedIndex;
        }
        base.ShowSelectedIndex();
    }

    protected override void OnButtonClicked(int index)
    {
        // Indices outside the list, such as a deselection, turn the info view off.
        if (index >= 0 && index < kResources.Length)
        {
            CloseToolbar();
            if (InfoManager.exists)
            {
                InfoManager.instance.SetCurrentMode(kResources[index].enumValue, InfoManager.SubInfoMode.Default);
            }
        }
        else
        {
            CloseToolbar();
            if (InfoManager.exists)
            {
                InfoManager.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
            }
        }
    }
}
