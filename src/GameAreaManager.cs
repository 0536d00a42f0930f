using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The map tiles the city owns: a grid of 5 x 5 tiles of 1920 units centred on the origin. A tile's
/// entry in m_areaGrid is 0 while it is not owned, else the order in which it was taken (1 for
/// the tile a city starts with, the centre).
/// </summary>
public class GameAreaManager : SimulationManagerBase<GameAreaManager, GameAreaProperties>, ISimulationManager
{
	private const int GRID_SIZE = 5;

	private const float TILE_SIZE = 1920f;

	private const float HALF_SIZE = GRID_SIZE * TILE_SIZE * 0.5f;

	public int[] m_areaGrid;

	/// <summary>
	/// Number of owned tiles; a new city starts with one.
	/// </summary>
	public int m_areaCount = 1;

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			GameAreaManager instance = Singleton<GameAreaManager>.instance;
			s.WriteUInt8((uint)instance.m_areaCount);
			for (int i = 0; i < instance.m_areaGrid.Length; i++)
			{
				s.WriteUInt8((uint)instance.m_areaGrid[i]);
			}
		}

		public void Deserialize(DataSerializer s)
		{
			GameAreaManager instance = Singleton<GameAreaManager>.instance;
			instance.m_areaCount = (int)s.ReadUInt8();
			for (int i = 0; i < instance.m_areaGrid.Length; i++)
			{
				instance.m_areaGrid[i] = (int)s.ReadUInt8();
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_areaGrid = new int[GRID_SIZE * GRID_SIZE];
		m_areaGrid[(GRID_SIZE / 2) * GRID_SIZE + GRID_SIZE / 2] = 1;
	}

	public bool PointOutOfArea(Vector3 position)
	{
		return !IsOwned(TileX(position.x), TileZ(position.z));
	}

	/// <summary>
	/// True when any tile within radius of the point (a square around it) is not owned.
	/// </summary>
	public bool PointOutOfArea(Vector3 position, float radius)
	{
		int minX = TileX(position.x - radius);
		int minZ = TileZ(position.z - radius);
		int maxX = TileX(position.x + radius);
		int maxZ = TileZ(position.z + radius);
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				if (!IsOwned(x, z))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True when any part of the quad lies on a tile the city doesn't own or off the grid.
	/// </summary>
	public bool QuadOutOfArea(Quad2 quad)
	{
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		// The quad is convex, so it leaves the grid only if a corner does.
		if (min.x < -HALF_SIZE || min.y < -HALF_SIZE || max.x > HALF_SIZE || max.y > HALF_SIZE)
		{
			return true;
		}
		int minX = TileX(min.x);
		int minZ = TileZ(min.y);
		int maxX = TileX(max.x);
		int maxZ = TileZ(max.y);
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				if (IsOwned(x, z))
				{
					continue;
				}
				Vector2 tileMin = new Vector2(x * TILE_SIZE - HALF_SIZE, z * TILE_SIZE - HALF_SIZE);
				Vector2 tileMax = tileMin + new Vector2(TILE_SIZE, TILE_SIZE);
				Quad2 tile = new Quad2(tileMin, new Vector2(tileMax.x, tileMin.y), tileMax, new Vector2(tileMin.x, tileMax.y));
				if (quad.Intersect(tile))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Moves a point off the owned tiles to the nearest point on one; false when the city owns
	/// no tile. A point already on an owned tile stays.
	/// </summary>
	public bool ClampPoint(ref Vector3 position)
	{
		if (!PointOutOfArea(position))
		{
			return true;
		}
		bool found = false;
		float bestDistance = float.MaxValue;
		Vector3 best = position;
		for (int z = 0; z < GRID_SIZE; z++)
		{
			for (int x = 0; x < GRID_SIZE; x++)
			{
				if (m_areaGrid[z * GRID_SIZE + x] == 0)
				{
					continue;
				}
				float minX = x * TILE_SIZE - HALF_SIZE;
				float minZ = z * TILE_SIZE - HALF_SIZE;
				Vector3 clamped = new Vector3(Mathf.Clamp(position.x, minX, minX + TILE_SIZE), position.y, Mathf.Clamp(position.z, minZ, minZ + TILE_SIZE));
				float distance = VectorUtils.LengthSqrXZ(clamped - position);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = clamped;
					found = true;
				}
			}
		}
		position = best;
		return found;
	}

	private bool IsOwned(int x, int z)
	{
		return x >= 0 && z >= 0 && x < GRID_SIZE && z < GRID_SIZE && m_areaGrid[z * GRID_SIZE + x] != 0;
	}

	private static int TileX(float worldX)
	{
		return Mathf.FloorToInt((worldX + HALF_SIZE) / TILE_SIZE);
	}

	private static int TileZ(float worldZ)
	{
		return Mathf.FloorToInt((worldZ + HALF_SIZE) / TILE_SIZE);
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
