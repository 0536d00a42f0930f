using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// Holds the public transport lines in a buffer with their names and colours, and the passengers
/// of each transport type; tells which kinds of transport are loaded and which lines and tunnels
/// the view shows.
/// </summary>
public class TransportManager : SimulationManagerBase<TransportManager, TransportProperties>, ISimulationManager
{
	private const int MAX_LINE_COUNT = 256;

	public const int TRANSPORT_TYPE_COUNT = 17;

	[NonSerialized]
	public Array16<TransportLine> m_lines;

	public TransportPassengerData[] m_passengers;

	// The vehicle model the player chose for a line (a VehicleInfo prefab index), by line.
	private readonly Dictionary<ushort, int> m_lineVehicleSelectionIndices = new Dictionary<ushort, int>();

	public event Action<ushort> eventLineNameChanged;

	public event Action<ushort> eventLineColorChanged;

	private bool m_tunnelsVisible;

	private bool m_tunnelsVisibleInfo;

	// One bit per transport type.
	private int m_linesVisible = -1;

	public bool TunnelsVisible
	{
		get
		{
			return m_tunnelsVisible;
		}
		set
		{
			m_tunnelsVisible = value;
		}
	}

	public bool TunnelsVisibleInfo
	{
		get
		{
			return m_tunnelsVisibleInfo;
		}
		set
		{
			m_tunnelsVisibleInfo = value;
		}
	}

