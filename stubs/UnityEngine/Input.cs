// Stand-in for the engine's Input: no keyboard or mouse attached, so nothing is ever pressed.
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition => Vector3.zero;

		public static IMECompositionMode imeCompositionMode { get; set; }

		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButtonDown(int button) => false;
	}
}
