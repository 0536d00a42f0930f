// Stand-in for the engine's GUILayout: no screen and no pointer, so nothing is drawn or clicked; controls return the value passed in.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		/// <summary>
		/// No layout groups are tracked, so unbalanced Begin and End calls pass unnoticed in this
		/// stub, whereas the engine reports them as layout errors.
		/// </summary>
		public static void EndHorizontal()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

		public static void EndScrollView()
		{
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options) => false;

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));

		public static string TextField(string text, params GUILayoutOption[] options) => text;

		public static GUILayoutOption Width(float width) => new GUILayoutOption(width);
	}

	public sealed class GUILayoutOption
	{
		internal readonly float m_Width;

		internal GUILayoutOption(float width)
		{
			m_Width = width;
		}
	}
}
