/// <summary>
/// A 32-bit statistic.
/// </summary>
public class StatisticInt32 : StatisticBase
{
	public int m_value;

	public override void Set(int value)
	{
		m_value = value;
	}

	public override void Set(long value)
	{
		// The cast keeps only the low 32 bits when unchecked, so 2147483648 becomes -2147483648.
		m_value = (int)value;
	}

	public override void Add(int value)
	{
		m_value += value;
	}
}
