/*
 * Shows a tutorial speech bubble anchored to a tag, either a point in the world or a UI element,
 * with a blinking highlight over interactive UI targets. The static Show fetches the panel from
 * the UI library, places it, keeps dynamic tags, fills the text through a property binding, fits
 * the height to the text and plays a sound. LateUpdate then looks up a lost or invalid tag by its
 * stored name, keeps bubble and highlight following it every frame, and hides the panel once its
 * timeout passes unless hovering restarted the timer. Awake registers a single static instance and
 * OnDestroy clears it.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public class TutorialPanel : UICustomControl
{
    /// <summary>
    /// Scales both blink phases: with 1.5, fading in takes 0.75 s and fading out 1.5 s.
    /// </summary>
    public float m_BlinkingTimeScale = 1.5f;
    /// <summary>
    /// Space below the label when AdjustHeight sizes the bubble.
    /// </summary>
    public float m_BottomMargin = 20f;
    public AudioClip m_NotificationSound;

    /// <summary>
    /// Set only for dynamic tags; LateUpdate follows it while it is present and valid.
    /// </summary>
    private IUITag m_Tag;
    private float m_LastShown;
    private float m_Timeout;
    private bool m_IsClosing = false;
    private bool m_IsFadingOut = false;
    /// <summary>
    /// Name of a MonoTutorialTag, used to look the tag up again after it is lost.
    /// </summary>
    private string m_TagString;

    /// <summary>
    /// Chooses the next blink phase; each phase's completion flips it.
    /// </summary>
    private bool m_IsBlinking = false;

    private UIComponent m_HighLight;
    private UISlicedSprite m_BackgroundSprite;
    private UILabel m_Text;

    private static TutorialPanel sInstance = null;

    // Use this for initialization
    private void Awake()
    {
        sInstance = this;

        this.m_HighLight = Find<UISlicedSprite>("HighLight");
        this.m_BackgroundSprite = Find<UISlicedSprite>("BackgroundSprite");
        this.m_Text = Find<UILabel>("Label");
        this.m_HighLight.Hide();
    }

    public static UIComponent Show(IUITag tag, string info)
    {
        return Show(tag, info, 0);
    }

    public static TutorialPanel instance
    {
        get
        {
            return sInstance;
        }
    }

    private void OnDestroy()
    {
        sInstance = null;
    }

    private void AdjustPosition(bool locationLess, Vector3 position)
    {
        // Starts from a bottom-left pivot, so the bubble sits above and to the right of the point.
        UIPivotPoint pivotPoint = UIPivotPoint.BottomLeft;
        if (!locationLess)
        {
            var view = this.component.GetUIView();
            var uiResolution = view.GetScreenResolution();
            var offset = pivotPoint.UpperLeftToTransform(this.component.size, this.component.arbitraryPivotOffset);
            // Converts the world point to GUI coordinates and adds the pivot offset to predict the
            // bubble's corner.
            var newPosition = view.WorldPointToGUI(view.uiCamera, position) + new Vector2(offset.x, offset.y);

            // Example: on a 1920-wide screen a 300-wide bubble placed at x 1700 would end at 2000,
            // so it switches to a bottom-right pivot and mirrors the sprite.
            if (newPosition.x + this.component.width > uiResolution.x)
            {
                pivotPoint = UIPivotPoint.BottomRight;
                this.m_BackgroundSprite.flip = UISpriteFlip.FlipHorizontal;
            }
            else
            {
                this.m_BackgroundSprite.flip = UISpriteFlip.None;
            }

            // A negative y means the bubble would rise past the top, so it hangs below the point
            // and uses the flipped bubble sprite.
            if (newPosition.y < 0f)
            {
                pivotPoint = pivotPoint == UIPivotPoint.BottomRight ? UIPivotPoint.TopRight : UIPivotPoint.TopLeft;
                this.m_BackgroundSprite.spriteName = "TutorialBubbleFlipRight";
            }
            else
            {
                this.m_BackgroundSprite.spriteName = "TutorialBubbleRight";
            }
        }
        else
        {
            // Locationless tags use a top-left pivot with no mirroring.
            pivotPoint = UIPivotPoint.TopLeft;
            this.m_BackgroundSprite.flip = UISpriteFlip.None;
        }

        this.component.pivot = pivotPoint;
        // The world position is applied as given; the pivot decides how the bubble hangs from it.
        this.component.transform.position = position;
    }

    public static UIComponent Show(IUITag tag, string info, float timeout)
    {
        // A null tag shows nothing and returns null.
        if (tag == null)
            return null;

        TutorialPanel panel = UIView.library.Show<TutorialPanel>("TutorialPanel");

        if (tag.isRelative)
        {
            panel.m_BackgroundSprite.flip = UISpriteFlip.None;

            // Relative tags are projected through the main camera to screen space and divided by
            // the view's input scale before conversion to GUI coordinates.
            var newPosition = (Vector3)Camera.main.WorldToScreenPoint(tag.position);
            var view = panel.component.GetUIView();
            newPosition /= view.inputScale;
            // The offset uses whatever pivot the panel had before the pivot is set to bottom-left
            // two lines below.
            var offset = panel.component.pivot.UpperLeftToTransform(panel.component.size, panel.component.arbitraryPivotOffset);
            var guiPosition = (Vector3)(view.ScreenPointToGUI((Vector2)newPosition) + new Vector2(offset.x, offset.y));
            panel.component.pivot = UIPivotPoint.BottomLeft;
            panel.component.relativePosition = guiPosition;
        }
        else
        {
            panel.AdjustPosition(tag.locationLess, tag.position);
        }

        // Only a MonoTutorialTag supplies a name for later lookup.
        panel.m_TagString = tag is MonoTutorialTag ? ((MonoTutorialTag)tag).m_Tag : null;
        // Also hides the highlight and restarts the timer.
        panel.SetTimeout(timeout);
        if (tag.isDynamic)
        {
            panel.m_Tag = tag;
        }
        else
        {
            panel.m_Tag = null;
        }

        ValueAnimator.Animate("TutorialPanel", delegate (float val) {
            panel.component.opacity = val;
        }, new AnimatedFloat(0f, 1f, 0.3f));

        var binding = panel.GetComponent<ColossalFramework.DataBinding.BindPropertyByKey>();
        // The info string goes to the BindPropertyByKey component, which fills the bubble's text.
        binding.SetProperties(info);

        // Done after the text is set so the height fits it.
        panel.AdjustHeight();

        if (panel.m_NotificationSound != null)
        {
            Singleton<AudioManager>.instance.PlaySound(panel.m_NotificationSound, 1f);
        }

        return panel.component;
    }

    private void AdjustHeight()
    {
        // Example: label at y 40, 60 high, with the 20 margin gives a height of 120; width is
        // unchanged.
        this.component.size = new Vector2(this.component.width, this.m_Text.relativePosition.y + this.m_Text.height + m_BottomMargin);
    }

    public static UIComponent Hide()
    {
        // Returns null when no UI library exists.
        if(UIView.library != null)
        {
            var component = UIView.library.Get("TutorialPanel");
            // Fades out over 0.3 seconds and hides through the library when done; the component is
            // returned either way.
            if (component.isVisible)
            {
                ValueAnimator.Animate("TutorialPanel", delegate (float val) {
                    component.opacity = val;
                }, new AnimatedFloat(1f, 0f, 0.3f), delegate () {
                    UIView.library.Hide("TutorialPanel");
                });
            }

            return component;
        }

        return null;
    }

    public void OnMouseHover(UIComponent comp, UIMouseEventParameter p)
    {
        if (this.component == comp)
        {
            if (!m_IsClosing)
            {
                // Hovering restarts the timeout and fades a partly faded bubble back in from zero;
                // it is ignored after OnClose.
                m_IsFadingOut = false;

                m_LastShown = Time.realtimeSinceStartup;
                if (this.component.opacity != 1)
                {
                    ValueAnimator.Animate("TutorialPanel", delegate (float val) {
                        this.component.opacity = val;
                    }, new AnimatedFloat(0f, 1f, 0.3f));
                }
            }
        }
    }

    private void BlinkHighLight()
    {
        // Fades in over half a time unit with cubic ease-out; the completion flag then makes the
        // next call fade out over a full unit.
        if (this.m_IsBlinking)
        {
            ValueAnimator.Animate("TutorialPanelBlink", delegate (float val) {
                // Guards against the highlight being gone while the animation runs.
                if (this.m_HighLight != null)
                {
                    this.m_HighLight.opacity = val;
                }
            }, new AnimatedFloat(0f, 1f, 0.5f * m_BlinkingTimeScale, EasingType.CubicEaseOut), () => {
                m_IsBlinking = false;
            });
        }
        else
        {
            ValueAnimator.Animate("TutorialPanelBlink", delegate (float val) {
                if (this.m_HighLight != null)
                {
                    this.m_HighLight.opacity = val;
                }
            }, new AnimatedFloat(1f, 0f, 1f * m_BlinkingTimeScale), () => {
                m_IsBlinking = true;
            });
        }
    }

    private void ShowHighLight(UIComponent target)
    {
        // Only an existing, interactive target gets a highlight.
        if (target == null || !target.isInteractive)
        {
            this.HideHighLight();
        }
        else
        {
            BlinkHighLight();

            // Copies size, pivot, pivot offset and position so the highlight covers the target
            // exactly.
            this.m_HighLight.Show();
            this.m_HighLight.size = target.size;
            this.m_HighLight.pivot = target.pivot;
            this.m_HighLight.arbitraryPivotOffset = target.arbitraryPivotOffset;
            this.m_HighLight.transform.position = target.transform.position;
        }
    }

    private void HideHighLight()
    {
        this.m_HighLight.Hide();
    }

    public bool isVisible
    {
        get
        {
            return component.isVisible;
        }
    }

    public void OnClose()
    {
        Hide();
        // Set after Hide so hovering during the fade does not bring the bubble back.
        m_IsClosing = true;
    }

    public void SetTimeout(float timeout)
    {
        this.HideHighLight();

        m_IsFadingOut = false;
        m_IsClosing = false;
        m_LastShown = Time.realtimeSinceStartup;
        m_Timeout = timeout;
    }

    public static bool IsNull(System.Object aObj)
    {
        // For a destroyed UnityEngine.Object, Equals(null) is true though the reference is not, so
        // destroyed tags also count as missing.
        return aObj == null || aObj.Equals(null);
    }

    private void LateUpdate()
    {
        if (component.isVisible)
        {
            // A missing or invalid tag is looked up again by name on each frame until found.
            if (IsNull(m_Tag) || (!IsNull(m_Tag) && !m_Tag.isValid))
            {
                if (!string.IsNullOrEmpty(m_TagString))
                {
                    m_Tag = MonoTutorialTag.Find(m_TagString);
                }
            }

            if(!IsNull(m_Tag))
            {
                // The sprite is reset each frame; AdjustPosition below may replace it with the
                // flipped bubble.
                this.m_BackgroundSprite.spriteName = m_Tag.locationLess ? "TutorialBubble" : "TutorialBubbleRight";
                this.AdjustHeight();
                // Relative tags are placed from their projected position and show no highlight.
                if (m_Tag.isRelative)
                {
                    this.m_BackgroundSprite.flip = UISpriteFlip.None;

                    var newPosition = (Vector3)Camera.main.WorldToScreenPoint(m_Tag.position);
                    var view = component.GetUIView();
                    newPosition /= view.inputScale;
                    var offset = component.pivot.UpperLeftToTransform(component.size, component.arbitraryPivotOffset);
                    var guiPosition = (Vector3)(view.ScreenPointToGUI((Vector2)newPosition) + new Vector2(offset.x, offset.y));
                    component.pivot = UIPivotPoint.BottomLeft;
                    component.relativePosition = guiPosition;

                    this.HideHighLight();
                }
                else
                {
                    // Only UI tags carry a target to highlight.
                    if (m_Tag is TutorialUITag)
                    {
                        var tag = (TutorialUITag)m_Tag;
                        ShowHighLight(tag.target);
                    }
                    AdjustPosition(m_Tag.locationLess, m_Tag.position);
                }
            }

            // Example: shown at 10 s with timeout 4, the bubble starts fading on the first frame
            // after 14 s; a timeout of zero never hides it.
            if (!m_IsFadingOut && m_Timeout > 0f)
            {
                if (Time.realtimeSinceStartup - m_LastShown > m_Timeout)
                {
                    Hide();
                    m_IsFadingOut = true;
                }
            }
        }
    }
}
