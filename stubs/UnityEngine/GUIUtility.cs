// Stand-in for the engine's GUIUtility: the copy buffer is kept in this process (there is no system clipboard).
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}
}
