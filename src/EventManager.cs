using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The events of the city: running, upcoming and finished. Slot 0 stands for "none"; a released
/// slot (no flags) is taken again by the next event. Buildings that join an event as secondary
/// locations are kept per event.
/// </summary>
public class EventManager : SimulationManagerBase<EventManager, MonoBehaviour>, ISimulationManager
{
	public const int MAX_EVENT_COUNT = 256;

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

	private readonly Dictionary<ushort, List<ushort>> m_eventLocations = new Dictionary<ushort, List<ushort>>();

	protected override void Awake()
	{
		base.Awake();
		if (m_events.m_size == 0)
		{
			m_events.Add(default(EventData));
		}
	}

	/// <summary>
	/// A new event of a kind at a host building, starting when the kind says after the host's
	/// latest event; it heads the host's chain of events.
	/// </summary>
	public bool CreateEvent(out ushort eventIndex, ushort building, EventInfo info)
	{
		eventIndex = 0;
		if ((object)info == null || (object)info.m_eventAI == null)
		{
			return false;
		}
		if (m_events.m_size == 0)
		{
			m_events.Add(default(EventData));
		}
		for (int i = 1; i < m_events.m_size; i++)
		{
			if (m_events.m_buffer[i].m_flags == EventData.Flags.None)
			{
				eventIndex = (ushort)i;
				break;
			}
		}
		if (eventIndex == 0)
		{
			if (m_events.m_size >= MAX_EVENT_COUNT)
			{
				return false;
			}
			eventIndex = (ushort)m_events.m_size;
			m_events.Add(default(EventData));
		}
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		uint prevExpire = 0u;
		bool first = true;
		if (building != 0 && buildings[building].m_eventIndex != 0)
		{
			prevExpire = m_events.m_buffer[buildings[building].m_eventIndex].m_expireFrame;
			first = false;
		}
		EventData data = default(EventData);
		data.m_flags = EventData.Flags.Created | EventData.Flags.Preparing;
		data.Info = info;
		data.m_building = building;
		data.m_startFrame = info.m_eventAI.CalculateStartFrame(prevExpire, first);
		data.m_expireFrame = info.m_eventAI.CalculateExpireFrame(data.m_startFrame);
		if (building != 0)
		{
			data.m_nextBuildingEvent = buildings[building].m_eventIndex;
			buildings[building].m_eventIndex = eventIndex;
		}
		m_events.m_buffer[eventIndex] = data;
		info.m_eventAI.SimulationStep(eventIndex, ref m_events.m_buffer[eventIndex]);
		return true;
	}

