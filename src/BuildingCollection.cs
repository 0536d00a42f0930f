using UnityEngine;

/// <summary>
/// A set of building prefabs that a level or a style brings.
/// </summary>
public class BuildingCollection : MonoBehaviour
{
	public BuildingInfo[] m_prefabs;
}
