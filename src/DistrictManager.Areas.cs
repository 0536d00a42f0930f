/*
 * Maps world positions onto two grids of weighted cells, one for districts and one for parks, and
 * manages the life of the areas stored in m_districts and m_parks. Lookups either read the owner
 * slot of one cell or blend the weights of four cells. Creation fills a fresh struct and copies
 * policies from entry 0; release hands every cell weight of an area to entry 0 through ModifyCell
 * or ModifyParkCell before freeing its slot. Each area's m_totalAlpha has to match the sum of its
 * weights over the grid, and AfterDeserialize rebuilds it from the grids after a load, along with
 * the counts, styles and unique-policy count.
 */
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

public partial class DistrictManager : SimulationManagerBase<DistrictManager, DistrictProperties>, ISimulationManager, IRenderableManager
{
	/// <summary>
	/// One grid cell: up to four areas, each with its weight. Slot 1 holds the heaviest and owns
	/// the cell.
	/// </summary>
	public struct Cell
	{
		/// <summary>
		/// Area ids per slot. A slot with id 0 gives its weight to entry 0 of the buffer, which the
		/// totals also count.
		/// </summary>
		public byte m_district1;
		public byte m_district2;
		public byte m_district3;
		public byte m_district4;
		/// <summary>
		/// Painted weight of the slot with the same number, 0 to 255.
		/// </summary>
		public byte m_alpha1;
		public byte m_alpha2;
		public byte m_alpha3;
		public byte m_alpha4;
	}

	/// <summary>
	/// Scratch values of the label placement in NamesModified, one per area.
	/// </summary>
	public struct TempDistrictData
	{
		public int m_averageX;
		public int m_averageZ;
		public int m_divider;
		public int m_bestScore;
		public ushort m_bestLocation;
	}

	public delegate void PoliciesChangedEventHandler(DistrictPolicies.Policies policy);

	/// <summary>
	/// Number of distinct policy bits in force across created districts, written by
	/// CheckUniquePolicies.
	/// </summary>
	private uint m_uniquePoliciesSet;

	/// <summary>
	/// Shifting by 256 cells puts a world x of 0 on index 256 before the clamp. The cast truncates,
	/// and positions past either edge land on the edge cell.
	/// </summary>
	private static int GridX(Vector3 worldPos)
	{
		return Mathf.Clamp((int)(worldPos.x / DISTRICTGRID_CELL_SIZE + 256f), 0, DISTRICTGRID_RESOLUTION - 1);
	}

	private static int GridZ(Vector3 worldPos)
	{
		return Mathf.Clamp((int)(worldPos.z / DISTRICTGRID_CELL_SIZE + 256f), 0, DISTRICTGRID_RESOLUTION - 1);
	}

	/// <summary>
	/// Reads slot 1 only, the owner of the cell, so a minority weight in the cell is never returned
	/// here.
	/// </summary>
	public byte GetDistrict(Vector3 worldPos)
	{
		return m_districtGrid[GridZ(worldPos) * DISTRICTGRID_RESOLUTION + GridX(worldPos)].m_district1;
	}

	/// <summary>
	/// There is no clamp here: x and z must already lie in 0 to DISTRICTGRID_RESOLUTION - 1, or the
	/// index throws or lands on the wrong cell.
	/// </summary>
	public byte GetDistrict(int x, int z)
	{
		return m_districtGrid[z * DISTRICTGRID_RESOLUTION + x].m_district1;
	}

	public byte GetPark(Vector3 worldPos)
	{
		return m_parkGrid[GridZ(worldPos) * DISTRICTGRID_RESOLUTION + GridX(worldPos)].m_district1;
	}

