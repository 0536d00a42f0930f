using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The weather: rain, fog, cloud and aurora move from their current towards their target
/// intensity each step, new targets are drawn now and then while weather is on, and the wind
/// grid gives the wind speed over the map. No properties object of its own is read, so the
/// properties slot holds a plain MonoBehaviour.
/// </summary>
public class WeatherManager : SimulationManagerBase<WeatherManager, MonoBehaviour>, ISimulationManager
{
	private const int WINDGRID_RESOLUTION = 128;

	private const float WINDGRID_CELL_SIZE = 76.8f;

	// Rain below this intensity wets nothing unless the caller asks for any rain at all.
	private const float RAIN_THRESHOLD = 0.1f;

	// Intensity change per simulation step.
	private const float CHANGE_SPEED = 0.0005f;

	// Temperature at sea level; it drops 6.5 degrees per 1000 units of height.
	private const float BASE_TEMPERATURE = 20f;

	public bool m_enableWeather = true;

	public float m_currentRain;

	public float m_targetRain;

	public float m_currentFog;

	public float m_targetFog;

	public float m_currentCloud;

	public float m_targetCloud;

	public float m_currentNorthernLights;

	public float m_targetNorthernLights;

	private float m_currentTemperature = BASE_TEMPERATURE;

	// Wind speed of each cell, 0 (calm) to 1.
	private float[] m_windGrid;

	private Randomizer m_randomizer = new Randomizer(0x5eed);

	private bool m_windMapVisible;

	public bool WindMapVisible
	{
		get
		{
			return m_windMapVisible;
		}
		set
		{
			m_windMapVisible = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_windGrid = new float[WINDGRID_RESOLUTION * WINDGRID_RESOLUTION];
		for (int z = 0; z < WINDGRID_RESOLUTION; z++)
		{
			for (int x = 0; x < WINDGRID_RESOLUTION; x++)
			{
				// Smooth bands of stronger and weaker wind across the map.
				float wave = Mathf.Sin(x * 0.11f) * Mathf.Cos(z * 0.07f) + Mathf.Sin((x + z) * 0.05f);
				m_windGrid[z * WINDGRID_RESOLUTION + x] = Mathf.Clamp01(0.5f + wave * 0.25f);
			}
		}
	}

	/// <summary>
	/// The wind speed at a position (0 to 1), interpolated between the four nearest cells.
	/// </summary>
	public float GetWindSpeed(Vector3 position)
	{
		float fx = Mathf.Clamp(position.x / WINDGRID_CELL_SIZE + WINDGRID_RESOLUTION * 0.5f - 0.5f, 0f, WINDGRID_RESOLUTION - 1);
		float fz = Mathf.Clamp(position.z / WINDGRID_CELL_SIZE + WINDGRID_RESOLUTION * 0.5f - 0.5f, 0f, WINDGRID_RESOLUTION - 1);
		int x0 = Mathf.Min((int)fx, WINDGRID_RESOLUTION - 2);
		int z0 = Mathf.Min((int)fz, WINDGRID_RESOLUTION - 2);
		float tx = fx - x0;
		float tz = fz - z0;
		float a = Mathf.Lerp(m_windGrid[z0 * WINDGRID_RESOLUTION + x0], m_windGrid[z0 * WINDGRID_RESOLUTION + x0 + 1], tx);
		float b = Mathf.Lerp(m_windGrid[(z0 + 1) * WINDGRID_RESOLUTION + x0], m_windGrid[(z0 + 1) * WINDGRID_RESOLUTION + x0 + 1], tx);
		// Higher ground is windier.
		return Mathf.Clamp01(Mathf.Lerp(a, b, tz) * (1f + Mathf.Max(0f, position.y) * 0.0005f));
	}

	/// <summary>
	/// The temperature at a position: the current temperature, less 6.5 degrees per 1000 units of
	/// height unless ignoreHeight, and up to 5 degrees colder in full rain.
	/// </summary>
	public float SampleTemperature(Vector3 position, bool ignoreHeight)
	{
		float temperature = m_currentTemperature - m_currentRain * 5f;
		if (!ignoreHeight)
		{
			temperature -= Mathf.Max(0f, position.y) * 0.0065f;
		}
		return temperature;
	}

	/// <summary>
	/// The rain intensity at a position (0 to 1); light rain under the threshold counts as none
	/// unless canIgnoreThreshold. Callers name that flag canIgnoreThreshold or TO_BE_DEPRECATED.
	/// </summary>
	public float SampleRainIntensity(Vector3 position, bool canIgnoreThreshold = false, bool TO_BE_DEPRECATED = false)
	{
		float rain = m_enableWeather ? m_currentRain : 0f;
		if (!canIgnoreThreshold && !TO_BE_DEPRECATED && rain < RAIN_THRESHOLD)
		{
			return 0f;
		}
		return rain;
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		if (!m_enableWeather)
		{
			m_targetRain = 0f;
			m_targetFog = 0f;
			m_targetCloud = 0f;
			m_targetNorthernLights = 0f;
		}
		else if (m_randomizer.Int32(4096u) == 0)
		{
			// Clouds come first; rain only falls from a cloudy sky.
			m_targetCloud = m_randomizer.Int32(1001u) * 0.001f;
			m_targetRain = m_targetCloud > 0.5f ? m_randomizer.Int32(1001u) * 0.001f * m_targetCloud : 0f;
			m_targetFog = m_randomizer.Int32(4u) == 0 ? m_randomizer.Int32(1001u) * 0.001f : 0f;
			m_targetNorthernLights = m_randomizer.Int32(8u) == 0 ? m_randomizer.Int32(1001u) * 0.001f : 0f;
		}
		m_currentRain = Approach(m_currentRain, m_targetRain, CHANGE_SPEED);
		m_currentFog = Approach(m_currentFog, m_targetFog, CHANGE_SPEED);
		m_currentCloud = Approach(m_currentCloud, m_targetCloud, CHANGE_SPEED);
		m_currentNorthernLights = Approach(m_currentNorthernLights, m_targetNorthernLights, CHANGE_SPEED);
	}

	private static float Approach(float current, float target, float step)
	{
		return current < target ? Mathf.Min(current + step, target) : Mathf.Max(current - step, target);
	}
}
