// Stand-in for the UI toolkit's check box: a click toggles it; a change fires eventCheckChanged.
namespace ColossalFramework.UI
{
	public class UICheckBox : UIInteractiveComponent
	{
		private bool m_IsChecked;

		public event PropertyChangedEventHandler<bool> eventCheckChanged;
		public event MouseEventHandler eventClicked;

		public bool isChecked
		{
			get { return m_IsChecked; }
			set
			{
				if (value == m_IsChecked)
				{
					return;
				}
				m_IsChecked = value;
				eventCheckChanged?.Invoke(this, value);
			}
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			base.OnClick(p);
			if (!p.used)
			{
				isChecked = !m_IsChecked;
			}
			eventClicked?.Invoke(this, p);
		}
	}
}
