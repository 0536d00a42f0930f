// Stand-in for the engine's IMECompositionMode.
namespace UnityEngine
{
	public enum IMECompositionMode
	{
		Auto = 0,
		On = 1,
		Off = 2
	}
}
