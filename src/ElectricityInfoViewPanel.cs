/*
 * Shows the city's electricity production against consumption in the electricity info view. Start
 * looks up a meter and two labels by name. Each UpdatePanel call fills them from entry 0 of the
 * DistrictManager's district buffer. The first UpdatePanel calls wait until loading finishes, tint
 * the four legend sprites once from the InfoManager's Electricity mode colours, and then set
 * m_initialized. UpdatePanel writes to the fields that Start fills, so it relies on Start having
 * run first.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class ElectricityInfoViewPanel : InfoViewPanel
{
    UISlider m_ElectricityMeter;
    UILabel m_Consumption;
    UILabel m_Production;

    /// <summary>
    /// Stays false while loading is in progress, so later calls retry the legend tinting; it
    /// becomes true once the tinting is done or when no LoadingManager exists.
    /// </summary>
    bool m_initialized = false;

    protected override void Start()
    {
        base.Start();

        m_ElectricityMeter = Find<UISlider>("ElectricityMeter");
        m_Consumption = Find<UILabel>("Consumption");
        m_Production = Find<UILabel>("Production");
    }

    protected override void UpdatePanel()
    {
        if (!m_initialized)
        {
            if (Singleton<LoadingManager>.exists)
            {
                if (Singleton<LoadingManager>.instance.m_loadingComplete)
                {
                    UISprite activeSprite = Find<UISprite>("ColorActive");
                    UISprite inactiveSprite = Find<UISprite>("ColorInactive");
                    UISprite routedSprite = Find<UISprite>("ColorConnected");
                    UISprite notRoutedSprite = Find<UISprite>("ColorDisconnected");

                    if (Singleton<InfoManager>.exists)
                    {
                        activeSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Electricity].m_activeColor;
                        inactiveSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Electricity].m_inactiveColor;
                        routedSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Electricity].m_targetColor;
                        notRoutedSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Electricity].m_negativeColor;
                    }
                }
                else
                {
                    // Returning here also skips the meter and label update, so nothing is
                    // refreshed until loading completes.
                    return;
                }
            }
            // This line is also reached when LoadingManager does not exist, and then the sprites
            // keep their default colours for good.
            m_initialized = true;
        }

        int electricityCapacity = 0;
        int electricityConsumption = 0;
        if (Singleton<DistrictManager>.exists)
        {
            // Entry 0 is the only district read; if the DistrictManager is absent, both values
            // stay 0.
            electricityCapacity = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetElectricityCapacity();
            electricityConsumption = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetElectricityConsumption();
        }

        m_ElectricityMeter.value = GetPercentage(electricityCapacity, electricityConsumption);
        // Integer division by 1000 truncates, so 12999 is shown as 12 and anything below 1000 as
        // 0.
        m_Consumption.text = StringUtils.SafeFormat(Locale.Get("INFO_ELECTRICITY_CONSUMPTION"), electricityConsumption / 1000);
        m_Production.text = StringUtils.SafeFormat(Locale.Get("INFO_ELECTRICITY_PRODUCTION"), electricityCapacity / 1000);
    }
}
