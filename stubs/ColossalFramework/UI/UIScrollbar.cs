// Stand-in for the UI toolkit's scroll bar: its buttons and step settings.
namespace ColossalFramework.UI
{
	public class UIScrollbar : UIComponent
	{
		public UIComponent decrementButton { get; set; }

		public UIComponent incrementButton { get; set; }

		public float stepSize { get; set; } = 1f;

		public float incrementAmount { get; set; } = 1f;
	}
}
