using ColossalFramework;
using UnityEngine;

/// <summary>
/// Game state the UI shows, read from the managers when asked.
/// </summary>
public class Bindings : MonoBehaviour
{
	public bool isTimePaused => Singleton<SimulationManager>.exists && Singleton<SimulationManager>.instance.SimulationPaused;
}
