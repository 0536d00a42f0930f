/*
 * Runs the tutorial log panel, which lists every guide that has been shown at least once or
 * disabled, filtered by category tab and by search text. `CreateGuideInfoEntries` reads guide
 * metadata by reflection from `GuideController` fields. `UpdateTriggerEntries` reads trigger
 * objects from the fields of twelve manager singletons. Both fill arrays indexed by the same
 * metadata index. `CreateLogEntryTemplates` pairs the two arrays slot by slot to build entry rows
 * inside the scrollable panel. It runs once in `Start` and again each time the panel becomes
 * visible. Clicking an entry or moving with the arrow keys updates `m_selectedEntryIndex`, and a
 * click also fills the title, description and advisor sprite area. Left and right arrows switch
 * tabs.
 */
using System;
using System.Linq;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class TutorialsLogPanel : UICustomControl
{
	public virtual void OnClosed()
	{
		// Hides the panel through the UI library, using this control's runtime type name as the
		// panel name.
		UIView.library.Hide(base.GetType().Name, -1);
	}

	protected void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		switch (p.keycode)
		{
		case KeyCode.Escape:
			this.OnClosed();
			p.Use();
			break;
		case KeyCode.UpArrow:
		case KeyCode.DownArrow:
		case KeyCode.LeftArrow:
		case KeyCode.RightArrow:
			// Arrow keys act relative to the current selection. `p.Use()` marks the key as
			// consumed after either branch.
			this.OnEntryKeyPress(this.m_selectedEntryIndex, p.keycode);
			p.Use();
			break;
		}
	}

	private void OnEntryKeyPress(int index, KeyCode key)
	{
		// Up needs a selection above the first slot. Down is bounded by the template array's
		// length, which is at least `GuideController.GUIDE_COUNT`, not by the panel's child count.
		// Left and right always pass this guard.
		bool handled = (key == KeyCode.UpArrow && index > 0) || (key == KeyCode.DownArrow && index < this.m_logEntryTemplates.Length - 1) || key == KeyCode.LeftArrow || key == KeyCode.RightArrow;
		if (!handled)
		{
			return;
		}
		switch (key)
		{
		case KeyCode.UpArrow:
		case KeyCode.DownArrow:
		{
			int nextEntryIndex = this.GetNextEntryIndex(index, key);
			if (nextEntryIndex < 0)
			{
				break;
			}
			// `nextEntryIndex` is a child position in the scrollable panel, so the matching
			// template is looked up by its component rather than by array slot.
			TutorialLogEntryTemplate tutorialLogEntryTemplate = this.m_logEntryTemplates.FirstOrDefault((TutorialLogEntryTemplate e) => e != null && e.component == this.m_scrollablePanel.components[nextEntryIndex]);
			// Listeners are notified before the new entry is selected.
			TutorialsLogPanel.EntryIndexChangedEventHandler eventEntryIndexChanged = this.EventEntryIndexChanged;
			if (eventEntryIndexChanged != null)
			{
				eventEntryIndexChanged();
			}
			if (tutorialLogEntryTemplate != null)
			{
				tutorialLogEntryTemplate.Select();
			}
			this.m_selectedEntryIndex = nextEntryIndex;
			break;
		}
		case KeyCode.LeftArrow:
			this.m_tabstrip.selectedIndex = Mathf.Max(this.m_tabstrip.selectedIndex - 1, 0);
			break;
		case KeyCode.RightArrow:
			// The tab index is clamped to 0–4, the five tabs `IndexToCategory` maps.
			this.m_tabstrip.selectedIndex = Mathf.Min(this.m_tabstrip.selectedIndex + 1, 4);
			break;
		default:
			return;
		}
	}

	/// <summary>
	/// Returns the nearest visible child of the scrollable panel in the key's direction, or -1 when
	/// there is none or the key is not up or down. For example, from index 2 with Down, if child 3
	/// is hidden and child 4 is visible, the result is 4.
	/// </summary>
	private int GetNextEntryIndex(int index, KeyCode key)
	{
		if (key != KeyCode.UpArrow)
		{
			if (key == KeyCode.DownArrow)
			{
				for (int i = index + 1; i < this.m_scrollablePanel.components.Count; i++)
				{
					UIComponent uicomponent = this.m_scrollablePanel.components[i];
					if (!(uicomponent == null) && uicomponent.isVisible)
					{
						return i;
					}
				}
			}
		}
		else
		{
			for (int j = index - 1; j >= 0; j--)
			{
				UIComponent previousComponent = this.m_scrollablePanel.components[j];
				if (!(previousComponent == null) && previousComponent.isVisible)
				{
					return j;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Static handler for the search field. A key already consumed elsewhere is ignored.
	/// </summary>
	private static void OnSearchKeyDown(UIComponent comp, UIKeyEventParameter eventParam)
	{
		if (eventParam.used)
		{
			return;
		}
		char character = eventParam.character;
		// Any character that is not a letter, digit, whitespace or control character is consumed
		// here.
		if (!char.IsControl(character) && !char.IsLetterOrDigit(character) && !char.IsWhiteSpace(character))
		{
			eventParam.Use();
		}
		if (eventParam.keycode == KeyCode.Escape)
		{
			comp.Unfocus();
		}
	}

	private void OnSearchTextChanged(UIComponent comp, string value)
	{
		this.FilterEntryList(value);
	}

	private static void OnEntryStarted(TutorialLogEntryTemplate entry)
	{
		entry.LoadGuideInfoEntry();
	}

	/// <summary>
	/// Switching tabs scrolls back to the top and clears the info area. It then re-filters every
	/// entry by the new tab's category plus the current search text.
	/// </summary>
	private void OnTabstripIndexChanged(UIComponent comp, int index)
	{
		this.m_scrollablePanel.scrollPosition = Vector2.zero;
		this.ResetInfoPanel();
		foreach (TutorialLogEntryTemplate tutorialLogEntryTemplate in this.m_logEntryTemplates)
		{
			if (!(tutorialLogEntryTemplate == null))
			{
				GuideInfo.Categories categories = TutorialsLogPanel.IndexToCategory(index);
				bool visible = tutorialLogEntryTemplate.CheckIfShouldBeVisible(categories, this.m_textFieldSearch.text);
				// A selected entry that is still visible after filtering is selected again.
				if (visible && tutorialLogEntryTemplate.m_isSelected)
				{
					tutorialLogEntryTemplate.Select();
				}
			}
		}
		// Focus returns to the panel so its key handler keeps receiving arrow keys.
		base.component.Focus();
	}

	/// <summary>
	/// Lays out the info area for when the advisor image is shown or missing. With the sprite, the
	/// wrapper auto-lays out, the info panel is anchored top-left and the title gets a top padding
	/// of 15. Without it, the info panel has no anchor and the top padding is 0.
	/// </summary>
	private void OnAdvisorSpriteVisibilityChanged(UIComponent comp, bool visible)
	{
		this.m_panelInfoWrapper.autoLayout = visible;
		UIAnchorStyle uianchorStyle = (visible ? (UIAnchorStyle.Top | UIAnchorStyle.Left) : UIAnchorStyle.None);
		this.m_panelInfo.anchor = uianchorStyle;
		RectOffset padding = (visible ? new RectOffset(10, 0, 15, 10) : new RectOffset(10, 0, 0, 10));
		this.m_labelTitle.padding = padding;
	}

	/// <summary>
	/// Only becoming visible matters. Entries are rebuilt because trigger display counts may have
	/// changed since the last time.
	/// </summary>
	private void OnComponentVisibilityChanged(UIComponent comp, bool visible)
	{
		if (!visible)
		{
			return;
		}
		this.CreateLogEntryTemplates();
		this.SelectFirstEntry();
		// Runs after `CreateLogEntryTemplates` because tab visibility reads the categories
		// gathered there.
		this.ToggleTabVisibility();
		this.m_tabstrip.selectedIndex = 0;
		this.HighlightSelected();
		base.component.Focus();
	}

	private void ToggleTabVisibility()
	{
		for (int i = 0; i < this.m_tabstrip.tabCount; i++)
		{
			this.m_tabstrip.tabs[i].isVisible = this.ShouldTabBeVisible(i);
		}
	}

	/// <summary>
	/// Calls `Select` on any template flagged as selected, such as the one chosen by
	/// `SelectFirstEntry`.
	/// </summary>
	private void HighlightSelected()
	{
		foreach (TutorialLogEntryTemplate tutorialLogEntryTemplate in this.m_logEntryTemplates)
		{
			if (!(tutorialLogEntryTemplate == null) && tutorialLogEntryTemplate.m_isSelected)
			{
				tutorialLogEntryTemplate.Select();
			}
		}
	}

	private void OnLogEntryClicked(TutorialLogEntryTemplate entryTemplate)
	{
		TutorialsLogPanel.EntryIndexChangedEventHandler eventEntryIndexChanged = this.EventEntryIndexChanged;
		if (eventEntryIndexChanged != null)
		{
			eventEntryIndexChanged();
		}
		TutorialsLogPanel.GuideInfoEntry guideInfoEntry = entryTemplate.GetGuideInfoEntry();
		if (guideInfoEntry == null)
		{
			return;
		}
		this.m_labelTitle.text = guideInfoEntry.GetName();
		this.m_labelTitle.FitString(true);
		this.m_labelDescription.text = guideInfoEntry.GetDescription();
		string advisorSprite = guideInfoEntry.GetAdvisorSprite();
		this.m_advisorSprite.spriteName = advisorSprite;
		// The advisor image is shown only when the atlas holds a sprite with the built name. That
		// visibility change drives `OnAdvisorSpriteVisibilityChanged`.
		bool hasSprite = this.m_advisorSprite.atlas.spriteNames.Contains(advisorSprite);
		this.m_advisorSprite.isVisible = hasSprite;
		UIComponent uicomponent = this.m_scrollablePanel.components.FirstOrDefault((UIComponent c) => c != null && c == entryTemplate.component);
		int entryIndex = this.m_scrollablePanel.components.IndexOf(uicomponent);
		// Stores the entry's position among the panel's children, falling back to 0 when it is not
		// found.
		this.m_selectedEntryIndex = ((entryIndex < 0) ? 0 : entryIndex);
	}

	/// <summary>
	/// The three tables are indexed by a guide's metadata index and need at least GuideController.GUIDE_COUNT slots.
	/// </summary>
	private void Awake()
	{
		// An array that is already long enough is kept with its contents.
		if (this.m_guideTriggerEntries == null || this.m_guideTriggerEntries.Length < GuideController.GUIDE_COUNT)
		{
			this.m_guideTriggerEntries = new GuideTriggerBase[GuideController.GUIDE_COUNT];
		}
		if (this.m_logEntryTemplates == null || this.m_logEntryTemplates.Length < GuideController.GUIDE_COUNT)
		{
			this.m_logEntryTemplates = new TutorialLogEntryTemplate[GuideController.GUIDE_COUNT];
		}
		if (this.m_guideInfoEntries == null || this.m_guideInfoEntries.Length < GuideController.GUIDE_COUNT)
		{
			this.m_guideInfoEntries = new TutorialsLogPanel.GuideInfoEntry[GuideController.GUIDE_COUNT];
		}
	}

	/// <summary>
	/// Child controls must be found before any event is hooked to them. Guide info entries must
	/// exist before templates are built, because templates pair them with triggers slot by slot.
	/// </summary>
	private void Start()
	{
		this.m_panelInfo = base.Find<UIPanel>("PanelInfo");
		this.m_panelInfoWrapper = base.Find<UIPanel>("PanelInfoWrapper");
		this.m_advisorSprite = base.Find<UISprite>("AdvisorSprite");
		this.m_labelTitle = base.Find<UILabel>("LabelTitle");
		this.m_labelDescription = base.Find<UILabel>("LabelDescription");
		this.m_textFieldSearch = base.Find<UITextField>("TextFieldSearch");
		this.m_tabstrip = base.Find<UITabstrip>("Tabstrip");
		this.m_scrollablePanel = base.Find<UIScrollablePanel>("ScrollablePanel");
		base.component.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(this.OnComponentVisibilityChanged);
		this.m_advisorSprite.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(this.OnAdvisorSpriteVisibilityChanged);
		this.m_tabstrip.eventSelectedIndexChanged += new PropertyChangedEventHandler<int>(this.OnTabstripIndexChanged);
		this.m_textFieldSearch.eventTextChanged += new PropertyChangedEventHandler<string>(this.OnSearchTextChanged);
		this.m_textFieldSearch.eventKeyDown += TutorialsLogPanel.OnSearchKeyDown;
		this.m_labelDescription.eventTextChanged += new PropertyChangedEventHandler<string>(this.OnDescriptionTextChanged);
		this.CreateGuideInfoEntries();
		this.CreateLogEntryTemplates();
		this.SelectFirstEntry();
	}

	private void OnDescriptionTextChanged(UIComponent component, string value)
	{
		// The description background sprite is shown only while there is text.
		this.m_labelDescription.backgroundSprite = (string.IsNullOrEmpty(value) ? string.Empty : "InfoviewPanel");
	}

	private void FilterEntryList(string searchString)
	{
		foreach (TutorialLogEntryTemplate tutorialLogEntryTemplate in this.m_logEntryTemplates)
		{
			if (!(tutorialLogEntryTemplate == null))
			{
				// The search string is applied together with the category of the tab currently
				// selected.
				GuideInfo.Categories categories = TutorialsLogPanel.IndexToCategory(this.m_tabstrip.selectedIndex);
				tutorialLogEntryTemplate.CheckIfShouldBeVisible(categories, searchString);
			}
		}
	}

	private void ResetInfoPanel()
	{
		this.m_labelTitle.text = string.Empty;
		this.m_labelDescription.text = string.Empty;
		this.m_advisorSprite.spriteName = string.Empty;
	}

	/// <summary>
	/// Each unsubscription is skipped if the component or sprite it depends on is null.
	/// </summary>
	private void OnDestroy()
	{
		if (this.component != null)
		{
			this.component.eventVisibilityChanged -= new PropertyChangedEventHandler<bool>(this.OnComponentVisibilityChanged);
		}
		if (this.m_advisorSprite != null)
		{
			this.m_advisorSprite.eventVisibilityChanged -= new PropertyChangedEventHandler<bool>(this.OnAdvisorSpriteVisibilityChanged);
		}
	}

	/// <summary>
	/// Reads every public GuideInfo field of GuideController that has GuideMetaDataAttribute
	/// and stores it at the attribute's index. The value itself comes from GuideManager's
	/// properties. Guides that need an unowned DLC are skipped.
	/// </summary>
	private void CreateGuideInfoEntries()
	{
		if (this.m_guideInfoEntries == null || this.m_guideInfoEntries.Length < GuideController.GUIDE_COUNT)
		{
			this.m_guideInfoEntries = new TutorialsLogPanel.GuideInfoEntry[GuideController.GUIDE_COUNT];
		}
		const BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public;
		foreach (FieldInfo fieldInfo in typeof(GuideController).GetFields(bindingAttr))
		{
			object[] customAttributes = fieldInfo.GetCustomAttributes(typeof(GuideMetaDataAttribute), false);
			if (customAttributes.Length != 0 && fieldInfo.FieldType == typeof(GuideInfo))
			{
				// A field with several attributes fills several slots. Each slot gets the same
				// `GuideInfo` value but its own index, categories, sprite and service.
				if (customAttributes.Length > 1)
				{
					for (int j = 0; j < customAttributes.Length; j++)
					{
						GuideMetaDataAttribute guideMetaDataAttribute = (GuideMetaDataAttribute)customAttributes[j];
						if (!(guideMetaDataAttribute == null))
						{
							if (guideMetaDataAttribute.dlc == SteamHelper.DLC.None || SteamHelper.IsDLCOwned(guideMetaDataAttribute.dlc))
							{
								int index = guideMetaDataAttribute.index;
								GuideInfo.Categories categories = guideMetaDataAttribute.categories;
								string sprite = guideMetaDataAttribute.sprite;
								GuideInfo guide = (GuideInfo)fieldInfo.GetValue(Singleton<GuideManager>.instance.m_properties);
								// `index` must be below `GUIDE_COUNT`. A later attribute with the
								// same index overwrites the earlier entry.
								this.m_guideInfoEntries[index] = new TutorialsLogPanel.GuideInfoEntry(guide, categories, sprite, guideMetaDataAttribute.service);
							}
						}
					}
				}
				else
				{
					GuideMetaDataAttribute singleAttribute = (GuideMetaDataAttribute)customAttributes[0];
					if (!(singleAttribute == null))
					{
						if (singleAttribute.dlc == SteamHelper.DLC.None || SteamHelper.IsDLCOwned(singleAttribute.dlc))
						{
							int singleIndex = singleAttribute.index;
							GuideInfo.Categories singleCategories = singleAttribute.categories;
							string singleSprite = singleAttribute.sprite;
							GuideInfo singleGuide = (GuideInfo)fieldInfo.GetValue(Singleton<GuideManager>.instance.m_properties);
							this.m_guideInfoEntries[singleIndex] = new TutorialsLogPanel.GuideInfoEntry(singleGuide, singleCategories, singleSprite, singleAttribute.service);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Managers are scanned in this order. If two of them declare the same metadata index, the
	/// later one's trigger wins.
	/// </summary>
	private void UpdateTriggerEntries()
	{
		this.CreateGuideTriggerEntries(Singleton<GuideManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<DistrictManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<BuildingManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<TransportManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<NetManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<EconomyManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<GameAreaManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<TerrainManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<UnlockManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<ZoneManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<EventManager>.instance);
		this.CreateGuideTriggerEntries(Singleton<WaterManager>.instance);
	}

	private void CreateGuideTriggerEntries(object obj)
	{
		if (this.m_guideTriggerEntries == null || this.m_guideTriggerEntries.Length < GuideController.GUIDE_COUNT)
		{
			this.m_guideTriggerEntries = new GuideTriggerBase[GuideController.GUIDE_COUNT];
		}
		const BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public;
		foreach (FieldInfo fieldInfo in obj.GetType().GetFields(bindingAttr))
		{
			object[] customAttributes = fieldInfo.GetCustomAttributes(typeof(GuideMetaDataAttribute), false);
			if (customAttributes.Length != 0)
			{
				// Fields holding a single trigger or an array of triggers are both accepted here.
				if (typeof(GuideTriggerBase).IsAssignableFrom(fieldInfo.FieldType) || (fieldInfo.FieldType.IsArray && typeof(GuideTriggerBase).IsAssignableFrom(fieldInfo.FieldType.GetElementType())))
				{
					if (customAttributes.Length > 1)
					{
						// With several attributes, the field is read as an array. Each attribute
						// takes the element at its service's public service index and stores it at
						// the attribute's own index.
						GuideTriggerBase[] array = (GuideTriggerBase[])fieldInfo.GetValue(obj);
						for (int j = 0; j < customAttributes.Length; j++)
						{
							GuideMetaDataAttribute guideMetaDataAttribute = (GuideMetaDataAttribute)customAttributes[j];
							int index = guideMetaDataAttribute.index;
							GuideTriggerBase guideTriggerBase = array[ItemClass.GetPublicServiceIndex(guideMetaDataAttribute.service)];
							this.m_guideTriggerEntries[index] = guideTriggerBase;
						}
					}
					else
					{
						GuideMetaDataAttribute singleAttribute = (GuideMetaDataAttribute)customAttributes[0];
						int singleIndex = singleAttribute.index;
						// A field with a single attribute is cast directly to `GuideTriggerBase`,
						// so it has to hold one trigger rather than an array.
						GuideTriggerBase singleTrigger = (GuideTriggerBase)fieldInfo.GetValue(obj);
						this.m_guideTriggerEntries[singleIndex] = singleTrigger;
					}
				}
			}
		}
	}

	private void CreateLogEntryTemplates()
	{
		// Existing entry row instances are cleared first, then triggers are re-read so that
		// current display counts and disabled flags are used.
		UITemplateManager.ClearInstances("TutorialLogEntry", true);
		this.UpdateTriggerEntries();
		if (this.m_logEntryTemplates == null || this.m_logEntryTemplates.Length < GuideController.GUIDE_COUNT)
		{
			this.m_logEntryTemplates = new TutorialLogEntryTemplate[GuideController.GUIDE_COUNT];
		}
		int createdCount = 0;
		for (int i = 0; i < this.m_guideInfoEntries.Length; i++)
		{
			TutorialsLogPanel.GuideInfoEntry guideInfoEntry = this.m_guideInfoEntries[i];
			GuideTriggerBase trigger = this.m_guideTriggerEntries[i];
			if (guideInfoEntry == null || trigger == null)
			{
				continue;
			}
			// A guide is listed only when it has been displayed at least once or is disabled. For
			// example, a trigger with a display count of 0 that is not disabled produces no row.
			if (trigger.m_displayCount > 0 || trigger.m_disabled)
			{
				// Slots whose guide is already contained in some template in the array are
				// skipped.
				int existingCount = this.m_logEntryTemplates.Count((TutorialLogEntryTemplate e) => e != null && e.ContainsGuide(guideInfoEntry));
				if (existingCount <= 0)
				{
					TutorialLogEntryTemplate tutorialLogEntryTemplate = UITemplateManager.Get<TutorialLogEntryTemplate>("TutorialLogEntry");
					tutorialLogEntryTemplate.EventLogEntryClicked += this.OnLogEntryClicked;
					tutorialLogEntryTemplate.EventStarted += TutorialsLogPanel.OnEntryStarted;
					tutorialLogEntryTemplate.EventKeyPress += this.OnKeyDown;
					tutorialLogEntryTemplate.Initialize(guideInfoEntry, this);
					this.m_scrollablePanel.AttachUIComponent(tutorialLogEntryTemplate.gameObject);
					this.m_logEntryTemplates[i] = tutorialLogEntryTemplate;
					// The union of categories from every entry built so far is kept in
					// `m_categories`. `ShouldTabBeVisible` reads it.
					this.m_categories |= guideInfoEntry.m_categories;
					createdCount++;
				}
			}
		}
		// With no new rows, the title and description show the localized empty-log message.
		// Otherwise the info area is cleared.
		if (createdCount == 0)
		{
			this.m_labelTitle.text = Locale.Get("PANEL_TUTORIAL_MESSAGES_LOG_EMPTY_TITLE");
			this.m_labelDescription.text = Locale.Get("PANEL_TUTORIAL_MESSAGES_LOG_EMPTY_DESC");
			return;
		}
		this.ResetInfoPanel();
	}

	/// <summary>
	/// Only flags the template in the lowest non-null slot. `HighlightSelected` or a tab change
	/// then calls `Select` on it.
	/// </summary>
	private void SelectFirstEntry()
	{
		foreach (TutorialLogEntryTemplate tutorialLogEntryTemplate in this.m_logEntryTemplates)
		{
			if (!(tutorialLogEntryTemplate == null))
			{
				tutorialLogEntryTemplate.m_isSelected = true;
				break;
			}
		}
	}

	/// <summary>
	/// Tabs 0–4 map to categories. Any other index yields `None`, which matches no entry.
	/// </summary>
	private static GuideInfo.Categories IndexToCategory(int index)
	{
		switch (index)
		{
		case 0:
			return GuideInfo.Categories.All;
		case 1:
			return GuideInfo.Categories.Services;
		case 2:
			return GuideInfo.Categories.CityPlanning;
		case 3:
			return GuideInfo.Categories.Transport;
		case 4:
			return GuideInfo.Categories.Interface;
		default:
			return GuideInfo.Categories.None;
		}
	}

	private bool ShouldTabBeVisible(int tabIndex)
	{
		// Tab 0 is always shown. Any other tab is shown when its category shares a bit with the
		// gathered `m_categories`.
		return tabIndex == 0 || (this.m_categories & TutorialsLogPanel.IndexToCategory(tabIndex)) > GuideInfo.Categories.None;
	}

	private const string kTutorialLogEntry = "TutorialLogEntry";

	/// <summary>
	/// Trigger objects indexed by guide metadata index, filled from manager fields.
	/// </summary>
	private GuideTriggerBase[] m_guideTriggerEntries;

	private TutorialsLogPanel.GuideInfoEntry[] m_guideInfoEntries;

	private TutorialLogEntryTemplate[] m_logEntryTemplates;

	/// <summary>
	/// Position of the selected row among the scrollable panel's children, not a slot in
	/// `m_logEntryTemplates`.
	/// </summary>
	private int m_selectedEntryIndex;

	private GuideInfo.Categories m_categories;

	private UIPanel m_panelInfo;

	private UIPanel m_panelInfoWrapper;

	private UISprite m_advisorSprite;

	private UILabel m_labelTitle;

	private UILabel m_labelDescription;

	private UITextField m_textFieldSearch;

	private UITabstrip m_tabstrip;

	private UIScrollablePanel m_scrollablePanel;

	/// <summary>
	/// Raised just before the selection changes, either by a click or by an up or down key.
	/// </summary>
	public event TutorialsLogPanel.EntryIndexChangedEventHandler EventEntryIndexChanged;

	public delegate void EntryIndexChangedEventHandler();

	public class GuideInfoEntry
	{
		public GuideInfoEntry(GuideInfo guide, GuideInfo.Categories categories, string spriteName, ItemClass.Service service = ItemClass.Service.None)
		{
			this.m_guide = new GenericGuide.GenericActivationInfo(guide);
			this.m_categories = categories;
			this.m_spriteName = spriteName;
			// The service name becomes the locale key. `Service.None` leaves the key null and
			// disables `{0}` substitution.
			this.m_localeKey = this.GetLocaleKey(service);
		}

		private string GetLocaleKey(ItemClass.Service service)
		{
			if (service == ItemClass.Service.None)
			{
				return null;
			}
			return service.Name();
		}

		public string GetName()
		{
			// The guide name with `{0}` replaced by the service name is used as the key for the
			// `TUTORIAL_TITLE` lookup. For example, a guide named `A{0}` with a service looks up
			// `"A" + service.Name()`.
			string name = this.m_guide.GetName();
			if (this.m_localeKey != null && name.Contains("{0}"))
			{
				name = name.Replace("{0}", this.m_localeKey);
			}
			return Locale.Get("TUTORIAL_TITLE", name);
		}

		public string GetDescription()
		{
			string name = this.m_guide.GetName();
			if (this.m_localeKey != null && name.Contains("{0}"))
			{
				name = name.Replace("{0}", this.m_localeKey);
			}
			// The description uses the same substituted key. Any leftover `", {0}."` collapses to
			// a period, and `" {0} "` becomes the localized building word.
			return this.m_guide.FormatText(Locale.Get("TUTORIAL_TEXT", name)).Replace(", {0}.", ".").Replace(" {0} ", " " + Locale.Get("PANEL_TUTORIAL_MESSAGES_LOG_BUILDING") + " ");
		}

		public string GetIconSpriteName()
		{
			if (string.IsNullOrEmpty(this.m_spriteName))
			{
				// Falls back to the guide's own icon when no sprite name was given.
				return this.m_guide.GetIcon();
			}
			return this.m_spriteName;
		}

		public string GetAdvisorSprite()
		{
			string name = this.m_guide.GetName();
			// Uses the guide's raw name, without `{0}` substitution, plus a fixed suffix.
			return name + "TutorialLogImage";
		}

		public bool BelongsTo(GuideInfo.Categories category)
		{
			// True when any category bit overlaps.
			return (this.m_categories & category) > GuideInfo.Categories.None;
		}

		public readonly GuideInfo.Categories m_categories;

		public readonly string m_localeKey;

		private readonly GenericGuide.GenericActivationInfo m_guide;

		private readonly string m_spriteName;
	}
}
