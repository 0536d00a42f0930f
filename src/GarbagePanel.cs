/*
 * Lists nets and buildings and widens the base service check to industry, fishing, canal nets and
 * post offices. A click starts BuildingTool for a building, or NetTool for a net together with the
 * option panel that suits it.
 */
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;

public sealed class GarbagePanel : GeneratedScrollPanel
{
    public GarbagePanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Garbage;
        }
    }

    protected override bool IsServiceValid(PrefabInfo info)
    {
        bool valid = base.IsServiceValid(info);

        if(!valid)
        {
            // DLC specific services

            valid = info.GetService() == ItemClass.Service.PlayerIndustry
                || (info.GetService() == ItemClass.Service.Fishing) // fishing buildings
                || (info.GetService() == ItemClass.Service.Beautification && info is NetInfo) // canals
                || (info.GetService() == ItemClass.Service.PublicTransport && info.GetSubService() == ItemClass.SubService.PublicTransportPost); // post offices
        }

        return valid;
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        PopulateAssets(AssetFilter.Net | AssetFilter.Building);
    }

    protected override void OnButtonClicked(UIComponent comp)
    {
        var userData = comp.objectUserData;
        var buildingPrefab = (userData as BuildingInfo);
        var paths = userData as NetInfo;

        if (buildingPrefab != null)
        {
            var tool = ToolsModifierControl.SetTool<BuildingTool>();
            if (tool != null)
            {
                tool.m_prefab = buildingPrefab;
                tool.m_relocate = 0;
            }
        }

        if (paths != null)
        {
            var tool = ToolsModifierControl.SetTool<NetTool>();
            if (tool != null)
            {
                // Fishing nets get the quays option panel; every other net here, such as a
                // Beautification canal, gets the canals panel.
                if(paths.GetService() == ItemClass.Service.Fishing)
                {
                    ShowQuaysOptionPanel();
                }
                else
                {
                    ShowCanalsOptionPanel();
                }

                // The prefab is assigned only after the matching option panel has been shown.
                tool.Prefab = paths;
            }
        }
    }
}
