using UnityEngine;

/// <summary>
/// A cargo station: its vehicles of m_transportInfo's kind spawn at m_spawnPosition (in the
/// lot's frame).
/// </summary>
public class CargoStationAI : PlayerBuildingAI
{
	public TransportInfo m_transportInfo;

	public Vector3 m_spawnPosition;
}
