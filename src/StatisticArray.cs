/// <summary>
/// A statistic split in parts (e.g. one per zone or education level); each part is a statistic of
/// its own, created on first Acquire.
/// </summary>
public class StatisticArray : StatisticBase
{
	public StatisticBase[] m_items;

	/// <summary>
	/// The array grows to count parts; a part of another kind than T is replaced.
	/// </summary>
	public override StatisticBase Acquire<T>(int index, int count)
	{
		if (m_items == null || m_items.Length < count)
		{
			StatisticBase[] items = new StatisticBase[count];
			if (m_items != null)
			{
				m_items.CopyTo(items, 0);
			}
			m_items = items;
		}
		if (!(m_items[index] is T))
		{
			m_items[index] = new T();
		}
		return m_items[index];
	}
}
