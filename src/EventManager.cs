using System;
using ColossalFramework;

/// <summary>
/// The events of the city: running, upcoming and finished.
/// </summary>
public class EventManager : Singleton<EventManager>
{
	[Flags]
	public enum EventType
	{
		None = 0,
		Football = 1,
		SecondaryLocation = 2
	}

	[Flags]
	public enum EventGroup
	{
		None = 0
	}

	public FastList<EventData> m_events = new FastList<EventData>();
}
