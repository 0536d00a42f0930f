using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// One public transport line: its kind, its stops (net nodes joined into a loop by the line's
/// segments), its vehicles (linked through Vehicle.m_nextLineVehicle), its budget, ticket price,
/// colour and passengers.
/// </summary>
public struct TransportLine
{
	public const int MAX_STOPS = 256;

	// Road length each vehicle serves at a budget of 100.
	private const float VEHICLE_SPACING = 800f;

	[Flags]
	public enum Flags : uint
	{
		None = 0u,
		Created = 1u,
		// Being drawn with the tool; not a line yet.
		Temporary = 2u,
		// The stops close into a loop.
		Complete = 4u,
		CustomColor = 8u,
		CustomName = 16u,
		DisabledDay = 32u,
		DisabledNight = 64u
	}

	/// <summary>
	/// The vehicle levels the line's depots can send.
	/// </summary>
	public struct DepotLevels
	{
		private uint m_levels;

		public void SetLevelsFrom(ItemClass itemClass)
		{
			if (itemClass != null && itemClass.m_level != ItemClass.Level.None)
			{
				m_levels |= 1u << (int)itemClass.m_level;
			}
		}

		public bool HasLevel(ItemClass.Level level)
		{
			return level != ItemClass.Level.None && (m_levels & (1u << (int)level)) != 0;
		}
	}

	public Flags m_flags;

	public ushort m_infoIndex;

	public ushort m_lineNumber;

	// First stop node.
	public ushort m_stops;

	// First vehicle.
	public ushort m_vehicles;

	// The building the line belongs to (an evacuation route of a shelter), 0 for none.
	public ushort m_building;

	// Percent of the normal vehicle count.
	public ushort m_budget;

	// Cents.
	public ushort m_ticketPrice;

	public float m_totalLength;

	public Color32 m_color;

	public TransportPassengerData m_passengers;

	public TransportInfo Info
	{
		get
		{
			return PrefabCollection<TransportInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Mathf.Clamp(value != null ? value.m_prefabDataIndex : 0, 0, 65535);
		}
	}

	/// <summary>
	/// The stop the line's segment leaving stop leads to, 0 when none leaves it.
	/// </summary>
	public static ushort GetNextStop(ushort stop)
	{
		if (stop == 0)
		{
			return 0;
		}
		NetManager netManager = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = netManager.m_nodes.m_buffer[stop].GetSegment(i);
			if (segment != 0 && netManager.m_segments.m_buffer[segment].m_startNode == stop)
			{
				return netManager.m_segments.m_buffer[segment].m_endNode;
			}
		}
		return 0;
	}

	/// <summary>
	/// The stop at index along the line from the first, 0 past the end of an open line.
	/// </summary>
	public ushort GetStop(int index)
	{
		ushort stop = m_stops;
		for (int i = 0; i < index && stop != 0; i++)
		{
			stop = GetNextStop(stop);
			if (stop == m_stops)
			{
				return 0;
			}
		}
		return stop;
	}

	public int CountStops(ushort lineID)
	{
		int count = 0;
		ushort stop = m_stops;
		while (stop != 0)
		{
			count++;
			stop = GetNextStop(stop);
			if (stop == m_stops || count >= MAX_STOPS)
			{
				break;
			}
		}
		return count;
	}

	public int CountVehicles(ushort lineID)
	{
		Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
		int count = 0;
		ushort vehicle = m_vehicles;
		while (vehicle != 0 && count < vehicles.Length)
		{
			count++;
			vehicle = vehicles[vehicle].m_nextLineVehicle;
		}
		return count;
	}

	/// <summary>
	/// The vehicles the line should run: one per 800 units of route at budget 100, at least one
	/// on a complete line.
	/// </summary>
	public int CalculateTargetVehicleCount()
	{
		if ((m_flags & Flags.Complete) == 0)
		{
			return 0;
		}
		return Mathf.Max(1, Mathf.CeilToInt(m_totalLength * m_budget * 0.01f / VEHICLE_SPACING));
	}

	/// <summary>
	/// Passengers waiting at the stop: the people heading for the stop's node.
	/// </summary>
	public int CalculatePassengerCount(ushort stop)
	{
		if (stop == 0)
		{
			return 0;
		}
		CitizenInstance[] instances = Singleton<CitizenManager>.instance.m_instances.m_buffer;
		int count = 0;
		ushort instance = Singleton<NetManager>.instance.m_nodes.m_buffer[stop].m_targetCitizens;
		while (instance != 0 && count < instances.Length)
		{
			count++;
			instance = instances[instance].m_nextTargetInstance;
		}
		return count;
	}

	/// <summary>
	/// How strongly the line draws riders: its average passengers a cycle per stop.
	/// </summary>
	public int GetPullValue(ushort lineID)
	{
		int stops = CountStops(lineID);
		if (stops == 0)
		{
			return 0;
		}
		return (int)((m_passengers.m_residentPassengers.m_averageCount + m_passengers.m_touristPassengers.m_averageCount) / (uint)stops);
	}

	public void GetActive(out bool day, out bool night)
	{
		day = (m_flags & Flags.DisabledDay) == 0;
		night = (m_flags & Flags.DisabledNight) == 0;
	}

	public void SetActive(bool day, bool night)
	{
		m_flags = day ? (m_flags & ~Flags.DisabledDay) : (m_flags | Flags.DisabledDay);
		m_flags = night ? (m_flags & ~Flags.DisabledNight) : (m_flags | Flags.DisabledNight);
	}

	/// <summary>
	/// Fills list with the loaded vehicles of the line's service and sub-service; those of a level
	/// no depot of the line sends are listed but can't be picked.
	/// </summary>
	public FastList<VehicleSelector.Item> GetCompatibleVehiclesList(ushort lineID, FastList<VehicleSelector.Item> list)
	{
		list.Clear();
		TransportInfo info = Info;
		if ((object)info == null || info.m_class == null)
		{
			return list;
		}
		DepotLevels levels = Singleton<BuildingManager>.instance.GetDepotLevels(lineID);
		int count = PrefabCollection<VehicleInfo>.LoadedCount();
		for (uint i = 0; i < count; i++)
		{
			VehicleInfo vehicle = PrefabCollection<VehicleInfo>.GetLoaded(i);
			if ((object)vehicle == null || vehicle.m_class == null || vehicle.m_class.m_service != info.m_class.m_service || vehicle.m_class.m_subService != info.m_class.m_subService)
			{
				continue;
			}
			VehicleSelector.Item item = default(VehicleSelector.Item);
			item.m_prefabIndex = i;
			item.m_selectable = levels.HasLevel(vehicle.m_class.m_level);
			list.Add(item);
		}
		return list;
	}
}
