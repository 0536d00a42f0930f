/*
 * Controls one row in a tutorial log list, bound to a guide entry and its owning log panel.
 * Initialize stores both and subscribes to the panel's index-change event, which deselects the
 * row; LoadGuideInfoEntry then fills the label and icon. A click runs Select, which raises
 * EventLogEntryClicked, highlights and focuses the row, and scrolls the parent list so the row and
 * its layout padding are in view. CheckIfShouldBeVisible filters rows by category and search
 * words, and arrow keys are passed on through EventKeyPress. OnDestroy undoes the subscriptions
 * made in Awake and Initialize.
 */
using ColossalFramework.UI;
using ColossalFramework.Globalization;
using UnityEngine;
using System.Linq;
using ColossalFramework;

public class TutorialLogEntryTemplate : UICustomControl
{
    public delegate void OnLogEntryClickedEventHandler(TutorialLogEntryTemplate entryTemplate);
    public delegate void OnStartEventHandler(TutorialLogEntryTemplate entry);
    public delegate void OnKeyPressEventHandler(UIComponent comp, UIKeyEventParameter p);

    private TutorialsLogPanel m_parent;
    
    private TutorialsLogPanel.GuideInfoEntry m_guideEntry;

    private UIButton m_buttonClickableArea;
    private UIButton m_buttonSprite;
    private UILabel m_label;
    /// <summary>
    /// True between Select and Deselect.
    /// </summary>
    public bool m_isSelected;

    /// <summary>
    /// Tints for the selected, hovered and idle states; Select applies the selected tint to both
    /// normal and hover colors.
    /// </summary>
    private readonly UnityEngine.Color32 m_focusedColor = new UnityEngine.Color32((byte)90, (byte)167, (byte)195, (byte)255);
    private readonly UnityEngine.Color32 m_hoveredColor = new UnityEngine.Color32((byte)112, (byte)112, (byte)112, (byte)255);
    private readonly UnityEngine.Color32 m_color = new UnityEngine.Color32((byte)75, (byte)75, (byte)75, (byte)255);

    public event OnLogEntryClickedEventHandler EventLogEntryClicked;

    public event OnStartEventHandler EventStarted;

    public event OnKeyPressEventHandler EventKeyPress;

    public bool ContainsGuide(TutorialsLogPanel.GuideInfoEntry entry)
    {
        // Two entries match by name and description text, not by reference.
        return entry.GetName() == m_guideEntry.GetName() && entry.GetDescription() == m_guideEntry.GetDescription();
    }

    public void Select()
    {
        // Raised before the row marks itself selected, so a Deselect reaching this row from a
        // handler is overridden by the lines below.
        if (EventLogEntryClicked != null)
            EventLogEntryClicked(this);

        m_isSelected = true;

        m_buttonClickableArea.color = m_focusedColor;
        m_buttonClickableArea.hoveredColor = m_focusedColor;
        m_buttonClickableArea.Focus();

        // A row hidden by the filter is not scrolled to.
        if (component.isVisible)
            this.ScrollIntoViewWithAutoLayoutPadding(component.parent as UIScrollablePanel);
    }

    public void Deselect()
    {
        m_isSelected = false;

        m_buttonClickableArea.color = m_color;
        m_buttonClickableArea.hoveredColor = m_hoveredColor;
        m_buttonClickableArea.Unfocus();
    }

    public void Initialize(TutorialsLogPanel.GuideInfoEntry guideEntry, TutorialsLogPanel parent)
    {
        m_guideEntry = guideEntry;
        m_parent = parent;

        // Lets the parent deselect rows on an index change; OnDestroy removes the subscription.
        parent.EventEntryIndexChanged += OnEntryIndexChanged;
    }

    public TutorialsLogPanel.GuideInfoEntry GetGuideInfoEntry()
    {
        return m_guideEntry;
    }

    public void LoadGuideInfoEntry()
    {
        m_label.text = m_guideEntry.GetName();
        m_label.FitString(true);

        string iconSpriteName = m_guideEntry.GetIconSpriteName();
        // LINQ Contains over the atlas's sprite name list.
        bool containsIconSpriteInAtlas = m_buttonSprite.atlas.spriteNames.Contains<string>(iconSpriteName);
        // Falls back to the help icon when the name is empty or missing from the atlas.
        m_buttonSprite.normalFgSprite = iconSpriteName == string.Empty || !containsIconSpriteInAtlas ? "ToolbarIconHelp" : iconSpriteName;
        // The play icon fills its button; every other icon scales.
        m_buttonSprite.foregroundSpriteMode = iconSpriteName == "ButtonPlay" ? UIForegroundSpriteMode.Fill : UIForegroundSpriteMode.Scale;
    }

