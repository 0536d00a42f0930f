/*
 * Toolbar panel that lists police department buildings; clicking a building's button selects the
 * building tool with that prefab.
 */
using ColossalFramework.UI;

public sealed class PoliceDepartmentPanel : GeneratedScrollPanel
{
    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.PoliceDepartment;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Building);
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        var buildingPrefab = (comp.objectUserData as BuildingInfo);

        // Nothing happens when the button's user data is not a BuildingInfo, or when no tool comes
        // back.
        if (buildingPrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<BuildingTool>();
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                tool.m_relocate = 0;
            }
        }
    }
}
