// Stand-in for the UI toolkit's interactive component base (the controls that take input).
namespace ColossalFramework.UI
{
	public class UIInteractiveComponent : UIComponent
	{
	}
}
