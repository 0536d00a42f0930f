// Stand-in for the framework's link opener: with no platform overlay (offline) the link goes to the system browser.
using UnityEngine;

namespace ColossalFramework
{
	public static class FileSystemUtils
	{
		public static void OpenURLInOverlayOrBrowser(string url)
		{
			Application.OpenURL(url);
		}
	}
}
