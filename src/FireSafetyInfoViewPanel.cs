/*
 * Shows the city's fire hazard total as a percentage on a slider and a label, and colors the rate,
 * safety and coverage legend gradients. Start caches the controls. UpdatePanel colors them once
 * after loading and then refreshes the reading on every update.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;

public class FireSafetyInfoViewPanel : InfoViewPanel
{
	protected override void Start()
	{
		base.Start();
		this.m_SafetyMeter = base.Find<UISlider>("SafetyMeter");
		this.m_RateGradient = base.Find<UITextureSprite>("RateGradient");
		this.m_CoverageGradient = base.Find<UITextureSprite>("CoverageGradient");
		this.m_SafetyGradient = base.Find<UITextureSprite>("SafetyGradient");
		this.m_SafetyLabel = base.Find<UILabel>("SafetyLabel");
	}

	protected override void UpdatePanel()
	{
		if (!this.m_initialized)
		{
			// While the loading manager exists but loading is unfinished, the method returns
			// before the reading and retries on the next update. With no loading manager,
			// initialization is marked done without any coloring.
			if (Singleton<LoadingManager>.exists)
			{
				if (Singleton<LoadingManager>.instance.m_loadingComplete)
				{
					UISprite uISprite = base.Find<UISprite>("ColorActive");
					UISprite uISprite2 = base.Find<UISprite>("ColorInactive");
					if (Singleton<InfoManager>.exists)
					{
						uISprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[18].m_activeColor;
						uISprite2.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[18].m_inactiveColor;
						this.m_RateGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[18].m_targetColor);
						this.m_RateGradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[18].m_negativeColor);
						// The safety gradient reuses the rate gradient's colors, so this copy must
						// follow the two SetColor calls above.
						this.m_SafetyGradient.renderMaterial.CopyPropertiesFromMaterial(this.m_RateGradient.renderMaterial);
					}
					if (Singleton<CoverageManager>.exists)
					{
						this.m_CoverageGradient.renderMaterial.SetColor("_ColorA", Singleton<CoverageManager>.instance.m_properties.m_badCoverage);
						this.m_CoverageGradient.renderMaterial.SetColor("_ColorB", Singleton<CoverageManager>.instance.m_properties.m_goodCoverage);
					}
				}
				else
				{
					return;
				}
			}
			this.m_initialized = true;
		}
		// The value stays 0 if the resource manager is missing. The total is clamped, so for
		// example 130 becomes 100, keeping both the label and the meter within 0–100.
		int num = 0;
		if (Singleton<ImmaterialResourceManager>.exists)
		{
			Singleton<ImmaterialResourceManager>.instance.CheckTotalResource(ImmaterialResourceManager.Resource.FireHazard, out num);
		}
		num = Mathf.Clamp(num, 0, 100);
		this.m_SafetyLabel.text = Locale.Get("INFO_FIRE_SAFETY") + " - " + num + "%";
		this.m_SafetyMeter.value = (float)num;
	}

	private UISlider m_SafetyMeter;

	private UILabel m_SafetyLabel;

	private UITextureSprite m_RateGradient;

	private UITextureSprite m_CoverageGradient;

	private UITextureSprite m_SafetyGradient;

	private bool m_initialized;
}
