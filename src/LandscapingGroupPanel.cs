/*
 * Sets up the landscaping tool panel, which takes beautification prefabs of many kinds: nets,
 * buildings, transport, trees, props and disasters. IsCategoryRelevant acts as a whitelist that
 * includes some DLC-gated entries. AddCustomGroups adds path and fence tabs when a qualifying DLC
 * is owned, and CreateGroupInfo sends the disaster tab to a separate sub-panel type.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class LandscapingGroupPanel : GeneratedGroupPanel
{
    public LandscapingGroupPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Beautification;
        }
    }

    public override GroupFilter groupFilter
    {
        get
        {
            return GroupFilter.Net | GroupFilter.Building | GroupFilter.Transport | GroupFilter.Tree | GroupFilter.Prop | GroupFilter.Disaster;
        }
    }

    protected override bool IsCategoryRelevant(string category)
    {
        // Any category not listed here is rejected, whatever prefabs it holds.
        switch (category)
        {
            case "BeautificationPaths":
            case "LandscapingPaths":
            case "LandscapingTrees":
            case "LandscapingModderPackTrees":
            case "LandscapingVegetation":
            case "LandscapingRocks":
            case "LandscapingWaterStructures":
            case "LandscapingModderPack":
                return true;

            case "LandscapingDisasters":
                return SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);

            case "LandscapingFences":
                // Fences need any one of the Parks, Industry or Airport DLCs, which matches the
                // condition in AddCustomGroups.
                return SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC);

            default:
                return false;
        }
    }

    protected override int GetCategoryOrder(string name)
    {
        // Positions start at 1; BeautificationPaths is relevant but not listed here, so it gets
        // int.MaxValue.
        switch (name)
        {
            case "LandscapingPaths":
                return 1;

            case "LandscapingFences":
                return 2;

            case "LandscapingTrees":
                return 3;

            case "LandscapingModderPackTrees":
                return 4;

            case "LandscapingVegetation":
                return 5;

            case "LandscapingRocks":
                return 6;

            case "LandscapingWaterStructures":
                return 7;

            case "LandscapingDisasters":
                return 8;

            case "LandscapingModderPack":
                return 9;
        }

        return int.MaxValue;
    }

    protected override GroupInfo CreateGroupInfo(string name, PrefabInfo info)
    {
        // Disasters use the "Disasters" sub-panel type, and every other name goes through the
        // base.
        if (name == "LandscapingDisasters")
        {
            return new GroupInfo(name, GetCategoryOrder(name), "Disasters");
        }

        return base.CreateGroupInfo(name, info);
    }

    protected override void AddCustomGroups(PoolList<GeneratedGroupPanel.GroupInfo> groupItems)
    {
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC))
        {
            // No prefab backs these tabs, so null is passed as the info.
            groupItems.Add(CreateGroupInfo("LandscapingPaths", null));
            groupItems.Add(CreateGroupInfo("LandscapingFences", null));
        }
    }

    protected override bool CustomRefreshPanel()
    {
        // Unlike the District, Education and Garbage panels, this method returns false after
        // adding its one fixed item.
        CreateGroupItem(new GroupInfo("Landscaping", 0, "Landscaping"), "LANDSCAPING_CATEGORY");

        return false;
    }
}
