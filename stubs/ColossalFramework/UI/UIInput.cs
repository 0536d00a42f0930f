// Stand-in for the UI toolkit's input state. No pointer device exists here, so nothing is ever hovered.
namespace ColossalFramework.UI
{
	public static class UIInput
	{
		public static UIComponent hoveredComponent => null;
	}
}
