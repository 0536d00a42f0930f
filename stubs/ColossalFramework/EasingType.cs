// Stand-in for the framework's easing curves (Linear when none is given).
namespace ColossalFramework
{
	public enum EasingType
	{
		Linear,
		QuadraticEaseIn,
		QuadEaseOut,
		CubicEaseOut,
		CubicEaseInOut,
		BackEaseOut
	}
}
