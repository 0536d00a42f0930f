/*
 * Lists education nets and buildings and starts the matching tool on click. IsServiceValid widens
 * the base service check to DLC education services, museum monuments and pedestrian paths.
 * OnButtonClicked picks BuildingTool or NetTool from the prefab type stored on the button.
 */
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;

public sealed class EducationPanel : GeneratedScrollPanel
{
    public EducationPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Education;
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Net | AssetFilter.Building);
    }

    protected override bool IsServiceValid(PrefabInfo info)
    {
        bool valid = base.IsServiceValid(info);

        // Only prefabs the base check rejects are tested further. The second test adds Monument
        // buildings whose AI is MuseumAI and Beautification nets whose AI is PedestrianWayAI.
        if (!valid)
        {
            // handle player education and university centers with sports venues
            // DLC specific services
            valid = info.GetService() == ItemClass.Service.VarsitySports
                 || info.GetService() == ItemClass.Service.PlayerEducation;
        }

        if (!valid)
        {
            var netInfo = info as NetInfo;
            var buildingInfo = info as BuildingInfo;
            valid = (info.GetService() == ItemClass.Service.Monument && buildingInfo != null && buildingInfo.m_buildingAI is MuseumAI)
                 || (info.GetService() == ItemClass.Service.Beautification && netInfo != null && netInfo.m_netAI is PedestrianWayAI);
        }

        return valid;
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        var userData = comp.objectUserData;
        var buildingPrefab = (userData as BuildingInfo);

        // A building prefab goes to BuildingTool with m_relocate set to 0.
        if (buildingPrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<BuildingTool>();
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                tool.m_relocate = 0;
            }
        }

        var paths = userData as NetInfo;
        if (paths != null)
       { 
            var tool = ToolsModifierControl.SetTool<NetTool>();
            if ( tool != null)
            {
                // The paths option panel is shown before the prefab is assigned to the net tool.
                ShowPathsOptionPanel();
                tool.Prefab = paths;
            }
        }
    }
}
