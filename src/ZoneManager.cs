using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Holds the zone blocks that roads lay along their sides, with the grid that finds them by
/// position; recalculates blocks whose surroundings changed, steps the blocks so that zoned
/// buildings spawn, and keeps the demand for each kind of zone.
/// </summary>
public class ZoneManager : SimulationManagerBase<ZoneManager, ZoneProperties>, ISimulationManager, ITerrainManager
{
	public const int MAX_BLOCK_COUNT = 49152;

	public const int ZONEGRID_RESOLUTION = 150;

	public const float ZONEGRID_CELL_SIZE = 64f;

	// Headroom kept below the buffer size, so that one road never runs the buffer dry.
	private const int LIMIT_MARGIN = 1000;

	public int m_blockCount;

	[NonSerialized]
	public Array16<ZoneBlock> m_blocks;

	/// <summary>
	/// Heads of the block lists of each 64-unit cell of the 150 × 150 grid, linked through
	/// ZoneBlock.m_nextGridBlock.
	/// </summary>
	[NonSerialized]
	public ushort[] m_zoneGrid;

	/// <summary>
	/// Blocks that exist only in a tool's preview; real blocks are checked against them too.
	/// </summary>
	[NonSerialized]
	public FastList<ZoneBlock> m_cachedBlocks;

	[NonSerialized]
	public int[] m_tmpXBuffer;

	/// <summary>
	/// Per zone: 1024 after a spawn or a spawn chance near power, counting down to 0; a spawn away
	/// from power starts a countdown from -1 to -1024 before it is allowed.
	/// </summary>
	[NonSerialized]
	public short[] m_goodAreaFound;

	[NonSerialized]
	public ulong[] m_updatedBlocks;

	[NonSerialized]
	public bool m_blocksUpdated;

	/// <summary>
	/// Demand the city shows (0-100), and the demand spawning uses: it follows the shown demand
	/// and drops by 5 with each building spawned.
	/// </summary>
	public int m_residentialDemand;

	public int m_commercialDemand;

	public int m_workplaceDemand;

	public int m_actualResidentialDemand;

	public int m_actualCommercialDemand;

	public int m_actualWorkplaceDemand;

	public bool m_fullDemand;

	/// <summary>
	/// The build index when the blocks were last stepped; still equal to the current one means no
	/// zoned building has spawned since.
	/// </summary>
	[NonSerialized]
	public uint m_lastBuildIndex;

	protected override void Awake()
	{
		base.Awake();
		m_blocks = new Array16<ZoneBlock>(MAX_BLOCK_COUNT);
		m_zoneGrid = new ushort[ZONEGRID_RESOLUTION * ZONEGRID_RESOLUTION];
		m_cachedBlocks = new FastList<ZoneBlock>();
		m_tmpXBuffer = new int[13];
		m_goodAreaFound = new short[16];
		m_updatedBlocks = new ulong[MAX_BLOCK_COUNT >> 6];
		m_blocks.CreateItem(out ushort _);
	}

	public bool CheckLimits()
	{
		return m_blockCount < MAX_BLOCK_COUNT - LIMIT_MARGIN;
	}

	public bool CreateBlock(out ushort block, ref Randomizer randomizer, ushort segment, Vector3 position, float angle, int rows, int distance, uint buildIndex)
	{
		if (!m_blocks.CreateItem(out block, ref randomizer))
		{
			block = 0;
			return false;
		}
		ZoneBlock data = default(ZoneBlock);
		data.m_flags = ZoneBlock.FLAG_CREATED;
		data.RowCount = rows;
		data.Distance = distance;
		data.m_buildIndex = buildIndex;
		data.m_position = position;
		data.m_angle = angle;
		data.m_segment = segment;
		m_blocks.m_buffer[block] = data;
		InitializeBlock(block, ref m_blocks.m_buffer[block]);
		UpdateBlock(block);
		m_blockCount = (int)(m_blocks.ItemCount() - 1);
		return true;
	}

	/// <summary>
	/// Clears the block's zones from the terrain and tells the blocks around it, which may now
	/// own cells it shared, to recalculate.
	/// </summary>
	public void ReleaseBlock(ushort block)
	{
		ref ZoneBlock data = ref m_blocks.m_buffer[block];
		if (data.m_flags == 0)
		{
			return;
		}
		data.m_flags |= ZoneBlock.FLAG_DELETED;
		data.m_zone1 = 0uL;
		data.m_zone2 = 0uL;
		data.m_valid = 0uL;
		UpdateBlocks(BlockQuad(ref data));
		data.UpdateBlock(block);
		FinalizeBlock(block, ref data);
		m_updatedBlocks[block >> 6] &= ~(1uL << block);
		data = default(ZoneBlock);
		m_blocks.ReleaseItem(block);
		m_blockCount = (int)(m_blocks.ItemCount() - 1);
	}

