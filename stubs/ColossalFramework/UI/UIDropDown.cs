// Stand-in for the UI toolkit's drop-down: items (plain or by locale ID), a selection that fires its event,
// and a popup that a click opens and the next click closes (firing eventDropdownClose).
using ColossalFramework.Globalization;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIDropDown : UIInteractiveComponent
	{
		public delegate void PopupEventHandler<T>(UIDropDown dropdown, T popup, ref bool overridden);

		private string[] m_Items = new string[0];
		private int m_SelectedIndex = -1;
		private bool m_IsOpen;

		public event PopupEventHandler<UIListBox> eventDropdownClose;

		public UIButton triggerButton { get; set; }

		public string[] items
		{
			get { return m_Items; }
			set
			{
				m_Items = value ?? new string[0];
				if (m_SelectedIndex >= m_Items.Length)
				{
					selectedIndex = m_Items.Length - 1;
				}
			}
		}

		// Locale IDs; the items become their texts.
		public string[] localizedItems
		{
			set
			{
				string[] texts = new string[value != null ? value.Length : 0];
				for (int i = 0; i < texts.Length; i++)
				{
					texts[i] = Locale.Get(value[i]);
				}
				items = texts;
			}
		}

		public int selectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				value = Mathf.Clamp(value, -1, m_Items.Length - 1);
				if (value == m_SelectedIndex)
				{
					return;
				}
				m_SelectedIndex = value;
				OnSelectedIndexChanged(value);
			}
		}

		public string selectedValue
		{
			get { return m_SelectedIndex >= 0 ? m_Items[m_SelectedIndex] : null; }
			set { selectedIndex = System.Array.IndexOf(m_Items, value); }
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			base.OnClick(p);
			if (m_IsOpen)
			{
				ClosePopup(true);
			}
			else
			{
				m_IsOpen = true;
			}
		}

		// Closes an open popup; eventDropdownClose hears it. With allowOverride a handler that sets overridden keeps it open.
		public void ClosePopup(bool allowOverride)
		{
			if (!m_IsOpen)
			{
				return;
			}
			bool overridden = false;
			eventDropdownClose?.Invoke(this, null, ref overridden);
			m_IsOpen = allowOverride && overridden;
		}
	}
}
