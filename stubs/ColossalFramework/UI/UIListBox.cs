// Stand-in for the UI toolkit's list box: items and a selection that fires its event when it changes.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIListBox : UIInteractiveComponent
	{
		private string[] m_Items = new string[0];
		private int m_SelectedIndex = -1;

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

		// -1 is no selection.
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
	}
}
