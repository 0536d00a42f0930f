using ColossalFramework;
using UnityEngine;

/// <summary>
/// Keeps the city's statistics, one per StatisticType, created on first Acquire.
/// </summary>
public class StatisticsManager : Singleton<StatisticsManager>
{
	private readonly StatisticBase[] m_statistics = new StatisticBase[(int)StatisticType.Count];

	/// <summary>
	/// The statistic of this type; one of another kind than T is replaced. Callers on the
	/// simulation thread and the main thread share it, so access is locked.
	/// </summary>
	public StatisticBase Acquire<T>(StatisticType type) where T : StatisticBase, new()
	{
		lock (m_statistics)
		{
			if (!(m_statistics[(int)type] is T))
			{
				m_statistics[(int)type] = new T();
			}
			return m_statistics[(int)type];
		}
	}

	/// <summary>
	/// Forgets every statistic; each starts anew on its next Acquire.
	/// </summary>
	public void ResetAll()
	{
		lock (m_statistics)
		{
			System.Array.Clear(m_statistics, 0, m_statistics.Length);
		}
	}
}
