using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the main toolbar: a tab strip whose tabs are made from templates, each with a page in
/// the strip's tab container. Separators get an empty page too, so that a tab's zOrder is also the
/// index of its page. A refresh reuses the tabs in order; CleanPanel removes them all.
/// </summary>
public abstract class MainToolbar : GeneratedPanel
{
	private static readonly string kMainToolbarButtonTemplate = "MainToolbarButtonTemplate";

	private static readonly string kMainToolbarPageTemplate = "MainToolbarPageTemplate";

	private static readonly string kMainToolbarSeparatorTemplate = "MainToolbarSeparatorTemplate";

	private static readonly string kMainToolbarSmallSeparatorTemplate = "MainToolbarSmallSeparatorTemplate";

	public UIButton m_BulldozerButton;

	// Handed on to the construction panels made in the tab pages.
	public UIComponent m_OptionsBar;

	public UITextureAtlas m_DefaultInfoTooltipAtlas;

	// Index of the next tab a Spawn call fills.
	private int m_ObjectIndex;

	public abstract void ShowPoliciesPanel(byte district);

	public abstract void ShowEconomyPanel(int tabIndex);

	protected override void OnEnable()
	{
		base.OnEnable();
		LocaleManager.eventLocaleChanged += RefreshPanel;
		if (Singleton<UnlockManager>.exists)
		{
			Singleton<UnlockManager>.instance.m_milestonesUpdated += RefreshPanel;
		}
		RefreshPanel();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		LocaleManager.eventLocaleChanged -= RefreshPanel;
		if (Singleton<UnlockManager>.exists)
		{
			Singleton<UnlockManager>.instance.m_milestonesUpdated -= RefreshPanel;
		}
		CleanPanel();
	}

	// Removes every tab and its page.
	public override void CleanPanel()
	{
		UITabstrip strip = component as UITabstrip;
		if (strip == null)
		{
			return;
		}
		strip.selectedIndex = -1;
		if (strip.tabPages != null)
		{
			foreach (UIComponent page in strip.tabPages.components)
			{
				strip.tabPages.RemoveUIComponent(page);
				UnityEngine.Object.Destroy(page.gameObject);
			}
		}
		foreach (UIComponent tab in strip.components)
		{
			strip.RemoveUIComponent(tab);
			UnityEngine.Object.Destroy(tab.gameObject);
		}
		m_ObjectIndex = 0;
	}

	// Subclasses spawn their entries after this.
	public override void RefreshPanel()
	{
		m_ObjectIndex = 0;
	}

	// Called when a building relocation ends: back to the default tool.
	public void ResetLastTool()
	{
		ToolsModifierControl.SetTool<DefaultTool>();
	}

	// A tab whose page holds the construction panel "<name>GroupPanel" (or the scroll panel
	// "<name>Panel"), filled only when the tab is enabled.
	protected void SpawnSubEntry(UITabstrip strip, string name, string localeID, string unlockText, string spriteBase, bool enabled)
	{
		Type type = Type.GetType(name + "GroupPanel");
		if (type != null && !type.IsSubclassOf(typeof(GeneratedGroupPanel)))
		{
			type = null;
		}
		if (type == null)
		{
			type = Type.GetType(name + "Panel");
			if (type != null && !type.IsSubclassOf(typeof(GeneratedScrollPanel)))
			{
				type = null;
			}
		}
		UIButton button = SpawnTab(strip, name, kMainToolbarButtonTemplate, kMainToolbarPageTemplate, type) as UIButton;
		SetupButton(button, name, localeID, unlockText, spriteBase, enabled);
		if (type == null)
		{
			return;
		}
		Component content = strip.GetComponentInContainer(button, type);
		GeneratedGroupPanel group = content as GeneratedGroupPanel;
		if (group != null)
		{
			group.component.isInteractive = true;
			group.m_OptionsBar = m_OptionsBar;
			group.m_DefaultInfoTooltipAtlas = m_DefaultInfoTooltipAtlas;
			if (enabled)
			{
				group.RefreshPanel();
			}
		}
		GeneratedScrollPanel scroll = content as GeneratedScrollPanel;
		if (scroll != null)
		{
			scroll.component.isInteractive = true;
			scroll.m_OptionsBar = m_OptionsBar;
			scroll.m_DefaultInfoTooltipAtlas = m_DefaultInfoTooltipAtlas;
			if (enabled)
			{
				scroll.RefreshPanel();
			}
		}
	}

	// A tab with an empty page, for panels that open on their own when the page shows.
	protected UIButton SpawnButtonEntry(UITabstrip strip, string name, string localeID, string unlockText, string spriteBase, bool enabled)
	{
		UIButton button = SpawnTab(strip, name, kMainToolbarButtonTemplate, null, null) as UIButton;
		SetupButton(button, name, localeID, unlockText, spriteBase, enabled);
		return button;
	}

	protected void SpawnSeparator(UITabstrip strip)
	{
		SpawnTab(strip, "Separator", kMainToolbarSeparatorTemplate, null, null).isEnabled = false;
	}

	protected void SpawnSmallSeparator(UITabstrip strip)
	{
		SpawnTab(strip, "SmallSeparator", kMainToolbarSmallSeparatorTemplate, null, null).isEnabled = false;
	}

	// Reuses the tab at the next index, or adds one; without a page template the page is an empty panel.
	private UIComponent SpawnTab(UITabstrip strip, string name, string tabTemplate, string pageTemplate, Type content)
	{
		UIComponent tab;
		if (strip.childCount > m_ObjectIndex)
		{
			tab = strip.components[m_ObjectIndex];
			tab.name = name;
		}
		else
		{
			GameObject tabObject = UITemplateManager.GetAsGameObject(tabTemplate);
			GameObject pageObject;
			if (pageTemplate != null)
			{
				pageObject = UITemplateManager.GetAsGameObject(pageTemplate);
			}
			else
			{
				pageObject = new GameObject(name + "Panel");
				pageObject.AddComponent<UIPanel>();
			}
			Type[] pageComponents = content != null ? new Type[] { content } : new Type[0];
			tab = strip.AddTab(name, tabObject, pageObject, pageComponents);
		}
		m_ObjectIndex++;
		return tab;
	}

	private static void SetupButton(UIButton button, string name, string localeID, string unlockText, string spriteBase, bool enabled)
	{
		button.isEnabled = enabled;
		string sprite = spriteBase + name;
		button.normalFgSprite = sprite;
		button.focusedFgSprite = sprite + "Focused";
		button.hoveredFgSprite = sprite + "Hovered";
		button.pressedFgSprite = sprite + "Pressed";
		button.disabledFgSprite = sprite + "Disabled";
		string tooltip = Locale.Get(localeID, name);
		button.tooltip = string.IsNullOrEmpty(unlockText) ? tooltip : tooltip + " - " + unlockText;
		TutorialUITag tag = button.GetComponent<TutorialUITag>();
		if (tag != null)
		{
			tag.tutorialTag = name;
		}
	}
}
