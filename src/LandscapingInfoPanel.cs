/*
 * Drives the soil panel: it keeps the terrain's dirt buffer on a gauge and offers buy and dispose
 * buttons with price tooltips. The panel is placed next to the info views panel and slides left by
 * that panel's width when it hides. A click queues a simulation action that charges the
 * landscaping cost and sets the buffer to the quoted level, then plays a gauge animation. While
 * the animation runs, m_AnimatingDirtMeter stops Update from overwriting the gauge and keeps both
 * buttons disabled. If an enabled built-in plugin named "UnlimitedSoil" is present at start, the
 * buttons and their loading sprites are hidden.
 */
using System;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Plugins;

public class LandscapingInfoPanel : ToolsModifierControl
{
	private UIButton m_buyDirt;

	private UIButton m_disposeDirt;

	private UISprite m_loadingBuy;

	private UISprite m_loadingDispose;

	private UIProgressBar m_DirtMeter;

    /// <summary>
    /// True from StartProgressAnimation until its completion callback; while set, Update leaves the
    /// gauge to the animation and disables both buttons.
    /// </summary>
    private bool m_AnimatingDirtMeter;

    /// <summary>
    /// Relative position taken in Start after the panel is moved onto the info views panel; used as
    /// is while that panel is visible.
    /// </summary>
    private Vector2 m_DesiredPosition;

    /// <summary>
    /// Only x is nonzero, so subtracting it slides the panel left; e.g. a views panel 60 wide with
    /// a desired position of (100, 50) gives (40, 50) when hidden.
    /// </summary>
    private Vector2 m_ViewsPanelOffset;

	private void Start()
	{
		this.m_buyDirt = base.Find<UIButton>("BuyDirt");
		this.m_disposeDirt = base.Find<UIButton>("DisposeDirt");
		this.m_loadingBuy = base.Find<UISprite>("LoadingBuy");
		this.m_loadingDispose = base.Find<UISprite>("LoadingDispose");
        // The world position is copied first so that m_DesiredPosition below reflects this
        // placement.
        this.transform.position = ToolsModifierControl.infoViewsPanel.transform.position;
        this.m_DesiredPosition = this.component.relativePosition;
        this.m_ViewsPanelOffset = new Vector2(ToolsModifierControl.infoViewsPanel.component.size.x, 0);
        // Keeps the panel aligned whenever the views panel is shown or hidden.
        ToolsModifierControl.infoViewsPanel.component.eventVisibilityChanged += (c,v) =>
            {
                if(v)
                {
                    this.component.relativePosition = m_DesiredPosition;
                }
                else
                {
                    this.component.relativePosition = m_DesiredPosition - m_ViewsPanelOffset;
                }
            };
        m_DirtMeter = base.Find<UIProgressBar>("DirtMeter");
        if(IsUnlimitedSoilModLoaded())
        {
            this.m_buyDirt.isVisible = false;
            this.m_disposeDirt.isVisible = false;
            this.m_loadingBuy.isVisible = false;
            this.m_loadingDispose.isVisible = false;
        }
	}

