using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// The pipe network: each cell of a 256 × 256 grid holds the water in its pipes (with its
/// pollution), the room left for sewage and the heat; buildings fetch from and dump into the
/// cell they stand on. No properties object of its own is read, so the properties slot holds a
/// plain MonoBehaviour.
/// </summary>
public class WaterManager : SimulationManagerBase<WaterManager, MonoBehaviour>, ISimulationManager
{
	private const int WATERGRID_RESOLUTION = 256;

	private const float WATERGRID_CELL_SIZE = 38.4f;

	private struct Cell
	{
		public int m_water;

		// 0 (clean) to 255.
		public byte m_pollution;

		public int m_sewageCapacity;

		public int m_heating;

		// Heating pipes reach the cell.
		public bool m_hasHeating;
	}

	private Cell[] m_cells;

	private bool m_waterMapVisible;

	private bool m_heatingMapVisible;

	public bool WaterMapVisible
	{
		get
		{
			return m_waterMapVisible;
		}
		set
		{
			m_waterMapVisible = value;
		}
	}

	public bool HeatingMapVisible
	{
		get
		{
			return m_heatingMapVisible;
		}
		set
		{
			m_heatingMapVisible = value;
		}
	}

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			Cell[] cells = Singleton<WaterManager>.instance.m_cells;
			for (int i = 0; i < cells.Length; i++)
			{
				s.WriteInt32(cells[i].m_water);
				s.WriteUInt8(cells[i].m_pollution);
				s.WriteInt32(cells[i].m_sewageCapacity);
				s.WriteInt32(cells[i].m_heating);
				s.WriteBool(cells[i].m_hasHeating);
			}
		}

		public void Deserialize(DataSerializer s)
		{
			Cell[] cells = Singleton<WaterManager>.instance.m_cells;
			for (int i = 0; i < cells.Length; i++)
			{
				cells[i].m_water = s.ReadInt32();
				cells[i].m_pollution = (byte)s.ReadUInt8();
				cells[i].m_sewageCapacity = s.ReadInt32();
				cells[i].m_heating = s.ReadInt32();
				cells[i].m_hasHeating = s.ReadBool();
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_cells = new Cell[WATERGRID_RESOLUTION * WATERGRID_RESOLUTION];
	}

	private static int GetCell(Vector3 position)
	{
		int x = Mathf.Clamp((int)(position.x / WATERGRID_CELL_SIZE + WATERGRID_RESOLUTION * 0.5f), 0, WATERGRID_RESOLUTION - 1);
		int z = Mathf.Clamp((int)(position.z / WATERGRID_CELL_SIZE + WATERGRID_RESOLUTION * 0.5f), 0, WATERGRID_RESOLUTION - 1);
		return z * WATERGRID_RESOLUTION + x;
	}

	/// <summary>
	/// Fetches up to rate (no more than max) from the cell; when some comes, waterPollution takes
	/// the cell's pollution.
	/// </summary>
	public int TryFetchWater(Vector3 position, int rate, int max, ref byte waterPollution)
	{
		if (rate <= 0 || max <= 0)
		{
			return 0;
		}
		int cell = GetCell(position);
		int fetched = Mathf.Min(Mathf.Min(rate, max), m_cells[cell].m_water);
		if (fetched > 0)
		{
			m_cells[cell].m_water -= fetched;
			waterPollution = m_cells[cell].m_pollution;
		}
		return fetched;
	}

	/// <summary>
	/// Dumps up to rate (no more than max) into the cell's sewage pipes; returns what they took.
	/// </summary>
	public int TryDumpSewage(Vector3 position, int rate, int max)
	{
		if (rate <= 0 || max <= 0)
		{
			return 0;
		}
		int cell = GetCell(position);
		int dumped = Mathf.Min(Mathf.Min(rate, max), m_cells[cell].m_sewageCapacity);
		m_cells[cell].m_sewageCapacity -= dumped;
		return dumped;
	}

	/// <summary>
	/// Fetches up to rate (no more than max) heat from the cell; connected tells whether heating
	/// pipes reach it at all.
	/// </summary>
	public int TryFetchHeating(Vector3 position, int rate, int max, out bool connected)
	{
		int cell = GetCell(position);
		connected = m_cells[cell].m_hasHeating;
		if (rate <= 0 || max <= 0)
		{
			return 0;
		}
		int fetched = Mathf.Min(Mathf.Min(rate, max), m_cells[cell].m_heating);
		m_cells[cell].m_heating -= fetched;
		return fetched;
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
