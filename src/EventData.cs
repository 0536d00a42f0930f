using System;

/// <summary>
/// One event (concert, match...) in EventManager's list: its host building, the chain of the
/// host's events, and when it starts and ends (simulation frames).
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

	public ushort m_building;

	/// <summary>
	/// Next event of the same host (chain from Building.m_eventIndex).
	/// </summary>
	public ushort m_nextBuildingEvent;

	public uint m_startFrame;

	public uint m_expireFrame;

	/// <summary>
	/// Times of day (hours) of the campus parties the event holds; 0 for none.
	/// </summary>
	public float m_togaPartyStartTime1;

	public float m_togaPartyStartTime2;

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