	/// <summary>
	/// The nearest park of the given type whose cells lie within radius of the position, 0 when
	/// there is none. A radius of 0 looks at the cell under the position only.
	/// </summary>
	public byte GetPark(Vector3 worldPos, float radius, DistrictPark.ParkType type)
	{
		int centerX = GridX(worldPos);
		int centerZ = GridZ(worldPos);
		// Reach is in whole cells, rounded up, so a radius of 1.5 cells scans 2 cells each way.
		// The window is cut off at the grid edges.
		int reach = Mathf.CeilToInt(radius / DISTRICTGRID_CELL_SIZE);
		// The small margin lets a cell centre lying exactly on the radius count.
		float bestDistanceSq = radius * radius + 0.001f;
		byte best = 0;
		for (int z = Mathf.Max(centerZ - reach, 0); z <= Mathf.Min(centerZ + reach, DISTRICTGRID_RESOLUTION - 1); z++)
		{
			for (int x = Mathf.Max(centerX - reach, 0); x <= Mathf.Min(centerX + reach, DISTRICTGRID_RESOLUTION - 1); x++)
			{
				byte park = m_parkGrid[z * DISTRICTGRID_RESOLUTION + x].m_district1;
				if (park == 0 || m_parks.m_buffer[park].m_parkType != type)
				{
					continue;
				}
				// Distance is measured to the cell centre, hence the + 0.5.
				float dx = ((float)x - 256f + 0.5f) * DISTRICTGRID_CELL_SIZE - worldPos.x;
				float dz = ((float)z - 256f + 0.5f) * DISTRICTGRID_CELL_SIZE - worldPos.z;
				// The cell under the position counts as distance 0, so it wins even when its
				// centre lies beyond a small radius. With radius 0 the bound is 0.001 and only
				// this cell can pass.
				float distanceSq = (x == centerX && z == centerZ) ? 0f : dx * dx + dz * dz;
				// Strict less-than keeps the first cell found in scan order (lower z, then lower
				// x) on a tie.
				if (distanceSq < bestDistanceSq)
				{
					bestDistanceSq = distanceSq;
					best = park;
				}
			}
		}
		return best;
	}

	public byte SampleDistrict(Vector3 worldPos)
	{
		return Sample(m_districtGrid, worldPos);
	}

	public byte SamplePark(Vector3 worldPos)
	{
		return Sample(m_parkGrid, worldPos);
	}

	/// <summary>
	/// Weighs the four cells around the position bilinearly, times each slot's alpha, and returns
	/// the area with the largest sum, so borders follow the painted weights rather than the cells.
	/// </summary>
	private static byte Sample(Cell[] grid, Vector3 worldPos)
	{
		// The half-cell shift puts cell centres on whole numbers, so x0, z0 is the centre below
		// and left of the position and tx, tz are the fractions toward the next centre. Exactly at
		// a centre, tx and tz are 0 and that one cell gets all the weight.
		float fx = worldPos.x / DISTRICTGRID_CELL_SIZE + 256f - 0.5f;
		float fz = worldPos.z / DISTRICTGRID_CELL_SIZE + 256f - 0.5f;
		int x0 = Mathf.FloorToInt(fx);
		int z0 = Mathf.FloorToInt(fz);
		float tx = fx - x0;
		float tz = fz - z0;
		Dictionary<byte, float> weights = new Dictionary<byte, float>();
		for (int i = 0; i < 4; i++)
		{
			// Bit 0 of i steps to x0 + 1 and bit 1 steps to z0 + 1. The clamp makes positions at
			// the grid border reuse the edge cell.
			int x = Mathf.Clamp(x0 + (i & 1), 0, DISTRICTGRID_RESOLUTION - 1);
			int z = Mathf.Clamp(z0 + (i >> 1), 0, DISTRICTGRID_RESOLUTION - 1);
			float w = (((i & 1) != 0) ? tx : (1f - tx)) * (((i >> 1) != 0) ? tz : (1f - tz));
			Cell cell = grid[z * DISTRICTGRID_RESOLUTION + x];
			AddWeight(weights, cell.m_district1, cell.m_alpha1 * w);
			AddWeight(weights, cell.m_district2, cell.m_alpha2 * w);
			AddWeight(weights, cell.m_district3, cell.m_alpha3 * w);
			AddWeight(weights, cell.m_district4, cell.m_alpha4 * w);
		}
		// Starting at 0 with strict greater-than, the result is 0 when no area has a positive
		// weight.
		byte best = 0;
		float bestWeight = 0f;
		foreach (KeyValuePair<byte, float> pair in weights)
		{
			if (pair.Value > bestWeight)
			{
				bestWeight = pair.Value;
				best = pair.Key;
			}
		}
		return best;
	}

