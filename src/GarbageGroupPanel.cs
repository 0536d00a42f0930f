/*
 * Builds the garbage tool panel's tabs by hand from DLC ownership. A default tab is always
 * created, industry area tabs are added with the Industry DLC, a fishing tab with the Urban DLC,
 * and a monument tab with either listed modder pack. Besides garbage, the panel accepts player
 * industry, beautification and fishing prefabs, as both nets and buildings. Tab positions come
 * from GetCategoryOrder and not from creation order, and the industry and fishing tabs use the
 * nested PTGroupInfo so their lock state follows an UnlockManager feature.
 */
using ColossalFramework.UI;
using UnityEngine;

public class GarbageGroupPanel : GeneratedGroupPanel
{
    public GarbageGroupPanel()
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
        // Widens the base service check so that industry area, beautification and fishing prefabs
        // also land in this panel.
        return base.IsServiceValid(info) || info.GetService() == ItemClass.Service.PlayerIndustry || info.GetService() == ItemClass.Service.Beautification || info.GetService() == ItemClass.Service.Fishing;
    }

    public override GroupFilter groupFilter
    {
        get
        {
            return (GroupFilter.Net | GroupFilter.Building);
        }
    }

    protected override int GetCategoryOrder(string name)
    {
        switch (name)
        {
            case "Default":
                return 0;

            case "IndustryForestry":
                return 1;

            case "IndustryFarming":
                return 2;

            case "IndustryOre":
                return 3;

            case "IndustryOil":
                return 4;

            case "IndustryWarehouses":
                return 5;

            case "IndustryUniqueFactory":
                return 6;

            case "IndustryFishing":
                // Fishing sits at 7, between the unique factory and post tabs, even though it is
                // created after the post tab.
                return 7;

            case "PublicTransportPost":
                // The public transport panel drops this category, so post offices are reached
                // through this panel's tab instead.
                return 8;

            case "MonumentModderPack":
                return 9;
        }

        // Unlisted names get int.MaxValue, which is above every listed position.
        return int.MaxValue;
    }

    protected override bool CustomRefreshPanel()
    {
        // The default tab is a plain GroupInfo with no feature lock.
        CreateGroupItem(new GroupInfo("Default", GetCategoryOrder("Default"), "Garbage"), "MAIN_CATEGORY");

        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC))
        {
            // Forestry, farming, warehouses, unique factory and post tabs share the general
            // IndustryAreas feature, while ore and oil each have their own feature.
            CreateGroupItem(new PTGroupInfo("IndustryForestry", GetCategoryOrder("IndustryForestry"), UnlockManager.Feature.IndustryAreas, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("IndustryFarming", GetCategoryOrder("IndustryFarming"), UnlockManager.Feature.IndustryAreas, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("IndustryOre", GetCategoryOrder("IndustryOre"), UnlockManager.Feature.IndustryAreasOre, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("IndustryOil", GetCategoryOrder("IndustryOil"), UnlockManager.Feature.IndustryAreasOil, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("IndustryWarehouses", GetCategoryOrder("IndustryWarehouses"), UnlockManager.Feature.IndustryAreas, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("IndustryUniqueFactory", GetCategoryOrder("IndustryUniqueFactory"), UnlockManager.Feature.IndustryAreas, "Garbage"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("PublicTransportPost", GetCategoryOrder("PublicTransportPost"), UnlockManager.Feature.IndustryAreas, "Garbage"), "MAIN_CATEGORY");
        }

        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC))
        {
            CreateGroupItem(new PTGroupInfo("IndustryFishing", GetCategoryOrder("IndustryFishing"), UnlockManager.Feature.Fishing, "Garbage"), "MAIN_CATEGORY");
        }

        // Owning either modder pack is enough for the monument tab.
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack6) || SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack14))
        {
            CreateGroupItem(new GeneratedGroupPanel.GroupInfo("MonumentModderPack", GetCategoryOrder("MonumentModderPack"), "Garbage"), "MAIN_CATEGORY");
        }

        return true;
    }

    protected override void OnTabIndexChangedImpl(ColossalFramework.UI.UIComponent comp, int value)
    {
        // Tab switches are forwarded to the toolbar's advisor only when a toolbar instance exists.
        if (GameMainToolbar.instance != null)
        {
            GameMainToolbar.instance.SetAdvisorSubFocus(comp, value, false);
        }
    }

    /// <summary>
    /// Custom group info that checks the unlock status
    /// </summary>
    public class PTGroupInfo : GroupInfo
    {
        private UnlockManager.Feature m_Feature;

        public PTGroupInfo(string name, int order, UnlockManager.Feature feature, string subPanelType)
            : base(name, order, subPanelType)
        {
            this.m_Feature = feature;
        }

        public override string unlockText
        {
            get
            {
                // None means the tab has no feature lock: it gets no unlock text, and isUnlocked
                // defers to the base group info.
                if (m_Feature == UnlockManager.Feature.None)
                {
                    return null;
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
