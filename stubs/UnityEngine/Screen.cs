// Stand-in for the engine's Screen: a display with no window; the resolution holds what is set.
namespace UnityEngine
{
	public static class Screen
	{
		static int s_width = 1920;
		static int s_height = 1080;

		public static int width => s_width;
		public static int height => s_height;
		static bool s_fullScreen;

		// The display's own mode (the size the host's display would report).
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, };

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			if (width > 0 && height > 0)
			{
				s_width = width;
				s_height = height;
			}
			s_fullScreen = fullscreen;
		}
	}
}