	private static void AddWeight(Dictionary<byte, float> weights, byte area, float weight)
	{
		// Zero weights are dropped, so empty slots add no entries.
		if (weight <= 0f)
		{
			return;
		}
		// TryGetValue leaves sum at 0 for an area not seen yet.
		weights.TryGetValue(area, out float sum);
		weights[area] = sum + weight;
	}

	/// <summary>
	/// A new district starts from the city's policies (entry 0) and empty statistics.
	/// </summary>
	public bool CreateDistrict(out byte district)
	{
		// On failure the out value is forced to 0, so callers can test either the return value or
		// the id.
		if (!m_districts.CreateItem(out district))
		{
			district = 0;
			return false;
		}
		District city = m_districts.m_buffer[0];
		District data = default(District);
		data.m_flags = District.Flags.Created;
		data.m_randomSeed = NewSeed();
		// When the slot handed out is 0 itself, it is the city entry and gets no copied policies.
		if (district != 0)
		{
			data.m_specializationPolicies = city.m_specializationPolicies;
			data.m_servicePolicies = city.m_servicePolicies;
			data.m_taxationPolicies = city.m_taxationPolicies;
			data.m_cityPlanningPolicies = city.m_cityPlanningPolicies;
			data.m_specialPolicies = city.m_specialPolicies;
			data.m_eventPolicies = city.m_eventPolicies;
			data.m_airline = city.m_airline;
		}
		m_districts.m_buffer[district] = data;
		// Entry 0 is included in the item count but is not a district, hence the - 1.
		m_districtCount = (int)m_districts.ItemCount() - 1;
		return true;
	}

	public bool CreatePark(out byte park, DistrictPark.ParkType type, DistrictPark.ParkLevel level)
	{
		if (!m_parks.CreateItem(out park))
		{
			park = 0;
			return false;
		}
		DistrictPark data = default(DistrictPark);
		data.m_flags = DistrictPark.Flags.Created;
		data.m_randomSeed = NewSeed();
		if (park != 0)
		{
			data.m_eventPolicies = m_parks.m_buffer[0].m_eventPolicies;
			data.m_parkPolicies = m_parks.m_buffer[0].m_parkPolicies;
		}
		data.m_ledger = new DistrictYearReportLedger();
		data.m_coachHireTimes = new System.DateTime[25];
		data.m_awayMatchesDone = new bool[5];
		data.m_arenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
		data.m_activeArenas = new Dictionary<DistrictPark.SportIndex, FastList<ushort>>();
		data.m_varsityColor = Color.white;
		// The per-reason queues and arrays are allocated only for pedestrian zones; other park
		// types leave them null.
		if (DistrictPark.IsPedestrianZoneType(type))
		{
			int reasons = DistrictPark.pedestrianReasonsCount;
			data.m_materialRequest = new Queue<ushort>[reasons];
			data.m_materialSuggestion = new Queue<ushort>[reasons];
			for (int i = 0; i < reasons; i++)
			{
				data.m_materialRequest[i] = new Queue<ushort>();
				data.m_materialSuggestion[i] = new Queue<ushort>();
			}
			data.m_randomServicePoints = new ushort[DistrictPark.kDeliveryCategories.Length];
			data.m_tempServicePointList = new ushort[255];
			data.m_finalServicePointList = new ushort[255];
			data.m_tempIncome = new uint[reasons];
			data.m_finalIncome = new uint[reasons];
			data.m_tempOutcome = new uint[reasons];
			data.m_finalOutcome = new uint[reasons];
			data.m_tempImport = new byte[reasons];
			data.m_finalImport = new byte[reasons];
			data.m_tempExport = new byte[reasons];
			data.m_finalExport = new byte[reasons];
		}
		// The struct is stored before SetParkTypeLevel, which gets only the id. ResetCampus is
		// called on the buffer slot rather than on data, because DistrictPark is a struct and
		// changes made to the local copy would be lost.
		m_parks.m_buffer[park] = data;
		m_parkCount = (int)m_parks.ItemCount() - 1;
		SetParkTypeLevel(park, type, level);
		if (DistrictPark.IsCampusType(type))
		{
			m_parks.m_buffer[park].ResetCampus(park);
		}
		return true;
	}

