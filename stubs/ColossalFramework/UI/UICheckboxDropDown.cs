// Stand-in for the UI toolkit's drop-down of check boxes: items with checked state and user data; a click
// opens the popup and the next click closes it (firing eventAfterDropdownClose).
using System.Collections.Generic;

namespace ColossalFramework.UI
{
	public class UICheckboxDropDown : UIInteractiveComponent
	{
		public delegate void DropdownClosedHandler(UICheckboxDropDown checkboxdropdown);

		private readonly List<string> m_Items = new List<string>();
		private readonly List<bool> m_Checked = new List<bool>();
		private readonly List<object> m_UserData = new List<object>();
		private bool m_IsOpen;

		public event DropdownClosedHandler eventAfterDropdownClose;

		public UIButton triggerButton { get; set; }

		public string[] items => m_Items.ToArray();

		public void Clear()
		{
			m_Items.Clear();
			m_Checked.Clear();
			m_UserData.Clear();
		}

		public void AddItem(string item, bool isChecked)
		{
			m_Items.Add(item);
			m_Checked.Add(isChecked);
			m_UserData.Add(null);
		}

		public int GetIndex(string item)
		{
			return m_Items.IndexOf(item);
		}

		public bool GetChecked(int index)
		{
			return m_Checked[index];
		}

		public void SetItemUserData(int index, object data)
		{
			m_UserData[index] = data;
		}

		public object GetItemUserData(int index)
		{
			return m_UserData[index];
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			base.OnClick(p);
			m_IsOpen = !m_IsOpen;
			if (!m_IsOpen)
			{
				eventAfterDropdownClose?.Invoke(this);
			}
		}
	}
}
