/*
 * Computes a milestone's progress from a city statistic. CheckPassed reads the statistic's value,
 * summing an array's parts, caps it to the range 0 to m_targetValue, and marks the milestone
 * passed when it reaches the target; a forced unlock or relock overrides this. GetProgress and the
 * progress info read only the stored Data, so they show the result of the last CheckPassed. The
 * statistic and target are saved after the base fields and read back in the same order.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// Milestone that passes when one of the city's statistics reaches m_targetValue.
/// </summary>
public class StatisticMilestone : MilestoneInfo
{
	public StatisticType m_statistic;

	public long m_targetValue = 1L;

	public override Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		// Once passed and not relockable, the stored result is returned unchanged and the
		// statistic is not read again.
		if (data.m_passedCount != 0 && !m_canRelock)
		{
			return data;
		}
		if (forceUnlock)
		{
			data.m_progress = m_targetValue;
			data.m_passedCount = Mathf.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			// Capped at the target, so passing means reaching at least the target value.
			data.m_progress = System.Math.Max(0L, System.Math.Min(m_targetValue, ReadStatistic()));
			// Example: with target 500, a statistic of 620 gives progress 500 and passed 1, 300
			// gives progress 300 and passed 0, and a negative sum gives 0.
			data.m_passedCount = (data.m_progress == m_targetValue) ? 1 : 0;
		}
		return data;
	}

	/// <summary>
	/// The statistic's current value; a statistic kept per item (an array) counts their sum.
	/// </summary>
	private long ReadStatistic()
	{
		// Acquiring as the base kind reads the statistic without replacing the kind it was
		// recorded as.
		return ValueOf(Singleton<StatisticsManager>.instance.Acquire<StatisticBase>(m_statistic));
	}

	private static long ValueOf(StatisticBase statistic)
	{
		if (statistic is StatisticInt32)
		{
			return ((StatisticInt32)statistic).m_value;
		}
		if (statistic is StatisticInt64)
		{
			return ((StatisticInt64)statistic).m_value;
		}
		if (statistic is StatisticArray)
		{
			StatisticBase[] items = ((StatisticArray)statistic).m_items;
			long sum = 0L;
			if (items != null)
			{
				for (int i = 0; i < items.Length; i++)
				{
					// Parts are summed recursively; null parts and kinds that hold no number add
					// 0.
					sum += ValueOf(items[i]);
				}
			}
			return sum;
		}
		return 0L;
	}

	public override float GetProgress()
	{
		Data data = m_data;
		if (data == null)
		{
			return 0f;
		}
		if (data.m_passedCount != 0)
		{
			return 1f;
		}
		// A target of zero or below counts as complete, which also keeps the division below from
		// using a zero divisor.
		if (m_targetValue <= 0)
		{
			return 1f;
		}
		return Mathf.Clamp01((float)data.m_progress / (float)m_targetValue);
	}

	public override int GetComparisonValue()
	{
		// Targets above int.MaxValue compare as int.MaxValue instead of wrapping.
		return (int)System.Math.Min(int.MaxValue, m_targetValue);
	}

	public override GeneratedString GetDescriptionImpl(int targetCount)
	{
		return new GeneratedString.Format(new GeneratedString.Locale("MILESTONE_STATISTIC_DESC", m_statistic.ToString()), new GeneratedString.Long(m_targetValue));
	}

	public override void GetLocalizedProgressImpl(int targetCount, ref ProgressInfo totalProgress, FastList<ProgressInfo> subProgress)
	{
		// An empty total description means the total is not yet filled, so this fills it;
		// otherwise the info is appended as a new sub-progress entry.
		if (totalProgress.m_description == null)
		{
			GetProgressInfo(ref totalProgress);
		}
		else
		{
			subProgress.EnsureCapacity(subProgress.m_size + 1);
			GetProgressInfo(ref subProgress.m_buffer[subProgress.m_size]);
			subProgress.m_size++;
		}
	}

	private void GetProgressInfo(ref ProgressInfo info)
	{
		Data data = m_data;
		long current = 0L;
		info.m_min = 0f;
		info.m_max = m_targetValue;
		if (data != null)
		{
			info.m_passed = data.m_passedCount != 0;
			current = System.Math.Min(data.m_progress, m_targetValue);
		}
		else
		{
			info.m_passed = false;
		}
		info.m_current = current;
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_STATISTIC_DESC", m_statistic.ToString()), m_targetValue);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_STATISTIC_PROG", m_statistic.ToString()), current, m_targetValue);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	public override void Serialize(DataSerializer s)
	{
		base.Serialize(s);
		s.WriteInt32((int)m_statistic);
		s.WriteLong64(m_targetValue);
	}

	public override void Deserialize(DataSerializer s)
	{
		base.Deserialize(s);
		m_statistic = (StatisticType)s.ReadInt32();
		m_targetValue = s.ReadLong64();
	}
}
