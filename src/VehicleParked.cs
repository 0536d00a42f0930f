using System;
using UnityEngine;

/// <summary>
/// A parked car in VehicleManager.m_parkedVehicles.
/// </summary>
public struct VehicleParked
{
	[Flags]
	public enum Flags : ushort
	{
		None = 0,
		Created = 1
	}

	public Flags m_flags;

	public ushort m_infoIndex;

	public uint m_ownerCitizen;

	public Vector3 m_position;

	public Quaternion m_rotation;

	/// <summary>
	/// Next parked car in the same cell of VehicleManager.m_parkedGrid.
	/// </summary>
	public ushort m_nextGridParked;

	public VehicleInfo Info
	{
		get
		{
			return PrefabCollection<VehicleInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Math.Max(0, value.m_prefabDataIndex);
		}
	}
}
