using System;
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// The ground's natural resources on a 512 × 512 grid of 19.2-unit cells: ore, oil, fertile land
/// and water come with the map, forest follows the trees that stand in the cell, and pollution is
/// dumped by buildings and slowly fades.
/// </summary>
public class NaturalResourceManager : SimulationManagerBase<NaturalResourceManager, NaturalResourceProperties>, ISimulationManager
{
	private const int RESOURCEGRID_RESOLUTION = 512;

	private const float RESOURCEGRID_CELL_SIZE = 19.2f;

	/// <summary>
	/// The values index NaturalResourceProperties.m_resourceColors.
	/// </summary>
	public enum Resource
	{
		Ore = 0,
		Oil = 2,
		Fertility = 3,
		Forest = 4,
		Pollution = 5
	}

	private struct ResourceCell
	{
		public byte m_ore;

		public byte m_oil;

		public byte m_fertility;

		public byte m_forest;

		public byte m_pollution;

		// 255 where the cell is all water.
		public byte m_water;
	}

	private ResourceCell[] m_naturalResources;

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			ResourceCell[] cells = Singleton<NaturalResourceManager>.instance.m_naturalResources;
			EncodedArray.Byte bytes = EncodedArray.Byte.BeginWrite(s);
			for (int i = 0; i < cells.Length; i++)
			{
				bytes.Write(cells[i].m_ore);
				bytes.Write(cells[i].m_oil);
				bytes.Write(cells[i].m_fertility);
				bytes.Write(cells[i].m_forest);
				bytes.Write(cells[i].m_pollution);
				bytes.Write(cells[i].m_water);
			}
			bytes.EndWrite();
		}

		public void Deserialize(DataSerializer s)
		{
			ResourceCell[] cells = Singleton<NaturalResourceManager>.instance.m_naturalResources;
			EncodedArray.Byte bytes = EncodedArray.Byte.BeginRead(s);
			for (int i = 0; i < cells.Length; i++)
			{
				cells[i].m_ore = bytes.Read();
				cells[i].m_oil = bytes.Read();
				cells[i].m_fertility = bytes.Read();
				cells[i].m_forest = bytes.Read();
				cells[i].m_pollution = bytes.Read();
				cells[i].m_water = bytes.Read();
			}
			bytes.EndRead();
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_naturalResources = new ResourceCell[RESOURCEGRID_RESOLUTION * RESOURCEGRID_RESOLUTION];
	}

	private static int CellX(float x)
	{
		return Mathf.Clamp((int)(x / RESOURCEGRID_CELL_SIZE + RESOURCEGRID_RESOLUTION * 0.5f), 0, RESOURCEGRID_RESOLUTION - 1);
	}

	private static byte Get(ref ResourceCell cell, Resource resource)
	{
		switch (resource)
		{
			case Resource.Ore:
				return cell.m_ore;
			case Resource.Oil:
				return cell.m_oil;
			case Resource.Fertility:
				return cell.m_fertility;
			case Resource.Forest:
				return cell.m_forest;
			case Resource.Pollution:
				return cell.m_pollution;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Adds pollution to the cells within radius of position (the cell under it when the radius is
	/// smaller than a cell), at most max; returns what the cells took. Other resources can't be
	/// dumped.
	/// </summary>
	public int TryDumpResource(Resource resource, int rate, int max, Vector3 position, float radius)
	{
		if (resource != Resource.Pollution || rate <= 0 || max <= 0)
		{
			return 0;
		}
		int amount = Mathf.Min(rate, max);
		int minX = CellX(position.x - radius);
		int minZ = CellX(position.z - radius);
		int maxX = CellX(position.x + radius);
		int maxZ = CellX(position.z + radius);
		int cellCount = (maxX - minX + 1) * (maxZ - minZ + 1);
		int perCell = Mathf.Max(1, amount / cellCount);
		int dumped = 0;
		for (int z = minZ; z <= maxZ && dumped < amount; z++)
		{
			for (int x = minX; x <= maxX && dumped < amount; x++)
			{
				int cell = z * RESOURCEGRID_RESOLUTION + x;
				int pollution = m_naturalResources[cell].m_pollution;
				int add = Mathf.Min(Mathf.Min(perCell, amount - dumped), 255 - pollution);
				m_naturalResources[cell].m_pollution = (byte)(pollution + add);
				dumped += add;
			}
		}
		return dumped;
	}

	public void CheckPollution(Vector3 position, out byte pollution)
	{
		pollution = m_naturalResources[CellX(position.z) * RESOURCEGRID_RESOLUTION + CellX(position.x)].m_pollution;
	}

	/// <summary>
	/// The mean amount (0-255) of a resource over the cells within radius of position.
	/// </summary>
	public int CountResource(Resource resource, Vector3 position, float radius)
	{
		int minX = CellX(position.x - radius);
		int minZ = CellX(position.z - radius);
		int maxX = CellX(position.x + radius);
		int maxZ = CellX(position.z + radius);
		int total = 0;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				total += Get(ref m_naturalResources[z * RESOURCEGRID_RESOLUTION + x], resource);
			}
		}
		return total / ((maxX - minX + 1) * (maxZ - minZ + 1));
	}

	public void AverageWater(Rect area, out float water)
	{
		AveragePollutionAndWaterAndTrees(area, out float _, out water, out float _);
	}

	/// <summary>
	/// Mean pollution, water and forest (0 to 1) over the cells the area touches.
	/// </summary>
	public void AveragePollutionAndWaterAndTrees(Rect area, out float pollution, out float water, out float trees)
	{
		int minX = CellX(area.xMin);
		int minZ = CellX(area.yMin);
		int maxX = CellX(area.xMax - 0.001f);
		int maxZ = CellX(area.yMax - 0.001f);
		int pollutionSum = 0;
		int waterSum = 0;
		int treeSum = 0;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ResourceCell cell = m_naturalResources[z * RESOURCEGRID_RESOLUTION + x];
				pollutionSum += cell.m_pollution;
				waterSum += cell.m_water;
				treeSum += cell.m_forest;
			}
		}
		float count = (maxX - minX + 1) * (maxZ - minZ + 1) * 255f;
		pollution = pollutionSum / count;
		water = waterSum / count;
		trees = treeSum / count;
	}

	/// <summary>
	/// The resources of the whole map, summed over the cells; other counts the dry cells with none
	/// of the four.
	/// </summary>
	public void CalculateUnlockedResources(out uint ore, out uint oil, out uint forest, out uint fertility, out uint other)
	{
		ore = 0u;
		oil = 0u;
		forest = 0u;
		fertility = 0u;
		other = 0u;
		for (int i = 0; i < m_naturalResources.Length; i++)
		{
			ResourceCell cell = m_naturalResources[i];
			ore += cell.m_ore;
			oil += cell.m_oil;
			forest += cell.m_forest;
			fertility += cell.m_fertility;
			if (cell.m_ore == 0 && cell.m_oil == 0 && cell.m_forest == 0 && cell.m_fertility == 0 && cell.m_water == 0)
			{
				other++;
			}
		}
	}

	/// <summary>
	/// The resources under the lots of the working industry that extracts them.
	/// </summary>
	public void CalculateUsedResources(out uint ore, out uint oil, out uint forest, out uint fertility)
	{
		ore = 0u;
		oil = 0u;
		forest = 0u;
		fertility = 0u;
		if (!Singleton<BuildingManager>.exists)
		{
			return;
		}
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		for (int i = 1; i < buildings.Length; i++)
		{
			if ((buildings[i].m_flags & (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Abandoned | Building.Flags.Collapsed)) != Building.Flags.Created)
			{
				continue;
			}
			BuildingInfo info = buildings[i].Info;
			if ((object)info == null || info.m_class == null)
			{
				continue;
			}
			Resource resource;
			switch (info.m_class.m_subService)
			{
				case ItemClass.SubService.IndustrialOre:
					resource = Resource.Ore;
					break;
				case ItemClass.SubService.IndustrialOil:
					resource = Resource.Oil;
					break;
				case ItemClass.SubService.IndustrialForestry:
					resource = Resource.Forest;
					break;
				case ItemClass.SubService.IndustrialFarming:
					resource = Resource.Fertility;
					break;
				default:
					continue;
			}
			// Lots are 8 units a cell; this sums the resource cells under the lot's square.
			float radius = Mathf.Max(buildings[i].Width, buildings[i].Length) * 4f;
			Vector3 position = buildings[i].m_position;
			uint sum = 0u;
			for (int z = CellX(position.z - radius); z <= CellX(position.z + radius); z++)
			{
				for (int x = CellX(position.x - radius); x <= CellX(position.x + radius); x++)
				{
					sum += Get(ref m_naturalResources[z * RESOURCEGRID_RESOLUTION + x], resource);
				}
			}
			switch (resource)
			{
				case Resource.Ore:
					ore += sum;
					break;
				case Resource.Oil:
					oil += sum;
					break;
				case Resource.Forest:
					forest += sum;
					break;
				default:
					fertility += sum;
					break;
			}
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		// Two rows a frame: pollution fades by one, and forest is counted again from the trees
		// that stand in the cell (a tree grid cell is 32 units).
		int frame = (int)(Singleton<SimulationManager>.instance.m_currentFrameIndex & 255u);
		for (int z = frame * 2; z < frame * 2 + 2; z++)
		{
			for (int x = 0; x < RESOURCEGRID_RESOLUTION; x++)
			{
				int cell = z * RESOURCEGRID_RESOLUTION + x;
				if (m_naturalResources[cell].m_pollution != 0)
				{
					m_naturalResources[cell].m_pollution--;
				}
				m_naturalResources[cell].m_forest = CountTrees(x, z);
			}
		}
	}

	private static byte CountTrees(int x, int z)
	{
		if (!Singleton<TreeManager>.exists)
		{
			return 0;
		}
		TreeManager treeManager = Singleton<TreeManager>.instance;
		float minX = (x - RESOURCEGRID_RESOLUTION * 0.5f) * RESOURCEGRID_CELL_SIZE;
		float minZ = (z - RESOURCEGRID_RESOLUTION * 0.5f) * RESOURCEGRID_CELL_SIZE;
		int count = 0;
		for (int gridZ = TreeCell(minZ); gridZ <= TreeCell(minZ + RESOURCEGRID_CELL_SIZE); gridZ++)
		{
			for (int gridX = TreeCell(minX); gridX <= TreeCell(minX + RESOURCEGRID_CELL_SIZE); gridX++)
			{
				uint tree = treeManager.m_treeGrid[gridZ * TreeManager.TREEGRID_RESOLUTION + gridX];
				int guard = 0;
				while (tree != 0 && ++guard < 65536)
				{
					Vector3 position = treeManager.m_trees.m_buffer[tree].Position;
					if (position.x >= minX && position.x < minX + RESOURCEGRID_CELL_SIZE && position.z >= minZ && position.z < minZ + RESOURCEGRID_CELL_SIZE)
					{
						count++;
					}
					tree = treeManager.m_trees.m_buffer[tree].m_nextGridTree;
				}
			}
		}
		// A few trees make a forest cell.
		return (byte)Mathf.Min(count * 64, 255);
	}

	private static int TreeCell(float position)
	{
		return Mathf.Clamp((int)(position / TreeManager.TREEGRID_CELL_SIZE + TreeManager.TREEGRID_RESOLUTION * 0.5f), 0, TreeManager.TREEGRID_RESOLUTION - 1);
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
