/*
 * Drives an info view panel with a tab strip. Picking a tab switches the InfoManager sub-mode.
 * Each UpdatePanel call first colours the coverage and condition gradients and the active and
 * inactive legend swatches, once loading is complete, then moves the selected tab to InfoManager's
 * NextSubMode. The m_initialized flag makes the colour setup run once, and while LoadingManager
 * reports loading as incomplete it returns early and retries on the next update.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework;

public class RoadSnowInfoViewPanel : InfoViewPanel
{
  private bool m_initialized;

  protected override void Start()
  {
    base.Start();
    this.m_Tabstrip.eventSelectedIndexChanged += (sender, id) =>
    {
      if (Singleton<InfoManager>.exists)
      {
        // Only a tab that differs from the pending sub-mode sets ToolBase.OverrideInfoMode. The
        // main mode stays NextMode, so only the sub-mode follows the tab index.
        if ((InfoManager.SubInfoMode) id != Singleton<InfoManager>.instance.NextSubMode)
          ToolBase.OverrideInfoMode = true;
        Singleton<InfoManager>.instance.SetCurrentMode(Singleton<InfoManager>.instance.NextMode, (InfoManager.SubInfoMode) id);
      }
    };
  }

  protected override void UpdatePanel()
  {
    if (!this.m_initialized)
    {
      if (Singleton<LoadingManager>.exists)
      {
        if (Singleton<LoadingManager>.instance.m_loadingComplete)
        {
          UITextureSprite uiTextureSprite1 = this.Find<UITextureSprite>("CoverageGradient");
          UITextureSprite uiTextureSprite2 = this.Find<UITextureSprite>("ConditionGradient");
          if (Singleton<CoverageManager>.exists)
          {
            uiTextureSprite1.renderMaterial.SetColor("_ColorA", (Color) Singleton<CoverageManager>.instance.m_properties.m_badCoverage);
            uiTextureSprite1.renderMaterial.SetColor("_ColorB", (Color) Singleton<CoverageManager>.instance.m_properties.m_goodCoverage);
            uiTextureSprite2.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int) InfoManager.InfoMode.Snow].m_negativeColor);
            uiTextureSprite2.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int) InfoManager.InfoMode.Snow].m_targetColor);
          }
          UISprite uiSprite1 = this.Find<UISprite>("ColorActive");
          UISprite uiSprite2 = this.Find<UISprite>("ColorInactive");
          uiSprite1.color = (Color32) Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int) InfoManager.InfoMode.Snow].m_activeColor;
          uiSprite2.color = (Color32) Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int) InfoManager.InfoMode.Snow].m_inactiveColor;
        }
        else
          return;
      }
      // If no LoadingManager exists, the colour setup is skipped but the panel is still marked
      // initialized.
      this.m_initialized = true;
    }
    if (!Singleton<InfoManager>.exists)
      return;
    // Runs on every update after initialization, so the selected tab follows NextSubMode even when
    // the mode was changed outside this panel.
    this.m_Tabstrip.selectedIndex = (int) Singleton<InfoManager>.instance.NextSubMode;
  }
}
