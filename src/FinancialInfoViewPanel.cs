/*
 * Drives the financial info view. It keeps the tab strip and the InfoManager sub mode in step in
 * both directions. It styles two gradients, four legend swatches and two range labels from the
 * Financial mode properties. Colors are applied once after loading completes, while the tab index
 * and labels are refreshed on every panel update.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;

public class FinancialInfoViewPanel : InfoViewPanel
{
	protected override void Start()
	{
		base.Start();
		this.m_StockExchangeLow = base.Find<UILabel>("StockExchangeLow");
		this.m_StockExchangeHigh = base.Find<UILabel>("StockExchangeHigh");
		// A tab change switches to the pending mode with the tab index as sub mode. Only an index
		// that differs from the pending sub mode also sets the tool override flag, so the sync in
		// UpdatePanel does not trigger the override.
		this.m_Tabstrip.eventSelectedIndexChanged += delegate(UIComponent sender, int index)
		{
			if (Singleton<InfoManager>.exists)
			{
				if (index != (int)Singleton<InfoManager>.instance.NextSubMode)
				{
					ToolBase.OverrideInfoMode = true;
				}
				Singleton<InfoManager>.instance.SetCurrentMode(Singleton<InfoManager>.instance.NextMode, (InfoManager.SubInfoMode)index);
			}
		};
	}

	protected override void UpdatePanel()
	{
		// Materials and swatches are set once, on the first update after loading is complete.
		// Until then m_initialized stays false and this check repeats on each update.
		if (!this.m_initialized && Singleton<LoadingManager>.exists && Singleton<LoadingManager>.instance.m_loadingComplete)
		{
			UITextureSprite uITextureSprite = base.Find<UITextureSprite>("StockExchangeGradient");
			uITextureSprite.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_negativeColor);
			uITextureSprite.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_targetColor);
			UITextureSprite uITextureSprite2 = base.Find<UITextureSprite>("BankGradient");
			uITextureSprite2.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_negativeColorB);
			uITextureSprite2.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_targetColor);
			base.Find<UISprite>("ColorStockExchangeActive").color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_activeColor;
			base.Find<UISprite>("ColorStockExchangeInactive").color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_inactiveColor;
			base.Find<UISprite>("ColorBankActive").color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_activeColor;
			base.Find<UISprite>("ColorBankInactive").color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.Financial].m_inactiveColor;
			this.m_initialized = true;
		}
		if (Singleton<InfoManager>.exists)
		{
			// Mirrors the pending sub mode into the tab strip so that mode changes made elsewhere
			// show the matching tab.
			this.m_Tabstrip.selectedIndex = (int)Singleton<InfoManager>.instance.NextSubMode;
			// The scale labels run from 0 to StockExchangeAI.taxBonus, formatted into the
			// localized texts.
			this.m_StockExchangeLow.text = StringUtils.SafeFormat(Locale.Get("INFO_FINANCIAL_TAXBONUS_LOW"), 0);
			this.m_StockExchangeHigh.text = StringUtils.SafeFormat(Locale.Get("INFO_FINANCIAL_TAXBONUS_HIGH"), StockExchangeAI.taxBonus);
		}
	}

	private bool m_initialized;

	private UILabel m_StockExchangeLow;

	private UILabel m_StockExchangeHigh;
}
