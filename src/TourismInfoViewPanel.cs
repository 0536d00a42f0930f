/*
 * Fills the tourism info view. On every update it syncs the tab strip with InfoManager's sub-mode
 * and shows the tourist total with its split across three tourist data sets of district 0. When
 * ImmaterialResourceManager exists, it also shows the city's tourism attractiveness and, if the
 * Campus DLC is owned, the exchange student bonus. Tab clicks change the InfoManager sub-mode. The
 * three gradients are coloured once, after loading completes and InfoManager exists.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework;

public class TourismInfoViewPanel : InfoViewPanel
{
  private UILabel m_exchangeStudentChartTitle;
  private UIRadialChart m_exchangeStudentChart;
  private UIPanel m_exchangeStudentData;
  private bool m_initialized;
  private UILabel m_TouristsTotal;
  private UIRadialChart m_TouristWealthChart;
  private UISlider m_attractivitySlider;
  private UILabel m_attractivityLabel;

  protected override void Start()
  {
    // These three controls are found before base.Start() runs, unlike the others, which are found
    // after it.
    this.m_exchangeStudentChartTitle = this.Find<UILabel>("ExchangeStudentChartTitle");
    this.m_exchangeStudentChart = this.Find<UIRadialChart>("ExchangeStudentChart");
    this.m_exchangeStudentData = this.Find<UIPanel>("ExchangeStudentData");
    base.Start();
    ((UIComponent) this.m_Tabstrip).eventSelectedIndexChanged += (PropertyChangedEventHandler<int>) ((sender, id) =>
    {
      if (Singleton<InfoManager>.exists)
      {
        // A tab that differs from the pending sub-mode sets OverrideInfoMode. The main mode stays
        // NextMode, and only the sub-mode follows the tab index.
        if ((InfoManager.SubInfoMode) id != Singleton<InfoManager>.instance.NextSubMode)
          ToolBase.OverrideInfoMode = true;
        Singleton<InfoManager>.instance.SetCurrentMode(Singleton<InfoManager>.instance.NextMode, (InfoManager.SubInfoMode) id);
      }
    });
    this.m_TouristsTotal = this.Find<UILabel>("TouristsTotal");
    this.m_TouristWealthChart = this.Find<UIRadialChart>("TouristWealthChart");
    this.m_attractivitySlider = this.Find<UISlider>("AttractivenessMeter");
    this.m_attractivityLabel = this.Find<UILabel>("AttractivenessValue");
  }

  protected override void UpdatePanel()
  {
    // Retries on each update until loading is complete and InfoManager exists; after that the
    // gradients are never recoloured.
    if (!this.m_initialized && Singleton<LoadingManager>.exists && (Singleton<LoadingManager>.instance.m_loadingComplete && Singleton<InfoManager>.exists))
    {
      UITextureSprite uiTextureSprite1 = this.Find<UITextureSprite>("TourismGradient");
      uiTextureSprite1.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_neutralColor);
      uiTextureSprite1.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[34].m_activeColorB);
      uiTextureSprite1.renderMaterial.SetColor("_ColorC", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[34].m_targetColor);
      uiTextureSprite1.renderMaterial.SetFloat("_Step", 0.02f);
      uiTextureSprite1.renderMaterial.SetFloat("_Scalar", 1.1f);
      uiTextureSprite1.renderMaterial.SetFloat("_Offset", 0.0f);
      UITextureSprite uiTextureSprite2 = this.Find<UITextureSprite>("AttractivenessGradient");
      uiTextureSprite2.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_neutralColor);
      uiTextureSprite2.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[34].m_negativeColor);
      uiTextureSprite2.renderMaterial.SetColor("_ColorC", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[34].m_activeColor);
      uiTextureSprite2.renderMaterial.SetFloat("_Step", 0.02f);
      uiTextureSprite2.renderMaterial.SetFloat("_Scalar", 1.1f);
      uiTextureSprite2.renderMaterial.SetFloat("_Offset", 0.0f);
      UITextureSprite uiTextureSprite3 = this.Find<UITextureSprite>("CityAttractivenessGradient");
      uiTextureSprite3.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[32].m_targetColor);
      uiTextureSprite3.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[32].m_negativeColor);
      ((UIComponent) this.m_exchangeStudentData).isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
      ((UIComponent) this.component).FitChildrenVertically();
      // The exchange student block is shown only when the Campus DLC is owned, and the panel is
      // refitted to its children just before this, so its height matches that choice.
      this.m_initialized = true;
    }
    if (Singleton<InfoManager>.exists)
      this.m_Tabstrip.selectedIndex = (int) Singleton<InfoManager>.instance.NextSubMode;
    // Tourist counts are read from the district at index 0 of the district buffer and summed for
    // the total label.
    Array8<District> districts1 = Singleton<DistrictManager>.instance.m_districts;
    int averageCount1 = (int) districts1.m_buffer[0].m_tourist1Data.m_averageCount;
    int averageCount2 = (int) districts1.m_buffer[0].m_tourist2Data.m_averageCount;
    int averageCount3 = (int) districts1.m_buffer[0].m_tourist3Data.m_averageCount;
    int num = averageCount1 + averageCount2 + averageCount3;
    ((UITextComponent) this.m_TouristsTotal).text = StringUtils.SafeFormat(Locale.Get(((UITextComponent) this.m_TouristsTotal).localeID), (object) num);
    // Each slice is that count's share of the total as a whole percent, rounded up by GetValue.
    this.m_TouristWealthChart.SetValues(new int[3]
    {
      TourismInfoViewPanel.GetValue(averageCount1, num),
      TourismInfoViewPanel.GetValue(averageCount2, num),
      TourismInfoViewPanel.GetValue(averageCount3, num)
    });
    // Without ImmaterialResourceManager the update ends here, leaving the attractiveness and
    // exchange student displays at their last values.
    if (!Singleton<ImmaterialResourceManager>.exists)
      return;
    int num1 = Singleton<ImmaterialResourceManager>.instance.CheckActualTourismResource();
    this.m_attractivitySlider.value = (float) num1;
    this.m_attractivityLabel.text = LocaleFormatter.FormatPercentage(num1);
    if (!SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
      return;
    // The bonus is used as a fraction. A bonus of 0.25 gives chart slices of 0.25 and 0.75 and a
    // title formatted with P0, which scales by 100 and shows no decimals.
    float num2 = (float) Singleton<ImmaterialResourceManager>.instance.CheckExchangeStudentAttractivenessBonus();
    this.m_exchangeStudentChart.SetValues(new float[2]{ num2, 1f - num2 });
    ((UITextComponent) this.m_exchangeStudentChartTitle).text = LocaleFormatter.FormatGeneric("INFO_CONNECTIONS_EXCHANGESTUDENTS_TITLE", (object) num2.ToString("P0"));
  }

  private static int GetValue(int value, int total)
  {
    // A total of 0 gives 0.
    if (total == 0)
      return 0;
    // Because shares are rounded up they can add past 100. Counts of 1, 1 and 1 give 33.33 each,
    // and each is shown as 34.
    float f = (float) value / (float) total;
    return Mathf.CeilToInt(f * 100f);
  }
}
