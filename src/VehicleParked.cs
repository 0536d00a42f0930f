using System;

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
