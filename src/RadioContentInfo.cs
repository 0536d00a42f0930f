/*
 * Describes one radio content prefab: its type, where its audio file lives, its display data,
 * volume and unlock milestone. ObtainClip turns the location into a local file URL, and
 * CheckUnlocking asks the UnlockManager to check the milestone only when one is set.
 */
using ColossalFramework;
using ColossalFramework.IO;
using System;
using System.IO;
using UnityEngine;


public class RadioContentInfo : PrefabInfo
{
	public const int CONTENT_TYPE_COUNT = 5;

	public override void InitializePrefab()
	{
		base.InitializePrefab();
	}

	public override void DestroyPrefab()
	{
		base.DestroyPrefab();
	}

	public override string GetLocalizedTitle()
	{
		// Falls back to the GameObject name when no display name is set.
		if (!string.IsNullOrEmpty(this.m_displayName))
		{
			return this.m_displayName;
		}
		return this.gameObject.name;
	}

	public WWW ObtainClip()
	{
		string path = Path.Combine(DataLocation.gameContentPath, "Radio");
		path = Path.Combine(path, this.m_contentType.ToString());
		path = Path.Combine(path, this.m_folderName);
		path = Path.Combine(path, this.m_fileName);
		return new WWW("file:///" + path);
	}

	public void CheckUnlocking()
	{
		MilestoneInfo unlockMilestone = this.m_UnlockMilestone;
		if ((object)unlockMilestone != null)
		{
			Singleton<UnlockManager>.instance.CheckMilestone(unlockMilestone, false, false);
		}
	}

	public RadioContentInfo.ContentType m_contentType;

	public MilestoneInfo m_UnlockMilestone;

	public RadioChannelInfo[] m_radioChannels;

	public string m_folderName;

	public string m_fileName;

	public string m_displayName;

	public int m_lengthSeconds;

	public int m_groupIndex;

	[NonSerialized]
	public int m_cooldown;

	public float m_volume = 1f;

	public enum ContentType
	{
		Music,
		Blurb,
		Talk,
		Commercial,
		Broadcast
	}
}
