/*
 * Sets up the escape routes info view's legend. Start finds the coverage gradient and label. The
 * first UpdatePanel calls after loading tint three legend sprites from the EscapeRoutes mode
 * colours and the gradient from the CoverageManager's bad and good coverage colours, then set the
 * label text and mark the panel initialised. After that, UpdatePanel does nothing, and the label
 * changes only through locale change events, which the panel subscribes to while enabled.
 */
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;

public class EscapeRoutesInfoViewPanel : InfoViewPanel
{
    UITextureSprite m_CoverageGradient;
    UILabel m_label;

    bool m_initialized = false;

    protected override void Start()
    {
        base.Start();

        m_CoverageGradient = Find<UITextureSprite>("CoverageGradient");
        m_label = Find<UILabel>("Label");
    }

    void OnEnable()
    {
        // This is paired with the unsubscribe in OnDisable, so a disabled panel stops handling
        // locale changes.
        LocaleManager.eventLocaleChanged += OnLocaleChanged;
    }

    void OnDisable()
    {
        LocaleManager.eventLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged()
    {
        m_label.text = Locale.Get("INFOVIEWS", "EscapeRoutes");
    }

    protected override void UpdatePanel()
    {
        if (!m_initialized)
        {
            if (Singleton<LoadingManager>.exists)
            {
                if (Singleton<LoadingManager>.instance.m_loadingComplete)
                {
                    UISprite activeSprite = Find<UISprite>("ColorActive");
                    UISprite inactiveSprite = Find<UISprite>("ColorInactive");
                    UISprite evacuatedSprite = Find<UISprite>("ColorEvacuated");

                    if (Singleton<InfoManager>.exists)
                    {
                        activeSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.EscapeRoutes].m_activeColor;
                        inactiveSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.EscapeRoutes].m_inactiveColor;
                        evacuatedSprite.color = Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)InfoManager.InfoMode.EscapeRoutes].m_negativeColor;
                    }

                    if (CoverageManager.exists)
                    {
                        m_CoverageGradient.renderMaterial.SetColor("_ColorA", Singleton<CoverageManager>.instance.m_properties.m_badCoverage);
                        m_CoverageGradient.renderMaterial.SetColor("_ColorB", Singleton<CoverageManager>.instance.m_properties.m_goodCoverage);
                    }
                }
                else
                {
                    // Returning keeps m_initialized false, so the tinting is retried on the next
                    // update.
                    return;
                }
            }

            // This sets the initial text, because the locale event only covers later changes.
            OnLocaleChanged();

            m_initialized = true;
        }
    }
}
