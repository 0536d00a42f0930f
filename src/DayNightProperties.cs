using UnityEngine;

/// <summary>
/// The level's day and night lighting; the one in the scene is reachable as instance. Refresh
/// hands the daylight of the current hour to the shaders.
/// </summary>
public class DayNightProperties : MonoBehaviour
{
	public static DayNightProperties instance;

	private const float SUNRISE_HOUR = 6f;

	private const float SUNSET_HOUR = 20f;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Daylight 0 (night) to 1 (noon) from the simulation's hour: it rises after sunrise, peaks
	/// half-way to sunset and falls to 0 at sunset.
	/// </summary>
	public void Refresh()
	{
		float hour = SimulationManager.instance.m_currentDayTimeHour;
		float daylight = 0f;
		if (hour > SUNRISE_HOUR && hour < SUNSET_HOUR)
		{
			daylight = Mathf.Sin((hour - SUNRISE_HOUR) / (SUNSET_HOUR - SUNRISE_HOUR) * Mathf.PI);
		}
		Shader.SetGlobalVector("_DayNightLight", new Vector4(daylight, hour / 24f, 0f, 0f));
	}
}
