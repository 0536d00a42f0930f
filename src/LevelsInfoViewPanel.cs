/*
 * Shows the share of buildings at each level for residential (5 levels) and for commercial, office
 * and industrial (3 each) as radial charts. Start caches the charts. The first UpdatePanel after
 * loading completes colours every slice and legend gradient once, blending the info view's neutral
 * colour toward a zone colour. Every call then fills new level arrays from district 0 and pushes
 * them to the charts.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class LevelsInfoViewPanel : InfoViewPanel
{
	private UIRadialChart m_ResidentialChart;

	private UIRadialChart m_CommercialChart;

	private UIRadialChart m_OfficesChart;

	private UIRadialChart m_IndustrialChart;

	/// <summary>
	/// Set after the first pass past loading, even when InfoManager or ZoneManager is absent, in
	/// which case the colours are never applied.
	/// </summary>
	private bool m_initialized;

	protected override void Start()
	{
		base.Start();
		this.m_ResidentialChart = base.Find<UIRadialChart>("ResidentialChart");
		this.m_CommercialChart = base.Find<UIRadialChart>("CommercialChart");
		this.m_OfficesChart = base.Find<UIRadialChart>("OfficesChart");
		this.m_IndustrialChart = base.Find<UIRadialChart>("IndustrialChart");
	}

	protected override void UpdatePanel()
	{
		if (!this.m_initialized)
		{
			// While loading is still running, the panel returns without touching the charts;
			// nothing is cached until a later call gets past this check.
			if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_loadingComplete)
			{
				return;
			}
			UITextureSprite residentialGradient = base.Find<UITextureSprite>("ResidentialGradient");
			UITextureSprite commercialGradient = base.Find<UITextureSprite>("CommercialGradient");
			UITextureSprite officesGradient = base.Find<UITextureSprite>("OfficesGradient");
			UITextureSprite industrialGradient = base.Find<UITextureSprite>("IndustrialGradient");
			if (Singleton<InfoManager>.exists && Singleton<ZoneManager>.exists)
			{
				residentialGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
				// The residential target colour is the midpoint of two zone colours, halved. The
				// multiply also halves alpha, which is why each slice resets alpha to 1.
				Color firstZoneColor = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[2];
				Color secondZoneColor = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[3];
				Color gradientColor = Color.Lerp(firstZoneColor, secondZoneColor, 0.5f) * 0.5f;
				for (int i = 0; i < 5; i++)
				{
					UIRadialChart.SliceSettings residentialSlice = this.m_ResidentialChart.GetSlice(i);
					// Slice i uses blend 0.2 + 0.2i, i.e. 0.2, 0.4, 0.6, 0.8, 1.0, so the highest
					// level gets the full target colour and no slice is pure neutral.
					Color residentialColor = Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, gradientColor, 0.2f + (float)i * 0.2f);
					residentialColor.a = 1f;
					residentialSlice.innerColor = residentialColor;
					residentialSlice.outterColor = residentialColor;
				}
				residentialGradient.renderMaterial.SetColor("_ColorB", gradientColor);
				// The legend runs over the same neutral-to-target pair, with a step of 0.2
				// matching the slice spacing.
				residentialGradient.renderMaterial.SetFloat("_Step", 0.2f);
				residentialGradient.renderMaterial.SetFloat("_Scalar", 1f);
				residentialGradient.renderMaterial.SetFloat("_Offset", 0.2f);
				commercialGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
				firstZoneColor = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[4];
				secondZoneColor = Singleton<ZoneManager>.instance.m_properties.m_zoneColors[5];
				// Commercial repeats the residential scheme with a different pair of zone colours
				// and three slices.
				gradientColor = Color.Lerp(firstZoneColor, secondZoneColor, 0.5f) * 0.5f;
				for (int j = 0; j < 3; j++)
				{
					UIRadialChart.SliceSettings commercialSlice = this.m_CommercialChart.GetSlice(j);
					// The blends are 0.333, 0.666 and 0.999, so the last slice is just short of
					// the full target colour.
					Color commercialColor = Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, gradientColor, 0.333f + (float)j * 0.333f);
					commercialColor.a = 1f;
					commercialSlice.innerColor = commercialColor;
					commercialSlice.outterColor = commercialColor;
				}
				commercialGradient.renderMaterial.SetColor("_ColorB", gradientColor);
				commercialGradient.renderMaterial.SetFloat("_Step", 0.33333334f);
				commercialGradient.renderMaterial.SetFloat("_Scalar", 1f);
				commercialGradient.renderMaterial.SetFloat("_Offset", 0.33f);
				officesGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
				// Offices use a single zone colour halved rather than a midpoint of two; the slice
				// loop below uses the same target.
				officesGradient.renderMaterial.SetColor("_ColorB", Singleton<ZoneManager>.instance.m_properties.m_zoneColors[7] * 0.5f);
				officesGradient.renderMaterial.SetFloat("_Step", 0.33333334f);
				officesGradient.renderMaterial.SetFloat("_Scalar", 1f);
				officesGradient.renderMaterial.SetFloat("_Offset", 0.33f);
				for (int k = 0; k < 3; k++)
				{
					UIRadialChart.SliceSettings officeSlice = this.m_OfficesChart.GetSlice(k);
					Color officeColor = Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<ZoneManager>.instance.m_properties.m_zoneColors[7] * 0.5f, 0.333f + (float)k * 0.333f);
					officeColor.a = 1f;
					officeSlice.innerColor = officeColor;
					officeSlice.outterColor = officeColor;
				}
				industrialGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
				// Industry follows the office scheme with its own zone colour.
				industrialGradient.renderMaterial.SetColor("_ColorB", Singleton<ZoneManager>.instance.m_properties.m_zoneColors[6] * 0.5f);
				industrialGradient.renderMaterial.SetFloat("_Step", 0.33333334f);
				industrialGradient.renderMaterial.SetFloat("_Scalar", 1f);
				industrialGradient.renderMaterial.SetFloat("_Offset", 0.33f);
				for (int l = 0; l < 3; l++)
				{
					UIRadialChart.SliceSettings industrialSlice = this.m_IndustrialChart.GetSlice(l);
					Color industrialColor = Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<ZoneManager>.instance.m_properties.m_zoneColors[6] * 0.5f, 0.333f + (float)l * 0.333f);
					industrialColor.a = 1f;
					industrialSlice.innerColor = industrialColor;
					industrialSlice.outterColor = industrialColor;
				}
			}
			this.m_initialized = true;
		}
		// Array lengths match the slice counts set up above: five for residential, three for the
		// others.
		int[] residentialLevels = new int[5];
		int[] commercialLevels = new int[3];
		int[] officeLevels = new int[3];
		int[] industrialLevels = new int[3];
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		// GetLevelPercentages fills each array in place before it is handed to its chart.
		districtManager.m_districts.m_buffer[0].m_residentialData.GetLevelPercentages(residentialLevels);
		districtManager.m_districts.m_buffer[0].m_commercialData.GetLevelPercentages(commercialLevels);
		districtManager.m_districts.m_buffer[0].m_industrialData.GetLevelPercentages(industrialLevels);
		districtManager.m_districts.m_buffer[0].m_officeData.GetLevelPercentages(officeLevels);
		this.m_ResidentialChart.SetValues(residentialLevels);
		this.m_CommercialChart.SetValues(commercialLevels);
		this.m_OfficesChart.SetValues(officeLevels);
		this.m_IndustrialChart.SetValues(industrialLevels);
	}
}
