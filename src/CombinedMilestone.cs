/*
 * Runs a milestone that combines other milestones: it passes once enough required child milestones
 * have passed, no forbidden child has passed and an optional wait has run out. CheckPassed queries
 * each child through UnlockManager and folds the counts into one progress number; while the
 * conditions hold it also stamps m_startFrame and counts elapsed frames toward the wait. GetData
 * and SetData keep a CombinedData record whose child arrays hold the children's own Data, in the
 * same order as the milestone arrays. The progress methods read that record to build summary,
 * per-child, custom and wait rows for the UI.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using UnityEngine;

[Serializable]
public class CombinedMilestone : MilestoneInfo
{
	/// <summary>
	/// Saved state of a combined milestone; each child array entry lines up by index with the
	/// milestone's matching child array, and SetData relies on that order.
	/// </summary>
	public class CombinedData : Data
	{
		public Data[] m_requirePassed;

		public Data[] m_forbidPassed;

		/// <summary>
		/// Frame at which the wait began, or 0 when no wait is running; copied to and from the
		/// milestone's private field.
		/// </summary>
		public uint m_startFrame;

		public override void Serialize(DataSerializer s)
		{
			base.Serialize(s);
			s.WriteObjectArray<Data>(m_requirePassed);
			s.WriteObjectArray<Data>(m_forbidPassed);
			s.WriteUInt32(m_startFrame);
		}

		public override void Deserialize(DataSerializer s)
		{
			base.Deserialize(s);
			m_requirePassed = s.ReadObjectArray<Data>();
			m_forbidPassed = s.ReadObjectArray<Data>();
			// Older saves lack this field, so the wait restarts from zero after loading them.
			if (s.version >= 141u)
			{
				m_startFrame = s.ReadUInt32();
			}
			else
			{
				m_startFrame = 0u;
			}
		}

		public override void AfterDeserialize(DataSerializer s)
		{
			base.AfterDeserialize(s);
		}
	}

	public MilestoneInfo[] m_requirePassed;

	public MilestoneInfo[] m_forbidPassed;

	/// <summary>
	/// Cap on how many passes each child may contribute; it is passed to children as their target
	/// and reset count.
	/// </summary>
	public int m_maxPassedCount = 1;

	public int m_requirePassedLimit = 1;

	/// <summary>
	/// Together with the forbidden array length this sets forbidTarget = max(0, length - limit +
	/// 1); for example 3 forbidden with a limit of 1 gives 3, and a limit above the length gives 0,
	/// so the forbidden children are then ignored.
	/// </summary>
	public int m_forbidPassedLimit = 1;

	/// <summary>
	/// Wait measured in blocks of 4096 frames (the shift by 12), counted once the other conditions
	/// hold.
	/// </summary>
	public int m_delayWeeks;

	public string m_customPassedID;

	public bool m_showHiddenChildren;

	/// <summary>
	/// Sentinel 0 means no wait is in progress; CheckPassed clears it whenever the conditions stop
	/// holding.
	/// </summary>
	private uint m_startFrame;

	/// <summary>
	/// The first pass counts the rows that will be shown, so a summary row is added only when more
	/// than one row follows; for example two visible children, or one child plus a wait, give a
	/// count of 2.
	/// </summary>
	public override void GetLocalizedProgressImpl(int targetCount, ref ProgressInfo totalProgress, FastList<ProgressInfo> subProgress)
	{
		int visibleCount = 0;
		if (m_requirePassed != null)
		{
			if (string.IsNullOrEmpty(m_customPassedID))
			{
				for (int i = 0; i < m_requirePassed.Length; i++)
				{
					if (!m_requirePassed[i].m_hidden || m_showHiddenChildren)
					{
						visibleCount++;
					}
				}
			}
			else
			{
				visibleCount++;
			}
		}
		if (!m_hidden && m_delayWeeks != 0)
		{
			visibleCount++;
		}
		if (!m_hidden && visibleCount > 1)
		{
			// The first row produced fills totalProgress, whose description is still null; later
			// rows are appended to subProgress.
			if (totalProgress.m_description == null)
			{
				GetPassedProgressInfo(ref totalProgress);
			}
			else
			{
				subProgress.EnsureCapacity(subProgress.m_size + 1);
				GetPassedProgressInfo(ref subProgress.m_buffer[subProgress.m_size]);
				subProgress.m_size++;
			}
		}
		if (m_requirePassed != null)
		{
			if (string.IsNullOrEmpty(m_customPassedID))
			{
				for (int j = 0; j < m_requirePassed.Length; j++)
				{
					if (!m_requirePassed[j].m_hidden || m_showHiddenChildren)
					{
						// Children report with m_maxPassedCount as their target and add their own
						// rows to the same outputs.
						m_requirePassed[j].GetLocalizedProgressImpl(m_maxPassedCount, ref totalProgress, subProgress);
					}
				}
			}
			else if (totalProgress.m_description == null)
			{
				GetCustomProgressInfo(ref totalProgress);
			}
			else
			{
				subProgress.EnsureCapacity(subProgress.m_size + 1);
				GetCustomProgressInfo(ref subProgress.m_buffer[subProgress.m_size]);
				subProgress.m_size++;
			}
		}
		if (!m_hidden && m_delayWeeks != 0)
		{
			if (totalProgress.m_description == null)
			{
				GetTimeProgressInfo(ref totalProgress);
			}
			else
			{
				subProgress.EnsureCapacity(subProgress.m_size + 1);
				GetTimeProgressInfo(ref subProgress.m_buffer[subProgress.m_size]);
				subProgress.m_size++;
			}
		}
	}

	private void GetPassedProgressInfo(ref ProgressInfo info)
	{
		Data data = m_data;
		long current = 0L;
		// The total matches the full progress stored by CheckPassed, for example a limit of 2 and
		// a 1-week wait give 2 + 4096 = 4098.
		int total = m_requirePassedLimit + (m_delayWeeks << 12);
		if (m_forbidPassed != null && m_forbidPassed.Length != 0)
		{
			total += Mathf.Max(0, m_forbidPassed.Length - m_forbidPassedLimit + 1);
		}
		info.m_min = 0f;
		info.m_max = total;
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
		if (current > total)
		{
			current = total;
		}
		if (m_delayWeeks != 0)
		{
			info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_PASSED_TIME_DESC"), m_requirePassedLimit, m_delayWeeks);
			// With a wait the progress is shown as a percentage, because most of the total is
			// elapsed frames rather than a count.
			info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_PASSED_TIME_PROG"), current * 100 / total);
		}
		else
		{
			info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_PASSED_DESC"), total);
			info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_PASSED_PROG"), current, total);
		}
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	private void GetCustomProgressInfo(ref ProgressInfo info)
	{
		Data data = m_data;
		long current = 0L;
		info.m_min = 0f;
		info.m_max = m_requirePassedLimit;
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
		if (current > m_requirePassedLimit)
		{
			current = m_requirePassedLimit;
		}
		// Shows one less than the limit until the milestone has actually passed, for example 2 of
		// 3 while the wait is still running with all 3 conditions met.
		if (!info.m_passed && current == m_requirePassedLimit)
		{
			current--;
			info.m_current -= 1f;
		}
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_CUSTOM_DESC", m_customPassedID), m_requirePassedLimit);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_CUSTOM_PROG", m_customPassedID), current, m_requirePassedLimit);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	private void GetTimeProgressInfo(ref ProgressInfo info)
	{
		Data data = m_data;
		int weeks = 0;
		info.m_min = 0f;
		info.m_max = m_delayWeeks;
		if (data != null)
		{
			if (data.m_passedCount != 0)
			{
				info.m_passed = true;
				info.m_current = m_delayWeeks;
				weeks = m_delayWeeks;
			}
			else if (m_startFrame != 0)
			{
				// Whole weeks are capped at one below the target, so the row never reads complete
				// before passing; for example a 2-week wait after 5000 frames gives min(1, 5000 >>
				// 12) = 1.
				weeks = Mathf.Min(m_delayWeeks - 1, (int)(SimulationManager.instance.m_currentFrameIndex - m_startFrame >> 12));
				info.m_passed = false;
				info.m_current = weeks;
			}
			else
			{
				info.m_passed = false;
				info.m_current = 0f;
				weeks = 0;
			}
		}
		else
		{
			info.m_passed = false;
			info.m_current = 0f;
			weeks = 0;
		}
		info.m_description = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_TIME_DESC"), m_delayWeeks);
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_COMBINED_TIME_PROG"), weeks, m_delayWeeks);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
		}
	}

	/// <summary>
	/// Ranks the milestone by the highest comparison value among its required children, or 0 when
	/// there are none.
	/// </summary>
	public override int GetComparisonValue()
	{
		int value = 0;
		if (m_requirePassed != null)
		{
			for (int i = 0; i < m_requirePassed.Length; i++)
			{
				value = Mathf.Max(value, m_requirePassed[i].GetComparisonValue());
			}
		}
		return value;
	}

	/// <summary>
	/// Builds the record lazily and gathers each child's Data by calling its GetData; every call
	/// copies the current start frame into the record so saved data carries the wait.
	/// </summary>
	public override Data GetData()
	{
		if (m_data == null)
		{
			CombinedData combinedData = new CombinedData();
			if (m_requirePassed != null && m_requirePassed.Length != 0)
			{
				combinedData.m_requirePassed = new Data[m_requirePassed.Length];
				for (int i = 0; i < m_requirePassed.Length; i++)
				{
					combinedData.m_requirePassed[i] = m_requirePassed[i].GetData();
				}
			}
			if (m_forbidPassed != null && m_forbidPassed.Length != 0)
			{
				combinedData.m_forbidPassed = new Data[m_forbidPassed.Length];
				for (int j = 0; j < m_forbidPassed.Length; j++)
				{
					combinedData.m_forbidPassed[j] = m_forbidPassed[j].GetData();
				}
			}
			m_data = combinedData;
			m_data.m_isAssigned = true;
			combinedData.m_startFrame = m_startFrame;
		}
		else if (m_data is CombinedData existingData)
		{
			existingData.m_startFrame = m_startFrame;
		}
		return m_data;
	}

	/// <summary>
	/// A record already marked assigned is ignored, so shared child data is applied only once.
	/// </summary>
	public override void SetData(Data data)
	{
		if (data == null || data.m_isAssigned)
		{
			return;
		}
		data.m_isAssigned = true;
		if (data is CombinedData combinedData)
		{
			m_startFrame = combinedData.m_startFrame;
			int requireCount = ((m_requirePassed != null) ? m_requirePassed.Length : 0);
			int forbidCount = ((m_forbidPassed != null) ? m_forbidPassed.Length : 0);
			int savedRequireCount = ((combinedData.m_requirePassed != null) ? combinedData.m_requirePassed.Length : 0);
			int savedForbidCount = ((combinedData.m_forbidPassed != null) ? combinedData.m_forbidPassed.Length : 0);
			// The saved record is restored whole only when both child counts match the current
			// arrays; otherwise control falls to the plain copy below.
			if (requireCount == savedRequireCount && forbidCount == savedForbidCount)
			{
				if (m_data == null)
				{
					m_data = combinedData;
				}
				else
				{
					m_data.m_passedCount = combinedData.m_passedCount;
					m_data.m_progress = combinedData.m_progress;
				}
				m_written = true;
				for (int i = 0; i < requireCount; i++)
				{
					m_requirePassed[i].SetData(combinedData.m_requirePassed[i]);
					// When the saved record is adopted as m_data, its entries are replaced with
					// whatever each child now returns from GetData, keeping the array tied to the
					// children's live data.
					if (m_data == combinedData)
					{
						combinedData.m_requirePassed[i] = m_requirePassed[i].GetData();
					}
				}
				for (int j = 0; j < forbidCount; j++)
				{
					m_forbidPassed[j].SetData(combinedData.m_forbidPassed[j]);
					if (m_data == combinedData)
					{
						combinedData.m_forbidPassed[j] = m_forbidPassed[j].GetData();
					}
				}
				return;
			}
		}
		// Reached for a plain Data or for a CombinedData whose child counts differ; only the pass
		// count and progress carry over, and the wait restarts.
		if (data != null)
		{
			m_startFrame = 0u;
			Data target = GetData();
			target.m_passedCount = data.m_passedCount;
			target.m_progress = data.m_progress;
			m_written = true;
		}
	}

	/// <summary>
	/// Progress combines three parts: met required passes (capped at the limit), forbidTarget minus
	/// the forbidden passes, and elapsed wait frames.
	/// </summary>
	public override Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		if (data.m_passedCount != 0 && !m_canRelock)
		{
			return data;
		}
		int requiredPassed = 0;
		int forbiddenPassed = 0;
		if (m_requirePassed != null)
		{
			for (int i = 0; i < m_requirePassed.Length; i++)
			{
				// Required children may be forced along with this milestone, and each child's
				// count is capped at m_maxPassedCount.
				requiredPassed += Mathf.Min(m_maxPassedCount, Singleton<UnlockManager>.instance.CheckMilestone(m_requirePassed[i], forceUnlock, forceRelock));
			}
		}
		int forbidTarget = 0;
		if (m_forbidPassed != null && m_forbidPassed.Length != 0)
		{
			for (int j = 0; j < m_forbidPassed.Length; j++)
			{
				// Forbidden children are checked without forcing, so a forced unlock does not pass
				// them.
				forbiddenPassed += Mathf.Min(m_maxPassedCount, Singleton<UnlockManager>.instance.CheckMilestone(m_forbidPassed[j], false, false));
			}
			forbidTarget = Mathf.Max(0, m_forbidPassed.Length - m_forbidPassedLimit + 1);
		}
		if (forceUnlock)
		{
			data.m_progress = m_requirePassedLimit + forbidTarget + (m_delayWeeks << 12);
			data.m_passedCount = 1;
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		else
		{
			long progress = 0L;
			if (m_requirePassedLimit > 0)
			{
				progress += Mathf.Min(m_requirePassedLimit, requiredPassed);
			}
			if (forbidTarget > 0)
			{
				progress += forbidTarget - Mathf.Min(forbidTarget, forbiddenPassed);
			}
			// While forbidTarget is above 0, any passed forbidden child keeps the sum below this
			// threshold, for example a target of 3 with 1 forbidden pass gives 2.
			if (progress < m_requirePassedLimit + forbidTarget)
			{
				m_startFrame = 0u;
				data.m_progress = progress;
				data.m_passedCount = 0;
			}
			else if (m_delayWeeks != 0)
			{
				uint currentFrameIndex = SimulationManager.instance.m_currentFrameIndex;
				// The first check that finds every condition met starts the wait.
				if (m_startFrame == 0)
				{
					m_startFrame = currentFrameIndex;
				}
				// The unsigned subtraction still gives the elapsed frames if the frame index has
				// wrapped.
				if (currentFrameIndex - m_startFrame >= (uint)(m_delayWeeks << 12))
				{
					data.m_progress = m_requirePassedLimit + forbidTarget + (m_delayWeeks << 12);
					data.m_passedCount = 1;
				}
				else
				{
					// During the wait the elapsed frames are added on top of the met conditions,
					// which is how the summary row reaches its percentage.
					progress += currentFrameIndex - m_startFrame;
					data.m_progress = progress;
					data.m_passedCount = 0;
				}
			}
			else
			{
				data.m_progress = progress;
				data.m_passedCount = 1;
			}
		}
		return data;
	}

	public override void ResetWrittenStatus()
	{
		base.ResetWrittenStatus();
		if (m_requirePassed != null)
		{
			for (int i = 0; i < m_requirePassed.Length; i++)
			{
				m_requirePassed[i].ResetWrittenStatus();
			}
		}
		if (m_forbidPassed != null)
		{
			for (int j = 0; j < m_forbidPassed.Length; j++)
			{
				m_forbidPassed[j].ResetWrittenStatus();
			}
		}
	}

	/// <summary>
	/// The start frame survives only when onlyUnwritten is set and this milestone was written by
	/// SetData; children are always reset as indirect references.
	/// </summary>
	public override void ResetImpl(int maxPassCount, bool directReference, bool onlyUnwritten)
	{
		base.ResetImpl(maxPassCount, directReference, onlyUnwritten);
		if (!m_written || !onlyUnwritten)
		{
			m_startFrame = 0u;
		}
		if (m_requirePassed != null)
		{
			for (int i = 0; i < m_requirePassed.Length; i++)
			{
				m_requirePassed[i].ResetImpl(m_maxPassedCount, directReference: false, onlyUnwritten);
			}
		}
		if (m_forbidPassed != null)
		{
			for (int j = 0; j < m_forbidPassed.Length; j++)
			{
				m_forbidPassed[j].ResetImpl(m_maxPassedCount, directReference: false, onlyUnwritten);
			}
		}
	}

	/// <summary>
	/// Averages the progress of the visible required children, drops the sum to 0 if any visible
	/// forbidden child reports full progress, then caps the result by the fraction of the wait
	/// elapsed.
	/// </summary>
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
		float progress = 0f;
		float count = 0f;
		if (m_requirePassed != null)
		{
			for (int i = 0; i < m_requirePassed.Length; i++)
			{
				if (!m_requirePassed[i].m_hidden || m_showHiddenChildren)
				{
					progress += m_requirePassed[i].GetProgress();
					count += 1f;
				}
			}
		}
		if (m_forbidPassed != null)
		{
			for (int j = 0; j < m_forbidPassed.Length; j++)
			{
				if ((!m_forbidPassed[j].m_hidden || m_showHiddenChildren) && m_forbidPassed[j].GetProgress() == 1f)
				{
					progress = 0f;
				}
			}
		}
		if (count != 0f)
		{
			progress /= count;
		}
		if (m_delayWeeks != 0)
		{
			uint startFrame = m_startFrame;
			uint referenceFrameIndex = SimulationManager.instance.m_referenceFrameIndex;
			// With no wait running, the start counts as now, so the time fraction is 0.
			if (startFrame == 0)
			{
				startFrame = referenceFrameIndex;
			}
			// For example a 2-week wait after 4096 frames gives 0.5, so children averaging 0.75
			// report 0.5.
			float timeProgress = (float)(referenceFrameIndex - startFrame) / (float)(m_delayWeeks << 12);
			progress = Mathf.Min(progress, Mathf.Clamp01(timeProgress));
		}
		return progress;
	}
}
