/*
 * Page for the beautification service that lists its nets, buildings and trees. A click switches
 * to the tool that places the clicked kind of prefab: the building tool, the net tool with its
 * paths option panel, or the tree tool.
 */
using ColossalFramework.UI;

/// <summary>
/// The page of the beautification and landscaping groups: parks and plazas, paths and trees.
/// </summary>
public sealed class BeautificationPanel : GeneratedScrollPanel
{
    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Beautification;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Net | AssetFilter.Building | AssetFilter.Tree);
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        // The button carries its prefab as user data, and it is tested against each of the three
        // prefab types in turn.
        var userData = comp.objectUserData;
        var buildingPrefab = (userData as BuildingInfo);
        var paths = (userData as NetInfo);
        var treePrefab = (userData as TreeInfo);

        // Every click first hides all option panels, so only the net branch leaves one open.
        HideAllOptionPanels();
        if (buildingPrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<BuildingTool>();
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                // Zero means a new building is placed rather than an existing one being moved.
                tool.m_relocate = 0;
            }
        }

        if (paths != null)
        {
            var tool = ToolsModifierControl.SetTool<NetTool>();
            if (tool != null)
            {
                // The paths option panel is shown only when the net tool could be set, and before
                // the prefab is handed to that tool.
                ShowPathsOptionPanel();
                tool.Prefab = paths;
            }
        }

        if (treePrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<TreeTool>();
            if (tool != null)
            {
                tool.m_prefab = treePrefab;
            }
        }
    }
}
