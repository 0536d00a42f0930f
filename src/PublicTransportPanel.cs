/*
 * Fills the public transport page with network, building and transport assets. On a click it
 * switches to the tool that matches the clicked item's prefab type and hands that tool the prefab.
 */
using ColossalFramework.UI;

/// <summary>
/// The page of the public transport groups: stations and depots, tracks and lines.
/// </summary>
public sealed class PublicTransportPanel : GeneratedScrollPanel
{
    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.PublicTransport;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Net | AssetFilter.Building | AssetFilter.Transport);
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        // The button's user data holds the prefab. Each cast gives null when the data is not of
        // that type, so an item of none of these types only hides the option panels.
        var userData = comp.objectUserData;
        var buildingPrefab = (userData as BuildingInfo);
        var tracks = (userData as NetInfo);
        var linePrefab = (userData as TransportInfo);

        // Option panels are hidden before a tool is chosen, and only the tracks branch shows one
        // again.
        HideAllOptionPanels();
        if (buildingPrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<BuildingTool>();
            // Each branch sets its prefab only when SetTool returned a tool; a null tool leaves
            // nothing set.
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                tool.m_relocate = 0;
            }
        }

        if (tracks != null)
        {
            var tool = ToolsModifierControl.SetTool<NetTool>();
            if (tool != null)
            {
                ShowTracksOptionPanel();
                tool.Prefab = tracks;
            }
        }

        if (linePrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<TransportTool>();
            if (tool != null)
            {
                tool.m_prefab = linePrefab;
                tool.m_building = 0;
            }
        }
    }
}
