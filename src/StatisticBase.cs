/// <summary>
/// A value the city records: a single number (StatisticInt32, StatisticInt64) or an array of
/// statistics (StatisticArray). Set replaces the current value, Add adds to it; the kinds that
/// hold no number ignore both.
/// </summary>
public class StatisticBase
{
	public virtual void Set(int value)
	{
	}

	public virtual void Set(long value)
	{
	}

	public virtual void Add(int value)
	{
	}

	/// <summary>
	/// The statistic at index of an array of count; only StatisticArray holds any.
	/// </summary>
	public virtual StatisticBase Acquire<T>(int index, int count) where T : StatisticBase, new()
	{
		return null;
	}
}
