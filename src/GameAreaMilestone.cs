/*
 * Tracks how many game areas are owned against a target tile count and passes when the count
 * reaches it. CheckPassed stores the capped area count in the milestone's Data; the description,
 * progress row and 0–1 fraction are all derived from that value and m_targetTiles, which is also
 * saved with the milestone.
 */
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

public class GameAreaMilestone : MilestoneInfo
{
	public int m_targetTiles = 2;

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

	/// <summary>
	/// Builds the description as a deferred localized format, so it can be resolved into text
	/// later.
	/// </summary>
	public override GeneratedString GetDescriptionImpl(int targetCount)
	{
		int target = m_targetTiles;
		return new GeneratedString.Format((GeneratedString)new GeneratedString.Locale("MILESTONE_GAMEAREAS_DESC"), (GeneratedString)new GeneratedString.Long(target));
	}

	private void GetProgressInfo(ref ProgressInfo info)
	{
		Data data = m_data;
		int current = 0;
		int target = m_targetTiles;
		info.m_min = 0f;
		info.m_max = target;
		if (data != null)
		{
			info.m_passed = data.m_passedCount != 0;
			info.m_current = data.m_progress;
			current = (int)data.m_progress;
		}
		else
		{
			info.m_passed = false;
			info.m_current = 0f;
			current = 0;
		}
		if (current > target)
		{
			current = target;
		}
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_GAMEAREAS_DESC"), (object)target);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_GAMEAREAS_PROG"), (object)current, (object)target);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	/// <summary>
	/// Larger tile targets rank higher when milestones are compared.
	/// </summary>
	public override int GetComparisonValue()
	{
		return m_targetTiles;
	}

	public override Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		if (data.m_passedCount != 0 && !m_canRelock)
		{
			return data;
		}
		int target = m_targetTiles;
		if (forceUnlock)
		{
			data.m_progress = target;
			data.m_passedCount = Mathf.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			// The area count is capped at the target, so progress never exceeds it.
			data.m_progress = Mathf.Min(target, GameAreaManager.instance.m_areaCount);
			data.m_passedCount = ((data.m_progress == target) ? 1 : 0);
		}
		return data;
	}

	public override void Serialize(DataSerializer s)
	{
		base.Serialize(s);
		// Written after the base fields; Deserialize must read in the same order.
		s.WriteInt32(m_targetTiles);
	}

	public override void Deserialize(DataSerializer s)
	{
		base.Deserialize(s);
		m_targetTiles = s.ReadInt32();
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
		int target = m_targetTiles;
		if (target != 0)
		{
			progress = Mathf.Min(progress, Mathf.Clamp01((float)data.m_progress / (float)target));
		}
		return progress;
	}
}
