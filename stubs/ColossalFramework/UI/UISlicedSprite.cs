// Stand-in for the UI toolkit's nine-sliced sprite.
namespace ColossalFramework.UI
{
	public class UISlicedSprite : UISprite
	{
	}
}
