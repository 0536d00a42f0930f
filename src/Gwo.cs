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
        // The byte in objectUserData is an index into the investment buffer; 0 counts as an empty
        // entry and sorts first.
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
        // Available investments sort before unavailable ones.
        if (xAvailable != yAvailable)
            return yAvailable.CompareTo(xAvailable);

        if (xAvailable)
        {
            // display available always on top, to ensure count also
            var xCount = instances[xInfo].Info.m_investmentAI.AvailableForBuyingCount(ref instances[xInfo]);
            var yCount = instances[yInfo].Info.m_investmentAI.AvailableForBuyingCount(ref instances[yInfo]);
            // The count only splits sold-out from still-buyable; two nonzero counts fall through
            // to the name order.
            if ((xCount == 0 && yCount != 0) || (yCount == 0 && xCount != 0))
                return yCount.CompareTo(xCount);

            // just compare by names
            return instances[xInfo].Info.m_name.CompareTo(instances[yInfo].Info.m_name);
        }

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
        var xAvailable = instances[xInfo].Info.m_investmentAI.IsAvailable(xInfo, ref instances[xInfo], out xStatus);
        var yAvailable = instances[yInfo].Info.m_investmentAI.IsAvailable(yInfo, ref instances[yInfo], out yStatus);
        // Unlike the purchasable order, unavailable investments sort before available ones here.
        if (xAvailable != yAvailable)
            return xAvailable.CompareTo(yAvailable);

        // just compare by names if status equal or available
        if (xAvailable || xStatus == yStatus)
            return instances[xInfo].Info.m_name.CompareTo(instances[yInfo].Info.m_name);

        // compare by status
        return xStatus.CompareTo(yStatus);
    }
}

/// <summary>
/// Shows one service's share (optionally two summed) of total income or expenses as slice 0 of a
/// two-slice radial chart.
/// </summary>
public class IncomePercentagePieChart 
{
    public IncomePercentagePieChart(
        UIRadialChart radialChart,
        ItemClass.Service service,
        string localeID,
        bool isIncomePieChart = true,
        ItemClass.Service secondService = ItemClass.Service.None)
    {
        m_pieChart = radialChart;
        m_label = radialChart.Find<UILabel>("PercentageLabel");
        m_localeID = localeID;
        m_Service = service;
        m_SecondService = secondService;
        // A single element left at its default sub service, so each poll asks for the whole
        // service rather than one sub service.
        m_SubService = new ItemClass.SubService[1];
        m_isIncomePieChart = isIncomePieChart;
    }

    public void SetLocaleID(string localeID)
    {
        m_localeID = localeID;
    }

    public void Update()
    {
        // Passing None asks for the total over all services, used as the denominator.
        long total = PollIncomeOrExpenses(ItemClass.Service.None, m_isIncomePieChart);
        // Avoids dividing by zero when there is no income or expense yet; the share then reads as
        // 0.
        if (total == 0)
        {
            total = 1;
        }

        long sum = PollIncomeOrExpenses(m_Service, m_isIncomePieChart);
        if (m_SecondService != ItemClass.Service.None)
        {
            sum += PollIncomeOrExpenses(m_SecondService, m_isIncomePieChart);
        }

        // For example 250 out of 1000 gives 0.25, which ends slice 0 and starts slice 1 at the
        // same point and shows as 25 %.
        float percentage = (float)sum / total;
        m_pieChart.GetSlice(0).endValue = percentage;
        m_pieChart.GetSlice(1).startValue = percentage;
        m_label.text = StringUtils.SafeFormat(Locale.Get(m_localeID), percentage.ToString("P"));
    }

    UIRadialChart m_pieChart;
    UILabel m_label;
    string m_localeID;
    ItemClass.Service m_Service;
    ItemClass.Service m_SecondService;
    ItemClass.SubService[] m_SubService;
    bool m_isIncomePieChart;

    private long PollIncomeOrExpenses(ItemClass.Service service, bool returnIncome = true)
    {
        long income = 0;
        long expense = 0;

        if (Singleton<EconomyManager>.exists)
        {
            for (int n = 0; n < m_SubService.Length; n++)
            {
                long servicevalue;
                long servicetotal;

                Singleton<EconomyManager>.instance.GetIncomeAndExpenses(service, m_SubService[n], ItemClass.Level.None, out servicevalue, out servicetotal);

                income += servicevalue;
                expense += servicetotal;
            }

            // Disaster amounts are counted in with the fire department.
            if (service == ItemClass.Service.FireDepartment)
            {
                for (int n = 0; n < m_SubService.Length; n++)
                {
                    long servicevalue;
                    long servicetotal;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.Disaster, m_SubService[n], ItemClass.Level.None, out servicevalue, out servicetotal);

                    income += servicevalue;
                    expense += servicetotal;
                }
            }

            // Tourism income here also takes in public transport tourism income; expenses are
            // unchanged.
            if (service == ItemClass.Service.Tourism)
            {
                income += EconomyPanel.PollPublicTransportTourismIncome();
            }
        }

        return returnIncome ? income : expense;
    }
}

public class TaxesItem : UICustomControl
{
    [SerializeField]
    private UISlider m_Slider;
    [SerializeField]
    private UILabel m_Percentage;
    [SerializeField]
    private EconomyPanel m_Owner;
    private ItemClass.Service m_Service;
    private ItemClass.SubService m_SubService;

    public void Init(ItemClass.Service service, ItemClass.SubService subService)
    {
        m_Service = service;
        m_SubService = subService;
        // The handler is detached while the slider is set from the stored rate so that initial
        // value is not written back as a change; the -= also stops a second Init from attaching it
        // twice.
        m_Slider.eventValueChanged -= OnTaxSliderChange;
        m_Slider.value = (float)m_Owner.GetTaxRate(m_Service, m_SubService, ItemClass.Level.None);
        m_Percentage.text = m_Slider.value.ToString();
        m_Slider.eventValueChanged += OnTaxSliderChange;
    }

