/*
 * Shows the city's total noise pollution on a slider and a text label. The first UpdatePanel after
 * loading completes sets up the legend gradient from the info view colours and copies that
 * material onto the slider background so the two match. Every call then writes the current total
 * to the slider and label.
 */
using ColossalFramework.UI;
using ColossalFramework.Globalization;
using UnityEngine;
using ColossalFramework;

public class NoisePollutionInfoViewPanel : InfoViewPanel
{
    private bool m_initialized;

    private UISlider m_NoisePollutionBar;

    private UILabel m_NoisePollutionLabel;

    protected override void Start()
    {
        base.Start();
        this.m_NoisePollutionBar = base.Find<UISlider>("NoisePollutionBar");
        this.m_NoisePollutionLabel = base.Find<UILabel>("NoisePollutionLabel");
    }

    /// <summary>
    /// Reads the total from CheckTotalResource and returns 0 when the immaterial resource manager
    /// does not exist.
    /// </summary>
    public float noisePollution
    {
        get
        {
            if (Singleton<ImmaterialResourceManager>.exists)
            {
                int total;
                Singleton<ImmaterialResourceManager>.instance.CheckTotalResource(ImmaterialResourceManager.Resource.NoisePollution, out total);
                return total;
            }
            return 0f;
        }
    }

    protected override void UpdatePanel()
    {
        if (!this.m_initialized)
        {
            if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_loadingComplete)
            {
                return;
            }
            UITextureSprite gradient = base.Find<UITextureSprite>("Gradient");
            if (Singleton<InfoManager>.exists)
            {
                gradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
                gradient.renderMaterial.SetColor("_ColorB", Singleton<InfoManager>.instance.m_properties.m_modeProperties[7].m_activeColorB);
                gradient.renderMaterial.SetColor("_ColorC", Singleton<InfoManager>.instance.m_properties.m_modeProperties[7].m_activeColor);
                gradient.renderMaterial.SetFloat("_Step", 0.22222222f);
                gradient.renderMaterial.SetFloat("_Scalar", 1.1f);
                gradient.renderMaterial.SetFloat("_Offset", 0f);
                // Copying the configured material makes the bar's background show the same
                // gradient as the legend.
                this.m_NoisePollutionBar.Find<UITextureSprite>("Background").renderMaterial.CopyPropertiesFromMaterial(gradient.renderMaterial);
            }
            // Set even without InfoManager, leaving the gradient unconfigured.
            this.m_initialized = true;
        }
        this.m_NoisePollutionBar.value = noisePollution;
        // The text uses the slider's value as just set, followed by a percent sign.
        this.m_NoisePollutionLabel.text = (Locale.Get("INFO_NOISEPOLLUTION_AVERAGE") + " - " + this.m_NoisePollutionBar.value + "%");
    }
}