	/// <summary>
	/// Frees an event's slot, taking it out of its host's chain and dropping its locations.
	/// </summary>
	public void ReleaseEvent(ushort eventIndex)
	{
		if (eventIndex == 0 || eventIndex >= m_events.m_size || m_events.m_buffer[eventIndex].m_flags == EventData.Flags.None)
		{
			return;
		}
		ushort building = m_events.m_buffer[eventIndex].m_building;
		if (building != 0)
		{
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			ushort prev = 0;
			ushort cur = buildings[building].m_eventIndex;
			int guard = 0;
			while (cur != 0)
			{
				ushort next = m_events.m_buffer[cur].m_nextBuildingEvent;
				if (cur == eventIndex)
				{
					if (prev == 0)
					{
						buildings[building].m_eventIndex = next;
					}
					else
					{
						m_events.m_buffer[prev].m_nextBuildingEvent = next;
					}
					break;
				}
				prev = cur;
				cur = next;
				if (++guard > MAX_EVENT_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
		}
		m_eventLocations.Remove(eventIndex);
		m_events.m_buffer[eventIndex] = default(EventData);
	}

	/// <summary>
	/// An event not yet over whose kind matches the types and groups (secondary locations look
	/// for one to join); the running one first. 0 when there is none.
	/// </summary>
	public ushort FindEvent(EventType types, EventGroup groups)
	{
		ushort found = 0;
		for (int i = 1; i < m_events.m_size; i++)
		{
			EventData.Flags flags = m_events.m_buffer[i].m_flags;
			if (flags == EventData.Flags.None || (flags & (EventData.Flags.Completed | EventData.Flags.Cancelled)) != 0)
			{
				continue;
			}
			EventInfo info = m_events.m_buffer[i].Info;
			if ((object)info == null || (info.m_type & types) == 0 || (info.m_group & groups) == 0)
			{
				continue;
			}
			if ((flags & EventData.Flags.Active) != 0)
			{
				return (ushort)i;
			}
			if (found == 0)
			{
				found = (ushort)i;
			}
		}
		return found;
	}

	public void AddEventLocation(ushort eventIndex, ushort building)
	{
		if (eventIndex == 0 || building == 0)
		{
			return;
		}
		if (!m_eventLocations.TryGetValue(eventIndex, out List<ushort> locations))
		{
			locations = new List<ushort>();
			m_eventLocations.Add(eventIndex, locations);
		}
		if (!locations.Contains(building))
		{
			locations.Add(building);
		}
	}

	public void RemoveEventLocation(ushort eventIndex, ushort building)
	{
		if (m_eventLocations.TryGetValue(eventIndex, out List<ushort> locations))
		{
			locations.Remove(building);
			if (locations.Count == 0)
			{
				m_eventLocations.Remove(eventIndex);
			}
		}
	}

	public EventInfo FindEventInfo(EventType types, EventGroup groups, ref Randomizer r)
	{
		return FindEventInfo(types, groups, ref r, null);
	}

	/// <summary>
	/// A random loaded event kind of the types and groups, another than prevEvent when there is
	/// one; null when none matches.
	/// </summary>
	public EventInfo FindEventInfo(EventType types, EventGroup groups, ref Randomizer r, EventInfo prevEvent)
	{
		int count = PrefabCollection<EventInfo>.LoadedCount();
		int matches = 0;
		bool other = false;
		for (int i = 0; i < count; i++)
		{
			EventInfo info = PrefabCollection<EventInfo>.GetLoaded((uint)i);
			if (Matches(info, types, groups))
			{
				matches++;
				other |= info != prevEvent;
			}
		}
		if (matches == 0)
		{
			return null;
		}
		if (other && prevEvent != null && Matches(prevEvent, types, groups))
		{
			matches--;
		}
		else
		{
			other = false;
		}
		int pick = r.Int32((uint)matches);
		for (int j = 0; j < count; j++)
		{
			EventInfo info = PrefabCollection<EventInfo>.GetLoaded((uint)j);
			if (!Matches(info, types, groups) || (other && info == prevEvent))
			{
				continue;
			}
			if (pick-- == 0)
			{
				return info;
			}
		}
		return null;
	}

	private static bool Matches(EventInfo info, EventType types, EventGroup groups)
	{
		return (object)info != null && (object)info.m_eventAI != null && (info.m_type & types) != 0 && (info.m_group & groups) != 0;
	}

	/// <summary>
	/// The types of the events being prepared or held now.
	/// </summary>
	public EventType GetEventTypeMask()
	{
		EventType mask = EventType.None;
		for (int i = 1; i < m_events.m_size; i++)
		{
			if ((m_events.m_buffer[i].m_flags & (EventData.Flags.Preparing | EventData.Flags.Ready | EventData.Flags.Active)) != 0)
			{
				EventInfo info = m_events.m_buffer[i].Info;
				if ((object)info != null)
				{
					mask |= info.m_type;
				}
			}
		}
		return mask;
	}

	/// <summary>
	/// Each sub step moves the events on through their kinds.
	/// </summary>
	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0)
		{
			return;
		}
		for (int i = 1; i < m_events.m_size; i++)
		{
			if (m_events.m_buffer[i].m_flags == EventData.Flags.None)
			{
				continue;
			}
			EventInfo info = m_events.m_buffer[i].Info;
			if ((object)info != null && (object)info.m_eventAI != null)
			{
				info.m_eventAI.SimulationStep((ushort)i, ref m_events.m_buffer[i]);
			}
		}
	}
}
