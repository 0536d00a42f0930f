// Stand-in for the UI toolkit's key shortcuts control (the game's shortcuts derive from it).
namespace ColossalFramework.UI
{
	public abstract class UIKeyShortcuts : UICustomControl
	{
	}
}
