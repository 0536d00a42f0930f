/*
 * Builds the district tool panel's tab strip by hand and picks which specialization tabs to show
 * from DLC ownership at refresh time. CustomRefreshPanel gives each tab a fixed position from
 * GetCategoryOrder, so tab position follows those numbers and not the order in which tabs are
 * created. Specialization tabs use the nested PTGroupInfo, which ties each tab's lock state and
 * unlock text to one UnlockManager feature.
 */
using UnityEngine;

public sealed class DistrictGroupPanel : GeneratedGroupPanel
{
    public DistrictGroupPanel()
    {
    }

    public override string serviceName
    {
        get
        {
            return "District";
        }
    }

    protected override bool CustomRefreshPanel()
    {
        // Ownership is read once per refresh and shared by all the checks below.
        bool afterdarkOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
        bool gcOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
        bool plazasOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
        bool financialOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

        // Districts main menu strip
        CreateGroupItem(new GroupInfo("DistrictSpecializationPaint", GetCategoryOrder("DistrictSpecializationPaint"), "District"), "DISTRICT_CATEGORY");

        // Create district specializations
        CreateGroupItem(new PTGroupInfo("DistrictSpecializationIndustrial", GetCategoryOrder("DistrictSpecializationIndustrial"), UnlockManager.Feature.IndustrySpecializations, "District"), "DISTRICT_CATEGORY");

        // Commercial
        if (gcOwned)
        {
            // Green Cities takes precedence: when it is owned, the tab is gated on the GC
            // commercial feature even if After Dark or Plazas is also owned.
            CreateGroupItem(new PTGroupInfo("DistrictSpecializationCommercial", GetCategoryOrder("DistrictSpecializationCommercial"), UnlockManager.Feature.CommercialSpecializationGC, "District"), "DISTRICT_CATEGORY");
        }
        else if (afterdarkOwned || plazasOwned)
        {
            // Reached only without Green Cities; if neither After Dark nor Plazas is owned either,
            // no commercial tab is created. Example: owning only After Dark yields the Paint,
            // Industrial and this Commercial tab, with no office or residential tab.
            CreateGroupItem(new PTGroupInfo("DistrictSpecializationCommercial", GetCategoryOrder("DistrictSpecializationCommercial"), UnlockManager.Feature.CommercialSpecialization, "District"), "DISTRICT_CATEGORY");
        }

        if (gcOwned || plazasOwned || financialOwned)
        {
            CreateGroupItem(new PTGroupInfo("DistrictSpecializationOffice", GetCategoryOrder("DistrictSpecializationOffice"), UnlockManager.Feature.OfficeSpecializations, "District"), "DISTRICT_CATEGORY");
        }

        if (gcOwned || plazasOwned)
        {
            CreateGroupItem(new PTGroupInfo("DistrictSpecializationResidential", GetCategoryOrder("DistrictSpecializationResidential"), UnlockManager.Feature.ResidentialSpecializations, "District"), "DISTRICT_CATEGORY");
        }

        // No single item info, we handle it all in here
        return true;
    }

    protected override int GetCategoryOrder(string name)
    {
        // Residential is created last in CustomRefreshPanel but gets slot 1 here, ahead of
        // Commercial at 2 and Industrial at 3.
        switch (name)
        {
            case "DistrictSpecializationPaint":
                return 0;

            case "DistrictSpecializationResidential":
                return 1;

            case "DistrictSpecializationCommercial":
                return 2;

            case "DistrictSpecializationIndustrial":
                return 3;

            case "DistrictSpecializationOffice":
                return 4;

            // Wall to wall items
            case "DistrictSpecializationResidentalWallToWall":
                return 5;

            case "DistrictSpecializationCommercialWallToWall":
                return 6;

            case "DistrictSpecializationOfficeWallToWall":
                return 7;
        }

        // Unknown names get int.MaxValue, which is larger than every listed slot.
        return int.MaxValue;
    }

    public class PTGroupInfo : GroupInfo
    {
        /// <summary>
        /// Feature that gates this tab; None means the tab has no feature-based lock.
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
                // With no feature there is no unlock text to show.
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
                    // With no feature, the lock state is left to the base group info.
                    return base.isUnlocked;
                }

                return ToolsModifierControl.IsUnlocked(m_Feature);
            }
        }
    }
}