	private static ulong NewSeed()
	{
		if (!Singleton<SimulationManager>.exists)
		{
			return 0uL;
		}
		return Singleton<SimulationManager>.instance.m_randomizer.ULong64();
	}

	/// <summary>
	/// Hands every painted weight of the district to district 0 and frees the slot.
	/// </summary>
	public void ReleaseDistrict(byte district)
	{
		// District 0 is never released, and an already free slot is ignored.
		if (district == 0 || m_districts.m_buffer[district].m_flags == District.Flags.None)
		{
			return;
		}
		GetDistrictArea(district, out int minX, out int minZ, out int maxX, out int maxZ);
		// Only the low bounds are clamped. An empty area, where minX exceeds maxX, skips these
		// loops and the AreaModified call below.
		for (int z = Mathf.Max(minZ, 0); z <= maxZ; z++)
		{
			for (int x = Mathf.Max(minX, 0); x <= maxX; x++)
			{
				Cell cell = m_districtGrid[z * DISTRICTGRID_RESOLUTION + x];
				// HandOver edits a copy; ModifyCell writes it back and moves the totals. That can
				// already release the district when its last weight goes.
				if (HandOver(ref cell, district))
				{
					ModifyCell(x, z, cell);
				}
			}
		}
		// This also releases a district with no weighted cells; on a slot already released by the
		// loop it returns at once.
		ReleaseDistrictImplementation(district, ref m_districts.m_buffer[district]);
		if (minX <= maxX)
		{
			AreaModified(minX, minZ, maxX, maxZ, fullUpdate: true);
		}
		NamesModified();
	}

	/// <summary>
	/// Like ReleaseDistrict; the main gate is dropped first so that no gate weight keeps cells.
	/// </summary>
	public void ReleasePark(byte park)
	{
		if (park == 0 || m_parks.m_buffer[park].m_flags == DistrictPark.Flags.None)
		{
			return;
		}
		// Without this, ModifyParkCell would give the park a gate floor again in cells near its
		// gate.
		m_parks.m_buffer[park].m_mainGate = 0;
		GetParkArea(park, out int minX, out int minZ, out int maxX, out int maxZ);
		for (int z = Mathf.Max(minZ, 0); z <= maxZ; z++)
		{
			for (int x = Mathf.Max(minX, 0); x <= maxX; x++)
			{
				Cell cell = m_parkGrid[z * DISTRICTGRID_RESOLUTION + x];
				if (HandOver(ref cell, park))
				{
					ModifyParkCell(x, z, cell);
				}
			}
		}
		ReleaseParkImplementation(park, ref m_parks.m_buffer[park]);
		if (minX <= maxX)
		{
			ParksAreaModified(minX, minZ, maxX, maxZ, fullUpdate: true);
		}
		ParkNamesModified();
	}

