using System;
using System.IO;
using ColossalFramework.UI;

/// <summary>
/// A row of the content manager's lists, showing one EntryData: its name and author, a check
/// box for whether it is on, and a background that marks the selected row.
/// </summary>
public class PackageEntry : UICustomControl
{
	private const string kBackground = "ContentManagerItemBackground";

	private const string kSelectedBackground = "ContentManagerItemBackgroundSelected";

	private EntryData m_EntryData;

	private UILabel m_Name;

	private UILabel m_Author;

	private UICheckBox m_Active;

	// Set while the box is put back, so that the change is not taken as the player's.
	private bool m_Reverting;

	private void Awake()
	{
		m_Name = Find<UILabel>("Name");
		m_Author = Find<UILabel>("Author");
		m_Active = Find<UICheckBox>("Active");
		if (m_Active != null)
		{
			m_Active.eventCheckChanged += OnActiveChanged;
		}
	}

	private void OnDestroy()
	{
		if (m_EntryData != null)
		{
			m_EntryData.ResetAttachedEntry(this);
		}
	}

	public void SetEntry(EntryData data)
	{
		if (m_EntryData != null && m_EntryData != data)
		{
			m_EntryData.ResetAttachedEntry(this);
		}
		m_EntryData = data;
		if (data == null)
		{
			return;
		}
		data.attachedEntry = this;
		SetNameLabel(data.entryName, data.authorName);
		RevertChecked();
		UpdateBackground();
	}

	public void SetNameLabel(string entryName, string authorName)
	{
		if (m_Name != null)
		{
			m_Name.text = entryName;
		}
		if (m_Author != null)
		{
			m_Author.text = authorName;
		}
	}

	public void UpdateBackground()
	{
		UIPanel panel = component as UIPanel;
		if (panel != null)
		{
			panel.backgroundSprite = m_EntryData != null && m_EntryData.selected ? kSelectedBackground : kBackground;
		}
	}

	// Puts the check box back to whether the entry is on.
	public void RevertChecked()
	{
		if (m_Active == null || m_EntryData == null)
		{
			return;
		}
		m_Reverting = true;
		try
		{
			m_Active.isChecked = m_EntryData.IsActive();
		}
		finally
		{
			m_Reverting = false;
		}
	}

	private void OnActiveChanged(UIComponent comp, bool value)
	{
		if (!m_Reverting && m_EntryData != null)
		{
			m_EntryData.SetActive(value);
		}
	}

	// The newest write time (UTC) of the mod's files; MinValue when its folder is gone.
	public static DateTime GetLocalModTimeUpdated(string modPath)
	{
		DateTime newest = DateTime.MinValue;
		if (string.IsNullOrEmpty(modPath) || !Directory.Exists(modPath))
		{
			return DateTime.SpecifyKind(newest, DateTimeKind.Utc);
		}
		foreach (string file in Directory.GetFiles(modPath, "*", SearchOption.AllDirectories))
		{
			DateTime time = File.GetLastWriteTimeUtc(file);
			if (time > newest)
			{
				newest = time;
			}
		}
		return DateTime.SpecifyKind(newest, DateTimeKind.Utc);
	}
}
