using System;
using UnityEngine;

/// <summary>
/// Data generated from a vehicle's mesh when the asset is built: its size and tyre spheres (xyz
/// centre, w radius). The first vehicle that initializes with it claims it.
/// </summary>
public class VehicleInfoGen : ScriptableObject
{
	public Vector3 m_size;

	public Vector4[] m_tyres;

	[NonSerialized]
	public VehicleInfo m_vehicleInfo;
}