    /// <summary>
    /// Matches only a plugin that is built-in, enabled and named exactly "UnlimitedSoil". A
    /// disabled or non-built-in plugin of that name returns false.
    /// </summary>
    public static bool IsUnlimitedSoilModLoaded()
    {
        foreach (PluginManager.PluginInfo p in Singleton<PluginManager>.instance.GetPluginsInfo())
        {
            if (p.isBuiltin && p.isEnabled)
            {
                if (p.name == "UnlimitedSoil")
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// On becoming visible, applies the same placement rule as the handler in Start, based on the
    /// views panel's current visibility; hiding changes nothing.
    /// </summary>
    void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            if (infoViewsPanel.isVisible)
            {
                this.component.relativePosition = m_DesiredPosition;
            }
            else
            {
                this.component.relativePosition = m_DesiredPosition - m_ViewsPanelOffset;
            }
        }
    }

    private void Update()
    {
        if (this.component.isVisible && this.component.isEnabled)
        {
            if (!m_AnimatingDirtMeter)
            {
                // The gauge is the dirt buffer divided by TerrainManager.DIRT_CAPACITY (2^20), so a buffer of 524288
                // shows as 0.5.
                m_DirtMeter.value = (float)Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY;
            }
            // Quotes are refreshed only when the terrain manager exists and no animation runs;
            // otherwise both buttons are disabled, so no new purchase can start mid-animation.
            if (Singleton<TerrainManager>.exists && !m_AnimatingDirtMeter)
            {
                int disposePrice;
                int disposedSoilLevel;
                this.m_disposeDirt.isEnabled = Singleton<TerrainManager>.instance.GetDisposeSoilPrice(out disposePrice, out disposedSoilLevel);
                // Amount removed is the buffer minus the target level, integer-divided by 10000
                // for display; e.g. a buffer of 600000 and a target of 200000 shows 40.
                int soilToDispose = (Singleton<TerrainManager>.instance.DirtBuffer - disposedSoilLevel) / 10000;
                // A disabled button gets an empty tooltip, so no stale price is shown.
                this.m_disposeDirt.tooltip = this.m_disposeDirt.isEnabled ? LocaleFormatter.FormatGeneric("SOIL_DISPOSE", new object[] { soilToDispose }) + Environment.NewLine + LocaleFormatter.FormatCost(disposePrice, false) : string.Empty;

                int buyPrice;
                int boughtSoilLevel;
                this.m_buyDirt.isEnabled = Singleton<TerrainManager>.instance.GetBuySoilPrice(out buyPrice, out boughtSoilLevel);
                // Mirror of the dispose case: target minus buffer; e.g. a target of 800000 and a
                // buffer of 300000 shows 50.
                int soilToBuy = (boughtSoilLevel - Singleton<TerrainManager>.instance.DirtBuffer) / 10000;
                this.m_buyDirt.tooltip = this.m_buyDirt.isEnabled ? LocaleFormatter.FormatGeneric("SOIL_BUY", new object[] { soilToBuy }) + Environment.NewLine + LocaleFormatter.FormatCost(buyPrice, false) : string.Empty;
            }
            else
            {
                this.m_disposeDirt.isEnabled = false;
                this.m_buyDirt.isEnabled = false;

            }
        }
    }

	public void OnCloseButton()
	{
        UIView.library.Hide(this.GetType().Name);
	}

	/// <summary>
	/// Re-queries the price at click time instead of reusing Update's quote. The charge and the
	/// buffer change run later through SimulationManager.AddAction, so the buffer read for the
	/// animation start below is still the old level.
	/// </summary>
	public void OnDisposeDirt()
	{
		int disposePrice;
		int disposedSoilLevel;
		if (Singleton<TerrainManager>.instance.GetDisposeSoilPrice(out disposePrice, out disposedSoilLevel))
		{
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Landscaping, disposePrice, ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None);
				Singleton<TerrainManager>.instance.DirtBuffer = disposedSoilLevel;
			});
		}
		this.m_disposeDirt.tooltipBox.Hide();
        StartProgressAnimation(m_disposeDirt, m_loadingDispose, m_DirtMeter, (float)Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY, (float)disposedSoilLevel/TerrainManager.DIRT_CAPACITY);
	}

	public void OnBuyDirt()
	{
		int buyPrice;
		int boughtSoilLevel;
		if (Singleton<TerrainManager>.instance.GetBuySoilPrice(out buyPrice, out boughtSoilLevel))
		{
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Landscaping, buyPrice, ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None);
				Singleton<TerrainManager>.instance.DirtBuffer = boughtSoilLevel;
			});
		}
		this.m_buyDirt.tooltipBox.Hide();
        StartProgressAnimation(m_buyDirt, m_loadingBuy, m_DirtMeter, (float)Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY, (float)boughtSoilLevel/TerrainManager.DIRT_CAPACITY);
	}

    /// <summary>
    /// Duration is the gauge distance times 1.1 seconds; e.g. 0.8 to 0.3 takes 0.55 s. The loading
    /// sprite turns val × 400 degrees, positive while the value falls and negative while it rises.
    /// The button is hidden until the completion callback shows it again and clears the flag.
    /// </summary>
    public void StartProgressAnimation(UIButton button, UISprite progressSprite, UIProgressBar progressBar, float startValue, float targetValue)
    {
        float animationTime = Mathf.Abs(targetValue - startValue)*1.1f;
        int turnFactor = (targetValue < startValue) ? 1 : -1;
        button.isVisible = false;
        m_AnimatingDirtMeter = true;
        ValueAnimator.Animate("DirtMeterAnimation", delegate (float val)
        {
            progressBar.value = val;
            progressSprite.transform.rotation = Quaternion.Euler(0, 0, val * 400 * turnFactor);
        }, new AnimatedFloat(startValue, targetValue, animationTime, EasingType.CubicEaseInOut), delegate ()
        {
            button.isVisible = true;
            m_AnimatingDirtMeter = false;
        });
    }
}
