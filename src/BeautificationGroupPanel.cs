/*
 * Builds the beautification toolbar group panel and decides which categories appear and in what
 * order, with one set of categories for the asset editor and another for the game.
 * IsCategoryRelevant and GetCategoryOrder both branch on ToolsModifierControl.isAssetEditor.
 * CreateGroupInfo combines GetCategoryOrder and GetCategoryFeature into each group. In the game, a
 * group made from a prefab becomes a PTGroupInfo, which carries the prefab's service and an unlock
 * feature. Groups added by AddCustomGroups have no prefab, so they stay plain GroupInfo.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

using ICities;
using UnityEngine;

public sealed class BeautificationGroupPanel : GeneratedGroupPanel
{
    public BeautificationGroupPanel()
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
            // In the asset editor three asset kinds are combined as flags, so nets, trees and
            // props all pass; in the game only buildings do.
            return ToolsModifierControl.isAssetEditor ? (GroupFilter.Net | GroupFilter.Tree | GroupFilter.Prop) : GroupFilter.Building;
        }
    }

    /// <summary>
    /// Each listed name is relevant in only one mode: the landscaping and rock categories in the
    /// asset editor, the rest in the game. The park and pedestrian-zone categories also need their
    /// DLC. Any unknown name returns false.
    /// </summary>
    protected override bool IsCategoryRelevant(string category)
    {
        switch (category)
        {
            case "LandscapingPaths":
            case "LandscapingFences":
            case "LandscapingTrees":
            case "LandscapingModderPackTrees":
            case "PropsRocks":
                {
                    return ToolsModifierControl.isAssetEditor;
                }
            case "BeautificationParksnPlazas":
            case "BeautificationParks":
            case "BeautificationPlazas":
            case "BeautificationOthers":
            case "BeautificationExpansion1":
            case "BeautificationExpansion2":
            case "BeautificationProps":
            case "BeautificationMaintenance":
            case "MonumentModderPack":
                {
                    return !ToolsModifierControl.isAssetEditor;
                }
            case "BeautificationCityPark":
            case "BeautificationAmusementPark":
            case "BeautificationZoo":
            case "BeautificationNatureReserve":
                {
                    return !ToolsModifierControl.isAssetEditor && SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC);
                }
            case "BeautificationPedestrianZoneEssentials":
            case "BeautificationPedestrianZonePlazas":
                {
                    return !ToolsModifierControl.isAssetEditor && SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
                }
            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Each mode numbers its own names from 0, so a name gets a real position only in the mode
    /// whose switch lists it.
    /// </summary>
    protected override int GetCategoryOrder(string name)
    {
        if (ToolsModifierControl.isAssetEditor)
            switch (name)
            {
                case "LandscapingPaths":
                    return 0;
                case "LandscapingFences":
                    return 1;
                case "LandscapingTrees":
                    return 2;
                case "LandscapingModderPackTrees":
                    return 3;
                case "LandscapingRocks":
                    return 4;
                // 2147483647 is int.MaxValue, larger than every listed order, and is given to any
                // name not listed.
                default:
                    return 2147483647;
            }

        switch (name)
        {
            case "BeautificationParks":
                return 0;
            case "BeautificationPlazas":
                return 1;
            case "BeautificationOthers":
                return 2;
            case "BeautificationExpansion1":
                return 3;
            case "BeautificationExpansion2":
                return 4;
            case "BeautificationCityPark":
                return 5;
            case "BeautificationAmusementPark":
                return 6;
            case "BeautificationZoo":
                return 7;
            case "BeautificationNatureReserve":
                return 8;
            case "BeautificationProps":
                return 9;
            case "BeautificationMaintenance":
                return 10;
            case "BeautificationPedestrianZoneEssentials":
                return 11;
            case "BeautificationPedestrianZonePlazas":
                return 12;
            case "MonumentModderPack":
                return 13;
            default:
                return 2147483647;
        }
    }

    /// <summary>
    /// Only BeautificationExpansion1 is tied to a feature. Every other name gets Feature.None,
    /// which makes PTGroupInfo fall back to the base unlock behaviour.
    /// </summary>
    UnlockManager.Feature GetCategoryFeature(string name)
    {
        switch (name)
        {
            case "BeautificationExpansion1":
                return UnlockManager.Feature.CommercialSpecialization;
        }

        return UnlockManager.Feature.None;
    }

    protected override void AddCustomGroups(PoolList<GroupInfo> groupItems)
    {
        // Tests the tool controller's mode flags rather than isAssetEditor. In the game
        // BeautificationProps is always added, and the two pedestrian-zone groups are added only
        // when that DLC is owned.
        if (!(ToolsModifierControl.toolController.m_mode.IsFlagSet(ItemClass.Availability.AssetEditor)))
        {
            // Passing null info makes CreateGroupInfo return a plain GroupInfo for these groups.
            groupItems.Add(CreateGroupInfo("BeautificationProps", null));
            if (SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC))
            {
                groupItems.Add(CreateGroupInfo("BeautificationPedestrianZoneEssentials", null));
                groupItems.Add(CreateGroupInfo("BeautificationPedestrianZonePlazas", null));
            }
        }
    }

    protected override GroupInfo CreateGroupInfo(string name, PrefabInfo info)
    {
        // Without a prefab there is no service to read, so a plain GroupInfo is built; the asset
        // editor also always gets plain groups.
        if (ToolsModifierControl.isAssetEditor || info == null)
        {
            return new GroupInfo(name, GetCategoryOrder(name));
        }

        return new PTGroupInfo(name, GetCategoryOrder(name), info.GetService(), GetCategoryFeature(name));
    }

    protected override void OnTabIndexChangedImpl(UIComponent comp, int value)
    {
        // The toolbar instance may not exist, so the advisor sub-focus is forwarded only when it
        // does.
        if ((GameMainToolbar.instance != null))
        {
            GameMainToolbar.instance.SetAdvisorSubFocus(comp, value, false);
        }
    }

    /// <summary>
    /// Group entry that reports the stored service's name. When its feature is not None, it takes
    /// its unlock text and unlocked state from that feature instead of from the base class.
    /// </summary>
    public class PTGroupInfo : GroupInfo
    {
        ItemClass.Service m_Service;
        UnlockManager.Feature m_Feature;

        public PTGroupInfo(string name, int order, ItemClass.Service service, UnlockManager.Feature feature) : base(name, order)
        {
            m_Service = service;
            m_Feature = feature;
        }

        public override string serviceName
        {
            get
            {
                return m_Service.Name();
            }
        }

        public override string unlockText
        {
            get
            {
                // Feature.None means no feature was assigned, so the base text is kept; isUnlocked
                // below uses the same check.
                if (m_Feature == UnlockManager.Feature.None)
                {
                    return base.unlockText;
                }
                return GetUnlockText(m_Feature);
            }
        }

        public override bool isUnlocked
        {
            get
            {
                if (m_Feature == UnlockManager.Feature.None)
                {
                    return base.isUnlocked;
                }
                return ToolsModifierControl.IsUnlocked(m_Feature);
            }
        }
    }
}
