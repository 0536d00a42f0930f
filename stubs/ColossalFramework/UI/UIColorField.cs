// Stand-in for the UI toolkit's colour field: a selected colour that fires its event, and a picker that a
// click opens and the next click closes (the close also reports the colour as released).
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIColorField : UIComponent
	{
		public delegate void ColorPickerEventHandler(UIColorField dropdown, UIColorPicker popup, ref bool overridden);

		private Color m_SelectedColor = Color.white;
		private UIColorPicker m_Picker;

		public event PropertyChangedEventHandler<Color> eventSelectedColorChanged;
		public event PropertyChangedEventHandler<Color> eventSelectedColorReleased;
		public event ColorPickerEventHandler eventColorPickerOpen;
		public event ColorPickerEventHandler eventColorPickerClose;

		public Color selectedColor
		{
			get { return m_SelectedColor; }
			set
			{
				if (value.r == m_SelectedColor.r && value.g == m_SelectedColor.g && value.b == m_SelectedColor.b && value.a == m_SelectedColor.a)
				{
					return;
				}
				m_SelectedColor = value;
				eventSelectedColorChanged?.Invoke(this, value);
			}
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			base.OnClick(p);
			bool overridden = false;
			if (m_Picker == null)
			{
				m_Picker = gameObject.AddComponent<UIColorPicker>();
				eventColorPickerOpen?.Invoke(this, m_Picker, ref overridden);
			}
			else
			{
				UIColorPicker picker = m_Picker;
				m_Picker = null;
				eventColorPickerClose?.Invoke(this, picker, ref overridden);
				Destroy(picker);
				eventSelectedColorReleased?.Invoke(this, m_SelectedColor);
			}
		}
	}
}
