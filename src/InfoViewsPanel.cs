/*
 * Base class for a panel of info-view buttons held in m_ChildContainer, where each button's zOrder
 * doubles as its selection index. RefreshPanel resets a reuse cursor, and overriding subclasses
 * then call SpawnButtonEntry once per entry. That call reuses existing children in order before
 * attaching new ones from a template. Clicks go through OnClick to OnButtonClicked and
 * SelectByIndex, which update button states and the tutorial advisor, and Update re-applies the
 * Focused state every frame. The panel refreshes on Awake, level load, milestone updates and
 * locale changes, and clears its selection and the info mode when hidden.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public abstract class InfoViewsPanel : ToolsModifierControl
{
	private static readonly string kInfoViewButtonTemplate = "InfoViewButtonTemplate";

	public UITextureAtlas m_Atlas;

	public UIComponent m_ChildContainer;

	public UIComponent m_ParentButton;

	/// <summary>
	/// Reuse cursor: the index of the next child that SpawnButtonEntry will reconfigure; CleanPanel
	/// sets it back to 0.
	/// </summary>
	private int m_ObjectIndex;

	private UIComponent m_AdvisorFocus;

	/// <summary>
	/// -1 means nothing is selected; any other value is an index into m_ChildContainer's children.
	/// </summary>
	protected int m_SelectedIndex = -1;

	public bool isVisible
	{
		get
		{
			return base.component.isVisible;
		}
	}

	public int selectedIndex
	{
		get
		{
			return m_SelectedIndex;
		}
		// A value equal to the current index is ignored, so the advisor is not refreshed; any
		// other value is clamped inside SelectByIndex.
		set
		{
			if (value != m_SelectedIndex)
			{
				SelectByIndex(value, true);
			}
		}
	}

	protected virtual void ShowSelectedIndex()
	{
		// Runs every frame from Update, setting the selected button back to Focused; an index
		// outside the children does nothing.
		if (selectedIndex >= 0 && selectedIndex <= m_ChildContainer.childCount - 1)
		{
			UIButton uIButton = m_ChildContainer.components[selectedIndex] as UIButton;
			if (uIButton != null)
			{
				uIButton.state = UIButton.ButtonState.Focused;
			}
		}
	}

	protected void SelectByIndex(int value, bool focusAdvisor)
	{
		// Clamps to the range -1 to childCount - 1: with 5 children, 9 becomes 4 and -3 becomes
		// -1.
		value = Mathf.Max(Mathf.Min(value, m_ChildContainer.childCount - 1), -1);
		if (focusAdvisor)
		{
			// The advisor is updated even when the clamped index equals the current one.
			SetAdvisorFocus(value);
		}
		// Only a real change rewrites the button states: the selected child becomes Focused and
		// every other UIButton child Normal, while non-button children are skipped.
		if (value != m_SelectedIndex)
		{
			m_SelectedIndex = value;
			for (int i = 0; i < m_ChildContainer.childCount; i++)
			{
				UIButton uIButton = m_ChildContainer.components[i] as UIButton;
				if (!(uIButton == null))
				{
					if (i == value)
					{
						uIButton.state = UIButton.ButtonState.Focused;
					}
					else
					{
						uIButton.state = UIButton.ButtonState.Normal;
					}
				}
			}
		}
	}

	protected void OnMouseUp(UIComponent comp, UIMouseEventParameter p)
	{
		// Only children of m_ChildContainer are unfocused; the selected one gets its Focused state
		// back from ShowSelectedIndex on the next Update.
		if (m_ChildContainer.components.Contains(p.source))
		{
			p.source.Unfocus();
		}
	}

	private void SetAdvisorFocus(int idx)
	{
		if (idx >= 0 && idx < m_ChildContainer.childCount)
		{
			m_AdvisorFocus = m_ChildContainer.components[idx];
		}
		else
		{
			m_AdvisorFocus = null;
		}
		UpdateAdvisor();
	}

	private void UpdateAdvisor()
	{
		if (ToolsModifierControl.advisorPanel != null)
		{
			if (m_AdvisorFocus != null)
			{
				// The key "InfoView" plus the component name selects both the advisor text and a
				// saved flag that defaults to true. The first time a given view is focused the
				// advisor is shown and the flag is cleared; later focuses only refresh the advisor
				// content.
				string text = "InfoView" + m_AdvisorFocus.name;
				string iconName = "ToolbarIconZoomOutCity";
				string spriteName = TutorialAdvisorPanel.GetSpriteName(text);
				// Buttons supply their normal foreground sprite as the icon; other components keep
				// the zoom-out toolbar icon.
				if (m_AdvisorFocus is UIButton)
				{
					iconName = ((UIButton)m_AdvisorFocus).normalFgSprite;
				}
				SavedBool savedBool = new SavedBool(text, Settings.userGameState, true);
				if (savedBool)
				{
					ToolsModifierControl.advisorPanel.Show(text, iconName, spriteName, 0f, false, true);
					savedBool.value = false;
				}
				else
				{
					ToolsModifierControl.advisorPanel.Refresh(text, iconName, spriteName);
				}
			}
			else
			{
				// With nothing focused, the advisor is refreshed with a null key.
				ToolsModifierControl.advisorPanel.Refresh(null);
			}
		}
	}

	protected void OnEnable()
	{
		// Each subscription here is removed in OnDisable with an equal delegate; the milestone
		// handler is attached only if UnlockManager already exists when the panel is enabled.
		Singleton<LoadingManager>.instance.m_levelLoaded += new LoadingManager.LevelLoadedHandler(OnLevelLoaded);
		if (Singleton<UnlockManager>.exists)
		{
			Singleton<UnlockManager>.instance.m_milestonesUpdated += new System.Action(RefreshPanel);
		}
		LocaleManager.eventLocaleChanged += new LocaleManager.LocaleChangedHandler(RefreshPanel);
	}

	protected void OnDisable()
	{
		Singleton<LoadingManager>.instance.m_levelLoaded -= new LoadingManager.LevelLoadedHandler(OnLevelLoaded);
		if (Singleton<UnlockManager>.exists)
		{
			Singleton<UnlockManager>.instance.m_milestonesUpdated -= new System.Action(RefreshPanel);
		}
		LocaleManager.eventLocaleChanged -= new LocaleManager.LocaleChangedHandler(RefreshPanel);
	}

	private void OnLevelLoaded(SimulationManager.UpdateMode mode)
	{
		RefreshPanel();
	}

	public void CleanPanel()
	{
		m_ObjectIndex = 0;
	}

	public virtual void RefreshPanel()
	{
		CleanPanel();
	}

	protected UIButton SpawnButtonEntry(string name, string spriteBase, string localeID, int index, bool enabled)
	{
		UIButton uIButton = null;
		// Reuses the child at the cursor when one exists; otherwise it attaches a new button
		// created from the template.
		uIButton = ((m_ChildContainer.childCount <= m_ObjectIndex) ? (m_ChildContainer.AttachUIComponent(UITemplateManager.GetAsGameObject(InfoViewsPanel.kInfoViewButtonTemplate)) as UIButton) : (m_ChildContainer.components[m_ObjectIndex] as UIButton));
		TutorialUITag tutorialUITag = uIButton.gameObject.GetComponent<TutorialUITag>();
		if (tutorialUITag == null)
		{
			tutorialUITag = uIButton.gameObject.AddComponent<TutorialUITag>();
		}
		tutorialUITag.tutorialTag = "Info" + name;
		tutorialUITag.m_ParentOverride = m_ParentButton;
		uIButton.pivot = UIPivotPoint.TopCenter;
		uIButton.atlas = m_Atlas;
		uIButton.text = string.Empty;
		uIButton.playAudioEvents = true;
		uIButton.name = name;
		uIButton.tooltipAnchor = UITooltipAnchor.Anchored;
		uIButton.tabStrip = true;
		uIButton.horizontalAlignment = UIHorizontalAlignment.Center;
		uIButton.verticalAlignment = UIVerticalAlignment.Middle;
		// zOrder is set to the caller's index, which OnClick later reads back as the selection
		// index.
		uIButton.zOrder = index;
		uIButton.isEnabled = enabled;
		// Sprite names are spriteBase plus name plus a state suffix: spriteBase "Icon" and name
		// "Foo" give "IconFoo", "IconFooFocused", "IconFooHovered" and so on.
		string text = spriteBase + name;
		uIButton.normalFgSprite = text;
		uIButton.focusedFgSprite = text + "Focused";
		uIButton.hoveredFgSprite = text + "Hovered";
		uIButton.pressedFgSprite = text + "Pressed";
		uIButton.disabledFgSprite = text + "Disabled";
		uIButton.tooltip = Locale.Get(localeID, name);
		uIButton.group = base.component;
		m_ObjectIndex++;
		return uIButton;
	}

	protected virtual void OnVisibilityChanged(UIComponent comp, bool visible)
	{
		// Hiding the panel clears the info mode and the selection, except while the policies panel
		// is visible.
		if (!visible && (policiesPanel == null || !policiesPanel.isVisible))
		{
			if (Singleton<InfoManager>.exists)
			{
				Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
			}
			selectedIndex = -1;
		}
	}

	protected virtual void OnClick(UIComponent comp, UIMouseEventParameter p)
	{
		UIButton uIButton = p.source as UIButton;
		// Ignores clicks on anything that is not a UIButton whose parent is m_ChildContainer.
		if (!(uIButton != null) || !(uIButton.parent == m_ChildContainer))
		{
			return;
		}
		int num = uIButton.zOrder;
		// Clicking the button that is already selected deselects it by passing -1.
		if (num == selectedIndex)
		{
			num = -1;
			uIButton.Unfocus();
		}
		// OnButtonClicked runs before SelectByIndex, so inside it selectedIndex still holds the
		// previous value.
		OnButtonClicked(num);
		SelectByIndex(num, true);
	}

	protected virtual void OnButtonClicked(int index)
	{
	}

	private void Update()
	{
		ShowSelectedIndex();
	}

	private void Awake()
	{
		// Awake calls the virtual RefreshPanel, so a subclass override fills the container at
		// startup.
		RefreshPanel();
	}
}
