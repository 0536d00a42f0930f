// Stand-in for the engine's QualitySettings: the engine's default level names; the level and vsync hold what is set.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int s_level = s_names.Length - 1;

		public static string[] names => (string[])s_names.Clone();

		public static int vSyncCount { get; set; } = 1;

		// An index past the list is clamped to it.
		public static void SetQualityLevel(int index)
		{
			s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
		}
	}
}
