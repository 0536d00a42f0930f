/*
 * Keeps a 256 by 256 grid holding 31 values per cell (one per Resource value), plus citywide
 * values and grid-wide totals weighted by coverage. Buildings and parks add amounts into a
 * temporary grid through the AddResource, AddObstructedResource and AddParkResource methods. Each
 * simulation frame, SimulationStepImpl rebuilds one grid row of the final grid from those amounts
 * and the previous pass's global values, clears that temporary row, and accumulates totals, which
 * it publishes every 256 frames. Changed spans are recorded per row under a lock on the final
 * array, and LateUpdate turns them into a blurred overlay texture for the resource chosen in
 * ResourceMapVisible. Queries read only the final arrays, and the nested Data class saves and
 * restores them.
 */
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cell (x, z) covers world x from (x - 128) * 38.4 to (x - 127) * 38.4, and likewise for z, so the
/// grid is centred on the world origin and spans 9830.4 units. Resource r of that cell sits at flat
/// index (z * 256 + x) * 31 + r in the per-cell arrays.
/// </summary>
public class ImmaterialResourceManager : SimulationManagerBase<ImmaterialResourceManager, ImmaterialResourceProperties>, ISimulationManager
{
	/// <summary>
	/// Bit flags naming the neighbours a flood-fill queue item may still expand into; Vertical,
	/// Horizontal and All are unions of the single bits.
	/// </summary>
	[Flags]
	private enum AreaQueueItemDirection
	{
		None = 0,
		Up = 1,
		Down = 2,
		Left = 4,
		Right = 8,
		Vertical = 3,
		Horizontal = 12,
		All = 15
	}

	/// <summary>
	/// Grid cell coordinate; bytes suffice because the grid is 256 cells wide, and the struct is
	/// the key of m_tempAreaIndexes.
	/// </summary>
	private struct CellLocation
	{
		public byte m_x;

		public byte m_z;

		public override string ToString()
		{
			return m_x + ";" + m_z;
		}
	}

	/// <summary>
	/// One cell of the park flood fill. m_cost is the squared cell distance from m_source, the
	/// in-park cell it was measured from (0 for cells inside the park). m_direction holds the
	/// neighbours still to be visited.
	/// </summary>
	private struct AreaQueueItem
	{
		public int m_cost;

		public CellLocation m_location;

		public CellLocation m_source;

		public AreaQueueItemDirection m_direction;

		public override string ToString()
		{
			return "loc: " + m_location + " cost: " + m_cost + " dir: " + m_direction;
		}
	}

	/// <summary>
	/// Orders queue items by ascending cost; equal costs compare as 0.
	/// </summary>
	private class AreaQueueItemComparer : Comparer<AreaQueueItem>
	{
		public override int Compare(AreaQueueItem x, AreaQueueItem y)
		{
			if (x.m_cost < y.m_cost)
			{
				return -1;
			}
			if (x.m_cost > y.m_cost)
			{
				return 1;
			}
			return 0;
		}
	}