	/// <summary>
	/// Moves the weight of area in this cell onto area 0, in the slot that already holds 0 when
	/// there is one. Returns false when the cell holds no weight of area.
	/// </summary>
	private static bool HandOver(ref Cell cell, byte area)
	{
		// Every slot holding area is summed, in case the area appears in more than one slot.
		int alpha = 0;
		if (cell.m_district1 == area && cell.m_alpha1 != 0)
		{
			alpha += cell.m_alpha1;
			cell.m_alpha1 = 0;
		}
		if (cell.m_district2 == area && cell.m_alpha2 != 0)
		{
			alpha += cell.m_alpha2;
			cell.m_alpha2 = 0;
		}
		if (cell.m_district3 == area && cell.m_alpha3 != 0)
		{
			alpha += cell.m_alpha3;
			cell.m_alpha3 = 0;
		}
		if (cell.m_district4 == area && cell.m_alpha4 != 0)
		{
			alpha += cell.m_alpha4;
			cell.m_alpha4 = 0;
		}
		if (alpha == 0)
		{
			return false;
		}
		// FindIndex gives the slot already holding 0, or else the lightest slot, which is now one
		// of the emptied ones. Example: handing over A in (A,200),(B,55),(0,0),(0,0) puts (0,200)
		// into slot 3, and the swaps below move it to slot 1.
		int index = FindIndex(ref cell, 0);
		switch (index)
		{
		case 1:
			cell.m_district1 = 0;
			// The merged weight is capped at 255 to fit the byte.
			cell.m_alpha1 = (byte)Mathf.Min(255, cell.m_alpha1 + alpha);
			break;
		case 2:
			cell.m_district2 = 0;
			cell.m_alpha2 = (byte)Mathf.Min(255, cell.m_alpha2 + alpha);
			break;
		case 3:
			cell.m_district3 = 0;
			cell.m_alpha3 = (byte)Mathf.Min(255, cell.m_alpha3 + alpha);
			break;
		default:
			cell.m_district4 = 0;
			cell.m_alpha4 = (byte)Mathf.Min(255, cell.m_alpha4 + alpha);
			break;
		}
		// These swaps only bring the heaviest slot into slot 1, so the owner is right; slots 2 to
		// 4 stay unsorted.
		if (cell.m_alpha2 > cell.m_alpha1)
		{
			Exchange(ref cell.m_alpha1, ref cell.m_alpha2, ref cell.m_district1, ref cell.m_district2);
		}
		if (cell.m_alpha3 > cell.m_alpha1)
		{
			Exchange(ref cell.m_alpha1, ref cell.m_alpha3, ref cell.m_district1, ref cell.m_district3);
		}
		if (cell.m_alpha4 > cell.m_alpha1)
		{
			Exchange(ref cell.m_alpha1, ref cell.m_alpha4, ref cell.m_district1, ref cell.m_district4);
		}
		return true;
	}

	/// <summary>
	/// Recounts the distinct policies outside the specialization group that are in force in any
	/// created district, the city included.
	/// </summary>
	private void CheckUniquePolicies()
	{
		// Specialization policies are not gathered, so they never count.
		DistrictPolicies.Services services = DistrictPolicies.Services.None;
		DistrictPolicies.Taxation taxation = DistrictPolicies.Taxation.None;
		DistrictPolicies.CityPlanning cityPlanning = DistrictPolicies.CityPlanning.None;
		DistrictPolicies.Special special = DistrictPolicies.Special.None;
		DistrictPolicies.Event events = DistrictPolicies.Event.None;
		for (int i = 0; i < MAX_DISTRICT_COUNT; i++)
		{
			if ((m_districts.m_buffer[i].m_flags & District.Flags.Created) != District.Flags.None)
			{
				services |= m_districts.m_buffer[i].m_servicePolicies;
				taxation |= m_districts.m_buffer[i].m_taxationPolicies;
				cityPlanning |= m_districts.m_buffer[i].m_cityPlanningPolicies;
				special |= m_districts.m_buffer[i].m_specialPolicies;
				events |= m_districts.m_buffer[i].m_eventPolicies;
			}
		}
		// Policies are ORed over all districts before counting, so a policy in force in several
		// districts counts once.
		m_uniquePoliciesSet = CountBits((uint)services) + CountBits((uint)taxation) + CountBits((uint)cityPlanning) + CountBits((uint)special) + CountBits((uint)events);
	}

	private static uint CountBits(uint bits)
	{
		uint count = 0u;
		while (bits != 0u)
		{
			// Each turn clears the lowest set bit, so the loop runs once per set bit: binary 1011
			// takes three turns.
			bits &= bits - 1u;
			count++;
		}
		return count;
	}

