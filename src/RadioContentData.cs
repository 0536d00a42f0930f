/*
 * Runtime record of one radio content item: its state flags, prefab index, cooldown counter and
 * channel.
 */
using ColossalFramework;
using System;
using UnityEngine;


public struct RadioContentData
{
	public RadioContentData.Flags m_flags;

	public ushort m_infoIndex;

	public ushort m_cooldown;

	public ushort m_channel;

	public RadioContentInfo Info
	{
		get
		{
			return PrefabCollection<RadioContentInfo>.GetPrefab(this.m_infoIndex);
		}
		set
		{
			this.m_infoIndex = (ushort)Mathf.Clamp(value.m_prefabDataIndex, 0, 0xffff);
		}
	}

	public void SimulationTick(ushort contentIndex)
	{
		// Each call adds one cooldown tick to an item that is neither playing nor queued. When the
		// count reaches 500, the item is released through the AudioManager; nothing here resets
		// the counter.
		if ((this.m_flags & (Flags.Playing | Flags.Queued)) == Flags.None && (this.m_cooldown += 1) >= 500)
		{
			Singleton<AudioManager>.instance.ReleaseRadioContent(contentIndex);
		}
	}

	[Flags]
	public enum Flags
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		Playing = 4,
		Queued = 8,
		All = -1
	}
}
