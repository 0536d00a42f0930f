/*
 * Fills an info view with water supply and sewage figures read from entry 0 of the district
 * buffer. It shows two meters, four formatted labels and, only when the Natural Disasters DLC is
 * owned, a storage tank meter and label. Start resolves the labels, meters and tank panels by
 * name. UpdatePanel copies legend colors from InfoManager on its first call after loading
 * finishes, then on every call refreshes the figures and refits the panel height. Until loading
 * completes, UpdatePanel returns without updating anything.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class WaterInfoViewPanel : InfoViewPanel
{
    private UILabel m_WaterProduction;
    private UILabel m_WaterConsumption;
    private UILabel m_SewageCapacity;
    private UILabel m_SewageAccumulation;

    private UIPanel m_PanelTankMeter;
    private UIPanel m_PanelTankValues;
    private UILabel m_WaterReserves;

    private UISlider m_WaterMeter;
    private UISlider m_SewageMeter;
    private UIProgressBar m_TankMeter;

    /// <summary>
    /// Set once the legend colors are applied, or straight away when no LoadingManager exists, so
    /// color setup runs at most once.
    /// </summary>
    private bool m_initialized;

    protected override void Start()
    {
        base.Start();

        m_WaterProduction = Find<UILabel>("WaterProduction");
        m_WaterConsumption = Find<UILabel>("WaterConsumption");
        m_SewageCapacity = Find<UILabel>("SewageCapacity");
        m_SewageAccumulation = Find<UILabel>("SewageAccumulation");

        m_WaterMeter = Find<UISlider>("WaterMeter");
        m_SewageMeter = Find<UISlider>("SewageMeter");
        m_TankMeter = Find<UIProgressBar>("TankMeter");

        m_PanelTankMeter = Find<UIPanel>("PanelTankMeter");
        m_PanelTankValues = Find<UIPanel>("PanelTankValues");
        m_WaterReserves = Find<UILabel>("TankValues");
    }

    private void SetSpriteColor(UISlicedSprite sprite, Color col)
    {
        // Uses the sprite's own opacity as the alpha, so recoloring leaves its transparency
        // unchanged.
        col.a = sprite.opacity;
        sprite.color = col;
    }

    protected override void UpdatePanel()
    {
        if (!m_initialized)
        {
            if (Singleton<LoadingManager>.exists)
            {
                if (Singleton<LoadingManager>.instance.m_loadingComplete)
                {
                    UISprite colorActive = base.Find<UISprite>("ColorActive");
                    UISprite colorInactive = base.Find<UISprite>("ColorInactive");
                    UISprite colorActiveB = base.Find<UISprite>("ColorActiveB");
                    UISprite colorInactiveB = base.Find<UISprite>("ColorInactiveB");
                    UISprite colorWaterAndSewage = base.Find<UISprite>("ColorWaterAndSewage");
                    UISprite colorWaterOnly = base.Find<UISprite>("ColorWaterOnly");
                    UISprite colorNoWaterAndSewage = base.Find<UISprite>("ColorNoWaterAndSewage");

                    UISlicedSprite sewageSprite = base.Find<UISlicedSprite>("SewageSprite");
                    UISlicedSprite waterSprite = base.Find<UISlicedSprite>("WaterSprite");
                    UISlicedSprite tankSprite = base.Find<UISlicedSprite>("TankSprite");

                    // Colors come from entry 2 of the mode properties. If InfoManager is missing,
                    // the legend keeps its colors but the panel is still marked initialized.
                    if (Singleton<InfoManager>.exists)
                    {
                        colorActive.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_activeColor;
                        colorInactive.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_inactiveColor;
                        colorActiveB.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_activeColorB;
                        colorInactiveB.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_inactiveColor;

                        // The meter sprites reuse the legend colors just set: sewage takes active
                        // B, while water and tank take active.
                        SetSpriteColor(sewageSprite, colorActiveB.color);
                        SetSpriteColor(waterSprite, colorActive.color);
                        SetSpriteColor(tankSprite, colorActive.color);

                        colorWaterAndSewage.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_targetColor;
                        // The water-only legend color is the midpoint between the negative and
                        // target colors.
                        colorWaterOnly.color = Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_negativeColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_targetColor, 0.5f);
                        colorNoWaterAndSewage.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[2].m_negativeColor;
                    }
                }
                else
                {
                    return;
                }
            }

            m_initialized = true;
        }

        // All four figures stay 0 when no DistrictManager exists.
        int waterCapacity = 0;
        int waterConsumption = 0;
        int sewageCapacity = 0;
        int sewageAccumulation = 0;

        if (Singleton<DistrictManager>.exists)
        {
            waterCapacity = DistrictManager.instance.m_districts.m_buffer[0].GetWaterCapacity();
            waterConsumption = DistrictManager.instance.m_districts.m_buffer[0].GetWaterConsumption();
            sewageCapacity = DistrictManager.instance.m_districts.m_buffer[0].GetSewageCapacity();
            sewageAccumulation = DistrictManager.instance.m_districts.m_buffer[0].GetSewageAccumulation();
        }

        m_WaterMeter.value = GetPercentage(waterCapacity, waterConsumption);
        m_SewageMeter.value = GetPercentage(sewageCapacity, sewageAccumulation);

        m_WaterProduction.text = StringUtils.SafeFormat(Locale.Get("INFO_WATER_PRODUCTION"), waterCapacity);
        m_WaterConsumption.text = StringUtils.SafeFormat(Locale.Get("INFO_WATER_CONSUMPTION"), waterConsumption);
        m_SewageCapacity.text = StringUtils.SafeFormat(Locale.Get("INFO_WATER_SEWAGECAPACITY"), sewageCapacity);
        m_SewageAccumulation.text = StringUtils.SafeFormat(Locale.Get("INFO_WATER_SEWAGEACCUMULATION"), sewageAccumulation);

        var percent = 0;
        var water = DistrictManager.instance.m_districts.m_buffer[0].GetWaterStorageAmount();
        var waterCapacityToHold = DistrictManager.instance.m_districts.m_buffer[0].GetWaterStorageCapacity();

        // The tank panels are hidden without the DLC. With it, they are shown and filled only when
        // a DistrictManager exists.
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            if (Singleton<DistrictManager>.exists)
            {
                m_PanelTankMeter.isVisible = true;
                m_PanelTankValues.isVisible = true;

                m_WaterReserves.text = StringUtils.SafeFormat(Locale.Get("WATERINFOPANEL_TANK"), water, waterCapacityToHold);

                // Percent stays 0 when there is no storage capacity, which avoids dividing by
                // zero. For example, 350 stored of 1000 gives 35.
                if (waterCapacityToHold > 0)
                {
                    percent = Mathf.RoundToInt((float)water / (float)waterCapacityToHold * 100f);
                }

                m_TankMeter.value = percent;
            }
        }
        else
        {
            m_PanelTankMeter.isVisible = false;
            m_PanelTankValues.isVisible = false;
        }

        RefreshHeight();
    }

    private void RefreshHeight()
    {
        // Turns vertical autoLayout on and straight back off, so the children are arranged
        // vertically at this point but not kept under automatic layout. FitChildrenVertically then
        // sizes the panel to them.
        var panel = (UIPanel)component;
        panel.autoLayoutDirection = LayoutDirection.Vertical;
        panel.autoLayout = true;
        panel.autoLayout = false;
        panel.FitChildrenVertically();
    }
}
