using System;
using ColossalFramework;
using ColossalFramework.IO;

/// <summary>
/// A goal the city passes (population, tiles, events...). Its state lives in a Data object that
/// saves carry; subclasses decide in CheckPassed when it passes and how its progress reads.
/// </summary>
public class MilestoneInfo : PrefabInfo
{
	/// <summary>
	/// Saved state of one milestone: how often it passed and the progress towards it.
	/// </summary>
	public class Data : IDataContainer
	{
		public long m_progress;

		public int m_passedCount;

		/// <summary>
		/// Set once a milestone owns this data, so shared or loaded data is applied only once.
		/// </summary>
		[NonSerialized]
		public bool m_isAssigned;

		public virtual void Serialize(DataSerializer s)
		{
			s.WriteLong64(m_progress);
			s.WriteInt32(m_passedCount);
		}

		public virtual void Deserialize(DataSerializer s)
		{
			m_progress = s.ReadLong64();
			m_passedCount = s.ReadInt32();
		}

		public virtual void AfterDeserialize(DataSerializer s)
		{
		}
	}

	/// <summary>
	/// One line of progress as the unlock panels show it.
	/// </summary>
	public struct ProgressInfo
	{
		public string m_description;

		public string m_progress;

		public float m_min;

		public float m_max;

		public float m_current;

		public bool m_passed;

		public FastList<PrefabInfo> m_prefabs;
	}

	/// <summary>
	/// Hidden milestones are not listed on their own (a combined milestone may still show them).
	/// </summary>
	public bool m_hidden;

	/// <summary>
	/// A passed milestone is checked again only when it can relock.
	/// </summary>
	public bool m_canRelock;

	/// <summary>
	/// Passing it opens the unlock panel (and is reported as a milestone reached).
	/// </summary>
	public bool m_openUnlockPanel;

	/// <summary>
	/// Shared by every city: a prefab that is already unlocked keeps it passed on a new game.
	/// </summary>
	public bool m_isGlobal;

	[NonSerialized]
	public Data m_data;

	/// <summary>
	/// True once loaded data has been applied, so a reset of unwritten milestones leaves it.
	/// </summary>
	[NonSerialized]
	public bool m_written;

	/// <summary>
	/// The milestone's name, as saves and the area panels know it.
	/// </summary>
	public string m_name
	{
		get
		{
			return base.name;
		}
	}

	public virtual Data GetData()
	{
		if (m_data == null)
		{
			m_data = new Data();
			m_data.m_isAssigned = true;
		}
		return m_data;
	}

	/// <summary>
	/// Applies loaded data. Data already claimed by a milestone is skipped.
	/// </summary>
	public virtual void SetData(Data data)
	{
		if (data == null || data.m_isAssigned)
		{
			return;
		}
		data.m_isAssigned = true;
		if (m_data == null)
		{
			m_data = data;
		}
		else
		{
			m_data.m_passedCount = data.m_passedCount;
			m_data.m_progress = data.m_progress;
		}
		m_written = true;
	}

	/// <summary>
	/// The base milestone has no condition of its own: only forcing changes it.
	/// </summary>
	public virtual Data CheckPassed(bool forceUnlock, bool forceRelock)
	{
		Data data = GetData();
		if (forceUnlock)
		{
			data.m_progress = 1L;
			data.m_passedCount = Math.Max(1, data.m_passedCount);
		}
		else if (forceRelock)
		{
			data.m_progress = 0L;
			data.m_passedCount = 0;
		}
		return data;
	}

	public bool IsPassed()
	{
		Data data = m_data;
		return data != null && data.m_passedCount != 0;
	}

	public int GetPassCount()
	{
		Data data = m_data;
		return (data != null) ? data.m_passedCount : 0;
	}

	/// <summary>
	/// Clears the milestone for a new start; with pass set, what a save restored is kept and only
	/// the milestones the save did not write are cleared.
	/// </summary>
	public void Reset(bool pass)
	{
		ResetImpl(1, true, pass);
	}

	public virtual void ResetWrittenStatus()
	{
		m_written = false;
	}

	/// <summary>
	/// Clears pass count and progress, except on milestones restored from a save when only
	/// unwritten ones are reset.
	/// </summary>
	public virtual void ResetImpl(int maxPassCount, bool directReference, bool onlyUnwritten)
	{
		if (m_written && onlyUnwritten)
		{
			return;
		}
		if (m_data != null)
		{
			m_data.m_passedCount = 0;
			m_data.m_progress = 0L;
		}
	}

	/// <summary>
	/// 0 to 1; the base knows only passed or not.
	/// </summary>
	public virtual float GetProgress()
	{
		if (m_data == null)
		{
			return 0f;
		}
		return (m_data.m_passedCount != 0) ? 1f : 0f;
	}

	/// <summary>
	/// Orders milestones of one kind by difficulty; the base has no scale.
	/// </summary>
	public virtual int GetComparisonValue()
	{
		return 0;
	}

	/// <summary>
	/// Fills totalProgress, or appends to subProgress once the total line is taken. The base has
	/// no progress to show.
	/// </summary>
	public virtual void GetLocalizedProgressImpl(int targetCount, ref ProgressInfo totalProgress, FastList<ProgressInfo> subProgress)
	{
	}

	/// <summary>
	/// The progress line the unlock panels show; kinds that give no description of their own get
	/// the milestone's description.
	/// </summary>
	public ProgressInfo GetLocalizedProgress()
	{
		Data data = m_data;
		ProgressInfo info = default(ProgressInfo);
		info.m_min = 0f;
		info.m_max = 1f;
		info.m_passed = data != null && data.m_passedCount != 0;
		info.m_current = (data != null) ? data.m_progress : 0f;
		GetLocalizedProgressImpl(1, ref info, new FastList<ProgressInfo>());
		if (info.m_description == null)
		{
			info.m_description = GetLocalizedLongDescription();
		}
		if (info.m_progress == null)
		{
			info.m_progress = string.Empty;
		}
		return info;
	}

	public string GetLocalizedName()
	{
		return GetLocalizedTitle();
	}

	/// <summary>
	/// What passes the milestone, in the current language.
	/// </summary>
	public string GetLocalizedLongDescription()
	{
		GeneratedString description = GetDescriptionImpl(1);
		return (description != null) ? description.ToString() : string.Empty;
	}

	public virtual GeneratedString GetDescriptionImpl(int targetCount)
	{
		return GetGeneratedTitle();
	}

	/// <summary>
	/// Settings of a milestone defined in a save (scenarios); subclasses append their own after
	/// these.
	/// </summary>
	public virtual void Serialize(DataSerializer s)
	{
		s.WriteBool(m_hidden);
		s.WriteBool(m_canRelock);
	}

	public virtual void Deserialize(DataSerializer s)
	{
		m_hidden = s.ReadBool();
		m_canRelock = s.ReadBool();
	}
}
