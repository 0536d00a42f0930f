/*
 * Tracks the highest popularity among event prefabs whose type and group both match the configured
 * bit masks, and passes once it reaches the target. CheckPassed stores the capped value in the
 * milestone's Data; GetProgressInfo and GetProgress read it back for the UI as a localized row and
 * as a 0–1 fraction.
 */
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

public class EventPopularityMilestone : MilestoneInfo
{
	[BitMask]
	public EventManager.EventType m_supportEvents;

	[BitMask]
	public EventManager.EventGroup m_supportGroups;

	/// <summary>
	/// Passed as the second argument to Locale.Get, selecting the text variant for this milestone.
	/// </summary>
	public string m_localizationKey;

	public int m_targetPopularity = 100;

	/// <summary>
	/// The row fills totalProgress when it is still empty and is otherwise appended to subProgress.
	/// </summary>
	public override void GetLocalizedProgressImpl(int targetCount, ref ProgressInfo totalProgress, FastList<ProgressInfo> subProgress)
	{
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
		info.m_max = m_targetPopularity;
		if (data != null)
		{
			info.m_passed = data.m_passedCount != 0;
			info.m_current = data.m_progress;
			current = data.m_progress;
		}
		else
		{
			info.m_passed = false;
			info.m_current = 0f;
			current = 0L;
		}
		// Only the displayed value is capped; info.m_current keeps the stored progress.
		if (current > m_targetPopularity)
		{
			current = m_targetPopularity;
		}
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_EVENT_POPULARITY_DESC", m_localizationKey), m_targetPopularity);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_EVENT_POPULARITY_PROG", m_localizationKey), current, m_targetPopularity);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	public override Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		if (data.m_passedCount != 0 && !m_canRelock)
		{
			return data;
		}
		if (forceUnlock)
		{
			data.m_progress = m_targetPopularity;
			data.m_passedCount = Mathf.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			int popularity = 0;
			int prefabCount = PrefabCollection<EventInfo>.PrefabCount();
			for (int i = 0; i < prefabCount; i++)
			{
				EventInfo prefab = PrefabCollection<EventInfo>.GetPrefab((uint)i);
				// A prefab counts only when it is loaded (data index not -1) and shares at least
				// one bit with both masks.
				if (prefab != null && prefab.m_prefabDataIndex != -1 && (m_supportEvents & prefab.m_type) != 0 && (m_supportGroups & prefab.m_group) != 0)
				{
					popularity = Mathf.Max(popularity, ConcertAI.GetPopularity(prefab));
				}
			}
			// Passing needs the best single prefab to reach the target; popularity is not summed
			// across prefabs.
			data.m_progress = Mathf.Min(m_targetPopularity, popularity);
			data.m_passedCount = ((data.m_progress == m_targetPopularity) ? 1 : 0);
		}
		return data;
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
		// A target of 0 leaves the fraction at 1.
		float progress = 1f;
		if (m_targetPopularity != 0)
		{
			progress = Mathf.Min(progress, Mathf.Clamp01((float)data.m_progress / (float)m_targetPopularity));
		}
		return progress;
	}
}
