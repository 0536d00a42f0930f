// Stand-in for the UI toolkit's mouse event parameter.
namespace ColossalFramework.UI
{
	public class UIMouseEventParameter : UIComponentEventParameter
	{
		public UIMouseEventParameter(UIComponent source, float wheelDelta = 0f) : base(source)
		{
			this.wheelDelta = wheelDelta;
		}

		public float wheelDelta { get; private set; }
	}
}
