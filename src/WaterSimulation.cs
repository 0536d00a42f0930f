using ColossalFramework;

/// <summary>
/// The water on the terrain: a depth for every vertex of the terrain's height grid (in the same
/// raw units, 1/64), and the water sources buildings hold by index.
/// </summary>
public class WaterSimulation
{
	private const int MAX_WATERSOURCE_COUNT = 65536;

	private struct WaterSource
	{
		public bool m_created;
	}

	private readonly Array16<WaterSource> m_waterSources;

	private readonly ushort[] m_waterDepths;

	public WaterSimulation(int vertexCount)
	{
		m_waterDepths = new ushort[vertexCount];
		m_waterSources = new Array16<WaterSource>(MAX_WATERSOURCE_COUNT);
		// Index 0 stands for "no source".
		m_waterSources.CreateItem(out ushort _);
		m_waterSources.m_buffer[0].m_created = true;
	}

	public ushort[] WaterDepths
	{
		get
		{
			return m_waterDepths;
		}
	}

	/// <summary>
	/// Frees a source a building held; an index that holds no source (from an old save) is left
	/// alone, so it can't be freed twice.
	/// </summary>
	public void ReleaseWaterSource(ushort source)
	{
		if (source == 0 || !m_waterSources.m_buffer[source].m_created)
		{
			return;
		}
		m_waterSources.m_buffer[source].m_created = false;
		m_waterSources.ReleaseItem(source);
	}
}
