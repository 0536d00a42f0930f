// Stand-in for the engine's immediate-mode GUI: no screen, nothing is drawn; the colour holds what is set.
namespace UnityEngine
{
	public static class GUI
	{
		static readonly GUISkin s_skin = new GUISkin();

		public static Color color { get; set; } = Color.white;

		public static GUISkin skin => s_skin;

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}
}