	/// <summary>
	/// Save-game container. Serialize writes both per-cell arrays and then five values per
	/// resource. Deserialize reads them back using a per-cell resource count chosen from the save
	/// version. AfterDeserialize marks the whole overlay dirty.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			LoadingManager.instance.m_loadingProfilerSimulation.BeginSerialize(s, "ImmaterialResourceManager");
			ImmaterialResourceManager instance = Singleton<ImmaterialResourceManager>.instance;
			ushort[] localFinalResources = instance.m_localFinalResources;
			// Writes every entry, 65536 cells × 31 resources, in flat index order through the
			// encoded ushort stream.
			int num = localFinalResources.Length;
			EncodedArray.UShort uShort = EncodedArray.UShort.BeginWrite(s);
			for (int i = 0; i < num; i++)
			{
				uShort.Write(localFinalResources[i]);
			}
			uShort.EndWrite();
			ushort[] localTempResources = instance.m_localTempResources;
			int num2 = localTempResources.Length;
			EncodedArray.UShort uShort2 = EncodedArray.UShort.BeginWrite(s);
			for (int j = 0; j < num2; j++)
			{
				uShort2.Write(localTempResources[j]);
			}
			uShort2.EndWrite();
			int[] totalFinalResources = instance.m_totalFinalResources;
			int[] totalTempResources = instance.m_totalTempResources;
			long[] totalTempResourcesMul = instance.m_totalTempResourcesMul;
			int[] globalFinalResources = instance.m_globalFinalResources;
			int[] globalTempResources = instance.m_globalTempResources;
			// Five values per resource in this interleaved order, which Deserialize must read back
			// the same way.
			int num3 = totalFinalResources.Length;
			for (int k = 0; k < num3; k++)
			{
				s.WriteInt32(totalFinalResources[k]);
				s.WriteInt32(totalTempResources[k]);
				s.WriteLong64(totalTempResourcesMul[k]);
				s.WriteInt32(globalFinalResources[k]);
				s.WriteInt32(globalTempResources[k]);
			}
			LoadingManager.instance.m_loadingProfilerSimulation.EndSerialize(s, "ImmaterialResourceManager");
		}

		public void Deserialize(DataSerializer s)
		{
			LoadingManager.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "ImmaterialResourceManager");
			ImmaterialResourceManager instance = Singleton<ImmaterialResourceManager>.instance;
			// num is how many resources per cell the save holds. Saves from older versions stored
			// fewer, and the chain picks the count for the version's range, defaulting to all 31.
			int num = 31;
			if (s.version < 112)
			{
				num = 17;
			}
			else if (s.version < 133)
			{
				num = 18;
			}
			else if (s.version < 136)
			{
				num = 19;
			}
			else if (s.version < 267)
			{
				num = 20;
			}
			else if (s.version < 268)
			{
				num = 21;
			}
			else if (s.version < 285)
			{
				num = 22;
			}
			else if (s.version < 305)
			{
				num = 23;
			}
			else if (s.version < 110004)
			{
				num = 24;
			}
			else if (s.version < 111013)
			{
				num = 25;
			}
			else if (s.version < 112005)
			{
				num = 26;
			}
			else if (s.version < 113002)
			{
				num = 27;
			}
			else if (s.version < 116004)
			{
				num = 29;
			}
			ushort[] localFinalResources = instance.m_localFinalResources;
			int num2 = 65536;
			EncodedArray.UShort uShort = EncodedArray.UShort.BeginRead(s);
			for (int i = 0; i < num2; i++)
			{
				// Each cell still occupies 31 slots in memory even when the save holds fewer, so
				// the read fills the first num slots and zeroes the rest. Example: with num = 17,
				// cell 1 reads slots 31..47 and clears 48..61.
				int num3 = i * 31;
				for (int j = 0; j < num; j++)
				{
					localFinalResources[num3 + j] = uShort.Read();
				}
				for (int k = num; k < 31; k++)
				{
					localFinalResources[num3 + k] = 0;
				}
			}
			uShort.EndRead();
			ushort[] localTempResources = instance.m_localTempResources;
			int num4 = 65536;
			EncodedArray.UShort uShort2 = EncodedArray.UShort.BeginRead(s);
			for (int l = 0; l < num4; l++)
			{
				int num5 = l * 31;
				for (int m = 0; m < num; m++)
				{
					localTempResources[num5 + m] = uShort2.Read();
				}
				for (int n = num; n < 31; n++)
				{
					localTempResources[num5 + n] = 0;
				}
			}
			uShort2.EndRead();
			int[] totalFinalResources = instance.m_totalFinalResources;
			int[] totalTempResources = instance.m_totalTempResources;
			long[] totalTempResourcesMul = instance.m_totalTempResourcesMul;
			int[] globalFinalResources = instance.m_globalFinalResources;
			int[] globalTempResources = instance.m_globalTempResources;
			// The per-resource layout also depends on version. From 242 the weighted sum is a
			// 64-bit value; from 147 to 241 it was stored as 32 bits. Before 147 no global values
			// were saved, so they start at zero.
			if (s.version >= 242)
			{
				for (int num6 = 0; num6 < num; num6++)
				{
					totalFinalResources[num6] = s.ReadInt32();
					totalTempResources[num6] = s.ReadInt32();
					totalTempResourcesMul[num6] = s.ReadLong64();
					globalFinalResources[num6] = s.ReadInt32();
					globalTempResources[num6] = s.ReadInt32();
				}
			}
			else if (s.version >= 147)
			{
				for (int num7 = 0; num7 < num; num7++)
				{
					totalFinalResources[num7] = s.ReadInt32();
					totalTempResources[num7] = s.ReadInt32();
					totalTempResourcesMul[num7] = s.ReadInt32();
					globalFinalResources[num7] = s.ReadInt32();
					globalTempResources[num7] = s.ReadInt32();
				}
			}
			else
			{
				for (int num8 = 0; num8 < num; num8++)
				{
					totalFinalResources[num8] = s.ReadInt32();
					totalTempResources[num8] = s.ReadInt32();
					totalTempResourcesMul[num8] = s.ReadInt32();
					globalFinalResources[num8] = 0;
					globalTempResources[num8] = 0;
				}
			}
			// Resources the save did not contain start with zero totals and globals.
			for (int num9 = num; num9 < 31; num9++)
			{
				totalFinalResources[num9] = 0;
				totalTempResources[num9] = 0;
				totalTempResourcesMul[num9] = 0L;
				globalFinalResources[num9] = 0;
				globalTempResources[num9] = 0;
			}
			LoadingManager.instance.m_loadingProfilerSimulation.EndDeserialize(s, "ImmaterialResourceManager");
		}

		public void AfterDeserialize(DataSerializer s)
		{
			LoadingManager.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "ImmaterialResourceManager");
			ImmaterialResourceManager instance = Singleton<ImmaterialResourceManager>.instance;
			// The overlay's dirty spans are not saved, so the whole grid is marked dirty and the
			// texture is rebuilt from the loaded values.
			instance.AreaModified(0, 0, 255, 255);
			LoadingManager.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "ImmaterialResourceManager");
		}
	}

	/// <summary>
	/// Each value from 0 to 30 is both the slot within a cell and the index into the per-resource
	/// arrays. None (255) only marks that no overlay is shown and lies outside that range.
	/// </summary>
	public enum Resource
	{
		HealthCare,
		FireDepartment,
		PoliceDepartment,
		EducationElementary,
		EducationHighSchool,
		EducationUniversity,
		DeathCare,
		PublicTransport,
		NoisePollution,
		CrimeRate,
		Health,
		Wellbeing,
		Density,
		Entertainment,
		LandValue,
		Attractiveness,
		Coverage,
		FireHazard,
		Abandonment,
		CargoTransport,
		RadioCoverage,
		FirewatchCoverage,
		EarthquakeCoverage,
		DisasterCoverage,
		TourCoverage,
		PostService,
		EducationLibrary,
		ChildCare,
		ElderCare,
		CashCollecting,
		TaxBonus,
		None = 255
	}

	public struct ResourceData
	{
		public Resource m_resource;

		public float m_radius;
	}

	/// <summary>
	/// m_index is a cell's base flat index (z * 256 + x) * 31, to which AddParkResource adds the
	/// resource number; m_cost is the squared cell distance used for the falloff.
	/// </summary>
	public struct ParkAreaIndex
	{
		public int m_index;

		public int m_cost;
	}

	/// <summary>
	/// Resource and rate pair for the multi-resource AddParkResource overload.
	/// </summary>
	public struct ParkAreaResource
	{
		public Resource m_resource;

		public int m_rate;
	}

	public const float RESOURCEGRID_CELL_SIZE = 38.4f;

	public const int RESOURCEGRID_RESOLUTION = 256;

	/// <summary>
	/// Slots per cell; equals the number of Resource values below None and matches the literal 31
	/// used throughout.
	/// </summary>
	public const int RESOURCE_COUNT = 31;

	/// <summary>
	/// Published per-cell values, rebuilt one row per frame from m_localTempResources. The array is
	/// also the lock object guarding the dirty spans.
	/// </summary>
	private ushort[] m_localFinalResources;

	/// <summary>
	/// Per-cell amounts added by sources during the current pass; SimulationStepImpl clears each
	/// row after consuming it.
	/// </summary>
	private ushort[] m_localTempResources;

	/// <summary>
	/// Alpha8 overlay of 256 × 256 texels, one per cell.
	/// </summary>
	private Texture2D m_resourceTexture;

	/// <summary>
	/// Citywide amounts with no position. m_globalTempResources collects AddResource(resource,
	/// rate) calls during a 256-frame pass; at the end of the pass its values move to
	/// m_globalFinalResources, which CalculateLocalResources adds to each cell.
	/// </summary>
	private int[] m_globalFinalResources;

	private int[] m_globalTempResources;

	/// <summary>
	/// m_totalFinalResources holds per-resource averages over the grid, weighted by Coverage. They
	/// are built from m_totalTempResources (plain sums) and m_totalTempResourcesMul (sums of value
	/// times the cell's Coverage).
	/// </summary>
	private int[] m_totalFinalResources;

	private int[] m_totalTempResources;

	private long[] m_totalTempResourcesMul;

	/// <summary>
	/// Per-row dirty column span [m_modifiedX1[z], m_modifiedX2[z]] for the overlay; a row is clean
	/// when X2 &lt; X1.
	/// </summary>
	private int[] m_modifiedX1;

	private int[] m_modifiedX2;

	private bool m_modified;

	/// <summary>
	/// Scratch state for AddObstructedResource. The circle arrays hold, per row, the column range
	/// the previous ring scanned. The sector arrays hold, for each of 256 directions around the
	/// source, the steepest slope seen so far and its distance.
	/// </summary>
	private int[] m_tempCircleMinX;

	private int[] m_tempCircleMaxX;

	private float[] m_tempSectorSlopes;

	private float[] m_tempSectorDistances;

	private Resource m_resourceMapVisible = Resource.None;

	/// <summary>
	/// Scratch state for GetParkAreaResourceIndexes: the flood-fill queue, and a map from each cell
	/// to its position in that queue.
	/// </summary>
	private Dictionary<CellLocation, int> m_tempAreaIndexes;

	private List<AreaQueueItem> m_tempAreaQueue;

	/// <summary>
	/// Setting a different resource rebuilds the overlay at once; setting the current value does
	/// nothing.
	/// </summary>
	public Resource ResourceMapVisible
	{
		get
		{
			return m_resourceMapVisible;
		}
		set
		{
			if (m_resourceMapVisible != value)
			{
				m_resourceMapVisible = value;
				UpdateResourceMapping();
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// 2031616 = 256 × 256 cells × 31 slots.
		m_localFinalResources = new ushort[2031616];
		m_localTempResources = new ushort[2031616];
		m_globalFinalResources = new int[RESOURCE_COUNT];
		m_globalTempResources = new int[RESOURCE_COUNT];
		m_totalFinalResources = new int[RESOURCE_COUNT];
		m_totalTempResources = new int[RESOURCE_COUNT];
		m_totalTempResourcesMul = new long[RESOURCE_COUNT];
		m_tempCircleMinX = new int[RESOURCEGRID_RESOLUTION];
		m_tempCircleMaxX = new int[RESOURCEGRID_RESOLUTION];
		m_tempSectorSlopes = new float[RESOURCEGRID_RESOLUTION];
		m_tempSectorDistances = new float[RESOURCEGRID_RESOLUTION];
		m_tempAreaIndexes = new Dictionary<CellLocation, int>();
		m_tempAreaQueue = new List<AreaQueueItem>();
		m_resourceMapVisible = Resource.None;
		// No mipmaps, linear colour space, and clamped addressing so texels at the grid edge do
		// not wrap around.
		m_resourceTexture = new Texture2D(RESOURCEGRID_RESOLUTION, RESOURCEGRID_RESOLUTION, TextureFormat.Alpha8, false, true);
		m_resourceTexture.wrapMode = TextureWrapMode.Clamp;
		Shader.SetGlobalTexture("_ImmaterialResources", m_resourceTexture);
		UpdateResourceMapping();
		// Every row starts fully dirty so the first UpdateTexture covers the whole grid.
		m_modifiedX1 = new int[RESOURCEGRID_RESOLUTION];
		m_modifiedX2 = new int[RESOURCEGRID_RESOLUTION];
		for (int i = 0; i < RESOURCEGRID_RESOLUTION; i++)
		{
			m_modifiedX1[i] = 0;
			m_modifiedX2[i] = RESOURCEGRID_RESOLUTION - 1;
		}
		m_modified = true;
	}

	/// <summary>
	/// Releases the texture created in Awake.
	/// </summary>
	private void OnDestroy()
	{
		if (m_resourceTexture != null)
		{
			UnityEngine.Object.Destroy(m_resourceTexture);
			m_resourceTexture = null;
		}
	}

	private void UpdateResourceMapping()
	{
		int num = 256;
		Vector4 value = default(Vector4);
		// z scales world coordinates by 1 / (38.4 × 256) = 1 / 9830.4, the world width of the
		// grid, to convert them to texture coordinates.
		value.z = 1f / (38.4f * (float)RESOURCEGRID_RESOLUTION);
		value.x = 0.5f;
		value.y = 0.5f;
		value.w = 0.25f;
		Shader.SetGlobalVector("_ImmaterialResourceMapping", value);
		if (m_resourceMapVisible != Resource.None)
		{
			// A newly chosen resource needs every texel redrawn, so the whole grid is marked dirty
			// and drawn immediately instead of waiting for LateUpdate.
			AreaModified(0, 0, num - 1, num - 1);
			UpdateTexture();
			Shader.EnableKeyword("RESOURCE_OVERLAY_IMMATERIAL");
			// Picks the overlay colour from the property colour table, indexed by resource number.
			Shader.SetGlobalColor("_ImmaterialResourceColor", m_properties.m_resourceColors[(int)m_resourceMapVisible].linear);
		}
		else
		{
			Shader.DisableKeyword("RESOURCE_OVERLAY_IMMATERIAL");
		}
	}

	/// <summary>
	/// Redraws dirty spans at most once per frame, only after loading has finished and only while
	/// an overlay is shown; spans marked while it is hidden stay recorded.
	/// </summary>
	private void LateUpdate()
	{
		if (Singleton<LoadingManager>.instance.m_loadingComplete && m_resourceMapVisible != Resource.None && m_modified)
		{
			m_modified = false;
			UpdateTexture();
		}
	}

	/// <summary>
	/// For each dirty row, takes a copy of its span and resets it under the lock, then draws
	/// outside the lock.
	/// </summary>
	private void UpdateTexture()
	{
		for (int i = 0; i < RESOURCEGRID_RESOLUTION; i++)
		{
			if (m_modifiedX2[i] < m_modifiedX1[i])
			{
				continue;
			}
			// Spins until the lock is acquired; each TryEnter waits at most the simulation's
			// synchronisation timeout.
			while (!System.Threading.Monitor.TryEnter(m_localFinalResources, SimulationManager.SYNCHRONIZE_TIMEOUT))
			{
			}
			int num;
			int num2;
			try
			{
				num = m_modifiedX1[i];
				num2 = m_modifiedX2[i];
				// 10000 and -10000 make the span empty, so the next AreaModified min/max replaces
				// it with that call's own range.
				m_modifiedX1[i] = 10000;
				m_modifiedX2[i] = -10000;
			}
			finally
			{
				System.Threading.Monitor.Exit(m_localFinalResources);
			}
			// Each texel is a 3 × 3 weighted sum of the shown resource, with weights 5 at corners,
			// 7 at edges and 14 in the centre (62 in all). Multiplying by 1/6200 and taking the
			// square root maps a uniform value of 100 to 1 and a uniform 25 to 0.5.
			for (int j = num; j <= num2; j++)
			{
				int num3 = 0;
				AddLocalResource(j - 1, i - 1, 5, ref num3);
				AddLocalResource(j, i - 1, 7, ref num3);
				AddLocalResource(j + 1, i - 1, 5, ref num3);
				AddLocalResource(j - 1, i, 7, ref num3);
				AddLocalResource(j, i, 14, ref num3);
				AddLocalResource(j + 1, i, 7, ref num3);
				AddLocalResource(j - 1, i + 1, 5, ref num3);
				AddLocalResource(j, i + 1, 7, ref num3);
				AddLocalResource(j + 1, i + 1, 5, ref num3);
				float num4 = Mathf.Clamp01(Mathf.Sqrt((float)num3 * 0.00016129033f));
				Color color = default(Color);
				color.r = num4;
				color.g = num4;
				color.b = num4;
				color.a = num4;
				// All four channels get the same value; the Alpha8 texture keeps only alpha.
				m_resourceTexture.SetPixel(j, i, color);
			}
		}
		// Uploads the changed pixels to the GPU.
		m_resourceTexture.Apply();
	}

	/// <summary>
	/// Reads the shown resource of one neighbour for the blur. Coordinates are clamped so edge
	/// texels reuse the border cell instead of reading outside the grid.
	/// </summary>
	private void AddLocalResource(int x, int z, int multiplier, ref int amount)
	{
		x = Mathf.Clamp(x, 0, RESOURCEGRID_RESOLUTION - 1);
		z = Mathf.Clamp(z, 0, RESOURCEGRID_RESOLUTION - 1);
		int num = (z * 256 + x) * 31 + (int)m_resourceMapVisible;
		amount += m_localFinalResources[num] * multiplier;
	}

	/// <summary>
	/// Widens the range by one cell on each side because every texel blends its neighbours. It then
	/// merges the range into each row's span under the lock shared with UpdateTexture. Example:
	/// AreaModified(10, 20, 12, 20) widens rows 19..21 to include at least columns 9..13.
	/// </summary>
	public void AreaModified(int minX, int minZ, int maxX, int maxZ)
	{
		minX = Mathf.Max(0, minX - 1);
		minZ = Mathf.Max(0, minZ - 1);
		maxX = Mathf.Min(255, maxX + 1);
		maxZ = Mathf.Min(255, maxZ + 1);
		while (!System.Threading.Monitor.TryEnter(m_localFinalResources, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			for (int i = minZ; i <= maxZ; i++)
			{
				m_modifiedX1[i] = Mathf.Min(m_modifiedX1[i], minX);
				m_modifiedX2[i] = Mathf.Max(m_modifiedX2[i], maxX);
			}
			m_modified = true;
		}
		finally
		{
			System.Threading.Monitor.Exit(m_localFinalResources);
		}
	}

	/// <summary>
	/// Adds with an upper cap; the cap is applied to the int sum before the cast back to ushort.
	/// </summary>
	private void AddResource(ref ushort buffer, int rate, int maxRate = 65535)
	{
		buffer = (ushort)Mathf.Min((int)buffer + rate, maxRate);
	}

	/// <summary>
	/// Variant for the int global buffers, clamping the sum at int.MaxValue.
	/// </summary>
	private void AddResource(ref int buffer, int rate)
	{
		buffer = Mathf.Min(buffer + rate, 2147483647);
	}

	/// <summary>
	/// Spreads rate over cells whose centres lie within the outer radius max(38.4, radius + 19.2).
	/// Cells within the inner radius min(radius, 19.2) get the full rate, and the amount then falls
	/// linearly to zero at the outer radius. Example: radius 100 gives inner 19.2 and outer 119.2,
	/// so a cell centre 69.2 away receives half the rate.
	/// </summary>
	public int AddResource(Resource resource, int rate, Vector3 position, float radius)
	{
		// A zero rate adds nothing and returns 0.
		if (rate == 0)
		{
			return 0;
		}
		float num = Mathf.Max(0f, Mathf.Min(radius, 19.2f));
		float num2 = Mathf.Max(38.4f, radius + 19.2f);
		int num3 = (int)resource;
		// TaxBonus slots are capped at 100; all others saturate at 65535.
		int maxRate = ((resource == Resource.TaxBonus) ? 100 : 65535);
		// Bounding box of the radius in cells, kept within 2..253, so the two outer rows and
		// columns on every side never receive local amounts.
		int num4 = Mathf.Max((int)((position.x - radius) / 38.4f + 128f), 2);
		int num5 = Mathf.Max((int)((position.z - radius) / 38.4f + 128f), 2);
		int num6 = Mathf.Min((int)((position.x + radius) / 38.4f + 128f), 253);
		int num7 = Mathf.Min((int)((position.z + radius) / 38.4f + 128f), 253);
		for (int i = num5; i <= num7; i++)
		{
			float num8 = ((float)i - 128f + 0.5f) * 38.4f - position.z;
			for (int j = num4; j <= num6; j++)
			{
				float num9 = ((float)j - 128f + 0.5f) * 38.4f - position.x;
				float num10 = num8 * num8 + num9 * num9;
				if (!(num10 < num2 * num2))
				{
					continue;
				}
				int num11 = rate;
				if (num10 > num * num)
				{
					float num12 = Mathf.Clamp01((num2 - Mathf.Sqrt(num10)) / (num2 - num));
					num11 = Mathf.RoundToInt((float)num11 * num12);
				}
				int num13 = (i * 256 + j) * 31 + num3;
				AddResource(ref m_localTempResources[num13], num11, maxRate);
			}
		}
		// Returns the requested rate, not the amount actually stored after falloff and capping.
		return rate;
	}

	/// <summary>
	/// Single-resource form of the overload below; returns the total amount added over all cells.
	/// </summary>
	public int AddParkResource(ParkAreaIndex[] resourceIndexes, Resource resource, int rate, byte park, float radius)
	{
		List<ParkAreaResource> areaResources = new List<ParkAreaResource>
		{
			new ParkAreaResource
			{
				m_resource = resource,
				m_rate = rate
			}
		};
		return AddParkResource(resourceIndexes, areaResources, park, radius)[0];
	}

	/// <summary>
	/// Adds each resource over the cells from GetParkAreaResourceIndexes, using the same inner and
	/// outer radii as AddResource but taking each cell's distance from its cost. Returns, for each
	/// entry of areaResources, the sum of the amounts added.
	/// </summary>
	public int[] AddParkResource(ParkAreaIndex[] resourceIndexes, List<ParkAreaResource> areaResources, byte park, float radius)
	{
		int[] array = new int[areaResources.Count];
		int num = 0;
		for (int i = 0; i < areaResources.Count; i++)
		{
			num += areaResources[i].m_rate;
		}
		// If the rates sum to zero, nothing is added and an all-zero array is returned.
		if (num == 0)
		{
			return array;
		}
		float num2 = Mathf.Max(0f, Mathf.Min(radius, 19.2f));
		float num3 = Mathf.Max(38.4f, radius + 19.2f);
		for (int j = 0; j < resourceIndexes.Length; j++)
		{
			ParkAreaIndex parkAreaIndex = resourceIndexes[j];
			// m_cost is a squared distance in cells; multiplying by 38.4² = 1474.56 gives the
			// squared world distance. Example: cost 4 with radius 100 gives a distance of 76.8 and
			// a factor of (119.2 - 76.8) / 100 = 0.424.
			float num4 = (float)parkAreaIndex.m_cost * 1474.56f;
			float num5;
			if (num4 > num2 * num2)
			{
				num5 = Mathf.Clamp01((num3 - Mathf.Sqrt(num4)) / (num3 - num2));
			}
			else
			{
				num5 = 1f;
			}
			for (int k = 0; k < areaResources.Count; k++)
			{
				int num6 = Mathf.RoundToInt((float)areaResources[k].m_rate * num5);
				// Results that are not positive are skipped, whether from falloff rounding to zero
				// or from negative rates.
				if (num6 > 0)
				{
					// Base index plus resource number gives the slot; the ushort overload
					// saturates at 65535.
					int num7 = parkAreaIndex.m_index + (int)areaResources[k].m_resource;
					AddResource(ref m_localTempResources[num7], num6);
					array[k] += num6;
				}
			}
		}
		return array;
	}

	/// <summary>
	/// Flood-fills outward from the cell holding the park's name location. Cells inside the park
	/// are zero-cost sources; other cells cost their squared cell distance to the source they were
	/// reached from. Returns the base index and cost of every reached cell whose cost is below
	/// maxCost.
	/// </summary>
	public ParkAreaIndex[] GetParkAreaResourceIndexes(byte park, float radius)
	{
		m_tempAreaQueue.Clear();
		m_tempAreaIndexes.Clear();
		float num = Mathf.Max(0f, Mathf.Min(radius, 19.2f));
		float num2 = Mathf.Max(38.4f, radius + 19.2f);
		// maxCost is the outer radius in cells, squared. Example: radius 100 gives outer 119.2 and
		// floor(14208.64 / 1474.56) = 9, so cells up to squared distance 8 are kept.
		int maxCost = Mathf.FloorToInt(num2 * num2 / 1474.56f);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		Vector3 nameLocation = instance.m_parks.m_buffer[park].m_nameLocation;
		CellLocation location = default(CellLocation);
		location.m_x = (byte)Mathf.Clamp((int)(nameLocation.x / 38.4f + 128f), 0, 255);
		location.m_z = (byte)Mathf.Clamp((int)(nameLocation.z / 38.4f + 128f), 0, 255);
		AreaQueueItem item = default(AreaQueueItem);
		item.m_cost = 0;
		item.m_location = location;
		item.m_source = location;
		item.m_direction = AreaQueueItemDirection.All;
		m_tempAreaIndexes[location] = m_tempAreaQueue.Count;
		m_tempAreaQueue.Add(item);
		// The queue grows while it is walked, so Count is re-read each pass and the loop ends only
		// when no item adds a new cell.
		for (int i = 0; i < m_tempAreaQueue.Count; i++)
		{
			AreaQueueItem item2 = m_tempAreaQueue[i];
			// The edge checks keep the byte coordinate from wrapping when a step would leave the
			// grid.
			if (item2.m_location.m_x > 0 && (item2.m_direction & AreaQueueItemDirection.Left) != 0)
			{
				ProcessParkArea(ref item2, park, maxCost, AreaQueueItemDirection.Left);
			}
			if (item2.m_location.m_z > 0 && (item2.m_direction & AreaQueueItemDirection.Down) != 0)
			{
				ProcessParkArea(ref item2, park, maxCost, AreaQueueItemDirection.Down);
			}
			if (item2.m_location.m_x < 255 && (item2.m_direction & AreaQueueItemDirection.Right) != 0)
			{
				ProcessParkArea(ref item2, park, maxCost, AreaQueueItemDirection.Right);
			}
			if (item2.m_location.m_z < 255 && (item2.m_direction & AreaQueueItemDirection.Up) != 0)
			{
				ProcessParkArea(ref item2, park, maxCost, AreaQueueItemDirection.Up);
			}
		}
		List<ParkAreaIndex> list = new List<ParkAreaIndex>();
		for (int j = 0; j < m_tempAreaQueue.Count; j++)
		{
			AreaQueueItem areaQueueItem = m_tempAreaQueue[j];
			if (areaQueueItem.m_cost < maxCost)
			{
				ParkAreaIndex item3 = default(ParkAreaIndex);
				item3.m_index = (areaQueueItem.m_location.m_z * 256 + areaQueueItem.m_location.m_x) * 31;
				item3.m_cost = areaQueueItem.m_cost;
				list.Add(item3);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Visits the neighbour of item in the given direction. A cell already queued only loses the
	/// direction pointing back, and takes over item's source if that source is closer. A new cell
	/// becomes its own source at cost 0 if it lies in the park; otherwise it inherits item's source
	/// and the squared distance to it. New cells are queued only when their cost is below maxCost.
	/// </summary>
	private void ProcessParkArea(ref AreaQueueItem item, byte park, int maxCost, AreaQueueItemDirection direction)
	{
		CellLocation location = default(CellLocation);
		if (direction == AreaQueueItemDirection.Left)
		{
			location.m_x = (byte)(item.m_location.m_x - 1);
		}
		else if (direction == AreaQueueItemDirection.Right)
		{
			location.m_x = (byte)(item.m_location.m_x + 1);
		}
		else
		{
			location.m_x = item.m_location.m_x;
		}
		if (direction == AreaQueueItemDirection.Up)
		{
			location.m_z = (byte)(item.m_location.m_z + 1);
		}
		else if (direction == AreaQueueItemDirection.Down)
		{
			location.m_z = (byte)(item.m_location.m_z - 1);
		}
		else
		{
			location.m_z = item.m_location.m_z;
		}
		AreaQueueItem item2;
		if (m_tempAreaIndexes.TryGetValue(location, out var value))
		{
			item2 = m_tempAreaQueue[value];
			item2.m_direction = RemoveDirection(item2.m_direction, direction);
			// Cells with cost 0 are in the park and keep themselves as their source.
			if (item2.m_cost > 0 && (item2.m_source.m_x != item.m_source.m_x || item2.m_source.m_z != item.m_source.m_z))
			{
				int num = (location.m_x - item.m_source.m_x) * (location.m_x - item.m_source.m_x) + (location.m_z - item.m_source.m_z) * (location.m_z - item.m_source.m_z);
				if (num < item2.m_cost)
				{
					item2.m_cost = num;
					item2.m_source = item.m_source;
				}
			}
			// The struct was copied out of the list, so the changed copy is written back.
			m_tempAreaQueue[value] = item2;
			return;
		}
		item2 = default(AreaQueueItem);
		item2.m_location = location;
		// Samples the park map at the cell centre.
		Vector3 position = new Vector3(((float)location.m_x - 128f + 0.5f) * 38.4f, 0f, ((float)location.m_z - 128f + 0.5f) * 38.4f);
		if (Singleton<DistrictManager>.instance.GetPark(position) == park)
		{
			item2.m_cost = 0;
			item2.m_source = location;
		}
		else
		{
			item2.m_cost = (location.m_x - item.m_source.m_x) * (location.m_x - item.m_source.m_x) + (location.m_z - item.m_source.m_z) * (location.m_z - item.m_source.m_z);
			item2.m_source = item.m_source;
		}
		if (item2.m_cost < maxCost)
		{
			// The new cell is not sent back toward the cell that found it.
			item2.m_direction = RemoveDirection(AreaQueueItemDirection.All, direction);
			m_tempAreaIndexes[location] = m_tempAreaQueue.Count;
			m_tempAreaQueue.Add(item2);
		}
	}

	/// <summary>
	/// Clears the bit opposite the step taken, so a neighbour reached by stepping Up no longer
	/// steps Down. Any value other than a single direction yields None.
	/// </summary>
	private AreaQueueItemDirection RemoveDirection(AreaQueueItemDirection itemDirection, AreaQueueItemDirection direction)
	{
		return direction switch
		{
			AreaQueueItemDirection.Up => itemDirection & ~AreaQueueItemDirection.Down, 
			AreaQueueItemDirection.Down => itemDirection & ~AreaQueueItemDirection.Up, 
			AreaQueueItemDirection.Left => itemDirection & ~AreaQueueItemDirection.Right, 
			AreaQueueItemDirection.Right => itemDirection & ~AreaQueueItemDirection.Left, 
			_ => AreaQueueItemDirection.None, 
		};
	}

	/// <summary>
	/// Like AddResource, but lowers each cell's amount by how much terrain between the cell and the
	/// source blocks the view. Cells are visited in rings of radius 38.4 × (0.75 + n), rows from
	/// the source row outward and each row from its middle outward, so nearer cells are seen first.
	/// In each angular sector, the steepest slope seen so far acts as the horizon. Rings continue
	/// until one touches no cell within the outer radius.
	/// </summary>
	public int AddObstructedResource(Resource resource, int rate, Vector3 position, float radius)
	{
		if (rate == 0)
		{
			return 0;
		}
		// Terrain heights on a grid 1081 wide; cell centres map onto it by world / 16 + 540,
		// clamped to 0..1080.
		ushort[] finalHeights = Singleton<TerrainManager>.instance.FinalHeights;
		for (int i = 0; i < RESOURCEGRID_RESOLUTION; i++)
		{
			// Every sector starts with a horizon slope of -100, far below any real slope, so the
			// first cells in each direction are unobstructed.
			m_tempSectorSlopes[i] = -100f;
			m_tempSectorDistances[i] = 0f;
		}
		// Here the inner radius is half the radius, unlike in AddResource.
		float num = radius * 0.5f;
		float num2 = Mathf.Max(38.4f, radius + 19.2f);
		int num3 = (int)resource;
		int num4 = Mathf.Clamp((int)(position.x / 38.4f + 128f), 2, 253);
		int num5 = num4;
		int num6 = Mathf.Clamp((int)(position.z / 38.4f + 128f), 2, 253);
		int num7 = num6;
		float num8 = position.x - ((float)num4 - 128f + 0.5f) * 38.4f;
		float num9 = position.z - ((float)num6 - 128f + 0.5f) * 38.4f;
		// When the source sits more than a quarter cell (9.6) from its cell centre, the
		// neighbouring column or row on that side also joins the first ring.
		if (num8 > 9.6f)
		{
			num5 = Mathf.Min(num5 + 1, 253);
		}
		else if (num8 < -9.6f)
		{
			num4 = Mathf.Max(num4 - 1, 2);
		}
		if (num9 > 9.6f)
		{
			num7 = Mathf.Min(num7 + 1, 253);
		}
		else if (num9 < -9.6f)
		{
			num6 = Mathf.Max(num6 - 1, 2);
		}
		// num10..num11 is the current ring's row range. num12..num13 is the previous ring's range,
		// the rows whose m_tempCircleMinX/MaxX values are valid.
		int num10 = num6;
		int num11 = num7;
		int num12 = num10 + 1;
		int num13 = num11 - 1;
		int num14 = 0;
		bool flag;
		do
		{
			flag = false;
			// Squared ring radius: 38.4 × 0.75 for the first ring, growing by one cell per ring.
			float num15 = 38.4f * (0.75f + (float)num14++);
			num15 *= num15;
			for (int j = num10; j <= num11; j++)
			{
				// Remaps j so rows at or below the source row are visited from the source row
				// downward, and rows above it upward.
				int num16 = ((j > num6) ? j : (num6 - j + num10));
				float num17 = ((float)num16 - 128f + 0.5f) * 38.4f;
				float num18 = num17 - position.z;
				// Height-map row for this grid row.
				int num19 = Mathf.Clamp(Mathf.RoundToInt(num17 / 16f + 540f), 0, 1080);
				int num20 = num4;
				int num21 = num5;
				// For rows the previous ring scanned, resume one column past where that ring
				// stopped on each side.
				if (num16 >= num12 && num16 <= num13)
				{
					num20 = Mathf.Min(num20, m_tempCircleMinX[num16] - 1);
					num21 = Mathf.Max(num21, m_tempCircleMaxX[num16] + 1);
				}
				// Scans leftward. The starting column is always tried, and the scan stops at the
				// first later column outside the ring.
				for (int num22 = num20; num22 >= 2; num22--)
				{
					float num23 = ((float)num22 - 128f + 0.5f) * 38.4f;
					float num24 = num23 - position.x;
					int num25 = Mathf.Clamp(Mathf.RoundToInt(num23 / 16f + 540f), 0, 1080);
					float num26 = num18 * num18 + num24 * num24;
					if (num20 != num22 && !(num26 < num15))
					{
						break;
					}
					if (num26 < num2 * num2)
					{
						float num27 = Mathf.Sqrt(num26);
						float num28 = rate;
						// Slope from the source height to this cell's terrain (heights in units of
						// 1/64), and its direction as one of 256 sectors (atan2 × 256 / 2π). The
						// span is half the cell's angular width, 38.4 / distance radians converted
						// to sectors, capped at 64 sectors on either side.
						ushort num29 = finalHeights[num19 * 1081 + num25];
						float num30 = 0.015625f * (float)(int)num29;
						float num31 = (num30 - position.y) / Mathf.Max(1f, num27);
						float num32 = Mathf.Atan2(num18, num24) * 40.743664f;
						float num33 = Mathf.Min(38.4f / Mathf.Max(1f, num27) * 20.371832f, 64f);
						int num34 = Mathf.RoundToInt(num32 - num33) & 0xFF;
						int num35 = Mathf.RoundToInt(num32 + num33) & 0xFF;
						float num36 = 0f;
						float num37 = 0f;
						int num38 = num34;
						// Walks the sectors from low to high, wrapping past 255. It sums how far
						// each stored horizon lies above this cell's slope, weighted by the
						// distance beyond the cell that set that horizon (clamped to 1..38.4). A
						// cell higher than the horizon raises it for cells farther out.
						while (true)
						{
							float num39 = m_tempSectorSlopes[num38];
							float num40 = m_tempSectorDistances[num38];
							float num41 = Mathf.Clamp(num27 - num40, 1f, 38.4f);
							num36 += (num39 - num31) * num41;
							num37 += num41;
							if (num31 > num39)
							{
								m_tempSectorSlopes[num38] = num31;
								m_tempSectorDistances[num38] = num27;
							}
							if (num38 == num35)
							{
								break;
							}
							num38 = (num38 + 1) & 0xFF;
						}
						// The weighted mean obstruction sets the factor 1.5 / max(1, 20 × mean +
						// 2.625) - 0.5. A mean at or below -0.08125 gives 1, a mean of 0 gives
						// about 0.071, and a mean above 0.01875 gives a negative factor, so the
						// cell gets nothing.
						num36 /= Mathf.Max(1f, num37);
						num28 *= 1.5f / Mathf.Max(1f, num36 * 20f + 2.625f) - 0.5f;
						if (num28 > 0f)
						{
							// Beyond the inner radius, the same linear falloff as in AddResource
							// applies.
							if (num27 > num)
							{
								num28 *= Mathf.Clamp01((num2 - num27) / (num2 - num));
							}
							int num42 = (num16 * 256 + num22) * 31 + num3;
							AddResource(ref m_localTempResources[num42], Mathf.RoundToInt(num28));
						}
						// Records that this ring reached a cell within the outer radius, so
						// another ring follows.
						flag = true;
					}
					// Reaching the ring edge ends this side. Otherwise the column is recorded so
					// the next ring resumes past it.
					if (num26 >= num15)
					{
						break;
					}
					num20 = num22;
				}
				// Mirror of the leftward scan; column num4 is skipped so a single starting column
				// is not processed by both scans.
				for (int num43 = num21; num43 <= 253; num43++)
				{
					float num44 = ((float)num43 - 128f + 0.5f) * 38.4f;
					float num45 = num44 - position.x;
					int num46 = Mathf.Clamp(Mathf.RoundToInt(num44 / 16f + 540f), 0, 1080);
					float num47 = num18 * num18 + num45 * num45;
					if (num21 != num43 && !(num47 < num15))
					{
						break;
					}
					if (num43 != num4 && num47 < num2 * num2)
					{
						float num48 = Mathf.Sqrt(num47);
						float num49 = rate;
						ushort num50 = finalHeights[num19 * 1081 + num46];
						float num51 = 0.015625f * (float)(int)num50;
						float num52 = (num51 - position.y) / Mathf.Max(1f, num48);
						float num53 = Mathf.Atan2(num18, num45) * 40.743664f;
						float num54 = Mathf.Min(38.4f / Mathf.Max(1f, num48) * 20.371832f, 64f);
						int num55 = Mathf.RoundToInt(num53 - num54) & 0xFF;
						int num56 = Mathf.RoundToInt(num53 + num54) & 0xFF;
						float num57 = 0f;
						float num58 = 0f;
						int num59 = num55;
						while (true)
						{
							float num60 = m_tempSectorSlopes[num59];
							float num61 = m_tempSectorDistances[num59];
							float num62 = Mathf.Clamp(num48 - num61, 1f, 38.4f);
							num57 += (num60 - num52) * num62;
							num58 += num62;
							if (num52 > num60)
							{
								m_tempSectorSlopes[num59] = num52;
								m_tempSectorDistances[num59] = num48;
							}
							if (num59 == num56)
							{
								break;
							}
							num59 = (num59 + 1) & 0xFF;
						}
						num57 /= Mathf.Max(1f, num58);
						num49 *= 1.5f / Mathf.Max(1f, num57 * 20f + 2.625f) - 0.5f;
						if (num49 > 0f)
						{
							if (num48 > num)
							{
								num49 *= Mathf.Clamp01((num2 - num48) / (num2 - num));
							}
							int num63 = (num16 * 256 + num43) * 31 + num3;
							AddResource(ref m_localTempResources[num63], Mathf.RoundToInt(num49));
						}
						flag = true;
					}
					if (num47 >= num15)
					{
						break;
					}
					num21 = num43;
				}
				// Stores how far this ring reached in the row, for the next ring.
				m_tempCircleMinX[num16] = num20;
				m_tempCircleMaxX[num16] = num21;
			}
			// Grows the row range by one row on each side, within 2..253.
			num12 = num10;
			num13 = num11;
			if (num10 > 2)
			{
				num10--;
			}
			if (num11 < 253)
			{
				num11++;
			}
		}
		while (flag);
		// Returns the requested rate, not the amount stored.
		return rate;
	}

	/// <summary>
	/// Adds to this pass's citywide amount, which cells read only after the pass ends, once it has
	/// become m_globalFinalResources.
	/// </summary>
	public int AddResource(Resource resource, int rate)
	{
		if (rate == 0)
		{
			return 0;
		}
		AddResource(ref m_globalTempResources[(int)resource], rate);
		return rate;
	}

	/// <summary>
	/// Piecewise linear mapping with integer division. It returns 0 for rates at or below 0, rises
	/// linearly to middleEffect at middleRate, then moves linearly to maxEffect at maxRate and
	/// stays there. Example: (300, 100, 500, 50, 100) gives 50 + 50 × 200 / 400 = 75. A maxEffect
	/// below middleEffect makes the curve fall.
	/// </summary>
	public static int CalculateResourceEffect(int resourceRate, int middleRate, int maxRate, int middleEffect, int maxEffect)
	{
		if (resourceRate <= 0)
		{
			return 0;
		}
		if (resourceRate < middleRate)
		{
			return middleEffect * resourceRate / middleRate;
		}
		if (resourceRate < maxRate)
		{
			return middleEffect + (maxEffect - middleEffect) * (resourceRate - middleRate) / (maxRate - middleRate);
		}
		return maxEffect;
	}

	/// <summary>
	/// Derives one cell's final values from its temporary amounts plus the global amounts, writes
	/// them into target at index, and returns true if any slot changed. It also reports the cell's
	/// land value, pollution and coverage to its district.
	/// </summary>
	private static bool CalculateLocalResources(int x, int z, ushort[] buffer, int[] global, ushort[] target, int index)
	{
		// Global amounts are added for every slot except 15 (Attractiveness) and 21
		// (FirewatchCoverage).
		int num = (int)buffer[index] + global[0];
		int num2 = (int)buffer[index + 1] + global[1];
		int num3 = (int)buffer[index + 2] + global[2];
		int num4 = (int)buffer[index + 3] + global[3];
		int num5 = (int)buffer[index + 4] + global[4];
		int num6 = (int)buffer[index + 5] + global[5];
		int num7 = (int)buffer[index + 6] + global[6];
		int num8 = (int)buffer[index + 7] + global[7];
		int num9 = (int)buffer[index + 8] + global[8];
		int num10 = (int)buffer[index + 9] + global[9];
		int num11 = (int)buffer[index + 10] + global[10];
		int num12 = (int)buffer[index + 11] + global[11];
		int num13 = (int)buffer[index + 12] + global[12];
		int num14 = (int)buffer[index + 13] + global[13];
		int num15 = (int)buffer[index + 14] + global[14];
		int num16 = (int)buffer[index + 15];
		int num17 = (int)buffer[index + 16] + global[16];
		int num18 = (int)buffer[index + 17] + global[17];
		int num19 = (int)buffer[index + 18] + global[18];
		int num20 = (int)buffer[index + 19] + global[19];
		int num21 = (int)buffer[index + 20] + global[20];
		int num22 = (int)buffer[index + 21];
		int num23 = (int)buffer[index + 22] + global[22];
		int num24 = (int)buffer[index + 23] + global[23];
		int num25 = (int)buffer[index + 24] + global[24];
		int num26 = (int)buffer[index + 25] + global[25];
		int num27 = (int)buffer[index + 26] + global[26];
		int num28 = (int)buffer[index + 27] + global[27];
		int num29 = (int)buffer[index + 28] + global[28];
		int num30 = (int)buffer[index + 29] + global[29];
		int num31 = (int)buffer[index + 30] + global[30];
		// Samples pollution, water and trees over a 4 × 4 cell square (153.6 units) around this
		// cell.
		Rect area = new Rect(((float)x - 128f - 1.5f) * 38.4f, ((float)z - 128f - 1.5f) * 38.4f, 153.6f, 153.6f);
		Singleton<NaturalResourceManager>.instance.AveragePollutionAndWaterAndTrees(area, out var averagePollution, out var averageWater, out var averageTree);
		int num32 = (int)(averagePollution * 100f);
		int num33 = (int)(averageWater * 100f);
		int num34 = (int)(averageTree * 100f);
		// For partial water cover, a small square inside the cell refines the value; the result
		// never drops below 33 and never rises above the wide average.
		if (num33 > 33 && num33 < 99)
		{
			area = new Rect(((float)x - 128f + 0.25f) * 38.4f, ((float)z - 128f + 0.25f) * 38.4f, 19.2f, 19.2f);
			Singleton<NaturalResourceManager>.instance.AverageWater(area, out averageWater);
			num33 = Mathf.Max(Mathf.Min(num33, (int)(averageWater * 100f)), 33);
		}
		// Fire hazard is scaled against fire department coverage as hazard × 2 / (fire + 50).
		// Example: hazard 100 with no fire service gives 4.
		num18 = num18 * 2 / (num2 + 50);
		// Noise is reduced by the tree percentage, with +50 for rounding: noise 200 with 25 %
		// trees gives 150.
		num9 = (num9 * (100 - num34) + 50) / 100;
		// Crime, health and wellbeing arrive as totals over Density, so dividing by Density gives
		// averages. With no density, crime is 0 and health and wellbeing are set to 50. Density
		// also adds up to 100 to Coverage.
		if (num13 == 0)
		{
			num10 = 0;
			num11 = 50;
			num12 = 50;
		}
		else
		{
			num10 /= num13;
			num11 /= num13;
			num12 /= num13;
			num17 += Mathf.Min(num13, 10) * 10;
		}
		// Cells outside the playable area, or within two cells of the grid edge, get zero land
		// value and attractiveness.
		bool flag = Singleton<GameAreaManager>.instance.PointOutOfArea(VectorUtils.X_Y(area.center));
		flag |= x <= 1 || x >= 254 || z <= 1 || z >= 254;
		if (flag)
		{
			num15 = 0;
			num16 = 0;
		}
		else
		{
			// The water bonus rises to 300 at 33 % water and falls to 0 at 67 %. It is scaled by
			// (32 - pollution) / 32, so 32 % pollution or more removes it. The tree bonus goes
			// from 0 at 10 % tree cover to 30 at full cover.
			int num35 = CalculateResourceEffect(num33, 33, 67, 300, 0) * Mathf.Max(0, 32 - num32) >> 5;
			int num36 = CalculateResourceEffect(num34, 10, 100, 0, 30);
			// Land value adds bonuses for services and amenities and subtracts penalties for low
			// health and wellbeing, pollution, noise, crime, fire hazard and abandonment; the sum,
			// plus the water bonus, is then divided by 10.
			num15 += CalculateResourceEffect(num, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num3, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num2, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num4, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num5, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num6, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num7, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num8, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num20, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num14, 100, 500, 100, 200);
			num15 += CalculateResourceEffect(num12, 60, 100, 0, 50);
			num15 += CalculateResourceEffect(num11, 60, 100, 0, 50);
			num15 += CalculateResourceEffect(num21, 50, 100, 20, 25);
			num15 += CalculateResourceEffect(num24, 50, 100, 20, 25);
			num15 += CalculateResourceEffect(num22, 100, 1000, 0, 25);
			num15 += CalculateResourceEffect(num26, 100, 200, 20, 30);
			num15 += CalculateResourceEffect(num27, 100, 500, 50, 200);
			num15 += CalculateResourceEffect(num28, 100, 500, 50, 100);
			num15 += CalculateResourceEffect(num29, 100, 500, 50, 100);
			num15 -= CalculateResourceEffect(100 - num12, 60, 100, 0, 50);
			num15 -= CalculateResourceEffect(100 - num11, 60, 100, 0, 50);
			num15 -= CalculateResourceEffect(num32, 50, 255, 50, 100);
			num15 -= CalculateResourceEffect(num9, 10, 100, 0, 100);
			num15 -= CalculateResourceEffect(num10, 10, 100, 0, 100);
			num15 -= CalculateResourceEffect(num18, 50, 100, 10, 50);
			num15 -= CalculateResourceEffect(num19, 15, 50, 100, 200);
			num15 += num35;
			num15 /= 10;
			// Attractiveness gains 25/300, one twelfth, of the water bonus plus the tree bonus.
			num16 += num35 * 25 / 300;
			num16 += num36;
		}
		// Every slot is clamped to the ushort range before it is stored.
		num = Mathf.Clamp(num, 0, 65535);
		num2 = Mathf.Clamp(num2, 0, 65535);
		num3 = Mathf.Clamp(num3, 0, 65535);
		num4 = Mathf.Clamp(num4, 0, 65535);
		num5 = Mathf.Clamp(num5, 0, 65535);
		num6 = Mathf.Clamp(num6, 0, 65535);
		num7 = Mathf.Clamp(num7, 0, 65535);
		num8 = Mathf.Clamp(num8, 0, 65535);
		num9 = Mathf.Clamp(num9, 0, 65535);
		num10 = Mathf.Clamp(num10, 0, 65535);
		num11 = Mathf.Clamp(num11, 0, 65535);
		num12 = Mathf.Clamp(num12, 0, 65535);
		num13 = Mathf.Clamp(num13, 0, 65535);
		num14 = Mathf.Clamp(num14, 0, 65535);
		num15 = Mathf.Clamp(num15, 0, 65535);
		num16 = Mathf.Clamp(num16, 0, 65535);
		num17 = Mathf.Clamp(num17, 0, 65535);
		num18 = Mathf.Clamp(num18, 0, 65535);
		num19 = Mathf.Clamp(num19, 0, 65535);
		num20 = Mathf.Clamp(num20, 0, 65535);
		num21 = Mathf.Clamp(num21, 0, 65535);
		num22 = Mathf.Clamp(num22, 0, 65535);
		num23 = Mathf.Clamp(num23, 0, 65535);
		num24 = Mathf.Clamp(num24, 0, 65535);
		num25 = Mathf.Clamp(num25, 0, 65535);
		num26 = Mathf.Clamp(num26, 0, 65535);
		num27 = Mathf.Clamp(num27, 0, 65535);
		num28 = Mathf.Clamp(num28, 0, 65535);
		num29 = Mathf.Clamp(num29, 0, 65535);
		num30 = Mathf.Clamp(num30, 0, 65535);
		num31 = Mathf.Clamp(num31, 0, 65535);
		DistrictManager instance = Singleton<DistrictManager>.instance;
		// The district lookup takes coordinates doubled from this grid's.
		byte district = instance.GetDistrict(x * 2, z * 2);
		instance.m_districts.m_buffer[district].AddGroundData(num15, num32, num17);
		// Slots are written only when they differ, so the return value tells the caller whether
		// the overlay needs redrawing.
		bool result = false;
		if (num != target[index])
		{
			target[index] = (ushort)num;
			result = true;
		}
		if (num2 != target[index + 1])
		{
			target[index + 1] = (ushort)num2;
			result = true;
		}
		if (num3 != target[index + 2])
		{
			target[index + 2] = (ushort)num3;
			result = true;
		}
		if (num4 != target[index + 3])
		{
			target[index + 3] = (ushort)num4;
			result = true;
		}
		if (num5 != target[index + 4])
		{
			target[index + 4] = (ushort)num5;
			result = true;
		}
		if (num6 != target[index + 5])
		{
			target[index + 5] = (ushort)num6;
			result = true;
		}
		if (num7 != target[index + 6])
		{
			target[index + 6] = (ushort)num7;
			result = true;
		}
		if (num26 != target[index + 25])
		{
			target[index + 25] = (ushort)num26;
			result = true;
		}
		if (num8 != target[index + 7])
		{
			target[index + 7] = (ushort)num8;
			result = true;
		}
		if (num9 != target[index + 8])
		{
			target[index + 8] = (ushort)num9;
			result = true;
		}
		if (num10 != target[index + 9])
		{
			target[index + 9] = (ushort)num10;
			result = true;
		}
		if (num11 != target[index + 10])
		{
			target[index + 10] = (ushort)num11;
			result = true;
		}
		if (num12 != target[index + 11])
		{
			target[index + 11] = (ushort)num12;
			result = true;
		}
		if (num13 != target[index + 12])
		{
			target[index + 12] = (ushort)num13;
			result = true;
		}
		if (num14 != target[index + 13])
		{
			target[index + 13] = (ushort)num14;
			result = true;
		}
		if (num15 != target[index + 14])
		{
			target[index + 14] = (ushort)num15;
			result = true;
		}
		if (num16 != target[index + 15])
		{
			target[index + 15] = (ushort)num16;
			result = true;
		}
		if (num17 != target[index + 16])
		{
			target[index + 16] = (ushort)num17;
			result = true;
		}
		if (num18 != target[index + 17])
		{
			target[index + 17] = (ushort)num18;
			result = true;
		}
		if (num19 != target[index + 18])
		{
			target[index + 18] = (ushort)num19;
			result = true;
		}
		if (num20 != target[index + 19])
		{
			target[index + 19] = (ushort)num20;
			result = true;
		}
		if (num21 != target[index + 20])
		{
			target[index + 20] = (ushort)num21;
			result = true;
		}
		if (num22 != target[index + 21])
		{
			target[index + 21] = (ushort)num22;
			result = true;
		}
		if (num23 != target[index + 22])
		{
			target[index + 22] = (ushort)num23;
			result = true;
		}
		if (num24 != target[index + 23])
		{
			target[index + 23] = (ushort)num24;
			result = true;
		}
		if (num25 != target[index + 24])
		{
			target[index + 24] = (ushort)num25;
			result = true;
		}
		if (num27 != target[index + 26])
		{
			target[index + 26] = (ushort)num27;
			result = true;
		}
		if (num28 != target[index + 27])
		{
			target[index + 27] = (ushort)num28;
			result = true;
		}
		if (num29 != target[index + 28])
		{
			target[index + 28] = (ushort)num29;
			result = true;
		}
		if (num30 != target[index + 29])
		{
			target[index + 29] = (ushort)num30;
			result = true;
		}
		if (num31 != target[index + 30])
		{
			target[index + 30] = (ushort)num31;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Turns the pass sums into averages weighted by Coverage: each resource's sum of value ×
	/// Coverage divided by the summed Coverage. Slots 16 (Coverage), 21 and 22 keep their plain
	/// sums. With zero coverage the averaged slots become 0, except health and wellbeing, which
	/// become 50, and Attractiveness, which keeps its plain sum.
	/// </summary>
	private static void CalculateTotalResources(int[] buffer, long[] bufferMul, int[] target)
	{
		int num = buffer[0];
		int num2 = buffer[1];
		int num3 = buffer[2];
		int num4 = buffer[3];
		int num5 = buffer[4];
		int num6 = buffer[5];
		int num7 = buffer[6];
		int num8 = buffer[7];
		int num9 = buffer[8];
		int num10 = buffer[9];
		int num11 = buffer[10];
		int num12 = buffer[11];
		int num13 = buffer[12];
		int num14 = buffer[13];
		int num15 = buffer[14];
		int num16 = buffer[15];
		int num17 = buffer[16];
		int num18 = buffer[17];
		int num19 = buffer[18];
		int num20 = buffer[19];
		int num21 = buffer[20];
		int num22 = buffer[21];
		int num23 = buffer[22];
		int num24 = buffer[23];
		int num25 = buffer[24];
		int num26 = buffer[25];
		int num27 = buffer[26];
		int num28 = buffer[27];
		int num29 = buffer[28];
		int num30 = buffer[29];
		int num31 = buffer[30];
		long num32 = bufferMul[0];
		long num33 = bufferMul[1];
		long num34 = bufferMul[2];
		long num35 = bufferMul[3];
		long num36 = bufferMul[4];
		long num37 = bufferMul[5];
		long num38 = bufferMul[6];
		long num39 = bufferMul[7];
		long num40 = bufferMul[8];
		long num41 = bufferMul[9];
		long num42 = bufferMul[10];
		long num43 = bufferMul[11];
		long num44 = bufferMul[12];
		long num45 = bufferMul[13];
		long num46 = bufferMul[14];
		long num47 = bufferMul[15];
		long num48 = bufferMul[17];
		long num49 = bufferMul[18];
		long num50 = bufferMul[19];
		long num51 = bufferMul[20];
		long num52 = bufferMul[23];
		long num53 = bufferMul[24];
		long num54 = bufferMul[25];
		long num55 = bufferMul[26];
		long num56 = bufferMul[27];
		long num57 = bufferMul[28];
		long num58 = bufferMul[29];
		long num59 = bufferMul[30];
		if (num17 != 0)
		{
			num = (int)(num32 / num17);
			num2 = (int)(num33 / num17);
			num3 = (int)(num34 / num17);
			num4 = (int)(num35 / num17);
			num5 = (int)(num36 / num17);
			num6 = (int)(num37 / num17);
			num7 = (int)(num38 / num17);
			num8 = (int)(num39 / num17);
			num10 = (int)(num41 / num17);
			num11 = (int)(num42 / num17);
			num12 = (int)(num43 / num17);
			num13 = (int)(num44 / num17);
			num14 = (int)(num45 / num17);
			num15 = (int)(num46 / num17);
			num16 = (int)(num47 / num17);
			num9 = (int)(num40 / num17);
			num18 = (int)(num48 / num17);
			num19 = (int)(num49 / num17);
			num20 = (int)(num50 / num17);
			num21 = (int)(num51 / num17);
			num24 = (int)(num52 / num17);
			num25 = (int)(num53 / num17);
			num26 = (int)(num54 / num17);
			num27 = (int)(num55 / num17);
			num28 = (int)(num56 / num17);
			num29 = (int)(num57 / num17);
			num30 = (int)(num58 / num17);
			num31 = (int)(num59 / num17);
		}
		else
		{
			num = 0;
			num2 = 0;
			num3 = 0;
			num4 = 0;
			num5 = 0;
			num6 = 0;
			num7 = 0;
			num8 = 0;
			num10 = 0;
			num11 = 50;
			num12 = 50;
			num13 = 0;
			num14 = 0;
			num15 = 0;
			num9 = 0;
			num18 = 0;
			num19 = 0;
			num20 = 0;
			num21 = 0;
			num24 = 0;
			num25 = 0;
			num26 = 0;
			num27 = 0;
			num28 = 0;
			num29 = 0;
			num30 = 0;
			num31 = 0;
		}
		// Negative results are clamped to 0.
		num = Mathf.Clamp(num, 0, int.MaxValue);
		num2 = Mathf.Clamp(num2, 0, int.MaxValue);
		num3 = Mathf.Clamp(num3, 0, int.MaxValue);
		num4 = Mathf.Clamp(num4, 0, int.MaxValue);
		num5 = Mathf.Clamp(num5, 0, int.MaxValue);
		num6 = Mathf.Clamp(num6, 0, int.MaxValue);
		num7 = Mathf.Clamp(num7, 0, int.MaxValue);
		num8 = Mathf.Clamp(num8, 0, int.MaxValue);
		num9 = Mathf.Clamp(num9, 0, int.MaxValue);
		num10 = Mathf.Clamp(num10, 0, int.MaxValue);
		num11 = Mathf.Clamp(num11, 0, int.MaxValue);
		num12 = Mathf.Clamp(num12, 0, int.MaxValue);
		num13 = Mathf.Clamp(num13, 0, int.MaxValue);
		num14 = Mathf.Clamp(num14, 0, int.MaxValue);
		num15 = Mathf.Clamp(num15, 0, int.MaxValue);
		num16 = Mathf.Clamp(num16, 0, int.MaxValue);
		num17 = Mathf.Clamp(num17, 0, int.MaxValue);
		num18 = Mathf.Clamp(num18, 0, int.MaxValue);
		num19 = Mathf.Clamp(num19, 0, int.MaxValue);
		num20 = Mathf.Clamp(num20, 0, int.MaxValue);
		num21 = Mathf.Clamp(num21, 0, int.MaxValue);
		num22 = Mathf.Clamp(num22, 0, int.MaxValue);
		num23 = Mathf.Clamp(num23, 0, int.MaxValue);
		num24 = Mathf.Clamp(num24, 0, int.MaxValue);
		num25 = Mathf.Clamp(num25, 0, int.MaxValue);
		num26 = Mathf.Clamp(num26, 0, int.MaxValue);
		num27 = Mathf.Clamp(num27, 0, int.MaxValue);
		num28 = Mathf.Clamp(num28, 0, int.MaxValue);
		num29 = Mathf.Clamp(num29, 0, int.MaxValue);
		num30 = Mathf.Clamp(num30, 0, int.MaxValue);
		num31 = Mathf.Clamp(num31, 0, int.MaxValue);
		target[0] = num;
		target[2] = num3;
		target[1] = num2;
		target[3] = num4;
		target[4] = num5;
		target[5] = num6;
		target[6] = num7;
		target[7] = num8;
		target[8] = num9;
		target[9] = num10;
		target[10] = num11;
		target[11] = num12;
		target[12] = num13;
		target[13] = num14;
		target[14] = num15;
		target[15] = num16;
		target[16] = num17;
		target[17] = num18;
		target[18] = num19;
		target[19] = num20;
		target[20] = num21;
		target[21] = num22;
		target[22] = num23;
		target[23] = num24;
		target[24] = num25;
		target[25] = num26;
		target[26] = num27;
		target[27] = num28;
		target[28] = num29;
		target[29] = num30;
		target[30] = num31;
	}

	/// <summary>
	/// Reads one resource of the cell under position (clamped to the grid) along with that
	/// resource's grid-wide total.
	/// </summary>
	public void CheckResource(Resource resource, Vector3 position, out int local, out int total)
	{
		int num = Mathf.Clamp((int)(position.x / 38.4f + 128f), 0, 255);
		int num2 = Mathf.Clamp((int)(position.z / 38.4f + 128f), 0, 255);
		int num3 = (num2 * 256 + num) * 31 + (int)resource;
		local = m_localFinalResources[num3];
		total = m_totalFinalResources[(int)resource];
	}

	public void CheckLocalResource(Resource resource, Vector3 position, out int local)
	{
		int num = Mathf.Clamp((int)(position.x / 38.4f + 128f), 0, 255);
		int num2 = Mathf.Clamp((int)(position.z / 38.4f + 128f), 0, 255);
		int num3 = (num2 * 256 + num) * 31 + (int)resource;
		local = m_localFinalResources[num3];
	}

	/// <summary>
	/// Averages the resource over the same disc and falloff as AddResource. It divides the sum of
	/// value × weight over cells within the outer radius by the sum of squared weights, so cells
	/// inside the inner radius count fully. With no cells in range the result is 0.
	/// </summary>
	public void CheckLocalResource(Resource resource, Vector3 position, float radius, out int local)
	{
		float num = Mathf.Max(0f, Mathf.Min(radius, 19.2f));
		float num2 = Mathf.Max(38.4f, radius + 19.2f);
		int num3 = (int)resource;
		int num4 = Mathf.Max((int)((position.x - radius) / 38.4f + 128f), 2);
		int num5 = Mathf.Max((int)((position.z - radius) / 38.4f + 128f), 2);
		int num6 = Mathf.Min((int)((position.x + radius) / 38.4f + 128f), 253);
		int num7 = Mathf.Min((int)((position.z + radius) / 38.4f + 128f), 253);
		float num8 = 0f;
		float num9 = 0f;
		for (int i = num5; i <= num7; i++)
		{
			float num10 = ((float)i - 128f + 0.5f) * 38.4f - position.z;
			for (int j = num4; j <= num6; j++)
			{
				float num11 = ((float)j - 128f + 0.5f) * 38.4f - position.x;
				float num12 = num10 * num10 + num11 * num11;
				if (!(num12 < num2 * num2))
				{
					continue;
				}
				int num13 = (i * 256 + j) * 31 + num3;
				int num14 = m_localFinalResources[num13];
				if (num12 > num * num)
				{
					float num15 = Mathf.Clamp01((num2 - Mathf.Sqrt(num12)) / (num2 - num));
					num8 += (float)num14 * num15;
					num9 += num15 * num15;
				}
				else
				{
					num8 += (float)num14;
					num9 += 1f;
				}
			}
		}
		if (num9 != 0f)
		{
			num8 /= num9;
		}
		local = Mathf.RoundToInt(num8);
	}

	/// <summary>
	/// Returns the live final array and the cell's base index; callers read slot index + resource.
	/// </summary>
	public void CheckLocalResources(Vector3 position, out ushort[] resources, out int index)
	{
		int num = Mathf.Clamp((int)(position.x / 38.4f + 128f), 0, 255);
		int num2 = Mathf.Clamp((int)(position.z / 38.4f + 128f), 0, 255);
		index = (num2 * 256 + num) * 31;
		resources = m_localFinalResources;
	}

	public void CheckGlobalResource(Resource resource, out int global)
	{
		global = m_globalFinalResources[(int)resource];
	}

	public void CheckTotalResource(Resource resource, out int total)
	{
		total = m_totalFinalResources[(int)resource];
	}

	/// <summary>
	/// Squashes r, global Attractiveness plus total LandValue, into 100 × r / max(r + 200, 200),
	/// which approaches 100 as r grows; r = 200 gives 50.
	/// </summary>
	public int CheckActualTourismResource()
	{
		int result = -1;
		CheckGlobalResource(Resource.Attractiveness, out result);
		CheckTotalResource(Resource.LandValue, out var total);
		result += total;
		return 100 * result / Mathf.Max(result + 200, 200);
	}

	/// <summary>
	/// Sum of exchange-student attractiveness over qualifying parks, as a fraction of global
	/// Attractiveness plus total LandValue, clamped to 0..0.99; returns 0 when that sum is zero.
	/// </summary>
	public float CheckExchangeStudentAttractivenessPercentage()
	{
		int num = 0;
		DistrictManager instance = Singleton<DistrictManager>.instance;
		for (int i = 0; i < instance.m_parks.m_buffer.Length; i++)
		{
			if (instance.m_parks.m_buffer[i].CanAddExchangeStudentAttractiveness())
			{
				num += instance.m_parks.m_buffer[i].CalculateExchangeStudentAttractiveness();
			}
		}
		CheckGlobalResource(Resource.Attractiveness, out var global);
		CheckTotalResource(Resource.LandValue, out var total);
		int num2 = global + total;
		if (num2 == 0)
		{
			return 0f;
		}
		float result = (float)num / (float)num2;
		return Mathf.Clamp(result, 0f, 0.99f);
	}

	/// <summary>
	/// The same park sum divided by 100.
	/// </summary>
	public float CheckExchangeStudentAttractivenessBonus()
	{
		float num = 0f;
		DistrictManager instance = Singleton<DistrictManager>.instance;
		for (int i = 0; i < instance.m_parks.m_buffer.Length; i++)
		{
			if (instance.m_parks.m_buffer[i].CanAddExchangeStudentAttractiveness())
			{
				num += (float)instance.m_parks.m_buffer[i].CalculateExchangeStudentAttractiveness();
			}
		}
		float num2 = num / 100f;
		return num2;
	}

	/// <summary>
	/// Each frame processes one full grid row, chosen by the low 8 bits of the frame index, so the
	/// whole grid is rebuilt every 256 frames. Sub-steps 0 and 1000 return without doing anything.
	/// </summary>
	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		uint currentFrameIndex = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		int num = (int)currentFrameIndex & 0xFF;
		// These reduce to row = frame & 255 and columns 0..255; for example, frame 770 gives row
		// 2.
		int num2 = num * 256 >> 8;
		int num3 = (num * 256 * 256 >> 8) & 0xFF;
		int num4 = (((num + 1) * 256 * 256 >> 8) - 1) & 0xFF;
		int num5 = -1;
		int num6 = -1;
		for (int i = num3; i <= num4; i++)
		{
			int num7 = (num2 * 256 + i) * 31;
			// Tracks the first and last changed columns so only that span is marked for redrawing.
			if (CalculateLocalResources(i, num2, m_localTempResources, m_globalFinalResources, m_localFinalResources, num7))
			{
				if (num5 == -1)
				{
					num5 = i;
				}
				num6 = i;
			}
			// The cell's Coverage weights every resource in the totals. The cell's temporary
			// amounts are then cleared, so sources add them again during the next pass.
			int num8 = m_localFinalResources[num7 + 16];
			for (int j = 0; j < 31; j++)
			{
				int num9 = m_localFinalResources[num7 + j];
				m_totalTempResources[j] += num9;
				m_totalTempResourcesMul[j] += num9 * num8;
				m_localTempResources[num7 + j] = 0;
			}
		}
		// After the last row, the totals and global amounts are published, the accumulators are
		// reset, and each total is recorded in the statistics.
		if (num == 255)
		{
			CalculateTotalResources(m_totalTempResources, m_totalTempResourcesMul, m_totalFinalResources);
			StatisticsManager instance = Singleton<StatisticsManager>.instance;
			StatisticBase statisticBase = instance.Acquire<StatisticArray>(StatisticType.ImmaterialResource);
			for (int k = 0; k < 31; k++)
			{
				m_globalFinalResources[k] = m_globalTempResources[k];
				m_globalTempResources[k] = 0;
				m_totalTempResources[k] = 0;
				m_totalTempResourcesMul[k] = 0L;
				statisticBase.Acquire<StatisticInt32>(k, 31).Set(m_totalFinalResources[k]);
			}
		}
		// Only one row can change per frame, so the span is a single row.
		if (num5 != -1)
		{
			AreaModified(num5, num2, num6, num2);
		}
	}

	/// <summary>
	/// Registers the Data container so saving and loading include this manager.
	/// </summary>
	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// Explicit interface members that forward to the base class implementations.
	/// </summary>
	string ISimulationManager.GetName()
	{
		return GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		SimulationStep(subStep);
	}
}