	public void UpdateBlock(ushort block)
	{
		m_updatedBlocks[block >> 6] |= 1uL << block;
		m_blocksUpdated = true;
	}

	/// <summary>
	/// Marks every block that can reach into the area for recalculation.
	/// </summary>
	public void UpdateBlocks(Quad2 quad)
	{
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		int minX = Mathf.Max((int)((min.x - 46f) / ZONEGRID_CELL_SIZE + 75f), 0);
		int minZ = Mathf.Max((int)((min.y - 46f) / ZONEGRID_CELL_SIZE + 75f), 0);
		int maxX = Mathf.Min((int)((max.x + 46f) / ZONEGRID_CELL_SIZE + 75f), ZONEGRID_RESOLUTION - 1);
		int maxZ = Mathf.Min((int)((max.y + 46f) / ZONEGRID_CELL_SIZE + 75f), ZONEGRID_RESOLUTION - 1);
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ushort block = m_zoneGrid[z * ZONEGRID_RESOLUTION + x];
				int count = 0;
				while (block != 0)
				{
					Vector3 position = m_blocks.m_buffer[block].m_position;
					if (Mathf.Max(Mathf.Max(min.x - 46f - position.x, min.y - 46f - position.z), Mathf.Max(position.x - max.x - 46f, position.z - max.y - 46f)) < 0f)
					{
						UpdateBlock(block);
					}
					block = m_blocks.m_buffer[block].m_nextGridBlock;
					if (++count >= MAX_BLOCK_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	private static Quad2 BlockQuad(ref ZoneBlock data)
	{
		Vector2 xDir = new Vector2(Mathf.Cos(data.m_angle), Mathf.Sin(data.m_angle)) * 8f;
		Vector2 zDir = new Vector2(xDir.y, 0f - xDir.x);
		Vector2 center = VectorUtils.XZ(data.m_position);
		int rowCount = data.RowCount;
		Quad2 quad = default(Quad2);
		quad.a = center - 4f * xDir - 4f * zDir;
		quad.b = center - 4f * zDir;
		quad.c = center + (rowCount - 4) * zDir;
		quad.d = center - 4f * xDir + (rowCount - 4) * zDir;
		return quad;
	}

	private static int GridIndex(Vector3 position)
	{
		int x = Mathf.Clamp((int)(position.x / ZONEGRID_CELL_SIZE + 75f), 0, ZONEGRID_RESOLUTION - 1);
		int z = Mathf.Clamp((int)(position.z / ZONEGRID_CELL_SIZE + 75f), 0, ZONEGRID_RESOLUTION - 1);
		return z * ZONEGRID_RESOLUTION + x;
	}

	private void InitializeBlock(ushort block, ref ZoneBlock data)
	{
		int index = GridIndex(data.m_position);
		data.m_nextGridBlock = m_zoneGrid[index];
		m_zoneGrid[index] = block;
	}

	private void FinalizeBlock(ushort block, ref ZoneBlock data)
	{
		int index = GridIndex(data.m_position);
		if (!UnlinkFromGrid(m_zoneGrid, index, block, data.m_nextGridBlock, i => m_blocks.m_buffer[i].m_nextGridBlock, (i, next) => m_blocks.m_buffer[i].m_nextGridBlock = next, MAX_BLOCK_COUNT))
		{
			CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
		}
		data.m_nextGridBlock = 0;
	}

	/// <summary>
	/// Updated blocks are recalculated first, each pass over all of them before the next: roads,
	/// then neighbouring blocks, then buildings, then the terrain and districts are told. On
	/// simulation sub-steps a 1/256 slice of the blocks is stepped, and the demand follows the
	/// city's figures.
	/// </summary>
	protected override void SimulationStepImpl(int subStep)
	{
		if (m_blocksUpdated)
		{
			m_blocksUpdated = false;
			int length = m_updatedBlocks.Length;
			for (int pass = 0; pass < 3; pass++)
			{
				for (int i = 0; i < length; i++)
				{
					ulong bits = m_updatedBlocks[i];
					if (bits == 0)
					{
						continue;
					}
					for (int k = 0; k < 64; k++)
					{
						if ((bits & (1uL << k)) != 0)
						{
							ushort block = (ushort)((i << 6) | k);
							switch (pass)
							{
							case 0:
								m_blocks.m_buffer[block].CalculateBlock1(block);
								break;
							case 1:
								m_blocks.m_buffer[block].CalculateBlock2(block);
								break;
							default:
								m_blocks.m_buffer[block].CalculateBlock3(block);
								break;
							}
						}
					}
				}
			}
			for (int j = 0; j < length; j++)
			{
				ulong bits = m_updatedBlocks[j];
				if (bits == 0)
				{
					continue;
				}
				m_updatedBlocks[j] = 0uL;
				for (int k = 0; k < 64; k++)
				{
					if ((bits & (1uL << k)) != 0)
					{
						ushort block = (ushort)((j << 6) | k);
						m_blocks.m_buffer[block].UpdateBlock(block);
					}
				}
			}
		}
		if (subStep == 0)
		{
			return;
		}
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		int frame = (int)(simulationManager.m_currentFrameIndex & 255);
		if (frame == 0)
		{
			UpdateDemand();
		}
		for (int z = 0; z < m_goodAreaFound.Length; z++)
		{
			if (m_goodAreaFound[z] > 0)
			{
				m_goodAreaFound[z]--;
			}
			else if (m_goodAreaFound[z] < 0 && m_goodAreaFound[z] > -1024)
			{
				m_goodAreaFound[z]--;
			}
		}
		m_lastBuildIndex = simulationManager.m_currentBuildIndex;
		int slice = MAX_BLOCK_COUNT >> 8;
		int first = frame * slice;
		for (int b = first; b < first + slice; b++)
		{
			if ((m_blocks.m_buffer[b].m_flags & (ZoneBlock.FLAG_CREATED | ZoneBlock.FLAG_DELETED | ZoneBlock.FLAG_COLLAPSED)) == ZoneBlock.FLAG_CREATED && m_blocks.m_buffer[b].RowCount != 0)
			{
				m_blocks.m_buffer[b].SimulationStep((ushort)b);
			}
		}
	}

	/// <summary>
	/// Residential demand follows free jobs, commercial demand the shops a population needs, and
	/// workplace demand unemployment. An empty city wants residents first. The actual demand moves
	/// at most 2 a step toward the shown demand.
	/// </summary>
	private void UpdateDemand()
	{
		if (m_fullDemand)
		{
			m_residentialDemand = 100;
			m_commercialDemand = 100;
			m_workplaceDemand = 100;
		}
		else if (Singleton<DistrictManager>.exists)
		{
			District city = Singleton<DistrictManager>.instance.m_districts.m_buffer[0];
			int population = (int)city.m_populationData.m_finalCount;
			int workplaces = city.GetWorkplaceCount();
			int workers = city.GetWorkerCount();
			int unemployment = city.GetUnemployment();
			int homes = (int)city.m_residentialData.m_finalHomeOrWorkCount;
			int freeHomes = (int)city.m_residentialData.m_finalEmptyCount;
			if (population == 0 && homes == 0)
			{
				m_residentialDemand = 100;
				m_commercialDemand = 0;
				m_workplaceDemand = 20;
			}
			else
			{
				int freeJobs = Mathf.Max(0, workplaces - workers);
				int freeHomeShare = freeHomes * 100 / Mathf.Max(1, homes);
				m_residentialDemand = Mathf.Clamp(40 + freeJobs * 100 / Mathf.Max(10, population) - freeHomeShare - unemployment, 0, 100);
				int shopsWanted = population / 4;
				int shops = (int)city.m_commercialData.m_finalHomeOrWorkCount;
				m_commercialDemand = Mathf.Clamp(30 + (shopsWanted - shops) * 100 / Mathf.Max(10, shopsWanted), 0, 100);
				m_workplaceDemand = Mathf.Clamp(20 + unemployment * 4 - freeJobs * 100 / Mathf.Max(10, population), 0, 100);
			}
		}
		m_actualResidentialDemand = Approach(m_actualResidentialDemand, m_residentialDemand);
		m_actualCommercialDemand = Approach(m_actualCommercialDemand, m_commercialDemand);
		m_actualWorkplaceDemand = Approach(m_actualWorkplaceDemand, m_workplaceDemand);
	}

	private static int Approach(int value, int target)
	{
		return (value < target) ? Mathf.Min(value + 2, target) : Mathf.Max(value - 2, target);
	}

	/// <summary>
	/// Repaints the zones of the blocks in the changed part of the zone overlay.
	/// </summary>
	public override void TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		float minX = zoneArea.m_min.x;
		float minZ = zoneArea.m_min.z;
		float maxX = zoneArea.m_max.x;
		float maxZ = zoneArea.m_max.z;
		int gridMinX = Mathf.Max((int)((minX - 46f) / ZONEGRID_CELL_SIZE + 75f), 0);
		int gridMinZ = Mathf.Max((int)((minZ - 46f) / ZONEGRID_CELL_SIZE + 75f), 0);
		int gridMaxX = Mathf.Min((int)((maxX + 46f) / ZONEGRID_CELL_SIZE + 75f), ZONEGRID_RESOLUTION - 1);
		int gridMaxZ = Mathf.Min((int)((maxZ + 46f) / ZONEGRID_CELL_SIZE + 75f), ZONEGRID_RESOLUTION - 1);
		for (int z = gridMinZ; z <= gridMaxZ; z++)
		{
			for (int x = gridMinX; x <= gridMaxX; x++)
			{
				ushort block = m_zoneGrid[z * ZONEGRID_RESOLUTION + x];
				int count = 0;
				while (block != 0)
				{
					m_blocks.m_buffer[block].ZonesUpdated(block, minX, minZ, maxX, maxZ);
					block = m_blocks.m_buffer[block].m_nextGridBlock;
					if (++count >= MAX_BLOCK_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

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

	void ITerrainManager.TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		TerrainUpdated(heightArea, surfaceArea, zoneArea);
	}

	void ITerrainManager.AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
		AfterTerrainUpdate(heightArea, surfaceArea, zoneArea);
	}

	/// <summary>
	/// Saves the used blocks and the demand, and rebuilds the grid on load.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "ZoneManager");
			ZoneManager instance = Singleton<ZoneManager>.instance;
			ZoneBlock[] blocks = instance.m_blocks.m_buffer;
			EncodedArray.UInt flags = EncodedArray.UInt.BeginWrite(s);
			for (int i = 1; i < blocks.Length; i++)
			{
				flags.Write(blocks[i].m_flags);
			}
			flags.EndWrite();
			for (int j = 1; j < blocks.Length; j++)
			{
				if (blocks[j].m_flags != 0)
				{
					s.WriteUInt32(blocks[j].m_buildIndex);
					s.WriteVector3(blocks[j].m_position);
					s.WriteFloat(blocks[j].m_angle);
					s.WriteULong64(blocks[j].m_valid);
					s.WriteULong64(blocks[j].m_shared);
					s.WriteULong64(blocks[j].m_occupied1);
					s.WriteULong64(blocks[j].m_occupied2);
					s.WriteULong64(blocks[j].m_zone1);
					s.WriteULong64(blocks[j].m_zone2);
					s.WriteUInt16(blocks[j].m_segment);
				}
			}
			s.WriteInt8(instance.m_residentialDemand);
			s.WriteInt8(instance.m_commercialDemand);
			s.WriteInt8(instance.m_workplaceDemand);
			s.WriteInt8(instance.m_actualResidentialDemand);
			s.WriteInt8(instance.m_actualCommercialDemand);
			s.WriteInt8(instance.m_actualWorkplaceDemand);
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "ZoneManager");
		}

		public void Deserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "ZoneManager");
			ZoneManager instance = Singleton<ZoneManager>.instance;
			ZoneBlock[] blocks = instance.m_blocks.m_buffer;
			ushort[] grid = instance.m_zoneGrid;
			for (int i = 0; i < grid.Length; i++)
			{
				grid[i] = 0;
			}
			instance.m_blocks.ClearUnused();
			EncodedArray.UInt flags = EncodedArray.UInt.BeginRead(s);
			for (int j = 1; j < blocks.Length; j++)
			{
				blocks[j] = default(ZoneBlock);
				blocks[j].m_flags = flags.Read();
			}
			flags.EndRead();
			for (int k = 1; k < blocks.Length; k++)
			{
				if (blocks[k].m_flags != 0)
				{
					blocks[k].m_buildIndex = s.ReadUInt32();
					blocks[k].m_position = s.ReadVector3();
					blocks[k].m_angle = s.ReadFloat();
					blocks[k].m_valid = s.ReadULong64();
					blocks[k].m_shared = s.ReadULong64();
					blocks[k].m_occupied1 = s.ReadULong64();
					blocks[k].m_occupied2 = s.ReadULong64();
					blocks[k].m_zone1 = s.ReadULong64();
					blocks[k].m_zone2 = s.ReadULong64();
					blocks[k].m_segment = (ushort)s.ReadUInt16();
					instance.InitializeBlock((ushort)k, ref blocks[k]);
				}
				else
				{
					instance.m_blocks.ReleaseItem((ushort)k);
				}
			}
			instance.m_residentialDemand = s.ReadInt8();
			instance.m_commercialDemand = s.ReadInt8();
			instance.m_workplaceDemand = s.ReadInt8();
			instance.m_actualResidentialDemand = s.ReadInt8();
			instance.m_actualCommercialDemand = s.ReadInt8();
			instance.m_actualWorkplaceDemand = s.ReadInt8();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "ZoneManager");
		}

		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "ZoneManager");
			ZoneManager instance = Singleton<ZoneManager>.instance;
			instance.m_blockCount = (int)(instance.m_blocks.ItemCount() - 1);
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "ZoneManager");
		}
	}
}
