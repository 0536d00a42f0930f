/*
 * Builds a scrolling credits roll inside a UIScrollablePanel. LoadScrollText fills a list of lines
 * from localized credit texts chosen by which DLC is owned, and StartScrolling fades the panel in
 * and begins reading. Each LateUpdate parses at most one more line into a label, a sprite or a
 * vertical gap, removes the top item once it has scrolled out, and advances the scroll position by
 * speed times frame time. Items are stacked by a running y offset shared by the Add methods, and
 * m_FirstItem and m_LastItem track the two ends of the visible strip. Input or reaching the end
 * triggers StopScrolling, which fades out, pops the modal state, notifies the main menu and
 * destroys every child.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;

public class CreditsScroller : UICustomControl
{
    /// <summary>
    /// Style record for one markup tag. A line "[name]content" is rendered with the entry whose
    /// tagName equals name, and m_TagType picks label, sprite or gap.
    /// </summary>
    [Serializable]
    public class TagInfo
    {
        public string tagName;
        public CreditsScroller.TagType m_TagType;
        public UIFont m_Font;
        /// <summary>
        /// AddText sets the label's textScale to this value divided by the font's own size, so 32
        /// on a 16-point font draws at scale 2.
        /// </summary>
        public int m_FontSize;
        public UIHorizontalAlignment m_TextAlign = UIHorizontalAlignment.Center;
        public Color32 m_TextColor = Color.white;
        /// <summary>
        /// Vertical advance in pixels, used only when m_FixedHeight is set. A Space tag with a
        /// fixed height of 0 or less advances by 1.1 panel heights instead.
        /// </summary>
        public int m_Height = 20;

        public bool m_UseGradient;
        public Color32 m_BottomColor;
        public bool m_UseShadows;
        public Color32 m_ShadowsColor;
        public Vector2 m_ShadowsOffset;

        public bool m_FixedHeight;
        /// <summary>
        /// Sprite atlas for Image tags. For Text tags it replaces the label's atlas only when
        /// non-null.
        /// </summary>
        public UITextureAtlas m_Atlas;
    }

    #region Enums
    public enum TagType
    {
        Text,
        Image,
        Space
    }
    #endregion

    #region Public Fields
    /// <summary>
    /// Pixels per second added to the panel's scroll position. The arrow keys change it at run
    /// time, and StartScrolling restores the value captured in Start.
    /// </summary>
    public float m_ScrollSpeed = 25;
    public float m_MenuFadeoutTime = 0.5f;
    public float m_CreditsFadeinTime = 0.5f;
    public float m_MenuFadeinTime = 0.5f;
    public float m_CreditsFadeoutTime = 0.5f;
    /// <summary>
    /// Gap in pixels for space lines whose tag has no fixed height, which includes blank lines
    /// handled with m_DefaultTag.
    /// </summary>
    public int m_DefaultSpaceHeight = 20;

    public MainMenu m_MainMenu;
    #endregion

    /// <summary>
    /// Every credit line in display order. LoadScrollText fills it, and reading consumes it front
    /// to back through m_EndLineRead.
    /// </summary>
    private List<string> m_ScrollEntries = new List<string>();

    #region Private Fields
    /// <summary>
    /// Snapshot of the inspector speed. It serves both as the reset value and as the step size for
    /// the arrow keys.
    /// </summary>
    private float m_OriginalScrollSpeed;
    private bool m_Scrolling = false;
    /// <summary>
    /// Newest and oldest items still in the panel. Both stay null until a text or image line is
    /// parsed, because gaps add no component.
    /// </summary>
    private UIComponent m_LastItem;
    private UIComponent m_FirstItem;
    private UIScrollablePanel m_Panel;
    /// <summary>
    /// Running y of the next item in unscrolled content coordinates. The Add methods raise it by
    /// each item's height.
    /// </summary>
    private float m_CurrentYPosition = 0f;
    private int m_EndLineRead = 0;
    #endregion

    #region Properties
    public Color32 m_BackgroundColor;
    public TagInfo m_DefaultTag;
    public TagInfo[] m_Tags;
    #endregion

    #region Credits Scrolling

    /// <summary>
    /// Converts the running content y into a position relative to the current scroll offset: a
    /// running y of 500 with the panel scrolled by 120 places the next item at 380. The setter
    /// stores the raw value unchanged.
    /// </summary>
    private float currentYPosition
    {
        get { return m_CurrentYPosition - m_Panel.scrollPosition.y; }
        set { m_CurrentYPosition = value; }
    }

    /// <summary>
    /// Splits a multi-line text into lines and appends each one in order. Blank lines stay as empty
    /// strings, which ParseLine turns into default gaps.
    /// </summary>
    private void LoadScrollText(string credits)
    {
        using (StringReader data = new StringReader(credits))
        {
            while (true)
            {
                string text = data.ReadLine();
                if (!(text != null))
                    break;

                this.m_ScrollEntries.Add(text);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole entry list. Each owned DLC's block comes first, each preceded by a
    /// [screenspace] line, then the base credits, then the stadium block after a [largespace] line.
    /// Resetting m_EndLineRead makes reading restart at the first entry.
    /// </summary>
    private void LoadScrollText()
    {
        this.m_ScrollEntries.Clear();

        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSPU"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSPP"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSTO"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSDO"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSCA"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSIN"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSPL"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSGB"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSMT"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSND"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSWW"));
        }
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC))
        {
            this.m_ScrollEntries.Add("[screenspace]");
            this.LoadScrollText(Locale.Get("GAME_CREDITSAD"));
        }
        this.m_ScrollEntries.Add("[screenspace]");
        this.m_EndLineRead = 0;
        this.LoadScrollText(Locale.Get("GAME_CREDITS"));

        if (SteamHelper.IsSomeStadiumDLCOwned())
        {
            this.m_ScrollEntries.Add("[largespace]");
            this.LoadScrollText(Locale.Get("GAME_STADIUMS"));
        }
    }

    /// <summary>
    /// Rewinds the layout and the read cursor and forgets both item ends. The setter stores 0 as
    /// the raw running y.
    /// </summary>
    private void StartReadTexts()
    {
        this.currentYPosition = 0.0f;
        m_EndLineRead = 0;
        m_FirstItem = null;
        m_LastItem = null;
    }
    #endregion

    /// <summary>
    /// Turns one entry into panel content and returns false only for null. "[title]Team" splits
    /// into tag "title" and content "Team". A known tag dispatches on its type, an unknown tag
    /// falls back to m_DefaultTag and drops the tag text, and an untagged line is text unless it is
    /// empty.
    /// </summary>
    private bool ParseLine(string line)
    {
        if (line != null)
        {
            if (line.StartsWith("["))
            {
                int tagEndIndex = line.IndexOf("]");
                string tagName = line.Substring(1, tagEndIndex - 1);
                string content = line.Substring(tagEndIndex + 1);

                TagInfo tagInfo = this.GetTagInfo(tagName);
                if (tagInfo != null)
                {
                    if (tagInfo.m_TagType == CreditsScroller.TagType.Text)
                    {
                        this.AddText(tagInfo, content);
                    }
                    else if (tagInfo.m_TagType == CreditsScroller.TagType.Image)
                    {
                        this.AddImage(tagInfo, content);
                    }
                    else if (tagInfo.m_TagType == CreditsScroller.TagType.Space)
                    {
                        this.AddSpace(tagInfo);
                    }
                }
                else
                {
                    // An unknown tag with nothing after it, such as "[foo]", becomes a default gap
                    // rather than an empty label.
                    if (content == string.Empty)
                    {
                        this.AddSpace(m_DefaultTag);
                    }
                    else
                    {
                        this.AddText(m_DefaultTag, content);
                    }
                }
            }
            else
            {
                if (line == string.Empty)
                {
                    this.AddSpace(m_DefaultTag);
                }
                else
                {
                    this.AddText(m_DefaultTag, line);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Parses up to lineCount entries starting at the cursor. The result is that of the last entry
    /// parsed, or false when the list was already exhausted.
    /// </summary>
    private bool ReadTexts(int lineCount = 1)
    {
        bool endOfFile = false;
        for (int i = 0; i < lineCount; i++)
        {
            if (m_EndLineRead < m_ScrollEntries.Count)
            {
                endOfFile = ParseLine(m_ScrollEntries[m_EndLineRead]);
                m_EndLineRead++;
            }
        }
        return endOfFile;
    }

    /// <summary>
    /// Destroys the topmost item and promotes the child that follows it in the panel's list to
    /// m_FirstItem. Its zOrder is reset to 0 so the next call indexes from the front again. When
    /// the first item is the only child, nothing is removed.
    /// </summary>
    private void ClearTexts()
    {
        int nextIndex = m_FirstItem.zOrder + 1;
        if (nextIndex < component.components.Count)
        {
            UIComponent next = component.components[nextIndex];

            UIComponent toDelete = m_FirstItem;
            this.component.RemoveUIComponent(toDelete);
            UnityEngine.Object.Destroy(toDelete.gameObject);

            m_FirstItem = next;
            m_FirstItem.zOrder = 0;
        }
    }

    /// <summary>
    /// Destroys all children at once, taking index 0 each time because each removal shifts the
    /// list.
    /// </summary>
    public void ClearCredits()
    {
        while (component.components.Count > 0)
        {
            var comp = component.components[0];
            component.RemoveUIComponent(comp);
            DestroyImmediate(comp.gameObject);
        }
    }

    #region Off Credits
    /// <summary>
    /// The component is expected to be a UIScrollablePanel. The scroll speed set at this point
    /// becomes the reset value and the key step.
    /// </summary>
    private void Start()
    {
        m_Panel = this.component as UIScrollablePanel;
        m_Scrolling = false;
        m_FirstItem = null;
        m_LastItem = null;
        m_OriginalScrollSpeed = m_ScrollSpeed;

        LoadScrollText();
    }

    #region Events
    /// <summary>
    /// The font callback lets labels re-request glyphs when fonts are rebuilt. The locale hook
    /// rebuilds the entry list so that a language change picks up new text.
    /// </summary>
    void OnEnable()
    {
        UIFontManager.callbackRequestCharacterInfo += RequestCharacterInfo;
        LocaleManager.eventLocaleChanged += new LocaleManager.LocaleChangedHandler(OnLocaleChanged);
    }

    /// <summary>
    /// Unsubscribing with a new delegate instance works because delegate equality compares target
    /// and method.
    /// </summary>
    void OnDisable()
    {
        UIFontManager.callbackRequestCharacterInfo -= RequestCharacterInfo;
        LocaleManager.eventLocaleChanged -= new LocaleManager.LocaleChangedHandler(OnLocaleChanged);
    }

    private void OnLocaleChanged()
    {
        LoadScrollText();
    }

    /// <summary>
    /// Requests each label's glyphs at its drawn pixel size; for example, a 16-point font at
    /// textScale 1.5 asks for size 24.
    /// </summary>
    private void RequestCharacterInfo()
    {
        for (int i = 0; i < component.components.Count; i++)
        {
            UILabel uIlabel = component.components[i] as UILabel;
            if (uIlabel != null)
            {
                UIDynamicFont uIDynamicFont = uIlabel.font as UIDynamicFont;
                uIDynamicFont.AddCharacterRequest(uIlabel.text,
                    Mathf.CeilToInt(uIlabel.textScale * (float)uIlabel.font.size), FontStyle.Normal);
            }
        }
    }

    /// <summary>
    /// Parses one more entry while the newest item's top is above the panel's bottom edge, and
    /// removes the oldest item once its bottom is above the top edge. It then scrolls: at the
    /// default 25 pixels per second and 60 frames per second, that is about 0.42 pixels a frame.
    /// </summary>
    private void LateUpdate()
    {
        if (m_Scrolling)
        {
            if (m_LastItem == null || (m_LastItem.relativePosition.y < m_Panel.size.y))
            {
                ReadTexts();
            }
            if (m_FirstItem != null)
            {
                if ((m_FirstItem.relativePosition.y + m_FirstItem.size.y) < 0)
                {
                    ClearTexts();
                }
            }
            this.m_Panel.scrollPosition = new Vector2(0, this.m_Panel.scrollPosition.y + m_ScrollSpeed * Time.deltaTime);

            // Ends the roll when there is no newest item or when its bottom has passed the top
            // edge.
            if (m_LastItem == null || ((m_LastItem.relativePosition.y + m_LastItem.size.y) < 0))
            {
                StopScrolling();
            }
        }
    }

    /// <summary>
    /// Showing the credits makes them modal and focused so that clicks and keys reach them. Hiding
    /// pops the modal only if this panel is still the top modal component.
    /// </summary>
    private void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            UIView.PushModal(this.component);
            this.component.Focus();
        }
        else if (UIView.GetModalComponent() == this.component)
        {
            UIView.PopModal();
        }
    }

    /// <summary>
    /// Resets speed and scroll, rewinds reading, parses the first entry, then animates opacity from
    /// 0 to 1.
    /// </summary>
    public void StartScrolling()
    {
        m_ScrollSpeed = m_OriginalScrollSpeed;
        this.m_Scrolling = true;
        this.m_Panel.scrollPosition = new Vector2(0, 0);
        StartReadTexts();
        ReadTexts();
        ValueAnimator.Animate("CreditsFadein", delegate (float val) { component.opacity = val; }, new AnimatedFloat(0, 1, m_CreditsFadeinTime));
    }

    /// <summary>
    /// The completion callback runs after the fade from 1 to 0, so the children stay visible during
    /// the fade and are destroyed only at its end.
    /// </summary>
    public void StopScrolling()
    {
        ValueAnimator.Animate("CreditsFadeout", delegate (float val) { component.opacity = val; }, new AnimatedFloat(1, 0, m_CreditsFadeoutTime), delegate ()
        {
            UIView.PopModal();
            this.m_Scrolling = false;
            m_MainMenu.CreditsEnded();
            ClearCredits();
        });
    }

    public void OnMouseDown(UIComponent component, UIMouseEventParameter p)
    {
        if (!p.used)
        {
            StopScrolling();
        }
    }

    /// <summary>
    /// Up lowers the speed by one original step, floored at 0. Down raises it by one step while it
    /// is below 400; with a step of 25, Down from 390 ends at 415. Each change animates over 0.3
    /// seconds, and the shared animation name ignores presses while a change is running.
    /// </summary>
    public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (!p.used)
        {
            if (p.keycode == KeyCode.UpArrow)
            {
                if (!ValueAnimator.IsAnimating("CreditsScrollFaster"))
                {
                    if (m_ScrollSpeed > 0)
                    {
                        ValueAnimator.Animate("CreditsScrollFaster", delegate (float val) { m_ScrollSpeed = val; }, new AnimatedFloat(m_ScrollSpeed, Mathf.Max(m_ScrollSpeed - m_OriginalScrollSpeed, 0), 0.3f));
                    }
                }
            }
            else if (p.keycode == KeyCode.DownArrow)
            {
                if (!ValueAnimator.IsAnimating("CreditsScrollFaster"))
                {
                    if (m_ScrollSpeed < 400)
                    {
                        ValueAnimator.Animate("CreditsScrollFaster", delegate (float val) { m_ScrollSpeed = val; }, new AnimatedFloat(m_ScrollSpeed, m_ScrollSpeed + m_OriginalScrollSpeed, 0.3f));
                    }
                }
            }
            else if (p.keycode == KeyCode.Escape || p.keycode == KeyCode.Space || p.keycode == KeyCode.Return)
            {
                StopScrolling();
            }
        }
    }
    #endregion
    #endregion

    #region Secondary

    /// <summary>
    /// Linear search by exact name, where the first match wins and null means an unknown tag.
    /// </summary>
    private TagInfo GetTagInfo(string tagName)
    {
        for (int i = 0; i < m_Tags.Length; i++)
        {
            if (m_Tags[i].tagName == tagName)
            {
                return m_Tags[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a sprite named by the content, sized to its atlas pixel size with the width capped at
    /// the panel's width, and centred horizontally at the running y.
    /// </summary>
    private UIComponent AddImage(TagInfo tagInfo, string content)
    {
        UISprite image = this.component.AddUIComponent<UISprite>();
        image.pivot = UIPivotPoint.MiddleCenter;
        image.anchor = UIAnchorStyle.Top | UIAnchorStyle.Proportional;

        if (tagInfo != null)
        {
            image.atlas = tagInfo.m_Atlas;
        }
        image.spriteName = content;
        if (image.atlas[image.spriteName] != null)
        {
            Vector2 size = image.atlas[image.spriteName].pixelSize;
            size.x = Mathf.Min(size.x, component.width);
            image.size = size;
        }

        image.relativePosition = new Vector3((image.parent.size.x - image.size.x) * 0.5f, currentYPosition);
        // A fixed-height tag advances by m_Height whatever the sprite's size; otherwise the
        // advance is the sprite's height.
        m_CurrentYPosition += tagInfo != null && tagInfo.m_FixedHeight ? tagInfo.m_Height : image.height;
        m_LastItem = image;
        if (m_FirstItem == null)
        {
            m_FirstItem = image;
        }
        return image;
    }
    
    /// <summary>
    /// Adds a word-wrapped label as wide as the panel, so its height grows with the wrapped lines
    /// and the centring offset works out to 0.
    /// </summary>
    private UIComponent AddText(TagInfo tagInfo, string content)
    {
        UILabel text = this.component.AddUIComponent<UILabel>();
        text.pivot = UIPivotPoint.MiddleCenter;

        if (tagInfo != null)
        {
            text.font = tagInfo.m_Font;
            UIFontManager.Invalidate(text.font);
            text.textScale = (float)tagInfo.m_FontSize / (float)text.font.size;
            text.textColor = tagInfo.m_TextColor;
            text.textAlignment = tagInfo.m_TextAlign;
            text.useGradient = tagInfo.m_UseGradient;
            text.bottomColor = tagInfo.m_BottomColor;
            text.useDropShadow = tagInfo.m_UseShadows;
            text.dropShadowColor = tagInfo.m_ShadowsColor;
            text.dropShadowOffset = tagInfo.m_ShadowsOffset;
            if (tagInfo.m_Atlas != null)
            {
                text.atlas = tagInfo.m_Atlas;
            }
        }
        else
        {
            text.textAlignment = UIHorizontalAlignment.Center;
        }
        text.autoSize = false;
        text.width = component.width;
        text.wordWrap = true;
        text.autoHeight = true;
        text.anchor = UIAnchorStyle.Top | UIAnchorStyle.Left | UIAnchorStyle.Right;
        text.text = content;

        text.relativePosition = new Vector3((text.parent.size.x - text.size.x) * 0.5f, currentYPosition);
        m_CurrentYPosition += tagInfo != null && tagInfo.m_FixedHeight ? tagInfo.m_Height : text.height;
        m_LastItem = text;
        if (m_FirstItem == null)
        {
            m_FirstItem = text;
        }
        return text;
    }

    /// <summary>
    /// Advances the running y without adding a component, so gaps never change m_FirstItem or
    /// m_LastItem. A fixed-height tag with m_Height 0 on a 600-pixel panel advances by 660, pushing
    /// the next item just past one full screen.
    /// </summary>
    private void AddSpace(TagInfo tagInfo)
    {
        if (tagInfo.m_FixedHeight)
        {
            m_CurrentYPosition += tagInfo.m_Height > 0 ? tagInfo.m_Height : component.size.y * 1.1f;
        }
        else
        {
            m_CurrentYPosition += m_DefaultSpaceHeight;
        }
    }
    #endregion
}
