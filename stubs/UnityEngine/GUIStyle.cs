// Stand-in for the engine's GUIStyle: a copyable style with its normal state.
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			normal.textColor = other.normal.textColor;
		}

		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
	}
}
