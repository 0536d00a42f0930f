using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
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
	/// The events and how popular each band has become. The hosts' chains are not saved with the
	/// buildings: they are linked again once every manager is read, and secondary locations join
	/// their events again as their buildings load.
	/// </summary>
	public class Data : IDataContainer
	{
		private uint[] m_bands;

		private int[] m_popularity;

		public void Serialize(DataSerializer s)
		{
			FastList<EventData> events = Singleton<EventManager>.instance.m_events;
			List<ConcertAI> bands = Bands();
			s.WriteUInt16((uint)events.m_size);
			for (int i = 1; i < events.m_size; i++)
			{
				s.WriteUInt8((uint)events.m_buffer[i].m_flags);
			}
			s.WriteUInt16((uint)bands.Count);
			PrefabCollection<EventInfo>.BeginSerialize(s);
			for (int i = 1; i < events.m_size; i++)
			{
				if (events.m_buffer[i].m_flags != EventData.Flags.None)
				{
					PrefabCollection<EventInfo>.Serialize(events.m_buffer[i].m_infoIndex);
				}
			}
			for (int j = 0; j < bands.Count; j++)
			{
				PrefabCollection<EventInfo>.Serialize((uint)bands[j].m_info.m_prefabDataIndex);
			}
			PrefabCollection<EventInfo>.EndSerialize(s);
			for (int i = 1; i < events.m_size; i++)
			{
				if (events.m_buffer[i].m_flags != EventData.Flags.None)
				{
					s.WriteUInt16(events.m_buffer[i].m_building);
					s.WriteUInt16(events.m_buffer[i].m_nextBuildingEvent);
					s.WriteUInt32(events.m_buffer[i].m_startFrame);
					s.WriteUInt32(events.m_buffer[i].m_expireFrame);
					s.WriteFloat(events.m_buffer[i].m_togaPartyStartTime1);
					s.WriteFloat(events.m_buffer[i].m_togaPartyStartTime2);
				}
			}
			for (int j = 0; j < bands.Count; j++)
			{
				s.WriteUInt8((uint)bands[j].m_popularity);
			}
		}

		public void Deserialize(DataSerializer s)
		{
			EventManager instance = Singleton<EventManager>.instance;
			FastList<EventData> events = instance.m_events;
			events.Clear();
			instance.m_eventLocations.Clear();
			int count = (int)s.ReadUInt16();
			events.Add(default(EventData));
			for (int i = 1; i < count; i++)
			{
				events.Add(new EventData { m_flags = (EventData.Flags)s.ReadUInt8() });
			}
			m_bands = new uint[s.ReadUInt16()];
			PrefabCollection<EventInfo>.BeginDeserialize(s);
			for (int i = 1; i < count; i++)
			{
				if (events.m_buffer[i].m_flags != EventData.Flags.None)
				{
					events.m_buffer[i].m_infoIndex = (ushort)PrefabCollection<EventInfo>.Deserialize(true);
				}
			}
			for (int j = 0; j < m_bands.Length; j++)
			{
				m_bands[j] = PrefabCollection<EventInfo>.Deserialize(false);
			}
			PrefabCollection<EventInfo>.EndDeserialize(s);
			for (int i = 1; i < count; i++)
			{
				if (events.m_buffer[i].m_flags != EventData.Flags.None)
				{
					events.m_buffer[i].m_building = (ushort)s.ReadUInt16();
					events.m_buffer[i].m_nextBuildingEvent = (ushort)s.ReadUInt16();
					events.m_buffer[i].m_startFrame = s.ReadUInt32();
					events.m_buffer[i].m_expireFrame = s.ReadUInt32();
					events.m_buffer[i].m_togaPartyStartTime1 = s.ReadFloat();
					events.m_buffer[i].m_togaPartyStartTime2 = s.ReadFloat();
				}
			}
			m_popularity = new int[m_bands.Length];
			for (int j = 0; j < m_bands.Length; j++)
			{
				m_popularity[j] = (int)s.ReadUInt8();
			}
		}

		/// <summary>
		/// The head of a host's chain is its event that no other event of the chain follows.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			FastList<EventData> events = Singleton<EventManager>.instance.m_events;
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			bool[] followed = new bool[events.m_size];
			for (int i = 1; i < events.m_size; i++)
			{
				followed[events.m_buffer[i].m_nextBuildingEvent] = true;
			}
			for (int i = 1; i < events.m_size; i++)
			{
				if (events.m_buffer[i].m_flags != EventData.Flags.None && events.m_buffer[i].m_building != 0 && !followed[i])
				{
					buildings[events.m_buffer[i].m_building].m_eventIndex = (ushort)i;
				}
			}
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			for (int j = 0; j < m_bands.Length; j++)
			{
				EventInfo info = PrefabCollection<EventInfo>.GetPrefab(m_bands[j]);
				if ((object)info != null && info.m_eventAI is ConcertAI band)
				{
					band.m_popularity = m_popularity[j];
				}
			}
		}
	}

	/// <summary>
	/// A new level starts with no events, and every band unknown.
	/// </summary>
	public override void EarlyUpdateData()
	{
		base.EarlyUpdateData();
		m_events.Clear();
		m_events.Add(default(EventData));
		m_eventLocations.Clear();
		foreach (ConcertAI band in Bands())
		{
			band.m_popularity = 0;
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// The loaded bands (event kinds run by a ConcertAI).
	/// </summary>
	private static List<ConcertAI> Bands()
	{
		List<ConcertAI> bands = new List<ConcertAI>();
		int count = PrefabCollection<EventInfo>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			EventInfo info = PrefabCollection<EventInfo>.GetLoaded((uint)i);
			if ((object)info != null && info.m_eventAI is ConcertAI band)
			{
				bands.Add(band);
			}
		}
		return bands;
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