    /// <summary>
    /// A guide matches when any word matches; for "road water" either "road" or "water" counts.
    /// Empty words, such as those from doubled spaces, match everything.
    /// </summary>
    public bool CheckIfShouldBeVisible(GuideInfo.Categories categories, string searchString)
    {
        // Lowercasing both sides makes matching case-insensitive, and Trim drops outer spaces, so
        // "  Bus " searches for "bus".
        string[] splittedSearchStrings = searchString.ToLower().Trim().Split(' ');
        bool containsSearchString = splittedSearchStrings.Length == 0 ? true : false;

        for (int i = 0; i < splittedSearchStrings.Length; i++)
        {
            var currentSearchString = splittedSearchStrings[i];
            containsSearchString |= string.IsNullOrEmpty(currentSearchString) || m_guideEntry.GetName().ToLower().Contains(currentSearchString) || m_guideEntry.GetDescription().ToLower().Contains(currentSearchString);
        }

        // Category and search must both pass; the row's visibility is set to the result, which is
        // also returned.
        bool shouldBeVisible = m_guideEntry.BelongsTo(categories) && containsSearchString;
        component.isVisible = shouldBeVisible;

        return shouldBeVisible;
    }

    public void ScrollIntoViewWithAutoLayoutPadding(UIScrollablePanel parent)
    {
        // Does nothing for a component that is not directly in this panel.
        if (!parent.components.Contains(component))
            return;

        // Visible area: the scroll offset shifted by the scroll padding and shrunk by the padding
        // on each axis.
        Rect rect = new Rect((Vector2)parent.scrollPosition + new Vector2((float)parent.scrollPadding.left, (float)parent.scrollPadding.top), parent.size - new Vector2((float)parent.scrollPadding.horizontal, (float)parent.scrollPadding.vertical)).RoundToInt();
        Vector3 relativePosition = component.relativePosition;
        Vector2 size = component.size;
        RectOffset autoLayoutPadding = parent.autoLayoutPadding;
        // The row's rect, made taller by the auto-layout top and bottom padding so that gap
        // scrolls into view with it.
        Rect result = new Rect((Vector2)parent.scrollPosition + new Vector2(relativePosition.x, relativePosition.y), size + new Vector2(0f, (float)autoLayoutPadding.top + (float)autoLayoutPadding.bottom)).RoundToInt();

        // A row already fully inside the area leaves the scroll position alone.
        if (rect.Contains(result))
            return;

        Vector2 scrollPosition = parent.scrollPosition;

        // Off to the left or top, the row's edge is aligned with the padded edge; off to the right
        // or bottom, its far edge is.
        if (result.xMin < rect.xMin)
        {
            scrollPosition.x = result.xMin - parent.scrollPadding.left;
        }
        else if (result.xMax > rect.xMax)
        {
            scrollPosition.x = result.xMax - System.Math.Max(parent.size.x, size.x) + parent.scrollPadding.horizontal;
        }

        if (result.y < rect.y)
        {
            scrollPosition.y = result.yMin - parent.scrollPadding.top;
        }
        else if (result.yMax > rect.yMax)
        {
            // Example with no scroll padding: scroll y 0, panel height 200, row at y 190 and 30
            // high with 5 above and below gives yMax 230, so scroll y becomes 230 minus 200, or
            // 30.
            scrollPosition.y = result.yMax - System.Math.Max(parent.size.y, size.y) + parent.scrollPadding.vertical;
        }

        parent.scrollPosition = scrollPosition;
    }

    #region Event handlers

    protected void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        switch (p.keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
            case KeyCode.RightArrow:
            case KeyCode.LeftArrow:
                // Without a subscriber the key is left unused for other handlers.
                if (EventKeyPress == null)
                    return;
                EventKeyPress(comp, p);
                p.Use();
                break;
        }
    }
    #endregion

    #region Lifecycle callbacks

    private void Awake()
    {
        m_buttonClickableArea = Find<UIButton>("ButtonClickableArea");
        m_buttonSprite = Find<UIButton>("ButtonSprite");
        m_label = Find<UILabel>("Label");

        m_buttonClickableArea.color = m_color;
        m_buttonClickableArea.eventClicked += OnClicked;

        // Locale changes re-read the entry name; OnDestroy unsubscribes.
        LocaleManager.eventUIComponentLocaleChanged += OnLocaleChanged;

        if (EventStarted != null)
            EventStarted(this);
    }

    private void OnLocaleChanged()
    {
        m_label.text = m_guideEntry.GetName();
        m_label.FitString(true);
    }

    private void OnDestroy()
    {
        LocaleManager.eventUIComponentLocaleChanged -= OnLocaleChanged;
        if (m_buttonClickableArea != null)
            m_buttonClickableArea.eventClicked -= OnClicked;
        if (m_parent != null)
            m_parent.EventEntryIndexChanged -= OnEntryIndexChanged;

        // Clearing the events drops every subscriber reference.
        EventLogEntryClicked = null;
        EventStarted = null;
        EventKeyPress = null;
    }

    private void OnClicked(UIComponent c, UIMouseEventParameter e)
    {
        Select();
    }

    private void OnEntryIndexChanged()
    {
        // Any index change on the parent clears this row's selection.
        Deselect();
    }

    #endregion
}
