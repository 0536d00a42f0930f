// Stand-in for the engine's RuntimePlatform (the desktop players, with the engine's values).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13
	}
}
