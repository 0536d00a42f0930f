/*
 * Draws the outside-connections info view: two radial charts and total labels for imported and
 * exported goods, with legend swatches coloured to match the chart slices. Start finds the child
 * controls and hooks the tab strip so that choosing a tab switches the InfoManager sub-mode. Each
 * UpdatePanel first waits for loading to finish, then colours the legends and slices once and
 * shows or hides the DLC legend rows. After that, every call reads the import and export averages
 * from entry 0 of the district buffer and turns them into totals and per-slice percentages.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ColossalFramework.Plugins;
using UnityEngine;

public class OutsideConnectionsInfoViewPanel : InfoViewPanel
{
	/// <summary>
	/// This panel and the two below are found in Start and are shown or hidden once during the
	/// first completed UpdatePanel: both mail panels follow IndustryDLC ownership and the fish
	/// panel follows UrbanDLC ownership.
	/// </summary>
	private UIPanel m_resourceLegendMail2;

	private UIPanel m_resourceLegendMail;

	private UIPanel m_resourceLegendFish;

	private UILabel m_TotalImport;

	/// <summary>
	/// Six slices, in legend order: oil, ore, forestry, goods, agriculture, mail. SetupImportLegend
	/// colours them and UpdatePanel fills them in that order.
	/// </summary>
	private UIRadialChart m_ImportChart;

	private UILabel m_TotalExport;

	/// <summary>
	/// Seven slices: the six import categories in the same order, plus fish as slice 6.
	/// </summary>
	private UIRadialChart m_ExportChart;

	/// <summary>
	/// Set once the one-time legend and DLC setup has run, or when there is no LoadingManager to
	/// wait on.
	/// </summary>
	private bool m_initialized;

	protected override void Start()
	{
		base.Start();
		// The tab index is cast straight to InfoManager.SubInfoMode, so the tab order must match
		// that enum's order.
		m_Tabstrip.eventSelectedIndexChanged += delegate(UIComponent sender, int id)
		{
			if (Singleton<InfoManager>.exists)
			{
				// The override flag is raised only when the chosen tab differs from the pending
				// sub-mode. If UpdatePanel's own selectedIndex write raises this handler, id
				// already equals NextSubMode, so the flag stays unset.
				if (id != (int)Singleton<InfoManager>.instance.NextSubMode)
				{
					ToolBase.OverrideInfoMode = true;
				}
				Singleton<InfoManager>.instance.SetCurrentMode(Singleton<InfoManager>.instance.NextMode, (InfoManager.SubInfoMode)id);
			}
		};
		// These lookups fill fields that UpdatePanel and both Setup methods use, so Start has to
		// run before them.
		m_TotalImport = Find<UILabel>("ImportTotal");
		m_ImportChart = Find<UIRadialChart>("ImportChart");
		m_TotalExport = Find<UILabel>("ExportTotal");
		m_ExportChart = Find<UIRadialChart>("ExportChart");
		m_resourceLegendMail2 = Find<UIPanel>("ResourceLegendMail2");
		m_resourceLegendMail = Find<UIPanel>("ResourceLegendMail");
		m_resourceLegendFish = Find<UIPanel>("ResourceLegendFish");
	}

	/// <summary>
	/// Each legend swatch takes a colour from the TransferManager's resource colour table, and the
	/// matching chart slice then copies that swatch colour. If TransferManager does not exist,
	/// nothing is coloured, but the Find calls still run.
	/// </summary>
	private void SetupImportLegend()
	{
		UIPanel uIPanel = Find<UIPanel>("ImportLegend");
		UISprite uISprite = uIPanel.Find<UISprite>("OilColor");
		UISprite uISprite2 = uIPanel.Find<UISprite>("OreColor");
		UISprite uISprite3 = uIPanel.Find<UISprite>("ForestryColor");
		UISprite uISprite4 = uIPanel.Find<UISprite>("GoodsColor");
		UISprite uISprite5 = uIPanel.Find<UISprite>("AgricultureColor");
		UISprite uISprite6 = uIPanel.Find<UISprite>("MailColor");
		if (Singleton<TransferManager>.exists)
		{
			uISprite.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[13];
			uISprite2.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[14];
			uISprite3.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[15];
			uISprite4.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[17];
			uISprite5.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[16];
			uISprite6.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[94];
			// Inner and outer colours are set to the same value, so each slice is a solid colour
			// and matches its legend swatch.
			UIRadialChart.SliceSettings slice = m_ImportChart.GetSlice(0);
			Color32 outterColor = uISprite.color;
			slice.innerColor = outterColor;
			slice.outterColor = outterColor;
			UIRadialChart.SliceSettings slice2 = m_ImportChart.GetSlice(1);
			outterColor = uISprite2.color;
			slice2.innerColor = outterColor;
			slice2.outterColor = outterColor;
			UIRadialChart.SliceSettings slice3 = m_ImportChart.GetSlice(2);
			outterColor = uISprite3.color;
			slice3.innerColor = outterColor;
			slice3.outterColor = outterColor;
			UIRadialChart.SliceSettings slice4 = m_ImportChart.GetSlice(3);
			outterColor = uISprite4.color;
			slice4.innerColor = outterColor;
			slice4.outterColor = outterColor;
			UIRadialChart.SliceSettings slice5 = m_ImportChart.GetSlice(4);
			outterColor = uISprite5.color;
			slice5.innerColor = outterColor;
			slice5.outterColor = outterColor;
			UIRadialChart.SliceSettings slice6 = m_ImportChart.GetSlice(5);
			outterColor = uISprite6.color;
			slice6.innerColor = outterColor;
			slice6.outterColor = outterColor;
		}
	}

	/// <summary>
	/// Same as SetupImportLegend, with a seventh swatch and slice for fish.
	/// </summary>
	private void SetupExportLegend()
	{
		UIPanel uIPanel = Find<UIPanel>("ExportLegend");
		UISprite uISprite = uIPanel.Find<UISprite>("OilColor");
		UISprite uISprite2 = uIPanel.Find<UISprite>("OreColor");
		UISprite uISprite3 = uIPanel.Find<UISprite>("ForestryColor");
		UISprite uISprite4 = uIPanel.Find<UISprite>("GoodsColor");
		UISprite uISprite5 = uIPanel.Find<UISprite>("AgricultureColor");
		UISprite uISprite6 = uIPanel.Find<UISprite>("MailColor");
		UISprite uISprite7 = uIPanel.Find<UISprite>("FishColor");
		if (Singleton<TransferManager>.exists)
		{
			uISprite.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[13];
			uISprite2.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[14];
			uISprite3.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[15];
			uISprite4.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[17];
			uISprite5.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[16];
			uISprite6.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[94];
			// The fish swatch colours slice 6, the one slice the import chart does not have.
			uISprite7.color = Singleton<TransferManager>.instance.m_properties.m_resourceColors[108];
			UIRadialChart.SliceSettings slice = m_ExportChart.GetSlice(0);
			Color32 outterColor = uISprite.color;
			slice.innerColor = outterColor;
			slice.outterColor = outterColor;
			UIRadialChart.SliceSettings slice2 = m_ExportChart.GetSlice(1);
			outterColor = uISprite2.color;
			slice2.innerColor = outterColor;
			slice2.outterColor = outterColor;
			UIRadialChart.SliceSettings slice3 = m_ExportChart.GetSlice(2);
			outterColor = uISprite3.color;
			slice3.innerColor = outterColor;
			slice3.outterColor = outterColor;
			UIRadialChart.SliceSettings slice4 = m_ExportChart.GetSlice(3);
			outterColor = uISprite4.color;
			slice4.innerColor = outterColor;
			slice4.outterColor = outterColor;
			UIRadialChart.SliceSettings slice5 = m_ExportChart.GetSlice(4);
			outterColor = uISprite5.color;
			slice5.innerColor = outterColor;
			slice5.outterColor = outterColor;
			UIRadialChart.SliceSettings slice6 = m_ExportChart.GetSlice(5);
			outterColor = uISprite6.color;
			slice6.innerColor = outterColor;
			slice6.outterColor = outterColor;
			UIRadialChart.SliceSettings slice7 = m_ExportChart.GetSlice(6);
			outterColor = uISprite7.color;
			slice7.innerColor = outterColor;
			slice7.outterColor = outterColor;
		}
	}

	/// <summary>
	/// Percentage rounded up, e.g. 1 of 3 gives 34. Because each share rounds up, the slices can
	/// sum to more than 100. A total of 0 gives 0.
	/// </summary>
	private static int GetValue(int value, int total)
	{
		if (total == 0)
		{
			return 0;
		}
		float num = (float)value / (float)total;
		return Mathf.CeilToInt(num * 100f);
	}

	/// <summary>
	/// Sets up the legends once, keeps the tab strip in step with the InfoManager, and then
	/// recomputes both charts on every call.
	/// </summary>
	protected override void UpdatePanel()
	{
		if (!m_initialized)
		{
			if (Singleton<LoadingManager>.exists)
			{
				if (Singleton<LoadingManager>.instance.m_loadingComplete)
				{
					SetupImportLegend();
					SetupExportLegend();
				}
				else
				{
					// While loading is incomplete, the method returns before reaching the tab or
					// chart updates, so the panel is left as it was until loading finishes.
					return;
				}
				m_resourceLegendMail.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
				m_resourceLegendMail2.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
				m_resourceLegendFish.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
			}
			// If no LoadingManager exists, this is still reached, so the legends are never
			// coloured and the DLC rows keep their default visibility.
			m_initialized = true;
		}
		if (Singleton<InfoManager>.exists)
		{
			m_Tabstrip.selectedIndex = (int)Singleton<InfoManager>.instance.NextSubMode;
		}
		DistrictManager instance = Singleton<DistrictManager>.instance;
		// Adding 99 and then dividing by 100 rounds up to whole hundreds, e.g. 250 becomes 349 /
		// 100 = 3, 1 becomes 1, and 0 stays 0.
		int num = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageAgricultural + 99u) / 100;
		int num2 = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageForestry + 99u) / 100;
		int num3 = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageGoods + 99u) / 100;
		int num4 = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageOil + 99u) / 100;
		int num5 = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageOre + 99u) / 100;
		int num6 = (int)(instance.m_districts.m_buffer[0].m_importData.m_averageMail + 99u) / 100;
		// The total is the sum of the rounded values, so each slice share is measured against the
		// same figure that the label shows.
		int num7 = num + num2 + num3 + num4 + num5 + num6;
		m_TotalImport.text = StringUtils.SafeFormat(Locale.Get(m_TotalImport.localeID), num7);
		// The argument order (oil, ore, forestry, goods, agriculture, mail) must match the slice
		// colours set in SetupImportLegend. When the total is 0, every slice gets 0.
		m_ImportChart.SetValues(GetValue(num4, num7), GetValue(num5, num7), GetValue(num2, num7), GetValue(num3, num7), GetValue(num, num7), GetValue(num6, num7));
		int num8 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageAgricultural + 99u) / 100;
		int num9 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageForestry + 99u) / 100;
		int num10 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageGoods + 99u) / 100;
		int num11 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageOil + 99u) / 100;
		int num12 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageOre + 99u) / 100;
		int num13 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageMail + 99u) / 100;
		int num14 = (int)(instance.m_districts.m_buffer[0].m_exportData.m_averageFish + 99u) / 100;
		// The export total also includes fish, which the import side lacks.
		int num15 = num8 + num9 + num10 + num11 + num12 + num13 + num14;
		m_TotalExport.text = StringUtils.SafeFormat(Locale.Get(m_TotalExport.localeID), num15);
		// Fish is passed last, to match slice 6 coloured in SetupExportLegend.
		m_ExportChart.SetValues(GetValue(num11, num15), GetValue(num12, num15), GetValue(num9, num15), GetValue(num10, num15), GetValue(num8, num15), GetValue(num13, num15), GetValue(num14, num15));
	}
}
