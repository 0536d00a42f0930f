/*
 * Sets the colors and shader values of the wind view's two gradient legends once, on the first
 * UpdatePanel after loading completes.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class WindInfoViewPanel : InfoViewPanel
{
    /// <summary>
    /// Set after setup, or at once when no LoadingManager exists, so later calls to UpdatePanel do
    /// nothing.
    /// </summary>
    private bool m_initialized;

    protected override void Start()
    {
        base.Start();
    }

    protected override void UpdatePanel()
    {
        if (!m_initialized)
        {
            if (Singleton<LoadingManager>.exists)
            {
                if (Singleton<LoadingManager>.instance.m_loadingComplete)
                {
                    var gradient = base.Find<UITextureSprite>("Gradient");
                    var strengthGradient = base.Find<UITextureSprite>("StrengthGradient");

                    if (Singleton<InfoManager>.exists)
                    {
                        // The direction gradient runs from the negative to the target color of
                        // mode entry 15. The strength gradient runs from the neutral color to
                        // entry 15's active color, with fixed _Step, _Scalar and _Offset values.
                        gradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_modeProperties[15].m_negativeColor);
                        gradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[15].m_targetColor);
                        strengthGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
                        strengthGradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[15].m_activeColor);
                        strengthGradient.renderMaterial.SetFloat("_Step", 0.166666672f);
                        strengthGradient.renderMaterial.SetFloat("_Scalar", 1.2f);
                        strengthGradient.renderMaterial.SetFloat("_Offset", 0f);
                    }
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
