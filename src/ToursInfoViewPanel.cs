/*
 * Fills the tours info view with resident and tourist passenger counts read from indices 10, 11
 * and 12 of TransportManager's passenger data. These are shown as walking tour, sightseeing bus
 * and balloon rows, plus resident and tourist totals. The first UpdatePanel call after loading
 * completes wires the detail buttons, colours the legends and row backgrounds from
 * TransportManager's colour tables and sets up the gradient; m_initialized keeps that from
 * repeating. The counts are rewritten on every update after that.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class ToursInfoViewPanel : InfoViewPanel
{
  /// <summary>
  /// There is one label per row and audience, plus the two totals. All are found by name in Start
  /// and rewritten in UpdatePanel.
  /// </summary>
  private UILabel m_WalkingTourCitizens;
  private UILabel m_WalkingTourTourists;
  private UILabel m_SightseeingBusCitizens;
  private UILabel m_SightseeingBusTourists;
  private UILabel m_BalloonCitizens;
  private UILabel m_BalloonTourists;
  private UILabel m_TotalCitizens;
  private UILabel m_TotalTourists;
  private bool m_initialized;

  protected override void Start()
  {
    base.Start();
    this.m_WalkingTourCitizens = this.Find<UILabel>("WalkingTourCitizens");
    this.m_WalkingTourTourists = this.Find<UILabel>("WalkingTourTourists");
    this.m_SightseeingBusCitizens = this.Find<UILabel>("SightseeingBusCitizens");
    this.m_SightseeingBusTourists = this.Find<UILabel>("SightseeingBusTourists");
    this.m_BalloonCitizens = this.Find<UILabel>("BalloonCitizens");
    this.m_BalloonTourists = this.Find<UILabel>("BalloonTourists");
    this.m_TotalCitizens = this.Find<UILabel>("TotalCitizens");
    this.m_TotalTourists = this.Find<UILabel>("TotalTourists");
  }

  private void OpenDetailPanel(int idx)
  {
    // Shows the PublicTransportDetailPanel from the UI library and switches it to the given tab.
    // It then places the panel beside this one, at this panel's absolute position shifted right by
    // its width.
    PublicTransportDetailPanel transportDetailPanel = UIView.library.Show<PublicTransportDetailPanel>("PublicTransportDetailPanel", true, false);
    transportDetailPanel.SetActiveTab(idx);
    transportDetailPanel.SetPosition(this.component.absolutePosition + new Vector3(this.component.size.x, 0.0f, 0.0f));
  }

  public void OpenDetailPanelDefaultTab()
  {
    // Opens tab 9, the same tab the walking tour detail button opens.
    this.OpenDetailPanel(9);
  }

  private void SetSpriteColor(UIPanel entry, Color col)
  {
    // The colour's own alpha is replaced with the panel's current opacity, so recolouring does not
    // change how transparent the row is.
    col.a = ((UIComponent) entry).opacity;
    ((UIComponent) entry).color = (Color32) col;
  }

  protected override void UpdatePanel()
  {
    // If LoadingManager is missing, setup is skipped and the panel is marked initialized. If
    // loading is only unfinished, the method returns before any counts are shown and retries on
    // the next update.
    if (!this.m_initialized)
    {
      if (Singleton<LoadingManager>.exists)
      {
        if (Singleton<LoadingManager>.instance.m_loadingComplete)
        {
          // Click handlers are added here instead of in Start, and because m_initialized blocks
          // this block afterwards, each button is subscribed only once.
          UIButton uiButton1 = this.Find<UIButton>("WalkingTourDetail");
          ((UIComponent) uiButton1).eventClick += (MouseEventHandler) ((c, r) =>
          {
            // The click is marked as used before the detail panel opens.
            r.Use();
            this.OpenDetailPanel(9);
          });
          UIButton uiButton2 = this.Find<UIButton>("SightseeingBusDetail");
          ((UIComponent) uiButton2).eventClick += (MouseEventHandler) ((c, r) =>
          {
            r.Use();
            this.OpenDetailPanel(10);
          });
          UIComponent uiComponent1 = this.Find("WalkingTourLegend");
          UIComponent uiComponent2 = this.Find("SightseeingBusLegend");
          UIComponent uiComponent3 = this.Find("BalloonLegend");
          UIPanel uiPanel1 = this.Find<UIPanel>("WalkingTourBackground");
          UIPanel uiPanel2 = this.Find<UIPanel>("SightseeingBusBackground");
          UIPanel uiPanel3 = this.Find<UIPanel>("BalloonBackground");
          // Legend swatches take the active and inactive colours, and row backgrounds the active
          // colour, at the same index as that row's passenger counts: 10 walking tour, 11
          // sightseeing bus, 12 balloon. The detail tabs are numbered 9 and 10, not by these
          // indices.
          if (Singleton<TransportManager>.exists)
          {
            ((UIComponent) uiComponent1.Find<UISprite>("ColorActive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_transportColors[10];
            ((UIComponent) uiComponent2.Find<UISprite>("ColorActive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_transportColors[11];
            ((UIComponent) uiComponent3.Find<UISprite>("ColorActive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_transportColors[12];
            ((UIComponent) uiComponent1.Find<UISprite>("ColorInactive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_inactiveColors[10];
            ((UIComponent) uiComponent2.Find<UISprite>("ColorInactive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_inactiveColors[11];
            ((UIComponent) uiComponent3.Find<UISprite>("ColorInactive")).color = (Color32) Singleton<TransportManager>.instance.m_properties.m_inactiveColors[12];
            this.SetSpriteColor(uiPanel1, (Color) Singleton<TransportManager>.instance.m_properties.m_transportColors[10]);
            this.SetSpriteColor(uiPanel2, (Color) Singleton<TransportManager>.instance.m_properties.m_transportColors[11]);
            this.SetSpriteColor(uiPanel3, (Color) Singleton<TransportManager>.instance.m_properties.m_transportColors[12]);
          }
          // The gradient takes its colours from InfoManager mode properties at index 32 and keeps
          // its material values if InfoManager does not exist.
          UITextureSprite uiTextureSprite = this.Find<UITextureSprite>("Gradient");
          if (Singleton<InfoManager>.exists)
          {
            uiTextureSprite.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_neutralColor);
            uiTextureSprite.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[32].m_activeColorB);
            uiTextureSprite.renderMaterial.SetColor("_ColorC", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[32].m_activeColor);
            uiTextureSprite.renderMaterial.SetFloat("_Step", 0.2222222f);
            uiTextureSprite.renderMaterial.SetFloat("_Scalar", 1.1f);
            uiTextureSprite.renderMaterial.SetFloat("_Offset", 0.0f);
          }
        }
        else
          return;
      }
      this.m_initialized = true;
    }
    // Runs on every update once initialized, reading the averaged resident and tourist passenger
    // counts at the three indices.
    TransportManager instance = Singleton<TransportManager>.instance;
    uint averageCount1 = instance.m_passengers[10].m_residentPassengers.m_averageCount;
    uint averageCount2 = instance.m_passengers[10].m_touristPassengers.m_averageCount;
    uint averageCount3 = instance.m_passengers[11].m_residentPassengers.m_averageCount;
    uint averageCount4 = instance.m_passengers[11].m_touristPassengers.m_averageCount;
    uint averageCount5 = instance.m_passengers[12].m_residentPassengers.m_averageCount;
    // Every label formats its count with the same INFO_PUBLICTRANSPORT_COUNT string. Each total
    // adds the three uint averages for one audience, so resident counts of 3, 5 and 2 show a
    // resident total of 10.
    uint averageCount6 = instance.m_passengers[12].m_touristPassengers.m_averageCount;
    ((UITextComponent) this.m_WalkingTourCitizens).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount1);
    ((UITextComponent) this.m_WalkingTourTourists).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount2);
    ((UITextComponent) this.m_SightseeingBusCitizens).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount3);
    ((UITextComponent) this.m_SightseeingBusTourists).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount4);
    ((UITextComponent) this.m_BalloonCitizens).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount5);
    ((UITextComponent) this.m_BalloonTourists).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) averageCount6);
    ((UITextComponent) this.m_TotalCitizens).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) (averageCount3 + averageCount1 + averageCount5));
    ((UITextComponent) this.m_TotalTourists).text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), (object) (averageCount4 + averageCount2 + averageCount6));
  }
}
