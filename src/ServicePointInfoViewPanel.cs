/*
 * Colours this info view's single gradient once loading is complete, taking its end colours from
 * the InfoManager mode properties at index 38. m_initialized stops later updates from setting them
 * again, and the panel updates nothing else.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using ColossalFramework;

public class ServicePointInfoViewPanel : InfoViewPanel
{
  private bool m_initialized;

  protected override void Start()
  {
    base.Start();
  }

  protected override void UpdatePanel()
  {
    if (this.m_initialized || !Singleton<LoadingManager>.exists || !Singleton<LoadingManager>.instance.m_loadingComplete)
      return;
    UITextureSprite uiTextureSprite = this.Find<UITextureSprite>("Gradient");
    uiTextureSprite.renderMaterial.SetColor("_ColorA", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[38].m_targetColor);
    uiTextureSprite.renderMaterial.SetColor("_ColorB", (Color) Singleton<InfoManager>.instance.m_properties.m_modeProperties[38].m_negativeColor);
    this.m_initialized = true;
  }
}
