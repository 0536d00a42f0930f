using System;

/// <summary>
/// A person or animal walking about, in CitizenManager.m_instances.
/// </summary>
public struct CitizenInstance
{
	[Flags]
	public enum Flags : uint
	{
		None = 0u,
		Created = 1u,
		OnTour = 2u
	}

	public Flags m_flags;

	public uint m_citizen;

	/// <summary>
	/// The building the instance left, and the next instance that left the same building
	/// (chain from Building.m_sourceCitizens).
	/// </summary>
	public ushort m_sourceBuilding;

	public ushort m_nextSourceInstance;

	/// <summary>
	/// The building the instance heads for, and the next instance heading for the same building
	/// (chain from Building.m_targetCitizens).
	/// </summary>
	public ushort m_targetBuilding;

	public ushort m_nextTargetInstance;

	public ushort m_infoIndex;

	public CitizenInfo Info
	{
		get
		{
			return PrefabCollection<CitizenInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Math.Max(0, value.m_prefabDataIndex);
		}
	}
}
