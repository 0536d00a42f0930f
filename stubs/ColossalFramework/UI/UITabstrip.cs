// Stand-in for the UI toolkit's tab strip: its children are the tab buttons, its tabPages container holds a
// page per tab; selecting a tab (by index or by clicking it) focuses its button, shows its page and fires the event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITabstrip : UIComponent
	{
		private int m_SelectedIndex = -1;
		private UITabContainer m_TabPages;

		public IList<UIComponent> tabs => components;

		public int tabCount => components.Count;

		public UITabContainer tabPages
		{
			get { return m_TabPages; }
			set
			{
				m_TabPages = value;
				if (value != null)
				{
					value.owner = this;
				}
			}
		}

		public UITabContainer tabContainer => m_TabPages;

		public int selectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				IList<UIComponent> buttons = tabs;
				value = Mathf.Clamp(value, -1, buttons.Count - 1);
				if (value == m_SelectedIndex)
				{
					return;
				}
				m_SelectedIndex = value;
				for (int i = 0; i < buttons.Count; i++)
				{
					UIButton button = buttons[i] as UIButton;
					if (button != null)
					{
						button.state = i == value ? UIButton.ButtonState.Focused : UIButton.ButtonState.Normal;
					}
				}
				if (m_TabPages != null)
				{
					m_TabPages.selectedIndex = value;
				}
				OnSelectedIndexChanged(value);
			}
		}

		// Adds a tab button made from the first object, named after the tab, and a page made from the second,
		// named "<name>Panel", carrying the extra components.
		public UIComponent AddTab(string name, GameObject tabTemplate, GameObject pageTemplate, Type[] pageComponents)
		{
			tabTemplate.name = name;
			UIComponent tab = AttachUIComponent(tabTemplate);
			if (m_TabPages != null && pageTemplate != null)
			{
				pageTemplate.name = name + "Panel";
				// A null type is a tab with no panel on its page.
				foreach (Type type in pageComponents)
				{
					if (type != null)
					{
						pageTemplate.AddComponent(type);
					}
				}
				UIComponent page = m_TabPages.AttachUIComponent(pageTemplate);
				page.isVisible = tab.zOrder == m_SelectedIndex;
			}
			return tab;
		}

		// The component of that type on the page of the given tab.
		public Component GetComponentInContainer(UIComponent tab, Type type)
		{
			if (m_TabPages == null || type == null)
			{
				return null;
			}
			IList<UIComponent> pages = m_TabPages.components;
			int index = tab.zOrder;
			return index >= 0 && index < pages.Count ? pages[index].GetComponent(type) : null;
		}

		protected override void OnComponentAdded(UIComponent child)
		{
			base.OnComponentAdded(child);
			child.eventClick += OnTabClicked;
		}

		private void OnTabClicked(UIComponent tab, UIMouseEventParameter p)
		{
			if (tab.isEnabled)
			{
				selectedIndex = tab.zOrder;
			}
		}
	}
}
