using UnityEngine;

/// <summary>
/// Data generated from a tree's mesh when the asset is built: its size at scale 1.
/// </summary>
public class TreeInfoGen : ScriptableObject
{
	public Vector3 m_size;
}