	public int LinesVisible
	{
		get
		{
			return m_linesVisible;
		}
		set
		{
			m_linesVisible = value;
		}
	}

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			TransportManager instance = Singleton<TransportManager>.instance;
			TransportLine[] lines = instance.m_lines.m_buffer;
			for (int i = 1; i < lines.Length; i++)
			{
				s.WriteUInt32((uint)lines[i].m_flags);
				if (lines[i].m_flags != TransportLine.Flags.None)
				{
					s.WriteUInt16(lines[i].m_infoIndex);
					s.WriteUInt16(lines[i].m_lineNumber);
					s.WriteUInt16(lines[i].m_stops);
					s.WriteUInt16(lines[i].m_vehicles);
					s.WriteUInt16(lines[i].m_building);
					s.WriteUInt16(lines[i].m_budget);
					s.WriteUInt16(lines[i].m_ticketPrice);
					s.WriteFloat(lines[i].m_totalLength);
					s.WriteUInt8(lines[i].m_color.r);
					s.WriteUInt8(lines[i].m_color.g);
					s.WriteUInt8(lines[i].m_color.b);
					lines[i].m_passengers.Serialize(s);
				}
			}
			for (int j = 0; j < instance.m_passengers.Length; j++)
			{
				instance.m_passengers[j].Serialize(s);
			}
			lock (instance.m_lineVehicleSelectionIndices)
			{
				s.WriteUInt16((uint)instance.m_lineVehicleSelectionIndices.Count);
				foreach (KeyValuePair<ushort, int> selection in instance.m_lineVehicleSelectionIndices)
				{
					s.WriteUInt16(selection.Key);
					s.WriteInt32(selection.Value);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			TransportManager instance = Singleton<TransportManager>.instance;
			TransportLine[] lines = instance.m_lines.m_buffer;
			instance.m_lines.ClearUnused();
			for (int i = 1; i < lines.Length; i++)
			{
				lines[i] = default(TransportLine);
				lines[i].m_flags = (TransportLine.Flags)s.ReadUInt32();
				if (lines[i].m_flags != TransportLine.Flags.None)
				{
					lines[i].m_infoIndex = (ushort)s.ReadUInt16();
					lines[i].m_lineNumber = (ushort)s.ReadUInt16();
					lines[i].m_stops = (ushort)s.ReadUInt16();
					lines[i].m_vehicles = (ushort)s.ReadUInt16();
					lines[i].m_building = (ushort)s.ReadUInt16();
					lines[i].m_budget = (ushort)s.ReadUInt16();
					lines[i].m_ticketPrice = (ushort)s.ReadUInt16();
					lines[i].m_totalLength = s.ReadFloat();
					byte r = (byte)s.ReadUInt8();
					byte g = (byte)s.ReadUInt8();
					byte b = (byte)s.ReadUInt8();
					lines[i].m_color = new Color32(r, g, b, 255);
					lines[i].m_passengers.Deserialize(s);
				}
				else
				{
					instance.m_lines.ReleaseItem((ushort)i);
				}
			}
			for (int j = 0; j < instance.m_passengers.Length; j++)
			{
				instance.m_passengers[j].Deserialize(s);
			}
			lock (instance.m_lineVehicleSelectionIndices)
			{
				instance.m_lineVehicleSelectionIndices.Clear();
				int count = (int)s.ReadUInt16();
				for (int k = 0; k < count; k++)
				{
					ushort lineID = (ushort)s.ReadUInt16();
					instance.m_lineVehicleSelectionIndices[lineID] = s.ReadInt32();
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_lines = new Array16<TransportLine>(MAX_LINE_COUNT);
		m_lines.CreateItem(out ushort _);
		m_passengers = new TransportPassengerData[TRANSPORT_TYPE_COUNT];
	}

	/// <summary>
	/// The player's name for the line, or the line's kind and number.
	/// </summary>
	public string GetLineName(ushort lineID)
	{
		if ((m_lines.m_buffer[lineID].m_flags & TransportLine.Flags.CustomName) != 0)
		{
			InstanceID id = InstanceID.Empty;
			id.TransportLine = lineID;
			string name = Singleton<InstanceManager>.instance.GetName(id);
			if (name != null)
			{
				return name;
			}
		}
		TransportInfo info = m_lines.m_buffer[lineID].Info;
		string kind = (object)info != null ? info.GetLocalizedTitle() : string.Empty;
		return kind + " " + m_lines.m_buffer[lineID].m_lineNumber;
	}

	/// <summary>
	/// Renames the line on the simulation thread; an empty name gives the line its generated name
	/// back. Yields whether the line exists.
	/// </summary>
	public IEnumerator<bool> SetLineName(ushort lineID, string name)
	{
		bool result = false;
		if ((m_lines.m_buffer[lineID].m_flags & TransportLine.Flags.Created) != 0)
		{
			InstanceID id = InstanceID.Empty;
			id.TransportLine = lineID;
			if (string.IsNullOrEmpty(name))
			{
				m_lines.m_buffer[lineID].m_flags &= ~TransportLine.Flags.CustomName;
				Singleton<InstanceManager>.instance.SetName(id, null);
			}
			else
			{
				m_lines.m_buffer[lineID].m_flags |= TransportLine.Flags.CustomName;
				Singleton<InstanceManager>.instance.SetName(id, name);
			}
			eventLineNameChanged?.Invoke(lineID);
			result = true;
		}
		yield return result;
	}

	/// <summary>
	/// The player's colour for the line, or its transport type's colour (inactive while the line
	/// is switched off both day and night).
	/// </summary>
	public Color GetLineColor(ushort lineID)
	{
		if ((m_lines.m_buffer[lineID].m_flags & TransportLine.Flags.CustomColor) != 0)
		{
			return m_lines.m_buffer[lineID].m_color;
		}
		TransportInfo info = m_lines.m_buffer[lineID].Info;
		if ((object)info == null || m_properties == null)
		{
			return Color.white;
		}
		m_lines.m_buffer[lineID].GetActive(out bool day, out bool night);
		Color[] colors = (day || night) ? m_properties.m_transportColors : m_properties.m_inactiveColors;
		return colors[(int)info.m_transportType];
	}

	/// <summary>
	/// Gives the line its own colour on the simulation thread. Yields whether the line exists.
	/// </summary>
	public IEnumerator<bool> SetLineColor(ushort lineID, Color color)
	{
		bool result = false;
		if ((m_lines.m_buffer[lineID].m_flags & TransportLine.Flags.Created) != 0)
		{
			m_lines.m_buffer[lineID].m_color = color;
			m_lines.m_buffer[lineID].m_flags |= TransportLine.Flags.CustomColor;
			eventLineColorChanged?.Invoke(lineID);
			result = true;
		}
		yield return result;
	}

	/// <summary>
	/// Removes the line: its stops are released with their segments, its name goes, and the slot
	/// is free again.
	/// </summary>
	public void ReleaseLine(ushort lineID)
	{
		if (lineID == 0 || (m_lines.m_buffer[lineID].m_flags & TransportLine.Flags.Created) == 0)
		{
			return;
		}
		NetManager netManager = Singleton<NetManager>.instance;
		ushort first = m_lines.m_buffer[lineID].m_stops;
		ushort stop = first;
		int guard = 0;
		while (stop != 0 && guard++ < TransportLine.MAX_STOPS)
		{
			ushort next = TransportLine.GetNextStop(stop);
			netManager.m_nodes.m_buffer[stop].m_transportLine = 0;
			netManager.ReleaseNode(stop);
			if (next == first)
			{
				break;
			}
			stop = next;
		}
		InstanceID id = InstanceID.Empty;
		id.TransportLine = lineID;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		AssignSelectedLineVehicle(lineID, -1);
		m_lines.m_buffer[lineID] = default(TransportLine);
		m_lines.ReleaseItem(lineID);
	}

	/// <summary>
	/// The vehicle model chosen for the line; false with -1 when its vehicles are picked at random.
	/// </summary>
	public bool TryGetSelectedLineVehicle(ushort lineID, out int prefabIndex)
	{
		lock (m_lineVehicleSelectionIndices)
		{
			if (m_lineVehicleSelectionIndices.TryGetValue(lineID, out prefabIndex))
			{
				return true;
			}
		}
		prefabIndex = -1;
		return false;
	}

	/// <summary>
	/// Chooses the line's vehicle model; a negative prefabIndex goes back to picking at random.
	/// </summary>
	public void AssignSelectedLineVehicle(ushort lineID, int prefabIndex)
	{
		lock (m_lineVehicleSelectionIndices)
		{
			if (prefabIndex < 0)
			{
				m_lineVehicleSelectionIndices.Remove(lineID);
			}
			else
			{
				m_lineVehicleSelectionIndices[lineID] = prefabIndex;
			}
		}
	}

	/// <summary>
	/// The first loaded kind of line of the type, or null.
	/// </summary>
	public TransportInfo GetTransportInfo(TransportInfo.TransportType type)
	{
		int count = PrefabCollection<TransportInfo>.LoadedCount();
		for (uint i = 0; i < count; i++)
		{
			TransportInfo info = PrefabCollection<TransportInfo>.GetLoaded(i);
			if ((object)info != null && info.m_transportType == type)
			{
				return info;
			}
		}
		return null;
	}

	public bool TransportTypeLoaded(TransportInfo.TransportType type)
	{
		return (object)GetTransportInfo(type) != null;
	}

	/// <summary>
	/// Whether a kind of line of the sub-service is loaded.
	/// </summary>
	public bool TransportServiceLoaded(ItemClass.SubService subService)
	{
		int count = PrefabCollection<TransportInfo>.LoadedCount();
		for (uint i = 0; i < count; i++)
		{
			TransportInfo info = PrefabCollection<TransportInfo>.GetLoaded(i);
			if ((object)info != null && info.m_class != null && info.m_class.m_subService == subService)
			{
				return true;
			}
		}
		return false;
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		// A passenger cycle ends every 256 frames.
		if ((Singleton<SimulationManager>.instance.m_currentFrameIndex & 255u) != 255u)
		{
			return;
		}
		for (int i = 0; i < m_passengers.Length; i++)
		{
			m_passengers[i].Update();
		}
		TransportLine[] lines = m_lines.m_buffer;
		for (int j = 1; j < lines.Length; j++)
		{
			if ((lines[j].m_flags & TransportLine.Flags.Created) != 0)
			{
				lines[j].m_passengers.Update();
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
