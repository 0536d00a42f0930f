using System;

/// <summary>
/// One event (concert, match...) in EventManager's list.
/// </summary>
public struct EventData
{
	[Flags]
	public enum Flags
	{
		None = 0,
		Created = 1,
		Preparing = 2,
		Ready = 4,
		Active = 8,
		Completed = 16,
		Cancelled = 32
	}

	public Flags m_flags;

	/// <summary>
	/// Data index of the event's EventInfo in PrefabCollection.
	/// </summary>
	public ushort m_infoIndex;

	public EventInfo Info
	{
		get
		{
			return PrefabCollection<EventInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Math.Max(0, value.m_prefabDataIndex);
		}
	}
}
