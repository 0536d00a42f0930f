// Stand-in for the UI toolkit's tab container: the pages of a tab strip, one shown at a time.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITabContainer : UIPanel
	{
		private int m_SelectedIndex = -1;

		public UITabstrip owner { get; internal set; }

		public int selectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				var pages = components;
				value = Mathf.Clamp(value, -1, pages.Count - 1);
				for (int i = 0; i < pages.Count; i++)
				{
					pages[i].isVisible = i == value;
				}
				if (value == m_SelectedIndex)
				{
					return;
				}
				m_SelectedIndex = value;
				OnSelectedIndexChanged(value);
			}
		}
	}
}
