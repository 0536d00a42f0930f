using ColossalFramework;
using ColossalFramework.Globalization;

/// <summary>
/// Milestone that the game passes or relocks itself (park levels, landmarks): it has no condition
/// of its own, so checking it never changes it and only Unlock and Relock do. Both go through
/// UnlockManager, which tells the listeners when it passes.
/// </summary>
public class ManualMilestone : MilestoneInfo
{
	/// <summary>
	/// The prefab whose placing or upgrading passes this milestone, shown in its progress.
	/// </summary>
	private PrefabInfo m_prefab;

	public void SetPrefab(PrefabInfo prefab)
	{
		m_prefab = prefab;
	}

	public void Unlock()
	{
		Singleton<UnlockManager>.instance.CheckMilestone(this, true, false);
	}

	public void Relock()
	{
		Singleton<UnlockManager>.instance.CheckMilestone(this, false, true);
	}

	public override GeneratedString GetDescriptionImpl(int targetCount)
	{
		if (m_prefab == null)
		{
			return base.GetDescriptionImpl(targetCount);
		}
		return new GeneratedString.Format(new GeneratedString.Locale("MILESTONE_MANUAL_DESC"), new GeneratedString.Literal(m_prefab.GetLocalizedTitle()));
	}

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
		bool passed = IsPassed();
		info.m_min = 0f;
		info.m_max = 1f;
		info.m_passed = passed;
		info.m_current = passed ? 1f : 0f;
		info.m_description = GetLocalizedLongDescription();
		info.m_progress = StringUtils.SafeFormat(Locale.Get("MILESTONE_MANUAL_PROG"), passed ? 1 : 0, 1);
		if (info.m_prefabs != null)
		{
			info.m_prefabs.Clear();
			if (m_prefab != null)
			{
				info.m_prefabs.Add(m_prefab);
			}
		}
	}
}
