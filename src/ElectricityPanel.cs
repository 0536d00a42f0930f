/*
 * Lists power nets and buildings. A click on a net starts NetTool with the power-line option panel
 * shown; a click on a building starts BuildingTool with that panel hidden.
 */
using ColossalFramework;
using ColossalFramework.UI;

public sealed class ElectricityPanel : GeneratedScrollPanel
{
    public ElectricityPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Electricity;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Net | AssetFilter.Building); // power lines + power stations
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        var userData = comp.objectUserData;
        var pathPrefab = (userData as NetInfo);
        var buildingPrefab = (userData as BuildingInfo);

        if (pathPrefab != null)
        {
            // The option panel is shown before the tool is switched; the building branch hides it
            // again, so it does not stay open for buildings.
            ShowPowerLinesOptionPanel();

            var tool = ToolsModifierControl.SetTool<NetTool>();
            if (tool != null)
            {
                tool.Prefab = pathPrefab;
            }
        }

        if (buildingPrefab != null)
        {
			HidePowerLinesOptionPanel();
			
			var tool = ToolsModifierControl.SetTool<BuildingTool>();
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                tool.m_relocate = 0;
            }
        }
    }
}
