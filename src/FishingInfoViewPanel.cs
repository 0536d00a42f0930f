/*
 * Sets up the fishing info view legend. Water-type swatches take their colors from the natural
 * resource properties, while the active and inactive swatches and a gradient take theirs from the
 * info properties. The fish type row is shown only in the default sub mode. Start caches the
 * controls, OnInfoModeChanged toggles the row, and UpdatePanel does nothing after its one-time
 * color setup. The panel is subscribed to locale changes only while it is enabled.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;


public class FishingInfoViewPanel : InfoViewPanel
{
	protected override void Start()
	{
		base.Start();
		this.m_colorDeepFlowing = base.Find<UISprite>("ColorDeepFlowing");
		this.m_colorDeepStill = base.Find<UISprite>("ColorDeepStill");
		this.m_colorShallowFlowing = base.Find<UISprite>("ColorShallowFlowing");
		this.m_colorShallowStill = base.Find<UISprite>("ColorShallowStill");
		this.m_FishTypeRow = base.Find<UIPanel>("FishTypeRow");
	}

	protected override void OnInfoModeChanged(InfoManager.InfoMode mode, InfoManager.SubInfoMode subMode)
	{
		base.OnInfoModeChanged(mode, subMode);
		// Skips the visibility toggle while the cached row is null.
		if (this.m_FishTypeRow != null)
		{
			this.m_FishTypeRow.isVisible = (subMode == InfoManager.SubInfoMode.Default);
		}
	}

	private void OnEnable()
	{
		LocaleManager.eventLocaleChanged += new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
	}

	private void OnDisable()
	{
		// A new delegate for the same method and instance compares equal, so this removes the
		// handler added in OnEnable.
		LocaleManager.eventLocaleChanged -= new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
	}

	private void OnLocaleChanged()
	{
	}

	protected override void UpdatePanel()
	{
		// Without a loading manager the setup is skipped entirely and m_initialized stays false.
		// The early returns below also leave it false, so setup is retried on each update until
		// loading is complete and both managers exist.
		if (!this.m_initialized && Singleton<LoadingManager>.exists)
		{
			if (Singleton<LoadingManager>.instance.m_loadingComplete)
			{
				UISprite uISprite = base.Find<UISprite>("ColorActive");
				UISprite uISprite2 = base.Find<UISprite>("ColorInactive");
				UITextureSprite uITextureSprite = base.Find<UITextureSprite>("Gradient");
				if (Singleton<InfoManager>.exists && Singleton<NaturalResourceManager>.exists)
				{
					uISprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[27].m_activeColor;
					uISprite2.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[27].m_inactiveColor;
					this.m_colorShallowStill.color = Singleton<NaturalResourceManager>.instance.m_properties.m_fishColorShallowStill;
					this.m_colorShallowFlowing.color = Singleton<NaturalResourceManager>.instance.m_properties.m_fishColorShallowFlowing;
					this.m_colorDeepStill.color = Singleton<NaturalResourceManager>.instance.m_properties.m_fishColorDeepStill;
					this.m_colorDeepFlowing.color = Singleton<NaturalResourceManager>.instance.m_properties.m_fishColorDeepFlowing;
					uITextureSprite.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
					uITextureSprite.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[9].m_activeColor);
					// The gradient runs from the neutral color to another mode's active color,
					// with a step of one sixth, a scalar of 1.2 and no offset.
					uITextureSprite.renderMaterial.SetFloat("_Step", 0.16666667f);
					uITextureSprite.renderMaterial.SetFloat("_Scalar", 1.2f);
					uITextureSprite.renderMaterial.SetFloat("_Offset", 0f);
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}
			this.OnLocaleChanged();
			this.m_initialized = true;
		}
	}

	private UISprite m_colorDeepFlowing;

	private UISprite m_colorDeepStill;

	private UISprite m_colorShallowFlowing;

	private UISprite m_colorShallowStill;

	private UIPanel m_FishTypeRow;

	private bool m_initialized;
}
