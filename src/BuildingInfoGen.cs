using UnityEngine;

/// <summary>
/// Data generated from a building's mesh when the asset is built: its size, its bounds in the
/// lot's frame, and the ground heights under it (empty when it takes the ground as it is).
/// </summary>
public class BuildingInfoGen : ScriptableObject
{
	public Vector3 m_size;

	public Vector3 m_min;

	public Vector3 m_max;

	public float[] m_heights;

	/// <summary>
	/// Surface of the mesh's triangles; effects spread over the mesh are thinned by it.
	/// </summary>
	public float m_triangleArea;
}
