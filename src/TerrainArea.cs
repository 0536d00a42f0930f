using UnityEngine;

/// <summary>
/// A world-space rectangle of terrain that changed (height, surface or zoning); y is unused.
/// </summary>
public class TerrainArea
{
	public Vector3 m_min;

	public Vector3 m_max;
}
