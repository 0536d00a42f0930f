/*
 * Two orderings for investment panels, each keyed by the investment index boxed in the panel's
 * objectUserData and looked up in the EconomyManager's investment buffer. The purchasable order
 * puts available investments first, and orders unavailable ones by unlock progress; the owned
 * order puts unavailable ones first, ordered by status; names break ties in both. Index 0 counts
 * as no investment and sorts ahead of all others.
 */
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using ICities;
using ColossalFramework.Math;

public class InvestmentPanelPurchasableComparer : IComparer<UIPanel>
{
    public static InvestmentPanelPurchasableComparer Instance = new InvestmentPanelPurchasableComparer();

    public int Compare(UIPanel x, UIPanel y)
    {
        // The unboxing cast needs the user data to be a boxed byte.
        var xInfo = (byte)x.objectUserData;
        var yInfo = (byte)y.objectUserData;

        // compare with nulls
        if (xInfo == 0 && yInfo == 0)
            return 0;
        if (xInfo == 0)
            return -1;
        if (yInfo == 0)
            return 1;

        var instances = Singleton<EconomyManager>.instance.m_investments.m_buffer;

        // test if the investments are available
        var xAvailable = instances[xInfo].Info.m_investmentAI.IsAvailable(xInfo, ref instances[xInfo]);
        var yAvailable = instances[yInfo].Info.m_investmentAI.IsAvailable(yInfo, ref instances[yInfo]);
        // y is compared with x here, so true sorts above false: x available and y not gives -1,
        // which puts x first.
        if (xAvailable != yAvailable)
            return yAvailable.CompareTo(xAvailable);

        if (xAvailable)
        {
            // display available always on top, to ensure count also
            var xCount = instances[xInfo].Info.m_investmentAI.AvailableForBuyingCount(ref instances[xInfo]);
            var yCount = instances[yInfo].Info.m_investmentAI.AvailableForBuyingCount(ref instances[yInfo]);
            // Applies only when exactly one count is zero: counts of 0 and 3 give 1, so the
            // investment with nothing left to buy drops below.
            if ((xCount == 0 && yCount != 0) || (yCount == 0 && xCount != 0))
                return yCount.CompareTo(xCount);

            // just compare by names
            return instances[xInfo].Info.m_name.CompareTo(instances[yInfo].Info.m_name);
        }

        // The comparison is reversed again, so a higher unlockProgress sorts earlier.
        var xProgress = instances[xInfo].Info.m_investmentAI.unlockProgress;
        var yProgress = instances[yInfo].Info.m_investmentAI.unlockProgress;

        // not available, order by progress
        if (xProgress != yProgress)
            return yProgress.CompareTo(xProgress);

        // just compare by names
        return instances[xInfo].Info.m_name.CompareTo(instances[yInfo].Info.m_name);
    }
}

public class InvestmentPanelOwnedComparer : IComparer<UIPanel>
{
    public static InvestmentPanelOwnedComparer Instance = new InvestmentPanelOwnedComparer();

    public int Compare(UIPanel x, UIPanel y)
    {
        var xInfo = (byte)x.objectUserData;
        var yInfo = (byte)y.objectUserData;

        // compare with nulls
        if (xInfo == 0 && yInfo == 0)
            return 0;
        if (xInfo == 0)
            return -1;
        if (yInfo == 0)
            return 1;

        var instances = Singleton<EconomyManager>.instance.m_investments.m_buffer;

        // test if the investments are available
        int xStatus, yStatus;
        // The status from IsAvailable matters only when both investments are unavailable.
        var xAvailable = instances[xInfo].Info.m_investmentAI.IsAvailable(xInfo, ref instances[xInfo], out xStatus);
        var yAvailable = instances[yInfo].Info.m_investmentAI.IsAvailable(yInfo, ref instances[yInfo], out yStatus);
        // Not reversed here: false precedes true, so investments that aren't available head the
        // owned list.
        if (xAvailable != yAvailable)
            return xAvailable.CompareTo(yAvailable);

        // just compare by names if status equal or available
        if (xAvailable || xStatus == yStatus)
            return instances[xInfo].Info.m_name.CompareTo(instances[yInfo].Info.m_name);

        // compare by status
        return xStatus.CompareTo(yStatus);
    }
}
