/*
 * Shows the terrain height gradient together with a soil meter and buttons to buy or dispose of
 * soil. Start caches the controls, UpdatePanel colours the gradient once loading is done, and
 * Update refreshes the meter, the button states and the price tooltips every frame from
 * TerrainManager. A buy or dispose click queues the charge and the new soil level on the
 * simulation, then animates the meter toward the target. While m_AnimatingDirtMeter is set, Update
 * leaves the meter alone and keeps both buttons disabled. The meter and its label are shown, and
 * the panel made taller, only when the DistrictTool is the current tool as the panel becomes
 * visible.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System;
using UnityEngine;

public class TerrainHeightInfoViewPanel : InfoViewPanel
{
  /// <summary>
  /// These are the panel heights that OnVisChanged picks from: the smaller one when the soil meter
  /// is hidden, the larger one when it is shown.
  /// </summary>
  private readonly int kHeightWithoutSoilMeter = 147;
  private readonly int kHeightWithSoilMeter = 258;
  private UITextureSprite m_Gradient;
  private UIProgressBar m_DirtMeter;
  private bool m_AnimatingDirtMeter;
  private UILabel m_DirtMeterLabel;
  private bool m_initialized;
  private UIButton m_disposeDirt;
  private UIButton m_buyDirt;
  private UISprite m_loadingBuy;
  private UISprite m_loadingDispose;

  protected override void Start()
  {
    base.Start();
    this.m_loadingBuy = this.Find<UISprite>("LoadingBuy");
    this.m_loadingDispose = this.Find<UISprite>("LoadingDispose");
    this.m_buyDirt = this.Find<UIButton>("BuyDirt");
    this.m_disposeDirt = this.Find<UIButton>("DisposeDirt");
    this.m_Gradient = this.Find<UITextureSprite>("Gradient");
    this.m_DirtMeter = this.Find<UIProgressBar>("DirtMeter");
    this.m_DirtMeterLabel = this.Find<UILabel>("DirtAvailability");
    // The meter layout is rechecked each time the panel's visibility changes.
    this.component.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(this.OnVisChanged);
    // When IsUnlimitedSoilModLoaded reports true, the buy and dispose buttons and their loading
    // spinners are all hidden.
    if (!LandscapingInfoPanel.IsUnlimitedSoilModLoaded())
      return;
    this.m_buyDirt.isVisible = false;
    this.m_disposeDirt.isVisible = false;
    this.m_loadingBuy.isVisible = false;
    this.m_loadingDispose.isVisible = false;
  }

  private void OnVisChanged(UIComponent component, bool value)
  {
    // Hiding the panel changes nothing; only showing it reruns the layout choice.
    if (!value)
      return;
    DistrictTool tool = ToolsModifierControl.GetTool<DistrictTool>();
    if (tool == ToolsModifierControl.GetCurrentTool<DistrictTool>())
    {
      this.m_DirtMeter.isVisible = true;
      this.m_DirtMeterLabel.isVisible = true;
      component.height = (float) this.kHeightWithSoilMeter;
    }
    else
    {
      this.m_DirtMeter.isVisible = false;
      this.m_DirtMeterLabel.isVisible = false;
      component.height = (float) this.kHeightWithoutSoilMeter;
    }
  }

  protected override void UpdatePanel()
  {
    if (!this.m_initialized)
    {
      if (Singleton<LoadingManager>.exists)
      {
        if (Singleton<LoadingManager>.instance.m_loadingComplete)
        {
          if (Singleton<InfoManager>.exists)
          {
            this.m_Gradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
            this.m_Gradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int) InfoManager.InfoMode.TerrainHeight].m_inactiveColor);
            this.m_Gradient.renderMaterial.SetFloat("_Step", 0.1666667f);
            this.m_Gradient.renderMaterial.SetFloat("_Scalar", 1.2f);
            this.m_Gradient.renderMaterial.SetFloat("_Offset", 0.0f);
          }
        }
        else
          return;
      }
      // Only an incomplete load makes this retry. If InfoManager is missing, the gradient keeps
      // its material values and the panel is still marked initialized.
      this.m_initialized = true;
    }
  }

  private void Update()
  {
    base.Update();
    // Skipped until initialization is done, and while the panel is hidden or disabled.
    if (!this.m_initialized || !this.component.isVisible || !this.component.isEnabled)
      return;
    // The meter shows DirtBuffer as a fraction of TerrainManager.DIRT_CAPACITY, so a buffer of 524288 reads 0.5. During
    // an animation the meter is left to the animator.
    if (!this.m_AnimatingDirtMeter)
      this.m_DirtMeter.value = (float) Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY;
    if (Singleton<TerrainManager>.exists && !this.m_AnimatingDirtMeter)
    {
      int disposePrice;
      int buyPrice;
      int disposeTargetLevel;
      // Each Get...SoilPrice call returns whether the trade is possible, which becomes the
      // button's enabled state. It also fills in the price and the soil level the buffer would be
      // set to.
      this.m_disposeDirt.isEnabled = Singleton<TerrainManager>.instance.GetDisposeSoilPrice(out disposePrice, out disposeTargetLevel);
      int buyTargetLevel;
      this.m_buyDirt.isEnabled = Singleton<TerrainManager>.instance.GetBuySoilPrice(out buyPrice, out buyTargetLevel);
      string cost = LocaleFormatter.FormatCost(disposePrice, false);
      // The amount is the buffer difference divided by 10000 and truncated. A buffer of 600000
      // with a dispose target of 400000 shows 20.
      int amount = (Singleton<TerrainManager>.instance.DirtBuffer - disposeTargetLevel) / 10000;
      // A disabled button gets an empty tooltip instead of an amount and a cost.
      this.m_disposeDirt.tooltip = this.m_disposeDirt.isEnabled ? LocaleFormatter.FormatGeneric("SOIL_DISPOSE", (object) amount) + Environment.NewLine + cost : string.Empty;
      cost = LocaleFormatter.FormatCost(buyPrice, false);
      amount = (buyTargetLevel - Singleton<TerrainManager>.instance.DirtBuffer) / 10000;
      this.m_buyDirt.tooltip = this.m_buyDirt.isEnabled ? LocaleFormatter.FormatGeneric("SOIL_BUY", (object) amount) + Environment.NewLine + cost : string.Empty;
    }
    else
    {
      // Reached while the meter animates or when no TerrainManager exists, so no trade can start
      // mid-animation.
      this.m_disposeDirt.isEnabled = false;
      this.m_buyDirt.isEnabled = false;
    }
  }

  public void OnDisposeDirt()
  {
    int price;
    int targetSoilLevel;
    // The out values are filled whether or not the trade is allowed, and the animation below runs
    // in both cases. Only the charge and the new buffer level depend on the result.
    if (Singleton<TerrainManager>.instance.GetDisposeSoilPrice(out price, out targetSoilLevel))
    {
      // The FetchResource charge and the new DirtBuffer value are applied together inside one
      // queued simulation action.
      Singleton<SimulationManager>.instance.AddAction((Action) (() =>
      {
        Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Landscaping, price, ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None);
        Singleton<TerrainManager>.instance.DirtBuffer = targetSoilLevel;
      }));
    }
    this.m_disposeDirt.tooltipBox.Hide();
    // Animates from the buffer value read here to the target, both expressed as fractions of
    // DIRT_CAPACITY.
    this.StartProgressAnimation(this.m_disposeDirt, this.m_loadingDispose, this.m_DirtMeter, (float) Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY, (float) targetSoilLevel / TerrainManager.DIRT_CAPACITY);
  }

  public void OnBuyDirt()
  {
    int price;
    int targetSoilLevel;
    if (Singleton<TerrainManager>.instance.GetBuySoilPrice(out price, out targetSoilLevel))
    {
      Singleton<SimulationManager>.instance.AddAction((Action) (() =>
      {
        Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Landscaping, price, ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None);
        Singleton<TerrainManager>.instance.DirtBuffer = targetSoilLevel;
      }));
    }
    this.m_buyDirt.tooltipBox.Hide();
    this.StartProgressAnimation(this.m_buyDirt, this.m_loadingBuy, this.m_DirtMeter, (float) Singleton<TerrainManager>.instance.DirtBuffer / TerrainManager.DIRT_CAPACITY, (float) targetSoilLevel / TerrainManager.DIRT_CAPACITY);
  }

  public void StartProgressAnimation(UIButton button, UISprite progressSprite, UIProgressBar progressBar, float startValue, float targetValue)
  {
    // The duration grows with the distance covered: going from 0.5 to 0.2 gives 0.3 × 1.1 = 0.33.
    float num = Mathf.Abs(targetValue - startValue) * 1.1f;
    // The spinner turns one way when the meter falls, as in a disposal, and the other way when it
    // rises.
    int turnFactor = (double) targetValue < (double) startValue ? 1 : -1;
    // The button stays hidden and m_AnimatingDirtMeter stays set until the completion callback
    // runs. This keeps Update from overwriting the meter or enabling trades in the meantime.
    button.isVisible = false;
    this.m_AnimatingDirtMeter = true;
    ValueAnimator.Animate("DirtMeterAnimation", (Action<float>) (val =>
    {
      progressBar.value = val;
      // The spinner angle is the meter value times 400 degrees, so a meter at 0.25 is turned 100
      // degrees.
      progressSprite.transform.rotation = Quaternion.Euler(0.0f, 0.0f, val * 400f * (float) turnFactor);
    }), new AnimatedFloat(startValue, targetValue, num, EasingType.QuadEaseOut), (Action) (() =>
    {
      button.isVisible = true;
      this.m_AnimatingDirtMeter = false;
    }));
  }
}
