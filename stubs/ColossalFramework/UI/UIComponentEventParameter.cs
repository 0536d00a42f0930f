// Stand-in for the UI toolkit's event parameter base: the component the event came from, and whether a handler took it.
namespace ColossalFramework.UI
{
	public class UIComponentEventParameter
	{
		public UIComponentEventParameter(UIComponent source)
		{
			this.source = source;
		}

		public UIComponent source { get; private set; }

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}
	}
}
