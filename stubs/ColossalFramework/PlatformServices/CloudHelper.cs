// Stand-in for the framework's CloudHelper: the developer view of the platform cloud.
using UnityEngine;

namespace ColossalFramework.PlatformServices
{
	public static class CloudHelper
	{
		public static void OnGUI()
		{
			GUILayout.BeginArea(new Rect(500f, 50f, 400f, 200f));
			GUILayout.Label(PlatformService.cloud.enabled ? "Cloud: on, quota " + PlatformService.cloud.availableQuota : "Cloud: not available");
			GUILayout.EndArea();
		}
	}
}