	/// <summary>
	/// The style whose full name (or, failing that, plain name) matches, as the one-based number
	/// stored in District.m_Style; 0 when none matches.
	/// </summary>
	public ushort FindStyleByName(string name)
	{
		if (m_Styles == null || string.IsNullOrEmpty(name))
		{
			return 0;
		}
		// The full-name pass runs over all styles first, so a full-name match anywhere beats an
		// earlier plain-name match.
		for (int i = 0; i < m_Styles.Length; i++)
		{
			if (m_Styles[i] != null && m_Styles[i].FullName == name)
			{
				// The result is one-based so that 0 can mean no style.
				return (ushort)(i + 1);
			}
		}
		for (int j = 0; j < m_Styles.Length; j++)
		{
			if (m_Styles[j] != null && m_Styles[j].Name == name)
			{
				return (ushort)(j + 1);
			}
		}
		return 0;
	}

	public partial class Data : IDataContainer
	{
		/// <summary>
		/// Rebuilds what the save does not hold: the weight totals from the grids, the counts, and
		/// the styles, which are known by name only once the custom content has loaded.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "DistrictManager");
			// This wait has to come before the style lookups below, which read m_Styles.
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			DistrictManager instance = Singleton<DistrictManager>.instance;
			District[] districts = instance.m_districts.m_buffer;
			DistrictPark[] parks = instance.m_parks.m_buffer;
			// m_TempStyleMap pairs district indices with style names. It is dropped once resolved,
			// so a later call skips this step.
			if (m_TempStyleMap != null)
			{
				foreach (KeyValuePair<int, string> pair in m_TempStyleMap)
				{
					districts[pair.Key].m_Style = instance.FindStyleByName(pair.Value);
				}
				m_TempStyleMap = null;
			}
			// Totals are zeroed before the recount, since AddTotals only adds.
			for (int i = 0; i < districts.Length; i++)
			{
				districts[i].m_totalAlpha = 0u;
			}
			for (int j = 0; j < parks.Length; j++)
			{
				parks[j].m_totalAlpha = 0u;
			}
			AddTotals(instance.m_districtGrid, districts);
			AddParkTotals(instance.m_parkGrid, parks);
			// Entry 0 is counted by ItemCount but is not an area.
			instance.m_districtCount = (int)instance.m_districts.ItemCount() - 1;
			instance.m_parkCount = (int)instance.m_parks.ItemCount() - 1;
			instance.m_parkGateCheckNeeded = true;
			instance.AreaModified(0, 0, DISTRICTGRID_RESOLUTION - 1, DISTRICTGRID_RESOLUTION - 1, fullUpdate: true);
			instance.ParksAreaModified(0, 0, DISTRICTGRID_RESOLUTION - 1, DISTRICTGRID_RESOLUTION - 1, fullUpdate: true);
			instance.CheckUniquePolicies();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "DistrictManager");
		}

		private static void AddTotals(Cell[] grid, District[] districts)
		{
			for (int i = 0; i < grid.Length; i++)
			{
				// Every slot is added, including zero-weight slots and slots of area 0, the same
				// way ModifyCell adds them, so entry 0 collects the weight no area owns.
				districts[grid[i].m_district1].m_totalAlpha += grid[i].m_alpha1;
				districts[grid[i].m_district2].m_totalAlpha += grid[i].m_alpha2;
				districts[grid[i].m_district3].m_totalAlpha += grid[i].m_alpha3;
				districts[grid[i].m_district4].m_totalAlpha += grid[i].m_alpha4;
			}
		}

		private static void AddParkTotals(Cell[] grid, DistrictPark[] parks)
		{
			for (int i = 0; i < grid.Length; i++)
			{
				parks[grid[i].m_district1].m_totalAlpha += grid[i].m_alpha1;
				parks[grid[i].m_district2].m_totalAlpha += grid[i].m_alpha2;
				parks[grid[i].m_district3].m_totalAlpha += grid[i].m_alpha3;
				parks[grid[i].m_district4].m_totalAlpha += grid[i].m_alpha4;
			}
		}
	}
}
