using ColossalFramework;

/// <summary>
/// The terrain; here the soil kept for landscaping, which the player buys or disposes of in
/// steps of a quarter of the store.
/// </summary>
public class TerrainManager : Singleton<TerrainManager>
{
	/// <summary>
	/// Soil store size; the landscaping gauge shows the store as a share of it.
	/// </summary>
	public const int DIRT_CAPACITY = 1048576;

	public const int DIRT_STEP = DIRT_CAPACITY / 4;

	/// <summary>
	/// Cents per 10000 units of soil bought or disposed of.
	/// </summary>
	public const int DIRT_PRICE = 1000;

	private int m_dirtBuffer;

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

	private static int GetPrice(int amount)
	{
		return (int)(((long)amount * DIRT_PRICE + 9999) / 10000);
	}
}
