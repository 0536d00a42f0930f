/*
 * Park maintenance info view. Start places the parks overview panel flush against this panel's
 * right edge, and a public handler shows that panel. UpdatePanel does one-time colouring once
 * loading is complete: two gradient materials and two swatches take their colours from the
 * coverage settings and from entry 33 of the info mode properties.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ColossalFramework.Plugins;
using UnityEngine;

public class ParkMaintenanceInfoViewPanel : InfoViewPanel
{
	private bool m_initialized;

	protected override void Start()
	{
		base.Start();
		ParksOverviewPanel parksOverviewPanel = UIView.library.Get<ParksOverviewPanel>("ParksOverviewPanel");
		if (parksOverviewPanel != null)
		{
			// The new position is this panel's absolute position shifted right by its width, so
			// the two panels sit side by side.
			parksOverviewPanel.SetPosition(base.component.absolutePosition + new Vector3(base.component.size.x, 0f, 0f));
		}
	}

	public void OnOpenParksOverviewPanel()
	{
		UIView.library.Show<ParksOverviewPanel>("ParksOverviewPanel");
	}

	/// <summary>
	/// Only does one-time setup. It returns early until loading completes, and if no LoadingManager
	/// exists it marks itself initialized without colouring anything.
	/// </summary>
	protected override void UpdatePanel()
	{
		if (!m_initialized)
		{
			if (Singleton<LoadingManager>.exists)
			{
				if (Singleton<LoadingManager>.instance.m_loadingComplete)
				{
					UITextureSprite uITextureSprite = Find<UITextureSprite>("CoverageGradient");
					UITextureSprite uITextureSprite2 = Find<UITextureSprite>("ConditionGradient");
					if (Singleton<CoverageManager>.exists)
					{
						uITextureSprite.renderMaterial.SetColor("_ColorA", Singleton<CoverageManager>.instance.m_properties.m_badCoverage);
						uITextureSprite.renderMaterial.SetColor("_ColorB", Singleton<CoverageManager>.instance.m_properties.m_goodCoverage);
						// The condition gradient runs from the negative colour (_ColorA) to the
						// target colour (_ColorB) of info mode entry 33.
						uITextureSprite2.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[33].m_negativeColor);
						uITextureSprite2.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[33].m_targetColor);
					}
					UISprite uISprite = Find<UISprite>("ColorActive");
					UISprite uISprite2 = Find<UISprite>("ColorInactive");
					uISprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[33].m_activeColor;
					uISprite2.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[33].m_inactiveColor;
				}
				else
				{
					return;
				}
			}
			m_initialized = true;
		}
	}
}
