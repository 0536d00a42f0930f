/// <summary>
/// A 64-bit statistic (money and other large sums).
/// </summary>
public class StatisticInt64 : StatisticBase
{
	public long m_value;

	public override void Set(int value)
	{
		m_value = value;
	}

	public override void Set(long value)
	{
		m_value = value;
	}

	public override void Add(int value)
	{
		m_value += value;
	}
}
