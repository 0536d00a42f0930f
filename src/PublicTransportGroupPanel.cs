/*
 * Groups public transport prefabs, including nets and transport items, into tabs by category, from
 * bus through hubs. CreateGroupInfo builds a PTGroupInfo seeded with one prefab's sub-service, and
 * UpdateGroupInfo adds another prefab's sub-service to an existing group. Each tab's name, unlock
 * text and lock state are then derived from that sub-service set. Hubs, the airport area, ships,
 * planes and trolleybuses get special handling that depends on DLC ownership. The post category is
 * excluded from this panel.
 */
using ColossalFramework;
using ColossalFramework.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PublicTransportGroupPanel : GeneratedGroupPanel
{
    public PublicTransportGroupPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.PublicTransport;
        }
    }

    protected override int GetCategoryOrder(string name)
    {
        // Positions run from bus at 0 to hubs at 12; post has no entry because IsCategoryRelevant
        // drops that category.
        switch (name)
        {
            case "PublicTransportBus":
                return 0;

            case "PublicTransportTrolleybus":
                return 1;

            case "PublicTransportTram":
                return 2;

            case "PublicTransportMetro":
                return 3;

            case "PublicTransportTrain":
                return 4;

            case "PublicTransportShip":
                return 5;

            case "PublicTransportPlane":
                return 6;

            case "PublicTransportAirportArea":
                return 7;

            case "PublicTransportMonorail":
                return 8;

            case "PublicTransportCableCar":
                return 9;

            case "PublicTransportTaxi":
                return 10;

            case "PublicTransportTours":
                return 11;

            case "PublicTransportHubs":
                return 12;
        }

        // Any other name gets int.MaxValue, which is above every listed position.
        return int.MaxValue;
    }

    protected override GroupInfo CreateGroupInfo(string name, PrefabInfo info)
    {
        // The new group starts with only this prefab's sub-service.
        return new PTGroupInfo(name, GetCategoryOrder(name), info.GetSubService());
    }

    protected override void UpdateGroupInfo(GroupInfo group, PrefabInfo info)
    {
        PTGroupInfo ptGroup = group as PTGroupInfo;

        // Groups of any other type are left unchanged.
        if(ptGroup != null)
        {
            ptGroup.AddSubService(info.GetSubService());
        }
    }

    public override GroupFilter groupFilter
    {
        get
        {
            return (GroupFilter.Net | GroupFilter.Building | GroupFilter.Transport);
        }
    }

    protected override bool IsCategoryRelevant(string category)
    {
        // Handled by a seperate panel
        if (category == "PublicTransportPost")
        {
            return false;
        }

        return base.IsCategoryRelevant(category);
    }

    protected override void OnTabIndexChangedImpl(UIComponent comp, int value)
    {
        // Tab switches are passed to the toolbar's advisor only when a toolbar instance exists.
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
        /// Holds every sub-service seen in this category; the set ignores repeats, and because the
        /// constructor adds one entry it is never empty.
        /// </summary>
        private HashSet<ItemClass.SubService> m_SubServices;

        public PTGroupInfo(string name, int order, ItemClass.SubService subService) : base(name, order)
        {
            m_SubServices = new HashSet<ItemClass.SubService>();
            m_SubServices.Add(subService);
        }

        /// <summary>
        /// Example: a group holding Bus and Trolleybus yields their two names joined by a comma and
        /// a space.
        /// </summary>
        public override string serviceName
        {
            get
            {
                // Join the locale values
                return string.Join(", ", m_SubServices.Select(ss => ss.Name()).ToArray());
            }
        }

        public override string unlockText
        {
            get
            {
                // Only one sub-service decides the text, whichever the HashSet enumerates first,
                // whereas isUnlocked checks all of them; First cannot fail because the set always
                // holds an entry.
                ItemClass.SubService subService = m_SubServices.First();

                // Special case hubs
                if (name == "PublicTransportHubs")
                {
                    // Hubs and the airport area are matched by name before the sub-service switch,
                    // so their sub-services do not affect the text.
                    return GetUnlockText(ItemClass.Service.PublicTransport);
                }

                if (name == "PublicTransportAirportArea")
                {
                    return GetUnlockText(UnlockManager.Feature.AirportAreas);
                }

                // Each case that finds its DLC unowned breaks out to the generic text for the
                // sub-service.
                switch (subService)
                {
                    case ItemClass.SubService.PublicTransportShip:
                        bool ferryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);

                        // Ferry needs to be unlocked
                        if (ferryDLC)
                        {
                            return GetUnlockText(UnlockManager.Feature.Ferry);
                        }

                        // Fall through!
                        break;

                    case ItemClass.SubService.PublicTransportPlane:
                        // Blimp wins when both DLCs are owned; the helicopter text is used only
                        // when Urban is owned and In Motion is not.
                        bool blimpDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
                        bool helicopterDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);

                        // Handle both blimp and helicopter
                        if (blimpDLC)
                        {
                            return GetUnlockText(UnlockManager.Feature.Blimp);
                        }
                        else if (helicopterDLC)
                        {
                            return GetUnlockText(UnlockManager.Feature.Helicopter);
                        }

                        // Fall through!
                        break;

                    case ItemClass.SubService.PublicTransportTrolleybus:
                        bool urbanDlc = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);

                        // Trolley needs to be unlocked
                        if (urbanDlc)
                        {
                            return GetUnlockText(UnlockManager.Feature.Trolleybus);
                        }

                        // Fall through!
                        break;
                }

                return GetUnlockText(subService);
            }
        }

        public override bool isUnlocked
        {
            get
            {
                // Starts at false, so the group is locked only when every sub-service in the set
                // is locked.
                bool unlocked = false;

                // This group is treated as a single group, so if any subservice is unlocked then
                // show the panel, that allows as much flexibility as possible for overriding unlocking
                // which was the original idea with this panel
                foreach (ItemClass.SubService ss in m_SubServices)
                {
                    // The non-short-circuit |= still checks every remaining sub-service after one
                    // has been found unlocked.
                    unlocked |= IsSubServiceUnlocked(ss);
                }

                return unlocked;
            }
        }

        /// <summary>
        /// Lock check for a single sub-service that mirrors the special cases in unlockText, except
        /// that planes here accept any of three unlock paths.
        /// </summary>
        private bool IsSubServiceUnlocked(ItemClass.SubService subService)
        {
            // Special case hubs
            if (name == "PublicTransportHubs")
            {
                return ToolsModifierControl.IsUnlocked(ItemClass.Service.PublicTransport);
            }

            if (name == "PublicTransportAirportArea")
            {
                return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.AirportAreas);
            }

            // Special case for ferries/helicopters/blimps
            switch (subService)
            {
                case ItemClass.SubService.PublicTransportShip:
                    bool ferryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);

                    // If DLC is not available, fallback to vanilla behaviour
                    if (ferryDLC)
                    {
                        return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Ferry);
                    }

                    // Fall through!
                    break;

                case ItemClass.SubService.PublicTransportPlane:
                    // Blimp and helicopter each count only when their DLC is owned and their
                    // feature is unlocked. For example, owning Urban with the helicopter unlocked
                    // makes a plane tab unlocked even while the plane sub-service itself is
                    // locked.
                    bool blimpUnlocked = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC) && ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Blimp);
                    bool helicopterUnlocked = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC) && ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Helicopter);

                    // Any of blimp, helicopter or the normal unlock status shows the panel
                    return blimpUnlocked || helicopterUnlocked || ToolsModifierControl.IsUnlocked(subService);

                case ItemClass.SubService.PublicTransportTrolleybus:
                    bool urbanDlc = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);

                    // If no DLC available, fallback to vanilla behaviour
                    if (urbanDlc)
                    {
                        return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Trolleybus);
                    }

                    // Fall through!
                    break;
            }

            // Reached for all other sub-services, and for ship or trolleybus when their DLC is not
            // owned.
            return ToolsModifierControl.IsUnlocked(subService);
        }

        public void AddSubService(ItemClass.SubService subService)
        {
            // Adding a sub-service that is already present changes nothing.
            m_SubServices.Add(subService);
        }
    }
}
