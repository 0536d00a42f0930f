using System;

/// <summary>
/// Five citizen slots of one home, workplace or visit group. A building's units form a chain
/// through m_nextUnit, from Building.m_citizenUnits.
/// </summary>
public struct CitizenUnit
{
	/// <summary>
	/// Visit is bit 64: some callers test the raw bit.
	/// </summary>
	[Flags]
	public enum Flags : ushort
	{
		None = 0,
		Created = 1,
		Home = 2,
		Work = 4,
		Vehicle = 8,
		Student = 16,
		Visit = 64
	}

	public Flags m_flags;

	public uint m_nextUnit;

	/// <summary>
	/// The building (or vehicle, for passenger units) the unit belongs to.
	/// </summary>
	public ushort m_building;

	public ushort m_vehicle;

	public uint m_citizen0;

	public uint m_citizen1;

	public uint m_citizen2;

	public uint m_citizen3;

	public uint m_citizen4;

	public uint GetCitizen(int index)
	{
		switch (index)
		{
		case 0:
			return m_citizen0;
		case 1:
			return m_citizen1;
		case 2:
			return m_citizen2;
		case 3:
			return m_citizen3;
		case 4:
			return m_citizen4;
		default:
			return 0u;
		}
	}

	public void SetCitizen(int index, uint citizen)
	{
		switch (index)
		{
		case 0:
			m_citizen0 = citizen;
			break;
		case 1:
			m_citizen1 = citizen;
			break;
		case 2:
			m_citizen2 = citizen;
			break;
		case 3:
			m_citizen3 = citizen;
			break;
		case 4:
			m_citizen4 = citizen;
			break;
		}
	}
}
