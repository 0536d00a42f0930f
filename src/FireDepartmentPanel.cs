/*
 * Lists buildings whose service is FireDepartment or Disaster and starts BuildingTool with the
 * clicked prefab.
 */
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;

public sealed class FireDepartmentPanel : GeneratedScrollPanel
{
    public FireDepartmentPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.FireDepartment;
        }
    }
    
    protected override bool IsServiceValid(PrefabInfo info)
    {
        // Replaces the base check instead of extending it, so only these two services pass.
        var cityService = info.GetService();
        return cityService == service || cityService == ItemClass.Service.Disaster;
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Building);
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        var userData = comp.objectUserData;
        var buildingPrefab = (userData as BuildingInfo);

        // Only buildings are populated, so this branch handles every listed button.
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
