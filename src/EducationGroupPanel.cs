/*
 * Builds the education tool panel's tabs by hand. A default tab is always created, five campus
 * tabs are added when the Campus DLC is owned, and a modder-pack monument tab is added when either
 * listed modder pack is owned. Prefabs from several extra services are accepted into the panel,
 * and tab positions come from GetCategoryOrder and not from creation order. Campus tabs use the
 * nested PTGroupInfo to tie their lock state and unlock text to an UnlockManager feature, and tab
 * switches are passed to GameMainToolbar's SetAdvisorSubFocus.
 */
using ColossalFramework.UI;
using UnityEngine;

public class EducationGroupPanel : GeneratedGroupPanel
{
    public EducationGroupPanel()
    {
    }


    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Education;
        }
    }

    public override GroupFilter groupFilter
    {
        get
        {
            return (GroupFilter.Net | GroupFilter.Building);
        }
    }

    protected override bool IsServiceValid(PrefabInfo info)
    {
        // Extends the base check so that player education, varsity sports, beautification and
        // monument prefabs also count for this panel.
        return base.IsServiceValid(info) || info.GetService() == ItemClass.Service.PlayerEducation || info.GetService() == ItemClass.Service.VarsitySports || info.GetService() == ItemClass.Service.Beautification || info.GetService() == ItemClass.Service.Monument;
    }

    protected override int GetCategoryOrder(string name)
    {
        switch (name)
        {
            case "EducationDefault":
                return 0;
            
            case "CampusAreaTradeSchool":
                return 1;

            case "CampusAreaLiberalArts":
                return 2;

            case "CampusAreaUniversity":
                return 3;

            case "CampusAreaVarsitySports":
                return 4;

            case "CampusAreaMuseums":
                return 5;

            case "MonumentModderPack":
                return 6;
        }

        // Names that are not listed get int.MaxValue, which is above every listed position.
        return int.MaxValue;
    }

    protected override bool CustomRefreshPanel()
    {
        // The default and modder-pack tabs are plain GroupInfo objects with no feature lock.
        CreateGroupItem(new GroupInfo("EducationDefault", GetCategoryOrder("EducationDefault"), "Education"), "MAIN_CATEGORY");

        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
        {
            // Trade school, varsity sports and museums share the general CampusAreas feature,
            // while liberal arts and university each have their own feature.
            CreateGroupItem(new PTGroupInfo("CampusAreaTradeSchool", GetCategoryOrder("CampusAreaTradeSchool"), UnlockManager.Feature.CampusAreas, "Education"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("CampusAreaLiberalArts", GetCategoryOrder("CampusAreaLiberalArts"), UnlockManager.Feature.CampusAreasLiberalArts, "Education"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("CampusAreaUniversity", GetCategoryOrder("CampusAreaUniversity"), UnlockManager.Feature.CampusAreasUniversity, "Education"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("CampusAreaVarsitySports", GetCategoryOrder("CampusAreaVarsitySports"), UnlockManager.Feature.CampusAreas, "Education"), "MAIN_CATEGORY");
            CreateGroupItem(new PTGroupInfo("CampusAreaMuseums", GetCategoryOrder("CampusAreaMuseums"), UnlockManager.Feature.CampusAreas, "Education"), "MAIN_CATEGORY");
        }

        // Owning either modder pack is enough for the monument tab.
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack2) || SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack14))
        {
            CreateGroupItem(new GeneratedGroupPanel.GroupInfo("MonumentModderPack", GetCategoryOrder("MonumentModderPack"), "Education"), "MAIN_CATEGORY");
        }

        return true;
    }

    protected override void OnTabIndexChangedImpl(ColossalFramework.UI.UIComponent comp, int value)
    {
        // If there is no toolbar instance, the tab change is not forwarded.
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
        /// <summary>
        /// Feature that gates this tab; None leaves the lock state to the base group info and gives
        /// no unlock text.
        /// </summary>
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

                // Otherwise the tab is unlocked exactly when the feature is unlocked.
                return ToolsModifierControl.IsUnlocked(m_Feature);
            }
        }
    }
}
