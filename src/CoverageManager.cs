using ColossalFramework;
using UnityEngine;

/// <summary>
/// The coverage that the info views show: SetMode picks a service (with sub-services and level)
/// and a radius, and the simulation thread then works out, for each cell of a 256 × 256 grid,
/// how well the nearest working building of that service covers it (255 at the building, 0 at
/// the radius). WaitingForIt is true until the grid for the last mode or change is done.
/// </summary>
public class CoverageManager : SimulationManagerBase<CoverageManager, CoverageProperties>, ISimulationManager
{
	private const int COVERAGEGRID_RESOLUTION = 256;

	private const float COVERAGEGRID_CELL_SIZE = 38.4f;

	private byte[] m_coverage;

	private ItemClass.Service m_service;

	private ItemClass.SubService m_subService;

	private ItemClass.SubService m_subService2;

	private ItemClass.Level m_level;

	private float m_radius = 300f;

	// Coverage shows how badly each cell is served instead.
	private bool m_invert;

	private volatile bool m_dirty;

	private volatile bool m_calculating;

	protected override void Awake()
	{
		base.Awake();
		m_coverage = new byte[COVERAGEGRID_RESOLUTION * COVERAGEGRID_RESOLUTION];
	}

	public void SetMode(ItemClass.Service service, ItemClass.SubService subService, ItemClass.SubService subService2, ItemClass.Level level, float radius, bool invert = false)
	{
		if (service != m_service || subService != m_subService || subService2 != m_subService2 || level != m_level || radius != m_radius || invert != m_invert)
		{
			m_service = service;
			m_subService = subService;
			m_subService2 = subService2;
			m_level = level;
			m_radius = radius;
			m_invert = invert;
			m_dirty = true;
		}
	}

	/// <summary>
	/// A building of this kind changed; the grid is worked out again if it shows that service.
	/// </summary>
	public void CoverageUpdated(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		if (m_service != ItemClass.Service.None && service == m_service && Matches(subService, level))
		{
			m_dirty = true;
		}
	}

	public bool WaitingForIt()
	{
		return m_dirty || m_calculating;
	}

	private bool Matches(ItemClass.SubService subService, ItemClass.Level level)
	{
		if (m_subService != ItemClass.SubService.None && subService != m_subService && subService != m_subService2)
		{
			return false;
		}
		return m_level == ItemClass.Level.None || level == m_level;
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (!m_dirty)
		{
			return;
		}
		m_calculating = true;
		m_dirty = false;
		try
		{
			Calculate();
		}
		finally
		{
			m_calculating = false;
		}
	}

	private void Calculate()
	{
		System.Array.Clear(m_coverage, 0, m_coverage.Length);
		if (m_service != ItemClass.Service.None && Singleton<BuildingManager>.exists)
		{
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			for (int i = 1; i < buildings.Length; i++)
			{
				Building.Flags flags = buildings[i].m_flags;
				if ((flags & (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Abandoned | Building.Flags.Collapsed | Building.Flags.Evacuating)) != Building.Flags.Created)
				{
					continue;
				}
				BuildingInfo info = buildings[i].Info;
				if ((object)info == null || info.m_class == null || info.m_class.m_service != m_service || !Matches(info.m_class.m_subService, info.m_class.m_level))
				{
					continue;
				}
				AddCoverage(buildings[i].m_position);
			}
		}
		if (m_invert)
		{
			for (int j = 0; j < m_coverage.Length; j++)
			{
				m_coverage[j] = (byte)(255 - m_coverage[j]);
			}
		}
	}

	private void AddCoverage(Vector3 position)
	{
		float half = COVERAGEGRID_RESOLUTION * 0.5f;
		int minX = Mathf.Max((int)((position.x - m_radius) / COVERAGEGRID_CELL_SIZE + half), 0);
		int minZ = Mathf.Max((int)((position.z - m_radius) / COVERAGEGRID_CELL_SIZE + half), 0);
		int maxX = Mathf.Min((int)((position.x + m_radius) / COVERAGEGRID_CELL_SIZE + half), COVERAGEGRID_RESOLUTION - 1);
		int maxZ = Mathf.Min((int)((position.z + m_radius) / COVERAGEGRID_CELL_SIZE + half), COVERAGEGRID_RESOLUTION - 1);
		for (int z = minZ; z <= maxZ; z++)
		{
			float dz = (z + 0.5f - half) * COVERAGEGRID_CELL_SIZE - position.z;
			for (int x = minX; x <= maxX; x++)
			{
				float dx = (x + 0.5f - half) * COVERAGEGRID_CELL_SIZE - position.x;
				float distance = Mathf.Sqrt(dx * dx + dz * dz);
				if (distance < m_radius)
				{
					int value = Mathf.RoundToInt((1f - distance / m_radius) * 255f);
					int cell = z * COVERAGEGRID_RESOLUTION + x;
					if (value > m_coverage[cell])
					{
						m_coverage[cell] = (byte)value;
					}
				}
			}
		}
	}
}