    private void OnTaxSliderChange(UIComponent comp, float value)
    {
        m_Owner.SetTaxRate(m_Service, m_SubService, ItemClass.Level.None, value);
        m_Percentage.text = value.ToString();
    }
}

public class GameInfoViewsPanel : InfoViewsPanel
{
    public UIComponent m_RootContainer;

    /// <summary>
    /// Starts at the index of None so the first selection pass has a value even before any mode
    /// change is seen.
    /// </summary>
    private int m_cachedIndex = ColossalFramework.Utils.GetEnumIndexByValue<InfoManager.InfoMode>(InfoManager.InfoMode.None, "Game");
    private InfoManager.InfoMode m_cachedMode;

    private static readonly PositionData<InfoManager.InfoMode>[] kResources = Utils.GetOrderedEnumData<InfoManager.InfoMode>("Game");

    /// <summary>
    /// Both maps are sized by the full enum table, so every shown button count fits; entries for
    /// skipped modes keep stale values from earlier refreshes.
    /// </summary>
    private int[] m_buttonToResource = new int[kResources.Length];
    private int[] m_resourceToButton = new int[kResources.Length];
    public bool IgnoreInfoView(InfoManager.InfoMode mode)
    {
        return !Singleton<InfoManager>.exists || !Singleton<InfoManager>.instance.IsInfoModeAvailable(mode);
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();

        UIButton lastButton = null;
        int buttonsCount = 0;
        for (int i = 0; i < kResources.Length; ++i)
        {
            if (IgnoreInfoView(kResources[i].enumValue))
                continue;

            lastButton = SpawnButtonEntry(kResources[i].enumName, "InfoIcon", "INFOVIEWS", buttonsCount, ToolsModifierControl.IsUnlocked(kResources[i].enumValue));

            // Buttons are numbered only over shown modes, so hidden modes make button and enum
            // indices differ; these two maps translate between them.
            m_buttonToResource[buttonsCount] = i;
            m_resourceToButton[i] = buttonsCount;

            ++buttonsCount;
        }

        if (lastButton != null)
        {
            var container = (UIPanel)m_ChildContainer;
            // Buttons sit two per row, so rows are the count halved and rounded up: 5 buttons of
            // height 40 with padding 4 give 3 * 44 + 4 = 136.
            m_RootContainer.height = Mathf.CeilToInt(buttonsCount / 2f) * (lastButton.height + container.autoLayoutPadding.top) + container.autoLayoutPadding.top;
        }
    }

    protected override void ShowSelectedIndex()
    {
        if (Singleton<InfoManager>.exists)
        {
            // The enum index lookup runs only when the pending mode changes, not on every call.
            if (Singleton<InfoManager>.instance.NextMode != m_cachedMode)
            {
                m_cachedMode = Singleton<InfoManager>.instance.NextMode;
                m_cachedIndex = ColossalFramework.Utils.GetEnumIndexByValue<InfoManager.InfoMode>(m_cachedMode, "Game");
            }

            var newSelectedIndex = m_cachedIndex;
            // An index outside the table is passed to SelectByIndex unchanged, which is how no
            // mode maps to no selected button.
            if (newSelectedIndex >= 0 && newSelectedIndex < m_resourceToButton.Length)
                newSelectedIndex = m_resourceToButton[newSelectedIndex];

            // Selecting with false avoids raising a click, so syncing from the manager never feeds
            // back into OnButtonClicked.
            if (newSelectedIndex != selectedIndex)
                SelectByIndex(newSelectedIndex, false);
        }

        base.ShowSelectedIndex();
    }

    protected override void OnButtonClicked(int index)
    {
        // Clicks arrive as button indices; out-of-range ones stay as they are and fall to the None
        // branch below.
        if (index >= 0 && index < m_buttonToResource.Length)
            index = m_buttonToResource[index];

        if (ToolsModifierControl.GetCurrentTool<TransportTool>() != null)
        {
            ToolsModifierControl.SetTool<DefaultTool>();
            CloseToolbar();
        }
        else if (ToolsModifierControl.GetCurrentTool<NetTool>() != null && !ToolBase.OverrideInfoMode)
        {
            // close the edit panel in Tunnels button active
            if (Singleton<TransportManager>.instance.TunnelsVisible || Singleton<TransportManager>.instance.TunnelsVisibleInfo)
            {
                ToolsModifierControl.SetTool<DefaultTool>();
                CloseToolbar();
            }
        }

        if (index >= 0 && index < kResources.Length)
        {
            var buildingTool = ToolsModifierControl.GetCurrentTool<BuildingTool>();
            // A relocation in progress is cancelled before the view switches so the building is
            // not left half moved.
            if (buildingTool != null && buildingTool.m_relocate != 0)
                buildingTool.CancelRelocate();

            // Set on both branches so the active tool does not replace the chosen view, including
            // a choice of None.
            ToolBase.OverrideInfoMode = true;
            WorldInfoPanel.HideAllWorldInfoPanels();
            if (Singleton<InfoManager>.exists)
            {
                Singleton<InfoManager>.instance.SetCurrentMode(kResources[index].enumValue, InfoManager.SubInfoMode.Default);
                Singleton<GuideManager>.instance.InfoViewUsed();
            }
        }
        else
        {
            ToolBase.OverrideInfoMode = true;
            if (Singleton<InfoManager>.exists)
            {
                Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
                Singleton<GuideManager>.instance.InfoViewUsed();
            }
        }
    }
}
