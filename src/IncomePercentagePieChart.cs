/*
 * Drives a two-slice radial chart and its label with one service's share of the city's income or
 * expenses. Update polls the total over all services, then the service plus an optional second
 * service, and the ratio becomes the border between the two slices. isIncomePieChart, fixed at
 * construction, picks income or expenses; SetLocaleID can swap the label text later.
 */
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using ICities;
using ColossalFramework.Math;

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
        // A single entry left at the enum's default value, so each poll asks the economy about
        // exactly one sub-service per service.
        m_SubService = new ItemClass.SubService[1];
        m_isIncomePieChart = isIncomePieChart;
    }

    public void SetLocaleID(string localeID)
    {
        m_localeID = localeID;
    }

    public void Update()
    {
        long total = PollIncomeOrExpenses(ItemClass.Service.None, m_isIncomePieChart);
        if (total == 0)
        {
            // A zero total would divide by zero below; with 1 in its place the ratio equals sum,
            // so a service sum of 0 still reads as 0.
            total = 1;
        }

        long sum = PollIncomeOrExpenses(m_Service, m_isIncomePieChart);
        if (m_SecondService != ItemClass.Service.None)
        {
            sum += PollIncomeOrExpenses(m_SecondService, m_isIncomePieChart);
        }

        // Example: a total of 4000 and a sum of 1000 give 0.25, so slice 0 ends and slice 1 starts
        // at 0.25, and the label shows 0.25 formatted as a percentage.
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

    /// <summary>
    /// Adds up both outputs of GetIncomeAndExpenses over m_SubService and returns the income or the
    /// expense sum, as asked; both stay 0 when no EconomyManager exists.
    /// </summary>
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

            // Fire department figures fold in the Disaster service as well.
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

            if (service == ItemClass.Service.Tourism)
            {
                // Public transport tourism income goes into the income sum only; the expense sum
                // is untouched.
                income += EconomyPanel.PollPublicTransportTourismIncome();
            }
        }

        return returnIncome ? income : expense;
    }
}
