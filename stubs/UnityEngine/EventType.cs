// Stand-in for the engine's EventType (GUI event kinds).
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		None = 11
	}
}
