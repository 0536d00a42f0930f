/*
 * Draws an immediate-mode GUI area down the left of the screen with one scrolling list. For each
 * existing profiler it shows every step's type, name and duration, then a total.
 */
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The developer view of the loading profilers: each profiler's steps and their times, the
/// custom content ones only when m_CustomContent is on.
/// </summary>
public class LoadingProfilerUI : MonoBehaviour
{
	public bool m_CustomContent;

	private Vector2 m_Scroll;

	private void OnGUI()
	{
		if (!Singleton<LoadingManager>.exists)
		{
			return;
		}
		LoadingManager manager = Singleton<LoadingManager>.instance;
		GUILayout.BeginArea(new Rect(10f, 10f, 500f, Screen.height - 20f));
		m_Scroll = GUILayout.BeginScrollView(m_Scroll);
		Show("Main", manager.m_loadingProfilerMain);
		Show("Simulation", manager.m_loadingProfilerSimulation);
		Show("Scenes", manager.m_loadingProfilerScenes);
		if (m_CustomContent)
		{
			Show("Custom content", manager.m_loadingProfilerCustomContent);
			Show("Custom assets", manager.m_loadingProfilerCustomAsset);
		}
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	private static void Show(string title, LoadingProfiler profiler)
	{
		if (profiler == null)
		{
			return;
		}
		GUILayout.Label(title);
		float total = 0f;
		foreach (LoadingProfiler.Event e in profiler.GetEvents())
		{
			// Durations are in seconds, so 0.0123 s shows as "12 ms".
			GUILayout.Label("  " + e.m_type + " " + e.m_name + ": " + (e.m_duration * 1000f).ToString("F0") + " ms");
			// Only loading steps add to the total; serialization steps are listed but not summed.
			if (e.m_type == LoadingProfiler.EventType.Loading)
			{
				total += e.m_duration;
			}
		}
		GUILayout.Label("  Total: " + (total * 1000f).ToString("F0") + " ms");
	}
}
