/*
 * Drives a pop-up advisor panel that opens out of the toolbar's advisor button and shows a
 * localized title, icon, text and optional picture. Show and Hide animate position, size and
 * opacity between that button and a target spot. SetTimeout and LateUpdate together close the
 * panel once its timeout passes, and hovering restarts that timer. Content goes through
 * SetBindings, which stores the locale ID so a language change can reload the texts. Awake finds
 * the child controls and registers the static instance, and Start must then capture the authored
 * size and toolbar references before Show, Hide or LateUpdate run.
 */
using System.Collections;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class TutorialAdvisorPanel : UICustomControl
{
    /// <summary>
    /// Seconds used by both the open and the close animation.
    /// </summary>
    public float m_ShowHideTime = 0.15f;
    public AudioClip m_NotificationSound;
    public Transform m_LocationHelperOthers;
    public Transform m_LocationHelper169;

    protected UIComponent m_TSBar;
    protected UIComponent m_TSContainer;

    /// <summary>
    /// Real-time stamp from which the timeout is measured; SetTimeout and hovering reset it.
    /// </summary>
    private float m_LastShown;
    /// <summary>
    /// Seconds before auto-hide; zero or less disables it, because LateUpdate only checks positive
    /// values.
    /// </summary>
    private float m_Timeout;
    /// <summary>
    /// Set by OnClose so hovering cannot revive a dismissed panel and so isOpen reports false while
    /// it fades.
    /// </summary>
    private bool m_IsClosing = false;
    /// <summary>
    /// Keeps LateUpdate from starting a second hide while the timeout fade runs.
    /// </summary>
    private bool m_IsFadingOut = false;

    private UIMultiStateButton m_Trigger;

    private UILabel m_Title;
    private UISprite m_Icon;
    private UILabel m_Text;
    private UISprite m_Sprite;

    /// <summary>
    /// Size as authored, captured in Start; desiredSize derives the panel size from it.
    /// </summary>
    private Vector2 m_StartSize;
    private string m_LocaleID = "Default";

    private static TutorialAdvisorPanel sInstance = null;

    /// <summary>
    /// Appends "Advisor", so "Welcome" becomes "WelcomeAdvisor".
    /// </summary>
    public static string GetSpriteName(string name)
    {
        return name + "Advisor";
    }

    private void OnLevelLoaded(SimulationManager.UpdateMode mode)
    {
        // Only a new game started from a map or a scenario shows the welcome message; other load
        // modes do not.
        if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewGameFromScenario)
        {
            StartCoroutine(this.ShowWelcome());
        }
    }

    public bool isVisible
    {
        get
        {
            return component.isVisible;
        }
    }

    private void OnEnable()
    {
        if (Singleton<LoadingManager>.exists)
        {
            // If LoadingManager does not exist yet, no welcome is scheduled.
            Singleton<LoadingManager>.instance.m_levelLoaded += OnLevelLoaded;
        }
        LocaleManager.eventLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded -= OnLevelLoaded;
        }
        LocaleManager.eventLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged()
    {
        // Reloads only the two texts for the stored locale ID; icon and picture stay as they are.
        this.m_Title.text = Locale.Get("TUTORIAL_ADVISER_TITLE", m_LocaleID);
        this.m_Text.text = Locale.Get("TUTORIAL_ADVISER", m_LocaleID);
    }

    public static TutorialAdvisorPanel instance
    {
        get
        {
            return sInstance;
        }
    }

    // Use this for initialization
    private void Awake()
    {
        this.m_Title = Find<UILabel>("Title");
        this.m_Icon = Find<UISprite>("Icon");
        this.m_Text = Find<UILabel>("Text");
        this.m_Sprite = Find<UISprite>("Sprite");

        // The last panel to wake becomes the instance; OnDestroy clears it.
        sInstance = this;
        this.component.Hide();
    }

    private void OnDestroy()
    {
        sInstance = null;
    }

    private Vector3 desiredPosition
    {
        get
        {
            // Compares the container's absolute x with the panel's authored width: a container
            // starting left of that width selects m_LocationHelperOthers, otherwise
            // m_LocationHelper169.
            return m_TSContainer.absolutePosition.x < this.m_StartSize.x ? m_LocationHelperOthers.position : m_LocationHelper169.position;
        }
    }

    private Vector2 desiredSize
    {
        get
        {
            // The picture counts only when the atlas exists and actually holds the named sprite;
            // as a side effect this getter shows or hides the picture.
            if (this.m_Sprite.atlas != null && !string.IsNullOrEmpty(this.m_Sprite.spriteName) && this.m_Sprite.atlas[this.m_Sprite.spriteName] != null)
            {
                m_Sprite.Show();
                return this.m_StartSize;
            }

            m_Sprite.Hide();
            // Without a picture the panel loses the picture's height, e.g. an authored 400 by 300
            // with a 100-high picture gives 400 by 200.
            return new Vector2(this.m_StartSize.x, this.m_StartSize.y - m_Sprite.size.y);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Taken before SetDefaultMessage resizes the panel, so it keeps the full authored size.
        this.m_StartSize = component.size;
        m_TSBar = UIView.Find("TSBar");
        m_TSContainer = m_TSBar.Find("TSContainer");
        m_Trigger = m_TSBar.Find<UIMultiStateButton>("AdvisorButton");
        SetDefaultMessage();
    }

    void OnResolutionChanged(UIComponent comp, Vector2 previousResolution, Vector2 currentResolution)
    {
        // Skips repositioning while hidden, before Start has run, or during a show or hide
        // animation, which uses the same key.
        if (m_TSContainer != null && component.isVisible && !ValueAnimator.IsAnimating("TutorialAdvisorPanel"))
        {
            // Snaps to the new spot only if the panel sits exactly at one of the helper positions,
            // so a panel placed elsewhere stays put.
            if (m_LocationHelperOthers.position == this.transform.position
                || m_LocationHelper169.position == this.transform.position)
                this.component.transformPosition = desiredPosition;
        }
    }

    void SetDefaultMessage()
    {
        SetBindings("Default", "ToolbarIconZoomOutGlobe", string.Empty);
    }

    void SetBindings(string localeID, string icon, string sprite)
    {
        m_LocaleID = localeID;
        this.m_Title.text = Locale.Get("TUTORIAL_ADVISER_TITLE", localeID);
        this.m_Icon.spriteName = icon;
        this.m_Text.text = Locale.Get("TUTORIAL_ADVISER", localeID);
        this.m_Sprite.spriteName = sprite;
        // Size is set last so desiredSize sees the new sprite name.
        this.component.size = this.desiredSize;
    }

    public IEnumerator ShowWelcome()
    {
        // Waits two seconds, then shows with no timeout and with the notification sound.
        yield return new WaitForSeconds(2f);
        this.Show("Welcome", "ToolbarIconZoomOutGlobe", GetSpriteName("Welcome"), 0, false, true);
    }

    public UIComponent Refresh(string localeID)
    {
        return this.Refresh(localeID, string.Empty, string.Empty);
    }

    public UIComponent Refresh(string localeID, string icon, string sprite)
    {
        // A null locale ID restores the default message and ignores icon and sprite.
        if (localeID == null)
        {
            SetDefaultMessage();
        }
        else
        {
            SetBindings(localeID, icon, sprite);
        }
        this.component.BringToFront();
        return this.component;
    }

    public UIComponent Show(string localeID, string icon, string sprite, float timeout)
    {
        return Show(localeID, icon, sprite, timeout, false, false);
    }

    public UIComponent Show(string localeID, string icon, string sprite, float timeout, bool dontUpdate, bool hasAudio)
    {
        // Resets the closing and fading flags and the timer first, so a panel being hidden by
        // timeout is taken up again.
        this.SetTimeout(timeout);
        // Animates in unless the panel is already visible at full opacity; a half-faded panel
        // restarts from the button.
        if ((this.component.opacity != 1 && this.component.isVisible) || !this.component.isVisible)
        {
            this.component.Show(true);
            this.component.Focus();
            ValueAnimator.Animate("TutorialAdvisorPanel", delegate (float val) {
                // Each frame lerps from the trigger button's position and size to the target, so
                // the panel grows out of the button.
                this.transform.position = Vector3.Lerp(this.m_Trigger.transform.position, this.desiredPosition, val);
                this.component.size = Vector2.Lerp(this.m_Trigger.size, desiredSize, val);
                this.component.opacity = val;
            }, new AnimatedFloat(0f, 1f, m_ShowHideTime));
        }
        if (!dontUpdate)
        {
            this.SetBindings(localeID, icon, sprite);
        }

        // The sound needs the flag, an assigned clip and an existing AudioManager.
        if (Singleton<AudioManager>.exists && hasAudio && this.m_NotificationSound != null)
        {
            Singleton<AudioManager>.instance.PlaySound(this.m_NotificationSound, 1f);
        }

        return this.component;
    }
    
    public UIComponent Hide()
    {
        if (this.component.isVisible)
        {
            // Fades from 1 to 0 while shrinking toward the button's size, and hides the component
            // only when the animation completes, so isVisible stays true during the fade.
            ValueAnimator.Animate("TutorialAdvisorPanel", delegate (float val) {
                this.transform.position = Vector3.Lerp(this.m_Trigger.transform.position, this.transform.position, val);
                this.component.size = Vector2.Lerp(this.m_Trigger.size, desiredSize, val);
                this.component.opacity = val;
            }, new AnimatedFloat(1f, 0f, m_ShowHideTime), delegate () {
                this.component.Hide();
            });
        }
        return this.component;
    }

    public bool isOpen
    {
        get
        {
            return isVisible && !m_IsClosing;
        }
    }

    public void OnClose()
    {
        Hide();
        // Set after Hide so LateUpdate shows the button's closed state at once, though the panel
        // is still fading.
        m_IsClosing = true;
    }

    public void SetTimeout(float timeout)
    {
        // Places the panel one step below the toolbar in z-order.
        this.component.zOrder = m_TSBar.zOrder - 1;
        m_IsFadingOut = false;
        m_IsClosing = false;
        m_LastShown = Time.realtimeSinceStartup;

        m_Timeout = timeout;
    }

    public void OnMouseHover(UIComponent comp, UIMouseEventParameter p)
    {
        if (this.component == comp)
        {
            if (!m_IsClosing)
            {
                m_IsFadingOut = false;
                m_LastShown = Time.realtimeSinceStartup;
                // Hovering restarts the timer; a partly faded panel fades back in from zero over
                // 0.3 seconds.
                if (this.component.opacity != 1)
                {
                    ValueAnimator.Animate("TutorialAdvisorPanel", delegate (float val) {
                        this.component.opacity = val;
                    }, new AnimatedFloat(0f, 1f, 0.3f));
                }
            }
        }
    }

    void LateUpdate()
    {
        if (component.isVisible && !m_IsFadingOut && m_Timeout > 0f)
        {
            // Example: shown at 10.0 s with timeout 5, the panel starts hiding on the first frame
            // after 15.0 s.
            if (Time.realtimeSinceStartup - m_LastShown > m_Timeout)
            {
                this.Hide();
                m_IsFadingOut = true;
            }
        }

        // Button state 1 while the panel is open, 0 otherwise, refreshed every frame.
        m_Trigger.activeStateIndex = this.isOpen ? 1 : 0;
    }

    private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        // Escape closes the panel only if no other handler used the key, then marks it used.
        if (!p.used && p.keycode == UnityEngine.KeyCode.Escape)
        {
            this.OnClose();
            p.Use();
        }
    }
}
