// Stand-in for the UI toolkit's focus event parameter: which component got the focus and which lost it.
namespace ColossalFramework.UI
{
	public class UIFocusEventParameter : UIComponentEventParameter
	{
		public UIFocusEventParameter(UIComponent source, UIComponent gotFocus, UIComponent lostFocus) : base(source)
		{
			this.gotFocus = gotFocus;
			this.lostFocus = lostFocus;
		}

		public UIComponent gotFocus { get; private set; }

		public UIComponent lostFocus { get; private set; }
	}
}
