/*
 * Tracks the best ticket percentage among current events whose type and group match the configured
 * bit masks, and passes when it reaches the target. CheckPassed walks the EventManager's event
 * buffer, asks each matching event's AI to count visitors and stores the capped maximum.
 * GetProgressInfo and GetProgress read that stored value for the UI.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

public class EventTicketMilestone : MilestoneInfo
{
	[BitMask]
	public EventManager.EventType m_supportEvents;

	[BitMask]
	public EventManager.EventGroup m_supportGroups;

	public string m_localizationKey;

	public int m_targetTicketsSold = 100;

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
		info.m_max = m_targetTicketsSold;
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
		if (current > m_targetTicketsSold)
		{
			current = m_targetTicketsSold;
		}
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_EVENT_TICKETS_DESC", m_localizationKey), m_targetTicketsSold);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_EVENT_TICKETS_PROG", m_localizationKey), current, m_targetTicketsSold);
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
			data.m_progress = m_targetTicketsSold;
			data.m_passedCount = Mathf.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			EventManager instance = Singleton<EventManager>.instance;
			int ticketPercent = 0;
			for (int i = 0; i < instance.m_events.m_size; i++)
			{
				// Only events flagged as preparing, active or ready are counted.
				if ((instance.m_events.m_buffer[i].m_flags & (EventData.Flags.Preparing | EventData.Flags.Active | EventData.Flags.Ready)) != 0)
				{
					EventInfo info = instance.m_events.m_buffer[i].Info;
					if (info != null && (m_supportEvents & info.m_type) != 0 && (m_supportGroups & info.m_group) != 0)
					{
						// The loop index is passed as the event ID, matching the buffer slot being
						// read.
						info.m_eventAI.CountVisitors((ushort)i, ref instance.m_events.m_buffer[i], out var visitors, out var eventVisitors, out var cargoRiders);
						// Rounds (visitors + eventVisitors) * 100 / cargoRiders to the nearest
						// integer and guards against a zero divisor; for example 45 and 60 give
						// (4500 + 30) / 60 = 75.
						ticketPercent = Mathf.Max(ticketPercent, ((visitors + eventVisitors) * 100 + (cargoRiders >> 1)) / Mathf.Max(1, cargoRiders));
					}
				}
			}
			data.m_progress = Mathf.Min(m_targetTicketsSold, ticketPercent);
			// Passes only when a single event reaches the target; values above it were already
			// capped.
			data.m_passedCount = ((data.m_progress == m_targetTicketsSold) ? 1 : 0);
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
		if (m_targetTicketsSold != 0)
		{
			progress = Mathf.Min(progress, Mathf.Clamp01((float)data.m_progress / (float)m_targetTicketsSold));
		}
		return progress;
	}
}
