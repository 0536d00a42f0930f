using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The terrain: a grid of 1080 x 1080 cells of 16 units (1081 x 1081 vertex heights in raw units
/// of 1/64, centred on the origin), the water on it, and the soil kept for landscaping, which the
/// player buys or disposes of in steps of a quarter of the store.
/// </summary>
public class TerrainManager : SimulationManagerBase<TerrainManager, TerrainProperties>, ISimulationManager
{
	private const int RAW_RESOLUTION = 1080;

	private const float RAW_CELL_SIZE = 16f;

	/// <summary>
	/// Soil store size; the landscaping gauge shows the store as a share of it.
	/// </summary>
	public const int DIRT_CAPACITY = 1048576;

	public const int DIRT_STEP = DIRT_CAPACITY / 4;

	/// <summary>
	/// Cents per 10000 units of soil bought or disposed of, when the level's properties set none.
	/// </summary>
	public const int DIRT_PRICE = 1000;

	private const float RAW_TO_HEIGHT = 1f / 64f;

	// A new map is flat ground this high, so it can be dug into as well as raised.
	private const ushort START_RAW_HEIGHT = 60 * 64;

	private const int VERTEX_ROW = RAW_RESOLUTION + 1;

	private const float HALF_SIZE = RAW_RESOLUTION * RAW_CELL_SIZE * 0.5f;

	// Detail patches (and their height-mapped meshes) cover the buildable 5 x 5 tiles.
	private const float DETAIL_HALF_SIZE = 4800f;

	private int m_dirtBuffer;

	private ushort[] m_rawHeights;

	private ushort[] m_backupHeights;

	private WaterSimulation m_waterSimulation;

	private Texture2D m_heightTexture;

	private Texture2D m_surfaceTextureA;

	private Texture2D m_surfaceTextureB;

	private Texture2D m_waterTexture;

	public GenericGuide m_notEnoughDirt;

	public GenericGuide m_tooMuchDirt;

	public GenericGuide m_terrainToolNotUsed;

	public bool RenderTopographyInfo { get; set; }

	public bool TransparentWater { get; set; }

	/// <summary>
	/// The soil store, the heights, the water and the landscaping hints. Saving makes the saved
	/// heights the new backup, and so does loading.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			TerrainManager instance = Singleton<TerrainManager>.instance;
			s.WriteInt32(instance.m_dirtBuffer);
			WriteGrid(s, instance.m_rawHeights);
			WriteGrid(s, instance.m_waterSimulation.WaterDepths);
			s.WriteObject(instance.m_notEnoughDirt);
			s.WriteObject(instance.m_tooMuchDirt);
			s.WriteObject(instance.m_terrainToolNotUsed);
			System.Array.Copy(instance.m_rawHeights, instance.m_backupHeights, instance.m_rawHeights.Length);
		}

		public void Deserialize(DataSerializer s)
		{
			TerrainManager instance = Singleton<TerrainManager>.instance;
			instance.DirtBuffer = s.ReadInt32();
			ReadGrid(s, instance.m_rawHeights);
			ReadGrid(s, instance.m_waterSimulation.WaterDepths);
			instance.m_notEnoughDirt = s.ReadObject<GenericGuide>();
			instance.m_tooMuchDirt = s.ReadObject<GenericGuide>();
			instance.m_terrainToolNotUsed = s.ReadObject<GenericGuide>();
			System.Array.Copy(instance.m_rawHeights, instance.m_backupHeights, instance.m_rawHeights.Length);
			instance.m_heightTexture = null;
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}

		private static void WriteGrid(DataSerializer s, ushort[] grid)
		{
			EncodedArray.UShort writer = EncodedArray.UShort.BeginWrite(s);
			for (int i = 0; i < grid.Length; i++)
			{
				writer.Write(grid[i]);
			}
			writer.EndWrite();
		}

		private static void ReadGrid(DataSerializer s, ushort[] grid)
		{
			EncodedArray.UShort reader = EncodedArray.UShort.BeginRead(s);
			for (int i = 0; i < grid.Length; i++)
			{
				grid[i] = reader.Read();
			}
			reader.EndRead();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_rawHeights = new ushort[VERTEX_ROW * VERTEX_ROW];
		for (int i = 0; i < m_rawHeights.Length; i++)
		{
			m_rawHeights[i] = START_RAW_HEIGHT;
		}
		m_backupHeights = (ushort[])m_rawHeights.Clone();
		m_waterSimulation = new WaterSimulation(m_rawHeights.Length);
		m_notEnoughDirt = new GenericGuide();
		m_tooMuchDirt = new GenericGuide();
		m_terrainToolNotUsed = new GenericGuide();
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// The heights tools edit, row by row (z), 1081 to a row.
	/// </summary>
	public ushort[] RawHeights
	{
		get
		{
			return m_rawHeights;
		}
	}

	/// <summary>
	/// The heights as last saved; landscaping costs by the distance from them, so undoing an edit
	/// refunds it.
	/// </summary>
	public ushort[] BackupHeights
	{
		get
		{
			return m_backupHeights;
		}
	}

	/// <summary>
	/// The heights after everything laid on the ground; nothing here reshapes the grid, so they are
	/// the raw heights.
	/// </summary>
	public ushort[] FinalHeights
	{
		get
		{
			return m_rawHeights;
		}
	}

	public WaterSimulation WaterSimulation
	{
		get
		{
			return m_waterSimulation;
		}
	}

	public int DirtBuffer
	{
		get
		{
			return m_dirtBuffer;
		}
		set
		{
			m_dirtBuffer = (value < 0) ? 0 : ((value > DIRT_CAPACITY) ? DIRT_CAPACITY : value);
		}
	}

	/// <summary>
	/// Price and resulting store level of buying the next step (less when nearly full); false when
	/// the store is full.
	/// </summary>
	public bool GetBuySoilPrice(out int price, out int targetLevel)
	{
		int amount = System.Math.Min(DIRT_STEP, DIRT_CAPACITY - m_dirtBuffer);
		targetLevel = m_dirtBuffer + amount;
		price = GetPrice(amount);
		return amount > 0;
	}

	/// <summary>
	/// Price and resulting store level of disposing of the next step (less when nearly empty);
	/// false when the store is empty.
	/// </summary>
	public bool GetDisposeSoilPrice(out int price, out int targetLevel)
	{
		int amount = System.Math.Min(DIRT_STEP, m_dirtBuffer);
		targetLevel = m_dirtBuffer - amount;
		price = GetPrice(amount);
		return amount > 0;
	}

	private int GetPrice(int amount)
	{
		int dirtPrice = (m_properties != null) ? m_properties.m_dirtPrice : DIRT_PRICE;
		return (int)(((long)amount * dirtPrice + 9999) / 10000);
	}

	/// <summary>
	/// Ground height at a point, interpolated between the four vertices around it; points off the
	/// grid take the nearest edge.
	/// </summary>
	public float SampleRawHeightSmooth(Vector3 worldPos)
	{
		return SampleGrid(m_rawHeights, worldPos.x, worldPos.z) * RAW_TO_HEIGHT;
	}

	/// <summary>
	/// Height of the ground that holds water back; nothing laid on the ground here blocks water,
	/// so it is the ground itself.
	/// </summary>
	public float SampleBlockHeightSmooth(Vector3 worldPos)
	{
		return SampleRawHeightSmooth(worldPos);
	}

	/// <summary>
	/// Height meshes that follow the ground are placed on.
	/// </summary>
	public float SampleDetailHeight(Vector3 worldPos)
	{
		return SampleGrid(FinalHeights, worldPos.x, worldPos.z) * RAW_TO_HEIGHT;
	}

	/// <summary>
	/// The detail height with the ground's slope along x and z (height change per unit).
	/// </summary>
	public float SampleDetailHeight(Vector3 worldPos, out float slopeX, out float slopeZ)
	{
		slopeX = (SampleDetailHeight(worldPos + new Vector3(RAW_CELL_SIZE, 0f, 0f)) - SampleDetailHeight(worldPos - new Vector3(RAW_CELL_SIZE, 0f, 0f))) / (2f * RAW_CELL_SIZE);
		slopeZ = (SampleDetailHeight(worldPos + new Vector3(0f, 0f, RAW_CELL_SIZE)) - SampleDetailHeight(worldPos - new Vector3(0f, 0f, RAW_CELL_SIZE))) / (2f * RAW_CELL_SIZE);
		return SampleDetailHeight(worldPos);
	}

	/// <summary>
	/// Ground height, or where water stands, its surface lowered by waterOffset (never below the
	/// ground): water shallower than the offset counts as ground. The water keeps one state, so
	/// timeLerp (blending the last two water steps) changes nothing.
	/// </summary>
	public float SampleRawHeightSmoothWithWater(Vector3 worldPos, bool timeLerp, float waterOffset)
	{
		float ground = SampleRawHeightSmooth(worldPos);
		if (!HasWaterNear(worldPos.x, worldPos.z))
		{
			return ground;
		}
		return Mathf.Max(ground, SampleWaterSurface(worldPos.x, worldPos.z) - waterOffset);
	}

	/// <summary>
	/// Height of the water surface at a point; dry ground is its own surface, so on dry ground this
	/// equals SampleRawHeightSmooth.
	/// </summary>
	public float WaterLevel(Vector2 position)
	{
		if (!HasWaterNear(position.x, position.y))
		{
			return SampleGrid(m_rawHeights, position.x, position.y) * RAW_TO_HEIGHT;
		}
		return SampleWaterSurface(position.x, position.y);
	}

	/// <summary>
	/// True when water stands at the vertex nearest the point.
	/// </summary>
	public bool HasWater(Vector2 position)
	{
		int x = Mathf.Clamp(Mathf.RoundToInt(position.x / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), 0, RAW_RESOLUTION);
		int z = Mathf.Clamp(Mathf.RoundToInt(position.y / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), 0, RAW_RESOLUTION);
		return m_waterSimulation.WaterDepths[z * VERTEX_ROW + x] != 0;
	}

	/// <summary>
	/// Finds the shore nearest refPos within radius: a dry vertex next to a wet one. position is on
	/// the ground there, direction runs along the shore, waterHeight is the water surface beside it.
	/// False when no shore is that close.
	/// </summary>
	public bool GetShorePos(Vector3 refPos, float radius, out Vector3 position, out Vector3 direction, out float waterHeight)
	{
		position = refPos;
		direction = Vector3.forward;
		waterHeight = 0f;
		ushort[] depths = m_waterSimulation.WaterDepths;
		int minX = Mathf.Max(Mathf.FloorToInt((refPos.x - radius) / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), 1);
		int minZ = Mathf.Max(Mathf.FloorToInt((refPos.z - radius) / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), 1);
		int maxX = Mathf.Min(Mathf.CeilToInt((refPos.x + radius) / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), RAW_RESOLUTION - 1);
		int maxZ = Mathf.Min(Mathf.CeilToInt((refPos.z + radius) / RAW_CELL_SIZE + RAW_RESOLUTION * 0.5f), RAW_RESOLUTION - 1);
		float bestDistance = radius * radius;
		bool found = false;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				int index = z * VERTEX_ROW + x;
				if (depths[index] != 0)
				{
					continue;
				}
				int left = depths[index - 1];
				int right = depths[index + 1];
				int down = depths[index - VERTEX_ROW];
				int up = depths[index + VERTEX_ROW];
				if (left == 0 && right == 0 && down == 0 && up == 0)
				{
					continue;
				}
				Vector3 vertex = VertexPosition(x, z);
				float distance = VectorUtils.LengthSqrXZ(vertex - refPos);
				if (distance > bestDistance)
				{
					continue;
				}
				// The shore runs across the way the water deepens.
				Vector2 deepening = new Vector2(right - left, up - down);
				if (deepening.sqrMagnitude < 0.0001f)
				{
					continue;
				}
				bestDistance = distance;
				found = true;
				position = vertex;
				direction = new Vector3(0f - deepening.y, 0f, deepening.x).normalized;
				int wetIndex = (left != 0) ? (index - 1) : ((right != 0) ? (index + 1) : ((down != 0) ? (index - VERTEX_ROW) : (index + VERTEX_ROW)));
				waterHeight = (m_rawHeights[wetIndex] + depths[wetIndex]) * RAW_TO_HEIGHT;
			}
		}
		return found;
	}

	/// <summary>
	/// True where the ground has detail patches, so meshes can follow the height map there.
	/// </summary>
	public bool HasDetailMapping(Vector3 worldPos)
	{
		return Mathf.Abs(worldPos.x) <= DETAIL_HALF_SIZE && Mathf.Abs(worldPos.z) <= DETAIL_HALF_SIZE;
	}

	/// <summary>
	/// The height texture and how world x, z map onto it (scale x, scale z, offset x, offset z);
	/// surfaceMapping maps onto the surface textures the same way.
	/// </summary>
	public void GetHeightMapping(Vector3 worldPos, out Texture heightMap, out Vector4 heightMapping, out Vector4 surfaceMapping)
	{
		EnsureTextures();
		heightMap = m_heightTexture;
		heightMapping = GridMapping();
		surfaceMapping = GridMapping();
	}

	public void GetSurfaceMapping(Vector3 worldPos, out Texture surfaceA, out Texture surfaceB, out Vector4 surfaceMapping)
	{
		EnsureTextures();
		surfaceA = m_surfaceTextureA;
		surfaceB = m_surfaceTextureB;
		surfaceMapping = GridMapping();
	}

	public void GetWaterMapping(Vector3 worldPos, out Texture waterHeightMap, out Vector4 waterHeightMapping, out Vector4 waterSurfaceMapping)
	{
		EnsureTextures();
		waterHeightMap = m_waterTexture;
		waterHeightMapping = GridMapping();
		waterSurfaceMapping = GridMapping();
	}

	private static Vector4 GridMapping()
	{
		float scale = 1f / (RAW_RESOLUTION * RAW_CELL_SIZE);
		return new Vector4(scale, scale, 0.5f, 0.5f);
	}

	// The renderer's copies of the grids, one texel per 8 cells (the stand-in renderer draws
	// nothing, so they are kept small).
	private void EnsureTextures()
	{
		if (m_heightTexture != null)
		{
			return;
		}
		int size = RAW_RESOLUTION / 8 + 1;
		m_heightTexture = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
		m_waterTexture = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
		m_surfaceTextureA = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
		m_surfaceTextureB = new Texture2D(size, size, TextureFormat.RGBA32, false, true);
		ushort[] depths = m_waterSimulation.WaterDepths;
		for (int z = 0; z < size; z++)
		{
			for (int x = 0; x < size; x++)
			{
				int index = z * 8 * VERTEX_ROW + x * 8;
				m_heightTexture.SetPixel(x, z, new Color(m_rawHeights[index] / 65535f, 0f, 0f, 1f));
				m_waterTexture.SetPixel(x, z, new Color(depths[index] / 65535f, 0f, 0f, 1f));
			}
		}
		m_heightTexture.Apply();
		m_waterTexture.Apply();
	}

	private static Vector3 VertexPosition(int x, int z)
	{
		return new Vector3((x - RAW_RESOLUTION * 0.5f) * RAW_CELL_SIZE, 0f, (z - RAW_RESOLUTION * 0.5f) * RAW_CELL_SIZE);
	}

	// Bilinear value of a vertex grid at world x, z, in the grid's raw units.
	private static float SampleGrid(ushort[] grid, float worldX, float worldZ)
	{
		float gx = Mathf.Clamp((worldX + HALF_SIZE) / RAW_CELL_SIZE, 0f, RAW_RESOLUTION);
		float gz = Mathf.Clamp((worldZ + HALF_SIZE) / RAW_CELL_SIZE, 0f, RAW_RESOLUTION);
		int x0 = Mathf.Min((int)gx, RAW_RESOLUTION - 1);
		int z0 = Mathf.Min((int)gz, RAW_RESOLUTION - 1);
		float tx = gx - x0;
		float tz = gz - z0;
		int index = z0 * VERTEX_ROW + x0;
		float h00 = grid[index];
		float h10 = grid[index + 1];
		float h01 = grid[index + VERTEX_ROW];
		float h11 = grid[index + VERTEX_ROW + 1];
		float h0 = h00 + (h10 - h00) * tx;
		float h1 = h01 + (h11 - h01) * tx;
		return h0 + (h1 - h0) * tz;
	}

	private bool HasWaterNear(float worldX, float worldZ)
	{
		ushort[] depths = m_waterSimulation.WaterDepths;
		int x0 = Mathf.Min((int)Mathf.Clamp((worldX + HALF_SIZE) / RAW_CELL_SIZE, 0f, RAW_RESOLUTION), RAW_RESOLUTION - 1);
		int z0 = Mathf.Min((int)Mathf.Clamp((worldZ + HALF_SIZE) / RAW_CELL_SIZE, 0f, RAW_RESOLUTION), RAW_RESOLUTION - 1);
		int index = z0 * VERTEX_ROW + x0;
		return depths[index] != 0 || depths[index + 1] != 0 || depths[index + VERTEX_ROW] != 0 || depths[index + VERTEX_ROW + 1] != 0;
	}

	private float SampleWaterSurface(float worldX, float worldZ)
	{
		return (SampleGrid(m_rawHeights, worldX, worldZ) + SampleGrid(m_waterSimulation.WaterDepths, worldX, worldZ)) * RAW_TO_HEIGHT;
	}
}
