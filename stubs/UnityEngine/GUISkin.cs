// Stand-in for the engine's GUISkin: the styles the code names.
namespace UnityEngine
{
	public sealed class GUISkin
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}
}
